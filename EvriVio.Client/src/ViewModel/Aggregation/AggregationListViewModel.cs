/*
 * Shared base for aggregation list pages. Subclasses supply LoadList, and optionally LoadMore for
 * paging. Init runs LoadList on the caller's thread through Fetch, which logs errors and turns
 * them into null, then refills AggreList on the dispatcher. DisplayAreaChanging works out the
 * visible row range, loads images for it, and starts a background LoadMore when the range reaches
 * the last row. _isLoadingMore stops a second page request from starting while one is pending.
 */
using EvriVio.Client.Entity;
using EvriVio.Client.UIInteraction;
using EvriVio.FontLogic.Utils;
using EvriVio.GeneralTools.StaticMethod;
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace EvriVio.Client.ViewModel.Aggregation
{
    /// <summary>
    /// 合集列表（推荐、关注、我发布的）共用部分：列表、滚动区域、封面按显示区域加载
    /// </summary>
    public abstract class AggregationListViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for DataEmpty.
        /// </summary>
        private bool _dataEmpty = false;
        /// <summary>
        /// Set before a page request starts; cleared only by Init or by a page that brings rows, so
        /// after an empty or failed page no further page is requested until Init runs again.
        /// </summary>
        private bool _isLoadingMore = false;

        /// <summary>
        /// 合集列表
        /// </summary>
        public ObservableCollection<FontAggregation> AggreList { get; } = new ObservableCollection<FontAggregation>();
        /// <summary>
        /// 显示区域的行数
        /// </summary>
        public double ScrollViewportHeight { get; set; } = 0;
        /// <summary>
        /// 显示区域的首行
        /// </summary>
        public double ScrollVerticalOffset { get; set; } = 0;
        /// <summary>
        /// 暂无合集
        /// </summary>
        public bool DataEmpty
        {
            get { return _dataEmpty; }
            set
            {
                _dataEmpty = value;
                RaisePropertyChanged(() => DataEmpty);
            }
        }

        /// <summary>
        /// 从服务器取合集列表
        /// </summary>
        protected abstract List<FontAggregation> LoadList();

        /// <summary>
        /// 取下一页合集，没有更多时返回空
        /// </summary>
        protected virtual List<FontAggregation> LoadMore()
        {
            // The default null makes Fetch return null, so lists without paging add nothing, and
            // _isLoadingMore stays true after the first request.
            return null;
        }

        /// <summary>
        /// 取合集列表并显示，再加载显示区域的封面
        /// </summary>
        public void Init()
        {
            // A failed load returns null and leaves the displayed list unchanged.
            List<FontAggregation> list = Fetch(LoadList);
            if (list == null) return;
            // Cleared so that a freshly loaded list can page again.
            _isLoadingMore = false;
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                AggreList.Clear();
                list.ForEach(a => AggreList.Add(a));
                // DataEmpty is set only after the rows are in, so it reflects the new list.
                DataEmpty = AggreList.Count == 0;
                DisplayAreaChanging();
            }));
        }

        /// <summary>
        /// Runs a load delegate; network errors give null silently, and other errors are logged
        /// first.
        /// </summary>
        private List<FontAggregation> Fetch(Func<List<FontAggregation>> load)
        {
            try
            {
                return load();
            }
            catch (Exception ex)
            {
                if (!ex.GetType().Equals(typeof(System.Net.WebException)))
                    LoggerHelper.WriteError(ex.ToString(), "获取合集列表错误", "字体合集", ErrorLevel.General, "", "");
                return null;
            }
        }

        /// <summary>
        /// 显示区域改变时加载区域内合集的封面和头像，滚到末尾时取下一页
        /// </summary>
        public void DisplayAreaChanging()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Both values at zero means no layout size is known yet, so nothing is loaded.
                if (ScrollVerticalOffset <= 0 && ScrollViewportHeight <= 0) return;
                // The end is capped at the row count. Example: offset 8, viewport 5 and 10 rows
                // give end 10.
                double end = ScrollVerticalOffset + ScrollViewportHeight <= AggreList.Count ? ScrollVerticalOffset + ScrollViewportHeight : AggreList.Count;
                // Images start one row before the first visible row.
                double begin = ScrollVerticalOffset > 1 ? ScrollVerticalOffset - 1 : 0;
                try
                {
                    FontAggregation.LoadImages(AggreList, begin, end);
                }
                catch (Exception ex)
                {
                    LoggerHelper.WriteError(ex.ToString(), "图片显示错误", "字体合集", ErrorLevel.General, "", "");
                }
                // Reaching the last row starts the next page. In the example above, end 10 >= 10
                // triggers it.
                if (end >= AggreList.Count && AggreList.Count > 0 && !_isLoadingMore)
                {
                    _isLoadingMore = true;
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        var more = Fetch(LoadMore);
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // An empty or failed page returns early, so _isLoadingMore stays true.
                            if (more == null || more.Count == 0) return;
                            more.ForEach(a => AggreList.Add(a));
                            _isLoadingMore = false;
                            // Runs again for the new rows, loading their images and possibly
                            // requesting a further page.
                            DisplayAreaChanging();
                        }));
                    });
                }
                // Memory is cleared after every refresh of the visible area.
                MemoryGC.ClearMemory();
            }));
        }
    }
}
