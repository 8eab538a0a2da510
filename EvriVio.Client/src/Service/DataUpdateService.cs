/*
 * Wraps the backend calls that supply start-up settings, data-series locations and update notices,
 * and turns their JSON replies into the nested data classes declared here. Each getter passes its
 * arguments to Proxy and deserializes the reply with Json.NET. There is no error handling in those
 * getters, so a failed call or a reply that does not fit its class throws to the caller.
 * FirstRunStatistics is the only member with state: it reads and writes the first-run flag in the
 * shared Config instance, so the install report is sent once per configuration.
 */
using EvriVio.FontLogic.Info;
using EvriVio.FontLogic.Service;
using EvriVio.FontLogic.Utils;
using Newtonsoft.Json;
using System;
using System.Windows;

namespace EvriVio.Client.Service
{
    public class DataUpdateService
    {
        /// <summary>
        /// Returns the proxy result's own string form without parsing it, so callers get the raw
        /// filter-condition data as text.
        /// </summary>
        public static string GetScreeningConditions()
        {
            //筛选条件
            return Proxy.GetScreeningConditions().ToString();
        }

        /// <summary>
        /// 获取初始化数据
        /// </summary>
        /// <returns></returns>
        public static InitialazationInfo GetInitializationInfo()
        {
            // Fields the reply omits keep the defaults set in InitialazationInfo, so several URLs
            // read as empty strings rather than null.
            return JsonConvert.DeserializeObject<InitialazationInfo>(Proxy.GetInitializationInfo());
        }

        /// <summary>
        /// 获取数据序列
        /// </summary>
        public static DataInfo GetInitializationData(string dataVersion, string tagVersion, string token = "")
        {
            // dataVersion and tagVersion are passed through unchanged; token defaults to an empty
            // string when the caller has none.
            return JsonConvert.DeserializeObject<DataInfo>(Proxy.GetInitializationData(dataVersion, tagVersion, token));
        }

        /// <summary>
        /// 获取版本更新信息
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        internal static UpdateInfo GetUpdateData(string version)
        {
            return JsonConvert.DeserializeObject<UpdateInfo>(Proxy.GetUpdateData(version));
        }

        /// <summary>
        /// Returns true both when the report was sent and when it was already sent earlier; false
        /// only when an exception occurred.
        /// </summary>
        public static bool FirstRunStatistics()
        {
            try
            {
                // Any value other than "0", including an unset one, counts as a first run.
                if (Config.GetInstance().IsFirstRun != "0")
                {
                    // The report is sent before the flag is cleared, so if InstallLog throws the
                    // flag stays as it was and the next start tries again.
                    Proxy.InstallLog(7, "", "", "");
                    Config.GetInstance().IsFirstRun = "0";
                }
                return true;
            }
            catch (Exception e)
            {
                // The failure is logged and swallowed so start-up can continue.
                LoggerHelper.WriteError(e.ToString(), "应用安装统计失败", "主程序", ErrorLevel.General);
                return false;
            }
        }

        #region 内部类

        public class Heat
        {
            public double num { get; set; }
            public string fid { get; set; }
        }

        public class ActivateSecret
        {
            public string key { get; set; }
            public string iv { get; set; }
        }

        /// <summary>
        /// Fields initialised to "" stay empty rather than null when the server leaves them out;
        /// the others without an initialiser stay null.
        /// </summary>
        public class InitialazationInfo
        {
            public string heartbeat_url { get; set; } = "";
            public string freefont_url { get; set; } = "";
            public string questionnaire { get; set; } = "";
            public string file_down_url { get; set; } = "";
            public string privacyper { get; set; } = "";
            public string member_server { get; set; } = "";
            public string member_rights { get; set; } = "";
            public string qq_login_url { get; set; }
            public string weixin_login_url { get; set; }
            public string activate_url { get; set; } = "";
            /// <summary>
            /// Starts as an empty ActivateSecret, so reading key or iv does not need a null check
            /// unless the reply sets the field to null.
            /// </summary>
            public ActivateSecret activate_secret_key { get; set; } = new ActivateSecret();
            public string shop_url { get; set; }
            public string register_agree_url { get; set; }
            public string help_url { get; set; }
            public string forget_pwd { get; set; }
            public string coll_list { get; set; }
            public string coll_info { get; set; }
            public string coll_share { get; set; }
            public string qq_group { get; set; }
            public string member_group { get; set; }
            public string brand_license { get; set; }
            public object custom_content { get; set; }
            public string setup_url { get; set; } = "";
        }

        /// <summary>
        /// JsonProperty attributes map the server's snake_case names onto these properties, so
        /// renaming a property does not change the JSON it reads.
        /// </summary>
        internal class UpdateInfo
        {
            [JsonProperty(PropertyName = "time")]
            public string TimeStamp { get; set; }

            [JsonProperty(PropertyName = "download_url")]
            public string HttpPrefix { get; set; }

            [JsonProperty(PropertyName = "content")]
            public string Content { get; set; }

        }

        /// <summary>
        /// recommend_expire falls back to 0 when the reply has no value for it.
        /// </summary>
        public class DataInfo
        {
            public string data_md5 { get; set; }
            public string data_url { get; set; }
            public string data_version { get; set; }
            public string data_expire { get; set; }
            public string tag_expire { get; set; }
            public string recommend_url { get; set; }
            public int recommend_expire { get; set; } = 0;
        }

        #endregion
    }
}
