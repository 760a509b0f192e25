/*
 * Holds one charge account's details together with its latest charge transaction, loading them
 * from ARChargeAccounts or ARChargeAccountTransactions and writing them back. Loading goes through
 * LoadByRS, LoadByID or LoadByTransaction, and each one ends in CreateClone, which copies the
 * loaded values into a snapshot held in _oClone. IsDirty later compares the current properties
 * against that snapshot, and SaveTransaction uses the answer, with the preserve-reference flag, to
 * choose among insert, update and adding a link row. The destination type picks which of five link
 * tables joins a transaction to its parent record, and the matching parent ID property supplies
 * the key.
 */
namespace DG.EA.BL
{
	using System;
	using System.Data;
	using DG;
	using DG.DB;
	using DG.DB.Utils;
	using DG.Environment;
	using DG.Resources;
	using DG.Utils;
	using DG.Utils.Errors;

	/// <summary>
	/// The ProgId lets COM clients create this class by that name; the class also takes part in
	/// collections through ICoCollectable.
	/// </summary>
	[System.Runtime.InteropServices.ProgId("CoARChargeAccount_NET.CoARChargeAccount")]
	public class CoARChargeAccount : DG.Utils.ICoCollectable
	{
		/// <summary>
		/// Used as the resource section name when ExpDateMMYYYY looks up its date format string.
		/// </summary>
		private const string ME_NAME = "CoARChargeAccount";

		// Instance Variables
		private int _iChargeAccountID = 0;
		/// <summary>
		/// Zero means no transaction row exists yet, so the next SaveTransaction inserts one and
		/// stores the new ID here.
		/// </summary>
		private int _iChargeAccountTransactionID = 0;
		private int _iChargeAccountTypeID = 0;
		/// <summary>
		/// Derived from the type ID only inside LoadByRS and LoadByTransaction; setting
		/// ChargeAccountTypeID later does not recompute it.
		/// </summary>
		private bool _bIsACHType = false;
		private int _iCustomerID = 0;
		private string _sNameOnAccount = "";
		private string _sAddress = "";
		private string _sCity = "";
		private string _sState = "";
		private string _sZip = "";
		private string _sPhone = "";
		private string _sAccountNumber = "";
		private string _sChargeAccountInfo = "";
		/// <summary>
		/// Basic.DateNull marks an unset date; both save methods write Consts.SQLSERVER_MIN_DATE in
		/// its place.
		/// </summary>
		private DateTime _dExpDate = Basic.DateNull;
		private string _sRemarks = "";
		/// <summary>
		/// Holds the value after _oProcess.DeProcess, while the field below holds the hex text read
		/// from the binary column before that step.
		/// </summary>
		private string _sPaymentAccountID = "";
		private string _sBnPaymentAccountID = "";
		private int _iCCVaultID = 0;
		private bool _bDelayedAuthorization = false;
		private string _sAuthorizationNumber = "";
		private string _sTransactionNumber = "";
        private string _sReferenceNumber = "";
		/// <summary>
		/// Kept as a double here and cast to DG.DB.currency only when SaveTransaction writes the
		/// TempAmount column.
		/// </summary>
		private double _dTempAmount = 0;
		private int _iResultCode = 0;
		/// <summary>
		/// Loaded from and saved to the column named Results, not ResultDescription.
		/// </summary>
		private string _sResultDescription = "";

		// Parent calling information
		private int _iSOID = 0;
		private int _iInvoiceID = 0;
		private int _iWorkOrderID = 0;
		private int _iReportBillGroupID = 0;
        private int _iReceiptID = 0;
		/// <summary>
		/// Has no initializer, so it starts as 0, which is cadtARCustomer; neither the
		/// LoadByTransaction switch nor the SaveTransaction switch has a case for that value.
		/// </summary>
		private enumChargeAccountDestType _nChargeAccountDestType;

		// Utility Access Objects
		private CoProcess _oProcess = new CoProcess();
		
		// Clone Object
		private CoARChargeAccount _oClone = null;
		/// <summary>
		/// Set only through SetNewChargeAccountDest; when true, SaveTransaction adds a link row
		/// even for an existing transaction.
		/// </summary>
		private bool _bPreserveRef = false;

		public CoARChargeAccount()
		{
			// The constructor leaves _oClone null, so a new, unloaded object always counts as
			// dirty.
			ResetValues();
		}

		~ CoARChargeAccount()
		{
			// The finalizer only runs Dispose, which drops the two object references and releases
			// nothing else.
			Dispose();
		}

		public void Dispose()
		{
			_oProcess = null;
			_oClone = null;
		}

		#region Exported Functionality
        public int WorkOrderID
        {
            get { return _iWorkOrderID; }
            set { _iWorkOrderID = value; }
        }

