/*
 * Wraps the font-collection web calls behind static methods and keeps the shared user singleton's
 * followed and own-published collection lists and their version string up to date. Calls go
 * through Proxy, and the JSON replies are parsed with Newtonsoft into AggregationListService or
 * cut down to one field. GetUserAggregationListData should run first: it stores follow_version,
 * which RefreshUserAggregationListData then sends back so that the list is reloaded only when the
 * reply flags it as new. Publishing refreshes the own-published list after success, and most
 * loaders log only errors that are not WebException before swallowing them.
 */
using System;
using System.Collections.Generic;
using EvriVio.Client.Entity;
using Newtonsoft.Json;
using EvriVio.FontLogic.Service;
using System.Net;
using GalaSoft.MvvmLight.Messaging;
using EvriVio.Client.UIInteraction;
using EvriVio.FontLogic.Utils;
using Newtonsoft.Json.Linq;

namespace EvriVio.Client.Service
{ 
    /// <summary>
    /// Only static members plus two nested data classes, so it holds no state of its own; every
    /// result is either returned or written to FontPlusUser.GetInstance().
    /// </summary>
    public class AggregationService
    {
        #region  请求字体合集，返回Aggregation对象
        /// <summary>
        ///  请求字体合集列表
        /// </summary>
        /// <param name="token"></param>PC给的唯一的token
        /// <param name="version"></param>本地当前存储的合集列表版本
        /// <param name="type"></param>合集类型
        /// <returns></returns>
        public static AggregationListService GetFontAggregation(string token, string version, int type = 0)
        {
            // The proxy takes its arguments in the order token, type, version, which differs from
            // the order of this method's parameters.
            string json = Proxy.GetFontAggregation(token, type, version);
            return JsonConvert.DeserializeObject<AggregationListService>(json);
        }
       
        /// <summary>
        /// 自己发布的合集
        /// </summary>
        /// <returns></returns>
        public static AggregationListService GetMyReleaseAggregation()
        {
            // The token is always read from the current user singleton, so this is only meaningful
            // after login.
            string json = Proxy.GetMyReleaseAggregation(FontPlusUser.GetInstance().Token);
            return JsonConvert.DeserializeObject<AggregationListService>(json);
        }

        #endregion

        #region 字体合集增量更新访问
        /// <summary>
        /// 请求字体合集的对应标签
        /// </summary>
        /// <returns>对应标签的json</returns>
        public static string GetFontAggregationMark(string token)
        {
            // The reply is expected to carry the tag list under "data"; only that part is
            // returned, re-serialized as JSON text for GetAggregationMark.
            JObject json = JObject.Parse(Proxy.GetFontAggregationMark(token));
            return json["data"].ToString();
        }
        /// <summary>
        /// 关注一个合集
        /// </summary>
        /// <param name="collect_id"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static void AggregationConcern(string token, string collect_id, string type)
        {
            Proxy.AggregationConcern(token, collect_id, type);   
        }
        /// <summary>
        /// 字体合集搜索，返回合集Json
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string AggregationSearchByKeyword(string str)
        {
            // Unlike GetFontAggregation, the token comes from the user singleton, and only the
            // "collection" part of the reply is returned.
            JObject json = JObject.Parse(Proxy.AggregationSearchByKeyword(str, FontPlusUser.GetInstance().Token));
            return json["collection"].ToString();
        }
        /// <summary>
        /// 发布合集
        /// </summary>
        /// <param name="token"></param>
        /// <param name="collect_name"></param>
        /// <param name="id"></param>
        /// <param name="is_encrypt"></param>
        /// <param name="encrypt_str"></param>
        /// <param name="collect_desc"></param>
        /// <param name="img"></param>
        /// <param name="tag_id"></param>
        /// <param name="tag_name"></param>
        /// <param name="suffix"></param>
        /// <returns></returns>
        public static JsonRoot FontAggregationRelease(string token, string collect_name, string id,string is_encrypt, string encrypt_str, string collect_desc, string img, string tag_id, string tag_name, string suffix)
        {
            return Proxy.FontAggregationRelease(token, collect_name,id ,is_encrypt, encrypt_str, collect_desc, img, tag_id, tag_name, suffix);
        }

