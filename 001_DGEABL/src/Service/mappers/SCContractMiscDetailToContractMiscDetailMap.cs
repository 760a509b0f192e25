/*
 * Builds a new domain ContractMiscCharge from a CoSCMiscChargeDetail record by assigning each
 * property one to one, with no conversion or defaulting, and returns it through
 * IContractMiscCharge. The source record is only read. A null source throws ArgumentNullException
 * before any object is created.
 */
using System;
using DG.DB.Utils;
using DG.EA.BL;
using DG.EA.BL.ports;
using DG.EA.BL.Service.domain.ports;
using DG.EA.BL.Service.models;

namespace DG.EA.BL.Service.mappers
{
    /// <summary>
    /// IContractMiscCharge is the type the meter-group use cases, commands and query pass around,
    /// so this map is what produces that type from a CoSCMiscChargeDetail record.
    /// </summary>
    internal class SCContractMiscDetailToContractMiscDetailMap
        : IMap<CoSCMiscChargeDetail, IContractMiscCharge>
    {
        /// <summary>
        /// Because the result is a new object, setting its properties later does not change the
        /// source record, though reference-type values such as strings are shared rather than
        /// cloned.
        /// </summary>
        public IContractMiscCharge Map(CoSCMiscChargeDetail detail)
        {
            if (detail == null)
            {
                // Null is rejected here, so the initializer below can read every property of
                // detail without further checks.
                throw new ArgumentNullException(nameof(detail));
            }
            // This list must match ContractMiscDetailToSCContractMiscDetailMap field for field, so
            // that mapping a charge out and back keeps every value.
            return new ContractMiscCharge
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
