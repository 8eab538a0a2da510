/*
 * Update prompt window that asks the host to show a window mask while it is open and to hide it
 * when it closes. On load it reads the "Version" setting and queries DataUpdateService on the UI
 * thread. A non-empty TimeStamp counts as an available update and changes the text and button, and
 * any error counts as no update. The main button sends CloseWindow with 1 only when an update was
 * found, then closes.
 */
using System;
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using System.Windows.Controls;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.Service;
using EvriVio.FontLogic.Info;


namespace EvriVio.Client.View
{
    /// <summary>
    /// UpdateCheckWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateCheckWindow : Window
    {
        /// <summary>
        /// Set only in Window_Loaded; Button_Click reads it to decide whether to send CloseWindow.
        /// </summary>
        private bool _hasUpdate = false;

        public UpdateCheckWindow()
        {
            InitializeComponent();
            Messenger.Default.Register<object>(this, MessageToken.CloseActivateWindow, (sender) =>
            {
                Close();
            });
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Unregisters the CloseActivateWindow handler. Sending the mask-off message here
            // clears the mask on every close path, including a close through that message.
            Messenger.Default.Unregister<object>(this);
            Messenger.Default.Send(false, MessageToken.ShowWindowMask);
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(true, MessageToken.ShowWindowMask);

            try
            {
                string currentVerson = AppConfig.GetValue("Version");
                DataUpdateService.UpdateInfo up = DataUpdateService.GetUpdateData(currentVerson);

                // A null result throws on this line and ends up in the catch, so it also counts as
                // no update.
                if (string.IsNullOrEmpty(up.TimeStamp))
                {
                    _hasUpdate = false;
                }
                else
                {
                    _hasUpdate = true;
                    text.Text = "是否更新字加软件至最新版？";
                    bt.Content = "立即更新";
                }
            }
            catch
            {
                //忽略更新报错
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
                Messenger.Default.Send<int>(1, MessageToken.CloseWindow);
            }

            Close();
        }
    }
}
