/*
 * Declares two totals for a billingGLID, branch and contract between two dates: one by billing
 * period and one by accrued period.
 */
using System;
using DG.DB;

namespace DG.EA.BL.Interfaces
{
    public interface ISCBillingCycle
    {
        double GetTotalAmountInBillingTimePeriod(int billingGLID, int branchID, int contractID, DateTime fromDate, DateTime toDate);
        double GetTotalAmountInAccruedTimePeriod(int billingGLID, int branchID, int contractID, DateTime fromDate, DateTime toDate);
    }
}
