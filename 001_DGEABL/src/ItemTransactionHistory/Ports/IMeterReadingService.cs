/*
 * Returns a meter reading for a date, which may be null, and the usage between two dates, each for
 * an optional meter type ID.
 */
using System;

namespace DG.EA.BL.ItemTransactionHistory.Ports
{
    public interface IMeterReadingService 
    {
        int? GetMeterReadingForDate(DateTime date, int? metertypeid);
        int GetUsage(DateTime start, DateTime end,  int? metertypeid);
    }
}
