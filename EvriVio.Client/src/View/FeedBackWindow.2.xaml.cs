/*
 * Shows a feedback popup whose image is loaded from the URL held by the FontPlusUser singleton,
 * and uses the messenger to ask listeners to show a window mask on load and clear it on dismissal.
 * Closing is turned into hiding, so the same instance can be shown again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.Messaging;
using EvriVio.Client.Entity;
using EvriVio.Client.UIInteraction;


namespace EvriVio.Client.View
{
    /// <summary>
    /// FeedBackWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FeedBackWindow : Window
    {
        public FeedBackWindow()
        {
            InitializeComponent();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            // Cancelling keeps the window object alive, since WPF does not allow Show on a window
            // that has really closed.
            e.Cancel = true;
        }
        /// <summary>
        /// Losing focus dismisses the popup the same way the button does.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            WindowClose();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            WindowClose();
        }
        private void WindowClose()
        {
            // The mask is cleared first, because the following Close only hides the window.
            Messenger.Default.Send<bool>(false, MessageToken.ShowWindowMask);
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send<bool>(true, MessageToken.ShowWindowMask);
            imgQQ.Source = new BitmapImage(new Uri(FontPlusUser.GetInstance().QQGroupUrl));
        }
    }
}
