/*
 * Supports the web signup and notification flow: sending plain-text email, creating a signup
 * contact with its rights and password inside one transaction, and finding a customer record that
 * matches what a visitor typed. ValidateCustomerInfo runs a stored procedure and, when no customer
 * number was given, accepts the first row whose address passes ValidateAddress, which compares
 * strings reduced by NormalizeAddress. On a match the ref arguments are overwritten with the
 * stored values and the CustomerID is returned. Otherwise 0 comes back and the arguments keep what
 * the caller passed.
 */
using System;
using System.Diagnostics;
using System.Net.Mail;
using System.Web;

using DG.DB;
using DG.Exceptions;

using Globals;
using static Globals.Configuration;

namespace einfo
{
	public class WebUtils
	{
		public static void SendEInfoEmail(string sEmailSubject, string sEmailBody, string sEmailTo)
		{
			// This overload passes false, so failures are only traced and logged, never thrown.
			SendEInfoEmail(sEmailSubject, sEmailBody, sEmailTo, false);
		}

		public static void SendEInfoEmail(string sEmailSubject, string sEmailBody, string sEmailTo, bool bTest)
		{
			try 
			{
				DG.Utils.Emailer oEmailer = new DG.Utils.Emailer(DG.Utils.Emailer.enmEmailerType.eiApp);
				Globals.Configuration.Settings.Email.PushSettingsToEmailer(ref oEmailer);

				oEmailer.Body = sEmailBody;
				oEmailer.Subject = sEmailSubject;
				oEmailer.ToAddress = sEmailTo;
				oEmailer.IsHTML = false;

				Trace.WriteLine("From: " + oEmailer.SenderAddress + ", To: " + oEmailer.ToAddress + ", Server: " + oEmailer.SMTPServer);

				oEmailer.SendEmail();
			}
			catch(Exception ex)
			{
				Trace.WriteLine(ex.ToString());
				Globals.Environment.WriteErrorComment(ex);
				// Only test sends rethrow, letting the caller see the error; otherwise the failure
				// ends here after logging.
				if(bTest) { throw ex; }
			}
		}

        public static void CreateWebLogin(Contact.Data data, int iCustomerID, string sNotes)
        {
            // BeginTrans sets this by ref; the same flag and the name "WebSignup" go to
            // CommitTrans and RollbackTrans so all three calls refer to one transaction.
            bool bTransactionCreated = false;
            string sCustomerID = "";
            // A non-positive ID is passed to DataSave as an empty string and also skips setting
            // signup rights.
            if (iCustomerID > 0)
            {
                sCustomerID = iCustomerID.ToString();
            }

            data.IsSignupContact = true;
            data.SignupNotes = sNotes;

            Connection.BeginTrans("WebSignup", ref bTransactionCreated);

            try
            {
                // The contact is saved first because rights and password need its ContactID; both
                // steps are skipped if no positive ID results.
                Contact.DataSave(data, sCustomerID);
                if (data.ContactID > 0)
                {
                    if (iCustomerID > 0)
                    {
                        Contact.SetSignupCustomerRights(data.ContactID, iCustomerID);
                    }

                    string sMessage;
                    // The new password is the DB session value CustomerSignupPassword.
                    Contact.ChangePassword(data.ContactID, "", DBSession.Get("CustomerSignupPassword"), true, out sMessage);
                }

                Connection.CommitTrans("WebSignup", ref bTransactionCreated);
            }
            catch (Exception ex)
            {
                // A failure in the save, the rights or the password rolls back all of them, then
                // the exception is rethrown through ReissuedException.
                Connection.RollbackTrans("WebSignup", bTransactionCreated);
                throw DG.Exceptions.Utils.ReissuedException(ex);
            }
        }

