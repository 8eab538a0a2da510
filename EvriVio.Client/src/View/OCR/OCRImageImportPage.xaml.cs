/*
 * Lets the user bring an image into text recognition by picking a file, dropping one onto the
 * page, or capturing part of the screen. Picked and dropped files both go through
 * OCRImageEditViewModel.OCRImportImageJust, which may rewrite the path and fill an error text; on
 * success the edit window opens with that path, otherwise the error is shown in a message box.
 * While a file is dragged over the page, the import button is swapped for the drop border. Mouse
 * movement inside mainBd turns hit testing on the import button back on. The screen capture path
 * asks the main window to hide, runs a modal CutWindow, and then asks the window to show again.
 */
using EvriVio.Client.ViewModel.OCR;
using System;
using System.Windows.Controls;
using EvriVio.Client.Controls;
using EvriVio.FontLogic.Utils;
using System.Windows;
using EvriVio.GeneralTools;
using EvriVio.Client.Entity;
using System.Windows.Threading;
using System.Windows.Input;
using EvriVio.Client.UIInteraction;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Ink;
using System.Windows.Media.Effects;

namespace EvriVio.Client.View.OCR
{
    /// <summary>
    /// Plain mutable rectangle of four doubles; nothing here checks the values, so negative or zero
    /// sizes are stored as given.
    /// </summary>
    public class RectangleAreaModel
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    /// <summary>
    /// OCRImageImportPage.xaml 的交互逻辑
    /// </summary>
    public partial class OCRImageImportPage : Page
    {
        public OCRImageImportPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 导入图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "图片文件|*.jpg;*.png;*jpeg";
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string imagePath = openFileDialog.FileName;
                string errorMessage = "";

                // Both arguments are passed by ref, so the edit window receives imagePath as the
                // check leaves it, which need not be the chosen file name.
                if (OCRImageEditViewModel.OCRImportImageJust(ref imagePath, ref errorMessage))
                {
                    OCRImageEditViewModel.ShowOCRImageEditWindow(imagePath);
                }
                else
                {
                    SelfMessageBox.Show(errorMessage, SelfMessageBox.MessageBoxType.Nomal);
                }
            }
        }

        /// <summary>
        /// 拖拽图片到border
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_Drop(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                // Only the first dropped file is used; any further files in the drop are ignored.
                var imagePath = ((System.Array)e.Data.GetData(System.Windows.DataFormats.FileDrop)).GetValue(0).ToString(); //获取拖过来的数据
                e.Handled = true;
                // The idle look is restored before the file is checked, so the drop border is
                // already gone when a possible error box appears.
                importBt.Visibility = Visibility.Visible;
                dragBd.Visibility = Visibility.Collapsed;
                importBt.IsHitTestVisible = false;

                string errorMessage = "";
                if (OCRImageEditViewModel.OCRImportImageJust(ref imagePath, ref errorMessage))
                {
                    OCRImageEditViewModel.ShowOCRImageEditWindow(imagePath);
                }
                else
                {
                    SelfMessageBox.Show(errorMessage, SelfMessageBox.MessageBoxType.Nomal);
                }
            }
        }

        /// <summary>
        /// 拖拽时设置border
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DistinguishBd_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            // Only file drags switch to the drop border; other dragged data leaves the page
            // unchanged.
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                importBt.Visibility = Visibility.Collapsed;
                dragBd.Visibility = Visibility.Visible;
                importBt.IsHitTestVisible = false;
            }
        }

        /// <summary>
        /// Restores the idle look no matter what kind of data was being dragged.
        /// </summary>
        private void Border_DragLeave(object sender, System.Windows.DragEventArgs e)
        {
            importBt.Visibility = Visibility.Visible;
            dragBd.Visibility = Visibility.Collapsed;
            importBt.IsHitTestVisible = false;
        }

        private void MainBd_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Point p = e.GetPosition(mainBd);
            // A point is outside when it lies beyond 0 to ActualWidth or 0 to ActualHeight of
            // mainBd; only inside points make the import button clickable again.
            if (p.X < 0 || p.X > mainBd.ActualWidth || p.Y < 0 || p.Y > mainBd.ActualHeight)
            {
                importBt.IsHitTestVisible = false;
            }
            else
            {
                importBt.IsHitTestVisible = true;
            }
        }

        /// <summary>
        /// 截图进入文本识别
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CutWindow_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the capture window closes, so the 1 (hide) message goes out
            // before the capture and the 0 (show) message only after it ends.
            Messenger.Default.Send<int>(1, MessageToken.HideWindow);
            CutWindow window = new CutWindow();
            window.ShowDialog();
            Messenger.Default.Send<int>(0, MessageToken.HideWindow);
        }
    }
}
