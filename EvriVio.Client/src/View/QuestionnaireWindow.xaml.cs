/*
 * Popup that shows a questionnaire image loaded from a URL on the user singleton, and masks the
 * main window while it is loaded. OnClosing turns every close request into Hide, so the instance
 * survives and can be shown again. Both losing focus and the button remove the mask and close the
 * window, which only hides it.
 */
using EvriVio.Client.Entity;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EvriVio.Client.View
{
    /// <summary>
    /// 问卷调查窗口
    /// </summary>
    public partial class QuestionnaireWindow : Window
    {
        public QuestionnaireWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 关闭窗口时隐藏
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Because Cancel is always set, the Close() in WindowClose only hides the window and
            // never ends it.
            Hide();
            e.Cancel = true;
        }
        /// <summary>
        /// 窗口反激活时，关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Deactivated(object sender, System.EventArgs e)
        {
            WindowClose();
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            WindowClose();
        }

        private void WindowClose()
        {
            // Losing focus and the button both come here, so the mask is removed whichever one
            // hides the popup.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(false, UIInteraction.MessageToken.ShowWindowMask);
            this.Close();
        }

        /// <summary>
        /// 窗口载入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(true, UIInteraction.MessageToken.ShowWindowMask);
            bdBackImg.ImageSource = new BitmapImage(new System.Uri(FontPlusUser.GetInstance().QuestionnaireUrl));
        }
    }
}
