/*
 * Lists the mouse positions relative to the crop box: None, the four sides, and the four combined
 * corner values.
 */
namespace EvriVio.Client.View.OCR
{
    /// <summary>
    /// 鼠标相对裁剪框的位置
    /// </summary>
    public enum MouseLocationEnum
    {
        None,
        Left,
        Right,
        Up,
        Down,
        LeftUp,
        RightUp,
        LeftDown,
        RightDown
    }
}
