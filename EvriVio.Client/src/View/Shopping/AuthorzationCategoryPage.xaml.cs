/*
 * Code-behind for the category page that hands all its work to the view model: loading resumes it,
 * unloading cleans it up, and the forward button calls GoNext. Back sends a FrameGoBack message
 * through the default MVVM Light messenger.
 */
using System.Windows;
using System.Windows.Controls;
using EvriVio.Client.ViewModel.Shopping;

namespace EvriVio.Client.View.Shopping
{
    /// <summary>
    /// AuthorzationCategoryPage.xaml 的交互逻辑
    /// </summary>
    public partial class AuthorzationCategoryPage : Page
    {
        AuthorzationCategoryViewModel vm;
        public AuthorzationCategoryPage()
        {
            InitializeComponent();
            vm = new AuthorzationCategoryViewModel();
            this.DataContext = vm;
            this.Loaded += new RoutedEventHandler(AuthorzationCategoryPage_Loaded);
            this.Unloaded += (s, e) => vm.Cleanup();
        }

        private void AuthorzationCategoryPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Resume runs synchronously on the UI thread during Loaded, unlike Init on the detail
            // and cart pages.
            vm.Resume();
           
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            GoBack();
        }

        private void GoBack()
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<int>(0, UIInteraction.MessageToken.FrameGoBack);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            vm.GoNext();
        }
    }
}
