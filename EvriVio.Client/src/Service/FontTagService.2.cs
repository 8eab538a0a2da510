/*
 * Wraps the font-tag server calls behind static methods that forward to Proxy, and turns the JSON
 * replies for tag details, recent fonts and the tag list into entity lists. Shared state lives on
 * the FontPlusUser singleton: its Token is read by most calls, and the tag loaders write
 * FontTagVersion and SelfFontTagList there. GetUserFontTagListData always reloads the list, while
 * RefreshUserFontTagListData sends the cached version and reloads only when the reply flags it as
 * new. Both then broadcast FontTagChange through the MvvmLight Messenger with a null payload. Both
 * log failures other than WebException and never rethrow.
 */
using EvriVio.Client.Entity;
using EvriVio.FontLogic.Service;
using EvriVio.FontLogic.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvriVio.Client.Service
{
    public class FontTagService
    {
        #region 标签API访问
        /// <summary>
        /// 获取用户的标签列表
        /// </summary>
        public static string GetMyFontTag(string token, string tag_version)
        {
            // Returns the raw response string; the list loaders below parse it with JObject.Parse.
            return Proxy.GetMyFontTag(token, tag_version);
        }

        /// <summary>
        /// 用户标签新建
        /// </summary>
        public static JsonRoot FontTagCreate(string token, string name)
        {
            return Proxy.FontTagCreate(token, name);
        }

        /// <summary>
        /// 编辑标签
        /// </summary>
        public static JsonRoot FontTagEdit(string token, string name, string id, string desc = "", string is_encrypt = "", string encrypt_str = "", string collect_img = "")
        {
            return Proxy.FontTagEdit(token, name, id, desc, is_encrypt, encrypt_str, collect_img);
        }

        /// <summary>
        /// 删除标签
        /// </summary>
        public static void FontTagDelete(string token, string id)
        {
            Proxy.DelFontTag(token, id);
        }

        /// <summary>
        /// 设置字体标签
        /// </summary>
        public static void AddFontToSelfFontTag(string token, int fontId, string collectIds)
        {
            Proxy.AddFontToSelfFontTag(token, fontId, collectIds);
        }

        public static void DeleteFontFromSelfFontTag(string token, int fontid, string collectid)
        {
           Proxy.DeleteFontFromSelfFontTag(token, fontid, collectid);
        }

        #endregion

        #region 字形列表
        /// <summary>
        /// 获取标签下的字体列表
        /// </summary>
        /// <param name="tag_id">标签ID</param>
        /// <param name="page">页码</param>
        public static List<LanvaVex> GetFontTagDetail(string tag_id, string page)
        {
            // Unlike the API wrappers above, the token comes from the shared user instance, not
            // from a parameter, and there is no try block, so a reply that is not valid JSON
            // throws to the caller.
            string result = Proxy.GetFontTagDetail(FontPlusUser.GetInstance().Token, tag_id, page);
            var jobj = JObject.Parse(result);
            if (jobj["tag_info"] != null)
            {
                var jobjj = jobj["tag_info"];
                // Count() enumerates the children of the tag_info token, so an empty array falls
                // through to the empty list at the end.
                if (jobjj.Count() > 0)
                {
                    if (jobjj[0]["fonts"] != null)
                    {
                        // Only the first element of tag_info is read; its fonts token is turned
                        // back into text and deserialized as a whole.
                        var jList = JsonConvert.DeserializeObject<List<LanvaVex>>(jobjj[0]["fonts"].ToString());

                        return jList;
                    }
                }

            }
            // Returned when tag_info is missing, empty, or has no fonts, so callers always get a
            // list.
            return new List<LanvaVex>();
        }

        /// <summary>
        /// 获取用户当前使用字体
        /// </summary>
        public static List<LanvaVex> GetUserRecentlyFont(string token)
        {
            // Parse errors are not caught here and reach the caller.
            var jobj = JObject.Parse(Proxy.GetUserLatestFont(token));
            if (jobj["active_info"] != null)
            {
                // Used when active_info is present; otherwise an empty list is returned.
                var jList = JsonConvert.DeserializeObject<List<LanvaVex>>(jobj["active_info"].ToString());

                return jList;
            }
            return new List<LanvaVex>();
        }
        #endregion

        /// <summary>
        /// 设置标签排序
        /// </summary>
        public static void SetFontTagSort(string tag_ids)
        {
            // tag_ids is passed through unchanged; its format is up to the caller.
            Proxy.SetFontTagSort(FontPlusUser.GetInstance().Token, tag_ids);
        }

        /// <summary>
        /// json绑定
        /// </summary>
        private static void LoadFontTagListData(JObject jobj)
        {
            // When "tag" is present, SelfFontTagList is replaced by a new list object, so code
            // holding the old list reference will not see the new tags; when it is absent, the
            // existing list is cleared in place.
            if (jobj["tag"] != null)
            {
                var jList = JsonConvert.DeserializeObject<List<SelfFontTag>>(jobj["tag"].ToString());
                FontPlusUser.GetInstance().SelfFontTagList = jList;
            }
            else
                FontPlusUser.GetInstance().SelfFontTagList.Clear();
        }

        public static void GetUserFontTagListData()
        {
            try
            {
                // Sends an empty version string, whereas the refresh below sends the cached
                // FontTagVersion.
                var jobj = JObject.Parse(GetMyFontTag(FontPlusUser.GetInstance().Token, ""));
                // The version is stored only when the reply has one, but the list is loaded either
                // way.
                if (jobj["tag_version"] != null)
                    FontPlusUser.GetInstance().FontTagVersion = jobj["tag_version"].ToString();
                LoadFontTagListData(jobj);
                // The payload is null; listeners re-read SelfFontTagList themselves.
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<object>(null, UIInteraction.MessageToken.FontTagChange);
            }
            catch (Exception ex)
            {
                // The check is an exact type match, so exceptions derived from WebException are
                // still logged.
                if (!(ex.GetType()).Equals(typeof(System.Net.WebException)))
                    LoggerHelper.WriteError(ex.ToString(), "获取标签列表错误", "字体标签", ErrorLevel.Normal, FontPlusUser.GetInstance().Token, "");
            }
        }

        /// <summary>
        /// 刷新标签
        /// </summary>
        public static bool RefreshUserFontTagListData()
        {
            try
            {
                var jobj = JObject.Parse(GetMyFontTag(FontPlusUser.GetInstance().Token, FontPlusUser.GetInstance().FontTagVersion));
                // The reply must carry both a tag_version and is_new equal to "1"; only then is
                // the version stored, the list reloaded and FontTagChange sent, and the method
                // returns true.
                if (jobj["tag_version"] != null && jobj["is_new"].ToString() == "1")
                {
                    FontPlusUser.GetInstance().FontTagVersion = jobj["tag_version"].ToString();
                    LoadFontTagListData(jobj);
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<object>(null, UIInteraction.MessageToken.FontTagChange);
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                if (!(ex.GetType()).Equals(typeof(System.Net.WebException)))
                    LoggerHelper.WriteError(ex.ToString(), "刷新我的标签失败", "字体标签", ErrorLevel.Normal, FontPlusUser.GetInstance().Token, "");
                // Any exception also yields false, so callers cannot tell a failed request from an
                // unchanged list.
                return false;
            }
        }
    }
}
