/*
 * Code-behind for a user center page whose view model is reloaded on a background task each time
 * the page loads, and synchronously through RefreshPage. The back button, the Backspace key and
 * the mouse back button all go through GoBack. GoBack sends a FrameGoBack message whose value
 * depends on the page recorded by GetLast. The host must call GetLast before any back action can
 * happen, because GoBack reads the type of that page. The concern, collect and release-list
 * buttons only invoke actions supplied by the host.
 */
using EvriVio.Client.Service;
using EvriVio.Client.UIInteraction;
using GalaSoft.MvvmLight.Messaging;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvriVio.Client.View
{
    /// <summary>
    /// UserCenterPage.xaml 的交互逻辑
    /// </summary>
    public partial class UserCenterPage : Page
    {
        private ViewModel.UserCenterViewModel vm = new ViewModel.UserCenterViewModel();
        public UserCenterPage()
        {
            InitializeComponent();
            this.DataContext = vm;
        }

        private void HideBt_Click(object sender, RoutedEventArgs e)
        {
            GoBack();
        }

        /// <summary>
        /// PreviewKeyDown fires before child controls see the key, and e.Handled is not set, so the
        /// key still reaches them.
        /// </summary>
        private void Page_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Back) //回退功能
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

        private void GoBack()
        {
            // Returning to ShoppingOrderWaittingPage sends 4 on FrameGoBack, and any other
            // previous page sends 0. The type check is exact, so a subclass of that page also
            // sends 0.
            if (_lastPage.GetType().Equals(typeof(Shopping.ShoppingOrderWaittingPage)))
                Messenger.Default.Send(4, MessageToken.FrameGoBack);
            else
                Messenger.Default.Send(0, MessageToken.FrameGoBack);
        }


        /// <summary>
        /// 记录上一个页面
        /// </summary>
        private Page _lastPage = null;

        public void GetLast(Page page)
        {
            _lastPage = page;
        }

        /// <summary>
        /// Unlike Page_Loaded, this runs vm.Init on the caller's thread and returns only when it
        /// finishes.
        /// </summary>
        public void RefreshPage()
        {
            vm.Init();
        }

        private void MyConcern_Click(object sender, RoutedEventArgs e)
        {
            if (OnShowMyConcern != null)
                OnShowMyConcern();
        }

        private void MyCollect_Click(object sender, RoutedEventArgs e)
        {
            if (OnShowMyCollect != null)
                OnShowMyCollect();
        }

        private void ShowMore_Click(object sender, RoutedEventArgs e)
        {
            if (OnShowAggregationReleaseList != null)
                OnShowAggregationReleaseList();
        }

        private void VipBt_Click(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send<object>(null, MessageToken.VipExplain);
        }

        /// <summary>
        /// Set by the host; a click with no action assigned does nothing.
        /// </summary>
        public System.Action OnShowMyConcern = null;
        public System.Action OnShowMyCollect = null;
        public System.Action OnShowAggregationReleaseList = null;

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                vm.Init();
            });
        }
    }
}
