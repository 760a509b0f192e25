using DG.EA.BL.ports;
using DG.EA.BL.Sales.ports;
using System;

namespace DG.EA.BL.Sales.mappers
{
    /// <summary>
    /// Convert a sales order tax detail record back to accounting currency
    /// </summary>
    class ConvertSalesOrderTaxDetailToAccountingCurrency : IConvertSalesOrderTaxDetailToAccountingCurrency
    {
        /// <summary>
        /// Convert a sales order tax detail record back to accounting currency
        /// </summary>
        /// <param name="input">A sales order tax detail object, and a currency conversion factor</param>
        /// <returns>The same sales order object</returns>
        public CoShTaxDetail InPlaceMap((CoShTaxDetail taxDetail, decimal currencyFactor) input)
        {
            //If we are converting back to the home currency, we don't really need to do anything
            if (input.currencyFactor == 1.0M) { return input.taxDetail; }

            // The tax detail is changed in place. All six amounts are multiplied by the same
            // factor and each is rounded separately, so the totals can differ from the separate
            // figures by rounding.
            CoShTaxDetail convertedDetail = input.taxDetail;
            convertedDetail.Amount = Utils.Numeric.RoundCurrency((double)convertedDetail.Amount * Convert.ToDouble(input.currencyFactor));
            convertedDetail.CalcBasis = Utils.Numeric.RoundCurrency((double)convertedDetail.CalcBasis * Convert.ToDouble(input.currencyFactor));
            convertedDetail.NRAmount = Utils.Numeric.RoundCurrency((double)convertedDetail.NRAmount * Convert.ToDouble(input.currencyFactor));
            convertedDetail.NonTaxed = Utils.Numeric.RoundCurrency((double)convertedDetail.NonTaxed * Convert.ToDouble(input.currencyFactor));
            convertedDetail.OrigBasis = Utils.Numeric.RoundCurrency((double)convertedDetail.OrigBasis * Convert.ToDouble(input.currencyFactor));
            convertedDetail.Taxed = Utils.Numeric.RoundCurrency((double)convertedDetail.Taxed * Convert.ToDouble(input.currencyFactor));

            return convertedDetail;
        }
    }
}
