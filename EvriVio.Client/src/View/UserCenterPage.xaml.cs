/*
 * Hosts the user-center page: it creates a UserCenterViewModel as its DataContext and reloads it
 * through vm.Init in several cases: on login, on a refresh message carrying 1, when the page
 * loads, through RefreshPage, and after mobile binding. Button handlers do one of four things:
 * raise the public Action hooks, send Messenger tokens for the host to act on, open member-payment
 * or helper windows, or open URLs held by the view model or the FontPlusUser singleton. Back
 * navigation depends on the page supplied earlier through GetLast.
 */
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.View.Member;
using EvriVio.Client.View.Shopping;
using EvriVio.Client.ViewModel;
using EvriVio.FontLogic.Utils;
using EvriVio.GeneralTools.StaticMethod;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace EvriVio.Client.View
{
    /// <summary>
    /// UserCenterPage.xaml 的交互逻辑
    /// </summary>
    public partial class UserCenterPage : Page
    {
        #region Attr
        private UserCenterViewModel vm;
        /// <summary>
        /// Previous page recorded by GetLast; GoBack reads its type, so it has to be set before any
        /// back action fires.
        /// </summary>
        private Page _lastPage = null;
        #endregion

        /// <summary>
        /// Navigation hooks assigned by the owner; each click handler invokes its hook only when
        /// one is attached, otherwise the click does nothing.
        /// </summary>
        public Action OnShowMyConcern = null;
        public Action OnShowMyCollect = null;
        public Action OnShowAggregationReleaseList = null;

        public UserCenterPage()
        {
            this.vm = new UserCenterViewModel();
            this.InitializeComponent();
            this.DataContext = this.vm;
            // Any login message reloads the view model; its payload is not read.
            Messenger.Default.Register<object>(this, MessageToken.UserLogin, sender =>
             {
                 vm.Init();
             });
            Messenger.Default.Register<int>(this, MessageToken.UserRefresh, sender =>
             {
                 // Only the value 1 triggers a reload; this page ignores every other refresh code.
                 switch (sender)
                 {
                     case 1:
                         vm.Init();
                         break;
                 }
             });
        }

        #region UI Event
        private void HideBt_Click(object sender, RoutedEventArgs e)
        {
            this.GoBack();
        }
        /// <summary>
        /// Backspace and the mouse's XButton1 both lead to the same GoBack as the hide button.
        /// </summary>
        private void Page_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Back)
            {
                this.GoBack();
            }
        }
        private void Page_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.XButton1 == MouseButtonState.Pressed)
            {
                this.GoBack();
            }
        }

        private void GoBack()
        {
            // The host frame receives a code through FrameGoBack: 4 when the page was reached from
            // ShoppingOrderWaittingPage, 0 otherwise; the receiver decides what each code means.
            if (_lastPage.GetType().Equals(typeof(ShoppingOrderWaittingPage)))
            {
                Messenger.Default.Send(4, MessageToken.FrameGoBack);
            }
            else
            {
                Messenger.Default.Send(0, MessageToken.FrameGoBack);
            }
        }

        #endregion


        public void GetLast(Page page) //得到上一个页面...
        {
            _lastPage = page;
        }
        //用户中心详情界面状态更变方法
        public void RefreshPage()
        {
            vm.Init();
        }

        #region region 页面跳转
        private void MyConcern_Click(object sender, RoutedEventArgs e) //我的关注
        {
            if (OnShowMyConcern != null)
                OnShowMyConcern();
        }
        private void MyCollect_Click(object sender, RoutedEventArgs e) //我的收藏
        {
            if (OnShowMyCollect != null)
                OnShowMyCollect();
        }
        private void ShowMore_Click(object sender, RoutedEventArgs e) //展示更多
        {
            if (OnShowAggregationReleaseList != null)
                OnShowAggregationReleaseList();
        }
        private void VipBt_Click(object sender, RoutedEventArgs e) //超级激活
        {
            Messenger.Default.Send<object>(null, MessageToken.VipExplain);
        }    

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Init runs on a thread-pool task rather than the UI thread, so the Loaded handler
            // returns without waiting for it.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                vm.Init();
            });
        }
        private void CompanyManage_Click(object sender, RoutedEventArgs e) //企业管理
        {
            UserCenterViewModel.OpenBrowser(vm.EnterpriseManageUrl);
        }      

        private void Renew_Click(object sender, RoutedEventArgs e) //会员续费
        {
            MemberPayWindow.ShowMemberPayWindow(4);
        }
        private void MemberPay_Click(object sender, MouseButtonEventArgs e) //购买会员
        {
            MemberPayWindow.ShowMemberPayWindow(1);
        }
        private void Memberauthorization_Click(object sender, RoutedEventArgs e) //打开知加网页：会员授权管理
        {
            // The link is opened only when the singleton holds a non-empty URL; otherwise the
            // click is ignored.
            if (!String.IsNullOrEmpty(FontPlusUser.GetInstance().ZjwAuthManageUrl))
            {
                UserCenterViewModel.OpenBrowser(FontPlusUser.GetInstance().ZjwAuthManageUrl);
            }
        }

        private void Settings_Click(object sender, RoutedEventArgs e) //进入设置界面
        {
            Messenger.Default.Send<object>(null, MessageToken.ShowSettings);
        }
        private void FeedBack_Click(object sender, RoutedEventArgs e) //进入反馈界面
        {
            FeedBackWindow win = new FeedBackWindow();
            win.Owner = App.ActiveWindow;
            win.Show();
        }     
        private void Help_Click(object sender, RoutedEventArgs e) //打开知加网页：帮助
        {
            UserCenterViewModel.OpenBrowser(FontPlusUser.GetInstance().HelpUrl);
        }
        private void NewUserGuid_Click(object sender, RoutedEventArgs e) //打开知加在线活动新手指引
        {
            // Any failure while creating or showing the modal guide is logged and not rethrown;
            // ShowDialog blocks until the guide closes, and the memory cleanup afterwards runs
            // whether or not it failed.
            try
            {
                NewUserGuidWindow window = new NewUserGuidWindow();
                window.Owner = App.ActiveWindow;
                this.Focus();
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "新手引导展示错误", "主页面");
            }
            MemoryGC.ClearMemory();
        }

        #endregion

        #region 绑定手机找回账户

        private void BindingMobile_Click(object sender, RoutedEventArgs e)
        {         
            // When the binding check returns true, the whole view model is reloaded; otherwise
            // only HasMobile is recomputed from whether the cached telephone is non-empty.
            if (LoginViewModel.UserMobileBindingJust() == true)
            {
                this.vm.Init();
            }
            else
            {
                this.vm.HasMobile = string.IsNullOrEmpty(FontPlusUser.GetInstance().Telephone) ? false : true;
            }

            // Regardless of the binding result, a positive MemberJust value asks the host to show
            // the member view.
            if (FontPlusUser.GetInstance().MemberJust() > 0)
            {
                Messenger.Default.Send<object>(null, MessageToken.ShowMember);
            }     
        }
        #endregion

        private void AuthReport_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(FontPlusUser.GetInstance().ZjwAuthUrl))
            {
                UserCenterViewModel.OpenBrowser(FontPlusUser.GetInstance().ZjwAuthUrl);
            }
        }

        private void UserLogo_Click(object sender, RoutedEventArgs e)
        {
            // Chooses by the user type string. member and member_trial open the payment window
            // with 4, as Renew does. evip, advip_master and advip_sub show the VIP explanation,
            // like VipBt. Any other value, including null, opens the payment window with 6.
            switch (vm.UserType)
            {
                case "member":
                case "member_trial":
                    MemberPayWindow.ShowMemberPayWindow(4);
                    break;
                case "evip":
                case "advip_master":
                case "advip_sub":
                    Messenger.Default.Send<object>(null, MessageToken.VipExplain);
                    break;
                default:
                    MemberPayWindow.ShowMemberPayWindow(6);
                    break;
            }
        }
    }
}
