using EvriVio.Client.Entity;
using EvriVio.Client.ViewModel.OCR;
using System.Windows;
using System.Windows.Controls;

namespace EvriVio.Client.View.OCR
{
    /// <summary>
    /// OCRResultFontUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class OCRResultFontUserControl : UserControl
    {
        public OCRResultFontUserControl()
        {
            InitializeComponent();
            DataContext = ResultFont;
        }

        /// <summary>
        /// 结果字体
        /// </summary>
        public LanvaVex ResultFont
        {
            get { return (LanvaVex)GetValue(_resultFont); }
            set { SetValue(_resultFont, value); }
        }
        /// <summary>
        /// The default is null. The constructor copies this default into DataContext, and a change
        /// callback copies each later value of ResultFont into DataContext.
        /// </summary>
        private static readonly DependencyProperty _resultFont = DependencyProperty.Register("ResultFont", typeof(LanvaVex), typeof(OCRResultFontUserControl), new PropertyMetadata(null, OnResultFontChanged));

        private static void OnResultFontChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((OCRResultFontUserControl)d).DataContext = e.NewValue;
        }
    }
}
