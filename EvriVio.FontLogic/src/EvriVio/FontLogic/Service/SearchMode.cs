namespace EvriVio.FontLogic.Service
{
    /// <summary>
    /// 搜索模式
    /// </summary>
    public enum SearchMode
    {
        /// <summary>
        /// 默认差异搜索
        /// </summary>
        Default = 0,
        /// <summary>
        /// 精准搜索
        /// </summary>
        Heat = 1,
        /// <summary>
        /// 单字搜索
        /// </summary>
        Letter = 2,
        /// <summary>
        /// 关键词搜索
        /// </summary>
        Keyword = 3,
        /// <summary>
        /// 分类搜索
        /// </summary>
        Condition = 4,
        /// <summary>
        /// 精确匹配搜索
        /// </summary>
        Accurate = 5,
        /// <summary>
        /// 多条件同时满足
        /// </summary>
        And = 6,
        /// <summary>
        /// 数据库模糊搜索
        /// </summary>
        DbLike = 7,
        /// <summary>
        /// 旧版搜索
        /// </summary>
        SearchOld = 8
    }
}
