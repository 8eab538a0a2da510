/*
 * Offers share buttons for one aggregation whose id the caller passes in. Each button opens the
 * browser at the account's share base address, adding that id and a fixed target tag.
 * ShowWindowMask goes to true when the window loads and back to false on any close. The
 * parameterless constructor leaves the id null, and String.Format writes a null argument as an
 * empty string, so the id parameter is empty.
 */
using EvriVio.Client.Entity;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Windows.Controls;

namespace EvriVio.Client.View
{
    public partial class FontAggregationShareWindow : Window
    {
        private string _id;
        public FontAggregationShareWindow()
        {
            InitializeComponent();
        }

        public FontAggregationShareWindow(string id)
        {
            InitializeComponent();
            _id = id;
        }

        #region EventHandler
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Close raises the Closed handler added in Window_Loaded, which sends false first;
            // this line then sends it again.
            this.Close();
            Messenger.Default.Send<bool>(false, MessageToken.ShowWindowMask);
        }

        private void Share(string tag)
        {
            // Trim('?') strips question marks from both ends of the base, so a base that already
            // ends in '?' does not produce a doubled '?' before id.
            string url = String.Format(FontPlusUser.GetInstance().AggregationShareBaseUrl.Trim('?') + "?id={0}&direct={1}", _id, tag);
            UserCenterViewModel.OpenBrowser(url);
        }
        private void doubanBt_Click(object sender, RoutedEventArgs e)
        {
            Share("douban");
        }
        private void WeixinBt_Click(object sender, RoutedEventArgs e)
        {
            Share("weixin");
        }
        private void TsinaBt_Click(object sender, RoutedEventArgs e)
        {
            Share("tsina");
        }

        private void QzoneBt_Click(object sender, RoutedEventArgs e)
        {
            Share("qzone");
        }

        private void SqqBt_Click(object sender, RoutedEventArgs e)
        {
            Share("sqq");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<bool>(true, MessageToken.ShowWindowMask);
            // Alt+F4 closes without Button_Click, so the mask is lifted on Closed as well.
            this.Closed += (s, args) => Messenger.Default.Send<bool>(false, MessageToken.ShowWindowMask);
        }
        #endregion
    }
}
