/*
 * Exposes Yield, the usage meter type as a nullable ID and as text, a minimum yield percentage,
 * and a combined YieldInformation result.
 */
using DG.EA.BL.services;

namespace DG.EA.BL.ItemTransactionHistory.Ports
{
    public interface IItemYieldService 
    {
        int Yield { get; }
        int? UsageMeterTypeId { get; }
        string UsageMeterType { get; }
        double MinimumYieldPercentage { get; }
        ItemYieldService.YieldInformation GetYieldInformation();
    }
}
