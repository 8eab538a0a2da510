/*
 * Handles start-up, crash handling and the hand-off between running copies of the WPF client. At
 * start-up, a second copy finds the running copy and brings its window forward. It then sends that
 * window WM_COPYDATA messages: one asks it to show itself, and one carries the web parameter
 * parsed from the first command-line argument. The second copy then exits. Otherwise the argument
 * is parsed into the shared AppParameter, which OnHideWindow and GetWebParameter read later. Both
 * unhandled-exception handlers log with CPU and memory figures, report session length, show the
 * error window unless started hidden, deactivate fonts and end the process.
 */
using EvriVio.Client.Controls;
using EvriVio.Client.Entity;
using EvriVio.Client.ViewModel;
using EvriVio.FontLogic.Service;
using EvriVio.FontLogic.Utils;
using static EvriVio.FontLogic.Utils.FontReplacer;
using EvriVio.GeneralTools.StaticMethod;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Application = System.Windows.Application;

namespace EvriVio.Client
{
    public partial class App : Application
    {
        public static bool IsOpen { get; set; } = true;

        /// <summary>
        /// Created on first use by GetCPUPercent and then kept, so each later NextValue call
        /// measures against the previous sample.
        /// </summary>
        static PerformanceCounter cpuCounter = null;
        public const int WS_SHOWNORMAL = 1;
        const int SW_SHOWNOACTIVATE = 4;
        const int SW_SHOW = 5;
        [DllImport("User32.dll")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
        [DllImport("User32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
        /// <summary>
        /// Its value 9 is passed as a literal to ShowWindowAsync in HandleRunningInstance.
        /// </summary>
        public const int SW_RESTORE = 9;
        public const int SW_HIDE = 0;
        /// <summary>
        /// Message id that SetWindowState uses to pass strings to the running copy's window.
        /// </summary>
        const int WM_COPYDATA = 0x4A;

        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowThreadProcessId(IntPtr hwnd, out int ID);


        public App()
        {
            // Both exception handlers are attached here, before Startup fires.
            this.Startup += App_Startup;
            this.DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
        }
        /// <summary>
        /// Shared start-up state: GetParameter sets it from the command line and ClearParameter
        /// resets it. StartType None means no usable argument was given.
        /// </summary>
        public static ProgramStartParameter AppParameter { get; set; } = new ProgramStartParameter() { StartType = ProgramStartParameterType.None };
        public static System.Windows.Window ActiveWindow { get; set; }
        public static System.Windows.Window MainWindow { get; set; }
        /// <summary>
        /// 程序处于Loading状态时，捕获异常
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Logging and the usage report run before the error window is shown and the process
            // exits. The empty catch keeps a failure there from raising a second crash.
            WaitCallback work = (a) =>
            {
                try
                {
                    LoggerHelper.WriteError(e.ExceptionObject.ToString() + "\r\n" + App.GetCPUPercent() + "\r\n" + App.GetWorkingMemory() + "\r\nRenderCapability.Tier=" + System.Windows.Media.RenderCapability.Tier, "程序崩溃2");
                    var time = Convert.ToInt64((DateTime.Now.Subtract(FontPlusUser.GetInstance().StartTime)).TotalSeconds);
                    Proxy.UserLengthOfTime(time, FontPlusUser.GetInstance().Token);
                }
                catch
                {

                }
            };
            // The callback is invoked directly, not queued, so logging finishes on this thread
            // before the error window appears.
            work(null);
            //loading时如果隐藏程序，则不弹窗
            if (!OnHideWindow())
                ErrorSubmissionWindow.Show(Encrypt.CreateMD5UniqueID(HardwareVersion.GetDiskDrivePNPDeviceID()));

            try
            {
                // Fonts are deactivated before exit; a failure here is ignored so the process
                // still ends.
                DataUpdateViewModel.UnActiveAllFont();
            }
            catch
            {

            }

            if (App.Current != null)
                App.Current.Shutdown();
            // Forces exit with code 0 whether or not Shutdown has completed.
            Environment.Exit(0);
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            WaitCallback work = (a) =>
            {
                try
                {
                    LoggerHelper.WriteError(e.Exception.Message + "\r\n" + e.Exception.ToString() + "\r\n" + e.Exception.Source + "\r\n" + App.GetCPUPercent() + "\r\n" + App.GetWorkingMemory() + "\r\nRenderCapability.Tier=" + System.Windows.Media.RenderCapability.Tier, "程序崩溃");
                    var time = Convert.ToInt64((DateTime.Now.Subtract(FontPlusUser.GetInstance().StartTime)).TotalSeconds);
                    Proxy.UserLengthOfTime(time, FontPlusUser.GetInstance().Token);
                }
                catch
                {

                }
            };
            work(null);
            //进入程序后
            if (!OnHideWindow())
            {
                // Unlike the domain handler, this handler guards showing the error window, so a
                // failure there still reaches font cleanup and exit.
                try
                {
                    ErrorSubmissionWindow.Show(Encrypt.CreateMD5UniqueID(HardwareVersion.GetDiskDrivePNPDeviceID()));
                }
                catch
                {

                }
            }

            try
            {
                DataUpdateViewModel.UnActiveAllFont();
            }
            catch
            {

            }
            if (App.Current != null)
                App.Current.Shutdown();
            // Marks the exception handled just before the forced exit.
            e.Handled = true;
            Environment.Exit(0);
        }

        #region 获取服务器状态使用值
        public static string GetCPUPercent()
        {
            try
            {
                // The counter instance is the fixed process name, while GetWorkingMemory uses the
                // current process name.
                if (cpuCounter == null)
                    cpuCounter = new PerformanceCounter("Process", "% Processor Time", "EvriVio.Client");
                return "字加电脑CPU使用率：" + cpuCounter.NextValue() + "%";
            }
            catch
            {
                // Any counter failure yields an empty string, so the crash log is still written.
                return "";
            }
        }

        public static string GetWorkingMemory()
        {
            try
            {
                PerformanceCounter memPerf = new PerformanceCounter();
                memPerf = new PerformanceCounter("Process", "Working Set", Process.GetCurrentProcess().ProcessName);
                // Working Set is in bytes, and dividing twice by 1024 gives MB; for example,
                // 52428800 bytes gives 50MB.
                return "字加内存使用：" + (memPerf.NextValue() / 1024 / 1024) + "MB";
            }
            catch
            {
                return "";
            }
        }
        #endregion

        void App_Startup(object sender, StartupEventArgs e)
        {
            // A second copy hands over to the running copy, with its web hand-off if it has
            // one, and exits with code 1.
            Process instance = RunningInstance();//判断程序是否已启动
            if (instance != null)
            {
                // The argument is parsed before the hand-off so SetWindowState can forward the web
                // parameter. Trim strips leading and trailing backslash and double-quote
                // characters, so "{...}" becomes {...}.
                if (e.Args.Count() > 0)
                    GetParameter(e.Args[0].ToString().Trim("\\\"".ToCharArray()));
                HandleRunningInstance(instance);
                Environment.Exit(1);
            }

            //参数处理
            if (e.Args.Count() > 0)
            {
                var json = e.Args[0].ToString().Trim("\\\"".ToCharArray());
                // An argument that trims to empty leaves AppParameter at its default of None.
                if (!string.IsNullOrEmpty(json))
                {
                    //由启动页启动
                    GetParameter(e.Args[0].ToString().Trim("\\\"".ToCharArray()));
                }
            }
        }

        /// <summary>
        /// 启动字库新版前，需要在app类中将值处理完成
        /// </summary>
        /// <returns></returns>
        public static string GetWebParameter()
        {
            // Returns empty unless the start type is WebParemeter, and SetWindowState skips its
            // second message on empty.
            if (AppParameter.StartType == ProgramStartParameterType.WebParemeter)
                return AppParameter.Message.Replace("@@Founder@@", "\"");
            else
                return "";
        }

        private static void GetParameter(string msg)
        {
            try
            {
                // The @@Founder@@ marker is turned back into double quotes before JSON parsing.
                AppParameter = JsonConvert.DeserializeObject<ProgramStartParameter>(msg.Replace("@@Founder@@", "\""));
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "程序间传参错误", "主程序", ErrorLevel.Serious, "", msg);
                // On bad JSON the parameter falls back to StartType None with an empty Message.
                AppParameter = new ProgramStartParameter();
            }
        }

        public static bool OnHideWindow()
        {
            //开机自动启动
            if (AppParameter.StartType == ProgramStartParameterType.Bootup)
            {
                // Only a Bootup start whose Message is exactly hidden counts as hidden, and in
                // that case the crash handlers skip the error window.
                if (AppParameter.Message == "hidden")
                    return true;
            }
            return false;
        }

        public static void ClearParameter()
        {
            AppParameter = new ProgramStartParameter() { StartType = ProgramStartParameterType.None };
        }

        public class ProgramStartParameter
        {
            public ProgramStartParameterType StartType { get; set; } = ProgramStartParameterType.None;
            public string Message { get; set; } = "";
        }
        /// <summary>
        /// 主后台程序传参方法，需要解析传入的参数类型，以便做相应的页面切换
        /// </summary>
        public enum ProgramStartParameterType
        {
            None,
            Bootup,
            WebParemeter
        }

        /// <summary>
        /// Returns the first other process named EvriVio.Client, or null when none exists.
        /// </summary>
        public static Process RunningInstance()
        {
            Process current = Process.GetCurrentProcess();
            var processArr = Process.GetProcessesByName("EvriVio.Client").ToList();
            foreach (Process process in processArr)
            {
                if (process.Id != current.Id)
                {
                    return process;
                }
            }
            return null;
        }
        public static void HandleRunningInstance(Process instance)
        {
            // Finds the top-level window titled 字加 and checks that it belongs to the found
            // process; if it does not, nothing is shown or sent.
            IntPtr thisHwnd = FindWindow(null, "字加");
            int pid_des = -1;
            GetWindowThreadProcessId( thisHwnd, out pid_des);
            if (pid_des != instance.Id)
            {
                return;
            }
            else
            {
                // 9 restores a minimized window before it is brought to the front.
                ShowWindowAsync(thisHwnd, 9);

                SetForegroundWindow(thisHwnd);
                // Asks the running copy over WM_COPYDATA to show itself and to run any web
                // parameter.
                SetWindowState(thisHwnd);
            }
        }

        static void SetWindowState(IntPtr hWnd)
        {
            CopyDataMessageClass copyData = new CopyDataMessageClass();
            copyData.CopyDataMessageType = CopyDataMessageType.ShowWindow;
            copyData.Message = "Visible";
            // The payload is the JSON of copyData with @@Founder@@ prefixed.
            var str_Serial = "@@Founder@@" + JsonConvert.SerializeObject(copyData);

            CopyDataStruct cdt;
            cdt.dwData = IntPtr.Zero;
            cdt.lpData = str_Serial;//传递的数据
            // cbData counts bytes in the system default encoding plus one for a terminating null.
            cdt.cbData = Encoding.Default.GetBytes(str_Serial).Length + 1;//该字符串的长度

            SendMessage(hWnd, WM_COPYDATA, 0, ref cdt);

            // A second message carries the web parameter only when one was passed; the same struct
            // is reused with new data and a new length.
            if (!string.IsNullOrEmpty(GetWebParameter()))
            {
                copyData.CopyDataMessageType = CopyDataMessageType.ExecuteJsFromOuter;
                copyData.Message = GetWebParameter();
                cdt.lpData = "@@Founder@@" + JsonConvert.SerializeObject(copyData);
                cdt.cbData = Encoding.Default.GetBytes(cdt.lpData).Length + 1;
                SendMessage(hWnd, WM_COPYDATA, 0, ref cdt);
            }
        }
    }
}
