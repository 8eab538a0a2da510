/*
 * Provides static helpers for host design software built on Win32 calls, processes and the
 * registry. SearchSoftwarePath finds a running executable, first through the process that owns a
 * window and then by process name, and appends reasons for any miss to err. RunCmdByShell launches
 * an executable with a quoted script argument. RefreshSoftware brings matching windows to the
 * front. GetUserSoftwares scans registry uninstall keys for supported products and returns them as
 * JSON.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace EvriVio.FontLogic.Intraction
{
    /// <summary>
    /// 宿主软件的查找、脚本执行与已安装软件的收集
    /// </summary>
    public class FontInteraction
    {
        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int GetWindowThreadProcessId(IntPtr hWnd, out int processId);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// 支持换字的软件在卸载信息中的名称关键字
        /// </summary>
        private static readonly string[] SupportedSoftwares = { "Photoshop", "Illustrator", "InDesign", "After Effects", "CorelDRAW", "Microsoft Office", "WPS" };

        /// <summary>
        /// 查找软件的可执行文件路径：先看窗口所属的进程，再看同名的运行进程
        /// </summary>
        /// <param name="exe">程序名，如 Photoshop、AfterFX</param>
        /// <param name="hwnd">宿主窗口句柄</param>
        /// <param name="err">未找到时的原因</param>
        /// <returns>可执行文件全路径，未找到为空字符串</returns>
        public static string SearchSoftwarePath(string exe, IntPtr hwnd, ref string err)
        {
            // The window's process is added first, so it wins over other processes with the same
            // name.
            List<Process> processes = new List<Process>();
            try
            {
                if (hwnd != IntPtr.Zero)
                {
                    // If the handle or process lookup fails, the message is appended to err and
                    // the search continues by name.
                    GetWindowThreadProcessId(hwnd, out int pid);
                    processes.Add(Process.GetProcessById(pid));
                }
            }
            catch (Exception ex)
            {
                err += ex.Message + " ";
            }
            // GetProcessesByName expects the name without ".exe", so exe should be given as, for
            // example, "AfterFX".
            processes.AddRange(Process.GetProcessesByName(exe));
            foreach (Process process in processes)
            {
                try
                {
                    // Reading MainModule can throw, for instance when access is denied. The error
                    // is recorded and the next process is tried.
                    string path = process.MainModule.FileName;
                    // The path counts only when its file name matches exe case-insensitively; for
                    // example "photoshop" matches "...\Photoshop.exe".
                    if (Path.GetFileNameWithoutExtension(path).Equals(exe, StringComparison.OrdinalIgnoreCase) && File.Exists(path))
                        return path;
                }
                catch (Exception ex)
                {
                    err += ex.Message + " ";
                }
            }
            // Reached only when no process matched, so err then holds every collected message plus
            // this one.
            err += "未找到运行中的" + exe;
            return "";
        }

        /// <summary>
        /// 由系统外壳启动软件并让其执行脚本
        /// </summary>
        public static void RunCmdByShell(string exe, string script)
        {
            // The script is wrapped in quotes so a path with spaces arrives as a single argument.
            ProcessStartInfo info = new ProcessStartInfo(exe, "\"" + script + "\"");
            info.UseShellExecute = true;
            Process.Start(info);
        }

        /// <summary>
        /// 激活软件的主窗口，使其重新读取字体
        /// </summary>
        public static void RefreshSoftware(string exe)
        {
            // Strips the extension, so both a full path and a bare name work.
            foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exe)))
            {
                try
                {
                    // Processes without a main window are skipped, and errors are ignored one
                    // process at a time.
                    if (process.MainWindowHandle != IntPtr.Zero)
                        SetForegroundWindow(process.MainWindowHandle);
                }
                catch { }
            }
        }

        /// <summary>
        /// 用户已安装的支持软件（名称与版本，JSON），没有则为空字符串
        /// </summary>
        public static string GetUserSoftwares()
        {
            List<object> softwares = new List<object>();
            string uninstall = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
            // Checks both hives, each in its native and 32-bit uninstall views.
            foreach (RegistryKey root in new[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                foreach (string keyPath in new[] { uninstall, @"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall" })
                {
                    using (RegistryKey key = root.OpenSubKey(keyPath))
                    {
                        if (key == null)
                            continue;
                        foreach (string name in key.GetSubKeyNames())
                        {
                            using (RegistryKey sub = key.OpenSubKey(name))
                            {
                                string displayName = sub?.GetValue("DisplayName") as string;
                                // Matching is a case-sensitive substring test; for example "Adobe
                                // Photoshop 2020" matches "Photoshop". A product listed under more
                                // than one key is added again.
                                if (string.IsNullOrEmpty(displayName) || !SupportedSoftwares.Any(s => displayName.Contains(s)))
                                    continue;
                                // A missing DisplayVersion is stored as "".
                                softwares.Add(new { name = displayName, version = sub.GetValue("DisplayVersion") as string ?? "" });
                            }
                        }
                    }
                }
            }
            // Returns "" rather than an empty JSON array when nothing was found.
            return softwares.Count == 0 ? "" : JsonConvert.SerializeObject(softwares);
        }
    }
}
