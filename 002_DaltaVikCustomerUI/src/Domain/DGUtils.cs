/*
 * Static helpers for the UI: formatting that shows "---" for zero, empty or unset values,
 * per-request currency switching, feature access checks against the session, password-based string
 * encryption and text clean-up. Currency output depends on call order. The currencyID overloads of
 * FormatValue call AdjustCurrency, which loads data through GetCurrencyData and rewrites the
 * thread culture via SetCurrencySymbol, so the following "C" format uses that symbol and decimal
 * count. The currency methods read and write ASP.NET session keys and need a live HttpContext
 * holding them. Access checks and string encryption are instance methods reached through fresh
 * instances.
 */
using System;
using System.Linq;
using System.Web;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.ComponentModel.DataAnnotations;


namespace DaltaVik.CustomerUI.Domain
{
    public class DGUtils
    {
        //
        //*** Client display utilities ***************************************************
        //
        public static string FormatValue(double value, string format)
        {
            // Zero is treated as no value and shown as the placeholder, so a real zero amount also
            // displays as "---".
            if (value == 0)
                return "---";
            return FormatValueExceptCurrency(value, format);
        }

        public static string FormatValue(double value, string format, int currencyID)
        {
            if (value == 0)
                return "---";
            // Must run before formatting, because it swaps the thread culture's currency symbol
            // and decimal digits, which the "C" format reads.
            AdjustCurrency(currencyID);
            return FormatValueExceptCurrency(value, format);
        }

        /// <summary>
        /// The int is widened to double and goes through the same formatter as the double
        /// overloads.
        /// </summary>
        public static string FormatValue(int value, string format)
        {
            if (value == 0)
                return "---";
            return FormatValueExceptCurrency(value, format);
        }

        public static string FormatValue(int value, string format, int currencyID)
        {
            if (value == 0)
                return "---";
            AdjustCurrency(currencyID);
            return FormatValueExceptCurrency(value, format);
        }
        /// <summary>
        /// Only the empty string maps to the placeholder; any other text, including whitespace,
        /// comes back unchanged.
        /// </summary>
        public static string FormatValue(string value)
        {
            if (value.Length == 0)
                return "---";
            return value;
        }
        /// <summary>
        /// DateTime.MinValue stands for an unset date. Other dates follow the browser's preferred
        /// language, not the server culture.
        /// </summary>
        public static string FormatValue(DateTime value, bool includeTime = false)
        {
            if (value == DateTime.MinValue)
                return "---";
            return BrowserCultureFormatDateTime(value, includeTime);
        }
        /// <summary>
        /// Formats with the short date pattern, and optionally the short time pattern, of the
        /// browser's first listed language; for example "fr-CA;q=0.8" is cut to "fr-CA". Without an
        /// Accept-Language header the server's current culture is used.
        /// </summary>
        static string BrowserCultureFormatDateTime(DateTime dateTime, bool includeTime)
        {
            string language = "";

            if (HttpContext.Current.Request.UserLanguages != null && HttpContext.Current.Request.UserLanguages.Length > 0)
                language = HttpContext.Current.Request.UserLanguages[0].Split(';')[0];
            else
                language = System.Globalization.CultureInfo.CurrentCulture.ToString();

            System.Globalization.CultureInfo newCulture;
            // An unknown or malformed language tag falls back to the current culture instead of
            // failing the page.
            try { newCulture = new System.Globalization.CultureInfo(language); }
            catch (System.Globalization.CultureNotFoundException) { newCulture = System.Globalization.CultureInfo.CurrentCulture; }
            System.Globalization.DateTimeFormatInfo dateTimeInfo = newCulture.DateTimeFormat;
            if (includeTime)
            {
                // Date and time are joined by " -- " rather than by the culture's combined
                // date-time pattern.
                return dateTime.ToString(dateTimeInfo.ShortDatePattern) + " -- " + dateTime.ToString(dateTimeInfo.ShortTimePattern);
            }
            else
            {
                return dateTime.ToString(dateTimeInfo.ShortDatePattern);
            }
        }

        /// <summary>
        /// The custom format goes straight to DateTime.ToString under the thread culture, unlike
        /// the browser-culture overload.
        /// </summary>
        public static string FormatValue(DateTime value, string customFormat)
        {
            if (value == DateTime.MinValue)
                return "---";
            return value.ToString(customFormat);
        }
        /// <summary>
        /// Either "c" or "C" selects currency, which uses the thread culture that AdjustCurrency
        /// may have changed. Any other string is passed through as a numeric format; for example
        /// "N2" turns 1234.5 into "1,234.50" under en-US.
        /// </summary>
        private static string FormatValueExceptCurrency(double value, string format)
        {
            if (format.ToLower() == "c")
                return value.ToString("C");     // Defaults to current culture currency information
            else
                return value.ToString(format);
        }

