/*
 * Update prompt dialog. On load it shows the window mask and asks DataUpdateService for update
 * data for the configured Version. If a newer version is found, it switches its text and button to
 * offer the update. The button sends 1 on the CloseWindow token only when an update was found.
 */
using EvriVio.BaseFramework.Message;
using EvriVio.Client.Service;
using EvriVio.Client.UIInteraction;
using EvriVio.FontLogic.Info;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Windows.Controls;

namespace EvriVio.Client.View
{
    /// <summary>
    /// UpdateCheckWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateCheckWindow : Window
    {
        bool _hasUpdate = false;
        public UpdateCheckWindow()
        {
            InitializeComponent();
            // This handler hides the mask on every close path. Close_Click sends the hide message
            // again, so receivers get it twice on that path.
            this.Closed += (s, e) => Messenger.Default.Send(false, MessageToken.ShowWindowMask);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(true, MessageToken.ShowWindowMask);
            try
            {
                //检测更新提示
                string curversion = AppConfig.GetValue("Version");
                DataUpdateService.UpdateInfo info = DataUpdateService.GetUpdateData(curversion);
                // An empty TimeStamp means no update; the window keeps its default text and
                // button.
                if (string.IsNullOrEmpty(info.TimeStamp))
                    _hasUpdate = false;
                else
                {
                    _hasUpdate = true;
                    text.Text = "是否更新字加软件至最新版？";
                    bt.Content = "立即更新";
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a network error, is treated as no update.
                _hasUpdate = false;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
            Messenger.Default.Send(false, MessageToken.ShowWindowMask);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(false, MessageToken.ShowWindowMask);
            if (_hasUpdate)
            {
                Messenger.Default.Send(1, MessageToken.CloseWindow);           
            }
            Close();
        }
    }
}
