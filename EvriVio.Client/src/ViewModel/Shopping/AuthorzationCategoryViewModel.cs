/*
 * Lists the authorization categories held in the FontPlusUser singleton, with cover images from
 * the local image cache, and lets the user check brands inside them before moving to the order
 * page. The category and brand objects are the singleton's own, so IsChecked is kept on the shared
 * instances. A five-second timer reloads every category image until all exist locally. Cleanup
 * stops the timer and Resume starts it again.
 */
using GalaSoft.MvvmLight;
using System.Threading;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.ObjectModel;
using EvriVio.Client.Entity;
using GalaSoft.MvvmLight.Command;
using System.Windows;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using EvriVio.Client.Service;
using System.Timers;

namespace EvriVio.Client.ViewModel.Shopping
{
    public class AuthorzationCategoryViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        private System.Timers.Timer _timer = new System.Timers.Timer();

        public AuthorzationCategoryViewModel()
        {
            // The timer starts whatever state the images are in. If every image is already on
            // disk, the first tick reloads them once and stops it.
            Init();
            _timer.Interval = 5000;
            _timer.Elapsed += Timer_Elapsed;
            _timer.Start();
        }       

        public ObservableCollection<AuthorzationCategory> CategoryList { get; } = new ObservableCollection<AuthorzationCategory>();

        public void Init()
        {
            // The list is rebuilt on the UI thread after the constructor returns, so CategoryList
            // is empty until the posted work runs.
            WaitCallback workThread = a =>
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(
                 new System.Windows.Threading.DispatcherSynchronizationContext(
                     System.Windows.Application.Current.Dispatcher));
                System.Threading.SynchronizationContext.Current.Post(pl =>
                {
                    CategoryList.Clear();
                    // Each rebuild resets every brand's IsChecked to false, so earlier brand
                    // choices are dropped whenever Init runs.
                    FontPlusUser.GetInstance().AuthorzationList.ForEach(auth => {
                        auth.BrandList.ForEach(brand =>
                        {
                            brand.IsChecked = false;
                        });
                        CategoryList.Add(auth);
                    });
                    for (int j = 0; j < CategoryList.Count; j ++)
                    {                         
                            BitmapImage tempImg = new System.Windows.Media.Imaging.BitmapImage();
                            ImageCache.LoadLocalImageSource(CategoryList[j].AuthorzationImageUrl, ref tempImg);
                            CategoryList[j].CoverImage = tempImg;
                        
                    }
                }, null);
            };
            ThreadPool.UnsafeQueueUserWorkItem(workThread, null);
        }

        /// <summary>
        /// Reloads every category image on each tick. The timer stops when all image files exist
        /// locally, so one missing image keeps all of them reloading, or when the page unloads.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                WaitCallback workThread = a =>
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(
                     new System.Windows.Threading.DispatcherSynchronizationContext(
                         System.Windows.Application.Current.Dispatcher));
                    System.Threading.SynchronizationContext.Current.Post(pl =>
                    {
                        try
                        {
                        bool allSucceed = true;
                        for (int j = 0; j < CategoryList.Count; j++)
                        {
                            BitmapImage tempImg = new System.Windows.Media.Imaging.BitmapImage();
                            ImageCache.LoadLocalImageSource(CategoryList[j].AuthorzationImageUrl, ref tempImg);
                            CategoryList[j].CoverImage = tempImg;
                            if (!FontService.IsLocalImageExist(CategoryList[j].AuthorzationImageUrl, false))
                            {
                                allSucceed = false;
                            }
                        }
                        if (allSucceed)
                        {
                            _timer.Stop();
                        }
                        }
                        catch { }

                    }, null);
                };
                ThreadPool.UnsafeQueueUserWorkItem(workThread, null);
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

        public void Resume()
        {
            // Restarting does not look at the images first. If all are present, the next tick
            // reloads them once and stops the timer.
            _timer.Start();
        }

        public void GoNext()
        {
            // Checked brands are counted across all categories: one checked in the first and two
            // in the second gives 3. Only a count of zero blocks navigation, and the order page is
            // requested with a null payload.
            int brandCount = 0;
            foreach (AuthorzationCategory auth in CategoryList) {
                auth.BrandList.ForEach(b => {
                    if (b.IsChecked) { brandCount++; }
                });
            }
            
            if(brandCount == 0)
            {
                TransparentMessageBox.Show("请选择至少一项授权", TransparentMessageBox.TranparentBoxType.Warn);
            }
            else 
            {
                Messenger.Default.Send<object>(null, MessageToken.ShowAuthorzationOrderPage);
            }
            
        }
    }
}
