/*
 * Declares a dirty-flag setter and a read-only indexer by integer position.
 */
namespace DG.EA.BL.Interfaces
{
    public interface ICoSCMiscChargeDetails
    {
        void SetIsDirty(bool bIsDirty);

        CoSCMiscChargeDetail this[int iIndex] { get; }
    }
}
