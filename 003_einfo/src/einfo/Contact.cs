/*
 * Signs contacts in to the e-info portal, keeps their passwords, and saves their data and customer
 * links. Login runs Validate, which reads the contact's row by e-mail, checks it is active, then
 * the lockout, then the password, and writes the failure count back. It then opens a DBSession at
 * the contact's first customer through Customer.ChangeLocation. SavePassword, Hash and
 * PasswordMatches share the Base64 "salt:hash" format in CMContacts.WebPass and the size and
 * iteration constants. DataSave and EmailUniqueCheck decide which contact row is saved and which
 * customers it joins, limited by the signed-in manager's User Management right. Methods that
 * return Results leave them open for the caller to close.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using DG.DB;
using DG.Exceptions;
using Feature = Globals.Environment.Constants.enmRightsFeatures;

namespace einfo
{
    /// <summary>
    /// A contact's web login: sign-in, passwords, the contact's data, and the contacts and
    /// customer rights a contact manages. The login is the contact's e-mail; passwords are kept
    /// as salted PBKDF2 hashes (CMContacts.WebPass), and a contact without one has no login.
    /// </summary>
    public class Contact
    {
        /// <summary>
        /// Validate gives Terminated, AccountLocked, NotVerifiedPassword, AccountAboutToBeLocked,
        /// AccountJustLocked, NotActivated, PasswordExpired or Active, and LoginResultIsValid
        /// accepts only Active and PasswordExpired.
        /// </summary>
        public enum LoginResult
        {
            Undefined,
            Active,
            NotVerifiedPassword,
            AccountAboutToBeLocked,
            AccountJustLocked,
            AccountLocked,
            AccountJustUnlocked,
            NotActivated,
            Terminated,
            Unusable,
            PasswordExpired,
            PendingApproval,
            ExternalAuthenticationSuccess,
            ExternalAuthenticationSuccessRequiresAssociation
        }

        /// <summary>
        /// Sent to einfo_Users_GetLinkedCustomers as its int value: Normal is 0 and TheManaged is
        /// 1, so reordering the members changes what the procedure receives.
        /// </summary>
        public enum enmCustomerContactQueryType
        {
            /// <summary>The manager's managed customers, flagged Linked where the contact is.</summary>
            Normal,
            /// <summary>The customers the contact is linked to.</summary>
            TheManaged
        }

        /// <summary>
        /// The string fields start as empty strings, so fields never read back are empty rather
        /// than null. Active starts true, so a new Data saves an active contact unless it is
        /// cleared.
        /// </summary>
        public class Data
        {
            public int ContactID;
            public string FirstName = "", LastName = "", PrefFullName = "", Email = "", Phone1 = "", Address = "", City = "", State = "", Zip = "";
            public bool Active = true;
            /// <summary>
            /// When true, DataSave accepts an empty customer list. Like SignupNotes, it is written
            /// only when a new contact is inserted; the update leaves both columns alone.
            /// </summary>
            public bool IsSignupContact;
            public string SignupNotes = "";
        }

        /// <summary>
        /// PasswordMatches hashes with the current HASH_ITERATIONS and HASH_BYTES rather than
        /// values stored with the hash, so changing either makes every stored password fail to
        /// match. SALT_BYTES can change, because the salt's length comes from the stored text.
        /// </summary>
        private const int SALT_BYTES = 16, HASH_BYTES = 32, HASH_ITERATIONS = 10000;

        #region Sign-in

        /// <summary>
        /// Checks the login, counting failed tries; on success opens the e-info session at the
        /// contact's first location.
        /// </summary>
        public static LoginResult Login(string sLogin, string sPassword)
        {
            // Failures are counted here, so repeated wrong passwords through Login move the
            // contact toward a lock.
            LoginResult result = Validate(sLogin, sPassword, true, out int iContactID);
            if (LoginResultIsValid(result))
            {
                // The first customer in name order, with CustomerID breaking ties, becomes the
                // session's starting location.
                SQLString sql = new SQLString("SELECT cc.CustomerID FROM ARCustomerContact cc JOIN ARCustomers c ON c.CustomerID = cc.CustomerID WHERE cc.ContactID = [@ContactID] ORDER BY c.CustomerName, c.CustomerID");
                sql.addInt("@ContactID", iContactID);
                CreateLoginSession(iContactID, Connection.GetSingleDBValueInt(sql.getSQLString()));
                // Keeps the login as it was typed, next to the contact ID that CreateLoginSession
                // stores.
                DBSession.Set("ContactLoginEmail", sLogin);
            }
            return result;
        }

        /// <summary>
        /// The result the login and password give, without signing in; failed tries are counted
        /// (locking the login at the MaxLoginAttempts option, 5 by default) when bCountFailures.
        /// </summary>
        public static LoginResult ValidateLoginCredential(string sLogin, string sPassword, bool bCountFailures)
        {
            // The contact ID is discarded; only the result is needed here.
            return Validate(sLogin, sPassword, bCountFailures, out int iContactID);
        }

        /// <summary>
        /// True for the results that let the contact in: the password was right.
        /// </summary>
        public static bool LoginResultIsValid(LoginResult result)
        {
            // PasswordExpired counts as valid because the password was right. The caller has to
            // make the contact change it.
            return result == LoginResult.Active || result == LoginResult.PasswordExpired;
        }

        private static LoginResult Validate(string sLogin, string sPassword, bool bCountFailures, out int iContactID)
        {
            iContactID = 0;
            // Only contacts with a web password can sign in; a contact row with a NULL WebPass is
            // never found by its e-mail here.
            SQLString sql = new SQLString("SELECT ContactID, Active, WebPass, WebPassExpired, WebLoginFailures FROM CMContacts WHERE Email = [@Email] AND WebPass IS NOT NULL");
            sql.addString("@Email", sLogin);
            if (!Connection.ExecuteSQLStringWithRs(sql, out Results rs))
            {
                // An unknown login gives the same result as a wrong password, and no failure is
                // counted because there is no contact row to count against.
                return LoginResult.NotVerifiedPassword;
            }
            iContactID = rs.FieldValueInt("ContactID");
            bool bActive = rs.FieldValueBool("Active"), bExpired = rs.NZFieldValueBool("WebPassExpired");
            string sHash = rs.FieldValueString("WebPass");
            int iFailures = rs.NZFieldValueInt("WebLoginFailures");
            Connection.CloseResults(rs);

            // A missing, non-numeric or non-positive option falls back to 5, so "0" or "abc" both
            // give 5.
            int iMaxAttempts = int.TryParse(Globals.Configuration.GetOption("MaxLoginAttempts"), out int i) && i > 0 ? i : 5;
            // The active check comes first, so a terminated contact gets Terminated even when also
            // locked or given a wrong password.
            if (!bActive)
            {
                return LoginResult.Terminated;
            }
            // The lock is checked before the password, so once locked even the right password
            // gives AccountLocked until SavePassword resets the count to 0.
            if (iFailures >= iMaxAttempts)
            {
                return LoginResult.AccountLocked;
            }
            if (!PasswordMatches(sPassword, sHash))
            {
                if (!bCountFailures)
                {
                    return LoginResult.NotVerifiedPassword;
                }
                // With the limit at 5: 3 stored failures plus a wrong password gives 4, which
                // equals 5 - 1, so AccountAboutToBeLocked. The next wrong try gives 5 and
                // AccountJustLocked. Any try after that stops at the check above with
                // AccountLocked.
                SetLoginFailures(iContactID, ++iFailures);
                return iFailures >= iMaxAttempts ? LoginResult.AccountJustLocked
                    : iFailures == iMaxAttempts - 1 ? LoginResult.AccountAboutToBeLocked : LoginResult.NotVerifiedPassword;
            }
            // The count is cleared only on a success that counts failures and only when it is
            // non-zero, which avoids a needless write.
            if (bCountFailures && iFailures > 0)
            {
                SetLoginFailures(iContactID, 0);
            }
            // The count is reset before this check, so a right password clears failures even when
            // the contact turns out to have no linked customer.
            sql = new SQLString("ContactID = [@ContactID]");
            sql.addInt("@ContactID", iContactID);
            if (Connection.GetSingleDBValueNZInt("COUNT(*)", "ARCustomerContact", sql.getSQLString()) == 0)
            {
                // The password was right, but the contact is linked to no customer, so there is no
                // location to open.
                return LoginResult.NotActivated;
            }
            return bExpired ? LoginResult.PasswordExpired : LoginResult.Active;
        }

        private static void SetLoginFailures(int iContactID, int iFailures)
        {
            SQLString sql = new SQLString("UPDATE CMContacts SET WebLoginFailures = [@Failures] WHERE ContactID = [@ContactID]");
            sql.addInt("@Failures", iFailures);
            sql.addInt("@ContactID", iContactID);
            Connection.ExecuteSQLString(sql);
        }

        /// <summary>
        /// Opens a new e-info session for the contact at the customer.
        /// </summary>
        public static void CreateLoginSession(int iContactID, int iCustomerID)
        {
            // Establish must come before the Set calls, which write into the session it creates.
            // ChangeLocation goes last because it reads the session's ContactID to find the
            // contact's rights at the customer.
            DBSession.CleanSessions();
            DBSession.Establish(HttpContext.Current.Request.UserHostAddress, iContactID.ToString());
            DBSession.Set("ContactID", iContactID.ToString());
            Customer.ChangeLocation(iCustomerID);
        }

        #endregion

        #region Legacy logins

        /// <summary>
        /// A login of the former version: a customer number and password of a WebARCustomersUsers
        /// row that still has features. sPassword comes back in that version's encoding.
        /// </summary>
        public static bool ValidateLoginCredentialLegacy(string sLogin, ref string sPassword, out int iCustomerID)
        {
            // The caller's password is replaced with the legacy encoding: the Base64 SHA-1 of its
            // UTF-8 bytes, with null hashed as "". The caller can pass this value on to
            // UpgradeLegacyLogin as sPasswordEnc.
            sPassword = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(sPassword ?? "")));
            SQLString sql = new SQLString("u.CustomerID = c.CustomerID AND c.CustomerNumber = [@Login] AND u.Password = [@Password] AND u.Features > 0");
            sql.addString("@Login", sLogin);
            sql.addString("@Password", sPassword);
            // A result of 0 gives false, so a login whose row has Features of 0 or below counts
            // the same as a wrong password.
            iCustomerID = Connection.GetSingleDBValueNZInt("u.CustomerID", "WebARCustomersUsers u, ARCustomers c", sql.getSQLString());
            return iCustomerID > 0;
        }

        /// <summary>
        /// The legacy login's data to start the new contact from, with its Features.
        /// </summary>
        public static Results UpgradeLegacyLogin(int iCustomerID, string sPasswordEnc)
        {
            // The e-mail is the legacy user's, then the customer's, then ""; the name comes only
            // from the user row and the address only from the customer row.
            SQLString sql = new SQLString(@"SELECT COALESCE(u.Email, c.Email, '') AS Email, COALESCE(u.FirstName, '') AS FirstName, COALESCE(u.LastName, '') AS LastName,
    COALESCE(c.Address, '') AS Address, COALESCE(c.City, '') AS City, COALESCE(c.State, '') AS State, COALESCE(c.Zip, '') AS Zip, COALESCE(c.Phone1, '') AS Phone1, u.Features
FROM WebARCustomersUsers u JOIN ARCustomers c ON c.CustomerID = u.CustomerID
WHERE u.CustomerID = [@CustomerID] AND u.Password = [@Password] AND u.Features > 0");
            sql.addInt("@CustomerID", iCustomerID);
            sql.addString("@Password", sPasswordEnc);
            // The Results stay open for the caller to read the one row and then close.
            Connection.ExecuteSQLStringWithRs(sql, out Results rs);
            return rs;
        }

        #endregion

        #region Passwords

        /// <summary>
        /// Sets a new password; the current one must match unless bSkipCurrentCheck, and the new
        /// one may not be the current or the one before. sErrorMsg names the refusal.
        /// </summary>
        public static bool ChangePassword(int iContactID, string sCurrentPassword, string sNewPassword, bool bSkipCurrentCheck, out string sErrorMsg)
        {
            // Both the current and the prior hash are read, so the new password cannot reuse
            // either of the last two.
            SQLString sql = new SQLString("SELECT WebPass, WebPassPrior FROM CMContacts WHERE ContactID = [@ContactID]");
            sql.addInt("@ContactID", iContactID);
            if (!Connection.ExecuteSQLStringWithRs(sql, out Results rs))
            {
                sErrorMsg = "CONTACT_NOT_FOUND";
                return false;
            }
            string sHash = rs.NZFieldValueString("WebPass"), sPriorHash = rs.NZFieldValueString("WebPassPrior");
            Connection.CloseResults(rs);
            // A contact with no stored hash never passes this check, because PasswordMatches is
            // false for an empty stored value.
            if (!bSkipCurrentCheck && !PasswordMatches(sCurrentPassword, sHash))
            {
                sErrorMsg = "CURRENT_PASSWORD_DOES_NOT_VALIDATE";
                return false;
            }
            if (PasswordMatches(sNewPassword, sHash) || PasswordMatches(sNewPassword, sPriorHash))
            {
                sErrorMsg = "PRIOR_PASSWORD_REUSE_ERROR";
                return false;
            }
            // False clears the expired flag. SavePassword also moves the old hash into
            // WebPassPrior and resets the failure count.
            SavePassword(iContactID, sNewPassword, false);
            sErrorMsg = "";
            return true;
        }

        public static bool GenerateTemporaryPasswordAndSendEmail(string sEmail, string sTemporaryMessage, string sResetMessage, string sNewPasswordMessage, string sSubject)
        {
            return SendTemporaryPassword(sEmail, "", sTemporaryMessage, sResetMessage, sNewPasswordMessage, sSubject);
        }

        public static bool GenerateTemporaryPasswordForLockedAccountAndSendEmail(string sEmail, string sLockedMessage, string sTemporaryMessage, string sResetMessage, string sNewPasswordMessage, string sSubject)
        {
            // The locked-account text is put first in the mail, followed by a blank line.
            return SendTemporaryPassword(sEmail, sLockedMessage + "\n\n", sTemporaryMessage, sResetMessage, sNewPasswordMessage, sSubject);
        }

        /// <summary>
        /// Gives the active web login of the e-mail a temporary password (which unlocks it and
        /// must be changed at the next sign-in) and mails it; false, with nothing changed, when
        /// there is no such login or the mail can't be sent.
        /// </summary>
        private static bool SendTemporaryPassword(string sEmail, string sIntro, string sTemporaryMessage, string sResetMessage, string sNewPasswordMessage, string sSubject)
        {
            SQLString sql = new SQLString("Email = [@Email] AND Active = 1 AND WebPass IS NOT NULL");
            sql.addString("@Email", sEmail);
            // Only an active contact with a web login gets a temporary password. Any other e-mail
            // gives false with nothing written.
            int iContactID = Connection.GetSingleDBValueNZInt("ContactID", "CMContacts", sql.getSQLString());
            if (iContactID == 0)
            {
                return false;
            }
            string sPassword = TemporaryPassword();
            bool bStarted = false;
            // The password is saved inside the transaction, so if sending the mail throws, the
            // rollback keeps the old password in place.
            Connection.BeginTrans("TemporaryPassword", ref bStarted);
            try
            {
                SavePassword(iContactID, sPassword, true);
                // The mail reads: intro, the temporary message, a blank line, the new-password
                // message, a space and the password, a blank line, then the reset message.
                WebUtils.SendEInfoEmail(sSubject, sIntro + sTemporaryMessage + "\n\n" + sNewPasswordMessage + " " + sPassword + "\n\n" + sResetMessage, sEmail, true);
                Connection.CommitTrans("TemporaryPassword", ref bStarted);
                return true;
            }
            catch (Exception ex)
            {
                // The error is suppressed rather than rethrown, so callers see only false.
                Globals.Environment.SuppressError(ex);
                Connection.RollbackTrans("TemporaryPassword", bStarted);
                return false;
            }
        }

        /// <summary>
        /// Twelve characters that meet the portal's password strength rule.
        /// </summary>
        private static string TemporaryPassword()
        {
            // Character position i takes set i % 4, so the 12 characters run upper, lower, digit,
            // symbol three times over. The sets leave out I, O, l, 0 and 1.
            string[] asSets = { "ABCDEFGHJKLMNPQRSTUVWXYZ", "abcdefghijkmnopqrstuvwxyz", "23456789", "!@#$%^&*" };
            byte[] abRandom = new byte[12];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(abRandom);
            }
            // Each random byte is reduced into its set's length. For example, byte 200 at position
            // 0 gives 200 % 24 = 8, which is "J". Byte 13 at position 2 gives 13 % 8 = 5, which is
            // "7".
            return new string(abRandom.Select((b, i) => asSets[i % asSets.Length][b % asSets[i % asSets.Length].Length]).ToArray());
        }

        private static void SavePassword(int iContactID, string sPassword, bool bExpired)
        {
            // A fresh random salt on every save means the same password stored twice gives
            // different WebPass text.
            byte[] abSalt = new byte[SALT_BYTES];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(abSalt);
            }
            // In one UPDATE the right-hand sides read the old row, so WebPassPrior gets the hash
            // being replaced. Zeroing WebLoginFailures also unlocks the login.
            SQLString sql = new SQLString(@"UPDATE CMContacts SET WebPassPrior = WebPass, WebPass = [@Hash], WebPassExpired = [@Expired], WebLoginFailures = 0,
    WebPassChanged = GETDATE() WHERE ContactID = [@ContactID]");
            // Stored as Base64(salt) + ":" + Base64(hash). With 16 and 32 bytes that is 24 + 1 +
            // 44 = 69 characters.
            sql.addString("@Hash", Convert.ToBase64String(abSalt) + ":" + Convert.ToBase64String(Hash(sPassword, abSalt)));
            sql.addBool("@Expired", bExpired);
            sql.addInt("@ContactID", iContactID);
            Connection.ExecuteSQLString(sql);
        }

        private static byte[] Hash(string sPassword, byte[] abSalt)
        {
            // PBKDF2 through Rfc2898DeriveBytes, which with this constructor uses HMAC-SHA1 over
            // the password's UTF-8 bytes.
            using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(sPassword, abSalt, HASH_ITERATIONS))
            {
                return kdf.GetBytes(HASH_BYTES);
            }
        }

        /// <summary>
        /// Whether the password gives the stored "salt:hash" (both Base64).
        /// </summary>
        private static bool PasswordMatches(string sPassword, string sStored)
        {
            // A null or empty stored value splits into one part and gives false, as does a null
            // password. The stored salt is fed back into Hash so the hash can be compared as
            // Base64 text.
            string[] asParts = (sStored ?? "").Split(':');
            return sPassword != null && asParts.Length == 2
                && asParts[1] == Convert.ToBase64String(Hash(sPassword, Convert.FromBase64String(asParts[0])));
        }

        #endregion

        #region Contact data

        /// <summary>
        /// An empty Data (ContactID 0) when there is no such contact.
        /// </summary>
        public static Data GetContactData(int iContactID)
        {
            Data data = new Data();
            SQLString sql = new SQLString("SELECT ContactID, FirstName, LastName, PrefFullName, Email, Phone1, Address, City, State, Zip, Active FROM CMContacts WHERE ContactID = [@ContactID]");
            sql.addInt("@ContactID", iContactID);
            // No row leaves ContactID at 0 and the other fields at their defaults. The Results are
            // closed either way.
            if (Connection.ExecuteSQLStringWithRs(sql, out Results rs))
            {
                data.ContactID = rs.FieldValueInt("ContactID");
                data.FirstName = rs.NZFieldValueString("FirstName");
                data.LastName = rs.NZFieldValueString("LastName");
                data.PrefFullName = rs.NZFieldValueString("PrefFullName");
                data.Email = rs.NZFieldValueString("Email");
                data.Phone1 = rs.NZFieldValueString("Phone1");
                data.Address = rs.NZFieldValueString("Address");
                data.City = rs.NZFieldValueString("City");
                data.State = rs.NZFieldValueString("State");
                data.Zip = rs.NZFieldValueString("Zip");
                data.Active = rs.FieldValueBool("Active");
            }
            Connection.CloseResults(rs);
            return data;
        }

        /// <summary>
        /// Saves the contact (a new one when ContactID is 0; data gets its ID) and links it to the
        /// listed customers (IDs, comma separated). A manager saving another contact links only
        /// among the customers the manager manages, and unlinks the ones left out of the list.
        /// </summary>
        public static void DataSave(Data data, string sLinkedCustomers)
        {
            if (string.IsNullOrEmpty(data.Email))
            {
                throw new InformationalException("EMAIL_ADDRESS_CANNOT_BE_EMPTY");
            }
            int iContactID = data.ContactID;
            // This can turn ContactID 0 into an existing contact without a web login that has the
            // same e-mail and names, so that contact is updated instead of a duplicate being
            // inserted. It throws if a contact with a web login already has the e-mail.
            EmailUniqueCheck(data.Email, data.FirstName, data.LastName, ref iContactID);
            // Empty entries are dropped and int.Parse accepts surrounding spaces, so "12, 15,,20"
            // gives 12, 15 and 20. A non-numeric entry throws FormatException.
            int[] aiCustomers = (sLinkedCustomers ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
            if (aiCustomers.Length == 0 && !data.IsSignupContact)
            {
                throw new InformationalException("USER_NOT_LINKED_SAVE_NOT_VALID");
            }

            bool bNew = iContactID <= 0;
            if (bNew)
            {
                // The new ID also becomes ContactNumber as text.
                iContactID = Utils.GetCounter("CMContacts", "ContactID");
            }
            SQLString sql = new SQLString(bNew
                ? @"INSERT INTO CMContacts (ContactID, ContactNumber, FirstName, LastName, PrefFullName, Email, Phone1, Address, City, State, Zip, Active,
    IsSignupContact, SignupNotes, WebLoginFailures, Created) VALUES ([@ContactID], [@ContactNumber], [@FirstName], [@LastName], [@PrefFullName], [@Email],
    [@Phone1], [@Address], [@City], [@State], [@Zip], [@Active], [@IsSignupContact], [@SignupNotes], 0, GETDATE())"
                : @"UPDATE CMContacts SET FirstName = [@FirstName], LastName = [@LastName], PrefFullName = [@PrefFullName], Email = [@Email], Phone1 = [@Phone1],
    Address = [@Address], City = [@City], State = [@State], Zip = [@Zip], Active = [@Active] WHERE ContactID = [@ContactID]");
            sql.addInt("@ContactID", iContactID);
            sql.addString("@ContactNumber", iContactID.ToString());
            sql.addString("@FirstName", data.FirstName);
            sql.addString("@LastName", data.LastName);
            // PrefFullName is always rebuilt from the names: "Ann" and "" give "Ann". The
            // PrefFullName field in data is ignored.
            sql.addString("@PrefFullName", (data.FirstName + " " + data.LastName).Trim());
            sql.addString("@Email", data.Email);
            sql.addString("@Phone1", data.Phone1);
            sql.addString("@Address", data.Address);
            sql.addString("@City", data.City);
            sql.addString("@State", data.State);
            sql.addString("@Zip", data.Zip);
            sql.addBool("@Active", data.Active);
            sql.addBool("@IsSignupContact", data.IsSignupContact);
            sql.addString("@SignupNotes", data.SignupNotes);
            Connection.ExecuteSQLString(sql);
            data.ContactID = iContactID;

            // A sign-up contact saved with no customers stops here with no links.
            if (aiCustomers.Length == 0)
            {
                return;
            }
            int iManagerID = SessionContactID();
            // A contact saving itself is treated like a save with no manager.
            iManagerID = iManagerID == iContactID ? 0 : iManagerID;
            string sManaged = "SELECT m.CustomerID FROM ARCustomerContact m WHERE m.ContactID = [@ManagerID] AND (m.WebFeatures & [@Manage]) > 0";
            // Only links to customers the manager manages, and that are not in the list, are
            // removed. Links to any other customers stay. With manager 0 this matches only
            // customers linked to ContactID 0 with the manage right.
            sql = new SQLString(@"DELETE FROM ARCustomerContact WHERE ContactID = [@ContactID] AND CustomerID NOT IN ([@Listed])
    AND CustomerID IN (SELECT x.CustomerID FROM (" + sManaged + ") x)");
            AddLinkParams(sql, iContactID, iManagerID, aiCustomers);
            Connection.ExecuteSQLString(sql);
            // New links start with WebFeatures 0, so the contact has no rights there until they
            // are granted. NOT EXISTS skips customers already linked, and IDs with no ARCustomers
            // row are ignored. Without a manager, every listed customer is linked.
            sql = new SQLString(@"INSERT INTO ARCustomerContact (CustomerID, ContactID, WebFeatures)
SELECT c.CustomerID, [@ContactID], 0 FROM ARCustomers c WHERE c.CustomerID IN ([@Listed])
    AND NOT EXISTS (SELECT 1 FROM ARCustomerContact l WHERE l.CustomerID = c.CustomerID AND l.ContactID = [@ContactID])
    AND ([@ManagerID] = 0 OR c.CustomerID IN (" + sManaged + "))");
            AddLinkParams(sql, iContactID, iManagerID, aiCustomers);
            Connection.ExecuteSQLString(sql);
        }

        private static void AddLinkParams(SQLString sql, int iContactID, int iManagerID, int[] aiCustomers)
        {
            sql.addInt("@ContactID", iContactID);
            sql.addInt("@ManagerID", iManagerID);
            sql.addInt("@Manage", (int)Feature.USERMANAGER);
            // The list is built only from parsed ints, so the text is digits and commas, such as
            // "12,15,20".
            sql.addPreparedString("@Listed", string.Join(",", aiCustomers));
        }

        /// <summary>
        /// The signed-in contact, or 0 outside a signed-in session (sign-up, legacy upgrade).
        /// </summary>
        private static int SessionContactID()
        {
            try
            {
                // Outside a signed-in session this property throws GeneralException, which is
                // turned into 0 below.
                return Globals.Environment.Session.ContactID;
            }
            catch (GeneralException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Throws InformationalException when another contact with a web login has the e-mail.
        /// When iContactID is 0 and a contact without a web login has the e-mail and the same
        /// names, iContactID becomes that contact.
        /// </summary>
        public static void EmailUniqueCheck(string sEmail, string sFirstName, string sLastName, ref int iContactID)
        {
            // The contact being saved is left out, so keeping one's own e-mail passes.
            SQLString sql = new SQLString("SELECT ContactID, FirstName, LastName, WebPass FROM CMContacts WHERE Email = [@Email] AND ContactID <> [@ContactID]");
            sql.addString("@Email", sEmail);
            sql.addInt("@ContactID", iContactID);
            Connection.ExecuteSQLStringWithRs(sql, out Results rs);
            int iFound = 0;
            for (; rs.HasMoreRecords(); rs.MoveNext())
            {
                // The Results are closed before throwing. A contact with a web login anywhere in
                // the rows stops the save, even after a name match was found.
                if (!rs.FieldValueIsNull("WebPass"))
                {
                    Connection.CloseResults(rs);
                    throw new InformationalException("EMAIL_ADDRESS_IS_ALREADY_BEING_USED");
                }
                // Only the first contact without a web login whose names match, ignoring case, is
                // kept.
                if (iFound == 0 && string.Equals(rs.NZFieldValueString("FirstName"), sFirstName, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(rs.NZFieldValueString("LastName"), sLastName, StringComparison.OrdinalIgnoreCase))
                {
                    iFound = rs.FieldValueInt("ContactID");
                }
            }
            Connection.CloseResults(rs);
            // An existing contact keeps its own ID; the match is used only for a new one.
            if (iContactID <= 0)
            {
                iContactID = iFound;
            }
        }

        #endregion

        #region Managed contacts and their rights

        /// <summary>
        /// Whether the signed-in contact manages the contact: they share a customer at which the
        /// signed-in contact has the User Management right.
        /// </summary>
        public static bool CanManageContact(int iContactID)
        {
            SQLString sql = new SQLString("EXEC einfo_Users_GetManageableContactsCount [@ParentContactID], [@ContactIdToVerify]");
            sql.addID("@ParentContactID", Globals.Environment.Session.ContactID);
            sql.addInt("@ContactIdToVerify", iContactID);
            Connection.ExecuteSQLStringWithRs(sql, out Results rs);
            // The procedure's Count column decides; a count of 1 or more means the signed-in
            // contact can manage this contact.
            bool bCan = rs.NZFieldValueInt("Count") > 0;
            Connection.CloseResults(rs);
            return bCan;
        }

        /// <summary>
        /// The contacts the signed-in contact manages (see CanManageContact).
        /// </summary>
        public static Results GetManageableContacts(bool bIncludeInactive)
        {
            SQLString sql = new SQLString("EXEC einfo_Users_GetManageableContacts [@ParentContactID], [@IncludeInactive]");
            sql.addID("@ParentContactID", Globals.Environment.Session.ContactID);
            sql.addBool("@IncludeInactive", bIncludeInactive);
            Connection.ExecuteSQLStringWithRs(sql, out Results rs);
            return rs;
        }

        /// <summary>
        /// Customers (CustomerID, Linked, CustomerInfo, CustomerAddress) as the query type says.
        /// </summary>
        public static Results GetManagedContactLinkedCustomers(int iParentContactID, int iContactID, enmCustomerContactQueryType queryType)
        {
            SQLString sql = new SQLString("EXEC einfo_Users_GetLinkedCustomers [@ParentContactID], [@ContactID], [@QueryType]");
            sql.addInt("@ParentContactID", iParentContactID);
            sql.addInt("@ContactID", iContactID);
            sql.addInt("@QueryType", (int)queryType);
            Connection.ExecuteSQLStringWithRs(sql, out Results rs);
            return rs;
        }

        /// <summary>
        /// The contact's rights at each of the manager's managed customers, one column per web
        /// feature: 1 granted, 0 not, NULL when the customer lacks the feature.
        /// </summary>
        public static Results GetManagedContactLinkedCustomersAccess(int iParentContactID, int iContactID)
        {
            SQLString sql = new SQLString("EXEC einfo_Users_GetLinkedCustomersAccess [@ParentContactID], [@ContactID]");
            sql.addInt("@ParentContactID", iParentContactID);
            sql.addInt("@ContactID", iContactID);
            Connection.ExecuteSQLStringWithRs(sql, out Results rs);
            return rs;
        }

        /// <summary>
        /// Grants or takes away one right, named as its WebFeatures Description without spaces.
        /// </summary>
        public static void UpdateContactRight(int iContactID, int iCustomerID, string sFeature, bool bEnabled)
        {
            SQLString sql = new SQLString("SELECT FeatureID FROM WebFeatures WHERE REPLACE(Description, ' ', '') = [@Feature]");
            sql.addString("@Feature", sFeature);
            int iFeature = Connection.GetSingleDBValueInt(sql.getSQLString());
            // Enabling ORs the feature bit in. Disabling subtracts only the bits that are set:
            // with WebFeatures 13 and feature 4, 13 - (13 & 4) = 9. With feature 2, 13 & 2 is 0,
            // so 13 is unchanged.
            sql = new SQLString("UPDATE ARCustomerContact SET WebFeatures = " + (bEnabled ? "WebFeatures | [@Feature]" : "WebFeatures - (WebFeatures & [@Feature])")
                + " WHERE CustomerID = [@CustomerID] AND ContactID = [@ContactID]");
            sql.addInt("@Feature", iFeature);
            sql.addInt("@CustomerID", iCustomerID);
            sql.addInt("@ContactID", iContactID);
            Connection.ExecuteSQLString(sql);
        }

        public static void UpdateContactCustomerFeatures(int iContactID, int iCustomerID, int iFeatures)
        {
            // Replaces the whole mask. A caller changing one right keeps the others by using
            // UpdateContactRight.
            SQLString sql = new SQLString("UPDATE ARCustomerContact SET WebFeatures = [@Features] WHERE CustomerID = [@CustomerID] AND ContactID = [@ContactID]");
            sql.addInt("@Features", iFeatures);
            sql.addInt("@CustomerID", iCustomerID);
            sql.addInt("@ContactID", iContactID);
            Connection.ExecuteSQLString(sql);
        }

        /// <summary>
        /// A signed-up contact gets the customer's web features, less managing users and
        /// propagating to locations.
        /// </summary>
        public static void SetSignupCustomerRights(int iContactID, int iCustomerID)
        {
            // The customer's features are ANDed with the allowed set. A customer with no
            // WebARCustomerFeatures row gives 0, so no rights.
            SQLString sql = new SQLString(@"UPDATE ARCustomerContact SET WebFeatures = COALESCE((SELECT cf.Features FROM WebARCustomerFeatures cf WHERE cf.CustomerID = [@CustomerID]), 0) & [@Rights]
WHERE CustomerID = [@CustomerID] AND ContactID = [@ContactID]");
            sql.addInt("@Rights", (int)(Feature.EQUIPMENT | Feature.SERVICE | Feature.SALES | Feature.METERS | Feature.ACCOUNTS | Feature.SERVICEHIST | Feature.ORDERBYCATEGORY));
            sql.addInt("@CustomerID", iCustomerID);
            sql.addInt("@ContactID", iContactID);
            Connection.ExecuteSQLString(sql);
        }

        #endregion
    }
}
