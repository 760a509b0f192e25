using DG.EA.BL.ports;
using DG.EA.BL.Sales.DTOs;
using privilix.mivonex.common;
using System;
using System.Linq;
using DG.DB.Utils;

namespace DG.EA.BL.Sales.mappers
{
    /// <summary>
    /// Map from a sales order object to a sales order currency model (order) object
    /// </summary>
    class SOOrderToOrderMap : IMap<CoSOOrder, SalesOrderCurrencyModel>
    {
        /// <summary>
        /// Take in a sales order and return a sales order currency model
        /// </summary>
        /// <param name="soOrder">The source CoSOOrder object.</param>
        /// <returns>A new sales order currency model</returns>
        public SalesOrderCurrencyModel Map(CoSOOrder soOrder)
        {
            //If we don't have a source, we can't map it
            if (soOrder == null) { throw new ArgumentNullException(nameof(soOrder)); }

            //Jam the data into the new model.
            return new SalesOrderCurrencyModel()
            {
                SONumber = soOrder.SONumber,
                Freight = Convert.ToDecimal((double)soOrder.Freight),
                IsoCurrencyCode = soOrder.Currency.IsoCurrencyCode,
                ConversionRate = soOrder.ConversionRate
            };
        }
    }
}
