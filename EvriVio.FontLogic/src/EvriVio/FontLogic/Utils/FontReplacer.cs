/*
 * Handles Windows font work: WM_COPYDATA messages between processes, installing or
 * session-activating font files, and changing the font in the foreground host program. Install and
 * activation call AddFontResource or RemoveFontResource and then post WM_FONTCHANGE to every
 * top-level window so running programs reload their font lists; off Windows, these steps are
 * skipped after any file copy. ReplaceFont finds the first visible, titled window of another
 * process, identifies its program by process name or window class, and passes a form of the font's
 * name to the matching interaction class. A reply without the success suffix becomes a
 * FontException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using EvriVio.FontLogic.Intraction;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace EvriVio.FontLogic.Utils
{
    /// <summary>
    /// 字体的安装、激活，宿主软件中的换字，以及进程间的 WM_COPYDATA 消息
    /// </summary>
    public class FontReplacer
    {
        /// <summary>
        /// 进程间消息的类型
        /// </summary>
        public enum CopyDataMessageType
        {
            /// <summary>
            /// The aliases share values with the first five members, e.g. InstallFont ==
            /// FontInstall == 1, so either name compares equal.
            /// </summary>
            ShowWindow, FontInstall, ExecuteJsFromOuter, FontUploadOver, RegForceBootUpStartType,
            // The older copies' names for the same messages.
            SetWindowsMessage = ShowWindow, ExpandWindow = ShowWindow, InstallFont = FontInstall, DealUrl = ExecuteJsFromOuter, InstallRegist = RegForceBootUpStartType
        }

        /// <summary>
        /// 进程间消息，以 "@@Founder@@" + JSON 发送
        /// </summary>
        public class CopyDataMessageClass
        {
            public CopyDataMessageType CopyDataMessageType { get; set; }
            public string Message { get; set; }
        }

        /// <summary>
        /// WM_COPYDATA 的 COPYDATASTRUCT
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CopyDataStruct
        {
            /// <summary>
            /// The layout must match COPYDATASTRUCT; lpData is marshalled as a null-terminated ANSI
            /// copy of the string.
            /// </summary>
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        private const int WM_COPYDATA = 0x004A;
        private const int WM_FONTCHANGE = 0x001D;
        private const int GW_HWNDNEXT = 2;
        private static readonly IntPtr HWND_BROADCAST = new IntPtr(0xFFFF);

        /// <summary>
        /// Ansi matches the LPStr marshalling of lpData, so cbData must count ANSI bytes.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        public static extern int SendMessage(IntPtr hWnd, int msg, int wParam, ref CopyDataStruct lParam);

        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindowByTitle(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern IntPtr GetWindow(IntPtr hWnd, int uCmd);

        [DllImport("user32.dll")]
        private static extern int GetWindowThreadProcessId(IntPtr hWnd, out int processId);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder className, int maxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int maxCount);

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        private static extern int AddFontResource(string fileName);

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        private static extern bool RemoveFontResource(string fileName);

        private static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        /// <summary>
        /// 按窗口标题发送 WM_COPYDATA 消息
        /// </summary>
        /// <param name="title">接收窗口的标题</param>
        /// <param name="data">"@@Founder@@" + JSON</param>
        public static void SendMessageByWindowName(string title, string data)
        {
            // A null class makes FindWindow match on the exact title alone; when nothing matches,
            // hWnd is zero and the message has no receiver.
            IntPtr hWnd = FindWindowByTitle(null, title);
            CopyDataStruct cds;
            cds.dwData = IntPtr.Zero;
            cds.lpData = data;
            // Counts the bytes under Encoding.Default plus one for the terminator the marshaller
            // appends, e.g. 10 ASCII characters give 11.
            cds.cbData = Encoding.Default.GetBytes(data).Length + 1;
            // SendMessage waits until the receiver has handled the message, so the marshalled
            // buffer stays valid for the whole exchange.
            SendMessage(hWnd, WM_COPYDATA, 0, ref cds);
        }

        #region 安装与激活

        /// <summary>
        /// 系统字体目录与当前用户字体目录
        /// </summary>
        private static IEnumerable<string> FontFolders()
        {
            string windir = Environment.GetEnvironmentVariable("WINDIR");
            // WINDIR gives the system font folder directly; when it is unset, the Fonts special
            // folder is used instead.
            yield return string.IsNullOrEmpty(windir) ? Environment.GetFolderPath(Environment.SpecialFolder.Fonts) : Path.Combine(windir, "Fonts");
            yield return ValnoNix.UserFontPath();
        }

        /// <summary>
        /// 字体是否已安装：在系统与用户字体目录中找名称相同的字体
        /// </summary>
        /// <param name="ttfPath">字体文件</param>
        /// <returns>已安装字体的路径，未安装为空字符串</returns>
        public static string FontExist(string ttfPath)
        {
            FileInfo source = new FileInfo(ttfPath);
            TTFParser ttf = new TTFParser();
            ttf.Parse(source);
            // A file that parses to no font properties counts as not installed, and no folder is
            // scanned.
            if (ttf.FontProperties.Count == 0)
                return "";
            // Missing folders are skipped; the system folder is searched before the user folder,
            // and the first match is returned.
            foreach (string folder in FontFolders().Where(Directory.Exists))
            {
                // 只解析大小相同的文件，按名称比较
                foreach (FileInfo file in new DirectoryInfo(folder).GetFiles().Where(f => f.Length == source.Length))
                {
                    TTFParser installed = new TTFParser();
                    installed.Parse(file);
                    // FontName and PostscriptName must both match.
                    if (installed.FontName == ttf.FontName && installed.PostscriptName == ttf.PostscriptName)
                        return file.FullName;
                }
            }
            return "";
        }

        /// <summary>
        /// 安装字体：复制到用户字体目录，写入注册表并通知系统
        /// </summary>
        public static void InstallFont(string path)
        {
            string folder = ValnoNix.UserFontPath();
            Directory.CreateDirectory(folder);
            string target = Path.Combine(folder, Path.GetFileName(path));
            // The copy overwrites any file of the same name and happens before the platform check,
            // so off Windows the copy is the whole install.
            File.Copy(path, target, true);
            if (!IsWindows)
                return;
            TTFParser ttf = new TTFParser();
            ttf.Parse(new FileInfo(target));
            // The registry value name is the font name, or the file name when parsing gives none,
            // plus a type suffix, e.g. Foo.otf named Foo Sans gives "Foo Sans (OpenType)"; every
            // other extension gets " (TrueType)".
            string name = string.IsNullOrEmpty(ttf.FontName) ? Path.GetFileNameWithoutExtension(target) : ttf.FontName;
            string type = Path.GetExtension(target).Equals(".otf", StringComparison.OrdinalIgnoreCase) ? " (OpenType)" : " (TrueType)";
            // CreateSubKey opens the per-user Fonts key, creating it if needed, and the value
            // points at the copied file.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Fonts"))
            {
                key.SetValue(name + type, target);
            }
            // AddFontResource makes the font usable now; the notice is posted, not sent, so the
            // call does not wait for other windows.
            AddFontResource(target);
            PostMessage(HWND_BROADCAST, WM_FONTCHANGE, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// 交给安装程序安装：复制到字体目录，并确保安装程序在运行
        /// </summary>
        public static void FontInstallByProcess(string path)
        {
            string target = Path.Combine(LocalTemp.GetFontPath(), Path.GetFileName(path));
            // A file that already is the target, ignoring case, is not copied, since copying a
            // file onto itself would throw.
            if (!string.Equals(Path.GetFullPath(path), target, StringComparison.OrdinalIgnoreCase))
                File.Copy(path, target, true);
            // If the installer process is already running, the file is left in its folder;
            // otherwise the process is started, and a start failure becomes a FontException with a
            // retry message.
            if (ValnoNix.IsProcessRun("EvriVio.FontInstall"))
                return;
            try
            {
                ValnoNix.OpenInstallProcess();
            }
            catch (Exception ex)
            {
                throw new FontException("换字未成功，请重试", "安装程序启动失败 " + ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// 为本次登录会话激活字体（不安装）
        /// </summary>
        public static void ActiveFont(string path)
        {
            ActiveFont(new List<string> { path });
        }

        /// <summary>
        /// Nothing is written to the registry; one WM_FONTCHANGE covers the whole list, and
        /// AddFontResource's result is not checked.
        /// </summary>
        public static void ActiveFont(List<string> paths)
        {
            if (!IsWindows)
                return;
            foreach (string path in paths)
                AddFontResource(path);
            PostMessage(HWND_BROADCAST, WM_FONTCHANGE, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// 取消本次会话中激活的字体
        /// </summary>
        public static void UnActiveFont(string path)
        {
            UnActiveFont(new List<string> { path });
        }

        /// <summary>
        /// Mirrors ActiveFont; each path should be given in the same form used to activate it.
        /// </summary>
        public static void UnActiveFont(List<string> paths)
        {
            if (!IsWindows)
                return;
            foreach (string path in paths)
                RemoveFontResource(path);
            PostMessage(HWND_BROADCAST, WM_FONTCHANGE, IntPtr.Zero, IntPtr.Zero);
        }

        #endregion

        #region 换字

        /// <summary>
        /// 在前台的宿主软件中换字
        /// </summary>
        /// <param name="ttf">字体解析结果</param>
        /// <returns>"软件名-版本"</returns>
        public static string ReplaceFont(TTFParser ttf)
        {
            IntPtr hwnd = IntPtr.Zero;
            Process process = null;
            string className = "", windowText = "";
            try
            {
                // 本程序的窗口在前时，取其下第一个有标题的可见窗口
                int self = Process.GetCurrentProcess().Id;
                // Walks down the z-order from the foreground window with GW_HWNDNEXT, up to 100
                // windows, skipping this process's windows and any hidden or untitled ones; the
                // first remaining window is taken as the host.
                hwnd = GetForegroundWindow();
                for (int i = 0; hwnd != IntPtr.Zero && i < 100; i++, hwnd = GetWindow(hwnd, GW_HWNDNEXT))
                {
                    GetWindowThreadProcessId(hwnd, out int pid);
                    StringBuilder text = new StringBuilder(256);
                    GetWindowText(hwnd, text, text.Capacity);
                    if (pid == self || !FontInteraction.IsWindowVisible(hwnd) || text.Length == 0)
                        continue;
                    StringBuilder cls = new StringBuilder(256);
                    GetClassName(hwnd, cls, cls.Capacity);
                    className = cls.ToString();
                    windowText = text.ToString();
                    process = Process.GetProcessById(pid);
                    break;
                }
            }
            catch (Exception)
            {
                // 没有窗口系统（如 Mono 下）时视为没有支持的软件
                process = null;
            }
            // No qualifying window, or a failed native call, both report that no supported program
            // is in front.
            if (process == null)
                throw new FontException(E_ReturnValue.RV_DonotInteract);

            string processName = process.ProcessName;
            string version = "";
            try
            {
                // Reading MainModule can throw for processes of another bitness or with higher
                // rights; the version then stays empty.
                FileVersionInfo info = process.MainModule.FileVersionInfo;
                version = info.FileMajorPart + "." + info.FileMinorPart;
            }
            catch { }

            // Process names are compared in lower case and without extension. Some hosts are also
            // matched by window class, and the first matching branch wins. Each interaction gets
            // the name form its host expects: PostScript name, English family name or family name.
            string name = processName.ToLower();
            string result;
            if (name == "photoshop")
                result = PsInteraction.FontInteractionWithPs(ttf.PostscriptName, hwnd);
            else if (name == "illustrator")
                result = AiInteraction.FontInteractionWithAi(ttf.PostscriptName, hwnd);
            else if (name == "indesign")
                result = IdInteraction.FontInteractionWithId(ttf.FontNameEng, hwnd);
            else if (name == "afterfx")
                result = AeInteraction.FontInteractionWithAe(ttf.PostscriptName, hwnd);
            else if (name.StartsWith("coreldrw") || name.StartsWith("coreldraw"))
                result = CdrInteraction.FontInteractionWithCdr(ttf.FontName, version + "-" + className);
            else if (name == "winword" || name == "wps" || className == "OpusApp")
                result = WordInteraction.FontInteractionWithWord(ttf.FontName, className, windowText);
            else if (name == "powerpnt" || name == "wpp" || className == "PPTFrameClass" || className == "PP12FrameClass")
                result = PowerPointInteraction.FontInteractionWithPowerPoint(ttf.FontName, className, windowText);
            else
                throw new FontException(E_ReturnValue.RV_DonotInteract);

            // Success means the reply ends with "-" plus CompleteInteractionType.Success. Any
            // other reply throws, and the user text asks for a text layer when the reply mentions
            // 图层 (layer).
            if (!result.EndsWith("-" + CompleteInteractionType.Success))
                throw new FontException(result.Contains("图层") ? "请选择文字图层" : "换字未成功，请重试", result, processName + "-" + version + " " + windowText);
            // Returns the process name and version, e.g. "name-24.1".
            return processName + "-" + version;
        }

        #endregion
    }
}
