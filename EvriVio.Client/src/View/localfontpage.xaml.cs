/*
 * Code-behind for the local-font page. It builds a LocalFontViewModel and makes every
 * viewport-affecting input refresh the view model's display area. Those inputs are messenger
 * chapter changes, font-size changes from pageBottom, sample-word changes from keyword, and
 * scrolling. On load the page fills the font list once, or just refreshes it if fonts are already
 * there. Scrolling past a threshold based on the list count broadcasts a request to load more
 * fonts. The search button broadcasts a request to open font search with this page recorded as the
 * previous one.
 */
using EvriVio.Client.UIInteraction;
using EvriVio.Client.View;
using EvriVio.Client.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Windows.Controls;


namespace EvriVio.Client.View
{
    /// <summary>
    /// LocalFontPage.xaml 本地字管理
    /// </summary>
    public partial class LocalFontPage : Page
    {
        //字体ViewModel
        LocalFontViewModel vm;
        /// <summary>
        /// 
        /// </summary>
        public LocalFontPage()
        {
            InitializeComponent();
            vm = new LocalFontViewModel();
            this.DataContext = vm;
            this.Loaded += new RoutedEventHandler(LocalFontPage_Loaded);

            // The refresh runs only while the page is loaded, so chapter changes that arrive while
            // it is off screen are ignored.
            Messenger.Default.Register<object>(this, MessageToken.FontSampleChapterChange, currentSize =>
            {
                if (this.IsLoaded)
                    vm.DisplayAreaChanging();
            });

            //文字大小改变
            pageBottom.FontSizeChanged += fontsize =>
            {
                // The value is stored before the refresh so that DisplayAreaChanging works with
                // the new size.
                vm.CurrentFontSizeValue = fontsize;
                vm.DisplayAreaChanging();
            };

            keyword.OnFontWordChanged += word =>
            {
                vm.CurrentFontWord = word;
                vm.DisplayAreaChanging();
            };
        }
        /// <summary>
        /// Loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void LocalFontPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The count check runs on a background task. An empty list gets AddLocalFonts posted
            // to the application dispatcher through a pool thread that installs a dispatcher
            // SynchronizationContext. A list that is already filled is refreshed directly on the
            // background task.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                if (vm.FontList.Count == 0)
                {
                    System.Threading.ThreadPool.QueueUserWorkItem((a) =>
                    {
                        System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                        //首页面初始化为第一次出现
                        System.Threading.SynchronizationContext.Current.Post(pl =>
                        {
                            //初始加载
                            vm.AddLocalFonts();
                        }, null);
                    }, null);
                }
                else
                    vm.DisplayAreaChanging();
            });
        }
        /// <summary>
        /// Unloaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// 字体列表滚动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Fontlist_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The viewport height is padded by one before rounding. Both values go to the view
            // model before the background refresh reads them.
            vm.ScrollViewportHeight = Convert.ToInt32(e.ViewportHeight + 1);//可视区域高
            vm.ScrollVerticalOffset = Convert.ToInt32(e.VerticalOffset);//移动偏移

            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                vm.DisplayAreaChanging();

                if (vm.FontList.Count > 0)
                {
                    //滚动来到底部，继续加载
                    if (vm.ScrollVerticalOffset > (vm.FontList.Count / 4) * 3)
                        Messenger.Default.Send<object>(null, MessageToken.AddLocalFont);
                }
            });
        }
        /// <summary>
        /// 字体搜索按钮单击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FontSearch_Click(object sender, RoutedEventArgs e)
        {
            // LastPage "local" tells the search page which page opened it.
            Messenger.Default.Send<SearchPageInfo>(new SearchPageInfo() { LastPage = "local" }, UIInteraction.MessageToken.ShowFontSearch);
        }
    }
}
