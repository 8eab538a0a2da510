/*
 * Shows a modal activity popup with a picture downloaded from the "new_user" entry in the user's
 * activity tips list, and decides what follows when its main button is pressed.
 * ShowNewUserMemberActivity creates the window, sets its owner to the active window and blocks in
 * ShowDialog. On load, the picture is fetched and a true ShowWindowMask message is sent. After the
 * dialog returns, a false one is sent. A CloseActivateWindow message from anywhere closes the
 * window, and OnClosed drops every messenger registration it holds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight.Messaging;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.ViewModel;
using EvriVio.Client.Entity;
using EvriVio.FontLogic.Utils;
using System.IO;
using EvriVio.Client.Service;
using NSoup;
using NSoup.Nodes;

namespace EvriVio.Client.View.Member
{
    /// <summary>
    /// NewUserMemberActivityWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NewUserMemberActivityWindow : Window
    {
        public NewUserMemberActivityWindow()
        {
            InitializeComponent();

            this.Loaded += NewUserMemberActivityWindow_Loaded;

            // Any CloseActivateWindow sender closes this window, and the object payload is
            // ignored.
            Messenger.Default.Register<object>(this, MessageToken.CloseActivateWindow, (sender) =>
            {
                this.Close();
            });
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Unregistering releases the messenger's reference to this instance, so a closed
            // window stops reacting to CloseActivateWindow.
            Messenger.Default.Unregister(this);
        }

        void NewUserMemberActivityWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (FontPlusUser.GetInstance().MemberActivityTipsList.Count > 0)
                {
                    // FindIndex returns -1 when no entry matches, and then no picture is loaded
                    // and no mask message is sent.
                    int index = FontPlusUser.GetInstance().MemberActivityTipsList.FindIndex(m => m.name == "new_user");
                    if (index >= 0)
                    {
                        Stream stream = FontLogic.Utils.HttpUtils.HttpDownloadToStream(FontPlusUser.GetInstance().MemberActivityTipsList[index].popup_url);
                        MemoryStream ms = new MemoryStream();
                        // The downloaded bytes are decoded with System.Drawing and written back
                        // out as PNG into ms before ImageCache.GetImageFromStream turns them into
                        // the image source.
                        System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(stream);
                        bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        this.img.Source = ImageCache.GetImageFromStream(ms);
                        Messenger.Default.Send<bool>(true, MessageToken.ShowWindowMask);
                    }
                }
            }
            catch
            {
                // If fetching or decoding fails, the window is still made visible and the mask is
                // still requested, so the dialog appears without its picture.
                this.Visibility = Visibility.Visible;
                Messenger.Default.Send<bool>(true, MessageToken.ShowWindowMask);
            }
        }

        private void Run_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            UserCenterViewModel.OpenBrowser(FontPlusUser.GetInstance().MemberAgreeUrl);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The popup closes before login is attempted, and the checks below run only when
            // UserLoginJust returns true.
            this.Close();
            if (LoginViewModel.UserLoginJust(LoginOrigin.MemberActivity))
            {
                // When the first guide is due, nothing more is shown. Otherwise activity types 3,
                // 4 and 5 show the same error message, and every other type shows nothing.
                if (FontPlusUser.GetInstance().ShowFirstGuide)
                {
                    return;
                }
                switch (FontPlusUser.GetInstance().MemberActivityType)
                {
                    case 4:
                        MemberErrorMessageWindow.Show("很抱歉，您的账号不符合活动要求!");
                        break;
                    case 3:
                    case 5:
                        MemberErrorMessageWindow.Show("很抱歉，您的账号不符合活动要求!");
                        break;
                    default:
                        break;
                }
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send<bool>(false, MessageToken.ShowWindowMask);
            this.Close();
        }

        public static void ShowNewUserMemberActivity()
        {
            NewUserMemberActivityWindow window = new NewUserMemberActivityWindow();
            window.Owner = App.ActiveWindow;
            window.ShowDialog();
            // This runs after the dialog closes by any path, so the mask is cleared at the end
            // even when Close_Click did not run.
            Messenger.Default.Send<bool>(false, MessageToken.ShowWindowMask);
        }
    }
}
