/*
 * Shows authorization orders; its view model raises OnShowPop to open or close a panel. The page
 * answers by sliding authGd vertically with a storyboard. shadowGd is made visible when either
 * slide starts and is hidden again only after a closing slide completes. Back navigation goes
 * through a FrameGoBack message.
 */
using EvriVio.Client.ViewModel.Shopping;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using EvriVio.Client.Controls;
using System.Windows.Media.Effects;
using EvriVio.Client.UIInteraction;
namespace EvriVio.Client.View.Shopping
{
    /// <summary>
    /// AuthorzationOrderPage.xaml 的交互逻辑
    /// </summary>
    public partial class AuthorzationOrderPage : Page
    {
       private AuthorzationOrderViewModel vm;
       public AuthorzationOrderPage()
        {
            InitializeComponent();
            vm = new AuthorzationOrderViewModel();
            this.DataContext = vm;
            vm.OnShowPop += new Action<bool>((isShow) =>
            {
                this.ShowAuthorzationCatePop(isShow);
            });
        }
        private void ShowAuthorzationCatePop(bool isShow)
        {
            shadowGd.Visibility = Visibility.Visible;
            // A new TranslateTransform replaces the panel's render transform on every call, so
            // each slide starts from its From value wherever the previous one stopped.
            var trans = new TranslateTransform();
            authGd.RenderTransform = trans;
            var doubleAni = new DoubleAnimation();
            if (isShow)
            {
                // Showing moves Y from the panel's height to 0; with ActualHeight 400 the panel
                // rises from 400 below its place into position, and hiding runs from 0 to 400.
                doubleAni.From = authGd.ActualHeight;
                doubleAni.To = 0;
            }
            else
            {
                doubleAni.From = 0;
                doubleAni.To = authGd.ActualHeight;
            }
            doubleAni.Duration = new Duration(TimeSpan.FromSeconds(0.3));
            // A fresh name scope is set on every call because RegisterName throws if "translate"
            // is already registered in the current scope, and the storyboard finds the transform
            // only by that name.
            NameScope.SetNameScope(this, new NameScope());
            this.RegisterName("translate", trans);
            Storyboard sb = new Storyboard();
            sb.AutoReverse = false;
            sb.Children.Add(doubleAni);
            Storyboard.SetTargetName(doubleAni, "translate");
            Storyboard.SetTargetProperty(doubleAni, new PropertyPath(TranslateTransform.YProperty));
            sb.Completed += new EventHandler((sender, e) =>
                {
                    if (!isShow)
                    {
                        shadowGd.Visibility = Visibility.Hidden;
                    }
                });
            authGd.BeginStoryboard(sb); ;
        }
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            GoBack();
        }

        private void GoBack()
        {
            Messenger.Default.Send<int>(0, MessageToken.FrameGoBack);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
