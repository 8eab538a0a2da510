/*
 * Holds static text-cipher and hashing helpers: AES encrypt and decrypt with a caller-supplied key
 * and IV, DES encrypt and decrypt keyed by the class key or a caller key, and an MD5 hex digest.
 * Every cipher method turns string keys into fixed-size byte arrays by truncating or padding their
 * UTF-8 bytes. It also wraps its work in a try, so failures come back as a return value rather
 * than an exception. Because the fallbacks differ per method, a caller has to know which value
 * means failure for the method it called. AESDecrypt returns "", while the DES methods and
 * AESEncrypt return their input unchanged.
 */
using EvriVio.FontLogic.Service;
using EvriVio.FontLogic.Utils;
using System;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace EvriVio.FontLogic.Utils
{
    /// <summary>
    /// 使用VS自带的加密算法类
    /// </summary>
    public class Encrypt
    {
        // des算法的key值
        private static string desEncryptKey = "CHANGEME";

        /// <summary>
        /// AES算法解密。
        /// padding=PaddingMode.PKCS7; mode=CipherMode.CBC;
        /// padding=PaddingMode.ISO10126; mode=CipherMode.CBC;
        /// padding=PaddingMode.Zeros; mode=CipherMode.ECB;
        /// </summary>
        public static string AESDecrypt(string source, string key,string iv, PaddingMode padding = PaddingMode.PKCS7, CipherMode mode = CipherMode.CBC)
        {

            // Decodes the Base64 input, fits the key and IV to 16 bytes each, and runs one
            // TransformFinalBlock over the whole ciphertext.
            try
            {
                byte[] encodedBytes = Convert.FromBase64String(source);
                byte[] keyBytes = Encoding.UTF8.GetBytes(key);
                byte[] ivBytes = Encoding.UTF8.GetBytes(iv);

                // Fitting example: key "abc" yields 3 bytes and 13 zeros; a 20-character ASCII key
                // keeps its first 16 bytes; six Chinese characters encode to 18 bytes, so the last
                // one is cut mid-character.
                byte[] verifyKeyBytes = new byte[(128 / 8)];
                byte[] verifyIVBytes = new byte[(128 / 8)];

                if (keyBytes.Length > verifyKeyBytes.Length)
                    Array.Copy(keyBytes, verifyKeyBytes, verifyKeyBytes.Length);
                else
                    Array.Copy(keyBytes, verifyKeyBytes, keyBytes.Length);

                if (ivBytes.Length > verifyIVBytes.Length)
                    Array.Copy(ivBytes, verifyIVBytes, verifyIVBytes.Length);
                else
                    Array.Copy(ivBytes, verifyIVBytes, ivBytes.Length);

                var Aes = System.Security.Cryptography.Aes.Create();//Aes加密算法 
                // The 16-byte Key assigned below resets KeySize to 128, so this is AES-128
                // whatever this line says.
                Aes.KeySize = 256;
                Aes.BlockSize = 128;

                //Default is CBC. If you are going to use other modes, please make sure compatible between two sides. 
                Aes.Padding = padding;
                Aes.Mode = mode;
                Aes.Key = verifyKeyBytes;
                Aes.IV = verifyIVBytes;

                var transform = Aes.CreateDecryptor();//生成解密器
                byte[] decryptBytes = transform.TransformFinalBlock(encodedBytes, 0, encodedBytes.Length);//解密
                return UTF8Encoding.UTF8.GetString(decryptBytes);//字符串转换
            }
            catch
            {
                // Any failure, including a null or non-Base64 source or a padding mismatch, gives
                // an empty string.
                return "";
            }
        }

        /// <summary>
        /// AES算法加密。
        /// padding=PaddingMode.PKCS7; mode=CipherMode.CBC;
        /// </summary>
        public static string AESEncrypt(string encryptString, string key, string iv)
        {

            // Mirrors AESDecrypt's key and IV fitting but always uses PKCS7 and CBC; output from
            // here decrypts with AESDecrypt's default arguments.
            try
            {
                byte[] bytearrayinput = Encoding.UTF8.GetBytes(encryptString);
                byte[] keyBytes = Encoding.UTF8.GetBytes(key);
                byte[] ivBytes = Encoding.UTF8.GetBytes(iv);

                byte[] verifyKeyBytes = new byte[(128 / 8)];
                byte[] verifyIVBytes = new byte[(128 / 8)];

                if (keyBytes.Length > verifyKeyBytes.Length)
                    Array.Copy(keyBytes, verifyKeyBytes, verifyKeyBytes.Length);
                else
                    Array.Copy(keyBytes, verifyKeyBytes, keyBytes.Length);

                if (ivBytes.Length > verifyIVBytes.Length)
                    Array.Copy(ivBytes, verifyIVBytes, verifyIVBytes.Length);
                else
                    Array.Copy(ivBytes, verifyIVBytes, ivBytes.Length);

                var Aes = System.Security.Cryptography.Aes.Create();//Aes加密算法 
                Aes.KeySize = 256;
                Aes.BlockSize = 128;

                //Default is CBC. If you are going to use other modes, please make sure compatible between two sides. 
                Aes.Padding =  PaddingMode.PKCS7;
                Aes.Mode = CipherMode.CBC;
                Aes.Key = verifyKeyBytes;
                Aes.IV = verifyIVBytes;

                var encryptor = Aes.CreateEncryptor();//生成加密器
                byte[] resultArry = encryptor.TransformFinalBlock(bytearrayinput, 0, bytearrayinput.Length);
                return Convert.ToBase64String(resultArry);
            }
            catch (Exception ex)
            {
                // On failure the plaintext itself is returned, so the result is not guaranteed to
                // be ciphertext.
                return encryptString;
            }

        }

        /// <summary>
        /// 流出md5加密串的算法
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static string CreateMD5UniqueID(string id)
        {
            // Null or empty input is returned as given; any other string becomes 32 lowercase hex
            // characters, since MD5 gives 16 bytes.
            if (!string.IsNullOrEmpty(id))
            {
                MD5 hash = new MD5CryptoServiceProvider();
                byte[] hash_byte = hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(id));
                id = ToHexString(hash_byte);
            }
            return id;
        }

        /// <summary>
        /// 16进制字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ToHexString(byte[] bytes)
        {
            // Each byte becomes two lowercase hex digits, for example 10 becomes "0a" and 255
            // becomes "ff"; a null array gives an empty string.
            string hexString = string.Empty;
            if (bytes != null)
            {
                StringBuilder strB = new StringBuilder();
                for (int iter = 0; iter < bytes.Length; iter++)
                {
                    strB.Append(bytes[iter].ToString("x2"));
                }
                hexString = strB.ToString();
            }
            return hexString;
        }

        /// <summary>
        /// DES加密
        /// </summary>
        /// <param name="encryptString"></param>
        /// <returns></returns>
        public static string EncryptDES(string encryptString)
        {
            // Uses the first 8 characters of the class key as both key and IV, and returns the
            // ciphertext as Base64.
            try
            {
                byte[] rgbKey = Encoding.UTF8.GetBytes(desEncryptKey.Substring(0, 8)); //转成8byte得Key用来加密.
                // The IV is the same byte array as the key, so a given plaintext always encrypts
                // to the same output.
                byte[] rgbIV = rgbKey;
                byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
                DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, cryptoProvider.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                // FlushFinalBlock writes the padded last block into mStream; reading the array
                // before this would lose it.
                cStream.FlushFinalBlock();
                return Convert.ToBase64String(mStream.ToArray());
            }
            catch (System.Exception ex)
            {
                // Failure returns the input unchanged.
                return encryptString;
            }
        }

        /// <summary>
        /// DES解密
        /// </summary>
        /// <param name="decryptString"></param>
        /// <returns></returns>
        public static string DecryptDES(string decryptString)
        {
            try
            {
                // Unlike EncryptDES this passes the whole class key, so it must itself encode to
                // the 8 bytes DES accepts or the call falls through to the catch.
                byte[] rgbKey = Encoding.UTF8.GetBytes(desEncryptKey); //转成8byte得Key用来加密.
                byte[] rgbIV = rgbKey;
                byte[] inputByteArray = Convert.FromBase64String(decryptString);
                DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, cryptoProvider.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                return Encoding.UTF8.GetString(mStream.ToArray());
            }
            catch (Exception ex)
            {
                // A wrong key or bad Base64 returns the ciphertext unchanged, which a caller
                // cannot tell apart from a successful decrypt.
                return decryptString;
            }
        }

        /// <summary>
        /// DES加密
        /// </summary>
        /// <param name="encryptString"></param>
        /// <returns></returns>
        /// <remarks>长度默认使用8位</remarks>
        public static string EncryptDES(string encryptString, string key)
        {
            try
            {
                // A key shorter than 8 characters is silently replaced by the class key; a null
                // key throws here and the catch returns the input.
                if (key.Length < 8)
                    key = desEncryptKey;
                
                // Only the first 8 characters are used, so "abcdefghXYZ" and "abcdefgh" encrypt
                // alike; 8 non-ASCII characters encode to more than 8 bytes, DES rejects that
                // size, and the input comes back unchanged.
                byte[] rgbKey = Encoding.UTF8.GetBytes(key.Substring(0, 8)); //转成8byte得Key用来加密.
                byte[] rgbIV = rgbKey;
                byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
                DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, cryptoProvider.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                return Convert.ToBase64String(mStream.ToArray());
            }
            catch (System.Exception ex)
            {
                return encryptString;
            }
        }

        /// <summary>
        /// DES解密
        /// </summary>
        /// <param name="decryptString"></param>
        /// <returns></returns>
        /// <remarks>长度默认使用8位</remarks>
        public static string DecryptDES(string decryptString, string key)
        {
            try
            {
                // Same key rules as the keyed EncryptDES, so data encrypted there decrypts here
                // with the same key string.
                if (key.Length < 8)
                    key = desEncryptKey;

                byte[] rgbKey = Encoding.UTF8.GetBytes(key.Substring(0, 8)); //转成8byte得Key用来加密.
                byte[] rgbIV = rgbKey;
                byte[] inputByteArray = Convert.FromBase64String(decryptString);
                DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, cryptoProvider.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                return Encoding.UTF8.GetString(mStream.ToArray());
            }
            catch (Exception ex)
            {
                // Failure returns the Base64 input unchanged.
                return decryptString;
            }
        }
    }
}
