/*
 * One tag category of the screening filter, holding its option list and the rules for how options
 * combine. The AllClear and AllCheck commands set IsChecked on every option and then invoke
 * OnRefresh if a caller attached one. CombinationSQL turns the checked options into a
 * parenthesised condition appended to criteria.Conditions. That group is joined to the preceding
 * text by ClassConnector and its options are joined by DataConnector, both passed through
 * NormalizeConnector. Ordinary tags also add recommended id lists to criteria.Ids.
 */
using EvriVio.FontLogic.Service;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace EvriVio.Client.Entity
{
    public class ScreeningCategory : ViewModelBase
    {
        /// <summary>
        /// 分类
        /// </summary>
        [JsonProperty(PropertyName = "classname")]
        public string ClassName { get; set; } = "";
        [JsonProperty(PropertyName = "classkey")]
        public string ClassKey { get; set; } = "";
        //字体使用类型
        public int use_type { get; set; } = -1;
        //vip类型，仅限自定义标签有此属性
        public int vip_type { get; set; } = -1;

        /// <summary>
        /// 分类型下的子元素
        /// </summary>
        [JsonProperty(PropertyName = "data")]
        public ObservableCollection<ScreeningKeyValuePair> Data { get; set; } = new ObservableCollection<ScreeningKeyValuePair>();
        //默认显示行数
        [JsonProperty(PropertyName = "line")]
        public int FoldLine { get; set; } = 1;
        [JsonProperty(PropertyName = "class_connector")]
        public string ClassConnector { get; set; } = "and";
        [JsonProperty(PropertyName = "data_connector")]
        public string DataConnector { get; set; } = "or";

        public Action OnRefresh = null;
        public ScreeningCategory()
        {
            // The commands are created once here. OnRefresh is read each time a command runs, so
            // it can be assigned after construction, and it runs even when Data is empty.
            AllClear = new RelayCommand(() =>
            {
                ClearAll();
                OnRefresh?.Invoke();
            });
            AllCheck = new RelayCommand(() =>
            {
                CheckAll();
                OnRefresh?.Invoke();
            });
        }

        //清空按钮
        public RelayCommand AllClear { get; }
        public void ClearAll()
        {
            if (Data != null && Data.Count > 0)
            {
                foreach (var d in Data)
                {
                    d.IsChecked = false;
                }
            }
        }

        //全部按钮
        public RelayCommand AllCheck { get; }
        public void CheckAll()
        {
            if (Data != null && Data.Count > 0)
            {
                foreach (var d in Data)
                {
                    d.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// 拼接标签分类下所有选中的子元素的sql查询条件, 拼接在基础条件后
        /// </summary>
        /// <param name="criteria">请求初始参数</param>
        /// <returns>拼接条件之后的sql</returns>
        public SearchCriteria CombinationSQL(SearchCriteria criteria)
        {
            // Only checked options count; with none checked, the criteria are returned unchanged.
            var checkedDatas = Data.Where(f => f.IsChecked).ToList();
            if (checkedDatas.Count > 0)
            {
                //拼接SQL

                StringBuilder sb = new StringBuilder();

                //一级关系上自带前导and, 后续查询条件的拼接不会有其他and了, 除非多个分类级联
                //将SQL变为 xxx and ( tags like '%,0,%' or id = 3) 的格式
                var classConnector = NormalizeConnector(ClassConnector, "and");
                var dataConnector = NormalizeConnector(DataConnector, "or");
                // Opens the group with "and (" or "or (" depending on ClassConnector. The closing
                // parenthesis is added when the fragment is appended to Conditions.
                sb.Append(classConnector + " (");
                // "selftag" is compared exactly, so case matters. Such options filter by explicit
                // font ids rather than by tags, and their recommend values are not consulted.
                if (ClassKey == "selftag")
                {
                    var selftagSQL = "";
                    foreach (var d in checkedDatas)
                    {
                        if (string.IsNullOrEmpty(d.ids))
                            continue;
                        // Example: ids "12,34" with connector "or" gives "( fontid in ( '12', '34'
                        // )) or ". Single quotes are doubled first so each id stays inside its SQL
                        // string literal. Options with empty ids are skipped, and if all are
                        // skipped, " 1 = 2 " makes the group match nothing.
                        selftagSQL += @"( fontid in ( '" + d.ids.Replace("'", "''").Replace(",", @"', '") + @"' )) " + dataConnector + " ";
                    }
                    if (!string.IsNullOrEmpty(selftagSQL))
                        sb.Append(selftagSQL);
                    else
                        sb.Append(" 1 = 2 ");
                }
                else
                {
                    foreach (var d in checkedDatas)
                    {
                        // Each clause matches tagid wrapped in commas, such as '%,5,%', and is
                        // followed directly by the connector with no space. A null tagid becomes
                        // an empty string.
                        sb.Append(@"( tags like '%," + (d.tagid ?? "").Replace("'", "''") + @",%' )" + dataConnector);
                        //仅当推荐字库有值时进行筛选
                        string sqlRecommend = d.GetRecommendIds();
                        if (!string.IsNullOrEmpty(sqlRecommend))
                        {
                            // Ids and Field each gain one entry per option that has recommended
                            // ids, which keeps the two lists in step by position.
                            criteria.Ids.Add(sqlRecommend);
                            criteria.Field.Add("fontid");
                        }
                    }
                }
                //0.0001版jsonString的自带and会导致下一行的拼接出现 andand, 故toString时去掉末尾多余的and
                var sqlTemp = sb.ToString().TrimEnd(" andor".ToCharArray());

                // TrimEnd treats " andor" as a set of characters and stops at the ")" that ends
                // every clause, so only the dangling connector goes. Example: tags 5 and 9 with
                // the defaults build "and (( tags like '%,5,%' )or( tags like '%,9,%' )or". The
                // final "or" is trimmed, and Conditions gains the rest plus ") ".
                criteria.Conditions = criteria.Conditions + sqlTemp + ") ";
                return criteria;
            }
            else
            {
                return criteria;
            }
        }

        private static string NormalizeConnector(string value, string fallback)
        {
            // Trims and compares without regard to case, so " OR " becomes "or", while null, empty
            // or any other word gives the fallback.
            var v = (value ?? "").Trim();
            if (v.Equals("and", StringComparison.OrdinalIgnoreCase) || v.Equals("or", StringComparison.OrdinalIgnoreCase))
                return v.ToLowerInvariant();
            return fallback;
        }
    }
}
