/*
 * Passes account calls to Proxy: password and QR-code login, registration, phone verification
 * codes, agreement, trial requests and profile updates. Most calls return the proxy's JsonRoot
 * unchanged, while a few deserialize the reply into the data classes declared here or pick a
 * single field from it. Some methods take the token as an argument, while GetUserStatistics and
 * UpdateUserData read the current token from the FontPlusUser singleton, so those two need a
 * logged-in user. Nothing here catches exceptions; errors from the proxy or from JSON parsing
 * reach the caller.
 */
using EvriVio.Client.Entity;
using EvriVio.FontLogic.Service;
using EvriVio.FontLogic.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EvriVio.Client.Service
{
    public class LoginService
    {
        /// <summary>
        /// token defaults to an empty string; the JsonRoot result is returned without inspection.
        /// </summary>
        public static JsonRoot UserLogin(string name, string password, string token = "")
        {
            return Proxy.UserLogin(name, password, token);
        }

        public static string GetUserLatestFont(string token)
        {
            // Returns the JSON text of the reply's "active" field only.
            JObject json = JObject.Parse(Proxy.GetUserLatestFont(token));
            return json["active"].ToString();
        }

        public static UserStatistics GetUserStatistics()
        {
            // Uses the current session token, so the result reflects whoever is logged in when the
            // call runs.
            return JsonConvert.DeserializeObject<UserStatistics>(Proxy.GetUserStatistics(FontPlusUser.GetInstance().Token));
        }

        public static JsonRoot UserRegistration(string phone, string code, string password)
        {
            return Proxy.UserRegistration(phone, code, password);
        }

        public static JsonRoot SendPhoneVerificationCode(string phone)
        {
            return Proxy.SendPhoneVerificationCode(phone);
        }

        /// <summary>
        /// Forwards the ticket to the proxy's QR-code login call and returns its JsonRoot without
        /// checking it.
        /// </summary>
        public static JsonRoot QRCodeLoginCheck(string ticket)
        {
            return Proxy.QRCodeLogin(ticket);
        }

        public static WeChatCodeInfo GetQRCode()
        {
            // Defaults in WeChatCodeInfo fill rate and expire when the reply omits them.
            return JsonConvert.DeserializeObject<WeChatCodeInfo>(Proxy.GetQRCode());
        }

        public static void UserAggrement(string token)
        {
            Proxy.UserAggrement(token);
        }

        public static void MemberTrialApplication(string token)
        {
            Proxy.MemberTrialApplication(token);
        }

        public static JsonRoot UpdateUserData(string telephone, string code)
        {
            // The phone number and code go out with the current session token rather than one
            // passed in.
            return Proxy.UpdateUserData(FontPlusUser.GetInstance().Token, telephone, code);
        }

        #region 内部类
        /// <summary>
        /// Fields with initialisers keep those defaults when the server leaves them out; for
        /// example expire reads 30, trial_type 9 and is_agreement 0, while the other fields stay
        /// null.
        /// </summary>
        public class UserInfo
        {
            public string token { get; set; }
            public string uid { get; set; }
            public string uname { get; set; }
            public string nick_name { get; set; }
            public string telephone { get; set; }
            public string email { get; set; }
            public string head { get; set; }
            public string is_agree { get; set; }
            public string sex { get; set; }
            public string introduce { get; set; }
            public string birthday { get; set; }
            public string province { get; set; }
            public string city { get; set; }
            public string type { get; set; }
            public string myinfo_url { get; set; }
            public string update_pwd_url { get; set; }
            public string is_first { get; set; }
            public string shop_url { get; set; }
            public string heartbeat_url { get; set; } = "";
            public string my_collect { get; set; } = "";
            public string my_order { get; set; } = "";
            public int expire { get; set; } = 30;
            public string vip_type { get; set; } = "";
            public string secondary_vip_type { get; set; } = "";
            public string vip_url { get; set; } = "";
            public string vip_company { get; set; } = "";
            public string vip_manage_url { get; set; } = "";
            public string zjw_login_url { get; set; }
            public string zjw_my_order { get; set; } = "";
            public string zjw_auth { get; set; } = "";
            public string zjw_auth_manage { get; set; } = "";
            public string zjw_user_buy { get; set; } = "";
            public string user_expire { get; set; } = "";
            public int trial_type { get; set; } = 9;
            public int is_agreement { get; set; } = 0;
        }

        public class WeChatCodeInfo
        {
            /// <summary>
            /// url and ticket default to empty strings, rate to 1 and expire to 60 when missing
            /// from the reply.
            /// </summary>
            public string url { get; set; } = "";
            public string ticket { get; set; } = "";
            public int rate { get; set; } = 1;
            public int expire { get; set; } = 60;
        }
        /// <summary>
        /// JsonProperty maps the server's field names, including the spelling "dowload_num", onto
        /// these properties; every count defaults to 0.
        /// </summary>
        public class UserStatistics
        {
            [JsonProperty(PropertyName = "dowload_num")]
            public int DowloadFontsNum { get; set; } = 0;
            [JsonProperty(PropertyName = "collection_num")]
            public int CollectionFontsNum { get; set; } = 0;
            [JsonProperty(PropertyName = "group_num")]
            public int AggregationNum { get; set; } = 0;
        }

        #endregion
    }
}
