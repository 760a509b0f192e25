/*
 * Builds a MailMessage from properties set beforehand and sends it through a new SmtpClient for
 * each call, disposing both after the one send.
 */
using System.Net;
using System.Net.Mail;

namespace DG.Utils
{
    /// <summary>
    /// Sends one e-mail through the SMTP server its settings name.
    /// </summary>
    public class Emailer
    {
        public enum enmEmailerType
        {
            eiApp
        }

        public enmEmailerType EmailerType { get; private set; }
        public string SMTPServer { get; set; }
        public int SMTPPort { get; set; } = 25;
        public string SMTPUser { get; set; }
        public string SMTPPassword { get; set; }
        public bool EnableSSL { get; set; }
        public string SenderAddress { get; set; }
        public string ToAddress { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool IsHTML { get; set; }

        public Emailer(enmEmailerType type)
        {
            EmailerType = type;
        }

        /// <summary>
        /// Throws when the server can't be reached or refuses the message.
        /// </summary>
        public void SendEmail()
        {
            // MailMessage throws before any connection is made when SenderAddress or ToAddress is
            // null or empty.
            using (MailMessage msg = new MailMessage(SenderAddress, ToAddress, Subject, Body) { IsBodyHtml = IsHTML })
            using (SmtpClient smtp = new SmtpClient(SMTPServer, SMTPPort) { EnableSsl = EnableSSL })
            {
                // With no user, no credentials are set on the client, SMTPPassword is not used,
                // and the message is sent without logging in.
                if (!string.IsNullOrEmpty(SMTPUser))
                {
                    smtp.Credentials = new NetworkCredential(SMTPUser, SMTPPassword);
                }
                smtp.Send(msg);
            }
        }
    }
}
