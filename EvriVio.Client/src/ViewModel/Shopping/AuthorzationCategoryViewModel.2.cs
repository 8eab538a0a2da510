/*
 * Lists the authorization categories held by the shared FontPlusUser object and lets the user
 * check brands inside them before moving on to the order page. Init runs through the thread pool
 * and posts to the WPF dispatcher. There it rebuilds CategoryList from the shared list, clears
 * every brand's check and loads each category cover. A 5-second timer then reloads all covers
 * until every image file exists locally. Cleanup and Resume stop and restart that timer. GoNext
 * counts checked brands across all categories and either warns or sends the navigation message.
 */
using EvriVio.Client.Controls;
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.View.Shopping;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.ObjectModel;
using System.Threading;
using System.Timers;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace EvriVio.Client.ViewModel.Shopping
{
    public class AuthorzationCategoryViewModel : ViewModelBase
    {
        /// <summary>
        /// The timer starts here, before the queued Init has filled the list, so the first tick
        /// comes about five seconds later.
        /// </summary>
        public AuthorzationCategoryViewModel()
        {
            Init();
            _timer.Interval = 5000;
            _timer.Elapsed += Timer_Elapsed;
            _timer.Start();
        }

        private System.Timers.Timer _timer = new System.Timers.Timer();

        public ObservableCollection<AuthorzationCategory> CategoryList { get; } = new ObservableCollection<AuthorzationCategory>();

        public void Init()
        {
            WaitCallback wb = new WaitCallback(a =>
            {
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl =>
                {
                    // Clearing first lets Init be called again without duplicating categories. The
                    // objects added are the ones held by the shared user, so covers set here are
                    // set on those objects too.
                    CategoryList.Clear();
                    FontPlusUser.GetInstance().AuthorzationList.ForEach(auth =>
                    {
                        // Every brand check is reset, so selections from an earlier visit are
                        // dropped each time the list is rebuilt.
                        auth.BrandList.ForEach(brand => brand.IsChecked = false);
                        CategoryList.Add(auth);
                    });
                    for (int i = 0; i < CategoryList.Count; i++)
                    {
                        BitmapImage bi = new BitmapImage();
                        ImageCache.LoadLocalImageSource(CategoryList[i].AuthorzationImageUrl, ref bi);
                        CategoryList[i].CoverImage = bi;
                    }
                }, null);
            });
            ThreadPool.UnsafeQueueUserWorkItem(wb, null);
        }

        /// <summary>
        /// Polling stops when every category image exists locally, or when the page unloads. One
        /// missing image keeps all of them reloading. An empty list stops on the first tick.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {

            try
            {
                WaitCallback wb = new WaitCallback(a =>
                {
                    SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post(pl =>
                    {
                        // Any exception is swallowed and the timer is left running, so the next
                        // tick repeats the whole reload.
                        try
                        {
                        // exist starts true and becomes false for any missing file; with no
                        // categories it stays true and the timer stops.
                        bool exist = true;
                        for (int i = 0; i < CategoryList.Count; i++)
                        {
                            BitmapImage bi = new BitmapImage();
                            ImageCache.LoadLocalImageSource(CategoryList[i].AuthorzationImageUrl, ref bi);
                            CategoryList[i].CoverImage = bi;
                            if (!FontService.IsLocalImageExist(CategoryList[i].AuthorzationImageUrl,false))
                            {
                                exist = false;
                            }
                        }
                        if (exist)
                        {
                            _timer.Stop();
                        }
                        }
                        catch { }

                    }, null);
                });
                ThreadPool.UnsafeQueueUserWorkItem(wb, null);
            }
            catch { }
        }

        /// <summary>
        /// The page calls Cleanup when it unloads and Resume when it loads again, so the cover
        /// reload does not go on, or keep this view model alive, after the user has left.
        /// </summary>
        public override void Cleanup()
        {
            _timer.Stop();
            base.Cleanup();
        }

        /// <summary>
        /// Resume only restarts polling; it does not rebuild the list. If all images already exist,
        /// the first tick stops the timer again.
        /// </summary>
        public void Resume()
        {
            _timer.Start();
        }

        public void GoNext()
        {
            // Counts checked brands over every category, for example one checked in the first and
            // two in the second give 3, which passes the check below.
            int brandCount = 0;
            foreach (AuthorzationCategory cat in CategoryList)
            {
                cat.BrandList.ForEach(b =>
                {
                    if (b.IsChecked) brandCount++;
                });
            }
            if (brandCount == 0)
            {
                TransparentMessageBox.Show("请选择至少一项授权", TransparentMessageBox.TranparentBoxType.Warn);
                return;
            }
            // The message carries a null payload; only the token tells the receiver which page to
            // show.
            Messenger.Default.Send<object>(null, MessageToken.ShowAuthorzationOrderPage);

        }


    }
}
