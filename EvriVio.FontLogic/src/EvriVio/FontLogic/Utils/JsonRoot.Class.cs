/*
 * Response envelope for Newtonsoft.Json with a tag, an error code and a message; the payload is
 * read from the "founder_data" key into an untyped object.
 */
using Newtonsoft.Json;

namespace EvriVio.FontLogic.Utils
{
    /// <summary>
    /// 十核接口使用数据实体
    /// </summary>
    public class JsonRoot
    {
        public string tag { get; set; }
        public int errcode { get; set; }
        public string message { get; set; } 

        [JsonProperty(PropertyName = "founder_data")]
        public  object Data { get; set; }
    }
}
