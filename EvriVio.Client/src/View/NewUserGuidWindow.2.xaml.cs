/*
 * Shows the new-user guide animation and reports usage statistics. On load a background task
 * records whether this is the first run (sending first-run statistics if so) and then starts the
 * animation. The animation first uses the imgGif control. If that throws, it falls back to
 * decoding the GIF with System.Drawing and drawing frames into gifBackImg on a 100 ms static
 * timer. The button reports the milliseconds the window was open, stops and unhooks the timer,
 * releases the image, and closes. _timer is static and shared by every instance, and each
 * constructor adds one more Tick handler to it.
 */
using EvriVio.Client.Service;
using EvriVio.FontLogic.Info;
using EvriVio.FontLogic.Utils;
using EvriVio.GeneralTools.StaticMethod;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace EvriVio.Client.View
{
    /// <summary>
    /// NewUserGuidWindow.xaml 新手指引
    /// </summary>
    public partial class NewUserGuidWindow : Window
    {
        //计数当前帧
        private int _index = 0;
        //定时器(用于逐帧播放动图)
        static System.Windows.Threading.DispatcherTimer _timer = new System.Windows.Threading.DispatcherTimer();
        //动图对象(用于逐帧播放动图)
        System.Drawing.Image _res = null;
        //帧数
        private int _frameCount = 0;
        //帧
        System.Drawing.Imaging.FrameDimension _fd = null;

        //是否首次打开窗口
        private int _isfirstOpen = 1;
        //开始加载时间
        DateTime _start;

        /// <summary>
        /// 
        /// </summary>
        public NewUserGuidWindow()
        {
            InitializeComponent();
            this.Closed += (s, e) => Messenger.Default.Send<bool>(false, Client.UIInteraction.MessageToken.ShowWindowMask);
            // A 100 ms interval gives 10 frames per second in the fallback player, whatever frame
            // delays the GIF itself stores.
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            _timer.Tick += Timer_Tick;
            // This construction time is the starting point of the duration that Button_Click
            // reports.
            _start = DateTime.Now;

        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on the UI thread. The task below runs on the thread pool, so ShowGif must
            // marshal back to the dispatcher before it touches controls.
            Messenger.Default.Send<bool>(true, Client.UIInteraction.MessageToken.ShowWindowMask);
            //播放gif动画
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Any IsFirstRun value other than "0" counts as a first run. An exception
                    // while reading the config or sending the statistics is swallowed and leaves
                    // _isfirstOpen at its initial 1.
                    if (Config.GetInstance().IsFirstRun != "0")
                    {
                        _isfirstOpen = 1;

                        //发送首次运行统计信息
                        DataUpdateService.FirstRunStatistics();
                    }
                    else
                        _isfirstOpen = 0;
                }
                catch { }
                ShowGif();
            });
        }
        /// <summary>
        /// GIF显示方法2：将动图转换成BitmapImage格式后，用定时器逐帧刷新图片
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static BitmapImage GetFromStream(Stream stream)
        {
            BitmapImage res = new BitmapImage();
            res.BeginInit();
            // The position is reset because the caller has just written the frame, which leaves
            // the stream at its end.
            stream.Position = 0;
            res.StreamSource = stream;
            // OnLoad decodes the whole image during EndInit, so the BitmapImage no longer depends
            // on the stream afterwards.
            res.CacheOption = BitmapCacheOption.OnLoad;
            res.CreateOptions = BitmapCreateOptions.None;
            res.EndInit();
            // A clone of the initialised image is what gets assigned as the source.
            return res.Clone();
        }

        /// <summary>
        /// GIF显示方法2：将动图转换成BitmapImage格式后，用定时器逐帧刷新图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Wraps the frame counter. With 12 frames, indexes 0 to 11 are shown, and the tick
                // that finds _index at 12 resets it to 0.
                if (!(_index < _frameCount))
                {
                    _index = 0;
                }

                _res.SelectActiveFrame(_fd, _index);

                //Bitmap转换成image最佳方式
                MemoryStream stream = new MemoryStream();
                // Each tick copies the selected frame into a new BMP MemoryStream and decodes it
                // into a WPF BitmapImage, because the System.Drawing image cannot be shown
                // directly.
                _res.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
                gifBackImg.Source = GetFromStream(stream);

                // Memory is cleared on frames 0, 10, 20 and so on. With 12 frames that is indexes
                // 0 and 10 in every loop.
                if (_index % 10 == 0)
                {
                    //清理内存
                    MemoryGC.ClearMemory();
                }

                _index++;

            }
            catch (Exception ex)
            {
                // Any failure, including a tick after _res was disposed, stops the shared timer
                // instead of retrying every 100 ms.
                _timer.Stop();

                Console.WriteLine(ex.ToString());
            }
        }
        /// <summary>
        /// 读取动图文件及其帧数
        /// </summary>
        /// <param name="filePath"></param>
        void GetGifEveryFrame(String filePath)
        {
            // Image.FromFile keeps the file open until _res is disposed in Button_Click.
            _res = System.Drawing.Image.FromFile(filePath);
            // Uses the image's first frame dimension, which is the one that holds the animation
            // frames, and counts its frames for Timer_Tick.
            _fd = new System.Drawing.Imaging.FrameDimension(_res.FrameDimensionsList[0]);
            _frameCount = _res.GetFrameCount(_fd);

            MemoryGC.ClearMemory();
        }
        /// <summary>
        /// 播放动图
        /// </summary>
        private void ShowGif()
        {
            // The work item installs a dispatcher SynchronizationContext and posts to it, so the
            // body below runs on the application's UI thread.
            System.Threading.ThreadPool.UnsafeQueueUserWorkItem((a) =>
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));

                System.Threading.SynchronizationContext.Current.Post(pl =>
                {
                    string gifFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "新手指引1.gif");
                    if (System.IO.File.Exists(gifFile))
                    {
                        try
                        {
                            // First approach: play the file with the imgGif control while
                            // gifBackImg is hidden.
                            this.gifBackImg.Visibility = Visibility.Hidden;

                            this.imgGif.Visibility = Visibility.Visible;//显示载入成功的动图;

                            this.imgGif.Load(gifFile);//载入动图

                            this.imgGif.StartAnimate();//开始播放动图
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                // Second approach: reveal gifBackImg and let the shared timer step
                                // through the frames loaded by GetGifEveryFrame.
                                this.imgGif.Visibility = Visibility.Hidden;

                                this.gifBackImg.Visibility = Visibility.Visible;//显示载入成功的动图;

                                GetGifEveryFrame(gifFile);

                                _timer.Start();//开始播放动图
                            }
                            catch (Exception ex1)
                            {
                                // The log entry holds both exceptions, the fallback's and the one
                                // from the first approach.
                                LoggerHelper.WriteError(ex1.ToString() + "  \r\n" + "方法1：" + ex.ToString(), "GIF图片显示异常", "主页面", ErrorLevel.GeneralError);
                            }
                        }


                    }
                    else
                    {
                        // Without the file, the static gifBackImg is shown and no animation
                        // starts.
                        this.imgGif.Visibility = Visibility.Hidden;
                        this.gifBackImg.Visibility = Visibility.Visible;//显示载入成功的动图;
                    }
                }, null);
            }, null);
        }
        /// <summary>
        /// 点击按钮，关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Elapsed time since construction in milliseconds. A click 4.5 s after opening
                // sends 4500.
                long ms = Convert.ToInt64((DateTime.Now.Subtract(_start)).TotalMilliseconds);

                var obj = new
                {
                    isfirst = _isfirstOpen,
                };

                var param = JsonConvert.SerializeObject(obj);

                // The duration, an empty string, the JSON {"isfirst":1} or {"isfirst":0}, and 3 go
                // to the statistics service. Any failure is ignored so the window still closes.
                FontService.FontStatisticsOfTime(ms, "", param, 3);
            }
            catch { }

            // The Closed handler sends the same mask message again when Close runs.
            Messenger.Default.Send<bool>(false, Client.UIInteraction.MessageToken.ShowWindowMask);
            _timer.Stop();
            _timer.IsEnabled = false;
            // Removing the handler from the static timer stops a later instance's ticks from
            // drawing into this window.
            _timer.Tick -= Timer_Tick;
            _frameCount = 0;
            if (_res != null)
                _res.Dispose();
            _index = 0;
            Close();
        }
    }
}
