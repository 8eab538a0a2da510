/*
 * JSON shape for a font's pictures: Newtonsoft maps fontid, image and night_image onto FontId,
 * Image and NightImage, and the class holds no logic.
 */
using Newtonsoft.Json;

namespace EvriVio.Client.Entity
{
    public class FontImage
    {
        /// <summary>
        /// 字库id
        /// </summary>
        [JsonProperty(PropertyName = "fontid")]
        public int FontId { get; set; }
        /// <summary>
        /// 图片链接。
        /// </summary>
        [JsonProperty(PropertyName = "image")]
        public string Image { get; set; }
        [JsonProperty(PropertyName = "night_image")]
        public string NightImage { get; set; }
    }
}
