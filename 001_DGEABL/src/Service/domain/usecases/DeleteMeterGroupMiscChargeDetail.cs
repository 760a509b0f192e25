/*
 * Use case that checks a charge before the delete command receives it, rejecting with
 * FailedPreConditionException any MiscChargeID not above Utils.Basic.IDNull.
 */
using DG.DB.Utils;
using DG.EA.BL.domain.exceptions;
using DG.EA.BL.domain.usecases;
using DG.EA.BL.ports;
using DG.EA.BL.Service.domain.ports;

namespace DG.EA.BL.Service.domain.usecases
{
    internal class DeleteMeterGroupMiscChargeDetail:CommandUseCase<IContractMiscCharge>
    {
        public DeleteMeterGroupMiscChargeDetail(ICommand<IContractMiscCharge> command):base(command)
        {

        }
        protected override IContractMiscCharge ApplyPreConditionRules(IContractMiscCharge data)
        {
            // The test compares with Utils.Basic.IDNull rather than zero, so any ID at or below
            // that value fails.
            if(data.MiscChargeID <= Utils.Basic.IDNull)
            {
                throw new FailedPreConditionException("Misc charge code ID must be a positive integer.");
            }
            return data;
        }
    }

}
