/*
 * FontParser runs on a background task. It clears the previous results and picks a parser by file
 * extension. It records the font names, looks them up in the local library across three name
 * columns, keeps the unmatched names, and reports both sets to the server, which returns an id.
 * Found rows become the entries of FontList. The Completion command installs every font in
 * FontList and reports the outcome with that id, so it depends on an earlier parse. IsFileParsing
 * makes FontParser ignore calls while a parse runs.
 */
using EvriVio.Client.Controls;
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.FontLogic.Distinguish;
using EvriVio.FontLogic.Service;
using EvriVio.FontLogic.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace EvriVio.Client.ViewModel.FontCompletion
{
    /// <summary>
    /// 字体补齐：读出设计文档（.psd/.ppt/.pptx）用到的字体，在本地字库中查找，缺失的字体可一键补齐。
    /// 文档里的字体只在 FontNames、UnDistinguishFonts 中以名称保存，字库中的字体在 FontList 中显示。
    /// </summary>
    public class FontCompletionViewModel : ViewModelBase
    {
        private bool _isFileParsing = false;
        private string _fileName = "";
        /// <summary>
        /// Null until a parse finds at least one font; CompleteFonts does nothing while it is null.
        /// </summary>
        private ObservableCollection<LanvaVex> _fontList = null;
        /// <summary>
        /// Set by Report; it stays empty if the report failed, and it is passed to
        /// FontCompletionResult.
        /// </summary>
        private string _uniqueId = "";
        /// <summary>
        /// Rows from the local library that matched the document's names.
        /// </summary>
        private DataTable _fontData = new DataTable();

        public FontCompletionViewModel()
        {
            // Installation runs on a pool thread, so the command returns at once.
            Completion = new RelayCommand(() => Task.Factory.StartNew(CompleteFonts));
        }

        #region 属性
        /// <summary>
        /// 正在读取文档，读取完之前不开始新的读取
        /// </summary>
        public bool IsFileParsing
        {
            get { return _isFileParsing; }
            set
            {
                _isFileParsing = value;
                RaisePropertyChanged(() => IsFileParsing);
            }
        }
        /// <summary>
        /// 文档名
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                RaisePropertyChanged(() => FileName);
            }
        }
        /// <summary>
        /// 文档用到的字体名
        /// </summary>
        public List<string> FontNames { get; } = new List<string>();
        /// <summary>
        /// 本地字库中找不到的字体名
        /// </summary>
        public List<string> UnDistinguishFonts { get; } = new List<string>();
        /// <summary>
        /// 本地字库中找到的字体
        /// </summary>
        public ObservableCollection<LanvaVex> FontList
        {
            get { return _fontList; }
            private set
            {
                _fontList = value;
                RaisePropertyChanged(() => FontList);
            }
        }
        /// <summary>
        /// 补齐全部缺失字体
        /// </summary>
        public RelayCommand Completion { get; }
        #endregion

        /// <summary>
        /// 在后台读取文档用到的字体，在本地字库中查找并上报识别结果
        /// </summary>
        public void FontParser(string filePath)
        {
            // A call made while a parse runs is ignored, not queued.
            if (IsFileParsing) return;
            IsFileParsing = true;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Clearing happens first, so an unsupported file still removes the previous
                    // results.
                    Clear();
                    List<string> fonts = ParseFile(filePath);
                    // Null means an unsupported extension; the finally block still resets
                    // IsFileParsing.
                    if (fonts == null)
                    {
                        ShowMessage("仅支持 psd、ppt、pptx 文档");
                        return;
                    }
                    FileName = Path.GetFileName(filePath);
                    FontNames.AddRange(fonts);
                    _fontData = FindInLibrary(fonts);
                    // A name counts as found if it equals the ps_name, fontname or sort_name of
                    // any row. Example: names A and B with one row whose ps_name is A leave B
                    // unmatched.
                    var found = _fontData.Rows.Cast<DataRow>().SelectMany(r => new[] { r["ps_name"].ToString(), r["fontname"].ToString(), r["sort_name"].ToString() }).ToList();
                    UnDistinguishFonts.AddRange(fonts.Where(f => !found.Contains(f)));
                    // The report is sent even when no font was found.
                    Report();
                    // FontList is left null when nothing matched.
                    if (_fontData.Rows.Count > 0)
                        ShowFonts();
                }
                catch (Exception ex)
                {
                    LoggerHelper.WriteError(ex.ToString(), "文档字体识别错误", "字体补齐", ErrorLevel.General, "", filePath);
                }
                finally
                {
                    // Runs on every path, including the early return for an unsupported file.
                    IsFileParsing = false;
                }
            });
        }

        /// <summary>
        /// 按扩展名选用解析器，不支持的文档返回 null
        /// </summary>
        static List<string> ParseFile(string filePath)
        {
            // Extensions are lower-cased, so "X.PSD" is parsed as a psd.
            switch (Path.GetExtension(filePath).ToLower())
            {
                case ".psd":
                    return new PSDParser(filePath).FontInfo;
                case ".ppt":
                    return new PPTBinaryFileParser(filePath).FontInfo;
                case ".pptx":
                    return new PPTXParser(filePath).FontInfo;
                default:
                    return null;
            }
        }

        /// <summary>
        /// 字体名按 PostScript 名、字体名或字族名在本地字库中查找
        /// </summary>
        static DataTable FindInLibrary(List<string> fonts)
        {
            try
            {
                // The first lookup is by ps_name.
                DataTable dt = LocalDB.GetFontDataByIds(fonts, "ps_name");
                // .ppt/.pptx 给的是字族名，字库中记在 sort_name
                foreach (string field in new[] { "fontname", "sort_name" })
                {
                    // Recomputed on each pass, so each later lookup asks only for names no row
                    // matches yet. Example: A, B and C with A found by ps_name query fontname for
                    // B and C; if B matches, sort_name is queried for C alone.
                    var rest = fonts.Where(f => dt.Select().All(r => r["ps_name"].ToString() != f && r["fontname"].ToString() != f && r["sort_name"].ToString() != f)).ToList();
                    // Merge adds the new rows to the ones already found.
                    if (rest.Count > 0)
                        dt.Merge(LocalDB.GetFontDataByIds(rest, field));
                }
                return dt;
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "本地字库查找字体错误", "字体补齐", ErrorLevel.General, "", "");
                // On error an empty table comes back, so every name ends up unmatched.
                return new DataTable();
            }
        }

        /// <summary>
        /// 上报识别到的与识别不到的字体，记下服务器返回的识别编号
        /// </summary>
        void Report()
        {
            try
            {
                // Except also drops duplicate names from the found list.
                string discern = string.Join(",", FontNames.Except(UnDistinguishFonts));
                object result = FontService.FontDistinguish(FontPlusUser.GetInstance().Token, FileName, discern, string.Join(",", UnDistinguishFonts));
                // A reply without unique_id leaves the id empty.
                _uniqueId = JObject.Parse(Convert.ToString(result))["unique_id"]?.ToString() ?? "";
            }
            catch (Exception ex)
            {
                if (!ex.GetType().Equals(typeof(System.Net.WebException)))
                    LoggerHelper.WriteError(ex.ToString(), "上报文档字体错误", "字体补齐", ErrorLevel.General, "", "");
            }
        }

        void ShowFonts()
        {
            // Rows are converted on the pool thread; only the collection and the per-font setup
            // run on the dispatcher.
            var fonts = _fontData.Rows.Cast<DataRow>().Select(r => LanvaVex.Converter(r, true)).ToList();
            // Invoke blocks, so FontList is set before FontParser's task ends and IsFileParsing
            // resets.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                FontList = new ObservableCollection<LanvaVex>(fonts);
                foreach (var font in FontList)
                {
                    font.IsLocalExist();
                    font.CurrentImage = font.FontImage;
                }
            }));
        }

        void ShowMessage(string message)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                TransparentMessageBox.Show(message, TransparentMessageBox.TranparentBoxType.Warn)));
        }

        /// <summary>
        /// 安装缺失的字体，上报补齐结果
        /// </summary>
        void CompleteFonts()
        {
            // Without a prior successful parse there is nothing to install.
            if (FontList == null) return;
            List<string> polished = new List<string>();
            List<string> unPolished = new List<string>();
            List<string> errors = new List<string>();
            // A snapshot, so a new parse that replaces FontList does not disturb this loop.
            foreach (var font in FontList.ToList())
            {
                try
                {
                    // A failed install is recorded and the loop goes on to the next font.
                    font.FontInstall(true);
                    polished.Add(font.FontPsName);
                }
                catch (Exception ex)
                {
                    unPolished.Add(font.FontPsName);
                    errors.Add(ex.Message);
                }
            }
            try
            {
                // Installed and failed names are comma-joined and messages semicolon-joined; the
                // flag is 1 when any install failed, else 0.
                FontService.FontCompletionResult(_uniqueId, string.Join(",", polished), string.Join(";", errors), errors.Count > 0 ? 1 : 0, string.Join(",", unPolished));
            }
            catch (Exception ex)
            {
                if (!ex.GetType().Equals(typeof(System.Net.WebException)))
                    LoggerHelper.WriteError(ex.ToString(), "上报补齐结果错误", "字体补齐", ErrorLevel.General, "", "");
            }
        }

        /// <summary>
        /// 清除上次识别的结果
        /// </summary>
        public void Clear()
        {
            // Called from FontParser's pool thread; FileName's change notification is raised
            // there.
            FileName = "";
            FontNames.Clear();
            UnDistinguishFonts.Clear();
            // A new table is assigned, not the old one emptied.
            _fontData = new DataTable();
            _uniqueId = "";
            // FontList is set to null through Invoke, so the clear is done before the new results
            // arrive.
            if (FontList != null)
                ClearFontList();
        }

        void ClearFontList()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => FontList = null));
        }
    }
}
