/*
 * Keeps the "my fonts" tag list for the view: a built-in recently used tag at the front, a
 * built-in local-font tag at the end, and the user's own tags between them, each holding a
 * FontList of LanvaVex samples. The constructor and Messenger messages start most of the work.
 * Most handlers queue a pool work item that installs a DispatcherSynchronizationContext for the
 * application dispatcher on that pool thread and then posts its body, so changes to FontTagList
 * and to tag font lists run on the UI thread. Fonts coming from FontTagService pass through
 * ConvertToLocalFont, so any found in the user's local font list are shown as local copies. After
 * tag contents or checks change, SetDetailListVisibility recomputes which tags show and raises
 * OnSetTagVisibility and OnRefreshDataArea. At startup Init builds the two built-in tags; when a
 * token exists, the wait set up in AddRecentlyFont then triggers the user tag and recently used
 * loads.
 */
using EvriVio.Client;
using EvriVio.Client.Controls;
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.Client.Themes;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.View;
using EvriVio.Client.View.FontTag;
using EvriVio.FontLogic.Utils;
using EvriVio.GeneralTools.StaticMethod;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Threading;

namespace EvriVio.Client.ViewModel.FontTag
{
    /// <summary>
    /// 每个标签详细样章信息
    /// </summary>
    public class MyFontViewModel: ViewModelBase
    {
        #region field
        /// <summary>
        /// Starting sample size; ResetFontTag puts the same 20 back.
        /// </summary>
        private double _currentFongSizeValue = 20.0;
        /// <summary>
        /// Sample text typed by the user; when blank, local fonts show their own display name (see
        /// DispalayLocalFont).
        /// </summary>
        private string _currentFontWord = "";
        private bool _tagEmpty = false;
        /// <summary>
        /// Signalled by AddRecentlyFont; the wait registered on it runs WaitThreadOver, which loads
        /// the user tags and the recently used fonts.
        /// </summary>
        private AutoResetEvent ev = new AutoResetEvent(false);
        /// <summary>
        /// Registration returned for the wait on ev; WaitThreadOver unregisters it after the first
        /// signal because the wait was registered to repeat.
        /// </summary>
        private RegisteredWaitHandle _handle = null;
        /// <summary>
        /// Stays true until RefreshLocalFont finds the local tag already filled; while it is true,
        /// each ResetFontTag calls RefreshLocalFont again.
        /// </summary>
        private bool _localDataEmpty = true;
        /// <summary>
        /// Starts true, so loading is shown until Init finds no token or until FontTagChanging's
        /// delayed font load finishes.
        /// </summary>
        private bool _isLoadingData = true;
        #endregion

        #region 属性
        /// <summary>
        /// Fonts the view currently shows; DisplayAreaChanging restyles these in place and
        /// ViewChanged compares a new list against them.
        /// </summary>
        public List<LanvaVex> ViewTempFontList { get; set; } = new List<LanvaVex>();

        /// <summary>
        /// Order kept by the code: the recently used tag at index 0 and the local-font tag last,
        /// with user tags inserted between them by AddSelfTag and FontTagCreate.
        /// </summary>
        public ObservableCollection<SelfFontTag> FontTagList { get; } = new ObservableCollection<SelfFontTag>();

        /// <summary>
        /// Copied into each shown font's FontWidth by DisplayAreaChanging.
        /// </summary>
        public double CurrentFontWidth { get; set; } = 310;
        #endregion

        #region 事件
        /// <summary>
        /// Callbacks the view sets; each is invoked with ?. so an unset one is skipped. AddToList
        /// fires once Init has built the built-in tags.
        /// </summary>
        public Action AddToList = null;

        public Action OnRefreshDataArea = null;

        /// <summary>
        /// Receives a tag right after FontTagCreate inserts it.
        /// </summary>
        public Action<SelfFontTag> OnFontTagAdd = null;

        public Action OnSetTagVisibility = null;

        public Action OnUserLogout = null;

        /// <summary>
        /// Raised after FontTagChanging has replaced the user tags and before their fonts load.
        /// </summary>
        public Action OnRefreshList = null;

        public Action OnFontTagReset = null;
        #endregion

        #region 构造 && service

