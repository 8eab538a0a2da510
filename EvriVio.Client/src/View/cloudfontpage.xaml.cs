/*
 * Code-behind for the cloud font list page: it creates a CloudFontViewModel as the DataContext and
 * turns Messenger messages, view model events and pager events into view model calls and ListBox
 * scrolling. Most handlers that touch the list queue a callback on the thread pool that posts the
 * real work back to the application dispatcher, so the work runs later on the UI thread, after the
 * current handler has returned. Scroll metrics from ListBox_ScrollChanged are stored in the view
 * model as whole numbers and then used as item indexes into FontList when scrolling. A 300 ms
 * timer, running only between Loaded and Unloaded, refreshes the font info buttons. Loaded either
 * runs the first Init or restores the position of the last clicked font.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using EvriVio.Client.Entity;
using EvriVio.Client.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using EvriVio.Client.UIInteraction;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace EvriVio.Client.View
{
    /// <summary>
    /// Interaction logic for CloudFontPage.xaml
    /// </summary>
    public partial class CloudFontPage : Page
    {
        /// <summary>
        /// Created once in the constructor and used as the DataContext; the handlers below read and
        /// write its shared scroll and screening state.
        /// </summary>
        CloudFontViewModel vm = null;
        /// <summary>
        /// Runs only while the page is loaded: it is started in CloudFontPage_Loaded and stopped in
        /// CloudPage_Unloaded.
        /// </summary>
        DispatcherTimer _fontInfoTimer = new DispatcherTimer();
        public CloudFontPage()
        {
            InitializeComponent();
            vm = new CloudFontViewModel();
            //分页  更改 
            Messenger.Default.Register<object>(this, MessageToken.FontSampleChapterChange, (curretSize) =>
            {
                RefreshPage();
            });
            //收藏状态重置
            Messenger.Default.Register<int>(this, MessageToken.ChangeFontCollected, (fontId) =>
            {
                try
                {
                    // The refresh is posted to the UI dispatcher from a pool thread, so it runs
                    // later, and IsLoaded is checked at that time rather than when the message
                    // arrives.
                    WaitCallback task = (a) =>
                    {
                        new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher).Post(pl =>
                        {
                            if (IsLoaded)
                                vm.RefreshFontCollection();

                        }, null);
                    };
                    // Any exception while queueing is swallowed, so a failed queue only skips this
                    // collection refresh.
                    ThreadPool.UnsafeQueueUserWorkItem(task, null);
                }
                catch { }
            });

            // On the first load this runs Init; otherwise it clears and resets the view model and
            // clears the pager, returning the page to its default state. The work is wrapped
            // twice, as a Task that queues a pool callback that posts to the dispatcher, so the
            // view model calls still run on the UI thread.
            Messenger.Default.Register<object>(this, MessageToken.CloudFontDefault, (sender) =>
            {
                Task.Factory.StartNew(() =>
                {
                        WaitCallback task = (a) =>
                        {
                            System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                            System.Threading.SynchronizationContext.Current.Post(pl =>
                            {
                                if (vm != null && vm.FirstLoad)
                                    vm.Init();
                                else
                                {
                                    vm.ClearAll();
                                    vm.ResetAll();
                                    pageBottom.Clear();
                                }

                            }, null);
                        };
                        ThreadPool.UnsafeQueueUserWorkItem(task, null);
                });
            });
            //内容区接收是否显示筛选popup
            Messenger.Default.Register<bool>(this, MessageToken.ShowScreeningConditions, (isshow) =>
            {
                if (vm.IsScreeningShow == true)
                    vm.IsScreeningShow = false;
            });
            //字谱项点击事件
            Messenger.Default.Register<FontInfo>(this, MessageToken.FontInfo, (sender) =>
            {
                  if (!IsLoaded)
                    return;

                LanvaVex fullfont = vm.FontList.FirstOrDefault(f => f.FontId == sender.fontid); if (fullfont != null)
                {
                    vm.CurrentScrollVeritcalIndex = vm.FontList.IndexOf(fullfont);
                }
            });

            //字族展开
            Messenger.Default.Register<LanvaVex>(this, MessageToken.FontFamilyExpand, (sender) =>
            {
                  if (!IsLoaded)
                    return;

                // The index is taken before the posted work runs, from the list as it was when the
                // message arrived.
                int index = vm.FontList.IndexOf(sender);
                WaitCallback task = (a) =>
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    System.Threading.SynchronizationContext.Current.Post(pl =>
                    {
                        vm.FontExpand(sender);
                        if (sender.FontFamilyIsExpanded == true)
                        {
                            // lastone counts the visible rows from the expanded item to the bottom
                            // of the viewport, treating offset and viewport height as item counts.
                            // Below 2, the item sits on the last visible row or past it, so its
                            // expanded family would be out of view. Example: offset 10, viewport 8
                            // and index 17 give 1.
                            int lastone = vm.ScrollVerticalOffset + vm.ScrollViewportHeight - index;
                            if (lastone < 2)
                            {
                                // Clamps the target so tempnum + 1 is a valid index for a
                                // non-empty list. With 30 fonts the example gives 18 and scrolls
                                // to item 19. With 19 fonts, 18 is not below 18, so tempnum is 17
                                // and the last item, 18, is shown.
                                int tempnum = vm.ScrollVerticalOffset + vm.ScrollViewportHeight < vm.FontList.Count - 1 ? vm.ScrollVerticalOffset + vm.ScrollViewportHeight : vm.FontList.Count - 2;
                                // UpdateLayout first lets the ListBox measure the newly expanded
                                // rows before ScrollIntoView works out the target position.
                                fontlist.UpdateLayout();
                                fontlist.ScrollIntoView(vm.FontList[tempnum + 1]);
                            }
                        }

                    }, null);
                };
                ThreadPool.UnsafeQueueUserWorkItem(task, null);
            });
            //回到顶部事件
            vm.ScrollToTop += () =>
            {
                // Raised by the view model; scrolling to the first item is posted to the UI
                // thread, and errors from the ListBox are ignored.
                WaitCallback task = (a) =>
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    System.Threading.SynchronizationContext.Current.Post(pl =>
                    {
                        try
                        {
                            if (vm.FontList.Count > 0)
                                fontlist.ScrollIntoView(vm.FontList[0]);
                        }
                        catch { }

                    }, null);
                };
                ThreadPool.UnsafeQueueUserWorkItem(task, null);
            };

            //打开筛选条件
            vm.OnScreeningShow += (isShow) =>
            {
                // The popup animation is posted to the UI dispatcher through the pool instead of
                // running inside the view model's event.
                WaitCallback task = (a) =>
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    System.Threading.SynchronizationContext.Current.Post(pl =>
                    {
                        ShowScreeningPop(isShow);

                    }, null);
                };
                ThreadPool.UnsafeQueueUserWorkItem(task, null);

            };
            //翻页字号发生改变时触发
            pageBottom.FontSizeChanged += (fontsize) =>
            {
                // The new size, and below it the new word, are always stored, but the display is
                // only recalculated while the page is loaded. Changes made while the page is
                // unloaded therefore take effect at the next display refresh.
                vm.CurrentFontSizeValue = fontsize;
                if(IsLoaded)
                    vm.DisplayAreaChanging();
            };
            //字谱修改字典
            pageBottom.OnFontWordChanged += (word) =>
            {
                vm.CurrentFontWord = word;
                if (IsLoaded)
                    vm.DisplayAreaChanging();

            };
            this.DataContext = vm;
            // On each 300 ms tick the font info buttons are refreshed for the list.
            _fontInfoTimer.Tick += new EventHandler(ReadDataTimer_Tick);
            _fontInfoTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
        }

        //刷新样张页面
        private void RefreshPage()
        {
            if(IsLoaded)
                vm.DisplayAreaChanging();

        }

        //显示、隐藏筛选弹出层
        private void ShowScreeningPop(bool isShow)
        {
            vm.IsScreeningShow = isShow;
            // The mask is shown before either animation so it covers the page during the slide; it
            // is collapsed only when a hide animation finishes.
            mask.Visibility = Visibility.Visible;
            var transform = new TranslateTransform();
            screenGd.RenderTransform = transform;
            var deanimation = new DoubleAnimation();

            if (isShow)
            {
                // Showing slides screenGd in from an offset of its own width to 0; hiding slides
                // it back out by the same width.
                deanimation.From = screenGd.ActualWidth;
                deanimation.To = 0;
            }
            else
            {

                deanimation.From = 0;
                deanimation.To = screenGd.ActualWidth;
            }
            deanimation.Duration = new Duration(TimeSpan.FromSeconds(0.3));
            // A new NameScope on each call lets the name translate be registered again, because
            // registering the same name twice in one scope throws.
            NameScope.SetNameScope(this, new NameScope());
            this.RegisterName("translate", transform);
            var story = new Storyboard();
            story.AutoReverse = false;
            story.Children.Add(deanimation);
            Storyboard.SetTargetName(deanimation, "translate");
            Storyboard.SetTargetProperty(deanimation, new PropertyPath(TranslateTransform.XProperty));
            // isShow is captured per call, so only a hide storyboard collapses the mask.
            story.Completed += (sender, e) =>
            {
                if (!isShow)
                {
                    mask.Visibility = Visibility.Collapsed;
                }
            };
            screenGd.BeginStoryboard(story);

        }


        /// <summary>
        /// Scrolls the list back to the font recorded by the FontInfo message, posted to the UI
        /// thread. An index of 0 means there is nothing to restore, so the first font is never
        /// repositioned.
        /// </summary>
        private void FontLocation()
        {
            if (vm.CurrentScrollVeritcalIndex > 0 && vm.FontList.Count > 0)
            {
                WaitCallback task = (a) =>
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    System.Threading.SynchronizationContext.Current.Post(pl =>
                    {
                        // Case one: a whole viewport fits after the index. positionStatus is the
                        // font's row inside the viewport. In the lower half, the list scrolls to
                        // two rows past the font; otherwise it scrolls to index + viewport - 2,
                        // which puts the font near the top. Example: index 20, viewport 10 and
                        // offset 15 give 5, not below 5, so item 22 is brought into view; offset
                        // 18 gives 2 and item 28.
                        if (vm.CurrentScrollVeritcalIndex + vm.ScrollViewportHeight < vm.FontList.Count)
                        {
                            fontlist.UpdateLayout();
                            int positionStatus = vm.CurrentScrollVeritcalIndex - vm.ScrollVerticalOffset;
                            if (positionStatus >= vm.ScrollViewportHeight / 2)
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
                            // Case two: fewer than a viewport of fonts remain after the index, so
                            // showing the font itself reaches the end of the list. When index +
                            // viewport equals Count, neither branch scrolls.
                            fontlist.UpdateLayout();
                            fontlist.ScrollIntoView(vm.FontList[vm.CurrentScrollVeritcalIndex]);
                        }
                        // Reset so the position is restored only once per recorded click.
                        vm.CurrentScrollVeritcalIndex = 0;

                    }, null);
                };
                ThreadPool.UnsafeQueueUserWorkItem(task, null);
            }

        }

        /// <summary>
        /// The first load runs Init. Later loads restore the last clicked font and recompute the
        /// display area on a Task, off the UI thread.
        /// </summary>
        private void CloudFontPage_Loaded(object sender, RoutedEventArgs e)
        {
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
            // The info timer starts on every load, including the first.
            _fontInfoTimer.Start();
        }




        private void CloudPage_Unloaded(object sender, RoutedEventArgs e)
        {
            _fontInfoTimer.Stop();
        }

        private void ListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Viewport height and offset are rounded to ints and later treated as item counts and
            // indexes into FontList.
            vm.ScrollViewportHeight = System.Convert.ToInt32(e.ViewportHeight);
            vm.ScrollVerticalOffset = System.Convert.ToInt32(e.VerticalOffset);
            // Every scroll event starts a new Task to recompute the display area.
            Task.Factory.StartNew(() =>
            {
                vm.DisplayAreaChanging();
            });

        }
        //搜索
        private void FontSearch_Click(object sender, RoutedEventArgs e)
        {
            SearchPageInfo pageinfo = new SearchPageInfo() { LastPage = "cloud" };
            Messenger.Default.Send(pageinfo, MessageToken.ShowFontSearch);
        }

        //筛选
        private void FilterButton_Click(object sender, RoutedEventArgs e)
        {
            vm.IsScreeningShow = !vm.IsScreeningShow;
        }

        private void MaskGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left button press on the mask closes the screening popup.
            if (e.LeftButton == MouseButtonState.Pressed)
                vm.IsScreeningShow = false;
        }
        private void ReadDataTimer_Tick(object sender, EventArgs e)
        {
            // The buttons are not updated while the page is unloaded or while the screening popup
            // is open.
            if (IsLoaded)
            {
                if (!vm.IsScreeningShow)
                    vm.SettingFontInfoButton(fontlist);
            }

        }

        private void CloudPage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // mainGd and the view model follow the page's actual width on every resize.
            mainGd.Width = this.ActualWidth;
            vm.CurrentFontWidth = this.ActualWidth;
        }

        //列表滚轮，隐藏浮动预览
        private void Fontlist_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Any wheel movement hides the floating thumbnail and drops the reference to it.
            if (vm.InfoThumbnailFont != null)
            {
                vm.InfoThumbnailFont.IsShowInfoThumbnail = false;
                vm.InfoThumbnailFont = null;
            }
        }
    }
}
