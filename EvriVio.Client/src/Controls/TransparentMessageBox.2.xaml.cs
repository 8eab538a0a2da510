/*
 * Shows a message popup that closes itself. Each static Show overload builds a window of the
 * chosen box type, writes the text into its textBlock, places it relative to an owner window if
 * there is one, and shows it without blocking. Closing is driven by one static DispatcherTimer
 * that every instance shares. Each constructor subscribes its own Tick handler and restarts that
 * timer. Because the timer is shared, a newer box restarts the countdown for boxes already open,
 * and the first tick closes all of them together.
 */
namespace EvriVio.Client.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>
    /// TransparentMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class TransparentMessageBox : Window
    {
        /// <summary>
        /// Static, so one interval and one countdown serve every open box. A later constructor
        /// setting Interval and calling Start replaces the timing of earlier boxes.
        /// </summary>
        static DispatcherTimer _timer = new DispatcherTimer();

        public enum TranparentBoxType
        {
            /// <summary>
            /// 仅显示提示框
            /// </summary>
            Warn,
            /// <summary>
            /// 显示错误框
            /// </summary>
            Error,
            /// <summary>
            /// 显示正确框
            /// </summary>
            Correct
        }

        public TranparentBoxType BoxType { get; set; } = TranparentBoxType.Warn;

        /// <summary>
        /// 默认2秒后自动消失
        /// </summary>
        /// <param name="tranparentBoxType"></param>
        public TransparentMessageBox(TranparentBoxType tranparentBoxType)
        {
            this.BoxType = tranparentBoxType;
            InitializeComponent();
            // The arguments are days, hours, minutes, seconds and milliseconds, so this gives two
            // seconds.
            _timer.Interval = new TimeSpan(0, 0, 0, 2, 0);
            _timer.Tick += ReadDataTimer_Tick;
            _timer.Start();
        }

        /// <summary>
        /// 自定义消失时间
        /// </summary>
        /// <param name="tranparentBoxType"></param>
        /// <param name="millisecond"></param>
        public TransparentMessageBox(TranparentBoxType tranparentBoxType, int millisecond)
        {
            this.BoxType = tranparentBoxType;
            InitializeComponent();
            // Integer division splits the total into whole seconds and a remainder. For example,
            // 2500 gives ss = 2 and millisecond = 500, which is a 2.5 second interval.
            var ss = millisecond / 1000;
            millisecond = millisecond - ss * 1000;

            _timer.Interval = new TimeSpan(0, 0, 0, ss, millisecond);
            _timer.Tick += ReadDataTimer_Tick;
            _timer.Start();
        }

        private void ReadDataTimer_Tick(object sender, EventArgs e)
        {
            // Every handler subscribed when the tick fires runs in this same event, so all open
            // boxes close now. Each handler removes only its own subscription.
            _timer.Tick -= ReadDataTimer_Tick;
            _timer.Stop();
            _timer.IsEnabled = false;
            this.Close();
        }

        /// <summary>
        /// 弹出提示框
        /// </summary>
        /// <param name="message"></param>
        /// <param name="tranparentBoxType"></param>
        public static void Show(string message, TranparentBoxType tranparentBoxType)
        {
            TransparentMessageBox transparentMessageBox = new TransparentMessageBox(tranparentBoxType);
            transparentMessageBox.Message = message;
            // Without an active window, the box gets no owner and keeps WPF's default placement.
            if (App.ActiveWindow != null)
            {
                transparentMessageBox.Owner = App.ActiveWindow;
                transparentMessageBox.Top = App.ActiveWindow.Top + 45;
                // Worked example: owner Left 100 and ActualWidth 1290 give 100 + 90 + (1290 - 90 -
                // 200) / 2 = 690. Top sits 45 below the owner's top.
                transparentMessageBox.Left = App.ActiveWindow.Left + 90 + (App.ActiveWindow.ActualWidth - 90 - 200) / 2;
            }
            transparentMessageBox.Show();
        }

        /// <summary>
        /// 自定义显示时长
        /// </summary>
        /// <param name="message"></param>
        /// <param name="tranparentBoxType"></param>
        /// <param name="milliseconds"></param>
        public static void Show(string message, TranparentBoxType tranparentBoxType,int milliseconds)
        {
            TransparentMessageBox transparentMessageBox = new TransparentMessageBox(tranparentBoxType, milliseconds);
            // Set after construction because textBlock exists only once InitializeComponent has
            // run.
            transparentMessageBox.Message = message;
            if (App.ActiveWindow != null)
            {
                transparentMessageBox.Owner = App.ActiveWindow;
                transparentMessageBox.Top = App.ActiveWindow.Top + 45;
                transparentMessageBox.Left = App.ActiveWindow.Left + 90 + (App.ActiveWindow.ActualWidth - 90 - 200) / 2;
            }
            transparentMessageBox.Show();
        }

        /// <summary>
        /// 直接调用主入口
        /// </summary>
        /// <param name="message"></param>
        /// <param name="tranparentBoxType"></param>
        /// <param name="milliseconds"></param>
        /// <param name="owner"></param>
        public static void Show(string message, TranparentBoxType tranparentBoxType, int milliseconds, Window owner)
        {
            TransparentMessageBox transparentMessageBox = new TransparentMessageBox(tranparentBoxType, milliseconds);
            transparentMessageBox.Message = message;
            // Uses the same placement as the other overloads, but against the given owner instead
            // of App.ActiveWindow. A null owner leaves the default placement.
            if (owner != null)
            {
                transparentMessageBox.Owner = owner;
                transparentMessageBox.Top = owner.Top + 45;
                transparentMessageBox.Left = owner.Left + 90 + (owner.ActualWidth - 90 - 200) / 2;
            }
            transparentMessageBox.Show();
        }

        /// <summary>
        /// Reads and writes the XAML textBlock directly, with no separate backing field.
        /// </summary>
        public string Message
        {
            get
            {
                return textBlock.Text;
            }
            set
            {
                textBlock.Text = value;
            }
        }

    }
}
