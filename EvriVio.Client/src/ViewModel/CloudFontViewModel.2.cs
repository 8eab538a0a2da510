/*
 * Drives a WPF font list from the local font database: login, logout and refresh messages, the
 * Reset command, tab changes and filter checks all lead to a new query. CombinationSQL folds the
 * choices in Condition into a SearchCriteria and hands it to SearchData, unless it matches the
 * criteria last stored. SearchData reads rows on a thread-pool thread under a lock and posts the
 * list updates to the application dispatcher. When nothing matches, it falls back to a query by
 * ids only. Applying a tab hides filter items carrying that tab's tag and puts back the ones
 * hidden for the previous tab.
 */
using EvriVio.Client.Entity;
using EvriVio.Client.Interfaces;
using EvriVio.Client.UIInteraction;
using EvriVio.FontLogic;
using EvriVio.FontLogic.Service;
using EvriVio.FontLogic.Utils;
using EvriVio.GeneralTools;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Collections.Concurrent;


namespace EvriVio.Client.ViewModel
{
    public class CloudFontViewModel : FontListViewModel
    {

        /// <summary>
        /// Each of the three messages starts SearchData on a task, and SearchData queues its real
        /// work again to the thread pool. The handler therefore returns at once, and IsUserLogin
        /// changes before the search finishes.
        /// </summary>
        public CloudFontViewModel()
        {

            Messenger.Default.Register<object>(this, MessageToken.UserLogin, delegate (object sender)
             {

                 Task.Factory.StartNew(() =>
                 {
                     SearchData();
                 });
                 this.IsUserLogin = true;
             });
            Messenger.Default.Register<object>(this, MessageToken.UserLogout, delegate (object sender)
            {

                Task.Factory.StartNew(() =>
                {
                    SearchData();
                });
                this.IsUserLogin = false;
            });
            Messenger.Default.Register<object>(this, MessageToken.CloudFontRefresh, delegate (object sortMode)
            {

                Task.Factory.StartNew(() =>
                {
                    SearchData();
                });
            });

            // Starts logged in only when the user singleton holds a non-empty token; later login
            // and logout messages overwrite this.
            IsUserLogin = !string.IsNullOrEmpty(FontPlusUser.GetInstance().Token);
            Login = new RelayCommand(() =>
            {
                MainViewModel.UserLogin();
            });
            // Calls ClearAll on each category and rebuilds the criteria; the checked tab and the
            // hidden items are left as they are.
            Reset = new RelayCommand(() =>
            {
                ResetScreen();
                CombinationSQL();
            });

        }

        private bool _isUserLogin = true;

        /// <summary>
        /// 获取或设置是否登录或有数据获取
        /// </summary>
        public bool IsUserLogin
        {
            get
            {
                return _isUserLogin;
            }
            set
            {
                _isUserLogin = value;
                RaisePropertyChanged(() => IsUserLogin);
            }
        }
        /// <summary>
        /// 登录指令
        /// </summary>
        public RelayCommand Login { get; }

        private bool _isScreeningShow = false;

        /// <summary>
        /// 获取或设置判断筛选是否显示
        /// </summary>
        public bool IsScreeningShow
        {
            get
            {
                return _isScreeningShow;
            }
            set
            {
                // OnScreeningShow gets the new value only when it differs from the stored one. It
                // runs before the field is updated, so the getter still returns the old flag
                // during the callback.
                if (_isScreeningShow != value)
                    OnScreeningShow(value);
                _isScreeningShow = value;
                RaisePropertyChanged(() => IsScreeningShow);
            }
        }

        /// <summary>
        /// Set false by SearchDefaultFont when the shown rows are a fallback rather than a match;
        /// ClearPage sets it back to true.
        /// </summary>
        private bool _hasData = true;
        public bool HasData
        {
            get
            {
                return _hasData;
            }
            set
            {
                _hasData = value;
                RaisePropertyChanged(() => HasData);
            }
        }

        private ScreeningCondition _condition = new ScreeningCondition();

        /// <summary>
        /// 获取或设置筛选数据
        /// </summary>
        public ScreeningCondition Condition
        {
            get
            {
                return _condition;
            }
            set
            {
                _condition = value;
                RaisePropertyChanged(() => Condition);
            }
        }

        public RelayCommand BaseCheck { get; set; }

        /// <summary>
        /// 重置
        /// </summary>
        public RelayCommand Reset { get; }

