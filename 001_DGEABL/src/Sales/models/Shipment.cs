using DG.EA.BL.Sales.domain.ports;
using privilix.mivonex.common;

namespace DG.EA.BL.Sales.models
{
    /// <summary>
    /// An immutable view of a shipment's freight and currency. All values are fixed when the
    /// shipment is built.
    /// </summary>
    class Shipment : IShipment
    {
        /// <summary>
        /// Indicates the amount of the Shipping & Handling
        /// </summary>
        public decimal Freight { get; }

        /// <summary>
        /// A 3 letter ISO code indicating the currency we are using for the order
        /// </summary>
        public string IsoCurrencyCode { get; }

        /// <summary>
        /// The rate for converting from the currency in the sales order back to our home currency
        /// </summary>
        public decimal ConversionRate { get; }

        /// <summary>
        /// The actual ship number of the shipment we are looking at
        /// </summary>
        public string Code { get; }

        /// <summary>
        /// Basic constructor that forces all values to be set
        /// </summary>
        /// <param name="code">The code to identify the shipment.</param>
        /// <param name="freight">The freight cost in the given currency</param>
        /// <param name="isoCurrencyCode">The 3 letter ISO code for the currency we are using</param>
        /// <param name="conversionRate">The rate for converting back from the foreign currency to the home currency</param>
        public Shipment(string code, decimal freight, string isoCurrencyCode, decimal conversionRate)
        {
            //Each member should only be setable once, and immutable after that
            Code = code;
            // Freight is kept in the shipment currency, not in the home currency.
            Freight = freight;
            IsoCurrencyCode = isoCurrencyCode;
            ConversionRate = conversionRate;
        }
    }
}
