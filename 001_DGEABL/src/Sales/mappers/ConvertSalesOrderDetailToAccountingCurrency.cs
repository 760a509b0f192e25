using DG.EA.BL.ports;
using DG.EA.BL.Sales.ports;
using System;

namespace DG.EA.BL.Sales.mappers
{
    /// <summary>
    /// Convert a sales order detail record back to accounting currency
    /// </summary>
    class ConvertSalesOrderDetailToAccountingCurrency : IConvertSalesOrderDetailToAccountingCurrency
    {
        /// <summary>
        /// Convert a sales order detail record back to accounting currency
        /// </summary>
        /// <param name="input">A sales order detail object, and a currency conversion factor</param>
        /// <returns>The same sales order object</returns>
        public CoSOOrderDetail InPlaceMap((CoSOOrderDetail detail, decimal currencyFactor) input)
        {
            //If we are converting back to the home currency, we don't really need to do anything
            if (input.currencyFactor == 1.0M) { return input.detail; }

            // The detail is changed in place and not copied. Each amount is multiplied by the
            // factor and rounded; for example, 10.00 times 0.8 gives 8.00. A factor of exactly 1
            // skips the work.
            CoSOOrderDetail convertedDetail = input.detail;
            convertedDetail.Price = Utils.Numeric.RoundCurrency((double)convertedDetail.Price * Convert.ToDouble(input.currencyFactor));
            convertedDetail.Amount = Utils.Numeric.RoundCurrency((double)convertedDetail.Amount * Convert.ToDouble(input.currencyFactor));
            convertedDetail.DisplayAmount = Utils.Numeric.RoundCurrency((double)convertedDetail.DisplayAmount * Convert.ToDouble(input.currencyFactor));

            return convertedDetail;
        }
    }
}
