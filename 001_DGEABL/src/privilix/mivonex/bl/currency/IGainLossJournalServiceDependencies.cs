/*
 * Internal needs for posting a CoGLJournal and getting the default balance-sheet group ID. It also
 * turns a date into a date period, and a date period into a post period.
 */
using DG.EA.BL;

namespace privilix.mivonex.bl.currency
{
	internal interface IGainLossJournalServiceDependencies
	{
		void PostJournal(CoGLJournal journal);
		int GetDefaultBalanceSheetGroupId();
		int GetDatePeriod(System.DateTime date);
		int GetPostPeriod(int datePeriod);
	}
}