        /// <summary>
        /// 把用户的标签（合集）公开发布，成功后刷新自己发布的合集列表
        /// </summary>
        /// <returns>发布成功返回空，否则返回提示</returns>
        public static string ReleaseFontTag(string id, string collect_name, string collect_desc = "", string img = "")
        {
            try
            {
                // Publishes unencrypted: is_encrypt is "0" and the password, tag id, tag name and
                // suffix fields are all empty.
                JsonRoot jr = FontAggregationRelease(FontPlusUser.GetInstance().Token, collect_name, id, "0", "", collect_desc, img, "", "", "");
                // A non-zero errcode is treated as a server-side refusal, and its message is
                // handed to the caller as the prompt to show.
                if (jr.errcode != 0)
                    return jr.message;
                // Reloads MyReleaseList so the new collection appears. GetMyReleaseAggregationData
                // catches its own exceptions, so a failed reload still lets this return "" for
                // success.
                GetMyReleaseAggregationData();
                return "";
            }
            catch (Exception e)
            {
                // Any exception, including network errors, is logged here, and the caller gets a
                // fixed retry prompt rather than the exception text.
                LoggerHelper.WriteError(e.ToString(), "发布合集失败", "字体合集", ErrorLevel.OnlyLog, FontPlusUser.GetInstance().Token);
                return "发布失败，请重试";
            }
        }

