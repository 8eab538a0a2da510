/*
 * Shows a list of fonts read from a DataTable, loading it in pages and grouping rows that share a
 * non-empty sort_name into family fonts. Add(DataTable) keeps the table in _dt, sets up the paging
 * counters and loads the first page through AddNextPage and MergeFamilyFont. AddWithFamilyFont
 * then joins each page onto FontList, merging a family that a page boundary has split.
 * DisplayAreaChanging prepares only the rows in view on the UI dispatcher, asks the font service
 * for sample images, and loads the next page once the view passes three quarters of the list.
 * Callers must keep ScrollVerticalOffset and ScrollViewportHeight current, because both are used
 * as item indices.
 */
using EvriVio.Client.Controls;
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.Client.Themes;
using EvriVio.FontLogic.Utils;
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows.Media;
using System.Threading;
using EvriVio.GeneralTools.StaticMethod;

namespace EvriVio.Client.ViewModel
{
    public class FontListViewModel : ViewModelBase
    {
        #region 矩形框显示内容相关

        private bool _dataEmpty = false;//暂无数据

        //当前字体显示大小值
        private double _currentFongSizeValue = 0;
        //当前字体显示文字
        private string _currentFontWord = "";
        //ScrollViewer的高度
        public int ScrollViewportHeight { get; set; } = 0;
        //ScrollViewer垂直的距离
        public int ScrollVerticalOffset { get; set; } = 0;

        // 当前滚动条所在行
        public int CurrentScrollVeritcalIndex { get; set; } = 0;
        /// <summary>
        /// Source table for the paging path; Add(DataTable) and AddAll replace it, and
        /// MergeFamilyFont(int, int) reads its rows through its DefaultView.
        /// </summary>
        protected DataTable _dt = new DataTable();
        //页大小
        protected int _pageSize = 1000;
        //总页数
        protected int _pageTotalNum = -1;
        //加载页数
        protected int _pageLoadedNum = 0;
        #endregion

        /// <summary>
        /// Holds single fonts and family fonts; while a family is expanded, its members from index
        /// 1 onward also sit directly after its row.
        /// </summary>
        public ObservableCollection<LanvaVex> FontList { get; } = new ObservableCollection<LanvaVex>();

        /// <summary>
        /// Invoked, when set, after Add(DataTable) or AddAll has put a new table in place.
        /// </summary>
        public Action ScrollToTop = null;
        public Action ListAddOver = null;
        public FontListViewModel()
        {
            // Starts at the user's base size so the first preview matches the size that ClearAll
            // resets to.
            CurrentFontSizeValue = FontPlusUser.GetInstance().BaseFontSizeValue;
        }
        #region 属性实体对象
        /// <summary>
        /// 获取或设置是否暂无数据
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
        /// 当前字体大小
        /// </summary>
        public double CurrentFontSizeValue
        {
            get
            {
                return _currentFongSizeValue;
            }
            set
            {
                _currentFongSizeValue = value;
                RaisePropertyChanged(() => CurrentFontSizeValue);
            }
        }
        /// <summary>
        /// 当前字体样稿本文
        /// </summary>
        public string CurrentFontWord
        {
            get
            {
                return _currentFontWord;
            }
            set
            {
                _currentFontWord = value;
                RaisePropertyChanged(() => CurrentFontWord);
            }
        }

        /// <summary>
        /// Resets only the preview size, the sample word and the remembered scroll row; FontList
        /// and the paging counters are left as they are.
        /// </summary>
        public void ClearAll()
        {
            CurrentFontSizeValue = FontPlusUser.GetInstance().BaseFontSizeValue;
            CurrentFontWord = "";
            CurrentScrollVeritcalIndex = 0;
            return;
        }
        #endregion

        /// <summary>
        /// Calls FontInfoJust on each font before adding it, then sets DataEmpty from the new
        /// count, so an empty list with an empty FontList shows the no-data state.
        /// </summary>
        protected void Add(List<LanvaVex> list)
        {
            list.ForEach(f =>
            {
                f.FontInfoJust();
                FontList.Add(f);
            });
            DataEmpty = FontList.Count <= 0;
        }

