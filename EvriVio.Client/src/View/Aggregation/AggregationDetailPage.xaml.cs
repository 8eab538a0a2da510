/*
 * Shows one font aggregation in detail. The constructor builds the view model, binds it as
 * DataContext and subscribes to two messenger notifications, font-collection changes and concern
 * removals, which refresh the view model only while the page is loaded. On load, and on each
 * scroll change, the page turns the scroll position into a visible-range window on the view model
 * and reloads that range on a background task. A 300 ms dispatcher timer keeps the font info
 * buttons in step with the font list; it starts on load and stops on unload. Backspace, the first
 * extra mouse button and the view model's back event all send the frame-go-back message.
 */
using EvriVio.Client.Controls;
using EvriVio.Client.ViewModel.Aggregation;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading.Tasks;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.Entity;

namespace EvriVio.Client.View.Aggregation
{
    /// <summary>
    /// AggregationDetailPage.xaml 的交互逻辑
    /// </summary>
    public partial class AggregationDetailPage : Page
    {
        AggregationDetailViewModel vm;
        public AggregationDetailPage(FontAggregation aggregation)
        {
            InitializeComponent();
            vm = new AggregationDetailViewModel(aggregation);
            DataContext = vm;
            vm.OnBack += GoBack;
            // The sent font id is ignored; any collection change reloads the whole collection.
            // Going through the pool first means the refresh is queued after work already on the
            // dispatcher rather than running inside the sender's call.
            Messenger.Default.Register<int>(this, MessageToken.ChangeFontCollected, fontId =>
            {
                try
                {
                    var callback = new System.Threading.WaitCallback(a =>
                    {
                        // A pool thread has no synchronization context of its own. Posting through
                        // the dispatcher's context makes the work below run on the UI thread.
                        new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher).Post(pl =>
                        {
                            // The page may have been unloaded by the time the posted work runs, so
                            // the refresh is skipped then.
                            if (this.IsLoaded)
                                vm.RefreshFontCollection();
                        }, null);
                    });
                    System.Threading.ThreadPool.UnsafeQueueUserWorkItem(callback, null);
                }
                catch
                {
                }
            });
            Messenger.Default.Register<string>(this, MessageToken.AggregationMyConcernDel, id =>
            {
                if (this.IsLoaded)
                {
                    vm.GetConcernState();
                }
            }, false);

            _fontInfoTimer.Tick += ReadDataTimer_Tick;
            // A 300 ms interval means about three button updates per second while the page is
            // loaded.
            _fontInfoTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
        }

        private void RefreshPage()
        {
            if (!this.IsLoaded) return;

            vm.DisplayAreaChanging();
        }

        private DispatcherTimer _fontInfoTimer = new DispatcherTimer();
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Praise data is cleared before the concern state and display area are reloaded, in
            // that order, on one background task. The timer is started on the UI thread right
            // away, not after the task ends.
            Task.Factory.StartNew(() =>
                {
                    vm.ClearPraiseData();
                    vm.GetConcernState();
                    vm.DisplayAreaChanging();
                });
            _fontInfoTimer.Start();
        }

        private void ScrollingListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Small viewports, such as during layout, are ignored so the window is not shrunk to
            // almost nothing.
            if (e.ViewportHeight < 200) return;
            // Window size is one item per 100 pixels of page height plus two spare items, for
            // example a 600-pixel page gives 8.
            vm.ScrollViewportHeight = Convert.ToInt32(this.ActualHeight / 100 + 2);
            // Rows are taken as 120 pixels, and the window starts two rows above the top: an
            // offset of 1200 gives 8, and an offset of 100 gives -1, which is clamped to 0.
            var top = Convert.ToInt32(e.VerticalOffset / 120 - 2);
            vm.ScrollVerticalOffset = top>0 ? top : 0;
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
        //返回
        private void GoBack()
        {
            Messenger.Default.Send<int>(0, MessageToken.FrameGoBack);
        }
        public void Clear()
        {
            vm.Dispose();
        }

        /// <summary>
        /// fontlist is the named list from the XAML, passed so the view model can match buttons to
        /// the items it shows.
        /// </summary>
        void ReadDataTimer_Tick(object sender, EventArgs e)
        {
            if (this.IsLoaded) vm.SettingFontInfoButton(fontlist);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            _fontInfoTimer.Stop();
        }



        /// <summary>
        /// Any wheel movement over the list hides an open info thumbnail so it does not stay behind
        /// while the items scroll.
        /// </summary>
        private void Fontlist_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (vm.InfoThumbnailFont != null)
            {
                vm.InfoThumbnailFont.IsShowInfoThumbnail = false;
            }
        }
    }
}
