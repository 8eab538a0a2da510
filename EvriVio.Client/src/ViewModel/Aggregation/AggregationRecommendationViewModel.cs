/*
 * Recommended aggregations with paging. LoadList resets the page counter to 1 and stores the first
 * page on the user singleton. LoadMore asks for the page after _page.
 */
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace EvriVio.Client.ViewModel.Aggregation
{
    /// <summary>
    /// 推荐合集列表，滚到末尾时取下一页
    /// </summary>
    public class AggregationRecommendationViewModel : AggregationListViewModel
    {
        /// <summary>
        /// The last page received; 1 means only the first page is loaded.
        /// </summary>
        private int _page = 1;

        protected override List<FontAggregation> LoadList()
        {
            _page = 1;
            FontPlusUser.GetInstance().RecommendAggregationList = JsonConvert.DeserializeObject<List<FontAggregation>>(AggregationService.GetAggregationRecommendation());
            return FontPlusUser.GetInstance().RecommendAggregationList;
        }

        protected override List<FontAggregation> LoadMore()
        {
            var json = JObject.Parse(AggregationService.GetMoreAggregationRecommendation(_page + 1));
            // A reply without "collection" gives an empty list, which the base class treats as the
            // end of the list.
            var list = json["collection"] == null ? new List<FontAggregation>() : json["collection"].ToObject<List<FontAggregation>>();
            // The counter moves only on a non-empty page. Example: _page 1 requests page 2; if
            // rows come back, _page becomes 2.
            if (list.Count > 0) _page++;
            return list;
        }
    }
}
