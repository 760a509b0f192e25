/*
 * Collects TONumber entries in an untyped ArrayList. The ArrayList is made on the first add or a
 * non-null assignment, and clearDetails sets it back to null.
 */
namespace WSObjects
{
    public class TONumberList
    {
        private System.Collections.ArrayList _details;

        public void clearDetails()
        {
            if (this._details != null)
            {
                this._details.Clear();
            }
            this._details = null;
        }

        /// <summary>
        /// Returns the index that ArrayList.Add gives the new entry, counted from zero since the
        /// last clear. For example, the first add returns 0.
        /// </summary>
        public int addDetail(TONumber s)
        {
            if (this._details == null)
            {
                this._details = new System.Collections.ArrayList();
            }
            return this._details.Add(s);
        }

        public TONumber[] Details
        {
            get
            {
                if (this._details != null)
                {
                    // The ArrayList is untyped, so it is converted into a typed TONumber array.
                    // The result is null when no entries exist.
                    return ((TONumber[])(this._details.ToArray(typeof(TONumber))));
                }
                return null;
            }
            set
            {
                this.clearDetails();
                if (value != null)
                {
                    this._details = new System.Collections.ArrayList();
                    foreach (TONumber s in value)
                    {
                        this._details.Add(s);
                    }
                }
            }
        }
    }
}
