using System;

namespace DG.CCP
{
    /// <summary>
    /// A card on its way to and from the card vault: what the customer gave for it, and what the
    /// vault answered (the masked number, expiry, the vault's token for the card and, for a
    /// one-time payment, its transaction).
    /// </summary>
    public class CCObject
    {
        public string Nickname = "";
        public string CustomerName = "";
        public string NameOnAccount = "";
        public string Address = "";
        public string City = "";
        public string State = "";
        public string Zip = "";
        public string Phone = "";

        /// <summary>
        /// The amount of a one-time payment; the vault's answer gives the amount it charged.
        /// </summary>
        public double Amount = 0;

        public int ChargeAccountTypeID = 0;
        public string MaskedCardNumber = "";
        public DateTime ExpDate = DateTime.MinValue;

        /// <summary>
        /// The vault's token for the stored card.
        /// </summary>
        public string PaymentAccountID = "";

        public string TransactionNumber = "";
    }
}
