/*
 * Keeps three synchronisation values as child elements of the Configuration root in
 * CloudSynchronizationConfig.xml next to the application: a local font timestamp, the upload flow
 * step reached, and an upload speed. The constructor always leaves an in-memory document with that
 * root, creating or rebuilding the file when it is missing or cannot be parsed, and GetInstance
 * hands out one shared object. Each setter first reloads the file with Refresh, then creates or
 * updates its element, then calls Save, which waits until the file is free. LocalFontTimeStamp and
 * UploadSpeed are stored through Encrypt.EncryptDES and read back with Encrypt.DecryptDES, while
 * HasUploadFlow is plain text. Only the HasUploadFlow getter reloads the file before reading; the
 * other two getters read the cached document.
 */
using System;
using System.IO;
using System.Xml;
using EvriVio.FontLogic.Utils;
using System.Threading;
using System.Xml.Serialization;

namespace EvriVio.FontLogic.Info
{
    [XmlRootAttribute("Configuration")]
    public class CloudSynchronizationConfig
    {
        /// <summary>
        /// In-memory copy of the file that every property reads and edits; it is replaced as a
        /// whole only in the constructor, and afterwards reloaded in place by Refresh.
        /// </summary>
        protected XmlDocument _xmlDoc = null;
        string _filePath = "";

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public CloudSynchronizationConfig()
        {
            _filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CloudSynchronizationConfig.xml");
            XmlDocument xdoc = new XmlDocument();

            // On a first run the file is written with just the XML declaration and an empty
            // Configuration element, so DocumentElement is never null for the property accessors.
            if (!File.Exists(_filePath))
            {
                XmlDeclaration xdecl = xdoc.CreateXmlDeclaration("1.0", "UTF-8", "");
                xdoc.AppendChild(xdecl);
                XmlElement xroot = xdoc.CreateElement("Configuration");//创建根节点 
                xdoc.AppendChild(xroot);
                xdoc.Save(_filePath);
            }
            else
            {
                // An unreadable file is deleted and replaced with an empty document holding only
                // the Configuration root.
                try
                {
                    xdoc.Load(_filePath);
                }
                catch
                {
                    try
                    {
                        // Failures to delete or to save are swallowed, so the object still ends up
                        // with a usable empty document in memory even when the file on disk cannot
                        // be rewritten.
                        File.Delete(_filePath);
                    }
                    catch { }
                    xdoc = new XmlDocument();
                    xdoc.AppendChild(xdoc.CreateXmlDeclaration("1.0", "UTF-8", ""));
                    xdoc.AppendChild(xdoc.CreateElement("Configuration"));
                    try
                    {
                        xdoc.Save(_filePath);
                    }
                    catch { }
                }
            }
            _xmlDoc = xdoc;
        }

        #region "属性"

        /// <summary>
        /// 刷新
        /// </summary>
        public void Refresh()
        {
            // Reloads from disk and discards any unsaved in-memory edits; unlike the constructor,
            // it has no fallback, so a missing or unparsable file makes it throw.
            _xmlDoc.Load(_filePath);
        }
        /// <summary>
        /// 最后更新日期
        /// </summary>
        public string LocalFontTimeStamp
        {
            get
            {
                // With no stored node, the getter returns 1 January 1900 in yyyy-MM-dd hh:mm:ss
                // form, that is "1900-01-01 12:00:00", because hh is the 12-hour clock and
                // midnight shows as 12.
                if (_xmlDoc.DocumentElement.SelectSingleNode("LocalFontTimeStamp") != null)
                    return Encrypt.DecryptDES(_xmlDoc.DocumentElement.SelectSingleNode("LocalFontTimeStamp").InnerText);
                else
                    return new DateTime(1900, 1, 1).ToString("yyyy-MM-dd hh:mm:ss");
            }
            set
            {
                // Reloading first means the Save below writes the file's current content plus this
                // one change, rather than an older in-memory copy.
                Refresh();
                if (_xmlDoc.DocumentElement.SelectSingleNode("LocalFontTimeStamp") != null)
                {
                    _xmlDoc.DocumentElement.SelectSingleNode("LocalFontTimeStamp").InnerText = Encrypt.EncryptDES(value);
                }
                else
                {
                    XmlNode newNode = _xmlDoc.CreateElement("LocalFontTimeStamp");
                    newNode.InnerText = Encrypt.EncryptDES(value);
                    _xmlDoc.DocumentElement.AppendChild(newNode);
                }
                Save();
            }
        }

