/*
 * Wraps a combo box of recommended keywords and an editable text box, and reports the chosen or
 * typed keyword through the OnFontWordChanged callback. On load it binds the list from the
 * FontPlusUser singleton. Picking an item copies it into the text box, and index 0 clears the box
 * instead. Enter submits the typed text, and Backspace on text of at most one character reports an
 * empty keyword.
 */
using EvriVio.Client.Entity;
using EvriVio.Client.UIInteraction;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvriVio.Client.Controls
{
    /// <summary>
    /// Ö÷ÌâÑÕÉ«Ñ¡ÔñÆ÷¿Ø¼þ
    /// </summary>
    public partial class KeywordUserControl : UserControl
    {
        /// <summary>
        /// Attached property with a default radius of 5, read and written through
        /// KeywordCornerRadius.
        /// </summary>
        private static readonly DependencyProperty _cornerRadius = DependencyProperty.RegisterAttached("KeywordCornerRadius", typeof(CornerRadius),
        typeof(KeywordUserControl), new PropertyMetadata(new CornerRadius(5.0)));

        /// <summary>
        /// Public field that callers assign; every invoke is null-checked, so leaving it unset just
        /// drops the notifications.
        /// </summary>
        public Action<string> OnFontWordChanged = null;
        public KeywordUserControl()
        {
            InitializeComponent();
            this.Loaded += KeywordUserControl_Loaded;
        }
        public CornerRadius KeywordCornerRadius
        {
            get
            {
                return (CornerRadius)GetValue(_cornerRadius);
            }
            set
            {
                SetValue(_cornerRadius, value);
            }
        }
        /// <summary>
        /// ¼ÓÔØ¹Ø¼ü×Ö
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeywordUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if(FontPlusUser.GetInstance().KeywordRecommand.Count > 0)
            {
                comWordkey.ItemsSource = FontPlusUser.GetInstance().KeywordRecommand;
                // Unsubscribes only once the list has items, so a list that is empty at first load
                // is retried on each later Loaded.
                Loaded -= KeywordUserControl_Loaded;
            }
        }
        /// <summary>
        /// Ñ¡ÔñÖ÷ÌâÉ«
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeywordComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comWordkey.Items.Count == 0) return;
            if (comWordkey.SelectedIndex > -1)
            {
                // Index 0 acts as the "no keyword" entry, so the text is cleared rather than
                // filled with that item's value.
                if (comWordkey.SelectedIndex == 0)
                {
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
        /// ±à¼­¹Ø¼ü×Ö
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KeywordText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                OnFontWordChanged?.Invoke(PART_EditableTextBox.Text);
                // Resetting to -1 lets the same item be picked again with a fresh
                // SelectionChanged, and the -1 case is skipped by the index guard above.
                comWordkey.SelectedIndex = -1;
            }
            else if (e.Key == Key.Back)
            {
                // PreviewKeyDown runs before the key edits the box, so a length of 1 (for example
                // "a") means this Backspace leaves the text empty.
                if (PART_EditableTextBox.Text.Length <= 1)
                {
                    OnFontWordChanged?.Invoke("");
                }
            }
        }

        public void Clear()
        {
            PART_EditableTextBox.Text = "";
            // If the list has items and the index was not already 0, this raises SelectionChanged,
            // which clears the text again and reports "" to OnFontWordChanged.
            comWordkey.SelectedIndex = 0;
        }
    }
}
