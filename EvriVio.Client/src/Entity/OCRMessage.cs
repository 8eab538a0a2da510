/*
 * Groups one image's path, its recognition status code and the per-region OCRFont results.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EvriVio.Client.Entity
{
    public class OCRMessage
    {
        //图片绝对路径
        public string ImagePath { get; set; }
        //识别状态
        public int OCRStatus { get; set; }
        //识别结果集
        public List<OCRFont> FontList { get; set; } = new List<OCRFont>();
    }
}
