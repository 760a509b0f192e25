/*
 * Internal needs exposing the Ap and gain/loss account numbers, and loading an account model by
 * its number.
 */
namespace privilix.mivonex.bl.currency
{
	internal interface IGlAccountManagerDependencies
	{
		string ApGlAccountNumber { get; }
		string GainLossGlAccountNumber { get; }
		GeneralLedgerAccountModel LoadGlAccount(string number);
	}
}
