/*
 * Drives a login window that offers password, QQ and WeChat QR-code sign-in, plus phone
 * registration with an SMS code. Commands wired in the constructor first run validation helpers,
 * which leave the first failing message in LoginErrorText or RegisterErrorText, and then call
 * LoginService. On success a path may first require accepting the user protocol; it then saves a
 * UserCache, hands the user to FontPlusUser with a UserLogin message on the UI dispatcher, and
 * closes through OnWindowClose. Two DispatcherTimers share state with the commands: one runs the
 * resend countdown that gates SendVerificationCode, and the other polls QR authorisation until it
 * succeeds or the tick budget set by GetQRCode runs out. Init restores cached credentials into the
 * bound properties.
 */
using EvriVio.Client.Controls;
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.View;
using EvriVio.FontLogic.Info;
using EvriVio.FontLogic.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace EvriVio.Client.ViewModel
{
    /// <summary>
    /// 个人登录注册ViewModel--用于登录、注册、修改密码
    /// </summary>
	public class LoginViewModel : ViewModelBase
    {
        #region Field
        private string _loginName = "";
        /// <summary>
        /// 登录名
        /// </summary>
        public string LoginName
        {
            get { return _loginName; }
            set
            {
                _loginName = value;
                RaisePropertyChanged(() => LoginName);
            }
        }
        private string _loginPassword = "";
        /// <summary>
        /// 登录密码
        /// </summary>
        public string LoginPassword
        {
            get { return _loginPassword; }
            set
            {
                _loginPassword = value;
                RaisePropertyChanged(() => LoginPassword);
            }
        }
        private bool _rememberPassword = true;
        /// <summary>
        /// 是否记住密码
        /// </summary>
        public bool RememberPassword
        {
            get { return _rememberPassword; }
            set
            {
                _rememberPassword = value;
                RaisePropertyChanged(() => RememberPassword);
                // Turning off remembering also turns off auto login. AutoLogin writes back only
                // when it is set to true, so the pair never recurses.
                if (!value)
                {
                    AutoLogin = false;
                }
            }
        }
        private bool _autoLogin = true;
        /// <summary>
        /// 是否自动登录
        /// </summary>
        public bool AutoLogin
        {
            get { return _autoLogin; }
            set
            {
                _autoLogin = value;
                RaisePropertyChanged(() => AutoLogin);
                // Auto login needs a stored password, so enabling it forces RememberPassword on.
                // That setter touches AutoLogin only when given false, so the chain stops after
                // one step.
                if (value)
                {
                    RememberPassword = true;
                }
            }
        }

        private readonly string _baseWeChatUrl = "https://open.weixin.qq.com/connect/qrcode/";

        private string _weChatQRCode = "about:";
        /// <summary>
        /// 微信登录二维码地址
        /// </summary>
        public string WeChatQRCode
        {
            get { return _weChatQRCode; }
            set
            {
                _weChatQRCode = value;
                RaisePropertyChanged(() => WeChatQRCode);
            }
        }
        private string _registerName = "";
        /// <summary>
        /// 注册登录账户名
        /// </summary>
        public string RegisterName
        {
            get { return _registerName; }
            set
            {
                _registerName = value;
                RaisePropertyChanged(() => RegisterName);
            }
        }
        private string _registerPassword = "";
        /// <summary>
        /// 注册密码
        /// </summary>
        public string RegisterPassword
        {
            get { return _registerPassword; }
            set
            {
                _registerPassword = value;
                RaisePropertyChanged(() => RegisterPassword);
            }
        }
        private string _verificationCode = "";
        /// <summary>
        /// 验证码
        /// </summary>
        public string VerificationCode
        {
            get { return _verificationCode; }
            set
            {
                _verificationCode = value;
                RaisePropertyChanged(() => VerificationCode);
            }
        }
        /// <summary>
        /// Button text: the send label while idle, and a seconds countdown while _timer runs.
        /// </summary>
        private string _verificationCodeCountDown = "发送验证码";
        /// <summary>
        /// 验证码倒数
        /// </summary>
        public string VerificationCodeCountDown
        {
            get { return _verificationCodeCountDown; }
            set
            {
                _verificationCodeCountDown = value;
                RaisePropertyChanged(() => VerificationCodeCountDown);
            }
        }
        private bool _verificationCodeEnabled = true;
        /// <summary>
        /// 验证码按钮是否可用
        /// </summary>
        public bool VerificationCodeEnabled
        {
            get { return _verificationCodeEnabled; }
            set
            {
                _verificationCodeEnabled = value;
                RaisePropertyChanged(() => VerificationCodeEnabled);
            }
        }
        /// <summary>
        /// Seconds left in the resend countdown. A value of exactly 60 means idle, and
        /// SendVerificationCode checks for that before sending again.
        /// </summary>
        private double _baseCountDown = 60;


        private bool _isAggreUserProtocol = true;
        /// <summary>
        /// 是否勾选同意用户协议
        /// </summary>
        public bool IsAggreUserProtocol
        {
            get { return _isAggreUserProtocol; }
            set
            {
                _isAggreUserProtocol = value;
                RaisePropertyChanged(() => IsAggreUserProtocol);
            }
        }
        private string _loginErrorText = "";
        /// <summary>
        /// 登录错误文本
        /// </summary>
        public string LoginErrorText
        {
            get { return _loginErrorText; }
            set
            {
                _loginErrorText = value;
                RaisePropertyChanged(() => LoginErrorText);
            }
        }

        private string _registerErrorText = "";
        /// <summary>
        /// 注册错误文本
        /// </summary>
        public string RegisterErrorText
        {
            get { return _registerErrorText; }
            set
            {
                _registerErrorText = value;
                RaisePropertyChanged(() => RegisterErrorText);
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            // With no cache the defaults stay as they are. A saved password forces
            // RememberPassword on. AutoLogin is applied last, so a cached true also forces
            // RememberPassword on even with no password, while a cached false turns nothing else
            // off.
            UserCache userCache = UserCache.GetUser();
            if (userCache != null)
            {
                LoginName = userCache.LoginName;
                LoginPassword = userCache.LoingPassword;
                if (!string.IsNullOrEmpty(userCache.LoingPassword))
                {
                    RememberPassword = true;
                }
                AutoLogin = userCache.AutoLogin;
            }
        }

        /// <summary>
        /// Drives the one-second resend countdown in ReadDataTimer_Tick. It is started only after a
        /// code has been sent successfully.
        /// </summary>
        private DispatcherTimer _timer = new DispatcherTimer();


        /// <summary>
        /// 二维码鉴权轮询计时器
        /// </summary>
        private DispatcherTimer _timer2 = new DispatcherTimer();

        /// <summary>
        /// 鉴权ID
        /// </summary>
        private string _qrTicket = "";

        /// <summary>
        /// 二维码超时时间计数
        /// </summary>
        private int _qrCodeTimeOut = 600;
        /// <summary>
        /// 二维码过期
        /// </summary>
        private bool _isQRCodeTimedOut = false;
        /// <summary>
        /// 是否超时
        /// </summary>
        public bool IsQRCodeTimedOut
        {
            get { return _isQRCodeTimedOut; }
            set
            {
                _isQRCodeTimedOut = value;
                RaisePropertyChanged(() => IsQRCodeTimedOut);
            }
        }


        /// <summary>
        /// Polls the server once per tick with the ticket from GetQRCode. The budget counts ticks,
        /// not seconds: with expire 3, the first three ticks poll (3→2→1→0) and the fourth stops
        /// the timer and sets the timeout flag, so the view can offer QRRefresh.
        /// </summary>
        private void QRCodeTimerTick(object sender, EventArgs e)
        {
            //隔_timer2.Interval发送一次请求

            if (_qrCodeTimeOut <= 0)
            {
                //二维码超时未扫描
                _timer2.Stop();
                IsQRCodeTimedOut = true;
                return;
            }
            _qrCodeTimeOut--;
            //监听微信授权
            try
            {
                JsonRoot jsonRoot = LoginService.QRCodeLoginCheck(_qrTicket);
                // A nonzero errcode means authorisation has not arrived yet. The timer keeps
                // running and the next tick asks again.
                if (jsonRoot.errcode != 0)
                {
                    return;
                }
                //成功 
                _timer2.Stop();
                // The timer is stopped before this because UserLogin may show a modal protocol
                // dialog, whose message loop would keep delivering ticks and poll again. The user
                // info sits under the userinfo key of Data.
                JObject jsonObject = JObject.Parse(jsonRoot.Data.ToString());
                UserLogin(JsonConvert.DeserializeObject<LoginService.UserInfo>(jsonObject["userinfo"].ToString()));
            }
            catch (Exception ex)
            {
                // Network failures are swallowed so the next tick can retry; other exceptions are
                // logged as well. In both cases polling continues unless the timer was already
                // stopped.
                if (!ex.GetType().Equals(typeof(System.Net.WebException)))
                    LoggerHelper.WriteError(ex.ToString(), "二维码轮询异常", "用户登录");
            }

        }


        /// <summary>
        /// 获取二维码
        /// </summary>
        public void GetQRCode()
        {
            // Each call replaces the ticket and the tick budget, so a refresh restarts polling
            // from scratch. The interval comes from the server's rate, in whole seconds.
            try
            {
                LoginService.WeChatCodeInfo weChatInfo = LoginService.GetQRCode();
                _qrTicket = weChatInfo.ticket;
                WeChatQRCode = weChatInfo.url;
                _timer2.Interval = new TimeSpan(0, 0, weChatInfo.rate);
                _qrCodeTimeOut = weChatInfo.expire;
                IsQRCodeTimedOut = false;
                _timer2.Start();
            }
            catch (Exception ex)
            {
                if (!ex.GetType().Equals(typeof(System.Net.WebException))) LoggerHelper.WriteError(ex.ToString(), "二维码加载异常", "用户登录");
                // On failure the code is shown as expired so the refresh path stays reachable.
                // Network errors are not logged.
                IsQRCodeTimedOut = true;
                _timer2.Stop();
            }
        }

        /// <summary>
        /// 终止二维码
        /// </summary>
        public void StopQRCode()
        {
            // Pauses polling without touching the ticket or the tick budget; GetQRCode resets both
            // when a new code is fetched.
            _timer2.Stop();
        }



        /// <summary>
        /// 用户登录命令
        /// </summary>
        public RelayCommand Login { private set; get; }
        /// <summary>
        /// 用户注册命令
        /// </summary>
        public RelayCommand Register { private set; get; }
        /// <summary>
        /// 关闭窗口命令
        /// </summary>
        public RelayCommand Close { private set; get; }

        /// <summary>
        /// 发送验证码命令
        /// </summary>
        public RelayCommand Send { private set; get; }
        /// <summary>
        /// QQ登录命令
        /// </summary>
        public RelayCommand LoginByQQ { private set; get; }
        /// <summary>
        /// 忘记密码命令
        /// </summary>
        public RelayCommand ForgetPassword { private set; get; }
        /// <summary>
        /// 显示用户协议命令
        /// </summary>
        public RelayCommand ShowProtocol { private set; get; }

        /// <summary>
        /// Runs GetQRCode, which fetches a new code and restarts polling.
        /// </summary>
        public RelayCommand QRRefresh { private set; get; }

        /// <summary>
        /// 关闭登录窗口事件
        /// </summary>
        public Action<bool> OnWindowClose = null;
        /// <summary>
        /// 加载二维码
        /// </summary>
        public Action<string> OnLoadWeChat = null;

        public Action<bool> OnHideWindow = null;
        #endregion

        /// <summary>
        /// 构造方法
        /// </summary>
        public LoginViewModel()
        {
            // Both timers start at one second, and GetQRCode later overwrites _timer2's interval
            // with the server rate. The timers are only wired here, not started.
            this.Register = new RelayCommand(this.UserRegistration);
            this.Close = new RelayCommand(this.CloseWindow);
            this.Login = new RelayCommand(this.UserLogin);
            this.Send = new RelayCommand(this.SendVerificationCode);
            this.LoginByQQ = new RelayCommand(this.QQLogin);
            this.ForgetPassword = new RelayCommand(() => { UserCenterViewModel.OpenBrowser(FontPlusUser.GetInstance().ForgetPasswordUrl); });
            this.ShowProtocol = new RelayCommand(this.ShowUserProtocol);
            this.QRRefresh = new RelayCommand(this.GetQRCode);
            _timer.Tick += new EventHandler(ReadDataTimer_Tick);
            _timer.Interval = new TimeSpan(0, 0, 0, 1);
            _timer2.Tick += new EventHandler(QRCodeTimerTick);
            _timer2.Interval = new TimeSpan(0, 0, 0, 1);

        }

        /// <summary>
        /// 用户登录
        /// </summary>
        private void UserLogin()
        {
            // The name is checked before the password, and each check clears LoginErrorText when
            // it passes, so only the first failure is shown.
            try
            {
                if (!Loginvalidation())
                    return;
                if (!LoginPasswordValidation())
                    return;
                //登录
                JsonRoot root = LoginService.UserLogin(this.LoginName, this.LoginPassword, "");
                // errcode 0 is success. Any other code shows the server's message and leaves the
                // window open.
                if (root.errcode == 0)
                {
                    LoginService.UserInfo user = JsonConvert.DeserializeObject<LoginService.UserInfo>(root.Data.ToString());

                    // An is_agree of "0" means the account has not accepted the protocol. The
                    // dialog receives the token, and any result other than true, whether declined
                    // or just closed, aborts the login with nothing saved.
                    if (user.is_agree == "0")
                    {
                        //是否同意协议
                        UserProtocolWindow protocolWindow = new UserProtocolWindow(user.token);
                        protocolWindow.Owner = App.ActiveWindow;
                        var ret = protocolWindow.ShowDialog();
                        if (ret != true)
                        {
                            return;
                        }
                    }

                    // The pool thread installs a dispatcher context and posts back to the UI
                    // thread. FontPlusUser.GetUser and the UserLogin message therefore run once
                    // the UI thread is free, normally after this method has saved the cache and
                    // called CloseWindow(true).
                    WaitCallback callback = a =>
                    {
                        SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                        SynchronizationContext.Current.Post(pl =>
                        {
                            FontPlusUser.GetInstance().GetUser(user);
                            Messenger.Default.Send(this, MessageToken.UserLogin);
                        }, null);
                    };

                    ThreadPool.UnsafeQueueUserWorkItem(callback, null);
                    //保存数据到本地
                    UserCache.SaveUserInfoToCache(new UserCache()
                    {
                        LoginName = LoginName,
                        LoingPassword = LoginPassword,
                        Token = user.token,
                        AutoLogin = AutoLogin
                    }, RememberPassword);
                    // By this point the cache record (name, password, token and AutoLogin) has
                    // gone to SaveUserInfoToCache together with RememberPassword. Passing true
                    // tells OnWindowClose that the login succeeded.
                    CloseWindow(true);
                }
                else
                {
                    LoginErrorText = root.message;
                }
            }
            catch (Exception e)
            {
                // Exceptions whose message contains either service error marker are not logged.
                // Every exception, logged or not, replaces the error text with a generic retry
                // prompt.
                if (!e.Message.Contains("接口返回错误") && !e.Message.Contains("接口连接错误"))
                    LoggerHelper.WriteError(e.ToString(), "用户登录错误", "用户登录");
                LoginErrorText = "登录发生异常，请重试";
            }
        }

        /// <summary>
        /// QQ登录
        /// </summary>
        private void QQLogin()
        {
            // The QQ window raises OnHasJsonStr with the user JSON, which the string overload of
            // UserLogin handles. ShowDialog blocks until that window closes.
            LoginByQQWindow loginByQQWindow = new LoginByQQWindow(FontPlusUser.GetInstance().LoginUrlOfQQ, "PersonLoginData");
            loginByQQWindow.OnHasJsonStr += UserLogin;
            loginByQQWindow.ShowDialog();
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        private void CloseWindow()
        {
            // Cancel path: closes with false after stopping both timers.
            CloseWindow(false);
        }

        #region 关闭页面

        #region Method
        /// <summary>
        /// Stops both timers so no countdown tick or QR poll fires after the window goes away, then
        /// reports the result. With no OnWindowClose handler, only the timers stop.
        /// </summary>
        private void CloseWindow(bool result)
        {

            _timer.IsEnabled = false;
            _timer.Stop();
            _timer2.IsEnabled = false;
            _timer2.Stop();
            if (OnWindowClose != null)
            {
                OnWindowClose(result);
            }
        }
        #endregion
        #endregion


        #region 发送验证码

        /// <summary>
        /// Counts down once per second from 60. Ticks go 60→59 showing 59s, down to 1→0 showing 0s.
        /// The next tick sees 0, restores the send label, resets to 60 and stops, so the button
        /// stays disabled for 61 ticks.
        /// </summary>
        private void ReadDataTimer_Tick(object sender, EventArgs e)
        {
            if (_baseCountDown == 0)
            {
                VerificationCodeCountDown = "发送验证码";
                _baseCountDown = 60;
                VerificationCodeEnabled = true;
                _timer.Stop();
            }
            else
            {
                _baseCountDown -= 1;
                VerificationCodeEnabled = false;
                VerificationCodeCountDown = "重新发送(" + _baseCountDown + "s)";
            }
        }
        #endregion

        /// <summary>
        /// 显示用户协议
        /// </summary>
        private void ShowUserProtocol()
        {
            // Mirrors the dialog result onto the checkbox: only true checks it, and false or a
            // closed dialog (null) unchecks it.
            UserProtocolWindow protocolWindow = new UserProtocolWindow();
            protocolWindow.Owner = App.ActiveWindow;
            var ret = protocolWindow.ShowDialog();
            if (ret == true)
                IsAggreUserProtocol = true;
            else
                IsAggreUserProtocol = false;
        }

        /// <summary>
        /// Checks run in the order name, password, code, and each clears RegisterErrorText when it
        /// passes. The protocol dialog must then be answered; only an explicit false stops here,
        /// and a null result continues.
        /// </summary>
        private void UserRegistration()
        {
            //用户注册
            if (!RegisterNameValidation())
                return;
            if (!RegisterPasswordValidation())
                return;
            if (!VerificationCodeValidation())
                return;
            UserProtocolWindow protocolWindow = new UserProtocolWindow();
            protocolWindow.Owner = App.ActiveWindow;
            var ret = protocolWindow.ShowDialog();
            if (ret == false)
                return;
            try
            {
                JsonRoot root = LoginService.UserRegistration(this.RegisterName, this.VerificationCode, this.RegisterPassword);
                // errcode 0 is success. Otherwise the server's message is shown and the form stays
                // open.
                if (root.errcode == 0)
                {
                    LoginService.UserInfo user = JsonConvert.DeserializeObject<LoginService.UserInfo>(root.Data.ToString());

                    // Same hand-off as the password login: the user is published on the UI thread
                    // after this method ends. Only the token goes into the cache, with no name,
                    // password or AutoLogin.
                    WaitCallback callback = a =>
                    {
                        SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                        SynchronizationContext.Current.Post(pl =>
                        {
                            FontPlusUser.GetInstance().GetUser(user);
                            Messenger.Default.Send(this, MessageToken.UserLogin);
                        }, null);
                    };

                    ThreadPool.UnsafeQueueUserWorkItem(callback, null);

                    //保存数据到本地
                    UserCache.SaveUserInfoToCache(new UserCache()
                    {
                        Token = user.token
                    }, RememberPassword);
                    CloseWindow(true);
                }
                else
                {
                    RegisterErrorText = root.message;
                }
            }
            catch (Exception e)
            {
                // Every registration exception is logged, unlike password login, which skips the
                // service error markers.
                LoggerHelper.WriteError(e.ToString(), "用户注册错误", "用户登录");
                RegisterErrorText = "注册发生异常，请重试";
            }
        }

        string _mobileVerCode = "";

        /// <summary>
        /// 发送验证码
        /// </summary>
        private void SendVerificationCode()
        {
            //发送验证码
            if (_baseCountDown != 60)
                return;

            //检查手机是否为空
            if (string.IsNullOrWhiteSpace(this.RegisterName))
            {
                // A send can happen only while _baseCountDown is exactly 60, meaning no countdown
                // is running. An empty phone number stops the send here with a prompt.
                RegisterErrorText = "请输入手机号";
                return;
            }

            try
            {
                // Cleared before the request so a failed send leaves no earlier value in place.
                _mobileVerCode = "";
                JsonRoot root = LoginService.SendPhoneVerificationCode(this.RegisterName);
                if (root.errcode == 0)
                {
                    JObject jsonObject = JObject.Parse(root.Data.ToString());
                    _mobileVerCode = jsonObject["sms_code"].ToString();

                    // Starting the timer begins the 60-second lockout; the first tick shows 59s.
                    _timer.Start();
                    VerificationCodeEnabled = false;
                    RegisterErrorText = "";
                }
                else
                {
                    // Failure returns the button to its idle state. _baseCountDown is still 60,
                    // because the timer starts only on success.
                    RegisterErrorText = root.message;
                    _mobileVerCode = "";
                    _timer.Stop();
                    VerificationCodeEnabled = true;
                    VerificationCodeCountDown = "发送验证码";
                }
            }
            catch
            {
                // Any exception lands here and restores the idle button the same way a server
                // error does, including a missing sms_code key, which fails on ToString.
                RegisterErrorText = "网络异常请重试";
                _mobileVerCode = "";
                _timer.Stop();
                VerificationCodeEnabled = true;
                VerificationCodeCountDown = "发送验证码";
            }

        }

        #region 验证
        /// <summary>
        /// 验证注册名不能为空
        /// </summary>
        /// <returns></returns>
        private bool RegisterNameValidation()
        {
            // Rejects only blank or whitespace input; no number format is checked here.
            if (string.IsNullOrWhiteSpace(this.RegisterName))
            {
                RegisterErrorText = "请输入手机号";
                return false;
            }
            RegisterErrorText = "";
            return true;
        }
        /// <summary>
        /// 验证注册密码不能为空
        /// </summary>
        /// <returns></returns>
        private bool RegisterPasswordValidation()
        {
            if (string.IsNullOrWhiteSpace(this.RegisterPassword))
            {
                RegisterErrorText = "请输入密码";
                return false;
            }
            // The length bounds are inclusive: 6 and 20 characters pass, while 5 or 21 fail.
            // Whitespace-only input is already rejected by the check above.
            if (this.RegisterPassword.Length < 6 || this.RegisterPassword.Length > 20)
            {
                RegisterErrorText = "密码长度在6-20位";
                return false;
            }
            RegisterErrorText = "";
            return true;
        }

        /// <summary>
        /// 验证验证码不能为空
        /// </summary>
        /// <returns></returns>
        private bool VerificationCodeValidation()
        {
            if (string.IsNullOrWhiteSpace(this.VerificationCode))
            {
                RegisterErrorText = "请输入验证码";
                return false;
            }
            if (_mobileVerCode != VerificationCode)
            {
                RegisterErrorText = "验证码不正确";
                return false;
            }
            RegisterErrorText = "";
            return true;
        }
        /// <summary>
        /// The name may be a phone number or an email, as the prompt says; only emptiness is
        /// checked.
        /// </summary>
        private bool Loginvalidation()
        {
            //检查手机是否为空
            if (string.IsNullOrWhiteSpace(this.LoginName))
            {
                LoginErrorText = "请输入手机号或邮箱";
                return false;
            }
            LoginErrorText = "";
            return true;
        }
        /// <summary>
        /// Whitespace-only passwords are rejected. Unlike registration, no length rule applies.
        /// </summary>
        private bool LoginPasswordValidation()
        {
            //检查密码是否为空
            if (string.IsNullOrWhiteSpace(this.LoginPassword))
            {
                LoginErrorText = "请输入密码";
                return false;
            }
            LoginErrorText = "";
            return true;
        }
        #endregion

        #region QQ登录
        /// <summary>
        /// QQ登录发生的事件
        /// </summary>
        /// <param name="jsonStr"></param>
        public void UserLogin(string jsonStr)
        {
            // JSON that fails to deserialize, or any exception from the login that follows
            // (including a null result), shows a message box, is logged, and closes the window
            // with false.
            try
            {

                LoginService.UserInfo obj = Newtonsoft.Json.JsonConvert.DeserializeObject<LoginService.UserInfo>(jsonStr);
                UserLogin(obj);
            }
            catch (Exception e)
            {
                SelfMessageBox.Show("登录发生异常", SelfMessageBox.MessageBoxType.Nomal);
                LoggerHelper.WriteError(e.ToString(), "用户登录错误", "用户登录", ErrorLevel.Error, "", "");
                CloseWindow(false);
            }
        }

        /// <summary>
        /// QQ/微信登录成功
        /// </summary>
        /// <param name="root"></param>
        public void UserLogin(LoginService.UserInfo root)
        {

            // Social logins pass through the same protocol gate, but only an explicit false counts
            // as declined. A decline fetches a fresh QR code and restarts polling instead of
            // closing.
            if (root.is_agree == "0")
            {
                //是否同意协议
                UserProtocolWindow protocolWindow = new UserProtocolWindow(root.token);
                protocolWindow.Owner = App.ActiveWindow;
                var ret = protocolWindow.ShowDialog();
                if (ret == false)
                {
                    GetQRCode();
                    return;
                }
            }

            // The user is published on the UI thread after this method returns, as in the password
            // login.
            WaitCallback callback = a =>
            {
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl =>
                {
                    FontPlusUser.GetInstance().GetUser(root);
                    Messenger.Default.Send(this, MessageToken.UserLogin);
                }, null);
            };
            ThreadPool.UnsafeQueueUserWorkItem(callback, null);



            //保存数据到本地
            UserCache.SaveUserInfoToCache(new UserCache()
            {
                Token = root.token,
                AutoLogin=true
            }, RememberPassword);
            // The cache receives the token with AutoLogin forced to true regardless of the
            // checkbox, and RememberPassword is passed as in the other paths. Closing with true
            // also stops both timers.
            CloseWindow(true);
        }
        #endregion
    }
}
