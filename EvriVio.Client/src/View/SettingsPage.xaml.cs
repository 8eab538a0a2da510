/*
 * Code-behind for the settings page. It gives the page a new SettingsViewModel as DataContext,
 * disposes it when the page unloads, and the hide button asks the host frame to navigate back by
 * sending 4 with the FrameGoBack message.
 */
using System.Windows;
using System.Windows.Controls;
using EvriVio.Client.Entity;
using EvriVio.Client.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using EvriVio.Client.UIInteraction;

namespace EvriVio.Client.View
{
    /// <summary>
    /// SettingsPage.xaml 的交互逻辑
    /// </summary>
    public partial class SettingsPage : Page
    {
        SettingsViewModel vm;
        public SettingsPage()
        {
            vm = new SettingsViewModel();
            InitializeComponent();
            this.DataContext = vm;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            vm.Dispose();
        }

        private void HideBt_Click(object sender, RoutedEventArgs e)
        {
            GoBack();
        }

        private void GoBack()
        {
            // The receiver of FrameGoBack decides what the payload 4 means.
            Messenger.Default.Send(4, MessageToken.FrameGoBack);
        }


    }
}
