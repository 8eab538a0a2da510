/*
 * One option inside a screening category. IsChecked raises change notification and is what
 * ScreeningCategory reads when building conditions. The Check command passes tagid and the current
 * IsChecked to OnChecking, then, for a checked option with a tagid, reports the choice on a
 * background task. GetRecommendIds supplies the id list that CombinationSQL adds to the criteria.
 * TagVisbilityJust decides, from the page mode and the user's VIP type, whether the option is
 * shown.
 */
using EvriVio.Client.Service;
using EvriVio.FontLogic.Info;
using EvriVio.FontLogic.Service;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Windows;

namespace EvriVio.Client.Entity
{
    public class ScreeningKeyValuePair : ViewModelBase
    {
        private bool _isChecked = false;

        public Action<string, bool> OnChecking = null;

        // 20170105 筛选条件增加了recommend和is_hot字段
        //字体id集	
        public string ids { get; set; } = "";//字库id，非标签对应字库id

        //字体使用类型
        public int use_type { get; set; } = -1;
        //vip类型，仅限自定义标签有此属性
        public int vip_type { get; set; } = -1;
        //VIP类型集合
        public List<string> support_vip_type { get; set; } = new List<string>();


        /// <summary>
        /// The JSON key cut_length gives the position in recommend where GetRecommendIds inserts
        /// the user's own fragment.
        /// </summary>
        [JsonProperty(PropertyName = "cut_length")]
        public int webActiveStartIndex { get; set; } = 0;
        [JsonProperty(PropertyName = "tips")]
        public string Tips { get; set; } = "";
        /// <summary>
        /// 标签序号，与后台系统中数据库存储序号一致。
        /// </summary>
        public int ParentClassIndex { get; set; } = -1;
        public int Index { get; set; } = -1;

        public ScreeningKeyValuePair()
        {
            Check = new RelayCommand(() =>
            {
                // The command reads IsChecked as it stands when it runs and never changes it.
                OnChecking?.Invoke(tagid, this.IsChecked);
                if (this.IsChecked && !string.IsNullOrEmpty(this.tagid))
                {
                    // The report runs on a pool thread, so the command returns before the
                    // statistics call finishes.
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            JArray jArray = new JArray();
                            // Builds a one-element array such as [{"key":"5","value":"Serif"}]
                            // from tagid and tagname, and sends it as text.
                            JObject jo = JObject.Parse(JsonConvert.SerializeObject(new { key = this.tagid, value = this.tagname }));
                            jArray.Add(jo);
                            EvriVio.Client.Service.FontService.FontStatisticsOfTime(0, "", jArray.ToString(), 4);
                        }
                        catch (Exception ex)
                        {
                            // The type check is exact, so only a plain WebException stays silent.
                            // Every other exception, including subclasses of WebException, is
                            // written to the console.
                            if (!ex.GetType().Equals(typeof(WebException)))
                                System.Console.WriteLine(ex.ToString());
                        }
                    });
                }
            });
        }

        //选中
        public RelayCommand Check { get; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                RaisePropertyChanged(() => IsChecked);
            }
        }

        public string tagid { get; set; }
        public string tagname { get; set; }
        public string recommend { get; set; }
        public string is_hot { get; set; }

        public string Fonttagid { get; set; }
        public string recommend_font { get; set; }

        public string GetRecommendIds()
        {
            if (recommend == null)
                return "";
            else
            {
                var sqlRecommend = recommend;
                // Insertion happens only when the user's Token is non-empty and
                // IsShowWebActiveFont equals "1"; otherwise recommend is returned as it is.
                if (!string.IsNullOrEmpty(FontPlusUser.GetInstance().Token) && EvriVio.FontLogic.Info.Config.GetInstance().IsShowWebActiveFont == "1")
                {
                    // && binds tighter than ||, so insertion happens at index 0 or directly after
                    // a comma. Example: recommend "12,34,56" with cut_length 3 (character 2 is
                    // ',') becomes "12," plus the fragment plus "34,56". With cut_length 4 it is
                    // left unchanged.
                    if (webActiveStartIndex > 0 && sqlRecommend[webActiveStartIndex - 1] == ',' || webActiveStartIndex == 0)
                        sqlRecommend = sqlRecommend.Insert(webActiveStartIndex, FontPlusUser.GetInstance().SelfWebActivateFontSQL);
                }
                return sqlRecommend;
            }
        }
        //页面当前模式对该标签处理方式
        public bool TagVisbilityJust(ScreeningPageMode pageMode)
        {

            switch (pageMode)
            {
                case ScreeningPageMode.Enterprise:
                    {
                        // In Enterprise mode, vip_type 0 or use_type 2 hides the option outright;
                        // other modes skip these checks.
                        if (vip_type == 0)
                            return false;
                        if (use_type == 2)
                            return false;
                        break;
                    }
                default:
                    break;
            }


            //其他情况包括基础vip数据及默认数据的显示判断
            if (support_vip_type == null || support_vip_type.Count == 0)
                return true;
            // Example: support_vip_type ["1","2"] shows the option for VipType "2" and hides it
            // for "3". A null or empty list shows it to every user.
            if (support_vip_type.Contains(FontPlusUser.GetInstance().VipType))
                return true;
            return false;
        }
    }
}
