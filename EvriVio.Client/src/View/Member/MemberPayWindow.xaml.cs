/*
 * Shows a member purchase web page in a modal window and handles the login, statistics and overlay
 * steps around it. ShowMemberPayWindow is the entry point: without a login token it starts a
 * login, otherwise it logs a statistics event in the background and opens this window as a dialog.
 * On load the window gives the page a scripting object built around itself, raises the shared
 * window mask and opens the purchase URL. Messenger messages on ShowWindowMask raise the mask
 * (true) and lower it (false) around the dialog.
 */
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EvriVio.Client.View.Member
{
    public partial class MemberPayWindow 
    {
        public MemberPayWindow()
        {
            InitializeComponent();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
           
            web.ObjectForScripting = new OprateBasic(this);
            Messenger.Default.Send(true, MessageToken.ShowWindowMask);
            web.Navigate(new Uri(FontPlusUser.GetInstance().EvvotecUserBuyUrl));
            // Subscribed after the first Navigate call, so later page loads run the silencing step
            // below.
            web.Navigating += Web_Navigating;

        }
        private void Web_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            SetWebBrowserSilent(sender as WebBrowser, true);
        }

        /// <summary>
        /// Reaches the private COM browser behind the WPF control and sets its Silent property,
        /// which suppresses the browser's dialog boxes such as script error popups; if the field or
        /// its value is absent, nothing changes.
        /// </summary>
        private void SetWebBrowserSilent(WebBrowser webBrowser, bool silent)
        {
            var fiComWebBrowser = typeof(WebBrowser).GetField("_axIWebBrowser2", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (fiComWebBrowser != null)
            {
                object objComWebBrowser = fiComWebBrowser.GetValue(webBrowser);
                if (objComWebBrowser != null)
                {
                    objComWebBrowser.GetType().InvokeMember("Silent", System.Reflection.BindingFlags.SetProperty, null, objComWebBrowser, new object[] { silent });
                }
            }
        }

        public void AgreeMemberAgreement()
        {
            FontPlusUser.GetInstance().HasAgreedMemberAgreement = 1;
        }
        public void MemberPayed()
        {
            FontPlusUser.GetInstance().UserRefresh();
            MemberFontViewModel.ActiveMemberFont();
        }
        /// <summary>
        /// Closes first, then lowers the mask and asks for the member view.
        /// </summary>
        public void GoMemberPage()
        {
            Close();
            Messenger.Default.Send(false, MessageToken.ShowWindowMask);
            Messenger.Default.Send<object>(null, MessageToken.ShowMember);
        }

        /// <summary>
        /// Returns the screen DPI scale relative to 96, e.g. 144 DPI gives 1.5.
        /// </summary>
        public double SetWebSize()
        {
            var graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
            return graphics.DpiX /96f;
        }

        public static void ShowMemberPayWindow(int clickType)
        {
            // An empty or null token means no logged-in user, so a login is started instead of
            // opening the window.
            if (string.IsNullOrEmpty(FontPlusUser.GetInstance().Token))
            {
                // Only 2 and 3 get their own login origins; 1 and 4 to 7 use Tab, and any other
                // value starts no login.
                switch (clickType)
                {
                    case 1:
                        LoginViewModel.UserLoginJust(LoginOrigin.Tab);
                        break;
                    case 2:
                        LoginViewModel.UserLoginJust(LoginOrigin.MemberTips);
                        break;
                    case 3:
                        LoginViewModel.UserLoginJust(LoginOrigin.MemberFont);
                        break;
                    case 4:
                        LoginViewModel.UserLoginJust(LoginOrigin.Tab);
                        break;
                    case 5:
                        LoginViewModel.UserLoginJust(LoginOrigin.Tab);
                        break;
                    case 6:
                        LoginViewModel.UserLoginJust(LoginOrigin.Tab);
                        break;
                    case 7:
                        LoginViewModel.UserLoginJust(LoginOrigin.Tab);
                        break;
                }
            }
            else
            {
                // Serializes as {"typeId":clickType}, e.g. {"typeId":3}.
                string extend_info = JsonConvert.SerializeObject(new { typeId = clickType });
                    // The statistics call runs off the UI thread so the dialog opens without
                    // waiting; failures are only written to the console.
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            FontService.FontStatisticsOfTime(0L, "", extend_info, 5);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.ToString());
                        }
                    });
                var uc = new MemberPayWindow();

                // Blocks until the window closes, and the mask is lowered after that.
                uc.ShowDialog();
                Messenger.Default.Send(false, MessageToken.ShowWindowMask);
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            //关闭WebBrowser，防止声音的延续
            web.Dispose();
            Close();
            Messenger.Default.Send(false, MessageToken.ShowWindowMask);
            Messenger.Default.Send<object>(null, MessageToken.MemberUserDataRefresh);

        }

        private void GoBack_Click(object sender, RoutedEventArgs e)
        {
            // Reloads the purchase start page rather than going back in history.
            web.Navigate(new Uri(FontPlusUser.GetInstance().EvvotecUserBuyUrl));
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so it is checked first.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
