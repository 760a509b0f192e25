/*
 * Returns the Ap account model for a given currency, and the currency gain/loss account, which
 * takes no argument.
 */
using privilix.mivonex.common;

namespace privilix.mivonex.bl.currency
{
    public interface IGlAccountManager
    {
        GeneralLedgerAccountModel GetApAccountForCurrency(Currency currency);
        GeneralLedgerAccountModel GetCurrencyGainLossAccount();
    }
}
