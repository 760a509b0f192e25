using System;

namespace DG.Exceptions
{
    /// <summary>
    /// The site's licence does not allow what was asked.
    /// </summary>
    public class LicenseException : ApplicationException
    {
        public LicenseException(string message) : base(message)
        {
        }
    }
}
