/*
 * Runs the view model behind a login dialog. It covers password login, phone registration with a
 * texted code, phone binding, a login in a browser window, and a polled QR-code login. The
 * constructor builds commands that route UI actions to private handlers. Each login path turns the
 * server reply into a UserInfo, posts it to the dispatcher for FontPlusUser and a UserLogin
 * message, saves a UserCache and calls CloseWindow. CloseWindow stops both timers and raises
 * OnWindowClose. Two DispatcherTimers hold shared state: _timer counts down the resend-code
 * button, and _timer2 polls the QR ticket until its tick budget runs out. Call Init after
 * construction to load cached credentials and the origin-specific title.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EvriVio.Client.Controls;
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.Client.View;
using EvriVio.Client.View.Member;
using EvriVio.Client.UIInteraction;
using EvriVio.FontLogic.Info;
using EvriVio.FontLogic.Utils;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Media.Imaging;

namespace EvriVio.Client.ViewModel
{
    /// <summary>
    /// Holds the dialog's bindable state and commands. Every property setter raises PropertyChanged
    /// so the view refreshes, and the only state shared between handlers is the fields below.
    /// </summary>
    public class LoginViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        #region 属性字段
        private string _loginName = "";
        private string _loginPassword = "";
        /// <summary>
        /// Both flags start true. The RememberPassword and AutoLogin setters keep them linked so
        /// that auto-login is never on while remember-password is off.
        /// </summary>
        private bool _rememberPassword = true;
        private bool _autoLogin = true;
        private readonly string _baseWeChatUrl = "https://open.weixin.qq.com/connect/qrcode/";
        private string _registerName = "";
        private string _registerPassword = "";
        private string _registerButtonText = "注册";
        private string _verificationCode = "";
        private string _verificationCodeCountDown = "发送验证码";
        private bool _verificationCodeEnabled = true;
        /// <summary>
        /// Drives the resend-code countdown through ReadDataTimer_Tick. It is wired in the
        /// constructor and started only after a code has been sent successfully.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _timer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// The value 60 means idle. SendVerificationCode refuses to send unless the value is
        /// exactly 60, and ReadDataTimer_Tick restores 60 when the count reaches zero. It only ever
        /// moves in whole steps of 1, so the exact comparisons with 0 and 60 hold.
        /// </summary>
        private double _baseCountDown = 60;
        private bool _isAggreUserProtocol = true;
        private string _loginErrorText = "";
        private string _registerErrorText = "";
        /// <summary>
        /// Polls the QR ticket through QRCodeTimerTick. GetQRCode replaces the one-second interval
        /// set in the constructor with the server's rate.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _timer2 = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Holds the ticket from the latest GetQRCode call, and each poll sends it to
        /// QRCodeLoginCheck.
        /// </summary>
        private string _qrTicket = "";
        /// <summary>
        /// Counts remaining polls, not seconds, because it drops by one per tick and the tick
        /// interval is the server rate. For example, an expire of 120 with a rate of 2 gives about
        /// 240 seconds of polling.
        /// </summary>
        private int _qrCodeTimeOut = 600;
        /// <summary>
        /// Starts true so the view shows the expired state until a code has actually loaded.
        /// </summary>
        private bool _isQRCodeTimedOut = true;
        private bool _isShowQRCode = true;
        private LoginOrigin _loginOrigin = LoginOrigin.Default;
        private string _weChatTitle = "";
        private BitmapImage _weChatQRCodeImage = null;

        /// <summary>
        /// Receives (result, showActivityMessage) from CloseWindow. It stays null until the owning
        /// window attaches a handler.
        /// </summary>
        public Action<bool, bool> OnWindowClose = null;
        public Action<string> OnLoadWeChat = null;
        public Action<bool> OnHideWindow = null;

        #endregion

        #region 构造

        /// <summary>
        /// Wires the commands and timer handlers but starts nothing. The QR code and the countdown
        /// run only once GetQRCode or a successful send starts their timers.
        /// </summary>
        public LoginViewModel(LoginOrigin loginOrigin = LoginOrigin.Default)
        {
            this.LoginOrigin = loginOrigin;
            this.Register = new GalaSoft.MvvmLight.Command.RelayCommand(UserRegistration, false);
            this.Close = new GalaSoft.MvvmLight.Command.RelayCommand(CloseWindow, false);
            this.Login = new GalaSoft.MvvmLight.Command.RelayCommand(UserLogin, false);
            this.Send = new GalaSoft.MvvmLight.Command.RelayCommand(SendVerificationCode, false);
            this.LoginByQQ = new GalaSoft.MvvmLight.Command.RelayCommand(QQLogin, false);
            // Opens the forgot-password address from FontPlusUser in a browser instead of handling
            // it in this dialog.
            this.ForgetPassword = new GalaSoft.MvvmLight.Command.RelayCommand(() => { UserCenterViewModel.OpenBrowser(FontPlusUser.GetInstance().ForgetPasswordUrl); }, false);
            this.QRRefresh = new GalaSoft.MvvmLight.Command.RelayCommand(GetQRCode, false);
            this.Binding = new GalaSoft.MvvmLight.Command.RelayCommand(BindingMobile, false);

            // Both timers fire on the dispatcher thread, so their handlers can set bound
            // properties directly.
            _timer.Tick += new EventHandler(ReadDataTimer_Tick);
            _timer.Interval = new TimeSpan(0, 0, 0, 1);

            _timer2.Tick += new EventHandler(QRCodeTimerTick);
            _timer2.Interval = new TimeSpan(0, 0, 0, 1);
        }

        #endregion


        #region 页面属性
        /// <summary>
        /// 登录账号
        /// </summary>
        public string LoginName
        {
            get { return this._loginName; }
            set
            {
                this._loginName = value;
                this.RaisePropertyChanged<string>(() => this.LoginName);
            }
        }

        /// <summary>
        /// 登录密码
        /// </summary>
        public string LoginPassword
        {
            get { return _loginPassword; }
            set { this._loginPassword = value;
                this.RaisePropertyChanged<string>(() => this.LoginPassword);
            }
        }

        /// <summary>
        /// 是否记住密码
        /// </summary>
        public bool RememberPassword
        {
            get { return _rememberPassword; }
            set { this._rememberPassword = value;
                this.RaisePropertyChanged<bool>(() => this.RememberPassword);
                // Turning remember-password off also turns auto-login off. The two setters cannot
                // loop: RememberPassword only writes AutoLogin when it is false, and AutoLogin
                // only writes RememberPassword when it is true.
                if (!value)
                {
                    AutoLogin = false;
                }
            }
        }

        /// <summary>
        /// 是否自动登录
        /// </summary>
        public bool AutoLogin
        {
            get { return _autoLogin; }
            set { this._autoLogin = value;
                this.RaisePropertyChanged<bool>(() => this.AutoLogin);
                // Turning auto-login on forces remember-password on, because automatic login needs
                // the stored password.
                if (value)
                {
                    RememberPassword = true;
                }
            }
        }

        /// <summary>
        /// 验证码
        /// </summary>
        public string VerificationCode
        {
            get { return this._verificationCode; }
            set { this._verificationCode = value;
                this.RaisePropertyChanged<string>(() => this.VerificationCode);
            }
        }

        /// <summary>
        /// 验证码倒计时文本
        /// </summary>
        public string VerificationCodeCountDown
        {
            get { return this._verificationCodeCountDown; }
            set { this._verificationCodeCountDown = value;
                this.RaisePropertyChanged<string>(() => this.VerificationCodeCountDown);
            }
        }

        /// <summary>
        /// 验证码时间结束
        /// </summary>
        public bool VerificationCodeEnabled
        {
            get { return _verificationCodeEnabled; }
            set { this._verificationCodeEnabled = value;
                this.RaisePropertyChanged<bool>(() => this.VerificationCodeEnabled);
            }
        }

        /// <summary>
        /// 注册账号
        /// </summary>
        public string RegisterName
        {
            get { return this._registerName; }
            set { this._registerName = value;
                this.RaisePropertyChanged<string>(() => this.RegisterName);
            }
        }

        /// <summary>
        /// 注册密码
        /// </summary>
        public string RegisterPassword
        {
            get { return this._registerPassword; }
            set { this._registerPassword = value;
                this.RaisePropertyChanged<string>(() => this.RegisterPassword);
            }
        }
        /// <summary>
        /// 注册提交按钮文本
        /// </summary>
        public string RegisterButtonText
        {
            get { return this._registerButtonText; }
            set
            {
                this._registerButtonText = value;
                this.RaisePropertyChanged<string>(() => this.RegisterButtonText);
            }
        }
        /// <summary>
        /// 微信登录
        /// </summary>
        public BitmapImage WeChatQRCodeImage
        {
            get { return _weChatQRCodeImage; }
            set { this._weChatQRCodeImage = value;
                this.RaisePropertyChanged<BitmapImage>(() => this.WeChatQRCodeImage);
            }
        }
        /// <summary>
        /// 是否协议
        /// </summary>
        public bool IsAggreUserProtocol
        {
            get { return this._isAggreUserProtocol; }
            set { this._isAggreUserProtocol = value;
                this.RaisePropertyChanged<bool>(() => this.IsAggreUserProtocol);
            }
        }

        /// <summary>
        /// 验证登录错误信息提示
        /// </summary>
        public string LoginErrorText
        {
            get { return this._loginErrorText; }
            set { this._loginErrorText = value;
                this.RaisePropertyChanged<string>(() => this.LoginErrorText);
            }
        }
        /// <summary>
        /// 验证注册界面错误信息
        /// </summary>
        public string RegisterErrorText
        {
            get { return this._registerErrorText; }
            set { this._registerErrorText = value;
                this.RaisePropertyChanged<string>(() => this.RegisterErrorText);
            }
        }
        /// <summary>
        /// 二维码显示过期
        /// </summary>
        public bool IsQRCodeTimedOut
        {
            get { return this._isQRCodeTimedOut; }
            set { this._isQRCodeTimedOut = value;
                this.RaisePropertyChanged<bool>(() => this.IsQRCodeTimedOut);
            }
        }

        public bool IsShowQRCode
        {
            get { return this._isShowQRCode; }
            set { this._isShowQRCode = value;
                this.RaisePropertyChanged<bool>(() => this.IsShowQRCode);
            }
        }

        public string WeChatTitle
        {
            get { return this._weChatTitle; }
            set { this._weChatTitle = value;
                this.RaisePropertyChanged<string>(() => this.WeChatTitle);
            }
        }

        public LoginOrigin LoginOrigin
        {
            get { return _loginOrigin; }
            set { this._loginOrigin = value;
                this.RaisePropertyChanged<LoginOrigin>(() => this.LoginOrigin);
            }
        }
        #endregion

        #region 页面命令
        /// <summary>
        /// 登录
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand Login
        {
            get;
            private set;
        }
        /// <summary>
        /// 注册
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand Register
        {
            get;
            private set;
        }
        /// <summary>
        /// 关闭窗体
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand Close
        {
            get;
            private set;
        }

        /// <summary>
        /// 发送验证码
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand Send
        {
            get;
            private set;
        }
        /// <summary>
        /// QQ登录
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand LoginByQQ
        {
            get;
            private set;
        }
        /// <summary>
        /// 忘记密码
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand ForgetPassword
        {
            get;
            private set;
        }
        /// <summary>
        /// 刷新二维码
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand QRRefresh
        {
            get;
            private set;
        }
        /// <summary>
        /// 绑定手机号
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand Binding
        {
            get;
            private set;
        }
        #endregion

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            // Fills the form from the cache when one exists. With no cache, the fields keep their
            // defaults and both flags stay true.
            UserCache userCache = UserCache.GetUser();

            if (userCache != null)
            {
                LoginName = userCache.LoginName;
                LoginPassword = userCache.LoingPassword;
                // A non-empty cached password forces remember on. AutoLogin is assigned
                // afterwards, so a cached true re-forces remember, while a cached false leaves
                // remember as it is.
                if (!string.IsNullOrEmpty(userCache.LoingPassword))
                {
                    RememberPassword = true;
                }
                AutoLogin = userCache.AutoLogin;
            }

            // Picks the QR title from the origin. Any origin not listed leaves WeChatTitle empty.
            switch (LoginOrigin)
            {
                case LoginOrigin.Default:
                case LoginOrigin.Font:
                    WeChatTitle = "\r\n享万款好字一键试用";
                    break;
                case LoginOrigin.FreeFont:
                    WeChatTitle = "\r\n即可获得该字体免费商用授权";
                    break;
                case LoginOrigin.Tab:
                case LoginOrigin.MemberTips:
                case LoginOrigin.Mobile:
                case LoginOrigin.MemberActivity:
                    WeChatTitle = "并成为会员\r\n享会员字体商用授权";
                    break;
                case LoginOrigin.MemberFont:
                    WeChatTitle = "并成为会员\r\n即可获得该字体商用授权";
                    break;
                default:
                    break;
            }
        }
        #region 页面事件
        /// <summary>
        /// Runs once per rate interval. Each tick spends one unit of the budget and asks the server
        /// whether the ticket has been scanned. When the budget reaches 0, polling stops and the
        /// code is shown as expired.
        /// </summary>
        private void QRCodeTimerTick(object sender, EventArgs e)
        {
            if (_qrCodeTimeOut <= 0)
            {
                _timer2.Stop();
                IsQRCodeTimedOut = true;
            }
            else
            {
                _qrCodeTimeOut--;

                try
                {
                    JsonRoot json = LoginService.QRCodeLoginCheck(_qrTicket);
                    // A non-zero errcode means the code has not been confirmed yet, so this tick
                    // ends and polling continues.
                    if (json.errcode != 0)
                        return;

                    // Polling stops before login goes on. UserLogin may open a modal protocol
                    // dialog that keeps the dispatcher pumping, and a further tick could otherwise
                    // start a second login.
                    _timer2.Stop();

                    // The user record sits under the "userinfo" member of Data, not in Data
                    // itself.
                    JObject result = JObject.Parse(json.Data.ToString());

                    UserLogin(JsonConvert.DeserializeObject<EvriVio.Client.Service.LoginService.UserInfo>(result["userinfo"].ToString()));
                }
                catch (Exception er)
                {
                    // A WebException is dropped silently and polling goes on. Any other exception
                    // is logged. The timer is stopped only if the failure came after the success
                    // check.
                    if (!er.GetType().Equals(typeof(System.Net.WebException)))
                        LoggerHelper.WriteError(er.ToString(), "二维码轮询异常", "用户登录");
                }
            }
        }
        /// <summary>
        /// 登录
        /// </summary>
        private void UserLogin()
        {
            try
            {
                // The validators run in order and each clears LoginErrorText when it passes, so
                // the first failure's message is the one left showing.
                if (!Loginvalidation()) return;
                if (!LoginPasswordValidation()) return;
                if (!AggreUserProtocolValidation()) return;

                // A zero errcode means the credentials were accepted. Otherwise the server's
                // message is shown under the form.
                JsonRoot json = LoginService.UserLogin(LoginName, LoginPassword);
                if (json.errcode == 0)
                {
                    Service.LoginService.UserInfo user = JsonConvert.DeserializeObject<Service.LoginService.UserInfo>(json.Data.ToString());
                    // The work item installs a dispatcher synchronization context on a pool thread
                    // and posts back through it. As a result, the FontPlusUser update and the
                    // UserLogin message run later on the UI dispatcher, possibly after this method
                    // has saved the cache and closed the window.
                    WaitCallback doAction = delegate(object obj)
                    {
                        System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                        System.Threading.SynchronizationContext.Current.Post(delegate(object pl)
                        {
                            //登录成功
                            FontPlusUser.GetInstance().GetUser(user);
                            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<object>(this, MessageToken.UserLogin);
                        }, null);

                    };
                    ThreadPool.UnsafeQueueUserWorkItem(doAction, null);
                    // Stores name, password, token and the auto-login flag. RememberPassword is
                    // passed alongside, and UserCache.SaveUserInfoToCache decides what to keep
                    // from it.
                    UserCache.SaveUserInfoToCache(new UserCache() { LoginName = LoginName, LoingPassword = LoginPassword, Token = user.token, AutoLogin = AutoLogin },
                        RememberPassword);
                    CloseWindow(true, false);
                }
                else
                {
                    LoginErrorText = json.message;
                }
            }
            catch (Exception er)
            {
                // Failures whose message carries either interface-error marker are not logged. The
                // user sees the same generic retry text either way.
                if (er.Message.Contains("接口返回错误") == false && er.Message.Contains("接口连接错误") == false)
                    LoggerHelper.WriteError(er.ToString(), "用户登录错误", "用户登录");
                LoginErrorText = "登录发生异常，请重试";
            }
        }

        /// <summary>
        /// 调用浏览器登录QQ
        /// </summary>
        private void QQLogin()
        {
            // Hides the QR code while the modal browser window is open and shows it again once
            // ShowDialog returns.
            IsShowQRCode = false;
            LoginByQQWindow loginQQ = new LoginByQQWindow(FontPlusUser.GetInstance().LoginUrlOfQQ, "PersonLoginData");
            // The browser window hands its JSON to UserLogin(string), which finishes the login and
            // closes this dialog.
            loginQQ.OnHasJsonStr += UserLogin;
            loginQQ.ShowDialog();
            IsShowQRCode = true;
        }
        /// <summary>
        /// 窗口关闭
        /// </summary>
        private void CloseWindow()
        {
            // Used by the Close command, which reports a failed, silent close.
            CloseWindow(false, false);
        }
        /// <summary>
        /// 窗口关闭
        /// </summary>
        private void CloseWindow(bool result, bool showActivityMessage)
        {
            // Both timers are stopped so no countdown or QR poll fires after the window has gone.
            _timer.Stop();
            _timer.IsEnabled = false;

            _timer2.Stop();
            _timer2.IsEnabled = false;

            EvriVio.GeneralTools.StaticMethod.MemoryGC.ClearMemory();

            // Does nothing when no handler is attached. The handler decides how to close the
            // window and whether to show the activity message.
            OnWindowClose?.Invoke(result, showActivityMessage);
                        
        }

        /// <summary>
        /// 计时器已处理校正开始和停止
        /// </summary>
        private void ReadDataTimer_Tick(object sender, EventArgs e)
        {
            // Here is the countdown traced from a send. Tick 1 takes the value from 60 to 59 and
            // shows 59s, and tick 60 reaches 0. Tick 61 restores 60, re-enables the button and
            // stops the timer, so resending is possible about 61 seconds after a send.
            if (_baseCountDown == 0)
            {
                VerificationCodeCountDown = "发送验证码";
                _baseCountDown = 60;
                VerificationCodeEnabled = true;
                _timer.Stop();
            }
            else
            {
                _baseCountDown--;
                VerificationCodeEnabled = false;
                VerificationCodeCountDown = "重新发送(" + _baseCountDown + "s)";
                if (!_timer.IsEnabled)
                    Console.WriteLine("??");
            }

        }

        /// <summary>
        /// 用户注册
        /// </summary>
        private void UserRegistration()
        {
            // The in-progress button text doubles as a re-entry guard, so a second click during
            // the blocking call is ignored.
            if (RegisterButtonText == "注册中...")
                return;
            if (!RegisterNameValidation()) return;
            if (!RegisterPasswordValidation()) return;
            if (!VerificationCodeValidation()) return;
            if (!RegisterAggreUserProtocolValidation()) return;
            // The button is marked busy only after all four checks pass, so a validation failure
            // leaves it untouched.
            RegisterButtonText = "注册中...";

            try
            {
                JsonRoot json = LoginService.UserRegistration(RegisterName, VerificationCode, RegisterPassword);
                if (json.errcode == 0)
                {
                    Service.LoginService.UserInfo user = JsonConvert.DeserializeObject<Service.LoginService.UserInfo>(json.Data.ToString());

                    // The new token goes to the protocol dialog. When that dialog returns true, a
                    // second login call fetches a fresh user record that replaces the one from
                    // registration.
                    if (UserProtocolWindow.ShowUserProtocolWindow(user.token) == true)
                    {
                        //重新登录
                        json = LoginService.UserLogin(LoginName, LoginPassword, user.token);
                        user = JsonConvert.DeserializeObject<Service.LoginService.UserInfo>(json.Data.ToString());
                    }

                    WaitCallback doAction = delegate (object obj)
                    {
                        System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                        System.Threading.SynchronizationContext.Current.Post(delegate (object pl)
                        {
                            //登录成功
                            user.is_first = "1";
                            FontPlusUser.GetInstance().GetUser(user);
                            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<object>(false, MessageToken.UserLogin);
                        }, null);

                    };
                    ThreadPool.UnsafeQueueUserWorkItem(doAction, null);
                    // Only the token is cached here, so the login name and password from the
                    // register form are not stored.
                    UserCache.SaveUserInfoToCache(new UserCache() { Token = user.token }, RememberPassword);
                    // The second argument true asks the window owner to show the activity message
                    // after registration.
                    CloseWindow(true, true);

                    RegisterButtonText = "注册";
                }
                else
                {
                    RegisterErrorText = json.message;

                    RegisterButtonText = "注册";
                }
            }
            catch (Exception er)
            {
                LoggerHelper.WriteError(er.ToString(), "用户注册错误", "用户登录");
                RegisterErrorText = "注册发生异常，请重试";
            }
            finally
            {
                // Restores the button text on every path, including exceptions, so the guard at
                // the top never stays stuck.
                RegisterButtonText = "注册";
            }
        }
        /// <summary>
        /// 发送验证码
        /// </summary>
        private void SendVerificationCode()
        {
            // Sending is refused while a countdown runs. For example, a value of 42 means 42
            // seconds are still left, so the method returns.
            if (_baseCountDown != 60)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(RegisterName))
            {
                RegisterErrorText = "请输入手机号";
                return;
            }

            try
            {
                JsonRoot json = LoginService.SendPhoneVerificationCode(RegisterName);
                if (json.errcode == 0)
                {
                    // On success the countdown starts and the button is disabled at once. The
                    // first tick a second later changes the text to show 59s.
                    _timer.Start();
                    VerificationCodeEnabled = false;
                    RegisterErrorText = "";
                }
                else
                {
                    //验证失败
                    RegisterErrorText = json.message;
                    // A rejected send or an exception puts the button back in its idle state so
                    // the user can try again straight away.
                    _timer.Stop();
                    VerificationCodeEnabled = true;
                    VerificationCodeCountDown = "发送验证码";
                }
            }
            catch
            {
                RegisterErrorText = "网络异常请重试";
                _timer.Stop();
                VerificationCodeEnabled = true;
                VerificationCodeCountDown = "发送验证码";
            }
        }
        #endregion


        #region 页面验证

        /// <summary>
        /// 注册验证协议是否同意
        /// </summary>
        /// <returns></returns>
        private bool RegisterAggreUserProtocolValidation()
        {
            // Register validators report through RegisterErrorText and login validators through
            // LoginErrorText, so each form shows only its own messages.
            if (!IsAggreUserProtocol)
            {
                RegisterErrorText = "请先勾选同意协议内容";
                return false;
            }
            else
            {
                RegisterErrorText = "";
                return true;
            }
        }
        /// <summary>
        /// 登录验证协议是否同意
        /// </summary>
        /// <returns></returns>
        private bool AggreUserProtocolValidation()
        {
            if (!IsAggreUserProtocol)
            {
                LoginErrorText = "请先勾选同意协议内容";
                return false;
            }
            else
            {
                LoginErrorText = "";
                return true;
            }
        }
        private bool RegisterNameValidation()
        {
            if (string.IsNullOrWhiteSpace(RegisterName))
            {
                RegisterErrorText = "请输入手机号";
                return false;
            }
            else
            {
                RegisterErrorText = "";
                return true;
            }
        }
        private bool RegisterPasswordValidation()
        {
            if (string.IsNullOrWhiteSpace(RegisterPassword))
            {
                RegisterErrorText = "请输入密码";
                return false;
            }
            // Accepts lengths 6 to 20 inclusive. A 5-character password fails, and a 20-character
            // one passes.
            if (RegisterPassword.Length < 6 || RegisterPassword.Length > 20)
            {
                RegisterErrorText = "密码长度在6-20位";
                return false;
            }
            else
            {
                RegisterErrorText = "";
                return true;
            }
        }
        private bool VerificationCodeValidation()
        {
            if (string.IsNullOrWhiteSpace(VerificationCode))
            {
                RegisterErrorText = "请输入验证码";
                return false;
            }
            else
            {
                RegisterErrorText = "";
                return true;
            }
        }
        private bool Loginvalidation()
        {
            if (string.IsNullOrWhiteSpace(LoginName))
            {
                LoginErrorText = "请输入手机号或邮箱";
                return false;
            }
            else
            {
                LoginErrorText = "";
                return true;
            }
        }
        private bool LoginPasswordValidation()
        {
            if (string.IsNullOrWhiteSpace(LoginPassword))
            {
                LoginErrorText = "请输入密码";
                return false;
            }
            else
            {
                LoginErrorText = "";
                return true;
            }
        }
        #endregion


        /// <summary>
        /// 第三方登录
        /// </summary>
        /// <param name="jsonStr"></param>
        public void UserLogin(string jsonStr)
        {
            // Entry point for the browser-window login. If the JSON cannot be turned into a
            // UserInfo, the user sees a message box, the raw JSON is logged, and the dialog closes
            // with a false result.
            try
            {
                Service.LoginService.UserInfo user = JsonConvert.DeserializeObject<Service.LoginService.UserInfo>(jsonStr);
                UserLogin(user);
            }
            catch (Exception er)
            {
                SelfMessageBox.Show("登录发生异常", SelfMessageBox.MessageBoxType.Nomal);
                LoggerHelper.WriteError(er.ToString(), "用户登录错误", "用户登录", ErrorLevel.普通, "", jsonStr);
                CloseWindow(false, false);
            }

        }

        /// <summary>
        /// Shared completion for QR and browser logins. The server has already authenticated the
        /// user, so no form validation runs here.
        /// </summary>
        public void UserLogin(EvriVio.Client.Service.LoginService.UserInfo root)
        {
            // When is_agree is "0" the protocol dialog is shown, and only a true result sends the
            // agreement to the server.
            if (root.is_agree == "0")//协议待确认
            {
                // As registration does: the login goes on whatever the window answers.
                if (UserProtocolWindow.ShowUserProtocolWindow(root.token) == true)
                {
                    try
                    {
                        // Errors from recording the agreement are dropped so that they cannot stop
                        // the login.
                        LoginService.UserAggrement(root.token);
                    }
                    catch
                    {
                    }
                }
            }

            WaitCallback doAction = delegate (object obj)
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                System.Threading.SynchronizationContext.Current.Post(delegate (object pl)
                {
                    //登录成功
                    FontPlusUser.GetInstance().GetUser(root);
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<object>(this, MessageToken.UserLogin);
                }, null);
            };
            ThreadPool.UnsafeQueueUserWorkItem(doAction, null);
            // Caches only the token, with auto-login forced on, whatever the checkbox says.
            UserCache.SaveUserInfoToCache(new UserCache() { Token = root.token, AutoLogin = true }, RememberPassword);
            CloseWindow(true,false);
        }

        /// <summary>
        /// 获取二维码
        /// </summary>
        public void GetQRCode()
        {
            try
            {
                // The code is shown as expired while a new one loads, so a failed load leaves that
                // state in place.
                IsQRCodeTimedOut = true;
                Service.LoginService.WeChatCodeInfo wechat = LoginService.GetQRCode();

                _qrTicket = wechat.ticket;

                // The downloaded image is decoded with GDI+ and re-encoded as PNG into memory.
                // ImageCache.GetImageFromStream then turns it into the BitmapImage the view binds
                // to.
                Stream stream = HttpUtils.HttpDownloadToStream(wechat.url);
                MemoryStream ms = new MemoryStream();
                Bitmap bmp = new Bitmap(stream);
                bmp.Save(ms, ImageFormat.Png);
                WeChatQRCodeImage = ImageCache.GetImageFromStream(ms);

                // The server's rate becomes the poll interval in seconds, and expire becomes the
                // number of polls. A new call restarts polling with a fresh ticket and budget.
                _timer2.Interval = new TimeSpan(0, 0, wechat.rate);
                _qrCodeTimeOut = wechat.expire;

                IsQRCodeTimedOut = false;

                _timer2.Start();
            }
            catch (Exception er)
            {
                // Network failures are not logged, but any failure stops polling and shows the
                // code as expired so the refresh command can retry.
                if (!er.GetType().Equals(typeof(System.Net.WebException)))
                    LoggerHelper.WriteError(er.ToString(), "二维码加载异常", "用户登录");
                IsQRCodeTimedOut = true;
                _timer2.Stop();
            }
        }

        public void StopQRCode()
        {
            // Halts polling without marking the code as expired, so the current image stays on
            // screen.
            _timer2.Stop();
        }

        private void BindingMobile()
        {
            // The in-progress text guards against re-entry here as it does in UserRegistration.
            // The validators check only the phone number and code, since binding needs no
            // password.
            if (RegisterButtonText == "绑定中...")
                return;
            if (!RegisterNameValidation()) return;
            if (!VerificationCodeValidation()) return;

            RegisterButtonText = "绑定中...";

            try
            {
                JsonRoot json = LoginService.UpdateUserData(RegisterName, VerificationCode);
                if (json.errcode == 0)
                {
                    // The protocol dialog runs with the signed-in user's token. When it returns
                    // true the whole user is refreshed and the dialog closes with the activity
                    // flag; otherwise only the phone number is stored locally.
                    if (UserProtocolWindow.ShowUserProtocolWindow(FontPlusUser.GetInstance().Token) == true)
                    {
                        FontPlusUser.GetInstance().UserRefresh();
                        CloseWindow(true, true);
                    }
                    else
                    {
                        FontPlusUser.GetInstance().Telephone = RegisterName;
                        CloseWindow(true, false);
                    }

                }
                else
                {
                    RegisterErrorText = json.message;

                    RegisterButtonText = "绑定";
                }
            }
            catch (Exception er)
            {
                LoggerHelper.WriteError(er.ToString(), "用户绑定手机号错误", "用户登录");
                RegisterErrorText = "绑定发生异常，请重试";
            }
            finally
            {
                // Always restores the button text, including after an exception.
                RegisterButtonText = "绑定";
            }

        }

        #region Static

        /// <summary>
        /// 快捷弹出对话框检测登录
        /// </summary>
        /// <returns>bool true确认登录操作</returns>
        public static bool UserLoginJust(LoginOrigin loginOrigin)
        {
            // Asks any open activity window to close before the modal login window opens over the
            // active window.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<object>(null, MessageToken.CloseActivateWindow);
            View.LoginWindow login = new View.LoginWindow(loginOrigin);
            login.Owner = App.ActiveWindow;
            login.ShowDialog();

            // DialogResult is a nullable bool, so only an explicit false counts as cancelled. A
            // null result is reported as a successful login.
            if (login.DialogResult == false)
                return false;
            else
                return true;
        }

        /// <summary>
        /// 绑定手机弹窗
        /// </summary>
        /// <returns></returns>
        public static bool UserMobileBindingJust()
        {
            BindingMobileWindow binding = new BindingMobileWindow();
            binding.Owner = App.ActiveWindow;
            binding.ShowDialog();

            // Follows the same rule as UserLoginJust: only an explicit false DialogResult returns
            // false.
            if (binding.DialogResult == false)
                return false;
            else
                return true;
        }
        #endregion
    }
}
