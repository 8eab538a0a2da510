using EvriVio.Client.ViewModel.Shopping;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using System.Windows.Controls;
using EvriVio.Client.Controls;
using System.Windows.Media.Effects;
using EvriVio.Client.UIInteraction;
namespace EvriVio.Client.View.Shopping
{
    /// <summary>
    /// AuthorzationCategoryPage.xaml 的交互逻辑
    /// </summary>
    public partial class AuthorzationCategoryPage : Page
    {
        private AuthorzationCategoryViewModel vm;
        public AuthorzationCategoryPage()
        {
            InitializeComponent();
            vm = new AuthorzationCategoryViewModel();
            this.DataContext = vm;
            this.Loaded += new RoutedEventHandler(AuthorzationCategoryPage_Loaded);
            this.Unloaded += (s, e) => vm.Cleanup();
        }

        /// <summary>
        /// The category data is set up by the view model's constructor or bindings. Here only the
        /// cover reload resumes after the page was away.
        /// </summary>
        private void AuthorzationCategoryPage_Loaded(object sender, RoutedEventArgs e)
        {
            vm.Resume();
           
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            GoBack();
        }

        private void GoBack()
        {
            Messenger.Default.Send<int>(0, MessageToken.FrameGoBack);
        }

        /// <summary>
        /// Moving to the next step is left to the view model, which decides where GoNext leads.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            vm.GoNext();
        }
    }
}