        /// <summary>
        /// Wires the commands and Messenger handlers, then starts Init on a task. MvvmLight calls
        /// handlers on the thread that sends the message, so most handlers move their work to the
        /// UI thread themselves.
        /// </summary>
        public MyFontViewModel()
        {
            // The false argument is MvvmLight's keepTargetAlive, so the commands hold their target
            // methods through weak references.
            CreateTag = new RelayCommand(CreateFontTag, false);
            Reset = new RelayCommand(ResetFontTag, false);
            //每次进入我的字体刷新界面
            Messenger.Default.Register<object>(this, MessageToken.FontTagChange, (sender) => FontTagChanging());
            Messenger.Default.Register<object>(this, MessageToken.FontTagCreate, (sender) => FontTagCreate(sender));
            // FontCollectChange reloads every tag flagged HasNew.
            Messenger.Default.Register<int>(this,MessageToken.ChangeFontCollected, (fontId) => FontCollectChange(fontId));
            Messenger.Default.Register<object>(this, MessageToken.UserLogin, (sender) => RefreshRecentlyFont());
            // Logout only drops this instance's Messenger registrations; the tag list is left as
            // it is.
            Messenger.Default.Register<object>(this, MessageToken.UserLogout, (sender) => Dispose());
            Messenger.Default.Register<string>(this, MessageToken.FontInstall, (systemPath) => FontInstall(systemPath));
            Messenger.Default.Register<LanvaVex>(this, MessageToken.FontUsed, (font) => FontUsed(font));
            // Goes through a task and a pool work item so that ResetFontTag runs on the UI thread,
            // whatever thread sends the message.
            Messenger.Default.Register<object>(this, MessageToken.MyFontDefault, (sender) => {
                Task.Factory.StartNew(() => {
                    WaitCallback wait = new WaitCallback((domlList) => {
                        System.Threading.SynchronizationContext.SetSynchronizationContext(new
                          DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                        SynchronizationContext.Current.Post(pl =>
                        {//UI线程要做的事情,这是一个在UI线程上调用的方法 
                            ResetFontTag();
                        }, null);

                    });
                    ThreadPool.UnsafeQueueUserWorkItem(wait, null);
                });   
            });
            Messenger.Default.Register<object>(this, MessageToken.SystemFontChanged, (sender) => SystemFontChanging());
            // Started on a task so the constructor returns before loading begins.
            Task.Factory.StartNew(()=> {
                Init();
            });
        }
        #endregion

        #region 绑定方法
        public RelayCommand CreateTag { get; }

        public RelayCommand Reset { get; }
        #endregion

        #region 绑定属性
        /// <summary>
        /// 标签列表是否为空
        /// </summary>
        public bool TagEmpty
        {
            get
            {
                return _tagEmpty;
            }
            set
            {
                _tagEmpty = value;
                RaisePropertyChanged(() => TagEmpty);
            }
        }

        /// <summary>
        /// 设置当前字体大小
        /// </summary>
        public double CurrentFontSizeValue
        {
            get
            {
                return _currentFongSizeValue;
            }
            set
            {
                _currentFongSizeValue = value;
                RaisePropertyChanged(() => CurrentFontSizeValue);
            }
        }

        /// <summary>
        /// 设置当前字体文字
        /// </summary>
        public string CurrentFontWord
        {
            get
            {
                return _currentFontWord;
            }
            set
            {
                _currentFontWord = value;
                RaisePropertyChanged(() => CurrentFontWord);
            }
        }

        public bool IsLoadingData
        {
            get
            {
                return _isLoadingData;
            }
            set
            {
                _isLoadingData = value;
                RaisePropertyChanged(() => IsLoadingData);
            }
        }
        #endregion

        #region 自定义方法
        /// <summary>
        /// Callback for the wait on ev. Its second parameter is the timed-out flag, so the body
        /// runs only when ev was signalled and not on the 10 s timeouts. It unregisters first
        /// because the wait repeats, then reloads the user tags and the recently used fonts.
        /// </summary>
        private void WaitThreadOver(object state, bool isover)
        {
            if (!isover)
            {
                if (_handle != null) _handle.Unregister(null);
                FontTagChanging();
                RefreshRecentlyFont();
                MemoryGC.ClearMemory();
            }
        }

        /// <summary>
        /// Builds the two built-in tags on the UI thread, or only asks the view to refresh if tags
        /// already exist. The pool thread installs a DispatcherSynchronizationContext so that
        /// SynchronizationContext.Current.Post runs the body on the application dispatcher.
        /// </summary>
        public void Init()
        {
            WaitCallback wait = new WaitCallback((domlList) => {
                try
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new
                    DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    IsLoadingData = true;
                    SynchronizationContext.Current.Post(pl =>
                    {//UI线程要做的事情,这是一个在UI线程上调用的方法 
                        if (FontTagList.Count > 0)
                        {
                            OnRefreshDataArea?.Invoke();
                        }
                        else
                        {
                            // Local fonts must be loaded before AddLocalFont, whose task pages
                            // through FontPlusUser's LocalFontList.
                            LocalFontViewModel.LoadLocalFonts();
                            AddLocalFont();
                            // AddRecentlyFont inserts at index 0, so after these two calls the
                            // list is [recently used, local].
                            AddRecentlyFont();
                            AddToList?.Invoke();
                            SetDetailListVisibility();
                            MemoryGC.ClearMemory();
                            // Without a token no user-tag load follows, so loading is ended here;
                            // with a token, FontTagChanging clears the flag later.
                            if (string.IsNullOrEmpty(FontPlusUser.GetInstance().Token)) IsLoadingData = false;
                        }
                    }, null);

                }
                catch (Exception e)
                {
                    LoggerHelper.WriteError(e.ToString(), "加载标签字体错误", "我的标签", ErrorLevel.Information, FontPlusUser.GetInstance().Token, "");
                }
            });
            ThreadPool.UnsafeQueueUserWorkItem(wait, null);
        }

