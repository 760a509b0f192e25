/*
 * Loads, creates and deletes AP vendor records, and the class is exposed to COM under a ProgId.
 * Read and delete first call Core.CheckRights on "APVendors" and then run SQL through the static
 * Connection helper. The static lookup by vendor number returns Basic.IDNull when no row matches.
 */
using System.Runtime.InteropServices;
using DG.DB.Utils;
using DG.DB;
using System.Data.SqlClient;

namespace DG.EA.BL
{
	[ProgId("CoAPVendors_NET.CoAPVendors")]
	public class CoAPVendors
	{
		//+-------------------------------------------------------------------------------------------
		//|	Module-Level Declarations
		//+-------------------------------------------------------------------------------------------
		const string ME_NAME = "COAPVendors";

		//+-------------------------------------------------------------------------------------------
		//|	Public Methods
		//+-------------------------------------------------------------------------------------------

		//+-------------------------------------------------------------------------------------------
		//|	Get
		//+-------------------------------------------------------------------------------------------
		public CoAPVendor this[int iVendorID]
		{
			get
			{
				// Delegates to the two-argument indexer with bQuickMode set to false.
				return this[iVendorID, false];
			}
		}

		public CoAPVendor this[int iVendorID, bool bQuickMode]
		{
			get
			{
				CoAPVendor oColObject = null;
				CoAPVendor oNewObject = null;
				Results oResults = null;
				string sSQL = string.Empty;
                                
				Core.CheckRights("APVendors", Core.CO_RIGHTS_ENUM.CO_RIGHT_READ);

				// The vendor ID is an int concatenated into the SQL, so it cannot carry quote
				// characters. The LEFT JOINs keep the vendor row when it has no active default
				// distribution code or no payment method mapping. A missing mapping yields
				// PaymentMethodCode 'CK/CQ'.
				sSQL = "SELECT v.*, dc.DistributionCodeID, ISNULL(vpmm.Code, 'CK/CQ')" +
                    " AS PaymentMethodCode\r\n" +
                    " FROM APVendors v\r\n" +
                    " LEFT JOIN GLDistributionCodes dc\r\n" +
                    " ON dc.DistributionCodeID = v.DefaultDistributionCodeID\r\n" +
                    " AND dc.Active = 1\r\n" +
                    " LEFT JOIN APVendorPaymentMethodMappings vpmm\r\n" +
                    " ON vpmm.VendorID = v.VendorID\r\n" +
                    " WHERE v.VendorID = " + iVendorID.ToString();

				// When the query finds no row, no object is built and the indexer returns null.
				if (Connection.GetResults(sSQL, out oResults))
				{
					oNewObject = new CoAPVendor();
					oNewObject.InitData(oResults, bQuickMode);
				}

				// Results are closed whether or not a row was found.
				Connection.CloseResults(oResults);
				
				oColObject = oNewObject;
				oNewObject = null;
				return oColObject;
			}
		}


		//+-------------------------------------------------------------------------------------------
		//|	Delete
		//+-------------------------------------------------------------------------------------------
		public void Delete(int iVendorID)
		{
			string sSQL = string.Empty;
			CoSHDBFiles oDBFiles = null;

			Core.CheckRights("APVendors", Core.CO_RIGHTS_ENUM.CO_RIGHT_DELETE);

			sSQL = "DELETE FROM APVendors WHERE VendorID = " + iVendorID.ToString();
			Connection.Execute(sSQL);

			oDBFiles = new CoSHDBFiles();
			// Files stored under 4 for this vendor ID are removed only after the row delete has
			// run. The file helper is then disposed straight away.
			oDBFiles.DeleteAllFiles(4, iVendorID);
			oDBFiles.Dispose();
			oDBFiles = null;
		}


		//+-------------------------------------------------------------------------------------------
		//|	Create
		//+-------------------------------------------------------------------------------------------
		public CoAPVendor Create()
		{
			CoAPVendor oColObject = new CoAPVendor();
			// InitNew prepares an unsaved object, and nothing is written to the database here.
			oColObject.InitNew();
			return oColObject;
		}


		public static int GetIDForNumber(string sVendorNumber)
		{
			Results oResults = null;
			SQLString sSQL = new SQLString();
			sSQL.Append(" SELECT VendorID  FROM APVendors  WHERE VendorNumber = [@VendorNumber]");
			// The vendor number is bound as a parameter rather than concatenated, so any text is
			// matched literally.
			sSQL.addString("@VendorNumber", sVendorNumber);
			try
			{
				if (Connection.ExecuteSQLStringWithRs(sSQL, out oResults))
				{
					return oResults.FieldValueID("VendorID");
				}
				else
				{
					return Basic.IDNull;
				}
			}
			finally
			{
				// The finally block closes the results on both return paths and when an exception
				// is thrown.
				Connection.CloseResults(oResults);
			}
		}
	}
}
