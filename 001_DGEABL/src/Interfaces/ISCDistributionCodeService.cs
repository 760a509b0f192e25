namespace DG.EA.BL.Interfaces
{
    /// <summary>
    /// Both members work with contract numbers. Renaming a contract should go through
    /// ReplaceDistributionCodeNames so the existing custom distribution codes keep matching.
    /// </summary>
    public interface ISCDistributionCodeService
    {
        /// <summary>
        /// Generates a distribution code for custom distribution usage.
        /// </summary>
        string GenerateDistributionCode(DG.Utils.Consts.enumCustomDistributionType eForType, string contractNumber);
        
        /// <summary>
        /// Replaces old contract number with new one everywhere it's used in SC custom distribution codes.
        /// </summary>
        void ReplaceDistributionCodeNames(string oldContractNumber, string newContractNumber);
    }
}
