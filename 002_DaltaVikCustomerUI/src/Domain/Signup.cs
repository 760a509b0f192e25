using System;
using System.Web;
using DG.Exceptions;
using einfo;

namespace DaltaVik.CustomerUI.Domain
{
    /// <summary>
    /// A self sign-up: the contact and company the visitor entered, made into a web login.
    /// </summary>
    public class Signup
    {
        // Properties
        public string ContactSignupID { get; set; } = "";
        public string CustomerSignupID { get; set; } = "";
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Phone1 { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Password { get; set; }
        public string CompanyName { get; set; }
        public string CompanyNumber { get; set; }

        /// <summary>
        /// Creates the web login (on the contact of ContactSignupID when it is set), linked
        /// with sign-up rights to the customer of CustomerSignupID when it is set. Returns
        /// { "True", "" }, or { "False", the message } when the contact can't be saved.
        /// </summary>
        public string[] SetUpNewAccount()
        {
            Contact.Data data = new Contact.Data
            {
                ContactID = int.TryParse(ContactSignupID, out int iContactID) ? iContactID : 0,
                Email = Email,
                FirstName = FirstName,
                LastName = LastName,
                Phone1 = DGUtils.FormatPhone(Phone1, false),
                Address = Address,
                City = City,
                State = State,
                Zip = Zip,
                Active = true
            };
            string sNotes = string.Format("Web sign-up for {0} ({1}), {2}, {3}, {4} {5}", CompanyName, CompanyNumber, Address, City, State, Zip);

            // The password reaches CreateWebLogin through a sign-up session, ended at once.
            DBSession.Establish(HttpContext.Current.Request.UserHostAddress, "0");
            try
            {
                DBSession.Set("CustomerSignupPassword", Password);
                WebUtils.CreateWebLogin(data, int.TryParse(CustomerSignupID, out int iCustomerID) ? iCustomerID : 0, sNotes);
            }
            catch (InformationalException ex)
            {
                return new[] { false.ToString(), Resources.ResStrings.ResourceManager.GetString(ex.Message) ?? ex.Message };
            }
            finally
            {
                DBSession.CleanSessions();
            }
            return new[] { true.ToString(), "" };
        }
    }
}