        //
        //*** Class Data ******************************************************************
        //
        public class DGDateTime
        {
            /// <summary>
            /// Shows and edits the value with the short date pattern "d", so no time part appears.
            /// </summary>
            [DataType(DataType.DateTime)]
            [DisplayFormat(ApplyFormatInEditMode = true, DataFormatString = "{0:d}")]
            public DateTime Date { get; set; }
        }

        //
        //*** Currency Utilities **********************************************************
        //
        public static void AdjustCurrency(int CurrencyID)
        {
            // Read before any change so it can be compared with the symbol cached in session. A
            // thread whose culture lacks the cached symbol is refreshed even when the currency ID
            // matches.
            string old_currencySymbol = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencySymbol;

            // Check if our currency is different than the last one used
            if (CurrencyID > 0 && ((bool)System.Web.HttpContext.Current.Session["MultiCurrencyEnabled"]))
            {
                // Reached only for a positive ID with MultiCurrencyEnabled set. That flag is
                // unboxed, so it must be stored as a bool. A reload happens when either the symbol
                // or the cached ID differs; CurrentCurrencyID must exist once the symbols match,
                // since Equals is called on it.
                if (
                    (!old_currencySymbol.Equals(System.Web.HttpContext.Current.Session["CurrentCurrencySymbol"])) ||
                    (!System.Web.HttpContext.Current.Session["CurrentCurrencyID"].Equals(CurrencyID))
                   )   // Yes, remember new settings
                {
                    // Reloading only on a change keeps repeated FormatValue calls for the same
                    // currency from querying each time.
                    DGCurrencyData DG_CurData = GetCurrencyData(CurrencyID);
                    SetCurrencySymbol(DG_CurData.Symbol, DG_CurData.MinorUnits);
                    // Caches the ID and symbol that the comparison above reads; the minor units
                    // are stored alongside them.
                    HttpContext.Current.Session["CurrentCurrencyID"] = CurrencyID;
                    System.Web.HttpContext.Current.Session["CurrentCurrencySymbol"] = DG_CurData.Symbol;
                    System.Web.HttpContext.Current.Session["CurrentCurrencyMinorUnits"] = DG_CurData.MinorUnits;
                }
            }
        }