        public int ReportBillGroupID
        {
            get { return _iReportBillGroupID; }
            set { _iReportBillGroupID = value; }
        }

        public int SOID
        {
            get { return _iSOID; }
            set { _iSOID = value; }
        }

        public int InvoiceID
        {
            get { return _iInvoiceID; }
            set { _iInvoiceID = value; }
        }

        public int ReceiptID
        {
            get { return _iReceiptID; }
            set { _iReceiptID = value; }
        }

		public int CustomerID
		{
			get {return _iCustomerID;}
            set { _iCustomerID = value; }
		}

		public int ChargeAccountID
		{
			get {return _iChargeAccountID;}
			set {_iChargeAccountID = value;}
		}

		public int ChargeAccountTransactionID
		{
			get {return _iChargeAccountTransactionID;}
            set { _iChargeAccountTransactionID = value; }
		}

		public int ChargeAccountTypeID
		{
			get {return _iChargeAccountTypeID;}
			set {_iChargeAccountTypeID = value;}
		}

		public string Remarks
		{
			get {return _sRemarks;}
			set {_sRemarks = value;}
		}

		public string NameOnAccount
		{
			get {return _sNameOnAccount;}
			set {_sNameOnAccount = value;}
		}

		public string Address
		{
			get {return _sAddress;}
			set {_sAddress = value;}
		}

		public string City
		{
			get {return _sCity;}
			set {_sCity = value;}
		}

		public string State
		{
			get {return _sState;}
			set {_sState = value;}
		}

		public string Zip
		{
			get {return _sZip;}
			set {_sZip = value;}
		}

		public string Phone
		{
			get {return _sPhone;}
			set {_sPhone = value;}
		}
		
		public string PaymentAccountID
		{
			get {return _sPaymentAccountID;}
			set {_sPaymentAccountID = value;}
		}

		public string BnPaymentAccountID
        {
			get {return _sBnPaymentAccountID;}
            set { _sBnPaymentAccountID = value; }
		}

		public int CCVaultID
		{
			get {return _iCCVaultID;}
			set {_iCCVaultID = value;}
		}

		public string AccountNumber
		{
			get {return _sAccountNumber;}
			set {_sAccountNumber = value;}
		}

		public string ChargeAccountInfo
		{
			get {return _sChargeAccountInfo;}
			set {_sChargeAccountInfo = value;}
		}

		public string TransactionNumber
		{
			get {return _sTransactionNumber;}
			set {_sTransactionNumber = value;}
		}

		public string AuthorizationNumber
		{
			get {return _sAuthorizationNumber;}
			set {_sAuthorizationNumber = value;}
		}

        public string ReferenceNumber
        {
            get { return _sReferenceNumber; }
            set { _sReferenceNumber = value; }
        }

		public bool DelayedAuthorization
		{
			get {return _bDelayedAuthorization;}
			set {_bDelayedAuthorization = value;}
		}

		public DateTime ExpDate
		{
			get {return _dExpDate;}
			set {_dExpDate = value;}
		}

		public string ExpDateMMYYYY
		{
			// The format string comes from the resource entry DateTimeFormatMonthAndYear under
			// ME_NAME, and it is applied even when the date is still Basic.DateNull.
			get {return _dExpDate.ToString(Strings.StringGet(ME_NAME, "DateTimeFormatMonthAndYear"));}
		}

		public string ExpDateShort
		{
			// Uses the current culture's short date pattern.
			get {return _dExpDate.ToShortDateString();}
		}

		// This is being supported NOT because ChargeAccountDestType was exposed
		// but BECAUSE the CoARReceipt and CoSOOrder and other classes
		// support it and the super-api has these classes already calling this 
		// class (since originally those classes did actually call the CoARChargeAccount).
		public enumChargeAccountDestType SetChargeAccountDestType
		{
			// Write-only; it sets the destination type without touching _bPreserveRef, unlike
			// SetNewChargeAccountDest.
			set {_nChargeAccountDestType = value;}
		}

		public enumChargeAccountDestType ChargeAccountDestType
		{
			get {return _nChargeAccountDestType;}
		}

		// This would be a carry-over for the import of CoARCharge since there 
		// isn't (currently) a ChargeType class
		public System.Object ChargeType
		{
			get
			{
				throw new NotSupportedException("ChargeType is not supported in this version of the web build of coshEABL");
			}
			set
			{
				throw new NotSupportedException("ChargeType is not supported in this version of the web build of coshEABL");
			}
		}

		public double TempAmount
		{
			get {return _dTempAmount;}
			set {_dTempAmount = value;}
		}

		public int ResultCode
		{
			get {return _iResultCode;}
			set {_iResultCode = value;}
		}

		public string ResultDescription
		{
			get {return _sResultDescription;}
			set {_sResultDescription = value;}
		}

