/*
 * Base64 helpers; the string overload first converts the text to UTF-8 bytes, so equal strings
 * always give equal output.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Utils
{
    public static class Encode
    {
        /// <summary>
        /// Base64编码
        /// </summary>
        public static String Base64Encode(Byte[] src)
        {
            // Encodes the whole array; an empty array gives an empty string.
            return Convert.ToBase64String(src, 0, src.Length);
        }

        /// <summary>
        /// Base64编码,UTF8编码的字符串
        /// </summary>
        public static String Base64Encode(String src)
        {
            Byte[] bytes = Encoding.UTF8.GetBytes(src);
            return Convert.ToBase64String(bytes, 0, bytes.Length);
        }
    }
}
