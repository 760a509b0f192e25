/*
 * Use case that checks a charge before the save command receives it: a null charge or one without
 * a positive ChargeCodeID is rejected.
 */
using DG.EA.BL.domain.exceptions;
using DG.EA.BL.domain.usecases;
using DG.EA.BL.ports;
using System;
using DG.EA.BL.Service.domain.ports;

namespace DG.EA.BL.Service.domain.usecases
{
    internal class UpdateMeterGroupMiscChargeDetail : CommandUseCase<IContractMiscCharge>
    {
        public UpdateMeterGroupMiscChargeDetail(ICommand<IContractMiscCharge> command) : base(command) { }

        protected override IContractMiscCharge ApplyPreConditionRules(IContractMiscCharge data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            // Only the charge code is checked, so a charge with MiscChargeID 0 passes and the
            // command inserts it.
            if (data.ChargeCodeID <= 0)
            {
                throw new FailedPreConditionException($"A Miscellaneous Charge must have a Charge Code.");
            }
            return data;
        }
    }
}
