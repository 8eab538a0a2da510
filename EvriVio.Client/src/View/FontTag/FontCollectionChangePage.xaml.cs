/*
 * Wraps a FontCollectionChangeViewModel for one font. The view model's OnClose closes both of the
 * font's drop-down flags. OnClosePage calls CollectionConfirm. OnRefreshPage and the Loaded
 * handler both run FontCollected on the UI thread by going through a task, then a thread-pool
 * item, then a post to the dispatcher. Any exception from FontCollected is logged with the current
 * user's token and is not rethrown.
 */
using EvriVio.Client.Entity;
using EvriVio.Client.ViewModel.FontTag;
using System;
using System.Windows;
using System.Windows.Controls;

namespace EvriVio.Client.View.FontTag
{
    /// <summary>
    /// FontCollectionChangePage.xaml 的交互逻辑
    /// </summary>
    public partial class FontCollectionChangePage : Page
    {
        FontCollectionChangeViewModel vm = null;

        public FontCollectionChangePage(LanvaVex font)
        {
            // InitializeComponent comes before the view model here, and the DataContext is set
            // only after OnClose is assigned.
            InitializeComponent();
            vm = new FontCollectionChangeViewModel(font);
            // 新建标签前收起下拉面板
            vm.OnClose = () => { font.IsShowDropDown = false; font.IsFamilyFontShowDropDown = false; };
            this.DataContext = vm;
        }

        /// <summary>
        /// 关闭窗体
        /// </summary>
        public void OnClosePage()
        {
            // Closing the page commits the collection choices through the view model.
            vm.CollectionConfirm();
        }

        public void OnRefreshPage()
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                // On the thread-pool thread, a dispatcher context is installed and FontCollected
                // is posted to it, so it runs on the UI thread after the current UI work.
                System.Threading.WaitCallback _callback = (a) =>
                {
                    System.Threading.SynchronizationContext context = new System.Windows.Threading.DispatcherSynchronizationContext(App.Current.Dispatcher);
                    System.Threading.SynchronizationContext.SetSynchronizationContext(context);
                    System.Threading.SynchronizationContext.Current.Post((pl) =>
                    {
                        try
                        {
                            vm.FontCollected();
                        }
                        catch (Exception ex)
                        {
                            // The failure is logged with the error level and the current user's
                            // token; the page stays open.
                            FontLogic.Utils.LoggerHelper.WriteError(ex.ToString(), "打开标签列表失败", "我的字库", FontLogic.Utils.ErrorLevel.Error, FontPlusUser.GetInstance().Token);
                        }
                    }, null);
                };
                System.Threading.ThreadPool.UnsafeQueueUserWorkItem(_callback, null);
            });
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // This is the same chain as OnRefreshPage, so loading the page fills the list without
            // blocking the Loaded event.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                System.Threading.WaitCallback _callback = (a) =>
                {
                    System.Threading.SynchronizationContext context = new System.Windows.Threading.DispatcherSynchronizationContext(App.Current.Dispatcher);
                    System.Threading.SynchronizationContext.SetSynchronizationContext(context);
                    System.Threading.SynchronizationContext.Current.Post((pl) =>
                    {
                        try
                        {
                            vm.FontCollected();
                        }
                        catch (Exception ex)
                        {
                            FontLogic.Utils.LoggerHelper.WriteError(ex.ToString(), "打开标签列表失败", "我的字库", FontLogic.Utils.ErrorLevel.Error, FontPlusUser.GetInstance().Token);
                        }
                    }, null);
                };
                System.Threading.ThreadPool.UnsafeQueueUserWorkItem(_callback, null);
            });
        }
    }
}
