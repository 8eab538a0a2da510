/*
 * Drives a font search page whose lists and state live in a FontSearchViewModel, created once per
 * page and set as the DataContext. The constructor wires messenger handlers, child-control events
 * and the view model's ScrollToTop callback. The scroll handlers feed viewport size and offset
 * back into the view model so it can work out which rows are on screen. Several actions go through
 * a thread-pool item that posts back to the application dispatcher, so they run on the UI thread
 * after the current work. CurrentScrollVeritcalIndex carries a target row from the FontInfo
 * message to FontLocation, which scrolls to it on Loaded and then resets it to 0.
 */
using EvriVio.Client.Entity;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading.Tasks;
using System.Threading;

namespace EvriVio.Client.View
{
    /// <summary>
    /// FontSearchPage.xaml 的交互逻辑
    /// </summary>
    public partial class FontSearchPage : Page
    {
        /// <summary>
        /// Set once in the constructor and never replaced; every handler reads and writes page
        /// state through it.
        /// </summary>
        private FontSearchViewModel vm;
        public FontSearchPage(string lastpage)
        {
            InitializeComponent();
            vm = new FontSearchViewModel(lastpage);
            this.DataContext = vm;
            this.Loaded += FontSearchPage_Loaded;
            this.Unloaded += FontSearchPage_Unloaded;
            // The handlers are registered with this page as the recipient. Here the payload is
            // ignored, and RefreshPage drops the refresh while the page is not loaded.
            Messenger.Default.Register<object>(this, MessageToken.FontSampleChapterChange, (object currentSize) =>
            {
                RefreshPage();
            });

            Messenger.Default.Register<object>(this, MessageToken.CollapseFontSearch, (object sender) =>
            {
                // Acts only while the search popup is shown: it hides the popup and navigates
                // back. Otherwise the message does nothing.
                if (vm.IsShowPop)
                {
                    vm.IsShowPop = false;
                    GoBack();
                }
            });

            Messenger.Default.Register<int>(this, MessageToken.ChangeFontCollected, (int fontId) =>
            {
                // May arrive on any thread; the pool item posts the refresh to the dispatcher, and
                // the IsLoaded check drops it for a page that is not in view.
                System.Threading.ThreadPool.UnsafeQueueUserWorkItem(new WaitCallback((a) =>
                {
                    new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher).Post(new SendOrPostCallback((pl) =>
                    {
                        if (IsLoaded) vm.RefreshFontCollection();
                    }), null);
                }), null);
            });

            Messenger.Default.Register<string>(this, MessageToken.ShowFontSearch, (string sender) =>
            {
                System.Threading.ThreadPool.UnsafeQueueUserWorkItem(new WaitCallback((a) =>
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    System.Threading.SynchronizationContext.Current.Post(new SendOrPostCallback((pl) =>
                    {
                        // The same view model is disposed and then reused: the sender string
                        // becomes Lastpage, which FontSearchPage_Loaded compares with "cloud", and
                        // matching runs again.
                        if (vm != null)
                        {
                            vm.Dispose();
                            vm.Lastpage = sender;
                            vm.MatchingFontDataByKeyword();
                        }
                    }), null);
                }), null);
            });
            this.SizeChanged += FontSearchPage_SizeChanged;

            Messenger.Default.Register<FontInfo>(this, MessageToken.FontInfo, (FontInfo sender) =>
            {
                // Only records the row of the font with the matching id; the scroll happens later
                // in FontLocation. If no font matches, the stored index stays as it was.
                if (!IsLoaded) return;
                var f = vm.FontList.FirstOrDefault(a => a.FontId == sender.fontid);
                if (f != null)
                {
                    vm.CurrentScrollVeritcalIndex = vm.FontList.IndexOf(f);
                }
            });

