/*
 * Shows the font list for one aggregation through a FontAggregationViewModel, and keeps that view
 * model's scroll position, font size and sample word in step with the page. Messenger
 * subscriptions, the bottom bar and the keyword box all feed values into the view model and then
 * call DisplayAreaChanging to recompute what is shown. A FontInfo message records the index of a
 * font, and the next Page_Loaded uses that index in FontLocation to scroll the list back to that
 * font.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using EvriVio.Client.Entity;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.ViewModel.Aggregation;
using GalaSoft.MvvmLight.Messaging;

namespace EvriVio.Client.View.Aggregation
{
	/// <summary>
	/// FontAggregationPage.xaml 的交互逻辑
	/// </summary>
	public partial class FontAggregationPage
	{
        FontAggregationViewModel vm;

		public FontAggregationPage(string aggregationID,AggregationMode mode)
		{
            // The view model is built before InitializeComponent and set as DataContext only after
            // it.
            vm = new FontAggregationViewModel(aggregationID,mode);
            InitializeComponent();
            DataContext = vm;

		    // Each Messenger registration uses the page as recipient, and the handlers skip their
		    // work while the page is not loaded.
		    Messenger.Default.Register<object>(this, MessageToken.FontSampleChapterChange, currentSize =>
		    {
                RefreshPage();
		    });

            Messenger.Default.Register<int>(this, MessageToken.ChangeFontCollected, fontId =>
            {
                try
                {
                    if (IsLoaded)
                    {
                        vm.UpdateFonts(fontId);
                    }
                }
                catch { }
            });

            Messenger.Default.Register<FontInfo>(this, MessageToken.FontInfo, sender =>
            {
                if (!IsLoaded) return;

                // Only the index of the matching font is stored here; FontLocation does the
                // scrolling on the next load and then resets the index to 0.
                var fontItem = vm.FontList.FirstOrDefault(f => f.FontId == sender.fontid);

                if (fontItem != null)
                {
                    vm.CurrentScrollVeritcalIndex = vm.FontList.IndexOf(fontItem);
                }

            });

		    // A new font size or sample word is stored first, so that the display-area
		    // recomputation that follows sees the new value.
		    pageBottom.FontSizeChanged += fontsize =>
		    {
                vm.CurrentFontSizeValue = fontsize;
                vm.DisplayAreaChanging();
		    };

            keyword.OnFontWordChanged += word =>
            {
                vm.CurrentFontWord = word;
                vm.DisplayAreaChanging();
            };
		}
        void RefreshPage()
        {
            if (!IsLoaded) return;
            vm.DisplayAreaChanging();
        }
        public void AddFont(LanvaVex font)
        {
            vm.AddFont(font);
        }
        void fontlist_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The viewport height is rounded to an integer with one added, and the offset is
            // rounded the same way. FontLocation uses both values later.
            vm.ScrollViewportHeight = Convert.ToInt32(e.ViewportHeight + 1);
            vm.ScrollVerticalOffset = Convert.ToInt32(e.VerticalOffset);
            // The display area is recomputed on a background task instead of inside the scroll
            // event.
            Task.Factory.StartNew(() =>
            {
                vm.DisplayAreaChanging();
            });
        }

        void Page_Unloaded(object sender, RoutedEventArgs e)
        {

        }
        public void Clear()
        {
            vm.Dispose();
        }
        private void FontLocation()
        {
            // An index of 0 means there is no pending position, so nothing is queued.
            if (vm.CurrentScrollVeritcalIndex > 0 && vm.FontList.Count > 0)
            {

                // The work hops to a thread-pool thread and then posts back through the
                // application dispatcher, so the scroll runs on the UI thread after Page_Loaded
                // returns.
                WaitCallback waitCallBack = new WaitCallback(a =>
                {
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(
                        System.Windows.Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post(pl =>
                    {
                        // Example with viewport 10, index 30, offset 25 and 100 fonts: 30+10 <
                        // 100, so fontIndex is 5, which is at least 10/2, and the list scrolls to
                        // item 32. Otherwise it would scroll to item 38.
                        if ((vm.CurrentScrollVeritcalIndex + vm.ScrollViewportHeight) < vm.FontList.Count)
                        {
                            fontlist.UpdateLayout();
                            int fontIndex = vm.CurrentScrollVeritcalIndex - vm.ScrollVerticalOffset;
                            if (fontIndex >= vm.ScrollViewportHeight / 2)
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
                            fontlist.UpdateLayout();
                            fontlist.ScrollIntoView(vm.FontList[vm.CurrentScrollVeritcalIndex]);
                        }
                        // The stored index is cleared whichever branch ran, so the next load does
                        // not scroll again.
                        vm.CurrentScrollVeritcalIndex = 0;
                    }, null);
                });
                ThreadPool.UnsafeQueueUserWorkItem(waitCallBack, null);
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            FontLocation();
            Task.Factory.StartNew(() =>
            {
                vm.DisplayAreaChanging();
            });
        }

        private void Page_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Back)
            {
                GoBack();
            }
        }

        private void Page_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.XButton1 == MouseButtonState.Pressed)
            {
                GoBack();
            }
        }

        void GoBack()
        {
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            GoBack();
        }

        private void FontSearch_Click(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send("collection", MessageToken.ShowFontSearch);
        }
	}
}
