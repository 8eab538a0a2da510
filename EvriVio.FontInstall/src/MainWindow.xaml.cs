/*
 * Runs a hidden window that polls every two seconds. It exits once neither the client nor the
 * updater process is running; otherwise it installs each TTF file in the local font folder that
 * FontReplacer.FontExist does not report as present, newest first. The same window hooks its
 * message loop to accept WM_COPYDATA requests that set or remove the current user's startup entry.
 */
using EvriVio.FontLogic.Utils;
using EvriVio.GeneralTools.StaticMethod;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace EvriVio.Install
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Static, and its Tick handler is attached only in Window_Loaded.
        /// </summary>
        private static DispatcherTimer _timer = new DispatcherTimer();
        /// <summary>
        /// Tick counter for memory clearing: it counts down from 60, then clears on the next tick,
        /// so this happens about every 61 ticks, roughly two minutes.
        /// </summary>
        private double _baseCountDown = 60;

        /// <summary>
        /// Set around each install so a tick that overlaps an install skips the folder scan.
        /// </summary>
        private bool _isLoading = false;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {   //延迟等待文件复制
            // The window handle exists by the Loaded event, so the hook can be attached here,
            // before the window is hidden.
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
            Hide();
            Visibility = Visibility.Hidden;
            _timer.Tick += ReadDataTimer_Tick;
            _timer.Interval = new TimeSpan(0, 0, 0, 2);//持续检测延迟时间
            _timer.Start();
        }

        /// <summary>
        /// 接收客户端的 WM_COPYDATA 消息（"@@Founder@@" + JSON）
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Other messages return without setting handled, so default processing still runs.
            if (msg != 0x004A)
                return IntPtr.Zero;
            try
            {
                var cds = (FontReplacer.CopyDataStruct)Marshal.PtrToStructure(lParam, typeof(FontReplacer.CopyDataStruct));
                // Payloads that are null or lack the prefix are ignored; the prefix is stripped
                // before the JSON is parsed.
                if (cds.lpData == null || !cds.lpData.StartsWith("@@Founder@@"))
                    return IntPtr.Zero;
                var copyData = JsonConvert.DeserializeObject<FontReplacer.CopyDataMessageClass>(cds.lpData.Replace("@@Founder@@", ""));
                if (copyData.CopyDataMessageType == FontReplacer.CopyDataMessageType.RegForceBootUpStartType)
                {
                    // 空字符串代表取消开机自启动，否则登记消息中的程序路径
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Register.RunKey))
                    {
                        // DeleteValue with false does not throw when the value is absent, and the
                        // stored path is quoted so spaces in it stay one argument.
                        if (string.IsNullOrEmpty(copyData.Message))
                            key.DeleteValue("EvriVio", false);
                        else
                            key.SetValue("EvriVio", "\"" + copyData.Message + "\"");
                    }
                    // Only this message type is marked handled; other parsed types fall through
                    // unhandled.
                    handled = true;
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError("开机自启注册失败：" + ex.ToString(), "");
            }
            return IntPtr.Zero;
        }

        private void ReadDataTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Checked on every tick before any install work, so the installer ends soon after
                // both watched processes are gone.
                if (!ValnoNix.IsProcessRun("EvriVio.Client") && !ValnoNix.IsProcessRun("EvriVio.Update"))
                {
                    Close();
                    Application.Current.Shutdown();
                    Environment.Exit(0);
                }

                if (_baseCountDown > 0)
                {
                    _baseCountDown--;
                }
                else
                {
                    MemoryGC.ClearMemory();
                    _baseCountDown = 60;
                }

                // A previous install is still in progress, so the folder is not scanned again.
                if (_isLoading)
                    return;

                var directory = new DirectoryInfo(LocalTemp.GetFontPath());
                var files = directory.GetFileSystemInfos("*.TTF").OrderByDescending(f => f.CreationTime).ToList();
                foreach (var file in files)
                {
                    // A non-empty result means the font is already installed, so the file is
                    // skipped.
                    if (!string.IsNullOrEmpty(FontReplacer.FontExist(file.FullName))) continue;

                    _isLoading = true;
                    FontReplacer.InstallFont(file.FullName);
                    _isLoading = false;
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError("字体安装失败：" + ex.ToString(), "");
                // Resets the guard after a failed install so later ticks can try again.
                _isLoading = false;
            }
        }
    }
}