        /// <summary>
        /// 转换为本地字体(适应我的字体栏目)
        /// </summary>
        /// <param name="font"></param>
        /// <returns></returns>
        public static LanvaVex ConvertToLocalFont(LanvaVex font)
        {          
            // Without a FontPsName there is nothing to match on, so the input is returned as is.
            if (string.IsNullOrEmpty(font.FontPsName)) return font;
            LanvaVex russFont = FontPlusUser.GetInstance().LocalFontList.Find(f => f.FontPsName == font.FontPsName);
            if (russFont != null)
            {
                if (font.FontId > 0) russFont.FontId = font.FontId;
                // A copy is returned so tag lists do not hold the LocalFontList entry itself.
                LanvaVex temp = new LanvaVex();
                temp.CopyLocalFont(russFont);
              
                return temp;
            }
            else
            {
                if (string.IsNullOrEmpty(font.FontImage))
                {
                    font.CurrentFontType = FontType.LocalFont;
                    font.FontSystemName = "Microsoft YaHei";
                    font.FontDisplayText = font.FontName;
                    font.FontDisplayName = font.FontName;
                    font.CurrentTheme = FontPlusUser.GetInstance().CurrentTheme;
                    font.IsExisted = false;
                }
                return font;
            }
        }


        /// <summary>
        /// 常用字体添加或删除
        /// </summary>
        /// <param name="fontid"></param>
        private void FontCollectChange(int fontid)
        {
            for (int i = 0; i < FontTagList.Count; i++)
            {
                if (FontTagList[i].HasNew)
                {
                    // Copied to a local because the for-loop variable i is shared by all closures;
                    // the queued lambda must keep this tag, not the index's final value.
                    SelfFontTag tag = FontTagList[i];
                    // Blocks the sender's thread for 500 ms per flagged tag before queuing that
                    // tag's reload; with three flagged tags the sender waits 1.5 s.
                    Thread.Sleep(500);
                    WaitCallback wait = new WaitCallback((domlList) => {
                        System.Threading.SynchronizationContext.SetSynchronizationContext(new
                      DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                        SynchronizationContext.Current.Post(pl =>
                        {//UI线程要做的事情,这是一个在UI线程上调用的方法 

                            tag.FontList.Clear();
                            GetFontTagDetail(tag);
                        }, null);
                    });
                    ThreadPool.UnsafeQueueUserWorkItem(wait, null);
                }
            }

            // Queued after the reloads, so this pass may run before their posted font additions;
            // GetFontTagDetail recomputes visibility again as each one finishes.
            WaitCallback w = new WaitCallback((domlList) =>
            {
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl =>
                {//UI线程要做的事情,这是一个在UI线程上调用的方法 
                    SetDetailListVisibility();
                }, null);

            });
            ThreadPool.UnsafeQueueUserWorkItem(w, null);
        }

        
        /// <summary>
        /// 字体标签创建
        /// </summary>
        /// <param name="obj"></param>
        private void FontTagCreate(object obj)
        {
            WaitCallback wait = new WaitCallback((domlList) => {
                System.Threading.SynchronizationContext.SetSynchronizationContext(new
                DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl =>
                {//UI线程要做的事情,这是一个在UI线程上调用的方法                     
                    try
                    {
                        SelfFontTag tag = obj as SelfFontTag;
                        tag.OnTagChecked += new Action(SetDetailListVisibility);
                        FontTagList.Insert(1, tag);
                        OnFontTagAdd?.Invoke(tag);
                        // Only tags flagged HasNew fetch their fonts now; the service call then
                        // runs on the UI thread, inside this posted body.
                        if (tag.HasNew) GetFontTagDetail(tag); //是否添加常用字体
                    }
                    catch (Exception ex)
                    {
                        LoggerHelper.WriteError(ex.ToString(), "标签创建出错", "我的字库", ErrorLevel.Information, FontPlusUser.GetInstance().Token, "");
                    }
                }, null);

            });
            ThreadPool.UnsafeQueueUserWorkItem(wait, null);
        }

        /// <summary>
        /// 获取标签内字体
        /// </summary>
        /// <param name="fonttag"></param>
        private void GetFontTagDetail(SelfFontTag fonttag)
        {
            try
            {
                if (fonttag.FontList.Count > 0) return;
                if (string.IsNullOrEmpty(FontPlusUser.GetInstance().Token)) return;
                List<LanvaVex> list = FontTagService.GetFontTagDetail(fonttag.FontTagId, "");
                WaitCallback wait = new WaitCallback((domlList) => {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new
                    DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post(pl =>
                    {//UI线程要做的事情,这是一个在UI线程上调用的方法 
                        try
                        {
                            for (int i = 0; i < list.Count; i++)
                            {
                                LanvaVex font = ConvertToLocalFont(list[i]);               
                                fonttag.FontList.Add(font);
                            }
                            fonttag.HasNew = false;
                            MemoryGC.ClearMemory();
                            SetDetailListVisibility();
                        }
                        catch (Exception ex)
                        {
                            LoggerHelper.WriteError(ex.ToString(), "获取标签字体失败", "我的字库", ErrorLevel.Information, FontPlusUser.GetInstance().Token, fonttag.FontTagId);
                        }
                    }, null);
                });
                ThreadPool.UnsafeQueueUserWorkItem(wait, null);
            }
            catch (Exception ex)
            {
                // Covers only the service call and the queuing; failures inside the posted body
                // are logged by the inner catch.
                LoggerHelper.WriteError(ex.ToString(), "加载标签字体错误", "我的标签", ErrorLevel.Information, FontPlusUser.GetInstance().Token, fonttag.FontTagId);
            }
        }

