/*
 * Code-behind for the shopping cart. It forwards list scroll geometry and the select-all checkbox
 * to ShoppingCartViewModel, and it starts the view model's Init on a background task when the page
 * loads.
 */
using System.Windows;
using System.Windows.Controls;
using EvriVio.Client.ViewModel.Shopping;
using EvriVio.Client.Entity;
using System.Threading.Tasks;

namespace EvriVio.Client.View.Shopping
{
    /// <summary>
    /// ShoppingCartPage.xaml 的交互逻辑
    /// </summary>
    public partial class ShoppingCartPage : Page
    {
        ShoppingCartViewModel vm;
        public ShoppingCartPage()
        {
            InitializeComponent();
            vm = new ShoppingCartViewModel();
            this.DataContext = vm;
            this.Loaded += new RoutedEventHandler(ShoppingCartPage_Loaded);
        }

        private void ListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Both values are stored before the task starts, so DisplayAreaChanging reads this
            // event's geometry. Each scroll event queues its own task, so these calls can overlap.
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
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<int>(0, UIInteraction.MessageToken.FrameGoBack);
        }

        private void TotalCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The checked state is read from the view model's IsTotalCheck, not from the sender.
            vm.TotalSelect(vm.IsTotalCheck);
        }
    }
}
