/*
 * Hashing helpers that UTF-8 encode their string inputs and return the raw digest bytes, which
 * Encode.Base64Encode can turn into text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Utils
{
    public static class Cryptography
    {

        /// <summary>
        /// HMAC-SHA1加密
        /// </summary>
        public static Byte[] HMACSHA1(String src, String key)
        {
            Byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            HMACSHA1 hmacsha1 = new HMACSHA1(keyBytes);
            Byte[] bytes = Encoding.UTF8.GetBytes(src);
            // An HMAC-SHA1 result is always 20 bytes, whatever the length of src.
            return hmacsha1.ComputeHash(bytes);
        }

        /// <summary>
        /// MD5加密
        /// </summary>
        public static Byte[] MD5(String src)
        {
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                Byte[] bytes = Encoding.UTF8.GetBytes(src);
                // An MD5 digest is always 16 bytes; the provider is disposed once the using block
                // returns.
                return md5.ComputeHash(bytes);
            }
        }

    }
}
