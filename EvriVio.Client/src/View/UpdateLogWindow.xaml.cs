/*
 * Shows the running version and a change log passed to the constructor. On load it clears the
 * HasUpdate flag to "0" and runs first-run statistics on a background task. OnClosing cancels
 * every close and hides the window instead. As a result, the button and losing focus both only
 * hide it, and the same instance can be shown again.
 */
using EvriVio.Client.Service;
using EvriVio.Client.UIInteraction;
using EvriVio.FontLogic.Info;
using EvriVio.FontLogic.Utils;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace EvriVio.Client.View
{
    /// <summary>
    /// UpdateLogWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateLogWindow : Window
    {
        string _message = "";
        public UpdateLogWindow()
        {
            InitializeComponent();
        }

        public UpdateLogWindow(string msg)
        {
            InitializeComponent();
            // The message is stored here and shown only when Loaded fires.
            _message = msg;
        }


        protected override void OnClosing(CancelEventArgs e)
        {
            this.Hide();
            // Cancelling keeps the window object alive, so the Closed event does not fire for
            // these closes.
            e.Cancel = true;
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            this.WindowClose();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Config.GetInstance().HasUpdate = "0";
            string strCurversion = AppConfig.GetValue("Version");
            versionText.Text = "版本号："+strCurversion;
            logtxt.Text = _message;

            Task.Factory.StartNew(() =>
            {
                try
                {
                    DataUpdateService.FirstRunStatistics();
                }
                catch (Exception ex)
                {
                    // WebException is ignored; any other failure is logged and does not reach the
                    // UI.
                    if (!ex.GetType().Equals(typeof(System.Net.WebException)))
                        LoggerHelper.WriteError(ex.ToString(), "首次打开埋点出错");
                }
            });
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            WindowClose();
        }

        private void WindowClose()
        {
            this.Close();
        }
    }
}
