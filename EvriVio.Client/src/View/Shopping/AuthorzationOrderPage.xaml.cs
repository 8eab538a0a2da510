/*
 * Hosts an order view model and turns its OnShowPop event into a slide animation of the authGd
 * panel, with shadowGd as a backdrop. True slides the panel in from below by its own height. False
 * slides it back out and hides the backdrop once the storyboard completes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EvriVio.Client.Entity;
using System.Windows.Media.Animation;
using EvriVio.Client.ViewModel.Shopping;

namespace EvriVio.Client.View.Shopping
{
    /// <summary>
    /// AuthorzationOrderPage.xaml 的交互逻辑
    /// </summary>
    public partial class AuthorzationOrderPage : Page
    {
        AuthorzationOrderViewModel vm;
        public AuthorzationOrderPage()
        {
            InitializeComponent();
            vm = new AuthorzationOrderViewModel();
            this.DataContext = vm;

            vm.OnShowPop += (isShow) =>
            {
                ShowAuthorzationCatePop(isShow);
            };
        }

        private void ShowAuthorzationCatePop(bool isShow)
        {
            // The backdrop is made visible even when hiding, so it stays up during the slide-out
            // and is collapsed only in Completed.
            shadowGd.Visibility = Visibility.Visible;
            TranslateTransform trans = new TranslateTransform();
            this.authGd.RenderTransform = trans;
            DoubleAnimation anim = new DoubleAnimation();
            if (isShow)
            {
                // For example, with an ActualHeight of 300 the panel's Y offset animates from 300
                // to 0 over 0.3 seconds, which ends at its laid-out position.
                anim.From = authGd.ActualHeight;
                anim.To = 0;
            }
            else
            {
                anim.From = 0;
                anim.To = authGd.ActualHeight;
            }
            anim.Duration = new Duration(TimeSpan.FromSeconds(0.3));
            // A new name scope on every call lets "translate" be registered again, because
            // registering the same name twice in one scope throws.
            NameScope.SetNameScope(this, new NameScope());
            this.RegisterName("translate", trans);
            Storyboard storyboard = new Storyboard();
            storyboard.AutoReverse = false;
            storyboard.Children.Add(anim);
            Storyboard.SetTargetName(anim, "translate");
            Storyboard.SetTargetProperty(anim, new PropertyPath(TranslateTransform.YProperty));
            storyboard.Completed += (sender, e) =>
            {
                if (!isShow)
                {
                    shadowGd.Visibility = Visibility.Collapsed;
                }
            };
            authGd.BeginStoryboard(storyboard);
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            GoBack();
        }

        private void GoBack()
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<int>(0, UIInteraction.MessageToken.FrameGoBack);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
           
        }
   
    }
}
