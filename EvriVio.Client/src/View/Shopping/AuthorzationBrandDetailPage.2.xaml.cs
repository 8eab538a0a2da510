/*
 * Shows the details of one AuthorzationBrand through a view model built from it. Data loads off
 * the UI thread when the page loads, the view model is cleaned up when the page unloads, and back
 * navigation is requested by message.
 */
using EvriVio.Client.Entity;
using EvriVio.Client.ViewModel.Shopping;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using System.Windows.Controls;
using EvriVio.Client.Controls;
using System.Windows.Media.Effects;
using EvriVio.Client.UIInteraction;
using System.Threading.Tasks;
namespace EvriVio.Client.View.Shopping
{
    /// <summary>
    /// AuthorzationBrandDetailPage.xaml 的交互逻辑
    /// </summary>
    public partial class AuthorzationBrandDetailPage : Page
    {
        private AuthorzationBrandDetailViewModel vm;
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
            // Init runs on a thread-pool task so the UI thread is not blocked. Loaded fires again
            // whenever the page re-enters the visual tree, so Init can run more than once, each
            // time after Unloaded has called Cleanup.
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
            // Whatever has registered for the FrameGoBack token on the default messenger performs
            // the back step; with no recipient registered, nothing happens.
            Messenger.Default.Send<int>(0, MessageToken.FrameGoBack);
        }
    }
}
