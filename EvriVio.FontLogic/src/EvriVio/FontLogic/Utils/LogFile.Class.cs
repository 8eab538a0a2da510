/*
 * Maps a log type to an XML file named after the enum value in the application's Log folder. On
 * first use it creates that file with an XML declaration and an empty LogRoot element, so later
 * XDocument.Load and LogRoot deserialization always find a root.
 */
using System.IO;
using System.Xml;

namespace EvriVio.FontLogic.Utils
{
	/// <summary>
	/// 日志类
	/// </summary>
    public class LogFile
    {
        public static string GetLogFilePath(LogType logType)
        {
            string filePath = Path.Combine(LocalTemp.GetLogPath(), logType.ToString() + ".xml");
            if (!File.Exists(filePath))
            {
                XmlDocument doc = new XmlDocument();
                XmlElement xmlRoot = doc.CreateElement("LogRoot");
                doc.AppendChild(xmlRoot);
                XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", "UTF-8", "");
                doc.InsertBefore(dec, xmlRoot);
                doc.Save(filePath);
            }
            return filePath;
        }
    }
}
