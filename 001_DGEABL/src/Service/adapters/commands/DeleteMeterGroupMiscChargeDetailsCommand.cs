/*
 * Deletes one meter-group misc charge row, matched on MeterGroupMiscChargeID, inside a named
 * transaction that is rolled back if the delete does not reach a completed commit.
 */
using DG.DB;
using DG.DB.Utils;
using DG.EA.BL;
using DG.EA.BL.domain.exceptions;
using DG.EA.BL.ports;
using DG.EA.BL.Service.domain.ports;

namespace DG.EA.BL.Service.adapters.commands
{
    internal class DeleteMeterGroupMiscChargeDetailsCommand : ICommand<IContractMiscCharge>
    {
        public void Execute(IContractMiscCharge miscChargeDetail)
        {
            bool transactionBegun = false;

            SQLStatement dbStatement = null;
            try
            {
                SQLString sSql = new SQLString();
                sSql.Reset();
                // The ID is bound through the [@MiscChargeID] placeholder by addInt below, not
                // written into the SQL text.
                sSql
                    .Append($@"DELETE FROM SCContractMeterGroupMiscCharge WHERE MeterGroupMiscChargeID = [@MiscChargeID] 
");
                Connection.BeginTrans("SCContractMeterGroupMiscCharges.Delete", ref transactionBegun);
                sSql.addInt("@MiscChargeID", miscChargeDetail.MiscChargeID);
                Connection.ExecuteSQLString(sSql);
                Connection.CommitTrans("SCContractMeterGroupMiscCharges.Delete", ref transactionBegun);
            }
            finally
            {
                // BeginTrans and CommitTrans receive transactionBegun by ref, and this block rolls
                // back only while the flag is still true, so an exception thrown after BeginTrans
                // leads to a rollback.
                if (transactionBegun)
                {
                    Connection.RollbackTrans("SCContractMeterGroupMiscCharges.Delete", transactionBegun);
                }
            }
        }
    }
}
