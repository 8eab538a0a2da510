/*
 * Runs the startup window. On Loaded it checks for a running instance and for free disk space,
 * creates a MainWindow without showing it, and starts DataUpdateViewModel.Init on a background
 * task. A 100 ms timer polls vm.IsUpdateOver; once that is true, the main window is shown hidden
 * and the font service process is started. When the main window raises Loaded, this window either
 * plays a shrink animation and then reveals it, or, when App.OnHideWindow is true, hands over at
 * once. A one-minute timer closes this window and, if the update has not finished, exits the
 * process. Errors raised by the view model close the window and exit.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using EvriVio.Client.ViewModel;
using System.Windows.Media.Animation;
using EvriVio.Client.Controls;


namespace EvriVio.Client.View
{
    /// <summary>
    /// DataUpdateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DataUpdateWindow : Window
    {
        /// <summary>
        /// Both timers are static, so the Tick handlers attached in each constructor all collect on
        /// the same two timer objects.
        /// </summary>
        static DispatcherTimer _timer = new DispatcherTimer();
        static DispatcherTimer _windowtimer = new DispatcherTimer();
        DataUpdateViewModel vm = null;
        public DataUpdateWindow()
        {
            App.ActiveWindow = this;
            vm = new DataUpdateViewModel();
            InitializeComponent();
            Closed += new EventHandler(DataUpdateWindow_Closed);
            this.DataContext = vm;
            // ErrorClose may be raised on any thread, so Dispatcher.Invoke moves the handling onto
            // this window's thread. The type check is exact, so a subclass of WebException gets
            // the generic error message. The message box is skipped in hidden mode, but the window
            // always closes and the process exits with code 0.
            vm.ErrorClose += new Action<Exception>((e) =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (!App.OnHideWindow())
                    {
                        App.ActiveWindow = this;
                        if (e.GetType().Equals(typeof(System.Net.WebException)))
                            SelfMessageBox.Show("网络连接失败，请重试", SelfMessageBox.MessageBoxType.Nomal);
                        else
                            SelfMessageBox.Show("程序运行出错，请重新打开" + "\r\n错误编码" + FontLogic.Utils.Encrypt.CreateMD5UniqueID(GeneralTools.StaticMethod.HardwareVersion.GetDiskDrivePNPDeviceID()), SelfMessageBox.MessageBoxType.Nomal);
                    }
                    Close();
                    Environment.Exit(0);
                }));
            });
            _timer.Tick += new EventHandler(ReadDataTimer_Tick);
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            // In hidden mode the window stays hidden, minimized and out of the taskbar, but
            // startup still runs.
            if (App.OnHideWindow())
            {
                this.Visibility = Visibility.Hidden;
                ShowInTaskbar = false;
                WindowState = System.Windows.WindowState.Minimized;
            }
            // This timer starts only in Window_Loaded.
            _windowtimer.Interval = new TimeSpan(0, 0, 1, 0);
            _windowtimer.Tick += new EventHandler(Windowtimer_Tick);
        }

        /// <summary>
        /// Stops both static timers so they no longer tick for a closed window.
        /// </summary>
        void DataUpdateWindow_Closed(object sender, EventArgs e)
        {
            _windowtimer.Stop();
            _windowtimer.IsEnabled = false;
            _timer.Stop();
            _timer.IsEnabled = false;
        }

        MainWindow main = null;
        void Windowtimer_Tick(object sender, EventArgs e)
        {
            // Acts only once the main window has loaded. Exceptions are logged instead of
            // propagated.
            if (main != null && main.IsLoaded)
            {
                try
                {
                    if (this.IsActive || this.IsLoaded)
                    {
                        Close();
                    }
                    if (!vm.IsUpdateOver)
                    {
                        if (!App.OnHideWindow())
                        {
                            App.ActiveWindow = this;
                            SelfMessageBox.Show("更新超时，请重新启动字加", SelfMessageBox.MessageBoxType.Nomal);
                        }
                        Close();
                        Environment.Exit(0);
                    }
                }
                catch (Exception ex)
                {
                    FontLogic.Utils.LoggerHelper.WriteError(ex.ToString(), "猜想3验证错误", "初始化", FontLogic.Utils.ErrorLevel.一级错误);
                }
            }
        }

        void ReadDataTimer_Tick(object sender, EventArgs e)
        {
            //数据初始化完毕验证
            if (vm.IsUpdateOver)
            {
                // The timer is stopped before the work is posted, so ShowMain and FontServiceStart
                // run once, in that order, on the UI thread.
                _timer.Stop();
                Task.Factory.StartNew(() =>
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(delegate(object c)
                    {
                        System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                        System.Threading.SynchronizationContext.Current.Post(delegate(object p3)
                        {
                            ShowMain();
                            FontServiceStart();
                        }, null);
                    });
                });
            }
        }
        private void ProgressAlreadyRun()
        {
            // When App.RunningInstance returns a process, the event is logged and this process
            // exits.
            Process current = App.RunningInstance();
            if (current != null)
            {
                FontLogic.Utils.LoggerHelper.WriteError("猜想1验证", "猜想1验证", "初始化", FontLogic.Utils.ErrorLevel.可能错误);
                Environment.Exit(0);
            }
        }
        private void ProgressAlreadyRun2()
        {
            // Looks up a top-level window by its title and exits when a different process owns it;
            // a zero handle means no such window was found.
            Process current2 = Process.GetCurrentProcess();
            IntPtr ptr = App.FindWindow(null, "字加");
            if (ptr != IntPtr.Zero)
            {
                int current2Id = -1;
                App.GetWindowThreadProcessId(ptr, out current2Id);
                if (current2Id != current2.Id)
                {
                    FontLogic.Utils.LoggerHelper.WriteError("猜想2验证", "猜想2验证", "初始化", FontLogic.Utils.ErrorLevel.可能错误);
                    Environment.Exit(0);
                }
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Exceptions from the instance check and from starting the timer are swallowed,
                // and startup continues.
                ProgressAlreadyRun();
                _windowtimer.Start();
            }
            catch
            {
                
            }
            String currDiskname = AppDomain.CurrentDomain.BaseDirectory;
            // Takes the drive letter from the base directory, for example "C" from "C:\App\"; a
            // path with no colon gives -1, and the free-space check is skipped.
            int i = currDiskname.IndexOf(':');
            if (i > 0)
            {
                String vdir = currDiskname.Substring(0, i);
                System.IO.DriveInfo di = new System.IO.DriveInfo(vdir);
                // Dividing bytes by 1048576 gives MiB, so less than 100 MiB free closes the window
                // and shuts down the application.
                if ((di.TotalFreeSpace / 1048576) < 100)
                {
                    if (!App.OnHideWindow()) SelfMessageBox.Show("磁盘空间不足", SelfMessageBox.MessageBoxType.Nomal);
                    Close();
                    Application.Current.Shutdown();
                }
            }
            // The main window is created but not shown; its Loaded event fires later, when
            // ShowMain calls Show.
            main = new MainWindow();
            main.Loaded += new RoutedEventHandler(Main_Loaded);
            Task.Factory.StartNew(() =>
            {
                vm.Init();
            });
            _timer.Start();
        }
        /// <summary>
        /// Maps a fraction to a point on a circle of radius 72 around (80,80), starting at the top.
        /// Example: 0.25 gives an angle of 90° and currAngle 0, so the point is (152,80); b marks
        /// angles over 180° as a large arc.
        /// </summary>
        private void SetValue(double percentValue)
        {
            try
            {
                double angle = percentValue * 360.0;
                double dist = 72;
                double centerX = 80;
                double centerY = 80;
                double radius = 8;
                double currX = 0;
                double currY = 0;
                bool b = false;
                if (angle > 360)
                    angle -= 360;
                double currAngle = (angle / 180 - 0.5) * Math.PI;
                currX = centerX + Math.Cos(currAngle) * dist;
                currY = centerY + Math.Sin(currAngle) * dist;
                if (angle > 180) b = true; //为大圆弧
            }
            catch (Exception ex)
            {
                string str = ex.ToString();
            }
        }
        private void LogoCollapseFlash()
        {
            // Scales the window from 1 to 0 on both axes over 350 ms through its RenderTransform;
            // a fresh NameScope lets the names below be registered.
            TransformGroup group = new TransformGroup();
            ScaleTransform scale = new ScaleTransform();
            group.Children.Add(scale);
            this.RenderTransform = group;
            NameScope.SetNameScope(this, new NameScope());
            this.RegisterName("scale", scale);
            var animationX = new DoubleAnimation();
            animationX.From = 1;
            animationX.To = 0;
            animationX.Duration = new Duration(TimeSpan.FromMilliseconds(350d));
            var animationY = new DoubleAnimation();
            animationY.From = 1;
            animationY.To = 0;
            animationY.Duration = animationX.Duration;
            var animationA = new DoubleAnimation();
            animationA.From = 1;
            animationA.To = 1;
            animationA.Duration = animationX.Duration;

            // The window itself is registered under this name so that animationA can target its
            // Opacity by name.
            this.RegisterName("opcity", this);
            Storyboard Story = new Storyboard();
            Story.AutoReverse = false;
            Story.Children.Add(animationX);
            Story.Children.Add(animationY);
            Story.Children.Add(animationA);
            Storyboard.SetTargetName(animationX, "scale");
            Storyboard.SetTargetName(animationY, "scale");
            Storyboard.SetTargetName(animationA, "opcity");
            Storyboard.SetTargetProperty(animationX, new PropertyPath(ScaleTransform.ScaleXProperty));
            Storyboard.SetTargetProperty(animationY, new PropertyPath(ScaleTransform.ScaleYProperty));
            Storyboard.SetTargetProperty(animationA, new PropertyPath(UIElement.OpacityProperty));
            Story.Completed += new EventHandler(Story_Completed);
            this.BeginStoryboard(Story);
        }

        private void Story_Completed(object sender, EventArgs e)
        {
            // This window is hidden first; the main window is revealed later through a post, which
            // runs after Close.
            this.Visibility = Visibility.Hidden;
            ShowMainWindow();
            Close();
        }
        private void ShowMainWindow()
        {
            // The work goes through the thread pool to a dispatcher post. The main window is made
            // visible unless in hidden mode, becomes App.ActiveWindow, and then runs Init.
            Task.Factory.StartNew(() =>
            {
                System.Threading.ThreadPool.UnsafeQueueUserWorkItem(delegate(object a)
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    System.Threading.SynchronizationContext.Current.Post(delegate(object pl)
                    {
                        if (!App.OnHideWindow())
                        {
                            main.Visibility = Visibility.Visible;
                        }
                        App.ActiveWindow = main;
                        main.Init();
                    }, null);
                }, null);
            });
        }

        private void ShowMain()
        {
            try
            {
                // A failure to move the update executable is ignored.
                DataUpdateViewModel.MoveFile("EvriVio.Update.exe");
            }
            catch
            {
            }
            try
            {
                // Show is called with Visibility set to Hidden so that Loaded fires without the
                // window appearing; a failure is logged, reported outside hidden mode, and shuts
                // the application down.
                main.Visibility = System.Windows.Visibility.Hidden;
                main.Show();
            }
            catch (Exception ex)
            {
                FontLogic.Utils.LoggerHelper.WriteError(ex.ToString(), "程序崩溃", "主程序", FontLogic.Utils.ErrorLevel.一级错误);
                if (!App.OnHideWindow())
                {
                    App.ActiveWindow = this;
                    SelfMessageBox.Show("程序运行出错，请重新打开" + "\r\n错误编码" + FontLogic.Utils.Encrypt.CreateMD5UniqueID(GeneralTools.StaticMethod.HardwareVersion.GetDiskDrivePNPDeviceID()), SelfMessageBox.MessageBoxType.Nomal);
                }
                Close();
                Application.Current.Shutdown();
            }
        }

        private void Main_Loaded(object sender, RoutedEventArgs e)
        {
            // Outside hidden mode the main window stays hidden until the shrink animation
            // completes; in hidden mode control passes straight to ShowMainWindow.
            if (!App.OnHideWindow())
            {
                main.Visibility = System.Windows.Visibility.Hidden;
                //collapsed flash to mainwindow
                LogoCollapseFlash();
            }
            else
            {
                ShowMainWindow();
                Close();
            }
        }
        /// <summary>
        /// 启动服务程序
        /// </summary>
        private void FontServiceStart()
        {
            // Starts the font service executable only when no process with that name is running.
            try
            {
                // When the executable is missing from the base directory, it tries to move it
                // there, and failures are ignored.
                if (!System.IO.File.Exists(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvriVio.FontService.exe")))
                {
                    try
                    {
                        DataUpdateViewModel.MoveFile("EvriVio.FontService.exe");
                    }
                    catch
                    {
                    }
                }
                Process[] OldProcess = Process.GetProcessesByName("EvriVio.FontService");
                if (OldProcess.Count() == 0)
                {
                    // Four launch forms are tried in order: a combined base path, a quoted base
                    // path, a combined WinForms startup path and a quoted startup path. Only the
                    // last failure is logged.
                    try
                    {
                        Process.Start(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvriVio.FontService.exe"));
                    }
                    catch
                    {
                        try
                        {
                            Process.Start("\"" + AppDomain.CurrentDomain.BaseDirectory + "\\EvriVio.FontService.exe\"");
                        }
                        catch
                        {
                            try
                            {
                                Process.Start(System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "EvriVio.FontService.exe"));
                            }
                            catch
                            {
                                try
                                {
                                    Process.Start("\"" + System.Windows.Forms.Application.StartupPath + "\\EvriVio.FontService.exe\"");
                                }
                                catch (Exception ex)
                                {
                                    FontLogic.Utils.LoggerHelper.WriteError(ex.ToString(), "启动服务程序错误", "初始化", FontLogic.Utils.ErrorLevel.一级错误);
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                FontLogic.Utils.LoggerHelper.WriteError(ex.ToString(), "启动服务程序错误", "初始化", FontLogic.Utils.ErrorLevel.一级错误);
            }
        }
    }
}