		public bool IsACHType
		{
			get {return _bIsACHType;}
			set {_bIsACHType = value;}
		}

		// This object shares the CoARChargeAccount protocol that it uses to pass information 
		// between this class (coshEABL.CoARReceipt) and its caller 
		// (coshEABL.CoARReceiptTransaction).
		public CoARChargeAccount Clone
		{
			get 
			{
				// Returns the live snapshot from the last CreateClone, or null before any load;
				// changing the returned object changes what IsDirty compares against.
				return _oClone;
			}
		}

		public bool ProcessCharge(currency Amount, string TransType)
		{
			// Forwards with an empty customer string.
			return ProcessCharge(Amount, TransType, "");
		}
			
		public bool ProcessCharge(currency Amount, string TransType, string sCustomer)
		{
			throw new NotSupportedException("ProcessCharge is not supported in this version of the web build of coshEABL");
		}

		/// <summary>
		/// This method will re-assigned the "Destination" type of the charge account.  This method is
		/// called (with 'false' for preserve ref) by ARReceipt itself when turning a credit
		/// into a payment.
		/// </summary>
		public void SetNewChargeAccountDest(int iNewDest, bool bPreserveRef)
		{
			_bPreserveRef = bPreserveRef;
			// The int is cast with no range check; for example, 4 becomes
			// cadtARInvoiceTransaction, and values outside 0 to 5 match no case in the link-table
			// switches.
			_nChargeAccountDestType = (enumChargeAccountDestType)iNewDest;
		}

		public void LoadByRS(Results rs)
		{
			// Clearing first removes the transaction and parent fields left by an earlier load,
			// since this method reads only account columns.
			ResetValues();		
			_iChargeAccountID = rs.FieldValueInt("ChargeAccountID");
			_iChargeAccountTypeID = rs.FieldValueInt("ChargeAccountTypeID");
			// The ACH flag is true only for type IDs 6 and 7.
			_bIsACHType = (_iChargeAccountTypeID == 6) || (_iChargeAccountTypeID == 7); 
			_iCustomerID = rs.FieldValueInt("CustomerID");
			_sNameOnAccount = rs.FieldValueString("Name");
			_sAddress = rs.FieldValueString("Address");
			_sCity = rs.FieldValueString("City");
			_sState = rs.FieldValueString("State");
			_sZip = rs.FieldValueString("Zip");
			_sPhone = rs.FieldValueString("Phone");
			_sAccountNumber = rs.FieldValueString("CardNumber");
			_sChargeAccountInfo = rs.FieldValueString("ChargeAccountInfo");
			_dExpDate = rs.FieldValueDateTime("ExpDate");
			_sRemarks = rs.FieldValueString("Remarks");
			// The binary column is read in a separate query as hex text, and DeProcess then turns
			// it into PaymentAccountID.
			_sBnPaymentAccountID = Connection.LoadBinaryToHex("SELECT BnPaymentAccountID FROM ARChargeAccounts WHERE ChargeAccountID = " + _iChargeAccountID.ToString());
			_sPaymentAccountID = _oProcess.DeProcess(_sBnPaymentAccountID);
			// Read with NZFieldValueInt, unlike the other integer columns.
			_iCCVaultID = rs.NZFieldValueInt("CCVaultID");

			// Taking the snapshot right after loading makes IsDirty start out false.
			CreateClone();
		}

		public void LoadByID(int iChargeAccountID)
		{
			// IDs of zero or below skip the query, so the current values stay in place, but a
			// fresh snapshot is still taken below.
			if (iChargeAccountID > 0)
			{
				Results rs;

				if(Connection.ExecuteSQLStringWithRs(new SQLString("SELECT * FROM ARChargeAccounts WHERE ChargeAccountID = " + iChargeAccountID.ToString()), out rs))
				{
					LoadByRS(rs);
				}
				// The results are closed whether or not the query succeeded; when it did, LoadByRS
				// has already taken a snapshot, and the one below replaces it with equal values.
				Connection.CloseResults(rs);
				rs = null;
			}			
			CreateClone();
		}

