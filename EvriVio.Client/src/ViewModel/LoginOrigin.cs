/*
 * Values given when the login window is opened; the code here passes only Default.
 */
namespace EvriVio.Client.ViewModel
{
    /// <summary>
    /// 登录窗口是从哪里打开的
    /// </summary>
    public enum LoginOrigin
    {
        Default,
        Font,
        FreeFont,
        Tab,
        MemberTips,
        Mobile,
        MemberActivity,
        MemberFont
    }
}
