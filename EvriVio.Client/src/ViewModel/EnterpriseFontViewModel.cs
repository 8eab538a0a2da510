/*
 * Presents the enterprise-licensed font list. It fetches the enterprise package data for the
 * current user's token, builds screening categories, and fills FontList with either the purchased
 * or the unpurchased fonts. Init(ScreeningCondition) runs Init on a pool thread to load the
 * package JSON. It then rebuilds Condition on the UI dispatcher from the passed condition, adds
 * the enterprise user's own categories and the personal-tag category, and starts a search. Every
 * filter change ends in CombinationSQL, which folds the categories into a SearchCriteria on a task
 * and calls SearchData; SearchData queries the local database off the UI thread and posts the
 * results back, and a version counter lets only the latest search touch FontList. _enterpriseData,
 * the id lists on the FontPlusUser singleton and _searchCriteria are shared by all of these steps.
 */
using EvriVio.Client.Controls;
using EvriVio.Client.Entity;
using EvriVio.Client.UIInteraction;
using EvriVio.GeneralTools.StaticMethod;
using EvriVio.FontLogic.Info;
using EvriVio.FontLogic.Service;
using EvriVio.FontLogic.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Net;

namespace EvriVio.Client.ViewModel
{
    /// <summary>
    /// 企业商用界面的字体列表
    /// </summary>
    public class EnterpriseFontViewModel : FontListViewModel
    {
        /// <summary>
        /// Download link for the purchased package; the next field holds the link for the
        /// unpurchased one. DownloadFromHtml picks one of them by IsPaid and treats an empty value
        /// as not available yet.
        /// </summary>
        private string _downloadUrl = "";
        private string _unPaidDownloadUrl = "";
        private string _vipCompany = "";
        /// <summary>
        /// Chooses which half of the enterprise data is listed: true uses font_ids and fonts, false
        /// uses unfont_ids and unfonts. It starts true, and Init sets it false only when there are
        /// unpurchased fonts but no purchased ones.
        /// </summary>
        private bool _isPaid = true;
        private bool _isAdddingData = false;
        /// <summary>
        /// Parsed response of the enterprise-fonts request. It stays null until GetEnterpriseData
        /// parses a response, and Clear resets it to null, which IsDataLoaded reports as a failed
        /// load. SearchData reads its id strings and font arrays.
        /// </summary>
        private JObject _enterpriseData = null;

        private int _paidFontsCount = 0;
        private int _unPaidFontsCount = 0;
        private string _labelContent = "";
        private bool _hasData = true;

        public bool IsPageOnShow { get; set; } = true;//该页面是否在展示着
        private ScreeningCondition _condition = new ScreeningCondition();//筛选条件

        private bool _isScreeningShow = false;//筛选条件是否展示
        /// <summary>
        /// Called by the IsScreeningShow setter with the new value, only when the value actually
        /// changes.
        /// </summary>
        public Action<bool> OnScreeningShow = null;
        /// <summary>
        /// Init invokes this and OnNoPaidData on every load, passing true when that side's count is
        /// zero and false otherwise.
        /// </summary>
        public Action<bool> OnNoUnPaidData = null;//只有已购买的数据中不为空，没有未购买的数据时，执行该委托
        public Action<bool> OnNoPaidData = null;//只有未购买的数据不为空，没有已购买的数据时， 执行该委托

        /// <summary>
        /// Criteria last built by CombinationSQL. Setting it to null makes the next CombinationSQL
        /// search even when the page is hidden and the conditions are unchanged. SearchData
        /// replaces null with an empty SearchCriteria.
        /// </summary>
        private SearchCriteria _searchCriteria = null;//页面最近的筛选标签

        /// <summary>
        /// Number of enterprise user screening categories inserted at the front of
        /// Condition.CategoryList. InitSelfTagOfCondition uses it as the insert index of the
        /// personal-tag category and does nothing while it is zero.
        /// </summary>
        private int _vipSelfConditionCount = 0;//个人的标签个数

        /// <summary>
        /// Incremented atomically by each SearchData call. The posted UI work compares its captured
        /// value with the current one and drops itself when a newer search has started.
        /// </summary>
        private int _searchVersion = 0;//最近一次搜索的序号

        private WebInteraction _webInteraction = new WebInteraction();//web 交互类

