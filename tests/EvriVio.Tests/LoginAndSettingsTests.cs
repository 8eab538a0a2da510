using EvriVio.Client.ViewModel;
using EvriVio.FontLogic.Info;
using Xunit;

namespace EvriVio.Tests
{
    /// <summary>
    /// The settings page's view model as its CheckBoxes drive it. The login window's view model
    /// can't be loaded under Mono (its QR image field is a WPF BitmapImage), so sign-in is tested
    /// through LoginService in ClientServiceTests only.
    /// </summary>
    public class LoginAndSettingsTests
    {
        [Fact]
        public void AGbkSettingTickedOnTheSettingsPageIsSavedAndReadBackByTheNextPage()
        {
            var vm = new SettingsViewModel();
            bool gbk = vm.IsGBK;
            try
            {
                // The CheckBox sets IsChecked (two-way to IsGBK) before it runs its Command.
                vm.IsGBK = !gbk;
                vm.GbkCheck.Execute(null);
                Assert.Equal(!gbk, new SettingsViewModel().IsGBK);
                Assert.Equal(gbk ? "0" : "1", new Config().FontScope);
            }
            finally
            {
                // LocalDB's searches read the same setting.
                vm.IsGBK = gbk;
                vm.GbkCheck.Execute(null);
            }
        }
    }
}
