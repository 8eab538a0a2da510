/*
 * Startup window that runs the data update, then hands over to the main window and starts the font
 * service. Window_Loaded checks for a running instance and for free disk space, creates a
 * MainWindow that is not yet shown, starts vm.Init on a Task and starts a 100 ms timer that polls
 * IsUpdateOver. Once that flag is true, ShowMain and FontServiceStart are posted to the UI thread.
 * Showing the main window leads to its Loaded event, which either plays a shrinking animation of
 * this window before revealing the main window or, when App.OnHideWindow is true, hands over at
 * once. The ErrorClose event, and a one-minute timer that finds main loaded but the update
 * unfinished, end the process.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using EvriVio.Client.ViewModel;
using GalaSoft.MvvmLight.Ioc;
using EvriVio.Client.Controls;
using System.Diagnostics;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Threading;

namespace EvriVio.Client.View
{
    /// <summary>
    /// DataUpdateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DataUpdateWindow : Window
    {
        /// <summary>
        /// Its IsUpdateOver flag is read by both timer handlers.
        /// </summary>
        private DataUpdateViewModel vm;
        /// <summary>
        /// Polls the view model every 100 ms until the update is over.
        /// </summary>
        DispatcherTimer _timer = new DispatcherTimer();
        /// <summary>
        /// One-minute watchdog started in Window_Loaded; both timers are stopped when the window
        /// closes.
        /// </summary>
        DispatcherTimer _windowtimer = new DispatcherTimer();
        /// <summary>
        /// Created in Window_Loaded but shown only after the update.
        /// </summary>
        MainWindow main = null;

        public DataUpdateWindow()
        {
            App.ActiveWindow = this;
            vm = new DataUpdateViewModel();
            InitializeComponent();
            this.Closed += DataUpdateWindow_Closed;
            this.DataContext = vm;
            // Errors reported by the view model are handled on the UI thread through
            // Dispatcher.Invoke. In every case the window closes and the process exits with code
            // 0; when App.OnHideWindow is true, no message is shown.
            vm.ErrorClose += (e) =>
            {
                this.Dispatcher.Invoke(new Action(() =>
               {
                   if (!App.OnHideWindow())
                   {
                       App.ActiveWindow = this;
                       // Only an exception whose exact type is WebException gets the network
                       // message, because GetType().Equals does not match subclasses. Any other
                       // error shows a message carrying a code returned by the Encrypt and
                       // hardware helpers.
                       if (e.GetType().Equals(typeof(System.Net.WebException)))
                           SelfMessageBox.Show("网络连接失败，请重试", SelfMessageBox.MessageBoxType.Nomal);
                       else
                           SelfMessageBox.Show(string.Format("程序运行出错，请重新打开\r\n错误编码{0}",FontLogic.Utils.Encrypt.CreateMD5UniqueID( GeneralTools.StaticMethod.HardwareVersion.GetDiskDrivePNPDeviceID())), SelfMessageBox.MessageBoxType.Nomal);
                   }
                   this.Close();
                   Environment.Exit(0);
               }));

            };

            _timer.Tick += new EventHandler(ReadDataTimer_Tick);
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            // In hidden mode the window is hidden, kept out of the taskbar and minimized, and each
            // message box in this window is guarded by the same check.
            if (App.OnHideWindow())
            {
                this.Visibility = Visibility.Hidden;
                ShowInTaskbar = false;
                WindowState = WindowState.Minimized;
            }

            _windowtimer.Interval = new TimeSpan(0, 0, 1, 0);
            _windowtimer.Tick += new EventHandler(Windowtimer_Tick);

        }

        //UI超时进程杀死
        private void DataUpdateWindow_Closed(object sender, EventArgs e)
        {
            // Stopping both timers here prevents ticks after the window is gone, including when a
            // tick handler closes the window itself.
            _windowtimer.Stop();
            _windowtimer.IsEnabled = false;
            _timer.Stop();
            _timer.IsEnabled = false;

        }

        /// <summary>
        /// The watchdog acts only once main has been created and has loaded. It first closes this
        /// window if it is still active or loaded, which stops both timers through Closed. If the
        /// view model has not marked the update over, it then shows a timeout message and exits the
        /// process. Errors are logged rather than rethrown.
        /// </summary>
        private void Windowtimer_Tick(object sender, EventArgs e)
        {
            if (main != null && main.IsLoaded)
            {
                try
                {
                    if (IsActive || this.IsLoaded)
                    {
                        this.Close();
                    }

                    if (!vm.IsUpdateOver)
                    {
                        if (!App.OnHideWindow())
                        {
                            App.ActiveWindow = this;
                            SelfMessageBox.Show("更新超时，请重新启动字加", SelfMessageBox.MessageBoxType.Nomal);
                        }
                        this.Close();
                        Environment.Exit(0);
                    }
                }
                catch (Exception ex)
                {
                    FontLogic.Utils.LoggerHelper.WriteError(ex.ToString(), "猜想3验证错误", "初始化", FontLogic.Utils.ErrorLevel.HIGH);
                    
                }
            }

        }

        private void ReadDataTimer_Tick(object sender, EventArgs e)
        {
            // Stopping the timer first makes the hand-over happen only once, even though the
            // posted work runs later.
            if (vm.IsUpdateOver)
            {
                _timer.Stop();
                // The Task queues a pool callback that installs a dispatcher context and posts
                // back, so ShowMain and then FontServiceStart run on the UI thread.
                Task.Factory.StartNew(() =>
                {
                    WaitCallback threadstart = c =>
                    {
                        System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                        System.Threading.SynchronizationContext.Current.Post(p3 =>
                        {
                            ShowMain();
                            FontServiceStart();
                        }, null);
                    };
                    System.Threading.ThreadPool.QueueUserWorkItem(threadstart);
                });
            }
        }

        private void ProgressAlreadyRun()
        {
            // Exits at once if App.RunningInstance returns a process; this is called first in
            // Window_Loaded.
            Process p = App.RunningInstance();
            if (p != null)
            {
                Environment.Exit(0);
            }
        }

        //猜想2
        private void ProgressAlreadyRun2()
        {
            // Finds a top-level window by its title; if one exists and belongs to a process other
            // than this one, it logs and exits.
            Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            IntPtr ptr = App.FindWindow(null, "字加");
            if (ptr != IntPtr.Zero)
            {
                int ProcessID = -1;
                App.GetWindowThreadProcessId(ptr, out ProcessID);
                if (ProcessID != currentProcess.Id)
                {
                    FontLogic.Utils.LoggerHelper.WriteError("猜想2验证", "猜想2验证", "初始化", FontLogic.Utils.ErrorLevel.MIDDLE);
                    Environment.Exit(0);
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A failure in the instance check is swallowed and also skips starting the
                // watchdog, but the load continues.
                ProgressAlreadyRun();
                _windowtimer.Start();
            }
            catch
            {

            }

             string prgdir = AppDomain.CurrentDomain.BaseDirectory;
            // The drive name is everything before the first colon of the base directory; a path
            // with no colon, or one that starts with a colon, skips the check.
            int cindex = prgdir.IndexOf(":");
            if (cindex > 0)
            {
                string prgdrv = prgdir.Substring(0, cindex);
                System.IO.DriveInfo di = new System.IO.DriveInfo(prgdrv);
                // TotalFreeSpace is in bytes, so dividing by 1048576 gives whole mebibytes. For
                // example, 80,000,000 bytes gives 76, which is under 100, so the window closes and
                // the application shuts down.
                if ((di.TotalFreeSpace / 1048576) < 100)
                {
                    if(!App.OnHideWindow())
                        SelfMessageBox.Show("磁盘空间不足", SelfMessageBox.MessageBoxType.Nomal);
                    this.Close();
                    System.Windows.Application.Current.Shutdown();
                }
            }

            // main is created here but not shown; Main_Loaded runs once ShowMain shows it.
            main = new MainWindow();
            main.Loaded += Main_Loaded;
                // Init and the CPU sampling run on Tasks, off the UI thread, while the 100 ms
                // timer waits for IsUpdateOver.
                Task.Factory.StartNew(() =>
                {
                    vm.Init();
                });
                Task.Factory.StartNew(() =>
                {
                    App.GetCPUPercent();
                });
                _timer.Start();
        }

        private void SetValue(double percentValue)
        {

            try
            {
                // percentValue is a fraction of a full turn, so 0.25 gives 90 degrees; an angle
                // above 360 is wrapped once.
                double angle = percentValue * 360;
                double radius = 72;
                double centerX = 80;
                double centerY = 80;
                double radius2 = 8;
                double starX = 0;
                double starY = 0;
                bool IsLargeArc = false;

                if (angle > 360)
                    angle -= 360;
                // A shifts the angle back by a quarter turn so that 0 points straight up on a
                // screen whose y grows downwards. A value of 0 gives the point (80, 8), and 0.25
                // gives A = 0 and the point (152, 80).
                double A = (angle / 180 - 0.5) * Math.PI;
                starX = centerX + Math.Cos(A) * radius;
                starY = centerY + Math.Sin(A) * radius;

                // Angles past 180 degrees need the large arc flag to draw the longer way round.
                if (angle > 180)
                    IsLargeArc = true;
            }
            catch (Exception e)
            {
                string str = e.ToString();
            }
        }

        //LOGO折叠动画
        private void LogoCollapseFlash()
        {
            // Shrinks the whole window to nothing around its origin over 350 ms, then continues in
            // Story_Completed. A fresh NameScope lets scale and opcity be registered on this
            // window.
            var scaletrans = new TransformGroup();
            var scale = new ScaleTransform();
            scaletrans.Children.Add(scale);
            this.RenderTransform = scaletrans;
            NameScope.SetNameScope(this, new NameScope());
            this.RegisterName("scale", scale);
            DoubleAnimation scaleAnimationX = new DoubleAnimation();
            scaleAnimationX.From = 1.0;
            scaleAnimationX.To = 0.0;
            scaleAnimationX.Duration = new Duration(TimeSpan.FromMilliseconds(350));

            DoubleAnimation scaleAnimationY = new DoubleAnimation();
            scaleAnimationY.From = 1.0;
            scaleAnimationY.To = 0.0;
            scaleAnimationY.Duration = scaleAnimationX.Duration;

            DoubleAnimation opcityAnimation = new DoubleAnimation();
            opcityAnimation.From = 1.0;
            // Opacity goes from 1.0 to 1.0, so the window stays fully opaque during the shrink.
            opcityAnimation.To = 1.0;
            opcityAnimation.Duration = scaleAnimationX.Duration;

            this.RegisterName("opcity", this);

            Storyboard story = new Storyboard();
            story.AutoReverse = false;
            story.Children.Add(scaleAnimationX);
            story.Children.Add(scaleAnimationY);
            story.Children.Add(opcityAnimation);
            Storyboard.SetTargetName(scaleAnimationX, "scale");
            Storyboard.SetTargetName(scaleAnimationY, "scale");
            Storyboard.SetTargetName(opcityAnimation, "opcity");
            Storyboard.SetTargetProperty(scaleAnimationX, new PropertyPath(ScaleTransform.ScaleXProperty));
            Storyboard.SetTargetProperty(scaleAnimationY, new PropertyPath(ScaleTransform.ScaleYProperty));
            Storyboard.SetTargetProperty(opcityAnimation, new PropertyPath(UIElement.OpacityProperty));
            story.Completed += new EventHandler(Story_Completed);
            this.BeginStoryboard(story);
        }

        /// <summary>
        /// After the animation, the window is hidden, the main window is revealed and initialised,
        /// and this window closes.
        /// </summary>
        private void Story_Completed(object sender, EventArgs e)
        {
            this.Visibility = Visibility.Hidden;
            ShowMainWindow();

            this.Close();

        }

        private void ShowMainWindow()
        {
            // Visibility is left alone in hidden mode, but the main window always becomes
            // App.ActiveWindow and is initialised.
            if (!App.OnHideWindow())
            {
                main.Visibility = Visibility.Visible;
            }
            App.ActiveWindow = main;
            main.Init();

        }

        private void ShowMain()
        {
            // The update program file is moved first, and a failed move is ignored.
            try
            {
                DataUpdateViewModel.MoveFile("EvriVio.Update.exe");
            }
            catch
            {

            }
            try
            {
                main.Visibility = Visibility.Hidden;
                // Showing main leads to its Loaded event and Main_Loaded, which hides it again
                // before the hand-over. A failure here is logged and reported, and the application
                // shuts down.
                main.Show();
            }
            catch (Exception e)
            {
                FontLogic.Utils.LoggerHelper.WriteError(e.ToString(), "程序崩溃", "主程序", FontLogic.Utils.ErrorLevel.HIGH);
                if (!App.OnHideWindow())
                {
                    App.ActiveWindow = this;
                    
                    SelfMessageBox.Show(string.Format("程序运行出错，请重新打开\r\n错误编码{0}", FontLogic.Utils.Encrypt.CreateMD5UniqueID(GeneralTools.StaticMethod.HardwareVersion.GetDiskDrivePNPDeviceID())), SelfMessageBox.MessageBoxType.Nomal);
                }
                this.Close();
                System.Windows.Application.Current.Shutdown();
            }
        }

        private void Main_Loaded(object sender, RoutedEventArgs e)
        {
            // Normal mode plays the collapse animation of this window before revealing main;
            // hidden mode skips the animation and hands over at once.
            if (!App.OnHideWindow())
            {
                main.Visibility = Visibility.Hidden;
                LogoCollapseFlash();
            }
            else
            {
                ShowMainWindow();
                this.Close();
            }
        }

        //启动FontService
        private void FontServiceStart()
        {
            try
            {
                // If the service program is missing from the base directory, MoveFile is tried
                // with its name, ignoring failures, before the program is started by name; any
                // other error is logged.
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
                 
                FontLogic.Utils.ValnoNix.StartProgram("EvriVio.FontService");
            }
            catch (Exception e)
            {
                FontLogic.Utils.LoggerHelper.WriteError(e.ToString(), "启动服务程序错误", "初始化", FontLogic.Utils.ErrorLevel.HIGH);
            }
        }
    }
}
