/*
 * Drives the main window of a font client: a hook on the window's Win32 messages turns
 * inter-process data, drag ends, mouse-leave and system font changes into actions. Messenger
 * tokens from the view model and pages open windows, play fly-to-button animations, move the
 * navigation frame or shut down. Frame navigation keeps the sidebar radios, the hide button, the
 * right resize handle and the window width in step with the page shown. A nested ScreenBoundary
 * holds the combined screen rectangle and the docking state (edge, hidden, dragging, animating)
 * shared by dragging, docking, edge-hiding and re-showing. Startup runs Window_Loaded (window
 * collapsed, tray icon, view-model Init) and then Init, which positions the window and shows it or
 * hides it to the tray.
 */
using EvriVio.Client.Controls;
using EvriVio.Client.Interface;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.Interface.Impl;
using EvriVio.Client.View.Aggregation;
using EvriVio.Client.ViewModel;
using EvriVio.FontLogic.Info;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using GalaSoft.MvvmLight.Messaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Windows.Threading;
using System.Drawing;
using EvriVio.GeneralTools.StaticMethod;
using EvriVio.Client.Entity;
using System.Threading.Tasks;
using EvriVio.Client.IconFont;
using EvriVio.Client.Controls.Impl;
using EvriVio.Client.View.Shopping;
using EvriVio.Client.Command;
using EvriVio.Client.UIInformationMation;
using EvriVio.Client.View.FontTag;
using EvriVio.FontLogic.Module;

