/*
 * Code-behind for a font information control that does nothing beyond loading its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriVio.Client.Controls
{
    /// <summary>
    /// FontInfoUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class FontInfoUserControl : UserControl
    {
        public FontInfoUserControl()
        {
            InitializeComponent();
        }
    }
}
