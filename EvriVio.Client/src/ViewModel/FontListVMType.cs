/*
 * Names the two kinds of font list view model, Enterprise and Member.
 */
namespace EvriVio.Client.ViewModel
{
    /// <summary>
    /// 字体列表视图模型的种类
    /// </summary>
    public enum FontListVMType
    {
        Enterprise,
        Member
    }
}
