/*
 * Exception type wrapping a message and its causing inner exception.
 */
using System;

namespace DG.Exceptions
{
    public class UnexpectedDatabaseReferencesException : ApplicationException
    {
        /// <summary>
        /// Sole constructor; forwards both arguments to ApplicationException unchanged.
        /// </summary>
        public UnexpectedDatabaseReferencesException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
