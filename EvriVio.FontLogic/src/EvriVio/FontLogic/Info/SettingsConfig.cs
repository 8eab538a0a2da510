/*
 * Keeps window width, height, left and top as child elements of a "Configuration" root in an XML
 * file in the application's base directory. The constructor loads that file, or writes a new one
 * holding only a declaration and an empty root, and keeps the parsed document in _xmlDoc. Every
 * property reads and writes that in-memory document, and changes reach disk only when Save is
 * called. GetInstance creates an instance on its first call and returns the cached one after that,
 * though the public constructor can still build others.
 */
using EvriVio.FontLogic.Utils;
using System;
using System.IO;
using System.Xml;
using System.Windows;
using System.Xml.Serialization;

namespace EvriVio.FontLogic.Info
{
    /// <summary>
    /// 窗体配置信息
    /// </summary>
    [XmlRoot("Configuration")]
    public class SettingsConfig
    {
        /// <summary>
        /// 单例对象模式
        /// </summary>
        private static SettingsConfig _setttingsConfig = null;

        /// <summary>
        /// 文件路径
        /// </summary>
        private string _filePath = "";

        /// <summary>
        /// 文档元素
        /// </summary>
        protected XmlDocument _xmlDoc = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        public SettingsConfig()
        {
            // The path comes from the AppDomain base directory, so the file stays next to the
            // executable whatever the current working directory is.
            _filePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SettingsConfig.xml");
            XmlDocument xmlDoc = new XmlDocument();

            // 如果库文件不存在，创建库文件XML
            if (!System.IO.File.Exists(_filePath))
            {
                // xml的头
                XmlDeclaration dec = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", "");
                xmlDoc.AppendChild(dec);

                XmlElement root = xmlDoc.CreateElement("Configuration");
                xmlDoc.AppendChild(root);

                xmlDoc.Save(this._filePath);

            }
            else // 如果库文件存在，就打开
            {
                // When the existing file cannot be parsed, it is overwritten with an empty
                // configuration, so every stored value is lost and the getters fall back to 0.0.
                try
                {
                    xmlDoc.Load(this._filePath);
                }
                catch
                {
                    // 两种情况：1再次确认是否损坏  2配置文件丢失
                    try
                    {
                        // xml的头
                        XmlDeclaration dec = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", "");
                        xmlDoc.AppendChild(dec);

                        XmlElement root = xmlDoc.CreateElement("Configuration");
                        xmlDoc.AppendChild(root);

                        // If this save also throws, the error is swallowed, and the document built
                        // above is still used in memory for this run.
                        xmlDoc.Save(this._filePath);
                    }
                    catch
                    {

                    }
                }
            }

            // Both branches reach this assignment, so all later property access and Save work on
            // this one document.
            _xmlDoc = xmlDoc;
        }

        /// <summary>
        /// 窗体宽度
        /// </summary>
        public double Width
        {
            get
            {
                if (_xmlDoc.DocumentElement.SelectSingleNode("Width") != null)
                {
                    try
                    {
                        return Convert.ToDouble(_xmlDoc.DocumentElement.SelectSingleNode("Width").InnerText);
                    }
                    catch
                    {
                        return 0.0;
                    }
                }
                else
                {
                    return 0.0;
                }
            }
            set
            {
                // The setter updates the existing element's text, or appends a new element the
                // first time, so the root never gets a second Width. The change is not written to
                // disk until Save runs.
                if (_xmlDoc.DocumentElement.SelectSingleNode("Width") != null)
                {
                    _xmlDoc.DocumentElement.SelectSingleNode("Width").InnerText = value.ToString();
                }
                else
                {
                    XmlNode elem = _xmlDoc.CreateElement("Width");
                    elem.InnerText = value.ToString();
                    _xmlDoc.DocumentElement.AppendChild(elem);
                }
            }            
        }

