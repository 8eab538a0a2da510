/*
 * Code-behind for a WPF page that shows a member font list bound to a MemberFontViewModel and
 * keeps that list in step with Messenger broadcasts, the bottom font bar and the page's own
 * scrolling. Most handlers queue a thread-pool item that posts back to the application dispatcher,
 * so view-model and list changes run on the UI thread, and many of them skip work while the page
 * is not loaded. Each scroll event stores the offset and viewport height in the view model, and
 * the code then uses them as row indexes to keep expanded families and a remembered font in view.
 * Page_Loaded either initialises the view model on first load or restores the remembered position
 * and recomputes the visible area. A 300 ms timer runs only between load and unload.
 */
using EvriVio.Client.Controls;
using EvriVio.Client.Entity;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.View.Member;
using EvriVio.Client.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace EvriVio.Client.View
{
    /// <summary>
    /// MemberFontPage.xaml 的交互逻辑
    /// </summary>
    public partial class MemberFontPage : Page
    {
        /// <summary>
        /// Its interval and Tick handler are set at the end of the constructor; Page_Loaded starts
        /// it and Page_Unloaded stops it.
        /// </summary>
        private DispatcherTimer _fontInfoTimer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Created before InitializeComponent and assigned as DataContext at the end of the
        /// constructor; every handler below reads or changes this one instance.
        /// </summary>
        MemberFontViewModel vm;
        public MemberFontPage()
        {
            vm = new MemberFontViewModel();
            InitializeComponent();

            // The payload is ignored; any chapter change just recomputes the visible area through
            // RefreshPage, which does nothing while the page is unloaded.
            Messenger.Default.Register<object>(this, MessageToken.FontSampleChapterChange, (currentSize) =>
            {
                RefreshPage();
            });

            // The font id is ignored; the whole collection state is refreshed.
            Messenger.Default.Register<int>(this, MessageToken.ChangeFontCollected, (fontId) =>
            {
                try
                {
                    // The refresh is posted to the dispatcher, so IsLoaded is checked when the
                    // post runs, not when the message arrives.
                    ThreadPool.UnsafeQueueUserWorkItem(new WaitCallback((a) =>
                    {
                        new DispatcherSynchronizationContext(Application.Current.Dispatcher).Post(pl =>
                        {
                            if (this.IsLoaded)
                                vm.RefreshFontCollection();
                        }, null);

                    }), null);
                }
                catch
                { }



            });

            // The reset only runs after the view model has done its first load, which means the
            // page has loaded before; ClearAll, ResetAll, then the bottom bar's Clear, all on the
            // dispatcher.
            Messenger.Default.Register<object>(this, MessageToken.MemberFontDefault, (sender) =>
              {
                  Task.Factory.StartNew(() =>
                  {
                      ThreadPool.UnsafeQueueUserWorkItem(new WaitCallback((a) =>
                        {
                            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                            SynchronizationContext.Current.Post(pl =>
                              {
                                  if (vm != null && vm.FirstLoad == false)
                                  {
                                      vm.ClearAll();
                                      vm.ResetAll();
                                      pageBottom.Clear();
                                  }
                              }, null);

                        }), null);
                  });
              });

            // The bool payload is not read: any such message only closes the filter panel if it is
            // open.
            Messenger.Default.Register<bool>(this, MessageToken.ShowScreeningConditions, (isshow) =>
            {
                if (vm.IsScreeningShow)
                    vm.IsScreeningShow = false;
            });


            // Only remembers the index of the matching font; FontLocation uses it on the next
            // Page_Loaded. If no font has that id, the stored index stays as it was.
            Messenger.Default.Register<FontInfo>(this, MessageToken.FontInfo, (sender) =>
            {
                if (!this.IsLoaded)
                    return;
                LanvaVex f = vm.FontList.FirstOrDefault(t => t.FontId == sender.fontid);
                if (f != null)
                {
                    vm.CurrentScrollVeritcalIndex = vm.FontList.IndexOf(f);

                }
            });

            #region 字库伸缩注册传来的消息，来伸缩列表
            Messenger.Default.Register<EvriVio.Client.Entity.LanvaVex>(this, MessageToken.FontFamilyExpand, (sender) =>
            {

                if (!this.IsLoaded)
                    return;
                // The index is taken when the message arrives, before FontExpand runs on the
                // dispatcher.
                int index = vm.FontList.IndexOf(sender);

                ThreadPool.UnsafeQueueUserWorkItem(new WaitCallback((a) =>
                {
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post(pl =>
                    {
                        vm.FontExpand(sender);
                        if (sender.FontFamilyIsExpanded)
                        {
                            // Rows left between the expanded item and the bottom edge of the
                            // viewport. Example: offset 10, height 8, index 17 gives c = 1, so the
                            // list scrolls.
                            int c = vm.ScrollVerticalOffset + vm.ScrollViewportHeight - index;
                            if (c < 2)
                            {
                                // The bottom row index, capped at Count - 2 so that count + 1 is
                                // at most the last item. Example: Count 30, offset 10, height 8
                                // gives 18 < 29, count = 18, so item 19 is scrolled into view just
                                // below the expanded family.
                                int count = (vm.ScrollVerticalOffset + vm.ScrollViewportHeight) < (vm.FontList.Count - 1) ? (vm.ScrollVerticalOffset + vm.ScrollViewportHeight) : (vm.FontList.Count - 2);
                                // The layout is updated first so the scroll is measured with the
                                // family's expanded rows in place.
                                fontlist.UpdateLayout();
                                fontlist.ScrollIntoView(vm.FontList[count + 1]);
                            }
                        }
                    }, null);

                }), null);
            });
            #endregion


            // The view model raises this to jump back to the first font. An empty list is skipped,
            // and errors from scrolling are ignored.
            vm.ScrollToTop += () =>
            {
                ThreadPool.UnsafeQueueUserWorkItem(new WaitCallback((a) =>
                {
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post(pl =>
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

                }), null);
            };


            // The slide animation touches visual elements, so it is posted to the dispatcher.
            vm.OnScreeningShow += (isShow) =>
            {
                ThreadPool.UnsafeQueueUserWorkItem(new WaitCallback((a) =>
                {
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post(pl =>
                    {
                        ShowScreeningPop(isShow);

                    }, null);

                }), null);
            };

            // The size and word are stored even while the page is unloaded; only the recompute is
            // skipped, and Page_Loaded runs DisplayAreaChanging again on later loads.
            pageBottom.FontSizeChanged += (fontsize) =>
            {
                vm.CurrentFontSizeValue = fontsize;
                if (this.IsLoaded)
                    vm.DisplayAreaChanging();
            };
            pageBottom.OnFontWordChanged += (word) =>
            {
                vm.CurrentFontWord = word;
                if (this.IsLoaded)
                    vm.DisplayAreaChanging();
            };

            this.DataContext = vm;
            _fontInfoTimer.Tick += ReadDataTimer_Tick;
            _fontInfoTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
        }

        #region 筛选弹出窗口
        /// <summary>
        /// Slides screenGd along X over 0.3 s: in from a right offset equal to its width when
        /// shown, and back out when hidden. The mask is shown for both directions and hidden only
        /// after the hide animation completes.
        /// </summary>
        private void ShowScreeningPop(bool isShow)
        {
            vm.IsScreeningShow = isShow;
            mask.Visibility = System.Windows.Visibility.Visible;

            TranslateTransform myTranslate = new TranslateTransform();
            screenGd.RenderTransform = myTranslate;
            DoubleAnimation animX = new DoubleAnimation();
            if (isShow)
            {
                animX.From = screenGd.ActualWidth;
                animX.To = 0;
            }
            else
            {
                animX.From = 0;
                animX.To = screenGd.ActualWidth;
            }

            animX.Duration = new Duration(TimeSpan.FromSeconds(0.3));

            // Each call gets a new NameScope because RegisterName throws if "translate" is already
            // registered in the same scope.
            NameScope.SetNameScope(this, new NameScope());
            this.RegisterName("translate", myTranslate);
            Storyboard storyboard = new Storyboard();
            storyboard.AutoReverse = false;
            storyboard.Children.Add(animX);
            Storyboard.SetTargetName(animX, "translate");
            Storyboard.SetTargetProperty(animX, new PropertyPath(TranslateTransform.XProperty));

            storyboard.Completed += (sender, e) =>
            {
                if (isShow == false)
                {
                    mask.Visibility = System.Windows.Visibility.Hidden;
                }
            };

            screenGd.BeginStoryboard(storyboard);

        }
        #endregion


        #region 列表滑动到指定位置
        /// <summary>
        /// Restores the position stored by the FontInfo handler. An index of 0 means there is
        /// nothing to restore, and the index is reset to 0 after use.
        /// </summary>
        private void FontLocation()
        {
            if (vm.CurrentScrollVeritcalIndex > 0 && vm.FontList.Count > 0)
            {
                ThreadPool.UnsafeQueueUserWorkItem(new WaitCallback((a) =>
                {
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post(pl =>
                    {
                        // A full viewport of rows exists after the target. f is the target's row
                        // within the viewport; in the lower half it scrolls to target + 2,
                        // otherwise to target + height - 2. Example: offset 0, height 10, index 3
                        // gives f = 3 < 5, so it scrolls to item 11.
                        if ((vm.CurrentScrollVeritcalIndex + vm.ScrollViewportHeight) < vm.FontList.Count)
                        {
                            fontlist.UpdateLayout();
                            int f = vm.CurrentScrollVeritcalIndex - vm.ScrollVerticalOffset;

                            if (f >= vm.ScrollViewportHeight / 2)
                            {
                                fontlist.ScrollIntoView(vm.FontList[vm.CurrentScrollVeritcalIndex + 2]);
                            }
                            else
                            {
                                fontlist.ScrollIntoView(vm.FontList[vm.CurrentScrollVeritcalIndex + vm.ScrollViewportHeight - 2]);
                            }


                        }
                        else
                        {
                            // Near the end of the list fewer than a viewport of rows remain after
                            // the target, so the target itself is scrolled into view.
                            if ((vm.FontList.Count - vm.CurrentScrollVeritcalIndex) < vm.ScrollViewportHeight)
                            {
                                fontlist.UpdateLayout();
                                fontlist.ScrollIntoView(vm.FontList[vm.CurrentScrollVeritcalIndex]);
                            }
                        }

                        // Cleared so a later load without a new FontInfo message does not scroll
                        // again.
                        vm.CurrentScrollVeritcalIndex = 0;

                    }, null);

                }), null);
            }
        }

        #endregion

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (vm.FirstLoad)
            {
                vm.Init();
            }
            else
            {
                FontLocation();
                // The recompute runs on a task-pool thread, off the Loaded handler.
                Task.Factory.StartNew(() =>
                {
                    vm.DisplayAreaChanging();
                });

            }

            _fontInfoTimer.Start();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            _fontInfoTimer.Stop();
        }

        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The width is also passed to the view model, which uses it for preview rendering.
            mainGd.Width = this.ActualWidth;
            vm.CurrentFontWidth = this.ActualWidth;
        }

        private void ListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Rounded to whole numbers, which the code above treats as row indexes and row counts.
            vm.ScrollViewportHeight = Convert.ToInt32(e.ViewportHeight);
            vm.ScrollVerticalOffset = Convert.ToInt32(e.VerticalOffset);


            // Every scroll event starts a background recompute of the visible area.
            Task.Factory.StartNew(() =>
            {
                vm.DisplayAreaChanging();
            });
        }

        #region 字库搜索
        private void FontSearch_Click(object sender, RoutedEventArgs e)
        {
            // LastPage "cloud" goes with the ShowFontSearch message and tells the search page
            // where it was opened from.
            SearchPageInfo d = new SearchPageInfo()
            {
                LastPage = "cloud"
            };
            Messenger.Default.Send(d, MessageToken.ShowFontSearch);
        }
        #endregion

        private void FilterButton_Click(object sender, RoutedEventArgs e)
        {
            vm.IsScreeningShow = !vm.IsScreeningShow;
        }

        private void MaskGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {

            // Only a left-button press on the mask closes the panel.
            if (e.LeftButton == MouseButtonState.Pressed)
                vm.IsScreeningShow = false;


        }

        private void RefreshPage()
        {
            if (!this.IsLoaded)
                return;
            vm.DisplayAreaChanging();
        }

        private void ReadDataTimer_Tick(object sender, EventArgs e)
        {
            // The list control itself is passed to the view model, which reads it on each tick
            // while the filter panel is closed.
            if (this.IsLoaded && !vm.IsScreeningShow)
                vm.SettingFontInfoButton(fontlist);
        }

        private void Fontlist_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Any open info thumbnail is hidden and cleared as soon as the list starts to scroll.
            if (vm.InfoThumbnailFont != null)
            {
                vm.InfoThumbnailFont.IsShowInfoThumbnail = false;
                vm.InfoThumbnailFont = null;
            }
        }

        private void Run_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the member rights description URL of the current user in the browser.
            UserCenterViewModel.OpenBrowser(FontPlusUser.GetInstance().MemberRightsDescribeUrl);
        }

        private void Run_PreviewMouseLeftButtonDown2(object sender, MouseButtonEventArgs e)
        {
            MemberPayWindow.ShowMemberPayWindow(7);
        }
    }
}
