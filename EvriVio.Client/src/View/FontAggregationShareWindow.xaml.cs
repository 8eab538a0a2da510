/*
 * Lets the user share one item, identified by the id given at construction, to several social
 * services. Each service button calls Share with its own tag, which builds a URL from the user's
 * configured share base and opens it in the browser. The window masks its owner while it is open
 * through the ShowWindowMask message.
 */
using EvriVio.Client.Entity;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace EvriVio.Client.View
{
    /// <summary>
    /// FontAggregationShareWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FontAggregationShareWindow : Window
    {
        /// <summary>
        /// Item id placed in the share URL; it stays null with the parameterless constructor, which
        /// string.Format then renders as an empty id value.
        /// </summary>
        private string _id;


        public FontAggregationShareWindow()
        {
            InitializeComponent();
        }

        public FontAggregationShareWindow(string id)
        {
            InitializeComponent();
            this._id = id;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The mask is lifted here and again by the Closed handler added at load.
            this.Close();
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<bool>(false, MessageToken.ShowWindowMask);
        }

        private void Share(string tag)
        {
            // Trim('?') removes any '?' at either end of the base, so exactly one precedes the
            // query; e.g. base ".../share?", id "42" and tag "weixin" give
            // ".../share?id=42&direct=weixin".
            string shareUrl = string.Format(FontPlusUser.GetInstance().AggregationShareBaseUrl.Trim('?') + "?id={0}&direct={1}", this._id, tag);
            UserCenterViewModel.OpenBrowser(shareUrl);
        }
        private void doubanBt_Click(object sender, RoutedEventArgs e)
        {
            this.Share("douban");
        }

        private void WeixinBt_Click(object sender, RoutedEventArgs e)
        {
            this.Share("weixin");
        }

        private void TsinaBt_Click(object sender, RoutedEventArgs e)
        {
            this.Share("tsina");
        }

        private void QzoneBt_Click(object sender, RoutedEventArgs e)
        {
            this.Share("qzone");
        }

        private void SqqBt_Click(object sender, RoutedEventArgs e)
        {
            this.Share("sqq");
        }

        /// <summary>
        /// Dims the owner while open. Closing the window, however it is closed, lifts the mask;
        /// sharing leaves this window open.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<bool>(true, MessageToken.ShowWindowMask);
            this.Closed += (s, args) => GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<bool>(false, MessageToken.ShowWindowMask);
        }
    }
}
