using EvriVio.Client.Entity;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;

namespace EvriVio.Client.View
{
    /// <summary>
    /// QuestionnaireWindow.xaml 问卷调查
    /// </summary>
    public partial class QuestionnaireWindow : Window
    {
        /// <summary>
        /// 
        /// </summary>
        public QuestionnaireWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 窗口关闭
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Closing is always cancelled and the window is only hidden, so this instance can be
            // shown again.
            this.Hide();
            e.Cancel = true;
        }
        /// <summary>
        /// 窗口失去焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Losing focus dismisses the popup the same way as the close button and lowers the
            // mask.
            WindowClose();
        }
        /// <summary>
        /// 关闭按钮单击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            WindowClose();
        }
        /// <summary>
        /// 窗口关闭
        /// </summary>
        private void WindowClose()
        {
            Messenger.Default.Send<bool>(false, UIInteraction.MessageToken.ShowWindowMask);
            this.Close();
        }
        /// <summary>
        /// 窗口加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send<bool>(true, UIInteraction.MessageToken.ShowWindowMask);
            // QuestionnaireUrl must be an absolute URI, or the Uri constructor throws during
            // Loaded.
            bdBackImg.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(FontPlusUser.GetInstance().QuestionnaireUrl));
        }
    }
}
