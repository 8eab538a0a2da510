/*
 * New-user guide window that plays an animated GIF over a masked main window and records timing
 * statistics. On load, a background task checks the config to decide whether this is the first
 * run, reports that first run, and stores the result in _isfirstOpen. The GIF is read from the
 * local base path and animated through WpfAnimatedGif. The button reports the time elapsed since
 * construction together with the first-run flag, then clears the mask, tears down the frame timer
 * and closes. ShowGif first tries the imgGif control and, if that fails, falls back to decoding
 * frames with System.Drawing and redrawing one frame every 100 ms on a DispatcherTimer.
 */
using EvriVio.FontLogic.Utils;
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace EvriVio.Client.View
{
    /// <summary>
    /// NewUserGuidWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NewUserGuidWindow : Window
    {


        /// <summary>
        /// Drives the fallback animation. Each tick redraws the frame at _index and then advances
        /// it.
        /// </summary>
        private DispatcherTimer _timer = new DispatcherTimer();
        private int _index = 0;
        /// <summary>
        /// The decoded GIF used by the fallback path. It is disposed in Button_Click.
        /// </summary>
        private System.Drawing.Image _res = null;
        private int _frameCount = 0;
        private System.Drawing.Imaging.FrameDimension _fd = null;

        /// <summary>
        /// Set in the constructor, so the reported time covers the whole life of the window up to
        /// the button click.
        /// </summary>
        DateTime _start;
        /// <summary>
        /// Defaults to 1, so the statistic reports a first run if the button is pressed before the
        /// background task finishes or if the config read throws.
        /// </summary>
        private int _isfirstOpen = 1;
        public NewUserGuidWindow()
        {
            InitializeComponent();
            // 100 ms per tick is about ten frames a second, whatever frame delays the GIF itself
            // holds.
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            _timer.Tick += Timer_Tick;
            _start = DateTime.Now;
            //message
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<object>(this, UIInteraction.MessageToken.CloseActivateWindow, (sender) => {
                this.Close();
            });
        }


        #region 窗口事件

        /// <summary>
        /// 窗口关闭事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Sends the unmask message here so the mask is removed however the window closes,
            // including Alt+F4 and CloseActivateWindow.
            App.ActiveWindow = App.MainWindow;
            // However the window closes (Alt+F4, CloseActivateWindow), the mask goes with it.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<bool>(false, UIInteraction.MessageToken.ShowWindowMask);

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<object>(this);
        }


        #endregion

        #region 事件
        /// <summary>
        /// 登陆界面加载完动作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(true, UIInteraction.MessageToken.ShowWindowMask);

            // The config read and the statistics call run off the UI thread, and any exception is
            // swallowed so the guide still opens.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {
                    // Any value other than "0", including null, counts as a first run.
                    if (FontLogic.Info.Config.GetInstance().IsFirstRun != "0")
                    {
                        _isfirstOpen = 1;
                        Service.DataUpdateService.FirstRunStatistics();
                    } else
                        _isfirstOpen = 0;
                }
                catch {
                }
            });

            BitmapImage bi3 = new BitmapImage();
            //BitmapImage.UriSource的类型为Uri
            bi3.BeginInit();
            // Read from LocalTemp.GetBasePath(), whereas ShowGif looks in the application base
            // directory.
            bi3.UriSource = new Uri(Path.Combine(LocalTemp.GetBasePath(), @"新手指引1.gif"));
            bi3.EndInit();
            WpfAnimatedGif.ImageBehavior.SetAnimatedSource(gifBackImg, bi3);

        }
        /// <summary>
        /// 从流中载入位图
        /// </summary> 
        /// <param name="stream"></param>
        /// <returns></returns>
        public static BitmapImage GetFromStream(Stream stream)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            // Save leaves the stream at its end, so it is rewound first. OnLoad decodes everything
            // during EndInit, and the clone is returned.
            stream.Position = 0;
            image.StreamSource = stream;
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.CreateOptions = BitmapCreateOptions.None;
            image.EndInit();
            return image.Clone();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Wraps back to frame 0 after the last frame. For example, with 8 frames, _index 8
                // becomes 0.
                if (!(_index < _frameCount))
                {
                    _index = 0;
                }
                _res.SelectActiveFrame(_fd, _index);
                MemoryStream m = new MemoryStream();
                // Each frame is encoded to BMP in a new memory stream and then turned into a WPF
                // bitmap.
                _res.Save(m, System.Drawing.Imaging.ImageFormat.Bmp);

                gifBackImg.Source = GetFromStream(m);
                // With 100 ms ticks, memory is cleared about once a second.
                if (_index % 10 == 0)
                {
                    GeneralTools.StaticMethod.MemoryGC.ClearMemory();
                }
                _index++;
            }
            catch (Exception exc)
            {
                // Any failure, such as ticking before GetGifEveryFrame has set _res, stops the
                // animation for good instead of throwing on every tick.
                _timer.Stop();
                Console.WriteLine(exc.ToString());
            }
        }

        private void GetGifEveryFrame(string filePath)
        {
            _res=  System.Drawing.Image.FromFile(filePath);
            // Frames are counted along the image's first frame dimension only.
            _fd = new System.Drawing.Imaging.FrameDimension(_res.FrameDimensionsList[0]);
            _frameCount = _res.GetFrameCount(_fd);
            GeneralTools.StaticMethod.MemoryGC.ClearMemory();
        }

        private void ShowGif()
        {
            // Uses the same pool-thread-then-post pattern as the login window, so the control
            // updates run later on the UI dispatcher.
            System.Threading.WaitCallback callBack = new System.Threading.WaitCallback((a) =>
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));//设置为与UI线程关联的SynchronizationContext
                System.Threading.SynchronizationContext.Current.Post(new System.Threading.SendOrPostCallback(pl =>
                {//Post 表示异步，Send则不会
                    string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "新手指引1.gif");
                    if (File.Exists(filePath))
                    {
                        // First tries the imgGif control. If it throws, the fallback switches to
                        // the timer-driven frame decoder, and if that also fails both exceptions
                        // are logged together.
                        try
                        {
                            gifBackImg.Visibility = Visibility.Collapsed;
                            imgGif.Visibility = Visibility.Visible;
                            imgGif.Load(filePath);
                            imgGif.StartAnimate();
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                imgGif.Visibility = Visibility.Collapsed;
                                gifBackImg.Visibility = Visibility.Visible;

                                GetGifEveryFrame(filePath);
                                _timer.Start();
                            }
                            catch (Exception ex1)
                            {
                                LoggerHelper.WriteError(ex1.ToString() + "  \r\n方法1：" + ex.ToString(), "GIF图片显示异常", "主页面");
                            }
                            return;
                        }
                    }
                    else
                    {
                        // With no file present, only the plain image element stays visible.
                        imgGif.Visibility = Visibility.Collapsed;
                        gifBackImg.Visibility = Visibility.Visible;
                    }
                }), null);
            });

            System.Threading.ThreadPool.UnsafeQueueUserWorkItem(callBack, null);
        }
        #endregion

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Elapsed milliseconds since construction; for example, 12.5 s gives 12500.
                Int64 time = Convert.ToInt64(DateTime.Now.Subtract(_start).TotalMilliseconds);
                // Serializes to JSON such as {"is_first":1}.
                string arg = Newtonsoft.Json.JsonConvert.SerializeObject(new
                {
                    is_first = _isfirstOpen
                });
                Service.FontService.FontStatisticsOfTime(time, "", arg, 3);
            }
            catch { }
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<bool>(false, UIInteraction.MessageToken.ShowWindowMask);
            _timer.Stop();

            _timer.IsEnabled = false;
            // Unhooking the tick and disposing _res release the fallback animation before the
            // window closes.
            _timer.Tick -= Timer_Tick;
            _frameCount = 0;
            if (_res != null)
                _res.Dispose();
            _index = 0;
            GeneralTools.StaticMethod.MemoryGC.ClearMemory();
            this.Close();
        }
    }
}
