/*
 * Copies each property of the domain charge onto the new record by plain assignment, with no
 * conversion, defaulting or validation. SCContractMiscDetailToContractMiscDetailMap assigns the
 * same property list in the opposite direction, so a property added to one map needs adding to the
 * other as well, or it is lost on the way through.
 */
using System;
using DG.EA.BL.ports;
using DG.EA.BL.Service.domain.ports;

namespace DG.EA.BL.Service.mappers
{
    /// <summary>
    /// The reverse of SCContractMiscDetailToContractMiscDetailMap: it builds a new
    /// CoSCMiscChargeDetail from the domain charge and leaves the input untouched.
    /// </summary>
    internal class ContractMiscDetailToSCContractMiscDetailMap
        : IMap<IContractMiscCharge, CoSCMiscChargeDetail>
    {
        /// <summary>
        /// Value-type members are copied, while reference-type members such as the strings are
        /// assigned, so the record and the charge refer to the same instances.
        /// </summary>
        public CoSCMiscChargeDetail Map(IContractMiscCharge detail)
        {
            if (detail == null)
            {
                // Null input throws here instead of producing an empty record.
                throw new ArgumentNullException(nameof(detail));
            }
            // This list carries fields the meter-group query never fills, such as Quantity, the
            // billing dates and the min and max charge fields, so after that query they hold
            // ContractMiscCharge's default values.
            return new CoSCMiscChargeDetail
            {
                IsRelatedToEquipment = detail.IsRelatedToEquipment,
                IsRelatedFromMeterGroup = detail.IsRelatedFromMeterGroup,
                MiscChargeID = detail.MiscChargeID,
                ParentID = detail.ParentID,
                ChargeCodeID = detail.ChargeCodeID,
                ChargeCode = detail.ChargeCode,
                Description = detail.Description,
                Quantity = detail.Quantity,
                Rate = detail.Rate,
                BranchID = detail.BranchID,
                BranchNumber = detail.BranchNumber,
                BranchName = detail.BranchName,
                DivisionID = detail.DivisionID,
                DivisionNumber = detail.DivisionNumber,
                DivisionName = detail.DivisionName,
                BalanceSheetGroupID = detail.BalanceSheetGroupID,
                BalanceSheetGroupNumber = detail.BalanceSheetGroupNumber,
                BalanceSheetGroupName = detail.BalanceSheetGroupName,
                TaxCodeID = detail.TaxCodeID,
                TaxExemptCodeID = detail.TaxExemptCodeID,
                Taxable = detail.Taxable,
                OverrideTaxable = detail.OverrideTaxable,
                TaxCode = detail.TaxCode,
                BillingEnabled = detail.BillingEnabled,
                BillWithID = detail.BillWithID,
                BillFrequencyID = detail.BillFrequencyID,
                BillFrequency = detail.BillFrequency,
                BillStartDate = detail.BillStartDate,
                BillEndDate = detail.BillEndDate,
                BilledThruDate = detail.BilledThruDate,
                Notes = detail.Notes,
                CreatorID = detail.CreatorID,
                Deleted = detail.Deleted,
                Method = detail.Method,
                MinimumCharge = detail.MinimumCharge,
                MaximumCharge = detail.MaximumCharge,
                MinChargeSet = detail.MinChargeSet,
                MaxChargeSet = detail.MaxChargeSet,
            };
        }
    }
}
