/*
 * Code-behind for the login window. It forwards UI input to a LoginViewModel and lets that view
 * model decide when the window hides, reappears or closes. PasswordBox values are copied into the
 * view model by hand. The verification-code boxes accept digits only, whether typed or pasted. On
 * load the window registers as App.ActiveWindow, raises the shared mask, runs vm.Init and shows
 * the saved login password. The WeChat option starts or stops QR-code retrieval in the view model.
 */
using EvriVio.Client.Service;
using EvriVio.Client.ViewModel;
using EvriVio.FontLogic.Utils;
using System;
using System.ComponentModel;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using EvriVio.Client.UIInteraction;
using Validation = EvriVio.FontLogic.Utils.Validation;

namespace EvriVio.Client.View
{
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindow : Window
    {
        //视图模型
        LoginViewModel vm;

        /// <summary>
        /// 
        /// </summary>
        public LoginWindow()
        {
            // The view model is built before InitializeComponent, so it exists when XAML-triggered
            // handlers such as the password handlers touch vm.
            vm = new LoginViewModel();
            InitializeComponent();
            this.DataContext = vm;

            // The view model reports the login outcome here. The mask is lowered, then
            // DialogResult is set on the UI thread, which also closes the window. Setting
            // DialogResult throws if the window was not opened with ShowDialog.
            vm.OnWindowClose += result =>
            {
                Messenger.Default.Send<bool>(false, UIInteraction.MessageToken.ShowWindowMask);
                //关闭
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.DialogResult = result;

                    this.Close();
                }));

            };

            // true hides the window. false brings it back as a modal dialog only when it is not
            // already active, which avoids a second ShowDialog on an open window.
            vm.OnHideWindow += hide =>
            {
                if (hide)
                    Hide();
                else
                {
                    if (!this.IsActive)
                        ShowDialog();
                }
            };
        }

        /// <summary>
        /// 中文输入密码框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void registerPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password cannot be data-bound, so every change is pushed into the view
            // model here.
            vm.RegisterPassword = this.registerPassword.Password;
        }

        /// <summary>
        /// 英文输入密码框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void loginPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            vm.LoginPassword = this.loginPassword.Password;
        }

        /// <summary>
        /// 输入框粘贴限制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Textbox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // Pastes that are not text are cancelled. Text is pasted only if Validation.IsNumberic
            // accepts the whole clipboard string.
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String clipboard = (String)e.DataObject.GetData(typeof(String));

                if (!Validation.IsNumberic(clipboard))
                {
                    e.CancelCommand();
                }
            }
            else
                e.CancelCommand();
        }

        /// <summary>
        /// 禁止输入除数字外的所有字符
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Textbox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Handled = true discards the typed text, so only characters that IsNumberic accepts
            // reach the box.
            if (!Validation.IsNumberic(e.Text))
            {
                e.Handled = true;
            }
            else
                e.Handled = false;
        }
        /// <summary>
        /// 禁止TextBox输入空格和回车
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return and Space are swallowed at key-down, before the TextBox handles them.
            if (e.Key == Key.Return || e.Key == Key.Space)
                e.Handled = true;
        }

        /// <summary>
        /// 窗体初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // vm.Init runs before the password is copied into the box, so the box shows whatever
            // Init loaded. Setting Password raises PasswordChanged, which writes the same value
            // back to vm.
            App.ActiveWindow = this;
            Messenger.Default.Send<bool>(true, UIInteraction.MessageToken.ShowWindowMask);
            //初始化数据
            vm.Init();

            //设置密码框值
            loginPassword.Password = vm.LoginPassword;


        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
        }

        /// <summary>
        /// This can fire while the XAML is still loading, before loginByWechat is assigned, which
        /// is why it returns early when the field is null.
        /// </summary>
        private void WeChat_Checked(object sender, RoutedEventArgs e)
        {
            if (loginByWechat == null)
                return;

            // IsChecked is a nullable bool, so both null and false stop the QR code.
            if (loginByWechat.IsChecked == true)
                vm.GetQRCode();
            else
                vm.StopQRCode();
        }
    }
}
