/*
 * Lists how the search page searches: the default way or by font id.
 */
namespace EvriVio.Client.ViewModel
{
    /// <summary>
    /// 搜索页的搜索方式
    /// </summary>
    public enum SearchPageMode
    {
        Default,
        SearchFontById
    }
}
