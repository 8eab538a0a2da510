/*
 * Starts the application as a single instance and turns crashes into logged reports followed by
 * process exit. At startup, a second copy finds an earlier process with the same name, brings that
 * process's window forward, and sends it a WM_COPYDATA message asking it to become visible; it
 * then exits. The first copy instead parses its first command-line argument into the shared static
 * AppParameter. That parameter later decides whether the start is hidden. A hidden start changes
 * how both crash handlers report: they log inline and show no error window. Both crash handlers
 * end by shutting down and calling Environment.Exit.
 */
using EvriVio.Client.Controls;
using EvriVio.FontLogic.Service;
using EvriVio.FontLogic.Utils;
using EvriVio.Client.Entity;
using EvriVio.GeneralTools;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace EvriVio.Client
{
    /// <summary>
    /// 应用程序入口，处理单实例运行、启动参数和未处理异常
    /// </summary>
    public partial class App : Application
    {
        #region 进程间通信
        /// <summary>
        /// Shared start state read by OnHideWindow and GetWebParameter. Its StartType stays None
        /// until App_Startup replaces it, and a parse failure replaces it with a fresh default
        /// object, which is also None.
        /// </summary>
        public static ProgramStartParameter AppParameter { get; set; } = new ProgramStartParameter() { StartType = ProgramStartParameterType.None };
        public const int WS_SHOWNORMAL = 1;
        private const int SW_SHOWNOACTIVATE = 4;
        private const int SW_SHOW = 5;
        public const int SW_RESTORE = 9;
        public const int SW_HIDE = 0;
        /// <summary>
        /// Windows message id that SetWindowState uses to pass a string to the running instance's
        /// window.
        /// </summary>
        private const int WM_COPYDATA = 0x4A;
        /// <summary>
        /// 异步设置窗口显示状态
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="cmdShow"></param>
        /// <returns></returns>

        [DllImport("User32.dll")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);

        [DllImport("User32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowThreadProcessId(IntPtr hwnd, out int ID);
        #endregion
        /// <summary>
        /// Handlers are attached in the constructor so they are in place before the Startup event
        /// fires and before any dispatcher work runs.
        /// </summary>
        public App()
        {
            this.Startup += new StartupEventHandler(App_Startup);
            this.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(this.App_DispatcherUnhandledException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(this.CurrentDomain_UnhandledException);

        }

        public static Window ActiveWindow { get; set; }

        /// <summary>
        /// Runs for exceptions on any thread that reach the AppDomain unhandled. The action logs
        /// the exception with CPU, memory and render tier text, then reports the seconds since the
        /// user's StartTime through Proxy.UserLengthOfTime.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Action a = new Action(() =>
            {
                try
                {
                    LoggerHelper.WriteError(e.ExceptionObject.ToString() + "\r\n"+GetCPUPercent()+"\r\n"+ GetWorkingMemory()+ "\r\nRenderCapability.Tier="+ RenderCapability.Tier, "程序崩溃2", "主程序");
                    // Session length in whole seconds; Convert.ToInt64 rounds, so a StartTime 90.6
                    // seconds ago gives 91.
                    long length = Convert.ToInt64((DateTime.Now.Subtract(FontPlusUser.GetInstance().StartTime)).TotalSeconds);
                    Proxy.UserLengthOfTime(length, FontPlusUser.GetInstance().Token);
                }
                catch { }
            });

            // Logging and the usage report run off the UI thread, or inline on a hidden start that
            // exits at once. Their failures are swallowed so reporting cannot raise a second crash.
            if (OnHideWindow())
                a();
            else
                ThreadPool.UnsafeQueueUserWorkItem((object o) => a(), null);

            // The error window appears only on a visible start, so a hidden boot start exits
            // without any UI.
            if (!OnHideWindow())
                ErrorSubmissionWindow.Show(Encrypt.CreateMD5UniqueID(StaticMethod.HardwareVersion.GetDiskDrivePNPDeviceID()));
            if (Application.Current != null)
                Application.Current.Shutdown();
            System.Environment.Exit(0);
        }

        /// <summary>
        /// Handles exceptions raised on the UI dispatcher with the same steps as
        /// CurrentDomain_UnhandledException, adding the message and source to the log text.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Action a = new Action(() =>
            {
                try
                {
                    LoggerHelper.WriteError(e.Exception.Message + "\r\n" + e.Exception.ToString() + "\r\n" + e.Exception.Source + "\r\n" + GetCPUPercent() + "\r\n" + GetWorkingMemory() + "\r\nRenderCapability.Tier=" + RenderCapability.Tier, "程序崩溃", "主程序");
                    long length = Convert.ToInt64((DateTime.Now.Subtract(FontPlusUser.GetInstance().StartTime)).TotalSeconds);
                    Proxy.UserLengthOfTime(length, FontPlusUser.GetInstance().Token);
                }
                catch { }
            });

            if (OnHideWindow())
                a();
            else
                ThreadPool.UnsafeQueueUserWorkItem((object o) => a(), null);

            if (!OnHideWindow())
                ErrorSubmissionWindow.Show(Encrypt.CreateMD5UniqueID(StaticMethod.HardwareVersion.GetDiskDrivePNPDeviceID()));
            // Shutdown is requested first, and Exit then ends the process with code 0 without
            // waiting for that shutdown to finish.
            if (Application.Current != null)
                Application.Current.Shutdown();
            e.Handled = true;
            System.Environment.Exit(0);
        }
        /// <summary>
        /// Created once and reused across calls; each call repoints it at this process's instance.
        /// </summary>
        private static PerformanceCounter cpuCounter = null;
        /// <summary>
        /// Returns a text line with the processor-time reading divided by the core count, giving a
        /// share of the whole machine; for example, a raw 200 on 8 cores reads 25. Any counter
        /// error yields an empty string so crash logging still goes on.
        /// </summary>
        public static string GetCPUPercent()
        {
            try
            {
                if (cpuCounter == null)
                    cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");

                // The counter is first built for the total processor instance, then switched on
                // every call to the Process category and the instance named EvriVio.Client.
                cpuCounter.CategoryName = "Process";
                cpuCounter.CounterName = "% Processor Time";
                cpuCounter.InstanceName = "EvriVio.Client";
                return "字加电脑CPU使用率：" + cpuCounter.NextValue() / Environment.ProcessorCount + "%";
            }
            catch
            {
                return "";
            }
        }

        public static string GetWorkingMemory()
        {
            try
            {
                PerformanceCounter pc = new PerformanceCounter();
                pc = new PerformanceCounter("Process", "Working Set", Process.GetCurrentProcess().ProcessName);
                // Working Set is read in bytes and divided by 1024 twice, so 52428800 bytes shows
                // as 50MB.
                return "字加内存使用：" + pc.NextValue() / 1024f / 1024f + "MB";
            }
            catch
            {
                return "";
            }
        }


        /// <summary>
        /// A second copy hands control to the earlier one and exits with code 1, so it never parses
        /// arguments or opens windows.
        /// </summary>
        private void App_Startup(object sender, StartupEventArgs e)
        {
            Process instance = RunningInstance();

            if (instance != null)
            {
                HandleRunningInstance(instance);
                Environment.Exit(1);
            }
            else
            {
                if (e.Args.Count() > 0)
                {
                    // Only the first argument is used, with backslashes and double quotes trimmed
                    // from both ends. An argument that is empty after trimming is ignored, which
                    // leaves AppParameter at its default.
                    var tempStr = e.Args[0].ToString().Trim(new char[] { '\\', '\"' });
                    if (!string.IsNullOrEmpty(tempStr))
                        GetParameter(e.Args[0].ToString().Trim(new char[] { '\\', '\"' }));
                }
            }
        }

        /// <summary>
        /// For a web-parameter start, returns the message with each marker turned back into a
        /// double quote; any other start type gives an empty string.
        /// </summary>
        public static string GetWebParameter()
        {
            if (AppParameter.StartType == ProgramStartParameterType.WebParemeter)
                return AppParameter.Message.Replace("@@Founder@@", "\"");

            return "";
        }

        /// <summary>
        /// The argument carries JSON whose quotes were replaced by the marker string, so the marker
        /// becomes a quote again before deserialising. On failure, the error and the raw text are
        /// logged and a default parameter is stored.
        /// </summary>
        private static void GetParameter(string msg)
        {
            try
            {
                AppParameter = JsonConvert.DeserializeObject<ProgramStartParameter>(msg
                    .Replace("@@Founder@@", "\""));
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "程序间传参错误", "主程序", ErrorLevel.严重, "", msg);
                AppParameter = new ProgramStartParameter();
            }
        }
        /// <summary>
        /// 判断是否为隐藏启动
        /// </summary>
        /// <returns></returns>
        public static bool OnHideWindow()
        {
            // A start counts as hidden only when the type is Bootup and the message is exactly the
            // text hidden; other start types never count as hidden.
            if (AppParameter.StartType == ProgramStartParameterType.Bootup)
            {
                if (AppParameter.Message == "hidden")
                    return true;

            }
            return false;
        }

        /// <summary>
        /// 判断此程序是否已经启动
        /// </summary>
        /// <returns></returns>
        public static Process RunningInstance()
        {
            // Matches processes by the fixed name EvriVio.Client and returns the first whose Id
            // differs from the current one, or null when there is none.
            Process current = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName("EvriVio.Client");
            // Loop through the running processes in with the same name
            foreach (Process process in processes)
            {
                if (process.Id != current.Id)
                {
                    return process;
                }
            }
            return null;
        }

        /// <summary>
        /// 当此进程已经启动时，调用此方法进行相关处理
        /// </summary>
        /// <param name="instance"></param>
        public static void HandleRunningInstance(Process instance)
        {
            // The window is found by its title and is acted on only when its owning process id
            // equals the earlier instance's Id.
            IntPtr hWnd = FindWindow(null, "字加");
            int processID = -1;
            GetWindowThreadProcessId(hWnd, out processID);

            if (processID != instance.Id)
                return;

            // Restore undoes minimising before the window is brought to the foreground and told to
            // become visible.
            ShowWindowAsync(hWnd, SW_RESTORE);
            SetForegroundWindow(hWnd);
            SetWindowState(hWnd);
        }
        private static void SetWindowState(IntPtr hWnd)
        {
            // Builds a SetWindowsMessage request with the text Visible, serialises it to JSON and
            // prefixes the marker string, matching the marked format used for start arguments.
            FontReplacer.CopyDataMessageClass msg = new FontReplacer.CopyDataMessageClass();
            msg.CopyDataMessageType = FontReplacer.CopyDataMessageType.SetWindowsMessage;
            msg.Message = "Visible";
            string strTemp = "@@Founder@@" + JsonConvert.SerializeObject(msg);
            FontReplacer.CopyDataStruct copyDataStruct;
            copyDataStruct.dwData = IntPtr.Zero;
            copyDataStruct.lpData = strTemp;
            // cbData counts the bytes in the system default encoding plus one byte for a
            // terminating null character.
            copyDataStruct.cbData = System.Text.Encoding.Default.GetBytes(strTemp).Length + 1;
            FontReplacer.SendMessage(hWnd, WM_COPYDATA, 0, ref copyDataStruct);
        }
    }

    public partial class App
    {
        /// <summary>
        /// Shape of the JSON passed as the first argument; the defaults give a None start with an
        /// empty message.
        /// </summary>
        public class ProgramStartParameter
        {
            public ProgramStartParameterType StartType { get; set; } = ProgramStartParameterType.None;
            public string Message { get; set; } = "";
        }
        public enum ProgramStartParameterType
        {
            None,
            Bootup,//开机自动启动
            WebParemeter
        }
    }
}