        /// <summary>
        /// 获取我创建的标签内容
        /// </summary>
        private void LoadSelfTagData()
        {
            for (int i = 0; i < FontTagList.Count; i++)
            {
                Thread.Sleep(100);
                SelfFontTag tag = FontTagList[i];
                if (!string.IsNullOrEmpty(tag.FontTagId) && tag.FontIdList.Count>0)
                {
                    GetFontTagDetail(tag);
                }
            }
        }

        /// <summary>
        /// 字体路径改变修改
        /// </summary>
        private void SystemFontChanging()
        {
            Task.Factory.StartNew(() => {
                try
                {
                    WaitCallback wait = new WaitCallback((domlList) =>
                    {
                        System.Threading.SynchronizationContext.SetSynchronizationContext(new
                        DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                        #region 本地字库
                        // Walks backwards so RemoveAt does not shift entries not yet checked;
                        // entries with no TTF are kept.
                        for (int i = FontPlusUser.GetInstance().LocalFontList.Count - 1; i >= 0; i--)
                        {
                            if (FontPlusUser.GetInstance().LocalFontList[i].TTF != null && !File.Exists(FontPlusUser.GetInstance().LocalFontList[i].TTF.FilePath))
                            {
                                FontPlusUser.GetInstance().LocalFontList[i].FontSystemName = "Microsoft YaHei";
                                FontPlusUser.GetInstance().LocalFontList.RemoveAt(i);
                            }
                        }
                        #endregion
                        SynchronizationContext.Current.Post(pl =>
                        {//UI线程要做的事情,这是一个在UI线程上调用的方法 
                            foreach (SelfFontTag tag in FontTagList)
                            {
                                if (tag.FontList.Count > 0)
                                {
                                    for (int i = tag.FontList.Count -1; i >= 0 ;i--)
                                    {
                                        if (tag.FontList[i].CurrentFontType == FontType.LocalFont
                                            &&  tag.FontList[i].TTF != null && !File.Exists(tag.FontList[i].TTF.FilePath))
                                        {
                                            tag.FontList[i].FontSystemName = "Microsoft YaHei";
                                        }
                                    }
                                }
                            }
                        }, null);

                    });
                    // Unlike the UnsafeQueueUserWorkItem calls elsewhere, QueueUserWorkItem flows
                    // the caller's execution context to the work item.
                    ThreadPool.QueueUserWorkItem(wait, null);
                }
                catch (Exception ex)
                {
                    LoggerHelper.WriteError(ex.ToString(), "本地字体样章出错", "我的字库", ErrorLevel.Information, FontPlusUser.GetInstance().Token, "");
                }
            });
        }

        /// <summary>
        /// 设置标签排序
        /// </summary>
        public void SetFontTagSort()
        {
            string tag_ids = "";
            for (int i = 0; i < FontTagList.Count; i++)
            {
                if (!string.IsNullOrEmpty(FontTagList[i].FontTagId))
                {
                    tag_ids += FontTagList[i].FontTagId + ",";
                }
            }
            Task.Factory.StartNew(() => {
                try
                {
                    FontTagService.SetFontTagSort(tag_ids.Trim(','));
                }
                catch { }
            });
        }

        /// <summary>
        /// 字体标签改变修改
        /// </summary>
        public void SetDetailListVisibility()
        {
            List<SelfFontTag> checkedlist = FontTagList.Where(t => t.IsChecked == true).ToList();
            if (checkedlist != null && checkedlist.Count > 0)
            {
                foreach (SelfFontTag tag in FontTagList)
                {
                    if (tag.FontList.Count == 0) tag.IsShow = false;
                    else tag.IsShow = tag.IsChecked;
                }
            }
            else
            {
                foreach (SelfFontTag tag in FontTagList)
                {
                    if (tag.FontList.Count == 0) tag.IsShow = false;
                    else tag.IsShow = true;
                }
            }
            List<string> showTags = FontTagList.Where(t2 => t2.IsShow == true).Select(t2 => t2.FontTagName).ToList();
            if (showTags.Count > 0) TagEmpty = false; else TagEmpty = true;
            OnSetTagVisibility?.Invoke();
            OnRefreshDataArea?.Invoke();
        }

        /// <summary>
        /// 字体安装成功
        /// </summary>
        /// <param name="systemPath"></param>
        private void FontInstall(string systemPath)
        {
            int index = LocalFontViewModel.FontInstall(systemPath);
            if (index < 0) return;

            // Found by the display name AddLocalFont gives the tag; First throws if that tag is
            // missing, and this happens outside the try below.
            var local = FontTagList.First(f => f.FontTagName == "本地字体");
            WaitCallback wait = new WaitCallback((domlList) => {
                System.Threading.SynchronizationContext.SetSynchronizationContext(new
              DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl =>
                {//UI线程要做的事情,这是一个在UI线程上调用的方法                     
                    try
                    {
                        LanvaVex russFont = FontPlusUser.GetInstance().LocalFontList[index];
                        LanvaVex font = new LanvaVex();
                        font.CopyLocalFont(russFont);
                        if (index == 0)
                        {
                            LanvaVex temp = local.FontList.FirstOrDefault(o => o.FontPsName == font.FontPsName);
                            if (temp == null)
                            {
                                local.FontList.Insert(0, font);
                                TransparentMessageBox.Show("字体安装成功", TransparentMessageBox.TranparentBoxType.Correct, 3000);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerHelper.WriteError(ex.ToString(), "字体安装显示错误", "我的字库", ErrorLevel.Information, FontPlusUser.GetInstance().Token, "");
                    }
                    // Sits after the try, so the view refreshes even when showing the font failed.
                    OnRefreshDataArea?.Invoke();
                }, null);
            });
            ThreadPool.QueueUserWorkItem(wait, null);
        }
        
        /// <summary>
        /// 翻页加载
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="fonttag"></param>
        /// <param name="list"></param>
        private void LoadNextPage(int start, int end, SelfFontTag fonttag, List<LanvaVex> list)
        {
            object locker = new object();
            lock (locker)
            {
                WaitCallback wait = new WaitCallback((domlList) => {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new
                  DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post(pl =>
                    {//UI线程要做的事情,这是一个在UI线程上调用的方法 
                        for (int j = start; j < end; j++)
                        {
                            LanvaVex russFont = list[j];
                            LanvaVex font = new LanvaVex();
                            font.CopyLocalFont(russFont);
                          
                            fonttag.FontList.Add(font);
                        }
                        SetDetailListVisibility();
                    }, null);
                });
                ThreadPool.QueueUserWorkItem(wait, null);
            }
        }

        /// <summary>
        /// 翻页加载
        /// </summary>
        public void LoadNextPage()
        {
            // First throws if no tag has IsDefault 9999, before the try, so the caller receives
            // that exception.
            SelfFontTag fonttag = FontTagList.First(f => f.IsDefault == "9999");
            // Paging stops once CurrentPage reaches TotalPage. Example: 45 fonts at 20 per
            // page give TotalPage 3, so pages 0, 1 and 2 are the only ones that can load.
            if (fonttag.CurrentPage < fonttag.TotalPage)
            {
                try
                {
                    if (fonttag.FontTempList.Count == 0) fonttag.FontTempList = FontPlusUser.GetInstance().LocalFontList;
                    int start = fonttag.CurrentPage * fonttag.PageCount;
                    int end = (fonttag.CurrentPage + 1) * fonttag.PageCount > fonttag.FontTempList.Count ? fonttag.FontTempList.Count : (fonttag.CurrentPage + 1) * fonttag.PageCount;
                    LoadNextPage(start, end, fonttag, fonttag.FontTempList);
                    fonttag.CurrentPage++;
                }
                catch (Exception ex)
                {
                    LoggerHelper.WriteError(ex.ToString(), "本地字体分页错误", "我的字库", ErrorLevel.Information, FontPlusUser.GetInstance().Token, "");
                }
            }
        }

        /// <summary>
        /// 刷新本地字库
        /// </summary>
        private void RefreshLocalFont()
        {
            try
            {
                if (FontTagList.Count == 0) return;
                if (FontPlusUser.GetInstance().LocalFontList.Count == 0) return;
                var local = FontTagList.First(f => f.IsDefault == "9999");
                if (local.FontList.Count == 0)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // TotalPage is computed after FontTempList is pointed at the user's local
                        // font list, so it reflects that list. Example: with 45 entries and
                        // PageCount 20, Ceiling(45/20) gives TotalPage 3.
                        local.FontTempList = FontPlusUser.GetInstance().LocalFontList;
                        local.TotalPage = Convert.ToInt32(Math.Ceiling((double)local.FontTempList.Count / local.PageCount));

                        // start uses the tag's current CurrentPage rather than 0; with CurrentPage
                        // 0 and PageCount 20, entries 0 to 19 are copied.
                        int start = local.CurrentPage * local.PageCount;
                        int end = (local.CurrentPage + 1) * local.PageCount > local.FontTempList.Count ? local.FontTempList.Count : (local.CurrentPage + 1) * local.PageCount;
                        LoadNextPage(start, end, local, local.FontTempList);

                        local.CurrentPage++;
                    });
                }
                else
                {
                    _localDataEmpty = false;
                }

            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "刷新本地字库出错", "我的字库", ErrorLevel.Information, FontPlusUser.GetInstance().Token, "");
            }
        }

