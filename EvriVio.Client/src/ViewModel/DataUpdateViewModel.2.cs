/*
 * Runs the client's startup sequence and exposes its progress for data binding. Init loads server
 * initialization info, replaces or keeps the local font database, reads screening conditions,
 * tries an automatic login from the cached user and activates fonts found in the temporary font
 * folder, raising ProgressValue as it goes. Versions and cached conditions are kept in the Config
 * singleton, and user data and active font names in the FontPlusUser singleton. Static helpers
 * also apply incremental data files, move staged files into the program folder and activate or
 * deactivate temporary fonts through a shared list of file names.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.FontLogic.Info;
using EvriVio.FontLogic.Utils;
using EvriVio.GeneralTools.Win32;
using Newtonsoft.Json;
using System.Data;
using Newtonsoft.Json.Linq;
using EvriVio.FontLogic.Service;

namespace EvriVio.Client.ViewModel
{
    /// <summary>
    /// 这个类的实例用于应用程序的是数据绑定模型。
    /// </summary>
    public class DataUpdateViewModel : ViewModelBase
    {
        /// <summary>
        /// 初始化类的新实例。
        /// </summary>
        public DataUpdateViewModel()
        {
        }
        /// <summary>
        /// Becomes true only when every step of Init finishes without an exception. Setting it
        /// raises no change notification.
        /// </summary>
        public bool IsUpdateOver
        {
            get;
            set;
        } = false;

        private int _maxValue = 10;
        /// <summary>
        /// The upper bound of the progress bar. Init sets ProgressValue to this value at the end,
        /// so its total does not need to match the number of increments.
        /// </summary>
        public int MaxValue
        {
            get
            {
                return _maxValue;
            }

            set
            {
                _maxValue = value;
                RaisePropertyChanged(() => MaxValue);
            }
        }

        private int _progressValue = 0;
        /// <summary>
        /// Raises PropertyChanged on every set so a bound progress bar redraws after each startup
        /// step.
        /// </summary>
        public int ProgressValue
        {
            get
            {
                return _progressValue;
            }

            set
            {
                _progressValue = value;
                RaisePropertyChanged(() => ProgressValue);
            }
        }
        /// <summary>
        /// Called with the exception when any startup step fails. It is left null until the owner
        /// assigns it, and the null-conditional call then skips it.
        /// </summary>
        public Action<Exception> ErrorClose = null;// 出现错误后退出程序
        /// <summary>
        /// Progress trace with the default MaxValue of 10: the data step gives 1 (or 2 after a full
        /// database update), the next lines give 2, 3 and 4 (or 3, 4 and 5), and the last step
        /// jumps to 10.
        /// </summary>
        public void Init()
        {
            try
            {
                GetInitializationData();//获取初始化数据
                ProgressValue++;
                UserInitialization();//用户初始化
                ProgressValue++;
                ProgressValue++;
                ActiveFont();//激活字体
                ProgressValue = MaxValue;
                IsUpdateOver = true;
            }
            catch(Exception ex)
            {
                // WebException is not logged, but the close callback is still invoked for it.
                if (!ex.GetType().Equals(typeof(WebException)))
                {
                    LoggerHelper.WriteError(ex.ToString(), "初始化错误", "初始化", ErrorLevel.Errors);
                } 
                ErrorClose?.Invoke(ex);//程序启动错误退出
            }
        }
        /// <summary>
        /// Logs in from the cached user unless no user is cached or the user logged out. On a
        /// success code it loads the returned user info and the user's data into FontPlusUser.
        /// </summary>
        public static void UserInitialization()
        {
            try
            {
                UserCache user = UserCache.GetUser();
                if (user == null)
                    return;
                if (user.IsLoggedOut)//是否注销登录
                    return;
                if (string.IsNullOrEmpty(user.LoingPassword))
                {
                    user.LoginName = "";
                }
                else
                {
                    user.LoginName = "";
                    user.LoingPassword = "";
                }
                // Both credential fields are emptied above, so this call is reached only when
                // AutoLogin is set, and the stored token is passed with it.
                if (!string.IsNullOrEmpty(user.LoingPassword)||user.AutoLogin)
                {
                    var root = LoginService.UserLogin(user.AutoLogin ? user.LoginName : "", user.AutoLogin ? user.LoingPassword : "", user.Token);
                    // A nonzero errcode ends the method without logging or changing FontPlusUser.
                    if (root.errcode == 0)
                    {
                        var userInfo = JsonConvert.DeserializeObject<LoginService.UserInfo>(root.Data.ToString());
                        FontPlusUser.GetInstance().GetUser(userInfo);
                        FontPlusUser.GetInstance().GetUserData();
                    }
                        
                }
                
            }
            catch (Exception ex)
            {
                // Exceptions whose message contains either of these two interface error texts are
                // swallowed without a log entry.
                if(!ex.Message.Contains("接口返回错误")&& !ex.Message.Contains("接口连接错误"))
                    LoggerHelper.WriteError(ex.ToString(), "用户登录错误", "用户登录", ErrorLevel.Errors);
            }
        }

        /// <summary>
        /// Chooses the screening condition JSON and deserializes it into FontPlusUser.Condition.
        /// Only the value "1" fetches from the server; any other value, including null, uses the
        /// copy cached in Config.
        /// </summary>
        private void InitScreeningConditions(string expire)
        {
            string cond;
            string tagVersion = Config.GetInstance().TagVersion;
            // When the server returns an empty string, the cached conditions are used and
            // TagVersion stays as it was.
            if (expire == "1")
            {
                cond = DataUpdateService.GetScreeningConditions();
                if (!string.IsNullOrEmpty(cond))
                {
                    // Stores tag_version and the raw JSON together, so the next request reports
                    // the tag version that matches the cached conditions.
                    Config.GetInstance().TagVersion = JObject.Parse(cond)["tag_version"].ToString();
                    Config.GetInstance().ScreenConditions = cond;
                }
                else
                    cond = Config.GetInstance().ScreenConditions;
            }
            else
                cond = Config.GetInstance().ScreenConditions;
            FontPlusUser.GetInstance().Condition = JsonConvert.DeserializeObject<ScreeningCondition>(cond);
        }

        /// <summary>
        /// 获取全量数据
        /// </summary>
        private void GetInitializationData()
        {
            // The local DataVersion and TagVersion are sent so the server can say in data_expire
            // and tag_expire what is out of date.
            var iInfo = DataUpdateService.GetInitializationInfo();
            Console.WriteLine("DataVersion:" + Config.GetInstance().DataVersion);
            var dInfo = DataUpdateService.GetInitializationData(Config.GetInstance().DataVersion, Config.GetInstance().TagVersion, "");
            FontPlusUser.GetInstance().GetCommonData(iInfo);
            ProgressValue++;
            #region 本地数据库更新
            // A "1" needs no database work here; the tag part is handled by
            // InitScreeningConditions through tag_expire. Any other unlisted value also falls
            // through without action.
            switch (dInfo.data_expire)//过期时间  0\null:字体和标签数据不需要更新  1：标签数据需要更新  2：都需要更新
            {
                case "0":
                case null:
                    //本地数据是最新的，直接使用
                    break;
                case "1":
                    break;
                case "2":
                    // UpdateDbFile returns false when the existing database file is in use.
                    // DataVersion is then left unchanged, so the next start asks for the full
                    // update again.
                    if (UpdateDbFile(dInfo.data_url, dInfo.data_md5))//全量更新
                    {
                        LoggerHelper.WriteBehavior(InfoBehavior.AllUpdate, "全量更新", Config.GetInstance().DataVersion, "", "");
                        Config.GetInstance().DataVersion = dInfo.data_version;
                    }
                    ProgressValue++;
                    break;
            }
            #endregion
            // Exceptions from this check are discarded, so a failure here never stops startup.
            try//检测是否需要更新
            {
               LocalDB.IsNewUpdate("sort_name");
            }
            catch
            {
            }
            
            InitScreeningConditions(dInfo.tag_expire);
            // Any IsFirstRun value other than "0" resets the user's theme to the default.
            if (Config.GetInstance().IsFirstRun != "0")
                FontPlusUser.GetInstance().CurrentTheme = Themes.ThemeType.Default;//用户的默认主题
        }
        /// <summary>
        /// 更新本地数据库文件
        /// </summary>
        public static bool UpdateDbFile(string dataUrl, string md5Check)//全量更新
        {
            // The archive always has this fixed name in the data folder, so each full update
            // overwrites the previous download.
            string zipFile = System.IO.Path.Combine(LocalTemp.GetDataPath(), "rentetro.zip");
            HttpUtils.HttpDownload(dataUrl, zipFile, FontPlusUser.GetInstance().WebStaticResourcesUrl);//下载数据库文件
            string md5String = ValnoNix.GetMD5HashFromFile(zipFile);
            // The MD5 text is compared with plain case-sensitive string equality, so the server
            // value must use the same letter case as the local hash.
            if (md5String == md5Check)
            {
                var sqliteFilePath = ValnoNix.ExtractZipFileWithoutPassword(zipFile);
                // The extension check is exact, so an archive holding a ".SQLITE" file is
                // rejected.
                if (System.IO.Path.GetExtension(sqliteFilePath) != ".sqlite")
                    throw new Exception("全量更新文件格式错误");
                var sqlite = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fonts.sqlite");
                if (File.Exists(sqlite))
                {
                    // Returns false without deleting anything when the current database is locked.
                    // The extracted file stays where it was extracted.
                    if (LocalTemp.IsFileInUse(sqlite))
                        return false;
                    File.Delete(sqlite);
                    File.Move(sqliteFilePath, sqlite);
                }
                else
                {
                    File.Move(sqliteFilePath, sqlite);
                }
                return true;
            }
            else
            {
                throw new Exception("下载Db文件校验错误");
            }
        }
        /// <summary>
        /// 更新数据库
        /// </summary>
        /// <param name="dataInfo">数据地址、校验值和版本</param>
        internal static void UpdateData(DataUpdateService.DataInfo dataInfo)
        {
            // The local archive is named after the last segment of the download URL.
            string zipFile = System.IO.Path.Combine(LocalTemp.GetDataPath(), System.IO.Path.GetFileName(dataInfo.data_url));
            HttpUtils.HttpDownload(dataInfo.data_url, zipFile, FontPlusUser.GetInstance().WebStaticResourcesUrl);//下载数据文件
            string md5String = ValnoNix.GetMD5HashFromFile(zipFile);
            if (md5String == dataInfo.data_md5)
            {
                var txtFilePath = ValnoNix.ExtractZipFileWithoutPassword(zipFile);
                // Only ".txt" and ".TXT" pass; a mixed-case extension such as ".Txt" throws.
                if (System.IO.Path.GetExtension(txtFilePath) != ".txt"&& System.IO.Path.GetExtension(txtFilePath) != ".TXT")
                    throw new Exception("增量更新文件格式错误");
                var txtStr = System.IO.File.ReadAllText(txtFilePath);
                // The text file must hold JSON that Json.NET can read as a DataTable, which is an
                // array of row objects. The table is passed to LocalDB.UpdateData.
                var temp = JsonConvert.DeserializeObject<DataTable>(txtStr);
                var result = LocalDB.UpdateData(temp);
                // The version is stored only after LocalDB.UpdateData returns. The extracted text
                // file is deleted, but the downloaded archive is kept.
                Config.GetInstance().DataVersion = dataInfo.data_version;
                File.Delete(txtFilePath);
            }
            else
            {
                throw new Exception("下载Db文件校验错误");
            }
        }
        /// <summary>
        /// Returns the path of the file in the "Update" folder under the program directory.
        /// CreateDirectory creates that folder if needed and leaves it alone if it already exists.
        /// </summary>
        private static string GetTempPath(string filename)
        {
            var sTempPath = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Update"));
            return System.IO.Path.Combine(sTempPath.FullName, filename);
        }
        /// <summary>
        /// Starts a hidden cmd.exe, writes one replace command with both quoted paths to its
        /// standard input and waits for the process to exit.
        /// </summary>
        private static void MoveFileByShell(string filefrom, string fileto)
        {
            var fileYuanCheng = "replace \"" + filefrom + "\"  \"" + fileto + "\"";
            ProcessStartInfo info = new ProcessStartInfo
            {
                FileName = "cmd.exe",
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (Process p = Process.Start(info))
            {
                if (p != null)
                {
                    p.StandardInput.WriteLine(fileYuanCheng);
                    p.WaitForExit();
                    p.Close();
                }
            }
        }
        /// <summary>
        /// Moves a staged file from the Update folder into the program folder with the same name.
        /// If the direct delete and move throw, it tries the shell copy instead, and errors from
        /// that are discarded.
        /// </summary>
        public static bool MoveFile(string filename)
        {
            string tempfile = GetTempPath(filename);
            if ( File.Exists(tempfile))
            {
                var file = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filename);
                try
                {
                    File.Delete(file);
                    File.Move(tempfile, file);
                }
                catch
                {
                    try
                    {
                        MoveFileByShell(tempfile, file);
                    }
                    catch
                    {
                    }
                }
                // True means only that a staged file was found, not that the move worked.
                return true;
            }
            return false;
        }
        
        private void OldTTFFontTransfer()
        {
            string strmyDocument = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            //是否检测到有原下字加文件夹
            if (!Directory.Exists(System.IO.Path.Combine(strmyDocument, "LanvaVex")))
                return;
            // CreateDirectory makes any missing subfolder, so the file listing below does not fail
            // on a partial folder tree.
            DirectoryInfo dirs = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(strmyDocument, "LanvaVex", "downft", "used"));
             FileSystemInfo[] fsinfos = dirs.GetFileSystemInfos("*.TTF");
            string tempFolder = LocalTemp.GetFontPath();
            foreach (FileSystemInfo fs in fsinfos)
            {
                // A file whose name already exists in the font folder is skipped, so earlier
                // copies are never overwritten.
                if (File.Exists(System.IO.Path.Combine(tempFolder, fs.Name)))
                {
                    continue;
                }
                else
                {
                    try
                    {
                        File.Copy(fs.FullName, System.IO.Path.Combine(tempFolder, fs.Name), true);
                    }
                    catch
                    {
                    }
                }
            }
            dirs = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(strmyDocument, "LanvaVex", "downft"));
            fsinfos = dirs.GetFileSystemInfos("*.zip");
            // The loop runs from the last entry to the first. A zip that fails to extract is
            // deleted, and errors from that delete are discarded.
            for (int i = fsinfos.Count() - 1; i >= 0; i--)
            {
                try
                {
                    var sPath = ValnoNix.ExtractZipFile(fsinfos[i].FullName, "","");
                }
                catch
                {
                    try
                    {
                        if (File.Exists(fsinfos[i].FullName))
                            File.Delete(fsinfos[i].FullName);
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Creates desktop and Start menu shortcuts to the updater, then records its name in Config
        /// so the shortcuts are not created again. The ",0" suffix selects the first icon in the
        /// executable.
        /// </summary>
        private void ModifyUpdateProgram()
        {
            try
            {
                if (string.IsNullOrEmpty(Config.GetInstance().StartupName) || Config.GetInstance().StartupName != "EvriVio.Update.exe")
                {
                    ValnoNix.CreateShortcutOnDesktop("字加", System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvriVio.Update.exe"), "字加", null, System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvriVio.Update.exe") + ",0");
                    ValnoNix.CreateShortCutOnStartMenu("字加", System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvriVio.Update.exe"), "字加", null, System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvriVio.Update.exe") + ",0");
                    Config.GetInstance().StartupName = "EvriVio.Update.exe";
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "创建快捷方式错误", "初始化", ErrorLevel.Errors);
            }
        }
        /// <summary>
        /// Activates up to 50 font files from the temporary folder and records their names for
        /// UnActiveAllFont. Any error is logged and not rethrown, so Init keeps going.
        /// </summary>
        public static void ActiveFont()
        {
            try
            {
                DirectoryInfo dirs = new DirectoryInfo(LocalTemp.GetTempPath());
               // Only the month is compared, so a file created in the same month of an earlier
               // year also qualifies. The newest 50 files by creation time are kept.
               System.Collections.Generic.List<FileInfo> fileList = dirs.GetFiles().Where(f => f.CreationTime.Month == DateTime.Today.Month).OrderByDescending(f1 => f1.CreationTime).Take(50).ToList();
                System.Collections.Generic.List<string> fonts = new System.Collections.Generic.List<string>();
                foreach (FileInfo fs in fileList)
                {
                    try
                    {
                        // Refresh reloads the file state so a file deleted after listing is
                        // skipped. If Refresh throws, the file is still parsed.
                        fs.Refresh();
                        if (!fs.Exists)
                        {
                            continue;
                        }
                    }
                    catch
                    {
                    }
                    var ttfparser = new TTFParser();
                    ttfparser.Parse(fs);
                    // Only files from which TTFParser read at least one font property count as
                    // fonts; other files in the folder are ignored.
                    if (ttfparser.FontProperties.Count > 0)
                    {
                        fonts.Add(fs.FullName);
                        FontPlusUser.GetInstance().TempFontFileNameList.Add(fs.Name);
                    }
                }
                FontReplacer.ActiveFont(fonts);
            }
            catch(Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "激活免安装字体错误", "初始化", ErrorLevel.Errors);
            }
        }
        /// <summary>
        /// Does the same work as ActiveFont for every file in the temporary folder, without the
        /// date filter or the 50-file cap. It has no try block, so exceptions reach the caller.
        /// </summary>
        public static void ActiveAllFont()
        {
            DirectoryInfo dirs = new DirectoryInfo(LocalTemp.GetTempPath());
            System.Collections.Generic.List<FileInfo> fileList = dirs.GetFiles().ToList();
            System.Collections.Generic.List<string> fonts = new System.Collections.Generic.List<string>();
            foreach (FileInfo fs in fileList)
            {
                var ttfparser = new TTFParser();
                ttfparser.Parse(fs);
                if (ttfparser.FontProperties.Count > 0)
                {
                    fonts.Add(fs.FullName);
                    // Names are added without a duplicate check, so activating twice lists a file
                    // twice.
                    FontPlusUser.GetInstance().TempFontFileNameList.Add(fs.Name);
                }
            }
            FontReplacer.ActiveFont(fonts);
        }
        /// <summary>
        /// Rebuilds full paths from the recorded names in the temporary folder, deactivates those
        /// fonts and clears the list, so a second call deactivates nothing.
        /// </summary>
        public static void UnActiveAllFont()
        {
            System.Collections.Generic.List<string> fonts = new System.Collections.Generic.List<string>();
            foreach(var item in FontPlusUser.GetInstance().TempFontFileNameList)
            {
                fonts.Add(System.IO.Path.Combine(LocalTemp.GetTempPath(), item));
            }
            FontReplacer.UnActiveFont(fonts);
            FontPlusUser.GetInstance().TempFontFileNameList.Clear();
        }
    }
}
