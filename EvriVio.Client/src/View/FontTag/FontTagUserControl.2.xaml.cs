/*
 * Shows one font tag as a user control whose FontTag dependency property holds the tag data. The
 * edit button opens a modal edit window for that tag, and the delete button hands deletion to the
 * tag object itself. ControlMoveFlash fades the control in after a tag is added. A tag whose
 * IsDefault is "1" is refused editing with a warning.
 */
using EvriVio.Client.Controls;
using EvriVio.Client.Entity;
using EvriVio.Client.Interface;
using GalaSoft.MvvmLight.Ioc;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight.Threading;
using EvriVio.Client.FontLogic;
using GalaSoft.MvvmLight.Messaging;
using EvriVio.Client.UIInteraction;
using EvriVio.GeneralTools;
namespace EvriVio.Client.View.FontTag
{
    /// <summary>
    /// FontTagUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class FontTagUserControl : UserControl
    {
        public FontTagUserControl()
        {
            InitializeComponent();      
        }

        /// <summary>
        /// Registered through RegisterAttached but read and written on this control like an
        /// ordinary dependency property; until FontTag is set, reads return the SelfFontTag
        /// instance given as the metadata default.
        /// </summary>
        private static readonly DependencyProperty _selfFontTag = DependencyProperty.RegisterAttached("FontTag", typeof(SelfFontTag), typeof(FontTagUserControl), new PropertyMetadata(new SelfFontTag()));
        public SelfFontTag FontTag
        {
            get { return (SelfFontTag)GetValue(_selfFontTag); }
            set { SetValue(_selfFontTag, value); }
        }

        #region EventHandler
        /// <summary>
        /// 编辑按钮点击事件
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            // This is a string comparison, so only the exact text "1" marks a default tag; any
            // other value, null included, goes on to editing.
            if (FontTag.IsDefault == "1")
            {
                TransparentMessageBox.Show("默认标签不可编辑", TransparentMessageBox.TranparentBoxType.Warn, 2000, App.ActiveWindow);
                return;
            }
            FontTagEditWindow edit = new FontTagEditWindow(FontTag);
            // ShowDialog blocks this handler until the edit window is closed.
            edit.ShowDialog();
        }

        /// <summary>
        /// 添加标签后动画
        /// </summary>
        public void ControlMoveFlash()
        {
            DoubleAnimation doubleAni = new DoubleAnimation();
            doubleAni.From = 0;
            doubleAni.To = 1;
            doubleAni.Duration = new Duration(TimeSpan.FromMilliseconds(300));
            // With AccelerationRatio 1 the whole 300 ms is spent accelerating, so the fade starts
            // slowly and ends fastest; once finished, the animation holds opacity at 1.
            doubleAni.AccelerationRatio = 1;
            this.BeginAnimation(UIElement.OpacityProperty, doubleAni);
        }

        /// <summary>
        /// 删除按钮单击事件
        /// </summary>
        private void Del_Click(object sender, RoutedEventArgs e)
        {
            FontTag.SelfFontTagDel();
        }

        #endregion
    }
}
