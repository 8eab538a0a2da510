/*
 * Wraps server endpoints of the font client in static methods that each build a JSON parameter
 * object, add device and version fields, sign the flattened parameters and post them. Each public
 * method creates an HttpURL, appends an endpoint path to its Url, serializes an anonymous object
 * carrying an action code, and passes it to Visit or VisitAndReturnAll. Both of those first run
 * HttpArrangement, which makes one GUID, signs the body with it through AddScrect and appends it
 * to the URL, before HttpUtils.httpPost sends the request. Visit unwraps Data or throws a
 * WebException after queuing an error report, while VisitAndReturnAll returns the whole JsonRoot
 * for the caller to inspect. The static constructor fixes the base URL, the hashed hardware
 * identifier and the system version once, and the latter two are added to every request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using EvriVio.GeneralTools.StaticMethod;
using EvriVio.FontLogic.Utils;
using EvriVio.FontLogic.Info;
using EvriVio.FontLogic.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;


namespace EvriVio.FontLogic.Service
{
    /// <summary>
    /// Stateless apart from its static fields, so endpoint methods can be called from any thread;
    /// the only field written after the type initializer runs is ServerIP.
    /// </summary>
    public class Proxy
    {
        /// <summary>
        /// Holds the compiled-in default until the static constructor replaces it with a decrypted
        /// value from AppConfig, when one is configured, and possibly rewrites it again in
        /// ChangeBaseUrl.
        /// </summary>
        internal static string BaseUrl = "https://api.fontservice.example";
        /// <summary>
        /// Hashed hardware identifier sent as the "mac" field of every request; despite the name it
        /// may come from the disk, the motherboard or a network interface, whichever the static
        /// constructor obtains first.
        /// </summary>
        internal static readonly string mac;
        /// <summary>
        /// Starts empty and is only assigned by GetInitializationInfo when the server response
        /// contains "server_ip".
        /// </summary>
        internal static string ServerIP = "";
        /// <summary>
        /// Captured once at type initialization and sent as "SystemVersion" in every signed
        /// request, whereas several endpoints also send their own "systemVersion" queried afresh.
        /// </summary>
        internal static readonly string sysVersion;

        /// <summary>
        /// Runs once before first use of Proxy; an exception from AppConfig, decryption or the
        /// hardware queries here surfaces as a TypeInitializationException on every later access to
        /// the class.
        /// </summary>
        static Proxy()
        {
            // The config entry is stored DES-encrypted, so it is decrypted on read; an empty or
            // missing entry keeps the compiled-in default instead of decrypting nothing.
            BaseUrl = !string.IsNullOrEmpty(AppConfig.GetValue("BaseUrl")) ? Utils.Encrypt.DecryptDES(AppConfig.GetValue("BaseUrl")) : BaseUrl;
            // Must run after the config value is loaded, because it compares the loaded URL
            // against the legacy addresses and migrates them.
            ChangeBaseUrl();

            // Identifier sources are tried in order disk, motherboard, network interface; each
            // fallback is taken only when the previous one reports failure.
            string unique_id = HardwareVersion.GetDiskDrivePNPDeviceID();
            // The disk query signals failure with the literal "unknow" rather than null or empty,
            // so only that exact string triggers the motherboard fallback.
            if (unique_id == "unknow") //硬盘获取序列号失败
            {
                // The motherboard query signals failure with null or empty, unlike the disk query,
                // which is why the check below differs from the one above.
                unique_id = HardwareVersion.GetMotherboardNumber(); //6.2 获取主板序列号
                if (string.IsNullOrEmpty(unique_id)) //6.3 获取网卡序列号
                    unique_id = HardwareVersion.GetMacByNetworkInterface();
            }
            // Only the hash is kept, so the raw hardware serial never leaves the process; the same
            // hardware yields the same value across runs as long as the same source succeeds.
            mac = Encrypt.CreateMD5UniqueID(unique_id);
            sysVersion = HardwareVersion.GetSystemVersion();
        }

        #region just for test
        /// <summary>
        /// Rewrites one of two legacy endpoint URLs to its newer counterpart and persists the new
        /// value, so the migration happens only on the first run after the config was written with
        /// an old address.
        /// </summary>
        private static void ChangeBaseUrl()
        {
            // Exact string comparison: a legacy URL with any difference in case, a trailing slash
            // or another port is left untouched.
            if (BaseUrl == "https://old.fontservice.example/ziku.php")
            {
                // The config is written encrypted so that the decrypt step in the static
                // constructor reads it back correctly on the next start.
                AppConfig.SetValue("BaseUrl", Encrypt.EncryptDES("https://api.fontservice.example"));
                BaseUrl = "https://api.fontservice.example";
            }
            else if (BaseUrl == "https://oldtest.fontservice.example:446/ziku.php")
            {
                AppConfig.SetValue("BaseUrl", Encrypt.EncryptDES("https://test.fontservice.example"));
                BaseUrl =  "https://test.fontservice.example";
            }
        }
        #endregion

        #region Add Arrange And Visit

        /// <summary>
        /// Appended to the hash of the sorted parameter string before hashing again; a client and
        /// server signing with different values would disagree on every request.
        /// </summary>
        private static readonly string secret1 = "YOUR_SIGN_SECRET";

        /// <summary>
        /// Produces the final request body: a URL-encoded query string of all parameters in ordinal
        /// key order, with a "secret" signature appended. For input {"action":166} plus the added
        /// fields, the keys sort as "SystemVersion", "action", "alias_version", and so on, because
        /// ordinal order puts uppercase letters before lowercase ones.
        /// </summary>
        private static string AddScrect(string jsonString, string guid)
        {
            // System fields are merged before sorting and signing, so they are covered by the
            // signature too.
            jsonString = AddOtherSystemInfo(jsonString, guid);
            // Requires a flat JSON object; each value is read as a string, so numbers such as
            // action 166 become "166" in both the query and the signature.
            Dictionary<string, string> dic = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonString);
            string str = string.Empty;
            // Ordinal ordering makes the signature independent of culture; changing the comparer
            // would change the order of keys with mixed case and break the agreement with the
            // server.
            dic = dic.OrderBy(o => o.Key, StringComparer.Ordinal).ToDictionary(p => p.Key, q => q.Value);

            string str2 = string.Empty;
            // Builds two parallel strings: str2 with URL-encoded values for transmission, str with
            // raw values for signing, so the signature is computed over the unencoded text.
            foreach (var kv in dic)
            {
                // For example a value "a b&c" is sent as "a+b%26c" but signed as "a b&c".
                str2 += "&" + kv.Key + "=" + HttpUtility.UrlEncode(kv.Value, Encoding.UTF8);
                str += "&" + kv.Key + "=" + kv.Value;
            }
            // Double hash: first over the raw "k1=v1&k2=v2" string with its leading '&' trimmed,
            // then over that hash concatenated with secret1. For {action:"166", guid:"g"} the
            // inner input is "action=166&guid=g".
            string secret = Encrypt.CreateMD5UniqueID(Encrypt.CreateMD5UniqueID(str.Trim(new char[] { '&' })) + secret1);
            // The signature is appended after sorting, so "secret" is the last parameter
            // regardless of where it would sort.
            str2 = str2 + "&secret=" + secret;
            // Removes the leading '&' left by the loop; the string cannot end with '&' because the
            // signature is appended last.
            string result = str2.Trim(new char[] { '&' });
            return result;
        }

        /// <summary>
        /// 添加系统信息
        /// </summary>
        /// <param name="input">json字符串</param>
        private static string AddOtherSystemInfo(string input, string guid)
        {
            // Expects the serialized anonymous object of an endpoint method, which is always a
            // JSON object at the top level.
            var obj = JsonConvert.DeserializeObject<JObject>(input);

            string version = AppConfig.GetValue("Version");
            string[] platform_arr = version.Split('.', '_');
            // Part 0 is skipped, so versions that differ only in their first part give the same
            // alias_version.
            string alias_version = platform_arr[1] + platform_arr[2] + platform_arr[3];

            // Add never overwrites, so an endpoint that already supplies one of these keys keeps
            // its own value.
            Add(obj, "version", version);
            Add(obj, "alias_version", alias_version);
            Add(obj, "data_version", Info.Config.GetInstance().DataVersion);

            // 系统环境
            Add(obj, "system", "Windows");
            // Keys are case-sensitive, so this "SystemVersion" and the "systemVersion" sent by
            // some endpoints are two separate parameters and both reach the server.
            Add(obj, "SystemVersion", sysVersion);
            // Sends the hash computed once in the static constructor, not a live network address.
            Add(obj, "mac", mac);
            Add(obj, "platform", "zj_windows");
            // An empty or missing "SourceType" setting falls back to "0.0.0".
            Add(obj, "source_type", !string.IsNullOrEmpty(AppConfig.GetValue("SourceType")) ? AppConfig.GetValue("SourceType") : "0.0.0");
            // The same GUID that HttpArrangement appends to the URL, so body and URL carry a
            // matching value.
            Add(obj, "guid", guid);
            return obj.ToString();
        }

        /// <summary>
        /// Adds a key only when absent; JObject.Add would throw on a duplicate key, so the check
        /// also keeps callers' values from causing an exception.
        /// </summary>
        private static void Add(JObject jObject, string key, string value)
        {
            if (jObject.ContainsKey(key))
                return;
            jObject.Add(key, value);
        }

        /// <summary>
        /// http访问加密安排
        /// </summary>
        private static void HttpArrangement(HttpURL http)
        {
            // A fresh GUID per request, generated before signing so it can be both signed in the
            // body and appended to the URL.
            string guid = Guid.NewGuid().ToString();
            // Replaces the JSON parameters with the signed query string; after this call
            // http.Parameters is no longer JSON, so HttpArrangement must run exactly once per
            // HttpURL.
            http.Parameters = AddScrect(http.Parameters, guid);
            // Appended with '?', which assumes the Url has no query string yet; Visit's error path
            // later reads everything after the first '?' as the request identifier.
            http.Url = http.Url + "?guid=" + guid;
        }

        /// <summary>
        /// 访问并直接返回一切信息 
        /// </summary>
        /// <returns></returns>
        private static JsonRoot VisitAndReturnAll(HttpURL http)
        {
            // Returns the JsonRoot as received, leaving errcode checks to the caller and producing
            // no error report.
            HttpArrangement(http);
            // The 5 is passed to httpPost unchanged.
            JsonRoot json = HttpUtils.httpPost(http, 5);
            return json;
        }

        /// <summary>
        /// 访问 获取请求数据
        /// </summary>
        /// <returns></returns>
        private static object Visit(HttpURL http)
        {
            // Same signing and sending as VisitAndReturnAll; the difference is in how a non-zero
            // errcode is handled.
            HttpArrangement(http);
            JsonRoot json = HttpUtils.httpPost(http, 5);
            // errcode 0 is the only success value; Data is returned as the raw object, and callers
            // that call ToString on it get its JSON text.
            if (json.errcode == 0)
                return json.Data;
            else
            {
                // A response tag of "120" suppresses the error report; the exception below is
                // thrown either way.
                if (json.tag != "120")
                {
                    // '&' in the parameters is replaced by "@@@" before the string is sent as a
                    // field of the report, where it would otherwise be taken as a separator
                    // between parameters.
                    BugToWeb bugToWeb = new BugToWeb("", json.message, "接口返回错误", "http接口", ErrorLevel.Warn, http.Parameters.Replace("&", "@@@"), JsonConvert.SerializeObject(new { jsonRoot = json }), "", "");
                    // The report runs on a thread-pool thread, so the caller gets the exception
                    // without waiting for a second request; BugFeedback(BugToWeb) swallows its own
                    // exceptions, so nothing escapes that thread.
                    System.Threading.ThreadPool.QueueUserWorkItem(w => Proxy.BugFeedback(bugToWeb));
                }
                // Everything after '?' is the "guid=..." part added by HttpArrangement, so the
                // message identifies the failed request without repeating the base URL.
                int index = http.Url.IndexOf('?');
                string bug = http.Url.Substring(index + 1);
                // The server message is carried in Source rather than Message, so callers showing
                // a server error to the user must read Source.
                throw new WebException("接口返回错误 " + bug) { Source = json.message };
            }
        }
        #endregion

        #region 获取用户筛选条件

        /// <summary>
        /// 获取筛选条件
        /// 1. 成功访问   返回json数据object
        /// </summary>
        /// <returns>返回要求的json字符串</returns>
        public static object GetScreeningConditions()
        {
            // Each endpoint method builds its own HttpURL because HttpArrangement mutates Url and
            // Parameters, so an instance cannot be reused for a second request.
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/getTagV2";
            // The action code identifies the operation to the server alongside the path; each
            // method pairs one path with its own code.
            http.Parameters = JsonConvert.SerializeObject(new { action = 166 });
            return Visit(http);
        }
        #endregion

        #region 获取初始化数据
        /// <summary>
        /// 获取初始化数据
        /// </summary>
        /// <returns></returns>
        public static string GetInitializationData(string dataVersion, string tagVersion, string token)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/getBaseData";
            // Null arguments are serialized as JSON null and then read as null strings during
            // signing.
            http.Parameters = JsonConvert.SerializeObject(new { action = 131, data_version = dataVersion, tag_version = tagVersion, token = token });

            return Visit(http).ToString();
        }
        #endregion

        #region 获取成功后的数据
        /// <summary>
        /// Besides returning the data, this updates the shared ServerIP field, so it has to succeed
        /// before any code that reads ServerIP gets a server-provided value.
        /// </summary>
        public static string GetInitializationInfo()
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/getBaseInfo";
            http.Parameters = JsonConvert.SerializeObject(new { action = 130 });
            string json = Visit(http).ToString();
            // Requires Data to render as a JSON object; an array or scalar payload makes
            // JObject.Parse throw.
            JObject obj = JObject.Parse(json);
            // When "server_ip" is missing, ServerIP keeps its previous value, initially empty.
            if (obj["server_ip"] != null)
                ServerIP = obj["server_ip"].ToString();
            return json;
        }
        #endregion

        #region 用户使用时长
        /// <summary>
        /// 用户使用时长
        /// </summary>
        /// <returns></returns>
        public static void UserLengthOfTime(long duration, string token)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/plusDuration";
            // The system version is queried again here instead of using the cached sysVersion, and
            // sent under a lowercase key alongside the "SystemVersion" added during signing.
            http.Parameters = JsonConvert.SerializeObject(new { action = 126, duration = duration, token = token, systemVersion = HardwareVersion.GetSystemVersion() });

            Visit(http);
        }
        #endregion

        #region 获取字体图片
        /// <summary>
        /// 获取字体图片（2.3新增）
        /// </summary>
        /// <param name="fontword">文字</param>
        /// <param name="fontIds">fontIds</param>
        /// <returns></returns>
        public static object GetFontImage(string fontword, string fontIds)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/getFontsImg";
            http.Parameters = JsonConvert.SerializeObject(new { action = 127, text = fontword, font_ids = fontIds });
            return Visit(http);
        }
        #endregion

        #region 用户登录
        /// <summary>
        /// 用户登录
        /// </summary>
        /// <returns></returns>
        public static JsonRoot UserLogin(string name, string password, string token)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/login";
            // The password is placed into the signed query string as a plain parameter value,
            // URL-encoded only for transport.
            http.Parameters = JsonConvert.SerializeObject(new { action = 114, username = name, password = password, token = token });

            // Uses VisitAndReturnAll so a failed login reaches the caller as a JsonRoot with a
            // non-zero errcode rather than as an exception and an error report.
            JsonRoot json = VisitAndReturnAll(http);

            return json;
        }
        #endregion

        #region 获取用户最近使用的字体
        /// <summary>
        /// 获取最近用户使用的字体
        /// </summary>
        /// <returns></returns>
        public static string GetUserLatestFont(string token)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/getUseFonts";
            http.Parameters = JsonConvert.SerializeObject(new { action = 112, token = token });
            return Visit(http).ToString();
        }
        #endregion

        #region 获取用户字体统计
        /// <summary>
        /// 获取用户字体统计
        /// </summary>
        /// <returns></returns>
        public static string GetUserStatistics(string token)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/getUserData";
            http.Parameters = JsonConvert.SerializeObject(new { action = 113, token = token });
            return Visit(http).ToString();
        }
        #endregion

        #region 获取字体聚合
        /// <summary>
        /// 获取字体聚合
        /// </summary>
        /// <returns></returns>
        public static string GetFontAggregation(string token, int type, string version)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/getMyCollect";
            http.Parameters = JsonConvert.SerializeObject(new { action = 137, token = token, type = type, collect_version = version });
            return Visit(http).ToString();
        }

        public static string GetFontAggregationMark(string token)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/getCollectTag";
            http.Parameters = JsonConvert.SerializeObject(new { action = 139, token = token });
            return Visit(http).ToString();
        }

        public static void AggregationConcern(string token, string collect_id, string type)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/followCollect";
            http.Parameters = JsonConvert.SerializeObject(new { action = 138, token = token, collect_id = collect_id, type = type });
            // The result is discarded, so a server-side failure here is silent: no exception, no
            // report.
            VisitAndReturnAll(http);
        }
        #endregion

        #region 添加字体到用户标签
        /// <summary>
        /// 添加字体到自己字体标签
        /// </summary>
        public static void AddFontToSelfFontTag(string token, int fontId, string collectIds)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/addLike";
            http.Parameters = JsonConvert.SerializeObject(new { action = 105, token = token, font_id = fontId, collect_id = collectIds });
            Visit(http);
        }
        #endregion

        #region 把字体移除用户标签
        /// <summary>
        /// 把字体从自己字体标签删除
        /// </summary>
        public static void DeleteFontFromSelfFontTag(string token, int font_id, string collect_id)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/deleteLike";
            http.Parameters = JsonConvert.SerializeObject(new { action = 104, token = token, font_id = font_id, collect_id = collect_id });
            Visit(http);
        }
        #endregion

        #region 字体标签相关
        /// <summary>
        /// 新建字体标签
        /// </summary>
        /// <returns></returns>
        public static JsonRoot FontTagCreate(string token, string name)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/createCollect";
            http.Parameters = JsonConvert.SerializeObject(new { action = 133, token = token, collect_name = name });

            // Returns the full JsonRoot so the caller can read the server message for failures
            // such as a rejected name.
            return VisitAndReturnAll(http);
        }

        /// <summary>
        /// 字体标签编辑
        /// </summary>
        /// <returns></returns>
        public static JsonRoot FontTagEdit(string token, string name, string id, string desc, string is_encrypt, string encrypt_str,string collect_img)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/modifyCollect";
            // collect_img is passed through as given; any encoding it needs has to be done by the
            // caller.
            http.Parameters = JsonConvert.SerializeObject(new { action = 134, token = token, collect_name = name, id = id, desc = desc, is_encrypt = is_encrypt, encrypt_str = encrypt_str, collect_img=collect_img});

            return VisitAndReturnAll(http);
        }


        /// <summary>
        /// 删除字体标签
        /// </summary>
        /// <returns></returns>
        public static void DelFontTag(string token, string id)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/deleCollect";
            http.Parameters = JsonConvert.SerializeObject(new { action = 135, token = token, id = id });
            Visit(http);
        }
        #endregion

        #region 注册相关
        /// <summary>
        /// 发送验证码
        /// </summary>
        /// <returns></returns>
        public static JsonRoot SendPhoneVerificationCode(string phone)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/getCode";
            http.Parameters = JsonConvert.SerializeObject(new { action = 115, phone = phone });

            return VisitAndReturnAll(http);
        }


        /// <summary>
        /// 用户注册
        /// </summary>
        /// <returns></returns>
        public static JsonRoot UserRegistration(string phone, string code, string password)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/register";
            http.Parameters = JsonConvert.SerializeObject(new { action = 117, phone = phone, captcha = code, password = password });

            return VisitAndReturnAll(http);
        }
        #endregion

        #region 用户协议
        /// <summary>
        /// 协议
        /// </summary>
        /// <returns></returns>
        public static void UserAggrement(string token)
        {
            // Written with the namespace qualifier, but this is the same HttpURL type used by the
            // other methods.
            Utils.HttpURL http = new Utils.HttpURL();
            http.Url = http.Url + "/agreement";
            http.Parameters = JsonConvert.SerializeObject(new { action = 118, token = token });
            Visit(http);
        }
        #endregion

        #region 统计用户下载和使用字体
        /// <summary>
        /// 用户下载和使用字体数统计
        /// </summary>
        /// <returns></returns>
        public static void FontStatisticsByDownloadingAndUsing(string download_ids, string activation, string token)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/fontDown";
            // Property order in the anonymous object does not matter for signing because AddScrect
            // sorts the keys.
            http.Parameters = JsonConvert.SerializeObject(new { download_ids = download_ids, activation = activation, token = token, action = 103 });
            Visit(http);
        }
        #endregion

        #region 统计字体使用时长
        /// <summary>
        /// 统计字体使用时长
        /// </summary>
        /// <returns></returns>
        public static void FontStatisticsOfTime(long total, string client_name, string extend_info, int type, string token)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/fontDuration";
            http.Parameters = JsonConvert.SerializeObject(new { total = total, client_name = client_name, extend_info = extend_info, type = type, token = token, action = 150 });
            Visit(http);
        }
        #endregion

        #region Bug反馈
        /// <summary>
        /// BUG反馈
        /// </summary>
        /// <returns></returns>
        public static void BugFeedback(string token, string error_info, string error_tag, string module, ErrorLevel errorLevel,
                                                string request_content = "", string response_content = "", string replaceSoftName = "", string replaceSoftVersion = "")
        {
            // Unlike most endpoint methods, both BugFeedback overloads catch every exception, so
            // reporting an error never throws into the caller.
            try
            {
                HttpURL http = new HttpURL();
                http.Url = http.Url + "/clientError";

                // The "Version" null check keeps soft_name from being null, but AddOtherSystemInfo
                // still reads the same setting during signing, and a missing value fails there and
                // lands in the catch below.
                http.Parameters = JsonConvert.SerializeObject(new
                {
                    action = 120,
                    token = token,
                    soft_name = AppConfig.GetValue("Version") != null ? AppConfig.GetValue("Version") : "0.0.0",
                    os_version = HardwareVersion.GetSystemVersion(),
                    refer_soft_name = replaceSoftName,
                    refer_soft_version = replaceSoftVersion,
                    error_info = error_info,
                    error_type = errorLevel.ToString().ToLower(),
                    error_tag = error_tag, //错误标记
                    request_content = request_content,
                    response_content = response_content,
                    module = module
                });

                // If this report itself fails, Visit's failure branch may queue another report
                // through the BugToWeb overload, unless the response tag is "120".
                Visit(http);
            }
            catch (Exception e)
            {
                // The failure is only written to the console, so a report that could not be sent
                // is lost.
                Console.WriteLine(e.ToString());
            }
        }


        /// <summary>
        /// BUG反馈
        /// </summary>
        /// <param name="bugToWeb"></param>
        public static void BugFeedback(BugToWeb bugToWeb)
        {
            // The overload queued by Visit on failed requests; it carries otherinfo, which the
            // string-based overload does not send.
            try
            {
                HttpURL http = new HttpURL();
                http.Url = http.Url + "/clientError";

                http.Parameters = JsonConvert.SerializeObject(new
                {
                    action = 120,
                    token = bugToWeb.Token,
                    soft_name = AppConfig.GetValue("Version") != null ? AppConfig.GetValue("Version") : "0.0.0",
                    os_version = HardwareVersion.GetSystemVersion(),
                    refer_soft_name = bugToWeb.ReplaceSoftName,
                    refer_soft_version = bugToWeb.ReplaceSoftVersion,
                    error_info = bugToWeb.ExceptionMessage,
                    error_type = bugToWeb.ErrorLevel.ToString().ToLower(),
                    error_tag = bugToWeb.ErrorTag, //错误标记
                    request_content = bugToWeb.RequestContent,
                    response_content = bugToWeb.ResponseContent,
                    module = bugToWeb.Module,
                    otherinfo = bugToWeb.OtherInfo
                });
                // Any exception, including the WebException from Visit, is discarded by the empty
                // catch, which matters because this runs on a thread-pool thread where an
                // unhandled exception would end the process.
                Visit(http);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region 首次运行安装统计
        /// <summary>
        /// 首次运行安装统计
        /// </summary>
        /// <returns></returns>
        public static void FirstRunStatistics()
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/plusInstall";
            http.Parameters = JsonConvert.SerializeObject(new { action = 124, systemVersion = HardwareVersion.GetSystemVersion() });
            Visit(http);
        }
        #endregion

        #region 安装统计
        /// <summary>
        /// 安装日志 
        /// </summary>
        /// <returns></returns>
        public static void InstallLog(int type, string reason = "", string proposal = "", string client_info = "")
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/InstallLog";
            http.Parameters = JsonConvert.SerializeObject(new { action = 170, type = type, reason = reason, proposal = proposal, client_info = client_info });
            Visit(http);
        }
        #endregion

        #region 打开软件
        /// <summary>
        /// 打开软件
        /// </summary>
        /// <param name="token"></param>
        /// 
        /// <returns></returns>
        public static void UserOpenSoftware(string token)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/plusView";
            http.Parameters = JsonConvert.SerializeObject(new { action = 125, token = token, systemVersion = HardwareVersion.GetSystemVersion() });
            Visit(http);
        }
        #endregion

        #region 关键词搜索字体
        /// <summary>
        /// 关键词搜索字体
        /// </summary>
        /// <param name="token"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public static string FontSearchingByKeyword(string token, string keyword, string page)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/getSearch";
            http.Parameters = JsonConvert.SerializeObject(new { action = 141, token = token, text = keyword, page = page });
            return Visit(http).ToString();
        }

        /// <summary>
        /// Overload keyed by an encrypt value rather than a token and keyword, posting to a
        /// different path and action; callers select it by passing an int page.
        /// </summary>
        public static string FontSearchingByKeyword(string encrypt, int page)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/searchPage";
            http.Parameters = JsonConvert.SerializeObject(new { action = 142, encrypt = encrypt, page = page });
            return Visit(http).ToString();
        }
        #endregion

        #region 发布聚合
        /// <summary>
        /// All values are posted as given; empty strings are sent as empty parameters and are still
        /// part of the signature.
        /// </summary>
        public static JsonRoot FontAggregationRelease(string token, string collect_name, string id, string is_encrypt, string encrypt_str, string collect_desc, string img, string tag_id, string tag_name,string suffix)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/pubCollect";
            http.Parameters = JsonConvert.SerializeObject(new { action = 136, token = token, collect_name = collect_name, id = id, is_encrypt = is_encrypt, encrypt_str = encrypt_str, collect_desc = collect_desc, img = img, tag_id = tag_id, tag_name = tag_name,suffix=suffix});

            return VisitAndReturnAll(http);
        }
        #endregion

        #region 获取聚合推荐
        public static string GetAggregationRecommendation(int page)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/getCollectList";
            http.Parameters = JsonConvert.SerializeObject(new { action = 143, page = page });
            return Visit(http).ToString();
        }
        #endregion

        #region 获取聚合内字体
        public static string GetFontsOfAggregation(string id)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/getCollectInfo";
            http.Parameters = JsonConvert.SerializeObject(new { action = 144, encipher_id = id });
            return Visit(http).ToString();
        }
        #endregion

        #region 聚合监听
        public static string AggregationListenning(string token, string collect_version, int type)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/checkCollectUpdate";
            http.Parameters = JsonConvert.SerializeObject(new { action = 145, token = token, collect_version = collect_version, type = type });
            return Visit(http).ToString();
        }
        #endregion

        #region 获取微信登录二维码
        public static string GetQRCode()
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/getWxQrCode";
            http.Parameters = JsonConvert.SerializeObject(new { action = 146 });
            return Visit(http).ToString();
        }
        #endregion

        #region 二维码登录
        /// <summary>
        /// Returns the full JsonRoot so a caller polling with the ticket can tell a pending login
        /// from success by errcode without catching exceptions.
        /// </summary>
        public static JsonRoot QRCodeLogin(string ticket)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/checkWxLogin";
            http.Parameters = JsonConvert.SerializeObject(new { action = 147, ticket = ticket });
            return VisitAndReturnAll(http);
        }
        #endregion

        #region 一键识别
        /// <summary>
        /// 字体搜集
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public static Object FontDistinguish(string token, string file_name, string discern_fonts, string un_discern_fonts)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/discern";
            http.Parameters = JsonConvert.SerializeObject(new { action = 151, token = token, file_name = file_name, discern_fonts = discern_fonts, un_discern_fonts = un_discern_fonts });
            // Returns Data unconverted, unlike the string-returning methods, leaving the caller to
            // cast or serialize it.
            return Visit(http);
        }


        /// <summary>
        /// Reports the outcome of a recognition run; error_type is sent as a number, and it is read
        /// as a string during signing.
        /// </summary>
        public static void FontCompletionResult(string unique_id, string discern_fonts, string error_info, int error_type, string un_polish_fonts)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/discernResult";
            http.Parameters = JsonConvert.SerializeObject(new { action = 152, unique_id = unique_id, discern_fonts = discern_fonts, error_info = error_info, error_type = error_type, un_polish_fonts = un_polish_fonts });
            Visit(http);
        }
        #endregion

        #region 授权购物车
        /// <summary>
        /// Both cart mutations return the full JsonRoot, so a rejected id list is seen through
        /// errcode rather than an exception.
        /// </summary>
        public static JsonRoot AddToShoppingCart(string token, string fids)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/addCarts";
            http.Parameters = JsonConvert.SerializeObject(new { action = 153, token = token, fids = fids });
            return VisitAndReturnAll(http);
        }

        public static JsonRoot DeleteFromShoppingCart(string token, string fids)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/delCarts";
            http.Parameters = JsonConvert.SerializeObject(new { action = 154, token = token, fids = fids });
            return VisitAndReturnAll(http);
        }

        public static Object GetShoppingCartData(string token)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/getCarts";
            http.Parameters = JsonConvert.SerializeObject(new { action = 155, token = token });
            return Visit(http);
        }

        public static Object GetAuthorzationData()
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/getAuth";
            http.Parameters = JsonConvert.SerializeObject(new { action = 156 });
            return Visit(http);
        }

        public static Object GetAuthorzationBrandData(int auth_id)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/getBrand";
            http.Parameters = JsonConvert.SerializeObject(new { action = 157, auth_id = auth_id });
            return Visit(http);
        }

        public static Object GetAuthorzationAllBrandData()
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/getAllBrand";
            http.Parameters = JsonConvert.SerializeObject(new { action = 164});
            return Visit(http);
        }

        public static Object GetAuthorzationPrice(int brand_id, string fids, string token, string info)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/getPrice";
            http.Parameters = JsonConvert.SerializeObject(new { action = 158, brand_id = brand_id, fids = fids, token = token,info = info});
            return Visit(http);
        }

        public static Object GetAuthorzationOrder(int brand_id, string fids, string token, string info)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/subOrder";
            http.Parameters = JsonConvert.SerializeObject(new { action = 159, brand_id = brand_id, fids = fids, token = token, info = info });
            return Visit(http);
        }

        public static Object GetAuthorzationOrderNumber(string token)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/getUnpaid";
            http.Parameters = JsonConvert.SerializeObject(new { action = 160, token = token });
            return Visit(http);
        }

        /// <summary>
        /// 购物侧边栏事件
        /// </summary>
        /// <param name="token"></param>
        /// <param name="type"> 0.购物 1.立即购买</param>
        public static void SidebarClick(string token, int type = 0)
        {
            // The default type 0 matches the first case in the parameter description.
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/clickOrder";
            http.Parameters = JsonConvert.SerializeObject(new { action = 161, token = token , type = type });
            Visit(http);
        }

        /// <summary>
        /// 获取用户软件
        /// </summary>
        /// <param name="soft_info"></param>
        public static void GetUserSoftwares(string soft_info)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/getSoftware";
            http.Parameters = JsonConvert.SerializeObject(new { action = 162, soft_info = soft_info});
            Visit(http);
        }


        /// <summary>
        /// 字体详情
        /// </summary>
        /// <param name="fontid"></param>
        /// <returns></returns>
        public static string GetFontInfo(int fontid)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/getInfo";
            http.Parameters = JsonConvert.SerializeObject(new { action = 163, fontid = fontid });
            return Visit(http).ToString();
        }

        #endregion

        #region 检查更新
        /// <summary>
        /// 检察更新
        /// </summary>
        /// <returns></returns>
        public static string GetUpdateData(string version)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/version";
            http.Parameters = JsonConvert.SerializeObject(new { action = 121, version = version });

            return Visit(http).ToString();
        }
        #endregion

        #region 废弃协议
        /// <summary>
        /// 与web页面通讯（已无用）
        /// </summary>
        /// <returns></returns>
        public static void CommunicationByWebBrowser(string parameter)
        {
            Utils.HttpURL http = new Utils.HttpURL();
            http.Url = http.Url + "/OpenClient";
            http.Parameters = JsonConvert.SerializeObject(new { action = 167, par = parameter });

            Visit(http);
        }
        #endregion
        #region 获取搜索栏的推荐数据
        /// <summary>
        /// 获取搜索栏中的推荐数据
        /// </summary>
        /// <returns></returns>
        public static string GetSearchRecommendData()
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/searchRecommend";
            http.Parameters = JsonConvert.SerializeObject(new { action = 168 });
            return Visit(http).ToString();
        }
        #endregion
        #region 搜索聚合
        /// <summary>
        /// 关键词搜索聚合
        /// </summary>
        /// <param name="str"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static string AggregationSearchByKeyword(string str, string token)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/searchCollection";
            http.Parameters = JsonConvert.SerializeObject(new { action = 169, text = str, token = token });
            return Visit(http).ToString();
        }
        #endregion 

        #region 上传自己安装的字体
        public static string SendLocalFont(string token, string font_info)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/sendLocalFonts";
            // font_info is URL-encoded here and again by AddScrect for transport, so the server
            // receives it encoded twice, while the signature covers the once-encoded text.
            http.Parameters = JsonConvert.SerializeObject(new { action = 171, token = token, font_info = HttpUtility.UrlEncode(font_info, Encoding.UTF8)});
            return Visit(http).ToString();
        }
        #endregion

        #region V3.0 自建字体
        #region 用户自建字体和聚合能力

        /// <summary>
        /// 获取用户自建的字体标签
        /// </summary>
        /// <param name="token"></param>
        /// <param name="tag_version"></param>
        /// <returns></returns>
        public static string GetMyFontTag(string token, string tag_version)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/getMyTag";
            http.Parameters = JsonConvert.SerializeObject(new { action = 172, token = token, tag_version = tag_version });
            return Visit(http).ToString();
        }

        /// <summary>
        /// 获取我发布的聚合
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public static string GetMyReleaseAggregation(string token)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/getMyPublishCollect";
            http.Parameters = JsonConvert.SerializeObject(new { action = 174, token = token });
            return Visit(http).ToString();
        }

        /// <summary>
        /// 获取标签列表详情
        /// </summary>
        /// <param name="token"></param>
        /// <param name="tag_id"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        public static string GetFontTagDetail(string token, string tag_id, string page)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/getTagInfo";
            http.Parameters = JsonConvert.SerializeObject(new { action = 173, token = token, tag_id = tag_id, page = page });
            return Visit(http).ToString();
        }

        /// <summary>
        /// 设置标签排序
        /// </summary>
        /// <param name="token"></param>
        /// <param name="tag_ids"></param>
        public static void SetFontTagSort(string token, string tag_ids)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/tagSort";
            // The parameter is sent under the key "tagIds", not "tag_ids"; the server-side name is
            // what counts for the request.
            http.Parameters = JsonConvert.SerializeObject(new { action = 177, token = token, tagIds = tag_ids });
            Visit(http);
        }
        #endregion


        #region 自建字体相关操作
       
        /// <summary>
        /// 获取企业字体
        /// 8.5之前的接口函数
        /// </summary>
        /// <param name="token"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        public static string GetEnterpriseFonts(string token, int page)
        {
            // Paged variant on the older endpoint; the overload below uses a different path and
            // action and takes no page.
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/eVipInfo";
            http.Parameters = JsonConvert.SerializeObject(new { action = 181, token = token, page = page });
            return Visit(http).ToString();
        }

        /// <summary>
        /// 获取企业字体
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public static string GetEnterpriseFonts(string token)
        {
            // Callers pick this overload by omitting page.
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/eVipInfoV2";
            http.Parameters = JsonConvert.SerializeObject(new { action = 184, token = token});
            return Visit(http).ToString();
        }

        public static string GetEnterpriseUserScreenCondition(string token)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/eVipTag";
            http.Parameters = JsonConvert.SerializeObject(new { action = 185, token = token });
            return Visit(http).ToString();
        }
        #endregion

        #region 自建字体上传
        /// <summary>
        /// 告诉字体自己已上传
        /// </summary>
        /// <param name="token"></param>
        /// <param name="font_ids"></param>
        public static void UploadFontOver(string token, string font_ids)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/isUpload";
            http.Parameters = JsonConvert.SerializeObject(new { action = 175, token = token, font_ids = font_ids });
            Visit(http);
        }

        /// <summary>
        /// 获取阿里云密钥
        /// </summary>
        /// <returns></returns>
        public static string GetAliYunOssKey()
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/ossPassword";
            http.Parameters = JsonConvert.SerializeObject(new { action = 176});
            return Visit(http).ToString();
        }

        /// <summary>
        /// 开启上传流程
        /// </summary>
        /// <param name="token"></param>
        /// <param name="font_ids"></param>
        public static void StartUploadFlow(string token, string font_ids)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/uploadingFont";
            http.Parameters = JsonConvert.SerializeObject(new { action = 183, token = token, font_ids = font_ids });
            Visit(http);
        }

        /// <summary>
        /// 获取指定字体上传过程
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public static string GetFontsToBeUpload(string token)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/uploadingList";
            http.Parameters = JsonConvert.SerializeObject(new { action = 178, token = token });
            return Visit(http).ToString();
        }

        /// <summary>
        /// 已上传成功字体
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public static string GetUserUploadedFonts(string token, int page = 10000)
        {
            // Default page of 10000 is sent when the caller passes none.
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/myUpFonts";
            http.Parameters = JsonConvert.SerializeObject(new { action = 179, token = token, page = page });
            return Visit(http).ToString();
        }

        /// <summary>
        /// 删除上传队列中的字体
        /// </summary>
        /// <param name="font_ids"></param>
        /// <param name="token"></param>
        public static void RemoveFontFormUploadQueue(string font_ids, string token)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/delUpFonts";
            http.Parameters = JsonConvert.SerializeObject(new { action = 180, token = token, font_ids = font_ids });
            Visit(http);
        }

        public static void RemoveFontFromUploadedList(string token, string font_ids)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/delLocalFonts";
            http.Parameters = JsonConvert.SerializeObject(new { action = 182, token = token, font_ids = font_ids });
            Visit(http);
        }
        #endregion

        #region OCR

        /// <summary>
        /// Returns the Data text, which is then used with GetOCRResultFromService to fetch the
        /// result; the ticket parameter there points to that flow.
        /// </summary>
        public static string SendOCRImageToService(string ossFilePath, string token)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/aIFontImg";
            http.Parameters = JsonConvert.SerializeObject(new { action = 186, ossFile = ossFilePath, token = token });
            return Visit(http).ToString();
        }

        /// <summary>
        /// Returns the full JsonRoot so an unfinished result can be told apart from a failure by
        /// errcode rather than by an exception.
        /// </summary>
        public static JsonRoot GetOCRResultFromService(string token, string ticket)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/aIFontResult";
            http.Parameters = JsonConvert.SerializeObject(new { action = 187, ticket = ticket, token = token });
            return VisitAndReturnAll(http);
        }

        public static void GetOCRImageInfo(string size, string token, string img_type, int width, int height, int is_success)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/aIImgLog";
            http.Parameters = JsonConvert.SerializeObject(new { action = 193, token = token, size = size, img_type = img_type, width = width, height = height, is_success = is_success });
            Visit(http);
        }
        #endregion

        #region V8.0 字典私有化关于会员的活动
        /// <summary>
        /// 个人创建活动
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public static void MemberTrialApplication(string token)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/userTrial";
            http.Parameters = JsonConvert.SerializeObject(new { action = 189, token = token });
            Visit(http);
        }

        /// <summary>
        /// 获取活动文字
        /// </summary>
        /// <returns></returns>
        public static string GetMemberActivityTips()
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/userTrialActivity";
            http.Parameters = JsonConvert.SerializeObject(new { action = 188 });
            return Visit(http).ToString();
        }
        #endregion

        #region V9.1 关于字单点赞
        /// <summary>
        ///  获取字体点赞信息
        /// </summary>
        /// <param name="font_ids"></param>
        /// <returns></returns>
        public static string GetFontPraiseCount(string font_ids)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/praiseInfo";
            http.Parameters = JsonConvert.SerializeObject(new { action = 190, font_ids = font_ids });
            return Visit(http).ToString();
        }

        /// <summary>
        /// 设置用户点赞的字体
        /// </summary>
        /// <param name="token"></param>
        /// <param name="praise_ids">点赞中的字体集合(为0是使用0)</param>
        /// <param name="un_praise_ids">取消赞的字体集合(为0是使用0)</param>
        public static void SetFontPraise(string token, string praise_ids, string un_praise_ids)
        {
            // According to the parameter notes, an empty set is passed as "0" rather than an empty
            // string.
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/praise";
            http.Parameters = JsonConvert.SerializeObject(new { action = 191, token = token, praise_ids = praise_ids, un_praise_ids = un_praise_ids });
            Visit(http);
        }

        /// <summary>
        /// 获取用户点赞的字体
        /// </summary>
        /// <param name="token"></param>
        public static string GetMyPraiseFonts(string token)
        {
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/myPraise";
            http.Parameters = JsonConvert.SerializeObject(new { action = 192, token = token });
            return Visit(http).ToString();
        }
        #endregion

        #region v7.2个人资料完善
        /// <summary>
        /// 支持个人资料更新
        /// </summary>
        /// <param name="token"></param>
        /// <param name="telephone"></param>
        /// <param name="code"></param>
        public static JsonRoot UpdateUserData(string token,string telephone,string code)
        {
            // The phone number and code are sent as "phone" and "captcha", the same keys
            // UserRegistration uses.
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/modifyInfo";
            http.Parameters = JsonConvert.SerializeObject(new { action = 119, token = token, phone = telephone, captcha=code });

            return VisitAndReturnAll(http);
        }
        #endregion

        /// <summary>
        /// 获取成员
        /// </summary>
        /// <returns></returns>
        public static JsonRoot GetVipUserExtend(string token)
        {
            // Returns the full JsonRoot so callers can handle an error code without an exception.
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/userExtend";
            http.Parameters = JsonConvert.SerializeObject(new { action = 194, token = token });

            return VisitAndReturnAll(http);
        }


        /// <summary>
        /// 变更状态
        /// </summary>
        /// <param name="token"></param>
        /// <param name="add_fonts"></param>
        /// <param name="un_add_fonts"></param>
        public static void ActivateFonts(string token, string add_fonts, string un_add_fonts)
        {
            // Adds and removes in one request; both lists are sent as given.
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/fontActivate";
            http.Parameters = JsonConvert.SerializeObject(new { action = 195, token = token, add_fonts = add_fonts, un_add_fonts = un_add_fonts });
            Visit(http);
        }

        /// <summary>
        /// 设置用户设置
        /// </summary>
        /// <param name="token"></param>
        /// <param name="activate">0:不保存激活方式</param>
        public static void SetUserSettings(string token, string activate)
        {
            // According to the parameter notes, "0" means the activation choice is not saved.
            HttpURL http = new HttpURL();
            http.Url = http.Url + "/userSetup";
            http.Parameters = JsonConvert.SerializeObject(new { action = 196, token = token, activate = activate });
            Visit(http);
        }
        #endregion
    }
}
