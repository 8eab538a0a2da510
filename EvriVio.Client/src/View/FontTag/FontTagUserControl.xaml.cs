/*
 * Shows the header of one font tag and lets the user edit or delete it. The tag comes in through
 * the FontTag dependency property. A delete notifies the host through OnFontTagDelete only when
 * the tag's own SelfFontTagDel reports success. ControlMoveFlash lets the host fade the control
 * in.
 */
using EvriVio.Client.Controls;
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.FontLogic;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace EvriVio.Client.View.FontTag
{
    /// <summary>
    /// FontTagUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class FontTagUserControl : UserControl
    {
        /// <summary>
        /// The default SelfFontTag here is likewise one instance shared by all controls not yet
        /// given a tag.
        /// </summary>
        private static readonly DependencyProperty _selfFontTag = DependencyProperty.RegisterAttached("FontTag", typeof(SelfFontTag), typeof(FontTagUserControl), new PropertyMetadata(new SelfFontTag()));

        public FontTagUserControl()
        {
            InitializeComponent();
        }

        public Action OnFontTagDelete = null;

        public SelfFontTag FontTag
        {
            get { return (SelfFontTag)GetValue(_selfFontTag); }
            set { SetValue(_selfFontTag, value); }
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if(this.FontTag.IsDefault=="1")
            {
                // Default tags (IsDefault "1") cannot be edited. The warning is shown over
                // App.ActiveWindow.
                TransparentMessageBox.Show("默认标签不可编辑", TransparentMessageBox.TranparentBoxType.Warn, 2000,App.ActiveWindow);
                return;

            }
            FontTagEditWindow ftew = new FontTagEditWindow(this.FontTag);
            ftew.ShowDialog();
        }


        /// <summary>
        /// Fades opacity from 0 to 1 over 300 ms. With AccelerationRatio 1 the whole span
        /// accelerates, so the fade starts slowly and ends fast. BeginAnimation replaces any
        /// opacity animation already running on the control.
        /// </summary>
        public void ControlMoveFlash()
        {
            DoubleAnimation da = new DoubleAnimation();
            da.From = 0;
            da.To = 1;
            da.Duration = new Duration(TimeSpan.FromMilliseconds(300));
            da.AccelerationRatio = 1;
            this.BeginAnimation(OpacityProperty, da);
        }

        private void Del_Click(object sender, RoutedEventArgs e)
        {
            // OnFontTagDelete runs only when SelfFontTagDel returns true.
            if(FontTag.SelfFontTagDel())
            {
                OnFontTagDelete?.Invoke();
            }
        }
    }
}
