/*
 * A feedback popup that shows a group image picked by the current user's VipType and dims the rest
 * of the UI while open. On load it sends ShowWindowMask with true, then sets imgQQ from
 * MemberGroupUrl for the four listed VIP types or from QQGroupUrl for any other. The close button
 * and losing focus both go through WindowClose, which sends ShowWindowMask with false and calls
 * Close. OnClosing turns that close into a hide, so the same instance can be shown again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;

namespace EvriVio.Client.View
{
    /// <summary>
    /// FeedBackWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FeedBackWindow : Window
    {
        public FeedBackWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 取消事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close and hiding instead keeps the window alive; a WPF window that
            // has really closed cannot be shown again.
            this.Hide();
            e.Cancel = true;
        }

        /// <summary>
        /// 窗口失去焦点则窗口关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Clicking anywhere outside the popup dismisses it the same way the close button does.
            WindowClose();
        }

        /// <summary>
        /// 关闭按钮点击事件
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
            //关闭窗口遮挡
            Messenger.Default.Send(false, UIInteraction.MessageToken.ShowWindowMask);
            //关闭窗口
            this.Close();
        }

        /// <summary>
        /// 窗口加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //显示窗口遮挡
            Messenger.Default.Send(true, UIInteraction.MessageToken.ShowWindowMask);

            //初始化二维码

            switch (Entity.FontPlusUser.GetInstance().VipType)
            {
                case "member":
                case "evip":
                case "advip_master":
                case "advip_sub":
                    try
                    {
                        // A bad or empty MemberGroupUrl is logged with the user's token and the
                        // URL instead of being thrown, and imgQQ is left without a source.
                        imgQQ.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(Entity.FontPlusUser.GetInstance().MemberGroupUrl));
                    }
                    catch (Exception ex)
                    {
                        FontLogic.Utils.LoggerHelper.WriteError(ex.ToString(), "加载客服二维码出错", "用户反馈" ,FontLogic.Utils.ErrorLevel.ERROR, Entity.FontPlusUser.GetInstance().Token, Entity.FontPlusUser.GetInstance().MemberGroupUrl);
                    }
                    break;
                // Any other VipType, including null, ends up here and shows the image at
                // QQGroupUrl.
                default:
                    imgQQ.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(Entity.FontPlusUser.GetInstance().QQGroupUrl));
                    break;

            }

           
        }
    }
}
