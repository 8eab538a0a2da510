/*
 * These are static helpers for files and processes: they check and start programs in the
 * application folder, unpack and create zip archives with SharpZipLib, hash files with MD5, write
 * Windows shortcuts through the WScript.Shell COM object, and clean up file names. The program
 * folder comes from LocalTemp.GetBasePath for every launch. ExtractZipFile and ZipFile log
 * failures through LoggerHelper and return "" or -1. ExtractZipFileWithoutPassword and
 * CreateShortcut let exceptions reach the caller. Both extraction entry points share Extract,
 * which decides which unpacked path is returned.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace EvriVio.FontLogic.Utils
{
    /// <summary>
    /// 文件与进程的辅助方法：进程检测、启动安装程序、解压缩、MD5、快捷方式、文件名整理
    /// </summary>
    public class ValnoNix
    {
        /// <summary>
        /// 指定名称的进程是否在运行
        /// </summary>
        /// <param name="processName">进程名（不含 .exe）</param>
        public static bool IsProcessRun(string processName)
        {
            // This is true when at least one local process has that name, including processes
            // started from other folders.
            return Process.GetProcessesByName(processName).Length > 0;
        }

        /// <summary>
        /// 启动程序目录下的字体安装程序，参数经 DES 加密（无参数时安装程序直接退出）
        /// </summary>
        public static void OpenInstallProcess()
        {
            string exe = Path.Combine(LocalTemp.GetBasePath(), "EvriVio.FontInstall.exe");
            // The only argument is the current process name, encrypted with Encrypt.EncryptDES and
            // wrapped in quotes, so the installer receives it as a single argument even if it
            // contains spaces.
            ProcessStartInfo info = new ProcessStartInfo(exe, "\"" + Encrypt.EncryptDES(Process.GetCurrentProcess().ProcessName) + "\"");
            // With UseShellExecute off, the executable is started directly rather than through the
            // shell.
            info.UseShellExecute = false;
            info.WorkingDirectory = LocalTemp.GetBasePath();
            Process.Start(info);
        }

        /// <summary>
        /// 启动程序目录下的程序（已在运行则不再启动）
        /// </summary>
        /// <param name="processName">程序名（不含 .exe）</param>
        public static void StartProgram(string processName)
        {
            // The check goes by process name only, so a different program with the same name also
            // stops the launch.
            if (IsProcessRun(processName))
                return;
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(LocalTemp.GetBasePath(), processName + ".exe"));
            info.WorkingDirectory = LocalTemp.GetBasePath();
            Process.Start(info);
        }

        /// <summary>
        /// 当前用户的字体目录（%LOCALAPPDATA%\Microsoft\Windows\Fonts），不存在时为空字符串
        /// </summary>
        public static string GetUserFontPath()
        {
            string path = UserFontPath();
            // Callers get "" when the per-user font folder does not exist, never a path that is
            // missing.
            return Directory.Exists(path) ? path : "";
        }

        internal static string UserFontPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "Windows", "Fonts");
        }

        /// <summary>
        /// 文件的 MD5（32 位小写十六进制）
        /// </summary>
        public static string GetMD5HashFromFile(string fileName)
        {
            // FileShare.ReadWrite lets the file be hashed even while another process has it open
            // for writing.
            using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(file);
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// 解压到压缩包所在目录
        /// </summary>
        /// <param name="zipFile">压缩包路径</param>
        /// <returns>解压出的文件路径</returns>
        public static string ExtractZipFileWithoutPassword(string zipFile)
        {
            // GetFullPath makes a relative zip name resolve against the current directory.
            // Exceptions are not caught here, unlike in ExtractZipFile.
            return Extract(zipFile, Path.GetDirectoryName(Path.GetFullPath(zipFile)));
        }

        /// <summary>
        /// 解压字体压缩包，成功后删除压缩包
        /// </summary>
        /// <param name="zipFile">压缩包路径</param>
        /// <param name="url">压缩包的下载地址（记录日志用，可为空）</param>
        /// <param name="outDir">解压目录，为空时解压到字体目录</param>
        /// <returns>解压出的字体文件路径，失败为空字符串</returns>
        public static string ExtractZipFile(string zipFile, string url, string outDir)
        {
            try
            {
                // An empty or null outDir sends the files to LocalTemp.GetFontPath().
                string path = Extract(zipFile, string.IsNullOrEmpty(outDir) ? LocalTemp.GetFontPath() : outDir);
                // The archive is deleted only after a full extraction. On any failure it stays on
                // disk, the error is logged with the url, and "" is returned.
                File.Delete(zipFile);
                return path;
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "解压失败：" + zipFile + " " + url, "解压", ErrorLevel.Warn);
                return "";
            }
        }

        /// <summary>
        /// 解压全部文件，返回第一个字体文件（没有字体文件时返回第一个文件）的路径
        /// </summary>
        private static string Extract(string zipFile, string outDir)
        {
            List<string> files = new List<string>();
            using (ICSharpCode.SharpZipLib.Zip.ZipFile zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(zipFile))
            {
                foreach (ZipEntry entry in zip)
                {
                    string target = Path.GetFullPath(Path.Combine(outDir, entry.Name));
                    if (!entry.IsFile)
                        continue;
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    using (Stream input = zip.GetInputStream(entry))
                    using (FileStream output = File.Create(target))
                    {
                        input.CopyTo(output);
                    }
                    files.Add(target);
                }
            }
            // An archive that holds only directories counts as a failure. ExtractZipFile turns it
            // into "", while ExtractZipFileWithoutPassword passes the exception on.
            if (files.Count == 0)
                throw new InvalidDataException("压缩包中没有文件：" + zipFile);
            // The extension test ignores case and follows archive order. Example: entries
            // readme.txt then A.TTF return A.TTF; with no .ttf, .otf or .ttc entry, readme.txt is
            // returned.
            return files.FirstOrDefault(f => new[] { ".ttf", ".otf", ".ttc" }.Contains(Path.GetExtension(f).ToLower())) ?? files[0];
        }

        /// <summary>
        /// 压缩单个文件
        /// </summary>
        /// <param name="sourceFile">要压缩的文件</param>
        /// <param name="zipFile">压缩包路径</param>
        /// <param name="password">密码，为空不加密</param>
        /// <param name="comment">压缩包注释</param>
        /// <returns>压缩包字节数，失败时为 -1</returns>
        public static double ZipFile(string sourceFile, string zipFile, string password, string comment)
        {
            try
            {
                using (ZipOutputStream zip = new ZipOutputStream(File.Create(zipFile)))
                {
                    // An empty or null password leaves the archive unencrypted.
                    if (!string.IsNullOrEmpty(password))
                        zip.Password = password;
                    zip.SetComment(comment ?? "");
                    // The entry holds only the file name, without folders, and is stamped with the
                    // current time.
                    zip.PutNextEntry(new ZipEntry(Path.GetFileName(sourceFile)) { DateTime = DateTime.Now });
                    using (FileStream input = File.OpenRead(sourceFile))
                    {
                        input.CopyTo(zip);
                    }
                    // The entry is closed before the stream is disposed, so the archive is
                    // complete when its length is read below.
                    zip.CloseEntry();
                }
                // The size is read after the using block has flushed and closed the archive. It is
                // returned as a double so that -1 can signal failure.
                return new FileInfo(zipFile).Length;
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "压缩失败：" + sourceFile, "压缩", ErrorLevel.Warn);
                return -1;
            }
        }

        /// <summary>
        /// 在桌面创建快捷方式
        /// </summary>
        public static void CreateShortcutOnDesktop(string name, string targetPath, string description, string arguments, string iconLocation)
        {
            CreateShortcut(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), name, targetPath, description, arguments, iconLocation);
        }

        /// <summary>
        /// 在开始菜单创建快捷方式
        /// </summary>
        public static void CreateShortCutOnStartMenu(string name, string targetPath, string description, string arguments, string iconLocation)
        {
            CreateShortcut(Environment.GetFolderPath(Environment.SpecialFolder.Programs), name, targetPath, description, arguments, iconLocation);
        }

        /// <summary>
        /// 通过 WScript.Shell 写 .lnk 快捷方式
        /// </summary>
        private static void CreateShortcut(string folder, string name, string targetPath, string description, string arguments, string iconLocation)
        {
            // The lookup gives null when the COM class is not registered, and that case is turned
            // into PlatformNotSupportedException.
            Type shellType = Type.GetTypeFromProgID("WScript.Shell");
            if (shellType == null)
                throw new PlatformNotSupportedException("WScript.Shell");
            Directory.CreateDirectory(folder);
            // dynamic is used for late binding to the COM object, so a wrong member name only
            // fails at run time.
            dynamic shell = Activator.CreateInstance(shellType);
            // The shortcut file is folder\name.lnk; nothing is written until Save is called.
            dynamic shortcut = shell.CreateShortcut(Path.Combine(folder, name + ".lnk"));
            shortcut.TargetPath = targetPath;
            // The working directory becomes the target's own folder.
            shortcut.WorkingDirectory = Path.GetDirectoryName(targetPath);
            shortcut.Description = description ?? "";
            shortcut.Arguments = arguments ?? "";
            if (!string.IsNullOrEmpty(iconLocation))
                shortcut.IconLocation = iconLocation;
            shortcut.Save();
        }

        /// <summary>
        /// 把文件名中不能用于文件路径的字符换成 "_"
        /// </summary>
        public static string FilePathManagement(string fileName)
        {
            // The explicit list makes sure the Windows-reserved characters are replaced even where
            // GetInvalidFileNameChars returns fewer. Example: "a:b?.ttf" becomes "a_b_.ttf".
            char[] invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            // A null fileName fails here with NullReferenceException.
            StringBuilder sb = new StringBuilder(fileName.Length);
            foreach (char c in fileName)
                sb.Append(invalid.Contains(c) ? '_' : c);
            return sb.ToString();
        }
    }
}
