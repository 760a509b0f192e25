using System;
using System.Configuration;
using System.Globalization;
using System.Text;
using System.Web;

namespace DG.CCP
{
    /// <summary>
    /// The round trip to the card vault: the browser is sent to the vault's page with the
    /// card holder's details, the vault takes the card there and sends the browser back to the
    /// return address with its answer. The vault's address and the merchant's sign-in are the
    /// appSettings CCVaultURL, CCVaultMerchantID and CCVaultMerchantKey.
    /// </summary>
    public class Processor
    {
        /// <summary>
        /// The vault systems, by the CCVaultProviderID option.
        /// </summary>
        public enum enmVaultSystems
        {
            None = 0,
            SageVault = 1
        }

        // The vault's card types, in the order of the charge account types 1-4 (5: another card).
        private static readonly string[] CARD_TYPES = { "VISA", "MC", "AMEX", "DISC" };

        private CCObject _oCard;
        private enmVaultSystems _enmVault;
        private string _sCompany;

        public Processor(CCObject oCard, enmVaultSystems enmVault, string sCompany)
        {
            _oCard = oCard;
            _enmVault = enmVault;
            _sCompany = sCompany;
        }

        /// <summary>
        /// Sends the browser to the vault: to store the card (bSaveMethod) or to charge the card's
        /// Amount once. The vault comes back to sReturnUrl.
        /// </summary>
        public void RedirectToVault(string sReturnUrl, bool bSaveMethod)
        {
            StringBuilder sb = new StringBuilder(ConfigurationManager.AppSettings["CCVaultURL"]);
            sb.Append("?vault=").Append((int)_enmVault);
            Add(sb, "merchant_id", ConfigurationManager.AppSettings["CCVaultMerchantID"]);
            Add(sb, "merchant_key", ConfigurationManager.AppSettings["CCVaultMerchantKey"]);
            Add(sb, "reference", _sCompany + " " + _oCard.CustomerName);
            Add(sb, "request", bSaveMethod ? "STORE" : "SALE");
            if (!bSaveMethod)
            {
                Add(sb, "amount", _oCard.Amount.ToString("0.00", CultureInfo.InvariantCulture));
            }
            Add(sb, "name", _oCard.NameOnAccount);
            Add(sb, "address", _oCard.Address);
            Add(sb, "city", _oCard.City);
            Add(sb, "state", _oCard.State);
            Add(sb, "zip", _oCard.Zip);
            Add(sb, "phone", _oCard.Phone);
            Add(sb, "return_url", sReturnUrl);
            HttpResponse response = HttpContext.Current.Response;
            response.StatusCode = 302;
            response.RedirectLocation = sb.ToString();
        }

        /// <summary>
        /// Reads the vault's answer from this request into the card; false when the vault
        /// declined, or gave no transaction for a one-time payment (bOneTimePayment).
        /// </summary>
        public bool ProcessVaultResponse(bool bOneTimePayment)
        {
            HttpRequest request = HttpContext.Current.Request;
            if (request["result"] != "APPROVED")
            {
                return false;
            }
            int iType = Array.IndexOf(CARD_TYPES, request["card_type"]);
            _oCard.ChargeAccountTypeID = iType < 0 ? 5 : iType + 1;
            _oCard.MaskedCardNumber = request["card_number"] ?? "";
            // The expiry comes as MMYY; a card runs to the end of that month.
            string sExp = request["exp"] ?? "";
            if (sExp.Length == 4)
            {
                _oCard.ExpDate = new DateTime(2000 + int.Parse(sExp.Substring(2)), int.Parse(sExp.Substring(0, 2)), 1).AddMonths(1).AddDays(-1);
            }
            _oCard.PaymentAccountID = request["token"] ?? "";
            if (bOneTimePayment)
            {
                _oCard.TransactionNumber = request["transaction"] ?? "";
                if (_oCard.TransactionNumber.Length == 0)
                {
                    return false;
                }
                _oCard.Amount = double.Parse(request["amount"], CultureInfo.InvariantCulture);
            }
            return true;
        }

        private static void Add(StringBuilder sb, string sName, string sValue)
        {
            sb.Append('&').Append(sName).Append('=').Append(HttpUtility.UrlEncode(sValue ?? ""));
        }
    }
}
