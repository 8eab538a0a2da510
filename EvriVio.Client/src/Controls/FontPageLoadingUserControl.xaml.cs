/*
 * Loading indicator made of two images spinning in opposite directions. The constructor builds one
 * storyboard per image after InitializeComponent. Changing OnStopAnimation then starts or stops
 * both through StopAnimation: true begins both spins and false stops them. The default false
 * leaves them still, because the change callback is not raised for a default value.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace EvriVio.Client.Controls
{
    /// <summary>
    /// FontPageLoadingUserControl.xaml 的交互逻辑
    /// 旋转的圆饼
    /// </summary>
    public partial class FontPageLoadingUserControl : UserControl
    {
        /// <summary>
        /// Each storyboard holds a single endless rotation. They are kept as fields so the same
        /// instances can be begun and stopped repeatedly.
        /// </summary>
        private Storyboard storyboard1 = new Storyboard();
        private Storyboard storyboard2 = new Storyboard();
        //旋转属性 
        /// <summary>
        /// 滚动属性定义
        /// </summary>
        private static readonly DependencyProperty _onStopAnimation = DependencyProperty
            .RegisterAttached("OnStopAnimation", typeof(bool), typeof(FontPageLoadingUserControl), new PropertyMetadata(false, OnCurrentValueChanged));


        /// <summary>
        /// 构造
        /// </summary>
        public FontPageLoadingUserControl()
        {
            InitializeComponent();

            // This must follow InitializeComponent, because img1 and img2 come from the XAML.
            BindingStoryboard();
            this.Loaded += FontPageLoadingUserControl_Loaded;
        }

        private void FontPageLoadingUserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// 动画停止属性改变事件
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnCurrentValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var thisBusyIndicatior = d as FontPageLoadingUserControl;

            if (thisBusyIndicatior != null)
            {
                thisBusyIndicatior.StopAnimation((bool)e.NewValue);
            }


        }

        /// <summary>
        /// 控制播放动画
        /// </summary>
        public bool OnStopAnimation
        {
            get { return (bool)GetValue(_onStopAnimation); }
            set { SetValue(_onStopAnimation, value); }
        }

        /// <summary>
        /// 动画播放控制事件
        /// </summary>
        /// <param name="isgo"></param>
        private void StopAnimation(bool isgo)
        {
            // Begin restarts each rotation from its From value, so setting true again after false
            // starts the spin from the beginning.
            if (isgo)
            {
                storyboard1.Begin();
                storyboard2.Begin();
            }
            else
            {
                // Stop removes the animated value, so each image falls back to the angle of its
                // RotateTransform, which is 0.
                storyboard1.Stop();
                storyboard2.Stop();
            }



        }

        /// <summary>
        /// 绑定动画
        /// </summary>
        private void BindingStoryboard()
        {
            DoubleAnimation myDAnimation1 = new DoubleAnimation();
            // A fresh RotateTransform replaces whatever the XAML set, because the path
            // RenderTransform.Angle only resolves when RenderTransform is a RotateTransform.
            img1.RenderTransform = new RotateTransform();
            // Going from 360 to 0 turns img1 counterclockwise at one turn per second, while img2
            // below goes from 0 to 360, clockwise.
            myDAnimation1.From = 360;
            myDAnimation1.To = 0;
            myDAnimation1.Duration = TimeSpan.FromSeconds(1);
            myDAnimation1.RepeatBehavior = RepeatBehavior.Forever;
            Storyboard.SetTarget(myDAnimation1, img1);
            Storyboard.SetTargetProperty(myDAnimation1,
                new PropertyPath("RenderTransform.Angle"));
            // Caps this animation at 30 frames per second to limit redraws.
            Timeline.SetDesiredFrameRate(myDAnimation1, 30);
            storyboard1.Children.Add(myDAnimation1);
            DoubleAnimation myDAnimation2 = new DoubleAnimation();
            img2.RenderTransform = new RotateTransform();
            myDAnimation2.From = 0;
            myDAnimation2.To = 360;
            myDAnimation2.Duration = TimeSpan.FromSeconds(1);
            myDAnimation2.RepeatBehavior = RepeatBehavior.Forever;
            Storyboard.SetTarget(myDAnimation2, img2);
            Storyboard.SetTargetProperty(myDAnimation2,
                new PropertyPath("RenderTransform.Angle"));
            Timeline.SetDesiredFrameRate(myDAnimation2, 30);
            storyboard2.Children.Add(myDAnimation2);
        }


    }
}
