/*
 * Shows the guide window for sending feedback. Loading it raises the shared window mask through
 * the messenger and fills the image from the user singleton's QQ group URL. Closing it lowers the
 * mask before the window goes away.
 */
using EvriVio.Client.Entity;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
namespace EvriVio.Client.View
{
    /// <summary>
    /// GuideWindow.xaml 新手指引 -> 意见反馈
    /// </summary>
    public partial class GuideWindow : Window
    {
        /// <summary>
        /// 
        /// </summary>
        public GuideWindow()
        {
            InitializeComponent();
        }
        #region 事件
        /// <summary>
        /// 关闭窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // The mask is lowered before Close so the owning window does not keep its overlay
            // after this one is gone.
            Messenger.Default.Send<bool>(false, Client.UIInteraction.MessageToken.ShowWindowMask);
            Close();
        }
        /// <summary>
        /// 窗体加载初始化数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send<bool>(true, Client.UIInteraction.MessageToken.ShowWindowMask);
            // The Uri constructor throws if QQGroupUrl is null or cannot be parsed, and then the
            // image stays empty.
            imgQQ.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(FontPlusUser.GetInstance().QQGroupUrl));
        }
        #endregion
    }
}
