/*
 * Shows the list of aggregations the user follows, bound to a ConcernAggregationViewModel made in
 * the constructor. Each time the page loads, the view model's Init runs on a background task.
 * Scrolling turns pixel offsets into item counts and then refreshes the visible area off the UI
 * thread. The back button, Backspace and the mouse back button all send the same FrameGoBack
 * message.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using EvriVio.Client.UIInteraction;
using GalaSoft.MvvmLight.Messaging;
using System.Threading.Tasks;
using EvriVio.Client.ViewModel.AggregationViewModel;

namespace EvriVio.Client.View.Aggregation
{
    /// <summary>
    /// ConcernAggregationPage.xaml 的交互逻辑
    /// </summary>
    public partial class ConcernAggregationPage : Page
    {
        ConcernAggregationViewModel vm;
        /// <summary>
        /// 构造函数
        /// </summary>
        public ConcernAggregationPage()
        {
            // The view model exists before InitializeComponent, so it is ready as soon as
            // DataContext is set.
            vm = new ConcernAggregationViewModel();
            this.InitializeComponent();
            this.DataContext = vm;

        }

        /// <summary>
        /// 我关注的字集页 重新载入时执行。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Task.Factory.StartNew(() => {

                // Init runs on every Loaded event, including when the page is navigated back to.
                vm.Init();
          
            });


        }


        private void ListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Items are treated as 280 units tall, and the values stay fractional with no
            // rounding. For example, a viewport of 840 gives 840/280+2 = 5, and an offset of 1400
            // gives 5-2 = 3 as the start. Unlike the detail page, the viewport height comes from
            // the event, and small viewports are not skipped.
            vm.ScrollViewportHeight = e.ViewportHeight / 280 + 2;
            double position = e.VerticalOffset / 280 - 2;
            vm.ScrollVerticalOffset = position > 0 ? position : 0;

            Task.Factory.StartNew(() =>
            {
                vm.DisplayAreaChanging();
            });
        }

        /// <summary>
        /// 返回首页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            GoBack();
        }

        /// <summary>
        /// 监听退格键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Backspace goes back even when a child control has focus, because the preview event
            // tunnels down first.
            if (e.Key == Key.Back)
            {
                GoBack();
            }
        }

        /// <summary>
        /// 监听后退键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.XButton1 == MouseButtonState.Pressed)
            {
                GoBack();
            }
        }

        /// <summary>
        /// 返回首页
        /// </summary>
        private void GoBack()
        {
            // The payload is 0, the same value the detail page sends with this token.
            Messenger.Default.Send<int>(0, MessageToken.FrameGoBack);
        }
    }
}
