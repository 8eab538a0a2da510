using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using EvriVio.Client.Entity;
using EvriVio.FontLogic.Utils;
using EvriVio.FontLogic.Service;
using Font = System.Windows.Media.FontFamily;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using EvriVio.Client.UIInteraction;
using System.Web;
using System.Windows.Threading;

namespace EvriVio.Client.Service
{
    class WebInteractionService
    {
        /// <summary>
        /// 字库官网的信息
        /// </summary>
        public class WebInfoService
        {
            /// <summary>
            /// 字库官网时间
            /// </summary>
            public double time { get; set; }

            /// <summary>
            /// 打开类型
            /// </summary>
            public int open_type { get; set; } = -1;

            /// <summary>
            /// 字库官网用户ID
            /// </summary>
            public string uid { get; set; } = "";

            /// <summary>
            /// 字库官网字体ID
            /// </summary>
            public string fid { get; set; } = "";
        }

        /// <summary>
        /// 激活所需的字体Id和批次号
        /// </summary>
        public class WebActivateFontService
        {
            public string fid { get; set; }
            public string batchno { get; set; }
        }

        /// <summary>
        /// 解析字库官网传来的字符串
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static WebInfoService WebInfoAnalysis(string msg)
        {
            // Returned as is on any failure, with open_type -1, empty uid and fid, and time 0.
            WebInfoService infoService = new WebInfoService();

            try
            {
                msg = msg.Replace("evrivio://", "").Trim('/');

                var decode = "";
                try
                {
                    // Decrypting the URL-decoded text is tried first; if that throws, the raw text
                    // is decrypted instead, and if that throws too, the outer catch keeps the
                    // default.
                    decode = Encrypt.AESDecrypt(HttpUtility.UrlDecode(msg, Encoding.UTF8), FontPlusUser.GetInstance().UserActivateSecret.key, FontPlusUser.GetInstance().UserActivateSecret.iv, PaddingMode.PKCS7, CipherMode.CBC);
                }
                catch
                {
                    decode = Encrypt.AESDecrypt(msg, FontPlusUser.GetInstance().UserActivateSecret.key, FontPlusUser.GetInstance().UserActivateSecret.iv, PaddingMode.PKCS7, CipherMode.CBC);
                }

                if (string.IsNullOrEmpty(decode))
                    return infoService;

                // Fields absent from the decrypted JSON keep the defaults set on WebInfoService.
                infoService = JsonConvert.DeserializeObject<WebInfoService>(decode);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }

            return infoService;
        }

        /// <summary>
        /// 获取官网已激活字体
        /// </summary>
        public static List<WebActivateFontService> GetSelfWebFontFromService()
        {
            MemoryStream ms = new MemoryStream();
            List<WebActivateFontService> webActivateFonts = new List<WebActivateFontService>();

            // The user id is encrypted with the same key and IV, URL-encoded and appended to
            // UserActivateUrl with a .txt suffix.
            string eid = Encrypt.AESEncrypt(FontPlusUser.GetInstance().UserId, FontPlusUser.GetInstance().UserActivateSecret.key, FontPlusUser.GetInstance().UserActivateSecret.iv);
            string url = FontPlusUser.GetInstance().UserActivateUrl + HttpUtility.UrlEncode(eid, Encoding.UTF8) + ".txt";

            try
            {
                ms = HttpUtils.HttpDownloadToMemoryStream(url, "");

                StreamReader sr = new StreamReader(ms, Encoding.UTF8);
                string txt = sr.ReadToEnd();

                JObject jobj = JObject.Parse(txt);
                // Entries come from the zjfontcool array; if that key is missing, ToString on null
                // throws and the method returns the empty list.
                webActivateFonts = JsonConvert.DeserializeObject<List<WebActivateFontService>>(jobj["zjfontcool"].ToString());
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }

            return webActivateFonts;
        }

        public static void ActivateFonts(string add_fonts, string un_add_fonts)
        {
            Proxy.ActivateFonts(FontPlusUser.GetInstance().Token, add_fonts, un_add_fonts);
        }
    }
}
