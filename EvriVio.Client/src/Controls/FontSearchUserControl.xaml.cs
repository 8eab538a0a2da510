/*
 * Search button whose click sends a SearchPageInfo with an empty LastPage through the MVVM Light
 * Messenger on the ShowFontSearch token. Whichever recipient is registered for that type and token
 * handles showing search, with no direct reference to it from here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight;
using EvriVio.Client.ViewModel;
using EvriVio.Client.UIInteraction;
using GalaSoft.MvvmLight.Messaging;

namespace EvriVio.Client.Controls
{
    /// <summary>
    /// FontSearchUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class FontSearchUserControl : UserControl
    {
        public FontSearchUserControl()
        {
            InitializeComponent();
        }

        private void Search_Click(object sender, RoutedEventArgs e)
        {
            SearchPageInfo pageInfo = new SearchPageInfo
            {
                LastPage = "",
            };
            Messenger.Default.Send<SearchPageInfo>(pageInfo, MessageToken.ShowFontSearch);
        }
    }
}
