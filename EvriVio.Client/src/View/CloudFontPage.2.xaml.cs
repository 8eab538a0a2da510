/*
 * Connects the page to a CloudFontViewModel. Messenger messages, view-model events and
 * child-control events are each turned into view-model calls, and most are first sent through the
 * thread pool and then posted back onto the application dispatcher. The list box's scroll position
 * is copied into the view model as whole numbers. DisplayAreaChanging runs after scrolling,
 * font-size changes and sample-word changes. On the first load the page calls vm.Init; on later
 * loads it restores the remembered list position through FontLocation and refreshes the visible
 * area on a background task. The filter pane slides in and out through ShowScreeningPop, which the
 * view model's OnScreeningShow event drives.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight.Messaging;
using EvriVio.Client.ViewModel;
using EvriVio.Client.Entity;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.Common;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Threading.Tasks;
using EvriVio.Client.Controls;
namespace EvriVio.Client.View
{
	/// <summary>
	/// CloudFontPage.xaml 的交互逻辑
	/// </summary>
    public partial class CloudFontPage : Page
	{
        /// <summary>
        /// Created in the constructor and set as DataContext; every handler in this class reads and
        /// writes this one instance.
        /// </summary>
        private CloudFontViewModel vm;
        public CloudFontPage()
		{
			this.InitializeComponent();
            //逻辑组件初始化
            vm = new CloudFontViewModel();
            // The payload is ignored, so any FontSampleChapterChange message refreshes the visible
            // area, and RefreshPage skips the refresh while the page is not loaded.
            Messenger.Default.Register<object>(this, MessageToken.FontSampleChapterChange, (currentSize) =>
            {
                RefreshPage();
            });
            //收藏状态改变
            Messenger.Default.Register<Int32>(this, MessageToken.ChangeFontCollected, (fontId) =>
            {
                // The fontId is not used: the handler queues a pool item that posts back to the
                // dispatcher, so RefreshFontCollection runs on the UI thread after the sender
                // returns, and exceptions raised while queuing are swallowed.
                try
                {
                    System.Threading.WaitCallback run = new System.Threading.WaitCallback(delegate(object a)
                    {
                        new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher).Post(delegate(object pl)
                        {
                            // IsLoaded is checked when the posted callback runs, not when the
                            // message arrived, so a page unloaded in between is not refreshed.
                            if (this.IsLoaded) vm.RefreshFontCollection();
                        }, null);
                    });
                    System.Threading.ThreadPool.UnsafeQueueUserWorkItem(run, null);
                }
                catch
                {
                }
            });
            Messenger.Default.Register<object>(this, MessageToken.CloudFontDefault, (sender) =>
            {
                Task.Factory.StartNew(() =>
                {
                    System.Threading.WaitCallback run = new System.Threading.WaitCallback(delegate(object a)
                    {
                        // Installing a DispatcherSynchronizationContext on the pool thread is what
                        // makes SynchronizationContext.Current non-null on the next line; Post
                        // then queues the delegate onto the application dispatcher. The same two
                        // steps recur in the handlers below.
                        System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                        System.Threading.SynchronizationContext.Current.Post(delegate(object pl)
                        {
                            // View-model data is cleared and reset first, then the keyword box and
                            // bottom bar are cleared, all on the UI thread and asynchronously to
                            // the sender.
                            vm.ClearAll();
                            vm.ResetAll();
                            keyword.Clear();
                            pageBottom.Clear();
                        }, null);
                    });
                    System.Threading.ThreadPool.UnsafeQueueUserWorkItem(run, null);
                });
            });
            //关闭筛选条件窗口
            Messenger.Default.Register<bool>(this, MessageToken.ShowScreeningConditions, (isshow) =>
            {
                // The flag in the message is ignored: the pane is only ever closed here, never
                // opened.
                if (vm.IsScreeningShow) vm.IsScreeningShow = false;
            });
            //跳转
            Messenger.Default.Register<FontInfo>(this, MessageToken.FontInfo, (sender) =>
            {
                if (!this.IsLoaded) return;
                // Remembers the list index of the font whose FontId matches; FontLocation scrolls
                // to it on the next Loaded. If no entry matches, the stored index is left
                // unchanged.
                LanvaVex fontfamilys = vm.FontList.FirstOrDefault(f => f.FontId == sender.fontid);
                if (fontfamilys != null)
                {
                    vm.CurrentScrollVeritcalIndex = vm.FontList.IndexOf(fontfamilys);
                }
            });
            Messenger.Default.Register<LanvaVex>(this, MessageToken.FontFamilyExpand, (sender) =>
            {
                if (!this.IsLoaded) return;
                // Captured on the messenger's thread before posting; it is -1 when sender is not
                // in FontList.
                int index = vm.FontList.IndexOf(sender);
                System.Threading.WaitCallback run = new System.Threading.WaitCallback(delegate(object a)
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    System.Threading.SynchronizationContext.Current.Post(delegate(object pl)
                    {
                        vm.FontExpand(sender);
                        if (sender.FontFamilyIsExpanded)
                        {
                            // Counts the rows between the expanded item and the bottom of the
                            // viewport. Example: offset 10, viewport 8, index 17 gives 1, which is
                            // below 2, so the item sits on the last visible row and the list is
                            // scrolled down.
                            int removeCount = vm.ScrollVerticalOffset + vm.ScrollViewportHeight - index;
                            if (removeCount < 2)
                            {
                                // The target row is capped at Count-2 so that scnum+1 stays a
                                // valid index. Example: Count 20, offset 12, viewport 8 gives a
                                // sum of 20, which is not below 19, so scnum becomes 18 and the
                                // list scrolls to item 19.
                                int scnum = (vm.ScrollVerticalOffset + vm.ScrollViewportHeight) < (vm.FontList.Count - 1) ? (vm.ScrollVerticalOffset + vm.ScrollViewportHeight) : vm.FontList.Count - 2;
                                // The layout is updated before scrolling so the expanded item's
                                // new height is measured.
                                fontlist.UpdateLayout();
                                fontlist.ScrollIntoView(vm.FontList[scnum + 1]);
                            }
                        }
                    }, null);
                });
                System.Threading.ThreadPool.UnsafeQueueUserWorkItem(run, null);
            });
	        //跳顶
            vm.ScrollToTop += new Action(() =>
            {
                // The scroll to the top is posted to the dispatcher; an empty list is skipped, and
                // exceptions from ScrollIntoView are swallowed.
                System.Threading.WaitCallback run = new System.Threading.WaitCallback(delegate(object a)
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    System.Threading.SynchronizationContext.Current.Post(delegate(object pl)
                    {
                        try
                        {
                            if (vm.FontList.Count > 0)
                                fontlist.ScrollIntoView(vm.FontList[0]);
                        }
                        catch
                        {
                        }
                    }, null);
                });
                System.Threading.ThreadPool.UnsafeQueueUserWorkItem(run, null);
            });
            //筛选菜单显示隐藏
            vm.OnScreeningShow += new Action<bool>((isShow) =>
            {
                System.Threading.WaitCallback run = new System.Threading.WaitCallback(delegate(object a)
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    System.Threading.SynchronizationContext.Current.Post(delegate(object pl)
                    {
                        ShowScreeningPop(isShow);
                    }, null);
                });
                System.Threading.ThreadPool.UnsafeQueueUserWorkItem(run, null);
            });
            //字号发生改变
            pageBottom.FontSizeChanged += new Action<double>((fontsize) =>
            {
                // The size is always stored, but the area is refreshed only while loaded;
                // otherwise CloudFontPage_Loaded refreshes it later.
                vm.CurrentFontSizeValue = fontsize;
                if (this.IsLoaded)
                    vm.DisplayAreaChanging();
            });
            //输入的字符串中发生改变时
            keyword.OnFontWordChanged += new Action<string>((word) =>
            {
                vm.CurrentFontWord = word;
                if (this.IsLoaded)
                    vm.DisplayAreaChanging();
            });
            // DataContext is set only after every handler has been attached.
            this.DataContext = vm;
        }
        private void RefreshPage()
        {
            if (!this.IsLoaded) return;
            vm.DisplayAreaChanging();
        }
        /// <summary>
        /// 筛选框动画显示
        /// </summary>
        /// <param name="isShow"></param>
        private void ShowScreeningPop(bool isShow)
        {
            // The mask is made visible at the start of both directions so it covers the page
            // during the slide; it is collapsed only when a hide animation completes.
            vm.IsScreeningShow = isShow;
            mask.Visibility = Visibility.Visible;
            var translate = new TranslateTransform();
            screenGd.RenderTransform = translate;
            var Xanimation = new DoubleAnimation();
            if (isShow)
            {
                // Showing slides the pane in from one pane-width to the right; hiding reverses
                // this. Each slide takes 0.3 s.
                Xanimation.From = screenGd.ActualWidth;
                Xanimation.To = 0;
            }
            else
            {
                Xanimation.From = 0;
                Xanimation.To = screenGd.ActualWidth;
            }
            Xanimation.Duration = new Duration(TimeSpan.FromSeconds(0.3));
            // A fresh NameScope on each call lets RegisterName("translate") succeed on repeated
            // calls; the storyboard resolves its target by that name.
            NameScope.SetNameScope(this, new NameScope());
            this.RegisterName("translate", translate);
            Storyboard story = new Storyboard();
            story.AutoReverse = false;
            story.Children.Add(Xanimation);
            Storyboard.SetTargetName(Xanimation, "translate");
            Storyboard.SetTargetProperty(Xanimation, new PropertyPath(TranslateTransform.XProperty));
            story.Completed += delegate(object sender, EventArgs e)
            {
                if (!isShow)
                {
                    mask.Visibility = Visibility.Collapsed;
                }
            };
            screenGd.BeginStoryboard(story);
        }
        private void FontLocation()
        {
            // An index of 0 means there is nothing to restore, and 0 is also the value reset after
            // a restore, so restoring happens at most once per remembered position.
            if (vm.CurrentScrollVeritcalIndex > 0 && vm.FontList.Count > 0)
            {
                System.Threading.WaitCallback run = new System.Threading.WaitCallback(delegate(object a)
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    System.Threading.SynchronizationContext.Current.Post(delegate(object pl)
                    {
                        // Case where a full viewport of rows follows the index. Example: offset 0,
                        // viewport 10, index 30 gives removeCount 30, which is at least 5, so the
                        // list scrolls to item 32; index 3 gives 3, which is below 5, so it
                        // scrolls to item 11. When exactly ScrollViewportHeight rows remain,
                        // neither branch scrolls.
                        if (vm.CurrentScrollVeritcalIndex + vm.ScrollViewportHeight < vm.FontList.Count)
                        {
                            fontlist.UpdateLayout();
                            int removeCount = vm.CurrentScrollVeritcalIndex - vm.ScrollVerticalOffset;
                            if (removeCount >= (vm.ScrollViewportHeight / 2))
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
                            fontlist.UpdateLayout();
                            fontlist.ScrollIntoView(vm.FontList[vm.CurrentScrollVeritcalIndex]);
                        }
                        vm.CurrentScrollVeritcalIndex = 0;
                    }, null);
                });
                System.Threading.ThreadPool.UnsafeQueueUserWorkItem(run, null);
            }
        }
        private void CloudFontPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The first visit initialises the view model. Later visits restore the position and
            // then refresh the area off the UI thread.
            if (vm.FirstLoad)
            {
                vm.Init();
            }
            else
            {
                FontLocation();
                Task.Factory.StartNew(() =>
                {
                    vm.DisplayAreaChanging();
                });
            }
        }

        private void ListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Convert.ToInt32 rounds the double values. Both values are stored before the
            // background refresh starts, so that refresh reads the new position.
            vm.ScrollViewportHeight = Convert.ToInt32(e.ViewportHeight);
            vm.ScrollVerticalOffset = Convert.ToInt32(e.VerticalOffset);
            Task.Factory.StartNew(() =>
            {
                vm.DisplayAreaChanging();
            });
        }

        private void FontSearch_Click(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send<String>("cloud", MessageToken.ShowFontSearch);
        }
        #region 筛选窗体
        private void FilterButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the flag is toggled here; the slide animation follows through the view model's
            // OnScreeningShow event.
            vm.IsScreeningShow = !vm.IsScreeningShow;
        }
           /// <summary>
        /// 遮罩层
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MaskGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A left-button press anywhere on the mask closes the filter pane.
            if (e.LeftButton == MouseButtonState.Pressed)
                vm.IsScreeningShow = false;
        }
        #endregion
    }
}
