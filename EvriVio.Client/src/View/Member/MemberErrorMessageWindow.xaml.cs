/*
 * Shows a modal error message over the active window and keeps the shared window mask raised while
 * it is open. The static Show sets the text, owner and mask, then returns ShowDialog's result; the
 * confirm button sets DialogResult to true, while the close button only closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using EvriVio.Client.Controls;
using GalaSoft.MvvmLight.Messaging;
using EvriVio.Client.UIInteraction;

namespace EvriVio.Client.View.Member
{
    /// <summary>
    /// MemberErrorMessageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MemberErrorMessageWindow : Window
    {
        public MemberErrorMessageWindow()
        {
            InitializeComponent();
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
            Messenger.Default.Send<Boolean>(false, MessageToken.ShowWindowMask);
        }

        private void button_yes_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();
            Messenger.Default.Send<Boolean>(false, MessageToken.ShowWindowMask);
        }
        public string Message
        {
            get
            {

                return this.text.Text;
            }
            set
            {
                this.text.Text = value;
            }
        }

        /// <summary>
        /// Blocks until the window closes; the caller reads true only after the confirm button.
        /// </summary>
        public static new bool? Show(string message)
        {
            MemberErrorMessageWindow wooo = new MemberErrorMessageWindow();
            wooo.Owner = App.ActiveWindow;
            wooo.Message = message;
            Messenger.Default.Send<Boolean>(true, MessageToken.ShowWindowMask);
            // The mask is lowered again on Closed, so closing by Alt+F4 or the title bar clears it
            // as the two buttons do.
            wooo.Closed += (s, e) => Messenger.Default.Send<Boolean>(false, MessageToken.ShowWindowMask);
           
           return wooo.ShowDialog();
        }
    }
}
