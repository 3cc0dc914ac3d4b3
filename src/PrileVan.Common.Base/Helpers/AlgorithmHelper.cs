/*
 * Hashes the UTF-8 bytes of a string with MD5 and returns the digest as lowercase hex, 32
 * characters for the 16-byte hash.
 */
using System.Security.Cryptography;
using System.Text;

namespace PrileVan.Common.Base.Helpers
{
    class AlgorithmHelper
    {
        /// <summary>
        /// 计算MD5值
        /// </summary>
        internal static string ComputeMD5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    // "x2" pads each byte to two digits, so byte 10 becomes "0a" and not "a".
                    sb.Append(hash[i].ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
