using DG.EA.BL.Sales.ports;
using privilix.mivonex.common;
using System.Collections.Generic;

namespace DG.EA.BL.Sales.DTOs
{
    /// <summary>
    /// Foreign-currency figures for one sales order, with its lines and taxes, keyed by SONumber.
    /// </summary>
    public class SalesOrderCurrencyModel : ISalesOrderCurrencyModel
    {
        /// <summary>
        /// The sales order number that we are dealing with.
        /// </summary>
        public string SONumber { get; set; }

        /// <summary>
        /// The three letter international currency code for the currency being used
        /// </summary>
        public string IsoCurrencyCode { get; set; }

        /// <summary>
        /// The conversion rate for a number in the Home Currency to a number in the selected currency.
        /// </summary>
        public decimal ConversionRate { get; set; }

        /// <summary>
        /// The value of the Freight with in the given currency.
        /// </summary>
        public decimal Freight { get; set; }

        /// <summary>
        /// A collection of per sales order detail information about costs in different currencies.
        /// </summary>
        public List<SalesOrderDetailCurrencyModel> Details { get; set; }

        /// <summary>
        /// A collection of per sales order tax detail information about costs in different currencies.
        /// </summary>
        public List<SalesOrderTaxDetailCurrencyModel> TaxDetails { get; set; }

        //Constructor to force all initializations
        public SalesOrderCurrencyModel()
        {
            SONumber = string.Empty;
            // The default currency is a copy of the legacy currency code, and the lists start
            // empty so callers can add to them without a null check.
            IsoCurrencyCode = new string(Currency.LegacyCurrency.IsoCurrencyCode.ToCharArray());
            Details = new List<SalesOrderDetailCurrencyModel>();
            TaxDetails = new List<SalesOrderTaxDetailCurrencyModel>();
        }

        //Constructor that sets the given currency code
        public SalesOrderCurrencyModel(string currencyCode)
        {
            // The given code is stored as is, even if it is null.
            SONumber = string.Empty;
            IsoCurrencyCode = currencyCode;
            Details = new List<SalesOrderDetailCurrencyModel>();
            TaxDetails = new List<SalesOrderTaxDetailCurrencyModel>();
        }
    }
}
