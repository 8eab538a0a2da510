/*
 * Backs the user center panel by copying account data from the FontPlusUser singleton into
 * bindable properties and shaping counters for display. It also loads the avatar and the first
 * released aggregation. The constructor only wires commands; nothing is shown until Init runs, and
 * GetUser runs Init again after a successful login. Init sets most values directly, then queues a
 * thread-pool callback that posts the avatar and release list work back to the WPF dispatcher.
 * Commands open web pages through OpenBrowser's three fallbacks, show the login dialog, or send
 * MvvmLight Messenger messages that other view models handle.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using EvriVio.Client.Controls;
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.FontLogic;
using EvriVio.FontLogic.Info;
using EvriVio.Client.UIInteraction;
using EvriVio.FontLogic.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using Application = System.Windows.Application;
using System.Windows.Media.Imaging;
using EvriVio.Client.View;
using System.Diagnostics;

namespace EvriVio.Client.ViewModel
{
    public class UserCenterViewModel : ViewModelBase
    {
        /// <summary>
        /// Bindable wrapper around one FontAggregation; the constructor copies its fields and keeps
        /// the aggregation itself so the More command can send it on.
        /// </summary>
        public class MyRelease :ViewModelBase
        {
            private string _name;
            private int _count;
            private string _img;
            private FontAggregation _aggregation;
            /// <summary>
            /// These defaults only hold until the constructor overwrites them with the
            /// aggregation's values.
            /// </summary>
            private string _ispublish = "";
            private string _isencrypt = "0";
            private string _reason = "";
            private int _visitNo = 0;
            /// <summary>
            /// A plain auto-property, so changing it after construction raises no PropertyChanged,
            /// unlike the notifying properties below.
            /// </summary>
            public string IsDefault { get; set; } = "0";

            public MyRelease(FontAggregation aggregation)
            {
                // Both the aggregation and its FontIdList are dereferenced here, so neither may be
                // null.
                Count = aggregation.FontIdList.Count;
                AggregationName = aggregation.AggregationName;
                Img = aggregation.img;
                IsDefault = aggregation.is_default;
                ID = aggregation.AggregationId;
                IsPublish = aggregation.is_publish;
                IsEncrypt = aggregation.is_encrypt;
                Reason = aggregation.reason;
                VisitNo = aggregation.VisitNum;
                _aggregation = aggregation;
                // Sends the wrapped aggregation as object under the AggregationDetail token; only
                // recipients registered for object with that token receive it.
                More=new RelayCommand(()=>
                {
                    Messenger.Default.Send<object>(_aggregation, MessageToken.AggregationDetail);
                });
            }

            public string AggregationName
            {
                get { return _name; }
                set { 
                    _name = value;
                    RaisePropertyChanged(() => AggregationName);
                }
            }

            public int Count
            {
                get { return _count; }
                set
                {
                    _count = value;
                    RaisePropertyChanged(() => Count);
                }
            }

            public string Img
            {
                get { return _img; }
                set
                {
                    _img = value;
                    RaisePropertyChanged(() => Img);
                }
            }

            public string IsPublish
            {
                get => _ispublish;
                set
                {
                    _ispublish = value;
                    RaisePropertyChanged(() => IsPublish);
                }
            }

            /// <summary>
            /// Set once in the constructor and raises no change notification.
            /// </summary>
            public string ID { get; set; }
            public string IsEncrypt
            {
                get => _isencrypt;
                set
                {
                    _isencrypt = value;
                    RaisePropertyChanged(() => IsEncrypt);
                }
            }

            public string Reason
            {
                get => _reason;
                set
                {
                    _reason = value;
                    RaisePropertyChanged(() => Reason);
                }
            }

            public int VisitNo
            {
                get { return _visitNo; }set
                {
                    _visitNo = value;
                    RaisePropertyChanged(() => VisitNo);
                }
            }

            public RelayCommand More { get; }
        }

        private BitmapImage _userHeadImg;
        /// <summary>
        /// The counters are strings because Init shortens values above 9999 to a one-decimal figure
        /// with a "w" suffix.
        /// </summary>
        private string _fontUseNo = "0";
        private string _fontCollectNo = "0";
        private int _myReleaseNo = 0;
        private string _userHead = "";
        private string _userName = "";
        private string _userType = "";
        private string _softVersion = "";
        private bool _isUserLogin = false;
        private bool _showReleaseButton = false;
        private int _shoppingOrderNum = 0;
        private string _memberUserExpire = "";
        private string _vipCompany = "";
        private string _praiseNo = "";
        private bool _hasMobile = true;//是否绑定手机
        private bool _hasMemberActivity = false;
        private string _enterpriseManageUrl = "";
        private string _MemberActivityTextOfMobile = "";
        private string _memberPayUrl = "";
        /// <summary>
        /// 我的发布列表
        /// </summary>
        public ObservableCollection<MyRelease> MyReleaseList { get; } = new ObservableCollection<MyRelease>();

        private bool _isMemberUser = false;
        #region 绑定的数据
        /// <summary>
        /// Counts every release of the user, even though MyReleaseList shows only the first.
        /// </summary>
        public int MyReleaseNo
        {
            get { return _myReleaseNo; }
            set
            {
                _myReleaseNo = value;
                RaisePropertyChanged(() => MyReleaseNo);
            }
        }
        public string FontUseNo
        {
            get { return _fontUseNo; }
            set
            {
                _fontUseNo = value;
                RaisePropertyChanged(() => FontUseNo);
            }
        }
        public string FontCollectNo
        {
            get { return _fontCollectNo; }
            set
            {
                _fontCollectNo = value;
                RaisePropertyChanged(() => FontCollectNo);
            }
        }
        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                RaisePropertyChanged(() => UserName);
            }
        }
        public string UserHead
        {
            get { return _userHead; }
            set
            {
                _userHead = value;
                RaisePropertyChanged(() => UserHead);
            }
        }
        public string UserType
        {
            get { return _userType; }
            set
            {
                _userType = value;
                RaisePropertyChanged(() => UserType);
            }
        }

        public bool IsMemberUser
        {
            get { return _isMemberUser; }set
            {
                _isMemberUser = value;
                RaisePropertyChanged(() => IsMemberUser);
            }
        }
        public BitmapImage UserHeadImg
        {
            get { return _userHeadImg; }
            set
            {
                _userHeadImg = value;
                RaisePropertyChanged(() => UserHeadImg);
            }
        }
        public string SoftVersion
        {
            get { return _softVersion; }
            set
            {
                _softVersion = value;
                RaisePropertyChanged(() => SoftVersion);
            }
        }
        /// <summary>
        /// 用户是否登录
        /// </summary>
        public bool IsUserLogin
        {
            get { return _isUserLogin; }
            set
            {
                _isUserLogin = value;
                RaisePropertyChanged(() => IsUserLogin);
            }
        }

        public bool ShowReleaseButton
        {
            get { return _showReleaseButton; }
            set
            {
                _showReleaseButton = value;
                RaisePropertyChanged(() => ShowReleaseButton);
            }
        }

        public int ShoppingOrderNum
        {
            get { return _shoppingOrderNum; }
            set{
                _shoppingOrderNum = value;
                RaisePropertyChanged(() => ShoppingOrderNum);
            }
        }

        public string MemberUserExpire
        {
            get { return _memberUserExpire; }
            set{
                _memberUserExpire = value;
                RaisePropertyChanged(()=>MemberUserExpire);
            }
        }

        public string VipCompany
        {
            get { return _vipCompany; }
            set{
                _vipCompany = value;
                RaisePropertyChanged(()=>VipCompany);
            }
        }

        public string PraiseNo
        {
            get { return _praiseNo; }
            set{
                _praiseNo = value;
                RaisePropertyChanged(()=>PraiseNo);
            }
        }

        /// <summary>
        /// Set to false in Init when the singleton's Telephone is null or empty.
        /// </summary>
        public bool HasMobile
        {
            get { return _hasMobile; }
            set{
                _hasMobile = value;
                RaisePropertyChanged(()=>HasMobile);
            }
        }

        /// <summary>
        /// MemberActivityTextOfMobile is only rewritten while this is true; otherwise the text
        /// keeps its earlier value.
        /// </summary>
        public bool HasMemberActivity
        {
            get { return _hasMemberActivity; }set
            {
                _hasMemberActivity = value;
                RaisePropertyChanged(() => HasMemberActivity);
            }
        }

        public string MemberActivityTextOfMobile
        {
            get { return _MemberActivityTextOfMobile; }
            set
            {
                _MemberActivityTextOfMobile = value;
                RaisePropertyChanged(() => MemberActivityTextOfMobile);
            }
        }

        public string EnterpriseManageUrl
        {
            get { return _enterpriseManageUrl; }set
            {
                _enterpriseManageUrl = value;
                RaisePropertyChanged(() => EnterpriseManageUrl);
            }
        }

        /// <summary>
        /// Stays empty unless GetMemberPayUrl finds an "open_member" tip.
        /// </summary>
        public string MemberPayUrl
        {
            get { return _memberPayUrl; }set
            {
                _memberPayUrl = value;
                RaisePropertyChanged(() => MemberPayUrl);
            }
        }

        #endregion
        #region Command
        public RelayCommand Logout { get; }

        public RelayCommand Settings { get; }

        public RelayCommand Help { get; }

        public RelayCommand PasswordChange { get; }

        public RelayCommand UserCheck { get; }

        public RelayCommand Release { get; }

        public RelayCommand MyOrder { get; }

        public RelayCommand Upgrade { get; }

        #endregion Command

        public Action OnClose = null;

        /// <summary>
        /// Only creates the commands; the bound data stays at its field defaults until Init is
        /// called.
        /// </summary>
        public UserCenterViewModel()
        {
            Logout = new RelayCommand(UserLogout);
            Settings = new RelayCommand(() =>
            {
                // Settings and PasswordChange open their pages only when logged in; otherwise they
                // fall back to the login dialog through GetUser.
                if (IsUserLogin)
                    OpenBrowser(FontPlusUser.GetInstance().SelfInfoUrl);
                else
                    GetUser();
            });
            Help = new RelayCommand(() =>
            {
                OpenBrowser(FontPlusUser.GetInstance().HelpUrl);
            });
            PasswordChange = new RelayCommand(() =>
            {
                if (IsUserLogin)
                    OpenBrowser(FontPlusUser.GetInstance().UpdatePasswordUrl);
                else
                    GetUser();
            });
            UserCheck = new RelayCommand(GetUser);
            Release = new RelayCommand(() =>
            {
                // The empty string is only a payload; receivers react to the AggregationRelease
                // token.
                Messenger.Default.Send<object>("", MessageToken.AggregationRelease);
            });
            MyOrder = new RelayCommand(GetMyOrder);
            Upgrade = new RelayCommand(UpgradeToEnterprise);
        }

        /// <summary>
        /// Can be called repeatedly; each call overwrites the bound values from the current
        /// singleton state, and GetUser uses this after login.
        /// </summary>
        public void Init()
        {
            // Login state depends only on whether the stored token is non-empty.
            IsUserLogin = !string.IsNullOrEmpty(FontPlusUser.GetInstance().Token);
            UserHead = FontPlusUser.GetInstance().UserHeadImg;
            UserName = FontPlusUser.GetInstance().UserName;
            // UserType and IsMemberUser are refreshed only when VersionHandle is 2; in every other
            // case they keep their previous values.
            if (FontPlusUser.GetInstance().VersionHandle == 2)
            {
                UserType = FontPlusUser.GetInstance().VipType;
                IsMemberUser = FontPlusUser.GetInstance().MemberJust() > 0 ? true : false;
            }
            // Falls back to "0.0.0" when the configuration has no Version entry.
            SoftVersion = AppConfig.GetValue("Version") != null ? AppConfig.GetValue("Version") : "0.0.0";
            ShoppingOrderNum = FontPlusUser.GetInstance().ShoppingOrderNumber;
            EnterpriseManageUrl=FontPlusUser.GetInstance().VipCompanyManagementUrl;

            try
            {
                LoginService.UserStatistics userStatistics = LoginService.GetUserStatistics();
                // Example: 12345 downloads gives 12345 / 10000.0 = 1.2345, which rounds to 1.2 and
                // shows as "1.2w", while 9999 stays "9999". Math.Round rounds midpoints to even,
                // and the decimal separator follows the current culture.
                FontUseNo = userStatistics.DowloadFontsNum <= 9999 ? userStatistics.DowloadFontsNum.ToString() :
                    Math.Round(userStatistics.DowloadFontsNum / 10000.0d, 1).ToString() + "w";
                FontCollectNo = userStatistics.CollectionFontsNum <= 9999 ? userStatistics.CollectionFontsNum.ToString() :
                    Math.Round(userStatistics.CollectionFontsNum / 10000.0d, 1).ToString() + "w";
            }
            catch
            {

            }

            // Each step runs in order inside one try, so a failure skips every later step. For
            // example, a null PraiseFontidList leaves HasMobile, the activity text and the pay URL
            // unchanged, and the error is only logged at Ignore level.
            try
            {
                MemberUserExpire = FontPlusUser.GetInstance().MemberUserExpire;
                VipCompany = FontPlusUser.GetInstance().VipCompany;
                PraiseNo = FontPlusUser.GetInstance().PraiseFontidList.Count <= 9999 ? FontPlusUser.GetInstance().PraiseFontidList.Count.ToString() :
                    Math.Round(FontPlusUser.GetInstance().PraiseFontidList.Count / 10000.0d, 1).ToString() + "w";
                HasMobile = string.IsNullOrEmpty(FontPlusUser.GetInstance().Telephone) ? false : true;
                HasMemberActivity = MemberFontViewModel.HasMemberActivity();
                if(HasMemberActivity)
                    MemberActivityTextOfMobile = "赠" + MemberFontViewModel.GetMemberActivityDays() +"天会员试用";
                GetMemberPayUrl();
            }
            catch (Exception e)
            {
                LoggerHelper.WriteError(e.ToString(), "个人中心会员活动错误", "个人中心", ErrorLevel.Ignore, FontPlusUser.GetInstance().Token, "");
            }

            // Runs on a pool thread and installs a dispatcher context for the application
            // dispatcher. It then posts the avatar and release work to that dispatcher, so the
            // bound image and the ObservableCollection change on the UI thread. Init returns
            // before this work runs.
            WaitCallback call = a =>
            {
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl =>
                {
                    if (!string.IsNullOrEmpty(UserHead))
                    {
                        try
                        {
                            // Loading the cached image may throw; in that case, and when UserHead
                            // is empty, the packaged default avatar is used.
                            UserHeadImg = ImageCache.LoadLocalImageSource(UserHead);
                        }
                        catch
                        {
                            UserHeadImg = new BitmapImage(new Uri("pack://application:,,,/Image/DefaultUser.png"));
                        }
                    }
                    else
                    {
                        UserHeadImg = new BitmapImage(new Uri("pack://application:,,,/Image/DefaultUser.png"));
                    }
                    // Called inside the posted delegate so that MyReleaseList is cleared and
                    // filled on the dispatcher thread.
                    GetMyRelease();
                }, null);
            };
            // UnsafeQueueUserWorkItem does not carry the caller's execution context over to the
            // pool thread.
            ThreadPool.UnsafeQueueUserWorkItem(call, null);
        }

        private void GetMyRelease()
        {
            // Only the first aggregation is wrapped for display, while MyReleaseNo reports the
            // size of the whole list. Each Init shows it anew.
            MyReleaseList.Clear();
            if (FontPlusUser.GetInstance().MyReleaseList.Count > 0)
            {
                MyRelease release = new MyRelease(FontPlusUser.GetInstance().MyReleaseList[0]);
                MyReleaseList.Add(release);
            }
            MyReleaseNo = FontPlusUser.GetInstance().MyReleaseList.Count;
            // The release button is shown only when the user has no releases at all.
            ShowReleaseButton = FontPlusUser.GetInstance().MyReleaseList.Count == 0;
        }

        /// <summary>
        /// Does nothing when already logged in. Otherwise it shows a modal login window owned by
        /// the active window and reloads everything through Init only when the dialog returns true.
        /// </summary>
        private void GetUser()
        {
                if (!IsUserLogin)
                {
                    var login = new LoginWindow(LoginOrigin.Default);
                    login.Owner = App.ActiveWindow;
                    login.ShowDialog();
                    if(login.DialogResult == true)
                    {
                        Init();
                    }
                }
        }

        private void UserLogout()
        {
            // Logout happens only after the user confirms in the Yes/No box.
            var re = SelfMessageBox.Show("确认要退出登录吗？",
                SelfMessageBox.MessageBoxType.YesAndNo);
            if (re == true)
            {
                // The token is read before UserLogout is called, so the UserLogout message carries
                // the token as it was before logging out.
                string token = FontPlusUser.GetInstance().Token;
                FontPlusUser.GetInstance().UserLogout();
                Messenger.Default.Send<object>(token, MessageToken.UserLogout);
            }
        }

        private void GetMyOrder()
        {
            // Only when VersionHandle is 1 is the order badge cleared, both in the singleton and
            // in the bound property, before the order page opens.
            if (FontPlusUser.GetInstance().VersionHandle == 1)
            {
                FontPlusUser.GetInstance().ShoppingOrderNumber = 0;
                ShoppingOrderNum = 0;
            }

            OpenBrowser(FontPlusUser.GetInstance().ShoppingOrderUrl);
        }

        /// <summary>
        /// Reads the default value of the http open command under HKEY_CLASSES_ROOT to find the
        /// browser executable. Any exception here reaches OpenBrowser's next fallback.
        /// </summary>
        private static void OpenBrowserByRegistry(string url)
        {
            RegistryKey hKey = Registry.ClassesRoot.OpenSubKey("http\\shell\\open\\command\\");
            if (hKey != null)
            {
                string command = hKey.GetValue("").ToString();
                // Looks for ".exe" first and then ".EXE"; other mixed casings are not matched.
                int pos = command.IndexOf(".exe", StringComparison.Ordinal);
                if (pos == -1)
                {
                    pos = command.IndexOf(".EXE", StringComparison.Ordinal);
                }
                // Expects a quoted path first. For "\"C:\b.exe\" %1", ".exe" starts at index 5,
                // and Substring(1, 8) takes the eight characters after the quote, giving C:\b.exe.
                string s1 = command.Substring(1, pos + 3);
                Process.Start(s1, url);
            }
            else
            {
                // With no registry entry, the URL is handed to the shell as in OpenBrowser's first
                // attempt.
                Process.Start(url);
            }
        }

        /// <summary>
        /// Ignores null or empty URLs. It tries the shell's default handler, then the
        /// registry-derived browser, then iexplore.exe, each only after the one before it throws.
        /// Only the last failure is logged; nothing is thrown back to the caller.
        /// </summary>
        public static void OpenBrowser(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                try
                {
                    Process.Start(url);
                }
                catch (Exception)
                {
                    try
                    {
                        OpenBrowserByRegistry(url);
                    }
                    catch (Exception)
                    {
                        try
                        {
                            Process.Start(@"iexplore.exe", url);
                        }
                        catch (Exception inputerrex)
                        {
                            LoggerHelper.WriteError("IE、注册表、默认都不行 " + inputerrex.ToString(), "打开外部浏览器错误", "主程序", ErrorLevel.Filter, "", url);
                        }
                    }
                }
            }
        }

        private void UpgradeToEnterprise()
        {
            // Opens nothing when VipUrl is empty.
            if (!string.IsNullOrEmpty(FontPlusUser.GetInstance().VipUrl))
            {
                OpenBrowser(FontPlusUser.GetInstance().VipUrl);
            }
        }

        /// <summary>
        /// Uses the first tip named "open_member". TrimEnd removes any trailing '?' characters, and
        /// a time parameter with the current millisecond (0 to 999) is added, so "pay?" becomes
        /// "pay?time=437". When Init calls this, any exception is logged by Init's catch.
        /// </summary>
        public void GetMemberPayUrl()
        {
            if (FontPlusUser.GetInstance().MemberActivityTipsList.Count == 0)
                return;
            int index = FontPlusUser.GetInstance().MemberActivityTipsList.FindIndex(m => m.name == "open_member");
            if (index < 0)
                return;
            MemberPayUrl =
                FontPlusUser.GetInstance().MemberActivityTipsList[index]
                    .user_center_url.TrimEnd(new char[] { '?' }) + "?time=" + DateTime.Now.Millisecond;
        }
    }
}
