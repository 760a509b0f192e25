using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DG.Common.Utils.Encryption
{
    /// <summary>
    /// Rijndael (AES) encryption of settings such as the database password. The key and IV are
    /// derived from the pass phrase given to the constructor; the text form is Base64.
    /// </summary>
    public class RijndaelHelper
    {
        private static readonly byte[] _salt = Encoding.ASCII.GetBytes("DG.Common.Utils.Encryption");
        private readonly byte[] _key;
        private readonly byte[] _iv;

        public RijndaelHelper(string sPassPhrase)
        {
            using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(sPassPhrase, _salt, 1000))
            {
                _key = kdf.GetBytes(32);
                _iv = kdf.GetBytes(16);
            }
        }

        private string Transform(byte[] input, bool bEncrypt)
        {
            using (RijndaelManaged rij = new RijndaelManaged { Key = _key, IV = _iv })
            using (ICryptoTransform t = bEncrypt ? rij.CreateEncryptor() : rij.CreateDecryptor())
            {
                byte[] output = t.TransformFinalBlock(input, 0, input.Length);
                return bEncrypt ? Convert.ToBase64String(output) : Encoding.UTF8.GetString(output);
            }
        }

        public string Encrypt(string sPlain)
        {
            return Transform(Encoding.UTF8.GetBytes(sPlain), true);
        }

        /// <summary>
        /// Throws when the text was not made by Encrypt with the same pass phrase.
        /// </summary>
        public string Decrypt(string sEncrypted)
        {
            return Transform(Convert.FromBase64String(sEncrypted), false);
        }
    }
}
