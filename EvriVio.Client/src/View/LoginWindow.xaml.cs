/*
 * Code-behind for a login and registration dialog whose state lives in a LoginViewModel built from
 * the chosen origin and set as DataContext. The view model drives the window through two events:
 * one closes it with a dialog result and may then show a member-activity popup, the other hides it
 * or shows it again modally. Loading sends a mask message to dim the main window, and the close
 * paths send the message that removes it. A CloseActivateWindow message from elsewhere also closes
 * the window, and OnClosed unregisters it from the messenger. Password boxes are copied into the
 * view model by hand, numeric boxes filter typing and pasting, and the WeChat option starts or
 * stops QR-code polling.
 */
using EvriVio.Client.Entity;
using static EvriVio.Client.Service.MainService;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.ViewModel;
using EvriVio.FontLogic.Utils;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace EvriVio.Client.View
{
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// Created once in the constructor and used by every handler; its two events are wired only
        /// there.
        /// </summary>
        private LoginViewModel vm;

        public LoginWindow(LoginOrigin loginOrigin = LoginOrigin.Default)
        {
            vm = new LoginViewModel(loginOrigin);

            this.InitializeComponent();
            this.DataContext = vm;

            vm.OnWindowClose += (result, showActivity) => {
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(false, MessageToken.ShowWindowMask);
                // The callback runs on a pool thread, installs a dispatcher-bound context there
                // and posts back to the UI dispatcher, so the close runs asynchronously after the
                // view model's call has returned rather than inside it.
                System.Threading.WaitCallback callBack = new System.Threading.WaitCallback((a) =>
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));//设置为与UI线程关联的SynchronizationContext
                    System.Threading.SynchronizationContext.Current.Post(new System.Threading.SendOrPostCallback(pl =>
                    {//Post 表示异步，Send则不会
                        DialogResult = result;                        
                        Close();
                        // The member-activity popup is raised only after the dialog has closed,
                        // and only when the view model asks for it.
                        if (showActivity) MemberAvtivityShow();
                    }), null);
                });
                System.Threading.ThreadPool.UnsafeQueueUserWorkItem(callBack, null);
            };

            // True hides the window. False shows it again modally, but only if it is not already
            // the active window; ShowDialog then blocks until it closes.
            vm.OnHideWindow += hide =>
            {
                if (hide) Hide();
                else
                {
                    if (!IsActive) ShowDialog();
                }
            };

            // This lets other parts of the app close the dialog; the registration is removed in
            // OnClosed.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<object>(this, MessageToken.CloseActivateWindow, (sender) => {
                this.Close();
            });
        }

        /// <summary>
        /// 窗口关闭事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Undoes Window_Loaded, which made this window the active one.
            App.ActiveWindow = App.MainWindow;

            // Drops every message registration held for this instance, including the
            // CloseActivateWindow handler.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<object>(this);
        }

        /// <summary>
        /// 会员活动登录成功
        /// </summary>
        private void MemberAvtivityShow()
        {
            // Nothing is shown when there is no member activity, or when the activity type and
            // first-guide flag do not match.
            if (MemberFontViewModel.HasMemberActivity())
            {
                if (FontPlusUser.GetInstance().MemberActivityType == 5 && FontPlusUser.GetInstance().ShowFirstGuide)
                    Member.MemberMessageWindow.ShowMemberMessage(Member.MemberMessageWindow.MemberActivityResultType.Mobile);//手机注册登录
            }
        }

        /// <summary>
        /// 注册密码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void registerPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password is not a dependency property, so each change is copied into the
            // view model here.
            vm.RegisterPassword = registerPassword.Password;
        }

        /// <summary>
        /// 登录密码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void loginPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The view model is updated on every keystroke; Window_Loaded writes the saved value
            // back into the box once.
            vm.LoginPassword = loginPassword.Password;
        }

        /// <summary>
        /// 文本框粘贴限制事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Textbox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            //检测粘贴的数据格式是否为字符串格式    
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                // The whole paste is accepted or rejected. For example, "123a" fails IsNumberic
                // and nothing is pasted, and non-string data such as an image is always cancelled.
                String dataString = (String)e.DataObject.GetData(typeof(String)); //取得的数据
                //判断为是否为整数，是则通过，否则直接使用e.CancelCommand()取消
                if (!Validation.IsNumberic(dataString))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        private void Textbox_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            // Each typed piece of text is checked on its own, so a character that is not a number
            // is dropped before it reaches the box.
            if (!Validation.IsNumberic(e.Text)) {
                e.Handled = true;
            }
            else
                e.Handled = false;
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e) {
            // Space and Return are stopped at key level, before the box sees them, so the text
            // filter above does not need to handle them.
            if (e.Key == Key.Return || e.Key == Key.Space)
                e.Handled = true;
        }
        
        /// <summary>
        /// 界面初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            App.ActiveWindow = this;
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(true, MessageToken.ShowWindowMask);

            // Init runs before LoginPassword is read below, so the box receives the value the view
            // model prepared.
            vm.Init();

            //密码框数据绑定因为安全问题会静默解绑 需要在背后的代码里显示设置
            loginPassword.Password = vm.LoginPassword;

            if (MemberFontViewModel.HasMemberActivity())
            {
                acitvityTitleGd.Visibility = Visibility.Visible;
                if (FontPlusUser.GetInstance().MemberActivityTipsList.Count != 0)
                {
                    // Only the tip named "new_user" is used, and its popup_register_url becomes
                    // the banner image.
                    int index = FontPlusUser.GetInstance().MemberActivityTipsList.FindIndex((m) => m.name == "new_user");
                    if (index >= 0)
                    {
                        // An invalid URL or a failed image load is ignored, and the banner stays
                        // empty instead of breaking window loading.
                        try { activityTitle.Source = new BitmapImage(new Uri(FontPlusUser.GetInstance().MemberActivityTipsList[index].popup_register_url)); } catch { }
                    }
                }
            }
            else {
                acitvityTitleGd.Visibility = Visibility.Collapsed;
            }

            //会员活动登录切换到手机登录
            if (vm.LoginOrigin == LoginOrigin.Mobile || vm.LoginOrigin == LoginOrigin.MemberActivity)
            {
                // Mobile and MemberActivity origins open on the common login and register tabs
                // instead of the default ones.
                loginByCommon.IsChecked = true;
                registerRadioBt.IsChecked = true;
            }

        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // 标题栏关闭时同样撤去主窗口遮罩并停止二维码轮询
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(false, MessageToken.ShowWindowMask);
            // Closing from the title bar runs this path too, so polling stops and the mask is
            // removed however the window is closed.
            vm.StopQRCode();
        }

        /// <summary>
        /// 选中微信登陆
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WeChat_Checked(object sender, RoutedEventArgs e)
        {
            // The handler can fire while InitializeComponent is still building the controls,
            // before the field is assigned.
            if (loginByWechat == null)
                return;
            if (loginByWechat.IsChecked == true)
            {
                vm.GetQRCode();//拉取二维码
            }
            else
            {
                // Reached when the handler runs with the option unchecked, so polling runs only
                // while WeChat login is selected.
                vm.StopQRCode();
            }
        }

        /// <summary>
        /// 用户协议
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserAgree_Click(object sender, MouseButtonEventArgs e) {
            // Both agreement links open URLs held on the user singleton.
            ViewModel.UserCenterViewModel.OpenBrowser(FontPlusUser.GetInstance().RegisterAgreeUrl);
        }

        /// <summary>
        /// 隐私权协议
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PrivacyAgree_Click(object sender, MouseButtonEventArgs e) {
            ViewModel.UserCenterViewModel.OpenBrowser(FontPlusUser.GetInstance().PrivacyAgreeUrl);
        }

}
}
