/*
 * Resolves and creates the application's working folders. Each folder getter joins the AppDomain
 * base directory with a fixed subfolder name and passes the result through
 * Directory.CreateDirectory, which creates a missing folder or returns the existing one, so
 * callers get a full path that exists when the call returns. GetLocalTempPath instead puts its
 * folder under the user profile, with the Temp getter as a fallback. The other helpers check
 * whether a file can be opened exclusively, turn a download URL into a local file name, and thin
 * out a folder so that only its newest files are kept.
 */
using System;
using System.IO;
using System.Linq;

namespace EvriVio.FontLogic.Utils
{
	/// <summary>
	/// 应用程序的临时目录
	/// </summary>
    public class LocalTemp
    {
        /// <summary>
        /// 获取应用程序基本目录
        /// </summary>
        /// <returns></returns>
        public static string GetBasePath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }
        /// <summary>
        /// 获取用户存放字体的路径
        /// </summary>
        /// <returns></returns>
        public static string GetFontPath()
        {
            // Every getter follows this pattern: calling it is enough to create the folder, and if
            // the folder cannot be created, for example because there is no write access to the
            // base directory, this call throws.
            DirectoryInfo directoryInfo = Directory.CreateDirectory(Path.Combine(LocalTemp.GetBasePath(), "Font"));
            return directoryInfo.FullName;
        }
        /// <summary>
        /// 获取用户存放日志的路径
        /// </summary>
        /// <returns></returns>
        public static string GetLogPath()
        {
            DirectoryInfo directoryInfo = Directory.CreateDirectory(Path.Combine(LocalTemp.GetBasePath(), "Log"));
            return directoryInfo.FullName;
        }
        /// <summary>
        /// 获取图片保存路径
        /// </summary>
        /// <returns></returns>
        public static string GetImagePath()
        {
            DirectoryInfo directoryInfo = Directory.CreateDirectory(Path.Combine(LocalTemp.GetBasePath(), "Image"));
            return directoryInfo.FullName;
        }
        /// <summary>
        /// 获取用户存放文件路径
        /// </summary>
        /// <returns></returns>
        public static string GetUserPath()
        {
            DirectoryInfo directoryInfo = Directory.CreateDirectory(Path.Combine(LocalTemp.GetBasePath(), "User"));
            return directoryInfo.FullName;
        }
        /// <summary>
        /// 获取备份原始文件的文件夹
        /// </summary>
        /// <returns></returns>
        public static string GetBackupPath()
        {
            DirectoryInfo directoryInfo = Directory.CreateDirectory(Path.Combine(LocalTemp.GetBasePath(), "Backup"));
            return directoryInfo.FullName;
        }
        /// <summary>
        /// 获取用户下载文件存放路径
        /// </summary>
        /// <returns></returns>
        public static string GetDataPath()
        {
            DirectoryInfo directoryInfo = Directory.CreateDirectory(Path.Combine(LocalTemp.GetBasePath(), "Update"));
            return directoryInfo.FullName;
        }

        /// <summary>
        /// 获取工具保存路径
        /// </summary>
        /// <returns></returns>
        public static string GetToolPath()
        {
            DirectoryInfo directoryInfo = Directory.CreateDirectory(Path.Combine(LocalTemp.GetBasePath(), "Tools"));
            return directoryInfo.FullName;
        }

        /// <summary>
        /// 获取临时目录
        /// </summary>
        /// <returns></returns>
        public static string GetTempPath()
        {
            DirectoryInfo directoryInfo = Directory.CreateDirectory(Path.Combine(LocalTemp.GetBasePath(), "Temp"));
            return directoryInfo.FullName;
        }
		/// <summary>
		/// 获取本地程序全局临时目录
		/// </summary>
		/// <returns></returns>
        public static string GetLocalTempPath()
        {
            string paths = "";
            // Order of preference is roaming ApplicationData, then LocalApplicationData, then the
            // application's own Temp folder; GetFolderPath returns an empty string for an
            // unavailable folder, Directory.Exists is false for that, and the next choice is
            // tried.
            if (Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)))
                paths = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            else if (Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)))
                paths = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            else
                paths = LocalTemp.GetTempPath();
            DirectoryInfo directoryInfo = Directory.CreateDirectory(Path.Combine(paths, "LanvaVex"));
            return directoryInfo.FullName;
        }
        /// <summary>
        /// 判断文件是否被独占
        /// </summary>
        /// <param name="fileName">文件路径及名称</param>
        /// <returns></returns>
        public static bool IsFileInUse(string fileName)
        {
            bool inUse = true;
            FileStream fs = null;
            try
            {
                // FileShare.None makes the open fail while any other handle holds the file. Any
                // exception, including a missing file or denied access, leaves inUse true, so true
                // means "could not be opened exclusively".
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None);
                inUse = false;
            }
            catch (Exception ex)
            {
                string log = ex.ToString() + ex.Message;
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
            return inUse;
        }
        /// <summary>
        /// 下载文件名
        /// </summary>
        /// <param name="urlPath">下载文件的Url</param>
        /// <returns></returns>
        public static string GetFileNameFromUrl(string urlPath)
        {
            string str2 = urlPath.Substring(urlPath.IndexOf("//") + 2);
            if (string.IsNullOrEmpty(Path.GetExtension(str2)))
            {
                str2 += ".png";
            }
            // Names of 100 characters or more keep only their last 100 characters, which preserves
            // the extension; the cut at the first slash below then works within that tail.
            if (str2.Length >= 100)
            {
                str2 = str2.Substring(str2.Length - 100, 100);
            }
            str2 = str2.TrimEnd(new char[] { '/' }).Substring(str2.IndexOf("/") + 1).Replace("/", "-");
            str2 = ValnoNix.FilePathManagement(str2);
            return str2;
        }
        /// <summary>
		/// 文件数超过上限时删除较旧的一半文件
		/// </summary>
        public static void ClearFiles(DirectoryInfo directoryInfo, int maxcount)
        {
            var files = directoryInfo.GetFiles().OrderByDescending(f => f.CreationTime).ToList();
            if (files.Count > maxcount)
            {
                // Files are sorted newest first. Example: 11 files with maxcount 10 gives minCount
                // 5, and removeNum walks from 10 down to 6, deleting the five oldest and keeping
                // indices 0 to 5. Failed deletions are skipped silently, so fewer files may
                // actually go.
                int minCount = files.Count / 2;
                int removeNum = files.Count - 1;
                while (removeNum > minCount)
                {
                    try
                    {
                        File.Delete(files[removeNum].FullName);
                    }
                    catch { }
                    removeNum--;
                }
            }
        }
    }
}
