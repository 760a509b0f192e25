using System;

namespace DG.Exceptions
{
    public static class Utils
    {
        /// <summary>
        /// The exception to throw again: the framework's own (ApplicationException) as it is,
        /// any other wrapped in a GeneralException that keeps it as the cause.
        /// </summary>
        public static Exception ReissuedException(Exception ex)
        {
            return ex is ApplicationException ? ex : new GeneralException(ex.Message, ex);
        }
    }
}
