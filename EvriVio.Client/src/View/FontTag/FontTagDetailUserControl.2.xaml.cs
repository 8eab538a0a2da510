/*
 * Shows one font tag's fonts in a list with a context menu. The FontTag dependency property holds
 * the tag, and its setter trims the menu for tags that can't be configured. Handlers open an edit
 * dialog for the tag, call FontCollected on the selected font, or delete it from the tag and hide
 * the tag once it is empty.
 */
using EvriVio.Client.Controls;
using EvriVio.Client.Entity;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvriVio.Client.View.FontTag
{
    /// <summary>
    /// FontTagDetailUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class FontTagDetailUserControl : UserControl
    {
        public FontTagDetailUserControl()
        {
            InitializeComponent();
        }

        public SelfFontTag FontTag
        {
            get { return (SelfFontTag)GetValue(_selfFontTag); }
            // SetContextMenu runs only when code assigns through this CLR setter; XAML and
            // bindings call SetValue directly and skip it.
            set { SetValue(_selfFontTag, value); SetContextMenu(); }
        }

        private static readonly DependencyProperty _selfFontTag =
          DependencyProperty.RegisterAttached("FontTag", typeof(SelfFontTag), typeof(FontTagDetailUserControl), new PropertyMetadata(new SelfFontTag()));

        private void SetContextMenu()
        {
            // Removes the menu item at index 1, so the list's menu needs at least two items.
            if (!this.FontTag.CanSetting)
            {
                list.ContextMenu.Items.RemoveAt(1);
            }
        }

        private void Edit_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // IsDefault is a string, so a default tag is one whose value is "1"; it gets a warning
            // and no dialog.
            if (this.FontTag.IsDefault == "1")
            {
                TransparentMessageBox.Show("默认标签不可编辑", TransparentMessageBox.TranparentBoxType.Warn);
                return;
            }
          
            FontTagEditWindow window = new FontTagEditWindow(this.FontTag);
            window.ShowDialog();
        }

        private void Edit_Click2(object sender, RoutedEventArgs e)
        {
            if (list.SelectedItem != null)
            {
                // Closes the menu before FontCollected runs.
                list.ContextMenu.IsOpen = false;
                LanvaVex font = list.SelectedItem as LanvaVex;
                font.FontCollected();
            }
        }

        private void FontDel_Click(object sender, RoutedEventArgs e)
        {
            // Fixed tags (local, recent) keep their fonts, as in the built copy.
            if (!FontTag.CanSetting)
                return;
            if (list.SelectedItem != null)
            {
                LanvaVex font = list.SelectedItem as LanvaVex;
                FontTag.DeleteFont(font);
                // Hides the tag once deleting its last font leaves FontList empty.
                if (this.FontTag.FontList.Count == 0)
                    this.FontTag.IsShow = false;
            }
        }

        private void List_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
