/*
 * Lists the user's published aggregations: it calls the service, then returns a copy of the user's
 * MyReleaseList; LoadMore is not overridden, so there is no paging.
 */
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using System.Collections.Generic;
using System.Linq;

namespace EvriVio.Client.ViewModel.Aggregation
{
    /// <summary>
    /// 用户发布的合集列表
    /// </summary>
    public class UserReleaseListViewModel : AggregationListViewModel
    {
        protected override List<FontAggregation> LoadList()
        {
            AggregationService.GetMyReleaseAggregationData();
            return FontPlusUser.GetInstance().MyReleaseList.ToList();
        }
    }
}
