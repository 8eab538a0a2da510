using EvriVio.FontLogic.Entity;
using GalaSoft.MvvmLight;
using Newtonsoft.Json;

namespace EvriVio.Client.Entity
{
    /// <summary>
    /// 字样提供方式—— 图片
    /// </summary>
    public class FontImage
    {
        /// <summary>
        /// 字体ID
        /// </summary>
        [JsonProperty(PropertyName = "fontid")]
        public int FontId { get; set; }
        /// <summary>
        /// 日间模式下图片文件名
        /// </summary>
        [JsonProperty(PropertyName = "image")]
        public string Image { get; set; }
        /// <summary>
        /// 夜间模式下图片文件名
        /// </summary>
        [JsonProperty(PropertyName = "night_image")]
        public string NightImage { get; set; }
    }
}