        /// <summary>
        /// Changes only the currency symbol and decimal digits of the calling thread's culture;
        /// other number and date settings stay as they were. For example, with 0 decimals, "C"
        /// formats 1234.4 under en-US as "$1,234".
        /// </summary>
        public static void SetCurrencySymbol(string symbol, int decimals)
        {
            // Clone gives a writable copy, so the original culture object, which may be read-only
            // or shared, is never modified.
            System.Globalization.CultureInfo cultureInfo = (System.Globalization.CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
            cultureInfo.NumberFormat.CurrencySymbol = symbol;
            cultureInfo.NumberFormat.CurrencyDecimalDigits = decimals;
            // The new culture applies only to this thread, so each request thread has to be
            // adjusted on its own.
            System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;
        }

        /// <summary>
        /// GetCurrencyData_DB
        /// </summary>
        /// <param name="CurrencyID"></param>
        /// <returns></returns>
        public static DGCurrencyData GetCurrencyData(int CurrencyID)
        {
            // Constructor defaults remain in any field not reached when an exception cuts the
            // method short.
            DGCurrencyData DG_CurData = new DGCurrencyData();
            Boolean bSuccess = false;

            try
            {
                // Only a multi-currency session queries the database. Otherwise, or when the call
                // reports failure, the session's default currency is used.
                if ((bool)System.Web.HttpContext.Current.Session["MultiCurrencyEnabled"])
                {
                    var sqlScript = new DG.DB.SQLString();
                    sqlScript.Append("EXEC einfo_Profile_GetCurrencyData [@CurrencyID]");
                    sqlScript.addInt("@CurrencyID", CurrencyID);
                    DG.DB.Results results;
                    if (DG.DB.Connection.ExecuteSQLStringWithRs(sqlScript, out results))
                    {
                        DG_CurData.CurrencyID = results.NZFieldValueInt("CurrencyID");
                        DG_CurData.Currency = results.NZFieldValueString("Currency");
                        DG_CurData.Symbol = results.NZFieldValueString("Symbol");
                        DG_CurData.ExchangeRate = results.NZFieldValueDouble("ExchangeRate");
                        DG_CurData.MinorUnits = results.NZFieldValueInt("MinorUnits");
                        bSuccess = true;
                    }
                }
                if (!bSuccess)
                {
                    // Session values are unboxed directly, so each key must hold exactly the type
                    // cast here. A missing or differently typed key throws, and the exception is
                    // caught below.
                    DG_CurData.CurrencyID = (int)System.Web.HttpContext.Current.Session["DefaultCurrencyID"];
                    DG_CurData.Currency = (string)System.Web.HttpContext.Current.Session["DefaultCurrency"];
                    DG_CurData.Symbol = (string)System.Web.HttpContext.Current.Session["DefaultCurrencySymbol"];
                    DG_CurData.ExchangeRate = (double)System.Web.HttpContext.Current.Session["DefaultCurrencyExchangeRate"];
                    DG_CurData.MinorUnits = (int)System.Web.HttpContext.Current.Session["DefaultCurrencyMinorUnits"];
                }
            }
            catch (Exception e)
            {
                // Every failure is swallowed, so callers always receive an object, possibly with
                // only some fields set.
                string errorMessage = e.Message;
            }
            return DG_CurData;
        }
        /// <summary>
        /// GetCurrencyData_DB
        /// </summary>
        /// <param name="CurrencyID"></param>
        /// <returns></returns>
        public static DGCurrencyData GetBillToCurrency(int CurrencyID)
        {
            DGCurrencyData DG_CurData = new DGCurrencyData();
            Boolean bSuccess = false;

            try
            {
                if ((bool)System.Web.HttpContext.Current.Session["MultiCurrencyEnabled"])
                {
                    int iHomeCurrencyID = (int)System.Web.HttpContext.Current.Session["HomeCurrencyID"];
                    // An ID equal to HomeCurrencyID skips the query and is filled from the
                    // session's home-currency keys, marked IsHomeCurrency. Any other ID is passed
                    // to the bill-to procedure.
                    if (CurrencyID != iHomeCurrencyID)
                    {
                        var sqlScript = new DG.DB.SQLString();
                        sqlScript.Append("EXEC einfo_Profile_GetBillToCurrencyData [@CustomerID]");
                        sqlScript.addInt("@CustomerID", CurrencyID);
                        DG.DB.Results results;
                        if (DG.DB.Connection.ExecuteSQLStringWithRs(sqlScript, out results))
                        {
                            DG_CurData.CurrencyID = results.NZFieldValueInt("CurrencyID");
                            DG_CurData.Currency = results.NZFieldValueString("Currency");
                            DG_CurData.Symbol = results.NZFieldValueString("Symbol");
                            DG_CurData.ExchangeRate = results.NZFieldValueDouble("ExchangeRate");
                            DG_CurData.MinorUnits = results.NZFieldValueInt("MinorUnits");
                            bSuccess = true;
                        }
                    }
                    else
                    {
                        DG_CurData.CurrencyID = iHomeCurrencyID;
                        DG_CurData.Currency = (string)System.Web.HttpContext.Current.Session["HomeCurrency"];
                        DG_CurData.Symbol = (string)System.Web.HttpContext.Current.Session["HomeCurrencySymbol"];
                        DG_CurData.ExchangeRate = (double)System.Web.HttpContext.Current.Session["HomeCurrencyExchangeRate"];
                        DG_CurData.MinorUnits = (int)System.Web.HttpContext.Current.Session["HomeCurrencyMinorUnits"];
                        DG_CurData.IsHomeCurrency = true;
                        // Marks success so the default-currency block below does not overwrite the
                        // home values.
                        bSuccess = true;
                    }
                }
                // Reached when multi-currency is off or the procedure call reports failure;
                // IsHomeCurrency stays false here.
                if (!bSuccess)
                {
                    DG_CurData.CurrencyID = (int)System.Web.HttpContext.Current.Session["DefaultCurrencyID"];
                    DG_CurData.Currency = (string)System.Web.HttpContext.Current.Session["DefaultCurrency"];
                    DG_CurData.Symbol = (string)System.Web.HttpContext.Current.Session["DefaultCurrencySymbol"];
                    DG_CurData.ExchangeRate = (double)System.Web.HttpContext.Current.Session["DefaultCurrencyExchangeRate"];
                    DG_CurData.MinorUnits = (int)System.Web.HttpContext.Current.Session["DefaultCurrencyMinorUnits"];
                }
            }
            catch (Exception e)
            {
                // As in GetCurrencyData, exceptions end the method quietly and the partly filled
                // object is returned.
                string errorMessage = e.Message;
            }
            return DG_CurData;
        }

        /// <summary>
        /// Get Month Name
        /// </summary>
        /// <param name="month"></param>
        /// <returns></returns>
        public static String GetMonthString(int month)
        {
            // Months 1 to 12 map to localized resource names; anything else, such as 0 or 13,
            // yields an empty string.
            switch (month)
            {
                case 1:
                    return Resources.ResStrings.JANUARY;
                case 2:
                    return Resources.ResStrings.FEBRUARY;
                case 3:
                    return Resources.ResStrings.MARCH;
                case 4:
                    return Resources.ResStrings.APRIL;
                case 5:
                    return Resources.ResStrings.MAY;
                case 6:
                    return Resources.ResStrings.JUNE;
                case 7:
                    return Resources.ResStrings.JULY;
                case 8:
                    return Resources.ResStrings.AUGUST;
                case 9:
                    return Resources.ResStrings.SEPTEMBER;
                case 10:
                    return Resources.ResStrings.OCTOBER;
                case 11:
                    return Resources.ResStrings.NOVEMBER;
                case 12:
                    return Resources.ResStrings.DECEMBER;
                default:
                    return "";
            }
        }

        /// <summary>
        /// TextInfo.ToTitleCase leaves all-uppercase words as they are. Lowering first therefore
        /// turns "MAIN STREET" into "Main Street", while passing false turns "MAIN street" into
        /// "MAIN Street".
        /// </summary>
        public static string ToTitleCase(string text, Boolean LowerCaseFirst = true)
        {
            System.Globalization.CultureInfo myCI =
            System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.TextInfo myTI = myCI.TextInfo;
            if (LowerCaseFirst)
            {
                return myTI.ToTitleCase(text.ToLower(myCI));
            }
            else
            {
                return myTI.ToTitleCase(text);
            }
        }

        public static string FormatTitle(string title, Boolean LowerCaseFirst = true)
        {
            // Returns markup: the title is flanked by em dash entities and non-breaking spaces, so
            // it must be written to the page unencoded to show as dashes.
            return "&mdash;&nbsp;" + DGUtils.ToTitleCase(title, LowerCaseFirst) + "&nbsp;&mdash;";
        }

        /// <summary>
        /// Numeric text is tested first: "2.7" truncates to 2 and gives true, while "0.5" truncates
        /// to 0 and gives false. Otherwise only "true" or "yes", in any letter case, count as true;
        /// null, empty and all other text give false.
        /// </summary>
        public static bool ConvertToBool(string sValue)
        {
            if (sValue == null)
                return false;

            if (sValue.Length == 0)
                return false;

            double dValue;
            if (double.TryParse(sValue, out dValue))
            {
                return ((int)dValue != 0);
            }
            if (sValue.ToLower() == "true")
                return true;
            if (sValue.ToLower() == "yes")
                return true;
            return false;
        }

        /// <summary>
        /// Produces "1" or "0", which ConvertToBool reads back to the same value.
        /// </summary>
        public static string ConvertBoolToString(bool bValue)
        {
            if (bValue == false)
                return "0";
            return "1";
        }
		
        /// <summary>
        /// Verify if user are on mobile device, this value is used as Session["IsMobileDevice"]
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static Boolean IsMobileDevice(HttpRequestBase request)
        {
            Boolean IsMobile = false;
            // A missing User-Agent header makes the result false even when the browser
            // capabilities would report a mobile device.
            String userAgent = request.UserAgent == null ? null : request.UserAgent.ToLower();

            if (userAgent != null)
            {
                // Either the capability flag or any one of these substrings in the lowercased
                // agent is enough to mark the request as mobile.
                if (request.Browser.IsMobileDevice == true 
                    || userAgent.Contains("iphone") 
                    || userAgent.Contains("blackberry")
                    || userAgent.Contains("mobile") 
                    || userAgent.Contains("windows ce") 
                    || userAgent.Contains("opera mini") 
                    || userAgent.Contains("palm"))
                {
                    IsMobile = true;
                }
            }
            return IsMobile;
        }

        public static String AppVersion
        {
            get
            {
                return "23.0.10.1";
            }
        }

        /// <summary>
        /// Returns the input unchanged, whatever forDisplay is.
        /// </summary>
        public static string FormatPhone(string phone, Boolean forDisplay)
        {
            // could strip leading "1" or other manipulation here.
            return phone;
        }

        /// <summary>
        /// Reformats only for display, under the en-US culture, and only values of 9 or 10
        /// characters. For example, "123456789" or "12345 6789" becomes "12345-6789"; everything
        /// else is returned as given.
        /// </summary>
        public static string FormatZip(string zip, Boolean forDisplay)
        {
            if ("en-US" == System.Threading.Thread.CurrentThread.CurrentCulture.Name
                && (zip.Length > 8 && zip.Length < 11)
                && forDisplay )
            {
                char[] zipsNotUsed = new char[] { 'A', 'B', 'C', 'E', 'G', 'H', 'J', 'K', 'L', 'M', 'N', 'P', 'R', 'S', 'T', 'V', 'W', 'X', 'Y', 'Z' };
                // A hit on any listed letter, compared in upper case, leaves the value unchanged.
                if (zip.ToUpper().IndexOfAny(zipsNotUsed, 0, zip.Length - 1) == -1)
                {
                    // A 10-character value is reformatted only when it contains a dash or space; a
                    // plain run such as "1234567890" is returned as is.
                    if(zip.Length == 9 || zip.Contains('-') || zip.Contains(' '))
                    {
                        // The trailing empty alternative lets Match succeed on any input. When the
                        // ZIP pattern does not match, group 2 is empty and the value is kept.
                        Regex reg = new Regex(@"^(\d{5})(( |-)?\d{4})?|");
                        Match m = reg.Match(zip);

                        // Group 2 holds the optional separator plus four digits; removing the
                        // separator and inserting "-" gives the 5-4 form.
                        if(m.Groups[2].Value.Length > 0)
                            zip = m.Groups[1].Value + "-" + m.Groups[2].Value.Replace("-","").Replace(" ","");
                    }
                }
            }
            return zip;
        }

        //
        //*** Get Access Rights ******************************************

        public bool CheckCustomerAccess (int iCustomerID, int iCustomerFeatures, Globals.Environment.Constants.enmRightsFeatures enmFeatureFlag)
        {
            //
            //*** Check license ***
            //
            try
            {
                // A license check that throws denies access before any customer data is looked at.
                Globals.Environment.CheckLicense();
            }
            catch
            {
                return false;
            }

            // A missing customer or an empty feature mask always denies access, even when no
            // particular feature is requested.
            if (iCustomerID <= 0 || iCustomerFeatures <= 0)
                return false;

            int iFeatureFlag = (int)enmFeatureFlag;
            // A zero or negative flag skips the bit test, so any valid customer with a non-empty
            // mask passes. Otherwise the flag's bits must overlap the mask: mask 6 with flag 4
            // gives 6 & 4 = 4 and passes, while flag 1 gives 0 and fails.
            if (iFeatureFlag > 0)
            {
                if ((iCustomerFeatures & iFeatureFlag) == 0)
                    return false;
            }

            return true;
        }

        public static bool SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures enmFeatureFlag)
        {
            // Reads the customer and features from the session. Unlike the out-parameter
            // overloads, this one does not catch an exception thrown while reading.
            int iCustomerID = Globals.Environment.Session.CustomerID;
            int iFeatures = Globals.Environment.Session.FeatureMask;
            DGUtils DG_Utils = new DGUtils();
            return DG_Utils.CheckCustomerAccess(iCustomerID, iFeatures, enmFeatureFlag);
        }

