/*
 * Shows the shopping cart. Init starts on a background task when the page loads. Each scroll
 * passes the viewport height and offset to the view model and then calls DisplayAreaChanging. The
 * select-all checkbox and back button are forwarded to the view model and the messenger.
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
    /// ShoppingCartPage.xaml 的交互逻辑
    /// </summary>
    public partial class ShoppingCartPage : Page
    {
        private ShoppingCartViewModel vm;
        public ShoppingCartPage()
        {
            InitializeComponent();
            vm = new ShoppingCartViewModel(); ;
            this.DataContext = vm;
            this.Loaded += new RoutedEventHandler(ShoppingCartPage_Loaded);
        }

        private void ListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // For example, a viewport of 600 with offset 1200 stores 601 and 1200; each scroll
            // event then starts its own DisplayAreaChanging task, so several can run at once.
            vm.ScrollViewportHeight = e.ViewportHeight + 1;
            vm.ScrollVerticalOffset = e.VerticalOffset;
            Task.Factory.StartNew(() =>
            {
                vm.DisplayAreaChanging();
            });
        }

        private void ShoppingCartPage_Loaded(object sender, RoutedEventArgs e)
        {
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

        private void TotalCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The select-all value is read from the view model's IsTotalCheck, not from the
            // clicked checkbox.
            vm.TotalSelect(vm.IsTotalCheck);
        }

    }

}
