/*
 * Describes one currency: its ID, code, symbol, exchange rate, number of minor units, whether it
 * is the home currency, and whether multi-currency is on.
 */
using System;
using System.Web;

namespace DaltaVik.CustomerUI.Domain
{
    public class DGCurrencyData
    {
        // Properties
        public Boolean MultiCurrencyEnabled { get; set; }
        public int CurrencyID { get; set; }
        public int MinorUnits { get; set; }
        public string Currency { get; set; }
        public string Symbol { get; set; }
        public double ExchangeRate { get; set; }
        public Boolean IsHomeCurrency { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public DGCurrencyData()
        {
            // Starts as two-decimal USD at rate 1, so callers whose lookup fails partway still get
            // usable values.
            MultiCurrencyEnabled = false;
            CurrencyID = 1;
            MinorUnits = 2;
            Currency = "USD";
            Symbol = "$";
            ExchangeRate = 1.0;
            IsHomeCurrency = false;
        }
    }
}
