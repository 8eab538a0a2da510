/*
 * Shows the fonts of one aggregation, given its ID and mode, through a FontAggregationViewModel.
 * The constructor registers messenger handlers: a chapter change refreshes the list, a change in a
 * font's collected state updates that font, and a FontInfo message records that font's index so it
 * can be located later. Font-size changes from the bottom bar and word changes from the keyword
 * box are written to the view model, which then redraws. Scroll events store the viewport height
 * and offset as whole pixels. On load, FontLocation scrolls to the recorded index once and resets
 * it, and the visible area is then recomputed on a background task.
 */
using EvriVio.Client.Entity;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.ViewModel;
using EvriVio.Client.ViewModel.Aggregation;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace EvriVio.Client.View.Aggregation
{
    /// <summary>
    /// FontAggregationPage.xaml 的交互逻辑
    /// </summary>
    public partial class FontAggregationPage : Page
    {
        FontAggregationViewModel vm = null;

        /// <summary>
        /// 字体聚合页
        /// </summary>
        /// <param name="aggregationID"></param>
        public FontAggregationPage(string aggregationID, AggregationMode mode)
        {
            vm = new FontAggregationViewModel(aggregationID, mode);
            InitializeComponent();
            this.DataContext = vm;

            //章节切换
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<object>(this, UIInteraction.MessageToken.FontSampleChapterChange, (currentSize) =>
            {
                //刷新列表
                RefreshPage();
            });

            //关注发生变化的时候（取消或者关注）
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<int>(this, UIInteraction.MessageToken.ChangeFontCollected, (int fontId) =>
            {
                // Any exception from UpdateFonts is swallowed, and the update is skipped while the
                // page is not loaded.
                try
                {
                    if (this.IsLoaded)
                    {
                        vm.UpdateFonts(fontId);
                    }
                }
                catch
                {
                }
            });

            //记录需要定位的字体
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<FontInfo>(this, UIInteraction.MessageToken.FontInfo, (sender) =>
            {
                // While the page is not loaded, FontInfo messages leave the recorded index
                // unchanged.
                if (!this.IsLoaded) return;

                // Only the first font with a matching id is used. Index 0 is stored but ignored
                // later, because FontLocation needs an index above 0.
                LanvaVex ff = vm.FontList.FirstOrDefault(f => f.FontId == sender.fontid);
                if (ff != null)
                {
                    vm.CurrentScrollVeritcalIndex = vm.FontList.IndexOf(ff);
                }
            });

            // The new size is stored before the redraw, and the redraw runs on the thread that
            // raises the event.
            pageBottom.FontSizeChanged += (fontsize) =>
            {
                vm.CurrentFontSizeValue = fontsize;
                vm.DisplayAreaChanging();
            };

            keyword.OnFontWordChanged += (word) =>
            {
                vm.CurrentFontWord = word;
                vm.DisplayAreaChanging();
            };
        }

        /// <summary>
        /// 触发刷新页面
        /// </summary>
        private void RefreshPage()
        {
            if (!this.IsLoaded) return;

            //刷新列表
            vm.DisplayAreaChanging();
        }

        public void AddFont(LanvaVex font)
        {
            // Adding goes straight to the view model; the list is not redrawn here.
            vm.AddFont(font);
        }

        /// <summary>
        /// 计算当前可见字体的区域修改里面的content内容
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void fontlist_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {          
            //当前可以显示字体的数量
            vm.ScrollViewportHeight = Convert.ToInt32(e.ViewportHeight + 1);
            // Convert.ToInt32 rounds to the nearest integer, with halves going to the even number.
            // An offset of 120.5 becomes 120, and the viewport gets 1 added first.
            vm.ScrollVerticalOffset = Convert.ToInt32(e.VerticalOffset);  
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                vm.DisplayAreaChanging();
            });
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Clear()
        {
            // Disposes the view model; the messenger registrations made in the constructor are not
            // removed here.
            vm.Dispose();
        }

        /// <summary>
        /// Runs only when an index above 0 was recorded and the list is not empty; otherwise
        /// nothing is queued.
        /// </summary>
        private void FontLocation()
        {
            //先前如果存在定位数值，就定位到相应位置，暂时只有标签和我的字样页面存在这种功能
            if (vm.CurrentScrollVeritcalIndex > 0 && vm.FontList.Count > 0)
            {
                // The callback runs on a thread-pool thread. It installs a dispatcher context and
                // posts to it, so the scrolling runs on the UI thread after the queued work.
                System.Threading.WaitCallback _callback = (a) =>
                {
                    System.Threading.SynchronizationContext context = new System.Windows.Threading.DispatcherSynchronizationContext(App.Current.Dispatcher);
                    System.Threading.SynchronizationContext.SetSynchronizationContext(context);
                    System.Threading.SynchronizationContext.Current.Post((pl) =>
                    {
                        //如果查询到最后还能看到当前定位的小于两行以上，就定位到最上面
                        if (vm.CurrentScrollVeritcalIndex + vm.ScrollViewportHeight < vm.FontList.Count)
                        {
                            fontlist.UpdateLayout();
                            int space = vm.CurrentScrollVeritcalIndex - vm.ScrollVerticalOffset;
                            if (space >= vm.ScrollViewportHeight / 2)
                            {
                                fontlist.ScrollIntoView(vm.FontList[vm.CurrentScrollVeritcalIndex + 2]);
                            }
                            else
                            {
                                fontlist.ScrollIntoView(vm.FontList[vm.CurrentScrollVeritcalIndex + vm.ScrollViewportHeight - 2]);
                            }
                        }
                        else if (vm.FontList.Count - vm.CurrentScrollVeritcalIndex < vm.ScrollViewportHeight)
                        {
                            //应该是定位到最下面
                            fontlist.UpdateLayout();
                            fontlist.ScrollIntoView(vm.FontList[vm.CurrentScrollVeritcalIndex]);
                        }
                        // The reset makes the location happen once; later loads do not scroll
                        // again unless a new FontInfo message arrives.
                        vm.CurrentScrollVeritcalIndex = 0;
                    }, null);
                };
                System.Threading.ThreadPool.UnsafeQueueUserWorkItem(_callback, null);
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // FontLocation only queues its work, so the recompute below starts before the posted
            // scroll runs.
            FontLocation();
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                //触发事件后开始刷新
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
            // The same FrameGoBack message with payload 0 is sent for the key, the mouse button
            // and the back button.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<int>(0, MessageToken.FrameGoBack);
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            GoBack();
        }

        private void FontSearch_Click(object sender, RoutedEventArgs e)
        {
            // LastPage is set to "collection" and sent with ShowFontSearch.
            SearchPageInfo info = new SearchPageInfo()
            {
                LastPage = "collection"
            };

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<SearchPageInfo>(info, MessageToken.ShowFontSearch);
        }

    }
}