		public void LoadByTransaction(int iTransactionID, enumChargeAccountDestType nChargeAccountDestType)
		{
			ResetValues();	
			// Stored after ResetValues, which leaves the destination type alone; the switch and
			// later saves rely on it.
			_nChargeAccountDestType = nChargeAccountDestType;
			// The [@TABLENAME] and [@IDFIELD] placeholders are filled by the switch below, and the
			// descending CreateDate order puts the newest transaction first, which is the only row
			// read.
			SQLString SQL = new SQLString(
				 "SELECT cat.*\r\n" + 
				"FROM ARChargeAccountTransactions cat \r\n" + 
				"INNER JOIN [@TABLENAME] ct ON ct.ChargeAccountTransactionID = cat.ChargeAccountTransactionID \r\n" + 
				"WHERE ct.[@IDFIELD] = " + iTransactionID.ToString() + "\r\n" + 
				"ORDER BY cat.CreateDate DESC ");
			// For example, cadtARInvoiceTransaction with 42 joins ARInvoiceChargeTransactions on
			// InvoiceID = 42 and also sets InvoiceID to 42 for a later SaveTransaction.
			switch(nChargeAccountDestType)
			{
				case enumChargeAccountDestType.cadtSCWorkOrderTransaction:
					SQL.addPreparedString("@TABLENAME", "SCWorkOrderChargeTransactions");
					SQL.addPreparedString("@IDFIELD", "WorkOrderID");
					_iWorkOrderID = iTransactionID;
					break;
				case enumChargeAccountDestType.cadtSCReportBillGroupTransaction:
					SQL.addPreparedString("@TABLENAME", "SCReportBillGroupChargeTransactions");
					SQL.addPreparedString("@IDFIELD", "ReportBillGroupID");
					_iReportBillGroupID = iTransactionID;
					break;
				case enumChargeAccountDestType.cadtARInvoiceTransaction:
					SQL.addPreparedString("@TABLENAME", "ARInvoiceChargeTransactions");
					SQL.addPreparedString("@IDFIELD", "InvoiceID");
					_iInvoiceID = iTransactionID;
					break;
				case enumChargeAccountDestType.cadtSOOrderTransaction:
					SQL.addPreparedString("@TABLENAME", "SOOrderChargeTransactions");
					SQL.addPreparedString("@IDFIELD", "SOID");
					_iSOID = iTransactionID;
					break;
				case enumChargeAccountDestType.cadtARReceiptTransaction:
					SQL.addPreparedString("@TABLENAME", "ARReceiptChargeTransactions");
					SQL.addPreparedString("@IDFIELD", "ReceiptID");
					_iReceiptID = iTransactionID;
					break;
				default:
					// Any other destination, cadtARCustomer included, replaces the query with a
					// lookup of ChargeAccountID -1, so the fields keep their reset values unless
					// such a row exists.
					SQL.Reset();
					SQL.Append("SELECT * FROM ARChargeAccounts WHERE ChargeAccountID = -1");
					break;
			}
			
			Results rs;
			if (Connection.ExecuteSQLStringWithRs(SQL, out rs))
			{
				_iChargeAccountTransactionID = rs.FieldValueInt("ChargeAccountTransactionID");
			    _iChargeAccountID = rs.NZFieldValueInt("ChargeAccountID");
			    // When the transaction row has no account ID, the account is found instead as the
			    // ARChargeAccounts row sharing its nonzero BnPaymentAccountID.
			    if (_iChargeAccountID < 1)
			    {
			        // Get credit card charge accountid (ex: vault has lost pertient info like card numbeer)
			        _iChargeAccountID = Connection.GetSingleDBValueNZInt("a.ChargeAccountID", "ARChargeAccounts a INNER JOIN ARChargeAccountTransactions t ON t.BnPaymentAccountID = a.BnPaymentAccountID ",
				        "t.BnPaymentAccountID <> 0 AND t.ChargeAccountTransactionID = " + _iChargeAccountTransactionID.ToString());
			    }
				_iChargeAccountTypeID = rs.FieldValueInt("ChargeAccountTypeID");
			    _bIsACHType = (_iChargeAccountTypeID == 6) || (_iChargeAccountTypeID == 7); 
				_sNameOnAccount = rs.FieldValueString("Name");
				_sAddress = rs.FieldValueString("Address");
				_sCity = rs.FieldValueString("City");
				_sState = rs.FieldValueString("State");
				_sZip = rs.FieldValueString("Zip");
				_sPhone = rs.FieldValueString("Phone");
				_sAccountNumber = rs.FieldValueString("CardNumber");
				_sChargeAccountInfo = rs.FieldValueString("ChargeAccountInfo");
				_dExpDate = rs.FieldValueDateTime("ExpDate");
                // Unlike LoadByRS, the binary value here comes from the transaction row, not the
                // account row.
                _sBnPaymentAccountID = Connection.LoadBinaryToHex("SELECT BnPaymentAccountID FROM ARChargeAccountTransactions WHERE ChargeAccountTransactionID = " + _iChargeAccountTransactionID.ToString());
                _sPaymentAccountID = _oProcess.DeProcess(_sBnPaymentAccountID);
                // Removes NUL characters from the DeProcess result, a step LoadByRS does not take.
                _sPaymentAccountID = _sPaymentAccountID.Replace('\0'.ToString(), "");
				_bDelayedAuthorization = rs.FieldValueBool("DelayedAuthorization");
				_sAuthorizationNumber = rs.FieldValueString("AuthorizationNumber");
				_sTransactionNumber = rs.FieldValueString("TransactionNumber");
				_dTempAmount = rs.FieldValueDouble("TempAmount");
				_iResultCode = rs.NZFieldValueInt("ResultCode");
				_sResultDescription = rs.FieldValueString("Results");
			}
			Connection.CloseResults(rs);
			rs = null;
			// A snapshot is taken even when no row was found, so the reset values count as clean.
			CreateClone();
		}

