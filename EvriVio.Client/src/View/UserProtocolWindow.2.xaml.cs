/*
 * Modal agreement window that shows the registration agreement URL in an embedded web view and
 * keeps the agree button disabled during a countdown. Both constructors do the same setup, and one
 * also stores a token. The timer ticks once a second after Window_Loaded starts it. Agreeing
 * reports the token to LoginService when one was given and returns true, closing returns false,
 * and both paths stop the timer through WindowClose.
 */
using EvriVio.Client.Controls;
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace EvriVio.Client.View
{
    /// <summary>
    /// UserProtocolWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UserProtocolWindow : Window
    {
        /// <summary>
        /// Each window has its own timer, so a window closed without WindowClose (Alt+F4) leaves
        /// no handler that stops a later window's countdown. WindowClose unhooks the handler.
        /// </summary>
        private DispatcherTimer _timer = new DispatcherTimer();
        /// <summary>
        /// Countdown start value: the first five ticks take it from 6 down to 1, showing "同意（5S）"
        /// through "同意（1S）". The sixth tick enables the button, about six seconds after load.
        /// </summary>
        private int _baseCount = 6;
        private string _token = "";

        public UserProtocolWindow()
        {
            InitializeComponent();
            WebWindow _web = new WebWindow(this.webGrid);
            _web.WebBrowser.Navigate(FontPlusUser.GetInstance().RegisterSgreeUrl);
            _timer.Tick += new System.EventHandler(ReadDataTimer_Tick);
            _timer.Interval = new System.TimeSpan(0, 0, 0, 1);
        }

        public UserProtocolWindow(string token)
        {
            InitializeComponent();
            _token = token;
            WebWindow _web = new WebWindow(this.webGrid);
            _web.WebBrowser.Navigate(FontPlusUser.GetInstance().RegisterSgreeUrl);
            _timer.Tick += new System.EventHandler(ReadDataTimer_Tick);
            _timer.Interval = new System.TimeSpan(0, 0, 0, 1);
        }

        void ReadDataTimer_Tick(object sender, System.EventArgs e)
        {
            if (_baseCount > 1)
            {
                _baseCount--;
                aggre.IsEnabled = false;
                aggre.Content = "同意（" + _baseCount.ToString() + "S）";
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
            // Failures of the agreement call are swallowed, so the window still closes with
            // DialogResult true.
            if (!string.IsNullOrEmpty(_token))
            {
                try
                {
                    LoginService.UserAggrement(_token);
                }
                catch
                {
                }
            }
            // In WPF, setting DialogResult ends ShowDialog and returns this value to its caller.
            this.DialogResult = true;
            WindowClose();

        }

        private void closeBt_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            WindowClose();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _timer.Start();
        }

        private void WindowClose()
        {
            _timer.Stop();
            _timer.IsEnabled = false;
            // Removing a newly created delegate still unhooks the handler, because delegates
            // compare equal when their target and method match.
            _timer.Tick -= new System.EventHandler(ReadDataTimer_Tick);
            this.Close();
        }
    }
}
