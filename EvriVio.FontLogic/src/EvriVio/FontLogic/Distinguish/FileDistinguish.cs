using System.Collections.Generic;

namespace EvriVio.FontLogic.Distinguish
{
    /// <summary>
    /// 文件字体识别结果
    /// </summary>
    public class FileDistinguish
    {
        /// <summary>
        /// 字体名列表
        /// </summary>
        public List<string> FontInfo { get; set; } = new List<string>();

        /// <summary>
        /// 构造函数
        /// </summary>
        public FileDistinguish()
        { }

    }
}