        /// <summary>
        /// 添加本地字体
        /// </summary>
        private void AddLocalFont()
        {
            SelfFontTag local = new SelfFontTag();
            local.FontTagName = "本地字体";
            local.CanSetting = false;
            local.IsDefault = "9999";
            // Tags hook OnTagChecked to SetDetailListVisibility, so checking a tag refreshes which
            // tags show.
            local.OnTagChecked += new Action(SetDetailListVisibility);
            FontTagList.Add(local);
            Task.Factory.StartNew(() => {
                // The same ordering as in RefreshLocalFont applies here: the page total is taken
                // from the tag's FontTempList after it is set to the local font list.
                local.FontTempList = FontPlusUser.GetInstance().LocalFontList;
                local.TotalPage = Convert.ToInt32(Math.Ceiling((double)local.FontTempList.Count / local.PageCount));
                int start = local.CurrentPage * local.PageCount;
                int end = (local.CurrentPage + 1) * local.PageCount > local.FontTempList.Count ? local.FontTempList.Count : (local.CurrentPage + 1) * local.PageCount;
                LoadNextPage(start, end, local, local.FontTempList);
                local.CurrentPage++;
            });
        }


        /// <summary>
        /// 字体被使用（最近常用字体添加）
        /// </summary>
        /// <param name="font"></param>
        private void FontUsed(LanvaVex font)
        {
            WaitCallback wait = new WaitCallback((domlList) => {
                System.Threading.SynchronizationContext.SetSynchronizationContext(new
              DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl =>
                {//UI线程要做的事情,这是一个在UI线程上调用的方法                     
                    try
                    {
                        // Looked up before the null check; if the tag is missing, First throws and
                        // the catch below logs it.
                        SelfFontTag recentlyTag = FontTagList.First(f => f.FontTagName == "最近常用");
                        if (font == null) return;
                        LanvaVex fontuse = new LanvaVex();
                        fontuse.CopyLocalFont(font);
                        //修改FontList里重复字体
                        var toptemp = recentlyTag.FontList.ToList();
                        // An existing entry with the same FontPsName is taken out, so the font
                        // moves to the front instead of being added a second time.
                        int topindex = toptemp.FindIndex(f => f.FontPsName == fontuse.FontPsName);
                        if (topindex >= 0)
                        {
                            toptemp.RemoveAt(topindex);
                        }
                        toptemp.Insert(0, fontuse);
                        if (toptemp.Count > 10)
                        {
                            // Removes from the end down to index 10, leaving indexes 0 to 9.
                            for (int i = toptemp.Count - 1; i >= 10; i--)
                            {
                                toptemp.RemoveAt(i);
                            }
                        }
                        recentlyTag.FontList.Clear();
                        toptemp.ForEach(l => {
                            recentlyTag.FontList.Add(l);
                        });
                        OnRefreshDataArea?.Invoke();
                    }
                    catch (Exception ex)
                    {
                        LoggerHelper.WriteError(ex.ToString(), "字体使用出错", "我的字库", ErrorLevel.Information, FontPlusUser.GetInstance().Token, "");
                    }
                }, null);
            });
            ThreadPool.UnsafeQueueUserWorkItem(wait, null);
        }

