using System.Windows.Controls.Primitives;

namespace EvriVio.Client.Controls
{
    /// <summary>
    /// 弹出层，MainWindow按窗口高度限制其最大高度
    /// </summary>
    public class PopupEx : Popup
    {
    }
}
