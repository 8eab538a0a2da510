// Stand-in for the separate uploading program that the client starts from its folder as
// EvriVio.FontService.exe (dataupdatewindow.xaml.cs); the real one is not in this repository.
// While the client runs it drains the user's upload queue every two seconds: with the token the
// client keeps in the user cache it takes the queued fonts (Proxy.GetFontsToBeUpload), uploads each
// local font file (found through LocalSysDB) with ALiYunOssUpload, reports it (Proxy.UploadFontOver),
// drops a queued font whose file is gone (Proxy.RemoveFontFormUploadQueue), keeps
// CloudSynchronizationConfig.HasUploadFlow (fonts still to upload, 0 when done) and UploadSpeed
// (KB/s), and tells the client's window "字加" FontUploadOver by WM_COPYDATA.
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using EvriVio.FontLogic.Info;
using EvriVio.FontLogic.Service;
using EvriVio.FontLogic.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EvriVio.Stubs.FontUploader
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Like the install helper: it runs as long as the client does.
            while (ValnoNix.IsProcessRun("EvriVio.Client"))
            {
                try
                {
                    Pass();
                }
                catch (Exception ex)
                {
                    LoggerHelper.WriteError(ex.ToString(), "字体上传失败", "上传程序");
                }
                Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// One drain of the logged-in user's upload queue; returns the number of fonts uploaded.
        /// </summary>
        public static int Pass()
        {
            UserCache cache = UserCache.GetUser();
            if (cache == null || cache.IsLoggedOut || string.IsNullOrEmpty(cache.Token))
                return 0;
            string token = cache.Token;
            string[] ids = JObject.Parse(Proxy.GetFontsToBeUpload(token))["fonts"].Select(t => t.ToString()).ToArray();
            if (ids.Length == 0)
                return 0;
            CloudSynchronizationConfig config = CloudSynchronizationConfig.GetInstance();
            int uploaded = 0;
            try
            {
                for (int i = 0; i < ids.Length; i++)
                {
                    config.HasUploadFlow = ids.Length - i;
                    DataTable dt = LocalSysDB.GetData(ids[i]);
                    string path = dt.Rows.Count > 0 ? dt.Rows[0]["font_path"].ToString() : "";
                    if (!File.Exists(path))
                    {
                        Proxy.RemoveFontFormUploadQueue(ids[i], token);
                        continue;
                    }
                    Stopwatch watch = Stopwatch.StartNew();
                    ALiYunOssUpload.GetInstance().PutObjectFromFile(path);
                    config.UploadSpeed = Math.Round(new FileInfo(path).Length / 1024.0 / Math.Max(watch.Elapsed.TotalSeconds, 0.001), 2);
                    Proxy.UploadFontOver(token, ids[i]);
                    uploaded++;
                }
            }
            finally
            {
                config.HasUploadFlow = 0;
            }
            try
            {
                FontReplacer.SendMessageByWindowName("字加", "@@Founder@@" + JsonConvert.SerializeObject(new FontReplacer.CopyDataMessageClass { CopyDataMessageType = FontReplacer.CopyDataMessageType.FontUploadOver }));
            }
            catch
            {
                // Without user32 (Mono on Linux) there is no window to tell.
            }
            return uploaded;
        }
    }
}