        public static bool SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures enmFeatureFlag, out int iCustomerID, out int iMasterCustomerID, out int iFeatures)
        {
            Boolean bIsMasterMode;
            Boolean status;
            status = SimpleAccessCheck(enmFeatureFlag, out iCustomerID, out iMasterCustomerID, out iFeatures, out bIsMasterMode);

            // Callers of this overload see a master customer ID only in master mode; otherwise it
            // is reported as 0.
            if (bIsMasterMode == false)
                iMasterCustomerID = 0;
            return status;
        }

        public static bool SimpleAccessCheck(Globals.Environment.Constants.enmRightsFeatures enmFeatureFlag, out int iCustomerID, out int iMasterCustomerID, out int iFeatures, out Boolean bIsMasterMode)
        {

            try
            {
                // All outs are assigned before the access check, so they carry the session values
                // whatever the result.
                iFeatures = Globals.Environment.Session.FeatureMask;
                bIsMasterMode = Globals.Environment.Session.IsMasterMode;
                iMasterCustomerID = Globals.Environment.Session.MasterCustomerID;
                iCustomerID = Globals.Environment.Session.CustomerID;
                DGUtils DG_Utils = new DGUtils();
                return DG_Utils.CheckCustomerAccess(iCustomerID, iFeatures, enmFeatureFlag);
            }
            catch
            {
                // Any exception from the session reads or the check resets every out value to zero
                // or false and denies access.
                iCustomerID = 0;
                iMasterCustomerID = 0;
                iFeatures = 0;
                bIsMasterMode = false;
                return false;
            }
        }

