/*
 * Talks to the server for image text recognition. SendOCRImageToService posts an uploaded image's
 * OSS path and returns a ticket and result URL, and GetOCRResultFromService fetches the outcome
 * for that ticket. GetOCRImageInfo reports the image's size, type, dimensions and upload outcome,
 * and all three use the token held by the FontPlusUser singleton.
 */
using EvriVio.FontLogic.Service;
using EvriVio.FontLogic.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using EvriVio.Client.Entity;

namespace EvriVio.Client.Service
{
    class OCRService
    {
        /// <summary>
        /// 识别结果URL及ticket
        /// </summary>
        public class OCRSendResult
        {
            /// <summary>
            /// 结果ticket
            /// </summary>
            public string ticket { get; set; } = "";
            /// <summary>
            /// 结果URL
            /// </summary>
            public string result_url { get; set; } = "";
            /// <summary>
            /// 剩余识别次数
            /// </summary>
            public int rate { get; set; }
            /// <summary>
            /// 配置信息过期时间，比如3600，时间戳请求时需要取当前时间戳搓，然后重新取配置信息
            /// </summary>
            public int expire { get; set; }
        }

        /// <summary>
        /// 发送OSS路径给服务器
        /// </summary>
        /// <returns></returns>
        public static OCRSendResult SendOCRImageToService(string ossPath)
        {
            var json = Proxy.SendOCRImageToService(ossPath, FontPlusUser.GetInstance().Token);
            // Fields missing from the reply keep their defaults, so ticket and result_url stay
            // empty strings and rate and expire stay 0.
            var ocr = JsonConvert.DeserializeObject<OCRSendResult>(json);
            return ocr;
        }

        /// <summary>
        /// 获取OCR识别结果
        /// </summary>
        /// <param name="ticket"></param>
        /// <returns></returns>
        public static JsonRoot GetOCRResultFromService(string ticket)
        {
            return Proxy.GetOCRResultFromService(FontPlusUser.GetInstance().Token, ticket);
        }

        /// <summary>
        /// 获取上传图片的详细信息
        /// </summary>
        /// <param name="size">图片大小（KB)</param>
        /// <param name="img_type">图片类型（文件后缀）</param>
        /// <param name="width">图片宽度（像素）</param>
        /// <param name="height">图片高度（像素）</param>
        /// <param name="is_success">上传是否成功</param>
        public static void GetOCRImageInfo(string size, string img_type, int width, int height, int is_success)
        {
            // The report runs on a background task that the caller does not wait for, and every
            // exception is discarded, so it can neither block nor fail the caller.
            Task.Factory.StartNew(delegate
            {
                try
                {
                    Proxy.GetOCRImageInfo(size, FontPlusUser.GetInstance().Token, img_type, width, height, is_success);
                }
                catch
                {
                }
            });
        }
    }
}
