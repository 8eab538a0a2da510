/*
 * Shows a small message window that raises the window mask while it is open and lowers it when it
 * closes. Window_Loaded sends true on ShowWindowMask. Each button sends false and then closes the
 * window, and the Closed handler sends false again. The second button first runs the GoCloud
 * callback, if a caller assigned one before showing the window.
 */
using EvriVio.Client.UIInteraction;
using EvriVio.Client.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace EvriVio.Client.View
{
    public partial class FongAggregationMessageWindow : Window
    {

        /// <summary>
        /// Optional: when it is null, the second button only closes the window.
        /// </summary>
        public Action GoCloud = null;
        public FongAggregationMessageWindow()
        {
            InitializeComponent();
            this.Closed += (s, e) => GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<bool>(false, MessageToken.ShowWindowMask);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<bool>(false, MessageToken.ShowWindowMask);
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Both buttons send false before closing, which pairs with this true; so does any
            // other close.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<bool>(true, MessageToken.ShowWindowMask);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<bool>(false, MessageToken.ShowWindowMask);
            if (GoCloud != null)
            {
                GoCloud();
            }
            
            this.Close();
        }
    }
}