        /// <summary>
        /// 保存到本地
        /// </summary>
        public void Save()
        {
            try
            {
                // Polls every 200 ms until LocalTemp.IsFileInUse reports the file free; there is
                // no timeout, so the caller blocks for as long as the file stays in use. Any
                // exception is logged rather than thrown.
                while (LocalTemp.IsFileInUse(_filePath))
                {
                    Thread.Sleep(200);
                }
                _xmlDoc.Save(_filePath);
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "Config记录出错", "主程序", ErrorLevel.Error,"","");
            }
        }
        /// <summary>
        ///  客户端已经上传到了第几流程结束 0
        /// </summary>
        public int HasUploadFlow
        {
            get
            {
                // Both a missing node and text that Convert.ToInt32 cannot parse (for example
                // "abc") give 0.
                Refresh();
                if (_xmlDoc.DocumentElement.SelectSingleNode("HasUploadFlow") != null)
                {
                    try
                    {
                        return Convert.ToInt32(_xmlDoc.DocumentElement.SelectSingleNode("HasUploadFlow").InnerText);
                    }
                    catch
                    {
                        return 0;
                    }
                }
                else
                    return 0;
            }
            set
            {
                // Every exception in this setter is swallowed, including one from Refresh, so the
                // caller never learns that a write failed; Save logs only its own failures.
                try
                {
                    Refresh();
                    if (_xmlDoc.DocumentElement.SelectSingleNode("HasUploadFlow") != null)
                    {
                        _xmlDoc.DocumentElement.SelectSingleNode("HasUploadFlow").InnerText = value.ToString();
                    }
                    else
                    {
                        XmlNode newNode = _xmlDoc.CreateElement("HasUploadFlow");
                        newNode.InnerText = value.ToString();
                        _xmlDoc.DocumentElement.AppendChild(newNode);
                    }
                    Save();
                }
                catch { }
            }
        }


        /// <summary>
        /// 上传速度
        /// </summary>
        public double UploadSpeed
        {
            get
            {
                try
                {
                    if (_xmlDoc.DocumentElement.SelectSingleNode("UploadSpeed") != null)
                        return Convert.ToDouble(Encrypt.DecryptDES(_xmlDoc.DocumentElement.SelectSingleNode("UploadSpeed").InnerText));
                    else
                        return 0;
                }
                catch
                {
                    return 0;
                }
            }
            set
            {
                Refresh();
                if (_xmlDoc.DocumentElement.SelectSingleNode("UploadSpeed") != null)
                {
                    _xmlDoc.DocumentElement.SelectSingleNode("UploadSpeed").InnerText = Encrypt.EncryptDES(value.ToString());
                }
                else
                {
                    XmlNode newNode = _xmlDoc.CreateElement("UploadSpeed");
                    newNode.InnerText = Encrypt.EncryptDES(value.ToString());
                    _xmlDoc.DocumentElement.AppendChild(newNode);
                }
                Save();
            }
        }
        #endregion "属性"

        #region 单体实体开始
        /// <summary>
        /// Shared instance, created lazily by GetInstance on its first call, with no locking.
        /// </summary>
        private static CloudSynchronizationConfig _xmlofConfig = null;
        /// <summary>
        ///  获得当前config对象
        /// </summary>
        /// <returns></returns>
        public static CloudSynchronizationConfig GetInstance()
        {
            if (_xmlofConfig == null)
            {
                _xmlofConfig = new CloudSynchronizationConfig();
            }
            return _xmlofConfig;
        }
        #endregion
    }
}
