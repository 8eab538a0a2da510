/*
 * Shows a window with the current user's VIP description and type, taken from the FontPlusUser
 * singleton when the window loads. On load it sends true with the ShowWindowMask token, and when
 * it closes (deactivation or the button) it sends false. Closing never destroys the window:
 * OnClosing cancels and hides, so the same instance can be shown again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using EvriVio.Client.Entity;
using GalaSoft.MvvmLight.Messaging;
using EvriVio.Client.UIInteraction;

namespace EvriVio.Client.View
{
    /// <summary>
    /// VipExplainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VipExplainWindow : Window
    {
        public VipExplainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Cancelling here turns every Close, including the one in WindowClose, into a hide, so the
        /// window object stays usable for the next Show.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }

        private void WindowClose()
        {
            // Sends false with the same token that Window_Loaded sends true with, so each shown
            // window is paired with one false message.
            Messenger.Default.Send<bool>(false, MessageToken.ShowWindowMask);
            this.Close();
        }

        /// <summary>
        /// Losing focus, for example a click on another window, closes the window just like the
        /// button does.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            this.WindowClose();
        }

        /// <summary>
        /// 用户Vip类型
        /// </summary>
        public string UserVipType
        {
            get { return (string)GetValue(_userVipType); }
            set { SetValue(_userVipType, value); }
        }

        /// <summary>
        /// The value is held as a dependency property, so WPF bindings can follow it.
        /// </summary>
        private static readonly DependencyProperty _userVipType
             = DependencyProperty.RegisterAttached("UserVipType", typeof(string), typeof(VipExplainWindow), new PropertyMetadata());

        /// <summary>
        /// 用户Vip公司方名
        /// </summary>
        public string VipCompany
        {
            get { return (string)GetValue(_vipCompany); }
            set { SetValue(_vipCompany, value); }
        }

        private static readonly DependencyProperty _vipCompany
             = DependencyProperty.RegisterAttached("VipCompany", typeof(string), typeof(VipExplainWindow), new PropertyMetadata());

        

        /// <summary>
        /// 窗口载入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send<bool>(true, MessageToken.ShowWindowMask);
            if (!string.IsNullOrEmpty(FontPlusUser.GetInstance().VipInfo.Describe))
            {
                // The match is the literal backslash text, not control characters: "A\r\n\r\nB"
                // written with real backslashes becomes A, one CRLF, then B.
                vipText.Text = FontPlusUser.GetInstance().VipInfo.Describe.Replace("\\r\\n\\r\\n", "\r\n");
            }

            this.UserVipType = FontPlusUser.GetInstance().VipType;
            this.VipCompany = FontPlusUser.GetInstance().VipCompany;
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.WindowClose();
        }
    }
}
