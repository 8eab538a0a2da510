/*
 * Lets the user pick a recommended keyword or type one, and reports the text box contents through
 * the OnFontWordChanged callback. Recommendations come from the FontPlusUser singleton when the
 * control loads. Choosing an item or pressing Enter pushes the text to the callback, and Clear
 * does so when it changes the selection. Index 0 of the list clears the text, and index -1 means
 * nothing is selected and is ignored.
 */
using EvriVio.Client.Entity;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvriVio.Client.Controls
{
    /// <summary>
    /// KeywordUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class KeywordUserControl : UserControl
    {
        /// <summary>
        /// Set by the host to receive the search text; while it is null, changes are dropped
        /// because every call uses a null-conditional invoke.
        /// </summary>
        public Action<string> OnFontWordChanged = null;
        public KeywordUserControl()
        {
            InitializeComponent();
            this.Loaded += KeywordUserControl_Loaded;
        }

        #region 关键词
        //默认都是关键词选择传递文本

        #region  属性
        /// <summary>
        /// KeywordCornerRadius
        /// </summary>
        private static readonly DependencyProperty _cornerRadius =
            DependencyProperty.RegisterAttached("KeywordCornerRadius",
            typeof(CornerRadius), typeof(KeywordUserControl),
            new PropertyMetadata(new CornerRadius(0.0d)));
        public CornerRadius KeywordCornerRadius
        {
            get { return (CornerRadius)GetValue(_cornerRadius); }
            set { SetValue(_cornerRadius, value); }
        }
        #endregion

        #region 事件
        /// <summary>
        /// Binds the list only once recommendations exist; with an empty list the handler stays
        /// attached, so a later Loaded event tries again.
        /// </summary>
        private void KeywordUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //绑定推荐关键词组
            if (FontPlusUser.GetInstance().KeywordRecommand.Count > 0)
            {
                comWordkey.ItemsSource = FontPlusUser.GetInstance().KeywordRecommand;
                //取消绑定
                this.Loaded -= KeywordUserControl_Loaded;
            }
        }
        /// <summary>
        /// 搜索栏无论是手动输入还是选择都传递字符
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeywordComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comWordkey.Items.Count == 0) return;
           
            // Index -1 is what Enter sets, so skipping it keeps one keypress from firing the
            // callback twice.
            if (comWordkey.SelectedIndex > -1)
            {
                if (comWordkey.SelectedIndex == 0)
                {
                    //清空 操作
                    PART_EditableTextBox.Text = "";
                }
                else
                {
                    PART_EditableTextBox.Text = comWordkey.SelectedValue.ToString();
                }
                OnFontWordChanged?.Invoke(PART_EditableTextBox.Text);
            }
        }

        /// <summary>
        /// 回车搜索
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeywordText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                OnFontWordChanged?.Invoke(PART_EditableTextBox.Text);
                // Resetting to -1 lets the same recommendation count as a new selection when it is
                // picked again; the SelectionChanged this raises is ignored.
                comWordkey.SelectedIndex = -1;
            }
        }
        #endregion
        #endregion

        #region 方法
        /// <summary>
        /// Selecting index 0 runs the clear branch of SelectionChanged, which sends an empty string
        /// to the callback, but only if the selection actually changes.
        /// </summary>
        public void Clear()
        {
            PART_EditableTextBox.Text = "";
            //清除默认选项
            comWordkey.SelectedIndex = 0;
        }
        #endregion
    }
}
