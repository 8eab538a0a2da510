/*
 * Same behaviour as FontSearchUserControl: a click sends a SearchPageInfo with an empty LastPage
 * on the ShowFontSearch token. Recipients therefore cannot tell which of the two controls sent it,
 * unless something else in the message differs.
 */
using EvriVio.Client.UIInteraction;
using EvriVio.Client.ViewModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace EvriVio.Client.Controls
{
    /// <summary>
    /// FontSearchUserControl_WithoutDark.xaml 的交互逻辑
    /// </summary>
    public partial class FontSearchUserControl_WithoutDark : UserControl
    {
        public FontSearchUserControl_WithoutDark()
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
