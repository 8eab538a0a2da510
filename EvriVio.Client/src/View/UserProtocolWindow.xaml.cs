/*
 * Shows the member-agreement page in an embedded web view and, once the user agrees, submits the
 * member trial application with the token passed in. A one-second DispatcherTimer started on load
 * counts down before the agree button becomes usable. WindowClose tears the timer down on every
 * exit path. The static ShowUserProtocolWindow decides whether the window is needed at all and
 * returns whether the trial was obtained.
 */
using EvriVio.Client.Service;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Windows.Threading;

namespace EvriVio.Client.View
{
    /// <summary>
    /// UserProtocolWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UserProtocolWindow : Window
    {
        /// <summary>
        /// Countdown seed: starting from 4, the first three ticks show 3S, 2S and 1S. The fourth
        /// tick, about four seconds after load, enables the button and stops the timer.
        /// </summary>
        private int _baseCount = 4;
        private DispatcherTimer _timer = new DispatcherTimer();
        private string _token = "";

        public UserProtocolWindow(string token)
        {
            InitializeComponent();

            _token = token;

            Controls.WebWindow webWindow = new Controls.WebWindow(webGrid);

            webWindow.WebBrowser.Navigate(Entity.FontPlusUser.GetInstance().MemberAgreeUrl);

            _timer.Tick += ReadDataTimer_Tick;
            _timer.Interval = new TimeSpan(0, 0, 0, 1);
        }

        private void ReadDataTimer_Tick(object sender, EventArgs e)
        {
            if (_baseCount > 1)
            {
                _baseCount--;
                aggre.IsEnabled = false;
                aggre.Content = "同意（" + _baseCount + "S）";
            }
            else
            {
                aggre.IsEnabled = true;
                aggre.Content = "同意";
                _timer.Stop();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // DialogResult becomes true only if the application call returns without throwing;
                // any exception gives false. The half-second Sleep blocks the UI thread before
                // closing.
                LoginService.MemberTrialApplication(_token);
                this.DialogResult = true;
                System.Threading.Thread.Sleep(500);
                this.WindowClose();
            }
            catch
            {
                this.DialogResult = false;
                this.WindowClose();
            }
        }

        private void closeBt_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.WindowClose();
            // Declining also clears the window mask and shows a three-second warning over the main
            // window that member benefits cannot be claimed without agreeing.
            Messenger.Default.Send(false, MessageToken.ShowWindowMask);

            Controls.TransparentMessageBox.Show("未同意协议无法领取会员权益", Controls.TransparentMessageBox.TranparentBoxType.Warn, 3000, App.MainWindow);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _timer.Start();
        }

        private void WindowClose()
        {
            _timer.Stop();
            _timer.IsEnabled = false;
            // Unhooking the tick handler keeps a pending tick from touching the agree button after
            // the window has closed.
            _timer.Tick -= ReadDataTimer_Tick;
            this.Close();
        }

        /// <summary>
        /// 显示会员权益协议窗口，反回值代表是否完成领取会员权益
        /// </summary>
        /// <returns></returns>
        public static bool? ShowUserProtocolWindow(string token)
        {
            // Returns false without showing anything when no member activity is available. A user
            // whose HasAgreedMemberAgreement is 1 skips the window and applies directly. Otherwise
            // the modal window's DialogResult is returned, which can be null if the window closes
            // without one being set.
            if (!MemberFontViewModel.HasMemberActivity())
                return false;

            if (Entity.FontPlusUser.GetInstance().HasAgreedMemberAgreement == 1)
            {
                try
                {
                    LoginService.MemberTrialApplication(token);
                    System.Threading.Thread.Sleep(500);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                UserProtocolWindow protocolWindow = new UserProtocolWindow(token);
                protocolWindow.Owner = App.ActiveWindow;
                return protocolWindow.ShowDialog();
            }
        }

    }
}
