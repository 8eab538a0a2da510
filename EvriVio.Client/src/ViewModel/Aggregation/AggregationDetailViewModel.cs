/*
 * Shows the fonts of one aggregation together with its follow state and the praise counts of its
 * fonts. The constructor starts LoadFonts on a background task. LoadFonts fetches the font JSON,
 * replaces FontList on the dispatcher, then calls this class's DisplayAreaChanging. That method
 * extends the base refresh by fetching praise counts for visible fonts that have none, in a second
 * background task, and writes the counts back on the dispatcher. The follow state is read from the
 * user singleton's MyConcernList. ConcernChange either asks the user to log in, hands unfollowing
 * to the aggregation's ConcernDel command, or follows directly.
 */
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.FontLogic.Utils;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace EvriVio.Client.ViewModel.Aggregation
{
    /// <summary>
    /// 合集详情：一个合集的字体，及合集的关注状态和字体的点赞数
    /// </summary>
    public class AggregationDetailViewModel : FontListViewModel
    {
        /// <summary>
        /// Backing field for IsConcerned; it is set by GetConcernState and by a successful follow
        /// in ConcernChange.
        /// </summary>
        private bool _isConcerned = false;

        public AggregationDetailViewModel(FontAggregation aggregation)
        {
            Aggregation = aggregation;
            // Back does nothing unless a handler is attached to OnBack.
            Back = new RelayCommand(() => OnBack?.Invoke());
            Concern = new RelayCommand(ConcernChange);
            // The constructor returns before any fonts arrive, so FontList starts empty and is
            // filled later on the dispatcher.
            System.Threading.Tasks.Task.Factory.StartNew(LoadFonts);
        }

        #region 属性
        public FontAggregation Aggregation { get; }
        public event Action OnBack = null;
        public RelayCommand Back { get; }
        /// <summary>
        /// 关注、取消关注
        /// </summary>
        public RelayCommand Concern { get; }
        /// <summary>
        /// 已关注该合集
        /// </summary>
        public bool IsConcerned
        {
            get { return _isConcerned; }
            set
            {
                _isConcerned = value;
                RaisePropertyChanged(() => IsConcerned);
            }
        }
        #endregion

        void LoadFonts()
        {
            try
            {
                string strFonts = AggregationService.GetFontsOfAggregation(Aggregation.AggregationId);
                List<LanvaVex> lstFonts = JsonConvert.DeserializeObject<List<LanvaVex>>(strFonts);
                // FontList is changed on the dispatcher because LoadFonts runs on a pool thread.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    FontList.Clear();
                    Add(lstFonts);
                    // Inside this class the call binds to the hiding DisplayAreaChanging below, so
                    // the first page of fonts also gets its praise counts.
                    DisplayAreaChanging();
                }));
            }
            catch (Exception ex)
            {
                // Network failures are dropped silently; any other error is logged with the
                // aggregation id put in front of the message.
                if (!ex.GetType().Equals(typeof(System.Net.WebException)))
                    LoggerHelper.WriteError(Aggregation.AggregationId + ex.ToString(), "合集字体显示错误", "字体合集");
            }
        }

        /// <summary>
        /// 关注状态取自用户关注的合集列表
        /// </summary>
        public void GetConcernState()
        {
            // Matches by AggregationId, so a different object for the same aggregation in
            // MyConcernList still counts as followed.
            IsConcerned = FontPlusUser.GetInstance().MyConcernList.Any(a => a.AggregationId == Aggregation.AggregationId);
        }

        void ConcernChange()
        {
            // 点击已翻转勾选框：先按实际关注状态复位，未登录、取消确认或失败时勾选框不失真
            RaisePropertyChanged(() => IsConcerned);
            // When no token is present, only the login window is opened; the follow state stays as
            // re-announced above and no follow is made.
            if (string.IsNullOrEmpty(FontPlusUser.GetInstance().Token))
            {
                MainViewModel.UserLogin();
                return;
            }
            if (IsConcerned)
            {
                // 取消关注要确认，确认后发出 AggregationMyConcernDel，页面据此刷新关注状态
                var concerned = FontPlusUser.GetInstance().MyConcernList.FirstOrDefault(a => a.AggregationId == Aggregation.AggregationId) ?? Aggregation;
                concerned.ConcernDel.Execute(null);
                return;
            }
            try
            {
                // The server call comes first; the list, the follower count and IsConcerned change
                // only if it does not throw.
                AggregationService.AggregationConcern(FontPlusUser.GetInstance().Token, Aggregation.AggregationId, "1");
                FontPlusUser.GetInstance().MyConcernList.Add(Aggregation);
                // The follower count changes only locally, by one, with no refetch from the
                // server.
                Aggregation.FollowNum++;
                IsConcerned = true;
                LoggerHelper.WriteBehavior(InfoBehavior.AggregationConcern, "合集关注", Aggregation.AggregationName, "", "");
            }
            catch (Exception ex)
            {
                if (!ex.GetType().Equals(typeof(System.Net.WebException)))
                    LoggerHelper.WriteError(ex.ToString(), "关注合集错误", "字体合集", ErrorLevel.General, FontPlusUser.GetInstance().Token, "");
            }
        }

        /// <summary>
        /// 清除字体的点赞数，显示时重新获取
        /// </summary>
        public void ClearPraiseData()
        {
            // Invoke blocks until every count is zeroed, so a later DisplayAreaChanging sees them
            // all as missing.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // A count of 0 makes the font match the PraiseCount < 1 filter again on the next
                // refresh.
                foreach (var font in FontList)
                    font.PraiseCount = 0;
            }));
        }

        /// <summary>
        /// 刷新显示区域，并取区域内字体的点赞数
        /// </summary>
        public new void DisplayAreaChanging()
        {
            // The base refresh runs first; the praise lookup is queued behind it on the
            // dispatcher.
            base.DisplayAreaChanging();
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The window starts one row above the first visible row. Example: offset 5 and
                // viewport 10 skip 4 rows and take 12, which is rows 4 to 15.
                int start = ScrollVerticalOffset > 1 ? ScrollVerticalOffset - 1 : 0;
                // Only real fonts (FontId > 0) without a count are asked for, so a font whose
                // count is truly 0 is asked for again on each refresh.
                var fonts = FontList.Skip(start).Take(ScrollViewportHeight + 2).Where(f => f.FontId > 0 && f.PraiseCount < 1).ToList();
                // Nothing visible needs a count, so no request is made.
                if (fonts.Count == 0) return;
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // Ids are sent comma-joined; the reply is a JSON object keyed by the font
                        // id as a string.
                        JObject counts = JObject.Parse(FontService.GetFontPraiseCount(string.Join(",", fonts.Select(f => f.FontId))));
                        // Counts are written on the dispatcher; an id missing from the reply gets
                        // 0.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            fonts.ForEach(f => f.PraiseCount = counts[f.FontId.ToString()]?.ToObject<int>() ?? 0)));
                    }
                    catch (Exception ex)
                    {
                        if (!ex.GetType().Equals(typeof(System.Net.WebException)))
                            LoggerHelper.WriteError(ex.ToString(), "获取字体点赞数错误", "字体合集", ErrorLevel.General, "", "");
                    }
                });
            }));
        }

        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {
            // Drops every Messenger registration of this instance.
            Messenger.Default.Unregister(this);
            FontList.Clear();
        }
    }
}