        /// <summary>  Utility in case we need to call from a sub class
        /// </summary>
        /// <param name="clearData"></param>
        /// <param name="Key"></param>
        /// <param name="IV"></param>
        /// <returns></returns>
        public static byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            // Rijndael.Create defaults to CBC with PKCS7 padding, so the output is the input
            // rounded up to the next 16-byte block; 20 bytes in gives 32 out. The key must be 16,
            // 24 or 32 bytes and the IV 16 bytes, or the assignments throw.
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearData, 0, clearData.Length);
            // Closing the crypto stream writes the final padded block; reading the buffer before
            // this would miss it. ToArray still works after the memory stream is closed along with
            // it.
            cs.Close();
            byte[] encryptedData = ms.ToArray();
            return encryptedData;
        }

        public string Encrypt(string token, string password)
        {
            // UTF-16 bytes, which Decrypt turns back into text with the same encoding.
            var tokenBytes = Encoding.Unicode.GetBytes(token); 
            var derivedBytes = new PasswordDeriveBytes(password, Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));
            // Key and IV come from one derivation stream in this order: 32 bytes, then the next
            // 16. Decrypt must draw them in the same order with the same password and salt, or its
            // padding check fails.
            var key = derivedBytes.GetBytes(32);
            var IV = derivedBytes.GetBytes(16);
            return Convert.ToBase64String(Encrypt(tokenBytes, key, IV));
        }

        /// <summary>  Utility in case we need to call from a sub class
        /// </summary>
        /// <param name="cipherData"></param>
        /// <param name="Key"></param>
        /// <param name="IV"></param>
        /// <returns></returns>
        public static byte[] Decrypt(byte[] cipherData, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(cipherData, 0, cipherData.Length);
            // Close flushes the last block and strips the padding. A wrong key or IV, or altered
            // data, usually makes it throw CryptographicException here.
            cs.Close();
            byte[] decryptedData = ms.ToArray();
            return decryptedData;
        }

        public string Decrypt(string cipher, string password)
        {
            // Expects the Base64 text produced by the string Encrypt; non-Base64 input throws
            // FormatException.
            var cipherBytes = Convert.FromBase64String(cipher);
            var derivedBytes = new PasswordDeriveBytes(password, Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));
            var key = derivedBytes.GetBytes(32);
            var IV = derivedBytes.GetBytes(16);
            var back = Decrypt(cipherBytes, key, IV);
            return Encoding.Unicode.GetString(back);
        }

        /// <summary>
        /// Strip out non-numeric characters. Return empty string if input string is empty.
        /// </summary>
        /// <param name="input">The input string</param>
        /// <returns>The input string without non-numeric characters. Returns empty string on error.</returns>
        public static string StripNonNumeric(string input)
        {
            if (string.IsNullOrEmpty(input) || input.Length == 0)
                return string.Empty;

            // Removes every non-digit; for example "(555) 123-4567" becomes "5551234567".
            string output = System.Text.RegularExpressions.Regex.Replace(input.Trim(), @"[^0-9]+", String.Empty);
            return output;
        }

        /// <summary>
        /// Strip out all non-alphanumeric characters. Return empty string if input string is null or empty.
        /// </summary>
        /// <param name="input">The input string</param>
        /// <returns>The input string with all non-alphanumeric characters stripped. Empty string on error.</returns>
        public static string StripNonAlphaNumeric(string input)
        {
            if (string.IsNullOrEmpty(input) || input.Length == 0)
                return string.Empty;

            // Only ASCII letters and digits survive, so accented letters are dropped as well:
            // "Café #1" becomes "Caf1".
            string output = System.Text.RegularExpressions.Regex.Replace(input.Trim(), @"[^a-zA-Z0-9]+", String.Empty);
            return output;
        }
    }
}
