using DG.DB;
using DG.EA.BL.ports;
using DG.EA.BL.Sales.domain.ports;
using privilix.mivonex.common;
using System;

namespace DG.EA.BL.Sales.mappers
{
    /// <summary>
    /// An unusual map - It just plugs (in place) the transaction values from the IShipment object into the CoSOShipping Record
    /// </summary>
    class SOShipToTransactionPseudoMap : IMap<(CoSOShip, IShipment), CoSOShip>
    {
        /// <summary>
        /// Plug the transaction values into the sales order shipping data
        /// </summary>
        /// <param name="input">The value that we are going to change in place</param>
        /// <returns>Returns the sales order shipping record that we are changing</returns>        
        public CoSOShip Map((CoSOShip soShip, IShipment shipment) input)
        {
            //If we don't have a source, we can't map it
            if (input.soShip == null) { throw new ArgumentNullException("soShip"); }
            // Both parts of the tuple are required.
            if (input.shipment == null) { throw new ArgumentNullException("shipment"); }

            //If we aren't dealing with the correct record, return the original
            if (input.soShip.ShipmentNumber != input.shipment.Code) { return input.soShip; }

            //Plug in the values
            input.soShip.TransactionCurrency = new Currency(input.shipment.IsoCurrencyCode);
            // These values are copied only when the shipment numbers match. A mismatch leaves the
            // record unchanged.
            input.soShip.ConversionRate = input.shipment.ConversionRate;
            // Freight here returns to the transaction currency, which is the reverse of
            // SOShipToAccountingPseudoMap.
            input.soShip.Freight = (currency)input.shipment.Freight;

            return input.soShip;
        }
    }
}
