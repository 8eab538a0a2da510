/*
 * Reads Windows registry values: whether a program path is listed under the Run key of the current
 * user or the machine, and which .NET Framework 4.5-or-later release the Release value indicates.
 */
using System;
using Microsoft.Win32;

namespace EvriVio.FontLogic.Utils
{
    /// <summary>
    /// 注册表读取：开机自启动项与 .NET 版本
    /// </summary>
    public class Register
    {
        /// <summary>
        /// 开机自启动项所在的注册表键
        /// </summary>
        public const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// 程序是否已登记为开机自启动
        /// </summary>
        /// <param name="exe">程序全路径</param>
        /// <returns></returns>
        public static bool IsBootUpExist(string exe)
        {
            // The current user is checked before the local machine, and a missing key is skipped,
            // so false means neither hive lists the path.
            foreach (RegistryKey root in new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                using (RegistryKey key = root.OpenSubKey(RunKey))
                {
                    if (key == null)
                        continue;
                    foreach (string name in key.GetValueNames())
                    {
                        // Values are trimmed of spaces and outer quotes before a case-insensitive
                        // compare, so a quoted entry such as "C:\App\a.exe" matches the bare path,
                        // but an entry with arguments after the path does not.
                        string value = (key.GetValue(name) as string ?? "").Trim().Trim('"');
                        if (string.Equals(value, exe, StringComparison.OrdinalIgnoreCase))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 从注册表读取已安装的 .NET Framework 4.5 及以上版本
        /// </summary>
        /// <returns></returns>
        public static string Get45PlusFromRegistry()
        {
            // The 32-bit registry view is opened explicitly; when the subkey is absent, key?.
            // yields null and no 4.5+ version is reported.
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                object release = key?.GetValue("Release");
                if (release == null)
                    return "No 4.5 or later version detected";
                // The cast expects a DWORD value. Thresholds are tested from the highest down, so
                // the first one reached wins, e.g. 461814 is below 528040 but at least 461808,
                // giving "4.7.2"; anything below 378675 gives "4.5".
                int value = (int)release;
                if (value >= 528040) return "4.8 or later";
                if (value >= 461808) return "4.7.2";
                if (value >= 461308) return "4.7.1";
                if (value >= 460798) return "4.7";
                if (value >= 394802) return "4.6.2";
                if (value >= 394254) return "4.6.1";
                if (value >= 393295) return "4.6";
                if (value >= 379893) return "4.5.2";
                if (value >= 378675) return "4.5.1";
                return "4.5";
            }
        }
    }
}
