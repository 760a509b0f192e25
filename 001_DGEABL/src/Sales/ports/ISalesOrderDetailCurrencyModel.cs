/*
 * Internal shape of one sales-order detail line's currency values, keyed by SONumber and DetailID,
 * with price, amount and display amount.
 */
namespace DG.EA.BL.Sales.ports
{
    internal interface ISalesOrderDetailCurrencyModel
    {
        string SONumber { get; set; }
        int DetailID { get; set; }
        decimal Price { get; set; }
        decimal Amount { get; set; }
        decimal DisplayAmount { get; set; }
    }
}
