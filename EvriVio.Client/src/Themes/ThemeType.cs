namespace EvriVio.Client.Themes
{
    /// <summary>
    /// 界面主题：日间（默认）与夜间
    /// </summary>
    public enum ThemeType
    {
        Default,
        Dark
    }
}
