/*
 * Code-behind for a font search page that builds a FontSearchViewModel from the SearchPageInfo it
 * is given, binds it as DataContext, and feeds user input, scroll positions, size changes and
 * messenger notifications into that view model. Most messenger handlers and view model callbacks
 * reach the UI thread by queuing a pool work item that posts back through a dispatcher
 * synchronization context, so their bodies run later than the event that triggered them. A 300 ms
 * timer runs from Loaded until Unloaded and, while the font tab is checked, lets the view model
 * update the font info buttons. Leaving the page disposes the view model and sends a FrameGoBack
 * message.
 */
using EvriVio.Client.Entity;
using EvriVio.Client.UIInteraction;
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

namespace EvriVio.Client.View
{
    /// <summary>
    /// FontSearchPage.xaml 的交互逻辑
    /// </summary>
    public partial class FontSearchPage : Page
    {
        //启动FontInfo的时间间隔检测
        private System.Windows.Threading.DispatcherTimer _fontInfoTimer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Created once in the constructor and kept for the page's lifetime; the ShowFontSearch
        /// handler resets it in place instead of replacing it.
        /// </summary>
        private FontSearchViewModel vm;

        public FontSearchPage(SearchPageInfo searchInfo)
        {
            InitializeComponent();

            // The view model must exist before the handlers below are registered, because every
            // one of them captures it.
            vm = new FontSearchViewModel(searchInfo);
            this.DataContext = vm;

            this.Loaded += FontSearchPage_Loaded;
            this.Unloaded += FontSearchPage_Unloaded;

            // The payload is ignored; the message only triggers a redraw of the visible area,
            // which RefreshPage skips while the page is unloaded.
            Messenger.Default.Register<object>(this, MessageToken.FontSampleChapterChange, (currentSize) =>
            {
                RefreshPage();
            });
            //字体搜索下收起 搜索框
            Messenger.Default.Register<object>(this, MessageToken.CollapseFontSearch, (sender) =>
            {
                // A collapse request closes the popup and navigates back only when the popup is
                // open; otherwise the message does nothing.
                if (vm.IsShowPop)
                {
                    vm.IsShowPop = false;

                    GoBack();
                }
            });

            Messenger.Default.Register<int>(this, MessageToken.ChangeFontCollected, (fontId) =>
            {
                //加入收藏
                //更改页面数据绑定
                ThreadPool.UnsafeQueueUserWorkItem(new WaitCallback(a =>
                {
                    // The pool thread only posts the body through a dispatcher context, so the
                    // body always runs on the UI thread, after the current handler returns.
                    new System.Windows.Threading.DispatcherSynchronizationContext(Application.Current.Dispatcher).Post(pl =>
                    {
                        // The posted body can run after the page has been unloaded, so the
                        // collection refresh is skipped unless the page is loaded.
                        if (this.IsLoaded)
                            vm.RefreshFontCollection();
                    }, null);
                }), null);
            });

            // Reuses the existing view model for a new search: it is disposed, given the new
            // SearchPageInfo and LastPage, and rematched by keyword. The by-id lookup runs here
            // only if the page is already loaded; otherwise FontSearchPage_Loaded performs it.
            Messenger.Default.Register<SearchPageInfo>(this, MessageToken.ShowFontSearch,
                (sender) =>
                {
                    ThreadPool.UnsafeQueueUserWorkItem(new WaitCallback(a =>
                    {
                        // Installing a dispatcher context on the pool thread lets
                        // SynchronizationContext.Current post the body onto the UI dispatcher.
                        SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(Application.Current.Dispatcher));
                        SynchronizationContext.Current.Post(pl =>
                        {
                            if (vm != null)
                            {
                                vm.Dispose();

                                vm.SearchPageInfo = sender;
                                vm.Lastpage = sender.LastPage;

                                vm.MatchingFontDataByKeyword();
                                if (this.IsLoaded)
                                {
                                    if (vm.SearchPageInfo.SearchMode == SearchPageMode.SearchFontById)
                                    {
                                        vm.SearchFontDataById(vm.SearchPageInfo.Msg);
                                    }
                                }
                            }
                        }, null);
                    }), null);
                });

