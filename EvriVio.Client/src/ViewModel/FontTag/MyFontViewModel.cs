/*
 * Builds and maintains the font-tag panel: an ordered list of tag entries, each holding the fonts
 * shown under it, kept in step with messenger events, the local font store, the font-tag service
 * and the cloud upload flow. Built-in entries are told apart by their IsDefault codes ("10000"
 * all, "9999" local, "9998" recently used). User tags carry a FontTagId and IsDefault "0" or "1".
 * Nearly every change is queued to the thread pool and then posted to the dispatcher, so
 * FontTagList and each tag's FontList are only edited on the UI thread. SetDetailListVisibility
 * runs after each edit to recompute which tags show and to call back into the view. A one-second
 * timer polls the upload state while a cloud upload is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using EvriVio.Client.Entity;
using System.Threading.Tasks;
using EvriVio.Client.Service;
using EvriVio.Client.UIInteraction;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using EvriVio.Client.Controls;
using System.Windows;
using GalaSoft.MvvmLight;
using System.Threading;
using System.Windows.Media;
using System.IO;
using EvriVio.Client.Themes;
using EvriVio.Client.View;
using EvriVio.Client.View.FontTag;
using EvriVio.FontLogic.Info;
using EvriVio.FontLogic.Utils;
using EvriVio.GeneralTools.StaticMethod;

namespace EvriVio.Client.ViewModel.FontTag
{
    public class MyFontViewModel : ViewModelBase
    {
        /// <summary>
        /// Fonts the view currently shows. Code outside this class fills it. DisplayAreaChanging
        /// restyles these fonts, and ViewChanged compares a new list against them.
        /// </summary>
        public List<LanvaVex> ViewTempFontList { get; set; } = new List<LanvaVex>();

        #region 变量

        /// <summary>
        /// Position matters in this list. Init adds the all entry first and the local entry second.
        /// AddRecentlyFont inserts the recently-used entry at index 1. AddSelfTag puts IsDefault
        /// "1" tags at index 2 and appends the rest. FontTagCreate inserts at index 4.
        /// </summary>
        public ObservableCollection<SelfFontTag> FontTagList { get; } = new ObservableCollection<SelfFontTag>();
        /// <summary>
        /// Sample font size. It starts at 20, and ResetAll sets it back to 20. DisplayAreaChanging
        /// copies it into every shown font.
        /// </summary>
        private double _currentFongSizeValue = 20;
        private string _currentFontWord = "";
        private bool _tagEmpty = false;

        /// <summary>
        /// Auto-reset event. Init sets it right after registering a thread-pool wait on it, so
        /// WaitThreadOver runs once the event is signalled.
        /// </summary>
        private AutoResetEvent ev = new AutoResetEvent(false);
        /// <summary>
        /// Registration returned by the thread-pool wait in Init. WaitThreadOver unregisters it
        /// once the signal arrives, so the tag rebuild runs only once.
        /// </summary>
        private RegisteredWaitHandle _handle = null;

        /// <summary>
        /// Starts true. RefreshLocalFont sets it false once the local tag already holds fonts.
        /// After that, ResetFontTag no longer tries to load the local page again.
        /// </summary>
        private bool _localDataEmpty = true;
        private bool _isLoadingData = true;
        private bool _canResetTag = false;
        /// <summary>
        /// Mirrors CloudSynchronizationConfig.HasUploadFlow. Any non-zero value means an upload is
        /// in progress, and 0 also stops the polling timer.
        /// </summary>
        private int _isUploadingFont = 0;
        /// <summary>
        /// Width pushed into every shown font by DisplayAreaChanging. It defaults to 264, and the
        /// view may overwrite it.
        /// </summary>
        public double CurrentFontWidth { get; set; } = 264;

        /// <summary>
        /// Polls the upload state once per second through ReadDataTimer_Tick. The
        /// OnUploadingFontForUI message starts it. A zero upload state or Dispose stops it.
        /// </summary>
        private DispatcherTimer _fontInfoTimer = new DispatcherTimer();

        /// <summary>
        /// View hooks. Each is checked for null before use, except OnFontTagAdd, which AddSelfTag
        /// and AddRecentlyFont call directly; if it is unset there, the surrounding catch or caller
        /// sees the exception.
        /// </summary>
        public Action AddToList = null;
        public Action<bool> OnRefreshDataArea = null;
        /// <summary>
        /// Receives the inserted tag and the index it was inserted at, so the view can mirror the
        /// insertion.
        /// </summary>
        public Action<SelfFontTag, int> OnFontTagAdd = null;
        public Action OnSetTagVisibility = null;
        public Action OnUserLogout = null;
        public Action OnRefreshOtherFontTag = null;
        public Action OnFontTagReset = null;
        public Action OnResetAll = null;
        #endregion

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public MyFontViewModel()
        {
            CreateTag = new RelayCommand(CreateFontTag);
            Reset = new RelayCommand(ResetFontTag);
            Upload = new RelayCommand(UploadFontToService);

            // Messenger subscriptions: each one forwards a message token to the matching private
            // handler. Dispose removes them all.
            Messenger.Default.Register<object>(this, MessageToken.FontTagChange, (sender) => { FontTagChanging(); });
            Messenger.Default.Register<object>(this, MessageToken.FontTagCreate, (sender) => { FontTagCreate(sender); });
            Messenger.Default.Register<int>(this, MessageToken.ChangeFontCollected, (fontId) => { FontCollectChange(fontId); });
            // Ends any upload display first. It then reloads every user tag, not only the ones
            // flagged HasNew, by passing refreshAll true.
            Messenger.Default.Register<object>(this, MessageToken.RefreshAllFontsOfFontTag, (sender) =>
            {
                IsUploadingFont = 0;
                _fontInfoTimer.Stop();
                FontCollectChange(-1, true);
            });
            Messenger.Default.Register<object>(this, MessageToken.UserLogin, (sender) => { AddRecentlyFont(); });
            // Logout only disposes this instance. The subscriptions and the timer stop, and the
            // tag list is left as it is.
            Messenger.Default.Register<object>(this, MessageToken.UserLogout, (sender) => { Dispose(); });
            Messenger.Default.Register<string>(this, MessageToken.FontInstall, (systemPath) => { FontInstall(systemPath); });
            Messenger.Default.Register<LanvaVex>(this, MessageToken.FontUsed, (font) => { FontUsed(font); });

            // Hops from a task to the thread pool and then to the dispatcher, so ResetAll always
            // runs on the UI thread whichever thread sent the message.
            Messenger.Default.Register<object>(this, MessageToken.MyFontDefault, (sender) =>
            {
                Task.Factory.StartNew(() =>
                {
                    WaitCallback callback = new WaitCallback(a =>
                    {
                        System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                        System.Threading.SynchronizationContext.Current.Post((pl) =>
                        {
                            ResetAll();
                        }, null);
                    });
                    ThreadPool.UnsafeQueueUserWorkItem(callback, null);
                });
            });
            Messenger.Default.Register<object>(this, MessageToken.SystemFontChanged, (sender) => { SystemFontChanging(); });
            // Stores the upload state and starts polling. The timer stops again when the state
            // drops to 0.
            Messenger.Default.Register<int>(this, MessageToken.OnUploadingFontForUI, (onuploading) =>
            {
                IsUploadingFont = onuploading;
                _fontInfoTimer.Start();
            });
            Messenger.Default.Register<object>(this, MessageToken.FontActivateRefresh, (sortMode) =>
            {
                DisplayAreaChanging();
            });
            
            // Init queues its own work, so the constructor returns before any tags exist.
            Task.Factory.StartNew(() => { Init(); });
            _fontInfoTimer.Tick += new EventHandler(ReadDataTimer_Tick);
            // The interval is set after the Tick handler is attached. The timer is only started
            // later by the OnUploadingFontForUI message.
            _fontInfoTimer.Interval = new TimeSpan(0, 0, 0, 1);
        }
        #endregion

        #region 命令

        /// <summary>
        /// 创建标签
        /// </summary>
        public RelayCommand CreateTag { get; }

        /// <summary>
        /// 重置
        /// </summary>
        public RelayCommand Reset { get; }

        /// <summary>
        /// 同步
        /// </summary>
        public RelayCommand Upload { get; }

        #endregion

        #region 绑定参数

        /// <summary>
        /// 标签列表为空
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
        /// 样章字号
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
        /// 当前显示文字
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

        /// <summary>
        /// 数据加载中
        /// </summary>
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

        /// <summary>
        /// 是否可以重置
        /// </summary>
        public bool CanResetTag
        {
            get
            {
                return _canResetTag;
            }
            set
            {
                _canResetTag = value;
                RaisePropertyChanged(() => CanResetTag);
            }
        }

        /// <summary>
        /// 上传开始状态标志
        /// </summary>
        public int IsUploadingFont
        {
            get
            {
                return _isUploadingFont;
            }
            set
            {
                _isUploadingFont = value;
                RaisePropertyChanged(() => IsUploadingFont);
                // Stops polling as soon as the upload state drops to 0. ReadDataTimer_Tick relies
                // on this when it writes the polled value.
                if (value == 0)
                    _fontInfoTimer.Stop();
            }
        }
        #endregion

        #region public functions

        /// <summary>
        /// 线程等待初始化超时，如10秒超时
        /// </summary>
        /// <param name="state"></param>
        /// <param name="isover"></param>
        private void WaitThreadOver(object state, bool isover)
        {
            // Callback for the wait registered in Init; the second argument is true on a timeout.
            // On a signal it unregisters the wait, if the handle has already been stored, and
            // rebuilds the user tags through FontTagChanging. On a timeout it does nothing and the
            // registration stays active.
            if (!isover)
            {
                if (_handle != null)
                {
                    _handle.Unregister(null);
                }
                FontTagChanging();
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            // Runs on a pool thread, then posts to the dispatcher. If tags already exist it only
            // asks the view to refresh. Otherwise it loads local fonts, creates the all and local
            // entries, starts paging local fonts in the background and, for a logged-in user, adds
            // the recently-used tag and starts the user-tag rebuild. Exceptions thrown before the
            // post are logged. Exceptions inside the posted work are not caught here.
            WaitCallback callback = new WaitCallback(a =>
            {
                try
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    // Set before the post, so the view shows loading while the dispatcher work
                    // waits its turn.
                    IsLoadingData = true;
                    System.Threading.SynchronizationContext.Current.Post((pl) =>
                    {
                        // A non-empty list means Init has already built the tags; rebuilding would
                        // add duplicate built-in entries.
                        if (this.FontTagList.Count > 0)
                        {
                            if (this.OnRefreshDataArea != null)
                                this.OnRefreshDataArea(true);
                        }
                        else
                        {
                            // Must run before the local tag is paged, because AddLocalFontData
                            // reads FontPlusUser's LocalFontList.
                            LocalFontViewModel.LoadLocalFonts();
                            // The all entry has an empty name, cannot be configured and uses code
                            // "10000". It stays at index 0.
                            SelfFontTag all = new SelfFontTag();
                            all.FontTagName = "";
                            all.CanSetting = false;
                            all.IsDefault = "10000";
                            this.FontTagList.Add(all);

                            // The local entry uses code "9999". SetDetailListVisibility may keep
                            // it visible while empty, and LoadNextPage, FontInstall and
                            // RefreshLocalFont find it by this code.
                            SelfFontTag local = new SelfFontTag();
                            local.FontTagName = "本地字体";
                            local.CanSetting = false;
                            local.IsDefault = "9999";
                            local.OnTagChecked += new Action<bool>(SetDetailListVisibility);
                            this.FontTagList.Add(local);
                            // Font ids are resolved before the first page is copied, so the copies
                            // carry the resolved ids.
                            Task.Factory.StartNew(() => { GetLocalFontId(); AddLocalFontData(local); });

                            if (AddToList != null)
                                AddToList.Invoke();

                            SetDetailListVisibility();
                            MemoryGC.ClearMemory();
                            //载入登录用户所需的标签数据
                            if (!string.IsNullOrEmpty(FontPlusUser.GetInstance().Token))
                            {
                                AddRecentlyFont();
                                // Waits on ev with a 10000 ms timeout and executeOnlyOnce false.
                                // When the signal arrives, WaitThreadOver unregisters the wait and
                                // rebuilds the tags.
                                _handle = ThreadPool.UnsafeRegisterWaitForSingleObject(
                                        ev,            // wait on the "signaler" 
                                        WaitThreadOver, // the callback
                                        null,            // caller-defined stuff to pass back; null here
                                        10000,             //10秒timeout
                                        false             //wait to be signaled or expire, not just signalled
                                       );
                                // Signals ev from another task, so WaitThreadOver runs off the
                                // dispatcher thread.
                                Task.Factory.StartNew(() =>
                                {
                                    ev.Set();
                                });
                            }
                            else
                            {
                                // Logged-out users have no further tag data to wait for, so
                                // loading ends here.
                                IsLoadingData = false;
                            }
                        }

                    }, null);

                }
                catch (Exception err)
                {
                    LoggerHelper.WriteError(err.ToString(), "加载标签字体错误", "我的标签", ErrorLevel.Normal, FontPlusUser.GetInstance().Token);
                }
            });

            // Queued without flowing the execution context; the callback sets its own dispatcher
            // context anyway.
            ThreadPool.UnsafeQueueUserWorkItem(callback, null);
        }
        #endregion

        #region private functions

        /// <summary>
        /// 字体收藏变化
        /// </summary>
        /// <param name="fontid"></param>
        /// <param name="refreshAll"></param>
        private void FontCollectChange(int fontid, bool refreshAll = false)
        {
            // Reloads user tags (IsDefault "0" or "1") that are flagged HasNew, or every user tag
            // when refreshAll is true. It sleeps 300 ms on the calling thread before queuing each
            // reload, then posts a final visibility refresh. Example: with three flagged tags, the
            // caller blocks about 900 ms.
            for (int i = 0; i < FontTagList.Count; i++)
            {
                DateTime dt = DateTime.Now;
                // Built-in entries are skipped; only tags with codes "0" and "1" have server-side
                // font lists.
                if (FontTagList[i].IsDefault != "0" && FontTagList[i].IsDefault != "1")
                    continue;
                if ((FontTagList[i].HasNew || refreshAll))
                {
                    SelfFontTag tag = FontTagList[i];
                    // Spaces out the reload requests; the delay applies to the calling thread.
                    Thread.Sleep(300);
                    WaitCallback callback = new WaitCallback(a =>
                    {
                        System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                        System.Threading.SynchronizationContext.Current.Post((pl) =>
                        {
                            // FontList is cleared first because GetFontTagDetail returns early
                            // when FontList is non-empty. An empty FontIdList means there is
                            // nothing to fetch, so only the flag and visibility change.
                            tag.FontList.Clear();
                            if (tag.FontIdList.Count==0)
                            {
                                tag.HasNew = false;
                                SetDetailListVisibility();
                            }
                            else
                            {
                                GetFontTagDetail(tag);
                            }
                            Console.WriteLine("标签字体变更函数结束用时：" + DateTime.Now.Subtract(dt).TotalMilliseconds);
                        }, null);
                    });
                    ThreadPool.UnsafeQueueUserWorkItem(callback, null);
                }
            }

            // Runs even when no tag was reloaded, so CanResetTag, TagEmpty and the view hooks are
            // always refreshed.
            var action = new WaitCallback(a =>
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                System.Threading.SynchronizationContext.Current.Post((pl) =>
                {
                    SetDetailListVisibility();
                }, null);
            });
            ThreadPool.UnsafeQueueUserWorkItem(action, null);

        }

        /// <summary>
        /// 字体标签变化
        /// </summary>
        /// <param name="sender">改变的标签项</param>
        private void FontTagCreate(object sender)
        {
            // Adds a newly created tag from the message on the UI thread. It subscribes the tag's
            // check event, inserts the tag at index 4 and tells the view. It fetches the tag's
            // fonts when the tag is flagged HasNew. If the sender is not a SelfFontTag or the list
            // is shorter than 4, the exception is logged.
            WaitCallback callback = new WaitCallback(a =>
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                System.Threading.SynchronizationContext.Current.Post((pl) =>
                {
                    try
                    {
                        SelfFontTag fonttag = sender as SelfFontTag;
                        fonttag.OnTagChecked += new Action<bool>(SetDetailListVisibility);

                        // Index 4 places the tag just after the all, recently-used, IsDefault "1"
                        // and local entries when all four are present.
                        this.FontTagList.Insert(4, fonttag);
                        if (OnFontTagAdd != null)
                            OnFontTagAdd.Invoke(fonttag, 4);

                        if (fonttag.HasNew)
                            GetFontTagDetail(fonttag);
                        else
                            SetDetailListVisibility();
                    }
                    catch (Exception er)
                    {
                        LoggerHelper.WriteError(er.ToString(), "标签创建出错", "我的字库", ErrorLevel.Normal, FontPlusUser.GetInstance().Token);
                    }
                }, null);
            });

            ThreadPool.UnsafeQueueUserWorkItem(callback, null);
        }

        /// <summary>
        /// 获取字体标签的详细数据
        /// </summary>
        /// <param name="fonttag"></param>
        private void GetFontTagDetail(SelfFontTag fonttag)
        {
            // Fills one tag's fonts from the service. The service call runs on the caller's
            // thread, and the list update is posted to the dispatcher. It does nothing when the
            // tag already has fonts or no user is logged in.
            try
            {

                // A non-empty FontList counts as already loaded. Callers that want fresh data
                // clear it first.
                if (fonttag.FontList.Count > 0)
                    return;

                if (string.IsNullOrEmpty(FontPlusUser.GetInstance().Token))
                    return;

                // Synchronous request. Failures here are logged with the tag id, and the tag is
                // left unchanged.
                List<LanvaVex> serviceList = FontTagService.GetFontTagDetail(fonttag.FontTagId, "");

                WaitCallback callback = new WaitCallback(a =>
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    System.Threading.SynchronizationContext.Current.Post((pl) =>
                    {
                        try
                        {
                            // Each server font is swapped for its local copy when one exists, and
                            // its activation state is read. The list is then sorted so fonts with
                            // higher IsWebActivated come first. OrderByDescending is stable, so
                            // fonts with equal values keep the server's order.
                            List<LanvaVex> serviceList2 = new List<LanvaVex>();
                            for (int i = 0; i < serviceList.Count; i++)
                            {
                                LanvaVex font = ConvertToLocalFont(serviceList[i]);
                                font.GetFontActivateState();
                                serviceList2.Add(font);
                            }

                            //已在浏览器中激活的字体排在前面
                            serviceList2 = serviceList2.OrderByDescending(t => t.IsWebActivated).ToList();


                            // Both lists are rebuilt together, so FontIdList matches FontList item
                            // for item after loading.
                            fonttag.FontList.Clear();
                            fonttag.FontIdList.Clear();
                            for (int i = 0; i < serviceList2.Count; i++)
                            {
                                fonttag.FontList.Add(serviceList2[i]);
                                fonttag.FontIdList.Add(serviceList2[i].FontId);
                            }
                            fonttag.HasNew = false;
                            SetDetailListVisibility();
                        }
                        catch (Exception err)
                        {
                            LoggerHelper.WriteError(err.ToString(), "获取标签字体失败", "我的字库", ErrorLevel.Normal, FontPlusUser.GetInstance().Token, fonttag.FontTagId);
                        }
                    }, null);
                });
                ThreadPool.UnsafeQueueUserWorkItem(callback, null);
            }
            catch (Exception err)
            {
                LoggerHelper.WriteError(err.ToString(), "加载标签字体错误", "我的标签", ErrorLevel.Normal, FontPlusUser.GetInstance().Token, fonttag.FontTagId);
            }
        }

        /// <summary>
        /// 开始载入自定义标签数据
        /// </summary>
        private void LoadSelfTagData()
        {
            // Runs on a background task after FontTagChanging. It walks the tags and loads each
            // one that has an id and a non-empty FontIdList. It sleeps 100 ms before each tag,
            // built-in entries included, to spread out the service calls.
            for (int i = 0; i < FontTagList.Count; i++)
            {
                Thread.Sleep(100);
                SelfFontTag fonttag = FontTagList[i];
                if (!string.IsNullOrEmpty(fonttag.FontTagId)&&fonttag.FontIdList.Count>0)
                {
                    GetFontTagDetail(fonttag);
                }
            }

        }

        /// <summary>
        /// 标签排序
        /// </summary>
        public void SetFontTagSort()
        {
            // Sends the current order of the tags that have ids to the service. Example: ids "a"
            // and "b" give "a,b," and then "a,b" after trimming. Errors from the background call
            // are ignored.
            string fonttagids = "";
            for (int i = 0; i < this.FontTagList.Count; i++)
            {
                if (!string.IsNullOrEmpty(this.FontTagList[i].FontTagId))
                {
                    fonttagids += this.FontTagList[i].FontTagId + ",";
                }
            }
            Task.Factory.StartNew(() =>
            {
                try
                {
                    FontTagService.SetFontTagSort(fonttagids.Trim(','));
                }
                catch { }
            });
        }

        /// <summary>
        /// 设置标签可视
        /// </summary>
        public void SetDetailListVisibility(bool goTop=false)
        {
            // Recomputes IsShow for every tag. The bool goes unchanged to OnRefreshDataArea; tags
            // subscribe this method to OnTagChecked, so their bool arrives here as goTop.
            var checkTag = this.FontTagList.Where(t => t.IsChecked);
            if (checkTag.Count() > 0)
            {
                CanResetTag = true;
                foreach (SelfFontTag item in this.FontTagList)
                {
                    // When any tag is checked, only checked tags show. An empty tag is hidden
                    // unless it is the local entry "9999", which stays visible while its pages
                    // load. Each shown tag is also expanded.
                    if (item.FontList.Count == 0 && item.IsDefault != "9999")
                        item.IsShow = false;
                    else
                        item.IsShow = item.IsChecked;
                    if (item.IsShow)
                    {
                        item.IsExpanded = true;
                    }
                }
            }
            else
            {
                // With nothing checked, reset is disabled, and every tag that has fonts shows
                // whatever its check state.
                CanResetTag = false;
                foreach (SelfFontTag item in this.FontTagList)
                {
                    if (item.FontList.Count == 0)
                        item.IsShow = false;
                    else
                        item.IsShow = true;
                }
            }

            // TagEmpty is true only when no tag ended up shown. Example: nothing checked and every
            // FontList empty gives TagEmpty true.
            var view = from t2 in this.FontTagList where t2.IsShow select t2.FontTagName;

            if (view.Count() > 0)
                this.TagEmpty = false;
            else
                this.TagEmpty = true;

            if (OnSetTagVisibility!=null)
            {
                OnSetTagVisibility();
            }
            // Called last, so the view redraws after all IsShow flags and TagEmpty are final.
            if (OnRefreshDataArea!=null)
            {
                OnRefreshDataArea(goTop);
            }     
        }
        #endregion

        #region 控制新增字体

        /// <summary>
        /// 对新增字体进行替换
        /// </summary>
        /// <param name="font">待替换字体信息</param>
        /// <returns></returns>
        public static LanvaVex ConvertToLocalFont(LanvaVex font)
        {
            // Maps a font from the service to what the panel should show. A font without a
            // PostScript name is returned as is. A font matching a local font (by file MD5 when
            // one is given, otherwise by PostScript name) becomes a fresh copy of that local font.
            // The copy carries the server's info flag, status and download URL. Other fonts are
            // returned with marketing data if they have an image. Otherwise a placeholder cloud
            // font is built.
            if (string.IsNullOrEmpty(font.FontPsName))
                return font;
            LanvaVex localFont = null;
            // The MD5 match is preferred because it ties the server record to one exact file; the
            // name match is only used when the server sent no MD5.
            if (string.IsNullOrEmpty(font.FontMD5OfFile))
                localFont = FontPlusUser.GetInstance().LocalFontList.Find(f => f.FontPsName == font.FontPsName);
            else
                localFont = FontPlusUser.GetInstance().LocalFontList.Find(f => f.TTF.MD5OfFile == font.FontMD5OfFile);
            if (localFont != null)
            {
                // A local font still without an id (negative) takes the server's positive id, so
                // later lookups by FontId find it.
                if (font.FontId > 0 && localFont.FontId < 0)
                    localFont.FontId = font.FontId;
                LanvaVex TempLocalFont = new LanvaVex();
                TempLocalFont.CopyLocalFont(localFont);
                TempLocalFont.GetFontMarketing();

                // Local file data comes from the copy, while these fields come from the server
                // record, which knows the font's cloud state.
                TempLocalFont.HasFontInfo = font.HasFontInfo;
                TempLocalFont.FontStatus = font.FontStatus;
                TempLocalFont.FontDownloadUrl = font.FontDownloadUrl;
                return TempLocalFont;
            }
            else
            {
                // A font with a preview image can be drawn from that image, so it only needs
                // marketing data added.
                if (!string.IsNullOrEmpty(font.FontImage))
                {
                    font.GetFontMarketing();
                    return font;
                }
                // Placeholder for a font with neither a local file nor an image. It is drawn as
                // its own name in a fixed fallback family, with IsWebActivated -1 and IsExisted
                // false.
                LanvaVex newFont = new LanvaVex();
                newFont.CurrentFontType = FontType.UserCloudFont;
                newFont.FontSystemName = "Microsoft YaHei";
                newFont.FontDisplayText = font.FontName;
                newFont.FontDisplayName = font.FontName;
                newFont.CurrentTheme = FontPlusUser.GetInstance().CurrentTheme;

                newFont.FontName = font.FontName;
                newFont.FontPsName = font.FontPsName;
                newFont.FontStatus = font.FontStatus;
                newFont.FontId = font.FontId;
                newFont.IsPlatformSupport = font.IsPlatformSupport;
                newFont.IsWebActivated = -1;
                // The download URL decides IsUserCloudExist: a font with a URL is marked as
                // present in the user's cloud.
                if (string.IsNullOrEmpty(font.FontDownloadUrl))
                {
                    newFont.IsUserCloudExist = false;
                    newFont.IsExisted = false;
                    return newFont;
                }
                else
                {
                    newFont.FontDownloadUrl = font.FontDownloadUrl;
                    newFont.IsUserCloudExist = true;
                    newFont.IsExisted = false;
                    return newFont;
                }
            }
        }

        #endregion

        #region 加载本地字体列表


        /// <summary>
        /// 系统字体变化，移除失效的系统字体
        /// </summary>
        private void SystemFontChanging()
        {
            // Runs when system fonts change. On a pool thread it removes from LocalFontList every
            // font whose file is gone. It then posts to the dispatcher to mark matching local
            // fonts in every tag as missing.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    WaitCallback callback = new WaitCallback(a =>
                    {
                        System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                        // Iterates from the end so RemoveAt does not shift entries that are still
                        // to be checked. Fonts with a null TTF are kept.
                        for (int i = FontPlusUser.GetInstance().LocalFontList.Count - 1; i >= 0; i--)
                        {
                            if (FontPlusUser.GetInstance().LocalFontList[i].TTF != null &&
                               !File.Exists(FontPlusUser.GetInstance().LocalFontList[i].TTF.FilePath))
                            {
                                FontPlusUser.GetInstance().LocalFontList[i].FontSystemName = "Microsoft YaHei";
                                FontPlusUser.GetInstance().LocalFontList.RemoveAt(i);
                            }
                        }
                        // Tag entries are copies, so they are checked against the file system
                        // separately rather than removed. They stay listed but are marked missing.
                        System.Threading.SynchronizationContext.Current.Post((pl) =>
                        {
                            try
                            {
                                foreach (SelfFontTag tag in this.FontTagList)
                                {
                                    if (tag.FontList.Count > 0)
                                    {
                                        for (int i = tag.FontList.Count - 1; i >= 0; i--)
                                        {
                                            // A missing local font falls back to the fixed family.
                                            // If it has a download URL, it becomes a user-cloud
                                            // font that still exists in the cloud.
                                            if (tag.FontList[i].CurrentFontType == FontType.LocalFont && tag.FontList[i].TTF != null &&
                                               !File.Exists(tag.FontList[i].TTF.FilePath))
                                            {
                                                tag.FontList[i].FontSystemName = "Microsoft YaHei";
                                                tag.FontList[i].IsExisted = false;
                                                if (!string.IsNullOrEmpty(tag.FontList[i].FontDownloadUrl))
                                                {
                                                    tag.FontList[i].CurrentFontType = FontType.UserCloudFont;
                                                    tag.FontList[i].IsUserCloudExist = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception er)
                            {
                                LoggerHelper.WriteError(er.ToString(), "本地字体样章出错", "我的字库", ErrorLevel.Normal, FontPlusUser.GetInstance().Token);
                            }
                        }, null);
                    });
                    ThreadPool.QueueUserWorkItem(callback, null);
                }
                catch (Exception err)
                {

                    LoggerHelper.WriteError(err.ToString(), "本地字体样章出错", "我的字库", ErrorLevel.Normal, FontPlusUser.GetInstance().Token);
                }
                
            });
            


        }

        /// <summary>
        /// 安装字体
        /// </summary>
        /// <param name="systemPath"></param>
        private void FontInstall(string systemPath)
        {
            // Installs through LocalFontViewModel, which returns the index of the new font in
            // LocalFontList, or a negative value on failure. Only index 0 adds the font to the top
            // of the local tag, and only when no entry there has the same PostScript name. The
            // view is refreshed without scrolling to the top either way.
            int index = LocalFontViewModel.FontInstall(systemPath);
            if (index >= 0)
            {
                SelfFontTag local = this.FontTagList.First(f => f.IsDefault == "9999");
                WaitCallback callback = new WaitCallback(a =>
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    System.Threading.SynchronizationContext.Current.Post((pl) =>
                    {
                        try
                        {
                            LanvaVex localFont = FontPlusUser.GetInstance().LocalFontList[index];
                            LanvaVex font = new LanvaVex();
                            font.CopyLocalFont(localFont);
                            font.IsWebActivated = -1;
                            font.IsShowButtonOfDeleteFontFromFontTag = false;
                            // Other indexes are not inserted here; the local tag's paging shows
                            // them when their page is reached.
                            if (index == 0)
                            {
                                LanvaVex appFont = local.FontList.FirstOrDefault(o => o.FontPsName == font.FontPsName);
                                if (appFont == null)
                                {
                                    local.FontList.Insert(0, font);
                                }
                            }
                        }
                        catch (Exception err)
                        {

                            LoggerHelper.WriteError(err.ToString(), "字体安装显示错误", "我的字库", ErrorLevel.Normal, FontPlusUser.GetInstance().Token);
                        }
                       
                        // Runs after the catch, so the view refreshes even when the copy failed.
                        if (OnRefreshDataArea != null)
                            OnRefreshDataArea(false);
                    }, null);

                });
                ThreadPool.QueueUserWorkItem(callback, null);
            }
        }

        /// <summary>
        /// 设置本地字体Id
        /// </summary>
        private void GetLocalFontId()
        {
            // Asks each local font whose id is negative to fetch its id. It keeps the first 20
            // characters of the last logged exception text and skips logging the next failure when
            // those match. If that text is shorter than 20 characters, Substring throws, the inner
            // catch swallows it, and nothing is logged.
            string error = "";
            for (int i = 0; i < FontPlusUser.GetInstance().LocalFontList.Count; i++)
            {
                try
                {
                    if (FontPlusUser.GetInstance().LocalFontList[i].FontId < 0)
                    {
                        FontPlusUser.GetInstance().LocalFontList[i].GetFontId();
                    }
                }
                catch (Exception er)
                {
                    try
                    {
                        if (error != er.ToString().ToString().Substring(0, 20))
                        {
                            error = er.ToString().ToString().Substring(0, 20);

                            LoggerHelper.WriteError(er.ToString(), "获取字体ID错误", "本地字库", ErrorLevel.Normal);
                        }
                    }
                    catch { }

                }

            }

        }

        /// <summary>
        /// 加载本地字体列表
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="fonttag"></param>
        /// <param name="list"></param>
        private void LoadNextPage(int start, int end, SelfFontTag fonttag, List<LanvaVex> list)
        {
            // Copies list entries from start up to but not including end into the tag's FontList
            // on the dispatcher thread. Each copy gets marketing data, no delete button and
            // IsWebActivated -1. Visibility is then recomputed. The lock is on a new local object,
            // so calls do not wait on each other.
            object obj = new object();
            lock (obj)
            {
                WaitCallback firstCallback = new WaitCallback(a =>
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    System.Threading.SynchronizationContext.Current.Post((pl) =>
                    {
                        try
                        {
                            for (int i = start; i < end; i++)
                            {
                                LanvaVex font = list[i];
                                LanvaVex tempFont = new LanvaVex();
                                tempFont.CopyLocalFont(font);
                                tempFont.GetFontMarketing();
                                tempFont.IsShowButtonOfDeleteFontFromFontTag = false;
                                tempFont.IsWebActivated = -1;
                                fonttag.FontList.Add(tempFont);
                            }
                            SetDetailListVisibility();
                        }
                        catch (Exception err)
                        {
                            LoggerHelper.WriteError(err.ToString(), "本地字体分页错误", "我的字库", ErrorLevel.Normal, FontPlusUser.GetInstance().Token);
                        }




                    }, null);
                });
                ThreadPool.QueueUserWorkItem(firstCallback, null);
            }
        }

        /// <summary>
        /// 继续加载下一页字体的显示
        /// </summary>
        public void LoadNextPage()
        {
            // Loads the next page of the local tag while CurrentPage is below TotalPage.
            // FontTempList falls back to LocalFontList when empty. If no local tag exists, First
            // throws out of this method.
            SelfFontTag fonttag = this.FontTagList.First(f => f.IsDefault == "9999");
            if (fonttag.CurrentPage < fonttag.TotalPage)
            {

                try
                {
                    if (fonttag.FontTempList.Count == 0)
                        fonttag.FontTempList = FontPlusUser.GetInstance().LocalFontList;
                    // start is CurrentPage times PageCount, and end is capped at the list length.
                    // Example: PageCount 30, 70 fonts, CurrentPage 2 gives start 60 and end
                    // min(90, 70) = 70.
                    int start = fonttag.CurrentPage * fonttag.PageCount;
                    int end = ((fonttag.CurrentPage + 1) * fonttag.PageCount > fonttag.FontTempList.Count) ? fonttag.FontTempList.Count : (fonttag.CurrentPage + 1) * fonttag.PageCount;
                    LoadNextPage(start, end, fonttag, fonttag.FontTempList);
                    // The page counter advances as soon as the copy is queued, before the fonts
                    // reach FontList, so a second call moves on to the following page.
                    fonttag.CurrentPage = fonttag.CurrentPage + 1;
                }
                catch (Exception err)
                {
                    LoggerHelper.WriteError(err.ToString(), "本地字体分页错误", "我的字库", ErrorLevel.Normal, FontPlusUser.GetInstance().Token);
                }

            }
        }
        #endregion

        #region private functions

        /// <summary>
        /// 刷新本地字库数据
        /// </summary>
        private void RefreshLocalFont()
        {
            try
            {
                // Loads the current page of the local tag only when the tag is still empty; it
                // returns early when there are no tags or no local fonts. TotalPage is recomputed
                // first, and the page bounds follow the same formula as LoadNextPage.
                if (this.FontTagList.Count == 0)
                    return;
                if (FontPlusUser.GetInstance().LocalFontList.Count == 0)
                {
                    return;
                }
                SelfFontTag local = this.FontTagList.First(f => f.IsDefault == "9999");
                if (local.FontList.Count == 0)
                {
                    //根据当前状态显示
                    Task.Factory.StartNew(() =>
                    {
                        local.FontTempList = FontPlusUser.GetInstance().LocalFontList;
                        // Ceiling division. Example: 70 fonts with PageCount 30 gives 3 pages.
                        local.TotalPage = Convert.ToInt32(Math.Ceiling((double)local.FontTempList.Count / (double)local.PageCount));
                        int start = local.CurrentPage * local.PageCount;
                        int end = ((local.CurrentPage + 1) * local.PageCount > local.FontTempList.Count) ? local.FontTempList.Count : (local.CurrentPage + 1) * local.PageCount;
                        LoadNextPage(start, end, local, local.FontTempList);
                        local.CurrentPage++;
                    });

                }
                else
                {
                    // Once the local tag has fonts, later calls to ResetFontTag skip this method.
                    _localDataEmpty = false;
                }
            }
            catch (Exception err)
            {
                LoggerHelper.WriteError(err.ToString(), "刷新本地字库出错", "我的字库", ErrorLevel.Normal, FontPlusUser.GetInstance().Token);
            }
            
        }

        /// <summary>
        /// 添加本地字体数据
        /// </summary>
        private void AddLocalFontData(SelfFontTag local)
        {
            // Same paging start as RefreshLocalFont but without the emptiness checks. Init calls
            // it after GetLocalFontId, on a background task.
            Task.Factory.StartNew(() =>
            {
                local.TotalPage = Convert.ToInt32(Math.Ceiling((double)FontPlusUser.GetInstance().LocalFontList.Count / (double)local.PageCount));
                local.FontTempList = FontPlusUser.GetInstance().LocalFontList;
                int start = local.CurrentPage * local.PageCount;
                int end = ((local.CurrentPage + 1) * local.PageCount > local.FontTempList.Count) ? local.FontTempList.Count : (local.CurrentPage + 1) * local.PageCount;
                LoadNextPage(start, end, local, local.FontTempList);
                local.CurrentPage++;
            });
        }

        /// <summary>
        /// 标签-最近常用标签
        /// </summary>
        /// <param name="font"></param>
        private void FontUsed(LanvaVex font)
        {
            // Moves a used font to the top of the recently-used tag "9998" and keeps at most 50
            // entries. It does nothing for a null font or one without TTF. If the tag does not
            // exist, First throws and the catch logs it.
            WaitCallback callback = new WaitCallback(a =>
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                System.Threading.SynchronizationContext.Current.Post((pl) =>
                {
                    try
                    {
                        if (font == null || font.TTF == null)
                            return;
                        SelfFontTag fontTag = FontTagList.First(f => f.IsDefault == "9998");
                        LanvaVex fontuse = new LanvaVex();
                        List<LanvaVex> recentlyFont = fontTag.FontList.ToList();
                        // An existing entry is reused and moved, so a font appears only once in
                        // the recently-used list, keyed by PostScript name.
                        int index = recentlyFont.FindIndex(f => f.FontPsName == font.FontPsName);
                        if (index >= 0)
                        {
                            fontuse = fontTag.FontList[index];
                            fontTag.FontList.RemoveAt(index);
                        }
                        else
                        {
                            LanvaVex localFont = FontPlusUser.GetInstance().LocalFontList.FirstOrDefault(lf => lf.FontPsName == font.FontPsName);
                            if (localFont == null)
                            {
                                // For a font not installed locally that cannot be installed,
                                // preview images come from the service, and the first image is
                                // used. If that fails, the font is copied as a local font and its
                                // family is read from the uninstalled file.
                                if (!font.CanInstall)
                                {
                                    try
                                    {
                                        List<FontImage> images = FontTagService.GetFontImageOfFontName(font);
                                        fontuse.Copy(font, true);
                                        fontuse.FontImage = images[0].Image;
                                        fontuse.FontNightImage = images[0].NightImage;
                                    }
                                    catch
                                    {

                                        fontuse.CopyLocalFont(font);
                                        fontuse.FontSystemName = LocalFontViewModel.GetFontFamilyFromUnInstall(fontuse.TTF);
                                    }
                                }
                                else
                                {
                                    fontuse.CopyLocalFont(font);
                                }
                            }
                            else
                            {
                                fontuse.CopyLocalFont(localFont);
                                // When the local font has no id yet, both the entry and the stored
                                // local font take the used font's id.
                                if (fontuse.FontId < 0)
                                {
                                    fontuse.FontId = font.FontId;
                                    localFont.FontId = font.FontId;
                                }
                            }
                            fontuse.IsShowButtonOfDeleteFontFromFontTag = false;
                            fontuse.HasFontInfo = font.HasFontInfo;
                        }
                        fontuse.GetFontActivateState();
                        // A font whose activation state is 0 is activated in the background and
                        // marked 1, so the entry shows as activated before the call completes.
                        if (fontuse.IsWebActivated == 0)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                fontuse.SetFontActivateState(0);
                                fontuse.IsWebActivated = 1;
                            });
                        }
                        fontTag.FontList.Insert(0, fontuse);
                        // Trims from the end down to index 50. Example: 51 entries after the
                        // insert removes only index 50.
                        if (fontTag.FontList.Count > 50)
                        {
                            for (int i = fontTag.FontList.Count - 1; i >= 50; i--)
                            {
                                fontTag.FontList.RemoveAt(i);
                            }
                        }
                        SetDetailListVisibility();

                    }
                    catch (Exception err)
                    {
                        LoggerHelper.WriteError(err.ToString(), "字体使用出错", "我的字库", ErrorLevel.Normal, FontPlusUser.GetInstance().Token);
                    }
                }, null);
            });
            ThreadPool.UnsafeQueueUserWorkItem(callback, null);
        }


        /// <summary>
        /// 标签-最近常用标签
        /// </summary>
        private void AddRecentlyFont()
        {
            try
            {
                // Creates the recently-used tag at index 1 if it is missing; the view is told
                // through OnFontTagAdd. Its fonts are then refreshed from the service. Called from
                // Init and on every login message.
                SelfFontTag recentlyFont = FontTagList.FirstOrDefault(f => f.IsDefault == "9998");
                if (recentlyFont == null)
                {
                    SelfFontTag tag = new SelfFontTag();
                    tag.FontTagName = "最近常用";
                    tag.CanSetting = false;
                    tag.IsDefault = "9998";
                    tag.OnTagChecked += new Action<bool>(SetDetailListVisibility);
                    this.FontTagList.Insert(1, tag);
                    this.OnFontTagAdd(tag, 1);
                }
                RefreshRecentlyFont();
            }
            catch (Exception err)
            {
                LoggerHelper.WriteError(err.ToString(), "获取最近常用标签错误", "我的字库", ErrorLevel.Normal, FontPlusUser.GetInstance().Token);
            }


        }

        /// <summary>
        /// 刷新最近常用字体
        /// </summary>
        private void RefreshRecentlyFont()
        {
            // Fetches the user's recent fonts on a pool thread, then replaces the tag's fonts on
            // the dispatcher thread. At most the first 50 are kept, each converted with
            // ConvertToLocalFont.
            Task.Factory.StartNew(() =>
            {
                WaitCallback callback = new WaitCallback(a =>
                {
                    try
                    {
                        SelfFontTag fonttag = FontTagList.First(f => f.IsDefault == "9998");

                        // Blocking service call made off the UI thread. If it fails, the tag keeps
                        // its previous fonts.
                        List<LanvaVex> list = FontTagService.GetUserRecentlyFont(FontPlusUser.GetInstance().Token);

                        System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                        System.Threading.SynchronizationContext.Current.Post((pl) =>
                        {
                            fonttag.FontList.Clear();
                            int count = list.Count > 50 ? 50 : list.Count;
                            for (int i = 0; i < count; i++)
                            {
                                LanvaVex font = ConvertToLocalFont(list[i]);
                                font.IsShowButtonOfDeleteFontFromFontTag = false;
                                fonttag.FontList.Add(font);
                            }
                            SetDetailListVisibility();
                        }, null);
                    }
                    catch (Exception err)
                    {
                        // Web exceptions are swallowed without logging; other errors are logged.
                        if (!err.GetType().Equals(typeof(System.Net.WebException)))
                            LoggerHelper.WriteError(err.ToString(), "获取最近常用字体失败", "我的字库", ErrorLevel.Normal, FontPlusUser.GetInstance().Token);
                    }
                });
                ThreadPool.UnsafeQueueUserWorkItem(callback, null);
            });
        }

        /// <summary>
        /// 添加自定义标签
        /// </summary>
        private void AddSelfTag()
        {
            // Adds every tag from the user's SelfFontTagList and subscribes each to visibility
            // updates. Tags with IsDefault "1" go to index 2 and are reported to the view. The
            // rest are appended without a view callback.
            FontPlusUser.GetInstance().SelfFontTagList.ForEach(tag =>
            {
                tag.OnTagChecked += new Action<bool>(SetDetailListVisibility);
                if (tag.IsDefault == "1")
                {
                    this.FontTagList.Insert(2, tag);
                    this.OnFontTagAdd(tag, 2);
                }
                else
                    FontTagList.Add(tag);
            });
        }

        /// <summary>
        /// 影响标签变化
        /// </summary>
        private void FontTagChanging()
        {
            // Rebuilds the user tags on the dispatcher thread. It removes tags with an id from the
            // end, stops after removing the IsDefault "1" tag, re-adds them from the user data and
            // refreshes the view. After one second it loads their fonts in the background.
            WaitCallback callback = new WaitCallback(a =>
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                System.Threading.SynchronizationContext.Current.Post((pl) =>
                {
                    try
                    {
                        IsLoadingData = true;
                        // Stops above index 0, so the all entry is never removed. Entries without
                        // a FontTagId, the built-in ones created here, are kept.
                        for (int i = FontTagList.Count - 1; i > 0; i--)
                        {
                            if (!string.IsNullOrEmpty(FontTagList[i].FontTagId))
                            {
                                if (FontTagList[i].IsDefault == "1")
                                {
                                    FontTagList.RemoveAt(i);
                                    break;
                                }
                                else
                                    FontTagList.RemoveAt(i);
                            }
                        }
                        // Tags are re-added from FontPlusUser's SelfFontTagList, so the list
                        // reflects whatever that store now holds.
                        AddSelfTag();
                        if (OnRefreshOtherFontTag != null)
                            OnRefreshOtherFontTag();
                        SetDetailListVisibility();
                        IsLoadingData = false;
                        // The one-second delay runs on a separate task, so IsLoadingData is
                        // already false when the font details begin to load.
                        Task.Factory.StartNew(() =>
                        {
                            Thread.Sleep(1000);
                            LoadSelfTagData();

                        });
                    }
                    catch (Exception er)
                    {
                        // The log includes each tag's IsDefault code by index, which shows how the
                        // list looked when the rebuild failed.
                        string errMess = "";
                        try
                        {

                            for (int i = 0; i < FontTagList.Count - 1; i++)
                            {
                                errMess += i.ToString() + ":" + FontTagList[i].IsDefault + ",  ";
                            }
                        }
                        catch { }

                        LoggerHelper.WriteError(er.ToString(), "刷新标签列表出错", "我的字库", ErrorLevel.Normal, FontPlusUser.GetInstance().Token, errMess);
                        IsLoadingData = false;
                    }
                }, null);
            });
            ThreadPool.UnsafeQueueUserWorkItem(callback, null);
        }

        /// <summary>
        /// 创建字体标签
        /// </summary>
        private void CreateFontTag()
        {
            // Creating a tag needs a logged-in user. LoginJust may show the login dialog, and a
            // cancelled login ends here.
            if (!LoginJust())
                return;
            FontTagEditWindow fte = new FontTagEditWindow();
            fte.ShowDialog();
        }

        /// <summary>
        /// 清除搜索标签
        /// </summary>
        private void ResetFontTag()
        {
            // Unchecks all checked tags and recomputes visibility. It then loads the local tag's
            // first page if it was never filled.
            try
            {
                var checkTag = this.FontTagList.Where(d => d.IsChecked);
                if (checkTag.Count() > 0)
                {
                    foreach (SelfFontTag item in checkTag)
                    {
                        item.IsChecked = false;
                    }
                    SetDetailListVisibility();
                }
                // Checked on every reset, so a local tag left empty by an earlier failure gets
                // another load attempt.
                if (_localDataEmpty)
                {
                    RefreshLocalFont();
                }
            }
            catch (Exception err)
            {
                LoggerHelper.WriteError(err.ToString(), "数据重置错误", "我的字库", ErrorLevel.Normal, FontPlusUser.GetInstance().Token);
            }   
        }

        /// <summary>
        /// 冲重置全部
        /// </summary>
        private void ResetAll()
        {
            // Restores the default sample size and text before clearing tag filters; OnResetAll
            // then lets the view reset its own state.
            CurrentFontSizeValue = 20;
            CurrentFontWord = "";
            ResetFontTag();
            if(OnResetAll!=null)
            OnResetAll();
        }

        /// <summary>
        /// 删除自定义标签
        /// </summary>
        /// <param name="fonttagId"></param>
        public void FontTagDelete(string fonttagId)
        {
            // Removes the first tag with the given id on the dispatcher thread and refreshes
            // visibility. An unknown id only refreshes.
            WaitCallback callback = new WaitCallback(a =>
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                System.Threading.SynchronizationContext.Current.Post((pl) =>
                {
                    var Tag = from t in FontTagList where t.FontTagId == fonttagId select t;
                    if (Tag.Count() > 0)
                    {
                        FontTagList.Remove(Tag.First());
                    }
                    SetDetailListVisibility();
                }, null);
            });
            ThreadPool.UnsafeQueueUserWorkItem(callback, null);
        }

        /// <summary>
        /// 显示字体样章
        /// </summary>
        /// <param name="font"></param>
        private void DispalayLocalFont(LanvaVex font)
        {
            // Sets the sample text for a locally drawn font: the trimmed custom word, or the
            // font's display name when the word is blank. White text is used in the Dark theme and
            // black otherwise.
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
                font.FontColor = new SolidColorBrush(System.Windows.Media.Colors.White);
            }
            else
            {
                font.FontColor = new SolidColorBrush(System.Windows.Media.Colors.Black);
            }
        }

        /// <summary>
        /// 显示区域刷新
        /// </summary>
        public void DisplayAreaChanging()
        {
            // Restyles every font in ViewTempFontList on the dispatcher thread after size, text or
            // theme changes. Local and user-cloud fonts are drawn as text. Other fonts use preview
            // images, which are fetched again for a custom word. Every exception here is
            // swallowed.
            WaitCallback callback = new WaitCallback(a =>
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                System.Threading.SynchronizationContext.Current.Post((pl) =>
                {
                    try
                    {
                        // An empty view list means nothing is shown, so there is nothing to
                        // restyle.
                        if (ViewTempFontList.Count == 0)
                            return;

                        List<LanvaVex> WesiteActivatedList = new List<LanvaVex>();
                        for (int i = 0; i < ViewTempFontList.Count; i++)
                        {
                            ViewTempFontList[i].FontSize = CurrentFontSizeValue;
                            ViewTempFontList[i].FontWidth = CurrentFontWidth;
                            // Scales the size by 23/18. Example: size 20 gives about 25.56.
                            ViewTempFontList[i].SizeProportion = CurrentFontSizeValue * 23 / 18;
                            ViewTempFontList[i].GetFontActivateState();
                            // Only local and user-cloud fonts can be drawn with their own glyphs;
                            // every other type is collected for image previews.
                            if (ViewTempFontList[i].CurrentFontType == FontType.LocalFont || ViewTempFontList[i].CurrentFontType == FontType.UserCloudFont)
                            {
                                DispalayLocalFont(ViewTempFontList[i]);
                            }
                            else
                            {
                                WesiteActivatedList.Add(ViewTempFontList[i]);
                                ViewTempFontList[i].LoadData();
                                if (FontPlusUser.GetInstance().CurrentTheme == ThemeType.Default)
                                    ViewTempFontList[i].CurrentImage = ViewTempFontList[i].FontImage;
                                else
                                    ViewTempFontList[i].CurrentImage = ViewTempFontList[i].FontNightImage;
                            }

                            // A negative value means not yet looked up; the result is cached on
                            // the font.
                            if (ViewTempFontList[i].IsVipPaidFont < 0)
                                ViewTempFontList[i].IsVipPaidFont = EnterpriseFontViewModel.VipFontExists(ViewTempFontList[i].FontId);
                        }

                        // Without image-based fonts, or with a blank word, the theme images set
                        // above remain.
                        if (WesiteActivatedList.Count == 0)
                            return;
                        if (!string.IsNullOrWhiteSpace(CurrentFontWord))
                        {
                            List<FontImage> images = FontListViewModel.FontWordChanged(WesiteActivatedList, CurrentFontWord);
                            // When the counts match, images are assumed to be in the same order as
                            // the fonts and are assigned by position. Otherwise each image goes to
                            // every shown font with the same FontId.
                            if (images.Count == WesiteActivatedList.Count)
                            {
                                for (int k = 0; k < images.Count; k++)
                                {
                                    if (FontPlusUser.GetInstance().CurrentTheme == ThemeType.Default)
                                        WesiteActivatedList[k].CurrentImage = images[k].Image;
                                    else
                                        WesiteActivatedList[k].CurrentImage = images[k].NightImage;
                                }
                            }
                            else
                            {
                                // Example: 3 image fonts but 2 returned images means matching by
                                // FontId; a font without an image keeps its theme image.
                                images.ForEach(o =>
                                {
                                    var font = from t in ViewTempFontList where t.FontId == o.FontId select t;
                                    if (font.Count() > 0)
                                    {
                                        foreach (LanvaVex font2 in font)
                                        {
                                            if (FontPlusUser.GetInstance().CurrentTheme == ThemeType.Default)
                                                font2.CurrentImage = o.Image;
                                            else
                                                font2.CurrentImage = o.NightImage;
                                        }
                                    }

                                });
                            }
                        }
                    }
                    catch { }
                }, null);
            });
            ThreadPool.UnsafeQueueUserWorkItem(callback, null);  
        }

        /// <summary>
        /// 检查已加载的列表是否有改变
        /// </summary>
        /// <returns></returns>
        public bool ViewChanged(List<LanvaVex> list)
        {
            // Reports whether a new list differs from ViewTempFontList. An empty list always
            // counts as unchanged. A different count counts as changed. With equal counts, only
            // the first and last PostScript names are compared.
            if (list.Count == 0)
                return false;
            if (ViewTempFontList.Count != list.Count)
                return true;
            int tempCount = ViewTempFontList.Count;
            // Example: [A,B,C] against [A,X,C] returns false, because only positions 0 and 2 are
            // compared.
            if (ViewTempFontList[0].FontPsName == list[0].FontPsName &&
                ViewTempFontList[tempCount - 1].FontPsName == list[tempCount - 1].FontPsName)
                return false;

            return true;
        }

        /// <summary>
        /// 对象释放
        /// </summary>
        private void Dispose()
        {
            // Unregisters every messenger subscription of this instance and stops the poll timer.
            // The tag data stays in memory.
            Messenger.Default.Unregister(this);
            Messenger.Default.Unregister<object>(this);
            Messenger.Default.Unregister<int>(this);
            Messenger.Default.Unregister<string>(this);
            Messenger.Default.Unregister<LanvaVex>(this);
            Messenger.Default.Unregister<bool>(this);

            _fontInfoTimer.Stop();
            _fontInfoTimer.IsEnabled = false;

        }

        /// <summary>
        /// 用户登出
        /// </summary>
        private void UserLogout()
        {
            // Removes the user tags on the dispatcher thread, then the entries at indexes 2 and 1,
            // and notifies the view. It walks from the end and stops at the first entry without an
            // id.
            WaitCallback callback = new WaitCallback(a =>
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                System.Threading.SynchronizationContext.Current.Post((pl) =>
                {
                    try
                    {
                        for (int i = FontTagList.Count - 1; i >= 0; i--)
                        {
                            if (!string.IsNullOrEmpty(FontTagList[i].FontTagId))
                                FontTagList.RemoveAt(i);
                            else
                                break;
                        }
                        // Index 2 is removed before index 1 so the second removal still hits the
                        // intended entry.
                        FontTagList.RemoveAt(2);
                        FontTagList.RemoveAt(1);
                        if (OnUserLogout != null)
                            OnUserLogout();
                    }
                    catch (Exception er)
                    {
                        LoggerHelper.WriteError(er.ToString(), "刷新标签列表出错", "我的字库", ErrorLevel.Normal, FontPlusUser.GetInstance().Token);
                    }
                }, null);
            });
            ThreadPool.UnsafeQueueUserWorkItem(callback, null);
        }

        /// <summary>
        /// 转到登录
        /// </summary>
        /// <returns>是否已经登录</returns>
        public static bool LoginJust()
        {
            // Returns true right away for a logged-in user. Otherwise it shows the login dialog
            // modally, owned by the active window.
            if (System.String.IsNullOrEmpty(FontPlusUser.GetInstance().Token))
            {
                LoginWindow login = new LoginWindow(LoginOrigin.Default);
                login.Owner = App.ActiveWindow;
                login.ShowDialog();
                // Only an explicit false result counts as a failed login; any other DialogResult
                // returns true.
                if (login.DialogResult == false)
                {
                    return false;
                }

            }
            return true;
        }

        /// <summary>
        /// 用户是否已经上传过字体
        /// </summary>
        /// <returns></returns>
        private bool HasFontUploaded()
        {
            // True when any user tag holds a font with FontStatus 2. Otherwise the service is
            // asked, which is a network call.
            foreach (SelfFontTag t in this.FontTagList)
            {
                if (t.IsDefault == "0" || t.IsDefault == "1")
                {
                    foreach (LanvaVex font in t.FontList)
                    {
                        if (font.FontStatus == 2)
                        {
                            return true;
                        }
                    }
                }
            }
            return FontTagService.HasUploadedFontInUserCloud();

        }

        /// <summary>
        /// 获取需要上传的字体，按demo中方式，将需要上传的字体Id拼接为字符串
        /// </summary>
        /// <returns></returns>
        private string GetFontsToBeUpload()
        {
            // Collects font ids from user tags that may be uploaded: FontStatus 0 or 1, id above
            // 2000000, present on disk. Duplicates are dropped and the ids are joined with commas.
            // Example: 2000005, 2000005, 2000010 gives "2000005,2000010". It returns an empty
            // string when no font qualifies.
            List<int> fontIds = new List<int>();
            foreach (SelfFontTag t in this.FontTagList)
            {
                if (t.IsDefault == "0" || t.IsDefault == "1")
                {
                    foreach (LanvaVex font in t.FontList)
                    {
                        // A font listed in several tags is counted once, thanks to the Contains
                        // check.
                        if ((font.FontStatus == 0 || font.FontStatus == 1) && font.FontId > 2000000 && !fontIds.Contains(font.FontId) && font.IsExisted)
                        {
                            fontIds.Add(font.FontId);
                        }
                    }
                }
            }
            if (fontIds.Count == 0)
                return "";
            string result = "";
            for (int i = 0; i < fontIds.Count; i++)
            {
                result += fontIds[i] + ",";
            }
            return result.Trim(',');
        }

        /// <summary>
        /// 上传字体启动函数
        /// </summary>
        private void UploadFontToService()
        {
            // Asks for login, then gathers the ids. With nothing to upload, it shows an
            // informational dialog whose buttons depend on past uploads or a running flow.
            // Otherwise it confirms before starting the upload flow. Web exceptions are not
            // logged.
            if (!LoginJust())
                return;
            try
            {
                string ids = GetFontsToBeUpload();
                // In these dialogs, Yes only sends UploadFont false and starts no upload.
                if (string.IsNullOrEmpty(ids))
                {
                    if (HasFontUploaded())
                    {
                        MessageBoxResult dr = SelfMessageBox.Show("没有需要同步的本地字体", "仅支持已设置标签的本地字体", "确定", "查看记录", SelfMessageBox.MessageBoxType.YesAndNo);
                        if (dr == System.Windows.MessageBoxResult.Yes)
                        {
                            Messenger.Default.Send<bool>(false, MessageToken.UploadFont);//打开个人中心，显示上传进度
                        }
                    }
                    else if (CloudSynchronizationConfig.GetInstance().HasUploadFlow > 0)
                    {
                        MessageBoxResult dr = SelfMessageBox.Show("没有需要同步的本地字体", "仅支持已设置标签的本地字体", "确定", "查看进度", SelfMessageBox.MessageBoxType.YesAndNo);
                        if (dr == System.Windows.MessageBoxResult.Yes)
                        {
                            Messenger.Default.Send<bool>(false, MessageToken.UploadFont);//打开个人中心，显示上传进度
                        }
                    }
                    else
                        SelfMessageBox.Show("没有需要同步的本地字体", "仅支持已设置标签的本地字体", SelfMessageBox.MessageBoxType.Nomal);


                    return;
                }

                // A running flow (HasUploadFlow above 0) changes the prompt, but Yes still starts
                // a new flow with these ids.
                if (CloudSynchronizationConfig.GetInstance().HasUploadFlow > 0)
                {
                    MessageBoxResult dr = SelfMessageBox.Show("是否同步本地字体至云端？", "当前已有正在同步的字体", "查看进度", "继续同步", SelfMessageBox.MessageBoxType.YesNoCancel);
                    // Yes starts the flow and sends UploadFont true and OnUploadingFontForUI 1.
                    // This instance receives the latter too, which sets IsUploadingFont and starts
                    // polling. No sends UploadFont false. Any other result does nothing.
                    if (dr == System.Windows.MessageBoxResult.Yes)
                    {
                        FontTagService.StartUploadFlow(ids);
                        Messenger.Default.Send<bool>(true, MessageToken.UploadFont);
                        Messenger.Default.Send<int>(1, MessageToken.OnUploadingFontForUI);
                    }
                    else if (dr == System.Windows.MessageBoxResult.No)
                    {
                        Messenger.Default.Send<bool>(false, MessageToken.UploadFont);
                    }
                    else
                        return;
                } 
                else
                {
                    // With no running flow, past uploads decide between the three-button prompt
                    // and the plain confirmation below.
                    if (HasFontUploaded())
                    {
                        MessageBoxResult dr = SelfMessageBox.Show("是否同步本地字体至云端？", "仅支持已设置标签的本地字体", "查看记录", "继续同步", SelfMessageBox.MessageBoxType.YesNoCancel);
                        if (dr == System.Windows.MessageBoxResult.Yes)
                        {
                            FontTagService.StartUploadFlow(ids);
                            Messenger.Default.Send<bool>(true, MessageToken.UploadFont);
                            Messenger.Default.Send<int>(1, MessageToken.OnUploadingFontForUI);
                        }
                        else if (dr == System.Windows.MessageBoxResult.No)
                        {
                            Messenger.Default.Send<bool>(false, MessageToken.UploadFont);
                        }
                        else
                            return;
                    }
                    else
                    {
                        // The plain confirmation starts the flow only on true; any other answer
                        // does nothing.
                        if (SelfMessageBox.Show("是否同步本地字体至云端？", "仅支持已设置标签的本地字体", SelfMessageBox.MessageBoxType.YesAndNo) == true)
                        {
                            FontTagService.StartUploadFlow(ids);
                            Messenger.Default.Send<bool>(true, MessageToken.UploadFont);
                            Messenger.Default.Send<int>(1, MessageToken.OnUploadingFontForUI);
                        }


                    }
                }
            }
            catch (Exception err)
            {
                // Errors from the service, including StartUploadFlow, end up here; web exceptions
                // are ignored without a log.
                if (!err.GetType().Equals(typeof(System.Net.WebException)))
                    LoggerHelper.WriteError(err.ToString(), "字体上传失败", "我的字库", ErrorLevel.Normal, FontPlusUser.GetInstance().Token);
            }
            
        }

        /// <summary>
        /// 读取上传状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReadDataTimer_Tick(object sender, EventArgs e)
        {
            // Polls the upload state every tick. Writing 0 stops the timer through the
            // IsUploadingFont setter, and the explicit Stop below repeats that.
            IsUploadingFont = CloudSynchronizationConfig.GetInstance().HasUploadFlow;
            if (IsUploadingFont == 0)
            {
                _fontInfoTimer.Stop();
            }
        }
        #endregion
    }
}
