/*
 * Names the mouse actions that the image editing window tells apart.
 */
namespace EvriVio.Client.View.OCR
{
    /// <summary>
    /// 鼠标在图片编辑窗口中的动作
    /// </summary>
    public enum MouseActionEx
    {
        None,
        Drag,
        DragMove,
        ImageDrag
    }
}
