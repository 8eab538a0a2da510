/*
 * Backs a user-center panel with profile fields, statistics counters, a short release list and
 * commands bound to the view. Init reads the shared user singleton and fetches statistics. It then
 * posts work back to the UI dispatcher, which loads the avatar and fills the release list. The
 * commands open web pages through OpenBrowser or show a modal login that re-runs Init on success.
 * Other commands log out after confirmation or send Messenger.Default messages for other views to
 * handle.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.View;
using EvriVio.Client.Controls;
using EvriVio.Client.Service;
using System.Threading;
using EvriVio.FontLogic.Info;
using Microsoft.Win32;
using EvriVio.FontLogic.Utils;

namespace EvriVio.Client.ViewModel
{
    public class UserCenterViewModel : ViewModelBase
    {
        /// <summary>
        /// Items are only ever added, by GetMyRelease; nothing in this class removes them.
        /// </summary>
        public ObservableCollection<MyRelease> MyReleaseList { get; } = new ObservableCollection<MyRelease>();

        /// <summary>
        /// Wraps one FontAggregation by copying its fields into change-notifying properties. The
        /// More command sends the wrapped aggregation with the AggregationDetail token so a
        /// registered listener can show its details.
        /// </summary>
        public class MyRelease : ViewModelBase
        {
            public MyRelease(Entity.FontAggregation aggregation)
            {
                // Count is the number of font ids in the aggregation, so aggregation and its
                // FontIdList must be non-null here.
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

                More = new RelayCommand(() =>
                {
                    // Sends the entity rather than this wrapper, so the receiver gets the
                    // unmodified aggregation.
                    Messenger.Default.Send<object>(_aggregation, MessageToken.AggregationDetail);
                });
            }

            /// <summary>
            /// The publish and encrypt flags are kept as strings. The constructor overwrites all of
            /// these defaults.
            /// </summary>
            private string _name, _ispublish = "", _isencrypt = "0", _reason = "";
            public string AggregationName
            {
                get { return _name; }
                set { _name = value; RaisePropertyChanged(() => AggregationName); }
            }

            private int _count;
            public int Count
            {
                get { return _count; }
                set { _count = value; RaisePropertyChanged(() => Count); }
            }

            private string _img;
            public string Img
            {
                get { return _img; }
                set { _img = value; RaisePropertyChanged(() => Img); }

            }

            /// <summary>
            /// Unlike its neighbours, this property raises no change notification, so later
            /// assignments won't refresh bindings.
            /// </summary>
            public string IsDefault { get; set; } = "0";

            public string IsPublish
            {
                get { return _ispublish; }
                set { _ispublish = value; RaisePropertyChanged(() => IsPublish); }
            }
            public string IsEncrypt
            {
                get { return _isencrypt; }
                set { _isencrypt = value; RaisePropertyChanged(() => IsEncrypt); }
            }
            public string Reason
            {
                get { return _reason; }
                set { _reason = value; RaisePropertyChanged(() => Reason); }
            }

            private int _visitNo = 0;
            public int VisitNo
            {
                get { return _visitNo; }
                set { _visitNo = value; RaisePropertyChanged(() => VisitNo); }
            }

            public string ID { get; set; }
            public RelayCommand More { get; }
            private Entity.FontAggregation _aggregation;
        }

        /// <summary>
        /// Settings and PasswordChange fall back to GetUser when logged out. After a successful
        /// login they don't open the page, so the user must invoke the command again.
        /// </summary>
        public UserCenterViewModel()
        {
            Logout = new RelayCommand(UserLogout);
            Settings = new RelayCommand(() =>
            {
                if (IsUserLogin) OpenBrowser(Entity.FontPlusUser.GetInstance().SelfInfoUrl);
                else GetUser();
            });
            Help = new RelayCommand(() =>
            {
                OpenBrowser(Entity.FontPlusUser.GetInstance().HelpUrl);
            });
            PasswordChange = new RelayCommand(() =>
            {
                if (IsUserLogin) OpenBrowser(Entity.FontPlusUser.GetInstance().UpdatePasswordUrl);
                else GetUser();
            });
            UserCheck = new RelayCommand(GetUser);
            Release = new RelayCommand(() =>
          {
              // The empty string is only a payload; the AggregationRelease token is what the
              // listener reacts to.
              Messenger.Default.Send<object>("", MessageToken.AggregationRelease);
          });
            MyOrder = new RelayCommand(GetMyOrder);
        }

        private int _myReleaseNo = 0;
        public int MyReleaseNo
        {
            get { return _myReleaseNo; }
            set { _myReleaseNo = value; RaisePropertyChanged(() => MyReleaseNo); }
        }

        private int _fontUseNo = 0;
        public int FontUseNo
        {
            get { return _fontUseNo; }
            set { _fontUseNo = value; RaisePropertyChanged(() => FontUseNo); }
        }

        private int _fontCollectNo = 0;
        public int FontCollectNo
        {
            get { return _fontCollectNo; }
            set { _fontCollectNo = value; RaisePropertyChanged(() => FontCollectNo); }
        }

        private int _fontAggregationNo = 0;
        public int FontAggregationNo
        {
            get { return _fontAggregationNo; }
            set { _fontAggregationNo = value; RaisePropertyChanged(() => FontAggregationNo); }
        }

        private string _userName = "";
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; RaisePropertyChanged(() => UserName); }
        }

        private string _userHead = "";
        public string UserHead
        {
            get { return _userHead; }
            set { _userHead = value; RaisePropertyChanged(() => UserHead); }
        }

        private BitmapImage _userHeadImg;
        public BitmapImage UserHeadImg
        {
            get { return _userHeadImg; }
            set { _userHeadImg = value; RaisePropertyChanged(() => UserHeadImg); }
        }

        private string _softVersion = "";
        public string SoftVersion
        {
            get { return _softVersion; }
            set { _softVersion = value; RaisePropertyChanged(() => SoftVersion); }
        }

        private bool _isUserLogin = false;
        public bool IsUserLogin
        {
            get { return _isUserLogin; }
            set { _isUserLogin = value; RaisePropertyChanged(() => IsUserLogin); }
        }

        private bool _showReleaseButton = false;
        public bool ShowReleaseButton
        {
            get { return _showReleaseButton; }
            set { _showReleaseButton = value; RaisePropertyChanged(() => ShowReleaseButton); }
        }
        /// <summary>
        /// Mirrors the singleton's ShoppingOrderNumber in Init; GetMyOrder resets both copies to 0.
        /// </summary>
        private int _shoppingOrderNum = 0;

        public int ShoppingOrderNum
        {
            get { return _shoppingOrderNum; }
            set { _shoppingOrderNum = value; RaisePropertyChanged(() => ShoppingOrderNum); }
        }


        public RelayCommand Logout { get; }
        public RelayCommand Settings { get; }
        public RelayCommand Help { get; }
        public RelayCommand PasswordChange { get; }
        public RelayCommand UserCheck { get; }
        public RelayCommand Release { get; }
        public RelayCommand MyOrder { get; }

        /// <summary>
        /// Invoked after a confirmed logout so the hosting view can close; left null, logout still
        /// completes.
        /// </summary>
        public Action OnClose = null;

        /// <summary>
        /// May run more than once, since GetUser calls it again after a successful login, so every
        /// property is reassigned from the singleton.
        /// </summary>
        public void Init()
        {
            // Login state is decided solely by the presence of a non-empty token.
            IsUserLogin = !string.IsNullOrEmpty(Entity.FontPlusUser.GetInstance().Token);
            UserHead = Entity.FontPlusUser.GetInstance().UserHeadImg;
            UserName = Entity.FontPlusUser.GetInstance().UserName;
            // Falls back to "0.0.0" when the Version setting is missing.
            SoftVersion = FontLogic.Info.AppConfig.GetValue("Version") != null ? FontLogic.Info.AppConfig.GetValue("Version") : "0.0.0";
            ShoppingOrderNum = Entity.FontPlusUser.GetInstance().ShoppingOrderNumber;

            // Any failure fetching statistics is swallowed, so the counters keep their previous
            // values: 0 on first use.
            try
            {
                var num = LoginService.GetUserStatistics();
                FontUseNo = num.DowloadFontsNum;
                FontAggregationNo = num.AggregationNum;
                FontCollectNo = num.CollectionFontsNum;
            }
            catch { }
            // The work item only installs a dispatcher context and posts back, so the body runs on
            // the UI thread after Init has returned. This keeps the BitmapImage and the bound
            // collection on the thread that owns them.
            WaitCallback method = new WaitCallback(delegate (object a)
            {
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(delegate (object pl)
                {
                    if (!string.IsNullOrEmpty(UserHead))
                    {
                        try
                        {
                            UserHeadImg = ImageCache.LoadLocalImageSource(UserHead);
                        }
                        catch
                        {
                            // Any failure loading the cached avatar falls back to the default
                            // image packaged in the application.
                            UserHeadImg = new BitmapImage(new Uri("pack://application:,,,/Image/DefaultUser.png"));
                        }
                    }
                    else
                    {
                        UserHeadImg = new BitmapImage(new Uri("pack://application:,,,/Image/DefaultUser.png"));
                    }

                    GetMyRelease();
                }, null);
            });
            ThreadPool.UnsafeQueueUserWorkItem(method, null);
        }

        /// <summary>
        /// Shows only the first release but reports the full count. With three releases, one item
        /// is added, MyReleaseNo becomes 3 and ShowReleaseButton is false. With none, nothing is
        /// added and the release button is shown.
        /// </summary>
        void GetMyRelease()
        {
            if (Entity.FontPlusUser.GetInstance().MyReleaseList.Count > 0)
            {
                MyRelease fa = new MyRelease(Entity.FontPlusUser.GetInstance().MyReleaseList[0]);
                MyReleaseList.Add(fa);
            }
            MyReleaseNo = Entity.FontPlusUser.GetInstance().MyReleaseList.Count;
            ShowReleaseButton = Entity.FontPlusUser.GetInstance().MyReleaseList.Count == 0;
        }

        /// <summary>
        /// Does nothing when already logged in. Otherwise it blocks on the modal login window,
        /// which is owned by the active window, and refreshes only when the dialog result is true.
        /// </summary>
        void GetUser()
        {
            if (!IsUserLogin)
            {
                LoginWindow login = new LoginWindow();
                login.Owner = App.ActiveWindow;
                login.ShowDialog();
                if (login.DialogResult == true)
                {
                    Init();
                }
            }
        }

        void UserLogout()
        {
            // Nothing changes unless the user confirms in the dialog.
            if (SelfMessageBox.Show("确认要退出登录吗？", SelfMessageBox.MessageBoxType.YesAndNo) == true)
            {
                // The singleton is cleared first, then the cached user record is read and saved
                // back with both flags set to true.
                Entity.FontPlusUser.GetInstance().UserLogout();
                UserCache cache = UserCache.GetUser();
                UserCache.SaveUserInfoToCache(cache, true, true);
                // Sends this view model as the payload so UserLogout listeners can identify the
                // sender.
                Messenger.Default.Send<object>(this, MessageToken.UserLogout);
                OnClose?.Invoke();
            }
        }

        /// <summary>
        /// Clears the order badge locally before calling the service, so the badge stays cleared
        /// even if that call throws. The browser opens regardless of the call's outcome.
        /// </summary>
        void GetMyOrder()
        {
            Entity.FontPlusUser.GetInstance().ShoppingOrderNumber = 0;
            ShoppingOrderNum = 0;
            try
            {
                Service.ShoppingService.AuthorzationOrderClick(Entity.FontPlusUser.GetInstance().Token);
            }
            catch
            { }
            OpenBrowser(Entity.FontPlusUser.GetInstance().ShoppingOrderUrl);
        }

        /// <summary>
        /// Finds the executable registered as the http open handler and launches it with the URL.
        /// For a stored command such as "C:\B\b.exe" -- "%1", ".exe" is found at index 8, and
        /// Substring(1, 11) yields C:\B\b.exe without the leading quote. This relies on the stored
        /// command beginning with a quoted path.
        /// </summary>
        private static void OpenBrowserByRegistry(string url)
        {
            //获取默认值
            RegistryKey rk = Registry.ClassesRoot.OpenSubKey("http\\shell\\open\\command\\");
            //若值存在：
            if (rk != null)
            {
                // An empty name reads the key's default value.
                string temp = rk.GetValue("").ToString();
                int num = temp.IndexOf(".exe", StringComparison.Ordinal);
                if (num == -1)
                {
                    // Only all-lowercase or all-uppercase extensions are matched.
                    num = temp.IndexOf(".EXE", StringComparison.Ordinal);
                }
                string path = temp.Substring(1, num + 3);

                Process.Start(path, url);
            }
            else
            {
                // Without the registry key, falls back to letting the shell resolve the URL.
                Process.Start(url);
            }
        }
        /// <summary>
        /// Tries three launch methods in order, moving on only when one throws: shell launch of the
        /// URL, the registered http handler, then iexplore.exe. A null or empty URL is ignored
        /// without logging.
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
                            Process.Start("iexplore.exe", url);
                        }
                        catch (Exception e)
                        {
                            // Logs only when all three methods have failed, recording the last
                            // exception and the URL.
                            LoggerHelper.WriteError(("IE、注册表、默认都不行 " + e), "打开外部浏览器错误", "主程序", ErrorLevel.HighLevelError, "", url);
                        }
                    }
                }
            }
        }
    }
}
