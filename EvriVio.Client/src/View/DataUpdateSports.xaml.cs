/*
 * Sets up this update view and binds it to a DataUpdateViewModel built with its MyNotifier and the
 * label 体育.
 */
using EvriVio.Client.ViewModel;
using MessageBox;
using System.Windows.Controls;

namespace EvriVio.Client.View
{
    /// <summary>
    /// DataUpdateSports.xaml 的交互逻辑
    /// </summary>
    public partial class DataUpdateSports : UserControl
    {
        public DataUpdateSports()
        {
            InitializeComponent();
            this.DataContext = new DataUpdateViewModel(MyNotifier, "体育");
        }
    }
}
