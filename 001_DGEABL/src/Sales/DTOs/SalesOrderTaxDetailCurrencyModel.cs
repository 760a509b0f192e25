using DG.EA.BL.Sales.ports;

namespace DG.EA.BL.Sales.DTOs
{
    /// <summary>
    /// Tax amounts in the order's currency for one tax detail. DetailID is the tax line position
    /// assigned during extraction.
    /// </summary>
    public class SalesOrderTaxDetailCurrencyModel : ISalesOrderTaxDetailCurrencyModel
    {
        /// <summary>
        /// The Sales Order Number for the specific tax we are looking at
        /// </summary>
        public string SONumber { get; set; } = string.Empty;

        /// <summary>
        /// The detail id of the specific entry we are looking in
        /// </summary>
        public int DetailID { get; set; }

        /// <summary>
        /// A unique key that we can use to identify exactly which tax detail code we are looking at
        /// </summary>
        public string Key { get; set; } = string.Empty;

        /// <summary>
        /// The amount of the tax in the given currency
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// The basis of the calcualtion in the given currency
        /// </summary>
        public decimal CalcBasis { get; set; }

        /// <summary>
        /// The non-records amount in the given currency
        /// </summary>
        public decimal NRAmount { get; set; }

        /// <summary>
        /// The non-taxed amount in the given currency
        /// </summary>
        public decimal NonTaxed { get; set; }

        /// <summary>
        /// The original basis of the calculation
        /// </summary>
        public decimal OrigBasis { get; set; }

        /// <summary>
        /// The taxed amount in the given currency
        /// </summary>
        public decimal Taxed { get; set; }
    }
}