		///	<summary>
		/// This method will store the charge account information on to the database.  If the charge account
		/// id is not set in this object then a new record is made.  If the account is made, the charge 
		/// account ID is set, and all other variables remain constant.
		///	</summary>
		public void SaveChargeAccount()
		{
			// A customer is required; zero or a negative value throws before any SQL runs.
			if (CustomerID <= 0)
			{
				throw new ApplicationException("CustomerID was not specified.");
			}

			SQLStatement SQL = new SQLStatement();
			SQL.Reset("ARChargeAccounts");
			// A type ID of 0 is saved as 1, but a negative one is saved as is; SaveTransaction
			// instead maps anything below 1 to 1, so -2 is stored as -2 here and as 1 there.
			SQL.addInt("ChargeAccountTypeID", ChargeAccountTypeID==0?1:ChargeAccountTypeID);
			SQL.addInt("CustomerID", CustomerID);
			SQL.addString("Name", NameOnAccount);
			SQL.addString("Address", Address);
			SQL.addString("City", City);
			SQL.addString("State", State);
			SQL.addString("Zip", Zip);
			SQL.addString("Phone", Phone);
			SQL.addPreparedString("BnCdNumber", "0");
			SQL.addString("CardNumber", AccountNumber);
			SQL.addString("ChargeAccountInfo", ChargeAccountInfo);
			// The unset date is stored as the SQL Server minimum date, which the loaders then read
			// back as that date, not as Basic.DateNull.
			SQL.addDate("ExpDate", (ExpDate==Basic.DateNull?Consts.SQLSERVER_MIN_DATE:ExpDate));
			SQL.addString("Remarks", Remarks);
			// process is the write-side step matching the DeProcess call in the loaders.
			SQL.addPreparedString("BnPaymentAccountID", _oProcess.process(PaymentAccountID));
			SQL.addZNInt("CCVaultID", CCVaultID);		
			SQL.addString("UpdatorID", Common.AppUserName);
			// Passed as a prepared string so that the server's GetDate() runs, instead of a quoted
			// literal being stored.
			SQL.addPreparedString("LastUpdate", "GetDate()");
		
			// An existing ID means update; otherwise insert, and with the last argument true the
			// new identity is returned and kept, while the other fields stay as they are.
			if (_iChargeAccountID > 0)
			{
				SQL.Where.Append("ChargeAccountID = [@ChargeAccountID]");
				SQL.Where.addInt("@ChargeAccountID", _iChargeAccountID);
				Connection.ExecuteStatement(SQL, DG.DB.SQLStatement.StatementType.stUpdate, false);			
			}
			else
			{
				SQL.addPreparedString("CreateDate", "GetDate()");
				SQL.addString("CreatorID", Common.AppUserName);
				_iChargeAccountID = Connection.ExecuteStatement(SQL, DG.DB.SQLStatement.StatementType.stInsert, true);
			}

			SyncWithVault();
			
			SQL = null;
		}

		private void SyncWithVault()
		{
			throw new NotSupportedException("SyncWithVault is not supported in this version of the web build of coshEABL");
		}

		///	<summary>
		/// This method will store the ARCharge information on to the specified tables 
		///	</summary>
		public void SaveTransaction()
		{
			SaveTransaction(Basic.DateNull);
		}

