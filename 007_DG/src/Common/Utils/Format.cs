using System;
using System.Globalization;

namespace DG.Common.Utils
{
    /// <summary>
    /// Turns database values into display text.
    /// </summary>
    public static class Format
    {
        public enum DataFormatHint
        {
            Default
        }

        public static string ObjectToString(object value, DataFormatHint hint)
        {
            return ObjectToString(value, hint, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// NULL gives an empty string; other values their text in the given culture.
        /// </summary>
        public static string ObjectToString(object value, DataFormatHint hint, IFormatProvider fmt)
        {
            if (value == null || value == DBNull.Value)
            {
                return "";
            }
            return Convert.ToString(value, fmt);
        }
    }
}
