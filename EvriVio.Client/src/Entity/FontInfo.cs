/*
 * Holds one font's details as plain settable properties, including a list of weight variants of
 * the same font. The constructor starts every list empty, so a freshly built instance can be
 * enumerated or appended to without null checks.
 */
using System.Collections.Generic;
using System.Windows.Threading;
using System.Windows;
using Newtonsoft.Json;

namespace EvriVio.Client.Entity
{
    public class FontInfo
    {        
        public int fontid { get; set; }//字体

        public string font_name { get; set; } //字体名称
        
        public string cover_img { get; set; }//封面
        public string content_img { get; set; }//效果预览

        public string made_time { get; set; }//制作时间

        public string describe { get; set; }//字库介绍
        public string designer { get; set; }//设计
        public string provider { get; set; }//提供
        public string video { get; set; }//视频下载
        public string apply_img { get; set; }//字体应用图片
        public List<string> apply_img_new { get; set; }//字体应用图片（多张）
        public string tags { get; set; }//标签
        public string type_info { get; set; }//字体类型
        public string language { get; set; } //字体语言
        public string punctuation { get; set; } //字体标点
        public List<string> intro_img { get; set; }//字体介绍的图片
        public List<WeightFont> font_list { get; set; }//字体列表(不同粗细的字体)
        public List<string> ft_apply { get; set; }//应用

        /// <summary>
        /// The string and int properties are left at their defaults (null and zero) until assigned;
        /// only the four lists are created here.
        /// </summary>
        public FontInfo()
        {
            intro_img = new List<string>();
            font_list = new List<WeightFont>();
            ft_apply = new List<string>();
            apply_img_new = new List<string>();
        }
    }
}