        /// <summary>
        /// 添加最近常用字体
        /// </summary>
        private void AddRecentlyFont()
        {
            SelfFontTag fonttag = new SelfFontTag();
            fonttag.FontTagName = "最近常用";
            fonttag.CanSetting = false;
            fonttag.IsDefault = "998";
            fonttag.OnTagChecked += new Action(SetDetailListVisibility);
            FontTagList.Insert(0, fonttag);
            if (!string.IsNullOrEmpty(FontPlusUser.GetInstance().Token))
            {
                // The wait is registered before ev is set; an AutoResetEvent stays signalled until
                // a waiter takes it, so the signal reaches WaitThreadOver either way.
                _handle = ThreadPool.UnsafeRegisterWaitForSingleObject(ev, WaitThreadOver, null, 10000, false);
                Task.Factory.StartNew(() => {
                    ev.Set();
                });
            }
        }

        /// <summary>
        /// 刷新最近常用
        /// </summary>
        private void RefreshRecentlyFont()
        {
            Task.Factory.StartNew(() => {
                WaitCallback wait = new WaitCallback((domlList) =>
                {
                    // This lookup and the service call run on a pool thread, so their exceptions
                    // are caught here.
                    SelfFontTag fonttag;
                    List<LanvaVex> list;
                    try
                    {
                        fonttag = FontTagList.First(f => f.IsDefault == "998");

                        list = FontTagService.GetUserRecentlyFont(FontPlusUser.GetInstance().Token);
                    }
                    catch (Exception ex)
                    {
                        // A WebException ends the work item without a log entry; other failures
                        // are logged first.
                        if (!ex.GetType().Equals(typeof(WebException))) LoggerHelper.WriteError(ex.ToString(), "获取最近常用字体失败", "我的字库", ErrorLevel.Information, FontPlusUser.GetInstance().Token, "");
                        return;
                    }
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new
                  DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post(pl =>
                    {//UI线程要做的事情,这是一个在UI线程上调用的方法 
                        try
                        {
                            for (int i = 0; i < list.Count; i++)
                            {
                                LanvaVex font = ConvertToLocalFont(list[i]);                              
                                fonttag.FontList.Add(font);
                            }
                            SetDetailListVisibility();
                        }
                        catch (Exception ex)
                        {
                            if (!ex.GetType().Equals(typeof(WebException))) LoggerHelper.WriteError(ex.ToString(), "获取最近常用字体失败", "我的字库", ErrorLevel.Information, FontPlusUser.GetInstance().Token, "");
                        }
                    }, null);
                });
                ThreadPool.UnsafeQueueUserWorkItem(wait, null);
            });

        }

