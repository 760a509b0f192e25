/*
 * Builds and checks a lowercase hex SHA-256 digest of an id followed by string values; a check
 * recomputes the digest and compares it.
 */
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace einfoAPP.Common
{
    public class UIHash
    {
        public static bool ValidateSha256Hash(string hash, int id, params string[] values)
        {
            bool bValidHash = false;
            if (!string.IsNullOrWhiteSpace(hash))
            {
                // Exact, case-sensitive compare with a fresh digest; blank or whitespace-only
                // hashes fail without hashing.
                bValidHash = hash == CreateSha256Hash(id, values);
            }

            return bValidHash;
        }

        public static string CreateSha256Hash(int id, params string[] values)
        {
            string sValue = null;

            if (values != null && values.Length > 0)
            {
                // No separator is added, so id 1 with "23" and id 12 with "3" both hash the text
                // "123".
                sValue = string.Format("{0}{1}", id, string.Concat(values));
            }
            else
            {
                sValue = string.Format("{0}", id);
            }

            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(sValue));
                StringBuilder stb = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    // "x2" gives two lowercase hex digits per byte, 64 characters for the 32-byte
                    // digest.
                    stb.Append(bytes[i].ToString("x2"));
                }

                return stb.ToString();
            }
        }
    }
}
