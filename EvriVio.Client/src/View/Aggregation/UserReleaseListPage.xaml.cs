/*
 * Code-behind for a list page that creates its view model, binds it as DataContext, and calls Init
 * when the page loads. Scroll events are turned into viewport and offset values for the view
 * model, and then DisplayAreaChanging runs on a background task. The back button asks for
 * navigation to the previous page by sending a FrameGoBack message through the default Messenger.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using EvriVio.Client.ViewModel.Aggregation;
using EvriVio.Client.UIInteraction;
using GalaSoft.MvvmLight.Messaging;
using System.Threading.Tasks;
using EvriVio.GeneralTools;

namespace EvriVio.Client.View.Aggregation
{
    /// <summary>
    /// UserReleaseListPage.xaml 的交互逻辑
    /// </summary>
    public partial class UserReleaseListPage : Page
    {
        /// <summary>
        /// 上下文对象
        /// </summary>
        private UserReleaseListViewModel vm;

        /// <summary>
        /// 个人资料用指定方式呈现页的构造函数
        /// </summary>
        public UserReleaseListPage()
        {
            vm = new UserReleaseListViewModel();
            InitializeComponent();
            // Assigned after InitializeComponent so the XAML bindings resolve against this view
            // model.
            this.DataContext = vm;
        }

        /// <summary>
        /// 页面加载的时候，初始化数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Unlike the Aggregation recommendation page, Init here runs synchronously on the UI
            // thread during Loaded.
            vm.Init();
        }

        /// <summary>
        /// ListBox滚动时通知vm.ScrollVerticalOffset变更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // For example, ViewportHeight 560 gives 560 / 280 + 2 = 4 units.
            vm.ScrollViewportHeight = e.ViewportHeight / 280 + 2;
            // The offset is moved back by 2 units and then clamped at 0, so VerticalOffset 700
            // gives 2.5 - 2 = 0.5, and anything below 560 gives 0.
            double offset = e.VerticalOffset / 280 - 2;
            vm.ScrollVerticalOffset = offset > 0 ? offset : 0;

            // A new task is started on every scroll event, after both properties have been
            // updated.
            Task.Factory.StartNew(() =>
            {
                vm.DisplayAreaChanging();
            });
        }

        /// <summary>
        /// 返回按钮，切换回上一页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            GoBack();
        }

        /// <summary>
        /// 切换回上一页
        /// </summary>
        void GoBack()
        {
            // Navigation itself is left to whoever is registered for FrameGoBack.
            Messenger.Default.Send<int>(0, MessageToken.FrameGoBack);
        }
    }
}
