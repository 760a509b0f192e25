using DG.DB.Utils;
using DG.EA.BL.ports;
using DG.EA.BL.Sales.DTOs;
using DG.EA.BL.Sales.ports;
using privilix.mivonex.common;
using System;
using System.Linq;

namespace DG.EA.BL.Sales.mappers
{
    /// <summary>
    /// Take the pieces of a sales order that we need in currency form, and
    /// extract them into a sales order currency model and return that back.
    /// </summary>
    class ExtractTransactionModelFromSalesOrder : IExtractTransactionModelFromSalesOrder
    {
        /// <summary>
        /// Build our implementation objects.
        /// </summary>
        public ExtractTransactionModelFromSalesOrder()
        {
            // Concrete extractors are built here for every instance.
            _extractFromSalesOrderDetail = new ExtractTransactionModelFromSalesOrderDetail();
            _extractFromSalesOrderTaxDetail = new ExtractTransactionModelFromSalesOrderTaxDetail();
        }

        //Implementation details for working with a sales order.
        private readonly IExtractTransactionModelFromSalesOrderDetail _extractFromSalesOrderDetail;
        private readonly IExtractTransactionModelFromSalesOrderTaxDetail _extractFromSalesOrderTaxDetail;

        /// <summary>
        /// Build a sales order currency model from a given sales order
        /// </summary>
        /// <param name="order">The order we need to extract information from.</param>
        /// <returns></returns>
        public SalesOrderCurrencyModel InPlaceMap(CoSOOrder order)
        {
            //If we aren't given an input object, we need to throw an exception
            if(order == null) { throw new ArgumentNullException(nameof(order)); }

            //Create an instance of the model that we are going to save and return
            SalesOrderCurrencyModel soCurrencyModel = new SalesOrderCurrencyModel();

            //Extract the first level information we need
            soCurrencyModel.SONumber = new string(order.SONumber.ToCharArray());
            // The strings are copied so the model does not share string instances with the order.
            // A null SONumber or currency throws here.
            soCurrencyModel.IsoCurrencyCode = new string(order.Currency.IsoCurrencyCode.ToCharArray());
            soCurrencyModel.ConversionRate = order.ConversionRate;
            // Freight is copied in the order's currency, without conversion.
            soCurrencyModel.Freight = Convert.ToDecimal((double)order.Freight); 

            //Iterate through the details and extract all those children records
            if (order.Details != null)
            {
                //We have to number the details from 1 to the total outside of the details' loop, because the details might change as we go.
                for (int i = 0; i < order.Details.Count; i++)
                {
                    // Each line is numbered by its position, starting at 1. For example, the third
                    // detail gets 3, so DetailID follows list order and not a stored ID.
                    SalesOrderDetailCurrencyModel currencyDetail = _extractFromSalesOrderDetail.InPlaceMap((order.Details[i], order.SONumber, i+1));
                    soCurrencyModel.Details.Add(currencyDetail);
                }
            }

            //Iterate through the tax details and extract all those children records
            if (order.TaxDetails != null)
            {
                for (int i = 0; i < order.TaxDetails.Count; i++)
                {
                    // Tax lines are numbered on their own from 1, separately from the detail
                    // lines.
                    SalesOrderTaxDetailCurrencyModel currencyTaxDetail = _extractFromSalesOrderTaxDetail.InPlaceMap((order.TaxDetails[i], order.SONumber, i+1));
                    soCurrencyModel.TaxDetails.Add(currencyTaxDetail);
                }
            }

            //Return the extracted values
            return soCurrencyModel;
        }
    }
}
