/*
 * Holds the page shown in the main window's frame. Most pages are created on first use and kept;
 * some are created anew each time. The constructor registers Messenger handlers that switch pages,
 * and each runs through OnUI so the change happens on the dispatcher thread. The constructor also
 * stores this instance in a static field so that the static UserLogin can raise its OnLogin event.
 * Init and InitAfterWindowLoaded run startup work. A UserLogin message starts UserInit on a
 * background task to load per-user data, and UserLogout drops the pages that must be rebuilt.
 */
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.View;
using EvriVio.Client.View.Aggregation;
using EvriVio.Client.View.FontCompletion;
using EvriVio.Client.View.FontTag;
using EvriVio.Client.View.Member;
using EvriVio.Client.View.OCR;
using EvriVio.Client.View.Shopping;
using EvriVio.FontLogic.Info;
using EvriVio.FontLogic.Service;
using EvriVio.FontLogic.Utils;
using EvriVio.GeneralTools.StaticMethod;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace EvriVio.Client.ViewModel
{
    /// <summary>
    /// 主窗口上下文：切换框架页面，运行启动与登录后的初始化，接收各页面发出的页面跳转消息
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// 主窗口的上下文，供静态的登录入口使用
        /// </summary>
        private static MainViewModel _current = null;

        /// <summary>
        /// Cached pages, null until first shown; font info, aggregation detail, shopping cart,
        /// authorization and release list pages are created anew each time.
        /// </summary>
        private CloudFontPage _cloudFontPage = null;
        private MemberFontPage _memberFontPage = null;
        private MyFontPage _myFontPage = null;
        private AggregationRecommendationPage _recommandPage = null;
        private FontCompletionPage _fontCompletionPage = null;
        private OCRImageImportPage _ocrImageImportPage = null;
        private OCRResultPage _ocrResultPage = null;
        private ConcernAggregationPage _myConcernPage = null;
        private EnterpriseFontPage _enterprisePage = null;
        private FontSearchPage _fontSearchPage = null;
        private SettingsPage _settingsPage = null;
        private UserCenterPage _userCenterPage = null;
        private WebInteraction _webInteraction = new WebInteraction();
        /// <summary>
        /// Created only when FeaturedFirstExpire &gt; 0, and never stopped here.
        /// </summary>
        private System.Timers.Timer _featuredFirstTimer = null;

        public event Action OnWindowClose;
        /// <summary>
        /// When a handler is attached, UserLogin raises this event instead of opening the login
        /// window through LoginViewModel.
        /// </summary>
        public event Action OnLogin;

        public MainViewModel()
        {
            // The most recently constructed instance is the one static calls use.
            _current = this;
            Messenger.Default.Register<SearchPageInfo>(this, MessageToken.ShowFontSearch, (info) => OnUI(() => ShowFontSearchPage(info)));
            Messenger.Default.Register<FontInfo>(this, MessageToken.FontInfo, (info) => OnUI(() => CurrentPage = new FontInfoPage(info)));
            Messenger.Default.Register<object>(this, MessageToken.AggregationDetail, (sender) => OnUI(() =>
            {
                FontAggregation aggregation = sender as FontAggregation;
                // A payload that is not a FontAggregation is ignored.
                if (aggregation == null) return;
                CurrentPage = new AggregationDetailPage(aggregation);
            }));
            Messenger.Default.Register<object>(this, MessageToken.AggregationRelease, (sender) => OnUI(() =>
            {
                FontAggregation aggregation = sender as FontAggregation;
                if (aggregation != null)
                {
                    // The page is cached on the aggregation object, so opening the same object
                    // again reuses its page.
                    if (aggregation.AgPage == null)
                        aggregation.AgPage = new FontAggregationPage(aggregation.AggregationId, AggregationMode.Collect);
                    CurrentPage = aggregation.AgPage;
                }
                else
                {
                    // A null payload opens a modal dialog that can go to the cloud font page.
                    FongAggregationMessageWindow win = new FongAggregationMessageWindow();
                    win.Owner = App.ActiveWindow;
                    win.GoCloud = ShowCloudFontPage;
                    win.ShowDialog();
                }
            }));
            Messenger.Default.Register<string>(this, MessageToken.AggregationShare, (id) => OnUI(() =>
            {
                FontAggregationShareWindow win = new FontAggregationShareWindow(id);
                win.Owner = App.ActiveWindow;
                win.ShowDialog();
            }));
            Messenger.Default.Register<object>(this, MessageToken.CloudFontShown, (sender) => OnUI(ShowCloudFontPage));
            Messenger.Default.Register<object>(this, MessageToken.ShowSettings, (sender) => OnUI(() =>
            {
                if (_settingsPage == null) _settingsPage = new SettingsPage();
                CurrentPage = _settingsPage;
            }));
            Messenger.Default.Register<object>(this, MessageToken.UserCenter, (sender) => OnUI(ShowUserCenterPage));
            // The bool payload is ignored; upload opens the same page as the user center.
            Messenger.Default.Register<bool>(this, MessageToken.UploadFont, (sender) => OnUI(ShowUserCenterPage));
            Messenger.Default.Register<object>(this, MessageToken.ShowMember, (sender) => OnUI(ShowMemberFontPage));
            Messenger.Default.Register<OCRMessage>(this, MessageToken.OCRResult, (message) => OnUI(() =>
            {
                // The result page is created once; later results are shown in it through
                // ShowResult.
                if (_ocrResultPage == null)
                    _ocrResultPage = new OCRResultPage(message);
                else
                    _ocrResultPage.ShowResult(message);
                CurrentPage = _ocrResultPage;
            }));
            Messenger.Default.Register<object>(this, MessageToken.ShowOCRImportPage, (sender) => OnUI(ShowOCRImageImportPage));
            // The true argument is MvvmLight's receiveDerivedMessagesToo flag.
            Messenger.Default.Register<object>(this, MessageToken.ShowShoppingCartPage, true, (sender) => OnUI(ShowShoppingCart));
            Messenger.Default.Register<object>(this, MessageToken.ShowAuthorzationList, (sender) => OnUI(() => CurrentPage = new AuthorzationCategoryPage()));
            Messenger.Default.Register<object>(this, MessageToken.ShowAuthorzationOrderPage, (sender) => OnUI(() => CurrentPage = new AuthorzationOrderPage()));
            Messenger.Default.Register<object>(this, MessageToken.ShoppingOrderWaitting, true, (sender) => OnUI(() => CurrentPage = new ShoppingOrderWaittingPage()));
            // 登录完成后，加载该用户的数据
            Messenger.Default.Register<object>(this, MessageToken.UserLogin, (sender) =>
            {
                // IsUserLogin has no setter, so it has to be raised by hand when the token
                // changes.
                RaisePropertyChanged(() => IsUserLogin);
                // UserInit makes network calls, so it runs off the dispatcher thread.
                Task.Factory.StartNew(() => UserInit(true));
            });
            // 我的字体与企业字库页在退出登录时注销了全部消息，下次打开时重建
            Messenger.Default.Register<object>(this, MessageToken.UserLogout, (sender) =>
            {
                // Nulling these makes the next ShowMyFontPage or ShowEnterprisePage build a new
                // page.
                _myFontPage = null;
                _enterprisePage = null;
                RaisePropertyChanged(() => IsUserLogin);
            });
        }

        #region 属性
        private Page _currentPage = null;
        /// <summary>
        /// 主窗口框架中显示的页面
        /// </summary>
        public Page CurrentPage
        {
            get { return _currentPage; }
            set
            {
                _currentPage = value;
                RaisePropertyChanged(() => CurrentPage);
            }
        }

        private bool _showMask = false;
        public bool ShowMask
        {
            get { return _showMask; }
            set
            {
                _showMask = value;
                RaisePropertyChanged(() => ShowMask);
            }
        }

        private bool _isCloudFontChecked = true;
        public bool IsCloudFontChecked
        {
            get { return _isCloudFontChecked; }
            set
            {
                _isCloudFontChecked = value;
                RaisePropertyChanged(() => IsCloudFontChecked);
            }
        }

        private bool _isShowScreen = false;
        public bool IsShowScreen
        {
            get { return _isShowScreen; }
            set
            {
                _isShowScreen = value;
                RaisePropertyChanged(() => IsShowScreen);
            }
        }

        public bool IsUserLogin
        {
            // Worked out from the token each time it is read.
            get { return !string.IsNullOrEmpty(FontPlusUser.GetInstance().Token); }
        }

        /// <summary>
        /// 侧栏头像：登录后打开个人中心
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand UserCenter { get; } = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
        {
            // The message is sent only if a token is present, possibly after the login window.
            if (UserLoginJust()) Messenger.Default.Send<object>(null, MessageToken.UserCenter);
        });

        /// <summary>
        /// 侧栏设置：打开设置页
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand Settings { get; } = new GalaSoft.MvvmLight.Command.RelayCommand(() => Messenger.Default.Send<object>(null, MessageToken.ShowSettings));
        #endregion

        #region 页面切换
        public void ShowCloudFontPage()
        {
            if (_cloudFontPage == null) _cloudFontPage = new CloudFontPage();
            CurrentPage = _cloudFontPage;
        }

        public void ShowMemberFontPage()
        {
            if (_memberFontPage == null) _memberFontPage = new MemberFontPage();
            CurrentPage = _memberFontPage;
        }

        public void ShowMyFontPage()
        {
            if (_myFontPage == null) _myFontPage = new MyFontPage();
            CurrentPage = _myFontPage;
        }

        public void ShowRecommandPage()
        {
            if (_recommandPage == null) _recommandPage = new AggregationRecommendationPage();
            CurrentPage = _recommandPage;
        }

        public void ShowFontCompletionPage()
        {
            if (_fontCompletionPage == null) _fontCompletionPage = new FontCompletionPage();
            CurrentPage = _fontCompletionPage;
        }

        public void ShowOCRImageImportPage()
        {
            if (_ocrImageImportPage == null) _ocrImageImportPage = new OCRImageImportPage();
            CurrentPage = _ocrImageImportPage;
        }

        public void ShowMyConcernPage()
        {
            if (_myConcernPage == null) _myConcernPage = new ConcernAggregationPage();
            CurrentPage = _myConcernPage;
        }

        public void ShowEnterprisePage()
        {
            if (_enterprisePage == null) _enterprisePage = new EnterpriseFontPage();
            CurrentPage = _enterprisePage;
        }

        public void ShowShoppingCart()
        {
            // A new cart page is built on each call.
            CurrentPage = new ShoppingCartPage();
        }

        /// <summary>
        /// 搜索页只有一个，已存在时它自己接收ShowFontSearch消息
        /// </summary>
        private void ShowFontSearchPage(SearchPageInfo info)
        {
            // The info argument is used only when the page is first created.
            if (_fontSearchPage == null) _fontSearchPage = new FontSearchPage(info);
            CurrentPage = _fontSearchPage;
        }

        /// <summary>
        /// 个人中心记住上一个页面，用于返回；其中的关注、收藏、发布列表入口切换到相应页面
        /// </summary>
        private void ShowUserCenterPage()
        {
            if (_userCenterPage == null)
            {
                _userCenterPage = new UserCenterPage();
                _userCenterPage.OnShowMyConcern = ShowMyConcernPage;
                _userCenterPage.OnShowMyCollect = ShowMyFontPage;
                // The release list page is created anew on each call.
                _userCenterPage.OnShowAggregationReleaseList = () => CurrentPage = new UserReleaseListPage();
            }
            // Only a different page is remembered, so the user center never records itself as the
            // page to return to.
            if (CurrentPage != null && CurrentPage != _userCenterPage)
                _userCenterPage.GetLast(CurrentPage);
            CurrentPage = _userCenterPage;
        }
        #endregion

        #region 初始化
        /// <summary>
        /// 窗口加载后：打开首页，上报启动，获取搜索推荐，定时刷新推荐位
        /// </summary>
        public void Init()
        {
            // The first page is shown at once; the server calls follow on a background task.
            ShowCloudFontPage();
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // A failed launch report is ignored, so the search recommendations are still
                    // fetched.
                    MainService.UserOpenSoftware(FontPlusUser.GetInstance().Token);
                }
                catch { }
                MainService.GetSearchRecommendData();
            });
            // 每 FeaturedFirstExpire 分钟刷新推荐位
            if (FontPlusUser.GetInstance().FeaturedFirstExpire > 0)
            {
                // Minutes are turned into milliseconds. Example: 30 gives 1,800,000 ms.
                // System.Timers.Timer repeats by default and raises Elapsed on a pool thread.
                _featuredFirstTimer = new System.Timers.Timer(FontPlusUser.GetInstance().FeaturedFirstExpire * 60 * 1000);
                _featuredFirstTimer.Elapsed += (s, e) => DataUpdateViewModel.GetFeaturedFirstData(true);
                _featuredFirstTimer.Start();
            }
        }

        /// <summary>
        /// 窗口显示后：合集标签，升级后的更新内容，以及由网页唤起时带来的参数
        /// </summary>
        public void InitAfterWindowLoaded()
        {
            try
            {
                // A failure here is only logged; the update notes and web parameter are still
                // handled.
                AggregationService.GetAggregationMark();
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "获取合集标签错误", "主程序", ErrorLevel.OnlyLog, FontPlusUser.GetInstance().Token);
            }
            // 升级后首次启动，显示本版本的更新内容
            if (Config.GetInstance().HasUpdate == "1")
            {
                try
                {
                    // The update notes are fetched for the version read from AppConfig, on the
                    // calling thread.
                    string content = DataUpdateService.GetUpdateData(AppConfig.GetValue("Version")).Content;
                    // The window is built through OnUI, so this method may be called off the
                    // dispatcher.
                    OnUI(() =>
                    {
                        UpdateLogWindow win = new UpdateLogWindow(content);
                        win.Owner = App.ActiveWindow;
                        win.Show();
                    });
                }
                catch (Exception ex)
                {
                    LoggerHelper.WriteError(ex.ToString(), "获取更新内容错误", "主程序", ErrorLevel.OnlyLog, FontPlusUser.GetInstance().Token);
                }
            }
            string webParameter = App.GetWebParameter();
            // Only a non-empty parameter is cleared and then passed on.
            if (!string.IsNullOrEmpty(webParameter))
            {
                App.ClearParameter();
                OnUI(() => CommunicationByWebBrowser(webParameter));
            }
        }

        /// <summary>
        /// 获取会员活动配置，需要时弹出活动窗口
        /// </summary>
        public void MemberActivityInit(bool showWindow)
        {
            try
            {
                List<MainService.MemberActivityTips> tips = MainService.GetMemberActivityTips();
                // Cleared even when the answer is null, which leaves the list empty; an exception
                // thrown before this line keeps the old entries.
                FontPlusUser.GetInstance().MemberActivityTipsList.Clear();
                if (tips != null)
                    FontPlusUser.GetInstance().MemberActivityTipsList.AddRange(tips);
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "获取会员活动错误", "主程序", ErrorLevel.OnlyLog, FontPlusUser.GetInstance().Token);
            }
            // With showWindow false, only the tips list is refreshed.
            if (!showWindow) return;
            OnUI(() =>
            {
                // The member font message appears only when no activity window was shown and the
                // open_member activity is new.
                if (!MemberFontViewModel.ShowMemberActivityWindow() && MainService.HasNewFontActivity("open_member"))
                    MemberFontMessageWindow.ShowMemberFontMessage();
            });
        }

        /// <summary>
        /// 用户数据：设置、会员扩展信息、标签、关注与发布的合集、点赞、购物车、网页激活的字体
        /// </summary>
        public void UserInit(bool isLogin)
        {
            // Does nothing when no token is present.
            if (!IsUserLogin) return;
            // Only a login sends the launch report again; at startup Init has already sent it.
            if (isLogin)
            {
                try
                {
                    MainService.UserOpenSoftware(FontPlusUser.GetInstance().Token);
                }
                catch { }
            }
            // Calls outside a try let an exception end UserInit and skip every later step.
            MainService.GetUserSettingsData();
            try
            {
                FontPlusUser.GetInstance().GetUserExtendInfo();
            }
            catch { }
            FontTagService.GetUserFontTagListData();
            AggregationService.GetUserAggregationListData();
            AggregationService.GetMyReleaseAggregationData();
            try
            {
                FontService.GetMyPraiseFonts();
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "获取点赞字体错误", "主程序", ErrorLevel.OnlyLog, FontPlusUser.GetInstance().Token);
            }
            GetShoppingCartFontList();
            _webInteraction.SelfWebActivateFontCollation(true);
            _webInteraction.SelfActivateFontDownloading();
        }
        #endregion

        #region 窗口与消息
        /// <summary>
        /// 网页唤起（evrivio://）传来的消息
        /// </summary>
        public void CommunicationByWebBrowser(string msg)
        {
            // The server report runs in the background with errors ignored; the local handling
            // runs at once on the caller's thread.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    MainService.CommunicationByWebBrowser(msg);
                }
                catch { }
            });
            _webInteraction.WebInfoAnalysis(msg);
        }

        /// <summary>
        /// 有待上传的本地字体而上传程序（EvriVio.FontService）未运行时，启动它
        /// </summary>
        public void UploadServiceJust()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The uploader starts if the upload flow count is above zero or any font is
                    // still uploading.
                    if (CloudSynchronizationConfig.GetInstance().HasUploadFlow > 0 || FontTagService.HasUploadingFont())
                        ValnoNix.StartProgram("EvriVio.FontService");
                }
                catch { }
            });
        }

        /// <summary>
        /// 字体安装程序上传完成：刷新标签，更新上传状态
        /// </summary>
        public void UploadFontOver()
        {
            FontTagService.RefreshUserFontTagListData();
            // Sent so that the open tag pages reload their fonts.
            Messenger.Default.Send<object>(null, MessageToken.RefreshAllFontsOfFontTag);
        }

        /// <summary>
        /// 窗口最小化后回收内存
        /// </summary>
        public void SetWindowIdle()
        {
            MemoryGC.ClearMemory();
        }

        /// <summary>
        /// 退出前上报本次使用时长
        /// </summary>
        public void SignOut()
        {
            try
            {
                // Seconds since StartTime, rounded by Convert.ToInt64. Example: 3599.6 s gives
                // 3600.
                var time = Convert.ToInt64((DateTime.Now.Subtract(FontPlusUser.GetInstance().StartTime)).TotalSeconds);
                Proxy.UserLengthOfTime(time, FontPlusUser.GetInstance().Token);
            }
            catch { }
        }

        public void WindowClose()
        {
            OnWindowClose?.Invoke();
        }
        #endregion

        #region 静态
        /// <summary>
        /// 打开登录窗口
        /// </summary>
        public static void UserLogin()
        {
            // Falls back to LoginViewModel when no instance exists or no handler is attached to
            // OnLogin.
            if (_current != null && _current.OnLogin != null)
                _current.OnLogin();
            else
                LoginViewModel.UserLoginJust(LoginOrigin.Default);
        }

        /// <summary>
        /// 已登录返回true，否则弹出登录窗口，登录成功返回true
        /// </summary>
        public static bool UserLoginJust()
        {
            if (!string.IsNullOrEmpty(FontPlusUser.GetInstance().Token)) return true;
            LoginViewModel.UserLoginJust(LoginOrigin.Default);
            // The token is checked again after LoginViewModel.UserLoginJust returns, so the result
            // tells whether a login took place.
            return !string.IsNullOrEmpty(FontPlusUser.GetInstance().Token);
        }

        /// <summary>
        /// 从服务器刷新购物车中的字体id
        /// </summary>
        public static void GetShoppingCartFontList()
        {
            // Without a token, the cart list is left as it is.
            if (string.IsNullOrEmpty(FontPlusUser.GetInstance().Token)) return;
            try
            {
                JObject json = JObject.Parse(ShoppingService.GetShoppingCartData(FontPlusUser.GetInstance().Token));
                // Cleared only after the reply parses, so a failed request keeps the old ids.
                FontPlusUser.GetInstance().ShoppingFontList.Clear();
                // Empty entries are skipped. Example: "12,,34," gives 12 and 34. A non-numeric id
                // throws and is logged, keeping the ids added before it.
                if (json["fids"] != null)
                    foreach (string fid in json["fids"].ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        FontPlusUser.GetInstance().ShoppingFontList.Add(Convert.ToInt32(fid));
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "获取购物车错误", "购物车", ErrorLevel.OnlyLog, FontPlusUser.GetInstance().Token);
            }
        }
        #endregion

        private static void OnUI(Action action)
        {
            // With no WPF application, or on the dispatcher thread, the action runs inline;
            // otherwise Invoke blocks until it has run.
            if (Application.Current == null || Application.Current.Dispatcher.CheckAccess())
                action();
            else
                Application.Current.Dispatcher.Invoke(action);
        }
    }
}
