/*
 * Serves font images, search, details and likes, mostly by forwarding to Proxy and extracting one
 * field from the JSON reply. Images the UI asks for that are not yet cached on disk go into the
 * shared ImagePath queue on FontPlusUser. A single thread-pool worker drains that queue,
 * downloading each image into memory and saving it to the local image folder only when the data is
 * a complete image. A worker is started when an enqueue makes the queue length exactly one, and a
 * worker that fails starts a replacement if items remain, so normally one worker runs at a time.
 */
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.FontLogic.Service;
using EvriVio.FontLogic.Utils;
using EvriVio.GeneralTools.StaticMethod;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace EvriVio.Client.Service
{
    public class FontService
    {
        /// <summary>
        /// Guards the enqueue and the start-a-worker decision together, so two callers cannot both
        /// see a length of one and start two workers.
        /// </summary>
        private static readonly object imageQueueLocker = new object();

        /// <summary>
        /// 查找本地的图片
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsLocalImageExist(string path, bool needretry = false)
        {
            // URLs containing "zikuimg" are reported as missing and are never queued for download.
            if (path.Contains("zikuimg")) return false;
            string localpath = Path.Combine(LocalTemp.GetImagePath(), LocalTemp.GetFileNameFromUrl(path));//取得文件路径
            // The cached file name comes from the URL, so the same URL always maps to the same
            // local file.
            if (File.Exists(localpath))
            {
                return true;
            }
            else
            {
                // Returns false at once; the download happens in the background and a later call
                // finds the file.
                AddImagePath(path, needretry);
                return false;
            }
        }

        public static void AddImagePath(string imagepath, bool needretry)
        {
            // Skips URLs already waiting in the queue.
            if (!FontPlusUser.GetInstance().ImagePath.Contains(imagepath))
            {
                try
                {
                    object locker = new object();

                    lock (imageQueueLocker)
                    {
                        FontPlusUser.GetInstance().ImagePath.Enqueue(imagepath);
                        // A length of one means the queue was empty before this item. For example,
                        // A arrives on an empty queue and starts a worker; B arrives while A is
                        // still queued, sees length two, and relies on the running worker. The
                        // needretry value captured here is used for every item that worker drains.
                        if (FontPlusUser.GetInstance().ImagePath.Count == 1)
                        {
                            WaitCallback callback = (w) => DownloadImage(needretry);
                            ThreadPool.QueueUserWorkItem(callback);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggerHelper.WriteError(ex.ToString(), "写入下载队列出错", "主程序", ErrorLevel.Debug);
                }
            }
        }

        private static void DownloadImage(bool needretry)
        {
            string imagepath = "";
            try
            {
                // Loops until the queue is empty, so items added while this worker runs are also
                // handled by it.
                while (FontPlusUser.GetInstance().ImagePath.Count != 0)
                {
                    object locker = new object();
                    if (!FontPlusUser.GetInstance().ImagePath.TryDequeue(out imagepath))
                        break;
                    // Empty entries and images that already reached the disk are skipped.
                    if (string.IsNullOrEmpty(imagepath)) continue;
                    string localpath = Path.Combine(LocalTemp.GetImagePath(), LocalTemp.GetFileNameFromUrl(imagepath));//取得文件路径
                    if (File.Exists(localpath)) continue;
                    var stream = new MemoryStream();
                    // With needretry the static resources URL is passed as the second download
                    // argument; otherwise an empty string is passed.
                    if (needretry)
                        stream = HttpUtils.HttpDownloadToMemoryStream(imagepath, FontPlusUser.GetInstance().WebStaticResourcesUrl);
                    else
                        stream = HttpUtils.HttpDownloadToMemoryStream(imagepath, "");
                    // Only data that passes the completeness check is written; FileMode.Create
                    // overwrites any existing file at that path.
                    if (ImageCompress.IsCompletedImage(stream))
                    {
                        using (FileStream fs = new FileStream(localpath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                        {
                            BinaryWriter bw = new BinaryWriter(fs);
                            bw.Write(stream.ToArray());
                            fs.Close();
                        }
                    }
                    stream.Close();
                }
            }
            catch (Exception ex)
            {
                // WebExceptions are dropped without logging. Other errors are logged with the
                // token and the URL that failed. Either kind ends this loop, and a new worker takes
                // any items still queued.
                if (!ex.GetType().Equals(typeof(System.Net.WebException)))
                    LoggerHelper.WriteError(ex.ToString(), "从下载队列读取出错", "主程序", ErrorLevel.Debug, FontPlusUser.GetInstance().Token, imagepath);
                // Restarts draining on a new thread-pool worker because this one is ending.
                if (FontPlusUser.GetInstance().ImagePath.Count != 0)
                    ThreadPool.QueueUserWorkItem((w) => DownloadImage(needretry));
            }
        }

        /// <summary>
        /// 取字体图片的URL
        /// </summary>

        public static string GetFontImage(string fontword, string fontIds = "")
        {
            // Returns only the JSON text of the reply's "lists" field.
            JObject json = JObject.Parse(Proxy.GetFontImage(fontword, fontIds).ToString());
            return json["lists"].ToString();
        }

        /// <summary>
        /// 按字体统计使用和下载
        /// </summary>
        /// <param name="download_ids"></param>
        /// <param name="activation"></param>
        /// <param name="token"></param>
        public static void FontStatisticsByDownloadingAndUsing(string download_ids, string activation, string token)
        {
            Proxy.FontStatisticsByDownloadingAndUsing(download_ids, activation, token);
        }

        /// <summary>
        /// Adds the current user's token, which callers do not pass.
        /// </summary>
        public static void FontStatisticsOfTime(long total, string client_name, string extend_info, int type = 1)
        {
            Proxy.FontStatisticsOfTime(total, client_name, extend_info, type, FontPlusUser.GetInstance().Token);
        }

        /// <summary>
        /// Deserializes the whole reply into FontSearchService.
        /// </summary>
        public static FontSearchService FontSearchingByKeyword(string token, string keyword, string page)
        {
            return JsonConvert.DeserializeObject<FontSearchService>(Proxy.FontSearchingByKeyword(token, keyword, page));
        }

        /// <summary>
        /// This overload returns only the "fids" field as JSON text.
        /// </summary>
        public static string FontSearchingByKeyword(string encrypt, int page)
        {
            JObject json = JObject.Parse(Proxy.FontSearchingByKeyword(encrypt, page));
            return json["fids"].ToString();
        }

        public static Object FontDistinguish(string token, string file_name, string discern_fonts, string un_discern_fonts)
        {
            return Proxy.FontDistinguish(token, file_name, discern_fonts, un_discern_fonts);
        }

        public static void FontCompletionResult(string unique_id, string discern_fonts, string error_info, int error_type, string un_polish_fonts)
        {
            Proxy.FontCompletionResult(unique_id, discern_fonts, error_info, error_type, un_polish_fonts);
        }

        public static void GetUserSoftwares(string info)
        {
            Proxy.GetUserSoftwares(info);
        }

        public static FontInfo GetFontInfo(int fontid)
        {
            var result = Proxy.GetFontInfo(fontid);
            return JsonConvert.DeserializeObject<FontInfo>(result);
        }

        /// <summary>
        /// Sends under the current user's token.
        /// </summary>
        public static string SendLocalFont(string fontinfo)
        {
            return Proxy.SendLocalFont(FontPlusUser.GetInstance().Token, fontinfo);
        }

        /// <summary>
        /// 取字体点赞数字符串，Ids用’，‘分隔
        /// </summary>
        public static string GetFontPraiseCount(string font_ids)
        {
            return Proxy.GetFontPraiseCount(font_ids);
        }

        /// <summary>
        /// 设置字体点赞,点赞、取消点赞字体IDs，用’，‘分隔
        /// </summary>
        public static void SetFontPraise(string praise_ids, string un_praise_ids, string lasttoken = "")
        {
            // A non-empty lasttoken is used instead of the current user's token.
            if (string.IsNullOrEmpty(lasttoken))
                Proxy.SetFontPraise(FontPlusUser.GetInstance().Token, praise_ids, un_praise_ids);
            else
                Proxy.SetFontPraise(lasttoken, praise_ids, un_praise_ids);
        }
        public static void GetMyPraiseFonts()
        {
            // An empty reply returns early and leaves the existing PraiseFontidList as it was.
            string s = Proxy.GetMyPraiseFonts(FontPlusUser.GetInstance().Token);
            if (string.IsNullOrEmpty(s)) return;
            JObject json = JObject.Parse(s);
            // Replaces the whole list with the reply's "fonts" array read as integers; it does not
            // merge.
            FontPlusUser.GetInstance().PraiseFontidList = JsonConvert.DeserializeObject<List<int>>(json["fonts"].ToString());
        }
        #region 内部类
        public class FontSearchService
        {
            public string fids { get; set; }
            public int page_count { get; set; }
            public string encrypt { get; set; }
        }
        #endregion
    }
}
