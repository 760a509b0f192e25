/*
 * Saves a meter-group misc charge in one transaction. When MiscChargeID is 0 it inserts a row and
 * writes the returned ID back onto the same object; any other ID updates the existing row. Both
 * paths first load the same column values from the detail, then add their own audit columns. If
 * anything throws before the commit completes, the finally block rolls back.
 */
using DG.DB;
using DG.DB.Utils;
using DG.EA.BL;
using DG.EA.BL.Service.domain.ports;
using DG.EA.BL.ports;
using DG.Environment;
using System;

namespace DG.EA.BL.Service.adapters.commands
{
    internal class UpdateMeterGroupMiscChargeDetailCommand : ICommand<IContractMiscCharge>
    {
        public void Execute(IContractMiscCharge detail)
        {
            bool transactionBegun = false;

            SQLStatement dbStatement = null; try
            {
                dbStatement = new SQLStatement();
                dbStatement.Reset("SCContractMeterGroupMiscCharge");
                dbStatement.addInt("MeterGroupID", detail.ParentID);
                dbStatement.addZNInt("BalanceSheetGroupID", detail.BalanceSheetGroupID);
                dbStatement.addBool("BillingEnabled", detail.BillingEnabled);
                dbStatement.addInt("BillWithID", (int)detail.BillWithID);
                dbStatement.addZNInt("BranchID", detail.BranchID);
                dbStatement.addInt("ChargeCodeID", detail.ChargeCodeID);
                // ContractID is always written as Utils.Basic.IDNull here, whatever the detail
                // holds.
                dbStatement.addInt("ContractID", Utils.Basic.IDNull);
                dbStatement.addString("Description", detail.Description);
                // The domain Rate is stored in the PerClickRate column, which the query reads back
                // into Rate.
                dbStatement.addDouble("PerClickRate", detail.Rate);
                dbStatement.addZNInt("DivisionID", detail.DivisionID);
                dbStatement.addZNInt("TaxCodeID", detail.TaxCodeID);
                dbStatement.addZNInt("TaxExemptCodeID", detail.TaxExemptCodeID);
                dbStatement.addBool("Taxable", detail.Taxable);
                dbStatement.addBool("OverrideTaxable", detail.OverrideTaxable);
                dbStatement.addString("Notes", detail.Notes);
                dbStatement.addInt("Method", detail.Method);

                Connection.BeginTrans("SCContractMeterGroupMiscCharges.Save", ref transactionBegun);

                // Only exactly 0 counts as new; a negative ID takes the update branch. Inserts set
                // both creator and updator to the current user and both dates to the server's
                // GETDATE().
                if (detail.MiscChargeID == 0)
                {
                    dbStatement.addString("CreatorID", Common.AppUserName);
                    dbStatement.addString("UpdatorID", Common.AppUserName);
                    dbStatement.addPreparedString("CreateDate", "GETDATE()");
                    dbStatement.addPreparedString("LastUpdate", "GETDATE()");
                    // The insert's return value becomes detail.MiscChargeID, so a caller sees the
                    // new ID on the object it passed in.
                    detail.MiscChargeID = Connection.ExecuteStatement(dbStatement, SQLStatement.StatementType.INSERT, true);
                }
                else //Update Misc Charge Detail
                {
                    // The key column depends on IsRelatedFromMeterGroup: false gives WHERE
                    // MiscChargeID = @MiscChargeID, true gives WHERE MeterGroupMiscChargeID =
                    // @MiscChargeID. Only the column name is placed in the text; the ID is bound
                    // as a parameter.
                    string keyField = !detail.IsRelatedFromMeterGroup ? "MiscChargeID" : "MeterGroupMiscChargeID";

                    // Updates refresh only LastUpdate and UpdatorID, so CreatorID and CreateDate
                    // keep their stored values.
                    dbStatement.addPreparedString("LastUpdate", "GETDATE()");
                    dbStatement.addString("UpdatorID", Common.AppUserName);
                    dbStatement.Where.Append($"{keyField} = [@MiscChargeID]");
                    dbStatement.Where.addInt("@MiscChargeID", detail.MiscChargeID);

                    Connection.ExecuteStatement(dbStatement, SQLStatement.StatementType.UPDATE);
                }

                Connection.CommitTrans("SCContractMeterGroupMiscCharges.Save", ref transactionBegun);
            }
            finally
            {
                // Same rule as the delete command: the rollback runs only while the by-ref flag
                // still marks an open transaction.
                if (transactionBegun)
                {
                    Connection.RollbackTrans("SCContractMeterGroupMiscCharges.Save", transactionBegun);
                }
            }
        }
    }
}
