/*
 * Holds one detail line of a recurring AP voucher and an ordered, growable list of such lines. The
 * detail class is a property bag whose ID fields start at DG.DB.Utils.Basic.IDNull, whose index
 * fields start at Consts.INDEX_INVALID and whose amounts start at zero. Its only behaviour is the
 * GL account protection object, which is built and loaded on first read and then reused. The list
 * class wraps a CoCollection that is created on first use, so callers can add, read, remove and
 * clear without setting anything up first.
 */
using DG.DB;
using DG.Utils;
using DG.DB.Utils.Core;
using DG.Environment;
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
	#region CoAPVoucherRecurringDetail

	[ProgId("CoAPVoucherDetail_NET.CoAPVoucherRecurringDetail")]
	public class CoAPVoucherRecurringDetail : ICoCollectable
	{
		/// <summary>
		/// Cache behind AcctProtection_GLID; it stays null until that property is first read.
		/// </summary>
		private CoGLAcctProtection _objAcctProtection_GLID;

		const string ME_NAME = "CoAPVoucherRecurringDetail";

		#region Constructors

		public CoAPVoucherRecurringDetail()
		{
		} // CoAPVoucherRecurringDetail()
		#endregion Constructors

		#region Properties
		public string Description { get; set; } = string.Empty;
		public int GLID { get; set; } = DG.DB.Utils.Basic.IDNull;
		/// <summary>
		/// Loads the protection settings for the APVoucherDetails GLID column on the first get and
		/// returns the same instance on every later get, so only one Load call is made per detail
		/// object.
		/// </summary>
		public CoGLAcctProtection AcctProtection_GLID
		{
			get
			{
				if (_objAcctProtection_GLID == null)
				{
					_objAcctProtection_GLID = new CoGLAcctProtection();
					_objAcctProtection_GLID.Load("APVoucherDetails", "GLID");
				}
				return _objAcctProtection_GLID;
			}
		} // AcctProtection_GLID


		public string AcctNumber { get; set; } = string.Empty;
		public string AcctName { get; set; } = string.Empty;


		public int DeptID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public string DeptNumber { get; set; } = string.Empty;
		public string DeptName { get; set; } = string.Empty;


		public int TaxCodeID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public bool ExcludeFromTermsDisc { get; set; } = false;

		public currency Amount { get; set; } = (currency)0;
		/// <summary>
		/// Starts at 1, unlike the ID fields, which start at IDNull.
		/// </summary>
		public int TaxFlagID { get; set; } = 1;
		public bool Taxable { get; set; } = false;

		public int DetailID { get; set; } = DG.DB.Utils.Basic.IDNull;

		// Used for report queries
		public int BranchID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public string BranchNumber { get; set; } = string.Empty;
		public string BranchName { get; set; } = string.Empty;

		public int DivisionID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public string DivisionNumber { get; set; } = string.Empty;
		public string DivisionName { get; set; } = string.Empty;

		public int JobID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public string JobNumber { get; set; } = string.Empty;

		public int TaxExemptCodeID { get; set; } = DG.DB.Utils.Basic.IDNull;


		public currency AmountDistributed { get; set; } = (currency)0;
		public int IndexOfLargestDistributedDetail { get; set; } = Consts.INDEX_INVALID;
		public currency LargestDistributedDetailAmount { get; set; } = (currency)0;
		public int IndexOfLargestSingleQuantityDistributedDetail { get; set; } = Consts.INDEX_INVALID;
		public currency LargestSingleQuantityDistributedDetailAmount { get; set; } = (currency)0;

		// AP Voucher Additional Columns
		public int TaxFlag { get; set; }

		// AP Voucher Mid Stream Additional Columns
		public int TaxUtilityTaxAuthorityID { get; set; } = DG.DB.Utils.Basic.IDNull;
		#endregion Properties
	}
    #endregion CoAPVoucherRecurringDetail

    #region CoAPVoucherRecurringDetails
	[ProgId("CoAPVoucherDetails_NET.CoAPVoucherRecurringDetails")]
	public class CoAPVoucherRecurringDetails
	{
		CoCollection<CoAPVoucherRecurringDetail> _m_col;
		/// <summary>
		/// Creates the collection on first access, so Count, the indexer, Add, Remove and Clear all
		/// work on a new instance; the setter can replace the whole list, including with null,
		/// which the next get turns into a new empty collection.
		/// </summary>
		private CoCollection<CoAPVoucherRecurringDetail> _col
		{
			get
			{
				if (_m_col == null)
					_m_col = new CoCollection<CoAPVoucherRecurringDetail>();
				return _m_col;
			}
			set
			{
				_m_col = value;
			}
		}
		
		#region Count, this[int i]

		public int Count
		{
			get 
			{
				return _col.Count;
			}
		} // Count
		
		public CoAPVoucherRecurringDetail this[int i]
		{
			get
			{
				return _col[i];
			} // get
		} // this[]
		#endregion Count, this[int i]

		#region Add(), Remove(), Clear()
		
		/// <summary>
		/// Returns the collection's count after the append, not an index; adding to an empty list
		/// returns 1.
		/// </summary>
		public int Add(CoAPVoucherRecurringDetail detail)
		{
			_col.Add(detail);
			return _col.Count;
		} // Add()

		/// <summary>
		/// vIndex goes to CoCollection.Remove unchanged, so it uses the same index base as this[].
		/// </summary>
		public void Remove(int vIndex)
		{
			_col.Remove(vIndex);
		} // Remove()

		public void Clear()
		{
			_col.Clear();
		} // Clear()
        #endregion Add(), Remove(), Clear()
    }
	#endregion CoAPVoucherRecurringDetails
}