        /// <summary>
        /// Example: 2500 rows with page size 1000 gives ceil(2.5) = 3 pages; 800 rows gives -1,
        /// which means everything fits in the first page.
        /// </summary>
        protected void Add(DataTable dt)
        {
            _dt.Clear();
            _dt = dt;
            //如果返回的记录总数（dt.Rows.Count）少于页大小（_pageSize），则说明全部记录加载完毕
            if (dt.Rows.Count < _pageSize)
                _pageTotalNum = -1;
            else
            {
                //计算总页数，并向上取整
                _pageTotalNum = Convert.ToInt32(Math.Ceiling((double)dt.Rows.Count / _pageSize));
            }
            //为加载页码赋值
            _pageLoadedNum = 0;
            // The first page must be in FontList before DisplayAreaChanging runs, since that
            // method only works on rows already in the list.
            AddNextPage();
            if (ScrollToTop != null)
                ScrollToTop();
            DisplayAreaChanging();
        }


        //把数据全部加载插入列表
        private void Add(DataTable dt, int start, int end)
        {
            // Reads the dt argument, so rows come from the passed table.
            if (dt.Rows.Count == 0) return;
            // Rows are read through DefaultView, so a sort or row filter set on that view decides
            // which rows fall in start..end.
            DataView dv = dt.DefaultView;
            // Clamping keeps a last page that is partly filled from indexing past the view.
            end = end > dv.Count ? dv.Count : end;
            for (int i = start; i < end; i++)
            {
                FontList.Add(LanvaVex.Converter(dv[i].Row, false));
            }
        }

        /// <summary>
        /// 加载下一页数据
        /// </summary>
        private void AddNextPage()
        {
            // With _pageTotalNum at -1 the next check does not apply, so exactly one
            // MergeFamilyFont(0, 1000) call runs and the paging check in DisplayAreaChanging never
            // asks for more.
            if (_pageSize == -1) return;//如果页大小为-1，则返回所有记录，不用继续加载
            if (_pageTotalNum > 0 && _pageLoadedNum >= _pageTotalNum)//数据加载完，直接退出
                return;
            // Page n covers rows n*1000 up to (n+1)*1000; MergeFamilyFont clamps the end.
            MergeFamilyFont(_pageLoadedNum * _pageSize, (_pageLoadedNum + 1) * _pageSize);
            _pageLoadedNum++;
        }