namespace EvriVio.Client.View
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 字段、属性
        /// <summary>
        /// 屏幕边界类，用于判断屏幕范围和窗体隐藏显示
        /// </summary>
        private ScreenBoundary _currentScreenBoundary = new ScreenBoundary();
        /// <summary>
        /// ViewModel对象
        /// </summary>
        private MainViewModel vm;
        #endregion

        #region 系统消息捕捉

        /// <summary>
        /// WM_SYSCOMMAND is sent by Window_MouseMove and ResizeWindow; WndProc matches its message
        /// codes by literal value rather than through the three constants below.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x0112;

        private const int WM_COPYDATA = 0x004A;

        private const int WM_EXITSIZEMOVE = 0x0232;

        private const int WM_ENTERSIZEMOVE = 0x0231;

        /// <summary>
        /// SendMessage is synchronous: it returns only after the target window (always this window
        /// here) has handled the message.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);//监听字体消息函数

        /// <summary>
        /// Set in OnSourceInitialized and null before then; ResizeWindow uses its Handle, so
        /// resizing must not happen before the window has a Win32 handle.
        /// </summary>
        private HwndSource _HwndSource;

        /// <summary>
        /// ResizePressed turns an element's Name minus the "resize" prefix into one of these
        /// values, so each resize element must be named "resize" plus one of these names;
        /// ResizeWindow adds the value to 61440, so Right (2) gives 61442.
        /// </summary>
        public enum ResizeDirection
        {
            //触控屏滑动方向
            Left = 1,
            Right = 2,
            Top = 3,
            TopLeft = 4,
            TopRight = 5,
            Bottom = 6,
            BottomLeft = 7,
            BottomRight = 8
        }


        /// <summary>
        /// 监听系统消息
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // The base call runs first and only now does the window have an HwndSource, so the
            // hook can't be attached any earlier; it is attached once per window.
            base.OnSourceInitialized(e);
            _HwndSource = PresentationSource.FromVisual(this) as HwndSource;
            if (_HwndSource != null)
            {
                _HwndSource.AddHook(new HwndSourceHook(WndProc));
            }
        }

        /// <summary>
        /// IntPtr wParam 参数意义
        /// http://msdn.microsoft.com/en-us/library/system.windows.interop.hwndsource(v=vs.110).aspx
        /// </summary>
        /// <param name="hwnd">消息处理的源窗口的句柄</param>
        /// <param name="msg">与消息相关联的数字 ID。这个 ID 的值可以从 WM_SYSCOMMAND开始</param>
        /// <param name="wParam">与消息相关的额外的信息。信息内容取决于消息的类型（消息的类型在 msg 参数中指定）</param>
        /// <param name="lParam">与消息相关的额外的信息。信息内容取决于消息的类型（消息的类型在 msg 参数中指定）</param>
        /// <param name="handled">消息是否被处理过了。如果消息被处理过了，就是说 handled 的值是 true，那么接收消息的逻辑就不需要再进行任何处理了；</param>
        /// <returns></returns>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // handled is never set, so every message also goes through normal processing; the hook
            // only watches. The 0x0018 and 0x0231 cases do nothing.
            switch (msg)
            {
                case 0x0018://显示隐藏
                    break;
                case 0x4a://自定义，copydata
                    // 0x4a is the copy-data message; its lParam points to the sender's data
                    // structure.
                    ProcessMessageFromOther(lParam);
                    break;
                case 0x0231://进入拖动
                    break;
                case 0x0232://离开拖动
                    // A drag has ended, whether started by Window_MouseMove or by the system, so
                    // the dragging flag is cleared and the window is snapped to any screen edge it
                    // now touches.
                    _currentScreenBoundary.IsDragging = false;
                    WindowsDocking();//松开窗口停靠
                    break;
                case 0x02A3://鼠标离开
                    // Leaving the window may slide it into the screen edge; MouseLeaving decides
                    // whether that happens.
                    MouseLeaving();
                    break;
                case 0x001D: //系统字体发生变化
                    // The notice is broadcast with a null payload; listeners only learn that a
                    // change happened.
                    Messenger.Default.Send<object>(null, MessageToken.SystemFontChanged);
                    break;
            }
            return hwnd;
        }

        /// <summary>
        /// 处理来自其它软件的消息
        /// </summary>
        /// <param name="lParam"></param>
        private void ProcessMessageFromOther(IntPtr lParam)
        {
            try
            {
                // The structure is read here, on the UI thread and inside WndProc, because the
                // sender's data is only guaranteed while the message is being handled; the rest of
                // the work runs on a task after WndProc has returned.
                var cds = (FontLogic.Utils.FontReplacer.CopyDataStruct)System.Runtime.InteropServices.Marshal.PtrToStructure(lParam, typeof(FontLogic.Utils.FontReplacer.CopyDataStruct));
                Task.Factory.StartNew(() =>
                {
                    // Strings without the fixed marker prefix are ignored; the marker is stripped
                    // and the remainder must be JSON for a CopyDataMessageClass.
                    if (cds.lpData.StartsWith("@@Founder@@"))
                    {
                        var copyData = Newtonsoft.Json.JsonConvert.DeserializeObject<FontLogic.Utils.FontReplacer.CopyDataMessageClass>(cds.lpData.Replace("@@Founder@@", ""));
                        //安装字体
                        if (copyData.CopyDataMessageType == FontLogic.Utils.FontReplacer.CopyDataMessageType.InstallFont)
                        {
                            // An install request only forwards the message text to whoever listens
                            // for FontInstall.
                            Messenger.Default.Send<string>(copyData.Message, MessageToken.FontInstall);
                        }
                        else if (copyData.CopyDataMessageType == FontLogic.Utils.FontReplacer.CopyDataMessageType.DealUrl)
                        {
                            // For a URL message, showing the window is queued to the UI thread
                            // without waiting, while the browser communication runs on the pool
                            // thread, so the two can overlap.
                            ThreadPool.UnsafeQueueUserWorkItem(a =>
                            {
                                // Installing a dispatcher-backed synchronization context on the
                                // pool thread makes Post queue the delegate onto the UI thread and
                                // return at once; the same pattern is used elsewhere in this
                                // window.
                                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                                SynchronizationContext.Current.Post(pl =>
                                {
                                    ShowWindow(true);
                                }, null);
                                vm.CommunicationByWebBrowser(copyData.Message);
                            }, null);

                        }
                        //展开窗口
                        else if (copyData.CopyDataMessageType == FontLogic.Utils.FontReplacer.CopyDataMessageType.ExpandWindow)
                        {
                            // Dispatcher.Invoke blocks the task until the UI thread has read
                            // Visibility; the window is only shown when it is not already visible,
                            // and ShowWindow() marshals back to the UI thread itself.
                            if ((bool)this.Dispatcher.Invoke(new Func<bool>(() => this.Visibility != Visibility.Visible)))
                                ShowWindow();
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                // Only failures raised while reading the structure or starting the task reach this
                // log entry.
                FontLogic.Utils.LoggerHelper.WriteError(ex.ToString(), "消息队列识别失败", "主程序", FontLogic.Utils.ErrorLevel.Normal, "", "");
            }
        }

        #endregion


        #region 初始化
        #region ctor
        /// <summary>
        /// 构造函数
        /// </summary>
        public MainWindow()
        {
            // InitializeComponent must run first because the handlers below reach the frame and
            // the named controls.
            InitializeComponent();
            vm = new MainViewModel();
            // _notifyIcon is null only after LoadNotifyIcon failed; then closing goes through the
            // exit confirmation, otherwise the window is hidden to the tray and the process keeps
            // running.
            vm.OnWindowClose += (() =>
            {
                if (_notifyIcon == null)
                    ClientShutDown(this, new EventArgs());
                else
                    HideToNotify();

            });
            // Hiding the mask makes this window App.ActiveWindow again, which MouseLeaving
            // requires before it will slide the window into an edge; the flag also drives the view
            // model's mask.
            Messenger.Default.Register<bool>(this, MessageToken.ShowWindowMask, isShown =>
            {
                if (!isShown)
                    App.ActiveWindow = this;
                vm.ShowMask = isShown;
            });
            // Codes: 0 goes back when the journal allows it, 1 reloads the current page, 4 shows
            // the cloud font page and drops the newest back entry; any other value, e.g. 2, is
            // ignored.
            Messenger.Default.Register<int>(this, MessageToken.FrameGoBack, sender =>
            {
                switch (sender)
                {
                    case 0:
                        if (frame.CanGoBack)
                            frame.GoBack();
                        break;
                    case 1:
                        frame.Refresh();
                        break;
                    case 4:
                        vm.ShowCloudFontPage();
                        if (frame.CanGoBack)
                            frame.RemoveBackEntry();
                        break;
                    default:
                        break;
                }


            });
            Messenger.Default.Register<object>(this, MessageToken.UserLogin, sender =>
            {
                // A login reloads whatever page is shown so it can redraw for the signed-in user.
                frame.Refresh();
            });
            Messenger.Default.Register<object>(this, MessageToken.UserLogout, sender =>
            {
                // A logout returns to the cloud font page and drops the newest back entry; any
                // exception from removing the entry is swallowed.
                vm.ShowCloudFontPage();
                try
                {
                    if (frame.CanGoBack)
                        frame.RemoveBackEntry();
                }
                catch
                {

                }

            });
            Messenger.Default.Register<object>(this, MessageToken.AggregationDetailType, sender =>
            {
                // Only the "Concern" value has an effect: it checks the concern radio; every other
                // value is ignored.
                switch (sender.ToString())
                {
                    case "Concern":
                        myconcernRadio.IsChecked = true;
                        return;
                    default:
                        return;
                }
            });

            vm.OnLogin += (() =>
            {
                // The login window is modal and owned by this window, so the view model's OnLogin
                // call blocks until it closes.
                LoginWindow win = new LoginWindow();
                win.Owner = this;
                win.ShowDialog();
            });

            // Navigating can veto pages that need a login and Navigated syncs the chrome; both are
            // hooked before the DataContext is set.
            frame.Navigating += Frame_Navigating;
            frame.Navigated += Frame1_Navigated;
            this.DataContext = vm;

            //加入购物车
            Messenger.Default.Register<System.Windows.Point>(this, MessageToken.AddToShoppingCart, sender =>
            {
                // The point is where the cart animation starts, in this window's coordinates.
                AddToShoppingCart(sender);
            });
            //达芬奇加入到使用中
            Messenger.Default.Register<System.Windows.Point>(this, MessageToken.FontUsed, sender =>
            {
                // The animation is queued onto the UI thread through a pool thread, so it runs
                // after the sender's Send returns, whichever thread sent it.
                ThreadPool.UnsafeQueueUserWorkItem(a =>
                {
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post(pl =>
                    {
                        AddToRecentlyFont(sender);
                    }, null);

                }, null);
            });
            //显示vip介绍
            Messenger.Default.Register<object>(this, MessageToken.VipExplain, sender =>
            {
                ShowVipExplainWindow();
            });
            //展开收起窗口
            Messenger.Default.Register<int>(this, MessageToken.ShowResizeRectangle, sender =>
            {
                // 0 hides the right resize handle and shrinks to MinWidth, 1 shows the handle.
                ShowResizeRectangle(sender);
            });
            //点击关闭
            Messenger.Default.Register<int>(this, MessageToken.CloseWindow, sender =>
            {
                // This path skips the confirmation dialog; the int goes straight to
                // ClientShutDown(int), where 1 launches the updater.
                ClientShutDown(sender);
            });
        }



        #endregion

        #region 通知栏处理
        /// <summary>
        /// Created with the window; replaced by null when LoadNotifyIcon fails, which changes how
        /// closing, hiding and shutdown behave.
        /// </summary>
        private NotifyIcon _notifyIcon = new NotifyIcon();

        /// <summary>
        /// The tray menu's only item; LoadNotifyIcon wires it to the confirming ClientShutDown
        /// overload.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem _closeClient = new System.Windows.Forms.ToolStripMenuItem { Text = "退出字加" };

        private ContextMenuStrip _contextMenuStrip = new ContextMenuStrip();

        /// <summary>
        /// Guards the confirmation flow so a second click while the dialog is open does nothing.
        /// </summary>
        private bool _isNotifyClick = false;

        /// <summary>
        /// Confirmation path used by the tray menu and by closing without a tray icon: it brings
        /// the window back, asks the user, and only a true result shuts down.
        /// </summary>
        void ClientShutDown(object sender, EventArgs e)
        {
            try
            {
                if (_isNotifyClick)
                    return;
                _isNotifyClick = true;
                // The window is restored from the tray or edge first so the dialog, owned by this
                // window, has a visible owner.
                this.ShowWindow(false);
                var result = SelfMessageBox.Show("退出字加后可能会出现字体丢失问题哦~", SelfMessageBox.MessageBoxType.ReverseYesOrNo, "继续使用", "残忍退出", this);
                if (result == true)
                {
                    // The flag is cleared before the shutdown call, which normally ends the
                    // process with Environment.Exit.
                    _isNotifyClick = false;
                    this.ClientShutDown(0);
                }
            }
            catch
            {
                // When the dialog itself throws, shutdown is attempted directly; if that throws
                // too, the WinForms loop and the process are ended outright.
                try
                {
                    _isNotifyClick = false;
                    this.ClientShutDown(0);
                }
                catch
                {
                    System.Windows.Forms.Application.Exit();
                    System.Environment.Exit(0);
                }
            }
            // Reached when the user declines, so later clicks can open the dialog again.
            _isNotifyClick = false;
        }



        /// <summary>
        /// 关闭客户端方法
        /// </summary>
        /// <param name="type">0关闭1更新</param>
        void ClientShutDown(int type)
        {
            try
            {
                // Signing out comes first, while the window and view model are still alive.
                vm.SignOut();



                // The icon is hidden and disposed so it leaves the notification area; it is null
                // when tray setup failed.
                if (_notifyIcon != null)
                {
                    _notifyIcon.Visible = false;
                    _notifyIcon.Dispose();
                }

                // These settings are read back by GetRelativeMiddle on the next start; a nonzero
                // WinWidth is what marks them as saved.
                Properties.Settings.Default.WinLeft = this.Left;
                Properties.Settings.Default.WinTop = this.Top;
                Properties.Settings.Default.WinWidth = this.ActualWidth;
                Properties.Settings.Default.WinHeight = this.ActualHeight;
                Properties.Settings.Default.Save();
                // Type 1 closes the window and starts the updater from the base directory through
                // a hidden cmd, whose first command only delays it; the working directory is set
                // to the desktop before the start, so the child process inherits it.
                if (type == 1)
                {
                    this.Close();
                    // The updater path is wrapped in quotes so a base directory containing spaces
                    // still runs as one command.
                    ProcessStartInfo info = new ProcessStartInfo("cmd.exe", @"/C ping 1.1.1.1 -n 1 -w 1000 > Nul & " + "\"" + System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvriVio.Update.exe") + "\"");
                    info.WindowStyle = ProcessWindowStyle.Hidden;
                    info.CreateNoWindow = true;
                    Directory.SetCurrentDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
                    Process.Start(info);
                }
                else
                {
                    this.Close();
                    System.Windows.Forms.Application.Exit();
                }
                // Both branches end the process with code 0; any exception along the way is
                // swallowed and leaves the process running.
                Environment.Exit(0);
            }
            catch
            {
            }
        }

        void LoadNotifyIcon()
        {
            try
            {
                // The tray icon is the one associated with the client executable in the base
                // directory.
                _notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvriVio.Client.exe"));
                _notifyIcon.Text = "字加";
                _notifyIcon.Visible = true;

                _notifyIcon.MouseClick += (sender, e) =>
                {
                    // Right click opens the exit menu; any other button brings the window back
                    // with the slide-out animation.
                    if (e.Button == System.Windows.Forms.MouseButtons.Right)
                    {
                        _notifyIcon.ContextMenuStrip.Show();
                    }
                    else
                    {
                        ShowWindow(true);
                    }
                };
                _closeClient.Click += ClientShutDown;

                _contextMenuStrip.Items.AddRange(new ToolStripItem[] { _closeClient });

                _notifyIcon.ContextMenuStrip = _contextMenuStrip;
            }
            catch (Exception ex)
            {
                FontLogic.Utils.LoggerHelper.WriteError(ex.ToString(), "通知栏图标显示异常", "主程序", FontLogic.Utils.ErrorLevel.Serious, "", System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvriVio.Client.exe"));
                // A null icon tells OnWindowClose, HideToNotify and ClientShutDown(int) that there
                // is no tray icon.
                _notifyIcon = null;
            }
        }

        /// <summary>
        /// Brings the window back: the running process instance goes to App.HandleRunningInstance,
        /// a hidden window is shown and positioned, and then it is pulled out from the last docked
        /// edge.
        /// </summary>
        private void ShowWindow(bool needFalsh)
        {
            Process instance = Process.GetCurrentProcess();
            App.HandleRunningInstance(instance);
            if (this.Visibility != Visibility.Visible)
                this.ShowWindow();
            // needFalsh true slides the window out over 300 ms; false moves it at once; with no
            // docked edge only the hide state, taskbar and focus are reset.
            ShowWindow(_currentScreenBoundary.BoundaryType, needFalsh);
        }

        private void HideToNotify()
        {

            // Without a tray icon the window is minimized; otherwise the process's main window
            // handle is passed to App.ShowWindowAsync.
            if (_notifyIcon == null)
            {
                this.WindowState = WindowState.Minimized;
            }
            else
            {
                Process instance = Process.GetCurrentProcess();
                App.ShowWindowAsync(instance.MainWindowHandle, 0);
            }

        }

        /// <summary>
        /// Returns at once; making the window visible and positioning it happen later on the UI
        /// thread through a task, a pool thread and a posted callback.
        /// </summary>
        private void ShowWindow()
        {
            Task.Factory.StartNew(() =>
            {
                ThreadPool.UnsafeQueueUserWorkItem(a =>
                {
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post(pl =>
                    {
                        this.Visibility = Visibility.Visible;
                        // The window is placed only after it becomes visible, so ActualWidth and
                        // ActualHeight are its real size.
                        GetRelativeMiddle();
                        // When App.OnHideWindow() is true, App.AppParameter is replaced by a fresh
                        // ProgramStartParameter, so later OnHideWindow checks see the new object.
                        if (App.OnHideWindow())
                            App.AppParameter = new App.ProgramStartParameter();
                    }, null);
                }, null);
            });

        }

        #endregion

        /// <summary>
        /// 获取窗体显示位置
        /// </summary>
        private void GetRelativeMiddle()
        {
            try
            {
                // Screen bounds are refreshed first because every rule below measures against
                // them.
                _currentScreenBoundary.GetScreenRect();
                // WinWidth stays 0 until ClientShutDown saves bounds, so 0 selects the first-run
                // layout below.
                if (Properties.Settings.Default.WinWidth != 0)
                {
                    Top = Properties.Settings.Default.WinTop;
                    // Example: total height 1080 and saved height 1200: the window is centred at
                    // (1080 - ActualHeight) / 2; below 910 it is set to 710 high at the top; a
                    // saved height that fits is restored as it was.
                    if (Properties.Settings.Default.WinHeight > _currentScreenBoundary.RealHeight)
                    {
                        if (_currentScreenBoundary.RealHeight < 910)
                        {
                            this.Height = 710;
                            Top = 0;
                        }
                        else
                            Top = (_currentScreenBoundary.RealHeight - this.ActualHeight) / 2;
                    }
                    else
                        this.Height = Properties.Settings.Default.WinHeight;

                    // A saved left edge counts as off screen when the window would start past the
                    // right edge or more than 10 units left of the left edge; e.g. right edge
                    // 1920, width 420, saved Left 2400: 1920 < 1980, so it is repositioned.
                    if (_currentScreenBoundary.RealRight < Properties.Settings.Default.WinLeft - ActualWidth || Properties.Settings.Default.WinLeft < _currentScreenBoundary.RealLeft - 10)
                    {
                        // At least 1140 wide puts the window 570 units left of the right edge
                        // (1920 gives 1350), 940 to 1139 puts it 470 left, and anything narrower
                        // keeps the current Left.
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
                        Left = Properties.Settings.Default.WinLeft;
                    }
                }
                else
                {
                    // First-run case: at least 910 high centres the window vertically; a shorter
                    // screen forces 420 by 710 at the top; the horizontal rule is the same as
                    // above.
                    if (_currentScreenBoundary.RealHeight >= 910)
                    {
                        Top = (_currentScreenBoundary.RealHeight - this.ActualHeight) / 2;
                    }
                    else
                    {
                        this.Width = 420;
                        this.Height = 710;
                        Top = 0;
                    }

                    if (_currentScreenBoundary.RealWidth >= 1140)
                    {
                        Left = _currentScreenBoundary.RealRight - 570;
                    }
                    else if (_currentScreenBoundary.RealWidth >= 940)
                    {
                        Left = _currentScreenBoundary.RealRight - 470;
                    }

                }
                // The concern popup's height depends on the window height, so it is recomputed
                // after the size is settled.
                InitMyAggregationListHeight();
            }
            catch (Exception ex)
            {
                // Any failure here is logged and the window keeps its current position.
                FontLogic.Utils.LoggerHelper.WriteError(ex.ToString(), "获取屏幕DPI比例错误", "主页面", FontLogic.Utils.ErrorLevel.Serious, "", "");
            }
        }

        /// <summary>
        /// 获取关注的高度
        /// </summary>
        private void InitMyAggregationListHeight()
        {
            // Searches the concern radio's visual tree for its first PopupEx and caps the popup at
            // ActualHeight - 330, e.g. 800 high gives 470.
            PopupEx pop = FindVisualChild<PopupEx>(myconcernRadio);
            pop.MaxHeight = this.ActualHeight - 330;
        }

        /// <summary>
        /// 加载全部完成后运行方法
        /// </summary>
        public void Init()
        {
            // Public entry point run once loading is complete; App.ActiveWindow is set first
            // because edge-hiding and the dialogs opened below use it.
            App.ActiveWindow = this;

            // A hidden start skips positioning here; ShowWindow() positions the window when it is
            // first brought up.
            if (!App.OnHideWindow())
            {
                GetRelativeMiddle(); 
            }

            Task.Factory.StartNew(() =>
            {
                // Any IsFirstRun value other than "0" counts as a first run.
                if (Config.GetInstance().IsFirstRun != "0")
                {     

                    if (!App.OnHideWindow())
                    {
                        // The guide is posted to the UI thread; because ShowNewGuideWindow uses
                        // ShowDialog, that posted callback stays blocked until the guide closes.
                        var threadpool = ThreadPool.QueueUserWorkItem(b =>
                        {
                            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                            SynchronizationContext.Current.Post(pl =>
                            {
                                try
                                {
                                    // The tips panel is shown only when the configured version
                                    // equals one specific string; errors reading the config are
                                    // ignored.
                                    if (AppConfig.GetValue("Version") == "0.9.9.8_beta")
                                    {
                                        functionTipsGrid.Visibility = Visibility.Visible;
                                    }
                                }
                                catch
                                {
                                }
                                ShowNewGuideWindow();
                            }, null);
                        });
                    }
                    else
                    {
                        // A first run that starts hidden shows no guide and only records
                        // statistics.
                        vm.FirstRunStatistics();
                    }

                }
                try
                {
                    // The update flag is set back to "0" before the tips are shown, so the tips
                    // appear once per update.
                    if (Config.GetInstance().HasUpdate == "1" && AppConfig.GetValue("Version") == "0.9.9.8_beta")
                    {
                        Config.GetInstance().HasUpdate = "0";
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            functionTipsGrid.Visibility = Visibility.Visible;
                        }));
                    }
                }
                catch
                {
                }
            });

            Task.Factory.StartNew(() =>
            {
                // Post-load view-model work runs off the UI thread, followed by a memory cleanup.
                vm.InitAfterWindowLoaded();
                MemoryGC.ClearMemory();
            });

            // User data is fetched only when a saved token exists.
            if (!string.IsNullOrEmpty(FontPlusUser.GetInstance().Token))
            {
                Task.Factory.StartNew(() =>
                {
                    vm.GetUserInit();
                });
            }

            // Window_Loaded collapsed the window; here it either goes to the tray or becomes
            // visible.
            if (App.OnHideWindow())
            {
                HideToNotify();
            }
            else
            {
                if (this.Visibility != Visibility.Visible)
                    this.Visibility = Visibility.Visible;

            }

            ShowInTaskbar = true;
        }
        #endregion


        #region 事件
        #region 事件运行相关
        /// <summary>
        /// 返回按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            // Dispatcher.Invoke called from the UI thread runs the GoBack synchronously.
            if (frame.CanGoBack)
            {
                Dispatcher.Invoke(
                   new Action(() =>
                   {
                       frame.GoBack();
                   }));

            }

        }

        void ShowResizeRectangle(int type)
        {
            // 0 hides the right handle and shrinks to MinWidth; 1 only shows the handle and keeps
            // the width; other values do nothing.
            switch (type)
            {
                case 0:
                    resizeRight.Visibility = Visibility.Collapsed;
                    this.Width = this.MinWidth;
                    break;
                case 1:
                    resizeRight.Visibility = Visibility.Visible;
                    break;
            }
        }

        #region frame
        /// <summary>
        /// 是否展示设置，导航控制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Frame_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Navigation to the user centre, concern or recently-used pages is cancelled while no
            // user is logged in; every other page is allowed.
            if (!vm.IsUserLogin)
            {
                Type checkType = e.Content.GetType();
                if (checkType == typeof(UserCenterPage) ||
                 checkType == typeof(ConcernAggregationPage) ||
                 checkType == typeof(RecentlyFontPage))
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// 各个page更换的操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Frame1_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Navigations with no content are ignored, including the final CurrentPage update.
            if (e.Content == null)
                return;
            // Each page type sets which sidebar control is checked, whether the hide button and
            // right resize handle show, and the width; most also send CloudFontDefault and
            // MyFontDefault from a background task rather than the UI thread.
            if (e.Content.GetType().Equals(typeof(CloudFontPage)))
            {
                // The cloud font page is checked through the view model flag instead of the radio
                // and keeps the current width.
                vm.IsCloudFontChecked = true;
                hideBt.Visibility = Visibility.Collapsed;
                resizeRight.Visibility = Visibility.Visible;
                Messenger.Default.Send<object>(e.Content, MessageToken.MyFontDefault);
            }
            else if (e.Content.GetType().Equals(typeof(AggregationRecommendationPage)))
            {
                recommendRadio.IsChecked = true;
                hideBt.Visibility = Visibility.Collapsed;
                resizeRight.Visibility = Visibility.Collapsed;
                this.Width = this.MinWidth;
                Task.Factory.StartNew(() =>
                {
                    Messenger.Default.Send<object>(this, MessageToken.CloudFontDefault);
                    Messenger.Default.Send<object>(e.Content, MessageToken.MyFontDefault);
                });
            }
            else if (e.Content.GetType().Equals(typeof(MyFontPage)))
            {
                myFontRadio.IsChecked = true;
                hideBt.Visibility = Visibility.Collapsed;
                resizeRight.Visibility = Visibility.Visible;
                Task.Factory.StartNew(() =>
                {
                    Messenger.Default.Send<object>(this, MessageToken.CloudFontDefault);
                });
            }
            else if (e.Content.GetType().Equals(typeof(Client.View.FontCompletion.FontCompletionPage)))
            {
                fontCompletionRadio.IsChecked = true;
                hideBt.Visibility = Visibility.Collapsed;
                resizeRight.Visibility = Visibility.Collapsed;
                this.Width = this.MinWidth;
                Task.Factory.StartNew(() =>
                {
                    Messenger.Default.Send<object>(this, MessageToken.CloudFontDefault);
                    Messenger.Default.Send<object>(e.Content, MessageToken.MyFontDefault);
                });
            }
            else if (e.Content.GetType().Equals(typeof(ConcernAggregationPage)))
            {
                myconcernRadio.IsChecked = true;
                hideBt.Visibility = Visibility.Collapsed;
                resizeRight.Visibility = Visibility.Collapsed;
                this.Width = this.MinWidth;
                Task.Factory.StartNew(() =>
                {
                    Messenger.Default.Send<object>(this, MessageToken.CloudFontDefault);
                    Messenger.Default.Send<object>(e.Content, MessageToken.MyFontDefault);
                });
            }
            else if (e.Content.GetType().Equals(typeof(FontAggregationPage)))
            {
                // The aggregation page keeps the current width and shows both the hide button and
                // the resize handle without checking any sidebar control.
                hideBt.Visibility = Visibility.Visible;
                resizeRight.Visibility = Visibility.Visible;
                Task.Factory.StartNew(() =>
                {
                    Messenger.Default.Send<object>(this, MessageToken.CloudFontDefault);
                    Messenger.Default.Send<object>(e.Content, MessageToken.MyFontDefault);
                });
            }
            else if (e.Content.GetType().Equals(typeof(UserCenterPage)))
            {
                // The user centre only unchecks the cart toggle and sends no reset messages.
                shoppintCartBt.IsChecked = false;
                hideBt.Visibility = Visibility.Collapsed;
                resizeRight.Visibility = Visibility.Collapsed;
                this.Width = this.MinWidth;
            }
            else if (e.Content.GetType().Equals(typeof(ShoppingCartPage)) ||
                e.Content.GetType().Equals(typeof(AuthorzationBrandDetailPage)) ||
                e.Content.GetType().Equals(typeof(AuthorzationBrandListPage)) ||
                e.Content.GetType().Equals(typeof(AuthorzationCategoryPage)) ||
                e.Content.GetType().Equals(typeof(ShoppingOrderWaittingPage)) ||
                e.Content.GetType().Equals(typeof(AuthorzationOrderPage)))
            {
                // Every cart-related page checks the cart toggle; ShoppingCard_Click tests the
                // same six types to decide whether to leave the cart.
                shoppintCartBt.IsChecked = true;
                hideBt.Visibility = Visibility.Collapsed;
                resizeRight.Visibility = Visibility.Collapsed;
                this.Width = this.MinWidth;
                Task.Factory.StartNew(() =>
                {
                    Messenger.Default.Send<object>(this, MessageToken.CloudFontDefault);
                    Messenger.Default.Send<object>(e.Content, MessageToken.MyFontDefault);
                });
            }
            else if (e.Content.GetType().Equals(typeof(FontSearchPage)))
            {
                // The search page shows the hide button and resize handle and checks the search
                // radio without sending reset messages.
                this.hideBt.Visibility = Visibility.Visible;
                resizeRight.Visibility = Visibility.Visible;
                searchRadio.IsChecked = true;
            }
            else if (e.Content.GetType().Equals(typeof(FontInfoPage)))
            {
                this.hideBt.Visibility = Visibility.Collapsed;
                resizeRight.Visibility = Visibility.Collapsed;
                // The font info page gets a fixed width of 460 instead of MinWidth.
                this.Width = 460;
            }
            else if (e.Content.GetType().Equals(typeof(SettingsPage)))
            {
                this.hideBt.Visibility = Visibility.Collapsed;
                resizeRight.Visibility = Visibility.Collapsed;
                this.Width = this.MinWidth;
                Task.Factory.StartNew(() =>
                {
                    Messenger.Default.Send<object>(this, MessageToken.CloudFontDefault);
                    Messenger.Default.Send<object>(e.Content, MessageToken.MyFontDefault);
                });
                settingsRadio.IsChecked = true;
            }
            else
            {
                // Pages not listed above fall back to MinWidth with the hide button shown and no
                // resize handle.
                this.hideBt.Visibility = Visibility.Visible;
                resizeRight.Visibility = Visibility.Collapsed;
                this.Width = this.MinWidth;
                Task.Factory.StartNew(() =>
                {
                    Messenger.Default.Send<object>(this, MessageToken.CloudFontDefault);
                    Messenger.Default.Send<object>(e.Content, MessageToken.MyFontDefault);
                });
            }
            // The view model's current page is only written when it differs; the cast assumes
            // every navigated content is a Page.
            if (vm.CurrentPage != e.Content)
            {
                vm.CurrentPage = (Page)e.Content;
            }
        }

        /// <summary>
        /// 云字库的按钮相应已处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloudFont_Click(object sender, RoutedEventArgs e)
        {
            vm.ShowCloudFontPage();
            // The newest back entry is dropped from the frame's journal after the page is shown.
            if (frame.CanGoBack)
                frame.RemoveBackEntry();
        }

        /// <summary>
        /// 设计中的按钮响应已处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MyFont_Click(object sender, RoutedEventArgs e)
        {
            vm.ShowMyFontPage();
            try
            {
                // Opening my fonts also marks the update as seen; errors while writing the config
                // are ignored.
                if (Config.GetInstance().HasUpdate != "0")
                    Config.GetInstance().HasUpdate = "0";
            }
            catch
            {

            }
            functionTipsGrid.Visibility = Visibility.Collapsed;
        }


        /// <summary>
        /// 功能提醒按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FunctionTips_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same dismissal as MyFont_Click without changing the page.
                if (Config.GetInstance().HasUpdate != "0")
                    Config.GetInstance().HasUpdate = "0";
            }
            catch
            {

            }
            functionTipsGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 本地字体
        /// </summary>
        /// 已处理
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LocalFontRadioButton_Click(object sender, RoutedEventArgs e)
        {
            vm.ShowLocalFontPage();
        }

        /// <summary>
        /// 推荐页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecommandPage_Click(object sender, RoutedEventArgs e)
        {
            vm.ShowRecommandPage();

            // Marking the click handled stops it bubbling past this button.
            e.Handled = true;
        }

        /// <summary>
        /// 已字说功能按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FontCompletionRadioButton_Click(object sender, RoutedEventArgs e)
        {
            vm.ShowFontCompletionPage();
        }

        /// <summary>
        /// 我的关注页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MyConcern_Click(object sender, RoutedEventArgs e)
        {
            vm.ShowMyConcernPage();

        }

        /// <summary>
        /// 购物车按钮功能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShoppingCard_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled while the page switches so repeated clicks do nothing; it
            // works as a toggle, leaving for the cloud font page when a cart-related page is shown
            // and opening the cart otherwise.
            shoppintCartBt.IsEnabled = false;
            if (frame.Content.GetType().Equals(typeof(ShoppingCartPage)) ||
               frame.Content.GetType().Equals(typeof(AuthorzationBrandDetailPage)) ||
               frame.Content.GetType().Equals(typeof(AuthorzationBrandListPage)) ||
               frame.Content.GetType().Equals(typeof(AuthorzationCategoryPage)) ||
               frame.Content.GetType().Equals(typeof(ShoppingOrderWaittingPage)) ||
               frame.Content.GetType().Equals(typeof(AuthorzationOrderPage)))
            {
                vm.ShowCloudFontPage();
                if (frame.CanGoBack)
                    frame.RemoveBackEntry();
                shoppintCartBt.IsEnabled = true;
            }
            else
            {

                vm.ShowShoppingCart();
                shoppintCartBt.IsEnabled = true;
            }
        }
        #endregion

        private void RadioButtonPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The press reaches the radio when a user is logged in or UserLoginJust returns true;
            // otherwise it is swallowed so the selection doesn't change.
            if (vm.IsUserLogin)
                e.Handled = false;
            else
                if (vm.UserLoginJust())
                    e.Handled = false;
                else
                    e.Handled = true;
        }


        private void Window_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the left button always ends the dragging state.
            _currentScreenBoundary.IsDragging = false;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// 窗体拖动事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // While the left button is held, the window is marked as dragging and a system command
            // goes to its own handle; SendMessage blocks until the command is handled, and the
            // drag's end arrives in WndProc, which docks the window.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                _currentScreenBoundary.IsDragging = true;
                SendMessage(
                    new WindowInteropHelper(this).Handle,
                    WM_SYSCOMMAND,
                    (IntPtr)61458,
                    IntPtr.Zero);
            }
        }

        /// <summary>
        /// 窗体最小化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Min_Click(object sender, RoutedEventArgs e)
        {

            // Minimizing also refreshes the user data in the view model.
            WindowState = WindowState.Minimized;
            vm.RefreshUserData();
        }



        /// <summary>
        /// 光标还原
        /// </summary>
        private void SetMouseClip()
        {
        }

        #region 收起窗口
        private ScreenBoundary.ScreenBoundaryType BoundaryJudgment()
        {
            // Edges are tested in the order top, left, right, each with a 5 unit margin, so a
            // window touching both top and left reports Top; e.g. Top 3 gives 3 - 5 = -2 <= 0.
            _currentScreenBoundary.GetScreenRect();

            if (Top - 5 <= _currentScreenBoundary.RealTop)
            {
                return ScreenBoundary.ScreenBoundaryType.Top;
            }
            else if (Left - 5 <= _currentScreenBoundary.RealLeft)
                return ScreenBoundary.ScreenBoundaryType.Left;
            else if (Left - 5 >= _currentScreenBoundary.RealRight - ActualWidth)
                return ScreenBoundary.ScreenBoundaryType.Right;
            else
                return ScreenBoundary.ScreenBoundaryType.None;
        }

        private void ShowWindow(ScreenBoundary.ScreenBoundaryType boundaryType, bool needFalsh)
        {

            // Nothing happens while a slide is running, so a show request can't start a second
            // animation over the first.
            if (_currentScreenBoundary.IsFalshGoing)
                return;
            switch (boundaryType)
            {
                // Each edge places the window 10 units past its edge: Top at RealTop - 10, Left at
                // RealLeft - 10, Right at RealRight - ActualWidth + 10.
                case ScreenBoundary.ScreenBoundaryType.Top:
                    if (needFalsh)
                        WindowLeavingWithFlash(Top, _currentScreenBoundary.RealTop - 10);
                    else
                        Top = _currentScreenBoundary.RealTop - 10;
                    break;
                case ScreenBoundary.ScreenBoundaryType.Left:
                    if (needFalsh)
                        WindowLeavingWithFlash(Left, _currentScreenBoundary.RealLeft - 10);
                    else
                        Left = _currentScreenBoundary.RealLeft - 10;
                    break;
                case ScreenBoundary.ScreenBoundaryType.Right:
                    if (needFalsh)
                        WindowLeavingWithFlash(Left, _currentScreenBoundary.RealRight - ActualWidth + 10);
                    else
                        Left = _currentScreenBoundary.RealRight - ActualWidth + 10;
                    break;
                default:
                    break;
            }
            // The hide state, taskbar entry and focus are reset in every case, including None.
            _currentScreenBoundary.IsHide = false;
            ShowInTaskbar = true;
            mainGd.Focus();
            this.Focus();
        }

        /// <summary>
        /// 当窗体拖动后如果碰壁进行吸尘
        /// </summary>
        private void WindowsDocking()
        {
            // Snaps the window after a drag; e.g. dropped with Top 2 it gets Top = RealTop - 10,
            // and near the left edge Left = RealLeft - 10 as well.
            _currentScreenBoundary.BoundaryType = BoundaryJudgment();
            switch (_currentScreenBoundary.BoundaryType)
            {
                case ScreenBoundary.ScreenBoundaryType.Top:
                    Top = _currentScreenBoundary.RealTop - 10;
                    // In the top case the window is also snapped to a side edge when it sits near
                    // one.
                    if (Left - 5 <= _currentScreenBoundary.RealLeft)
                    {
                        Left = _currentScreenBoundary.RealLeft - 10;
                    }
                    else if (Left - 5 >= _currentScreenBoundary.RealWidth - ActualWidth)
                    {
                        Left = _currentScreenBoundary.RealRight - ActualWidth + 10;
                    }
                    break;
                case ScreenBoundary.ScreenBoundaryType.Left:
                    Left = _currentScreenBoundary.RealLeft - 10;
                    break;
                case ScreenBoundary.ScreenBoundaryType.Right:
                    Left = _currentScreenBoundary.RealRight - ActualWidth + 10;
                    break;
            }
        }

        private void MouseLeaving()
        {
            // Edge-hiding stops at the first of these checks that fails: docking disabled for the
            // user, an open popup, a shown mask, window focused, another window active, or a slide
            // already running.
            _currentScreenBoundary.IsDragging = false;
            //控制窗口是否吸边
            if (!Entity.FontPlusUser.GetInstance().WindowsDocking)
                return;
            if (Entity.FontPlusUser.GetInstance().HasPopOpenning)
                return;
            if (vm.ShowMask)
                return;
            if (this.IsFocused)
                return;
            if (App.ActiveWindow != this)
                return;
            if (_currentScreenBoundary.IsFalshGoing)
                return;
            // The edge is judged again at leave time, so a window that has moved off every edge is
            // only marked not hidden.
            _currentScreenBoundary.BoundaryType = BoundaryJudgment();
            switch (_currentScreenBoundary.BoundaryType)
            {
                case ScreenBoundary.ScreenBoundaryType.Top:
                    // Top: slides from RealTop - 10 to RealTop + 11 - ActualHeight when
                    // ScreenEdgeDistance is 1, leaving an 11 unit strip on screen.
                    WindowLeavingWithFlash(_currentScreenBoundary.RealTop - 10, _currentScreenBoundary.RealTop + 10 + _currentScreenBoundary.ScreenEdgeDistance - ActualHeight);
                    _currentScreenBoundary.IsHide = true;
                    ShowInTaskbar = false;
                    break;
                case ScreenBoundary.ScreenBoundaryType.Left:
                    // Left: with RealLeft 0, width 420 and ScreenEdgeDistance 1, Left slides from
                    // -10 to 1 + 10 - 420 = -409, so 11 units stay visible.
                    WindowLeavingWithFlash(_currentScreenBoundary.RealLeft - 10, _currentScreenBoundary.RealLeft + _currentScreenBoundary.ScreenEdgeDistance + 10 - ActualWidth);
                    _currentScreenBoundary.IsHide = true;
                    ShowInTaskbar = false;
                    break;
                case ScreenBoundary.ScreenBoundaryType.Right:
                    // Right: with RealRight 1920 and width 420, Left slides from 1510 to 1920 - 11
                    // = 1909, again leaving 11 units visible.
                    WindowLeavingWithFlash(_currentScreenBoundary.RealRight - ActualWidth + 10, _currentScreenBoundary.RealRight - (10 + _currentScreenBoundary.ScreenEdgeDistance));
                    _currentScreenBoundary.IsHide = true;
                    ShowInTaskbar = false;
                    break;
                default:
                    // With no edge the window stays where it is and is only marked not hidden.
                    _currentScreenBoundary.IsHide = false;
                    break;
            }
        }

        private void WindowLeavingWithFlash(double start, double end)
        {
            try
            {
                // The flag is raised before anything else so MouseLeaving and ShowWindow ignore
                // calls until the Completed handler or the catch below clears it.
                _currentScreenBoundary.IsFalshGoing = true;
                var animagion = new DoubleAnimation();
                animagion.From = start;
                animagion.To = end;
                animagion.Duration = new Duration(TimeSpan.FromMilliseconds(300));
                animagion.AutoReverse = false;
                // DecelerationRatio 1 makes the whole 300 ms slide decelerate, fast at the start
                // and slow at the end.
                animagion.DecelerationRatio = 1;
                animagion.Completed += (sender, e) =>
                {
                    // On completion the animations are removed from Top and Left and the flag is
                    // cleared so later hide or show calls are no longer skipped.
                    this.BeginAnimation(TopProperty, null);
                    this.BeginAnimation(LeftProperty, null);
                    _currentScreenBoundary.IsFalshGoing = false;
                };
                // The animated property comes from _currentScreenBoundary.BoundaryType, not from
                // start and end; None throws and goes to the catch.
                switch (_currentScreenBoundary.BoundaryType)
                {
                    case ScreenBoundary.ScreenBoundaryType.Left:
                    case ScreenBoundary.ScreenBoundaryType.Right:
                        this.BeginAnimation(LeftProperty, animagion);
                        break;
                    case ScreenBoundary.ScreenBoundaryType.Top:
                        this.BeginAnimation(TopProperty, animagion);
                        break;
                    default:
                        throw new Exception("异常数据");
                }
            }
            catch (Exception ex)
            {
                // Recovery stops both animations, clears the flag and resets the hide state; with
                // BoundaryType None, ShowWindow only restores taskbar and focus.
                this.BeginAnimation(TopProperty, null);
                this.BeginAnimation(LeftProperty, null);
                _currentScreenBoundary.IsFalshGoing = false;
                ShowWindow(_currentScreenBoundary.BoundaryType, false);
                FontLogic.Utils.LoggerHelper.WriteError(ex.ToString(), "窗口收起错误", "主程序", FontLogic.Utils.ErrorLevel.Serious, "", "");
            }
        }


        /// <summary>
        /// 窗体离开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        /// <summary>
        /// 窗体进入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Entering a hidden window slides it back out from the edge it was hidden in.
            if (_currentScreenBoundary.IsHide)
            {
                ShowWindow(_currentScreenBoundary.BoundaryType, true);


            }

        }
        #endregion

        /// <summary>
        /// 缩放处理方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResizePressed(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var rect = sender as FrameworkElement;
            // The element's Name minus "resize" must be a ResizeDirection name, e.g. "resizeRight"
            // gives Right (2); any other name makes Enum.Parse throw.
            var direction = (ResizeDirection)Enum.Parse(typeof(ResizeDirection), rect.Name.Replace("resize", ""));
            if (e.LeftButton == MouseButtonState.Pressed)
                ResizeWindow(direction);
        }

        /// <summary>
        /// 拖动边缘进行窗口大小改变
        /// </summary>
        /// <param name="direction"></param>
        private void ResizeWindow(ResizeDirection direction)
        {
            //判断方向，在指定方向上调整控件大小
            if (this.ActualWidth < this.MinWidth)
                return;
            // Resizing is refused while the window is below its minimum width or height.
            if (this.ActualHeight < this.MinHeight)
                return;
            vm.IsShowScreen = false;
            // The direction is added to 61440, e.g. BottomRight (8) gives 61448; SendMessage
            // returns only after the command has been handled.
            SendMessage(_HwndSource.Handle, WM_SYSCOMMAND, (IntPtr)(61440 + (int)direction), IntPtr.Zero);//改变窗口位置
            // The popup height is recomputed from the window height in effect after the command.
            InitMyAggregationListHeight();
        }

        #endregion

        #endregion



        private void keywordText_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        /// <summary>
        /// 加载完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The window stays collapsed until Init decides whether it is shown or sent to the
            // tray.
            this.Visibility = Visibility.Collapsed;
            LoadNotifyIcon();


            // With no questionnaire URL the button and its indicator are hidden and the stored
            // click flag is cleared; with a URL the indicator shows unless the flag is "1".
            if (string.IsNullOrEmpty(Entity.FontPlusUser.GetInstance().QuestionnaireUrl))
            {
                this.QuestionnaireBt.Visibility = Visibility.Collapsed;
                this.questionnaireClicked.Visibility = Visibility.Collapsed;
                if (!string.IsNullOrEmpty(Config.GetInstance().HasClickQuestionnaire))
                    Config.GetInstance().HasClickQuestionnaire = "";
            }
            else
            {
                this.QuestionnaireBt.Visibility = Visibility.Visible;
                if (Config.GetInstance().HasClickQuestionnaire == "1")
                {
                    this.questionnaireClicked.Visibility = Visibility.Collapsed;
                }
                else
                    this.questionnaireClicked.Visibility = Visibility.Visible;
            }

            // The view model's Init is queued to the UI thread, so it runs after Loaded returns.
            Task.Factory.StartNew(() =>
            {
                ThreadPool.UnsafeQueueUserWorkItem(a =>
                {
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post(pl =>
                    {
                        vm.Init();
                    }, null);
                }, null);
            });
        }

        #region 布局选项点击功能
        /// <summary>
        /// 展开事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// 问题反馈
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FeedBackBt_Click(object sender, RoutedEventArgs e)
        {
            // The feedback window is modeless, owned by the active window, and the more-settings
            // menu is closed.
            var page = new FeedBackWindow();
            page.Owner = App.ActiveWindow;
            page.Show();
            this.moreSettingCheck.IsChecked = false;

        }

        /// <summary>
        /// 问卷调查点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QuestionnaireBt_Click(object sender, RoutedEventArgs e)
        {
            var page = new QuestionnaireWindow();
            page.Owner = App.ActiveWindow;
            page.Show();
            this.moreSettingCheck.IsChecked = false;
            // The click is stored so Window_Loaded keeps the indicator hidden on later starts
            // while the same questionnaire is offered.
            Config.GetInstance().HasClickQuestionnaire = "1";
            questionnaireClicked.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 字词方案点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FontWordChange_Click(object sender, RoutedEventArgs e)
        {
            // Modeless keyword window owned by the active window.
            var page = new KeywordWindow();
            page.Owner = App.ActiveWindow;
            this.Focus();
            page.Show();
        }

        /// <summary>
        /// 新手指引
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NewUserGuide_Click(object sender, RoutedEventArgs e)
        {
            moreSettingCheck.IsChecked = false;
            ShowNewGuideWindow();
        }

        /// <summary>
        /// 设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            this.moreSettingCheck.IsChecked = false;

        }


        /// <summary>
        /// 显示优化信息
        /// </summary>
        /// <param name="msg"></param>
        private void ShowUpdateLogWindow(string msg)
        {
            // Modeless update log window showing the given text, followed by a memory cleanup.
            UpdateLogWindow win = new UpdateLogWindow(msg);
            win.Owner = App.ActiveWindow;
            this.Focus();
            win.Show();
            MemoryGC.ClearMemory();
        }

        /// <summary>
        /// 展示新手指引
        /// </summary>
        private void ShowNewGuideWindow()
        {
            // The guide is modal, so the memory cleanup runs only after it closes.
            NewUserGuidWindow win = new NewUserGuidWindow();
            win.Owner = App.ActiveWindow;
            this.Focus();
            win.ShowDialog();
            MemoryGC.ClearMemory();
        }

        /// <summary>
        /// 展示弹窗
        /// </summary>
        private void ShowVipExplainWindow()
        {
            // Modeless VIP explanation window, opened by the VipExplain message and by the VIP
            // button.
            VipExplainWindow win = new VipExplainWindow();
            win.Owner = App.ActiveWindow;
            this.Focus();
            win.Show();
        }

        /// <summary>
        /// VIP按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VipButton_Click(object sender, RoutedEventArgs e)
        {
            ShowVipExplainWindow();
        }

        /// <summary>
        /// 加入购物车已处理
        /// </summary>
        /// <param name="start"></param>
        private void AddToShoppingCart(System.Windows.Point start)
        {

            // Flies the cart marker from the given point to the cart button: it moves along an arc
            // for 0.7 s while shrinking to half size and fades out over 1.2 s.
            cartAdd.Opacity = 1;
            // The start is raised by 10 units above the given point.
            start.Y -= 10;
            // The end is the cart button's origin in window coordinates; the path is relative to
            // it, starting at start - end and ending at (0,0). E.g. start (300,400) and end
            // (40,200) give start (260,200) and arc size 260 by 200.
            var end = shoppintCartBt.TranslatePoint(new System.Windows.Point(), this);
            cartAdd.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
            PathGeometry pathGeometry = new PathGeometry();
            ArcSegment arcSegment = new ArcSegment();
            arcSegment.Point = new System.Windows.Point(0, 0);
            arcSegment.Size = new System.Windows.Size(Math.Abs(start.X - end.X), Math.Abs(end.Y - start.Y));
            BezierSegment bezierSegment = new BezierSegment();
            bezierSegment.Point1 = new System.Windows.Point(start.X - end.X, start.Y - end.Y);
            bezierSegment.Point2 = new System.Windows.Point(0, start.Y - end.Y);
            bezierSegment.Point3 = new System.Windows.Point(0, 0);
            PathFigure pf = new PathFigure();
            pf.StartPoint = new System.Windows.Point(start.X - end.X, start.Y - end.Y);
            pf.Segments.Add(arcSegment);
            pathGeometry.Figures.Add(pf);
            TransformGroup transGroup = new TransformGroup();
            TranslateTransform translate = new TranslateTransform();
            ScaleTransform scale = new ScaleTransform();
            transGroup.Children.Add(translate);
            transGroup.Children.Add(scale);
            cartAdd.RenderTransform = transGroup;
            // A new name scope each call keeps RegisterName from failing on names left by an
            // earlier call; it also replaces the window's scope, dropping the names
            // AddToRecentlyFont registered.
            NameScope.SetNameScope(this, new NameScope());
            this.RegisterName("translate", translate);
            this.RegisterName("scale", scale);
            // Two path animations take X and Y from the same geometry so translate follows the arc
            // point by point.
            var dupX = new DoubleAnimationUsingPath();
            dupX.PathGeometry = pathGeometry;
            dupX.Source = PathAnimationSource.X;
            dupX.Duration = new Duration(TimeSpan.FromSeconds(0.7));
            var dupY = new DoubleAnimationUsingPath();
            dupY.PathGeometry = pathGeometry;
            dupY.Source = PathAnimationSource.Y;
            dupY.Duration = dupX.Duration;
            var dassxShort = new DoubleAnimation();
            dassxShort.From = 1;
            dassxShort.To = 0.5;
            dassxShort.Duration = dupX.Duration;
            var dassyShort = new DoubleAnimation();
            dassyShort.From = 1;
            dassyShort.To = 0.5;
            dassyShort.Duration = dupX.Duration;
            var dassxlong = new DoubleAnimation();
            dassxlong.From = 1;
            dassxlong.To = 0.0;
            dassxlong.Duration = new Duration(TimeSpan.FromSeconds(1.2));
            this.RegisterName("cart", cartAdd);
            Storyboard sb = new Storyboard();
            sb.AutoReverse = false;
            sb.Children.Add(dupX);
            sb.Children.Add(dupY);
            sb.Children.Add(dassxShort);
            sb.Children.Add(dassyShort);
            sb.Children.Add(dassxlong);
            Storyboard.SetTargetName(dupX, "translate");
            Storyboard.SetTargetName(dupY, "translate");
            Storyboard.SetTargetName(dassxShort, "scale");
            Storyboard.SetTargetName(dassyShort, "scale");
            Storyboard.SetTargetName(dassxlong, "cart");
            Storyboard.SetTargetProperty(dupX, new PropertyPath(TranslateTransform.XProperty));
            Storyboard.SetTargetProperty(dupY, new PropertyPath(TranslateTransform.YProperty));
            Storyboard.SetTargetProperty(dassxlong, new PropertyPath(UIElement.OpacityProperty));
            Storyboard.SetTargetProperty(dassxShort, new PropertyPath(ScaleTransform.ScaleXProperty));
            Storyboard.SetTargetProperty(dassyShort, new PropertyPath(ScaleTransform.ScaleYProperty));
            // The storyboard finds its targets by the names registered in the window's current
            // scope.
            cartAdd.BeginStoryboard(sb);
        }

        private void AddToRecentlyFont(System.Windows.Point start)
        {
            // No animation while the my-fonts radio, which is the target, is already checked.
            if (myFontRadio.IsChecked == true)
                return;
            recentAdd.Opacity = 1;
            start.Y -= 10;
            // Same flight as the cart animation, aimed at the my-fonts radio, with its own names
            // so the two animations don't share targets.
            var end = myFontRadio.TranslatePoint(new System.Windows.Point(), this);
            recentAdd.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
            PathGeometry pathGeometry = new PathGeometry();
            ArcSegment arcSegment = new ArcSegment();
            arcSegment.Point = new System.Windows.Point(0, 0);
            arcSegment.Size = new System.Windows.Size(Math.Abs(start.X - end.X), Math.Abs(end.Y - start.Y));
            BezierSegment bezierSegment = new BezierSegment();
            bezierSegment.Point1 = new System.Windows.Point(start.X - end.X, start.Y - end.Y);
            bezierSegment.Point2 = new System.Windows.Point(0, start.Y - end.Y);
            bezierSegment.Point3 = new System.Windows.Point(0, 0);
            PathFigure pf = new PathFigure();
            pf.StartPoint = new System.Windows.Point(start.X - end.X, start.Y - end.Y);
            pf.Segments.Add(arcSegment);
            pathGeometry.Figures.Add(pf);
            TransformGroup transGroup = new TransformGroup();
            TranslateTransform translate = new TranslateTransform();
            ScaleTransform scale = new ScaleTransform();
            transGroup.Children.Add(translate);
            transGroup.Children.Add(scale);
            recentAdd.RenderTransform = transGroup;
            NameScope.SetNameScope(this, new NameScope());
            this.RegisterName("translate_recently", translate);
            this.RegisterName("scale_recently", scale);
            var dupX = new DoubleAnimationUsingPath();
            dupX.PathGeometry = pathGeometry;
            dupX.Source = PathAnimationSource.X;
            dupX.Duration = new Duration(TimeSpan.FromSeconds(0.7));
            var dupY = new DoubleAnimationUsingPath();
            dupY.PathGeometry = pathGeometry;
            dupY.Source = PathAnimationSource.Y;
            dupY.Duration = dupX.Duration;
            var dassxShort = new DoubleAnimation();
            dassxShort.From = 1;
            dassxShort.To = 0.5;
            dassxShort.Duration = dupX.Duration;
            var dassyShort = new DoubleAnimation();
            dassyShort.From = 1;
            dassyShort.To = 0.5;
            dassyShort.Duration = dupX.Duration;
            var dassxlong = new DoubleAnimation();
            dassxlong.From = 1;
            dassxlong.To = 0.0;
            dassxlong.Duration = new Duration(TimeSpan.FromSeconds(1.2));
            this.RegisterName("recently", recentAdd);
            Storyboard sb = new Storyboard();
            sb.AutoReverse = false;
            sb.Children.Add(dupX);
            sb.Children.Add(dupY);
            sb.Children.Add(dassxShort);
            sb.Children.Add(dassyShort);
            sb.Children.Add(dassxlong);
            Storyboard.SetTargetName(dupX, "translate_recently");
            Storyboard.SetTargetName(dupY, "translate_recently");
            Storyboard.SetTargetName(dassxShort, "scale_recently");
            Storyboard.SetTargetName(dassyShort, "scale_recently");
            Storyboard.SetTargetName(dassxlong, "recently");
            Storyboard.SetTargetProperty(dupX, new PropertyPath(TranslateTransform.XProperty));
            Storyboard.SetTargetProperty(dupY, new PropertyPath(TranslateTransform.YProperty));
            Storyboard.SetTargetProperty(dassxlong, new PropertyPath(UIElement.OpacityProperty));
            Storyboard.SetTargetProperty(dassxShort, new PropertyPath(ScaleTransform.ScaleXProperty));
            Storyboard.SetTargetProperty(dassyShort, new PropertyPath(ScaleTransform.ScaleYProperty));
            recentAdd.BeginStoryboard(sb);
        }

        #endregion

        private void MainGd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing the main grid moves focus to it.
            mainGd.Focus();
        }

        private void Siderbar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press on the sidebar collapses the search panel on the search page or hides the
            // screening conditions on the cloud font page; other pages are untouched.
            if (frame.Content == null)
                return;
            if (frame.Content.GetType().Equals(typeof(FontSearchPage)))
                Messenger.Default.Send<object>(null, MessageToken.CollapseFontSearch);
            else if (frame.Content.GetType().Equals(typeof(CloudFontPage)))
                Messenger.Default.Send<bool>(false, MessageToken.ShowScreeningConditions);
        }


        /// <summary>
        /// 获取元素
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            // Depth-first search that returns the first descendant of type T in child order, or
            // null when there is none or obj is null.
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
        /// 屏幕边界类，记录所有屏幕合并后的范围和窗体停靠状态
        /// </summary>
        public class ScreenBoundary
        {
            /// <summary>
            /// 计算所有屏幕合并后的范围（按DPI换算）
            /// </summary>
            public void GetScreenRect()
            {
                // Merges all screens into one rectangle, dividing physical pixels by DpiX / 96;
                // e.g. at 144 dpi the factor is 1.5 and a right edge of 2880 becomes 1920.
                Graphics graphics = Graphics.FromHwnd(IntPtr.Zero);
                for (int i = 0; i < System.Windows.Forms.Screen.AllScreens.Length; i++)
                {
                    var bounds = System.Windows.Forms.Screen.AllScreens[i].Bounds;
                    int left = Convert.ToInt32(bounds.X / (graphics.DpiX / 96f));
                    int top = Convert.ToInt32(bounds.Y / (graphics.DpiX / 96f));
                    int right = Convert.ToInt32(bounds.Right / (graphics.DpiX / 96f));
                    int bottom = Convert.ToInt32(bounds.Bottom / (graphics.DpiX / 96f));
                    // The edges only ever move outward and start at 0, so the rectangle always
                    // contains the origin and never shrinks between calls.
                    if (left < RealLeft)
                    {
                        RealLeft = left;
                    }
                    if (top < RealTop)
                    {
                        RealTop = top;
                    }
                    if (right > RealRight)
                    {
                        RealRight = right;
                    }
                    if (bottom > RealBottom)
                    {
                        RealBottom = bottom;
                    }
                }
                // Width is the right edge plus the size of a negative left edge; e.g. left -1920
                // and right 1920 give 3840.
                RealWidth = RealRight + Math.Abs(RealLeft);
                RealHeight = RealBottom + Math.Abs(RealTop);
            }

            /// <summary>
            /// 当前停靠的边界
            /// </summary>
            public ScreenBoundaryType BoundaryType { get; set; } = ScreenBoundaryType.None;

            /// <summary>
            /// 是否正在拖动
            /// </summary>
            public bool IsDragging { get; set; } = false;

            /// <summary>
            /// 是否已收起
            /// </summary>
            public bool IsHide { get; set; } = false;

            /// <summary>
            /// 是否正在播放收起展开动画
            /// </summary>
            public bool IsFalshGoing { get; set; } = false;

            /// <summary>
            /// RealLeft is a property while the other edges are public fields; all are read by the
            /// window's docking and placement code.
            /// </summary>
            public int RealLeft { get; set; } = 0;

            public int RealTop = 0;

            public int RealRight = 0;

            public int RealBottom = 0;

            public int RealWidth = 0;

            public int RealHeight = 0;

            /// <summary>
            /// 收起后露出屏幕的距离
            /// </summary>
            public int ScreenEdgeDistance = 1;

            public ScreenBoundary()
            {
            }

            /// <summary>
            /// The numbering starts at 0 with None as 3, so a default-initialized value is Left;
            /// BoundaryType is given None explicitly.
            /// </summary>
            public enum ScreenBoundaryType
            {
                Left = 0,
                Right = 1,
                Top = 2,
                None = 3
            }
        }
    }
}
