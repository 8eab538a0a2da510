/*
 * Forces a full garbage collection, waits for pending finalizers, then on Windows NT asks the OS
 * to trim this process's working set; HardwareVersion calls it after a failed OS query.
 */
using System;
using System.Management;
using System.Diagnostics;

using System.Runtime.InteropServices;

namespace EvriVio.GeneralTools.StaticMethod
{
    /// <summary>
    /// 内存回收处理
    /// </summary>
    public class MemoryGC
    {
        [DllImport("kernel32.dll")]
        public static extern int SetProcessWorkingSetSize(IntPtr process, int minSize, int maxSize);

        /// <summary>
        /// 回收内存
        /// </summary>
        public static void ClearMemory()
        {
            GC.Collect();

            GC.WaitForPendingFinalizers();

            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // Passing -1 for both sizes asks Windows to remove as many pages as possible from
                // the working set.
                SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, -1, -1);
            }
        }
    }
}