        /// <summary>
        /// Two rows count as one family only when sort_name is non-empty and equal, so rows with
        /// empty names never group; any exception, such as a missing column, is treated as no
        /// match.
        /// </summary>
        private bool FamilyEquals(DataRow dr1, DataRow dr2)
        {
            try
            {
                string name1 = dr1["sort_name"].ToString();
                if (string.IsNullOrEmpty(name1)) return false;
                return name1 == dr2["sort_name"].ToString();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Compares loaded fonts by FontFamilyName with the same rule: an empty name on either side
        /// means no match.
        /// </summary>
        private bool FamilyEquals(LanvaVex font1, LanvaVex font2)
        {
            if (string.IsNullOrEmpty(font1.FontFamilyName) || string.IsNullOrEmpty(font2.FontFamilyName))
                return false;
            return font1.FontFamilyName == font2.FontFamilyName;
        }

        /// <summary>
        /// 检查数据表是否含必要字段
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        protected bool CanMerge(DataTable dt, int start, int end)
        {
            // Without sort_name no grouping is possible, so the rows in range are added as plain
            // fonts and the caller must stop.
            if (!dt.Columns.Contains("sort_name"))
            {
                Add(dt, start, end);
                return false;
            }
            else
                return true;
        }
        /// <summary>
        /// Appends a page of already-grouped fonts, first joining its first entry to the list's
        /// last entry when both belong to the same family, so a family cut by a page boundary shows
        /// as one row.
        /// </summary>
        public void AddWithFamilyFont(List<LanvaVex> list)
        {
            int i = FontList.Count - 1;
            // The join is tried only when FontList already holds at least two items.
            if (i > 0 && FamilyEquals(FontList[i], list[0]))
            {
                // Existing family row: a new family gives up its members to it, and a single font
                // becomes one more member.
                if (FontList[i].CurrentFontType == FontType.FamilyFont)
                {
                    if (list[0].CurrentFontType == FontType.FamilyFont)
                    {
                        for (int j = 0; j < list[0].FamilyList.Count; j++)
                        {
                            FontList[i].FamilyList.Add(list[0].FamilyList[j]);
                        }
                    }
                    else
                    {
                        FontList[i].FamilyList.Add(list[0]);
                    }

                    FontList[i].SetPatriarch();
                }
                else
                {
                    // Existing single font: it joins the new family, which then replaces it at the
                    // end of the list.
                    if (list[0].CurrentFontType == FontType.FamilyFont)
                    {
                        list[0].FamilyList.Add(FontList[i]);
                        list[0].SetPatriarch();
                        FontList.RemoveAt(i);
                        FontList.Add(list[0]);
                    }
                    else
                    {
                        // Two single fonts of one family are wrapped in a new family row that
                        // takes the old row's place.
                        LanvaVex tFont = new LanvaVex() { CurrentFontType = FontType.FamilyFont };
                        tFont.FamilyList.Add(FontList[i]);
                        tFont.FamilyList.Add(list[0]);
                        tFont.SetPatriarch();

                        FontList.RemoveAt(i);
                        FontList.Add(tFont);
                    }
                }
                // The first entry has now been merged into the last row, so it must not be
                // appended again below.
                list.RemoveAt(0);
            }

            list.ForEach(l =>
            {
                // Only cloud fonts get their collected flag checked here before they are shown.
                if (l.CurrentFontType == FontType.CloudFont)
                    l.IsCollected = LanvaVex.AggregationFontContains(l.FontId);
                FontList.Add(l);
            });


        }
        /// <summary>
        /// 合并家族字体
        /// </summary>
        /// <param name="i"></param>
        /// <param name="end"></param>
        public void MergeFamilyFont(int i, int end)
        {
            // Without sort_name, CanMerge has already added rows start..end as plain fonts, so no
            // grouping is done.
            if (!CanMerge(_dt, i, end)) return;
            //获取需要加载的数据
            DataView dv = _dt.DefaultView;
            List<LanvaVex> fontList = new List<LanvaVex>();
            //end如果大于_dt.Rows.Count，则将end赋值为_dt.Rows.Count
            end = end > dv.Count ? dv.Count : end;

            // Groups runs of consecutive rows. Example with names A,A,B,C,C and end 5: rows 0-1
            // become family A, row 2 is checked against row 3, differs and is added alone, rows
            // 3-4 become family C, and i ends at 5.
            while (i < end - 1)
            {
                if (FamilyEquals(dv[i].Row, dv[i + 1].Row))
                {
                    int j = i;
                    //如果字库家族基本信息不为空，则添加一个字库家族对象
                    LanvaVex tFont = new LanvaVex() { CurrentFontType = FontType.FamilyFont };
                    // Every row in the run is compared with the run's first row j; the run never
                    // reads past the clamped end, so the page boundary can split a family.
                    while (i < end && FamilyEquals(dv[j].Row, dv[i].Row))
                    {
                        tFont.FamilyList.Add(LanvaVex.Converter(dv[i].Row, false));
                        i++;
                    }
                    if (tFont.FamilyList.Count == 1)
                    {
                        fontList.Add(tFont.FamilyList[0]);
                    }
                    else
                    {
                        if (tFont.FamilyList.Count == 0)
                        {
                            throw new Exception($"{dv[i - 1]["sort_name"]}家族没有成员");
                        }
                        tFont.SetPatriarch();
                        fontList.Add(tFont);
                    }
                }
                else
                {
                    //字体家族为空，则加载一个字体
                    LanvaVex tFont = LanvaVex.Converter(dv[i].Row, false);

                    fontList.Add(tFont);

                    i++;
                }
            }
            // The last row of the range is left over only when it differs from the row before it,
            // because a run would already have taken it.
            if (i < end)
            {
                LanvaVex tFont = LanvaVex.Converter(dv[i].Row, false);

                fontList.Add(tFont);
            }
            // The page goes through AddWithFamilyFont so a family begun on the previous page keeps
            // growing.
            AddWithFamilyFont(fontList);
        }
        /// <summary>
        /// 用于收藏字库
        /// </summary>
        /// <param name="dt"></param>
        public void MergeFamilyFont(DataTable dt, bool loadAllData)
        {
            // Groups by sort_name across the whole table, not only adjacent rows, and passes
            // loadAllData to every conversion.
            if (!CanMerge(dt, 0, dt.Rows.Count)) return;
            //获取需要加载的数据
            DataView dv = dt.DefaultView;
            // FindRows searches on the view's sort key, so the sort must be set first; it stays
            // set on the table's DefaultView afterwards.
            dv.Sort = "sort_name";
            List<LanvaVex> fontList = new List<LanvaVex>();
            //检索过的字库id列表
            List<int> fontIdOfFind = new List<int>();

            for (int i = 0; i < dv.Count; i++)
            {
                // Rows already placed in a family are skipped, so each fontid appears once.
                if (fontIdOfFind.Contains(Convert.ToInt32(dt.Rows[i]["fontid"])))
                    continue;
                DataRowView[] drs = dv.FindRows(new object[] { dt.Rows[i]["sort_name"].ToString() });
                // Rows with an empty sort_name all match one another in FindRows, so the emptiness
                // check keeps them as separate single fonts.
                if (drs.Count() > 1 && !string.IsNullOrEmpty(dt.Rows[i]["sort_name"].ToString()))
                {
                    LanvaVex tFont = new LanvaVex() { CurrentFontType = FontType.FamilyFont };
                    foreach (var row in drs)
                    {
                        tFont.FamilyList.Add(LanvaVex.Converter(row.Row, loadAllData));
                        fontIdOfFind.Add(Convert.ToInt32(row["fontid"]));
                    }
                    tFont.SetPatriarch();

                    fontList.Add(tFont);

                }
                else
                {
                    fontList.Add(LanvaVex.Converter(dt.Rows[i], loadAllData));
                    fontIdOfFind.Add(Convert.ToInt32(dt.Rows[i]["fontid"]));
                }
            }
          
            // Appended without a join to the list's last row and without the cloud collected check
            // that AddWithFamilyFont does.
            fontList.ForEach(l =>
            {
                FontList.Add(l);
            });
        }

        #region 界面显示区域大小改变时触发（预览区域、翻页）
        /// <summary>
        /// 矩形框显示区域大小改变时触发
        /// </summary>
        public void DisplayAreaChanging()
        {
            // The work item only posts back to the dispatcher, so everything in the body runs on
            // the UI thread, where FontList may be changed.
            WaitCallback waitCallback = state =>
            {
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl =>
                {
                    if (FontList.Count == 0) return;
                    // Both values at zero means the viewer has not reported a size yet, so there
                    // is no visible range.
                    if (ScrollVerticalOffset == 0 && ScrollViewportHeight == 0) return;
                    try
                    {
                        // Example: offset 10, height 8 and 100 fonts give start 9 and end 19, so
                        // items 9-18 are prepared, one extra row on each side of the view.
                        double end = ScrollVerticalOffset + ScrollViewportHeight + 1 <= FontList.Count ?
                                   ScrollVerticalOffset + ScrollViewportHeight + 1 : FontList.Count;
                        double start = ScrollVerticalOffset > 1 ? ScrollVerticalOffset - 1 : 0;

                        List<LanvaVex> downLoadList = new List<LanvaVex>();
                        for (int i = Convert.ToInt32(start); i < Convert.ToInt32(end); i++)
                        {
                            FontList[i].FontWidth = CurrentFontWidth;
                            if (FontList[i].FontId > 0)
                            {
                                FontList[i].AggregationCollectionJust();
                            }
                            // Local fonts are drawn from text with a brush, so they need no
                            // downloaded image.
                            if (FontList[i].CurrentFontType == FontType.LocalFont)
                            {
                                DispalayLocalFont(FontList[i]);
                                continue;
                            }

                            // Only non-local fonts are collected for the image request below.
                            downLoadList.Add(FontList[i]);

                            FontList[i].LoadData();
                            FontList[i].IsLocalExist();
                            FontList[i].SizeProportion = CurrentFontSizeValue;
                            if (FontPlusUser.GetInstance().CurrentTheme == ThemeType.Default)
                                FontList[i].CurrentImage = FontList[i].FontImage;
                            else
                                FontList[i].CurrentImage = FontList[i].FontNightImage;
                        }


                        // Returning here also skips the next-page check, so a view holding only
                        // local fonts does not load more pages from this call.
                        if (downLoadList.Count == 0) return;
                        if (!string.IsNullOrWhiteSpace(CurrentFontWord))
                        {

                            // The request runs on the UI thread, and a failure comes back as an
                            // empty list after a message box.
                            var imageList = FontWordChanged(downLoadList, CurrentFontWord);

                            imageList.ForEach(o =>
                            {
                                // Images are matched by FontId, and only the first list item with
                                // that id receives one.
                                var flist = FontList.Where(d => d.FontId == o.FontId);
                                if (flist.Count() > 0)
                                {
                                    if (FontPlusUser.GetInstance().CurrentTheme == ThemeType.Default)
                                        flist.First().CurrentImage = o.Image;
                                    else
                                        flist.First().CurrentImage = o.NightImage;
                                }
                            });
                        }
                        //当前显示区域的字体已经加载完毕，所以直接执行垃圾回收，回收内存
                        MemoryGC.ClearMemory();

                        if (_pageTotalNum > 0 && FontList.Count > 0)
                        {
                            // Integer division comes first: with 1000 fonts the threshold is
                            // 1000/4*3 = 750. The new rows are not prepared by this call.
                            if (ScrollVerticalOffset > FontList.Count / 4 * 3) AddNextPage();
                        }

                    }
                    catch { }
                },
                null);
            };
            // The callback is queued without carrying over the caller's execution context.
            ThreadPool.UnsafeQueueUserWorkItem(waitCallback, null);
        }

        /// <summary>
        /// Shows the sample word, or the font's own display name when the word is blank, in white
        /// on the dark theme and black otherwise, at the current size.
        /// </summary>
        private void DispalayLocalFont(LanvaVex font)
        {
            //加载文字
            if (string.IsNullOrWhiteSpace(CurrentFontWord))
            {
                font.FontDisplayText = font.FontDisplayName;
            }
            else
            {
                font.FontDisplayText = CurrentFontWord.Trim();
            }

            if (FontPlusUser.GetInstance().CurrentTheme == ThemeType.Dark)
            {
                font.FontColor = new SolidColorBrush(Colors.White);
            }
            else
            {
                font.FontColor = new SolidColorBrush(Colors.Black);
            }
            font.FontHeight = CurrentFontSizeValue;
        }


        /// <summary>
        /// 设置显示图片的内容
        /// </summary>
        /// <param name="font"></param>
        /// <returns></returns>
        public static FontImage SetFontImage(LanvaVex font)
        {
            // Copies both theme images of a font so the caller can pick one by theme.
            FontImage fontImage = new FontImage();
            fontImage.Image = font.FontImage;
            fontImage.NightImage = font.FontNightImage;
            return fontImage;
        }
        ///<summary>
        /// 改变样稿显示内容
        /// </summary>
        /// <param name="list"></param>
        /// <param name="fontword"></param>
        /// <returns></returns>
        public static List<FontImage> FontWordChanged(List<LanvaVex> list, string fontword)
        {
            // Example: ids 12 and 34 give "12,34,", and the Trim(',') below sends "12,34".
            string fontIdList = "";
            foreach (var font in list)
            {
                fontIdList += font.FontId + ",";
            }
            try
            {
                // Truncation happens before Trim, so leading spaces count toward the 12
                // characters.
                if (fontword.Length > 12)
                    fontword = fontword.Substring(0, 12);
                var str = FontService.GetFontImage(fontword.Trim(), fontIdList.Trim(','));
                List<FontImage> imageList = JsonConvert.DeserializeObject<List<FontImage>>(str);
                EvriVio.FontLogic.Utils.LoggerHelper.WriteBehavior(InfoBehavior.Fetch_Draft, fontword, "", "", "");
                return imageList;
            }
            catch (Exception)
            {
                // Any failure, whether in the request or the JSON, shows one error box and returns
                // an empty list, so callers set no images.
                TransparentMessageBox.Show("网络异常请重试！", TransparentMessageBox.TranparentBoxType.Error);
                return new List<FontImage>();
            }
        }
        #endregion

        #region 家族字体展开
        /// <summary>
        /// Must be called after FontFamilyIsExpanded has been switched, because the flag's new
        /// value decides whether rows are inserted or removed.
        /// </summary>
        public void FontExpand(LanvaVex font)
        {

            int i = FontList.IndexOf(font);
            if (i < 0)
                return;
            // Members are inserted in reverse at i+1 so they end in order. Example: four members
            // at index 5 give members 1, 2, 3 at indexes 6, 7, 8; member 0 is not inserted.
            if (font.FontFamilyIsExpanded)
            {
                for (int j = font.FamilyList.Count - 1; j >= 1; j--)
                {
                    FontList.Insert(i + 1, font.FamilyList[j]);
                }
            }
            else
            {
                // Collapsing removes Count-1 rows after the family row, so those rows must still
                // be the inserted members.
                for (int j = 1; j < font.FamilyList.Count; j++)
                {
                    FontList.RemoveAt(i + 1);
                }
            }
        }
        #endregion

        /// <summary>
        /// 刷新字库对应的分组集，一般是当添加新的分组集时调用
        /// </summary>
        public void RefreshFontCollection()
        {
            // Re-runs the collection check on every row, expanded members included.
            if (FontList.Count > 0)
            {
                foreach (var font in FontList)
                {
                    font.AggregationCollectionJust();
                }
            }
        }
            #region 列表页共用状态
        private bool _isLoadingData = false;
        private string _copyrightText = "";
        private bool _isShowMemberPayTips = false;
        private string _memberPayTipsUrl = "";
        private string _memberPayTipsButtonUrl = "";

        /// <summary>
        /// 列表类型（企业字库、会员字库）
        /// </summary>
        public FontListVMType VMType { get; set; }
        /// <summary>
        /// 页面尚未加载过数据，页面显示时据此初始化
        /// </summary>
        public bool FirstLoad { get; set; } = true;
        /// <summary>
        /// 当前是否有筛选条件
        /// </summary>
        public bool HasCondition { get; set; } = false;
        /// <summary>
        /// 当前选中的是会员标签
        /// </summary>
        public bool IsMemberTabCheck { get; set; } = false;
        /// <summary>
        /// 字体显示宽度，显示区域刷新时赋给字体
        /// </summary>
        public double CurrentFontWidth { get; set; } = 264;
        /// <summary>
        /// 当前显示浮动预览的字体
        /// </summary>
        public LanvaVex InfoThumbnailFont { get; set; } = null;

        /// <summary>
        /// 数据加载中
        /// </summary>
        public bool IsLoadingData
        {
            get { return _isLoadingData; }
            set
            {
                _isLoadingData = value;
                RaisePropertyChanged(() => IsLoadingData);
            }
        }
        /// <summary>
        /// 版权字体数量提示
        /// </summary>
        public string CopyrightText
        {
            get { return _copyrightText; }
            set
            {
                _copyrightText = value;
                RaisePropertyChanged(() => CopyrightText);
            }
        }
        /// <summary>
        /// 是否显示开通会员提示
        /// </summary>
        public bool IsShowMemberPayTips
        {
            get { return _isShowMemberPayTips; }
            set
            {
                _isShowMemberPayTips = value;
                RaisePropertyChanged(() => IsShowMemberPayTips);
            }
        }
        /// <summary>
        /// 开通会员提示图片
        /// </summary>
        public string MemberPayTipsUrl
        {
            get { return _memberPayTipsUrl; }
            set
            {
                _memberPayTipsUrl = value;
                RaisePropertyChanged(() => MemberPayTipsUrl);
            }
        }
        /// <summary>
        /// 开通会员提示按钮图片
        /// </summary>
        public string MemberPayTipsButtonUrl
        {
            get { return _memberPayTipsButtonUrl; }
            set
            {
                _memberPayTipsButtonUrl = value;
                RaisePropertyChanged(() => MemberPayTipsButtonUrl);
            }
        }

        /// <summary>
        /// 会员字体列表（会员页或会员标签）且用户不是会员时，显示"open_member"活动的开通提示
        /// </summary>
        public void MemberPayTipsJust()
        {
            // The tip is shown only for a member list or member tab, when an "open_member"
            // activity exists and MemberJust() returns zero or less.
            var tipsList = FontPlusUser.GetInstance().MemberActivityTipsList;
            int index = tipsList.FindIndex(m => m.name == "open_member");
            bool memberList = VMType == FontListVMType.Member || IsMemberTabCheck;
            if (!memberList || index < 0 || FontPlusUser.GetInstance().MemberJust() > 0)
            {
                IsShowMemberPayTips = false;
                return;
            }
            // The member page uses the member_ image URLs, and the member tab of another list uses
            // the plain nav URLs.
            MemberPayTipsUrl = VMType == FontListVMType.Member ? tipsList[index].member_nav_url : tipsList[index].nav_url;
            MemberPayTipsButtonUrl = VMType == FontListVMType.Member ? tipsList[index].member_nav_button_url : tipsList[index].nav_button_url;
            IsShowMemberPayTips = true;
        }

        /// <summary>
        /// 一次加载全部记录（不分页），家族字体合并显示
        /// </summary>
        protected void AddAll(DataTable dt)
        {
            // Loads every row at once; _pageTotalNum -1 stops DisplayAreaChanging from asking for
            // more pages, and families are still grouped through MergeFamilyFont.
            _dt = dt;
            _pageTotalNum = -1;
            _pageLoadedNum = 0;
            MergeFamilyFont(0, dt.Rows.Count);
            ScrollToTop?.Invoke();
            DisplayAreaChanging();
        }

        /// <summary>
        /// 鼠标停留的字体显示浮动预览，其它字体的预览隐藏
        /// </summary>
        public void SettingFontInfoButton(System.Windows.Controls.ListBox listBox)
        {
            LanvaVex font = null;
            // Walks up from the element under the mouse to its ListBoxItem; if that element is not
            // a Visual, the walk stops at once and no font is found.
            var element = System.Windows.Input.Mouse.DirectlyOver as System.Windows.DependencyObject;
            while (element is System.Windows.Media.Visual && !(element is System.Windows.Controls.ListBoxItem))
                element = VisualTreeHelper.GetParent(element);
            var item = element as System.Windows.Controls.ListBoxItem;
            // The container must belong to this ListBox, so an item of a nested or other list is
            // not taken.
            if (item != null && System.Windows.Controls.ItemsControl.ItemsControlFromItemContainer(item) == listBox)
                font = listBox.ItemContainerGenerator.ItemFromContainer(item) as LanvaVex;
            // Only one preview is shown at a time: the previous font's preview is hidden whenever
            // the pointer is over a different font or over no font.
            if (InfoThumbnailFont != null && InfoThumbnailFont != font)
                InfoThumbnailFont.IsShowInfoThumbnail = false;
            if (font != null)
                font.IsShowInfoThumbnail = true;
            InfoThumbnailFont = font;
        }
        #endregion
    }
}
