/*
 * Modal error dialog. Show first checks that the main window is visible, then builds a window
 * owned by App.ActiveWindow and displays the message behind an error-code label. It wraps
 * ShowDialog in ShowWindowMask messages so another recipient can cover the main UI. The Loaded
 * handler fetches a picture from a remote address, and the copy button places the dialog text on
 * the clipboard.
 */
using EvriVio.Client.UIInteraction;
using EvriVio.FontLogic.Intraction;
using EvriVio.FontLogic.Info;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Resources;

namespace EvriVio.Client.Controls
{
    /// <summary>
    /// ErrorSubmissionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ErrorSubmissionWindow : Window
    {
        public ErrorSubmissionWindow()
        {
            InitializeComponent();
            this.Loaded += ErrorSubmissionWindow_Loaded;
        }
        private void ErrorSubmissionWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any failure building the remote image is swallowed, leaving the picture empty
                // while the rest of the dialog still works.
                this.errorImg.Source = new BitmapImage(new Uri("https://cdn.example/images/error_paper.png"));
            }
            catch
            {

            }
        }

        public static void Show(string message)
        {
            try
            {
                // When the main window reports hidden, nothing is shown and no mask message is
                // sent. If the check itself throws, the dialog is shown anyway.
                IntPtr mainWindowHandle = Process.GetCurrentProcess().MainWindowHandle;
                var visible = FontInteraction.IsWindowVisible(mainWindowHandle);
                if (!visible)
                {
                    return;
                }
            }
            catch
            { }
            ErrorSubmissionWindow window = new ErrorSubmissionWindow();
            window.Owner = App.ActiveWindow;
            window.Message = message;
            // The mask turns on before the modal ShowDialog and turns off once the dialog closes,
            // however it is closed.
            Messenger.Default.Send<bool>(true, MessageToken.ShowWindowMask);
            window.ShowDialog();
            Messenger.Default.Send<bool>(false, MessageToken.ShowWindowMask);
        }

        public string Message
        {
            get { return textbox.Text; }
            set
            {
                try
                {
                    // The getter returns the whole textbox text, so reading Message back, or
                    // copying it, includes the "错误码: " prefix.
                    textbox.Text = "错误码: " + value;
                }
                catch
                {

                }
            }
        }

        private void button_yes_Click(object sender, RoutedEventArgs e)
        {

            Close();
            // Show also sends false after ShowDialog returns, so closing through this button sends
            // the false message twice.
            Messenger.Default.Send<bool>(false, MessageToken.ShowWindowMask);
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Clipboard.SetText(textbox.Text);
        }
    }
}
