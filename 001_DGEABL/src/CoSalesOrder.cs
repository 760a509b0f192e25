namespace DG.EA.BL
{
    public class CoSalesOrder
    {
        /// <summary>
        /// The kind of order an inventory transaction belongs to.
        /// </summary>
        public enum TranType
        {
            PurchaseOrder = 2
        }
    }
}
