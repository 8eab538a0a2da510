/*
 * Lists brands for the authorization ID given to the constructor, which passes it to a new view
 * model. Init starts on a background task each time the page loads, and back navigation goes
 * through a FrameGoBack message.
 */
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
    /// AuthorzationBrandListPage.xaml 的交互逻辑
    /// </summary>
    public partial class AuthorzationBrandListPage : Page
    {
        private AuthorzationBrandListViewModel vm;
        public AuthorzationBrandListPage(int authID)
        {
            InitializeComponent();
            // No Unloaded handler calls Cleanup here, so the view model lives as long as the page
            // does.
            vm = new AuthorzationBrandListViewModel(authID);
            this.DataContext = vm;
            this.Loaded += new RoutedEventHandler(AuthorzationBrandListPage_Loaded);
        }

        private void AuthorzationBrandListPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Every Loaded starts a new task, so returning to the page runs Init again.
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
            Messenger.Default.Send<int>(0, MessageToken.FrameGoBack);
        }
    }
}
