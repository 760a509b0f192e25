/*
 * Holds the header of a transfer order (code, description and date) together with its line items.
 * The lines sit in a private list that is created by addDetail or the Details setter and dropped
 * by clearDetails.
 */
using System.Collections.Generic;

namespace WSObjects
{
    public class TOData
    {
        private System.Collections.Generic.List<TOLineItemData> _details;

        public WSTypes.eaCodeType TO;
        public WSTypes.String_ex Description;
        public WSTypes.DateTime_ex TODate;

        public void clearDetails()
        {
            if (this._details != null)
            {
                this._details.Clear();
            }
            this._details = null;
        }

        public void addDetail(TOLineItemData t)
        {
            if (this._details == null)
            {
                this._details = new System.Collections.Generic.List<TOLineItemData>();
            }
            this._details.Add(t);
        }

        /// <summary>
        /// Returns a new array, or null when no lines exist. Assigning an array replaces every
        /// line, and assigning null removes them all.
        /// </summary>
        public TOLineItemData[] Details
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
                    this._details = new System.Collections.Generic.List<TOLineItemData>();
                    foreach (TOLineItemData t in value)
                    {
                        this._details.Add(t);
                    }
                }
            }
        }
    }
}
