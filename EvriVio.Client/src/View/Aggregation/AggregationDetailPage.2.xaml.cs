/*
 * Shows the detail page for one font aggregation and keeps its view model in step with scrolling,
 * loading and app-wide messages. The page builds an AggregationDetailViewModel from the given
 * aggregation and binds to it. Messenger notifications about collected fonts and concern changes
 * refresh the view model, but only while the page is loaded. Load and scroll events turn pixel
 * offsets into row counts and run the view model's data refresh on background tasks. The back
 * button, Backspace, the mouse back button and the view model's OnBack all leave through one
 * FrameGoBack message, and Clear disposes the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using EvriVio.Client.UIInteraction;
using GalaSoft.MvvmLight.Messaging;
using System.Threading.Tasks;
using EvriVio.Client.ViewModel.AggregationViewModel;
using System.Windows.Threading;
using System.Threading;
using EvriVio.Client.Entity;

namespace EvriVio.Client.View.Aggregation
{
    /// <summary>
    /// AggregationDetailPage.xaml 的交互逻辑
    /// </summary>
    public partial class AggregationDetailPage : Page
    {
        /// <summary>
        /// 字集页 视图模型
        /// </summary>
        AggregationDetailViewModel vm;

        /// <summary>
        /// 构造函数
        /// </summary>
        public AggregationDetailPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="aggregation"></param>
        public AggregationDetailPage(FontAggregation aggregation)
        {
            this.InitializeComponent();
            // The view model is created before DataContext is set, so bindings see it at once;
            // OnBack lets the view model ask for the same navigation as the buttons.
            vm = new AggregationDetailViewModel(aggregation);

            this.DataContext = vm;

            vm.OnBack += new Action(GoBack);

            // The font id in the message is ignored. The work goes to the thread pool, which posts
            // back to the application dispatcher, so RefreshFontCollection runs on the UI thread
            // and only if the page is still loaded at that point. Any exception from queuing is
            // swallowed.
            Messenger.Default.Register<int>(this, MessageToken.ChangeFontCollected
                , (fontId) =>
                {
                    try
                    {
                        WaitCallback work = (a) =>
                        {
                            new DispatcherSynchronizationContext(Application.Current.Dispatcher).Post(new SendOrPostCallback(
                                (pl) =>
                                {
                                    if (IsLoaded) vm.RefreshFontCollection();
                                }), null);
                        };

                        ThreadPool.UnsafeQueueUserWorkItem(work, null);
                    }
                    catch
                    {
                    }
                }, false);

            //增加通知：我的关注状态改变,需要更新关注按钮
            Messenger.Default.Register<string>(this, MessageToken.AggregationMyConcernDel
                , (id) =>
                {
                    // Concern changes made elsewhere update this page's concern state only while
                    // it is on screen.
                    if (this.IsLoaded)
                    {
                       vm.GetConcernState();
                    }
                }, false);
        }

        /// <summary>
        /// 滚动页面,并刷新数据
        /// </summary>
        private void RefreshPage()
        {
            if (!this.IsLoaded) return;

            vm.DisplayAreaChanging();
        }

        /// <summary>
        /// 返回上页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            GoBack();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Both calls run off the UI thread and in order: concern state first, then the visible
            // rows.
            Task.Factory.StartNew(() =>
            {
                vm.GetConcernState();
                vm.DisplayAreaChanging();
            });
        }

        /// <summary>
        /// 滚动页面,并刷新数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScrollingListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Viewports under 200 units are ignored, so a page still being laid out does not
            // trigger a fetch.
            if (e.ViewportHeight < 200) return;

            // Rows are treated as 90 units tall, and the window gets two extra rows on each side.
            // For example, ActualHeight 900 gives 900/90+2 = 12 rows, and VerticalOffset 450 gives
            // 450/90-2 = 3 as the first row. Offsets under 180 go negative and are clamped to 0.
            vm.ScrollViewportHeight = Convert.ToInt32(this.ActualHeight / 90 + 2);
            int position = Convert.ToInt32(e.VerticalOffset / 90 - 2);
            vm.ScrollVerticalOffset = position > 0 ? position : 0;

            Task.Factory.StartNew(() =>
            {
                vm.DisplayAreaChanging();
            });
        }

        /// <summary>
        /// 监听退格键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown tunnels, so Backspace is seen here before any child control handles
            // it.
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
            // XButton1 is the mouse's back side button.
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
            // The frame host listens for FrameGoBack; the payload is always 0.
            Messenger.Default.Send<int>(0, MessageToken.FrameGoBack);
        }

        public void Clear()
        {
            // After Clear the view model is disposed, so the page should not be shown again.
            vm.Dispose();
        }
    }
}
