using System;
using System.Globalization;

namespace DG.DB.Utils
{
    /// <summary>
    /// The null markers and SQL literal helpers the data layer shares.
    /// </summary>
    public static class Basic
    {
        /// <summary>An ID that is not set; the ZN calls send it as NULL.</summary>
        public const int IDNull = 0;

        /// <summary>A date that is not set.</summary>
        public static readonly DateTime DateNull = DateTime.MinValue;

        /// <summary>Text as a quoted SQL literal, quotes doubled; null gives NULL.</summary>
        public static string SQLQuotedString(string value)
        {
            return value == null ? "NULL" : "'" + value.Replace("'", "''") + "'";
        }

        /// <summary>A date as a quoted SQL literal that reads the same under any language setting.</summary>
        public static string SQLQuotedDateString(DateTime value)
        {
            return "'" + value.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
        }
    }
}