        /// <summary>
        /// Wires the commands and subscribes to messenger notifications, so tag edits, collection
        /// changes, condition refreshes and sort or activation changes each rebuild the matching
        /// part of the screen.
        /// </summary>
        public EnterpriseFontViewModel()
        {
            VMType = FontListVMType.Enterprise;
            Download = new RelayCommand(DownloadFromHtml);
            // Reset unchecks every tag in every category and then rebuilds the criteria, which
            // runs the search again.
            Reset = new RelayCommand(() => { ResetScreen(); CombinationSQL(); });

            //添加个人标签至筛选条件
            Messenger.Default.Register<object>(this, MessageToken.FontTagChange, (sender) => { InitSelfTagOfCondition(); });
            Messenger.Default.Register<object>(this, MessageToken.FontTagCreate, (sender) => { InitSelfTagOfCondition(); });
            Messenger.Default.Register<object>(this, MessageToken.FontTagEdit, (sender) => { InitSelfTagOfCondition(); });
            Messenger.Default.Register<object>(this, MessageToken.FontTagMove, (sender) => { InitSelfTagOfCondition(); });
            // Deleting a tag also rebuilds the whole personal-tag category; the tag id that is
            // passed in is not used.
            Messenger.Default.Register<string>(this, MessageToken.FontTagDel, (fonttagId) => { InitSelfTagOfCondition(); });

            // Only the ids of the existing personal-tag entries are rewritten; the category itself
            // is kept.
            Messenger.Default.Register<int>(this, MessageToken.ChangeFontCollected, (fontId) => { RefreshFontidOfSelfTagInCondition(); });//字体状态改变时，刷新个人标签

            // Reloads everything from the condition held on the FontPlusUser singleton through
            // Init(ScreeningCondition).
            Messenger.Default.Register<object>(this, MessageToken.ScreeningConditionRefresh, (sender) => { Init(FontPlusUser.GetInstance().Condition); });

            #region 排序方式的改变所触发的事件
            Messenger.Default.Register<Object>(this, MessageToken.SettingsChanging, (sortMode) => 
            {
                // Clearing _searchCriteria before recombining makes CombinationSQL skip its
                // unchanged-criteria shortcut, so the list is searched again under the new
                // setting.
                _webInteraction.SelfWebActivateFontCollationWithoutFamily(false);
                _searchCriteria = null; CombinationSQL(); 
            });//排序方式的改变 

            Messenger.Default.Register<Object>(this, MessageToken.FontActivateRefresh, (sortMode) => 
            {
                // Follows the same path as a sort change: the web activation data is refreshed
                // with false, and nulling _searchCriteria forces a new search.
                _webInteraction.SelfWebActivateFontCollationWithoutFamily(false);
                _searchCriteria = null; CombinationSQL(); 
            });//字体激活方式的改变  
            #endregion
        }

        /// <summary>
        /// 企业商用授权的字体包数据,是否已购买
        /// </summary>
        public bool IsPaid { get { return _isPaid; } set { _isPaid = value; RaisePropertyChanged(() => IsPaid); } }
        /// <summary>
        /// 企业商用授权的字体包数据,授权的企业名称
        /// </summary>
        public string VipCompany { get { return _vipCompany; } set { _vipCompany = value; RaisePropertyChanged(() => VipCompany); } }
        /// <summary>
        /// 企业商用授权的字体包数据,已购买的字体包个数
        /// </summary>
        public int PaidFontsCount { get { return _paidFontsCount; } set { _paidFontsCount = value; RaisePropertyChanged(() => PaidFontsCount); } }
        /// <summary>
        /// 企业商用授权的字体包数据,未购买的字体包个数
        /// </summary>
        public int UnPaidFontsCount { get { return _unPaidFontsCount; } set { _unPaidFontsCount = value; RaisePropertyChanged(() => UnPaidFontsCount); } }
        /// <summary>
        /// 企业商用授权的字体包数据说明内容
        /// </summary>
        public string LabelContent { get { return _labelContent; } set { _labelContent = value; RaisePropertyChanged(() => LabelContent); } }

        /// <summary>
        /// 筛选条件是否展示
        /// </summary>
        public bool IsScreeningShow
        {
            get { return _isScreeningShow; }
            set
            {
                // The callback fires only on a real change and before the field is updated, so
                // during the call the getter still returns the old value.
                if (_isScreeningShow != value)
                    OnScreeningShow(value);
                _isScreeningShow = value;
                RaisePropertyChanged(() => IsScreeningShow);
            }
        }

        /// <summary>
        /// 是否存在数据
        /// </summary>
        public bool HasData { get { return _hasData; } set { _hasData = value; RaisePropertyChanged(() => HasData); } }


