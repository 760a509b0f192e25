using DG.EA.BL.ports;
using DG.EA.BL.Sales.ports;
using System;

namespace DG.EA.BL.Sales.mappers
{
    /// <summary>
    /// Convert a sales order record back to accounting 
    /// </summary>
    class ConvertSalesOrderToAccountingCurrency : IConvertSalesOrderToAccountingCurrency
    {
        /// <summary>
        /// Concrete converters are built here, and the same ones are used for every order.
        /// </summary>
        public ConvertSalesOrderToAccountingCurrency()
        {
            _convertDetail = new ConvertSalesOrderDetailToAccountingCurrency();
            _convertTaxDetail = new ConvertSalesOrderTaxDetailToAccountingCurrency();
        }

        private readonly IConvertSalesOrderDetailToAccountingCurrency _convertDetail;
        private readonly IConvertSalesOrderTaxDetailToAccountingCurrency _convertTaxDetail;

        /// <summary>
        /// Convert a sales order record back to accounting 
        /// </summary>
        /// <param name="input">A sales order object, and a currency conversion factor</param>
        /// <returns>The same sales order object</returns>
        public CoSOOrder InPlaceMap((CoSOOrder order, decimal currencyFactor) input)
        {
            if (input.order == null) { throw new ArgumentNullException("input.order"); }
            // A factor of zero or less is rejected. The child converters do not check the factor
            // themselves, so this method guards them.
            if (input.currencyFactor <= 0.0M) { throw new ArgumentOutOfRangeException("input.currencyFactor"); }

            //If nothing is different, no need to execute a bunch of code.
            if (input.currencyFactor == 1.0M) { return input.order; }

            // The order and every child line are changed in place. Calling this twice applies the
            // factor twice.
            CoSOOrder convertedOrder = input.order;

            convertedOrder.Freight = Utils.Numeric.RoundCurrency((double)convertedOrder.Freight * Convert.ToDouble(input.currencyFactor));
            convertedOrder.Discount = Utils.Numeric.RoundCurrency((double)convertedOrder.Discount * Convert.ToDouble(input.currencyFactor));

            //Convert all the details
            if (convertedOrder.Details != null)
            {
                for (int i = 0; i < convertedOrder.Details.Count; i++)
                {
                    // Each detail is changed in place, so the return value is not needed.
                    _convertDetail.InPlaceMap((convertedOrder.Details[i], input.currencyFactor));
                }
            }

            //Convert all the tax details
            if (convertedOrder.TaxDetails != null)
            {
                for (int i = 0; i < convertedOrder.TaxDetails.Count; i++)
                {
                    _convertTaxDetail.InPlaceMap((convertedOrder.TaxDetails[i], input.currencyFactor));
                }
            }            

            return convertedOrder;
        }
    }
}