        /// <summary>
        /// 添加自定义字体标签
        /// </summary>
        private void AddSelfTag()
        {
            FontPlusUser.GetInstance().SelfFontTagList.ForEach(tag => {
                tag.OnTagChecked += new Action(SetDetailListVisibility);
                FontTagList.Insert(FontTagList.Count - 1, tag);
            });
        }

        /// <summary>
        /// 字库标签修改
        /// </summary>
        private void FontTagChanging()
        {
            WaitCallback wait = new WaitCallback((domlList) => {
                IsLoadingData = true;
                System.Threading.SynchronizationContext.SetSynchronizationContext(new
              DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl =>
                {//UI线程要做的事情,这是一个在UI线程上调用的方法 
                    try
                    {
                        // Runs backwards so that RemoveAt does not skip the entry that follows a
                        // removed one.
                        for (int i = FontTagList.Count - 1; i > 0; i--)
                        {
                            if (!string.IsNullOrEmpty(FontTagList[i].FontTagId)) FontTagList.RemoveAt(i);
                        }
                        AddSelfTag();
                        ////刷新一次标签
                        OnRefreshList?.Invoke();

                        //设置标签和标签内字体分开加载 线程分别加载  标签加载一次 ，标签内字体延迟1秒加载
                        Task.Factory.StartNew(()=> {
                            Thread.Sleep(1000);
                            LoadSelfTagData();
                            IsLoadingData = false;
                        });
                      
                    }
                    catch(Exception ex)
                    {
                        LoggerHelper.WriteError(ex.ToString(), "刷新标签列表出错", "我的字库", ErrorLevel.Information, FontPlusUser.GetInstance().Token, "");
                        IsLoadingData = false;
                    }                 
                }, null);
            });
            ThreadPool.UnsafeQueueUserWorkItem(wait, null);
        }

        /// <summary>
        /// 创建字体标签
        /// </summary>
        private void CreateFontTag()
        {
            if (!LoginJust()) return;
            FontTagEditWindow window = new FontTagEditWindow();
            window.ShowDialog();
        }