        /// <summary>
        /// 获取字体合集推荐列表
        /// </summary>
        /// <returns></returns>
        public static string GetAggregationRecommendation()
        {
            // Always fetches page 1 and returns just its "collection" array; later pages go
            // through GetMoreAggregationRecommendation.
            JObject json = JObject.Parse(Proxy.GetAggregationRecommendation(1));
            return json["collection"].ToString();
        }
        /// <summary>
        /// 获取更多更新的字体合集列表
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        public static string GetMoreAggregationRecommendation(int page)
        {
            // Returns the whole reply text for the page, not just its "collection" field, so
            // callers must extract the list themselves.
            return Proxy.GetAggregationRecommendation(page).ToString();
            
        }
        /// <summary>
        /// 获取合集中的字体id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static string GetFontsOfAggregation(string id)
        {
            JObject json = JObject.Parse(Proxy.GetFontsOfAggregation(id));
            return json["font_ids"].ToString();
        }
        /// <summary>
        ///    心跳监听
        /// </summary>
        /// <param name="token"></param>
        /// <param name="collect_version"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string AggregationListenning(string token, string collect_version, int type = 0)
        {
            //如果本地没有存储合集，则刷新
            if (string.IsNullOrEmpty(collect_version))
                return "1";
            else
            {
                // Returns the reply's "is_new" value as text; RefreshUserAggregationListData
                // treats "1" as meaning changed.
                JObject json = JObject.Parse(Proxy.AggregationListenning(token, collect_version, type));
                return json["is_new"].ToString();    
            }
        }
        #endregion
        #region 字体合集
        /// <summary>
        /// json反序列化 类
        /// </summary>
        /// <param name="aggregation"></param>
        private static void LoadAggregationListData(AggregationListService aggregation)
        {
            // Newtonsoft fills object-typed properties with a JSON token, so ToString here yields
            // JSON text that is deserialized again into typed FontAggregation objects.
            if (aggregation.follow != null)
            {
                string json = aggregation.follow.ToString();
                var aggregations = JsonConvert.DeserializeObject<List<FontAggregation>>(json);
                FontPlusUser.GetInstance().MyConcernList = aggregations;   
            }
            else
                FontPlusUser.GetInstance().MyConcernList.Clear();

        }
        /// <summary>
        /// 登录后 且弹出合集弹框后获取关注合集列表数据
        /// </summary>
        public static void GetUserAggregationListData()
        {
            try
            {
                // An empty version and type 1 request the full followed list, not an incremental
                // check.
                AggregationListService userAggregations = GetFontAggregation(FontPlusUser.GetInstance().Token, "", 1);
                //获取服务器上的合集版本，用于下次免重复刷新列表
                FontPlusUser.GetInstance().MyConcernVersion = userAggregations.follow_version;
                LoadAggregationListData(userAggregations);
            }
            catch (Exception  e)
            {
                // The exact type is compared, so plain WebException failures such as being offline
                // are silent, while any other exception, including a WebException subclass, is
                // logged.
                if (!e.GetType().Equals(typeof(WebException)))
                    LoggerHelper.WriteError(e.ToString(), "获取关注的合集列表错误", "字体合集", ErrorLevel.OnlyLog, FontPlusUser.GetInstance().Token);  
            }           
        }
        /// <summary>
        /// 检查是否有新合集更新
        /// </summary>
        /// <returns></returns>
        public static bool RefreshUserAggregationListData()
        {
            try
            {
                // Sends the stored version; if GetUserAggregationListData never ran, that value
                // may be empty.
                AggregationListService userAggregations = GetFontAggregation(FontPlusUser.GetInstance().Token, FontPlusUser.GetInstance().MyConcernVersion, 1);
                //刷新列表
                if (userAggregations.is_new == "1")
                {
                    // The version is advanced only together with the reload, so a failed reply
                    // leaves the old version and the next refresh asks again.
                    FontPlusUser.GetInstance().MyConcernVersion = userAggregations.follow_version;
                    LoadAggregationListData(userAggregations);
                    // Sent with a null payload only after the list is replaced; listeners on
                    // ConcernChange must re-read MyConcernList themselves.
                    Messenger.Default.Send<object>(null, MessageToken.ConcernChange);                    
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                if (!e.GetType().Equals(typeof(WebException)))
                    LoggerHelper.WriteError(e.ToString(), "刷新关注合集失败", "字体合集", ErrorLevel.OnlyLog, FontPlusUser.GetInstance().Token);
                return false; 
            }
        }
        
        #endregion

        /// <summary>
        /// 字体合集 对应标签类
        /// </summary>
        public class AggregationMark
        {
            /// <summary>
            /// Filled by name from the JSON objects under "data", so these lower-case names must
            /// match the server's keys.
            /// </summary>
            public string id { get; set; }
            public string name { get; set; }
        }

        /// <summary>
        /// 获取字体合集的对应标签
        /// </summary>
        public static void GetAggregationMark()
        {
            string json = GetFontAggregationMark(FontPlusUser.GetInstance().Token);
            // An empty reply leaves the previous AggreMark list untouched.
            if(!string.IsNullOrEmpty(json))
                FontPlusUser.GetInstance().AggreMark = JsonConvert.DeserializeObject<List<AggregationMark>>(json);
        }
      

        /// <summary>
        /// 获取自己发布的字体合集
        /// </summary>
        public static void GetMyReleaseAggregationData()
        {
            try
            {              
                // Unlike GetMarks-style calls, any failure here, including a WebException thrown
                // by the proxy, is caught below, and the stored list stays as it was.
                AggregationListService allAggregations = GetMyReleaseAggregation();
                if (allAggregations.collection != null)
                {
                    string json = allAggregations.collection.ToString();
                    FontPlusUser.GetInstance().MyReleaseList = JsonConvert.DeserializeObject<List<FontAggregation>>(json);
                    // The list holds only the current user's own collections, so each entry is
                    // stamped with that user's head image, name and id for display.
                    FontPlusUser.GetInstance().MyReleaseList.ForEach(a =>
                    {
                        a.UserHead = FontPlusUser.GetInstance().UserHeadImg;
                        a.UserName = FontPlusUser.GetInstance().UserName;
                        a.UserID = FontPlusUser.GetInstance().UserId;

                    });
                }
                else
                    FontPlusUser.GetInstance().MyReleaseList.Clear();    
            }
            catch (Exception e)
            {
                if (!e.GetType().Equals(typeof(WebException)))
                    LoggerHelper.WriteError(e.ToString(), "获取我发布的合集失败", "字体合集", ErrorLevel.OnlyLog, FontPlusUser.GetInstance().Token); 
            }

        }

        /// <summary>
        /// 解析字体合集json类
        /// </summary>
        public class AggregationListService
        {
            /// <summary>
            /// 合集版本号
            /// </summary>
            public string follow_version { get; set; }
            /// <summary>
            /// 合集相关Json
            /// </summary>
            public object collection { get; set; }
            /// <summary>
            /// 我关注的合集或者 我发布的合集
            /// </summary>
            public object follow { get; set; }
            /// <summary>
            /// Compared against the string "1" in RefreshUserAggregationListData; any other value,
            /// including null, counts as unchanged.
            /// </summary>
            public string is_new { get; set; }
        }
    }  
}
