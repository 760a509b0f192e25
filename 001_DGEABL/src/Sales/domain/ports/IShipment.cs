/*
 * Internal read-only view of a shipment's freight, ISO currency code, conversion rate and code.
 */
namespace DG.EA.BL.Sales.domain.ports
{
    internal interface IShipment
    {
        decimal Freight { get;}
        string IsoCurrencyCode { get; }
        decimal ConversionRate { get; }
        string Code { get; }
    }
}
