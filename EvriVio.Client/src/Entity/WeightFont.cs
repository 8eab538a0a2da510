/*
 * One weight variant of a font: its name, an image string, and a BitmapImage that is set
 * separately from that string.
 */
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows;
using GalaSoft.MvvmLight;
namespace EvriVio.Client.Entity
{
    public class WeightFont
    {
        public string name { get; set; }


        public string image { get; set; }

        public BitmapImage ImageUrl { get; set; }
    }
}
