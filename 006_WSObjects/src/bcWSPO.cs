/*
 * Data carriers returned by the PO receiving methods: POData with POLineItemData lines,
 * POLineItemsDataDetailed with per-line POLineItemDataDetailed entries, PONumberList with PONumber
 * hits, and POReceiptStatus with POReceiptItemDups rows. Each collection class keeps a private
 * list that addDetail (or addItem) creates on first use. It exposes that list through an array
 * property whose getter returns a new array, or null when nothing was added or after a clear. The
 * setter clears first and then copies the given array, so setting null leaves the property null,
 * while setting an empty array gives an empty array.
 */
using System;
using System.Collections.Generic;


namespace WSObjects
{
    // Contains all the PO data to be displayed
    public class POData
    {
        #region Public Members
        /// <summary>
        /// getPOData sets PO.ID from the requested ID and PO.Code from the PONumber column.
        /// </summary>
        public WSTypes.eaCodeType PO;                       // PO Object
        public WSTypes.String_ex Description;               // Description of the PO
        public WSTypes.DateTime_ex PODate;                  // Date of the PO
        /// <summary>
        /// Filled from APVendors.VendorName; stays null until assigned.
        /// </summary>
        public string VendorName = null;                    // Name of the PO Vendor

        /// <summary>
        ///  Detail line Item(s)
        /// </summary>
        public POLineItemData[] Details
        {
            // The array is new on every read, so changes to it don't reach _details, though its
            // elements are the same objects.
            get { return (_details == null) ? null : _details.ToArray(); }
            set
            {
                clearDetails();
                if (value != null)
                {
                    _details = new List<POLineItemData>();                                        //array.
                    foreach (POLineItemData o in value)
                        _details.Add(o);
                }
            }//Set
        }//Details
        #endregion Public Members

        #region Detail Methods
        // Reset (delete) detail items.
        public void clearDetails()
        {
            if (_details != null)
                _details.Clear();
            // After a clear the getter yields null, not an empty array.
            _details = null;
        }//clearDetails

        // Add to detail item
        public void addDetail(POLineItemData p)
        {
            if (_details == null)
                _details = new List<POLineItemData>();
            _details.Add(p);
        }//addDetail
        #endregion Detail Methods

        #region Private Members
        private List<POLineItemData> _details;
        #endregion Private Members
    }//POData

    public class POLineItemData
    {
        public WSTypes.eaCodeType Item;
        /// <summary>
        /// Open quantity summed over all of the PO's lines for this item (Quantity - Canceled -
        /// Received).
        /// </summary>
        public WSTypes.Int_ex QtyRemaining;
        /// <summary>
        /// Sum of the scans recorded in POQReceiptDetails for this item; 0 when there are none.
        /// </summary>
        public WSTypes.Int_ex QtyScanned;                
    }//POLineItemData
    
    public class POLineItemDataDetailed
    {
        public int LineItemNumber;        // PO detail line ID
        public string Description;    // line description
        public string Remarks;          // line remarks
        public string Notes;      // line notes
        /// <summary>
        /// Open quantity of this one line only, not summed, so it can be 0.
        /// </summary>
        public WSTypes.Int_ex QtyRemaining;
    }//POLineItemDataDetailed

    public class POLineItemsDataDetailed
    {
        #region Public Members

        /// <summary>
        /// One value for the whole object, because every entry in Details belongs to this one item.
        /// </summary>
        public string Item;    // Item code

        /// <summary>
        ///  Detail line Item(s)
        /// </summary>
        public POLineItemDataDetailed[] Details
        {
            get { return (_details == null) ? null : _details.ToArray(); }
            set
            {
                clearDetails();
                if (value != null)
                {
                    _details = new List<POLineItemDataDetailed>();                                        //array.
                    foreach (POLineItemDataDetailed o in value)
                        _details.Add(o);
                }
            }//Set
        }//Details
        #endregion Public Members

        #region Detail Methods
        // Reset (delete) detail items.
        public void clearDetails()
        {
            if (_details != null)
                _details.Clear();
            _details = null;
        }//clearDetails

        // Add to detail item
        public void addDetail(POLineItemDataDetailed p)
        {
            if (_details == null)
                _details = new List<POLineItemDataDetailed>();
            _details.Add(p);
        }//addDetail
        #endregion Detail Methods

        #region Private Members
        private List<POLineItemDataDetailed> _details;
        #endregion Private Members
    }//POLineItemsDataDetailed
        
    public class PONumber
    {
        public int POID;  
        public string PONum;
    }
    public class PONumberList
    {
        #region Public Members
        public PONumber[] Details
        {
            // ArrayList holds plain objects, so ToArray(typeof(PONumber)) is what produces an
            // array that the cast to PONumber[] accepts.
            get { return (_details == null) ? null : (PONumber[])_details.ToArray(typeof(PONumber)); }
            set
            {
                clearDetails();
                if (value != null)
                {
                    _details = new System.Collections.ArrayList();                                        //array.
                    foreach (PONumber o in value)
                        _details.Add(o);
                }
            }//Set
        }//Details
        #endregion Public Members

        #region Detail Methods
        // Reset (delete) detail items.
        public void clearDetails()
        {
            if (_details != null)
                _details.Clear();
            _details = null;
        }//clearDetails

        // Add to detail item
        public int addDetail(PONumber pn)
        {
            if (_details == null)
                _details = new System.Collections.ArrayList();
            // Returns the index at which the entry was stored, as ArrayList.Add does, starting at
            // 0.
            return _details.Add(pn);
        }//addDetail
        #endregion Detail Methods

        #region Private Members
        private System.Collections.ArrayList _details;
        #endregion Private Members
    }//PONumberList

    /// <summary>
    /// One row returned by WS_POSaveReceiptDetail; Item carries both the ID and the code read from
    /// that row.
    /// </summary>
    public class POReceiptItemDups
    {
        public WSTypes.eaCodeType Item;
        public WSTypes.String_ex Description;
        public WSTypes.String_ex SerialNumber;
        public WSTypes.Bool_ex WasParsed;
        public WSTypes.Int_ex Quantity;
    }//POReceiptItemDups

    public class POReceiptStatus
    {
        /// <summary>
        /// Holds ResultID from the first row that WS_POSaveReceiptDetail returns, and sMsg holds
        /// that row's ResultMsg.
        /// </summary>
        public int iMsg;            // i = integer
        public string sMsg;

        // Contains Duplicate Items found when attempting to save the data.
        // Collection
        public POReceiptItemDups[] Items
        {
            // Includes every returned row, the first one too, even though that row also supplied
            // iMsg and sMsg.
            get { return (_details == null) ? null : _details.ToArray(); }
            set
            {
                clearItems();
                if (value != null)
                {
                    _details = new List<POReceiptItemDups>();                                        //array.
                    foreach (POReceiptItemDups o in value)
                        _details.Add(o);
                }
            }//Set
        }//Items


        // Reset (delete) items.
        public void clearItems()
        {
            if (_details != null)
                _details.Clear();
            _details = null;
        }//clearItems

        // Add to item
        public void addItem(POReceiptItemDups p)
        {
            if (_details == null)
                _details = new List<POReceiptItemDups>();
            _details.Add(p);
        }//addItem

        // Private Members
        private List<POReceiptItemDups> _details;
    }//POReceiptStatus

}//WSObjects
