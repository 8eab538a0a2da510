/*
 * Draws a circular progress indicator. Setting CurrentValue, a fraction where 1 is full, triggers
 * OnCurrentValueChanged. That callback calls the private one-argument SetValue overload, which
 * moves the end point of the arc segment and rewrites the percentage label. The track and
 * moving-arc brushes are exposed as properties, and both default to black. At a full turn the
 * label is hidden and the mark element is shown instead.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvriVio.Client.Controls
{
    /// <summary>
    /// CycleProcessBar.xaml 的交互逻辑
    /// </summary>
    public partial class CycleProcessBar : UserControl
    {
        //进度条背景色
        /// <summary>
        /// 进度条背景色
        /// </summary>
        private static readonly DependencyProperty _progressBarBackColor = DependencyProperty
            .RegisterAttached("BarBackColor", typeof(SolidColorBrush), typeof(CycleProcessBar), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(0, 0, 0))));

        //进度条滚动颜色
        /// <summary>
        /// 进度条滚动颜色
        /// </summary>
        private static readonly DependencyProperty _progressBarForeColor = DependencyProperty
            .RegisterAttached("BarForeColor", typeof(SolidColorBrush), typeof(CycleProcessBar), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(0, 0, 0))));


        //值相依赖属性
        /// <summary>
        /// 当前值
        /// </summary>
        private static readonly DependencyProperty CurrentValueProperty
            = DependencyProperty.RegisterAttached("CurrentValue", typeof(double), typeof(CycleProcessBar),
                new PropertyMetadata(0.000d, OnCurrentValueChanged));

        public CycleProcessBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 当前值改变事件
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnCurrentValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static, so it casts the owner back to this control and calls the
            // private SetValue(double) overload, not DependencyObject.SetValue. It does not fire
            // for the default of 0, so the drawing keeps its XAML state until the value first
            // changes.
            var thisBusyIndicatior = d as CycleProcessBar;
            if (thisBusyIndicatior != null)
                thisBusyIndicatior.SetValue((double)e.NewValue);
        }

        /// <summary>
        /// 滚动条底色
        /// </summary>
        [Description("滚动条底色")]
        public SolidColorBrush BarBackColor
        {
            get { return (SolidColorBrush)GetValue(_progressBarBackColor); }
            set { SetValue(_progressBarBackColor, value); }
        }


        /// <summary>
        /// 滚动条滚动颜色
        /// </summary>
        [Description("滚动条滚动颜色")]
        public SolidColorBrush BarForeColor
        {
            get { return (SolidColorBrush)GetValue(_progressBarForeColor); }
            set { SetValue(_progressBarForeColor, value); }
        }

        /// <summary>
        /// 百分比进度值
        /// </summary>
        [Description("百分比进度值")]
        public double CurrentValue
        {
            get { return (double)GetValue(CurrentValueProperty); }
            set { SetValue(CurrentValueProperty, value); }
        }

        /// <summary>
        /// 百分比转换曲度赋值
        /// </summary>
        /// <param name="percentValue"></param>
        private void SetValue(double percentValue)
        {

            try
            {
                // The label is shown and the mark hidden at the start of every update, so dropping
                // back below a full turn undoes the switch made at 360 degrees.
                lbValue.Visibility = Visibility.Visible;
                optionMark.Visibility = Visibility.Collapsed;

                //将百分比转成度
                double _angle = percentValue * 360;

                //声明半径
                double _radius = 14;

                //矩阵 X1 Y1起始点坐标
                double _X1 = 17;
                // (17, 3) is the top of the circle of radius 14 about (17, 17) on which the end
                // point is computed. It is only used to place the end point beside the top once a
                // full turn is reached.
                double _Y1 = 3;

                double _X2 = 0;
                double _Y2 = 0;



                // The "0" format rounds to a whole number, so 0.256 shows as "26".
                lbValue.Content = ((percentValue * 100).ToString("0"));

                bool isbiger = false;

                //换算弧度 
                double _hudu = (_angle / 180 - 0.5) * Math.PI;


                // Subtracting 0.5 before scaling by π moves zero degrees to the top, so progress
                // runs clockwise from (17, 3) with y growing downward. Example: 0.25 gives 90
                // degrees, radians 0 and the point (31, 17); 0.75 gives 270 degrees, radians π and
                // the point (3, 17).
                _X2 = 17 + Math.Cos(_hudu) * _radius;
                _Y2 = 17 + Math.Sin(_hudu) * _radius;

                //如果超过180度则为大弧形
                if (_angle > 180)
                {
                    // Past 180 degrees the arc must take the longer way round. At exactly 180,
                    // with end point (17, 31), both halves are equal and the small arc is kept.
                    isbiger = true;
                }

                //当度数到360的时候丢失起始StartPoint点 重设起始点为小圆弧并显示Path
                if (_angle >= 360)
                {
                    // At a full turn the number is replaced by the mark element.
                    lbValue.Visibility = Visibility.Collapsed;
                    optionMark.Visibility = Visibility.Visible;
                    //优化了小弧形显示操作
                    _X2 = _X1 - 0.001;
                    // An arc whose end equals its start draws nothing, and at 360 the computed end
                    // lands back on (17, 3). Nudging it 0.001 to the left leaves a near-full
                    // circle drawn as the large arc.
                    _Y2 = _Y1;
                }




                //设置大小弧  大弧设置true
                arc.IsLargeArc = isbiger;
                //终止点
                arc.Point = new Point(_X2, _Y2);
            }
            catch (Exception ex)
            {
                string s = ex.ToString();
            }


        }
    }
}
