/*
 * A page that shows details for one font through a FontInfoViewModel. The constructor that takes a
 * FontInfo builds the view model before InitializeComponent and makes it the DataContext. The
 * parameterless constructor leaves vm unassigned. On load, vm.Init runs on a background task while
 * the page content slides in from the left. Back sends FrameGoBack for whoever hosts the frame to
 * handle.
 */
using EvriVio.Client.Entity;
using System.Threading.Tasks;
using EvriVio.Client.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System;

namespace EvriVio.Client.View
{
    /// <summary>
    /// FontInfoPage.xaml 的交互逻辑
    /// </summary>
    public partial class FontInfoPage : Page
    {
        public FontInfoViewModel vm;

        public FontInfoPage()
        {
            InitializeComponent();
        }

        // IN 字库信息
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="fontInfo"></param>
        public FontInfoPage(FontInfo fontInfo )
        {
            vm = new FontInfoViewModel(fontInfo);
            InitializeComponent();
            this.DataContext = vm;
        }

        
        private void GoBack()
        {

            Messenger.Default.Send(0, UIInteraction.MessageToken.FrameGoBack);
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            GoBack();
        }

        /// <summary>
        /// 页面加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Init runs off the UI thread so loading does not hold up the page, and the slide-in
            // starts without waiting for it.
            Task.Factory.StartNew(() =>
            {
                vm.Init();
            });
            ShowScreeningPop(true);
        }

        /// <summary>
        /// 显示大屏筛选效果
        /// </summary>
        /// <param name="isShow"></param>
        private void ShowScreeningPop(bool isShow)
        {
            TranslateTransform tt = new TranslateTransform();
            scrollview.RenderTransform = tt;

            DoubleAnimation fromTransformAnimation = new DoubleAnimation();
            // The content starts one full grid width to the left and slides to 0 in 0.3 s. For
            // example, with an 800-wide grid it moves from x = -800 to x = 0.
            fromTransformAnimation.From = -mainGd.ActualWidth;
            fromTransformAnimation.To = 0;

            fromTransformAnimation.Duration = new Duration(TimeSpan.FromSeconds(.3));

            // Each call gets a fresh name scope, so registering "translate" again on a later load
            // does not collide with the earlier name.
            NameScope.SetNameScope(this, new NameScope());
            this.RegisterName("translate", tt);

            Storyboard storyboard = new Storyboard();
            storyboard.AutoReverse = false;
            storyboard.Children.Add(fromTransformAnimation);
            Storyboard.SetTargetName(fromTransformAnimation, "translate");
            Storyboard.SetTargetProperty(fromTransformAnimation, new PropertyPath(TranslateTransform.XProperty));

            mainGd.BeginStoryboard(storyboard);
        }

    }
}
