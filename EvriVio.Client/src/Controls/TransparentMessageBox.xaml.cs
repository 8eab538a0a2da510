/*
 * Shows a short-lived notification window that closes itself after a set time. A static Show
 * overload builds the window, whose constructor picks the display time and starts a dispatcher
 * timer at once. Show then sets the message text, attaches an owner if one is available, places
 * the box relative to that owner and shows it. When the timer ticks, the window stops the timer
 * and closes. With offsets, the horizontal position waits for the Loaded handler, where the box's
 * own rendered width is known.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EvriVio.Client.Controls
{
    /// <summary>
    /// TransparentMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class TransparentMessageBox : Window
    {
        public enum TranparentBoxType
        {
            //警告
            Warn,
            //错误
            Error,
            //正确
            Correct
        }

        /// <summary>
        /// 计时器
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _timer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// 消息框垂直偏移量
        /// </summary>
        public double VerticalOffset { get; set; } = 0;

        /// <summary>
        /// 消息框水平偏移量
        /// </summary>
        public double HorizontalOffset { get; set; } = 0;

        /// <summary>
        /// 标记消息框是否有偏移量
        /// </summary>
        public bool HasOffset { get; set; } = false;

        /// <summary>
        /// 内容类型
        /// </summary>
        public TranparentBoxType BoxType { get; set; } = TranparentBoxType.Warn;

        /// <summary>
        /// 无偏移量消息框初始化及配置
        /// </summary>
        /// <param name="tranparentBoxType"></param>
        public TransparentMessageBox(TranparentBoxType tranparentBoxType)
        {
            // BoxType is assigned before InitializeComponent, so it already holds the chosen type
            // while the XAML content is built.
            BoxType = tranparentBoxType;
            InitializeComponent();

            //无每次消息框显示间隔，默认2s消息框显示时长
            _timer.Interval = new TimeSpan(0, 0, 0, 2, 0);
            // The timer starts in the constructor, so the display time counts from construction
            // rather than from the later Show call.
            _timer.Tick += new EventHandler(ReadDataTimer_Tick);
            //定时器开始计时
            _timer.Start();

            //消息框位置初始化，相较于MainWindow位置进行偏移
            this.Loaded += TransparentMessageBox_Loaded;
        }

        /// <summary>
        /// 无偏移量消息框初始化及配置
        /// </summary>
        /// <param name="tranparentBoxType"></param>
        /// <param name="millisecond"></param>
        public TransparentMessageBox(TranparentBoxType tranparentBoxType, int millisecond)
        {
            BoxType = tranparentBoxType;

            InitializeComponent();

            //无每次消息框显示间隔，由指定时间决定消息框显示时长
            int seconds = millisecond / 1000;
            // Splits the total into whole seconds and a remainder, e.g. 2500 gives 2 s and 500 ms,
            // an interval of 2.5 s. A negative total yields a negative interval, which the
            // DispatcherTimer Interval setter rejects with an ArgumentOutOfRangeException.
            millisecond -= seconds * 1000;
            _timer.Interval = new TimeSpan(0, 0, 0, seconds, millisecond);
            _timer.Tick += new EventHandler(ReadDataTimer_Tick);
            //定时器开始计时
            _timer.Start();

            //消息框位置初始化，相较于MainWindow位置进行偏移
            this.Loaded += TransparentMessageBox_Loaded;
        }

        /// <summary>
        /// 时间到，关闭消息框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReadDataTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first keeps the timer from ticking again, so Close runs once per box.
            _timer.Stop();
            _timer.IsEnabled = false;
            Close();
        }

        //显示默认时间2s的消息框
        public static void Show(string message, TranparentBoxType tranparentBoxType)
        {
            TransparentMessageBox transparentMessageBox = new TransparentMessageBox(tranparentBoxType);
            transparentMessageBox.Message = message;
            // Without an active window the box gets no owner and keeps the position WPF gives it
            // by default.
            if (App.ActiveWindow != null)
            {
                transparentMessageBox.Owner = App.ActiveWindow;
                transparentMessageBox.Top = App.ActiveWindow.Top + 45;
                // Example: an owner with Left 100 and ActualWidth 1000 gives 100 + 56 + (1000 - 56
                // - 220) / 2 = 518.
                transparentMessageBox.Left = App.ActiveWindow.Left + 56 + (App.ActiveWindow.ActualWidth - 56 - 220) / 2;
            }
            transparentMessageBox.Show();
        }
        //显示millisecond为持续时间长度的消息框，时间单位毫秒
        public static void Show(string message, TranparentBoxType tranparentBoxType, int milliseconds)
        {
            TransparentMessageBox transparentMessageBox = new TransparentMessageBox(tranparentBoxType, milliseconds);
            transparentMessageBox.Message = message;
            if (App.ActiveWindow != null)
            {
                transparentMessageBox.Owner = App.ActiveWindow;
                transparentMessageBox.Top = App.ActiveWindow.Top + 45;
                transparentMessageBox.Left = App.ActiveWindow.Left + 56 + (App.ActiveWindow.ActualWidth - 56 - 220) / 2;
            }
            transparentMessageBox.Show();
        }

        /// <summary>
        /// 显示milisecond为持续时间长度的消息框,本窗口
        /// </summary>
        /// <param name="message"></param>
        /// <param name="tranparentBoxType"></param>
        /// <param name="milliseconds"></param>
        /// <param name="owner">本窗口</param>
        public static void Show(string message, TranparentBoxType tranparentBoxType, int milliseconds, Window owner)
        {
            TransparentMessageBox transparentMessageBox = new TransparentMessageBox(tranparentBoxType, milliseconds);
            transparentMessageBox.Message = message;
            if (owner != null)
            {
                transparentMessageBox.Owner = owner;
                transparentMessageBox.Top = owner.Top + 45;
                transparentMessageBox.Left = owner.Left + 56 + (owner.ActualWidth - 56 - 220) / 2;
            }
            transparentMessageBox.Show();
        }
        //显示milisecond为持续时间长度的消息框，偏移量，拥有者（放在某对象内部，更新问题消息提示框），时间单位毫秒
        public static void Show(string message, TranparentBoxType tranparentBoxType, int milliseconds, Window owner, int verticalOffset, int horizontalOffset)
        {
            TransparentMessageBox transparentMessageBox = new TransparentMessageBox(tranparentBoxType, milliseconds);
            transparentMessageBox.Message = message;
            if (owner != null)
            {
                transparentMessageBox.Owner = owner;
                // The vertical offset is added directly to the owner's top, while the horizontal
                // position is left to the Loaded handler.
                transparentMessageBox.Top = owner.Top + verticalOffset;
            }
            // HasOffset is set even without an owner, but the Loaded handler then skips
            // positioning, so the stored offsets have no effect.
            transparentMessageBox.HasOffset = true;
            transparentMessageBox.VerticalOffset = verticalOffset;
            transparentMessageBox.HorizontalOffset = horizontalOffset;
            transparentMessageBox.Show();
        }

        //消息框加载时的动作，进行一定的偏移
        private void TransparentMessageBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs after layout, when this.ActualWidth is the box's rendered width. Example: owner
            // Left 100, owner width 800, HorizontalOffset 200 and box width 220 give 100 + (800 -
            // 200 - 220) / 2 = 290.
            if (HasOffset && this.Owner != null)
            {
                this.Left = this.Owner.Left + (Owner.ActualWidth - HorizontalOffset - this.ActualWidth) / 2;
            }
        }

        /// <summary>
        /// Reads and writes the text block created by InitializeComponent, which each constructor
        /// calls before Show sets the message.
        /// </summary>
        public string Message
        {
            get { return this.textBlock.Text; }
            set { this.textBlock.Text = value; }
        }
    }
}
