/*
 * One line of a transfer order: the item, its remaining quantity, and its warehouse and bin.
 */
namespace WSObjects
{
    public class TOLineItemData
    {
        public WSTypes.eaCodeType Item;
        public WSTypes.Int_ex QtyRemaining;

        public WSTypes.String_ex SrcWarehouse;

        public WSTypes.String_ex Warehouse;
        public WSTypes.String_ex Bin;
    }
}
