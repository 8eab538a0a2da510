/*
 * Holds one recognized region of an image-recognition result. Json.NET fills in the recognized
 * text, the candidate fonts, the recommended font ids and the crop rectangle, and the class
 * exposes them to bindings as an MVVM Light view model. After deserialization, GetRecognizedData
 * picks ResultFont from the first candidate, and GetRecommendFontData turns the id list into font
 * entries with preview images from FontService. The Check command marks the region as viewed and
 * forwards to the OnCheck callback.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Data;
using EvriVio.FontLogic.Service;
using System.Windows;
using EvriVio.Client.Service;
using EvriVio.FontLogic.Utils;
using Newtonsoft.Json.Linq;
using GalaSoft.MvvmLight.Command;

namespace EvriVio.Client.Entity
{
    //图片识别单字
    public class OCRFont : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// The attribute sits on the private field, so Json.NET writes the field directly and no
        /// change notification is raised during deserialization.
        /// </summary>
        [JsonProperty(PropertyName = "chinesestr")]
        private string _recognizedString = "";
        [JsonProperty(PropertyName = "fonts")]
        public List<LanvaVex> RecognizedFontList { get; set; } = new List<LanvaVex>();
        private LanvaVex _resultFont = null;
        private bool _isChecked = false;
        [JsonProperty(PropertyName = "recommend_data")]
        public List<int> RecommendIDList { get; set; } = new List<int>();
        /// <summary>
        /// Filled by GetRecommendFontData. Once it holds any entry, later calls return without
        /// reloading.
        /// </summary>
        public List<LanvaVex> RecommendFontList { get; set; } = new List<LanvaVex>();
        /// <summary>
        /// Optional callback run by FontChecked after IsChecked is set. When it is null, no one is
        /// notified.
        /// </summary>
        public Action OnCheck = null;

        public OCRFont()
        {
            Check = new RelayCommand(FontChecked, false);
        }

        //识别信息结果
        public string RecognizedString
        {
            get { return _recognizedString; }
            set
            {
                _recognizedString = value;
                RaisePropertyChanged(() => RecognizedString);
            }
        }
        //当前选中显示结果字体
        public LanvaVex ResultFont
        {
            get
            { return _resultFont; }
            set
            {
                _resultFont = value;
                RaisePropertyChanged(() => ResultFont);
            }
        }
        //剪切矩形区域
        [JsonProperty(PropertyName = "left")]
        public int Left { get; set; }
        [JsonProperty(PropertyName = "top")]
        public int Top { get; set; }
        [JsonProperty(PropertyName = "right")]
        public int Right { get; set; }
        [JsonProperty(PropertyName = "bottom")]
        public int Bottom { get; set; }
        //检视是否点击过
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                RaisePropertyChanged(() => IsChecked);
            }
        }

        public RelayCommand Check { get; }

        //检视该字体
        public void FontChecked()
        {
            // IsChecked is set first so the callback already sees the region marked as viewed.
            IsChecked = true;
            if (OnCheck != null)
                OnCheck();
        }

        //获取推荐字体数据
        public void GetRecommendFontData()
        {
            if (RecommendFontList.Count > 0)
                return;
            try
            {
                // Only ids that have a row in the local database become entries; unknown ids are
                // dropped without notice.
                DataTable tb = LocalDB.GetFontDataByIds(RecommendIDList, "fontid");
                if (tb.Rows.Count > 0)
                {
                    string ids = "";
                    // Example: RecommendIDList [3, 8] builds "3,8," and Trim(',') turns it into
                    // "3,8" for the image request.
                    RecommendIDList.ForEach(id =>
                    {
                        ids += id + ",";
                    });
                    string text = RecognizedString.Length > 12 ? RecognizedString.Substring(0, 12) : RecognizedString;
                    // One request fetches images for all recommended ids; each is matched to its
                    // row by FontId below.
                    string json = FontService.GetFontImage(RecognizedString, ids.Trim(',')); //获取识别结果图片

                    List<FontImage> fontImgList = JsonConvert.DeserializeObject<List<FontImage>>(json);
                    DataView dv = tb.DefaultView;
                    for(int i = 0; i < dv.Count; i++)
                    {
                        LanvaVex font = LanvaVex.Converter(dv[i].Row, true);
                        font.FontImageOCR = fontImgList.Find(f => f.FontId == font.FontId).Image;
                        RecommendFontList.Add(font);
                    }
                }
            }
            catch(Exception ex)
            {
                // Failures are only logged. Fonts added before a failure stay in the list, so the
                // next call returns early.
                LoggerHelper.WriteError(ex.ToString(), "加载推荐字体错误", "图片识别", ErrorLevel.Normal, FontPlusUser.GetInstance().Token, "");
            }
        }

        //获取符合结果级别字体数据
        public void GetRecognizedData()
        {
            try
            {
                // Only ids strictly between 0 and 200000 are looked up locally, e.g. 150000 is,
                // while 0 or 200000 go straight to the fallback below.
                if (RecognizedFontList[0].FontId > 0 && RecognizedFontList[0].FontId < 200000)
                {
                    // A local hit replaces the deserialized candidate with a full entry built from
                    // the database row.
                    DataTable tb = LocalDB.GetFontDataById(RecognizedFontList[0].FontId);
                    if (tb.Rows.Count > 0)
                    {
                        string text = RecognizedString.Length > 12 ? RecognizedString.Substring(0, 12) : RecognizedString;
                        string json = FontService.GetFontImage(RecognizedString, RecognizedFontList[0].FontId.ToString()); //获取识别结果图片
                        List<FontImage> fontImgList = JsonConvert.DeserializeObject<List<FontImage>>(json);
                        ResultFont = LanvaVex.Converter(tb.Rows[0], true);
                        ResultFont.CurrentFontType = FontType.RecognizedFont;
                        // With no image in the response, the entry simply has no preview image.
                        if (fontImgList.Count > 0)
                            ResultFont.FontImageOCR = fontImgList[0].Image;
                        ResultFont.SizeProportion = FontPlusUser.GetInstance().BaseFontSizeValue;
                        ResultFont.IsVipPaidFont = ViewModel.EnterpriseFontViewModel.VipFontExists(ResultFont.FontId);
                        return;
                    }

                }

                // Fallback: the deserialized candidate itself becomes the result, shown under its
                // FontName with the recognized text as sample.
                ResultFont = RecognizedFontList[0];
                ResultFont.FontDisplayName = ResultFont.FontName;
                ResultFont.CurrentFontType = FontType.RecognizedOtherFont;
                ResultFont.FontDisplayText = RecognizedString;
                ResultFont.SizeProportion = FontPlusUser.GetInstance().BaseFontSizeValue;
            }
            catch (Exception ex)
            {
                // An empty RecognizedFontList makes the index above throw, so the error is logged
                // and ResultFont keeps its previous value.
                LoggerHelper.WriteError(ex.ToString(), "加载结果字体错误", "图片识别", ErrorLevel.Normal, FontPlusUser.GetInstance().Token, "");
            }
        }
    }
}
