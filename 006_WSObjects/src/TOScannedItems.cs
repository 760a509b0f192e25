/*
 * Carries a summary of scans for one item (pick mode, item, description, scanned and ordered
 * totals) along with the individual scan records. The records live in a private list that starts
 * as null, is created by addDetail or a non-null Details assignment, and is set back to null by
 * clearDetails.
 */
using System.Collections.Generic;

namespace WSObjects
{
    public class TOScannedItems
    {
        private System.Collections.Generic.List<TOScannedItem> _details;

        public WSTypes.Bool_ex PickMode;
        public WSTypes.eaCodeType Item;
        public WSTypes.String_ex ItemDescription;
        public WSTypes.Int_ex TotalScanned;
        public WSTypes.Int_ex TotalOrdered;

        public void clearDetails()
        {
            if (this._details != null)
            {
                this._details.Clear();
            }
            this._details = null;
        }

        public void addDetail(TOScannedItem t)
        {
            if (this._details == null)
            {
                this._details = new System.Collections.Generic.List<TOScannedItem>();
            }
            this._details.Add(t);
        }

        /// <summary>
        /// Returns a new array, or null when no records exist. The setter clears the list before
        /// copying, so assigning null leaves no records. The totals fields are separate and are not
        /// recalculated from Details.
        /// </summary>
        public TOScannedItem[] Details
        {
            get
            {
                if (this._details != null)
                {
                    return (this._details.ToArray());
                }
                return null;
            }
            set
            {
                this.clearDetails();
                if (value != null)
                {
                    this._details = new System.Collections.Generic.List<TOScannedItem>();
                    foreach (TOScannedItem t in value)
                    {
                        this._details.Add(t);
                    }
                }
            }
        }
    }
}
