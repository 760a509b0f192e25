using DG.EA.BL.ports;
using DG.EA.BL.Sales.domain.ports;
using DG.EA.BL.Sales.models;
using DG.EA.BL.Sales.ports;
using privilix.mivonex.common;
using System;
using System.Linq;

namespace DG.EA.BL.Sales.mappers
{
    /// <summary>
    /// Map from a sales order shipment record to a shipment object.
    /// </summary>
    class SOShipToShipmentMap : IMap<CoSOShip, IShipment>
    {
        /// <summary>
        /// Map from CoSOShip to IShipment
        /// </summary>
        /// <param name="soShip">The record of the table being loaded.</param>
        /// <returns>Returns a new IShipment object.</returns>
        public IShipment Map(CoSOShip soShip)
        {
            //If we don't have a shipment, we can't map it
            if (soShip == null) { throw new ArgumentNullException(nameof(soShip)); }

            //Map the pieces we need from soShip to shipment
            return new Shipment(soShip.ShipmentNumber,
                                Convert.ToDecimal((double)soShip.Freight),
                                soShip.TransactionCurrency.IsoCurrencyCode,
                                soShip.ConversionRate);
        }
    }
}