        /// <summary>
        /// 清除页面
        /// </summary>
        private void ClearPage()
        {
            // Posted by SearchData before the new rows are added. It resets HasData so the emptied
            // list is not shown as a no-result state.
            FontList.Clear();
            HasData = true;
        }


        /// <summary>
        /// Criteria of the last query. CombinationSQL compares against it and replaces it, and
        /// SearchData and SearchDefaultFont read it. It is null until the first search, when
        /// SearchData creates a default one.
        /// </summary>
        private SearchCriteria _searchCriteria = null;

        /// <summary>
        /// _searchLock makes SearchData runs happen one at a time. _conditionLock covers the
        /// tab-based hiding of filter items and the building of criteria from Condition.
        /// </summary>
        private readonly object _searchLock = new object();
        private readonly object _conditionLock = new object();


        /// <summary>
        /// 数据查找服务
        /// </summary>
        public void SearchData()
        {

            try
            {
                //异步从服务器获取列表
                WaitCallback threadFunction = new WaitCallback(delegate (object a)
                {
                    // Installs a dispatcher context on this pool thread, so
                    // SynchronizationContext.Current.Post here and in SearchDefaultFont runs the
                    // list updates on the UI thread.
                    SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    lock (_searchLock)
                    {
                    try
                    {
                        DataTable dt = new DataTable();
                        if (_searchCriteria == null)
                            _searchCriteria = new SearchCriteria();
                        dt = LocalDB.GetFontData(_searchCriteria);
                        // Clearing is posted before the rows are added, so the dispatcher receives
                        // the two steps in that order.
                        SynchronizationContext.Current.Post((pl) =>
                        {
                            ClearPage();
                        }, null);

                        if (dt.Rows.Count > 0)
                        {
                            SynchronizationContext.Current.Post((pl) =>
                            {
                                Add(dt); //把数据添加到map
                                HasData = true;//设置为有数据
                                SetRecommendFont();
                                // A result made of one family entry is expanded at once, so its
                                // members show without a click.
                                if (FontList.Count == 1 && FontList[0].CurrentFontType == FontType.FamilyFont)
                                {
                                    FontList[0].FontFamilyIsExpanded = true;
                                    FontExpand(FontList[0]);
                                }
                            }, null);
                        }
                        else
                        {
                            // With no rows, falls back to SearchDefaultFont, still on this worker
                            // thread and inside _searchLock.
                            SearchDefaultFont();
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerHelper.WriteError(ex.ToString(), "字体图片显示错误", "字体展示", ErrorLevel.ERROR);
                    }
                    }
                });
                // The outer try covers only building and queuing the callback; errors inside the
                // callback go to the inner catch.
                ThreadPool.QueueUserWorkItem(threadFunction);

            }
            catch (Exception ex)
            {


                LoggerHelper.WriteError(ex.ToString(), "字体数据查找错误", "字体展示", ErrorLevel.ERROR);
            }
        }


        /// <summary>
        /// 设置默认的推荐字体
        /// </summary>
        private void SetRecommendFont()
        {
            // Uses the first checked tab. Nothing is marked when there are no tabs, none is
            // checked, or the tab lists no recommended ids.
            if (Condition == null || Condition.TabList.Count == 0) return;
            var tab = Condition.TabList.FirstOrDefault(c => c.IsChecked);
            if (tab == null) return;
            List<string> recommendIds = tab.GetRecommendFontId();
            if (recommendIds.Count > 0)
            {
                SetRecommendFont(this.FontList, recommendIds);
            }
        }

        /// <summary>
        /// 设置推荐字体
        /// </summary>
        /// <param name="list"></param>
        /// <param name="recommendIds"></param>
        private void SetRecommendFont(ObservableCollection<LanvaVex> list, List<string> recommendIds)
        {
            // Compares FontId as a string and recurses into FamilyList for family fonts. Matches
            // are set to recommended; fonts that don't match are left unchanged rather than
            // cleared.
            foreach (LanvaVex font in list)
            {
                if (recommendIds.Contains(font.FontId.ToString()))
                    font.IsRecommendFont = true;
                if (font.CurrentFontType == FontType.FamilyFont)
                {
                    SetRecommendFont(font.FamilyList, recommendIds);
                }
            }
        }


        /// <summary>
        /// 服务器搜索不到则添加默认字体展示
        /// </summary>
        private void SearchDefaultFont()
        {

            DataTable dt = new DataTable();
            // Keeps only Ids and Field from the last criteria, dropping tag, category and keyword
            // conditions. It needs _searchCriteria to be set and the dispatcher context installed
            // by SearchData's worker.
            SearchCriteria criteria = new SearchCriteria
            {
                SearchMode = SearchMode.Accurate,
                Ids = _searchCriteria.Ids,
                Field = _searchCriteria.Field
            };
            dt = LocalDB.GetFontData(criteria);
            SynchronizationContext.Current.Post((pl) =>
            {
                HasData = false;
                Add(dt);//把数据添加到map
            }, null);
        }


        /// <summary>
        /// Set false once the first Init task has run, whether or not it loaded anything.
        /// </summary>
        public bool FirstLoad = true;



        /// <summary>
        /// Loads only while the list is empty. A condition saved on the user singleton goes through
        /// Init(condition), which hooks its events first; otherwise a search runs with the current
        /// or default criteria.
        /// </summary>
        public void Init()
        {
            Task.Factory.StartNew(() =>
            {
                if (FontList.Count == 0)
                {
                    if (FontPlusUser.GetInstance().Condition != null)
                        Init(FontPlusUser.GetInstance().Condition);
                    else
                        SearchData();
                }
                FirstLoad = false;
            });
        }

        /// <summary>
        /// Receives the new value of IsScreeningShow each time it changes.
        /// </summary>
        public Action<bool> OnScreeningShow = null;



        private void Init(ScreeningCondition condition)
        {
            //异步从服务器获取列表
            WaitCallback threadFunction = new WaitCallback(delegate (object a)
            {
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                Condition = condition;
                foreach (ScreeningCategory keyvalue in Condition.CategoryList)
                {
                    if (keyvalue.Data != null && keyvalue.Data.Count > 0)
                    {
                        foreach (ScreeningKeyValuePair item in keyvalue.Data)
                        {
                            // Every filter item's check event rebuilds the whole criteria through
                            // the two-argument CombinationSQL overload.
                            item.OnChecking += CombinationSQL;
                        }
                    }
                }

                foreach (ScreeningKeyValuePair item in Condition.TabList)
                {
                    // The reset runs only when the tab's tag differs from the last applied one, so
                    // re-checking the current tab does nothing. It then closes the filter panel,
                    // clears the checks, swaps the hidden items under _conditionLock and rebuilds
                    // the query.
                    item.OnChecking += delegate (string tagid, bool isChecked)
                    {
                        if (_selectedTabID != tagid)
                        {
                            IsScreeningShow = false;
                            ResetScreen();
                            lock (_conditionLock) RemoveTagIfExist();
                            CombinationSQL();
                        }
                    };
                }
                // Needs at least one tab; it checks the first one and builds the first query.
                Condition.TabList[0].IsChecked = true;
                CombinationSQL();
            });
            ThreadPool.QueueUserWorkItem(threadFunction);
        }



        /// <summary>
        /// 查询条件变化后开始查询(需过滤掉Tablist)
        /// </summary>
        /// <param name="tagId"></param>
        /// <param name="isChecked"></param>

        private void CombinationSQL(string tagId, bool isChecked)
        {
            // Matches the OnChecking signature; it ignores the tag and state and rebuilds
            // everything.
            CombinationSQL();
        }

        /// <summary>
        /// Holds filter items hidden for the current tab, each with ParentClassIndex and Index
        /// recording where it came from. _selectedTabID is the tag last applied, or empty when none
        /// is.
        /// </summary>
        private List<ScreeningKeyValuePair> _removeList = new List<ScreeningKeyValuePair>();
        private string _selectedTabID = "";
        private void RemoveTagIfExist()
        {

            if (_removeList.Count > 0)
            {
                // Restores items in reverse order of removal so each one lands at its recorded
                // index. For example, if items 1 and 3 of category 0 were removed (3 first, then
                // 1), item 1 is reinserted first and item 3 after it, giving back the original
                // order.
                for (int i = _removeList.Count - 1; i >= 0; i--)
                {
                    Condition.CategoryList[_removeList[i].ParentClassIndex].Data.Insert(_removeList[i].Index, _removeList[i]);
                    _removeList.RemoveAt(i);
                }
            }
            var tagSelected = Condition.TabList.Where(t => t.IsChecked);
            if (tagSelected.Count() > 0)
            {
                // This local shadows the field, which is only updated after the loop.
                string _selectedTabID = tagSelected.First().tagid;
                for (int i = 0; i < Condition.CategoryList.Count; i++)
                {
                    // Walks each category from the end, so removing an item doesn't shift the
                    // items not yet visited.
                    for (int j = Condition.CategoryList[i].Data.Count - 1; j >= 0; j--)
                    {
                        if (Condition.CategoryList[i].Data[j].tagid == _selectedTabID)
                        {
                            Condition.CategoryList[i].Data[j].ParentClassIndex = i;
                            Condition.CategoryList[i].Data[j].Index = j;
                            _removeList.Add(Condition.CategoryList[i].Data[j]);
                            Condition.CategoryList[i].Data.RemoveAt(j);
                        }
                    }
                }
                this._selectedTabID = _selectedTabID;
            }
            else
                this._selectedTabID = "";
        }

        /// <summary>
        /// 组合SQL语句
        /// </summary>
        private void CombinationSQL()
        {
            Task.Factory.StartNew(() =>
            {
                SearchCriteria tempCriteria = new SearchCriteria
                {
                    SearchMode = SearchMode.Accurate
                };

                // The whole build runs under _conditionLock, so it can't interleave with
                // RemoveTagIfExist.
                lock (_conditionLock)
                try
                {

                    if (!string.IsNullOrEmpty(_selectedTabID))
                    {
                        // Wraps the tag in commas and doubles single quotes for the SQL literal.
                        // Tag 5 gives like '%,5,%', which matches 5 as a whole entry of a
                        // comma-separated tags value but not 15.
                        tempCriteria.Conditions += " and ( tags like '%," + _selectedTabID.Replace("'", "''") + ",%' ) ";
                    }

                    // First throws when no tab is checked; the catch below only writes the error
                    // to the console, and no search runs.
                    var tagSelected = Condition.TabList.First(c => c.IsChecked);
                    var recommendIds = tagSelected.GetRecommendIds();
                    if (!string.IsNullOrEmpty(recommendIds))
                    {
                        tempCriteria.Ids.Add(recommendIds);
                        tempCriteria.Field.Add("fontid");
                    }
                    foreach (ScreeningCategory screeningCategory in Condition.CategoryList)
                    {
                        // Each category receives the criteria, adds its part, and returns it for
                        // the next category.
                        tempCriteria = screeningCategory.CombinationSQL(tempCriteria);

                    }
                    // Skips the search when nothing relevant changed, so repeated check events
                    // don't reload the list.
                    if (_searchCriteria != null && SearchCriteriaEquals(tempCriteria, _searchCriteria))
                        return;

                    _searchCriteria = tempCriteria;
                    SearchData();

                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            });
        }

        private bool StringEquals(string a, string b)
        {
            // Treats null and the empty string as equal; otherwise it uses plain string equality.
            if (string.IsNullOrEmpty(a) && string.IsNullOrEmpty(b))
                return true;
            if (a == b)
                return true;
            return false;
        }

        private bool SearchCriteriaEquals(SearchCriteria criteria1, SearchCriteria criteria2)
        {

            // Compares the four text fields and only the number of Ids. Criteria that differ only
            // in Field, SearchMode or which ids they hold count as equal.
            if (StringEquals(criteria1.Conditions, criteria2.Conditions)
                && StringEquals(criteria1.SortOrder, criteria2.SortOrder)
                && StringEquals(criteria1.Category, criteria2.Category)
                && StringEquals(criteria1.Keyword, criteria2.Keyword)
                && criteria1.Ids.Count == criteria2.Ids.Count)
                return true;
            return false;
        }

        /// <summary>
        /// 重置所有筛选条件
        /// </summary>
        private void ResetScreen()
        {
            foreach (ScreeningCategory categories in Condition.CategoryList)
            {
                categories.ClearAll();
            }
        }

        /// <summary>
        /// 重置所有
        /// </summary>
        public void ResetAll()
        {
            // Follows the same steps as a tab change but always moves to the first tab; TabList
            // must not be empty.
            IsScreeningShow = false;
            ResetScreen();
            Condition.TabList[0].IsChecked = true;
            lock (_conditionLock) RemoveTagIfExist();
            CombinationSQL();
        }
    }
}