        /// <summary>
        /// 筛选条件
        /// </summary>
        public ScreeningCondition Condition { get { return _condition; } set { _condition = value; RaisePropertyChanged(() => Condition); } }

        /// <summary>
        /// 字体下载
        /// </summary>
        public RelayCommand Download { get; }
        /// <summary>
        /// 重置命令
        /// </summary>
        public RelayCommand Reset { get; }
        #region 私有函数
        /// <summary>
        /// 增加数据
        /// </summary>
        /// <param name="fonts"></param>
        private void Add(List<LanvaVex> fonts)
        {
            // An empty list adds nothing.
            if (fonts.Count == 0) return;
            fonts.ForEach(font =>
            {
                // Each entry becomes a fresh LanvaVex typed as an enterprise special font, drawn
                // with a fixed system font, showing its name as preview text and marked as not
                // collectable. Only the id, the names and the download URL are copied from the
                // input.
                LanvaVex newfont = new LanvaVex() { CurrentFontType = FontType.EnterpriseSpecialFont };
                newfont.FontId = font.FontId;
                newfont.FontName = font.FontName;
                newfont.FontPsName = font.FontPsName;
                newfont.FontDisplayName = font.FontName;
                newfont.FontSystemName = "Microsoft YaHei";
                newfont.FontDisplayText = font.FontName;
                newfont.FontDownloadUrl = font.FontDownloadUrl;
                newfont.CanCollect = false;
                FontList.Add(newfont);
            });
        }
        /// <summary>
        /// 获取企业商用字体数据
        /// </summary>
        private void GetEnterpriseData()
        {
            // The request runs synchronously on the calling thread, which is a pool thread when
            // reached through Init(ScreeningCondition). A failure in this call is outside the try
            // and propagates to Init.
            string result = Proxy.GetEnterpriseFonts(FontPlusUser.GetInstance().Token);
            try
            {
                _enterpriseData = JObject.Parse(result);

                #region 授权的相关信息
                // A non-empty content field becomes the description stored in the user's VIP info.
                if (_enterpriseData["content"] != null && !string.IsNullOrEmpty(_enterpriseData["content"].ToString()))
                {
                    FontPlusUser.GetInstance().VipInfo.Describe = _enterpriseData["content"].ToString();//个人中心页面的说明
                }

                if (_enterpriseData["download_url"] != null)
                    _downloadUrl = _enterpriseData["download_url"].ToString();
                else
                    _downloadUrl = "";
                // The unpaid link keeps its earlier value when the field is absent. Init calls
                // Clear first, so on that path it stays empty.
                if (_enterpriseData["unfont_download_url"] != null)
                    _unPaidDownloadUrl = _enterpriseData["unfont_download_url"].ToString();

                // The comma-separated ids are parsed into the shared paid list, so "3,8,15"
                // becomes [3, 8, 15]. A non-numeric item makes int.Parse throw, which lands in the
                // catch below and leaves the fields already set as they are.
                if (_enterpriseData["font_ids"] != null && !string.IsNullOrEmpty(_enterpriseData["font_ids"].ToString()))
                    FontPlusUser.GetInstance().VipPaidFontIds = _enterpriseData["font_ids"].ToString().Split(',').Select(int.Parse).ToList();

                if (_enterpriseData["unfont_ids"] != null && !string.IsNullOrEmpty(_enterpriseData["unfont_ids"].ToString()))
                    FontPlusUser.GetInstance().VipUnPaidFontIds = _enterpriseData["unfont_ids"].ToString().Split(',').Select(int.Parse).ToList();

                // Each count adds the id list to the separate font array. For example, three paid
                // ids plus a fonts array of two entries gives PaidFontsCount 5; SearchData lists
                // both sources.
                PaidFontsCount = FontPlusUser.GetInstance().VipPaidFontIds.Count + _enterpriseData["fonts"].Count();
                UnPaidFontsCount = FontPlusUser.GetInstance().VipUnPaidFontIds.Count + _enterpriseData["unfonts"].Count();
                #endregion
            }
            catch(Exception ex) {
                // The raw response is logged along with the exception. Nothing is rethrown, so
                // Init continues with the counts as far as they were set.
                LoggerHelper.WriteError(ex.ToString(), "获取企业字体数据错误", "企业商用", ErrorLevel.Middle, FontPlusUser.GetInstance().Token, result);
            }
        }

