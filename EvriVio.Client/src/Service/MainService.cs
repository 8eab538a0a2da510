/*
 * Handles the main window's background server calls: usage reports, search recommendations, user
 * settings and member activity tips. Results are stored on the FontPlusUser singleton or in
 * Config, not returned, except for the activity list and VIP data. Several calls run as
 * fire-and-forget tasks or catch and discard every error, so a failed request leaves the earlier
 * state unchanged. HasNewFontActivity reads MemberActivityTipsList, which must already be filled,
 * for example from GetMemberActivityTips, before it can return true.
 */
using EvriVio.Client.Entity;
using EvriVio.FontLogic.Info;
using EvriVio.FontLogic.Service;
using EvriVio.FontLogic.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace EvriVio.Client.Service
{
    public class MainService
    {
        internal static void UserOpenSoftware(string token)
        {
            Proxy.UserOpenSoftware(token);
        }

        internal static void CommunicationByWebBrowser(string parameter)
        {
            Proxy.CommunicationByWebBrowser(parameter);
        }

        /// <summary>
        /// Any failure, from the request or from parsing, is swallowed, so SearchRecommend keeps
        /// its previous value.
        /// </summary>
        internal static void GetSearchRecommendData()
        {
            try
            {
                var result = Proxy.GetSearchRecommendData().ToString();
                JObject json = JObject.Parse(result);
                FontPlusUser.GetInstance().SearchRecommend = JsonConvert.DeserializeObject<List<string>>(json["recommend"].ToString());
            }
            catch {

            }
        }

        public static void SidebarClick(int type = 0)
        {
            // Runs on a background task and ignores errors; the token is read when the task runs,
            // not when SidebarClick is called.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Proxy.SidebarClick(FontPlusUser.GetInstance().Token, type);
                }
                catch { }
            });
        }
        public static void SetUserSettings(string activate)
        {
            // Same fire-and-forget pattern as SidebarClick, sending the activate value with the
            // token current at run time.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Proxy.SetUserSettings(FontPlusUser.GetInstance().Token, activate);
                }
                catch { }
            });
        }
        public static void GetUserSettingsData()
        {
            MemoryStream userdata = new MemoryStream();
            try
            {
                // The file name is the user id encrypted with the activation key and IV, then
                // URL-encoded as UTF-8, with ".txt" added after it.
                string uid = Encrypt.AESEncrypt(FontPlusUser.GetInstance().UserId, FontPlusUser.GetInstance().UserActivateSecret.key, FontPlusUser.GetInstance().UserActivateSecret.iv);
                string uri = FontPlusUser.GetInstance().UserSettingsUrl + System.Web.HttpUtility.UrlEncode(uid, System.Text.Encoding.UTF8) + ".txt";
                userdata = HttpUtils.HttpDownloadToMemoryStream(uri, "");
                StreamReader sr = new StreamReader(userdata, Encoding.UTF8);
                string res = sr.ReadToEnd();
                JObject json = JObject.Parse(res);
                // Config changes only when "activate" is present and parses as an integer; for
                // example "01" is stored as "1".
                if (json["activate"] != null)
                {
                    int i = 0;
                    if (Int32.TryParse(json["activate"].ToString(), out i))
                    {
                        Config.GetInstance().IsShowWebActiveFont = i.ToString();
                    }
                }

            }
            catch (Exception e)
            {
                // Errors go to the console only, so Config keeps its earlier value.
                Console.WriteLine(e.ToString());
            }
        }

        public static List<MemberActivityTips> GetMemberActivityTips()
        {
            string res = Proxy.GetMemberActivityTips();
            List<MemberActivityTips> activitylist = new List<MemberActivityTips>();
            activitylist = JsonConvert.DeserializeObject<List<MemberActivityTips>>(res);
            return activitylist;
        }

        public static string GetVipUserExtend()
        {
            JsonRoot res = Proxy.GetVipUserExtend(FontPlusUser.GetInstance().Token);
            return res.Data.ToString();
        }
        public static bool HasNewFontActivity(string activityName)
        {
            // Goes on only if MemberJust() ends in 1 (for example 21 % 10 == 1), the token is
            // empty, or VipType is "common"; otherwise the tip is never shown.
            if (FontPlusUser.GetInstance().MemberJust() % 10 != 1 && !string.IsNullOrEmpty(FontPlusUser.GetInstance().Token)
                && FontPlusUser.GetInstance().VipType != "common")
                return false;

            if (FontPlusUser.GetInstance().MemberActivityTipsList.Count == 0) return false;
            //从配置文件列表中找到指定的活动
            int i = FontPlusUser.GetInstance().MemberActivityTipsList.FindIndex(m => m.name == activityName);
            // An activity not named in the list counts as not new.
            if (i < 0) return false;

            // A day value of 0 or below marks the activity inactive whatever end_date says.
            if (FontPlusUser.GetInstance().MemberActivityTipsList[i].day > 0)
            {
                //为空则直接认为新的字体活动
                if (!string.IsNullOrEmpty(FontPlusUser.GetInstance().MemberActivityTipsList[i].end_date))
                {
                    try
                    {
                        DateTimeFormatInfo dtFormat = new DateTimeFormatInfo();
                        dtFormat.ShortDatePattern = "yyyy-MM-dd";
                        // Parses end_date as yyyy-MM-dd, and Convert.ToInt32 rounds the remaining
                        // days to the nearest whole number. With end_date yesterday at 00:00 and
                        // the time now 10:00, TotalDays is about -1.42, which gives -1 and hides
                        // the tip; with end_date today at 00:00 it is about -0.42, which gives 0
                        // and keeps it.
                        int day = Convert.ToInt32((Convert.ToDateTime(FontPlusUser.GetInstance().MemberActivityTipsList[i].end_date, dtFormat)).Subtract(DateTime.Now).TotalDays);
                        if (day <= -1) return false;
                    }
                    catch
                    {
                        // A date that cannot be parsed counts the activity as new.
                        return true;
                    }
                }
                return true;
            }

            return false;
        }
        #region 内部类
        public class MemberActivityTips
        {
            public string name { get; set; }
            public int day { get; set; }
            public string end_date { get; set; }
            public string nav_url { get; set; }
            public string nav_button_url { get; set; }
            public string member_nav_url { get; set; }
            public string member_nav_button_url { get; set; }
            public string user_center_url { get; set; }
            public string popup_url { get; set; }
            public string popup_register_url { get; set; }
            public string popup_result_url { get; set; }
            public string bind_tel_url { get; set; }
            public string click_font_url { get; set; }
        }
        #endregion
    }
}
