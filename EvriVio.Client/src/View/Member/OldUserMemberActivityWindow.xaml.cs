/*
 * Shows a modal activity popup for the "old_user" entry in the user's activity tips list, with the
 * picture chosen by the login origin. Its buttons lead to a trial claim, the payment window or the
 * agreement page. ShowOldUserMemberActivity builds the window with an origin, sets its owner to
 * the active window and blocks in ShowDialog. On load, the picture is downloaded and a true
 * ShowWindowMask message is sent. After the dialog returns, a false one is sent. A
 * CloseActivateWindow message closes the window, and OnClosed removes its messenger registrations.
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
    /// OldUserMemberActivityWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OldUserMemberActivityWindow : Window
    {
        /// <summary>
        /// The Loaded handler reads this to pick the picture URL. The parameterless constructor
        /// leaves it at Default, which selects popup_url.
        /// </summary>
        public LoginOrigin LoginOrigin { get; set; } = LoginOrigin.Default;

        /// <summary>
        /// Both constructors subscribe to CloseActivateWindow.
        /// </summary>
        public OldUserMemberActivityWindow()
        {
            InitializeComponent();
            this.Loaded += OldUserMemberActivityWindow_Loaded;

            Messenger.Default.Register<object>(this, MessageToken.CloseActivateWindow, (sender) =>
            {
                this.Close();
            });
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Without this, the messenger would keep calling Close on a window that is already
            // closed whenever CloseActivateWindow is sent.
            Messenger.Default.Unregister(this);
        }

        /// <summary>
        /// Windows built here react to CloseActivateWindow, and ShowOldUserMemberActivity
        /// always uses this constructor.
        /// </summary>
        public OldUserMemberActivityWindow(LoginOrigin origin)
        {
            InitializeComponent();

            this.Loaded += OldUserMemberActivityWindow_Loaded;

            // This is assigned in the constructor, before ShowDialog raises Loaded, so the handler
            // sees the chosen origin.
            LoginOrigin = origin;

            Messenger.Default.Register<object>(this, MessageToken.CloseActivateWindow, (sender) =>
            {
                this.Close();
            });
        }

        private void OldUserMemberActivityWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (FontPlusUser.GetInstance().MemberActivityTipsList.Count > 0)
                {
                    int index = FontPlusUser.GetInstance().MemberActivityTipsList.FindIndex(m => m.name == "old_user");
                    if (index >= 0)
                    {
                        string url = FontPlusUser.GetInstance().MemberActivityTipsList[index].popup_url;
                        // A MemberFont origin swaps popup_url for click_font_url. A null or empty
                        // URL skips the download, leaving no picture and sending no mask message.
                        if (LoginOrigin == LoginOrigin.MemberFont)
                        {
                            url = FontPlusUser.GetInstance().MemberActivityTipsList[index].click_font_url;
                        }
                        if (!string.IsNullOrEmpty(url))
                        {
                            Stream stream = FontLogic.Utils.HttpUtils.HttpDownloadToStream(url);
                            MemoryStream ms = new MemoryStream();
                            // The stream is decoded with System.Drawing and re-encoded as PNG into
                            // ms, which ImageCache.GetImageFromStream then turns into the image
                            // source.
                            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(stream);
                            bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                            this.img.Source = ImageCache.GetImageFromStream(ms);
                            Messenger.Default.Send<bool>(true, MessageToken.ShowWindowMask);
                        }
                    }
                }
            }
            catch
            {
                // On any download or decode failure, the window is still shown and the mask still
                // requested, only without the picture.
                this.Visibility = Visibility.Visible;
                Messenger.Default.Send<bool>(true, MessageToken.ShowWindowMask);
            }
        }

        private void Trial_Click(object sender, RoutedEventArgs e)
        {
            // The popup closes first. A user with no telephone is sent to mobile binding and never
            // reaches the protocol window.
            this.Close();
            if (string.IsNullOrEmpty(FontPlusUser.GetInstance().Telephone))
            {
                LoginViewModel.UserMobileBindingJust();
            }
            else
            {
                try
                {
                    // Only a true result counts as acceptance. False or null clears the mask and
                    // ends the claim.
                    if (UserProtocolWindow.ShowUserProtocolWindow(FontPlusUser.GetInstance().Token) == true)
                    {
                        //0元领取7天体验
                        FontPlusUser.GetInstance().UserRefresh();
                        // UserRefresh runs just before this read, so the type reflects the account
                        // after the claim. Type 4 shows the error, and any other value shows the
                        // trial result message.
                        if (FontPlusUser.GetInstance().MemberActivityType == 4)
                        {
                            MemberErrorMessageWindow.Show("很抱歉，您的账号不符合活动要求!");
                        }
                        else
                        {
                            MemberMessageWindow.ShowMemberMessage(MemberMessageWindow.MemberActivityResultType.OldUerTrial);
                        }
                    }
                    else
                    {
                        Messenger.Default.Send<bool>(false, MessageToken.ShowWindowMask);
                    }
                }
                catch (Exception ex)
                {
                    // An exception from the protocol window, the refresh or the message windows
                    // clears the mask and is logged with the user's token, and the user sees
                    // nothing.
                    Messenger.Default.Send<bool>(false, MessageToken.ShowWindowMask);
                    FontLogic.Utils.LoggerHelper.WriteError(ex.ToString(), "领取试用会员失败", "会员模块", FontLogic.Utils.ErrorLevel.System, FontPlusUser.GetInstance().Token, "");
                }
            }
        }

        private void Member_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            // The value 5 is passed through unchanged, and the mask is cleared only after
            // ShowMemberPayWindow returns.
            MemberPayWindow.ShowMemberPayWindow(5);
            Messenger.Default.Send<bool>(false, MessageToken.ShowWindowMask);
        }

        private void Run_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            UserCenterViewModel.OpenBrowser(FontPlusUser.GetInstance().MemberAgreeUrl);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // The mask is cleared before closing. ShowOldUserMemberActivity sends false again once
            // ShowDialog returns.
            Messenger.Default.Send<bool>(false, MessageToken.ShowWindowMask);
            this.Close();
        }

        /// <summary>
        /// Callers that omit origin get Default, so the picture comes from popup_url.
        /// </summary>
        public static void ShowOldUserMemberActivity(LoginOrigin origin = LoginOrigin.Default)
        {
            OldUserMemberActivityWindow window = new OldUserMemberActivityWindow(origin);
            window.Owner = App.ActiveWindow;
            window.ShowDialog();
            // This runs whichever way the dialog closed, including through CloseActivateWindow, so
            // the mask never stays on after the popup.
            Messenger.Default.Send<bool>(false, MessageToken.ShowWindowMask);
        }
    }
}
