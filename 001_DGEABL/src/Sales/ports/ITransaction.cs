/*
 * Extends the code properties with an ISO currency code and a conversion rate.
 */
namespace DG.EA.BL.Sales.ports
{
    internal interface ITransaction : ICode
    {
        string IsoCurrencyCode { get; }
        decimal ConversionRate { get; }
    }
}
