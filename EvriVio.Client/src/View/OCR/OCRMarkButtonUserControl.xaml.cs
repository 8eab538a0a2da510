/*
 * Marker shown over one recognized character on the result image. SetFont stores the recognized
 * OCRFont and copies its recognized text into a dependency property for binding. The hosting page
 * sets the text direction, the checked state and the drawing order. Checking the inner radio
 * button reports the choice back through the stored font's FontChecked.
 */
using EvriVio.Client.Entity;
using System.Windows;
using System.Windows.Controls;

namespace EvriVio.Client.View.OCR
{
    /// <summary>
    /// OCRMarkButtonUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class OCRMarkButtonUserControl : UserControl
    {
        public OCRMarkButtonUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run before the radio button can be checked, because RadioButton_Checked calls a
        /// method on ResultFont.
        /// </summary>
        public void SetFont(OCRFont font)
        {
            ResultFont = font;
            // The text is copied once; later changes on the font are not seen until SetFont is
            // called again.
            RecognizedString = font.RecognizedString;
        }

        public OCRFont ResultFont { get; set; }

        /// <summary>
        /// 标注识别出的字
        /// </summary>
        public string RecognizedString
        {
            get { return (string)GetValue(_recognizedString); }
            set { SetValue(_recognizedString, value); }
        }
        private static readonly DependencyProperty _recognizedString = DependencyProperty.Register("RecognizedString", typeof(string), typeof(OCRMarkButtonUserControl), new PropertyMetadata(""));

        /// <summary>
        /// 标注方向
        /// </summary>
        public FlowDirection MarkFlowDirection
        {
            get { return (FlowDirection)GetValue(_markFlowDirection); }
            set { SetValue(_markFlowDirection, value); }
        }
        /// <summary>
        /// Defaults to LeftToRight; OCRResultPage switches it to RightToLeft for markers near the
        /// right edge of the image.
        /// </summary>
        private static readonly DependencyProperty _markFlowDirection = DependencyProperty.Register("MarkFlowDirection", typeof(FlowDirection), typeof(OCRMarkButtonUserControl), new PropertyMetadata(FlowDirection.LeftToRight));

        public string MarkGroupName
        {
            get { return (string)GetValue(_markGroupName); }
            set { SetValue(_markGroupName, value); }
        }
        private static readonly DependencyProperty _markGroupName = DependencyProperty.Register("MarkGroupName", typeof(string), typeof(OCRMarkButtonUserControl), new PropertyMetadata(""));

        public bool MarkCheck
        {
            get { return (bool)GetValue(_markCheck); }
            set { SetValue(_markCheck, value); }
        }
        /// <summary>
        /// Defaults to false; OCRResultPage sets it to true for the marker whose font is checked
        /// and to false for the others.
        /// </summary>
        private static readonly DependencyProperty _markCheck = DependencyProperty.Register("MarkCheck", typeof(bool), typeof(OCRMarkButtonUserControl), new PropertyMetadata(false));

        /// <summary>
        /// Hands the selection to the font object, which in turn can make the result page refresh
        /// every marker's MarkCheck.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            ResultFont.FontChecked();
        }
    }
}
