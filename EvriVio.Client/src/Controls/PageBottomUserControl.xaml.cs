/*
 * Bottom bar holding a font-size slider, a day/dark theme button and the keyword control. It
 * passes keyword and size changes to callers through two callback fields. The slider panel is
 * always visible when ShowKeywordBt is false. When ShowKeywordBt is true, the panel appears while
 * hovering the image and collapses on mouse leave or when the keyword box takes keyboard focus.
 * Theme toggles update the FontPlusUser singleton and are broadcast through the MvvmLight
 * Messenger.
 */
using EvriVio.Client.Themes;
using EvriVio.Client.Entity;
using EvriVio.Client.UIInteraction;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvriVio.Client.Controls
{
    /// <summary>
    /// PageBottomUserControl.xaml µÄÏà»¥Âß¼­
    /// </summary>
    public partial class PageBottomUserControl : UserControl
    {
        /// <summary>
        /// Receives the slider value on each nonzero change.
        /// </summary>
        public Action<double> FontSizeChanged = null;

        public Action<string> OnFontWordChanged = null;

        /// <summary>
        /// Size defaults: current and minimum 16, maximum 90.
        /// </summary>
        private static readonly DependencyProperty _currentFontSize = DependencyProperty.Register("CurrentFontSize",
          typeof(double), typeof(PageBottomUserControl), new PropertyMetadata(16.0));

        private static readonly DependencyProperty _minValue = DependencyProperty.Register("MinValue", typeof(double),
       typeof(PageBottomUserControl), new PropertyMetadata(16.0));

        private static readonly DependencyProperty _showDaytimeBt = DependencyProperty.Register("ShowDaytimeBt",
            typeof(bool), typeof(PageBottomUserControl), new PropertyMetadata(true));

        private static readonly DependencyProperty _showkeywordBt = DependencyProperty.Register("ShowKeywordBt",
            typeof(bool), typeof(PageBottomUserControl), new PropertyMetadata(true));

        private static readonly DependencyProperty _maxValue = DependencyProperty.Register("MaxValue", typeof(double),
            typeof(PageBottomUserControl), new PropertyMetadata(90.0));

        /// <summary>
        /// ¹¹Ôìº¯Êý
        /// </summary>
        public PageBottomUserControl()
        {
            InitializeComponent();
            // The lambda reads OnFontWordChanged at call time, so a handler assigned after
            // construction is still reached.
            keyword.OnFontWordChanged += (word) =>
            {
                OnFontWordChanged?.Invoke(word);
            };
            Loaded += PageBottomUserControl_Loaded;
        }

        private void PageBottomUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a keyword box the panel stays shown, because the leave and focus handlers
            // only collapse it when ShowKeywordBt is true.
            if (!ShowKeywordBt) sliderGd.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// ÒÔ32×Ö·û¶Îº¬Ç©Îª×î´óµ¥Î»
        /// </summary>
        public double CurrentFontSize
        {
            get
            {
                return (double)GetValue(_currentFontSize);
            }
            set
            {
                SetValue(_currentFontSize, value);
            }
        }

        public double MinValue
        {
            get
            {
                return (double)GetValue(_minValue);
            }
            set
            {
                SetValue(_minValue, value);
            }
        }

        public bool ShowDaytimeBt
        {
            get
            {
                return (bool)GetValue(_showDaytimeBt);
            }
            set
            {
                SetValue(_showDaytimeBt, value);
            }
        }
        public bool ShowKeywordBt
        {
            get
            {
                return (bool)GetValue(_showkeywordBt);
            }
            set
            {
                SetValue(_showkeywordBt, value);
            }
        }
        public double MaxValue
        {
            get
            {
                return (double)GetValue(_maxValue);
            }
            set
            {
                SetValue(_maxValue, value);
            }
        }

        private static void OnCurrentValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PageBottomUserControl control)
            {
                control.CurrentFontSize = (double)e.NewValue;
            }
        }

        private void DaytimeBt_Click(object sender, RoutedEventArgs e)
        {
            // Default switches to Dark, and any other theme value switches back to Default.
            if (FontPlusUser.GetInstance().CurrentTheme == ThemeType.Default)
                FontPlusUser.GetInstance().CurrentTheme = ThemeType.Dark;
            else
                FontPlusUser.GetInstance().CurrentTheme = ThemeType.Default;

            // Only recipients registered for object messages with the FontSampleChapterChange
            // token receive the new theme.
            Messenger.Default.Send<object>(FontPlusUser.GetInstance().CurrentTheme, MessageToken.FontSampleChapterChange);
        }

        /// <summary>
        /// ½øÐÐ×ÖºÅ´óÐ¡µ÷Õû
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FontSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // A value of 0 is not reported to FontSizeChanged.
            if (fontSlider.Value != 0)
                FontSizeChanged?.Invoke(fontSlider.Value);
        }

        public void Clear()
        {
            // Resets the size to the singleton's base value; keyword.Clear may then report ""
            // through OnFontWordChanged.
            SetSizeValue(FontPlusUser.GetInstance().BaseFontSizeValue);

            keyword.Clear();
        }
        /// <summary>
        /// Í¬²½ÎÄ×Ö´óÐ¡Êý¾Ý
        /// </summary>
        private void FontSlider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        public void SetSizeValue(double size)
        {
            // Sets only the dependency property; FontSizeChanged comes from the slider's
            // ValueChanged handler, not from here.
            CurrentFontSize = size;
        }

        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            sliderGd.Visibility = Visibility.Visible;
            // On bars 334 wide or less, the keyword box shrinks to 130 while the slider shows; the
            // leave and focus handlers restore it to 180.
            if (ActualWidth <= 334)keyword.Width = 130;
        }

        private void PageBottom_MouseLeave(object sender, MouseEventArgs e)
        {
            //ÓÐ¹Ø¼ü×Ö¿ò²ÅÒþ²Ø×ÖÌå±ÈÀý
            if(ShowKeywordBt)
            sliderGd.Visibility = Visibility.Collapsed;
            // The width is restored whatever ShowKeywordBt is, so the box never stays at 130 after
            // the pointer leaves.
            keyword.Width = 180;
        }

        private void Keyword_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (ShowKeywordBt) sliderGd.Visibility = Visibility.Collapsed;
            keyword.Width = 180;
        }
    }
}
