/*
 * Internal lookup of date and amount pairs for the PO receipts of a voucher ID.
 */
using System;
using System.Collections.Generic;

namespace privilix.mivonex.bl.currency
{
	internal interface IGainLossServiceDependencies
	{
		IEnumerable<(DateTime, decimal)> GetPOReceipts(int voucherId);
	}
}
