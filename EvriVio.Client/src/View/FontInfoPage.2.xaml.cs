/*
 * Shows details for one FontInfo through a FontInfoViewModel set as data context, and starts the
 * view model's loading on a background task once the page has loaded. Going back is not done here
 * but requested from the hosting frame through the messenger.
 */
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using EvriVio.Client.ViewModel;
using EvriVio.Client.Entity;
using GalaSoft.MvvmLight.Messaging;
using EvriVio.Client.UIInteraction;

namespace EvriVio.Client.View
{
    /// <summary>
    /// FontInfoPage.xaml 的交互逻辑
    /// </summary>
    public partial class FontInfoPage : Page
    {
        public FontInfoViewModel vm;
        public FontInfoPage()
        {
            InitializeComponent();
        }
        public FontInfoPage(FontInfo fontInfo)
        {
            vm = new FontInfoViewModel(fontInfo);
            InitializeComponent();
            this.DataContext = vm;
        }


        private void GoBack()
        {
            // The int payload is only carried with the FrameGoBack token; the receiver performs
            // the navigation.
            Messenger.Default.Send<int>(0, MessageToken.FrameGoBack);
        }
         
  

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            this.GoBack();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Init runs off the UI thread so the page can appear before loading ends.
            Task.Factory.StartNew(() =>
                {
                    vm.Init();
                });
        }
    }
}