        public static int ValidateCustomerInfo(ref string sCustomerNumber, ref string sCustomerName, ref string sAddress, ref string sCity, ref string sState, ref string sZip)
        {
            SQLString ss = new SQLString();

            ss.Append("EXEC einfo_SignUp_LoadCustomerByName [@CustomerName], [@CustomerNumber]");
            // Inputs are cut to 128 and 32 characters before they reach the procedure.
            ss.addString("@CustomerName", Globals.Environment.TrimStringToLength(sCustomerName, 128));
            ss.addString("@CustomerNumber", Globals.Environment.TrimStringToLength(sCustomerNumber, 32));

            // Multiple results returned
            // Loop through results and validate address, city, state, and zip for a match
            Results results;
            string sResAddress = "";
            string sResCity = "";
            string sResState = "";
            string sResZip = "";
            int iResCustomerID = 0;

            if (Connection.ExecuteSQLStringWithRs(ss, out results))
            {
                // Without a customer number every row is scanned for an address match; with one,
                // only the current row is checked by a case-insensitive number compare, and its
                // address is copied back without being compared.
                if (String.IsNullOrEmpty(sCustomerNumber))
                {
                    while (results.HasMoreRecords())
                    {
                        sResAddress = results.NZFieldValueString("Address");
                        sResCity = results.NZFieldValueString("City");
                        sResState = results.NZFieldValueString("State");
                        sResZip = results.NZFieldValueString("Zip");

                        // First matching row wins; break leaves the loop before MoveNext.
                        if (ValidateAddress(sAddress, sCity, sState, sZip, sResAddress, sResCity, sResState, sResZip))
                        {
                            sCustomerName = results.FieldValueString("CustomerName");
                            sCustomerNumber = results.FieldValueString("CustomerNumber");
                            sAddress = sResAddress;
                            sCity = sResCity;
                            sState = sResState;
                            sZip = sResZip;
                            iResCustomerID = results.FieldValueInt("CustomerID");
                            break;
                        }

                        results.MoveNext();
                    }
                }
                else if (sCustomerNumber.ToUpper() == results.FieldValueString("CustomerNumber").ToUpper())
                {
                    sResAddress = results.NZFieldValueString("Address");
                    sResCity = results.NZFieldValueString("City");
                    sResState = results.NZFieldValueString("State");
                    sResZip = results.NZFieldValueString("Zip");

                    sAddress = sResAddress;
                    sCity = sResCity;
                    sState = sResState;
                    sZip = sResZip;
                    sCustomerName = results.FieldValueString("CustomerName");
                    iResCustomerID = results.FieldValueInt("CustomerID");
                }
            }

            // Runs on every path, including when no row matched.
            Connection.CloseResults(results);
            return iResCustomerID;
        }

        private static bool ValidateAddress(string sAddressA, string sCityA, string sStateA, string sZipA,
            string sAddressB, string sCityB, string sStateB, string sZipB)
        {
            bool bIsValidated = false;

            // The street is compared after normalizing, city and zip only after upper-casing; all
            // three must be equal.
            if (WebUtils.NormalizeAddress(sAddressA) == NormalizeAddress(sAddressB))
            {
                if (sCityA.ToUpper() == sCityB.ToUpper())
                {
                    if (sZipA.ToUpper() == sZipB.ToUpper())
                    {
                        bIsValidated = true;
                    }
                }
            }
            return bIsValidated;
        }

        private static string NormalizeAddress(string Address)
        {
            // For "123 Main Street, Suite 4": upper-casing, removing SUITE and STREET, then
            // punctuation and spaces gives "123MAIN4".
            Address = Address.ToUpper();

            Address = Address.Replace("SUITE", "");
            Address = Address.Replace("STE", "");
            
            // Before ST is taken out of them.
            Address = Address.Replace("EAST", "E");
            Address = Address.Replace("WEST", "W");

            // STREET must go before ST, otherwise ST removal would leave "REET" behind; the same
            // longer-before-shorter order holds for the pairs below.
            Address = Address.Replace("STREET", "");
            Address = Address.Replace("ST", "");
            
            Address = Address.Replace("BOULEVARD", "");
            Address = Address.Replace("BLVD", "");

            Address = Address.Replace("ROAD", "");
            Address = Address.Replace("RD", "");

            Address = Address.Replace("WAY", "");

            Address = Address.Replace("LANE", "");
            Address = Address.Replace("LN", "");

            Address = Address.Replace("DRIVE", "");
            Address = Address.Replace("DR", "");

            Address = Address.Replace("CIRCLE", "");
            Address = Address.Replace("CR", "");
            Address = Address.Replace("CIR", "");

            Address = Address.Replace("AVENUE", "");
            Address = Address.Replace("AVE", "");
            
            Address = Address.Replace("PARKWAY", "");
            Address = Address.Replace("PKWY", "");

            Address = Address.Replace("BUILDING", "");
            Address = Address.Replace("BLDG", "");

            Address = Address.Replace("COURT", "");
            Address = Address.Replace("CRT", "");
            Address = Address.Replace("CT", "");

            Address = Address.Replace("NORTH", "N");
            // Runs after NORTH is shortened, so both spellings end up as N.
            Address = Address.Replace("NO", "N"); 

            Address = Address.Replace("SOUTH", "S");
            Address = Address.Replace("SO", "S");

            // Punctuation
            Address = Address.Replace(".", "");
            Address = Address.Replace(",", "");
            Address = Address.Replace("#", "");

            // Spaces
            Address = Address.Replace(" ", "");
            Address = Address.Replace("\n", ""); 
            Address = Address.Replace("\r", ""); 
            Address = Address.Replace("\t", ""); 

            return Address;
        }
    }
}
