/*
 * Thumbnail control that exposes a cover image through ImgSource and a click command through the
 * InfoClick attached property. InfoClick has static Get/Set accessors, so XAML can set it on any
 * element. The code-behind only stores these values; nothing here reads or runs the command.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace EvriVio.Client.Controls
{
    /// <summary>
    /// FontInfoThumbnailUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class FontInfoThumbnailUserControl : UserControl
    {

        //属性
        /// <summary>
        /// 封面图片属性
        /// </summary>
        private static readonly DependencyProperty _imgProperty = DependencyProperty
            .RegisterAttached("ImgSource", typeof(BitmapImage), typeof(FontInfoThumbnailUserControl), new PropertyMetadata(default(BitmapImage)));

        /// <summary>
        /// 封面图片  
        /// </summary>
        [Description("图片")]
        public BitmapImage ImgSource
        {
            // ImgSource is registered with RegisterAttached but is read and written only on this
            // instance through the wrapper, and it defaults to null.
            get { return (BitmapImage)GetValue(_imgProperty); }
            set { SetValue(_imgProperty, value); }
        }

        /// <summary>
        /// 封面点击事件定义  
        /// </summary>
        public static readonly DependencyProperty _infoClickProperty = DependencyProperty
            .RegisterAttached("InfoClick", typeof(ICommand), typeof(FontInfoThumbnailUserControl),
                new PropertyMetadata(default(ICommand)));

        /// <summary>
        /// 封面点击事件属性
        /// </summary>
        public static ICommand GetInfoClick(DependencyObject obj)
        {
            // These accessors follow the attached-property pattern: XAML writes InfoClick on an
            // element, and the value is stored on that element, not necessarily on this control.
            return (ICommand)obj.GetValue(_infoClickProperty);
        }
        public static void SetInfoClick(DependencyObject obj, ICommand value)
        {
            obj.SetValue(_infoClickProperty, value);
        }





        public FontInfoThumbnailUserControl()
        {
            InitializeComponent();
        }
    }
}
