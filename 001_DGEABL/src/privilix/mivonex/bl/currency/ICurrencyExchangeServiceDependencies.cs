/*
 * Internal lookup of a database exchange rate by two ISO codes and a date; unlike the public
 * service, its result is non-nullable.
 */
using System;

namespace privilix.mivonex.bl.currency
{
	internal interface ICurrencyExchangeServiceDependencies
	{
		decimal GetExchangeRateFromDatabase(string fromIsoCode, string toIsoCode, DateTime date);
		
	}
}