            this.SizeChanged += FontSearchPage_SizeChanged;

            #region 消息注册
            // Saves the list index of the font whose id matches, for FontLocation to scroll to on
            // the next Loaded event; an unknown id leaves the saved index unchanged.
            Messenger.Default.Register<FontInfo>(this, MessageToken.FontInfo, (sender) =>
            {
                if (!this.IsLoaded) return;
                var scrollFontItem = vm.FontList.FirstOrDefault(f => f.FontId == sender.fontid);
                if (scrollFontItem != null)
                {
                    vm.CurrentScrollVeritcalIndex = vm.FontList.IndexOf(scrollFontItem);
                }
            });

            Messenger.Default.Register<LanvaVex>(this, MessageToken.FontFamilyExpand, (sender) =>
            {
                if (!this.IsLoaded) return;
                var currentIndex = vm.FontList.IndexOf(sender);
                vm.FontExpand(sender);
                if (sender.FontFamilyIsExpanded)
                {
                    // The code treats offset and viewport height as row indexes, so this is the
                    // number of rows from the expanded item to the viewport's end; offset 10,
                    // height 8 and index 17 give 1, so the item sits at the bottom edge and its
                    // new rows would be hidden.
                    var whiteindex = vm.ScrollVerticalOffset + vm.ScrollViewportHeight - currentIndex;
                    if (whiteindex < 2)
                    {
                        // Picks the first row past the viewport, capped so that scrollBase + 1
                        // stays inside FontList; with 30 items and offset plus height of 35 it
                        // becomes 28, and row 29 is scrolled into view.
                        var scrollBase = vm.ScrollVerticalOffset + vm.ScrollViewportHeight < vm.FontList.Count - 1 ? vm.ScrollVerticalOffset + vm.ScrollViewportHeight : vm.FontList.Count - 2;
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Layout is refreshed inside the deferred call so the rows added by
                            // the expansion exist before ScrollIntoView looks for them.
                            fontlist.UpdateLayout();
                            fontlist.ScrollIntoView(vm.FontList[scrollBase + 1]);
                        }));
                    }
                }
            });
            #endregion

            // Font size and sample word chosen in the bottom bar are stored on the view model,
            // then the visible area is redrawn with them.
            pageBottom.FontSizeChanged += (fontsize) =>
            {
                vm.CurrentFontSizeValue = fontsize;
                vm.DisplayAreaChanging();
            };
            pageBottom.OnFontWordChanged += (word) =>
            {
                vm.CurrentFontWord = word;
                vm.DisplayAreaChanging();
            };

            // Scrolls the list of whichever tab is checked back to its first item; any exception
            // from the scroll is caught so it cannot escape the posted callback.
            vm.ScrollToTop += () =>
            {
                ThreadPool.UnsafeQueueUserWorkItem(new WaitCallback(a =>
                {
                    SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post(pl =>
                    {
                        try
                        {
                            if (fontRadio.IsChecked == true && vm.FontList.Count > 0)
                            {
                                fontlist.ScrollIntoView(vm.FontList[0]);
                            }
                            else if (aggreRadio.IsChecked == true && vm.AggreList.Count > 0)
                            {
                                aggrelist.ScrollIntoView(vm.AggreList[0]);
                            }
                        }
                        catch { }

                    }, null);
                }), null);
            };

            _fontInfoTimer.Tick += new EventHandler(ReadDataTimer_Tick);
            // Ticks every 300 ms.
            _fontInfoTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
        }


        /// <summary>
        /// 刷新界面
        /// </summary>
        private void RefreshPage()
        {
            if (!this.IsLoaded) return;

            vm.DisplayAreaChanging();
        }

        #region 事件处理
        private void FontSearchPage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the main grid and the rendering width used by the view model equal to the
            // page's actual width.
            mainGd.Width = this.ActualWidth;

            vm.CurrentFontWidth = this.ActualWidth;
        }

        private void FontSearchPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops the ticks while the page is off screen; FontSearchPage_Loaded starts them
            // again.
            _fontInfoTimer.Stop();
        }

        /// <summary>
        /// 搜索框弹入弹出效果
        /// </summary>
        /// <param name="isShow"></param>
        private void ShowSearchPop(bool isShow)
        {
            // A new transform and a new name scope are created on every call, so the name
            // translate always refers to the transform just assigned to searchPopGd.
            TranslateTransform translateTransform1 = new TranslateTransform();
            searchPopGd.RenderTransform = translateTransform1;

            System.Windows.Media.Animation.DoubleAnimation myDoubleAnimation = new System.Windows.Media.Animation.DoubleAnimation();

            // Both directions end at 0: showing starts one grid height above its place, the other
            // branch one grid height below.
            if (isShow)
            {
                myDoubleAnimation.From = -searchPopGd.ActualHeight;
                myDoubleAnimation.To = 0;
            }
            else
            {
                myDoubleAnimation.To = 0;
                myDoubleAnimation.From = searchPopGd.ActualHeight;
            }

            myDoubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(1));

            NameScope.SetNameScope(this, new NameScope());
            this.RegisterName("translate", translateTransform1);
            System.Windows.Media.Animation.Storyboard myStoryboard = new System.Windows.Media.Animation.Storyboard();
            myStoryboard.AutoReverse = false;

            myStoryboard.Children.Add(myDoubleAnimation);
            System.Windows.Media.Animation.Storyboard.SetTargetName(myDoubleAnimation, "translate");
            System.Windows.Media.Animation.Storyboard.SetTargetProperty(myDoubleAnimation, new PropertyPath(TranslateTransform.YProperty));
            searchPopGd.BeginStoryboard(myStoryboard);

        }

        //定位缓存的位置
        private void FontLocation()
        {
            // Restores the saved row index; an index of 0 needs no scrolling and an empty list has
            // nothing to scroll to.
            if (vm.CurrentScrollVeritcalIndex > 0 && vm.FontList.Count > 0)
            {
                ThreadPool.UnsafeQueueUserWorkItem(new WaitCallback(a =>
                {
                    SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post(pl =>
                    {
                        // When a full viewport still fits after the saved row, a row at least half
                        // a viewport below the current offset is reached by scrolling to the item
                        // two after it; otherwise the target is two short of a viewport from it,
                        // e.g. index 3, offset 0 and height 10 scroll to item 11.
                        if (vm.CurrentScrollVeritcalIndex + vm.ScrollViewportHeight < vm.FontList.Count)
                        {
                            fontlist.UpdateLayout();

                            var _whiteHeight = vm.CurrentScrollVeritcalIndex - vm.ScrollVerticalOffset;
                            if (_whiteHeight >= vm.ScrollViewportHeight / 2)
                            {
                                //分两段定位(先定位到底部间隔2个，再滚动2个，保证节点完全展示)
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

                        // The saved index is cleared after one use so a later Loaded event does
                        // not scroll again.
                        vm.CurrentScrollVeritcalIndex = 0;
                    }, null);
                }), null);
            }
        }


        private void FontSearchPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Restores the saved scroll position, focuses the keyword box and starts the timer
            // before any by-id search runs.
            FontLocation();


            Keyboard.Focus(this.keywordText);
            _fontInfoTimer.Start();

            if (vm.SearchPageInfo.SearchMode == SearchPageMode.SearchFontById)
            {
                vm.SearchFontDataById(vm.SearchPageInfo.Msg);
            }
        }

        private void ListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // One row is added before rounding to the nearest whole number, e.g. a height of 7.4
            // becomes 8; both values define the range the view model draws.
            vm.ScrollViewportHeight = Convert.ToInt32(e.ViewportHeight + 1);
            vm.ScrollVerticalOffset = Convert.ToInt32(e.VerticalOffset);
            // DisplayAreaChanging runs on a pool task rather than the UI thread, and the task is
            // not awaited.
            var task = Task.Factory.StartNew(() =>
            {
                vm.DisplayAreaChanging();
            });
        }

        private void AggregationListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            //e.ViewportHeight = 显示高度
            vm.AggregationScrollViewportHeight = (e.ViewportHeight / 280) + 2;
            // Aggregation rows are treated as 280 units tall; the start is pulled back two rows
            // and clamped at 0 while the count gains two rows, so offset 1400 and height 840 give
            // a start of 3 and a count of 5.
            var sv = e.VerticalOffset / 280 - 2;
            vm.AggregationScrollVerticalOffset = sv > 0 ? sv : 0;
            var task = Task.Factory.StartNew(() =>
            {
                vm.AggregationDisplayAreaChanging();
            });
        }

        private void Page_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The first extra mouse button acts as a back button.
            if (e.XButton1 == MouseButtonState.Pressed)
            {
                GoBack();
            }
        }

        private void GoBack()
        {
            // Disposal and the FrameGoBack message are posted to the dispatcher, so they happen
            // after the current input or message handler returns.
            ThreadPool.UnsafeQueueUserWorkItem(new WaitCallback(a =>
            {
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl =>
                {
                    vm.Dispose();
                    Messenger.Default.Send<int>(0, MessageToken.FrameGoBack);
                }, null);
            }), null);
        }

        private void ClearKeyword_Click(object sender, RoutedEventArgs e)
        {
            vm.Keyword = "";
            Keyboard.Focus(this.keywordText);
        }

        private void KeywordText_GotMouseCapture(object sender, MouseEventArgs e)
        {
        }

        private void KeywordText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter runs a full keyword search; any other key queues matching at Background
            // priority, because PreviewKeyDown fires before the TextBox has applied the key.
            if (e.Key == Key.Return)
            {
                vm.SearchDataByKeyword();
            }
            else {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {
                    vm.MatchingFontDataByKeyword();
                }));
            }
        }

        private void FontSearchRadio_Checked(object sender, RoutedEventArgs e)
        {
            // Sends 1 for the font tab and 0 for the aggregation tab, only while the page is
            // loaded; SearchData runs in either case.
            if (this.IsLoaded)
                Messenger.Default.Send<int>(1, MessageToken.ShowResizeRectangle);

            vm.SearchData();
        }

        private void AggregationSearchRadio_Checked(object sender, RoutedEventArgs e)
        {
            if (this.IsLoaded)
                Messenger.Default.Send<int>(0, MessageToken.ShowResizeRectangle);

            vm.SearchData();
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            GoBack();
        }
        /// <summary>
        /// 读取字体简介按钮显示状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReadDataTimer_Tick(object sender, EventArgs e)
        {
            // Runs only while loaded and on the font tab; the list box is passed so the view model
            // can inspect its items.
            if (this.IsLoaded && fontRadio.IsChecked == true)
                vm.SettingFontInfoButton(fontlist);
        }
        /// <summary>
        /// 鼠标滚动隐藏简介
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Fontlist_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Any wheel movement hides the open info thumbnail and clears the reference, so later
            // wheel events find nothing to hide.
            if (vm.InfoThumbnailFont != null)
            {
                vm.InfoThumbnailFont.IsShowInfoThumbnail = false;
                vm.InfoThumbnailFont = null;
            }
        }

        private void OCRSearch_Click(object sender, RoutedEventArgs e)
        {
            // The OCR import page is requested only when MainViewModel.UserLoginJust returns true.
            if (MainViewModel.UserLoginJust()) Messenger.Default.Send<object>(null, MessageToken.ShowOCRImportPage);
        }
        #endregion
    }
}
