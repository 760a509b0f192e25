using DG.EA.BL.ports;
using DG.EA.BL.Sales.DTOs;
using privilix.mivonex.common;
using System;
using DG.DB;

namespace DG.EA.BL.Sales.mappers
{
    /// <summary>
    /// An unusual map - it just plugs (in place) the calculated freight numbers 
    /// into the model we need for accounting
    /// </summary>
    class SOShipToAccountingPseudoMap : IMap<CoSOShip, CoSOShip>
    {
        /// <summary>
        /// Plug an accounting value into the shipping data
        /// </summary>
        /// <param name="soShip"></param>
        /// <returns></returns>
        public CoSOShip Map(CoSOShip soShip)
        {
            //If we don't have a source, we can't map it
            if (soShip == null) { throw new ArgumentNullException(nameof(soShip)); }

            //If the conversion rate is zero, we'll normally have a divide by zero error
            if (soShip.ConversionRate <= 0) { throw new ArgumentOutOfRangeException("ConversionRate must be greater than zero."); }

            //Jam the data into the new model.
            soShip.Freight = (currency)(1.0M / soShip.ConversionRate * Convert.ToDecimal((double)soShip.Freight));

            // The same soShip is returned after being changed in place. Freight becomes freight
            // divided by the rate; for example, 150 at a rate of 1.5 becomes 100.
            return soShip;
        }
    }
}