        /// <summary>
        /// 窗体高度
        /// </summary>
        public double Height
        {
            get
            {
                // Height follows the same rules as Width: a missing element or unparsable text
                // reads as 0.0.
                if (_xmlDoc.DocumentElement.SelectSingleNode("Height") != null)
                {
                    try
                    {
                        return Convert.ToDouble(_xmlDoc.DocumentElement.SelectSingleNode("Height").InnerText);
                    }
                    catch
                    {
                        return 0.0;
                    }
                }
                else
                {
                    return 0.0;
                }
            }
            set
            {
                if (_xmlDoc.DocumentElement.SelectSingleNode("Height") != null)
                {
                    _xmlDoc.DocumentElement.SelectSingleNode("Height").InnerText = value.ToString();
                }
                else
                {
                    XmlNode elem = _xmlDoc.CreateElement("Height");
                    elem.InnerText = value.ToString();
                    _xmlDoc.DocumentElement.AppendChild(elem);
                }
            }
        }

        /// <summary>
        /// 窗体Left
        /// </summary>
        public double Left
        {
            get
            {
                // Left reads as 0.0 when it is missing or unparsable, which is also a valid screen
                // coordinate.
                if (_xmlDoc.DocumentElement.SelectSingleNode("Left") != null)
                {
                    try
                    {
                        return Convert.ToDouble(_xmlDoc.DocumentElement.SelectSingleNode("Left").InnerText);
                    }
                    catch
                    {
                        return 0.0;
                    }
                }
                else
                {
                    return 0.0;
                }
            }
            set
            {
                if (_xmlDoc.DocumentElement.SelectSingleNode("Left") != null)
                {
                    _xmlDoc.DocumentElement.SelectSingleNode("Left").InnerText = value.ToString();
                }
                else
                {
                    XmlNode elem = _xmlDoc.CreateElement("Left");
                    elem.InnerText = value.ToString();
                    _xmlDoc.DocumentElement.AppendChild(elem);
                }
            }
        }

        /// <summary>
        /// 窗体Top
        /// </summary>
        public double Top
        {
            get
            {
                // Top uses the same lookup and 0.0 fallback as Left.
                if (_xmlDoc.DocumentElement.SelectSingleNode("Top") != null)
                {
                    try
                    {
                        return Convert.ToDouble(_xmlDoc.DocumentElement.SelectSingleNode("Top").InnerText);
                    }
                    catch
                    {
                        return 0.0;
                    }
                }
                else
                {
                    return 0.0;
                }
            }
            set
            {
                if (_xmlDoc.DocumentElement.SelectSingleNode("Top") != null)
                {
                    _xmlDoc.DocumentElement.SelectSingleNode("Top").InnerText = value.ToString();
                }
                else
                {
                    XmlNode elem = _xmlDoc.CreateElement("Top");
                    elem.InnerText = value.ToString();
                    _xmlDoc.DocumentElement.AppendChild(elem);
                }
            }
        }

        /// <summary>
        /// 保存配置信息
        /// </summary>
        public void Save()
        {
            try
            {
                // Checks every 200 ms while LocalTemp.IsFileInUse reports the file as busy. There
                // is no timeout, so the calling thread blocks for as long as that check keeps
                // returning true.
                while(LocalTemp.IsFileInUse(_filePath))
                {
                    System.Threading.Thread.Sleep(200);
                }
                _xmlDoc.Save(this._filePath);
            }
            catch(Exception ex)
            {
                // Exceptions from the check or the save are logged and not rethrown, so the caller
                // gets no sign that nothing was written.
                LoggerHelper.WriteError(ex.ToString(), "Config记录出错", "主程序", ErrorLevel.Error, "", "");
            }

        }

        /// <summary>
        /// 获取配置信息，单例模式
        /// </summary>
        /// <returns></returns>
        public static SettingsConfig GetInstance()
        {
            // The instance is created on the first call only. Later calls return the same object,
            // along with any in-memory changes not yet saved.
            if (_setttingsConfig == null)
            {
                _setttingsConfig = new SettingsConfig();
            }

            return _setttingsConfig;
        }
    }
}
