/*
 * Shows a message window that dims the rest of the UI while it is open, by sending true on the
 * ShowWindowMask token when it loads and false when it closes. The second button runs the GoCloud
 * callback, if one is set, before closing; the first button just closes the window.
 */
using EvriVio.Client.UIInteraction;
using System;
using System.Windows;
using System.Windows.Controls;

namespace EvriVio.Client.View
{
    /// <summary>
    /// FongAggregationMessageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FongAggregationMessageWindow : Window
    {
        /// <summary>
        /// Optional callback set by whoever creates the window; if it is left null, the second
        /// button only closes the window.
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
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<bool>(true, MessageToken.ShowWindowMask);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<bool>(false, MessageToken.ShowWindowMask);

            if(GoCloud!=null)
            {
                GoCloud();
            }
            this.Close();
        }
    }
}
