/*
 * Internal shape of a contract misc charge, with its ID, ParentID, charge code, quantity and rate.
 * It also holds branch, division and balance-sheet-group references, each kept as an ID, a number
 * and a name. Further members cover tax settings, the billing schedule with start, end and
 * billed-through dates, notes, creator, a Deleted flag, and minimum and maximum charges. Every
 * member has a getter and a setter, so implementations are mutable data holders.
 */
using DG.DB;

namespace DG.EA.BL.Service.domain.ports
{
    internal interface IContractMiscCharge
    {
        bool IsRelatedToEquipment { get; set; }
        bool IsRelatedFromMeterGroup { get; set; }
        int MiscChargeID { get; set; }
        int ParentID { get; set; }
        int ChargeCodeID { get; set; }
        string ChargeCode { get; set; }
        string Description { get; set; }
        double Quantity { get; set; }
        double Rate { get; set; }
        int BranchID { get; set; }
        string BranchNumber { get; set; }
        string BranchName { get; set; }
        int DivisionID { get; set; }
        string DivisionNumber { get; set; }
        string DivisionName { get; set; }
        int BalanceSheetGroupID { get; set; }
        string BalanceSheetGroupNumber { get; set; }
        string BalanceSheetGroupName { get; set; }
        int TaxCodeID { get; set; }
        int TaxExemptCodeID { get; set; }
        bool Taxable { get; set; }
        bool OverrideTaxable { get; set; }
        string TaxCode { get; set; }

        bool BillingEnabled { get; set; }
        /// <summary>
        /// Bill-with and frequency use the MiscChargeBillWiths and MiscChargeBillFrequencies types,
        /// and BillFrequency keeps a separate string alongside them.
        /// </summary>
        MiscChargeBillWiths BillWithID { get; set; }
        MiscChargeBillFrequencies BillFrequencyID { get; set; }
        string BillFrequency { get; set; }
        System.DateTime BillStartDate { get; set; }
        System.DateTime BillEndDate { get; set; }
        System.DateTime BilledThruDate { get; set; }
        string Notes { get; set; }
        string CreatorID { get; set; }
        bool Deleted { get; set; }
        int Method { get; set; }
        /// <summary>
        /// MinimumCharge and MaximumCharge are paired with the MinChargeSet and MaxChargeSet flags
        /// below.
        /// </summary>
        currency MinimumCharge { get; set; }
        currency MaximumCharge { get; set; }
        bool MinChargeSet { get; set; }
        bool MaxChargeSet { get; set; }
    }
}
