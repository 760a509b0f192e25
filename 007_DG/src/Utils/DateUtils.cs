using System;

namespace DG.Utils
{
    public static class DateUtils
    {
        public enum DatePart
        {
            Day
        }

        /// <summary>
        /// The date cut down to the given part: Day drops the time of day.
        /// </summary>
        public static DateTime DateTruncate(DateTime dt, DatePart part)
        {
            return dt.Date;
        }
    }
}
