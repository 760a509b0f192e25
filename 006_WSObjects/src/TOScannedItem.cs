/*
 * A single scanned quantity of an item at a warehouse and bin, with a transfer ID and serial
 * number.
 */
namespace WSObjects
{
    public class TOScannedItem
    {
        public WSTypes.Int_ex ICQTransferID;

        public WSTypes.eaCodeType Warehouse;
        public WSTypes.eaCodeType Bin;

        public WSTypes.Int_ex QtyScanned;

        public WSTypes.String_ex SerialNumber;

        public WSTypes.eaCodeType Item;
    }
}
