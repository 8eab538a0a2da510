/*
 * Runs the member-only font list and its filter panel. The constructor subscribes to login,
 * logout, refresh and settings messages. These either rebuild the filter categories from the
 * user's screening condition (Init(condition)) or re-run the query build (CombinationSQL).
 * CombinationSQL turns the checked tags into a SearchCriteria and stores it in _searchCriteria.
 * SearchData then queries the local database on a pool thread and posts the list changes to the
 * WPF dispatcher. Setting _searchCriteria to null forces the next build to search even when the
 * filters are unchanged. The static helpers decide whether member promotions apply, react to
 * membership expiry in a fixed early-morning window, and activate recently saved temporary font
 * files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using EvriVio.FontLogic;
using EvriVio.FontLogic.Info;
using EvriVio.FontLogic.Service;
using EvriVio.FontLogic.Utils;
using EvriVio.Client.Entity;
using System.Windows;
using EvriVio.Client.View;
using EvriVio.Client.UIInteraction;
using System.Threading;
using System.Globalization;
using EvriVio.Client.View.Member;
using static EvriVio.Client.Service.MainService;
using System.Windows.Threading;
using System.Threading.Tasks;

namespace EvriVio.Client.ViewModel
{
    /// <summary>
    /// View model for the member font tab; the font list and loading flags come from
    /// FontListViewModel.
    /// </summary>
    public class MemberFontViewModel : FontListViewModel
    {
        /// <summary>
        /// Set to false only by SearchDefaultFont, when the filtered query returned no rows and the
        /// fallback list is shown instead.
        /// </summary>
        private bool _hasData = true;
        /// <summary>
        /// Holds the criteria of the last search issued; CombinationSQL compares new criteria
        /// against it to skip repeated queries, and SearchData reads it when its work item runs.
        /// </summary>
        SearchCriteria _searchCriteria = new SearchCriteria()
        {
            Conditions = " and marketing like '%,vip,%' "
        };
        ScreeningCondition _condition = new ScreeningCondition();
        bool _isScreeningShow = false;
        /// <summary>
        /// Polls the user data after a MemberUserDataRefresh message; _memberRefreshTimes is the
        /// number of ticks still allowed to call UserRefresh.
        /// </summary>
        DispatcherTimer _memberRefreshTimer = new DispatcherTimer();
        int _memberRefreshTimes = 6;
        /// <summary>
        /// Serialises the pool-thread part of SearchData so one search's query and dispatcher posts
        /// finish before another begins.
        /// </summary>
        private readonly object _searchLock = new object();

        public MemberFontViewModel() {
            VMType = FontListVMType.Member;
            // The second argument is MvvmLight's keepTargetAlive flag, passed as false here.
            Login = new RelayCommand(() => {
                MainViewModel.UserLogin();
            }, false);
            // Unchecks every tag and then rebuilds the query; ResetScreen alone never triggers a
            // search.
            Reset = new RelayCommand(() =>
            {
                ResetScreen();
                CombinationSQL();
            });

            // On login and logout the filter panel is rebuilt from the current user's condition;
            // Init(condition) ends in CombinationSQL, so a search follows.
            Messenger.Default.Register<object>(this, MessageToken.UserLogin, sender => {
                MemberPayTipsJust();
                Init(FontPlusUser.GetInstance().Condition);
            });
            Messenger.Default.Register<object>(this, MessageToken.UserLogout, sender => {
                // Logging out cancels any pending member data polling.
                _memberRefreshTimer.Stop();
                MemberPayTipsJust();
                Init(FontPlusUser.GetInstance().Condition);
            });
            // A value of 1 also refreshes the pay tips; every value stops the polling timer, so a
            // completed refresh ends the polling early.
            Messenger.Default.Register<int>(this, MessageToken.UserRefresh, sender =>
            {
                switch (sender)
                {
                    case 1:
                        MemberPayTipsJust();
                        break;
                }
                _memberRefreshTimer.Stop();
            });
            Messenger.Default.Register<object>(this, MessageToken.ScreeningConditionRefresh, sender => {
                Init(FontPlusUser.GetInstance().Condition);
            });
            // Restarts polling with a fresh budget of 6 ticks and refreshes once immediately, so
            // there are at most 7 refreshes in total.
            Messenger.Default.Register<object>(this, MessageToken.MemberUserDataRefresh, sender => {
                _memberRefreshTimes = 6;
                _memberRefreshTimer.Start();
                FontPlusUser.GetInstance().UserRefresh();
            });
            Messenger.Default.Register<object>(this, MessageToken.SettingsChanging, sortMode =>
            {
                // Clearing the stored criteria defeats the equality check in CombinationSQL, so
                // the list is re-queried even with unchanged filters.
                _searchCriteria = null;
                CombinationSQL();
            });
            Messenger.Default.Register<object>(this, MessageToken.FontActivateRefresh, sortMode =>
            {
                // No re-query happens while Condition.TabList is empty.
                if (Condition.TabList.Count == 0)
                {
                    return;
                }
                _searchCriteria = null;
                CombinationSQL();
            });

            // Six ticks at 20 seconds each let the polling run for up to two minutes before
            // MemberRefreshTimer_Tick stops it.
            _memberRefreshTimer.Interval = TimeSpan.FromSeconds(20);
            _memberRefreshTimer.Tick += MemberRefreshTimer_Tick;
        }

        public RelayCommand Login { get; private set; }
        public Action<bool> OnScreeningShow = null;
        public bool IsScreeningShow
        {
            get { return _isScreeningShow; }
            // OnScreeningShow is invoked only when the value actually changes, and before the new
            // value is stored.
            set
            {
                if (_isScreeningShow != value)
                    OnScreeningShow(value);
                _isScreeningShow = value;
                RaisePropertyChanged(() => IsScreeningShow);
            }
        }
        public bool HasData
        {
            get { return _hasData; }
            set
            {
                _hasData = value;
                RaisePropertyChanged(() => HasData);
            }
        }
        public ScreeningCondition Condition
        {
            get { return _condition; }
            set
            {
                _condition = value;
                RaisePropertyChanged(() => Condition);
            }
        }
        public RelayCommand BaseCheck { get; set; }
        public RelayCommand Reset { get; private set; }
        /// <summary>
        /// Resets HasData to true so the empty state stays hidden until the new results decide it.
        /// </summary>
        private void ClearPage()
        {
            FontList.Clear();
            HasData = true;
        }
        public void SearchData(object other = null)
        {
            try
            {
                WaitCallback searchData = (object a) =>
                {
                    // A pool thread has no synchronization context, so a dispatcher context is
                    // installed here; every SynchronizationContext.Current.Post below, including
                    // the one in SearchDefaultFont, then runs on the UI thread.
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    // One search posts all its work before the next starts, so their posts do not interleave.
                    lock (_searchLock)
                    {
                    try
                    {
                        DataTable dt = new DataTable();
                        // Reads _searchCriteria when the work item runs, not when it was queued,
                        // so a later CombinationSQL can change which query runs.
                        dt = LocalDB.GetFontData(_searchCriteria);

                        // The dispatcher runs posts in order, so this clear always happens before
                        // the Add posted below for the same search.
                        SynchronizationContext.Current.Post(pl => {
                            ClearPage();
                        }, null);

                        try
                        {
                            if (other != null)
                            {
                                SearchCriteria sc = (SearchCriteria)other;
                                int cnt = LocalDB.GetFontCount(sc);

                                CopyrightText = "所选筛选项中包含" + sc.Keyword.Replace("字体", "") + "字体" + cnt.ToString() + "个，满足筛选条件字体" + dt.Rows.Count.ToString() + "个";
                            }
                            else
                            {
                                CopyrightText = "";
                            }
                        }
                        catch (Exception ex)
                        {
                            CopyrightText = "";
                            LoggerHelper.WriteError(ex.ToString(), "字体版权数据查找错误", "字体展示", ErrorLevel.Default, FontPlusUser.GetInstance().Token);
                        }

                        if (dt.Rows.Count > 0)
                        {
                            SynchronizationContext.Current.Post(pl => {
                                Add(dt);
                                HasData = true;
                                // When the result is a single family entry, it is expanded
                                // straight away so its member fonts show without a click.
                                if (FontList.Count == 1 && FontList[0].CurrentFontType == FontType.FamilyFont)
                                {
                                    FontList[0].FontFamilyIsExpanded = true;
                                    FontExpand(FontList[0]);
                                }
                            }, null);
                        }
                        else
                        {
                            // The no-result branch stays inside the lock on the pool thread and
                            // uses the dispatcher context installed above.
                            SearchDefaultFont();
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerHelper.WriteError(ex.ToString(), "字体图片显示错误", "字体展示", ErrorLevel.Default);
                    }
                    }
                };
                // Errors inside the work item are caught by the inner handlers; this outer catch
                // only covers queuing the item.
                ThreadPool.QueueUserWorkItem(searchData);
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "字体数据查找错误", "字体展示", ErrorLevel.Default);
            }
        }
        /// <summary>
        /// Fallback list: keeps the Ids and Field of the current criteria (recommended ids or
        /// web-activated fonts) but drops all category conditions, and marks HasData false so the
        /// view can show its empty-filter state.
        /// </summary>
        private void SearchDefaultFont()
        {
            DataTable dt = new DataTable();
            SearchCriteria sc = new SearchCriteria()
            {
                SearchMode = SearchMode.DbLike,
                Ids = _searchCriteria.Ids,
                Field = _searchCriteria.Field,
                Conditions = " and marketing like '%,vip,%' "
            };
            dt = LocalDB.GetFontData(sc);
            SynchronizationContext.Current.Post(pl =>
            {
                HasData = false;
                Add(dt);
            }, null);
        }
        /// <summary>
        /// Public entry point: loads only when the list is still empty; a populated list just
        /// clears the loading flags.
        /// </summary>
        public void Init()
        {
            IsLoadingData = true;
            MemberPayTipsJust();
            Task.Factory.StartNew(() => {
                try
                {
                    if (FontList.Count == 0)
                    {
                        // With a stored screening condition the filters are rebuilt, which
                        // searches through CombinationSQL; without one the initial vip-only
                        // criteria is searched directly.
                        if (FontPlusUser.GetInstance().Condition != null)
                            Init(FontPlusUser.GetInstance().Condition);
                        else
                            SearchData();
                    }

                    // Both paths above only queue work, so these flags are cleared before the
                    // search results arrive.
                    FirstLoad = false;
                    IsLoadingData = false;
                }
                catch (Exception ex)
                {
                    LoggerHelper.WriteError(ex.ToString(), "会员商用初始化错误", "会员商用", ErrorLevel.Default);
                    FirstLoad = true;
                    IsLoadingData = false;
                }
            });
        }
        /// <summary>
        /// Rebuilds the filter categories from the given condition; all changes are posted to the
        /// dispatcher because the collections are bound to the view.
        /// </summary>
        private void Init(ScreeningCondition condition)
        {
            WaitCallback loadScreening = (object a) =>
            {
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl => {
                    Condition.CategoryList.Clear();
                    Condition.TabList.Clear();
                    IsScreeningShow = false;
                    // Nulling the stored criteria ensures the CombinationSQL at the end of the
                    // rebuild always searches.
                    _searchCriteria = null;
                    foreach (ScreeningCategory item in condition.CategoryList)
                    {
                        // Categories without data are dropped entirely, so they never appear in
                        // Condition.CategoryList.
                        if (item.Data != null && item.Data.Count > 0)
                        {
                            ScreeningCategory csc = new ScreeningCategory();
                            csc.ClassName = item.ClassName;
                            csc.ClassKey = item.ClassKey;
                            csc.FoldLine = item.FoldLine;
                            csc.ClassConnector = item.ClassConnector;
                            csc.DataConnector = item.DataConnector;
                            csc.OnRefresh = CombinationSQL;

                            foreach (ScreeningKeyValuePair data in item.Data)
                            {
                                // Tags not visible in member page mode are left out of the copy.
                                if (!data.TagVisbilityJust(ScreeningPageMode.Member))
                                {
                                    continue;
                                }
                                ScreeningKeyValuePair skvp = new ScreeningKeyValuePair();
                                // Each tag is copied into a new object, so checking tags here does
                                // not change the source condition's tags.
                                LanvaVex.CopyValue(data, skvp);
                                skvp.OnChecking += (string tagid, bool ischecked) =>
                                {
                                    if (csc.ClassKey == "copyright" && ischecked)
                                    {
                                        foreach (var item2 in csc.Data)
                                        {
                                            if (item2.tagid != tagid)
                                            {
                                                item2.IsChecked = false;
                                            }
                                        }
                                    }
                                    CombinationSQL();
                                };

                                csc.Data.Add(skvp);
                            }

                            Condition.CategoryList.Add(csc);
                        }
                    }

                    // One query build after all categories are added; per-tag changes later
                    // trigger their own builds.
                    CombinationSQL();
                }, null);
            };
            ThreadPool.QueueUserWorkItem(loadScreening);
        }
        /// <summary>
        /// Ignores both arguments and just rebuilds the query; the signature matches a tag-change
        /// callback.
        /// </summary>
        private void CombinationSQL(string tagId, bool isChecked)
        {
            CombinationSQL();
        }
        /// <summary>
        /// Runs on a task. Starting from the vip marketing clause, each category appends its own
        /// conditions through item.CombinationSQL. It then adds sorting and id lists, and searches
        /// only if the result differs from the stored criteria.
        /// </summary>
        private void CombinationSQL()
        {
            Task.Factory.StartNew(() =>
            {
                SearchCriteria searchCriteria = new SearchCriteria()
                {
                    SearchMode = SearchMode.DbLike,
                    Conditions = " and marketing like '%,vip,%' "
                };
                try
                {
                    SearchCriteria copyrightCriteria = null;
                    foreach (var item in Condition.CategoryList)
                    {
                        if (item.ClassKey == "copyright")
                        {
                            if (item.Data.FirstOrDefault(c => c.IsChecked) != null)
                            {
                                //有选中的版权
                                ScreeningKeyValuePair skvp = item.Data.First(c => c.IsChecked);
                                copyrightCriteria = new SearchCriteria()
                                {
                                    SearchMode = SearchMode.DbLike,
                                    Conditions = " and marketing like '%,vip,%' "
                                };
                                // Example: tagid ab produces " and ( tags like '%,ab,%' )"; single
                                // quotes in the id are doubled so they stay inside the SQL
                                // literal.
                                copyrightCriteria.Conditions += " and ( tags like '%," + (skvp.tagid ?? "").Replace("'", "''") + ",%' )";
                                copyrightCriteria.Keyword = skvp.tagname;
                            }
                        }
                        searchCriteria = item.CombinationSQL(searchCriteria);
                    }

                    // HasCondition is true only if the categories added text beyond the base
                    // clause; exactly the base clause leaves an empty string and means no filters.
                    if (string.IsNullOrEmpty(searchCriteria.Conditions.Replace(" and marketing like '%,vip,%' ", "")))
                    {
                        HasCondition = false;
                    }
                    else
                    {
                        HasCondition = true;
                    }

                    if (HasCondition)
                    {
                        searchCriteria.SortOrder += " heat asc";
                        if (!string.IsNullOrEmpty(FontPlusUser.GetInstance().Token))
                        {
                            // Ids and Field are appended in pairs, one field name per id
                            // expression; this pair applies only to a logged-in user with the
                            // web-active-font setting on.
                            if (Config.GetInstance().IsShowWebActiveFont == "1")
                            {
                                searchCriteria.Ids.Add(FontPlusUser.GetInstance().SelfWebActivateFontSQL);
                                searchCriteria.Field.Add("fontid");
                            }
                        }
                    }
                    else
                    {
                        // With no filters the list is limited to the recommended ids of the user's
                        // vip tab; First throws if there is no such tab, and the catch below logs
                        // it and no search runs.
                        ScreeningKeyValuePair skvp = FontPlusUser.GetInstance().Condition.TabList.First(c => c.tagid == "vip");

                        string id = skvp.GetRecommendIds();
                        if (!string.IsNullOrEmpty(id))
                        {
                            searchCriteria.Ids.Add(id);
                            searchCriteria.Field.Add("fontid");
                        }
                    }
                    // Identical criteria mean the current list is already right, so nothing is
                    // queried.
                    if (_searchCriteria != null && CloudFontViewModel.SearchCriteriaEquals(searchCriteria, _searchCriteria))
                        return;
                    // Stored before SearchData so that its work item reads this criteria.
                    _searchCriteria = searchCriteria;
                    if (copyrightCriteria != null)
                    {
                        SearchData(copyrightCriteria);
                    }
                    else
                        SearchData();
                }
                catch (Exception ex)
                {
                    LoggerHelper.WriteError(ex.ToString(), "SQL拼写错误", "字体展示", ErrorLevel.Default, FontPlusUser.GetInstance().Token);
                }
            });
        }
        /// <summary>
        /// Clears the checks in every category without querying; callers follow it with
        /// CombinationSQL.
        /// </summary>
        private void ResetScreen()
        {
            foreach (var cate in Condition.CategoryList)
            {
                cate.ClearAll();
            }
        }
        /// <summary>
        /// Like the Reset command, but it also hides the screening panel first.
        /// </summary>
        public void ResetAll()
        {
            IsScreeningShow = false;
            ResetScreen();
            CombinationSQL();
        }

        /// <summary>
        /// True only when VersionHandle is 2 and the tip named by activitykey has a positive day
        /// count and an end date, if one is given, still ahead. The remaining days are rounded to
        /// the nearest whole number: an end 0.4 days away gives 0 and false, while 1.6 days gives 2
        /// and true. A parse failure is logged and gives false.
        /// </summary>
        static bool HasMemberActivity(string activitykey)
        {
            if (FontPlusUser.GetInstance().VersionHandle != 2)
                return false;
            if (FontPlusUser.GetInstance().MemberActivityTipsList.Count == 0)
                return false;
            try
            {
                int index = FontPlusUser.GetInstance().MemberActivityTipsList.FindIndex(m => m.name == activitykey);
                if (index < 0)
                {
                    return false;
                }
                if (FontPlusUser.GetInstance().MemberActivityTipsList[index].day > 0)
                {
                    if (!string.IsNullOrEmpty(FontPlusUser.GetInstance().MemberActivityTipsList[index].end_date))
                    {
                        var dtFormat = new DateTimeFormatInfo();
                        dtFormat.ShortDatePattern = "yyyy-MM-dd";
                        int leftDays = Convert.ToInt32(Convert.ToDateTime(FontPlusUser.GetInstance().MemberActivityTipsList[index].end_date, dtFormat).Subtract(DateTime.Now).TotalDays);
                        if (leftDays <= 0)
                            return false;
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "会员活动时间错误", "会员模块", ErrorLevel.Default, FontPlusUser.GetInstance().Token);
                return false;
            }
        }
        /// <summary>
        /// Without a token the new_user tip decides. Otherwise activity types 1 and 5 use new_user,
        /// types 2 and 3 use old_user, and any other type is false.
        /// </summary>
        public static bool HasMemberActivity()
        {
            if (FontPlusUser.GetInstance().VersionHandle != 2)
                return false;
            if (string.IsNullOrEmpty(FontPlusUser.GetInstance().Token))
            {
                return HasMemberActivity("new_user");
            }

            switch (FontPlusUser.GetInstance().MemberActivityType)
            {
                case 1:
                    return HasMemberActivity("new_user");
                case 5:
                    return HasMemberActivity("new_user");
                case 2:
                    return HasMemberActivity("old_user");
                case 3:
                    return HasMemberActivity("old_user");
                default:
                    return false;
            }
        }
        /// <summary>
        /// Uses the same type-to-tip mapping as HasMemberActivity but returns the tip's day count
        /// without checking its end date; without a token it returns 0.
        /// </summary>
        public static int GetMemberActivityDays()
        {
            if (FontPlusUser.GetInstance().VersionHandle != 2)
                return 0;
            if (string.IsNullOrEmpty(FontPlusUser.GetInstance().Token))
            {
                return 0;
            }
            switch (FontPlusUser.GetInstance().MemberActivityType)
            {
                case 1:
                    int index5 = FontPlusUser.GetInstance().MemberActivityTipsList.FindIndex(m => m.name == "new_user");
                    if (index5 < 0)
                        return 0;
                    return FontPlusUser.GetInstance().MemberActivityTipsList[index5].day;
                case 5:
                    int index1 = FontPlusUser.GetInstance().MemberActivityTipsList.FindIndex(m => m.name == "new_user");
                    if (index1 < 0)
                        return 0;
                    return FontPlusUser.GetInstance().MemberActivityTipsList[index1].day;
                case 2:
                    int index2 = FontPlusUser.GetInstance().MemberActivityTipsList.FindIndex(m => m.name == "old_user");
                    if (index2 < 0)
                        return 0;
                    return FontPlusUser.GetInstance().MemberActivityTipsList[index2].day;
                case 3:
                    int index3 = FontPlusUser.GetInstance().MemberActivityTipsList.FindIndex(m => m.name == "old_user");
                    if (index3 < 0)
                        return 0;
                    return FontPlusUser.GetInstance().MemberActivityTipsList[index3].day;
                default:
                    return 0;
            }
        }
        /// <summary>
        /// Returns true only when a window was actually shown. Members (MemberJust above 0) never
        /// see one. Anonymous users get the new-user window. Logged-in users get the old-user
        /// window only for types 1 and 2 and only when loginWithoutActivity is false, so types 5
        /// and 3 return false even with an active promotion.
        /// </summary>
        public static bool ShowMemberActivityWindow(bool loginWithoutActivity = false, LoginOrigin origin = LoginOrigin.Default)
        {
            if (FontPlusUser.GetInstance().MemberJust() > 0)
            {
                return false;
            }
            if (HasMemberActivity())
            {
                if (string.IsNullOrEmpty(FontPlusUser.GetInstance().Token))
                {
                    NewUserMemberActivityWindow.ShowNewUserMemberActivity();
                }
                else
                {
                    if ((FontPlusUser.GetInstance().MemberActivityType == 1 || FontPlusUser.GetInstance().MemberActivityType == 2) && !loginWithoutActivity)
                    {
                        OldUserMemberActivityWindow.ShowOldUserMemberActivity(origin);
                    }
                    else
                        return false;
                }
                return true;
            }
            return false;
        }
        public static void MemberTimeout()
        {
            // Acts only when BaseDate falls between 02:06 and 02:14 with seconds 30 to 40, so a
            // caller that polls often still triggers this check only a few times a day.
            if (FontPlusUser.GetInstance().BaseDate.Hour == 2 && FontPlusUser.GetInstance().BaseDate.Minute > 5
                    && FontPlusUser.GetInstance().BaseDate.Minute < 15 && FontPlusUser.GetInstance().BaseDate.Second >= 30
                    && FontPlusUser.GetInstance().BaseDate.Second <= 40)
            {
                FontPlusUser.GetInstance().RefreshBaseTime();

                // The base time is refreshed and checked again so that a corrected clock outside
                // hour 2 skips the expiry handling.
                if (FontPlusUser.GetInstance().BaseDate.Hour != 2)
                    return;
                var dtFormat = new DateTimeFormatInfo();
                dtFormat.ShortDatePattern = "yyyy-MM-dd";
                // Example: an expiry date of the previous day at midnight and a BaseDate of 02:10
                // give about 1.09 days, rounded to 1, so the membership counts as expired; an
                // expiry of the same day gives 0 and nothing happens.
                int leftDays = Convert.ToInt32(FontPlusUser.GetInstance().BaseDate.Subtract(Convert.ToDateTime(FontPlusUser.GetInstance().MemberUserExpire, dtFormat)).TotalDays);
                if (leftDays >= 1)
                {
                    // Logging, the user refresh and deactivating all fonts are posted to the UI
                    // thread through a dispatcher context installed on the pool thread.
                    WaitCallback memberOut = (o) =>
                    {
                        SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                        SynchronizationContext.Current.Post(pl => {
                            LoggerHelper.WriteBehavior(InfoBehavior.member_out, "会员过期");
                            FontPlusUser.GetInstance().UserRefresh();
                            DataUpdateViewModel.UnActiveAllFont();
                        }, null);
                    };
                    ThreadPool.QueueUserWorkItem(memberOut);
                }
            }
        }
        /// <summary>
        /// Needs an active nav_memer_trial tip (positive day count and end date not passed) and
        /// then the matching user tip. Unlike HasMemberActivity, logged-in users qualify only for
        /// activity types 1 and 2.
        /// </summary>
        public static bool IsShowMemberActivityButton()
        {
            if (FontPlusUser.GetInstance().MemberActivityTipsList.Count == 0)
                return false;
            try
            {
                int index1 = FontPlusUser.GetInstance().MemberActivityTipsList.FindIndex(m => m.name == "nav_memer_trial");
                if (index1 < 0)
                {
                    return false;
                }
                if (FontPlusUser.GetInstance().MemberActivityTipsList[index1].day > 0)
                {
                    if (!string.IsNullOrEmpty(FontPlusUser.GetInstance().MemberActivityTipsList[index1].end_date))
                    {
                        var dtFormat = new DateTimeFormatInfo();
                        dtFormat.ShortDatePattern = "yyyy-MM-dd";
                        int leftDays = Convert.ToInt32(Convert.ToDateTime(FontPlusUser.GetInstance().MemberActivityTipsList[index1].end_date, dtFormat).Subtract(DateTime.Now).TotalDays);
                        if (leftDays <= 0)
                            return false;
                    }

                    if (string.IsNullOrEmpty(FontPlusUser.GetInstance().Token))
                    {
                        return HasMemberActivity("new_user");
                    }
                    if (FontPlusUser.GetInstance().MemberActivityType == 1)
                    {
                        return HasMemberActivity("new_user");
                    }
                    if (FontPlusUser.GetInstance().MemberActivityType == 2)
                    {
                        return HasMemberActivity("old_user");
                    }
                    return false;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "会员活动时间错误", "会员模块", ErrorLevel.Default, FontPlusUser.GetInstance().Token);
                return false;
            }
        }

        /// <summary>
        /// Scans the local temp folder for files created in the last 30 days, newest first, and
        /// parses each as a font. Fonts marked vip in the local database are kept only for members;
        /// all other parsed fonts are kept. The newest 100 are activated through FontReplacer.
        /// </summary>
        public static void ActiveMemberFont()
        {
            try
            {
                DirectoryInfo dinfo = new DirectoryInfo(LocalTemp.GetLocalTempPath());
                // Today at midnight minus 30 days is the cut-off, so a file created earlier today
                // or 29 days ago is included.
                List<FileInfo> fileList = dinfo.GetFiles().Where(f=>f.CreationTime>=DateTime.Today.AddDays(-30)).OrderByDescending(f1 => f1.CreationTime).ToList();
                List<string> importList = new List<string>();
                foreach (FileInfo fileInfo in fileList)
                {
                    try
                    {
                        // Files removed since the listing are skipped; errors while refreshing the
                        // file info are ignored and the file is still parsed.
                        fileInfo.Refresh();
                        if (!fileInfo.Exists)
                        {
                            continue;
                        }
                    }
                    catch { }
                    FontLogic.Utils.TTFParser ttfData = new FontLogic.Utils.TTFParser();
                    ttfData.Parse(fileInfo);

                    // A file is treated as a font only if it yields properties and non-blank
                    // family and PostScript names.
                    if (ttfData != null && ttfData.FontProperties.Count > 0 && !string.IsNullOrWhiteSpace(ttfData.FontName) && !string.IsNullOrWhiteSpace(ttfData.PostscriptName))
                    {
                        // The marketing field is looked up by PostScript name; an empty result
                        // counts as not vip, so unknown fonts are imported.
                        string tagField = LocalDB.GetFontField("ps_name", ttfData.PostscriptName, "marketing");
                        if (!string.IsNullOrEmpty(tagField) && tagField.Contains(",vip,"))
                        {
                            if(FontPlusUser.GetInstance().MemberJust()>0)
                            {
                                importList.Add(fileInfo.FullName);
                                FontPlusUser.GetInstance().TempFontFileNameList.Add(fileInfo.Name);
                            }
                        }
                        else
                        {
                            importList.Add(fileInfo.FullName);
                            FontPlusUser.GetInstance().TempFontFileNameList.Add(fileInfo.Name);
                        }
                    }
                }
                // Because the list is sorted newest first, removing from the end down to index 100
                // keeps the 100 newest files.
                if (importList.Count > 100)
                {
                    for (int i = importList.Count - 1; i >= 100; i--)
                    {
                        importList.RemoveAt(i);
                        FontPlusUser.GetInstance().TempFontFileNameList.RemoveAt(i);
                    }
                }
                FontLogic.Utils.FontReplacer.ActiveFont(importList);
            }
            catch (Exception ex)
            {
                FontLogic.Utils.LoggerHelper.WriteError(ex.ToString(), "激活免安装字体错误", "初始化", ErrorLevel.Default, FontPlusUser.GetInstance().Token, "");
            }
        }
        /// <summary>
        /// Each tick uses up one of the remaining refreshes; once none are left, the next tick
        /// stops the timer without refreshing.
        /// </summary>
        void MemberRefreshTimer_Tick(object sender, EventArgs e)
        {
            if (_memberRefreshTimes > 0)
            {
                _memberRefreshTimes--;
                FontPlusUser.GetInstance().UserRefresh();
            }
            else
                _memberRefreshTimer.Stop();
        }
    }
}
