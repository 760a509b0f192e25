/*
 * Loads every misc charge attached to one meter group, joining the charge code, branch, division,
 * balance sheet group and tax code tables so each row carries display names and numbers. The LEFT
 * JOINs keep a charge even when a lookup ID has no matching row; those columns then come back null
 * and the NZ readers fill them. Each result row becomes a new ContractMiscCharge in a list that is
 * returned whole.
 */
using DG.DB;
using DG.EA.BL;
using DG.EA.BL.ports;
using DG.EA.BL.Service.domain.ports;
using DG.EA.BL.Service.models;
using System.Collections.Generic;

namespace DG.EA.BL.Service.adapters.queries
{
    internal class GetCoSCMeterGroupMiscChargeDetailsForMeterGroupQuery : IQuery<string, IEnumerable<IContractMiscCharge>>
    {
        public IEnumerable<IContractMiscCharge> Execute(string[] selector)
        {
            Results results = null;
            SQLString sSql = null;
            // The list starts empty and is returned as is when the query fails or finds nothing,
            // so callers get an empty sequence rather than null.
            List<ContractMiscCharge> miscChargeDetails = new List<ContractMiscCharge>();
            {
                sSql = new SQLString();
                sSql.Reset();
                // MiscChargeCode is built as code, " - ", description (for example code A12 with
                // description Toner gives "A12 - Toner") and is what ChargeCode is read from.
                sSql.Append(
                        $@"SELECT mgmc.*, 
                            mcc.MiscChargeCode + ' - ' + mcc.Description MiscChargeCode,
                            br.BranchName,
                            br.BranchNumber,
                            div.DivisionNumber,
                            div.DivisionName,
                            bsg.BalanceSheetGroupNumber, 
                            bsg.BalanceSheetGroupName,
                            tax.TaxCode
                        FROM SCContractMeterGroupMiscCharge mgmc
                        LEFT JOIN SCContractMiscChargeCodes mcc ON mcc.MiscChargeCodeID = mgmc.ChargeCodeID
                        LEFT JOIN GLBranches br ON br.BranchID = mgmc.BranchID
                        LEFT JOIN GLDivisions div ON div.DivisionID = mgmc.DivisionID
                        LEFT JOIN GLBalanceSheetGroups bsg ON bsg.BalanceSheetGroupID = mgmc.BalanceSheetGroupID
                        LEFT JOIN ShTaxCodes tax ON tax.TaxCodeID = mgmc.TaxCodeID
                        WHERE mgmc.MeterGroupID = [@MeterGroupID] "
                );
                // Only the first selector element is used, bound as a string parameter against the
                // MeterGroupID column.
                sSql.addString("@MeterGroupID", selector[0]);

                // When this call returns false the loop is skipped and the empty list is returned.
                if (Connection.ExecuteNestedSQLStringWithRs(sSql, out results))
                {
                    // Each pass reads the current record and then calls MoveNext, which advances
                    // the cursor that HasMoreRecords tests.
                    while (results.HasMoreRecords())
                    {
                        ContractMiscCharge chargeDetail = new ContractMiscCharge();
                        // The row key MeterGroupMiscChargeID is stored as MiscChargeID, the ID the
                        // delete and update commands later bind.
                        chargeDetail.MiscChargeID = results.NZFieldValueInt("MeterGroupMiscChargeID");
                        chargeDetail.ChargeCodeID = results.NZFieldValueInt("ChargeCodeID");
                        chargeDetail.ChargeCode = results.NZFieldValueString("MiscChargeCode");
                        chargeDetail.Description = results.NZFieldValueString("Description");
                        chargeDetail.Rate = results.NZFieldValueDouble("PerClickRate");
                        chargeDetail.BranchID = results.NZFieldValueInt("BranchID");
                        chargeDetail.BranchName = results.NZFieldValueString("BranchName");
                        chargeDetail.BranchNumber = results.NZFieldValueString("BranchNumber");
                        chargeDetail.DivisionID = results.NZFieldValueInt("DivisionID");
                        chargeDetail.DivisionName = results.NZFieldValueString("DivisionName");
                        chargeDetail.DivisionNumber = results.NZFieldValueString("DivisionNumber");
                        chargeDetail.BalanceSheetGroupID = results.NZFieldValueInt("BalanceSheetGroupID");
                        chargeDetail.BalanceSheetGroupName = results.NZFieldValueString("BalanceSheetGroupName");
                        chargeDetail.BalanceSheetGroupNumber = results.NZFieldValueString("BalanceSheetGroupNumber");
                        chargeDetail.TaxCodeID = results.NZFieldValueInt("TaxCodeID");
                        chargeDetail.TaxExemptCodeID = results.NZFieldValueInt("TaxExemptCodeID");
                        // The three flag columns and Method are read with FieldValue readers
                        // instead of the NZ readers used for the other columns.
                        chargeDetail.Taxable = results.FieldValueBool("Taxable");
                        chargeDetail.OverrideTaxable = results.FieldValueBool("OverrideTaxable");
                        chargeDetail.TaxCode = results.NZFieldValueString("TaxCode");
                        chargeDetail.BillingEnabled = results.FieldValueBool("BillingEnabled");
                        chargeDetail.BillWithID = (MiscChargeBillWiths)results.NZFieldValueInt("BillWithID");
                        chargeDetail.Notes = results.NZFieldValueString("Notes");
                        chargeDetail.CreatorID = results.NZFieldValueString("CreatorID");
                        // ParentID, Quantity, IsRelatedFromMeterGroup, the bill frequency and
                        // billing date fields and the min and max charge fields are not set here
                        // and keep whatever ContractMiscCharge gives them by default.
                        chargeDetail.Method = results.FieldValueInt("Method");

                        miscChargeDetails.Add(chargeDetail);
                        results.MoveNext();
                    }
                }
            }
            return miscChargeDetails;
        }
    }
}
