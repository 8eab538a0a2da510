/*
 * Wraps the server proxy calls for the user's font tags, recent fonts and upload flow, and turns
 * their JSON replies into font lists or into state on the FontPlusUser singleton. Some methods
 * take the token as an argument, while others read it from that singleton. GetUserFontTagListData
 * does a full load and stores tag_version. RefreshUserFontTagListData later sends that version
 * back and reloads only when the reply has is_new equal to "1". Both loaders write SelfFontTagList
 * through LoadFontTagListData and then broadcast FontTagChange on the default Messenger so that
 * views can reload.
 */
using EvriVio.FontLogic.Service;
using EvriVio.FontLogic.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using EvriVio.Client.Entity;
using EvriVio.Client.UIInteraction;
using GalaSoft.MvvmLight.Messaging;
using System.Net;
using System.Windows;

namespace EvriVio.Client.Service
{
    public class FontTagService
    {
        /// <summary>
        /// Returns the raw JSON text; the tag list loaders below parse tag_version, is_new and tag
        /// from it.
        /// </summary>
        public static string GetMyFontTag(string token, string tag_version)
        {
            return Proxy.GetMyFontTag(token, tag_version);
        }

        /// <summary>
        /// 创建标签
        /// </summary>
        /// <param name="token"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static JsonRoot FontTagCreate(string token, string name)
        {
            return Proxy.FontTagCreate(token, name);
        }

        /// <summary>
        /// 编辑标签
        /// </summary>
        /// <param name="token"></param>
        /// <param name="name"></param>
        /// <param name="id"></param>
        /// <param name="desc"></param>
        /// <returns></returns>
        public static JsonRoot FontTagEdit(string token, string name, string id, string desc = "", string is_encrypt = "", string encrypt_str = "", string collect_img = "")
        {
            return Proxy.FontTagEdit(token, name, id, desc, is_encrypt, encrypt_str, collect_img);
        }

        /// <summary>
        /// 删除标签
        /// </summary>
        /// <param name="token"></param>
        /// <param name="id"></param>
        public static void FontTagDelete(string token, string id)
        {
            Proxy.DelFontTag(token, id);
        }

        /// <summary>
        /// 添加字体到我的标签
        /// </summary>
        /// <param name="token"></param>
        /// <param name="fontId"></param>
        /// <param name="collectIds"></param>
        public static void AddFontToSelfFontTag(string token, int fontId, string collectIds)
        {
            Proxy.AddFontToSelfFontTag(token, fontId, collectIds);
        }

        /// <summary>
        /// 删除标签里的字体
        /// </summary>
        /// <param name="token"></param>
        /// <param name="fontid"></param>
        /// <param name="collectid"></param>
        public static void DeleteFontFromSelfFontTag(string token, int fontid, string collectid)
        {
            Proxy.DeleteFontFromSelfFontTag(token, fontid, collectid);
        }

        /// <summary>
        /// 访问具体标签内的字体集合
        /// </summary>
        /// <param name="tag_id"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        public static List<LanvaVex> GetFontTagDetail(string tag_id, string page)
        {
            // Uses the singleton's token; a reply that is not a JSON object makes Parse throw, and
            // nothing here catches it.
            var json = Proxy.GetFontTagDetail(FontPlusUser.GetInstance().Token, tag_id, page);
            JObject jobj = JObject.Parse(json);
            if (jobj["tag_info"] != null)
            {
                JToken jtoken = jobj["tag_info"];
                // Only the first entry of tag_info is read and any further entries are ignored; a
                // missing tag_info, an empty array or a first entry without fonts all give an
                // empty list.
                if (jtoken.Count() > 0)
                {
                    if (jtoken[0]["fonts"] != null)
                    {
                        List<LanvaVex> fonts = JsonConvert.DeserializeObject<List<LanvaVex>>(jtoken[0]["fonts"].ToString());
                        return fonts;
                    }
                }
            }

            return new List<LanvaVex>();
        }

        public static List<LanvaVex> GetUserRecentlyFont(string token)
        {
            var json = Proxy.GetUserLatestFont(token);
            JObject jobj = JObject.Parse(json);

            // The fonts are read straight from the active_info array; without that key the caller
            // gets an empty list instead of null.
            if (jobj["active_info"] != null)
            {
                List<LanvaVex> fontList = JsonConvert.DeserializeObject<List<LanvaVex>>(jobj["active_info"].ToString());
                return fontList;
            }

            return new List<LanvaVex>();
        }

        /// <summary>
        /// 设置字体标签的排序
        /// </summary>
        /// <param name="tag_ids"></param>
        public static void SetFontTagSort(string tag_ids)
        {
            // The tag ids string is passed to the server unchanged, so its format is set by the
            // caller.
            Proxy.SetFontTagSort(FontPlusUser.GetInstance().Token, tag_ids);
        }

