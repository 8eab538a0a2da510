using System.Collections.Generic;
using System.Xml.Serialization;

namespace EvriVio.FontLogic.Utils
{
    /// <summary>
    /// The element names here must match what GetLogFilePath creates and what Add appends, namely
    /// LogRoot and Log.
    /// </summary>
    [XmlRoot("LogRoot")]
	/// <summary>
	/// 日志根节点
	/// </summary>
    public class LogRoot
    {
		/// <summary>
		/// 日志数据列表
		/// </summary>
        [XmlElement("Log")]
        public List<Log> Logs { get; set; }
    }
}
