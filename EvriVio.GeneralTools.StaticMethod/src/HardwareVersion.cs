/*
 * Collects facts about the host machine for display or checks: OS caption, hardware identifiers,
 * processor name, DPI, disk and memory sizes, and this process's share of RAM. Most values come
 * from WMI queries via System.Management; DPI is read from the current user's registry, free space
 * from DriveInfo and memory share from a performance counter. Each query method catches its own
 * exceptions and returns a fallback (empty string, a fixed text, 0 or 96) instead of throwing.
 * GetWorkingMemoryPercent builds on GetTotalPhysicalMemoryByte, and the capacity methods format
 * their byte totals through ToGB.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.IO;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Diagnostics;

namespace EvriVio.GeneralTools.StaticMethod
{
    /**
     * 操作系统容量DPI系统版本的校验
     * **/
    public class HardwareVersion
    {
        /// <summary>
        /// 系统信息
        /// </summary>
        /// <returns></returns>
        public static string GetSystemVersion()
        {
            object objValue;
            string objTask;
            try
            {
                // Takes the Caption of the first Win32_OperatingSystem instance; FirstOrDefault
                // yields null when the query returns nothing, and that becomes an empty string
                // below.
                objValue = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem").Get().Cast<ManagementObject>().Select(x => x.GetPropertyValue("Caption"))
                           .FirstOrDefault();
                objTask = objValue != null ? objValue.ToString() : "";
            }
            catch (Exception)
            {
                // On a WMI failure the process memory is trimmed through MemoryGC before the fixed
                // fallback text is returned, so callers get a string rather than an exception.
                MemoryGC.ClearMemory();
                objTask = "unknow";
            }
            return objTask;
        }

        /// <summary>
        /// 获取硬盘的PNP ID信息
        /// </summary>
        /// <returns></returns>
        public static string GetDiskDrivePNPDeviceID()
        {
            string strHardDiskID = "";
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_DiskDrive");
                ManagementObjectCollection hardDisks = searcher.Get();
                // Only the first disk enumerated is used, so with several drives the result
                // depends on WMI's enumeration order; with no disks the empty string stays.
                foreach (ManagementObject hd in hardDisks)
                {
                    // A null PNPDeviceID makes ToString throw, which is caught and gives the
                    // fallback text.
                    strHardDiskID = hd.Properties["PNPDeviceID"].Value.ToString();
                    break;
                }
            }
            catch
            {
                strHardDiskID = "unknow";
            }
            return strHardDiskID;
        }

        /// <summary>
        /// 获取物理地址
        /// </summary>
        /// <returns></returns>
        public static string GetMacByNetworkInterface()
        {
            try
            {
                List<string> macAddressList = new List<string>();
                NetworkInterface[] fNetworkInterface = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface adapter in fNetworkInterface)
                {
                    // PhysicalAddress.ToString gives uppercase hex digits with no separators; an
                    // interface without a hardware address contributes an empty string.
                    macAddressList.Add(adapter.GetPhysicalAddress().ToString());
                }

                if (macAddressList == null || macAddressList.Count < 1)
                    return "";

                // The first interface in the order GetAllNetworkInterfaces returns wins, even if
                // its address is empty.
                return macAddressList[0];
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 获取cpu
        /// </summary>
        /// <returns></returns>
        public static string getCpu()
        {
            string strCpu = "";
            try
            {
                ManagementObjectSearcher mySearcher = new ManagementObjectSearcher("Select * from Win32_Processor");

                // The break after the first instance means a machine with several processors
                // reports only one name.
                foreach (ManagementObject myObject in mySearcher.Get())
                {
                    strCpu = myObject["Name"].ToString();
                    break;
                }
                mySearcher.Dispose();
            }
            catch
            {
                strCpu = "";
            }

            return strCpu;

        }

        /// <summary>
        /// 获取主板序列号
        /// </summary>
        /// <returns></returns>
        public static string GetMotherboardNumber()
        {
            string mbno = string.Empty;
            try
            {
                ManagementObjectSearcher myMOS = new ManagementObjectSearcher("select * from Win32_baseboard");
                // There is no break, so with several baseboard instances the serial of the last
                // one is kept.
                foreach (ManagementObject myMO in myMOS.Get())
                {
                    // A null SerialNumber throws here; the empty catch then returns whatever was
                    // stored before, normally the empty string.
                    mbno = myMO["SerialNumber"].ToString();
                }
            }
            catch
            {

            }
            return mbno;
        }

        /// <summary>
        /// 判断系统版本
        /// </summary>
        /// <returns></returns>
        public static string GetSystemType()
        {
            try
            {
                string st = "";
                ManagementClass mc = new ManagementClass("Win32_ComputerSystem");

                ManagementObjectCollection moc = mc.GetInstances();
                // If several instances were returned, the SystemType of the last one is kept.
                foreach (ManagementObject mo in moc)
                {
                    st = mo["SystemType"].ToString();
                }

                moc = null;
                mc = null;
                return st;
            }
            catch
            {
                return "unknow";
            }
            finally
            {
            }
        }

        /// <summary>
        /// 获取DPI
        /// </summary>
        /// <returns></returns>
        public static float GetLocalDpi()
        {
            // 96 is the Windows baseline DPI at 100% scaling; it is the result when no registry
            // value is found, parsing fails, or the stored value is not positive.
            float localDpi = 96;
            try
            {
                RegistryKey defaultCurrentUser = Registry.CurrentUser;
                // LogPixels under Control Panel\Desktop is tried first; WindowMetrics\AppliedDPI
                // is read when the Desktop key is missing or lacks LogPixels.
                RegistryKey optionalRegistryKey = defaultCurrentUser.OpenSubKey("Control Panel\\Desktop");
                if (optionalRegistryKey != null)
                {
                    Object getValue = optionalRegistryKey.GetValue("LogPixels");

                    if (getValue != null)
                    {
                        // float.Parse uses the current culture; a LogPixels of 120 gives 120,
                        // while a non-numeric value throws and the catch returns 96.
                        localDpi = float.Parse(getValue.ToString());
                    }
                    optionalRegistryKey.Close();
                    // Nulling the reference only when LogPixels was missing is what routes control
                    // to the WindowMetrics fallback; when the value was found the closed key stays
                    // non-null and the fallback is skipped.
                    if (getValue == null) optionalRegistryKey = null;
                }
                if (optionalRegistryKey == null)
                {
                    optionalRegistryKey = defaultCurrentUser.OpenSubKey("Control Panel\\Desktop\\WindowMetrics");
                    if (optionalRegistryKey != null)
                    {
                        Object getValue = optionalRegistryKey.GetValue("AppliedDPI");

                        if (getValue != null)
                        {
                            localDpi = float.Parse(getValue.ToString());
                        }
                        optionalRegistryKey.Close();
                    }
                }
                // A stored zero or negative value is replaced by the baseline, so the result is
                // always positive.
                if (localDpi <= 0)
                {
                    localDpi = 96;
                }
            }
            catch
            {
                localDpi = 96;
            }

            return localDpi;

        }

        /// <summary>
        /// 操作系统安装盘剩余空间 = TotalFreeSpace/(1024*1024) 单位:MB
        /// </summary>
        /// <returns></returns>
        public static long GetDiskFreeSpace()
        {
            try
            {
                // The drive comes from WINDIR: C:\Windows\fonts gives "C", the text before the
                // first colon, and DriveInfo accepts a bare letter.
                string sysFontPath = string.Format("{0}\\fonts", Environment.GetEnvironmentVariable("WINDIR"));
                string sysDiskLetter = sysFontPath.Substring(0, sysFontPath.IndexOf(':'));
                DriveInfo di = new DriveInfo(sysDiskLetter);
                // Integer division from bytes to MB drops the remainder: 5,368,709,120 free bytes
                // / 1,048,576 = 5120.
                return di.TotalFreeSpace / (1024 * 1024);
            }
            catch
            {
                // Also reached when WINDIR is unset, because the path then has no colon and
                // Substring receives -1.
                return 0;
            }
        }

        /// <summary>
        /// 获取内存大小
        /// </summary>
        /// <returns></returns>
        public static double GetTotalPhysicalMemoryByte()
        {
            try
            {
                string st = "";
                ManagementClass mc = new ManagementClass("Win32_ComputerSystem");

                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    st = mo["TotalPhysicalMemory"].ToString();
                }

                moc = null;
                mc = null;
                return Convert.ToDouble(st);
            }
            catch
            {
                return 0;
            }
            finally
            {
            }
        }

        /// <summary>
        /// 获取所有内存条的总容量(GB)
        /// </summary>
        /// <returns></returns>
        public static string GetPhisicalMemory()
        {
            try
            {
                //Win32_PhysicalMemory
                ManagementObjectSearcher mos = new ManagementObjectSearcher();
                // Only the Capacity property is requested; each memory module reports its capacity
                // in bytes.
                mos.Query = new SelectQuery("Win32_PhysicalMemory", "", new string[] { "Capacity" });

                ManagementObjectCollection moc = mos.Get();
                ManagementObjectCollection.ManagementObjectEnumerator em = moc.GetEnumerator();

                long capacity = 0;
                while (em.MoveNext())
                {
                    ManagementBaseObject baseObj = em.Current;
                    // Modules with no Capacity value are skipped and add nothing to the sum.
                    if (baseObj.Properties["Capacity"].Value != null)
                    {
                        try
                        {
                            capacity += long.Parse(baseObj.Properties["Capacity"].Value.ToString());
                        }
                        catch
                        {
                            // One unparsable capacity abandons the whole sum and returns the
                            // failure text instead of a partial total.
                            return "查询失败";
                        }
                    }
                }
                // Binary GB: two 8 GiB modules give 17,179,869,184 bytes, divided by 1024 three
                // times = 16, formatted as 16GB.
                return ToGB(capacity, 1024d);
            }
            catch
            {
                return "查询失败";
            }
        }

        /// <summary>
        /// 获取硬盘总容量
        /// </summary>
        /// <returns></returns>
        public static string GetDiskSize()
        {
            string size = string.Empty;
            long diskSpace = 0;
            try
            {
                string GigaSize = string.Empty;
                ManagementClass mc = new ManagementClass("win32_DiskDrive".ToString());
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    // Sizes of every drive WMI lists are added together; a null size throws, the
                    // empty catch runs and the empty string is returned.
                    diskSpace += System.Convert.ToInt64(mo["size"].ToString());
                }
                // Decimal GB as drive vendors state it: 500,107,862,016 bytes / 1000³ ≈ 500.1,
                // rounded to 500GB.
                size = ToGB(diskSpace, 1000);
            }
            catch
            {

            }
            return size;
        }

        /// <summary>
        /// 占用内存
        /// </summary>
        /// <returns></returns>
        public static double GetWorkingMemoryPercent()
        {
            try
            {
                PerformanceCounter _task = new PerformanceCounter();

                // The counter instance is picked by the current process's name, not its id.
                _task = new PerformanceCounter("Process", "Working Set", Process.GetCurrentProcess().ProcessName);

                double totalSize = GetTotalPhysicalMemoryByte();
                if (totalSize == 0)
                    return 0;

                // Working Set is a raw counter, so the first NextValue is the current working set
                // in bytes; 209,715,200 bytes (200 MB) of 8,589,934,592 gives 2.44.
                return Math.Round(_task.NextValue() / totalSize * 100, 2);
            }
            catch
            {
                return 0;
            }
        }

        #region 转换
        /// <summary>
        /// byte-GB转换,计算一次
        /// </summary>
        /// <param name="size"></param>
        /// <param name="mod"></param>
        /// <returns></returns>
        public static string ToGB(double size, double mod)
        {
            // Divides by mod three times to go from bytes to GB; Math.Round uses
            // round-half-to-even, so 2.5 becomes 2.
            size = size / mod / mod / mod;
            return Math.Round(size) + "GB";
        }

        /// <summary>
        /// byte-KB-MB-GB-TB-PB 转换
        /// </summary>
        /// <param name="size"></param>
        /// <param name="mod"></param>
        /// <param name="rounddigits"></param>
        /// <returns></returns>
        public static string ByteConverter(double size, double mod, int rounddigits = 0)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB", "PB" };
            int i = 0;
            // Divides until below mod, counting steps into units: 1,536,000 with mod 1024 → 1500 →
            // 1.46484375, i = 2, giving "1MB" at 0 digits or "1.46MB" at 2.
            while (size >= mod)
            {
                size /= mod;
                i++;
            }
            // The units table ends at PB, so a value that needs a sixth division indexes past it
            // and throws IndexOutOfRangeException.
            return Math.Round(size, rounddigits) + units[i];
        }
        #endregion
    }
}
