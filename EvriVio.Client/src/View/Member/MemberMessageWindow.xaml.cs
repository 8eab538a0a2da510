/*
 * Shows a modal membership confirmation with the user's expiry date and, for trial and
 * mobile-binding results, a result image downloaded from the matching activity tip. The result
 * type passed to ShowMemberMessage picks the tip: "new_user" for NewUserTrial, "old_user" for
 * OldUerTrial and Mobile, and no image for MemberBuy or Default. While it is open, a
 * CloseActivateWindow message closes it, and OnClosed unregisters the listener and lowers the
 * window mask.
 */
using GalaSoft.MvvmLight.Messaging;
using EvriVio.Client.Entity;
using EvriVio.Client.UIInteraction;
using EvriVio.FontLogic.Utils;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace EvriVio.Client.View.Member
{
    /// <summary>
    /// MemberMessageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MemberMessageWindow : Window
    {
        /// <summary>
        /// Selects which activity image Loaded shows; MemberBuy and Default match no case and show
        /// text only.
        /// </summary>
        public enum MemberActivityResultType
        { 
           OldUerTrial,
           Mobile,
           MemberBuy,
           NewUserTrial,
           Default
           
        }
        public MemberActivityResultType ResultType { get; set; }=MemberActivityResultType.Default;

        public MemberMessageWindow(MemberActivityResultType resultType = MemberActivityResultType.Default)
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(MemberMessageWindow_Loaded);
            ResultType = resultType;
            // The handler is keyed on this window, so the Unregister in OnClosed removes it and
            // the messenger keeps no handler for a closed window.
            Messenger.Default.Register<Object>(this, MessageToken.CloseActivateWindow, (sender) =>
            {
                Close();
            });
        }

        /// <summary>
        /// Runs on every close path, whether from Close_Click, the message above or the title bar.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {            
            base.OnClosed(e);
            Messenger.Default.Unregister<Object>(this);
            Messenger.Default.Send<Boolean>(false, MessageToken.ShowWindowMask);
        }

        void MemberMessageWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The expiry value is appended as FontPlusUser holds it, with no formatting.
            text.Text="会员有效期至："+FontPlusUser.GetInstance().MemberUserExpire;
            try
            {
                // The download runs synchronously on the UI thread inside Loaded, so the window
                // waits for it.
                switch (ResultType)
                {
                    case MemberActivityResultType.NewUserTrial:
                        {
                            // An empty tip list or a missing "new_user" entry leaves the image
                            // unset without error.
                            if (FontPlusUser.GetInstance().MemberActivityTipsList.Count != 0)
                            {
                                var resultIndex = FontPlusUser.GetInstance().MemberActivityTipsList.FindIndex(m => m.name == "new_user");
                                if (resultIndex >= 0)
                                {
                                    Stream stream = HttpUtils.HttpDownloadToStream(FontPlusUser.GetInstance().MemberActivityTipsList[resultIndex].popup_result_url);
                                    MemoryStream ms = new MemoryStream();
                                    System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(stream);
                                    bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                                    this.img.Source = ImageCache.GetImageFromStream(ms);
                                }
                            }
                        }
                        break;
                    case MemberActivityResultType.OldUerTrial:
                        {
                            if (FontPlusUser.GetInstance().MemberActivityTipsList.Count != 0)
                            {
                                var resultIndex = FontPlusUser.GetInstance().MemberActivityTipsList.FindIndex(m => m.name == "old_user");
                                if (resultIndex >= 0)
                                {
                                    Stream stream = HttpUtils.HttpDownloadToStream(FontPlusUser.GetInstance().MemberActivityTipsList[resultIndex].popup_result_url);
                                    MemoryStream ms = new MemoryStream();
                                    System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(stream);
                                    bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                                    this.img.Source = ImageCache.GetImageFromStream(ms);
                                }
                            }
                        }
                        break;
                    // Mobile binding reuses the "old_user" tip's result image, the same one
                    // OldUerTrial shows.
                    case MemberActivityResultType.Mobile:
                        {
                            if (FontPlusUser.GetInstance().MemberActivityTipsList.Count != 0)
                            {
                                var resultIndex = FontPlusUser.GetInstance().MemberActivityTipsList.FindIndex(m => m.name == "old_user");
                                if (resultIndex >= 0)
                                {
                                    Stream stream = HttpUtils.HttpDownloadToStream(FontPlusUser.GetInstance().MemberActivityTipsList[resultIndex].popup_result_url);
                                    MemoryStream ms = new MemoryStream();
                                    System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(stream);
                                    bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                                    this.img.Source = ImageCache.GetImageFromStream(ms);
                                }
                            }
                        }
                        break;
                }
                 
            }
            catch
            {
                // A failed download or decode leaves img unset and sets Visibility to Visible so
                // the text still shows.
                this.Visibility = System.Windows.Visibility.Visible;
            }
            // The mask is raised after the image attempt, whether it succeeded or failed.
            Messenger.Default.Send<Boolean>(true, MessageToken.ShowWindowMask);
        }


        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send<Boolean>(false, MessageToken.ShowWindowMask);
            // A ShowMember message with a null payload is sent alongside the mask message before
            // closing.
            Messenger.Default.Send<Object>(null, MessageToken.ShowMember);
            Close();
        }
        /// <summary>
        /// Blocks until the window closes and returns no result to the caller.
        /// </summary>
        public static void ShowMemberMessage(MemberActivityResultType resultType =MemberActivityResultType.Default)
        {
            MemberMessageWindow wooo = new MemberMessageWindow(resultType);
            wooo.Owner = App.ActiveWindow;
            wooo.ShowDialog();
           
           
        }
    }
}
