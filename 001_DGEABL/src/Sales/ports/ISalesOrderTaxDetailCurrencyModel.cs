/*
 * Internal shape of one sales-order tax-detail row, identified by SONumber, DetailID and Key. Its
 * decimal values are amount, calculation and original basis, NRAmount, non-taxed and taxed.
 */
namespace DG.EA.BL.Sales.ports
{
    internal interface ISalesOrderTaxDetailCurrencyModel
    {
        string SONumber { get; set; }
        int DetailID { get; set; }
        string Key { get; set; }
        decimal Amount { get; set; }
        decimal CalcBasis { get; set; }
        decimal NRAmount { get; set; }
        decimal NonTaxed { get; set; }
        decimal OrigBasis { get; set; }
        decimal Taxed { get; set; }
    }
}
