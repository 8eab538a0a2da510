/*
 * Shows a guide window with a group QR image chosen by the current user's VIP type, and keeps an
 * app-wide mask in step with the window's lifetime. Window_Loaded sends true on the ShowWindowMask
 * token through the default Messenger. Both the Closed handler and Close_Click send false, so the
 * mask is lifted however the window closes.
 */
using EvriVio.Client.Entity;
using EvriVio.Client.UIInteraction;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace EvriVio.Client.View
{
    /// <summary>
    /// 新手指导窗口
    /// </summary>
    public partial class GuideWindow : Window
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public GuideWindow()
        {
            InitializeComponent();
            // Subscribed here so that closing by any route, including the title bar, sends false.
            // After Close_Click, false is sent twice.
            Closed += (s, e) => Messenger.Default.Send<bool>(false, MessageToken.ShowWindowMask);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Removes the mask that Window_Loaded shows.
            Messenger.Default.Send<bool>(false, MessageToken.ShowWindowMask);

            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send<bool>(true, MessageToken.ShowWindowMask);

            // Member types load MemberGroupUrl, and a failure there is logged and leaves the image
            // empty. Every other type, including null, loads QQGroupUrl.
            switch (FontPlusUser.GetInstance().VipType)
            {
                case "member":
                case "evip":
                case "advip_master":
                case "advip_sub":
                    try
                    {
                        imgQQ.Source = new BitmapImage(new Uri(FontPlusUser.GetInstance().MemberGroupUrl));
                    }
                    catch (Exception ex)
                    {
                        FontLogic.Utils.LoggerHelper.WriteError(ex.ToString(), "加载客服二维码出错", "用户反馈", FontLogic.Utils.ErrorLevel.Infomation, FontPlusUser.GetInstance().Token, FontPlusUser.GetInstance().MemberGroupUrl);
                    }
                    break;
                default:
                    // This line is not wrapped in try/catch, so an exception from the Uri
                    // constructor or BitmapImage propagates out of Window_Loaded.
                    imgQQ.Source = new BitmapImage(new Uri(FontPlusUser.GetInstance().QQGroupUrl));
                    break;
            }
        }
    }
}
