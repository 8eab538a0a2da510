using System.Collections.Generic;

namespace EvriVio.FontLogic.Service
{
    /// <summary>
    /// 本地字库查询条件
    /// </summary>
    public class SearchCriteria
    {
        /// <summary>
        /// 搜索模式
        /// </summary>
        public SearchMode SearchMode { get; set; } = SearchMode.Default;

        /// <summary>
        /// 逗号分隔的字段值列表（如推荐字体id），与 Field 一一对应；列出的字体排在前面，没有其他条件时只查这些字体
        /// </summary>
        public List<string> Ids { get; set; } = new List<string>();

        /// <summary>
        /// Ids 对应的字段名（fontid、ps_name）
        /// </summary>
        public List<string> Field { get; set; } = new List<string>();

        /// <summary>
        /// SQL 条件片段，每段以 and 开头
        /// </summary>
        public string Conditions { get; set; } = "";

        /// <summary>
        /// 排序（SQL order by 片段）
        /// </summary>
        public string SortOrder { get; set; } = "";

        /// <summary>
        /// 分类
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// 关键字（Keyword、Accurate、Letter 模式按字体名查找）
        /// </summary>
        public string Keyword { get; set; }
    }
}
