/*
 * Hosts the client's main shell window: a navigation frame with a sidebar of radio buttons, a tray
 * icon, and a window that docks to screen edges and slides out of view. The constructor subscribes
 * to MvvmLight messages that drive navigation, refresh, fly-in animations, width changes and
 * shutdown. Frame1_Navigated then brings the sidebar, width mode and back/close buttons in line
 * with the new page and tells the other sections' pages to reset. A Win32 hook receives
 * WM_COPYDATA requests from other processes, end-of-drag notices that trigger docking, and
 * mouse-leave notices that start the slide-away animation. ScreenBoundary holds the screen extents
 * and docking flags that all positioning code shares, and geometry saved in ClientShutDown is
 * restored by GetRelativeMiddle on the next start.
 */
using EvriVio.Client.Controls;
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.View.Aggregation;
using EvriVio.Client.ViewModel;
using EvriVio.FontLogic.Info;
using EvriVio.FontLogic.Intraction;
using EvriVio.FontLogic.Utils;
using EvriVio.GeneralTools.StaticMethod;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace EvriVio.Client.View
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// View model created in the constructor and set as DataContext; many handlers below only
        /// forward to it.
        /// </summary>
        private EvriVio.Client.ViewModel.MainViewModel vm = null;
        /// <summary>
        /// WM_SYSCOMMAND is ignored when received in WndProc, but this window also sends it to
        /// itself from the drag and resize handlers.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x0112;
        /// <summary>
        /// Set once in OnSourceInitialized; ResizeWindow uses its Handle, so resizing relies on the
        /// hook setup having already run.
        /// </summary>
        private HwndSource _HwndSource;
        /// <summary>
        /// WM_COPYDATA carries requests from other processes; ProcessMessageFromOther decodes them.
        /// </summary>
        private const int WM_COPYDATA = 0x004A;
        /// <summary>
        /// Arrives when a system move or size loop ends; WndProc uses it to clear the drag flag and
        /// dock the window.
        /// </summary>
        private const int WM_EXITSIZEMOVE = 0x0232;
        private const int WM_ENTERSIZEMOVE = 0x0231;
        /// <summary>
        /// Blocking Win32 SendMessage, used to hand drags and edge resizes over to the system.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        public MainWindow()
        {
            InitializeComponent();
            vm = new EvriVio.Client.ViewModel.MainViewModel();
            // The view model raises OnWindowClose from its close command. If LoadNotifyIcon failed
            // and left _notifyIcon null there is no tray to hide into, so closing goes through the
            // exit confirmation; otherwise the window is only hidden.
            vm.OnWindowClose += () =>
            {
                if (_notifyIcon == null)
                {
                    ClientShutDown(this, new EventArgs());
                }
                else
                {
                    HideToNotify();
                }
            };
            // Mask on/off message. Hiding the mask makes this window the active one again, which
            // MouseLeaving requires before it auto-hides; vm.ShowMask also blocks auto-hide while
            // the mask is up.
            Messenger.Default.Register<bool>(this, MessageToken.ShowWindowMask, (isShown) => 
            {
                if (!isShown) 
                    App.ActiveWindow = this;

                vm.ShowMask = isShown;
                FontPlusUser.GetInstance().IsShowWindowMask = isShown;
            });

            //触发 “跳转框架内部（左滑页面）”
            Messenger.Default.Register<int>(this, MessageToken.FrameGoBack, (sender) =>
            {
                // Integer codes: 0 steps back if the journal allows, 1 reloads the current page, 4
                // returns to the cloud font home and drops the newest back entry; any other value
                // is ignored.
                switch (sender)
                {
                    //单纯回退
                    case 0:
                        if (frame.CanGoBack) frame.GoBack();
                        break;
                    //页面刷新
                    case 1:
                        frame.Refresh();
                        break;
                    //回到主页，类似于退出登录
                    case 4:
                        vm.ShowCloudFontPage();
                        // RemoveBackEntry drops the newest journal entry, so Back cannot return to
                        // the page that was just left.
                        if (frame.CanGoBack) frame.RemoveBackEntry();
                        break;
                }
            });
            //登陆完成后，刷新界面
            Messenger.Default.Register<object>(this, MessageToken.UserLogin, (sender) =>
            {
                // After login the current page is reloaded and sidebar visibility recomputed from
                // the user's new VIP type.
                frame.Refresh();
                SetRadioPageState();
            });
            //用户状态变更，刷新界面
            Messenger.Default.Register<int>(this, MessageToken.UserRefresh, (sender) =>
            {
                // Only code 1 is acted on; any other value is ignored.
                switch (sender)
                {
                    case 1:
                        //字库刷新
                        frame.Refresh();
                        SetRadioPageState();
                        break;
                }
            });
            //退出登录后，界面主动回退到主界面
            Messenger.Default.Register<object>(this, MessageToken.UserLogout, (sender) =>
            {
                // Logout returns to the home page and resets sidebar visibility for the logged-out
                // user.
                vm.ShowCloudFontPage();
                SetRadioPageState();
                // Removing the back entry may throw at this point; the error is swallowed so the
                // rest of the logout handling still runs.
                try
                {
                    if (frame.CanGoBack) frame.RemoveBackEntry();
                }
                catch { }
                // The follow-up only runs when the window is active, not in a hidden start per
                // App.OnHideWindow(), and not slid off a screen edge.
                if (IsActive && !App.OnHideWindow() && !_currentScreenBoundary.IsHide)
                {
                    //同一登录人
                    WaitCallback fun = (a) =>
                    {
                        System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                        System.Threading.SynchronizationContext.Current.Post((pl) =>
                        {
                            MainViewModel.UserLoginJust();
                        }, null);
                    };
                    System.Threading.ThreadPool.QueueUserWorkItem(fun, null);
                }
            });
            //我关注的
            Messenger.Default.Register<object>(this, MessageToken.AggregationDetailType, (sender) =>
            {
                // The payload is compared by its ToString(); only "Concern" is handled, and it
                // selects the follow-list radio.
                switch (sender.ToString())
                {
                    case "Concern":
                        myconcernRadio.IsChecked = true;
                        break;
                }
            });
            Messenger.Default.Register<int>(this, MessageToken.HideWindow, (sender) =>
            {
                // 1 minimizes, -1 does nothing, and 0 or any other value brings the window back
                // with the slide animation.
                switch (sender)
                {
                    case 1:
                        //隐藏
                        this.WindowState = WindowState.Minimized;
                        break;
                    case 0:
                        //显示
                        ShowWindow(true);
                        break;
                    case -1:
                        //退出
                        break;
                    default:
                        ShowWindow(true);
                        break;
                }
            });

            // Login is modal and owned by this window, so the handler blocks until the dialog
            // closes.
            vm.OnLogin += () => 
            {
                LoginWindow win = new LoginWindow(LoginOrigin.Default);
                win.Owner = this;
                win.ShowDialog();
            };

            // Navigating keeps logged-out users out of login-only pages; Navigated updates the
            // shell around whichever page is now shown.
            frame.Navigating += Frame_Navigating;
            frame.Navigated += Frame1_Navigated;
            this.DataContext = vm;
            //浏览器里添加购物车
            Messenger.Default.Register<Point>(this, MessageToken.AddToShoppingCart, (sender) =>
            {
                AddToShoppingCart(sender);
            });
            //购物车字体数变化（加入后或购物车刷新、删除后）
            Messenger.Default.Register<int>(this, MessageToken.AddToShoppingCart, (sender) =>
            {
                // BeginInvoke because the message may come from a non-UI thread; the caption is
                // rebuilt from the current cart list count, not from the int payload.
                Dispatcher.BeginInvoke(new Action(() => shoppintCartBt.Content = "购物车(" + FontPlusUser.GetInstance().ShoppingFontList.Count + ")"));
            });
            //浏览器使用字体
            Messenger.Default.Register<Point>(this, MessageToken.FontUsed, (sender) =>
            {
                // Deferred to the UI thread with the thread-pool/dispatcher-post pattern; the
                // Point is where the fly-in animation starts.
                WaitCallback fun = (a) =>
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    System.Threading.SynchronizationContext.Current.Post((pl) =>
                    {
                        AddToRecentlyFont(sender);
                    }, null);
                };
                System.Threading.ThreadPool.UnsafeQueueUserWorkItem(fun, null);
            });
            //显示VIP说明界面
            Messenger.Default.Register<object>(this, MessageToken.VipExplain, (sender) =>
            {
                ShowVipExplainWindow();
            });
            //在反转列表时，因为刷新了布局，窗口大小需要手动变更
            Messenger.Default.Register<int>(this, MessageToken.ShowResizeRectangle, (sender) =>
            {
                // 0 locks the width to MinWidth and hides the right handle, 1 restores the last
                // dragged width.
                ShowResizeRectangle(sender);
            });
            //关闭客户端
            Messenger.Default.Register<int>(this, MessageToken.CloseWindow, (sender) =>
            {
                // The int selects the exit path in ClientShutDown(int): 1 launches the updater,
                // anything else just exits. No confirmation is shown on this path.
                ClientShutDown(sender);
            });
            //设置窗口承接位置
            Messenger.Default.Register<WindowLocaltion>(this, MessageToken.SetWindowLocation, (sender)=> 
            {
                WindowLocaltion local = sender as WindowLocaltion;
                // Only moves the window leftward, and only when it would overrun the right edge of
                // the screen under the cursor.
                SetWindowAlignment(local);
            });
        }
        /// <summary>
        /// An HwndSource exists only once the native window is created, so the hook is added here
        /// and not in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            _HwndSource = PresentationSource.FromVisual(this) as HwndSource;
            //增加 WinProc 信息挂钩
            if (_HwndSource != null)
            {
                _HwndSource.AddHook(WndProc);
            }
        }
        /// <summary>
        /// Hook for raw window messages. handled is never set, so every message also continues to
        /// WPF's normal processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_SYSCOMMAND:
                    break;
                case WM_COPYDATA:
                    // lParam must be read now: a COPYDATASTRUCT is only valid while the sender's
                    // SendMessage is in progress, which is why marshaling happens before the task
                    // starts.
                    ProcessMessageFromOther(lParam);
                    break;
                case WM_ENTERSIZEMOVE:
                    break;
                case WM_EXITSIZEMOVE:
                    // End of a system move or size loop: clear the drag flag and snap to any edge
                    // the window now touches.
                    _currentScreenBoundary.IsDragging = false;
                    WindowsDocking();
                    break;
                case 0x02A3://WM_MOUSELEAVE
                    //获取字加在任务栏中的有效显示位置信息
                    bool isVisibale = true;
                    // Visibility is checked so a hidden window never starts the slide-away; if the
                    // query throws, the window is treated as visible.
                    try
                    {
                        if (_HwndSource != null)
                            isVisibale = FontInteraction.IsWindowVisible(_HwndSource.Handle);
                    }
                    catch { }
                    if (isVisibale)
                        MouseLeaving();
                    break;
                case 0x001D://WM_FONTCHANGE
                   // Broadcast a system font change to every subscriber, with a null payload.
                   Messenger.Default.Send<object>(null, MessageToken.SystemFontChanged);
                    break;
            }
            return hwnd;
        }
        /// <summary>
        /// 识别消息
        /// </summary>
        /// <param name="lParam"></param>
        private void ProcessMessageFromOther(IntPtr lParam)
        {
            // The try covers marshaling lParam; the work inside the started task runs later on a
            // pool thread, outside this handler.
            try
            {
                FontReplacer.CopyDataStruct cds = (FontReplacer.CopyDataStruct)Marshal.PtrToStructure(lParam, typeof(FontReplacer.CopyDataStruct));
                Task.Factory.StartNew(() =>
                {
                    // Only strings starting with the fixed marker are handled; the marker is
                    // removed and the remainder parsed as JSON into CopyDataMessageClass. Other
                    // strings are ignored.
                    if (cds.lpData.StartsWith("@@Founder@@"))
                    {
                        FontReplacer.CopyDataMessageClass copyData = JsonConvert.DeserializeObject<FontReplacer.CopyDataMessageClass>(cds.lpData.Replace("@@Founder@@", ""));
                        switch (copyData.CopyDataMessageType)
                        {
                            //安装字体
                            case FontReplacer.CopyDataMessageType.FontInstall:
                                // Forwarded as a string message, so the install runs wherever
                                // FontInstall is subscribed.
                                Messenger.Default.Send<string>(copyData.Message, MessageToken.FontInstall);
                                break;
                            //执行浏览器js
                            case FontReplacer.CopyDataMessageType.ExecuteJsFromOuter:
                                // Moved to the UI thread because it shows the window and calls
                                // into the view model's browser bridge.
                                WaitCallback fun = (a) =>
                                {
                                    System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                                    System.Threading.SynchronizationContext.Current.Post((pl) =>
                                    {
                                        ShowWindow(true);
                                        vm.CommunicationByWebBrowser(copyData.Message);
                                    }, null);
                                };
                                System.Threading.ThreadPool.UnsafeQueueUserWorkItem(fun, null);
                                break;
                            //唤起窗口
                            case FontReplacer.CopyDataMessageType.ShowWindow:
                                // Visibility is a dependency property and this code runs on a pool
                                // thread, so it is read through Dispatcher.Invoke; the window is
                                // only shown when not already visible.
                                if ((Visibility)Dispatcher.Invoke(new Func<Visibility>(() => Visibility)) != Visibility.Visible)
                                    ShowWindow();
                                break;
                            //字库上传完成
                            case FontReplacer.CopyDataMessageType.FontUploadOver:
                                // Called directly on the pool thread, without switching to the
                                // dispatcher.
                                vm.UploadFontOver();
                                break;
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "消息队列识别失败", "主程序", ErrorLevel.Normal, "", "");
            }
        }
        /// <summary>
        /// 修改窗口大小拉伸RECT的方向锁定
        /// </summary>
        /// <param name="type"></param>
        private void ShowResizeRectangle(int type)
        {
            // Type 0 hides the right resize handle and shrinks the window to MinWidth. Type 1
            // shows the handle and reapplies _dragResizeWidth, which starts at 360 and then holds
            // the width after each resize drag. Other values change nothing.
            switch (type)
            {
                //右侧方向锁定拉伸
                case 0:
                    resizeRight.Visibility = Visibility.Hidden;
                    //调整为字体库的大小（原最小宽度）
                    this.Width = this.MinWidth;
                    break;
                case 1:
                    resizeRight.Visibility = Visibility.Visible;
                    //调整为字体库的大小
                    this.Width = _dragResizeWidth;
                    break;
            }
        }
        /// <summary>
        /// 页面内部跳转
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Frame_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Logged-out users cannot enter the user center or the follow page; the navigation is
            // cancelled before the page is shown.
            if (!vm.IsUserLogin)
            {
                Type type = e.Content.GetType();
                if (type == typeof(UserCenterPage) || type == typeof(ConcernAggregationPage))
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Each branch checks the matching sidebar radio, picks the width mode and, on a background
        /// task, sends *Default messages so other sections reset. The message for the section being
        /// entered is left out, and MyFontDefault carries the new page as payload while the others
        /// carry this window.
        /// </summary>
        private void Frame1_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            if (e.Content == null) return;
            // The sidebar column is restored to 56 on every navigation; only the user center and
            // settings branches collapse it to 0.
            column1.Width = new GridLength(56);
            if (e.Content.GetType().Equals(typeof(CloudFontPage)))
            {
                // For the cloud font home the view model's flag is set instead of checking a radio
                // here; the width becomes free (mode 1).
                vm.IsCloudFontChecked = true;
                ShowResizeRectangle(1);
                Task.Factory.StartNew(() =>
                {
                    Messenger.Default.Send<object>(this, MessageToken.EnterpriseFontDefault);
                    Messenger.Default.Send<object>(e.Content, MessageToken.MyFontDefault);
                    Messenger.Default.Send<object>(this, MessageToken.MemberFontDefault);
                });
            }
            else if (e.Content.GetType().Equals(typeof(EvriVio.Client.View.Aggregation.AggregationRecommendationPage)))
            {
                // Recommendation page: locked width, and all three other sections plus cloud fonts
                // are told to reset.
                recommendRadio.IsChecked = true;
                ShowResizeRectangle(0);
                Task.Factory.StartNew(() =>
                {
                    Messenger.Default.Send<object>(this, MessageToken.CloudFontDefault);
                    Messenger.Default.Send<object>(e.Content, MessageToken.MyFontDefault);
                    Messenger.Default.Send<object>(this, MessageToken.EnterpriseFontDefault);
                    Messenger.Default.Send<object>(this, MessageToken.MemberFontDefault);
                });
            }
            else if (e.Content.GetType().Equals(typeof(EvriVio.Client.View.FontTag.MyFontPage)))
            {
                // My Fonts is the one section that does not send MyFontDefault, since it is the
                // page being entered.
                myFontRadio.IsChecked = true;
                ShowResizeRectangle(1);
                Task.Factory.StartNew(() =>
                {
                    Messenger.Default.Send<object>(this, MessageToken.CloudFontDefault);
                    Messenger.Default.Send<object>(this, MessageToken.EnterpriseFontDefault);
                    Messenger.Default.Send<object>(this, MessageToken.MemberFontDefault);
                });
            }
            else if (e.Content.GetType().Equals(typeof(EvriVio.Client.View.FontCompletion.FontCompletionPage)))
            {
                fontCompletionRadio.IsChecked = true;
                ShowResizeRectangle(0);
                Task.Factory.StartNew(() =>
                {
                    Messenger.Default.Send<object>(this, MessageToken.CloudFontDefault);
                    Messenger.Default.Send<object>(e.Content, MessageToken.MyFontDefault);
                    Messenger.Default.Send<object>(this, MessageToken.EnterpriseFontDefault);
                    Messenger.Default.Send<object>(this, MessageToken.MemberFontDefault);
                });
            }
            else if (e.Content.GetType().Equals(typeof(EvriVio.Client.View.OCR.OCRImageImportPage)) ||
                 e.Content.GetType().Equals(typeof(EvriVio.Client.View.OCR.OCRResultPage)))
            {
                // Both OCR pages share one radio; this branch does not send MemberFontDefault.
                fontOCRRadio.IsChecked = true;
                ShowResizeRectangle(0);
                Task.Factory.StartNew(() =>
                {
                    Messenger.Default.Send<object>(this, MessageToken.CloudFontDefault);
                    Messenger.Default.Send<object>(e.Content, MessageToken.MyFontDefault);
                    Messenger.Default.Send<object>(this, MessageToken.EnterpriseFontDefault);
                });
            }
            else if (e.Content.GetType().Equals(typeof(ConcernAggregationPage)))
            {
                // The follow page is reached only when logged in, because Frame_Navigating cancels
                // it otherwise.
                myconcernRadio.IsChecked = true;
                ShowResizeRectangle(0);
                Task.Factory.StartNew(() =>
                {
                    Messenger.Default.Send<object>(this, MessageToken.CloudFontDefault);
                    Messenger.Default.Send<object>(e.Content, MessageToken.MyFontDefault);
                    Messenger.Default.Send<object>(this, MessageToken.EnterpriseFontDefault);
                    Messenger.Default.Send<object>(this, MessageToken.MemberFontDefault);
                });
            }
            else if (e.Content.GetType().Equals(typeof(FontAggregationPage)))
            {
                // No radio is checked for the aggregation detail page; only the width mode and
                // resets apply.
                ShowResizeRectangle(1);
                Task.Factory.StartNew(() =>
                {
                    Messenger.Default.Send<object>(this, MessageToken.CloudFontDefault);
                    Messenger.Default.Send<object>(e.Content, MessageToken.MyFontDefault);
                    Messenger.Default.Send<object>(this, MessageToken.EnterpriseFontDefault);
                    Messenger.Default.Send<object>(this, MessageToken.MemberFontDefault);
                });
            }
            else if (e.Content.GetType().Equals(typeof(UserCenterPage)))
            {
                // User center hides the sidebar column, unchecks the cart toggle, and sends no
                // reset messages.
                shoppintCartBt.IsChecked = false;
                column1.Width = new GridLength(0);
                ShowResizeRectangle(0);
            }
            else if (e.Content.GetType().Equals(typeof(EvriVio.Client.View.Shopping.ShoppingCartPage)) ||
                e.Content.GetType().Equals(typeof(EvriVio.Client.View.Shopping.AuthorzationBrandDetailPage)) ||
                e.Content.GetType().Equals(typeof(EvriVio.Client.View.Shopping.AuthorzationCategoryPage)) ||
                e.Content.GetType().Equals(typeof(EvriVio.Client.View.Shopping.ShoppingOrderWaittingPage)) ||
                e.Content.GetType().Equals(typeof(EvriVio.Client.View.Shopping.AuthorzationOrderPage)))
            {
                // All order and authorization pages count as the shopping section, so the cart
                // toggle stays checked; ShoppingCard_Click tests the same type list.
                shoppintCartBt.IsChecked = true;
                ShowResizeRectangle(0);
                Task.Factory.StartNew(() =>
                {
                    Messenger.Default.Send<object>(this, MessageToken.CloudFontDefault);
                    Messenger.Default.Send<object>(e.Content, MessageToken.MyFontDefault);
                    Messenger.Default.Send<object>(this, MessageToken.EnterpriseFontDefault);
                    Messenger.Default.Send<object>(this, MessageToken.MemberFontDefault);
                });
            }
            else if (e.Content.GetType().Equals(typeof(FontSearchPage)))
            {
                // Search sends no reset messages, so other sections keep their state while
                // searching.
                ShowResizeRectangle(1);
                searchRadio.IsChecked = true;
            }
            else if (e.Content.GetType().Equals(typeof(FontInfoPage)))
            {
                // Font detail sets a fixed 500 width directly instead of calling
                // ShowResizeRectangle, so neither MinWidth nor _dragResizeWidth is applied.
                resizeRight.Visibility = Visibility.Hidden;
                this.Width = 500;
            }
            else if (e.Content.GetType().Equals(typeof(SettingsPage)))
            {
                // Settings hides the sidebar column like the user center, but still resets every
                // section.
                column1.Width = new GridLength(0);
                ShowResizeRectangle(0);
                Task.Factory.StartNew(() =>
                {
                    Messenger.Default.Send<object>(this, MessageToken.CloudFontDefault);
                    Messenger.Default.Send<object>(e.Content, MessageToken.MyFontDefault);
                    Messenger.Default.Send<object>(this, MessageToken.EnterpriseFontDefault);
                    Messenger.Default.Send<object>(this, MessageToken.MemberFontDefault);
                });
                settingsRadio.IsChecked = true;
            }
            else if (e.Content.GetType().Equals(typeof(EnterpriseFontPage)))
            {
                // Enterprise and member pages reset only the cloud and my-font sections.
                ShowResizeRectangle(1);
                Task.Factory.StartNew(() =>
                {
                    Messenger.Default.Send<object>(this, MessageToken.CloudFontDefault);
                    Messenger.Default.Send<object>(e.Content, MessageToken.MyFontDefault);
                });
                enterpriseRadio.IsChecked = true;
            }
            else if (e.Content.GetType().Equals(typeof(MemberFontPage)))
            {
                ShowResizeRectangle(1);
                Task.Factory.StartNew(() =>
                {
                    Messenger.Default.Send<object>(this, MessageToken.CloudFontDefault);
                    Messenger.Default.Send<object>(e.Content, MessageToken.MyFontDefault);
                });
                memberRadio.IsChecked = true;
            }
            else
            {
                // Any other page gets the locked width and all four resets.
                ShowResizeRectangle(0);
                Task.Factory.StartNew(() =>
                {
                    Messenger.Default.Send<object>(this, MessageToken.CloudFontDefault);
                    Messenger.Default.Send<object>(e.Content, MessageToken.MyFontDefault);
                    Messenger.Default.Send<object>(this, MessageToken.EnterpriseFontDefault);
                    Messenger.Default.Send<object>(this, MessageToken.MemberFontDefault);
                });
            }
            //去重相同页面重刷新
            if (vm.CurrentPage != e.Content)
            {
                // The cast assumes every navigated content is a Page.
                vm.CurrentPage = (Page)e.Content;
            }
            // If deciding between back and close throws, the window falls back to showing the
            // close button.
            try
            {
                BackButtonJust();
            }
            catch (Exception ex)
            {
                closeBt.Visibility = Visibility.Visible;
                backBt.Visibility = Visibility.Hidden;
            }
        }
        //全部字体
        private void CloudFont_Click(object sender, RoutedEventArgs e)
        {
            // Each sidebar handler reports its own fixed code to MainService.SidebarClick before
            // asking the view model to navigate.
            MainService.SidebarClick(3);
            vm.ShowCloudFontPage();
            if (frame.CanGoBack) frame.RemoveBackEntry();//状态回到主页
        }
        //会员字体
        private void MemberFont_Click(object sender, RoutedEventArgs e)
        {
            MainService.SidebarClick(4);
            vm.ShowMemberFontPage();
        }
        //我的字体
        private void MyFont_Click(object sender, RoutedEventArgs e)
        {
            MainService.SidebarClick(5);
            vm.ShowMyFontPage();
        }
        //字库推荐
        private void RecommandPage_Click(object sender, RoutedEventArgs e)
        {
            MainService.SidebarClick(8);
            vm.ShowRecommandPage();
            // Marked handled so the click does not travel further up the tree; the other sidebar
            // handlers leave it unhandled.
            e.Handled = true;
        }
        //文字补全
        private void FontCompletionRadioButton_Click(object sender, RoutedEventArgs e)
        {
            MainService.SidebarClick(7);
            vm.ShowFontCompletionPage();
        }
        //文字识图
        private void FontOCRRadioButton_Click(object sender, RoutedEventArgs e)
        {
            MainService.SidebarClick(6);
            vm.ShowOCRImageImportPage();
        }
        //我的关注
        private void MyConcern_Click(object sender, RoutedEventArgs e)
        {
            MainService.SidebarClick(9);
            vm.ShowMyConcernPage();
        }
        /// <summary>
        /// 界面初始化后，设置左侧菜单样式
        /// </summary>
        private void SetRadioPageState()
        {
            // Sidebar visibility by VipType: "evip" shows the enterprise entry and the two "advip"
            // types hide it. Everyone else also has it hidden, with VersionHandle 2 additionally
            // hiding the shop button, while any other VersionHandle shows the cart button and its
            // fly-in marker.
            if (FontPlusUser.GetInstance().VipType == "evip")
            {
                enterpriseRadio.Visibility = Visibility.Visible;
            }
            else if (FontPlusUser.GetInstance().VipType == "advip_master" ||
                   FontPlusUser.GetInstance().VipType == "advip_sub")
            {
                enterpriseRadio.Visibility = Visibility.Hidden;
            }
            else
            {
                //隐藏版本，广告，购物车
                if (FontPlusUser.GetInstance().VersionHandle == 2)
                {
                    enterpriseRadio.Visibility = Visibility.Hidden;
                    shopBt.Visibility = Visibility.Hidden;
                }
                else
                {
                    enterpriseRadio.Visibility = Visibility.Hidden;
                    shoppintCartBt.Visibility = Visibility.Visible;
                    cartAdd.Visibility = Visibility.Visible;
                }
            }
        }
        //企业字库
        private void EnterpriseFontPage_Click(object sender, RoutedEventArgs e)
        {
            MainService.SidebarClick(11);
            vm.ShowEnterprisePage();
        }
        private void ShoppingCard_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled during the switch so a second click is ignored, then
            // re-enabled on both paths.
            shoppintCartBt.IsEnabled = false;
            // Acts as a toggle: from any shopping page it returns home and drops the back entry,
            // from anywhere else it opens the cart.
            if (frame.Content.GetType().Equals(typeof(EvriVio.Client.View.Shopping.ShoppingCartPage)) ||
                frame.Content.GetType().Equals(typeof(EvriVio.Client.View.Shopping.AuthorzationBrandDetailPage)) ||
                frame.Content.GetType().Equals(typeof(EvriVio.Client.View.Shopping.AuthorzationCategoryPage)) ||
                frame.Content.GetType().Equals(typeof(EvriVio.Client.View.Shopping.ShoppingOrderWaittingPage)) ||
                frame.Content.GetType().Equals(typeof(EvriVio.Client.View.Shopping.AuthorzationOrderPage)))
            {
                vm.ShowCloudFontPage();
                if (frame.CanGoBack) frame.RemoveBackEntry();//状态回到主页
                shoppintCartBt.IsEnabled = true;
            }
            else
            {
                vm.ShowShoppingCart();
                shoppintCartBt.IsEnabled = true;
            }
        }

        private void Search_Click(object sender, RoutedEventArgs e)
        {
            // Search is opened by message, with an empty LastPage when started from the sidebar.
            SearchPageInfo info = new SearchPageInfo() { LastPage = "" };
            Messenger.Default.Send<SearchPageInfo>(info, MessageToken.ShowFontSearch);
        }
        /// <summary>
        /// Gate for sidebar buttons: when logged out, MainViewModel.UserLoginJust() is consulted
        /// and the press is swallowed unless it returns true, so the button's Click never fires.
        /// </summary>
        private void RadioButtonPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (vm.IsUserLogin)
                e.Handled = false;
            else
            {
                if (MainViewModel.UserLoginJust()) e.Handled = false;
                else e.Handled = true;
            }
        }
        /// <summary>
        /// Runs one second after a Back click. If the frame still shows the same FontSearchPage
        /// instance that was current then, it steps back again and schedules another check,
        /// repeating until the page changes, the history runs out, or the page is of another type.
        /// </summary>
        private void PageBackJust(object last)
        {
            Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.Sleep(1000);
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (frame.Content == last && frame.CanGoBack && vm != null && frame.Content.GetType().Equals(typeof(FontSearchPage)))
                    {
                        frame.UpdateLayout();
                        frame.GoBack();
                        PageBackJust(last);
                    }
                }));
            });
        }
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            if (frame.CanGoBack)
            {
                // The current page is remembered so PageBackJust can tell whether stepping back
                // actually left it. Dispatcher.Invoke from the UI thread runs the delegate at
                // once.
                var last = frame.Content;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    frame.UpdateLayout();
                    frame.GoBack();
                }));
                PageBackJust(last);
            }
        }
        private void Window_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Mouse release ends any drag flag set in Window_MouseMove.
            _currentScreenBoundary.IsDragging = false;
        }
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            // While the left button is held the drag is handed to the system; IsDragging is set
            // first and is cleared again by mouse-up, WM_EXITSIZEMOVE or MouseLeaving.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                _currentScreenBoundary.IsDragging = true;
                SendMessage(new WindowInteropHelper(this).Handle, WM_SYSCOMMAND, (IntPtr)0xF012, IntPtr.Zero);
            }
        }
        private void Min_Click(object sender, RoutedEventArgs e)
        {
            //隐藏
            this.WindowState = WindowState.Minimized;
            // Minimizing also tells the view model the window is idle and runs its upload check.
            vm.SetWindowIdle();
            vm.UploadServiceJust();
        }

        private void SetMouseClip()
        {

        }

        /// <summary>
        /// Shared by all docking, hiding and placement code; its extents change only when
        /// GetScreenRect is called.
        /// </summary>
        private ScreenBoundary _currentScreenBoundary = new ScreenBoundary();//当前屏幕区域参数
        /// <summary>
        /// Width restored by ShowResizeRectangle(1); starts at 360 and is overwritten after every
        /// resize drag in ResizeWindow.
        /// </summary>
        private double _dragResizeWidth = 360;

        //获取边界信息
        private ScreenBoundary.ScreenBoundaryType BoundaryJudgment()
        {
            // Refreshes extents, then tests edges in the order Top, Left, Right with 5 units of
            // slack; the first match wins. Example: Top 3 with RealTop 0 gives 3 - 5 = -2 <= 0, so
            // Top, even if the window also touches the left edge. With RealRight 1920 and
            // ActualWidth 360, Right needs Left >= 1565.
            _currentScreenBoundary.GetScreenRect();
            if ((Top - 5) <= _currentScreenBoundary.RealTop)
            {
                return ScreenBoundary.ScreenBoundaryType.Top;
            }
            else if ((Left - 5) <= _currentScreenBoundary.RealLeft)
                return ScreenBoundary.ScreenBoundaryType.Left;
            else if (((Left - 5) >= (_currentScreenBoundary.RealRight - ActualWidth)))
                return ScreenBoundary.ScreenBoundaryType.Right;
            else return ScreenBoundary.ScreenBoundaryType.None;
        }
        /// <summary>
        /// 窗口显示
        /// </summary>
        /// <param name="needFalsh"></param>
        private void ShowWindow(ScreenBoundary.ScreenBoundaryType boundaryType, bool needFalsh)
        {
            // Pulls a docked window back so it overhangs its edge by 10 units: Top to RealTop -
            // 10, Left to RealLeft - 10, Right to RealRight - ActualWidth + 10 (1920 - 360 + 10 =
            // 1570). Skipped entirely while a slide is running. With needFalsh it animates from
            // the current position, otherwise it jumps.
            if (_currentScreenBoundary.IsFalshGoing) return;
            switch (boundaryType)
            {
                case ScreenBoundary.ScreenBoundaryType.Top:
                    if (needFalsh)
                        WindowLeavingWithFlash(this.Top, _currentScreenBoundary.RealTop - 10);
                    else
                        Top = _currentScreenBoundary.RealTop - 10;
                    break;
                case ScreenBoundary.ScreenBoundaryType.Left:
                    if (needFalsh)
                        WindowLeavingWithFlash(this.Left, _currentScreenBoundary.RealLeft - 10);
                    else
                        Left = _currentScreenBoundary.RealLeft - 10;
                    break;
                case ScreenBoundary.ScreenBoundaryType.Right:
                    if (needFalsh)
                        WindowLeavingWithFlash(this.Left, _currentScreenBoundary.RealRight - this.ActualWidth + 10);
                    else
                        Left = _currentScreenBoundary.RealRight - this.ActualWidth + 10;
                    break;
            }
            // Clearing IsHide and restoring the taskbar entry happen for every boundary type, None
            // included, so this also serves as the plain show step.
            _currentScreenBoundary.IsHide = false;
            this.ShowInTaskbar = true;
            mainGd.Focus();
            this.Focus();
        }
        /// <summary>
        /// 鼠标拖拽屏幕边缘时，窗口依附界面
        /// </summary>
        private void WindowsDocking()
        {
            // The chosen edge is stored in BoundaryType, which the later hide and show code
            // reuses.
            _currentScreenBoundary.BoundaryType = BoundaryJudgment();
            switch (_currentScreenBoundary.BoundaryType)
            {
                case ScreenBoundary.ScreenBoundaryType.Top:
                    //置顶
                    this.Top = _currentScreenBoundary.RealTop - 10;
                    //管控左右，在上设置后，如果窗口大小没超过屏幕宽度，左右不能自由移动
                    if ((Left - 5) <= _currentScreenBoundary.RealLeft)
                    {
                        // Top docking also snaps horizontally: near the left edge it goes to
                        // RealLeft - 10, and when Left - 5 reaches RealWidth - ActualWidth it goes
                        // to RealRight - ActualWidth + 10.
                        Left = _currentScreenBoundary.RealLeft - 10;
                    }
                    else if ((Left - 5) >= (_currentScreenBoundary.RealWidth - ActualWidth))
                    {
                        Left = _currentScreenBoundary.RealRight - this.ActualWidth + 10;
                    }
                    break;
                case ScreenBoundary.ScreenBoundaryType.Left:
                    // Side docking only changes Left; Top stays where the drag left it.
                    this.Left = _currentScreenBoundary.RealLeft - 10;
                    break;
                case ScreenBoundary.ScreenBoundaryType.Right:
                    this.Left = _currentScreenBoundary.RealRight - this.ActualWidth + 10;
                    break;
            }
        }
        /// <summary>
        /// 鼠标离开窗口后。根据边界不同，采取不同的隐藏方式
        /// </summary>
        private void MouseLeaving()
        {
            //屏幕边缘主动影藏
            _currentScreenBoundary.IsDragging = false;
            // Auto-hide is skipped when docking is off in user settings, a popup is open, the mask
            // is up, the window holds focus, another window is the active one, or a slide is
            // already running.
            if (!FontPlusUser.GetInstance().WindowsDocking) return;
            if (FontPlusUser.GetInstance().HasPopOpenning) return;
            if (vm.ShowMask) return;
            if (this.IsFocused) return;//窗口本身高亮
            if (!ReferenceEquals(App.ActiveWindow, this)) return;//不是本身的
            if (_currentScreenBoundary.IsFalshGoing) return;//在移动

            // Each hide slides from the docked position to one that leaves ScreenEdgeDistance + 10
            // units on screen. With RealTop 0, ActualHeight 710 and a distance of 1, Top goes from
            // -10 to 10 + 1 - 710 = -699, so 11 units stay visible. Left with width 360 goes from
            // -10 to -349; Right with RealRight 1920 goes from 1570 to 1909.
            _currentScreenBoundary.BoundaryType = BoundaryJudgment();
            switch (_currentScreenBoundary.BoundaryType)
            {
                case ScreenBoundary.ScreenBoundaryType.Top:
                    WindowLeavingWithFlash(_currentScreenBoundary.RealTop - 10, (_currentScreenBoundary.RealTop + 10 + (_currentScreenBoundary.ScreenEdgeDistance - this.ActualHeight)));
                    // IsHide and the taskbar change are set at once, before the slide ends;
                    // Window_MouseEnter reads IsHide to slide the window back in.
                    _currentScreenBoundary.IsHide = true;
                    this.ShowInTaskbar = false;
                    break;
                case ScreenBoundary.ScreenBoundaryType.Left:
                    WindowLeavingWithFlash(_currentScreenBoundary.RealLeft - 10, (_currentScreenBoundary.RealLeft + _currentScreenBoundary.ScreenEdgeDistance + 10 - this.ActualWidth));
                    _currentScreenBoundary.IsHide = true;
                    this.ShowInTaskbar = false;
                    break;
                case ScreenBoundary.ScreenBoundaryType.Right:
                    WindowLeavingWithFlash(_currentScreenBoundary.RealRight - this.ActualWidth + 10, (_currentScreenBoundary.RealRight - (10 + _currentScreenBoundary.ScreenEdgeDistance)));
                    _currentScreenBoundary.IsHide = true;
                    this.ShowInTaskbar = false;
                    break;
                default:
                    // No edge: nothing slides and the window counts as shown.
                    _currentScreenBoundary.IsHide = false;
                    break;
            }
        }
        #region 窗口自动收起动画
        /// <summary>
        /// Animates Left for side edges or Top for the top edge over 300 ms, decelerating
        /// throughout. IsFalshGoing stays true until Completed, so ShowWindow and MouseLeaving
        /// ignore new requests mid-slide. The axis comes from BoundaryType, not from the caller, so
        /// callers must set it first.
        /// </summary>
        private void WindowLeavingWithFlash(double start, double end)
        {
            try
            {
                _currentScreenBoundary.IsFalshGoing = true;
                var top = new DoubleAnimation();
                top.From = start;
                top.To = end;
                top.Duration = new Duration(TimeSpan.FromMilliseconds(300));
                top.AutoReverse = false;
                top.DecelerationRatio = 1;
                // On completion the animations on both properties are removed and the in-progress
                // flag cleared.
                top.Completed += (object sender, EventArgs e) =>
                {
                    this.BeginAnimation(Window.TopProperty, null);
                    this.BeginAnimation(Window.LeftProperty, null);
                    _currentScreenBoundary.IsFalshGoing = false;
                };

                switch (_currentScreenBoundary.BoundaryType)
                {
                    case ScreenBoundary.ScreenBoundaryType.Right:
                    case ScreenBoundary.ScreenBoundaryType.Left:
                        //如果相反，这个值为未设置，收起将不会触发
                        this.BeginAnimation(Window.LeftProperty, top);
                        break;
                    case ScreenBoundary.ScreenBoundaryType.Top:
                        this.BeginAnimation(Window.TopProperty, top);
                        break;
                    default:
                        // None has no axis to animate; throwing routes to the catch, which undoes
                        // the slide.
                        throw new Exception("异常数据");
                }

            }
            catch (Exception ex)
            {
                // Recovery: drop both animations, clear the flag, snap back without animation,
                // then log.
                this.BeginAnimation(Window.TopProperty, null);
                this.BeginAnimation(Window.LeftProperty, null);
                _currentScreenBoundary.IsFalshGoing = false;
                ShowWindow(_currentScreenBoundary.BoundaryType, false);
                LoggerHelper.WriteError(ex.ToString(), "窗口收起错误", "主程序", ErrorLevel.Tragedy);
            }
        }
        #endregion

        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
        }
        //鼠标回到窗口区域
        private void Window_MouseEnter(object sender, MouseEventArgs e)
        {
            // Mouse re-entry slides a hidden window back in; a window that is not hidden is left
            // alone.
            if (_currentScreenBoundary.IsHide)
            {
                ShowWindow(_currentScreenBoundary.BoundaryType, true);
            }
        }
        /// <summary>
        /// Values are added to 0xF000 in ResizeWindow to build the system command, so they must not
        /// be renumbered; the names must match the XAML handle names after their "resize" prefix.
        /// </summary>
        public enum ResizeDirection
        {
            Left = 1,
            Right = 2,
            Top = 3,
            TopLeft = 4,
            TopRight = 5,
            Bottom = 6,
            BottomLeft = 7,
            BottomRight = 8,
        }
        private void ResizePressed(object sender, MouseEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            // The handle's Name minus "resize" is parsed, e.g. resizeRight gives Right (2); a name
            // that matches no enum member makes Enum.Parse throw.
            var direction = (ResizeDirection)Enum.Parse(typeof(ResizeDirection), element.Name.Replace("resize", ""));
            if (e.LeftButton == MouseButtonState.Pressed)
                ResizeWindow(direction);
        }
        private void ResizeWindow(ResizeDirection direction)
        {
            //小边界造成的跳动
            if (ActualWidth < MinWidth) return;
            if (ActualHeight < MinHeight) return;
            // The view model's screen display is turned off before the resize starts.
            vm.IsShowScreen = false;
            // SendMessage is synchronous, so the lines after it run once the system has handled
            // the command; Right sends 0xF000 + 2.
            SendMessage(_HwndSource.Handle, WM_SYSCOMMAND, (IntPtr)(0xF000 + (int)direction), IntPtr.Zero);
            // Refits the follow-list popup to the new height and records the new width for
            // ShowResizeRectangle(1).
            InitMyAggregationListHeight();
            _dragResizeWidth = ActualWidth;//记录目前的拖动大小
        }

        private void keywordText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing goes through the view model, whose OnWindowClose handler set in the
            // constructor chooses between hiding and exiting.
            vm.WindowClose();
        }
        /// <summary>
        /// 后退关闭按钮控制
        /// </summary>
        private void BackButtonJust()
        {
            // Top-level sidebar pages show the close button and every other page shows back. A
            // null frame content throws here, which Frame1_Navigated catches.
            if (frame.Content.GetType().Equals(typeof(EvriVio.Client.View.CloudFontPage)) ||
                frame.Content.GetType().Equals(typeof(EvriVio.Client.View.MemberFontPage)) ||
                frame.Content.GetType().Equals(typeof(EvriVio.Client.View.FontTag.MyFontPage)) ||
                frame.Content.GetType().Equals(typeof(EvriVio.Client.View.FontCompletion.FontCompletionPage)) ||
                frame.Content.GetType().Equals(typeof(EvriVio.Client.View.OCR.OCRImageImportPage)) ||
                frame.Content.GetType().Equals(typeof(EnterpriseFontPage)) ||
                frame.Content.GetType().Equals(typeof(ConcernAggregationPage)) ||
                frame.Content.GetType().Equals(typeof(EvriVio.Client.View.Aggregation.AggregationRecommendationPage)))
            {
                closeBt.Visibility = Visibility.Visible;
                backBt.Visibility = Visibility.Hidden;
            }
            else
            {
                closeBt.Visibility = Visibility.Hidden;
                backBt.Visibility = Visibility.Visible;
            }
        }


        /// <summary>
        /// Created eagerly; LoadNotifyIcon sets it to null on failure, and that null is what other
        /// code reads as no tray available.
        /// </summary>
        private System.Windows.Forms.NotifyIcon _notifyIcon = new System.Windows.Forms.NotifyIcon();
        //通知栏菜单
        private System.Windows.Forms.ToolStripMenuItem _closeClient = new System.Windows.Forms.ToolStripMenuItem()
        {
            Text = "退出字加"
        };
        /// <summary>
        /// Right-click menu of the tray icon, filled in LoadNotifyIcon with the exit item.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip _contextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts hidden; Init or ShowWindow makes it visible once its position is worked out.
            this.Visibility = Visibility.Hidden;
            LoadNotifyIcon();
            //仅配置了url的时候有服务存在
            if (string.IsNullOrEmpty(FontPlusUser.GetInstance().QuestionnaireUrl))
            {
                QuestionnaireBt.Visibility = Visibility.Hidden;
                questionnaireClicked.Visibility = Visibility.Hidden;
                // With no URL the stored clicked flag is cleared, so a URL configured later shows
                // the unread marker again.
                if (!string.IsNullOrEmpty(Config.GetInstance().HasClickQuestionnaire))
                    Config.GetInstance().HasClickQuestionnaire = "";
            }
            else
            {
                QuestionnaireBt.Visibility = Visibility.Visible;
                // With a URL the marker stays hidden only if the flag is "1", which
                // QuestionnaireBt_Click writes.
                if (Config.GetInstance().HasClickQuestionnaire == "1")
                {
                    questionnaireClicked.Visibility = Visibility.Hidden;
                }
                else
                    questionnaireClicked.Visibility = Visibility.Visible;
            }

            // vm.Init is deferred through a task, the thread pool and a dispatcher post, so it
            // runs on the UI thread only after Loaded handling finishes.
            Task.Factory.StartNew(() =>
            {
                WaitCallback fun = (a) =>
                {

                    System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    System.Threading.SynchronizationContext.Current.Post((pl) =>
                    {
                        vm.Init();
                    }, null);
                };
                System.Threading.ThreadPool.UnsafeQueueUserWorkItem(fun, null);
            });
        }
        /// <summary>
        /// Registers this as App's active and main window, then either hides to the tray for a
        /// hidden start or restores position, shows and sets sidebar state. The background task
        /// runs view model setup off the UI thread and skips member activity for hidden starts.
        /// </summary>
        public void Init()
        {
            App.ActiveWindow = this;
            App.MainWindow = this;
            if (App.OnHideWindow())
            {
                HideToNotify();
            }
            else
            {
                GetRelativeMiddle();
                if (Visibility != Visibility.Visible)
                    this.Visibility = Visibility.Visible;
                SetRadioPageState();
            }
            Task.Factory.StartNew(() =>
            {
                vm.InitAfterWindowLoaded();
                MemoryGC.ClearMemory();
                if (!App.OnHideWindow()) vm.MemberActivityInit(true);
                vm.UserInit(false);
            });
            // Set last, so the taskbar entry is enabled whichever branch ran above.
            ShowInTaskbar = true;
        }
        private void SetDefaultRelativeMiddle()
        {
            // Used when no saved geometry exists. Screens at least 910 tall center vertically,
            // e.g. RealHeight 1080 and ActualHeight 710 give Top 185; shorter screens get a 360 x
            // 710 window at Top 0. Widths from 1140 put Left at RealRight - 500, from 940 at
            // RealRight - 400, and narrower screens keep Left unchanged.
            if (_currentScreenBoundary.RealHeight >= 910)
            {
                Top = (_currentScreenBoundary.RealHeight - this.ActualHeight) / 2;
            }
            else
            {
                this.Width = 360;
                this.Height = 710;
                this.Top = 0;
            }
            if (_currentScreenBoundary.RealWidth >= 1140)
            {
                Left = _currentScreenBoundary.RealRight - 500;
            }
            else if (_currentScreenBoundary.RealWidth >= 940)
            {
                Left = _currentScreenBoundary.RealRight - 400;
            }
        }
        private void GetRelativeMiddle()
        {
            try
            {
                // Extents come first, since every rule below compares against them.
                _currentScreenBoundary.GetScreenRect();
                //加载上次config
                if (SettingsConfig.GetInstance().Width != 0)
                {
                    Top = SettingsConfig.GetInstance().Top;
                    // A nonzero saved Width means ClientShutDown saved geometry earlier. A saved
                    // height taller than the screen is dropped: screens under 800 tall get 710 at
                    // Top 0, others center the current ActualHeight.
                    if (SettingsConfig.GetInstance().Height > _currentScreenBoundary.RealHeight)
                    {
                        if (_currentScreenBoundary.RealHeight < 800)
                        {
                            this.Height = 710;
                            Top = 0;
                        }
                        else
                        {
                            Top = (_currentScreenBoundary.RealHeight - this.ActualHeight) / 2;
                        }
                    }
                    else
                    {
                        this.Height = SettingsConfig.GetInstance().Height;
                    }
                    //异常情况，分辨率变更复原回去
                    if (_currentScreenBoundary.RealRight < SettingsConfig.GetInstance().Left - this.ActualWidth ||
                        SettingsConfig.GetInstance().Left < _currentScreenBoundary.RealLeft - 10)
                    {
                        // The saved Left is rejected when it lies more than ActualWidth past
                        // RealRight or more than 10 left of RealLeft. Example: RealRight 1920,
                        // width 360 and saved Left 2300 give 1920 < 1940, so Left becomes 1920 -
                        // 570 = 1350 on a screen at least 1140 wide; screens under 940 keep the
                        // current Left.
                        if (_currentScreenBoundary.RealWidth >= 1140)
                        {
                            Left = _currentScreenBoundary.RealRight - 570;
                        }
                        else if (_currentScreenBoundary.RealWidth >= 940)
                        {
                            Left = _currentScreenBoundary.RealRight - 470;
                        }
                    }
                    else
                    {
                        Left = SettingsConfig.GetInstance().Left;
                    }
                }
                else
                {
                    SetDefaultRelativeMiddle();
                }
                // The popup cap depends on window height, so it is recomputed after the height may
                // have changed.
                InitMyAggregationListHeight();
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "获取屏幕DPI比例错误", "主页面", ErrorLevel.Tragedy);
            }
        }
        private void InitMyAggregationListHeight()
        {
            // The first PopupEx found depth-first under the follow radio is capped at window
            // height minus 330, e.g. 710 gives 380.
            var myAggregationListBox = FindVisualChild<PopupEx>(myconcernRadio);
            // ActualHeight代表窗体本身的真实高度，无视高分屏的显示问题
            myAggregationListBox.MaxHeight = this.ActualHeight - 330;
        }
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
        }
        //feedbackBt_Click意见反馈按钮
        private void FeedBackBt_Click(object sender, RoutedEventArgs e)
        {
            FeedBackWindow feedbackW = new FeedBackWindow();
            // Non-modal and owned by whichever window is active, not necessarily this one.
            feedbackW.Owner = App.ActiveWindow;
            feedbackW.Show();
        }

        private void QuestionnaireBt_Click(object sender, RoutedEventArgs e)
        {
            QuestionnaireWindow win = new QuestionnaireWindow();
            win.Owner = App.ActiveWindow;
            win.Show();
            // Persisting "1" keeps the unread marker hidden on later starts, as read in
            // Window_Loaded.
            Config.GetInstance().HasClickQuestionnaire = "1";
            questionnaireClicked.Visibility = Visibility.Hidden;
        }
        private void NewUserGuide_Click(object sender, RoutedEventArgs e)
        {
            ShowNewGuideWindow();
        }
        private void Help_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help address from the user data through the user center view model.
            ViewModel.UserCenterViewModel.OpenBrowser(FontPlusUser.GetInstance().HelpUrl);
        }

        //显示新手指引界面
        private void ShowNewGuideWindow()
        {
            try
            {
                // Modal; errors are only logged, and memory cleanup runs either way.
                NewUserGuidWindow win = new NewUserGuidWindow();
                win.Owner = App.ActiveWindow;
                this.Focus();
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "新手引导展示错误", "主页面", ErrorLevel.Tragedy);
            }
            MemoryGC.ClearMemory();
        }
        //vip图标点击跳转
        private void ShowVipExplainWindow()
        {
            // Non-modal and owned by the active window; reached from the VIP button and the
            // VipExplain message.
            VipExplainWindow win = new VipExplainWindow();
            win.Owner = App.ActiveWindow;
            this.Focus();
            win.Show();
        }
        private void VipButton_Click(object sender, RoutedEventArgs e)
        {
            ShowVipExplainWindow();
        }
        private void MemberActivity_Click(object sender, RoutedEventArgs e)
        {
            vm.MemberActivityInit(true);
        }
        /// <summary>
        /// 添加购物车动画
        /// </summary>
        private void AddToShoppingCart(System.Windows.Point start)
        {
            // Flies the cart marker toward the cart button. The path is relative to the button: it
            // starts at start minus end and ends at (0,0), so the TranslateTransform runs from
            // that offset to zero. Example: start (200,300) becomes (200,290); with the button at
            // (40,600) the figure starts at (160,-310) and the arc is 160 by 310.
            cartAdd.Opacity = 1;
            //矫正坐标
            start.Y -= 10;
            var end = shoppintCartBt.TranslatePoint(new System.Windows.Point(), this);
            cartAdd.RenderTransformOrigin = new Point(0.5, 0.5);//设置变换中心
            //计算路线
            var pe = new PathGeometry();
            var arc = new ArcSegment();
            arc.Point = new System.Windows.Point(0, 0);
            arc.Size = new System.Windows.Size(Math.Abs(start.X - end.X), Math.Abs(end.Y - start.Y));
            var bezier = new BezierSegment();
            bezier.Point1 = new System.Windows.Point(start.X - end.X, start.Y - end.Y);
            bezier.Point2 = new System.Windows.Point(0, start.Y - end.Y);
            bezier.Point3 = new System.Windows.Point(0, 0);
            var pf = new PathFigure();
            pf.StartPoint = new System.Windows.Point(start.X - end.X, start.Y - end.Y);
            pf.Segments.Add(arc);
            pe.Figures.Add(pf);
            //几何transform
            var transGroup = new TransformGroup();
            var translationTransform = new TranslateTransform();
            var scaleTransform = new ScaleTransform();
            transGroup.Children.Add(translationTransform);
            transGroup.Children.Add(scaleTransform);
            cartAdd.RenderTransform = transGroup;
            // A fresh name scope each time lets the same names be registered again on the next
            // add, since RegisterName throws on a duplicate within one scope.
            NameScope.SetNameScope(this, new NameScope());
            this.RegisterName("translate", translationTransform);
            this.RegisterName("scale", scaleTransform);
            //添加剧本
            var animaX = new DoubleAnimationUsingPath();
            animaX.PathGeometry = pe;//设置运行路径
            animaX.Source = PathAnimationSource.X;//设置监控坐标
            animaX.Duration = new Duration(TimeSpan.FromSeconds(0.7d));
            var animaY = new DoubleAnimationUsingPath();
            animaY.PathGeometry = pe;//设置运行路径
            animaY.Source = PathAnimationSource.Y;//设置监控坐标
            animaY.Duration = animaX.Duration;
            // Scale halves over the 0.7 s flight while opacity fades over 1.2 s, so the marker
            // vanishes a little after arriving.
            var animaScaleX = new DoubleAnimation()     //缩放 X
            {
                From = 1,
                To = 0.5,
                Duration = animaX.Duration,
            };
            var animaScaleY = new DoubleAnimation()     //缩放 Y
            {
                From = 1,
                To = 0.5,
                Duration = animaX.Duration,
            };
            var animaOpacity = new DoubleAnimation()     //透明 Y
            {
                From = 1,
                To = 0.0d,
                Duration = new Duration(TimeSpan.FromSeconds(1.2d)),
            };
            //添加到布局管理
            this.RegisterName("cart", cartAdd);
            var sb = new Storyboard();
            sb.AutoReverse = false;
            sb.Children.Add(animaX);
            sb.Children.Add(animaY);
            sb.Children.Add(animaScaleX);
            sb.Children.Add(animaScaleY);
            sb.Children.Add(animaOpacity);
            Storyboard.SetTargetName(animaX, "translate");
            Storyboard.SetTargetName(animaY, "translate");
            Storyboard.SetTargetName(animaScaleX, "scale");
            Storyboard.SetTargetName(animaScaleY, "scale");
            Storyboard.SetTargetName(animaOpacity, "cart");
            Storyboard.SetTargetProperty(animaX, new PropertyPath(TranslateTransform.XProperty));
            Storyboard.SetTargetProperty(animaY, new PropertyPath(TranslateTransform.YProperty));
            Storyboard.SetTargetProperty(animaOpacity, new PropertyPath(Control.OpacityProperty));
            Storyboard.SetTargetProperty(animaScaleX, new PropertyPath(ScaleTransform.ScaleXProperty));
            Storyboard.SetTargetProperty(animaScaleY, new PropertyPath(ScaleTransform.ScaleYProperty));
            cartAdd.BeginStoryboard(sb);
        }
        private void AddToRecentlyFont(System.Windows.Point start)
        {
            // Same flight pattern toward the My Fonts radio, with its own registered names.
            // Nothing is shown when My Fonts is already selected.
            if (myFontRadio.IsChecked == true) return;//在我的字体无需显示
            if (myFontRadio.IsChecked == true) return;//在我的字体无需显示
            try
            {
                // Made visible here and collapsed again by Story_Completed, or at once if building
                // the animation throws.
                recentAdd.Opacity = 1;
                recentAdd.Visibility = Visibility.Visible;
                //矫正坐标
                start.Y -= 10;
                var end = myFontRadio.TranslatePoint(new System.Windows.Point(), this);
                recentAdd.RenderTransformOrigin = new Point(0.5, 0.5);//设置变换中心
                                                                      //计算路线
                var pe = new PathGeometry();
                var arc = new ArcSegment();
                arc.Point = new System.Windows.Point(0, 0);
                arc.Size = new System.Windows.Size(Math.Abs(start.X - end.X), Math.Abs(end.Y - start.Y));
                var bezier = new BezierSegment();
                bezier.Point1 = new System.Windows.Point(start.X - end.X, start.Y - end.Y);
                bezier.Point2 = new System.Windows.Point(0, start.Y - end.Y);
                bezier.Point3 = new System.Windows.Point(0, 0);
                var pf = new PathFigure();
                pf.StartPoint = new System.Windows.Point(start.X - end.X, start.Y - end.Y);
                pf.Segments.Add(arc);
                pe.Figures.Add(pf);
                //几何transform
                var transGroup = new TransformGroup();
                var translationTransform = new TranslateTransform();
                var scaleTransform = new ScaleTransform();
                transGroup.Children.Add(translationTransform);
                transGroup.Children.Add(scaleTransform);
                recentAdd.RenderTransform = transGroup;
                // Each call gets a new scope, so registering these names again does not throw.
                NameScope.SetNameScope(this, new NameScope());
                this.RegisterName("translate_recently", translationTransform);
                this.RegisterName("scale_recently", scaleTransform);
                //添加剧本
                var animaX = new DoubleAnimationUsingPath();
                animaX.PathGeometry = pe;//设置运行路径
                animaX.Source = PathAnimationSource.X;//设置监控坐标
                animaX.Duration = new Duration(TimeSpan.FromSeconds(0.7d));
                var animaY = new DoubleAnimationUsingPath();
                animaY.PathGeometry = pe;//设置运行路径
                animaY.Source = PathAnimationSource.Y;//设置监控坐标
                animaY.Duration = animaX.Duration;
                var animaScaleX = new DoubleAnimation()     //缩放 X
                {
                    From = 1,
                    To = 0.5,
                    Duration = animaX.Duration,
                };
                var animaScaleY = new DoubleAnimation()     //缩放 Y
                {
                    From = 1,
                    To = 0.5,
                    Duration = animaX.Duration,
                };
                var animaOpacity = new DoubleAnimation()     //透明 Y
                {
                    From = 1,
                    To = 0.0d,
                    Duration = new Duration(TimeSpan.FromSeconds(1.2d)),
                };
                //添加到布局管理
                this.RegisterName("recently", recentAdd);
                var sb = new Storyboard();
                sb.AutoReverse = false;
                sb.Children.Add(animaX);
                sb.Children.Add(animaY);
                sb.Children.Add(animaScaleX);
                sb.Children.Add(animaScaleY);
                sb.Children.Add(animaOpacity);
                Storyboard.SetTargetName(animaX, "translate_recently");
                Storyboard.SetTargetName(animaY, "translate_recently");
                Storyboard.SetTargetName(animaScaleX, "scale_recently");
                Storyboard.SetTargetName(animaScaleY, "scale_recently");
                Storyboard.SetTargetName(animaOpacity, "recently");
                Storyboard.SetTargetProperty(animaX, new PropertyPath(TranslateTransform.XProperty));
                Storyboard.SetTargetProperty(animaY, new PropertyPath(TranslateTransform.YProperty));
                Storyboard.SetTargetProperty(animaOpacity, new PropertyPath(Control.OpacityProperty));
                Storyboard.SetTargetProperty(animaScaleX, new PropertyPath(ScaleTransform.ScaleXProperty));
                Storyboard.SetTargetProperty(animaScaleY, new PropertyPath(ScaleTransform.ScaleYProperty));
                // Completion collapses the marker so it no longer takes part in layout.
                sb.Completed += new EventHandler(Story_Completed);
                recentAdd.BeginStoryboard(sb);
            }
            catch
            {
                recentAdd.Visibility = Visibility.Collapsed;
            }
        }
        private void Story_Completed(object sender, EventArgs e)
        {
            recentAdd.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Re-entry guard for the exit prompt, e.g. a second click on the tray exit item while the
        /// dialog is open.
        /// </summary>
        private bool _isNotifyClick = false;
        private void ClientShutDown(object sender, EventArgs e)
        {
            try
            {
                if (_isNotifyClick) return;
                _isNotifyClick = true;
                // The window is brought back first so the prompt has a visible owner.
                ShowWindow(false);
                string tips = "退出字加后可能会出现字体丢失问题哦~";
                // A positive pending-upload count switches the warning text.
                if (CloudSynchronizationConfig.GetInstance().HasUploadFlow > 0)
                {
                    tips = "退出字加会影响您正在上传的本地字体";
                }
                var result = Controls.SelfMessageBox.Show(tips, Controls.SelfMessageBox.MessageBoxType.ReverseYesOrNo, "继续使用", "仍要退出", this);
                // A true result leads to ClientShutDown(0); anything else leaves the client
                // running and resets the guard.
                if (result == true)
                {
                    _isNotifyClick = false;
                    ClientShutDown(0);
                }
            }
            catch
            {
                // If prompting fails the exit still goes ahead; if even that throws, the WinForms
                // loop and the process are ended directly.
                try
                {
                    _isNotifyClick = false;
                    ClientShutDown(0);
                }
                catch
                {
                    System.Windows.Forms.Application.Exit();
                    System.Environment.Exit(0);
                }

            }
            _isNotifyClick = false;
        }

        private void ClientShutDown(int type)
        {
            try
            {
                // Exit sequence: mark App closed, sign out and deactivate fonts before the tray
                // icon is removed.
                App.IsOpen = false;
                vm.SignOut();
                ViewModel.DataUpdateViewModel.UnActiveAllFont();
                if (_notifyIcon != null)
                {
                    _notifyIcon.Visible = false;
                    _notifyIcon.Dispose();
                }
                //记录窗口大小
                try
                {
                    // Geometry saved here is what GetRelativeMiddle restores on the next start; a
                    // failed save is ignored.
                    SettingsConfig.GetInstance().Left = Left;
                    SettingsConfig.GetInstance().Top = Top;
                    SettingsConfig.GetInstance().Width = ActualWidth;
                    SettingsConfig.GetInstance().Height = ActualHeight;
                    SettingsConfig.GetInstance().Save();
                }
                catch { }
                //自动更新
                if (type == 1)
                {
                    this.Close();
                    // Type 1 starts the updater through a hidden cmd.exe that first runs a ping
                    // with its output discarded and then launches the updater from the base
                    // directory, with the desktop as current directory.
                    ProcessStartInfo startInfo = new ProcessStartInfo("cmd.exe", "/C " +
                        "ping 1.1.1.1 -n 1 -w 1000" + " > Nul & " +
                        "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvriVio.Update.exe") + "\"");
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    startInfo.CreateNoWindow = true;
                    Directory.SetCurrentDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
                    Process.Start(startInfo);
                }
                else
                {
                    this.Close();
                    System.Windows.Forms.Application.Exit();
                }
                // Both branches end the process here.
                Environment.Exit(0);
            }
            catch (Exception e)
            {
                // If anything fails, the window is closed and the WinForms loop ended, without
                // forcing process exit.
                Console.WriteLine(e.ToString());
                Close();
                System.Windows.Forms.Application.Exit();
            }
        }

        /// <summary>
        /// 托盘图标加载
        /// </summary>
        private void LoadNotifyIcon()
        {
            try
            {
                // The tray icon reuses the executable's own icon; any failure is logged and
                // _notifyIcon set to null.
                _notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvriVio.Client.exe"));
                _notifyIcon.Text = "字加";
                _notifyIcon.Visible = true;
                _notifyIcon.MouseClick += (object sender, System.Windows.Forms.MouseEventArgs e) =>
                {
                    // Right click opens the exit menu; any other button brings the window back
                    // with the slide.
                    if (e.Button == System.Windows.Forms.MouseButtons.Right)
                    {
                        _notifyIcon.ContextMenuStrip.Show();
                    }
                    else
                    {
                        ShowWindow(true);
                    }
                };
                // The exit item uses the confirming ClientShutDown overload.
                _closeClient.Click += ClientShutDown;
                //右键菜单
                _contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                _closeClient
            });
                _notifyIcon.ContextMenuStrip = _contextMenuStrip;
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "通知栏图标显示异常", "主程序", ErrorLevel.Tragedy, "", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvriVio.Client.exe"));
                _notifyIcon = null;
            }
        }
        /// <summary>
        /// 激活窗口并移动到相应地方
        /// </summary>
        private void ShowWindow(bool needFalsh)
        {
            // Passes the current process to App.HandleRunningInstance, schedules the deferred show
            // when hidden, and pulls the window back from any edge it is docked to.
            var current = Process.GetCurrentProcess();
            App.HandleRunningInstance(current);
            if (Visibility != Visibility.Visible)
                ShowWindow();
            ShowWindow(_currentScreenBoundary.BoundaryType, needFalsh);
        }
        /// <summary>
        /// 隐藏进程
        /// </summary>
        private void HideToNotify()
        {
            // Without a tray icon minimizing is the only way to hide; with one, the process main
            // window is hidden through App.ShowWindowAsync with SW_HIDE.
            if (_notifyIcon == null)
            {
                this.WindowState = WindowState.Minimized;
            }
            else
            {
                //此后的意思是，第一次启动时，是以隐藏启动的，但是此时处于任务栏-右下角，会存在点到任务栏不弹出问题
                var current = Process.GetCurrentProcess();
                App.ShowWindowAsync(current.MainWindowHandle, App.SW_HIDE);
            }
        }
        private void ShowWindow()
        {
            // Visibility, repositioning and the start-parameter reset run on the dispatcher after
            // the caller returns; the reset only happens when App.OnHideWindow() reports a hidden
            // start.
            Task.Factory.StartNew(() =>
            {
                WaitCallback fun = (a) =>
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    System.Threading.SynchronizationContext.Current.Post((pl) =>
                    {
                        this.Visibility = Visibility.Visible;
                        GetRelativeMiddle();
                        if (App.OnHideWindow()) App.AppParameter = new App.ProgramStartParameter();
                    }, null);
                };
                System.Threading.ThreadPool.UnsafeQueueUserWorkItem(fun, null);
            });
        }
        private void MainGd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks on empty grid area move focus to the grid.
            mainGd.Focus();
        }

        /// <summary>
        /// 点击左侧导航栏，做一些事情
        /// 如：触发 关闭自动搜索匹配界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Siderbar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Sidebar presses collapse the search suggestions on the search page, or hide the
            // screening conditions on the cloud, enterprise and member pages; other pages get no
            // message.
            if (frame.Content == null) return;
            if (frame.Content.GetType().Equals(typeof(FontSearchPage)))//首页搜索
                Messenger.Default.Send<object>(null, MessageToken.CollapseFontSearch);
            else if (frame.Content.GetType().Equals(typeof(CloudFontPage)) ||
                     frame.Content.GetType().Equals(typeof(EnterpriseFontPage)) ||
                     frame.Content.GetType().Equals(typeof(MemberFontPage)))//推荐
                Messenger.Default.Send<bool>(false, MessageToken.ShowScreeningConditions);

        }

        /// <summary>
        /// Depth-first, pre-order: a child is tested before its descendants and the first match is
        /// returned. Returns null for a null root or when nothing matches.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            if (obj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                    if (child != null && child is T)
                    {
                        return (T)child;
                    }
                    else
                    {
                        T childOfChild = FindVisualChild<T>(child);
                        if (childOfChild != null)
                            return childOfChild;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 设置窗口位置
        /// </summary>
        /// <param name="localtion"></param>
        private void SetWindowAlignment(WindowLocaltion localtion)
        {
            //获取屏幕宽高
            System.Windows.Forms.Screen scr = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point(System.Windows.Forms.Cursor.Position.X, System.Windows.Forms.Cursor.Position.Y));
            //获取屏幕缩放比
            System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
            //以下屏幕都以缩放后的大小来计算，相当于缩放后的逻辑存储位置，不用像系统参数一样对各种缩放比做处理了
            int screenWidth = Convert.ToInt32(scr.Bounds.Right / (graphics.DpiX / 96f));
            // The right edge of the screen under the cursor is divided by DpiX / 96 to match WPF
            // units, e.g. 2880 at 144 DPI gives 1920. If the space right of Left is less than
            // Spacint plus width, Left moves so the window ends Spacint short of the edge: Left
            // 1700, Spacint 20 and width 360 give 220 < 380, so Left = 1540.
            if (screenWidth - Left < localtion.Spacint + this.ActualWidth)
            {
                Left = screenWidth - (localtion.Spacint + this.ActualWidth);
            }
        }
        /// <summary>
        /// Shared state for docking and auto-hide: screen extents in device-independent units plus
        /// flags for drag, hidden and animation state.
        /// </summary>
        public class ScreenBoundary
        {
            /// <summary>
            /// 边界
            /// </summary>
            public enum ScreenBoundaryType
            {
                /// <summary>
                /// None means the window touches no edge; WindowLeavingWithFlash throws for it.
                /// </summary>
                Left, Right, Top, None
            }
            /// <summary>
            /// 获取屏幕总体矩阵，上下左右位置
            /// </summary>
            public void GetScreenRect()
            {
                //获取缩放系数，以适应不同DPI
                System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
                // Takes the union of all monitors, dividing every coordinate by the desktop's DpiX
                // / 96. Fields are never reset, so the extents only grow and always include 0.
                // Example: a 1920 x 1080 primary and a second monitor at X -1920, both at 96 DPI,
                // give RealLeft -1920, RealRight 1920, RealWidth 3840.
                for (int i = 0; i < System.Windows.Forms.Screen.AllScreens.Length; i++)
                {
                    int screenLeft = Convert.ToInt32(System.Windows.Forms.Screen.AllScreens[i].Bounds.X / (graphics.DpiX / 96f));
                    int screenTop = Convert.ToInt32(System.Windows.Forms.Screen.AllScreens[i].Bounds.Y / (graphics.DpiX / 96f));
                    int screenRight = Convert.ToInt32(System.Windows.Forms.Screen.AllScreens[i].Bounds.Right / (graphics.DpiX / 96f));
                    int screenBottom = Convert.ToInt32(System.Windows.Forms.Screen.AllScreens[i].Bounds.Bottom / (graphics.DpiX / 96f));
                    if (screenLeft < RealLeft)
                    {
                        RealLeft = screenLeft;
                    }
                    if (screenTop < RealTop)
                    {
                        RealTop = screenTop;
                    }
                    if (screenRight > RealRight)
                    {
                        RealRight = screenRight;
                    }
                    if (screenBottom > RealBottom)
                    {
                        RealBottom = screenBottom;
                    }
                }
                // Adding the far edge to the magnitude of the near edge gives the span, because
                // the near edge never exceeds 0.
                RealWidth = RealRight + Math.Abs(RealLeft);
                RealHeight = RealBottom + Math.Abs(RealTop);
            }

            /// <summary>
            /// 记录最近一次触发的边界
            /// </summary>
            public ScreenBoundaryType BoundaryType { get; set; } = ScreenBoundaryType.None;
            /// <summary>
            /// 是否在拖拽
            /// </summary>
            public bool IsDragging { get; set; } = false;
            /// <summary>
            /// 已隐藏
            /// </summary>
            public bool IsHide { get; set; } = false;
            /// <summary>
            /// 收放效果进行中
            /// </summary>
            public bool IsFalshGoing { get; set; } = false;


            #region 屏幕信息
            /// <summary>
            /// 真实边界
            /// </summary>
            public int RealLeft { get; set; } = 0;
            /// <summary>
            /// RealLeft is a property while these are fields; all of them are written only by
            /// GetScreenRect.
            /// </summary>
            public int RealTop = 0;
            public int RealRight = 0;
            public int RealBottom = 0;
            /// <summary>
            /// 真实宽高
            /// </summary>
            public int RealWidth = 0;
            public int RealHeight = 0;
            /// <summary>
            /// 显示器像素边界
            /// </summary>
            public int ScreenEdgeDistance = 1;//显示器的边缘距离,多加一层防止算显示区域不准
            #endregion
        }
        /// <summary>
        /// 窗口打开后出现的位置
        /// </summary>
        public class WindowLocaltion
        {
            /// <summary>
            /// 承接位置
            /// </summary>
            public WindowLocationAlignment LocationAlignment { get; set; } = WindowLocationAlignment.ToRight;
            /// <summary>
            /// 间距
            /// </summary>
            public int Spacint { get; set; } = 0;
            /// <summary>
            /// 承接边界位置枚举
            /// </summary>
            public enum  WindowLocationAlignment
            {
                //向左显示主窗口
                ToLeft,
                //向右显示主窗口，窗口能被全部显示
                ToRight,
                //不承接
                None,
            }
        }
    }
}