		///	<summary>
		/// This method will store the ARCharge information on to the specified tables 
		///	</summary>
		public void SaveTransaction(DateTime DueDate)
		{
			// Tracks whether a database transaction is open; BeginTrans and CommitTrans take it by
			// ref, and the finally block checks it.
			bool bInTrans = false;
			try
			{
				// The flags work out as follows: ID 0 means insert and link; preserve-ref means
				// link, plus an update if dirty; otherwise only a dirty object updates and no link
				// is added; a clean object with no preserve-ref writes nothing.
				bool bIns = false;
				bool bUpd = false;
				bool bAddXref = false;
  
				//
				//	Determine if we are working on an insert, update or nothing to do, and set appropriate flags
				//
				if (_iChargeAccountTransactionID == 0)
				{
					bIns = true;
					bAddXref = true;
				}
				else if (_bPreserveRef)
				{
					if (IsDirty())
					{
						bUpd = true;
						bAddXref = true;
					} 
					else
					{
						bAddXref = true;
					}
				}
				else if (IsDirty())
				{
					bUpd = true;
				}
				
				// The column list is built once and serves both the insert and the update branch.
				SQLStatement SQL = new SQLStatement();
				SQL.Reset("ARChargeAccountTransactions");
				SQL.addZNInt("ChargeAccountID", ChargeAccountID);
				// Any type ID below 1 is stored as 1.
				SQL.addInt("ChargeAccountTypeID", ChargeAccountTypeID<1?1:ChargeAccountTypeID);
				SQL.addString("Name", NameOnAccount);
				SQL.addString("Address", Address);
				SQL.addString("City", City);
				SQL.addString("State", State);
				SQL.addString("Zip", Zip);
				SQL.addString("Phone", Phone);
				SQL.addPreparedString("BnCdNumber", "0");
				SQL.addString("CardNumber", AccountNumber);
				SQL.addString("ChargeAccountInfo", ChargeAccountInfo);
				SQL.addDate("ExpDate", (ExpDate==Basic.DateNull?Consts.SQLSERVER_MIN_DATE:ExpDate));
				SQL.addString("AuthorizationNumber", _sAuthorizationNumber);
				SQL.addString("Results", _sResultDescription);
				SQL.addInt("ResultCode", _iResultCode);
				SQL.addString("TransactionNumber", _sTransactionNumber);
				SQL.addBool("DelayedAuthorization", _bDelayedAuthorization);
				SQL.addCurrency("TempAmount", (DG.DB.currency)_dTempAmount);
				SQL.addPreparedString("BnPaymentAccountID", _oProcess.process(PaymentAccountID));
				SQL.addString("UpdatorID", Common.AppUserName);
				SQL.addPreparedString("LastUpdate", "GetDate()");
		
				// The transaction opens only after the statement is built, so the insert, update
				// and link row commit or roll back together.
				Connection.BeginTrans("SaveTransactionAccount", ref bInTrans);
				if (bIns)
				{
					SQL.addPreparedString("CreateDate", "GetDate()");
					SQL.addString("CreatorID", Common.AppUserName);
					// The new ID is kept so that the link row below points at the row just
					// inserted.
					_iChargeAccountTransactionID = Connection.ExecuteStatement(SQL, DG.DB.SQLStatement.StatementType.stInsert, true);				
				}
				else if (bUpd)
				{
					SQL.Where.Append("ChargeAccountTransactionID = [@ChargeAccountTransactionID]");
					SQL.Where.addInt("@ChargeAccountTransactionID", _iChargeAccountTransactionID);
					Connection.ExecuteStatement(SQL, DG.DB.SQLStatement.StatementType.stUpdate, false);											
				}
				// Only create reference if there is a reference
				if (ReferenceNumber.Length > 0)
				{
				    SQL.Reset("ARChargeAccountTransactionReferences");
				    SQL.addInt("ChargeAccountTransactionID", _iChargeAccountTransactionID);
				    SQL.addInt("ReferenceNumber", Int32.Parse(ReferenceNumber));
				    SQL.addInt("ChargeType", (int)ChargeType);
				    Connection.ExecuteStatement(SQL, DG.DB.SQLStatement.StatementType.stInsert, false);
				}
				if (bAddXref)
				{
					string sTableName = "";
					string sColumnName = "";
					int iSourceID = 0;
					// Maps the destination type to the link table, column and parent ID property,
					// the same pairs LoadByTransaction joins through.
					switch(_nChargeAccountDestType)
					{
						case enumChargeAccountDestType.cadtSCWorkOrderTransaction:
							sTableName = "SCWorkOrderChargeTransactions";
							sColumnName = "WorkOrderID";
							iSourceID = WorkOrderID;
							break;
						case enumChargeAccountDestType.cadtSOOrderTransaction:
							sTableName = "SOOrderChargeTransactions";
							sColumnName = "SOID";
							iSourceID = SOID;
							break;
						case enumChargeAccountDestType.cadtARInvoiceTransaction:
							sTableName = "ARInvoiceChargeTransactions";
							sColumnName = "InvoiceID";
							iSourceID = InvoiceID;
							break;
						case enumChargeAccountDestType.cadtSCReportBillGroupTransaction:
							sTableName = "SCReportBillGroupChargeTransactions";
							sColumnName = "ReportBillGroupID";
							iSourceID = ReportBillGroupID;
							break;
                        case enumChargeAccountDestType.cadtARReceiptTransaction:
                            sTableName = "ARReceiptChargeTransactions";
                            sColumnName = "ReceiptID";
                            iSourceID = ReceiptID;
                            break;
 					}

					// Inserts one link row pairing the parent ID with ChargeAccountTransactionID,
					// which after an insert already holds the new ID.
					Connection.ExecuteSQLString(
						GetTransactionInsertString(
							sTableName, 
							sColumnName, 
							iSourceID, 
							ChargeAccountTransactionID));
				}

				Connection.CommitTrans("SaveTransactionAccount", ref bInTrans);
			}
			finally
			{
				// Still true only if commit was not reached, for example after an exception, so
				// the work is rolled back.
				if (bInTrans)
					Connection.RollbackTrans("SaveTransactionAccount", bInTrans);
			}
		}

