/*
 * Builds and pages the list of fonts installed on this machine, and tracks whether a user is
 * logged in. A scan of the Windows font folder and the user font folder parses every font file and
 * keeps one entry per PostScript name. The result goes into the shared list on the FontPlusUser
 * singleton, and is built only while that list is empty. Each AddLocalFont message then runs
 * AddLocalFonts on the application dispatcher, copying the next batch of up to 100 entries into
 * the bound FontList. FontInstall parses one file and puts it at the front of the shared list when
 * its PostScript name is new.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EvriVio.Client.Entity;
using EvriVio.FontLogic.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows;
using System.IO;
using EvriVio.Client.Service;
using GalaSoft.MvvmLight.Messaging;
using System.Threading.Tasks;
using System.Windows.Controls;
using EvriVio.Client.UIInteraction;


namespace EvriVio.Client.ViewModel
{
    /// <summary>
    /// The local fonts are not held by this view model. They live in
    /// FontPlusUser.GetInstance().LocalFontList, which the static methods fill and AddLocalFonts
    /// reads, so every instance works from the same shared data.
    /// </summary>
    public class LocalFontViewModel : FontListViewModel
    {
        public LocalFontViewModel()
        {
            // A logout message turns the login state off for this view model, so views bound to
            // IsUserLogin update without reading the token again.
            Messenger.Default.Register<object>(this, MessageToken.UserLogout, (sender) => {

                IsUserLogin = false;
            });
            // The starting state comes from the singleton's token: a null or empty token means
            // logged out. This overrides the field's default of true.
            IsUserLogin = !String.IsNullOrEmpty(FontPlusUser.GetInstance().Token);
            Login = new RelayCommand(() =>
            {
                MainViewModel.UserLogin();
            });

            // The handler returns at once. The work moves to a task, then to a thread-pool item,
            // and is finally posted to the application dispatcher.
            Messenger.Default.Register<object>(this, MessageToken.AddLocalFont, (sender) =>
            {
                Task.Factory.StartNew(() =>
                {
                    WaitCallback callback = new WaitCallback(a =>
                    {
                        // With the dispatcher context set on the pool thread, Post below queues
                        // AddLocalFonts onto the Application.Current dispatcher, so FontList is
                        // changed on the UI thread and not on the pool thread.
                        SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                        SynchronizationContext.Current.Post(pl =>
                        {
                            AddLocalFonts();
                        }, null);
                    });
                    ThreadPool.QueueUserWorkItem(callback, null);
                });


            });
        }
        #region 收藏统计部分

        /// <summary>
        /// 收藏字体的时间
        /// </summary>
        DateTime _collectTime = new DateTime(1900, 1, 1, 0, 0, 00);
        /// <summary>
        /// 是否已登录
        /// </summary>
        bool _isUserLogin = true;

        /// <summary>
        /// 是否已登录
        /// </summary>
        public bool IsUserLogin
        {
            get { return _isUserLogin; }
            set
            {
                _isUserLogin = value;
                // Raising the change lets bindings such as a login prompt follow both the logout
                // message and the initial token check.
                this.RaisePropertyChanged(() => this.IsUserLogin);
            }
        }

        /// <summary>
        /// 收藏用户统计
        /// </summary>
        private void GetCollectDataFromLog()
        {
            try
            {
                // Only the first matching behavior entry is used. With no entries, _collectTime
                // keeps its 1900-01-01 default.
                List<Log> logs = LoggerHelper.Read(LogType.Behavior, InfoBehavior.BI_COLLECTLOCALFONT);
                if (logs.Count > 0)
                {
                    // A time string that cannot be converted throws here. The empty catch then
                    // swallows it, leaving _collectTime unchanged.
                    _collectTime = Convert.ToDateTime(logs[0].Time);
                }
            }
            catch { }


        }
        private void SetCollectDataToLog()
        {
            // Writes one behavior record of the same type that GetCollectDataFromLog reads back.
            LoggerHelper.WriteBehavior(InfoBehavior.BI_COLLECTLOCALFONT, "本地字体解析", "","","");
        }
        #endregion
        /// <summary>
        /// 用户登录
        /// </summary>
        public RelayCommand Login { get; }

        /// <summary>
        /// 加载本地字体
        /// </summary>
        public static void LoadLocalFonts()
        {
            try
            {
                // Scanning happens only once while the shared list has entries. A later call
                // rescans only after the list becomes empty again, for example after an earlier
                // scan failed.
                if (FontPlusUser.GetInstance().LocalFontList.Count > 0) return;
                List<FileInfo> files = new List<FileInfo>();
                //添加本地字体
                string windowsFontPath = System.IO.Path.Combine(Environment.GetEnvironmentVariable("WINDIR"), "Fonts");
                // DirectoryInfo.GetFiles without a search option lists only the top level of the
                // folder, so font files in subfolders are not found.
                files.AddRange(GetFiles(windowsFontPath));


                //加载用户字体目录中的字体
                string userFontsPath = ValnoNix.GetUserFontPath();
                if (!String.IsNullOrEmpty(userFontsPath))
                {
                    //存在这个目录
                    files.AddRange(GetFiles(userFontsPath));
                }

                // Files are sorted newest first by creation time. GetFonts relies on this order
                // when it picks which duplicate to keep.
                GetFonts(files.OrderByDescending(f => f.CreationTime).ToList());

            }
            catch (Exception ex)
            {
                // An exception here, such as a missing font folder, is logged, and nothing is
                // stored. The shared list stays as it was and the next call tries again.
                LoggerHelper.WriteError(ex.ToString(), "加载本地字体错误", "本地字库");
            }


        }

        /// <summary>
        /// 过滤所有信息错误，不是字体类型的文件
        /// </summary>
        /// <param name="files"></param>
        private static void GetFonts(List<FileInfo> files)
        {

            List<LanvaVex> model = new List<LanvaVex>();
            string txtError = "";
            foreach (var file in files)
            {
                string txtFileAttributes = "";
                // Files that disappeared between listing and parsing are skipped silently.
                if (file.Exists == false) continue;
                try
                {
                    try
                    {
                        txtFileAttributes = file.Attributes.ToString();
                        if (file.Attributes == FileAttributes.Hidden)
                        { continue; }
                    }
                    catch (Exception er)
                    {
                        txtFileAttributes = er.ToString();
                    }
                    //过滤文件格式
                    if (!file.Extension.Equals(".ttf")
                            && !file.Extension.Equals(".otf")
                            && !file.Extension.Equals(".TTF")
                            && !file.Extension.Equals(".OTF")
                            && !file.Extension.Equals(".TTC")
                            && !file.Extension.Equals(".ttc")) { continue; }

                    // A parse failure throws into the outer catch below. Only that file is
                    // dropped, and the loop goes on with the next one.
                    TTFParser ttf = new TTFParser();
                    ttf.Parse(file);
                    // A font is kept only when its localized name, PostScript name and English
                    // name are all non-blank. Files missing any of these are dropped.
                    if (ttf != null
                        && !String.IsNullOrWhiteSpace(ttf.FontName)
                        && !String.IsNullOrWhiteSpace(ttf.PostscriptName)
                        && !String.IsNullOrWhiteSpace(ttf.FontNameEng))
                    {
                        // The display name joins the family and subfamily, then removes every
                        // "Regular". For example, "Arial" + " " + "Regular" becomes "Arial", while
                        // "Arial Bold" stays as it is.
                        LanvaVex fn = new LanvaVex()
                        {
                            FontName = ttf.FontName,
                            FontSystemName = JustFontFamily(ttf, file),
                            TTF = ttf,
                            FontDisplayName = (ttf.FamilyName + " " + ttf.SubFamilyName).Replace("Regular", "").Trim(),
                            FontPsName = ttf.PostscriptName,
                            FontMD5OfFile = ttf.MD5OfFile,
                            IsExisted = true
                        };

                        model.Add(fn);
                    }
                    else
                        Console.WriteLine(ttf.FontNameEng);


                }
                catch (Exception ex)
                {
                    // Only the first failure is recorded. If three files fail, one warning is
                    // logged, naming the first file and whether it still exists on disk.
                    if (String.IsNullOrEmpty(txtError))
                    {
                        txtError = ex.ToString() + file.FullName + "  文件存在：" + File.Exists(file.FullName).ToString();
                    }

                }
            }
            if (!string.IsNullOrEmpty(txtError))
            {
                LoggerHelper.WriteError(txtError, "本地字体解析错误", "本地字库", ErrorLevel.Warning);
            }


            // ToLookup keeps the entries for each PostScript name in source order, so First()
            // keeps the newest file. The LINQ OrderBy is stable, so fonts of the same language
            // type stay newest first.
            model = model.Select(f => f).ToLookup(f => f.FontPsName).Select(l => l.First()).OrderBy(t => t.TTF.FontLanguageType).ToList();
            // Replacing the shared list here is what lets AddLocalFonts and the early return in
            // LoadLocalFonts see the result.
            FontPlusUser.GetInstance().LocalFontList = model;

        }

        /// <summary>
        /// 获取该路径下所有的字体文件
        /// </summary>
        /// <param name="dirPath">字体目录路径</param>
        /// <returns></returns>
        public static List<FileInfo> GetFiles(string dirPath)
        {
            DirectoryInfo dir = new DirectoryInfo(dirPath);
            // DirectoryInfo.GetFiles throws if the folder does not exist. The caller's try block
            // catches this.
            return dir.GetFiles().ToList();

        }

        /// <summary>
        /// 在另一个线程添加本地字体
        /// </summary>
        public void AddLocalFonts()
        {

            try
            {
                lock (new object())
                {
                    // This loads on demand, so the first AddLocalFont message can come before any
                    // explicit LoadLocalFonts call.
                    if (FontPlusUser.GetInstance().LocalFontList.Count == 0)
                    {
                        //如果没有加载，则加载
                        LoadLocalFonts();
                    }

                    // Nothing happens once FontList has as many entries as the shared list.
                    // Repeated messages therefore page through the list and then stop.
                    if (FontList.Count < FontPlusUser.GetInstance().LocalFontList.Count)
                    {
                        //每次最多添加100个
                        int startIndex = FontList.Count;
                        // The batch is the smaller of 100 and the number of entries still missing.
                        // With 250 shared and 200 shown, it adds 50. With 250 shared and none
                        // shown, it adds 100.
                        int getCount = FontPlusUser.GetInstance().LocalFontList.Count - FontList.Count > 100 ? 100 : FontPlusUser.GetInstance().LocalFontList.Count - FontList.Count;

                        string txtError = "";
                        // The batch starts at FontList.Count, so FontList index i is filled from
                        // shared index i, as long as every earlier copy succeeded.
                        for (int i = startIndex; i < startIndex + getCount; i++)
                        {
                            try
                            {
                                LanvaVex source = FontPlusUser.GetInstance().LocalFontList[i];
                                LanvaVex dest = new LanvaVex();
                                // The bound list gets a new LanvaVex filled by CopyLocalFont, not
                                // the shared entry object itself.
                                dest.CopyLocalFont(source);
                                FontList.Add(dest);
                            }
                            catch (Exception ex)
                            {
                                // As in GetFonts, only the first failed copy in a batch is logged,
                                // as a warning with the font's file path.
                                if (String.IsNullOrEmpty(txtError))
                                {
                                    txtError = ex.ToString() + FontPlusUser.GetInstance().LocalFontList[i].TTF.FilePath + "  文件存在：" + File.Exists(FontPlusUser.GetInstance().LocalFontList[i].TTF.FilePath).ToString();
                                }

                            }

                        }
                        if (!string.IsNullOrEmpty(txtError))
                        {
                            LoggerHelper.WriteError(txtError, "添加本地字体错误", "本地字库", ErrorLevel.Warning);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // This catches failures outside a single copy, such as an error raised from
                // LoadLocalFonts.
                LoggerHelper.WriteError(ex.ToString(), "添加本地字体错误", "本地字库");

            }


        }
        /// <summary>
        /// 通过文件获取字体的Family
        /// </summary>
        /// <param name="ttf"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public static String JustFontFamily(TTFParser ttf, FileInfo file)
        {
            // Passes the file's full path to the string overload, which handles the existence
            // check and the fallbacks.
            return JustFontFamily(ttf, file.FullName);
        }
        /// <summary>
        /// 通过系统字体，获取字体的Family
        /// </summary>
        /// <param name="ttf">字体解析结果</param>
        /// <returns></returns>
        public static String GetFontFamilyFromUnInstall(TTFParser ttf)
        {
            //FamilyName加空格+SubfamilyName
            FontFamily ff = new FontFamily(ttf.FamilyName + " " + ttf.SubFamilyName);
            // The family is built from "FamilyName SubFamilyName", for example "Arial Bold", and
            // Source returns that same string.
            return ff.Source;
        }
        /// <summary>
        /// 通过文件路径，获取字体的Family
        /// </summary>
        /// <param name="ttf"></param>
        /// <param name="filefullPath"></param>
        /// <returns></returns>
        public static String JustFontFamily(TTFParser ttf, String filefullPath)
        {
            // 如果是 Source Han Sans CN-Regular.otf 由 Adobe 代表思源黑体、思源宋体直接返回微软雅黑
            if (ttf.FontNameEng.Contains("Source Han") && ttf.FontVersionEng.Contains("1.0"))
            {
                // The version check is a plain substring test, so "Version 1.004" also matches and
                // is mapped to Microsoft YaHei.
                return "Microsoft YaHei";
            }
            // These two PostScript names also get the Microsoft YaHei family instead of their own.
            if (ttf.PostscriptNameEng == "QiSi_BGTJDD" || ttf.PostscriptNameEng == "HYRuiYiSongW")
            {
                return "Microsoft YaHei";
            }
            if (File.Exists(filefullPath))
            {
                // WPF reads the family names from the file itself. The first family's Source is
                // used, which for a file path includes its location.
                List<System.Windows.Media.FontFamily> ffList = Fonts.GetFontFamilies(filefullPath).ToList();
                // If WPF finds no family, the name falls back to the "folder#Family Subfamily"
                // form built from the parsed names.
                if (ffList.Count > 0)
                    return ffList[0].Source;
                else
                    return Path.GetDirectoryName(filefullPath) + "#" + ttf.FamilyName + " " + ttf.SubFamilyName;
            }
            else
                return "Microsoft YaHei";
        }

        /// <summary>
        /// 安装字体
        /// </summary>
        /// <param name="systemPath">系统字体路径</param>
        /// <returns></returns>
        public static int FontInstall(String systemPath)
        {
            try
            {
                // This returns 0 when a new font is added, 1 when its PostScript name is already
                // in the list, and -1 when it has no name or any step throws.
                TTFParser ttf = new TTFParser();
                ttf.Parse(new FileInfo(systemPath));
                if (ttf != null)
                {
                    // Unlike GetFonts, only the localized name is required here. A blank
                    // PostScript name still gets an entry, and it takes part in the duplicate
                    // check as it is.
                    if (!String.IsNullOrWhiteSpace(ttf.FontName))
                    {

                        LanvaVex founder = new LanvaVex()
                        {
                            CurrentFontType = FontType.LocalFont,
                            FontName = ttf.FontName,
                            FontSystemName = JustFontFamily(ttf, systemPath),
                            TTF = ttf,
                            FontPsName = ttf.PostscriptName,
                            IsShowButtonOfDeleteFontFromFontTag = false,
                            IsExisted = true
                        };
                        //把系统字体转化为private字体
                        FontReplacer.UnActiveFont(System.IO.Path.Combine(LocalTemp.GetFontPath(), System.IO.Path.GetFileName(systemPath)));

                        //查找是否已经加载了相应的字体
                        var index = FontPlusUser.GetInstance().LocalFontList.FindIndex(f => f.FontPsName == founder.FontPsName);
                        if (index < 0)
                        {
                            // Inserting at index 0 puts the newly installed font ahead of all
                            // scanned fonts in the shared list.
                            FontPlusUser.GetInstance().LocalFontList.Insert(0, founder);

                            return 0;
                        }
                        else
                        {
                            return 1;
                        }
                    }
                }
                return -1;
            }
            catch (Exception ex)
            {
                // The error message includes the path so the failing file can be found. The caller
                // receives -1, the same as for a font with no name.
                LoggerHelper.WriteError("本地字体添加失败" + systemPath + " " + ex.ToString(), "字体安装错误", "字体安装");
                return -1;
            }

        }
    }
}
