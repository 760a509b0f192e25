using System;

namespace DG.Exceptions
{
    /// <summary>
    /// A refusal to show the user; the message is a resource name or text.
    /// </summary>
    public class InformationalException : ApplicationException
    {
        public InformationalException(string message) : base(message)
        {
        }
    }
}
