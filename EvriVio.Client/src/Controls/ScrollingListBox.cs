/*
 * Keeps a list box from using up mouse wheel input. When nothing earlier has handled the preview
 * event, it marks the event handled and raises a new MouseWheel event on the logical parent, so an
 * enclosing ScrollViewer scrolls instead. If Parent is null or is not a UIElement, the wheel turn
 * has no effect.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvriVio.Client.Controls
{
    /// <summary>
    /// 放在ScrollViewer中的列表：鼠标滚轮交给外层滚动
    /// </summary>
    public class ScrollingListBox : ListBox
    {
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);
            if (e.Handled)
                return;
            e.Handled = true;
            MouseWheelEventArgs args = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            args.RoutedEvent = UIElement.MouseWheelEvent;
            args.Source = this;
            (Parent as UIElement)?.RaiseEvent(args);
        }
    }
}
