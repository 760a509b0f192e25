using System;
using DG.DB;

namespace DG.EA.BL
{
    /// <summary>
    /// The company's modules as the business classes see them. Periods are numbers yyyymm.
    /// </summary>
    public class CoConnection
    {
        public static CoConnection Instance { get; } = new CoConnection();

        public CoGL GL { get; } = new CoGL();
        public CoIC IC { get; } = new CoIC();
    }

    public class CoGL
    {
        /// <summary>
        /// The period a date falls in; iPostPeriod when the date is not set.
        /// </summary>
        public int MakeDatePeriod(int iPostPeriod, DateTime dt)
        {
            if (dt == DG.DB.Utils.Basic.DateNull)
                return iPostPeriod;
            return dt.Year * 100 + dt.Month;
        }

        /// <summary>
        /// The period a transaction posts in: its date's period, or the module's open post period
        /// when the date falls in an earlier (closed) one.
        /// </summary>
        public int MakePostPeriod(int iPostPeriod, int iDatePeriod)
        {
            return Math.Max(iPostPeriod, iDatePeriod);
        }
    }

    public class CoIC
    {
        /// <summary>
        /// Inventory's open post period (CoRegValues 'ICPostPeriod'); the current month when none
        /// is set.
        /// </summary>
        public int GetPostPeriod()
        {
            string s = Connection.GetSingleDBValueNZString("SELECT Value FROM CoRegValues WHERE Name = 'ICPostPeriod'");
            return s.Length > 0 ? Convert.ToInt32(s) : CoConnection.Instance.GL.MakeDatePeriod(0, DateTime.Today);
        }
    }
}
