/*
 * Returns the exchange rate between two currencies on a date; the decimal result is nullable.
 */
using System;
using privilix.mivonex.common;

namespace privilix.mivonex.bl.currency
{
	public interface ICurrencyExchangeService
	{
		decimal? GetExchangeRate(Currency from, Currency to, DateTime date);
	}
}