		/// <summary>
		/// The table and column names go in through addPreparedString as plain text, while the two
		/// IDs go in through addInt.
		/// </summary>
		private SQLString GetTransactionInsertString(string TableName, string ColumnName, int SourceID, int ChargeAccountTransactionID)
		{
			SQLString retVal = new SQLString();
			retVal.Append("INSERT INTO [@TableName] ([@ColumnName], ChargeAccountTransactionID) VALUES ([@SourceID], [@ChargeAccountTransactionID])");
			retVal.addPreparedString("@TableName", TableName);
			retVal.addPreparedString("@ColumnName", ColumnName);
			retVal.addInt("@SourceID", SourceID);
			retVal.addInt("@ChargeAccountTransactionID", ChargeAccountTransactionID);
			return retVal;
		}
		#endregion // Exported Functionality
	
		#region Cloning related Functionality
		/// <summary>
		/// Copies every data field and parent ID, and shares the source's snapshot reference so
		/// both objects compare against the same clone; the destination type, preserve flag and
		/// reference number are not copied.
		/// </summary>
		public void CopyFrom(CoARChargeAccount objChargeAccount)
		{
			_iChargeAccountID = objChargeAccount.ChargeAccountID;
			_iChargeAccountTransactionID = objChargeAccount.ChargeAccountTransactionID;
			_iChargeAccountTypeID = objChargeAccount.ChargeAccountTypeID;
			_bIsACHType = objChargeAccount.IsACHType;
			_iCustomerID = objChargeAccount.CustomerID;
			_sNameOnAccount = objChargeAccount.NameOnAccount;
			_sAddress = objChargeAccount.Address;
			_sCity = objChargeAccount.City;
			_sState = objChargeAccount.State;
			_sZip = objChargeAccount.Zip;
			_sPhone = objChargeAccount.Phone;
			_sAccountNumber = objChargeAccount.AccountNumber;
			_sChargeAccountInfo = objChargeAccount.ChargeAccountInfo;
			_dExpDate = objChargeAccount.ExpDate;
			_sRemarks = objChargeAccount.Remarks;
			_sPaymentAccountID = objChargeAccount.PaymentAccountID;
			_sBnPaymentAccountID = objChargeAccount.BnPaymentAccountID;
			_iCCVaultID = objChargeAccount.CCVaultID;
			_bDelayedAuthorization = objChargeAccount.DelayedAuthorization;
			_sAuthorizationNumber = objChargeAccount.AuthorizationNumber;
			_sTransactionNumber = objChargeAccount.TransactionNumber;
			_dTempAmount = objChargeAccount.TempAmount;
			_iResultCode = objChargeAccount.ResultCode;
			_sResultDescription = objChargeAccount.ResultDescription;
			_iSOID = objChargeAccount.SOID;
			_iInvoiceID = objChargeAccount.InvoiceID;
			_iWorkOrderID = objChargeAccount.WorkOrderID;
			_iReportBillGroupID = objChargeAccount.ReportBillGroupID;
			_iReceiptID = objChargeAccount.ReceiptID;
			_oClone = objChargeAccount.Clone;			
		}

		/// <summary>
		/// Fills the same fields as CopyFrom but leaves _oClone alone; CreateClone calls it on a
		/// new object.
		/// </summary>
		internal void CloneOf(CoARChargeAccount oChargeAccount)
		{
			_iChargeAccountID = oChargeAccount.ChargeAccountID;
			_iChargeAccountTransactionID = oChargeAccount.ChargeAccountTransactionID;
			_iChargeAccountTypeID = oChargeAccount.ChargeAccountTypeID;
			_bIsACHType = oChargeAccount.IsACHType;
			_iCustomerID = oChargeAccount.CustomerID;
			_sNameOnAccount = oChargeAccount.NameOnAccount;
			_sAddress = oChargeAccount.Address;
			_sCity = oChargeAccount.City;
			_sState = oChargeAccount.State;
			_sZip = oChargeAccount.Zip;
			_sPhone = oChargeAccount.Phone;
			_sAccountNumber = oChargeAccount.AccountNumber;
			_sChargeAccountInfo = oChargeAccount.ChargeAccountInfo;
			_dExpDate = oChargeAccount.ExpDate;
			_sRemarks = oChargeAccount.Remarks;
			_sPaymentAccountID = oChargeAccount.PaymentAccountID;
			_sBnPaymentAccountID = oChargeAccount.BnPaymentAccountID;
			_iCCVaultID = oChargeAccount.CCVaultID;
			_bDelayedAuthorization = oChargeAccount.DelayedAuthorization;
			_sAuthorizationNumber = oChargeAccount.AuthorizationNumber;
			_sTransactionNumber = oChargeAccount.TransactionNumber;
			_dTempAmount = oChargeAccount.TempAmount;
			_iResultCode = oChargeAccount.ResultCode;
			_sResultDescription = oChargeAccount.ResultDescription;
			_iSOID = oChargeAccount.SOID;
			_iInvoiceID = oChargeAccount.InvoiceID;
			_iWorkOrderID = oChargeAccount.WorkOrderID;
			_iReportBillGroupID = oChargeAccount.ReportBillGroupID;
			_iReceiptID = oChargeAccount.ReceiptID;
		}

