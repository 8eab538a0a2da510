/*
 * Aggregations the user follows. LoadList refreshes them through the service and returns a copy of
 * the user's MyConcernList. The constructor subscribes to the unfollow message so an unfollowed
 * aggregation leaves the list at once.
 */
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.Client.UIInteraction;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace EvriVio.Client.ViewModel.Aggregation
{
    /// <summary>
    /// 用户关注的合集列表
    /// </summary>
    public class ConcernAggregationViewModel : AggregationListViewModel
    {
        public ConcernAggregationViewModel()
        {
            // 取消关注的合集从列表中移除
            Messenger.Default.Register<string>(this, MessageToken.AggregationMyConcernDel, id =>
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // ToList takes a snapshot first, because removing from the
                    // ObservableCollection while enumerating it would throw.
                    AggreList.Where(a => a.AggregationId == id).ToList().ForEach(a => AggreList.Remove(a));
                    DataEmpty = AggreList.Count == 0;
                }));
            });
        }

        protected override List<FontAggregation> LoadList()
        {
            AggregationService.GetUserAggregationListData();
            // ToList gives the page its own list, separate from MyConcernList.
            return FontPlusUser.GetInstance().MyConcernList.ToList();
        }
    }
}
