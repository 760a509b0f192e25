/*
 * Sales order counterparts of the PO carriers. SONumberList holds SONumber search hits, SOData
 * holds an SO header with SOLineItemData lines, and SOLineItemsDetailData holds one item's header
 * values with SOLineItemDetailData rows. SOScanResults and SOSuggestedItem are plain field holders
 * with no behaviour. The collection classes share one pattern: addDetail creates the private list
 * on first use, the array getter returns a new array or null, and the setter clears and then
 * copies.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace WSObjects
{
    public class SONumber
    {
        public int SOID;
        public string SONum;
    }
    public class SONumberList
    {
        #region Public Members

        /// <summary>
        ///  Gets or sets the Array of Details.
        /// </summary>
        public SONumber[] Details
        {
            // ArrayList stores plain objects, so ToArray(typeof(SONumber)) is what makes the cast
            // to SONumber[] succeed.
            get { return (_details == null) ? null : (SONumber[])_details.ToArray(typeof(SONumber)); }
            set
            {
                clearDetails();
                if (value != null)
                {
                    _details = new System.Collections.ArrayList();                                
                    foreach (SONumber o in value)
                        _details.Add(o);
                }
            }//Set
        }//Details
        #endregion Public Members

        #region Detail Methods


        /// <summary>
        /// Resets (deletes) the Details collection.
        /// </summary>
        public void clearDetails()
        {
            if (_details != null)
                _details.Clear();
            // Setting the list to null means Details reads as null afterwards, not as an empty
            // array.
            _details = null;
        }//clearDetails


        /// <summary>
        /// Adds to the Detail Collections.
        /// </summary>
        /// <param name="s">The SO Wrapper class that will be added.</param>
        public int addDetail(SONumber s)
        {
            if (_details == null)
                _details = new System.Collections.ArrayList();
            // Returns the new entry's index from ArrayList.Add, starting at 0.
            return _details.Add(s);
        }//addDetail

        #endregion Detail Methods


        #region Private Members

        /// <summary>
        /// Untyped, unlike the List&lt;T&gt; fields in the other classes; only addDetail and the
        /// Details setter add to it, and both add SONumber objects only.
        /// </summary>
        private ArrayList _details;

        #endregion Private Members
    }//SONumberList

    public class SOData
    {
        #region Public Members
        public WSTypes.eaCodeType SO;                       // SO Object
        public WSTypes.String_ex Description;               // Description of the SO
        public WSTypes.DateTime_ex SODate;                  // Date of the SO
        /// <summary>
        /// Stays null until assigned.
        /// </summary>
        public string CustomerName = null;                  // Name of the SO Customer

        /// <summary>
        ///  Detail line Item(s)
        /// </summary>
        public SOLineItemData[] Details
        {
            // A new array on every read, so edits to it don't change the stored lines, though its
            // elements are the same objects; null when no line was added.
            get { return (_details == null) ? null : _details.ToArray(); }
            set
            {
                clearDetails();
                if (value != null)
                {
                    _details = new List<SOLineItemData>();                                        //array.
                    foreach (SOLineItemData o in value)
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
        public void addDetail(SOLineItemData s)
        {
            if (_details == null)
                _details = new List<SOLineItemData>();
            _details.Add(s);
        }//addDetail
        #endregion Detail Methods

        #region Private Members
        private List<SOLineItemData> _details;
        #endregion Private Members
    }//SOData

    public class SOLineItemData
    {
        public WSTypes.eaCodeType Item;
        public WSTypes.Int_ex QtyRemaining;
        public WSTypes.String_ex Warehouse;
        public WSTypes.String_ex Bin;
        public WSTypes.String_ex SerialNumber;
        public WSTypes.Int_ex ScannedQty;
    }//SOLineItemData

    public class SOLineItemsDetailData
    {
        #region Public Members

        /// <summary>
        ///  Detail line Item(s)
        /// </summary>
        /// 
        public SOLineItemDetailData[] Details
        {
            // Follows the same copy-on-read rule, and returns null after clearDetails or when no
            // row was ever added.
            get { return (_details == null) ? null : _details.ToArray(); }
            set
            {
                clearDetails();
                if (value != null)
                {
                    _details = new List<SOLineItemDetailData>();                                        //array.
                    foreach (SOLineItemDetailData o in value)
                        _details.Add(o);
                }
            }//Set
        }//Details

        /// <summary>
        /// These header values sit beside Details and are set on their own; clearing or replacing
        /// Details leaves them unchanged.
        /// </summary>
        public string sItem;
        public string sDescription; 
        public int Qty;
        public int Scanned;
        
        #endregion Public Members

        #region Detail Methods
        // Reset (delete) detail items.
        public void clearDetails()
        {
            if (_details != null)
                _details.Clear();
            // Dropping the list makes the next addDetail start a new one.
            _details = null;
        }//clearDetails

        // Add to detail item
        public void addDetail(SOLineItemDetailData s)
        {
            if (_details == null)
                _details = new List<SOLineItemDetailData>();
            _details.Add(s);
        }//addDetail
        #endregion Detail Methods

        #region Private Members
        private List<SOLineItemDetailData> _details;
        #endregion Private Members
    }//SOLineItemsDetailData

    public class SOLineItemDetailData
    {
        public WSTypes.Int_ex SOQID;
        public WSTypes.eaCodeType Item;
        public WSTypes.Int_ex QtyScanned;
        public WSTypes.String_ex Warehouse;
        public WSTypes.String_ex Bin;
        public WSTypes.String_ex SerialNumber;
    }//SOLineItemDetailData

    /// <summary>
    /// Three independent fields with no logic of their own; nothing in this class ties Results,
    /// GoBack and DoNext together.
    /// </summary>
    public class SOScanResults
    {
        public WSTypes.Int_ex Results;
        public WSTypes.Int_ex GoBack;
        public WSTypes.String_ex DoNext;
    }//SOScanResults
    
    /// <summary>
    /// Pairs a quantity with an item kept as a string code, not as an eaCodeType.
    /// </summary>
    public class SOSuggestedItem
    {
        public WSTypes.Int_ex Quantity;  
        public WSTypes.String_ex Item;  
    }//SOSuggestedItem
}//WSObjects