            Messenger.Default.Register<LanvaVex>(this, MessageToken.FontFamilyExpand, (LanvaVex sender) =>
            {
                if (!IsLoaded) return;
                // The index is read before FontExpand, which may change the list, so it is the
                // clicked family's row as it was before expanding.
                int curIndex = vm.FontList.IndexOf(sender);
                vm.FontExpand(sender);
                if (sender.FontFamilyIsExpanded)
                {
                    // d is how far the family's row sits above the bottom of the viewport, in the
                    // row units that ListBox_ScrollChanged stores. Example: offset 10 and viewport
                    // 8 give 18, and a family at row 17 gives d = 1, so the view scrolls.
                    int d = vm.ScrollVerticalOffset + vm.ScrollViewportHeight - curIndex;
                    if (d < 2)
                    {
                        // Targets the row just past the viewport, capped at the last row. With 19
                        // rows, 18 < 18 fails, scrollBase is 17 and row 18, the last one, is
                        // brought into view; with 40 rows it is row 19.
                        int scrollBase = vm.ScrollVerticalOffset + vm.ScrollViewportHeight < vm.FontList.Count - 1 ? vm.ScrollVerticalOffset + vm.ScrollViewportHeight : vm.FontList.Count - 2;
                        // Deferred, and preceded by UpdateLayout, so the rows added by the
                        // expansion are laid out before ScrollIntoView runs.
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            fontlist.UpdateLayout();
                            fontlist.ScrollIntoView(vm.FontList[scrollBase + 1]);
                        }));


                    }
                }

            });

            // Both a font size change and a sample word change store the new value and ask the
            // view model to recompute the visible area.
            pageBottom.FontSizeChanged += (double fontsize) =>
            {
                vm.CurrentFontSizeValue = fontsize;
                vm.DisplayAreaChanging();
            };

            keyword.OnFontWordChanged += (string word) =>
            {
                vm.CurrentFontWord = word;
                vm.DisplayAreaChanging();
            };

            // Raised by the view model. The scroll is posted to the dispatcher and targets the
            // list whose radio is checked. Any exception from ScrollIntoView is swallowed, leaving
            // the view where it was.
            vm.ScrollToTop += () =>
            {
                System.Threading.ThreadPool.UnsafeQueueUserWorkItem(new WaitCallback((a) =>
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    System.Threading.SynchronizationContext.Current.Post(new SendOrPostCallback((pl) =>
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
                        catch
                        {

                        }

                    }), null);
                }), null);
            };
        }

        void RefreshPage()
        {
            // Skipped while the page is not loaded.
            if (!IsLoaded) return;
            vm.DisplayAreaChanging();
        }

        void FontSearchPage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps mainGd exactly as wide as the page.
            mainGd.Width = this.ActualWidth;
        }
        void FontSearchPage_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        void ShowSearchPop(bool isShow)
        {
            // Each call creates a new transform and a fresh NameScope, so "translate" can be
            // registered again; WPF throws when one name is registered twice in the same scope.
            TranslateTransform translate = new TranslateTransform();
            searchPopGd.RenderTransform = translate;
            DoubleAnimation dou = new DoubleAnimation();
            // Both branches end at Y = 0 after one second. Showing starts one popup height above
            // that point, and the other branch starts one height below it.
            if (isShow)
            {
                dou.From = -searchPopGd.ActualHeight;
                dou.To = 0;
            }
            else
            {
                dou.To = 0;
                dou.From = searchPopGd.ActualHeight;
            }
            dou.Duration = new Duration(TimeSpan.FromSeconds(1));

            NameScope.SetNameScope(this, new NameScope());
            this.RegisterName("translate", translate);

            Storyboard sb = new Storyboard();
            sb.AutoReverse = false;
            sb.Children.Add(dou);
            Storyboard.SetTargetName(dou, "translate");
            Storyboard.SetTargetProperty(dou, new PropertyPath(TranslateTransform.YProperty));
            searchPopGd.BeginStoryboard(sb);
        }

        void FontLocation()
        {
            // An index of 0 means there is no target, so nothing scrolls; the list must also hold
            // rows.
            if (vm.CurrentScrollVeritcalIndex > 0 && vm.FontList.Count > 0)
            {
                System.Threading.ThreadPool.UnsafeQueueUserWorkItem(new WaitCallback((a) =>
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    System.Threading.SynchronizationContext.Current.Post(new SendOrPostCallback((pl) =>
                    {
                        // When a full viewport fits below the target, d is its distance from the
                        // top of the view. Example: viewport 10, target 30 and offset 0 give d =
                        // 30 ≥ 5, so row 32 is scrolled into view; offset 28 gives d = 2, and row
                        // 38 is used instead.
                        if (vm.CurrentScrollVeritcalIndex + vm.ScrollViewportHeight < vm.FontList.Count)
                        {
                            fontlist.UpdateLayout();
                            int d = vm.CurrentScrollVeritcalIndex - vm.ScrollVerticalOffset;
                            if (d >= vm.ScrollViewportHeight / 2)
                            {
                                fontlist.ScrollIntoView(vm.FontList[vm.CurrentScrollVeritcalIndex + 2]);
                            }
                            else
                            {
                                fontlist.ScrollIntoView(vm.FontList[vm.CurrentScrollVeritcalIndex + vm.ScrollViewportHeight - 2]);
                            }
                        }
                        else if ((vm.FontList.Count - vm.CurrentScrollVeritcalIndex) < vm.ScrollViewportHeight)
                        {
                            // Near the end of the list, where fewer than a viewport of rows remain
                            // after the target, the target row itself is scrolled into view.
                            fontlist.UpdateLayout();
                            fontlist.ScrollIntoView(vm.FontList[vm.CurrentScrollVeritcalIndex]);
                        }
                        // Reset so the same target is not applied again on a later load.
                        vm.CurrentScrollVeritcalIndex = 0;
                    }), null);
                }), null);
            }
        }

        void FontSearchPage_Loaded(object sender, RoutedEventArgs e)
        {
            FontLocation();
            // Keyboard focus goes to the search box unless the page was opened from "cloud".
            if (vm.Lastpage != "cloud")
            {
                Keyboard.Focus(keywordText);
            }

        }

        private void ListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Viewport and offset are stored as whole numbers, with the viewport one larger than
            // reported; Convert.ToInt32 rounds halves to even. DisplayAreaChanging then runs on a
            // pool task, not on the UI thread.
            vm.ScrollViewportHeight = Convert.ToInt32(e.ViewportHeight + 1);
            vm.ScrollVerticalOffset = Convert.ToInt32(e.VerticalOffset);
            Task.Factory.StartNew(() =>
                {
                    vm.DisplayAreaChanging();
                });

        }

        private void AggregationListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Divides the pixel values by 280, pads two rows on each side and clamps the start at
            // 0. Example: a viewport of 700 gives 4.5; an offset of 1400 gives 3, and an offset of
            // 300 gives about -0.93, which is stored as 0.
            vm.AggregationScrollViewportHeight = e.ViewportHeight / 280 + 2;
            double t = e.VerticalOffset / 280 - 2;
            vm.AggregationScrollVerticalOffset = t > 0 ? t : 0;
            Task.Factory.StartNew(() =>
            {
                vm.AggregationDisplayAreaChanging();
            });
        }

        private void Page_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // XButton1 is the first extra mouse button; pressing it anywhere on the page navigates
            // back.
            if (e.XButton1 == MouseButtonState.Pressed)
            {
                GoBack();
            }
        }

        void GoBack()
        {
            // Posted to the dispatcher, where the view model is disposed first and FrameGoBack is
            // then sent with 0.
            System.Threading.ThreadPool.UnsafeQueueUserWorkItem(new WaitCallback((a) =>
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                System.Threading.SynchronizationContext.Current.Post(new SendOrPostCallback((pl) =>
                {
                    vm.Dispose();
                    Messenger.Default.Send<int>(0, MessageToken.FrameGoBack);
                }), null);
            }), null);
        }

        private void ClearKeyword_Click(object sender, RoutedEventArgs e)
        {
            // Clears the search text and puts focus back in the box, so typing can continue.
            vm.Keyword = "";
            Keyboard.Focus(keywordText);
        }

        private void KeywordText_GotMouseCapture(object sender, MouseEventArgs e)
        {

        }

        private void KeywordText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return runs the full search. Any other key reruns matching at Background priority,
            // which lets the key reach the text box first, since PreviewKeyDown fires before the
            // text changes.
            if (e.Key == Key.Return)
            {
                vm.SearchDataByKeyword();
            }
            else
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        vm.MatchingFontDataByKeyword();
                    }));
            }
        }

        private void FontSearchRadio_Checked(object sender, RoutedEventArgs e)
        {
            // The resize rectangle message carries 1 for the font list and 0 for the aggregation
            // list, and is sent only once the page has loaded; SearchData runs in either case.
            if (this.IsLoaded) Messenger.Default.Send<int>(1, MessageToken.ShowResizeRectangle);
            vm.SearchData();
        }

        private void AggregationSearchRadio_Checked(object sender, RoutedEventArgs e)
        {
            if (this.IsLoaded) Messenger.Default.Send<int>(0, MessageToken.ShowResizeRectangle);
            vm.SearchData();
        }
    }

}
