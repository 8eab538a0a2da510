/*
 * Brand entry that Newtonsoft.Json fills from the id, name and image fields. CoverImage and
 * IsChecked are left out of JSON and raise change notifications, so bound views update when a
 * cover image is set or a brand is ticked.
 */
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using System.Windows.Media.Imaging;

namespace EvriVio.Client.Entity
{
    /// <summary>
    /// 授权品牌，下单时选择
    /// </summary>
    public class AuthorzationBrand : ViewModelBase
    {
        [JsonProperty(PropertyName = "id")]
        public int BrandID { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string BrandName { get; set; } = "";

        [JsonProperty(PropertyName = "image")]
        public string BrandImageUrl { get; set; } = "";

        private BitmapImage _coverImage;
        [JsonIgnore]
        public BitmapImage CoverImage
        {
            get { return _coverImage; }
            set
            {
                _coverImage = value;
                this.RaisePropertyChanged(() => CoverImage);
            }
        }

        /// <summary>
        /// The notification is raised on every set, even when the value has not changed.
        /// </summary>
        private bool _isChecked = false;
        [JsonIgnore]
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                this.RaisePropertyChanged(() => IsChecked);
            }
        }
    }
}
