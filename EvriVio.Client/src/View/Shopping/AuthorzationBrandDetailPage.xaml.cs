/*
 * Shows the detail view for one AuthorzationBrand. The constructor builds a view model from it and
 * makes it the data context. Loading runs the view model's Init on a background task, and
 * unloading calls its Cleanup. The back button broadcasts a FrameGoBack message instead of
 * navigating itself.
 */
using System.Windows;
using System.Windows.Controls;
using EvriVio.Client.ViewModel.Shopping;
using EvriVio.Client.Entity;
using System.Windows.Media.Animation;
using System.Threading.Tasks;

namespace EvriVio.Client.View.Shopping
{
    /// <summary>
    /// AuthorzationBrandDetailPage.xaml 的交互逻辑
    /// </summary>
    public partial class AuthorzationBrandDetailPage : Page
    {
        AuthorzationBrandDetailViewModel vm;
        public AuthorzationBrandDetailPage(AuthorzationBrand authorzation)
        {
            InitializeComponent();
            vm = new AuthorzationBrandDetailViewModel(authorzation);
            this.DataContext = vm;
            this.Loaded += new RoutedEventHandler(AuthorzationBrandPage_Loaded);
            this.Unloaded += (s, e) => vm.Cleanup();
        }

        private void AuthorzationBrandPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Init runs off the UI thread, so Loaded returns at once and the page can render while
            // Init is still running.
            Task.Factory.StartNew(() =>
            {
                vm.Init();
            });
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            GoBack();
        }

        private void GoBack()
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<int>(0, UIInteraction.MessageToken.FrameGoBack);
        }
    }
}
