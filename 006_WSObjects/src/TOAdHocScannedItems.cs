/*
 * Keeps two separate lists of scanned transfer items, one for picked and one for put-away, each
 * created on its first add and set back to null by its clear method. Callers build the lists one
 * item at a time with AddPicked and AddPutaway, or replace a whole list through the Picked and
 * Putaway array properties. Reads through those properties return a new array, so changing it
 * leaves the stored list as it was. ClearAll resets both lists.
 */
using System.Collections.Generic;

namespace WSObjects
{
    public class TOAdHocScannedItems
    {
        /// <summary>
        /// Null until the first AddPicked call or a non-null Picked assignment. ClearPicked makes
        /// it null again.
        /// </summary>
        private System.Collections.Generic.List<TOScannedItem> _pickedup;
        private System.Collections.Generic.List<TOScannedItem> _putaway;

        public void ClearPicked()
        {
            if (this._pickedup != null)
            {
                this._pickedup.Clear();
            }
            this._pickedup = null;
        }

        public void ClearPutaway()
        {
            if (this._putaway != null)
            {
                this._putaway.Clear();
            }
            this._putaway = null;
        }

        public void ClearAll()
        {
            ClearPicked();
            ClearPutaway();
        }

        /// <summary>
        /// Creates the list when none exists, so the first call after construction or ClearPicked
        /// starts it fresh. Duplicate and null items are stored as given.
        /// </summary>
        public void AddPicked(TOScannedItem t)
        {
            if (this._pickedup == null)
            {
                this._pickedup = new System.Collections.Generic.List<TOScannedItem>();
            }
            this._pickedup.Add(t);
        }

        public void AddPutaway(TOScannedItem t)
        {
            if (this._putaway == null)
            {
                this._putaway = new System.Collections.Generic.List<TOScannedItem>();
            }
            this._putaway.Add(t);
        }

        /// <summary>
        /// Returns null when no list exists. Assigning an empty array instead leaves an empty list,
        /// which reads back as an empty array. The setter always clears first, so assigning null
        /// discards every picked item.
        /// </summary>
        public TOScannedItem[] Picked
        {
            get
            {
                if (this._pickedup != null)
                {
                    return (this._pickedup.ToArray());
                }
                return null;
            }
            set
            {
                this.ClearPicked();
                if (value != null)
                {
                    this._pickedup = new System.Collections.Generic.List<TOScannedItem>();
                    foreach (TOScannedItem t in value)
                    {
                        this._pickedup.Add(t);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same rules as Picked, for the put-away list.
        /// </summary>
        public TOScannedItem[] Putaway
        {
            get
            {
                if (this._putaway != null)
                {
                    return (this._putaway.ToArray());
                }
                return null;
            }
            set
            {
                this.ClearPutaway();
                if (value != null)
                {
                    this._putaway = new System.Collections.Generic.List<TOScannedItem>();
                    foreach (TOScannedItem t in value)
                    {
                        this._putaway.Add(t);
                    }
                }
            }
        }
    }
}
