/*
 * Sets up this update view and binds it to a DataUpdateViewModel built with its MyNotifier and the
 * label 天映.
 */
using EvriVio.Client.ViewModel;
using MessageBox;
using System.Windows.Controls;

namespace EvriVio.Client.View
{
    /// <summary>
    /// DataUpdateTianYing.xaml 的交互逻辑
    /// </summary>
    public partial class DataUpdateTianYing : UserControl
    {
        public DataUpdateTianYing()
        {
            InitializeComponent();
            this.DataContext = new DataUpdateViewModel(MyNotifier, "天映");
        }
    }
}
