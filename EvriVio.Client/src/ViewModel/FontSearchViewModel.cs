/*
 * Runs keyword search for a font page, switching between a font search and a collection
 * (aggregation) search. While the user types, MatchingFontDataByKeyword fills a suggestion popup
 * from the search history or from related keywords. SearchDataByKeyword then hands the trimmed
 * keyword to SearchData, which starts SearchFontData or SearchAggregationData. Both do their slow
 * work on pool threads and post list changes back to the WPF dispatcher. They drop results whose
 * keyword no longer matches _lastFontKeyword or _lastAggreKeyword, so a newer search always wins.
 * Font results come from the server's first page, then from later pages appended in the
 * background, plus matching local fonts.
 */
using EvriVio.Client.Controls;
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.Client.UIInteraction;
using EvriVio.FontLogic.Service;
using EvriVio.FontLogic.Utils;
using EvriVio.GeneralTools.StaticMethod;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace EvriVio.Client.ViewModel
{
    class FontSearchViewModel : FontListViewModel
    {
        /// <summary>
        /// One clickable keyword entry, used by the history, related-keyword and hot-search lists
        /// alike. The owner subscribes to OnKeywordSelect, and the Select command passes the
        /// entry's text to that handler.
        /// </summary>
        public class KeywordHistory : ViewModelBase
        {
            private string _keyword;
            public KeywordHistory()
            {
                Select = new RelayCommand(KeywordSelect);
            }
            public string Keyword
            {
                get { return _keyword; }
                set
                {
                    _keyword = value;
                    RaisePropertyChanged(() => Keyword);
                }
            }
            public RelayCommand Select { get; }
            public event Action<string> OnKeywordSelect = null;
            /// <summary>
            /// Sends the entry's current Keyword to the subscribed handler. With no handler
            /// attached, the command does nothing.
            /// </summary>
            void KeywordSelect()
            {
                OnKeywordSelect?.Invoke(Keyword);
            }
        }
        #region 属性声明
        /// <summary>
        /// 关键字历史记录列表
        /// </summary>
        public ObservableCollection<KeywordHistory> HistoryList { get; } = new ObservableCollection<KeywordHistory>();
        /// <summary>
        /// 关键字推荐列表
        /// </summary>
        public ObservableCollection<KeywordHistory> RecommendList { get; } = new ObservableCollection<KeywordHistory>();
        /// <summary>
        /// 热词搜索推荐列表
        /// </summary>
        public ObservableCollection<KeywordHistory> HotRecommendList { get; } = new ObservableCollection<KeywordHistory>();
        /// <summary>
        /// 记录离开搜索界面的上一个页面
        /// </summary>
        public string Lastpage { get; set; } = "cloud";
        /// <summary>
        /// 合集展示区的高
        /// </summary>
        public double AggregationScrollViewportHeight { get; set; } = 0;
        /// <summary>
        /// 合集展示区的垂直偏移
        /// </summary>
        public double AggregationScrollVerticalOffset { get; set; } = 0;
        /// <summary>
        /// 合集列表
        /// </summary>
        public ObservableCollection<FontAggregation> AggreList { get; } = new ObservableCollection<FontAggregation>();

        /// <summary>
        /// Default criteria, used only by SearchDefaultFont to fetch the fallback font list when a
        /// search finds nothing.
        /// </summary>
        private FontLogic.Service.SearchCriteria _searchCriteria = new FontLogic.Service.SearchCriteria();
        /// <summary>
        /// Starts as true, but both constructors replace it from the stored login token before the
        /// page shows.
        /// </summary>
        private bool _isUserLogin = true;
        public bool IsUserLogin
        {
            get { return _isUserLogin; }
            set
            {
                _isUserLogin = value;
                RaisePropertyChanged(() => IsUserLogin);
            }
        }
        /// <summary>
        /// 用户登录命令
        /// </summary>
        public RelayCommand Login { get; }
        /// <summary>
        /// 关键字搜索命令
        /// </summary>
        public RelayCommand KeywordSearch { get; }
        /// <summary>
        /// 关键字匹配命令
        /// </summary>
        public RelayCommand Matching { get; }

        /// <summary>
        /// Set to true as soon as matching starts while the user types. Set to false when a search
        /// actually runs, so the suggestions close once results load.
        /// </summary>
        private bool _isShowPop = false;
        /// <summary>
        /// 记录是否显示推荐与历史
        /// </summary>
        public bool IsShowPop
        {
            get { return _isShowPop; }
            set
            {
                _isShowPop = value;
                RaisePropertyChanged(() => IsShowPop);
            }
        }
        private bool _beginKeywordSearch = false;
        /// <summary>
        /// 记录字体名与关键字同时匹配属性
        /// </summary>
        public bool BeginKeywordSearch
        {
            get { return _beginKeywordSearch; }
            set
            {
                _beginKeywordSearch = value;
                RaisePropertyChanged(() => BeginKeywordSearch);
            }
        }
        /// <summary>
        /// Holds the raw text from the input box and is not trimmed on set. Every consumer trims it
        /// before checking for empty input or searching.
        /// </summary>
        private string _keyword = "";
        public string Keyword
        {
            get { return _keyword; }
            set
            {
                _keyword = value;
                RaisePropertyChanged(() => Keyword);
            }
        }
        /// <summary>
        /// 搜索历史清除
        /// </summary>
        public RelayCommand KeywordHistoryClear { get; }
        private bool _hasHistory = false;
        /// <summary>
        /// 显示搜索记录的时候确定是否有搜索记录
        /// </summary>
        public bool HasHistory
        {
            get { return _hasHistory; }
            set
            {
                _hasHistory = value;
                RaisePropertyChanged(() => HasHistory);
            }
        }
        private bool _hasRecommand = false;
        /// <summary>
        /// 显示推荐列表的时候确定是否有推荐记录
        /// </summary>
        public bool HasRecommand
        {
            get { return _hasRecommand; }
            set
            {
                _hasRecommand = value;
                RaisePropertyChanged(() => HasRecommand);
            }
        }
        /// <summary>
        /// 上一次的关键字
        /// </summary>
        private string _lastKeyword = "";
        /// <summary>
        /// Hold the keywords of the latest font search and the latest collection search. SearchData
        /// compares against them to skip a repeat, and every background step compares against them
        /// to drop stale results. Dispose resets them to "", so the same keyword can be searched
        /// again later.
        /// </summary>
        private string _lastFontKeyword = "";
        private string _lastAggreKeyword = "";

        /// <summary>
        /// Decides which of the two searches SearchData starts. True means fonts, false means
        /// collections.
        /// </summary>
        private bool _isSearchFont = true;
        public bool IsSearchFont
        {
            get { return _isSearchFont; }
            set
            {
                _isSearchFont = value;
                RaisePropertyChanged(() => IsSearchFont);
            }
        }
        private int _fontCount = 0;
        public int FontCount
        {
            get { return _fontCount; }
            set
            {
                _fontCount = value;
                RaisePropertyChanged(() => FontCount);
                // Keeps the display text in step with the count. For example, FontCount = 12
                // produces "搜索到相关字体12款".
                FontCountText = $"搜索到相关字体{value}款";
            }
        }
        private string _fontCountText = "";
        public string FontCountText
        {
            get { return _fontCountText; }
            set
            {
                _fontCountText = value;
                RaisePropertyChanged(() => FontCountText);
            }
        }
        /// <summary>
        /// Starts at -1, meaning no collection search has produced a count yet. Setting it also
        /// rewrites the text, so the text must be cleared after any reset to -1.
        /// </summary>
        private int _aggregationCount = -1;
        public int AggregationCount
        {
            get { return _aggregationCount; }
            set
            {
                _aggregationCount = value;
                RaisePropertyChanged(() => AggregationCount);
                AggregationCountText = $"搜索到相关合集{value}个";
            }
        }
        private string _aggregationCountText = "";
        public string AggregationCountText
        {
            get { return _aggregationCountText; }
            set
            {
                _aggregationCountText = value;
                RaisePropertyChanged(() => AggregationCountText);
            }
        }
        #endregion 属性声明
        public Action<bool> OnShowPop = null;
        /// <summary>
        /// 打开搜索页时传入的信息
        /// </summary>
        public SearchPageInfo SearchPageInfo { get; set; } = new SearchPageInfo();
        /// <summary>
        /// Delegates to the string constructor, which builds the commands and the lists, and only
        /// then stores the page info.
        /// </summary>
        public FontSearchViewModel(SearchPageInfo searchPageInfo) : this(searchPageInfo.LastPage)
        {
            SearchPageInfo = searchPageInfo;
        }
        public FontSearchViewModel(string lastpage)
        {
            // The user counts as logged in exactly when the shared user object holds a non-empty
            // token.
            this.IsUserLogin = !string.IsNullOrEmpty(FontPlusUser.GetInstance().Token);
            Login = new RelayCommand(() =>
            {
                MainViewModel.UserLogin();
            });
            KeywordSearch = new RelayCommand(SearchDataByKeyword);
            Matching = new RelayCommand(MatchingFontDataByKeyword);
            KeywordHistoryClear = new RelayCommand(ClearKeywordHistory);

            //获取匹配记录
            MatchingFontDataByKeyword();
            // Lastpage is passed to the server with every first-page keyword search. Setting it
            // after the call above does not matter, because matching does not read it and its work
            // is posted to run later.
            Lastpage = lastpage;
            Init();
        }
        /// <summary>
        /// Builds one hot-search entry per recommended keyword held by the shared user object.
        /// Choosing an entry copies its text into Keyword and runs a full search, just as the
        /// history and related-keyword entries do.
        /// </summary>
        private void Init()
        {
            //初始化热门搜索
            FontPlusUser.GetInstance().SearchRecommend.ForEach(s =>
            {
                KeywordHistory key = new KeywordHistory();
                key.Keyword = s;
                key.OnKeywordSelect += (text) =>
                {
                    Keyword = text;
                    SearchDataByKeyword();
                };
                HotRecommendList.Add(key);
            });
        }
        /// <summary>
        /// 通过输入的关键字查找对应的字体
        /// </summary>
        /// <param name="keyword"></param>
        public void SearchFontData(string keyword)
        {
            // Does a font search off the UI thread. It fetches the first result page from the
            // server, loads those fonts from the local database by id, and posts the list updates
            // to the dispatcher. It then appends matching local fonts and starts background
            // loading of the remaining server pages. Every posted step first checks that keyword
            // is still _lastFontKeyword.
            WaitCallback initNewPageData = new WaitCallback((a) =>
            {
                // Installs a dispatcher context on this pool thread, so that
                // SynchronizationContext.Current.Post below queues work onto the UI thread. Post
                // returns at once, so this thread keeps running alongside the UI updates.
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                try
                {
                    DataTable dt = new DataTable();
                    // Queued first, so the old list and table are cleared before any result posted
                    // later by this search is applied.
                    SynchronizationContext.Current.Post(pl =>
                    {
                        FontList.Clear();
                        _dt.Clear();
                        DataEmpty = false;
                        FontCountText = "";
                    }, null);
                    FontService.FontSearchService root = new FontService.FontSearchService();
                    try
                    {
                        root = SearchFontsByKeyword(keyword);
                        // The server returns the font ids as one comma-separated string. If the
                        // fields are missing or the lookup fails, the catch leaves an empty table,
                        // which leads to the no-results branch.
                        var fidList = root.fids.Split(',').ToList();
                        dt = LocalDB.GetFontDataByIds(fidList, "fontid");
                    }
                    catch (Exception ex)
                    {
                        dt = new DataTable();
                        // Failures whose message contains this marker text are not logged. Every
                        // other failure is logged, and the search continues with no server
                        // results.
                        if (!ex.Message.Contains("接口连接错误"))
                            LoggerHelper.WriteError(ex.ToString(), "关键字搜索错误", "字体搜索", ErrorLevel.General, "", "");
                    }
                    if (dt.Rows.Count > 0)
                    {
                        // This post sets _dt before the next post runs. Posts run in order, so
                        // LocalFontSearch can then leave out local fonts that the server results
                        // already include.
                        SynchronizationContext.Current.Post(pl =>
                        {
                            // A newer search has started: its results, not these, fill the list.
                            if (keyword != _lastFontKeyword) return;
                            FontCount = dt.Rows.Count;
                            _dt = dt;
                            MergeFamilyFont(dt, false);
                        }, null);
                        DataEmpty = false;
                        SynchronizationContext.Current.Post(pl =>
                        {
                            if (keyword != _lastFontKeyword) return;
                            // Adds only the local fonts that were not already in the server
                            // results. For example, 30 server rows plus 3 new local matches gives
                            // a count of 33.
                            FontCount += LocalFontSearch(keyword);
                            // When the whole result is a single font family, it is opened so its
                            // member fonts show without an extra click.
                            if (FontList.Count == 1 && FontList[0].CurrentFontType == FontType.FamilyFont)
                            {
                                FontList[0].FontFamilyIsExpanded = true;
                                FontExpand(FontList[0]);
                            }
                            ScrollToTop?.Invoke();
                            DisplayAreaChanging();
                        }, null);
                        // Starts loading pages 2 and later on another task, while the first page
                        // is already on screen.
                        SearchFontsByKeywordWithTask(root, keyword);
                    }
                    else
                    {
                        // With no server rows, only local fonts can match. If none match either,
                        // DataEmpty is set and a default list is shown instead.
                        SynchronizationContext.Current.Post(pl =>
                        {
                            if (keyword != _lastFontKeyword) return;
                            FontCount = LocalFontSearch(keyword);
                            if (FontCount > 0)
                            {
                                DataEmpty = false;
                                ScrollToTop?.Invoke();
                            }
                            else
                            {
                                DataEmpty = true;
                                SearchDefaultFont();
                                ScrollToTop?.Invoke();
                            }
                        }, null);
                    }
                }
                catch (Exception ex)
                {
                    if (!ex.GetType().Equals(typeof(System.Net.WebException)))
                        LoggerHelper.WriteError(ex.ToString(), "字体图片显示错误", "字体展示", ErrorLevel.General, keyword, "");
                }
            });
            // Queues the work on the thread pool, so the caller, which is already a task from
            // SearchData, returns at once.
            ThreadPool.UnsafeQueueUserWorkItem(initNewPageData, null);
        }
        /// <summary>
        /// 按字体id（逗号分隔）显示字体，网页跳转搜索时使用
        /// </summary>
        public void SearchFontDataById(string fontIds)
        {
            // Shows a given set of fonts by id rather than by keyword. The database is read on a
            // task and the list is applied on the dispatcher. Empty or whitespace ids, or a failed
            // query, leave an empty table, so DataEmpty becomes true and the list stays empty.
            Task.Factory.StartNew(() =>
            {
                DataTable dt = new DataTable();
                try
                {
                    if (!string.IsNullOrWhiteSpace(fontIds))
                        dt = LocalDB.GetFontDataByIds(fontIds.Split(',').ToList(), "fontid");
                }
                catch (Exception ex)
                {
                    LoggerHelper.WriteError(ex.ToString(), "字体id搜索错误", "字体搜索", ErrorLevel.General, fontIds, "");
                }
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    FontList.Clear();
                    _dt = dt;
                    IsShowPop = false;
                    IsSearchFont = true;
                    FontCount = dt.Rows.Count;
                    DataEmpty = dt.Rows.Count == 0;
                    if (dt.Rows.Count > 0)
                        MergeFamilyFont(dt, false);
                    ScrollToTop?.Invoke();
                    DisplayAreaChanging();
                }));
            });
        }
        /// <summary>
        /// 未搜索到时，默认搜索
        /// </summary>
        private void SearchDefaultFont()
        {
            // Fills the list with at most the first 100 fonts from the default criteria query. It
            // is called on the dispatcher, from the no-results branch of SearchFontData, so the
            // database query runs on the UI thread.
            DataTable dt = new DataTable();
            //搜索全部的字体（除去家族）
            dt = LocalDB.GetFontData(_searchCriteria);
            // Caps the copy at 100 rows. For example, 250 rows give 100, and 30 rows give all 30.
            int count = dt.Rows.Count > 100 ? 100 : dt.Rows.Count;
            DataTable data = new DataTable();
            // Clone copies only the columns, not the rows, so ImportRow can add the chosen rows
            // with a matching schema.
            data = dt.Clone();
            for (int i = 0; i < count; i++)
            {
                data.ImportRow(dt.Rows[i]);
            }
            MergeFamilyFont(data, false);
        }
        /// <summary>
        /// 根据关键字从服务器获取第一页数据
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        FontService.FontSearchService SearchFontsByKeyword(string keyword)
        {
            // Fetches page 1 for the keyword, sending the user token and the page the user came
            // from. Its result carries the page count and the value used to request the later
            // pages.
            FontService.FontSearchService root = FontService.FontSearchingByKeyword(FontPlusUser.GetInstance().Token, keyword, Lastpage);
            return root;
        }
        /// <summary>
        /// 异步续下页
        /// </summary>
        /// <param name="root"></param>
        /// <param name="keyword"></param>
        void SearchFontsByKeyword(FontService.FontSearchService root, string keyword)
        {
            //如果还存在其它的页面
            if (root.page_count > 1)
            {
                // Requests pages 2 through page_count one by one, waiting one second before each
                // request. For example, page_count 3 gives two more requests, for pages 2 and 3.
                // Any exception ends the loop, and pages already appended stay in the list.
                try
                {
                    for (int i = 2; i <= root.page_count; i++)
                    {
                        Thread.Sleep(1000);
                        // Stops before asking for the next page once a newer font search has
                        // begun. The check is repeated on the dispatcher below, because a new
                        // search may start while the page is being fetched.
                        if (keyword != _lastFontKeyword) return;
                        var fidList = FontService.FontSearchingByKeyword(root.encrypt, i).Split(',').ToList();
                        //从分页中解析出对应的fid
                        DataTable dt = LocalDB.GetFontDataByIds(fidList, "fontid");
                        if (dt.Rows.Count > 0)
                        {
                            //追加到列表末尾，已开始新的搜索时不再追加
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                if (keyword != _lastFontKeyword) return;
                                // Merges the page into _dt, so LocalFontSearch and later lookups
                                // see every server row. Invoke is synchronous, so each page is
                                // fully appended before the next delay starts.
                                _dt.Merge(dt);
                                FontCount += dt.Rows.Count;
                                MergeFamilyFont(dt, false);
                                DisplayAreaChanging();
                            }));
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!ex.Message.Contains("接口连接错误"))
                        LoggerHelper.WriteError(ex.ToString(), "关键字搜索错误", "字体搜索", ErrorLevel.Serious, "", "");
                }
            }
        }
        /// <summary>
        /// 异步继续服务器字体数据
        /// </summary>
        /// <param name="root"></param>
        /// <param name="keyword"></param>
        void SearchFontsByKeywordWithTask(FontService.FontSearchService root, string keyword)
        {
            // Runs the page loop on a separate task, so the first-page worker is not held up by
            // the one-second delays.
            Task.Factory.StartNew(() => SearchFontsByKeyword(root, keyword));
        }
        /// <summary>
        /// Does a case-insensitive substring test by default, unlike string.Contains. The source
        /// string must not be null.
        /// </summary>
        public static bool Contains(string source, string toCheck, StringComparison comp = StringComparison.OrdinalIgnoreCase)
        {
            return source.IndexOf(toCheck, comp) >= 0;
        }
        /// <summary>
        /// 搜索本地字体
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        int LocalFontSearch(string keyword)
        {
            try
            {
                // A local font matches when the keyword appears, ignoring case, in its display
                // name or in its PostScript name.
                List<LanvaVex> localFontData = FontPlusUser.GetInstance().LocalFontList.Where((LanvaVex f) => Contains(f.FontName, keyword)
                || Contains(f.FontPsName, keyword)).ToList();
                if (localFontData.Count > 0 && _dt.Rows.Count > 0)
                {
                    DataView dv = _dt.DefaultView;
                    // DataView.Find searches the sort column, so the view has to be sorted by
                    // ps_name before the lookups below.
                    dv.Sort = "ps_name";//排序
                    // Walks backwards, so RemoveAt does not shift the items that have not been
                    // checked yet.
                    for (int i = localFontData.Count - 1; i >= 0; --i)
                    {
                        if (dv.Find(localFontData[i].FontPsName) > -1)
                        {
                            localFontData.RemoveAt(i);
                            continue;
                        }
                    }
                }
                if (localFontData.Count > 0)
                {
                    // Adds copies of the local fonts rather than the shared instances, and appends
                    // them after the server results. The return value counts only these added
                    // fonts, and an exception makes it return 0.
                    localFontData.ForEach((f) =>
                    {
                        LanvaVex font = new LanvaVex();
                        font.CopyLocalFont(f);
                        this.FontList.Add(font);
                    });
                }
                //字体筛选
                return localFontData.Count;
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "本地关键字搜索错误", "字体搜索", ErrorLevel.Serious, "", "");
                return 0;
            }
        }
        /// <summary>
        /// 通过合集改变字体后文字列表相同字体的显示状态
        /// </summary>
        void FontChangeFromAggregation(int fontId)
        {
            //获取双击的字体
            var font = FontList.Where((d) => d.FontId == fontId);
            // Sets the collected flag on the first listed font with this id. The flag is true when
            // any of the user's own tags contains the id, and false otherwise. Nothing changes if
            // the font is not in the list.
            if (font.Count() > 0)
            {
                var tags = FontPlusUser.GetInstance().SelfFontTagList.Where((t) => t.FontIdList.Contains(fontId)).Select(t => t.FontTagName);
                //获取系统中用户收藏的集合
                if (tags.Count() > 0)//用户收藏中存在
                {
                    font.First().IsCollected = true;
                }
                else//用户收藏中不存在
                {
                    font.First().IsCollected = false;
                }
            }
        }
        /// <summary>
        /// 通过关键字从本地获取匹配字体的信息
        /// </summary>
        void GetFontBaseDataFromKeyword()
        {
            // Fills the suggestion list with the font names found by the local database lookup for
            // the trimmed keyword. Each suggestion, when chosen, runs a full search for that name.
            DataTable dt = LocalDB.GetFontBaseData(_keyword.Trim());
            RecommendList.Clear();
            foreach (DataRow dr in dt.Rows)
            {
                KeywordHistory keyword = new KeywordHistory();
                keyword.Keyword = dr["fontname"].ToString();
                keyword.OnKeywordSelect += (text) =>
                {
                    Keyword = text;
                    SearchDataByKeyword();
                };
                RecommendList.Add(keyword);
            }
        }
        /// <summary>
        /// 显示与输入关键字匹配的关键字列表
        /// </summary>
        void GetRelationKeywordsByKeyword()
        {
            // Rebuilds the suggestions from related keywords in the local database. HasRecommand
            // is cleared first and set again only when at least one row comes back, so a stale
            // true never stays after an empty lookup.
            DataTable dt = LocalDB.GetRelationKeywordsByKeyword(_keyword.Trim());
            RecommendList.Clear();
            HasRecommand = false;
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    KeywordHistory keyword = new KeywordHistory();
                    keyword.Keyword = dr["keyword"].ToString();
                    keyword.OnKeywordSelect += (text) =>
                    {
                        Keyword = text;
                        SearchDataByKeyword();
                    };
                    RecommendList.Add(keyword);
                }
                HasRecommand = true;
            }
        }
        //显示搜索记录
        void GetkeywordHistory()
        {
            // Rebuilds the history popup from the logged search behaviour records. Each distinct
            // keyword appears once, and the list is capped at 20 entries.
            var list = LoggerHelper.Read(LogType.Behavior, InfoBehavior.Search);
            HistoryList.Clear();
            HasHistory = false;
            if (list.Count > 0)
            {
                // ToLookup keeps its groups in order of first appearance, so this keeps the first
                // record of each keyword in read order. For example, a, b, a, c becomes a, b, c.
                list = list.ToLookup(p => p.Parameter1).Select(l => l.First()).ToList();
                int count = list.Count > 20 ? 20 : list.Count;
                for (int i = 0; i < count; i++)
                {
                    KeywordHistory keyword = new KeywordHistory();
                    keyword.Keyword = list[i].Parameter1;
                    keyword.OnKeywordSelect += (text) =>
                    {
                        Keyword = text;
                        SearchDataByKeyword();
                    };
                    HistoryList.Add(keyword);
                }
                HasHistory = true;
            }
        }
        /// <summary>
        /// 根据输入的关键字进行相关的匹配
        /// </summary>
        public void MatchingFontDataByKeyword()
        {
            // Shows the popup at once, then posts the list rebuild to the dispatcher through a
            // pool thread. When called from the constructor, the lists fill after the constructor
            // has returned.
            IsShowPop = true;
            WaitCallback initNewPageData = new WaitCallback((a) =>
            {
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl =>
                {
                    //清理内存
                    MemoryGC.ClearMemory();
                    // Whitespace-only input counts as empty, so it shows the history instead of
                    // the related keywords.
                    if (string.IsNullOrEmpty(Keyword.Trim()))
                    {
                        HasRecommand = false;
                        GetkeywordHistory();
                    }
                    else
                    {
                        GetRelationKeywordsByKeyword();
                    }
                }, null);
            });
            ThreadPool.UnsafeQueueUserWorkItem(initNewPageData, null);
        }
        /// <summary>
        /// 开始搜索
        /// </summary>
        public void SearchDataByKeyword()
        {
            // Ignores input that is empty or whitespace only, so no search runs and nothing is
            // logged.
            if (string.IsNullOrWhiteSpace(Keyword.Trim())) return;
            IsShowPop = false;
            // Truncation looks at the untrimmed text. For example, 25 characters keep the first
            // 20, and those are then trimmed when stored.
            if (Keyword.Length > 20)
                Keyword = Keyword.Substring(0, 20);
            // Stores the trimmed keyword for SearchData, which compares it with the keyword of the
            // last font or collection search.
            _lastKeyword = Keyword.Trim();
            SearchData();
            //行为数据存储
            LoggerHelper.WriteBehavior(InfoBehavior.Search, "关键字搜索", Keyword.Trim(), "", "");
        }
        /// <summary>
        /// 清空关键字搜索记录
        /// </summary>
        void ClearKeywordHistory()
        {
            try
            {
                // Asks for confirmation first. Only an explicit true, the confirm button,
                // continues, and a false or null result leaves the history untouched.
                bool? result = SelfMessageBox.Show("是否清空搜索历史？", SelfMessageBox.MessageBoxType.YesAndNo, "再想想", "确认");
                if (result == true)
                {
                    //删除数据库中的记录
                    LoggerHelper.Delete(InfoBehavior.Search);
                    // The stored records are deleted first. The visible list is then emptied
                    // through the dispatcher, and any exception from the dialog or the delete is
                    // logged instead of thrown.
                    WaitCallback initNewPageData = new WaitCallback((a) =>
                    {
                        SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                        SynchronizationContext.Current.Post(pl =>
                        {
                            //清理内存
                            MemoryGC.ClearMemory();
                            //清空界面
                            HistoryList.Clear();
                            HasHistory = false;
                        }, null);
                    });
                    ThreadPool.UnsafeQueueUserWorkItem(initNewPageData, null);
                }
            }
            catch (Exception err)
            {
                LoggerHelper.WriteError(err.ToString(), "清空搜索记录出错", "主程序", ErrorLevel.General, "", "");
            }
        }
        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Puts the page back in its starting state, so reopening it and searching the same
            // keyword runs a fresh search instead of being skipped by SearchData.
            this.Keyword = "";
            _lastKeyword = "";
            HistoryList.Clear();
            FontList.Clear();
            RecommendList.Clear();
            MemoryGC.ClearMemory();
            HasHistory = false;
            HasRecommand = false;
            CurrentScrollVeritcalIndex = 0;
            IsSearchFont = true;
            _lastAggreKeyword = "";
            _lastFontKeyword = "";
            FontCountText = "";
            AggregationCount = -1;
            // Must come after the reset to -1 above, because that setter writes a count text
            // containing -1.
            AggregationCountText = "";
        }
        /// <summary>
        /// 改变当前合集的显示区域
        /// </summary>
        public void AggregationDisplayAreaChanging()
        {
            // Loads the cover images for the collections around the visible area. The calculation
            // and the loading run on the dispatcher, posted from a pool thread so the caller
            // returns at once.
            WaitCallback initNewPageData = new WaitCallback((a) =>
            {
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl =>
                {
                    //判断是否发生滚动
                    if (AggregationScrollVerticalOffset <= 0 && AggregationScrollViewportHeight <= 0) return;
                    // The offset and height are treated as item indexes. The range starts one item
                    // above the offset and is clamped to the list length. For example, offset 5
                    // and height 4 on 7 items load items 4 to 6. An image is loaded only when it is
                    // missing or has no stream, so scrolling back over loaded items does not reload
                    // them. Covers with an empty path are skipped.
                    double end = AggregationScrollVerticalOffset + AggregationScrollViewportHeight <= AggreList.Count ? AggregationScrollVerticalOffset + AggregationScrollViewportHeight : AggreList.Count;
                    double begin = AggregationScrollVerticalOffset > 1 ? AggregationScrollVerticalOffset - 1 : 0;
                    try
                    {
                        FontAggregation.LoadImages(AggreList, begin, end);
                    }
                    catch (Exception ex)
                    {
                        LoggerHelper.WriteError(ex.ToString(), "图片显示错误", "字体搜索", ErrorLevel.General, "", "");
                    }
                    //清理内存
                    MemoryGC.ClearMemory();
                }, null);
            });
            ThreadPool.UnsafeQueueUserWorkItem(initNewPageData, null);
        }
        /// <summary>
        /// 异步请求搜索
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public void SearchAggregationData(string keyword)
        {
            // Runs a collection search on a pool thread. The server is queried for the keyword,
            // and the recommended collections are fetched once if needed. The list is then rebuilt
            // on the dispatcher, unless a newer collection search has started.
            WaitCallback aggreSearch = new WaitCallback((main) =>
            {
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                try
                {
                    // Queued before the network call, so the old collections disappear while the
                    // new search runs.
                    SynchronizationContext.Current.Post(pl =>
                    {
                        AggreList.Clear();
                    }, null);
                    string collection = "";
                    try
                    {
                        // The count is reset to -1 and its text is cleared right after, so no -1
                        // text is left showing during the search.
                        AggregationCount = -1;
                        AggregationCountText = "";
                        collection = AggregationService.AggregationSearchByKeyword(keyword);
                    }
                    catch (Exception ex)
                    {
                        if (!ex.GetType().Equals(typeof(System.Net.WebException)))
                            LoggerHelper.WriteError(ex.ToString(), "搜索合集错误", "字体搜索", ErrorLevel.General, "", "");
                    }
                    // When the search finds nothing, the recommended collections are shown; the first
                    // time, they are fetched here, off the dispatcher, so the window does not freeze.
                    if (FontPlusUser.GetInstance().RecommendAggregationList.Count == 0)
                    {
                        try
                        {
                            // Recommendations are fetched only when the search gave no text or an
                            // empty JSON list, and only while the shared cache is still empty.
                            // After the first success they are reused.
                            if (string.IsNullOrEmpty(collection) || JsonConvert.DeserializeObject<List<FontAggregation>>(collection).Count == 0)
                            {
                                var collection1 = AggregationService.GetAggregationRecommendation();
                                FontPlusUser.GetInstance().RecommendAggregationList = JsonConvert.DeserializeObject<List<FontAggregation>>(collection1);
                            }
                        }
                        catch (Exception ex)
                        {
                            if (!ex.GetType().Equals(typeof(System.Net.WebException)))
                                LoggerHelper.WriteError(ex.ToString(), "获取推荐合集错误", "字体搜索", ErrorLevel.General, "", "");
                        }
                    }
                    //对合集进行赋值
                    SynchronizationContext.Current.Post(pl =>
                    {
                        // A newer search has started: its results, not these, fill the list.
                        if (keyword != _lastAggreKeyword) return;
                        if (AggreList.Count == 0)
                            AggreList.Clear();
                        if (!string.IsNullOrEmpty(collection))
                        {
                            var list = JsonConvert.DeserializeObject<List<FontAggregation>>(collection);
                            list.ForEach(a =>
                            {
                                AggreList.Add(a);
                            });
                            ScrollToTop?.Invoke();
                        }
                        // Counts only the real search results, taken before any recommendations
                        // are added. For example, 0 results with 35 cached recommendations gives a
                        // count of 0 and shows 20 recommendations.
                        AggregationCount = AggreList.Count;
                        if (AggreList.Count == 0)
                        {
                            //显示推荐合集
                            int count = FontPlusUser.GetInstance().RecommendAggregationList.Count > 20 ? 20 : FontPlusUser.GetInstance().RecommendAggregationList.Count;
                            // Shows at most the first 20 cached recommendations when the search
                            // found nothing.
                            for (var i = 0; i < count; i++)
                            {
                                AggreList.Add(FontPlusUser.GetInstance().RecommendAggregationList[i]);
                                ScrollToTop?.Invoke();
                            }
                        }
                        //先显示文字，再显示图片
                        AggregationDisplayAreaChanging();
                    }, null);
                }
                catch (Exception ex)
                {
                    if (!ex.GetType().Equals(typeof(System.Net.WebException)))
                        LoggerHelper.WriteError(ex.ToString(), "搜索合集错误", "字体搜索", ErrorLevel.General, "", "");
                }
            });
            ThreadPool.UnsafeQueueUserWorkItem(aggreSearch, null);
        }
        /// <summary>
        /// 搜索字体
        /// </summary>
        public void SearchData()
        {
            // Runs the search kind chosen by IsSearchFont on a task. The latest keyword is stored
            // before the search starts, so the background steps compare against the right value.
            if (string.IsNullOrWhiteSpace(_lastKeyword)) return;
            Task.Factory.StartNew(() =>
            {
                if (IsSearchFont)
                {
                    // Skips a repeat of the current font keyword. Switching to the collection
                    // search and back therefore does not reload the same fonts.
                    if (_lastFontKeyword == _lastKeyword) return;
                    _lastFontKeyword = _lastKeyword;
                    SearchFontData(_lastKeyword);
                }
                else
                {
                    // Skips a repeat of the current collection keyword, so only a new keyword or a
                    // reset by Dispose triggers a new collection search.
                    if (_lastAggreKeyword == _lastKeyword) return;
                    _lastAggreKeyword = _lastKeyword;
                    SearchAggregationData(_lastKeyword);
                }
            });
        }
    }
}
