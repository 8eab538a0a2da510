// Stand-in for the font web service: the HTTP side (listener, form parsing, signature check,
// JsonRoot envelope, downloadable files). The answers themselves are in Api.cs.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EvriVio.Stubs.FontService
{
    /// <summary>A non-zero errcode answer.</summary>
    public class ApiError : Exception
    {
        public int Code { get; }
        /// <summary>"120" marks an expected refusal (such as an expired login) that the client does not report.</summary>
        public string Tag { get; }
        public ApiError(int code, string message, string tag = "") : base(message) { Code = code; Tag = tag; }
    }

    public partial class Server : IDisposable
    {
        // The signing secret Proxy appends (Proxy.secret1); the service must use the same value.
        private const string SignSecret = "YOUR_SIGN_SECRET";
        // A 1x1 transparent PNG, the placeholder for every preview image.
        private static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        private readonly HttpListener _listener = new HttpListener();
        private readonly object _lock = new object();

        public string BaseUrl { get; }
        /// <summary>Verification codes sent, by phone: the stand-in prints them instead of texting.</summary>
        public System.Collections.Generic.Dictionary<string, string> Codes { get; } = new System.Collections.Generic.Dictionary<string, string>();

        public Server(int port)
        {
            BaseUrl = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(BaseUrl + "/");
            LoadCatalogue(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalogue.json"));
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    try
                    {
                        HttpListenerContext context = _listener.GetContext();
                        ThreadPool.QueueUserWorkItem(_ => Handle(context));
                    }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath;
                if (context.Request.HttpMethod == "POST")
                {
                    string body;
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                    Reply(context, 200, "application/json", Encoding.UTF8.GetBytes(Envelope(path.Trim('/'), body)));
                }
                else
                {
                    byte[] file = GetFile(path, context.Request.RawUrl.Split('?')[0].Split('/').Last());
                    if (file == null)
                        Reply(context, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
                    else
                        Reply(context, 200, path.EndsWith(".png") ? "image/png" : path.StartsWith("/pages/") ? "text/html; charset=utf-8" : "application/octet-stream", file);
                }
            }
            catch (Exception ex)
            {
                try { Reply(context, 500, "text/plain", Encoding.UTF8.GetBytes(ex.Message)); } catch { }
            }
        }

        private static void Reply(HttpListenerContext context, int status, string type, byte[] data)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = data.Length;
            if (context.Request.HttpMethod != "HEAD")
                context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Checks the form's signature as Proxy makes it, runs the call and wraps its result in the
        /// JsonRoot envelope.
        /// </summary>
        private string Envelope(string name, string body)
        {
            JObject root = new JObject { ["errcode"] = 0, ["message"] = "ok", ["tag"] = "" };
            try
            {
                // Keys are case-sensitive: some calls send both SystemVersion and systemVersion.
                NameValueCollection form = new NameValueCollection(StringComparer.Ordinal);
                foreach (string[] pair in body.Split('&').Where(p => p != "").Select(p => p.Split(new[] { '=' }, 2)))
                    form.Add(HttpUtility.UrlDecode(pair[0], Encoding.UTF8), pair.Length > 1 ? HttpUtility.UrlDecode(pair[1], Encoding.UTF8) : "");
                string signed = string.Join("&", form.AllKeys.Where(k => k != "secret").OrderBy(k => k, StringComparer.Ordinal).Select(k => k + "=" + form[k]));
                if (form["secret"] != Md5(Md5(signed) + SignSecret))
                    throw new ApiError(401, "签名错误");
                JToken data;
                lock (_lock)
                    data = Call(name, form);
                root["founder_data"] = data ?? new JObject();
            }
            catch (ApiError e)
            {
                root["errcode"] = e.Code;
                root["message"] = e.Message;
                root["tag"] = e.Tag;
                root["founder_data"] = null;
            }
            return root.ToString(Formatting.None);
        }

        internal static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// The files the client downloads by URL: /files/img/*.png, /files/data/fonts.zip and update.zip,
        /// /files/font/ttf/ID.zip, /files/recommend.json, /files/activate/UID.txt,
        /// /files/setup/UID.txt, /files/ocr/TICKET.json, an enterprise user's package /files/evip/UID.zip and the
        /// web pages under /pages/ (/pages/qq_login signs the QQ user in).
        /// </summary>
        private byte[] GetFile(string path, string last)
        {
            string stem = HttpUtility.UrlDecode(last);
            if (stem.Contains(".")) stem = stem.Substring(0, stem.LastIndexOf('.'));
            lock (_lock)
            {
                if (path.StartsWith("/files/img/")) return BlankPng;
                if (path == "/files/data/fonts.zip") return _libraryZip;
                if (path == "/files/data/update.zip") return _updateZip;
                if (path.StartsWith("/files/font/")) return FontZip(stem);
                if (path == "/files/recommend.json") return Utf8(Recommend());
                if (path.StartsWith("/files/activate/")) return Utf8(UserFile(stem, true));
                if (path.StartsWith("/files/setup/")) return Utf8(UserFile(stem, false));
                if (path.StartsWith("/files/ocr/")) return _ocr.ContainsKey(stem) ? Utf8(_ocr[stem]) : null;
                if (path.StartsWith("/files/evip/")) return EnterpriseZip(stem);
                if (path == "/pages/qq_login") return Utf8(QqLoginPage());
                if (path.StartsWith("/pages/")) return Utf8("<html><body>Font service stand-in: " + HttpUtility.HtmlEncode(stem) + "</body></html>");
            }
            return null;
        }

        private static byte[] Utf8(JToken json)
        {
            return json == null ? null : Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
        }

        private static byte[] Utf8(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }
    }
}
