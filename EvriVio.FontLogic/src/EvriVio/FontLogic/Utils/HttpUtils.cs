/*
 * Wraps HttpWebRequest for form posts and downloads. httpPost sends the parameters as a form body,
 * retries on network failure and deserializes the JSON reply into JsonRoot. The download methods
 * share Open, which adds an optional Referer. They either write the body to a file and return ""
 * on failure, or buffer it in a MemoryStream rewound to the start.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace EvriVio.FontLogic.Utils
{
    /// <summary>
    /// http 访问：接口的表单提交与文件下载
    /// </summary>
    public static class HttpUtils
    {
        /// <summary>
        /// 以表单提交 http.Parameters 到 http.Url，返回解析后的 JsonRoot。
        /// 连接失败时最多尝试 retries 次，仍失败则抛出带“接口连接错误”的异常。
        /// </summary>
        public static JsonRoot httpPost(HttpURL http, int retries)
        {
            Exception last = null;
            // Math.Max makes zero or negative retries still try once. Only WebException is
            // retried; GetResponse also throws it for error status codes, while a JSON parse error
            // escapes at once.
            for (int i = 0; i < Math.Max(1, retries); i++)
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(http.Url);
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    // Parameters are sent as given, so they must already be url-encoded; null
                    // sends an empty body.
                    byte[] body = Encoding.UTF8.GetBytes(http.Parameters ?? "");
                    request.ContentLength = body.Length;
                    using (Stream rs = request.GetRequestStream())
                        rs.Write(body, 0, body.Length);
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                        return JsonConvert.DeserializeObject<JsonRoot>(reader.ReadToEnd());
                }
                catch (WebException ex)
                {
                    last = ex;
                }
            }
            // The last WebException becomes the inner exception.
            throw new Exception("接口连接错误 " + http.Url, last);
        }

        /// <summary>
        /// 下载文件到 path，成功返回 path，失败返回 ""
        /// </summary>
        public static string HttpDownload(string url, string path, string referer)
        {
            try
            {
                // The using blocks close both streams before the catch runs, so a partly written
                // file can be deleted there.
                using (Stream stream = Open(url, referer))
                using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                    stream.CopyTo(fs);
                return path;
            }
            catch (Exception)
            {
                try { if (File.Exists(path)) File.Delete(path); } catch { }
                return "";
            }
        }

        /// <summary>
        /// 下载到内存，失败抛出异常
        /// </summary>
        public static MemoryStream HttpDownloadToMemoryStream(string url, string referer)
        {
            // The caller owns the returned stream, and Position is reset so reading starts at byte
            // 0.
            MemoryStream ms = new MemoryStream();
            using (Stream stream = Open(url, referer))
                stream.CopyTo(ms);
            ms.Position = 0;
            return ms;
        }

        /// <summary>
        /// 下载到内存，失败时再试两次
        /// </summary>
        public static MemoryStream HttpDownloadToMemoryStreamWithRetry(string url)
        {
            // Up to three attempts: WebException is swallowed at i = 0 and 1 and rethrown at i =
            // 2; other exceptions are not retried.
            for (int i = 0; ; i++)
            {
                try
                {
                    return HttpDownloadToMemoryStream(url, "");
                }
                catch (WebException)
                {
                    if (i >= 2) throw;
                }
            }
        }

        /// <summary>
        /// 下载为流（内容已读入内存）
        /// </summary>
        public static Stream HttpDownloadToStream(string url)
        {
            return HttpDownloadToMemoryStream(url, "");
        }

        /// <summary>
        /// 取得远程文件大小，如 "12.5MB"；取不到时返回 ""
        /// </summary>
        public static string GetFileLength(string url)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    double size = response.ContentLength;
                    // ContentLength is -1 when the server sends no length, which yields "".
                    if (size < 0) return "";
                    string[] units = { "B", "KB", "MB", "GB" };
                    int u = 0;
                    // Divides by 1024 until the size is below 1024 or reaches GB, e.g. 13107200
                    // bytes → 12800 KB → 12.5, giving "12.5MB"; the decimal mark follows the
                    // current culture.
                    while (size >= 1024 && u < units.Length - 1) { size /= 1024; u++; }
                    return Math.Round(size, 1) + units[u];
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        private static Stream Open(string url, string referer)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            if (!string.IsNullOrEmpty(referer)) request.Referer = referer;
            // The response is not kept; closing the returned stream also releases the response.
            return request.GetResponse().GetResponseStream();
        }
    }
}
