/*
 * Lists the aggregations the user follows. The view model is created before InitializeComponent,
 * so it exists before the XAML is built. It is initialized on a background task when the page
 * loads. Backspace, the first extra mouse button and the back button all send the frame-go-back
 * message.
 */
using EvriVio.Client.ViewModel.Aggregation;
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;


namespace EvriVio.Client.View.Aggregation
{
    /// <summary>
    /// ConcernAggregationPage.xaml 的交互逻辑
    /// </summary>
    public partial class ConcernAggregationPage : Page
    {
        ConcernAggregationViewModel vm;
        public ConcernAggregationPage()
        {
            vm = new ConcernAggregationViewModel();
            InitializeComponent();
            DataContext = vm;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Task.Factory.StartNew(() =>
                {
                    vm.Init();
                });
        }

        

        private void ListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Items are taken as 280 pixels tall and the values stay fractional: an 840-pixel
            // viewport gives 5, and an offset of 1400 gives 3.
            vm.ScrollViewportHeight = e.ViewportHeight / 280 + 2;
            var v = e.VerticalOffset / 280 - 2;
            // Offsets under 560 pixels give a negative start, which is clamped to 0.
            vm.ScrollVerticalOffset = v > 0 ? v : 0;
            // Reloading runs on a background task so scrolling does not wait for it; each scroll
            // event starts a new one.
            Task.Factory.StartNew(() =>
                {
                    vm.DisplayAreaChanging();
                });
        }

        /// <summary>
        /// 返回
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            GoBack();
        }
        private void Page_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Back)
            {
                GoBack();
            }
        }
        private void Page_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.XButton1 == MouseButtonState.Pressed)
            {
                GoBack();
            }
        }
        private void GoBack()
        {
            Messenger.Default.Send<int>(0, EvriVio.Client.UIInteraction.MessageToken.FrameGoBack);
        }

    }
}
