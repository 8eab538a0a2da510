/*
 * Holds a font size and its lower and upper bounds as dependency properties, forwards slider
 * changes to the host through the FontSizeChanged callback, and switches the theme stored on the
 * FontPlusUser singleton. Theme changes are broadcast through the MVVM Light messenger rather than
 * through a callback. Clear and SetSizeValue only assign CurrentFontSize and do not call
 * FontSizeChanged themselves.
 */
using EvriVio.Client.Entity;
using EvriVio.Client.Themes;
using EvriVio.Client.UIInteraction;
using EvriVio.GeneralTools;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvriVio.Client.Controls
{
    /// <summary>
    /// PageBottomUserControl.xaml 的交互逻辑 
    /// </summary>
    public partial class PageBottomUserControl : UserControl
    {
        /// <summary>
        /// Receives each nonzero slider value as the slider moves, so dragging reports every
        /// intermediate value.
        /// </summary>
        public Action<double> FontSizeChanged = null;
        public PageBottomUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 当前字体
        /// </summary>
        private static readonly DependencyProperty _currentFontSize =
           DependencyProperty.Register("CurrentFontSize",
               typeof(Double), typeof(PageBottomUserControl),//属性类型，属性拥有者的类型
               new PropertyMetadata(16.0d));//属性的默认值
        /// <summary>
        /// The default of 16 equals the MinValue default, so a new control starts at its lower
        /// bound.
        /// </summary>
        public Double CurrentFontSize
        {
            get { return (Double)GetValue(_currentFontSize); }
            set { SetValue(_currentFontSize, value); }
        }
        private static readonly DependencyProperty _minValue =
          DependencyProperty.Register("MinValue",
              typeof(Double), typeof(PageBottomUserControl),//属性类型，属性拥有者的类型
              new PropertyMetadata(16.0d));//属性的默认值
        /// <summary>
        /// 最小值
        /// </summary>
        public Double MinValue
        {
            get { return (Double)GetValue(_minValue); }
            set { SetValue(_minValue, value); }
        }

        /// <summary>
        /// Defaults to 90, so with the MinValue default the range is 16 to 90.
        /// </summary>
        private static readonly DependencyProperty _maxValue =
         DependencyProperty.Register("MaxValue",
             typeof(Double), typeof(PageBottomUserControl),//属性类型，属性拥有者的类型
             new PropertyMetadata(90.0d));//属性的默认值
        /// <summary>
        /// 最大值
        /// </summary>
        public Double MaxValue
        {
            get { return (Double)GetValue(_maxValue); }
            set
            {

                SetValue(_maxValue, value);
            }
        }

        /// <summary>
        /// 当前字体值改变
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnCurrentValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PageBottomUserControl control = d as PageBottomUserControl;
            if (control != null)
            {
                control.CurrentFontSize = (Double)e.NewValue;
            }
        }

        /// <summary>
        /// Any theme other than Default switches to Default, so the button toggles between Default
        /// and Dark. The new theme is then sent under the FontSampleChapterChange token with object
        /// as the message type, so recipients must register for object messages.
        /// </summary>
        private void DaytimeBt_Click(object sender, RoutedEventArgs e)
        {
            if (FontPlusUser.GetInstance().CurrentTheme == ThemeType.Default)
                FontPlusUser.GetInstance().CurrentTheme = ThemeType.Dark;
            else
                FontPlusUser.GetInstance().CurrentTheme = ThemeType.Default;
            Messenger.Default.Send<object>(FontPlusUser.GetInstance().CurrentTheme, MessageToken.FontSampleChapterChange);

        }


        /// <summary>
        /// 滚动条改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FontSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            // A slider value of zero is not forwarded, so the host never receives zero from the
            // slider.
            if (fontSlider.Value != 0)
                FontSizeChanged?.Invoke(fontSlider.Value);

        }
        /// <summary>
        /// Restores the size stored as BaseFontSizeValue on the shared user.
        /// </summary>
        public void Clear()
        {
            SetSizeValue(FontPlusUser.GetInstance().BaseFontSizeValue);
        }

        private void FontSlider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {

        }

        public void SetSizeValue(double  size)
        {
            this.CurrentFontSize = size;
        }
    }
}
