using EvriVio.Client.Controls;
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.Client.UIInteraction;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EvriVio.Client.View
{
    /// <summary>
    /// FongAggregationMessageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FongAggregationMessageWindow : Window
    {
        /// <summary>
        /// Optional. While null, the lower button only closes the notice.
        /// </summary>
        public Action GoCloud = null;
        public FongAggregationMessageWindow()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<bool>(false, MessageToken.ShowWindowMask);
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Both buttons send false to undo this dimming.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<bool>(true, MessageToken.ShowWindowMask);
            // 可发布的是含字体的标签
            tagList.ItemsSource = FontPlusUser.GetInstance().SelfFontTagList.Where(t => t.FontIdList.Count > 0).ToList();
        }

        /// <summary>
        /// 发布选中的标签，成功后关闭
        /// </summary>
        private void Release_Click(object sender, RoutedEventArgs e)
        {
            SelfFontTag tag = tagList.SelectedItem as SelfFontTag;
            if (tag == null)
            {
                TransparentMessageBox.Show("请选择标签", TransparentMessageBox.TranparentBoxType.Warn);
                return;
            }
            string message = AggregationService.ReleaseFontTag(tag.FontTagId, tag.FontTagName);
            if (message != "")
            {
                TransparentMessageBox.Show(message, TransparentMessageBox.TranparentBoxType.Error);
                return;
            }
            TransparentMessageBox.Show("发布成功", TransparentMessageBox.TranparentBoxType.Correct);
            Button_Click(sender, e);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // The mask is lifted before GoCloud runs, so whatever it opens is not shown dimmed.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<bool>(false, MessageToken.ShowWindowMask);

            if(GoCloud!=null)
            {
                GoCloud();
            }
            this.Close();
        }
    }
}