        /// <summary>
        /// 搜索数据
        /// </summary>
        private void SearchData()
        {
            try
            {
                // Each call takes a new number. If one call gets version 1 and a second call gets
                // 2 before the first call's posts run, both posts of the first call see 2 and
                // return, so only the second search clears and fills FontList.
                int version = Interlocked.Increment(ref _searchVersion);
                WaitCallback callback = (state) =>
                {
                    // Installing the dispatcher context on the pool thread makes
                    // SynchronizationContext.Current.Post below run its delegates on the UI
                    // thread.
                    SynchronizationContext.SetSynchronizationContext(
                        new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                    try
                    {
                        if (_searchCriteria == null) _searchCriteria = new SearchCriteria();
                        // criteria is captured once, so the posted delegates use the same object
                        // as the query even if _searchCriteria is replaced meanwhile. The local
                        // database query then runs on the pool thread with the id string chosen by
                        // IsPaid; if _enterpriseData is null this throws, and the catch below sets
                        // HasData false.
                        SearchCriteria criteria = _searchCriteria;
                        //根据传入的条件获取字体数据
                        var dt = IsPaid
                            ? LocalDB.GetFontDataByIds(_enterpriseData["font_ids"].ToString(), "fontid", criteria)
                            : LocalDB.GetFontDataByIds(_enterpriseData["unfont_ids"].ToString(), "fontid", criteria);

                        // Clearing and filling are posted separately, and each checks the version,
                        // so a stale search neither empties nor fills the list.
                        SynchronizationContext.Current.Post(delegate (object pl)
                        {
                            if (version != Volatile.Read(ref _searchVersion)) return;
                            FontList.Clear();
                        }, null);

                        SynchronizationContext.Current.Post(delegate (object pl)
                        {
                            if (version != Volatile.Read(ref _searchVersion)) return;
                            try
                            {
                                // _dt keeps the table of the last search that was applied, and its
                                // rows are added through AddAll first.
                                _dt = dt;
                                if (_dt.Rows.Count > 0)
                                {
                                    AddAll(_dt);
                                }

                                // The fonts or unfonts entries from the enterprise JSON are
                                // appended only when criteria has no conditions, so any active
                                // filter shows database rows alone.
                                if (string.IsNullOrEmpty(criteria.Conditions))
                                {
                                    List<LanvaVex> font = new List<LanvaVex>();
                                    if (IsPaid)
                                    {
                                        font = JsonConvert.DeserializeObject<List<LanvaVex>>(_enterpriseData["fonts"].ToString());
                                    }
                                    else
                                    {
                                        font = JsonConvert.DeserializeObject<List<LanvaVex>>(_enterpriseData["unfonts"].ToString());
                                    }
                                    Add(font);
                                }

                                // HasData follows the final list size. A non-empty result also
                                // scrolls to the top and refreshes the visible area.
                                if (FontList.Count > 0)
                                {
                                    HasData = true;
                                    ScrollToTop?.Invoke();
                                    DisplayAreaChanging();
                                }
                                else
                                    HasData = false;
                            }
                            catch (Exception ex) { LoggerHelper.WriteError(ex.ToString(), "数据加载错误", "企业商用", ErrorLevel.Middle, "", ""); }
                            //收集完数据后释放没使用的内存
                            MemoryGC.ClearMemory();
                        }, null);
                    }
                    catch (Exception ex)
                    {
                        // Set from the pool thread when the query or the posting fails, for
                        // example while _enterpriseData is still null.
                        HasData = false;
                        LoggerHelper.WriteError(ex.ToString(), "数据加载错误", "企业商用", ErrorLevel.Middle, "", "");
                    }
                };
                ThreadPool.QueueUserWorkItem(callback);

            }
            catch (Exception ex)
            {
                // Only failures while queueing reach this catch; errors inside the callback are
                // handled there.
                HasData = false;
                LoggerHelper.WriteError(ex.ToString(), "字体数据查找错误", "字体展示", ErrorLevel.Middle, "", "");
            }
        }
        #endregion

        #region 初始化
        /// <summary>
        /// 显示个人的状态，为了提升体验单独做一个数据处理流程
        /// </summary>
        public void Init()
        {
            try
            {
                // Loading starts here. The success path leaves IsLoadingData set for
                // Init(ScreeningCondition) to clear, while the catch below clears it itself.
                IsLoadingData = true;
                // Clear resets the URLs, the counts and the shared paid and unpaid id lists before
                // the fresh fetch refills them.
                Clear();//数据清空
                GetEnterpriseData();//取得企业商用信息（企业授权字体数据）
                // Each callback gets true when its side has no fonts.
                if (PaidFontsCount == 0)
                    OnNoPaidData?.Invoke(true);
                else
                    OnNoPaidData?.Invoke(false);
                if (UnPaidFontsCount == 0)
                    OnNoUnPaidData?.Invoke(true);
                else
                    OnNoUnPaidData?.Invoke(false);
                // For example, 0 paid and 4 unpaid switches to the unpurchased list, while 2 paid
                // and 0 unpaid, or 0 and 0, keep the purchased list.
                if (PaidFontsCount == 0 && UnPaidFontsCount != 0)
                {
                    IsPaid = false;
                }
                else
                    IsPaid = true;
                // With neither kind of font the page is marked empty, and IsPaid stays true.
                if(PaidFontsCount ==0 && UnPaidFontsCount == 0)
                {
                    DataEmpty = true;
                }
                // Refreshes the web activation data with true, whereas sort and activation changes
                // call it with false.
                _webInteraction.SelfWebActivateFontCollationWithoutFamily(true);
            }
            catch(Exception ex) {
                // A WebException from the request is not logged, but any exception still marks the
                // page empty and ends loading.
                if(!ex.GetType().Equals(typeof(WebException)))
                    LoggerHelper.WriteError(ex.ToString(),"企业商用字体显示错误","企业商用",ErrorLevel.Middle,"","");
                DataEmpty = true;
                IsLoadingData = false;
            }
        }

        /// <summary>
        ///  个人的状态发生了变化， 重新绑定字体数据
        /// </summary>
        /// <param name="condition"></param>
        public void Init(ScreeningCondition condition)
        {
            // Runs the blocking Init on a pool thread, then posts the category rebuild to the UI
            // thread.
            WaitCallback callback = (state) =>
            {
                SynchronizationContext.SetSynchronizationContext(
                            new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                try
                {
                    Init();
                    SynchronizationContext.Current.Post(delegate (object pl)
                    {
                        try {
                            // Condition is rebuilt from scratch, and the screening panel is hidden
                            // before categories are copied from the passed condition.
                            Condition.CategoryList.Clear();
                            IsScreeningShow = false;
                            foreach (ScreeningCategory cg in condition.CategoryList)
                            {
                                // Categories with use_type 2 or vip_type 0 are skipped, and so are
                                // categories without data. The rest are copied with their name,
                                // key, fold line and connectors.
                                if (cg.use_type == 2 || cg.vip_type == 0) { }
                                else
                                {
                                    if (cg.Data != null && cg.Data.Count > 0)
                                    {
                                        ScreeningCategory category = new ScreeningCategory();

                                        category.ClassName = cg.ClassName;
                                        category.ClassKey = cg.ClassKey;
                                        category.FoldLine = cg.FoldLine;
                                        category.ClassConnector = cg.ClassConnector;
                                        category.DataConnector = cg.DataConnector;
                                        // A refresh on any copied category recombines the criteria
                                        // of this view.
                                        category.OnRefresh = CombinationSQL;

                                        foreach (ScreeningKeyValuePair item in cg.Data)
                                        {
                                            // Only tags visible in enterprise mode are copied into
                                            // a new pair, which gets its own OnChecking handler
                                            // here.
                                            if (!item.TagVisbilityJust(ScreeningPageMode.Enterprise))
                                                continue;
                                            ScreeningKeyValuePair t = new ScreeningKeyValuePair();
                                            LanvaVex.CopyValue(item, t);
                                            t.is_hot = "0";//为了界面取消显示hot标志，这儿强制给0
                                            t.OnChecking += (tagid, ischecked) =>
                                            {
                                                if (category.ClassKey == "copyright" && ischecked)//版权这儿，单选
                                                {
                                                    foreach (ScreeningKeyValuePair pair in category.Data)
                                                    {
                                                        if (pair.tagid != tagid)
                                                        {
                                                            pair.IsChecked = false;
                                                        }
                                                    }


                                                }
                                                CombinationSQL();
                                            };


                                            category.Data.Add(t);
                                        }
                                        Condition.CategoryList.Add(category);

                                    }

                                }
                            }
                            // Once the copied categories are in place, the enterprise user's own
                            // categories are fetched and inserted ahead of them.
                            GetEnterpriseUserScreenCondition();
                            FirstLoad = false;


                        }catch(Exception ex) {
                            LoggerHelper.WriteError(ex.ToString(), "企业商用标签初始化错误", "企业商用", ErrorLevel.Middle, FontPlusUser.GetInstance().Token, "");
                        }
                        
                    }, null);
                    // This runs right after posting, so loading can be reported as finished before
                    // the posted category rebuild has run.
                    IsLoadingData = false;
                }
                catch(Exception ex) {
                    // Errors from Init or from posting mark the page empty and end loading.
                    LoggerHelper.WriteError(ex.ToString(), "数据初始化错误", "企业商用", ErrorLevel.Middle,"","");
                    DataEmpty = true;//没有数据
                    IsLoadingData = false;
                }
                
            };
            ThreadPool.QueueUserWorkItem(callback);
        }

        /// <summary>
        /// 字体激活状态改变的时候，刷新筛选条件中的fonitdelist
        /// </summary>
        private void RefreshFontidOfSelfTagInCondition()
        {
            // The pool thread only hops to the UI thread; the ids are rebuilt inside the posted
            // delegate.
            WaitCallback callback = (state) =>
            {
                SynchronizationContext.SetSynchronizationContext(
                            new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(delegate (object pl)
                {
                    try
                    {
                        // Does nothing when the personal-tag category has not been built.
                        ScreeningCategory category = Condition.CategoryList.FirstOrDefault(t => t.ClassKey == "selftag");
                        if (category == null) return;
                        foreach (var valuePair in category.Data)
                        {
                            //根据个人标签获取字体数据
                            SelfFontTag tag = FontPlusUser.GetInstance().SelfFontTagList.First(s => s.FontTagId == valuePair.Fonttagid);
                            // Each entry's ids string is rebuilt from the current tag list, and
                            // the leading comma is trimmed along with the trailing ones. For
                            // example, [5, 9] gives ",5,9," and then "5,9", and an empty list
                            // gives "". First throws when a tag has no match in SelfFontTagList,
                            // which ends the loop and is logged.
                            valuePair.ids = ",";
                            tag.FontIdList.ForEach(id =>
                            {
                                valuePair.ids += (id.ToString() + ",");
                            });
                            valuePair.ids = valuePair.ids.Trim(',');
                        }
                        // Redraws the visible area without running a new search.
                        DisplayAreaChanging();
                    }
                    catch (Exception ex)
                    {
                        LoggerHelper.WriteError(ex.ToString(), "企业商用标签id错误", "企业商用", ErrorLevel.Middle, FontPlusUser.GetInstance().Token, "");
                    }
                }, null);

            };
            ThreadPool.UnsafeQueueUserWorkItem(callback, null);
        }

        /// <summary>
        /// 初始化个人标签
        /// </summary>
        private void InitSelfTagOfCondition()
        {
            WaitCallback callback = (state) =>
            {
                SynchronizationContext.SetSynchronizationContext(
                            new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(delegate (object pl)
                {
                    try
                    {
                        // Nothing is built until Condition has categories and the enterprise user
                        // categories have been counted. GetEnterpriseUserScreenCondition calls
                        // this again once that count is known.
                        if (Condition.CategoryList.Count == 0) return;
                        if (_vipSelfConditionCount == 0) return;
                        ScreeningCategory category = new ScreeningCategory();
                        // Any existing personal-tag category is removed, so repeated tag messages
                        // replace it instead of adding a second one.
                        ScreeningCategory metemp = Condition.CategoryList.FirstOrDefault(t => t.ClassKey == "selftag");
                        if (metemp != null)
                        {
                            Condition.CategoryList.Remove(metemp);
                        }
                        category.ClassKey = "selftag";
                        category.ClassName = "个人标签";
                        category.FoldLine = 3;
                        category.ClassConnector = "and";
                        category.DataConnector = "or";
                        category.OnRefresh = CombinationSQL;
                        category.Data.Clear();
                        // Each personal tag becomes one pair whose ids string lists its font ids,
                        // so [5, 9] gives "5,9," trimmed to "5,9". Checking any pair recombines
                        // the criteria.
                        foreach (SelfFontTag tag in FontPlusUser.GetInstance().SelfFontTagList)
                        {
                            ScreeningKeyValuePair valuePair = new ScreeningKeyValuePair();
                            valuePair.tagname = tag.FontTagName;
                            valuePair.Fonttagid = tag.FontTagId;
                            tag.FontIdList.ForEach(id =>
                            {
                                valuePair.ids += (id.ToString() + ",");
                            });
                            if (!string.IsNullOrEmpty(valuePair.ids))
                                valuePair.ids = valuePair.ids.Trim(',');
                            valuePair.OnChecking += (tagid, ischeck) =>
                            {
                                CombinationSQL();
                            };
                            category.Data.Add(valuePair);
                        }
                        // Inserted right after the enterprise user categories. With two of them at
                        // indices 0 and 1, the personal tags land at index 2, ahead of the copied
                        // categories.
                        Condition.CategoryList.Insert(_vipSelfConditionCount, category);
                    }
                    catch (Exception ex)
                    {
                        LoggerHelper.WriteError(ex.ToString(), "企业商用标签加载错误", "企业商用", ErrorLevel.Middle, FontPlusUser.GetInstance().Token, "");
                    }

                }, null);

            };
            ThreadPool.QueueUserWorkItem(callback);

        }

        /// <summary>
        /// 获取企业商用筛选条件，收费与免费的数据
        /// </summary>
        private void GetEnterpriseUserScreenCondition()
        {
            //获取筛选条件
            WaitCallback callback = (state) =>
            {
                try
                {
                    // The request runs on the pool thread; only the deserialising and the
                    // insertion happen on the UI thread.
                    string data = Proxy.GetEnterpriseUserScreenCondition(FontPlusUser.GetInstance().Token);
                    SynchronizationContext.SetSynchronizationContext(
                                new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post(delegate (object pl)
                    {
                        try
                        {
                            ScreeningCondition condition = JsonConvert.DeserializeObject<ScreeningCondition>(data);
                            // The count is stored before insertion so that InitSelfTagOfCondition
                            // knows where the personal tags go. A failed request leaves it at the
                            // zero set by Clear.
                            _vipSelfConditionCount = condition.CategoryList.Count;
                            if (condition.CategoryList.Count > 0)
                            {
                                // Walking backwards while inserting at 0 keeps the response order.
                                // Categories A, B and C are inserted as C, then B, then A, and end
                                // up as A, B, C in front of the existing ones.
                                for (var i = condition.CategoryList.Count - 1; i >= 0; i--)
                                {
                                    foreach (var item in condition.CategoryList[i].Data)
                                    {
                                        item.OnChecking += (tagid, ischeck) =>
                                        {
                                            CombinationSQL();
                                        };
                                    }
                                    condition.CategoryList[i].OnRefresh = CombinationSQL;
                                    Condition.CategoryList.Insert(0, condition.CategoryList[i]);
                                    
                                }
                                // The personal-tag category is rebuilt only when enterprise
                                // categories exist, since InitSelfTagOfCondition returns while the
                                // count is zero.
                                InitSelfTagOfCondition();
                            }
                            // A search runs either way, and it is the first search after
                            // Init(ScreeningCondition).
                            CombinationSQL();
                        }
                        catch(Exception ex) {
                            LoggerHelper.WriteError(ex.ToString(), "企业商用标签加载错误", "企业商用", ErrorLevel.Middle, FontPlusUser.GetInstance().Token, "");
                        }
                        
                    }, null);

                }
                catch (Exception ex)
                {
                    // Failures of the request itself are only written to the console. Condition
                    // then keeps just the copied categories, and no search is started.
                    System.Console.WriteLine(ex.ToString());
                }
            };
            ThreadPool.QueueUserWorkItem(callback);
        }
        #endregion



        #region 私有成员
        /// <summary>
        /// 从连接进行下载
        /// </summary>
        private void DownloadFromHtml()
        {
            // The link matches the list being shown. An empty link makes the user retry later
            // instead of opening anything.
            string downloadUrl = IsPaid ? _downloadUrl : _unPaidDownloadUrl;
            if (string.IsNullOrEmpty(downloadUrl))
            {
                SelfMessageBox.Show("下载链接正在生成中，请稍后再试", SelfMessageBox.MessageBoxType.Nomal);
                return;
            }

            #region 弹出下载链接
            // The file size is looked up before asking, and the size line is shown only when a
            // size came back.
            string fileLength = HttpUtils.GetFileLength(downloadUrl);
            if (!string.IsNullOrEmpty(fileLength)) fileLength = "文件需要" + fileLength + "左右存储空间";

            bool? result = SelfMessageBox.Show("确定下载该字体包文件么？", fileLength, SelfMessageBox.MessageBoxType.YesAndNo);
            if (result == true)
            {
                // A timestamp in yyyyMMddHHmmss form is appended as a query value, so each opened
                // URL differs.
                UserCenterViewModel.OpenBrowser(downloadUrl + "?v=" + DateTime.Now.ToString("yyyyMMddHHmmss"));
            }
            #endregion
        }

        public void TitlePaidTypeChanged()
        {
            // Clears the filters and runs the search again for the current IsPaid side.
            ResetAll();
        }

        private void ResetScreen()
        {
            foreach(ScreeningCategory category in Condition.CategoryList)
            {
                category.ClearAll();
            }
        }
        public void ResetAll()
        {
            IsScreeningShow = false;
            // Categories are cleared only when some condition is set, but the search runs in any
            // case.
            if (HasCondition) ResetScreen();
            CombinationSQL();
        }
        /// <summary>
        /// 拼接搜索条件
        /// </summary>
        /// <returns></returns>
        private void CombinationSQL()
        {
            // Building and searching run on a task, off the UI thread. The category list is copied
            // first, so the loop works on a snapshot.
            Task.Factory.StartNew(() =>
           {
               SearchCriteria tempCri = new SearchCriteria();
               tempCri.SearchMode = SearchMode.And;
               try
               {
                   List<ScreeningCategory> categoryList = Condition.CategoryList.ToList();
                   foreach (ScreeningCategory category in categoryList)
                   {
                       // Each category adds its checked tags to the running criteria, which is
                       // joined with And at the top level.
                       tempCri = category.CombinationSQL(tempCri);
                   }

                   // While the page is hidden, an unchanged condition string is skipped to avoid a
                   // needless search. A visible page, or a null _searchCriteria, always searches.
                   if (!IsPageOnShow && _searchCriteria != null && StringEquals(_searchCriteria.Conditions, tempCri.Conditions))
                       return;
                   _searchCriteria = tempCri;
                   if (string.IsNullOrEmpty(_searchCriteria.Conditions))
                   {
                       HasCondition = false;
                   }
                   else
                       HasCondition = true;

                   #region 激活字体的sql拼写   
                   //如果是web企业部署的版本 && 用户已经登录  && 配置文件已经注明要展示字体激活的字体
                   if (!string.IsNullOrEmpty(FontPlusUser.GetInstance().Token) && Config.GetInstance().IsShowWebActiveFont == "1" && !string.IsNullOrEmpty(_webInteraction.WebActivateSQL))
                   {
                       // The web activation filter is added to the same object now held in
                       // _searchCriteria, after HasCondition was decided. It therefore narrows the
                       // search without counting as a user condition.
                       tempCri.Ids.Add(_webInteraction.WebActivateSQL);
                       tempCri.Field.Add("fontid");
                   }
                   #endregion

                   SearchData();
               }
               catch (Exception ex)
               {
                   LoggerHelper.WriteError(ex.ToString(), "SQL拼写错误", "字体展示", ErrorLevel.Middle, FontPlusUser.GetInstance().Token, "");
               }
           });
        }

        private bool StringEquals(string a, string b)
        {
            // Null and empty strings count as equal here; otherwise ordinary string equality
            // decides.
            if (string.IsNullOrEmpty(a) && string.IsNullOrEmpty(b))
                return true;
            else
            {
                if (a == b) return true;
                else return false;
            }
        }
        /// <summary>
        /// 恢复默认值
        /// </summary>
        private void Clear()
        {
            _downloadUrl = "";
            _unPaidDownloadUrl = "";
            VipCompany = "";
            // These are the shared lists that VipFontExists reads, so until the next fetch refills
            // them it returns 1 for evip users.
            FontPlusUser.GetInstance().VipPaidFontIds.Clear();
            FontPlusUser.GetInstance().VipUnPaidFontIds.Clear();
            _enterpriseData = null;
            PaidFontsCount = 0;
            UnPaidFontsCount = 0;
            HasData = true;
            DataEmpty = false;
            LabelContent = "";
            HasCondition = false;
            _vipSelfConditionCount = 0;
        }
        /// <summary>
        /// 如果获取数据失败，那么返回false
        /// </summary>
        /// <returns></returns>
        public bool IsDataLoaded()
        {
            // True only once a response has been parsed into JSON; a failed parse or a Clear
            // leaves it false.
            if (_enterpriseData == null) return false;
            return true;
        }


        /// <summary>
        /// 是否是vip字体
        /// </summary>
        /// <param name="fontid"></param>
        /// <returns></returns>
        public static int VipFontExists(int fontid)
        {
            // Returns 0 for a negative id or for a user whose VipType is not "evip", 2 when the id
            // is in the paid list, 3 when it is in the unpaid list, and 1 otherwise. The paid list
            // is checked first, so an id found in both lists gives 2.
            if (fontid < 0) return 0;
            if (FontPlusUser.GetInstance().VipType != "evip") return 0;
            if (FontPlusUser.GetInstance().VipPaidFontIds.Contains(fontid)) return 2;
            if (FontPlusUser.GetInstance().VipUnPaidFontIds.Contains(fontid)) return 3;
            return 1;
        }
        #endregion
    }
}
