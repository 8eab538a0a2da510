// Stand-in for the Aliyun OSS SDK: only the members ALiYunOssUpload calls. Instead of uploading,
// each object is stored as a file under <root>/<bucket>/<key>, where <root> is the OSS_STANDIN_ROOT
// environment variable or "oss" under the system temp folder, so what was put can be read back.
using System;
using System.IO;
using Aliyun.OSS.Common;

namespace Aliyun.OSS
{
    public class OssClient
    {
        private readonly string _endpoint;

        public OssClient(string endpoint, string accessKeyId, string accessKeySecret, string securityToken)
        {
            if (string.IsNullOrEmpty(accessKeyId) || string.IsNullOrEmpty(accessKeySecret))
                throw new ArgumentException("access key is empty");
            // The endpoint is kept but never used and securityToken is ignored, while the SDK
            // client sends requests to that endpoint with these credentials.
            _endpoint = endpoint;
        }

        public static string Root
        {
            get { return Environment.GetEnvironmentVariable("OSS_STANDIN_ROOT") ?? Path.Combine(Path.GetTempPath(), "oss"); }
        }

        public PutObjectResult PutObject(string bucketName, string key, string fileToUpload)
        {
            using (var fs = File.OpenRead(fileToUpload))
                return PutObject(new PutObjectRequest(bucketName, key, fs));
        }

        public PutObjectResult PutObject(PutObjectRequest request)
        {
            if (string.IsNullOrEmpty(request.BucketName) || string.IsNullOrEmpty(request.Key))
                throw new OssException("InvalidArgument", "bucket and key must not be empty");
            var path = Path.Combine(Root, request.BucketName, request.Key.Replace('/', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var target = File.Create(path))
                request.Content.CopyTo(target);
            return new PutObjectResult { ETag = Convert.ToBase64String(System.Security.Cryptography.MD5.Create().ComputeHash(File.ReadAllBytes(path))) };
        }
    }

    public class PutObjectRequest
    {
        public PutObjectRequest(string bucketName, string key, Stream content)
        {
            BucketName = bucketName;
            Key = key;
            Content = content;
        }

        public string BucketName { get; }
        public string Key { get; }
        public Stream Content { get; }
        /// <summary>
        /// The SDK applies TrafficLimit as a per-request bandwidth limit; this stub never reads it.
        /// </summary>
        public int TrafficLimit { get; set; }
    }

    public class PutObjectResult
    {
        public string ETag { get; set; }

        public override string ToString()
        {
            return ETag;
        }
    }
}

namespace Aliyun.OSS.Common
{
    public class OssException : Exception
    {
        public OssException(string errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public string ErrorCode { get; }
        public string RequestId { get; set; } = Guid.NewGuid().ToString("N");
        public string HostId { get; set; } = "localhost";
    }
}
