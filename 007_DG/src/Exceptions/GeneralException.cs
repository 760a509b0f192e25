using System;

namespace DG.Exceptions
{
    /// <summary>
    /// An error of the framework's own, with its cause.
    /// </summary>
    public class GeneralException : ApplicationException
    {
        public GeneralException(string message) : base(message)
        {
        }

        public GeneralException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
