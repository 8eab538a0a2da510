using EvriVio.GeneralTools.StaticMethod;
using System;
using System.Xml.Serialization;

namespace EvriVio.FontLogic.Utils
{
	/// <summary>
	/// 日志
	/// </summary>
    public class Log
    {
        /// <summary>
        /// 日志内容
        /// </summary>
        public string Message { get; set; }
		/// <summary>
		/// 参数1
		/// </summary>
        [XmlAttribute("Parameter1")]
        public string Parameter1 { get; set; }
		/// <summary>
		/// 参数2
		/// </summary>
        [XmlAttribute("Parameter2")]
        public string Parameter2 { get; set; }
		/// <summary>
		/// 参数3
		/// </summary>
        [XmlAttribute("Parameter3")]
        public string Parameter3 { get; set; }
		/// <summary>
		/// 日志行为
		/// </summary>
        public InfoBehavior Behavior { get; set; }
        /// <summary>
        /// 日志时间
        /// </summary>
        public string Time { get; set; } = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

    }
}
