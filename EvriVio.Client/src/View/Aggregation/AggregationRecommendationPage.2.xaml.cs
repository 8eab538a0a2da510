/*
 * Code-behind for a page whose view model is created here and set as the DataContext. On Loaded,
 * the view model's Init runs on a background task. Each list scroll is turned into viewport and
 * offset values for the view model, and then DisplayAreaChanging runs on a new task. The Backspace
 * key and the mouse back button both send a FrameGoBack message, and whoever registered for that
 * token handles the navigation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using EvriVio.Client.ViewModel.AggregationViewModel;
using EvriVio.Client.UIInteraction;
using GalaSoft.MvvmLight.Messaging;
using System.Threading.Tasks;

namespace EvriVio.Client.View.Aggregation
{
    /// <summary>
    /// AggregationRecommendationPage.xaml 的交互逻辑
    /// </summary>
    public partial class AggregationRecommendationPage : Page
    {
        /// <summary>
        /// 上下文对象
        /// </summary>
        private AggregationRecommendationViewModel vm;

        /// <summary>
        /// 聚合活动页面的构造函数
        /// </summary>
        public AggregationRecommendationPage()
        {
            vm = new AggregationRecommendationViewModel();
            InitializeComponent();
            // Set after InitializeComponent, so the bindings created from the XAML take this view
            // model as their source.
            this.DataContext = vm;
        }

        /// <summary>
        /// 页面加载时，在后台初始化数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Init runs on a thread-pool task, so Loaded returns at once and Init does not run on
            // the UI thread.
            Task.Factory.StartNew(() =>
            {
                vm.Init();
            });
        }

        /// <summary>
        /// ListBox滚动时通知vm.ScrollVerticalOffset变更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Converts pixels to units of 280 and pads by 2; for example, ViewportHeight 840 gives
            // 840 / 280 + 2 = 5.
            vm.ScrollViewportHeight = e.ViewportHeight / 280 + 2;
            // One unit back from the visible top is 2 units, so VerticalOffset 1400 gives 5 - 2 =
            // 3, while VerticalOffset 280 gives -1 and is clamped to 0 on the next line.
            double offset = e.VerticalOffset / 280 - 2;
            vm.ScrollVerticalOffset = offset > 0 ? offset : 0;

            // Each scroll event starts its own task, which reads the two values just set.
            Task.Factory.StartNew(() =>
            {
                vm.DisplayAreaChanging();
            });
        }

        /// <summary>
        /// 监听返回键，来实现页面切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // PreviewKeyDown tunnels, so the page sees Backspace before the focused child control
            // does.
            if (e.Key == System.Windows.Input.Key.Back)
            {
                GoBack();
            }
        }

        /// <summary>
        /// 鼠标后退相应
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Checks the state of XButton1 on any mouse button press, not only on presses of that
            // button.
            if (e.XButton1 == MouseButtonState.Pressed)//鼠标后退
            {
                GoBack();
            }
        }

        /// <summary>
        /// 页面切换
        /// </summary>
        void GoBack()
        {
            // Sends the int 0 under the FrameGoBack token, and only receivers registered for that
            // token act on it.
            Messenger.Default.Send<int>(0, MessageToken.FrameGoBack);
        }

    }
}
