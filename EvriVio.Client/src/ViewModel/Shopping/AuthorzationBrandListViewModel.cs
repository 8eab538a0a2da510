/*
 * Loads brand data for one authorization category. When the user's category list is empty, Init
 * first calls GetCategories. It then queues pool work that posts a lookup to the WPF dispatcher,
 * and that lookup fetches brands only when the matching category has none.
 */
using EvriVio.Client.Entity;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using GalaSoft.MvvmLight;

namespace EvriVio.Client.ViewModel.Shopping
{
    public class AuthorzationBrandListViewModel : ViewModelBase
    {
        public ObservableCollection<AuthorzationBrand> BrandList { get; } = new ObservableCollection<AuthorzationBrand>();


        public int _authID = 0;
        /// <summary>
        /// Stores the ID that the public Init later uses to find the category.
        /// </summary>
        public AuthorzationBrandListViewModel(int authID)
        {
            _authID = authID;
        }

        public void Init()
        {
            if (FontPlusUser.GetInstance().AuthorzationList.Count == 0)
            {
                int count = 0;
                AuthorzationCategory.GetCategories(ref count);
            }
            this.Init(_authID);
        }

        private void Init(int authID)
        {
            WaitCallback wc = delegate(object a)
            {
                // The pool thread has no context of its own, so one bound to the application
                // dispatcher is set first; Post then runs the lookup on the UI thread.
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));

                SynchronizationContext.Current.Post(delegate(object pl)
                {
                    AuthorzationCategory _selectedCategory = FontPlusUser.GetInstance().AuthorzationList.FirstOrDefault(auth => auth.AuthorzationID == authID);
                    // If no category has the ID, or its brands are already loaded, nothing is
                    // fetched.
                    if (_selectedCategory != null)
                    {
                        if (_selectedCategory.BrandList.Count == 0)
                            _selectedCategory.GetBrandData(_selectedCategory.AuthorzationID);
                    }
                }, null);
            };

            ThreadPool.UnsafeQueueUserWorkItem(wc, null);
        }
    }

}
