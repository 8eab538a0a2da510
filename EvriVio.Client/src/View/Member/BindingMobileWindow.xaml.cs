/*
 * Hosts a dialog for binding a mobile number, driven by a LoginViewModel created for the mobile
 * origin. It raises the shared window mask on load and lowers it whenever the window closes or the
 * view model asks it to close. A close request goes through a thread-pool item that posts the
 * DialogResult, the Close and an optional member-activity notice back to the application
 * dispatcher. The three text-box handlers limit input to digits and block the Return and Space
 * keys.
 */
using EvriVio.Client.Entity;
using static EvriVio.Client.Service.MainService;
using EvriVio.Client.UIInteraction;
using EvriVio.FontLogic.Utils;
using EvriVio.Client.ViewModel;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using EvriVio.Client.Controls;


namespace EvriVio.Client.View.Member
{
    /// <summary>
    /// BindingMobileWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BindingMobileWindow : Window
    {
        LoginViewModel vm = null;
        public BindingMobileWindow()
        {
            // The view model is built before the XAML loads, so the DataContext assignment below
            // gives the bindings a ready object; Window_Loaded later sets its button text and
            // calls Init.
            vm = new LoginViewModel(LoginOrigin.Mobile);
            InitializeComponent();
            this.DataContext = vm;
            // Closing by any route, including the title bar, lowers the mask that Window_Loaded
            // raised.
            this.Closed += (s, e) => Messenger.Default.Send<Boolean>(false, MessageToken.ShowWindowMask);
            vm.OnWindowClose += (result, showActivity) =>
            {
                Messenger.Default.Send<Boolean>(false, MessageToken.ShowWindowMask);
                // The close work is queued to the thread pool and then posted to the dispatcher,
                // so DialogResult and Close run asynchronously on the UI thread after the
                // OnWindowClose handler has returned.
                WaitCallback w = (a) =>
                {
                    // A thread-pool thread carries no WPF context, so one wrapping the application
                    // dispatcher is installed before Current is used to post.
                    System.Threading.SynchronizationContext.SetSynchronizationContext(
                    new System.Windows.Threading.DispatcherSynchronizationContext(
                       System.Windows.Application.Current.Dispatcher));
                    System.Threading.SynchronizationContext.Current.Post(
                        (pl) =>
                        {
                            // WPF throws if DialogResult is set on a window that was not opened
                            // with ShowDialog.
                            this.DialogResult = result;
                            this.Close();
                            // The activity notice appears only after this dialog has closed.
                            if (showActivity)
                                MemberAvtivityShow();
                        }, null);
                };
                ThreadPool.UnsafeQueueUserWorkItem(w, null);
            };
           
        }
        /// <summary>
        /// Does nothing when no member activity is running; a NotActive user gets an error saying
        /// the account does not meet the activity requirements, and any other type gets the
        /// mobile-binding result message.
        /// </summary>
        private void MemberAvtivityShow()
        {
            if (MemberFontViewModel.HasMemberActivity())
            {
                if (FontPlusUser.GetInstance().MemberActivityType == (int)UserMessageSchema.MemberActivityType.NotActive)
                {
                    MemberErrorMessageWindow.Show("很抱歉，您的账号不符合活动要求!");
                }
                else
                    MemberMessageWindow.ShowMemberMessage(MemberMessageWindow.MemberActivityResultType.Mobile);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        { 
            // This window becomes the owner that the member pop-ups read from App.ActiveWindow.
            App.ActiveWindow = this;
            vm.RegisterButtonText = "绑定";
            Messenger.Default.Send<Boolean>(true, MessageToken.ShowWindowMask);
            vm.Init();
            // Any failure while setting up the activity banner, such as a malformed bind_tel_url,
            // is swallowed so the window still opens without the image.
            try
            {
                if (MemberFontViewModel.HasMemberActivity())
                {
                   
                    acitvityTitleGd.Visibility = Visibility.Visible;
                    // The banner uses the bind_tel_url of the "old_user" tip; with no such entry
                    // (index -1) the grid is shown but no image source is set.
                    var index = FontPlusUser.GetInstance().MemberActivityTipsList.FindIndex(m => m.name == "old_user");
                    if (index >= 0)
                    {
                        activityTitle.Source = new System.Windows.Media.Imaging.BitmapImage
                          (new System.Uri(FontPlusUser.GetInstance().MemberActivityTipsList[index].bind_tel_url));
                    }
                    
                }
            }
            catch
            {

            }
            }

        /// <summary>
        /// 粘贴事件
        /// </summary>
        private void Textbox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // Only string data is checked against the digit rule; a paste with any other data
            // format is cancelled outright.
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));
                //只接受数字 
                if (!EvriVio.FontLogic.Utils.Validation.IsNumberic(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }
        /// <summary>
        /// 禁止输入非数字  
        /// </summary>
        private void Textbox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled stops the whole composed text from reaching the box when any part of
            // it is not numeric.
            if (!EvriVio.FontLogic.Utils.Validation.IsNumberic(e.Text))
            {
                e.Handled = true;
            }
            else
                e.Handled = false;

        }
        /// <summary>
        /// Return and Space are blocked at key level alongside the digit filter; other keys such as
        /// Backspace and the arrows pass through.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            if (e.Key == Key.Return)
            {
                e.Handled = true;
            }
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }

        }
    }
}
