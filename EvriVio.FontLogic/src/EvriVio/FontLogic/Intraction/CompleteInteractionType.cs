namespace EvriVio.FontLogic.Intraction
{
    /// <summary>
    /// 换字交互的完成结果，"Ps-" + Success 即 "Ps-Success"
    /// </summary>
    public enum CompleteInteractionType
    {
        Success
    }
}
