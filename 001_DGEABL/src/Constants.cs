namespace DG.EA.BL
{
    public static class Constants
    {
        /// <summary>
        /// The kind of document a transaction comes from.
        /// </summary>
        public enum DocumentTypes
        {
            PurchaseOrder = 2
        }
    }
}
