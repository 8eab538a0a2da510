/*
 * Counts down on screen once a second from 5 and then sends a UserCenter message. Clicking the
 * countdown run jumps there at once, and Back sends a FrameGoBack message.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvriVio.Client.UIInteraction;
using GalaSoft.MvvmLight.Messaging;

namespace EvriVio.Client.View.Shopping
{
    /// <summary>
    /// ShoppingOrderWaittingPage.xaml 的交互逻辑
    /// </summary>
    public partial class ShoppingOrderWaittingPage
    {
        private System.Windows.Threading.DispatcherTimer _timer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// This is the number of ticks left. Dispose sets it back to 5, so a reloaded page starts
        /// over.
        /// </summary>
        private int _baseCount = 5;

        public ShoppingOrderWaittingPage()
        {
            InitializeComponent();
            _timer.Tick += ReadDataTimer_Tick;
            _timer.Interval = new TimeSpan(0, 0, 0, 1);

            Loaded += ShoppingOrderWaittingPage_Loaded;
            Unloaded += ShoppingOrderWaittingPage_Unloaded;
        }

        void ShoppingOrderWaittingPage_Unloaded(object sender, RoutedEventArgs e)
        {
            Dispose();
        }

        void ShoppingOrderWaittingPage_Loaded(object sender, RoutedEventArgs e)
        {
            _timer.Start();
        }

        void ReadDataTimer_Tick(object sender, EventArgs e)
        {
            // From 5 the first four ticks show 4, 3, 2 and 1, and the fifth tick navigates, so the
            // wait is about five seconds.
            if (_baseCount > 1)
            {
                _baseCount--;
                run1.Text = _baseCount.ToString();
            }
            else
            {
                GoUserCenter();
            }
        }

        void GoUserCenter()
        {
            // The timer is stopped before the message is sent, so a later tick cannot send
            // UserCenter a second time.
            Dispose();
            Messenger.Default.Send<object>(this, MessageToken.UserCenter);
        }
        public void Dispose()
        {
            // Dispose is called both on Unloaded and before navigating, so it can run more than
            // once.
            _timer.Stop();
            _timer.IsEnabled = false;
            _baseCount = 5;
        }

        private void Run_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GoUserCenter();
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            GoBack();
        }

        private void GoBack()
        {
            Messenger.Default.Send(4, MessageToken.FrameGoBack);
        }
    }
}
