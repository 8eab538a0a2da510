/*
 * A dialog window for creating a tag, adding a font to a tag, or editing an existing tag. Each
 * constructor picks the matching FontTagEditViewModel and makes the active window its owner. It
 * sends ShowWindowMask true to cover the owner. It then sets the DataContext and hooks the view
 * model's OnWindowClose to send ShowWindowMask false and close the window. On load, the keyword
 * box gets keyboard focus with the caret after its text.
 */
using EvriVio.Client.Entity;
using EvriVio.Client.ViewModel.FontTag;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvriVio.Client.View.FontTag
{
    /// <summary>
    /// FontTagEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FontTagEditWindow : Window
    {
        FontTagEditViewModel vm = null;

        /// <summary>
        /// 创建新标签
        /// </summary>
        public FontTagEditWindow()
        {
            vm = new FontTagEditViewModel();
            InitializeComponent();
            this.Owner = App.ActiveWindow;
            // The mask is shown when the window is constructed, not when it is displayed, and is
            // hidden here only in the OnWindowClose handler.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(true, UIInteraction.MessageToken.ShowWindowMask);
            this.DataContext = vm;
            vm.OnWindowClose += () =>
            {
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(false, UIInteraction.MessageToken.ShowWindowMask);
                // Close runs after the mask is removed, so the owner is uncovered before this
                // window goes away.
                this.Close();
            };
        }

        /// <summary>
        ///  添加字体到标签
        /// </summary>
        /// <param name="font"></param>
        public FontTagEditWindow(LanvaVex font)
        {
            // Takes the font to add; otherwise set up like the parameterless constructor.
            vm = new FontTagEditViewModel(font);
            InitializeComponent();
            this.Owner = App.ActiveWindow;
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(true, UIInteraction.MessageToken.ShowWindowMask);
            this.DataContext = vm;
            vm.OnWindowClose += () =>
            {
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(false, UIInteraction.MessageToken.ShowWindowMask);
                this.Close();
            };
        }

        /// <summary>
        ///  更改标签信息
        /// </summary>
        /// <param name="fontTag"></param>
        public FontTagEditWindow(SelfFontTag fontTag)
        {
            // Takes the tag whose details are edited; otherwise set up like the other
            // constructors.
            vm = new FontTagEditViewModel(fontTag);
            InitializeComponent();
            this.Owner = App.ActiveWindow;
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(true, UIInteraction.MessageToken.ShowWindowMask);
            this.DataContext = vm;
            vm.OnWindowClose += () =>
            {
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(false, UIInteraction.MessageToken.ShowWindowMask);
                this.Close();
            };
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Keyboard.Focus(keywordText);
            // With the caret at the end of the text, typing continues any name already shown, such
            // as an existing tag's name, rather than replacing it.
            keywordText.SelectionStart = keywordText.Text.Length;
        }
    }
}