        /// <summary>
        /// 开始上传流程
        /// </summary>
        /// <param name="font_ids"></param>
        public static void StartUploadFlow(string font_ids)
        {
            Proxy.StartUploadFlow(FontPlusUser.GetInstance().Token, font_ids);
        }

        /// <summary>
        /// 删除字体（从已上传）
        /// </summary>
        /// <param name="font_ids"></param>
        public static void RemoveFontFromUploadedList(string font_ids)
        {
            Proxy.RemoveFontFromUploadedList(FontPlusUser.GetInstance().Token, font_ids);
        }

        #region 处理
        /// <summary>
        /// Replaces SelfFontTagList with a new list when the reply has a tag key, and otherwise
        /// empties the existing list in place, so tags from an earlier reply are not kept.
        /// </summary>
        private static void LoadFontTagListData(JObject jobj)
        {
            if (jobj["tag"] != null)
            {
                List<SelfFontTag> tagList = JsonConvert.DeserializeObject<List<SelfFontTag>>(jobj["tag"].ToString());
                FontPlusUser.GetInstance().SelfFontTagList = tagList;
            }
            else
                FontPlusUser.GetInstance().SelfFontTagList.Clear();
        }

        public static void GetUserFontTagListData()
        {
            try
            {
                // An empty version is passed here, unlike the refresh, which passes the stored
                // one.
                var json = GetMyFontTag(FontPlusUser.GetInstance().Token, "");
                JObject jobj = JObject.Parse(json);

                if (jobj["tag_version"] != null)
                    FontPlusUser.GetInstance().FontTagVersion = jobj["tag_version"].ToString();

                LoadFontTagListData(jobj);

                // The message carries no payload, so receivers must reread SelfFontTagList.
                Messenger.Default.Send<object>(null, MessageToken.FontTagChange);
            }
            catch (Exception e)
            {
                // Network failures (WebException) are dropped silently; any other exception is
                // logged together with the token.
                if (!e.GetType().Equals(typeof(WebException)))
                    LoggerHelper.WriteError(e.ToString(), "获取标签列表错误", "字体标签", ErrorLevel.一般, FontPlusUser.GetInstance().Token, "");
            }
        }

        public static bool RefreshUserFontTagListData()
        {
            try
            {
                var json = GetMyFontTag(FontPlusUser.GetInstance().Token, FontPlusUser.GetInstance().FontTagVersion);
                JObject jobj = JObject.Parse(json);

                // Reloads only when the reply has tag_version and is_new is "1"; if tag_version is
                // present but is_new is missing, ToString on null throws, and the catch logs it
                // and returns false.
                if (jobj["tag_version"] != null && jobj["is_new"].ToString() == "1")
                {
                    FontPlusUser.GetInstance().FontTagVersion = jobj["tag_version"].ToString();
                    LoadFontTagListData(jobj);
                    Messenger.Default.Send<object>(null, MessageToken.FontTagChange);

                    // True tells the caller that the tag list and version were replaced and
                    // FontTagChange was sent; false covers both no change and any failure.
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                if (!e.GetType().Equals(typeof(WebException)))
                    LoggerHelper.WriteError(e.ToString(), "刷新我的标签失败", "字体标签", ErrorLevel.一般, FontPlusUser.GetInstance().Token, "");
                return false;
            }
        }

        public static bool HasUploadedFontInUserCloud()
        {
            try
            {
                // Any failure is reported as false rather than raised, including a reply without a
                // fonts key, where Count on a null token throws.
                var json = Proxy.GetUserUploadedFonts(FontPlusUser.GetInstance().Token, 10000);
                JObject jobj = JObject.Parse(json);

                if (jobj["fonts"].Count() > 0)
                    return true;

                return false;
            }
            catch
            {
                return false;
            }
        }

        public static bool HasUploadingFont()
        {
            try
            {
                // Without a token no request is made.
                if (string.IsNullOrEmpty(FontPlusUser.GetInstance().Token))
                    return false;

                var json = Proxy.GetFontsToBeUpload(FontPlusUser.GetInstance().Token);
                JObject jobj = JObject.Parse(json);

                if (jobj["fonts"].Count() > 0)
                    return true;

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 获取字体预览图
        /// </summary>
        public static List<FontImage> GetFontImageOfFontName(LanvaVex font)
        {
            List<FontImage> fontImage = new List<FontImage>();
            // The initial empty list is replaced by whatever the deserializer returns for the JSON
            // from FontService.GetFontImage.
            string json = FontService.GetFontImage(font.FontName, font.FontId.ToString());
            fontImage = JsonConvert.DeserializeObject<List<FontImage>>(json);
            return fontImage;
        }
        #endregion
    }
}
