/*
 * Data carriers for the item web methods: item lookups, item details, stock by location, vendor
 * lists, and physical inventory lists and counts. Most fields use the WSTypes holders, so a
 * supplied value can be told from an absent one, and an entity can be named by ID or by code.
 * ItemInventorySummary and ItemVendorListData build their detail lists one entry at a time through
 * addDetail. They expose those lists as arrays through Details, which is also how a whole list is
 * replaced. The physical inventory classes use plain strings, bools and decimals, so they carry no
 * supplied-or-not flags.
 */
using System.Collections.Generic;
using WSObjects.WSTypes;

namespace WSObjects
{
    /// <summary>
    /// One item matching a search, with its preferred vendor's manufacturer number.
    /// </summary>
    public class ItemDup
    {
        /// <summary>
        /// Plain types here: Description and PrefMfgNumber are null, not unsupplied holders, when
        /// not filled.
        /// </summary>
        public eaCodeType Item;
        public string Description;
        public string PrefMfgNumber;
    }

    /// <summary>
    /// Every field is a holder with its own Valid flag, so a new ItemData starts with every field
    /// unsupplied.
    /// </summary>
    public class ItemData
    {
        public eaCodeType Item;
        public String_ex Description;
        public String_ex BarCode;
        public Bool_ex Serialized;
        public Bool_ex WebEnabled;
        public eaCodeType UnitOfMeasure;
        public eaCodeType CategoryCode;
        public Int_ex Yield;
        public Decimal_ex Weight;
        public eaCodeType WeightUnitOfMeasure;
        public eaCodeType Make;
        public eaCodeType Model;
        public Int_ex TaxFlag;
        public Decimal_ex OnHandQty;
        public Decimal_ex Ordered;
        public Decimal_ex Allocated;
        public Bool_ex Active;
        public String_ex Remarks;
        public Decimal_ex StandardQty;
        public Decimal_ex DefectiveQty;
        public Decimal_ex UnavailableQty;
        public Int_ex ItemType;
        public String_ex ServiceCodeCategory;
        public eaCodeType EquipmentCode;
        public eaCodeType ServiceCode;
    }

    /// <summary>
    /// An item's stock totals and its stock by warehouse, bin and serial number.
    /// </summary>
    public class ItemInventorySummary
    {
        public Decimal_ex OnHandQty;
        public Decimal_ex Ordered;
        public Decimal_ex Allocated;
        /// <summary>
        /// Stays null until the first addDetail call or a non-null Details assignment. With no
        /// details, Details reads null, not an empty array.
        /// </summary>
        private List<InventoryDetail> _details;

        public void addDetail(InventoryDetail d)
        {
            if (_details == null)
                _details = new List<InventoryDetail>();
            _details.Add(d);
        }

        public InventoryDetail[] Details
        {
            // Each get builds a new array, so editing the returned array does not change the list.
            get { return (_details == null) ? null : _details.ToArray(); }
            // The setter copies the incoming array into a new list, so later edits to the caller's
            // array are not seen. Null puts the summary back in its no-details state.
            set { _details = (value == null) ? null : new List<InventoryDetail>(value); }
        }
    }

    public class InventoryDetail
    {
        public eaCodeType Item;
        public Bool_ex Serialized;
        public eaCodeType Warehouse;
        public eaCodeType Bin;
        public Decimal_ex Quantity;
        public String_ex SerialNumber;
    }

    public class GroupedInventoryDetail
    {
        public eaCodeType Item;
        public Bool_ex Serialized;
        public eaCodeType Warehouse;
        public eaCodeType Bin;
        public Double_ex Quantity;
        public eaCodeType StockType;
    }

    /// <summary>
    /// An item's vendors changed since a time stamp, and the stamp for the next call.
    /// </summary>
    public class ItemVendorListData
    {
        public string TimeStamp;
        private List<ItemVendorListDetail> _details;

        /// <summary>
        /// Works like ItemInventorySummary.addDetail: the list is made on first use, and entries
        /// keep the order they were added in.
        /// </summary>
        public void addDetail(ItemVendorListDetail d)
        {
            if (_details == null)
                _details = new List<ItemVendorListDetail>();
            _details.Add(d);
        }

        public ItemVendorListDetail[] Details
        {
            get { return (_details == null) ? null : _details.ToArray(); }
            set { _details = (value == null) ? null : new List<ItemVendorListDetail>(value); }
        }
    }

    public class ItemVendorListDetail
    {
        public eaCodeType VendorID;
        public String_ex VendorName;
        public String_ex MfgNumber;
        public Bool_ex Active;
    }

    public enum PhysicalInventorySummaryFilter
    {
        All = 0,
        StatusOpen = 1,
        /// <summary>
        /// An alias with the same value 1 as StatusOpen, so the two names compare equal and a
        /// stored value cannot show which name was used.
        /// </summary>
        OPEN_TAGS_ONLY = StatusOpen
    }

    /// <summary>
    /// A physical inventory list and the lines to count.
    /// </summary>
    public class PhysicalInventorySummary
    {
        public string PhysicalInventoryNo;
        public string PhysicalInventoryDescription;
        public string Adjustment;
        public string CreateDate;
        public PhysicalInventoryDetail[] Details;
    }

    public class PhysicalInventoryDetail
    {
        public string Warehouse;
        public string Bin;
        public string Item;
        public bool Serialized;
        public string SerialNumber;
        public string Unit;
    }

    /// <summary>
    /// A count of one line of a physical inventory list: a quantity, or for serialized items the
    /// serial numbers found.
    /// </summary>
    public class PhysicalInventoryCount
    {
        public string PhysicalInventoryList;
        public string Item;
        public string Warehouse;
        public string Bin;
        public bool bSerialized;
        /// <summary>
        /// SerialNums is null and Count is 0 unless set, with no flag to tell an unset Count from a
        /// counted zero.
        /// </summary>
        public string[] SerialNums;
        public decimal Count;
    }
}
