/*
 * Shows the font folder path and a two-way font scope choice, and keeps the main view masked while
 * open. Loading turns the mask on and checks the button matching the stored scope. Deactivation or
 * the button click applies a changed scope, requests a cloud font refresh, runs OnClose, then
 * closes, which only hides the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using EvriVio.FontLogic.Utils;
using System.Diagnostics;
using EvriVio.Client.UIInteraction;
using GalaSoft.MvvmLight.Messaging;
using EvriVio.FontLogic.Info;

namespace EvriVio.Client.View
{
    /// <summary>
    /// SettingsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Invoked on each WindowClose before closing; null skips it.
        /// </summary>
        public Action OnClose = null;

        public SettingsWindow()
        {
            InitializeComponent();
        }

        #region Event Proc

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling keeps this instance alive hidden so it can be shown again.
            Hide();
            e.Cancel = true;
        }


        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Losing focus counts as dismissal, so clicking elsewhere also applies the settings.
            WindowClose();
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            WindowClose();
        }


        private void WindowClose()
        {
            // Turns off the mask that Window_Loaded turned on.
            Messenger.Default.Send<bool>(false, MessageToken.ShowWindowMask);

            // 设置文件列表
            if (global::EvriVio.FontLogic.Info.Config.GetInstance().FontScope == "0" && bigFont.IsChecked == true)
            {
                // The refresh is sent only on a real change: stored "0" with bigFont checked
                // becomes "1". Any other stored value leaves the scope unchanged.
                global::EvriVio.FontLogic.Info.Config.GetInstance().FontScope = "1";
                Messenger.Default.Send<object>(this, MessageToken.CloudFontRefresh);
            }
            else if (global::EvriVio.FontLogic.Info.Config.GetInstance().FontScope == "1" && smallFont.IsChecked == true)
            {
                global::EvriVio.FontLogic.Info.Config.GetInstance().FontScope = "0";
                Messenger.Default.Send<object>(this, MessageToken.CloudFontRefresh);
            }

            if (OnClose != null)
                OnClose();

            // Routed through OnClosing, so this hides the window.
            this.Close();
        }

        /// <summary>
        /// 窗体被加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send<bool>(true, MessageToken.ShowWindowMask);
            pathText.Text = LocalTemp.GetFontPath();//目标路径
            // Any stored value other than "1" selects smallFont.
            if (global::EvriVio.FontLogic.Info.Config.GetInstance().FontScope == "1") bigFont.IsChecked = true; else smallFont.IsChecked = true;

        }

        /// <summary>
        /// 打开目录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Directory_Click(object sender, RoutedEventArgs e)
        {
            // The quotes keep a path containing spaces intact.
            System.Diagnostics.Process.Start("\"" + LocalTemp.GetFontPath() + "\"");
        }
        #endregion
    }
}
