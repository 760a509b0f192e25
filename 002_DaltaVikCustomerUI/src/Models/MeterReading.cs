using System;
using DG.DB;
using DaltaVik.CustomerUI.Resources;

namespace DaltaVik.CustomerUI.Models;

// This class represents one meter's reading: one entered (Validate checks it against the meter's
// last valid reading) or one of the equipment's meter history
public class MeterReading
{
    public int MeterID { get; set; }
    public int EquipmentID { get; set; }
    public string MeterType { get; set; } = "";
    public DateTime ReadingDate { get; set; }
    /// <summary>
    /// What the meter shows; 0 (nothing entered) is a missing reading.
    /// </summary>
    public double DisplayReading { get; set; }
    /// <summary>
    /// The meter's running total: its last actual reading plus the usage since; -1 when the
    /// reading does not stand.
    /// </summary>
    public double ActualReading { get; set; }
    public double LastDisplay { get; set; }
    public DateTime LastReadingDate { get; set; }
    public bool IsMissing { get; set; }
    public bool IsRollover { get; set; }
    public bool IsWithinSanityCheck { get; set; } = true;
    /// <summary>
    /// 0, or the SeverityCodes value of a reading to review.
    /// </summary>
    public int Severity { get; set; }
    /// <summary>
    /// 0 when the reading stands; 1 missing, 2 below the last reading with no rollover.
    /// </summary>
    public int SeverityType { get; set; }
    public string Message { get; set; } = "";

    /// <summary>
    /// Checks the reading against the meter's last valid one. Below it, the meter rolled over
    /// where it has a rollover value (the display wraps to 0 there), else the reading does not
    /// stand. The usage since must stay within the meter's most usage a day (the sanity check).
    /// </summary>
    public void Validate()
    {
        SQLString sql = new SQLString("SELECT MeterType, RolloverValue, MaxDailyUsage, LastDisplay, LastActual, LastReadingDate FROM MTMeters WHERE MeterID = [@MeterID]");
        sql.addInt("@MeterID", MeterID);
        double dRollover = 0, dMaxDailyUsage = 0, dLastActual = 0;
        bool bHasLast = false;
        if (Connection.ExecuteSQLStringWithRs(sql, out Results rs))
        {
            MeterType = rs.NZFieldValueString("MeterType");
            dRollover = rs.NZFieldValueDouble("RolloverValue");
            dMaxDailyUsage = rs.NZFieldValueDouble("MaxDailyUsage");
            bHasLast = !rs.FieldValueIsNull("LastDisplay");
            LastDisplay = rs.NZFieldValueDouble("LastDisplay");
            dLastActual = rs.NZFieldValueDouble("LastActual");
            LastReadingDate = rs.NZFieldValueDateTime("LastReadingDate");
        }
        Connection.CloseResults(rs);

        Severity = SeverityType = 0;
        IsRollover = false;
        IsWithinSanityCheck = true;
        IsMissing = DisplayReading <= 0;
        Message = "";
        double dUsage = DisplayReading - LastDisplay;
        if (IsMissing)
        {
            Severity = SeverityCodes.Critical;
            SeverityType = 1;
            Message = ResErrors.METER_READING_IS_MISSING;
        }
        else if (dUsage < 0 && dRollover > 0)
        {
            IsRollover = true;
            dUsage += dRollover;
            Severity = SeverityCodes.Warning;
            Message = ResErrors.METER_READING_ROLLED_OVER;
        }
        else if (dUsage < 0)
        {
            Severity = SeverityCodes.Critical;
            SeverityType = 2;
            Message = ResErrors.METER_READING_BELOW_LAST_READING;
        }
        ActualReading = SeverityType > 0 ? -1 : dLastActual + dUsage;

        if (SeverityType == 0 && bHasLast && dMaxDailyUsage > 0)
        {
            DateTime dDate = ReadingDate == DateTime.MinValue ? DateTime.Today : ReadingDate;
            IsWithinSanityCheck = dUsage <= dMaxDailyUsage * Math.Max(1, (dDate.Date - LastReadingDate.Date).Days);
            if (!IsWithinSanityCheck && !IsRollover)
            {
                Message = ResErrors.METER_READING_OUTSIDE_SANITY_CHECK;
            }
        }
    }
}
