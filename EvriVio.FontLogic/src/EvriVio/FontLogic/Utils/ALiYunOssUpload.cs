/*
 * Uploads local files to an Aliyun OSS bucket, using credentials that are fetched and decrypted
 * again at the start of each upload. GetAliYunOssInfo asks Proxy for a JSON payload, decrypts its
 * "oss_info" field with AESDecrypt using the payload's "secret_key", and deserializes the result
 * into OSSConfig. It then builds the OssClient from that config. Each upload method calls it
 * first, so both OSSConfig and client are replaced on every call. The object key is the configured
 * base path joined with the local file name.
 */
using Aliyun.OSS;
using Aliyun.OSS.Common;
using EvriVio.FontLogic.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EvriVio.FontLogic.Utils
{
    /// <summary>
    /// Holds the decrypted OSS settings and the client built from them; GetInstance hands out one
    /// shared instance.
    /// </summary>
    public class ALiYunOssUpload
    {
        /// <summary>
        /// Created lazily by GetInstance on first use and returned by every later call.
        /// </summary>
        private static ALiYunOssUpload _aliYunOssUpload = null;


        /// <summary>
        /// Stays null until GetAliYunOssInfo runs, and is overwritten by each later run.
        /// </summary>
        public AliYunOSSConfig OSSConfig { get; set; } = null;

        /// <summary>
        /// Rebuilt from OSSConfig on every GetAliYunOssInfo call; the upload methods use it
        /// straight afterwards.
        /// </summary>
        private OssClient client = null;

        /// <summary>
        /// Target of the decrypted JSON; each JsonProperty name is the key read from that JSON, and
        /// the initial values remain only for keys the JSON omits.
        /// </summary>
        public class AliYunOSSConfig
        {
            [JsonProperty(PropertyName = "keyId")]
            public string AccessKeyId { get; set; } =
                "<ACCESS_KEY_ID>";

            [JsonProperty(PropertyName = "keySecret")]
            public string AccessKeySecret { get; set; } =
                "<ACCESS_KEY_SECRET>";

            [JsonProperty(PropertyName = "endPoint")]
            public string Endpoint { get; set; } =
                "oss-cn-zhangjiakou.aliyuncs.com";

            [JsonProperty(PropertyName = "securityToken")]
            public string SecurityToken =
                "<SECURITY_TOKEN>";

            [JsonProperty(PropertyName = "bucket")]
            public string BucketName { get; set; } =
                "ft-bk9";

            [JsonProperty(PropertyName = "ossPath")]
            public string OssBasePath { get; set; } =
                ""; //oss 保存用户上传的文件或者别人分享回来的文件，有相应的目录，根据文件的目录类型分别分为归档文件/user/historyfile，

            [JsonProperty(PropertyName = "aiFontPath")]
            public string OCRPath = ""; //文件路径： /文件所有者/client/ocr/upload/ocr开头的文件
        }

        /// <summary>
        /// Returns the same object on every call once the first call has created it.
        /// </summary>
        public static ALiYunOssUpload GetInstance()
        {
            if (_aliYunOssUpload == null)
                _aliYunOssUpload = new ALiYunOssUpload();

            return _aliYunOssUpload;

        }

        /// <summary>
        /// Decrypts Base64 text with AES; the key and IV are both derived from the key argument
        /// plus a fixed suffix, each cut or zero-padded to 16 bytes.
        /// </summary>
        public static string AESDecrypt(string source, string key, PaddingMode padding = PaddingMode.PKCS7, CipherMode mode = CipherMode.CBC)
        {
            try
            {
                byte[] encodedBytes = Convert.FromBase64String(source);
                byte[] keyBytes = Encoding.UTF8.GetBytes(key + "<KEY_SALT>");
                byte[] ivBytes = Encoding.UTF8.GetBytes(key + "<IV_SALT>");

                // Both buffers are 16 bytes; shorter UTF-8 input leaves trailing zeros, longer
                // input is truncated to its first 16 bytes.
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

                var Aes = System.Security.Cryptography.Aes.Create();
                // Assigning the 16-byte Key below resets KeySize to 128, so the cipher that
                // actually runs is AES-128.
                Aes.KeySize = 256;
                Aes.BlockSize = 128;

                //Default is CBC. If you are going to use other modes, please make sure compatible between two sides. 
                Aes.Padding = padding;
                Aes.Mode = mode;
                Aes.Key = verifyKeyBytes;
                Aes.IV = verifyIVBytes;

                var transform = Aes.CreateDecryptor();
                byte[] decryptBytes = transform.TransformFinalBlock(encodedBytes, 0, encodedBytes.Length);
                return UTF8Encoding.UTF8.GetString(decryptBytes);
            }
            catch (Exception)
            {
                // Bad Base64, a wrong key or a padding mismatch all end here, so the caller gets
                // an empty string rather than an exception.
                return "";
            }
        }


        /// <summary>
        /// Must run before any use of client or OSSConfig; it expects the proxy payload to be JSON
        /// with "secret_key" and "oss_info" string fields.
        /// </summary>
        public void GetAliYunOssInfo()
        {
            string ossKey = Proxy.GetAliYunOssKey();

            JObject ossObj = JObject.Parse(ossKey);
            string key = ossObj["secret_key"].ToString();

            string ossInfo = ossObj["oss_info"].ToString();
            // The payload is decrypted with ISO10126 padding in CBC mode, so the sending side must
            // encrypt with the same settings.
            string jsonStr = AESDecrypt(ossInfo, key, padding: PaddingMode.ISO10126);
            OSSConfig = JsonConvert.DeserializeObject<AliYunOSSConfig>(jsonStr);

            //第2步 初始化一个OssClient实例
            client = new OssClient(OSSConfig.Endpoint, OSSConfig.AccessKeyId, OSSConfig.AccessKeySecret, OSSConfig.SecurityToken);
        }

        #region AI自动识别字体接口所需的参数上传
        public string SendOCRImageToService(string filepath)
        {
            try
            {
                // Config is reloaded first; the key is then built from OCRPath plus the file name,
                // for example "a/ocr" and "C:\tmp\x.png" give "a/ocr\x.png", then "a/ocr/x.png".
                GetAliYunOssInfo();

                //第3步 上传文件
                string fullOss = Path.Combine(OSSConfig.OCRPath, Path.GetFileName(filepath)).Replace("\\", "/");
                // The returned key lets the caller locate the uploaded image in the bucket.
                var result = client.PutObject(OSSConfig.BucketName, fullOss, filepath);
                return fullOss;
            }
            catch (OssException ex)
            {
                // Service errors are rethrown as a plain Exception whose text carries the OSS
                // error code, message, request id and host id.
                throw new Exception(string.Format("Failed with error code: {0}; Error info: {1}. \nRequestID:{2}\tHostID:{3}",
                 ex.ErrorCode, ex.Message, ex.RequestId, ex.HostId));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion

        #region 上传文件

        /// <summary>
        /// Uploads a file under OssBasePath; with an empty base path the key is the bare file name.
        /// </summary>
        public void PutObjectFromFile(string fileToUpload)
        {
            // This call sits outside the try, so failures while loading the config propagate
            // unchanged.
            GetAliYunOssInfo();

            try
            {
                //第3步 上传文件
                var result = client.PutObject(OSSConfig.BucketName, Path.Combine(OSSConfig.OssBasePath, Path.GetFileName(fileToUpload)).Replace("\\", "/"), fileToUpload);
                Console.WriteLine("Put object:{0} succeeded", result.ToString());
            }
            catch (OssException ex)
            {
                throw new Exception(string.Format("Failed with error code: {0}; Error info: {1}. \nRequestID:{2}\tHostID:{3}",
                 ex.ErrorCode, ex.Message, ex.RequestId, ex.HostId));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Same key layout as PutObjectFromFile, but the file is streamed through a request that
        /// has a bandwidth cap.
        /// </summary>
        public void PutObjectFromFile2(string fileToUpload)
        {
            try
            {

                GetAliYunOssInfo();
                // FileMode.Open throws if the file is missing; the stream is disposed once
                // PutObject returns.
                using (var fs = new FileStream(fileToUpload, FileMode.Open))
                {
                    //第3步 上传文件
                    //流量控制上传
                    var putObjectRequest = new PutObjectRequest(OSSConfig.BucketName,
                        Path.Combine(OSSConfig.OssBasePath, Path.GetFileName(fileToUpload)).Replace("\\", "/"), fs)
                    {
                        // The limit is in bits per second: 819200 / 8 = 102400 bytes, which is 100
                        // × 1024.
                        TrafficLimit = 819200 * 1  // 100KB/s
                    };
                    client.PutObject(putObjectRequest);

                }
                Console.WriteLine("Put object succeeded");
            }
            catch (OssException ex)
            {
                throw new Exception(string.Format("Failed with error code: {0}; Error info: {1}. \nRequestID:{2}\tHostID:{3}",
                 ex.ErrorCode, ex.Message, ex.RequestId, ex.HostId));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
