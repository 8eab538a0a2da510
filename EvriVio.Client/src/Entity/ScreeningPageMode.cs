/*
 * Pages that own a set of screening tags: cloud, enterprise and member.
 */
namespace EvriVio.Client.Entity
{
    /// <summary>
    /// 筛选标签所在的页面
    /// </summary>
    public enum ScreeningPageMode
    {
        Cloud,
        Enterprise,
        Member
    }
}
