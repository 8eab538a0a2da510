/*
 * Drives the cloud font list page: it rebuilds filter categories and tabs from the user's
 * screening condition, turns the checked tab and filters into a SearchCriteria, and loads the
 * matching fonts from LocalDB into the list. Messenger notifications and the commands feed into
 * Init(ScreeningCondition) or CombinationSQL, and CombinationSQL ends in SearchData. Work runs on
 * task or thread-pool threads, while the Init rebuild and every FontList change are posted to the
 * WPF dispatcher. _conditionLock guards the condition lists, and _searchLock with _searchVersion
 * lets a queued search give way to a newer one. The last executed criteria are kept in
 * _searchCriteria so an unchanged query is skipped; setting it to null forces the next search.
 */
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.Client.UIInteraction;
using EvriVio.FontLogic.Service;
using EvriVio.FontLogic.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace EvriVio.Client.ViewModel
{
    public class CloudFontViewModel : FontListViewModel
    {
        #region 初始化

        public CloudFontViewModel()
        {
            // Login, logout and screening-condition refresh all rebuild the tabs and categories
            // from the user's current Condition, which also clears _searchCriteria and runs a new
            // search.
            Messenger.Default.Register<object>(this, MessageToken.UserLogin, (sender) =>
            {
                Init(FontPlusUser.GetInstance().Condition);
            });

            // Only the value 1 re-evaluates the member pay tips; any other value is ignored.
            Messenger.Default.Register<int>(this, MessageToken.UserRefresh, (sender) =>
            {//用户刷新信息
                switch (sender)
                {
                    case 1://全部为会员
                        MemberPayTipsJust();
                        break;
                    default:
                        break;
                }
            });
            Messenger.Default.Register<object>(this, MessageToken.UserLogout, (sender) =>
            {//用户登出刷新
                Init(FontPlusUser.GetInstance().Condition);
            });          
            Messenger.Default.Register<object>(this, MessageToken.ScreeningConditionRefresh, (sender) =>
            {//筛选条件刷新
                Init(FontPlusUser.GetInstance().Condition);
            });

            // These three notifications null _searchCriteria first, so the duplicate check in
            // CombinationSQL cannot skip the search even if the criteria are unchanged.
            Messenger.Default.Register<object>(this, MessageToken.CloudFontRefresh, (sortMode) =>
            {//精品字库刷新
                _searchCriteria = null;
                CombinationSQL();
            });
            Messenger.Default.Register<object>(this, MessageToken.FontActivateRefresh, (sortMode) =>
            {//字体激活刷新
                _searchCriteria = null;
                CombinationSQL();
            });
            Messenger.Default.Register<object>(this, MessageToken.SettingsChanging, (sortMode) =>
            {//设置改变刷新
                _searchCriteria = null;
                CombinationSQL();
            });

            Messenger.Default.Register<List<ScreeningKeyValuePair>>(this, MessageToken.RefreshFeaturedFirst, (featuredFirstList) =>
            {
                UpdateFeatureFirstData(featuredFirstList);
            });//推荐位刷新

            // -1 means the main window is shown again; the enterprise button state is refreshed
            // only while the "m5" tab is selected, matching the tab handler in Init.
            Messenger.Default.Register<int>(this, MessageToken.HideWindow, (sender) =>
            {
                switch (sender)
                {
                    case -1://显示主窗口
                        if (_selectedTabID == "m5")
                        { 
                            SetNewFontActivityOfEnterprise();
                        }
                        break;
                    default:
                        break;
                }
            });

            Login = new RelayCommand(() =>
            {
                MainViewModel.UserLogin();
            });
            Reset = new RelayCommand(() =>
            {
                ResetScreen();
                CombinationSQL();
            });
            // Without a token the user is sent to login; with a positive enterprise count the auth
            // URL opens; otherwise the sidebar item 13 is clicked and the common URL opens with
            // "&type=15" appended.
            OpenEnterpriseNewFontActivity = new RelayCommand(delegate()
            {
                if (string.IsNullOrEmpty(FontPlusUser.GetInstance().Token))
                {
                    LoginViewModel.UserLoginJust(LoginOrigin.Default);
                }
                else if (NewFontNumOfEnterprise > 0)
                {
                    UserCenterViewModel.OpenBrowser(FontPlusUser.GetInstance().ZjwAuthUrl);
                }
                else
                {
                    MainService.SidebarClick(13);
                    UserCenterViewModel.OpenBrowser(FontPlusUser.GetInstance().ZjwCommonUrl+"&type=15");
                }
            });
            // Bound to the parameterless overload, which calls ResetAll.
            FeatruedFirstChange = new RelayCommand(UpdateFeatureFirstData);
            // The timer is only started by UpdateFeatureFirstData and stops itself on the first
            // tick, so it acts as a one-shot delay.
            _featuredFirstTimer.Elapsed += FeaturedFirstTimer_Elapsed;
        }
         #endregion

        #region 属性

        public RelayCommand Login { get; private set; }
        /// <summary>
        /// Called by IsScreeningShow only when the value actually changes, before the backing field
        /// is updated.
        /// </summary>
        public Action<bool> OnScreeningShow = null;

        private bool _hasData = true;
        private bool _isScreeningShow = false;
        /// <summary>
        /// 是否显示筛选条件
        /// </summary>
        public bool IsScreeningShow
        {
            get { return _isScreeningShow; }
            set {
                if (_isScreeningShow != value)
                    OnScreeningShow(value);
                _isScreeningShow = value;
                RaisePropertyChanged(() => IsScreeningShow);
            }
        }

        /// <summary>
        /// 索引当前页面数据量，如果没有，则显示默认字体
        /// </summary>
        public bool HasData
        {
            get { return _hasData; }
            set
            {
                _hasData = value;
                RaisePropertyChanged(() => HasData);
            }
        }

        /// <summary>
        /// When true, CombinationSQL searches even if the criteria equal the last ones; ClearPage
        /// sets it back to false, so one recommendation update forces only one reload.
        /// </summary>
        private bool _hasFeaturedFirstChanged = false;
        public bool HasFeaturedFirstChanged
        {
            get { return _hasFeaturedFirstChanged; }
            set
            {
                _hasFeaturedFirstChanged = value;
                RaisePropertyChanged(() => HasFeaturedFirstChanged);
            }
        }

        private ScreeningCondition _condition = new ScreeningCondition();
        public ScreeningCondition Condition
        {
            get { return _condition; }
            set
            {
                _condition = value;
                RaisePropertyChanged(() => Condition);
            }
        }

        public RelayCommand BaseCheck
        {
            get;
            set;
        }
        public RelayCommand Reset
        {
            get;
            private set;
        }
        public RelayCommand FeatruedFirstChange
        {
            get;
            private set;
        }
        private bool _isShowNewFontButtonOfEnterprise = false;
        public bool IsShowNewFontButtonOfEnterprise
        {
            get { return _isShowNewFontButtonOfEnterprise; }
            set
            {
                _isShowNewFontButtonOfEnterprise = value;
                RaisePropertyChanged(() => IsShowNewFontButtonOfEnterprise);
            }
        }
        private int _newFontNumOfEnterprise = 0;
        /// <summary>
        /// 企业新字法拉
        /// </summary>
        public int NewFontNumOfEnterprise {
            get { return _newFontNumOfEnterprise; }
            set {
                _newFontNumOfEnterprise = value;
                RaisePropertyChanged(() => NewFontNumOfEnterprise);
            }
        }
        /// <summary>
        /// 打开企业新字法拉
        /// </summary>
        public RelayCommand OpenEnterpriseNewFontActivity
        {
            get;
            private set;
        }
        #endregion

        #region 属性
        /// <summary>
        /// Decides whether the enterprise new-font button is shown and with what count, refreshing
        /// the user's extended info before reading VipCompanyCouponNum.
        /// </summary>
        private void SetNewFontActivityOfEnterprise()
        {
            // Enterprise master and sub accounts show the button only when their coupon count is
            // positive, and the count is always updated.
            if (FontPlusUser.GetInstance().VipType == "advip_master"
                || FontPlusUser.GetInstance().VipType == "advip_sub")
            {
                FontPlusUser.GetInstance().GetUserExtendInfo();
                NewFontNumOfEnterprise =
                    FontPlusUser.GetInstance().VipCompanyCouponNum;
                if (NewFontNumOfEnterprise > 0)
                {
                    IsShowNewFontButtonOfEnterprise = true;
                }
                else
                    IsShowNewFontButtonOfEnterprise = false;
            }
            else if (!(FontPlusUser.GetInstance().MemberJust() % 10 != 1 &&
                     !string.IsNullOrEmpty(FontPlusUser.GetInstance().Token)) ||
                     FontPlusUser.GetInstance().VipType == "common")
            {
                // Reached when MemberJust() % 10 equals 1, when there is no token, or when VipType
                // is "common"; for example MemberJust() returning 21 enters here. When hidden,
                // NewFontNumOfEnterprise keeps its previous value, and users matching neither
                // branch get no change at all.
                FontPlusUser.GetInstance().GetUserExtendInfo();
                if (MainService.HasNewFontActivity("font_new_coupon") ||
                    FontPlusUser.GetInstance().VipCompanyCouponNum > 0)
                {
                    NewFontNumOfEnterprise =
                        FontPlusUser.GetInstance().VipCompanyCouponNum;
                    IsShowNewFontButtonOfEnterprise = true;
                }
                else
                    IsShowNewFontButtonOfEnterprise = false;
            }
        }

        #endregion

        #region 字体查找
        /// <summary>
        /// Criteria of the last search that was started; null means no search has been recorded, so
        /// the next CombinationSQL always searches.
        /// </summary>
        private SearchCriteria _searchCriteria = null;
        /// <summary>
        /// Guards Condition.CategoryList, Condition.TabList and _removeList between the UI-thread
        /// rebuild, tag removal and CombinationSQL's task thread.
        /// </summary>
        private readonly object _conditionLock = new object();
        /// <summary>
        /// Serializes the bodies of queued SearchData workers so their clear-and-add posts reach
        /// the dispatcher in order.
        /// </summary>
        private readonly object _searchLock = new object();
        /// <summary>
        /// Incremented for every SearchData call; a worker whose captured version is no longer
        /// current returns without searching.
        /// </summary>
        private int _searchVersion = 0;

        /// <summary>
        /// Resetting HasFeaturedFirstChanged here ends the forced reload triggered by a
        /// recommendation update.
        /// </summary>
        private void ClearPage()
        {
            FontList.Clear();
            HasData = true;
            HasFeaturedFirstChanged = false;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            // Loading starts here; SearchData clears it when a search completes.
            IsLoadingData = true;
            //获取会员标签配置信息
            MemberPayTipsJust();
            // With a stored user condition the full rebuild runs (which searches at its end);
            // without one a search runs with default criteria. Any failure is logged and FirstLoad
            // is set back to true.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    if (FontPlusUser.GetInstance().Condition != null)
                        Init(FontPlusUser.GetInstance().Condition);
                    else
                        SearchData();
                }
                catch (Exception exp)
                {
                    LoggerHelper.WriteError(exp.ToString(), "发现好字初始化错误", "发现好字", ErrorLevel.Normal);
                    FirstLoad = true;
                }
            });

        }


        /// <summary>
        /// Pairs taken out of the categories because they duplicate the selected tab's tag; each
        /// keeps its ParentClassIndex and Index so RemoveTagIfExist can put it back.
        /// </summary>
        private List<ScreeningKeyValuePair> _removeList = new List<ScreeningKeyValuePair>();

        /// <summary>
        /// Tag id of the selected tab, or "" when none is selected; CombinationSQL adds it as a tag
        /// filter and UpdateFeatureFirstData treats "" as the home recommendation view.
        /// </summary>
        private string _selectedTabID = "";
        /// <summary>
        /// 查找字库
        /// </summary>
        /// <param name="other"></param>
        public void SearchData(object other = null)
        {
            try
            {
                // Captured before queuing, so only the worker for the latest call passes the check
                // after taking _searchLock.
                int version = Interlocked.Increment(ref _searchVersion);
                WaitCallback waitCallback = (e) =>
                {
                    //解决众测字体下载无法回调,此方法让此次线程的消息处理线程与界面主线程形成上下文 modify by 2015-01-12
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                    // A superseded worker returns here without touching IsLoadingData; the newer
                    // search clears it.
                    lock (_searchLock)
                    try
                    {
                        if (version != _searchVersion) return;
                        DataTable dt = new DataTable();
                        if (_searchCriteria == null)
                            _searchCriteria = new SearchCriteria();
                        // The query runs on the pool thread; only the list updates below are
                        // posted to the dispatcher.
                        dt = LocalDB.GetFontData(_searchCriteria);
                        // Posts go to the same dispatcher queue in order, so the page is cleared
                        // before the rows added below or by SearchDefaultFont.
                        SynchronizationContext.Current.Post((pl) =>
                        {
                            ClearPage();
                        }, null);
                        try
                        {
                            if (other != null)
                            {
                                SearchCriteria crit = (SearchCriteria)other;
                                int num = LocalDB.GetFontCount(crit);
                                CopyrightText = "所选筛选项中包含" + crit.Keyword.Replace("字体", "") + "字体" + num + "个，满足筛选条件字体" + dt.Rows.Count + "个";
                            }
                            else
                            {
                                CopyrightText = "";
                            }
                        }
                        catch (Exception exs)
                        {
                            CopyrightText = "";
                            LoggerHelper.WriteError(exs.ToString(), "字体版权数据查找错误", "字体展示", ErrorLevel.Normal,FontPlusUser.GetInstance().Token);
                        }
                        if (dt.Rows.Count > 0)
                        {
                            SynchronizationContext.Current.Post((pl) =>
                            {
                                Add(dt);
                                HasData = true;
                                // A single family-font result is expanded at once so its members
                                // show without a click.
                                if(FontList.Count == 1 && FontList[0].CurrentFontType == FontType.FamilyFont)
                                {
                                    FontList[0].FontFamilyIsExpanded = true;
                                    FontExpand(FontList[0]);
                                }
                            }, null);
                        }
                        else
                        {
                            // An empty result falls back to the default font list instead of
                            // leaving the page empty.
                            SearchDefaultFont();
                        }
                        IsLoadingData = false;
                    }
                    catch (Exception exp)
                    {
                        LoggerHelper.WriteError(exp.ToString(), "字体图片显示错误", "字体展示", ErrorLevel.Normal, "");
                    }
                };
                ThreadPool.QueueUserWorkItem(waitCallback);
            }
            catch (Exception exp)
            {
                LoggerHelper.WriteError(exp.ToString(), "字体数据查找错误", "字体展示", ErrorLevel.Normal, "");
            }
        }

        /// <summary>
        /// 查找默认字体
        /// </summary>
        private void SearchDefaultFont()
        {
            // Posts through SynchronizationContext.Current, so it must run on a thread where
            // SearchData's worker has set the dispatcher context.
            DataTable dt = new DataTable();
            // Keeps only the Ids and Field of the last criteria and drops the conditions and sort
            // built by CombinationSQL, so the fallback shows fonts selected by id alone.
            SearchCriteria crit = new SearchCriteria()
            {
                SearchMode = SearchMode.SearchOld,
                Ids = _searchCriteria.Ids,
                Field = _searchCriteria.Field
            };
            dt = LocalDB.GetFontData(crit);
            SynchronizationContext.Current.Post((pl) =>
            {
                // HasData false lets the view show these rows as default fonts rather than search
                // results.
                HasData = false;
                Add(dt);
            }, null);
        }

        /// <summary>
        /// 初始化筛选条件
        /// </summary>
        /// <param name="condition"></param>
        private void Init(ScreeningCondition condition)
        {
            // The pool thread only installs the dispatcher context; the whole rebuild is posted so
            // the bound Condition collections are modified on the UI thread.
            WaitCallback waitCallback = (e) =>
            {
                //解决众测字体下载无法回调,此方法让此次线程的消息处理线程与界面主线程形成上下文 modify by 2015-01-12
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                SynchronizationContext.Current.Post((pl) =>
                {
                    // Held through the rebuild so CombinationSQL on its task thread never reads
                    // half-filled lists.
                    lock (_conditionLock)
                    {
                    _removeList.Clear();
                    Condition.CategoryList.Clear();
                    Condition.TabList.Clear();
                    IsScreeningShow = false;
                    IsShowNewFontButtonOfEnterprise = false;
                    // Cleared so the CombinationSQL at the end of the rebuild always searches.
                    _searchCriteria = null;
                    // Categories whose Data is null or empty are dropped; the others are copied so
                    // the user's stored Condition object is never modified by checking items.
                    foreach (ScreeningCategory item in condition.CategoryList)
                    {
                        if (item.Data != null)
                        {
                            if (item.Data.Count > 0)
                            {
                                ScreeningCategory sc = new ScreeningCategory();
                                sc.ClassName = item.ClassName;
                                sc.ClassKey = item.ClassKey;
                                sc.FoldLine = item.FoldLine;
                                sc.ClassConnector = item.ClassConnector;
                                sc.DataConnector = item.DataConnector;
                                // Binds the two-argument overload, which ignores its tag id and
                                // checked flag and rebuilds the query.
                                sc.OnRefresh = CombinationSQL;
                                foreach (ScreeningKeyValuePair item1 in item.Data)
                                {
                                    // Items not visible in cloud mode are skipped, so a category
                                    // can end up with no items while still being added.
                                    if (!item1.TagVisbilityJust(ScreeningPageMode.Cloud)) continue;
                                    ScreeningKeyValuePair skvp = new ScreeningKeyValuePair();
                                    LanvaVex.CopyValue(item1, skvp);
                                    skvp.OnChecking += (tagid, ischecked) =>
                                    {
                                        if (sc.ClassKey == "copyright" && ischecked)
                                        {
                                            foreach (ScreeningKeyValuePair item2 in sc.Data)
                                            {
                                                if (item2.tagid != tagid)
                                                {
                                                    item2.IsChecked = false;
                                                }
                                            }
                                        }
                                        CombinationSQL();
                                    };
                                    sc.Data.Add(skvp);
                                }
                                Condition.CategoryList.Add(sc);
                            }
                        }
                    }
                    // Tabs are filtered and copied the same way as category items.
                    for (int i = 0; i <= condition.TabList.Count - 1; i++)
                    {
                        if (!condition.TabList[i].TagVisbilityJust(ScreeningPageMode.Cloud)) continue;
                        ScreeningKeyValuePair skvp = new ScreeningKeyValuePair();
                        LanvaVex.CopyValue(condition.TabList[i], skvp);
                        // The isChecked argument is ignored; the handler only reacts when a
                        // different tab id is reported, clearing the filters and removing that
                        // tab's tag from the categories before searching.
                        skvp.OnChecking += (tagid, isChecked) =>
                        {
                            IsMemberTabCheck = tagid == "vip";
                            if (_selectedTabID != tagid)
                            {
                                IsScreeningShow = false;
                                IsShowNewFontButtonOfEnterprise = false;
                                ResetScreen();
                                // Monitor locks are re-entrant, so this does not block when the
                                // handler runs on the thread already holding _conditionLock during
                                // the rebuild.
                                lock (_conditionLock) RemoveTagIfExist();
                                CombinationSQL();
                                if (tagid == "m5")
                                {
                                    SetNewFontActivityOfEnterprise();
                                }
                            }
                        };
                        Condition.TabList.Add(skvp);
                    }
                    // The first tab is selected by default; an empty tab list throws, skipping
                    // FirstLoad, the search and the pay tips below.
                    if (Condition.TabList.Count > 0)
                    {
                        Condition.TabList.First().IsChecked = true;
                        _selectedTabID = Condition.TabList[0].tagid;
                        IsMemberTabCheck = false;
                    }
                    else
                        throw new Exception("程序初始化错误，当前Condition" + FontPlusUser.GetInstance().Condition);
                    FirstLoad = false;
                    CombinationSQL();
                    MemberPayTipsJust();
                    }
                }, null);
            };
            ThreadPool.QueueUserWorkItem(waitCallback);
        }
        #endregion

        /// <summary>
        /// Signature-compatible wrapper so the query rebuild can be used as a handler taking a tag
        /// id and checked flag.
        /// </summary>
        private void CombinationSQL(string tagId, bool isChecked)
        {
            CombinationSQL();
        }
       

        /// <summary>
        /// 标签去除
        /// </summary>
        private void RemoveTagIfExist()
        {
            //复原被删除的标签
            if (_removeList.Count > 0)
            {
                // Restores in reverse order of removal so each saved Index is valid again.
                // Category [t, x, t] loses t at 2, then t at 0; putting them back at 0 and then at
                // 2 gives [t, x, t] again.
                for (int i = _removeList.Count - 1; i >= 0; i--)
                {
                    Condition.CategoryList[_removeList[i].ParentClassIndex].Data.Insert(_removeList[i].Index, _removeList[i]);
                    _removeList.RemoveAt(i);
                }
            }

            // Only the first checked tab is used; its tag is removed from every category so it
            // cannot also be chosen as a filter.
            var dataChecked = Condition.TabList.Where(t => t.IsChecked == true);
            if (dataChecked.Count() > 0)
            {
                string tagid = dataChecked.First().tagid;
                for (int i = 0; i < Condition.CategoryList.Count; i++)
                {
                    // Walks backwards so RemoveAt does not shift items not yet visited, and
                    // records each item's position before removing it.
                    for (int j = Condition.CategoryList[i].Data.Count - 1; j >= 0; j--)
                    {
                        if (Condition.CategoryList[i].Data[j].tagid == tagid)
                        {
                            Condition.CategoryList[i].Data[j].ParentClassIndex = i;
                            Condition.CategoryList[i].Data[j].Index = j;
                            _removeList.Add(Condition.CategoryList[i].Data[j]);
                            Condition.CategoryList[i].Data.RemoveAt(j);
                        }
                    }
                }
                // No checked tab leaves _selectedTabID as "", which CombinationSQL treats as the
                // home recommendation view.
                _selectedTabID = tagid;
            }
            else
                _selectedTabID = "";
            MemberPayTipsJust();
        }

        /// <summary>
        /// 拼接SQL查找
        /// </summary>
        private void CombinationSQL()
        {

            // Runs on a task thread under _conditionLock; the criteria start in SearchOld mode and
            // each category appends its own clauses via its CombinationSQL.
            Task.Factory.StartNew(() =>
            {
                SearchCriteria crit = new SearchCriteria() { SearchMode = SearchMode.SearchOld };
                lock (_conditionLock)
                try
                {
                    SearchCriteria crit2 = null;
                    foreach (ScreeningCategory category in Condition.CategoryList)
                    {
                        if (category.ClassKey == "copyright")
                        {
                            if (category.Data.FirstOrDefault(c => c.IsChecked) != null)
                            {

                                ScreeningKeyValuePair str = category.Data.First(c => c.IsChecked);
                                crit2 = new SearchCriteria() { SearchMode = FontLogic.Service.SearchMode.SearchOld };
                                // Single quotes are doubled for the SQL literal, and the commas on
                                // both sides make the LIKE match the whole tag, so "m5" does not
                                // match "m55".
                                crit2.Conditions += " and ( tags like '%," + (str.tagid ?? "").Replace("'", "''") + ",%' )";
                                crit2.Keyword = str.tagname;
                            }
                        }
                        crit = category.CombinationSQL(crit);
                    }

                    // HasCondition reflects the user's category filters only, because it is
                    // decided before the tab clause is appended.
                    if (string.IsNullOrEmpty(crit.Conditions))
                    {
                        HasCondition = false;
                    }
                    else
                    {
                        HasCondition = true;
                    }

                    if (!string.IsNullOrEmpty(_selectedTabID))
                    {
                        crit.Conditions += " and ( tags like '%," + _selectedTabID.Replace("'", "''") + ",%' ) ";
                    }
                    //没有选择标签的情况下选择首页显示推荐位
                    if (!string.IsNullOrEmpty(crit.Conditions))
                    {
                        // Any condition, even just the tab tag, sorts by heat; logged-in users
                        // also get the web-activated font SQL in Ids when IsShowWebActiveFont is
                        // "1".
                        crit.SortOrder += " heat asc";
                        if (!string.IsNullOrEmpty(FontPlusUser.GetInstance().Token) &&
                            FontLogic.Info.Config.GetInstance().IsShowWebActiveFont == "1")
                        {
                            crit.Ids.Add(FontPlusUser.GetInstance().SelfWebActivateFontSQL);
                            crit.Field.Add("fontid");
                        }
                    }
                    else
                    {
                        // With no filters and no tab, the checked tab's recommended ids select the
                        // fonts; First throws if no tab is checked, and the exception is logged
                        // below.
                        ScreeningKeyValuePair tab = Condition.TabList.First(c => c.IsChecked);

                        string ids = tab.GetRecommendIds();
                        if (!string.IsNullOrEmpty(ids))
                        {
                            crit.Ids.Add(ids);
                            crit.Field.Add("fontid");
                        }
                    }
                    // SearchCriteriaEquals compares Conditions, SortOrder, Category and Keyword
                    // (null equals "") and only the count of Ids, so Ids ["1,2"] and ["3"] count
                    // as equal; Field and SearchMode are not compared.
                    if (_searchCriteria != null && SearchCriteriaEquals(crit, _searchCriteria) && !HasFeaturedFirstChanged) return;
                    _searchCriteria = crit;
                    //进行查找
                    if (crit2 != null)
                    {
                        SearchData(crit2);
                    }
                    else
                        SearchData();

                }
                catch (Exception exp)
                {
                    LoggerHelper.WriteError(exp.ToString(), "SQL拼写错误", "字体展示", ErrorLevel.Normal, FontPlusUser.GetInstance().Token);
                }
            });
        }

        /// <summary>
        /// 比较string，空和null统一都直接显示为空,直接返回真
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool StringEquals(string a, string b)
        {
            // Null and "" are treated as the same value; otherwise ordinary string equality
            // applies.
            if (String.IsNullOrEmpty(a) && String.IsNullOrEmpty(b))
                return true;
            else if (a == b)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 比较筛选条件，比较是否相同
        /// </summary>
        /// <param name="criteria1"></param>
        /// <param name="criteria2"></param>
        /// <returns></returns>
        public static bool SearchCriteriaEquals(SearchCriteria criteria1, SearchCriteria criteria2)
        {
            //currently only compare most significant sql params
            if (StringEquals(criteria1.Conditions, criteria2.Conditions)
                && StringEquals(criteria1.SortOrder, criteria2.SortOrder)
                && StringEquals(criteria1.Category, criteria2.Category)
                && StringEquals(criteria1.Keyword, criteria2.Keyword)
                && criteria1.Ids.Count == criteria2.Ids.Count)
                return true;
            else
                return false;
        }


        /// <summary>
        /// 清楚所有筛选条件
        /// </summary>
        private void ResetScreen()
        {
            // Clears the checked items in every category without touching the tabs.
            foreach (ScreeningCategory category in Condition.CategoryList)
            {
                category.ClearAll();
            }
        }
        /// <summary>
        /// 清除筛选条件
        /// </summary>
        public void ResetAll()
        {
            // Returns the page to its initial state: filters cleared, first tab checked, its tag
            // removed from the categories, and the query rebuilt.
            IsScreeningShow = false;
            IsMemberTabCheck = false;
            IsShowNewFontButtonOfEnterprise = false;
            ResetScreen();
            // With no tabs the previous tab state stays, and RemoveTagIfExist works from whatever
            // tab is still checked.
            if (Condition.TabList.Count > 0)
                Condition.TabList[0].IsChecked = true;
            lock (_conditionLock) RemoveTagIfExist();
            CombinationSQL();
        }

        /// <summary>
        /// Interval of 1000 * 30 * 60 ms, i.e. 30 minutes.
        /// </summary>
        private System.Timers.Timer _featuredFirstTimer = new System.Timers.Timer(1000 * 30 * 60);
        #region 推荐位自更新
        /// <summary>
        /// 推荐位刷新
        /// </summary>
        /// <param name="featuredFirstList"></param>
        private void UpdateFeatureFirstData(List<ScreeningKeyValuePair> featuredFirstList)
        {
            // Only the recommend data of tabs with a matching tagid is replaced; unknown ids are
            // ignored.
            featuredFirstList.ForEach(con =>
            {
                ScreeningKeyValuePair kvp =
                        Condition.TabList.FirstOrDefault(t => t.tagid == con.tagid);
                if (kvp != null)
                {
                    kvp.recommend = con.recommend;
                }
            });
            // Only the home recommendation view (no selected tab) is marked for a forced reload,
            // which happens 30 minutes later when the timer resets the page.
            if (_selectedTabID == "")
            {
                HasFeaturedFirstChanged = true;
                _featuredFirstTimer.Start();
            }
        }
        /// <summary>
        /// Target of FeatruedFirstChange and the timer; resets the whole page so the updated
        /// recommendations are searched again.
        /// </summary>
        private void UpdateFeatureFirstData()
        {
            ResetAll();
        }

        private void FeaturedFirstTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopped first so the timer fires once per UpdateFeatureFirstData start.
            _featuredFirstTimer.Stop();
            WaitCallback waitCallback = (o) =>
            {
                // The Elapsed event comes on a pool thread; the dispatcher context lets the reset
                // be posted to the UI thread, where ResetAll changes bound state.
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                SynchronizationContext.Current.Post((pl) =>
                {
                    try
                    {
                        UpdateFeatureFirstData();
                        LoggerHelper.WriteBehavior(InfoBehavior.HomeDataSyncFromEncrypt, "推荐位自更新", "", "", "");
                    }
                    catch (Exception exp)
                    {
                        LoggerHelper.WriteError(exp.ToString(), "推荐位刷新错误", "云字库", ErrorLevel.Important, FontPlusUser.GetInstance().Token);
                    }
                }, null);
            };
            ThreadPool.QueueUserWorkItem(waitCallback);
        }
        #endregion
    }
}
