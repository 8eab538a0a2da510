/*
 * Shows a modal member promotion whose image comes from the popup_url of the "open_member" tip,
 * with a button that closes it and opens the payment window. Loaded looks the tip up and queues
 * the download on the dispatcher, setting the window Visible whether the image loads or not, then
 * raises the window mask. ShowMemberFontMessage opens the window under App.ActiveWindow, lowers
 * the mask once the dialog returns, and reports false only for an explicit false result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EvriVio.Client.Controls;
using EvriVio.Client.Entity;
using System.IO;
using GalaSoft.MvvmLight.Messaging;
using EvriVio.Client.UIInteraction;
using EvriVio.FontLogic.Utils;
using System.Windows.Threading;
namespace EvriVio.Client.View.Member
{
    /// <summary>
    /// MemberFontMessageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MemberFontMessageWindow : Window
    {

        public MemberFontMessageWindow()
        {

            InitializeComponent();
            this.Loaded += MemberFontMessageWindow_Loaded;
        }



        void MemberFontMessageWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // With an empty tip list, or no "open_member" entry, or an empty popup_url, no
                // download is queued and only the mask message is sent.
                if (FontPlusUser.GetInstance().MemberActivityTipsList.Count != 0)
            {

               
                    var index = FontPlusUser.GetInstance().MemberActivityTipsList.FindIndex(m => m.name == "open_member");
                    if (index >= 0)
                    {
                        var popup_url = FontPlusUser.GetInstance().MemberActivityTipsList[index].popup_url;
                        if (!string.IsNullOrEmpty(popup_url))
                        {
                            // BeginInvoke queues the download behind this handler, so the mask
                            // message below is sent first; the download itself still runs on the
                            // UI thread.
                            this.Dispatcher.BeginInvoke(
                          new Action(
                                delegate()
                                {
                                  try
                                  {
                                    Stream stream = HttpUtils.HttpDownloadToStream(popup_url);
                                    // The downloaded image is re-encoded as PNG through
                                    // System.Drawing into a memory stream before ImageCache turns
                                    // it into a WPF image source.
                                    MemoryStream ms = new MemoryStream();
                                    System.Drawing.Bitmap Bitmap = new System.Drawing.Bitmap(stream);
                                    Bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                                    img.Source = ImageCache.GetImageFromStream(ms);
                                    this.Visibility = System.Windows.Visibility.Visible;
                                  }
                                  catch
                                  {
                                    // If the image cannot be loaded, the window is still made visible, without an image.
                                    this.Visibility = System.Windows.Visibility.Visible;
                                  }
                                }), null);  //这里都是要执行的内容  

                        }
                    }
                   
                }
        }
            catch
            {
                // Reached only if reading the tip list throws; errors inside the queued delegate
                // are caught there.
                this.Visibility = System.Windows.Visibility.Visible;
            }
            Messenger.Default.Send<Boolean>(true, MessageToken.ShowWindowMask);
        }


        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // An explicit false here is what makes ShowMemberFontMessage return false.
            this.DialogResult = false;
            Messenger.Default.Send<Boolean>(false, MessageToken.ShowWindowMask);
            Close();
        }
        
        public static bool ShowMemberFontMessage()
        {
            MemberFontMessageWindow wooo = new MemberFontMessageWindow();
            wooo.Owner = App.ActiveWindow;
            wooo.ShowDialog();
            Messenger.Default.Send<Boolean>(false, MessageToken.ShowWindowMask);
            // Only a DialogResult that reads false, as after Close_Click, yields false; any other
            // outcome counts as true.
            if (wooo.DialogResult == false && wooo.DialogResult.HasValue)
                return false;
            return true;
        }

       
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            // The payment window is opened only after this one has been closed.
            MemberPayWindow.ShowMemberPayWindow(3);
        }
   

    }
}
