/*
 * Shows the current user's VIP description and covers the owner with the window mask while it is
 * visible. Closing is cancelled in OnClosing and the window is only hidden, so it can be shown
 * again. The button and losing focus both close it through WindowClose.
 */
using EvriVio.BaseFramework.Message;
using EvriVio.Client.Entity;
using EvriVio.Client.UIInteraction;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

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

        protected override void OnClosing(CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }

        private void WindowClose()
        {
            // The mask is hidden here because the cancelled close never raises Closed.
            Messenger.Default.Send(false, MessageToken.ShowWindowMask);
            this.Close();
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            WindowClose();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(true, MessageToken.ShowWindowMask);
            if (!string.IsNullOrEmpty(FontPlusUser.GetInstance().VipInfo.Describe))
            {
                // The stored text holds literal backslash-r-backslash-n pairs; only the doubled
                // sequence is turned into two real line breaks, and a single pair stays literal.
                vipText.Text = FontPlusUser.GetInstance().VipInfo.Describe.Replace("\\r\\n\\r\\n","\r\n\r\n");
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            WindowClose();
        }
    }
}
