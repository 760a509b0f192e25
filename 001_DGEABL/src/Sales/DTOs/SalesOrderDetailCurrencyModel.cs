using DG.EA.BL.Sales.ports;

namespace DG.EA.BL.Sales.DTOs
{
    /// <summary>
    /// Line amounts in the order's currency for one detail, identified by SONumber and DetailID.
    /// </summary>
    public class SalesOrderDetailCurrencyModel : ISalesOrderDetailCurrencyModel
    {
        /// <summary>
        /// The sales order number for the detail we are looking at
        /// </summary>
        public string SONumber { get; set; } = string.Empty;           

        /// <summary>
        /// The detail id of the current detail we are looking at
        /// </summary>
        public int DetailID {get;set;}

        /// <summary>
        /// The Price in the currently selected currency
        /// </summary>
        public decimal Price { get; set; }

        /// <summary>
        /// The Amount in the currently selected currency
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// The Display Amount in the currently selected currency
        /// </summary>
        public decimal DisplayAmount { get; set; }
    }
}
