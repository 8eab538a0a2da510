/*
 * Sets up this update view and binds it to a DataUpdateViewModel built with its MyNotifier and the
 * label 万用.
 */
using EvriVio.Client.ViewModel;
using MessageBox;
using System.Windows.Controls;

namespace EvriVio.Client.View
{
    /// <summary>
    /// DataUpdateUniversal.xaml 的交互逻辑
    /// </summary>
    public partial class DataUpdateUniversal : UserControl
    {
        public DataUpdateUniversal()
        {
            InitializeComponent();
            this.DataContext = new DataUpdateViewModel(MyNotifier, "万用");
        }
    }
}
