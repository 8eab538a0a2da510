/*
 * Checks a design document for fonts. The user supplies the file either by dropping it on the
 * distinguishBd border or by picking it in an open-file dialog, and in both cases its path goes to
 * the view model's FontParser. Both entry points do nothing while IsFileParsing is true. Dragging
 * files over the border highlights it, and a drop restores the plain style. A checkbox selects or
 * clears every item in the font list. The view model is cleared on both Loaded and Unloaded, so
 * the page starts empty each time it is shown.
 */
using EvriVio.Client.UIInteraction;
using EvriVio.Client.ViewModel.FontCompletion;
using GalaSoft.MvvmLight.Messaging;
using System;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace EvriVio.Client.View.FontCompletion
{
    /// <summary>
    /// FontCompletionPage.xaml 的交互逻辑
    /// </summary>
    public partial class FontCompletionPage : Page
    {
        /// <summary>
        /// 上下文对象
        /// </summary>
        private FontCompletionViewModel vm;

        /// <summary>
        /// 字体缺失检测页面的构造函数
        /// </summary>
        public FontCompletionPage()
        {
            // Here InitializeComponent runs before the view model exists, and DataContext is set
            // only after the view model has been created.
            InitializeComponent();

            vm = new FontCompletionViewModel();
                
            this.DataContext = vm;
        }

        /// <summary>
        /// 监听返回键，来实现页面切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Back)
            {
                // PreviewKeyDown tunnels, so Backspace is caught at page level before child
                // controls handle it.
                GoBack();
            }
        }

        /// <summary>
        /// 页面切换
        /// </summary>
        void GoBack()
        {
            // Sends the int 0 under the FrameGoBack token, and the registered receivers perform
            // the page change.
            Messenger.Default.Send<int>(0, MessageToken.FrameGoBack);
        }

        /// <summary>
        /// 将文件拖放到拖放操作区域内，松开鼠标开始检测缺失字体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_Drop(object sender, DragEventArgs e)
        {
            // A drop is ignored while a parse is in progress.
            if (vm.IsFileParsing) return;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // FileDrop data is an array of paths, and only the first one is used; any other
                // dropped files are ignored.
                string filePath = ((System.Array)e.Data.GetData(DataFormats.FileDrop)).GetValue(0).ToString();
                // Undoes the highlight set in DistinguishBd_DragOver by returning to a light grey
                // brush at thickness 1.
                distinguishBd.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EEEEEE"));
                distinguishBd.BorderThickness = new Thickness(1);
                vm.FontParser(filePath);
            }

        }

        /// <summary>
        /// 检测页区域支持拖文件到上面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DistinguishBd_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Highlights the border at thickness 2 only while the dragged data contains files.
                distinguishBd.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF946F"));
                distinguishBd.BorderThickness = new Thickness(2);
            }
        }

        /// <summary>
        /// 点击按钮即将打开文件对话框并选择文件开始文件缺失字体检测
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileDistinguishBt_Click(object sender, RoutedEventArgs e)
        {
            // Opening the dialog is skipped while a parse is in progress.
            if (vm.IsFileParsing) return;
            // Uses the Windows Forms dialog, whose result is compared with the Forms
            // DialogResult.OK.
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            // Limits the listed files to .psd, .ppt and .pptx; dropped files get no such extension
            // check.
            dialog.Filter = "设计文档|*.psd;*.ppt;*.pptx";
            // If the user cancels, the view model is not touched.
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string filePath = dialog.FileName;
                vm.FontParser(filePath);
            }
        }

        /// <summary>
        /// 点击复选框时全选或取消全选找到的字体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a bool?, so both false and null (indeterminate) take the UnselectAll
            // branch.
            if (((CheckBox)sender).IsChecked == true)
                fontListBox.SelectAll();
            else
                fontListBox.UnselectAll();
        }

        /// <summary>
        /// 切换页面后清理数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clearing on unload discards the results when the user leaves the page.
            vm.Clear();
        }

        /// <summary>
        /// 加载页面后清理数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Clearing again on load ensures that a page returned to through navigation shows no
            // earlier results.
            vm.Clear();
        }
    }
}