		public CoARChargeAccount CreateClone()
		{
			// Each call builds a new object, which the constructor resets and CloneOf then fills,
			// replacing any earlier snapshot.
			_oClone = new CoARChargeAccount();
			_oClone.CloneOf(this);
			return _oClone;
		}

		public bool IsDirty()
		{
			// With no snapshot, everything counts as changed, so SaveTransaction updates an
			// existing row.
			if (_oClone == null)
				return true;
			if (_oClone.ChargeAccountDestType != ChargeAccountDestType)
			{
				// A changed destination counts only when the reference is not preserved or the new
				// destination is a receipt; for example, preserve-ref with a switch to invoice is
				// ignored here.
				if (!_bPreserveRef || _nChargeAccountDestType == enumChargeAccountDestType.cadtARReceiptTransaction)
					return true;
			}
			if (_oClone.ChargeAccountTypeID != ChargeAccountTypeID)
				return true;
			if (_oClone.NameOnAccount != NameOnAccount)
				return true;
			if (_oClone.Address != Address)
				return true;
			if (_oClone.City != City)
				return true;
			if (_oClone.State != State)
				return true;
			if (_oClone.Zip != Zip)
				return true;
			if (_oClone.Phone != Phone)
				return true;
			if (_oClone.AccountNumber != AccountNumber)
				return true;
			if (_oClone.ExpDate != ExpDate)
				return true;
			// A changed authorization number is ignored while the destination is cadtARCustomer.
			if (_oClone.AuthorizationNumber != AuthorizationNumber && _nChargeAccountDestType != enumChargeAccountDestType.cadtARCustomer)
				return true;

			// Fields not compared above, such as Remarks, TempAmount, ResultCode,
			// ResultDescription, TransactionNumber and PaymentAccountID, never make the object
			// dirty on their own.
			return false;
		}
		#endregion // Cloning related Functionality

		#region Internal Functinoality
			
		private void ResetValues()
		{
			// Clears every data field and parent ID, but leaves the destination type,
			// _bPreserveRef, _oClone and _oProcess as they are.
			_iChargeAccountID = 0;
			_iChargeAccountTransactionID = 0;
			_iChargeAccountTypeID = 0;
			_bIsACHType = false; 
			_iCustomerID = 0;
			_sNameOnAccount = "";
			_sAddress = "";
			_sCity = "";
			_sState = "";
			_sZip = "";
			_sPhone = "";
			_sAccountNumber = "";
			_sChargeAccountInfo = "";
			_dExpDate = Basic.DateNull;
			_sRemarks = "";
			_sPaymentAccountID = "";
			_sBnPaymentAccountID = "";
			_iCCVaultID = 0;
			_bDelayedAuthorization = false;
			_sAuthorizationNumber = "";
			_sTransactionNumber = "";
            _sReferenceNumber = "";
			_dTempAmount = 0;
			_iResultCode = 0;
			_sResultDescription = "";
			_iSOID = 0;
			_iInvoiceID = 0;
			_iWorkOrderID = 0;
			_iReportBillGroupID = 0;
            _iReceiptID = 0;
		}
	
		/// <summary>
		/// The numeric values matter because SetNewChargeAccountDest casts a raw int straight into
		/// this enum.
		/// </summary>
		public enum enumChargeAccountDestType
		{
			cadtARCustomer = 0,
			cadtSCWorkOrderTransaction = 1,
			cadtSCReportBillGroupTransaction = 2,
			cadtSOOrderTransaction = 3,
			cadtARInvoiceTransaction = 4,
			cadtARReceiptTransaction = 5
		}
		#endregion // Internal Functionality
		public bool Delete()
		{
			throw new NotSupportedException("Delete is not supported in this version of the web build of coshEABL");
		}
	}
}
