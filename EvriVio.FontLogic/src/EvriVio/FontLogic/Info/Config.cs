/*
 * Keeps application settings in Config.xml next to the executable, inside an XmlDocument with a
 * Configuration root element. Each property reads a child element by name, falling back to a
 * default. Each setter creates the element if it is absent, writes its text and saves the whole
 * document at once. The constructor loads the file; if loading fails for any reason, it builds a
 * fresh document and saves it. GetInstance lazily creates one shared instance, with no locking
 * shown.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml;
using EvriVio.FontLogic.Utils;

namespace EvriVio.FontLogic.Info
{
    /// <summary>
    /// 程序配置信息（Config.xml，与程序同目录），每个值设置后立即保存
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Must be set before Save is called, because Save writes this document.
        /// </summary>
        protected XmlDocument _xmlDoc = null;
        string _filePath = "";

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public Config()
        {
            _filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config.xml");
            XmlDocument xdoc = new XmlDocument();
            try
            {
                xdoc.Load(_filePath);
            }
            catch
            {
                // 文件不存在或已损坏：重新创建
                xdoc = new XmlDocument();
                xdoc.AppendChild(xdoc.CreateXmlDeclaration("1.0", "UTF-8", ""));
                xdoc.AppendChild(xdoc.CreateElement("Configuration"));
                // Assigned before Save so the new empty document is what gets written. It is
                // assigned again below for the normal load path.
                _xmlDoc = xdoc;
                Save();
            }
            _xmlDoc = xdoc;
        }

        /// <summary>
        /// 读取节点值，节点不存在时返回默认值
        /// </summary>
        private string GetValue(string name, string defaultValue = "")
        {
            // The name is evaluated as an XPath relative to the root, and only the first matching
            // element is used.
            XmlNode node = _xmlDoc.DocumentElement.SelectSingleNode(name);
            // An element that exists but is empty returns "" rather than the default.
            return node != null ? node.InnerText : defaultValue;
        }

        /// <summary>
        /// 设置节点值并保存
        /// </summary>
        private void SetValue(string name, string value)
        {
            XmlNode node = _xmlDoc.DocumentElement.SelectSingleNode(name);
            if (node == null)
            {
                node = _xmlDoc.CreateElement(name);
                _xmlDoc.DocumentElement.AppendChild(node);
            }
            // Null is stored as "", so reading it back gives "" and not the property's default.
            node.InnerText = value ?? "";
            // Every set rewrites the whole file, so changing three settings writes the file three
            // times.
            Save();
        }

        #region "属性"
        /// <summary>
        /// 本地字库数据版本
        /// </summary>
        public string DataVersion { get { return GetValue("DataVersion"); } set { SetValue("DataVersion", value); } }

        /// <summary>
        /// 字库范围（1 GBK）
        /// </summary>
        public string FontScope { get { return GetValue("FontScope", "0"); } set { SetValue("FontScope", value); } }

        /// <summary>
        /// 是否显示网页激活的字体（1 显示）
        /// </summary>
        public string IsShowWebActiveFont { get { return GetValue("IsShowWebActiveFont"); } set { SetValue("IsShowWebActiveFont", value); } }

        /// <summary>
        /// 是否点击过问卷（1 已点击）
        /// </summary>
        public string HasClickQuestionnaire { get { return GetValue("HasClickQuestionnaire"); } set { SetValue("HasClickQuestionnaire", value); } }

        /// <summary>
        /// 是否刚更新过（1 是）
        /// </summary>
        public string HasUpdate { get { return GetValue("HasUpdate"); } set { SetValue("HasUpdate", value); } }

        /// <summary>
        /// 筛选条件（JSON）
        /// </summary>
        public string ScreenConditions { get { return GetValue("ScreenConditions"); } set { SetValue("ScreenConditions", value); } }

        /// <summary>
        /// 是否首次运行（0 否）
        /// </summary>
        public string IsFirstRun { get { return GetValue("IsFirstRun"); } set { SetValue("IsFirstRun", value); } }

        /// <summary>
        /// 筛选标签版本
        /// </summary>
        public string TagVersion { get { return GetValue("TagVersion"); } set { SetValue("TagVersion", value); } }

        /// <summary>
        /// 标签功能引导是否已显示（0 未显示）
        /// </summary>
        public string FontTagCreated { get { return GetValue("FontTagCreated", "0"); } set { SetValue("FontTagCreated", value); } }

        /// <summary>
        /// 字体上传提示是否已显示（0 未显示）
        /// </summary>
        public string FontUploadTip { get { return GetValue("FontUploadTip", "0"); } set { SetValue("FontUploadTip", value); } }

        /// <summary>
        /// 开机启动的程序名
        /// </summary>
        public string StartupName { get { return GetValue("StartupName"); } set { SetValue("StartupName", value); } }

        /// <summary>
        /// 窗口停靠（1 停靠）
        /// </summary>
        public string WindowsDocking { get { return GetValue("WindowsDocking"); } set { SetValue("WindowsDocking", value); } }

        /// <summary>
        /// 是否包含繁体字体（1 是）
        /// </summary>
        public string HasChineseTraditional { get { return GetValue("HasChineseTraditional"); } set { SetValue("HasChineseTraditional", value); } }
        #endregion "属性"

        /// <summary>
        /// 保存到本地
        /// </summary>
        public void Save()
        {
            try
            {
                // Skips waiting when the file does not exist yet. Otherwise it polls every 200 ms
                // for as long as another process holds the file, with no upper bound.
                while (File.Exists(_filePath) && LocalTemp.IsFileInUse(_filePath))
                {
                    Thread.Sleep(200);
                }
                // A failed write is only logged. The changed value stays in memory and is still
                // returned by the getters.
                _xmlDoc.Save(_filePath);
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "Config记录出错", "主程序", ErrorLevel.Error, "", "");
            }
        }

        #region 单体实体开始
        private static Config _config = null;
        /// <summary>
        ///  获得当前config对象
        /// </summary>
        /// <returns></returns>
        public static Config GetInstance()
        {
            // The first call constructs the instance, which may create Config.xml on disk.
            if (_config == null)
            {
                _config = new Config();
            }
            return _config;
        }
        #endregion
    }
}
