/*
 * Plain data holders for item lists, inventory locations and item prices. ItemListData keeps its
 * details in an untyped ArrayList and hands them out as a typed ItemListDetail array.
 */
using System;
using WSObjects.WSTypes;

namespace WSObjects
{
    public class ItemListData
    {
        public string TimeStamp;
        /// <summary>
        /// Stays null until the first addDetail or a non-null Details set. That lets the getter
        /// return null when there is no list and an empty array when the list is empty.
        /// </summary>
        private System.Collections.ArrayList _details;

        public void clearDetails()
        {
            if (this._details != null)
                _details.Clear();
            // Nulled after Clear so that Details reads as null afterwards, not as an empty array.
            this._details = null;
        }

        public Int32 addDetail(ItemListDetail dt)
        {
            if (this._details == null)
                this._details = new System.Collections.ArrayList();

            // ArrayList.Add returns the index of the new entry: 0 for the first detail, 1 for the
            // second.
            return this._details.Add(dt);
        }

        public ItemListDetail[] Details
        {
            get
            {
                if (this._details != null)
                    return (ItemListDetail[])_details.ToArray(typeof(ItemListDetail));
                return null;
            }
            set
            {
                clearDetails();
                // A null value leaves the list null. An empty array gives an empty list, whose
                // getter then returns an empty array.
                if (value != null)
                {
                    this._details = new System.Collections.ArrayList();
                    foreach (ItemListDetail dt in value)
                        _details.Add(dt);
                }
            }
        }
    }
    public class ItemListDetail
    {
        public eaCodeType Item;
        public Bool_ex Active;
    }

    public class eaInventoryLocation
    {
        public eaCodeType Warehouse;
        public eaCodeType Bin;
    }

    public class ItemPriceData
    {
        public eaCodeType Item;
        public Double_ex Price;
    }
}
