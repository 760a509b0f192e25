/*
 * Query use case for a meter group's misc charges: it checks that the first selector holds a whole
 * number of 1 or more, passes the selector on to the query, and returns the query's result
 * unchanged.
 */
using DG.EA.BL.domain.exceptions;
using DG.EA.BL.domain.usecases;
using DG.EA.BL.ports;
using DG.EA.BL.Service.domain.ports;
using System;
using System.Collections.Generic;

namespace DG.EA.BL.Service.domain.usecases
{
    internal class GetMeterGroupMiscChargeDetailsbyMeterGroupID: QueryUseCaseWithParams<string, IEnumerable<IContractMiscCharge>>
    {
        public GetMeterGroupMiscChargeDetailsbyMeterGroupID(IQuery<string, IEnumerable<IContractMiscCharge>> query) : base(query) { }

        protected override string[] ApplyPreConditionRules(string[] selector)
        {
            // A null or empty array throws ArgumentNullException; blank text in the first element
            // throws FailedPreConditionException instead.
            if (selector == null || selector.Length == 0)
            {
                throw new ArgumentNullException(nameof(selector));
            }
            if (String.IsNullOrWhiteSpace(selector[0]))
            {
                throw new FailedPreConditionException("selectorcannot be empty.");
            }
            // Convert.ToInt32 throws FormatException for text such as "abc" and OverflowException
            // past the int range, so those fail here too; "0" or "-3" reach the check and are
            // rejected.
            if(Convert.ToInt32(selector[0]) < 1)
            {
                throw new FailedPreConditionException("selectoris invalid.");
            }
            return selector;
        }

        protected override IEnumerable<IContractMiscCharge> ApplyPostConditionRules(IEnumerable<IContractMiscCharge> result)
        {
            return result;
        }
    }
}
