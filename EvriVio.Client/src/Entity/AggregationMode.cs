namespace EvriVio.Client.Entity
{
    /// <summary>
    /// 打开字体合集页的方式
    /// </summary>
    public enum AggregationMode
    {
        Collect
    }
}
