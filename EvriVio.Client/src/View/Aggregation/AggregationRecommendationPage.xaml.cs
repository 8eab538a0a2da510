/*
 * Hosts the recommendation list and binds it to a view model whose Init runs on a background task
 * once the page has loaded. Scroll events convert the pixel viewport and offset into item counts,
 * using 280 as the size of one item, and store them on the view model. A background call to
 * DisplayAreaChanging then lets the view model redo the visible area. The Backspace key or the
 * mouse X1 button sends FrameGoBack with a payload of 0.
 */
using EvriVio.Client.Entity;
using EvriVio.Client.ViewModel.Aggregation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvriVio.Client.View.Aggregation
{
    /// <summary>
    /// AggregationRecommendationPage.xaml 的交互逻辑
    /// </summary>
    public partial class AggregationRecommendationPage : Page
    {
        AggregationRecommendationViewModel vm = null;

        /// <summary>
        /// 字体聚合页
        /// </summary>
        public AggregationRecommendationPage()
        {
            vm = new AggregationRecommendationViewModel();
            InitializeComponent();
            this.DataContext = vm;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Init runs on a thread-pool task, so the Loaded handler returns without waiting for
            // the data.
            System.Threading.Tasks.Task.Factory.StartNew(() => {
                vm.Init();
            });
        }


        private void ListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            //当前可以显示字体的数量
            vm.ScrollViewportHeight = e.ViewportHeight / 280 + 2;
            // The offset is in pixels and becomes an item count, starting two items early and
            // clamped at 0. For example, offset 1000 gives 1000/280 - 2 ≈ 1.57, and offset 300
            // gives ≈ -0.93, which becomes 0.
            double sv = e.VerticalOffset / 280 - 2 > 0 ? e.VerticalOffset / 280 - 2 : 0;
            vm.ScrollVerticalOffset = sv;
            // DisplayAreaChanging runs off the UI thread after both scroll values are stored, so
            // it reads the values for this event.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                vm.DisplayAreaChanging();
            });
        }

        #region 绑定事件

        /// <summary>
        /// 返回上一页按键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Back)
            {
                GoBack();
            }
        }

        /// <summary>
        /// 返回上一页 鼠标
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

        #endregion

        /// <summary>
        /// 返回上一页
        /// </summary>
        private void GoBack()
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<int>(0, UIInteraction.MessageToken.FrameGoBack);
        }
    }
}
