/*
 * Holds the filter options read from JSON: tag categories, each with its tag items, plus a
 * separate tab list. Each ScreeningCategory turns its checked items into a text condition on the
 * tags column. Items with ClassKey "tab" are joined with and, and all other items with or. The
 * second overload also collects per-item recommendation ids into a SearchCriteria. Each
 * ScreeningKeyValuePair holds its own checked state and passes clicks out through OnChecking. When
 * an item ends up checked after a click, it reports the tag on a background task. Both
 * recommendation getters pick the regular or the vip field depending on whether the current user's
 * VipLevel is empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using EvriVio.FontLogic.Service;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EvriVio.BaseFramework.GlobalViewModelData;
using EvriVio.FontLogic.Entity;
using EvriVio.FontLogic.Utils;
using EvriVio.Client.Service;
using EvriVio.Client.Entity;

namespace EvriVio.Client.Entity
{
    /// <summary>
    /// 筛选条件实体类
    /// </summary>
    public class ScreeningCondition
    {
        /// <summary>
        /// 标签列表
        /// </summary>
        [JsonProperty(PropertyName = "tags")]
        public ObservableCollection<ScreeningCategory> CategoryList { get; set; } = new ObservableCollection<ScreeningCategory>();
        /// <summary>
        /// tab页
        /// </summary>
        [JsonProperty(PropertyName = "show_list")]
        public ObservableCollection<ScreeningKeyValuePair> TabList { get; set; } = new ObservableCollection<ScreeningKeyValuePair>();
    }

    #region 二级UI
    /// <summary>
    /// 筛选条件-标签类别
    /// </summary>
    public class ScreeningCategory : ViewModelBase
    {
        /// <summary>
        /// 标签类别
        /// </summary>
        [JsonProperty(PropertyName = "classname")]
        public string ClassName { get; set; } = "";
        /// <summary>
        /// 标签唯一键
        /// </summary>
        [JsonProperty(PropertyName = "classkey")]
        public string ClassKey { get; set; } = "";
        /// <summary>
        /// 标签内容
        /// </summary>
        [JsonProperty(PropertyName = "data")]
        public ObservableCollection<ScreeningKeyValuePair> Data { get; set; } = new ObservableCollection<ScreeningKeyValuePair>();
        /// <summary>
        /// 标签分行行数
        /// </summary>
        [JsonProperty(PropertyName = "line")]
        public int FoldLine { get; set; } = 1;
        /// <summary>
        /// 传递应用层 刷新事件
        /// </summary>
        public Action OnRefresh = null;
        /// <summary>
        /// Both commands raise OnRefresh after the bulk change, if a handler is set; calling
        /// ClearAll or CheckAll directly does not raise it.
        /// </summary>
        public ScreeningCategory()
        {
            AllClear = new RelayCommand(() => { ClearAll(); OnRefresh?.Invoke(); });
            AllCheck = new RelayCommand(() => { CheckAll(); OnRefresh?.Invoke(); });
        }
        /// <summary>
        /// 全部清除按钮事件
        /// </summary>
        public RelayCommand AllClear { get;}
        /// <summary>
        /// 全部清除
        /// </summary>
        public void ClearAll()
        {
            // A null or empty Data is skipped; each assignment goes through the IsChecked setter,
            // so every item raises its own change notification.
            if (this.Data != null && this.Data.Count > 0)
            {
                foreach (var item in this.Data)
                {
                    item.IsChecked = false;
                }
            }
        }
        /// <summary>
        /// 全部选中按钮事件
        /// </summary>
        public RelayCommand AllCheck { get;}
        /// <summary>
        /// 全部选中
        /// </summary>
        public void CheckAll()
        {
            if (this.Data != null && this.Data.Count > 0)
            {
                foreach (var item in this.Data)
                {
                    item.IsChecked = true;
                }
            }
        }
        /// <summary>
        /// 返回查询Sql 的条件集
        /// </summary>
        /// <returns></returns>
        public string CombinationSQL()
        {
            // Example with checked tag ids 12 and 7 and ClassKey not "tab": the builder holds "and
            // (( tags like '%,12,%' ) or ( tags like '%,7,%' ) or ", the trailing " or " is cut,
            // and ") " is appended. The result is "and (( tags like '%,12,%' ) or ( tags like
            // '%,7,%' )) ".
            List<ScreeningKeyValuePair> SelectedData = Data.Where(f => f.IsChecked).ToList();
            if (SelectedData.Count > 0)
            {
                string separatorText = " or ";
                if (this.ClassKey == "tab") separatorText = " and ";
                StringBuilder strSQL = new StringBuilder();
                strSQL.Append("and (");
                foreach (var item in SelectedData)
                {
                    // The pattern puts commas on both sides of the id, so it only matches whole
                    // comma-delimited ids; single quotes in the id are doubled before they go into
                    // the literal.
                    strSQL.Append("( tags like '%," + (item.tagid ?? "").Replace("'", "''") + ",%' )" + separatorText ?? "");
                }
                // The cut uses the length of the separator actually chosen: 4 characters for " or
                // " and 5 for " and ".
                strSQL.Remove(strSQL.Length - separatorText.Length, separatorText.Length);
                strSQL.Append(") ");
                return strSQL.ToString();
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// 返回查询Sql 的条件集
        /// </summary>
        public SearchCriteria CombinationSQL(SearchCriteria criteria)
        {
            // Works like the string overload but appends to criteria.Conditions and mutates and
            // returns the same criteria object; with no checked item it comes back unchanged.
            List<ScreeningKeyValuePair> SelectedData = Data.Where(f => f.IsChecked).ToList();
            if (SelectedData.Count > 0)
            {
                string separatorText = " or ";
                if (this.ClassKey == "tab") separatorText = " and ";
                StringBuilder strSQL = new StringBuilder();
                strSQL.Append("and (");
                foreach (var item in SelectedData)
                {
                    strSQL.Append("( tags like '%," + (item.tagid ?? "").Replace("'", "''") + ",%' )" + separatorText ?? "");
                    //获取记录id
                    string rids = item.GetRecommendIds();
                    if (!string.IsNullOrEmpty(rids))
                    {
                        // Ids and Field are added in pairs here, one "fontid" entry per non-empty
                        // id string.
                        criteria.Ids.Add(rids);
                        criteria.Field.Add("fontid");
                    }
                }
                 // TrimEnd strips any trailing run of spaces and the letters a, n, d, o, r. This
                 // removes " or " or " and " and stops at the ')' that ends every segment.
                 string strWhere = strSQL.ToString().TrimEnd(" andor".ToCharArray());
                criteria.Conditions+= strWhere + ") ";
                return criteria;
            }
            else
            {
                return criteria;
            }
        }
    }
    #endregion

    #region 三级UI
    /// <summary>
    /// 筛选条件-标签明细
    /// </summary>
    public class ScreeningKeyValuePair : ViewModelBase
    {
        /// <summary>
        /// 当前标签在父层级中的下标
        /// </summary>
        public int ParentClassIndex { get; set; } = -1;
        /// <summary>
        /// 当前在父级中的下标
        /// </summary>
        public int Index { get; set; } = -1;
        /// <summary>
        /// 标签选中状态
        /// </summary>
        private bool _isChecked = false;
        /// <summary>
        /// 选中事件，目标传参，当前状态
        /// </summary>
        public Action<string,bool> OnChecking = null;
        public ScreeningKeyValuePair()
        {
            // The command does not set IsChecked itself; OnChecking receives the tag id and the
            // inverse of the current state.
            Check = new RelayCommand(() =>
            {
                OnChecking?.Invoke(this.tagid,!IsChecked);

                // IsChecked is read after OnChecking returns, so the report runs only if the
                // handler left the item checked.
                if (IsChecked)
                {
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            JArray OBJ = new JArray();
                            // The tag id and name go through m, are parsed back into a JObject,
                            // and are sent as a one-element JSON array string.
                            JObject jo = JObject.Parse(JsonConvert.SerializeObject(new m<string, string>(this.tagid, this.tagname)));
                            OBJ.Add(jo);
                            FontService.FontStatisticsOfTime(0, "", OBJ.ToString(), 4);
                        }
                        catch (Exception ex)
                        {
                            // The exact type WebException is dropped silently; any other exception
                            // is printed. Nothing escapes the background task.
                            if (!ex.GetType().Equals(typeof(System.Net.WebException)))
                                Console.WriteLine(ex.ToString());
                        }
                    });
                }
            });
        }
        /// <summary>
        /// 选中按钮命令
        /// </summary>
        public RelayCommand Check { get; }
        /// <summary>
        /// 表示是否选中，提供给view 的数据虚拟对象，被点击时回调更新。
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // Notification is raised on every assignment, even when the value does not change.
                _isChecked = value;
                // 必须要调用，否则不会回调Bindee
                RaisePropertyChanged(()=>IsChecked);
            }
        }
        /// <summary>
        /// 唯一Id
        /// </summary>
        public string tagid { get; set; }
        /// <summary>
        /// 标签名
        /// </summary>
        public string tagname { get; set; }
        /// <summary>
        /// 环保会员记录id
        /// </summary>
        public string recommend { get; set; }
        /// <summary>
        /// 商业会员记录id
        /// </summary>
        public string vip_recommend { get; set; }
        /// <summary>
        /// 标签显示类型-商业会员
        /// </summary>
        public string is_hot { get; set; }
        /// <summary>
        /// 环保版会员荐字对应的字体id
        /// </summary>
        public string recommend_font { get; set; }
        /// <summary>
        /// 商业会员荐字对应的字体id
        /// </summary>
        public string recommend_font_vip { get; set; }
        /// <summary>
        /// 字加荐字
        /// </summary>
        [JsonProperty(PropertyName = "tips")]
        private string _tips = "";
        /// <summary>
        /// 字加荐字
        /// </summary>
        public string Tips => _tips;
 
        /// <summary>
        /// 1,2,3
        /// </summary>
        /// <returns></returns>
        public string GetRecommendIds()
        {
            // An empty VipLevel selects the regular field, otherwise the vip field. If the
            // selected field is empty, the result is "" with no fallback to the other field.
            if (string.IsNullOrEmpty(FontPlusUser.GetInstance().VipLevel))
            {
                if (!string.IsNullOrEmpty(this.recommend))
                {
                    return this.recommend;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(vip_recommend))
                {
                    return vip_recommend;
                }
            }
            return "";
        }
        /// <summary>
        /// 返回字体id列表
        /// </summary>
        /// <returns></returns>
        public List<string> GetRecommendFontId()
        {
            if (string.IsNullOrEmpty(FontPlusUser.GetInstance().VipLevel))
            {
                if (!string.IsNullOrEmpty(this.recommend_font))
                {
                    // For example, "101,205" becomes ["101","205"]; empty entries such as those in
                    // "101,," are kept as empty strings.
                    return this.recommend_font.Split(',').ToList();
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(recommend_font_vip))
                {
                    return recommend_font_vip.Split(',').ToList();
                }
            }
            // Returns a new empty list rather than null, so callers can iterate it directly.
            return new List<string>();
        }
    }
    #endregion
}
