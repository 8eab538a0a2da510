/*
 * Code-behind for the settings page. It creates its view model before InitializeComponent, sets it
 * as DataContext afterwards, and disposes it when the page unloads.
 */
using EvriVio.Client.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace EvriVio.Client.View
{
    /// <summary>
    /// SettingsPage.xaml 的交互逻辑
    /// </summary>
    public partial class SettingsPage : Page
    {
        SettingsViewModel vm = null;
        public SettingsPage()
        {
            vm = new SettingsViewModel();
            InitializeComponent();
            DataContext = vm;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            vm.Dispose();
        }
    }
}
