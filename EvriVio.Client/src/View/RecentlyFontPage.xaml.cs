/*
 * Code-behind for a font list page, bound to a RecentlyFontViewModel that holds the list, the
 * scroll position and the display settings. The font size and sample word controls and several
 * messenger notifications update the view model and then ask it to recompute the visible area.
 * Scroll events give it the current offset and the number of visible rows. A FontInfo message
 * stores a target row that FontLocation scrolls to on the next Loaded. Expanding a family near the
 * bottom edge scrolls the list so the newly opened rows come into view.
 */
using EvriVio.Client.Controls;
using EvriVio.Client.Entity;
using EvriVio.Client.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace EvriVio.Client.View
{
    /// <summary>
    /// RecentlyFontPage.xaml 的交互逻辑
    /// </summary>
    public partial class RecentlyFontPage : Page
    {
        /// <summary>
        /// One view model per page instance, used as the DataContext; every handler below reads and
        /// writes its state directly.
        /// </summary>
        private RecentlyFontViewModel vm = new RecentlyFontViewModel();
        public RecentlyFontPage()
        {
            InitializeComponent();
            this.DataContext = vm;
            this.Loaded += RecentlyFontPage_Loaded;

            // The payload is ignored: any chapter change just calls RefreshPage, which does
            // nothing while the page is not loaded.
            Messenger.Default.Register<object>(this, UIInteraction.MessageToken.FontSampleChapterChange, currentSize =>
            {
                RefreshPage();
            });

            // Collection changes are applied only while the page is loaded.
            Messenger.Default.Register<int>(this, UIInteraction.MessageToken.ChangeFontCollected, fontId =>
            {
                if (this.IsLoaded)
                    vm.RefreshFontCollection();
            });

            //字体大小调整
            this.pageBottom.FontSizeChanged += fontsize =>
            {
                vm.CurrentFontSizeValue = fontsize;
                vm.DisplayAreaChanging();
            };

            this.keyword.OnFontWordChanged += word =>
            {
                vm.CurrentFontWord = word;
                vm.DisplayAreaChanging();
            };
            Messenger.Default.Register<FontInfo>(this, UIInteraction.MessageToken.FontInfo, delegate (FontInfo sender)
            {
                if (!this.IsLoaded)
                    return;
                // Finds the list entry whose FontId matches the message; if none matches, the
                // stored index keeps its old value. The index is consumed later by FontLocation,
                // which runs on Loaded.
                var location = from a in vm.FontList
                               where a.FontId == sender.fontid
                               select a;

                if (location.FirstOrDefault() != null)
                {
                    vm.CurrentScrollVeritcalIndex = vm.FontList.IndexOf(location.FirstOrDefault());
                }

            });

            //点击打开显示全部
            Messenger.Default.Register<LanvaVex>(this, UIInteraction.MessageToken.FontFamilyExpand, delegate (LanvaVex sender)
            {
                if (!this.IsLoaded)
                    return;
                //当前的位置
                int currentLocation = vm.FontList.IndexOf(sender);
                // currentLocation is read before FontExpand toggles the family, and the check
                // below uses it only when the family ends up expanded.
                vm.FontExpand(sender);//字体打开关闭
                if (sender.FontFamilyIsExpanded)
                {
                    // temp is the number of rows between the clicked family and the bottom of the
                    // viewport. With offset 10, 8 visible rows and the family at index 17, temp is
                    // 1, so the list scrolls to show the rows that opened below it.
                    int temp = vm.ScrollVerticalOffset + vm.ScrollViewportHeight - currentLocation;
                    if (temp < 2)
                    {
                        // scrollBase + 1 is capped at the last index. With offset 10 and 8 rows
                        // the sum is 18: a 20-item list scrolls to item 19, while a 19-item list
                        // falls back to 17 and scrolls to item 18.
                        int scrollBase = vm.ScrollVerticalOffset + vm.ScrollViewportHeight < vm.FontList.Count - 1 ? vm.ScrollVerticalOffset + vm.ScrollViewportHeight : vm.FontList.Count - 2;
                        // The scroll is queued on the dispatcher so the expansion is laid out
                        // first; UpdateLayout then lets ScrollIntoView use the expanded sizes.
                        this.Dispatcher.BeginInvoke(new System.Action(() =>
                        {
                            fontlist.UpdateLayout();
                            fontlist.ScrollIntoView(vm.FontList[scrollBase + 1]);
                        }));
                    }
                }

            });
        }

        private void RefreshPage()
        {
            if (!this.IsLoaded)
                return;
            vm.DisplayAreaChanging();
        }



        /// <summary>
        /// Scrolls once to the index stored by a FontInfo message and then clears it to 0, so an
        /// index of 0 or an empty list never triggers a scroll.
        /// </summary>
        private void FontLocation()
        {
            if (vm.CurrentScrollVeritcalIndex > 0 && vm.FontList.Count > 0)
            {
                WaitCallback once = delegate (object _)
                {
                    // The thread-pool callback gives its own thread a dispatcher context only so
                    // it can post the scroll back to the UI dispatcher. As a result, the scroll
                    // runs after the current Loaded handling has finished.
                    SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post((state) =>
                    {
                        // When a full viewport fits after the target, the scroll target depends on
                        // where the row sits. With index 30, offset 0 and 10 rows, temp is 30,
                        // which is at least 5, so item 32 is brought in. With offset 28, temp is
                        // 2, which is below 5, so item 38 is brought in.
                        if ((vm.CurrentScrollVeritcalIndex + vm.ScrollViewportHeight) < vm.FontList.Count)
                        {

                            fontlist.UpdateLayout();
                            int temp = vm.CurrentScrollVeritcalIndex - vm.ScrollVerticalOffset;
                            if (temp >= (vm.ScrollViewportHeight / 2))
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
                            // Near the end of the list, the target row itself is scrolled into
                            // view, provided fewer than a viewport's worth of rows remain from it.
                            if ((vm.FontList.Count - vm.CurrentScrollVeritcalIndex) < vm.ScrollViewportHeight)
                            {
                                fontlist.UpdateLayout();
                                fontlist.ScrollIntoView(vm.FontList[vm.CurrentScrollVeritcalIndex]);
                            }
                        }
                        vm.CurrentScrollVeritcalIndex = 0;
                    }, null);
                };
                ThreadPool.UnsafeQueueUserWorkItem(once, null);
            }
        }

        private void RecentlyFontPage_Loaded(object sender, RoutedEventArgs e)
        {
            // FontLocation is queued before vm.Init starts on a background task, so the two run in
            // no fixed order.
            FontLocation();
            Task.Factory.StartNew(() =>
            {
                vm.Init();
            });
        }

        private void ListBox_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
        {
            // Viewport height and offset are used as row counts; the +1 counts a partly visible
            // row, so a height of 7.4 gives 8.
            vm.ScrollViewportHeight = System.Convert.ToInt32(e.ViewportHeight + 1);//表示的行数
            vm.ScrollVerticalOffset = System.Convert.ToInt32(e.VerticalOffset); //当前显示的index
            vm.DisplayAreaChanging();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }


        private void FontSearch_Click(object sender, RoutedEventArgs e)
        {
            // The page does not navigate by itself; it only sends ShowFontSearch through the
            // messenger.
            Messenger.Default.Send<SearchPageInfo>(new SearchPageInfo() { LastPage = "recently" }, UIInteraction.MessageToken.ShowFontSearch);
        }



    }
}