        /// <summary>
        /// 重置字体标签的状态
        /// </summary>
        private void ResetFontTag()
        {         
            CurrentFontSizeValue = 20;
            CurrentFontWord = "";
            try
            {
                // A lazy query: Count() and the foreach each run it again over the tags, which is
                // sound here because only IsChecked changes, not the collection.
                IEnumerable<SelfFontTag> datas2 = FontTagList.Where(d => d.IsChecked == true);
                if (datas2.Count() > 0)
                {
                    foreach (SelfFontTag fonttag in datas2)
                    {
                        fonttag.IsChecked = false;
                    }
                    SetDetailListVisibility();
                }
                
                //当本地字体列表有过改变刷新 本地列表
                if (_localDataEmpty)
                {
                    RefreshLocalFont();
                }
                OnFontTagReset?.Invoke();
            }
            catch(Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "数据重置错误", "我的字库", ErrorLevel.Information, FontPlusUser.GetInstance().Token, "");
            }
        }

        /// <summary>
        /// 标签删除
        /// </summary>
        /// <param name="fonttagId"></param>
        public void FontTagDelete(string fonttagId)
        {
            WaitCallback wait = new WaitCallback((domlList) => {
                System.Threading.SynchronizationContext.SetSynchronizationContext(new
               DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl =>
                {//UI线程要做的事情,这是一个在UI线程上调用的方法 
                    IEnumerable<SelfFontTag> datas2 = FontTagList.Where(f => f.FontTagId == fonttagId);
                    if (datas2.Count() > 0)
                    {
                        FontTagList.Remove(datas2.First());
                    }
                    SetDetailListVisibility();
                }, null);
            });
            ThreadPool.UnsafeQueueUserWorkItem(wait, null);
        }

        /// <summary>
        /// 显示本地字体方法
        /// </summary>
        /// <param name="font"></param>
        private void DispalayLocalFont(LanvaVex font)
        {
            if (string.IsNullOrWhiteSpace(CurrentFontWord))
            {
                font.FontDisplayText = font.FontDisplayName;
            }
            else
            {
                font.FontDisplayText = CurrentFontWord.Trim();
            }
            if (FontPlusUser.GetInstance().CurrentTheme == ThemeType.Dark)
            {
                font.FontColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
            }
            else
            {
                font.FontColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
            }
        }

        /// <summary>
        /// 字号或字间距改变
        /// </summary>
        public void DisplayAreaChanging()
        {
            WaitCallback wait = new WaitCallback((domlList) => {
                System.Threading.SynchronizationContext.SetSynchronizationContext(new
              DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl =>
                {//UI线程要做的事情,这是一个在UI线程上调用的方法 
                    try
                    {
                        if (ViewTempFontList.Count == 0) return;
                        List<LanvaVex> NoneLocalList = new List<LanvaVex>();
                        for (int i = 0; i < ViewTempFontList.Count; i++)
                        {
                            ViewTempFontList[i].FontSize = CurrentFontSizeValue;
                            ViewTempFontList[i].FontWidth = CurrentFontWidth;
                            if (ViewTempFontList[i].CurrentFontType == FontType.LocalFont)
                            {
                                DispalayLocalFont(ViewTempFontList[i]);
                            }
                            else
                            {
                                NoneLocalList.Add(ViewTempFontList[i]);
                                ViewTempFontList[i].LoadData();
                                // Only ThemeType.Default takes the day image; every other theme
                                // takes FontNightImage.
                                if (FontPlusUser.GetInstance().CurrentTheme == ThemeType.Default) ViewTempFontList[i].CurrentImage = ViewTempFontList[i].FontImage;
                                else ViewTempFontList[i].CurrentImage = ViewTempFontList[i].FontNightImage;
                            }
                        }
                        if (NoneLocalList.Count == 0) return;
                        if (!string.IsNullOrWhiteSpace(CurrentFontWord))
                        {
                            List<FontImage> ImageList = FontListViewModel.FontWordChanged(NoneLocalList, CurrentFontWord);
                      
                            // With one image per font, images are matched by position; otherwise
                            // they are matched by FontId. Example: 4 non-local fonts but 3 images
                            // means each image goes to every shown font with that FontId, and a
                            // font without a matching image keeps its current one.
                            if (ImageList.Count == NoneLocalList.Count)
                            {
                                for (int i = 0; i < ImageList.Count; i++)
                                {
                                    if (FontPlusUser.GetInstance().CurrentTheme == ThemeType.Default) NoneLocalList[i].CurrentImage = ImageList[i].Image;
                                    else NoneLocalList[i].CurrentImage = ImageList[i].NightImage;
                                }
                            }
                            else
                            {
                                ImageList.ForEach(o => {
                                    IEnumerable<LanvaVex> fonts = ViewTempFontList.Where(d => d.FontId == o.FontId);
                                    if(fonts.Count()>0)
                                    {
                                        foreach (LanvaVex font in fonts)
                                        {
                                            if (FontPlusUser.GetInstance().CurrentTheme == ThemeType.Default) font.CurrentImage = o.Image;
                                            else font.CurrentImage = o.NightImage;
                                        }
                                    }
                                });
                            }
                        }
                        MemoryGC.ClearMemory();
                    }
                    catch { }
                }, null);
            });
            ThreadPool.UnsafeQueueUserWorkItem(wait, null);
        }

        /// <summary>
        /// 判断临时保存的样章是否变化
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public bool ViewChanged(List<LanvaVex> list)
        {           
            if (list.Count == 0) return false;          
            else if (ViewTempFontList.Count != list.Count) return true;

            int count = ViewTempFontList.Count;
            if (ViewTempFontList[0].FontPsName == list[0].FontPsName && ViewTempFontList[count - 1].FontPsName == list[count - 1].FontPsName) return false;
            else return true;
        }

        /// <summary>
        /// 清除数据
        /// </summary>
        private void ClearAll()
        {
            WaitCallback wait = new WaitCallback((domlList) => {
                System.Threading.SynchronizationContext.SetSynchronizationContext(new
              DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl =>
                {//UI线程要做的事情,这是一个在UI线程上调用的方法 
                    FontTagList.Clear();
                }, null);
            });
            ThreadPool.UnsafeQueueUserWorkItem(wait, null);
        }

        /// <summary>
        /// 解绑
        /// </summary>
        private void Dispose()
        {
            Messenger.Default.Unregister(this);
            Messenger.Default.Unregister<object>(this);
            Messenger.Default.Unregister<int>(this);
            Messenger.Default.Unregister<string>(this);
            Messenger.Default.Unregister<LanvaVex>(this);
        }

        /// <summary>
        /// 退出本账户
        /// </summary>
        private void UserLogout()
        {  
            WaitCallback wait = new WaitCallback((domlList) => {
                System.Threading.SynchronizationContext.SetSynchronizationContext(new
               DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl =>
                {//UI线程要做的事情,这是一个在UI线程上调用的方法 
                    try
                    {
                        for (int i = FontTagList.Count - 2; i >= 0; i--)
                        {
                            if (!string.IsNullOrEmpty(FontTagList[i].FontTagId)) FontTagList.RemoveAt(i);
                            else if(FontTagList[i].IsDefault== "998")
                            {
                                FontTagList[i].FontList.Clear();
                            }
                        }
                        OnUserLogout?.Invoke();

                    }
                    catch (Exception ex)
                    {
                        LoggerHelper.WriteError(ex.ToString(), "刷新标签列表出错", "我的字库", ErrorLevel.Information, FontPlusUser.GetInstance().Token, "");
                    }
                }, null);
            });
            ThreadPool.UnsafeQueueUserWorkItem(wait, null);
        }

        /// <summary>
        /// 询问是否登录弹框
        /// </summary>
        /// <returns></returns>
        public bool LoginJust()
        {
            if (string.IsNullOrEmpty(FontPlusUser.GetInstance().Token))
            {
                LoginWindow window2 = new LoginWindow();
                window2.Owner = App.ActiveWindow;
                window2.ShowDialog();
                bool? result = window2.DialogResult;
                if (result == false)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
    }
}
