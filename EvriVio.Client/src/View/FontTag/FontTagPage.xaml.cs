/*
 * Shows the user's font tags as a vertical stack of detail controls, each bound to one entry of
 * the view model's FontTagList, and keeps that stack in step with view model events and Messenger
 * messages. ScrollChange walks the stack, estimates the height of each shown tag's fonts, and
 * hands the view model only the fonts that fall inside the viewport plus a margin, so that only
 * those get drawn. A slide-in panel lists the tags that allow setting; dragging reorders that
 * list, and saving copies the new order into FontTagList and the FontPlusUser instance's
 * SelfFontTagList. Several view model events are raised off the UI thread, so their handlers queue
 * a thread pool item that posts the real work back to the application dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using EvriVio.Client.Controls;
using EvriVio.Client.DataClients;
using EvriVio.Client.Entity;
using EvriVio.Client.ViewModel.FontTag;
using EvriVio.Client.View.FontSearch;
using EvriVio.Client.View.Font;
using EvriVio.FontLogic.Utils;
using GalaSoft.MvvmLight.Messaging;
using EvriVio.Client.UIInteraction;
using System.Windows.Input;

namespace EvriVio.Client.View.FontTag
{
    /// <summary>
    /// MyFontPage.xaml 的交互逻辑
    /// </summary>
    public partial class MyFontPage : Page
    {
        /// <summary>
        /// View model shared by every handler on this page; it is created once in the constructor
        /// and becomes the DataContext at its end.
        /// </summary>
        private MyFontViewModel vm;

        public MyFontPage()
        {
            InitializeComponent();
            vm = new MyFontViewModel();
            this.SizeChanged += FontSearchPage_SizeChanged;
            // A sample chapter change only redraws once the page is loaded, because the layout it
            // depends on does not exist before then.
            Messenger.Default.Register<Object>(this, UIInteraction.MessageToken.FontSampleChapterChange, (currentSize) =>
            {
                if (this.IsLoaded)
                    vm.DisplayAreaChanging(); 
            }, false);

            //滚动条 页脚改变字号
            pageBottom.FontSizeChanged += (fontsize) =>
            {
                // The size is stored even before load, so the first ScrollChange from Page_Loaded
                // already uses it.
                vm.CurrentFontSizeValue = fontsize;
                if (this.IsLoaded)
                    ScrollChange();
            };

            keyword.OnFontWordChanged += (word) =>
            {
                // The word is stored before redrawing so DisplayAreaChanging renders with the new
                // text.
                vm.CurrentFontWord = word;
                if (this.IsLoaded)
                    vm.DisplayAreaChanging();
            };

            //字库添加
            vm.OnFontTagAdd += (fonttag) =>
            {
                // A new tag goes in at position 1, directly after the stack's first child, so it
                // appears first among the tag controls.
                FontTagDetailUserControl content = new FontTagDetailUserControl();
                content.FontTag = fonttag;
                content.Margin = new Thickness(0, 0, 0, 6);
                content.VerticalAlignment = VerticalAlignment.Stretch;
                content.HorizontalAlignment = HorizontalAlignment.Stretch;
                stack.Children.Insert(1, content);

                vm.SetDetailListVisibility();
	            SetTagCollapseButtonStyle();
            };

            // On logout the page drops all of its Messenger registrations through Dispose.
            Messenger.Default.Register<object>(this, MessageToken.UserLogout, (sender) =>
            {
                Dispose();
            }, false);

            #region 删除标签

            Messenger.Default.Register<string>(this, MessageToken.FontTagDel, (fonttagId) =>
            {
                try
                {
                    // The index stays -1 when no detail control carries this id, and then nothing
                    // is removed from the stack.
                    int indexPanel = -1;
                    for (int i = 0; i < stack.Children.Count; i++)
                    {
                        FontTagDetailUserControl itemContainer = stack.Children[i] as FontTagDetailUserControl;
                        if (itemContainer.FontTag.FontTagId == fonttagId)
                        {
                            indexPanel = i;
                            break;
                        }
                    }
                    if (indexPanel >= 0)
                    {
                        //删除列表ui
                        stack.Children.RemoveAt(indexPanel);
                    }
                    //删除设置里的UI
                    if (tagsortlist.Items.Count > 0)
                    {
                        int indexsort = -1;
                        for (int i = 0; i < tagsortlist.Items.Count; i++)
                        {
                            FontTagUserControl itemContainer = tagsortlist.Items[i] as FontTagUserControl;
                            if (itemContainer.FontTag.FontTagId == fonttagId)
                            {
                                indexsort = i;
                                break;
                            }
                        }
                        if (indexsort >= 0)
                        {
                            //删除设置里的UI
                            tagsortlist.Items.RemoveAt(indexsort);
                        }
                    }
	                // The collapse toggle is recomputed before the entity is removed, so the row
	                // count still uses the old FontTagList count.
	                SetTagCollapseButtonStyle();
                    //删除实体
                    vm.FontTagDelete(fonttagId);
                }
                catch (Exception e)
                {
                    // Any failure in either search or removal is logged with the tag id, and the
                    // view model delete is then skipped.
                    LoggerHelper.WriteError(e.ToString(), "删除标签错误", "我的字库", ErrorLevel.顶级,FontPlusUser.GetInstance().Token , fonttagId);
                } 
            }, false);
            #endregion
            vm.AddToList += new Action(AddSelfFontTagToStackPanel);
            vm.OnRefreshDataArea += new Action(ScrollChange);
            vm.OnFontTagReset += new Action(PageReset);
            vm.OnSetTagVisibility += () =>
            {
                // Posting through a DispatcherSynchronizationContext built on the application
                // dispatcher runs the update on the UI thread, whichever thread raised the event.
                WaitCallback callback = delegate(object state)
                {
                    SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post(pl =>
                    {
                        try
                        {
                            for (int i = 0; i < stack.Children.Count; i++)
                            {
                                FontTagDetailUserControl childcontrol = stack.Children[i] as FontTagDetailUserControl;
                                // Tags without an id are matched by name instead; First throws
                                // when no entry matches, which ends the loop and is logged below.
                                if (!string.IsNullOrEmpty(childcontrol.FontTag.FontTagId))
                                    childcontrol.FontTag.IsShow = vm.FontTagList.First(f => f.FontTagId == childcontrol.FontTag.FontTagId).IsShow;
                                else
                                    childcontrol.FontTag.IsShow = vm.FontTagList.First(f => f.FontTagName == childcontrol.FontTag.FontTagName).IsShow;
                            }
                        }
                        catch (Exception e)
                        {
                            LoggerHelper.WriteError(e.ToString(), "标签显隐设置失败", "我的字库", ErrorLevel.顶级,FontPlusUser.GetInstance().Token, "");
                        } 
                    }, null);
                };
                ThreadPool.UnsafeQueueUserWorkItem(callback, null);
            };
            vm.OnUserLogout += () =>
            {
                WaitCallback callback = delegate(object state)
                {
                    SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post(pl =>
                    {
                        try
                        {
                            // Removes every child except the first and the last; with 7 children
                            // this removes 5, starting at index 1.
                            this.stack.Children.RemoveRange(1, stack.Children.Count - 2);
                            this.stack.UpdateLayout();
                            this.scrollview.UpdateLayout();
                            vm.SetDetailListVisibility();
                        }
                        catch (Exception e)
                        {
                            LoggerHelper.WriteError("this.stack.Children.Count：" + this.stack.Children.Count + "\r\n" + e.ToString(), "标签删除出错", "我的字库", ErrorLevel.顶级, "", "");
                        }
                        // The memory cleanup runs whether or not the removal above succeeded.
                        EvriVio.GeneralTools.StaticMethod.MemoryGC.ClearMemory();
                    }, null);
                };
                // Unlike the other handlers, this one queues with QueueUserWorkItem, so the work
                // item carries the caller's execution context.
                ThreadPool.QueueUserWorkItem(callback, null);
            };

            vm.OnRefreshList += new Action(RefreshStackPanel);

            this.DataContext = vm;
        }

        /// <summary>
        /// A width change alters both the collapse row count and the font layout, so both are
        /// recomputed.
        /// </summary>
        private void FontSearchPage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            mainGd.Width = this.ActualWidth;
            vm.CurrentFontWidth = this.ActualWidth;
	        SetTagCollapseButtonStyle();
            ScrollChange();
        }

        /// <summary>
        /// Keeps the stack's first and last children and rebuilds only the tag controls between
        /// them from FontTagList entries 1 to Count-2.
        /// </summary>
        private void RefreshStackPanel()
        {
            try
            {
                // Removes from the end so earlier indices stay valid; with 6 children it removes
                // indices 4, 3, 2 and 1.
                for (int i = this.stack.Children.Count - 2; i > 0; i--)
                {
                    this.stack.Children.RemoveAt(i);
                }

                // Each control is inserted at position 1 while walking backwards, so the stack
                // ends in list order; with 5 entries, indices 3, 2 and 1 are inserted and end up
                // in the order 1, 2, 3.
                for (int index = vm.FontTagList.Count - 2; index > 0; index--)
                {
                    FontTag.FontTagDetailUserControl controlItem = new FontTag.FontTagDetailUserControl();
                    controlItem.FontTag = vm.FontTagList[index];
                    controlItem.Margin = new Thickness(0, 0, 0, 6);
                    controlItem.VerticalAlignment = VerticalAlignment.Stretch;
                    controlItem.HorizontalAlignment = HorizontalAlignment.Stretch;
                    this.stack.Children.Insert(1, controlItem);
                }
            }
            catch (Exception exp)
            {
                LoggerHelper.WriteError("this.stack.Children.Count：" + this.stack.Children.Count + "\r\n" + exp.ToString(), "标签刷新出错", "我的字库", ErrorLevel.顶级, FontPlusUser.GetInstance().Token, "");
            }
        }

        /// <summary>
        /// 添加标签
        /// </summary>
        private void AddSelfFontTagToStackPanel()
        {
            // Unlike RefreshStackPanel, this clears the whole stack and adds one control for every
            // FontTagList entry, index 0 included.
            try
            {
                this.stack.Children.Clear();
                for (int i = 0; i < vm.FontTagList.Count; i++)
                {
                    // A failure in one control is logged and skipped, so the other tags still get
                    // their controls.
                    try
                    {
                        FontTag.FontTagDetailUserControl control = new FontTagDetailUserControl();
                        control.FontTag = vm.FontTagList[i];
                        control.Margin = new Thickness(0, 0, 0, 6);
                        control.VerticalAlignment = VerticalAlignment.Stretch;
                        control.HorizontalAlignment = HorizontalAlignment.Stretch;
                        this.stack.Children.Add(control);
                    }
                    catch (Exception e)
                    {
                        LoggerHelper.WriteError(e.ToString(), "标签UI错误", "我的字库", ErrorLevel.顶级, FontPlusUser.GetInstance().Token, "");
                    }
                }
	            SetTagCollapseButtonStyle();
            }
            catch (Exception e)
            {
                LoggerHelper.WriteError(e.ToString(), "标签UI错误2", "我的字库", ErrorLevel.顶级, FontPlusUser.GetInstance().Token, "");
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ScrollChange();
        }

        #region 添加标签
        /// <summary>
        /// Slides the mask panel along X over 0.3 seconds: in from its full width to 0 when
        /// showing, and out from 0 to its full width when hiding.
        /// </summary>
        private void ShowScreeningPop(bool isShow)
        {
            // The mask is made visible first, even when hiding, so the slide-out animation can be
            // seen.
            mask.Visibility = System.Windows.Visibility.Visible;
            var translate = new TranslateTransform();
            mask.RenderTransform = translate;

            var dubleAnim = new DoubleAnimation();
            if (isShow)
            {
                dubleAnim.From = mask.ActualWidth;
                dubleAnim.To = 0;
            }
            else
            {
                dubleAnim.From = 0;
                dubleAnim.To = mask.ActualWidth;
            }
            dubleAnim.Duration = new Duration(TimeSpan.FromSeconds(0.3));
            // A fresh NameScope on each call lets "translate" be registered again without clashing
            // with the name from the previous call.
            NameScope.SetNameScope(this, new NameScope());
            this.RegisterName("translate", translate);

            Storyboard story = new Storyboard();
            story.AutoReverse = false;
            story.Children.Add(dubleAnim);
            Storyboard.SetTargetName(dubleAnim, "translate");
            Storyboard.SetTargetProperty(dubleAnim, new PropertyPath(TranslateTransform.XProperty));
            // The mask is hidden only after the slide-out finishes; after a slide-in it stays
            // visible.
            story.Completed += (sender, e) =>
            {
                if (!isShow)
                {
                    mask.Visibility = System.Windows.Visibility.Hidden;
                }
            };
            mask.BeginStoryboard(story);
        }

        /// <summary>
        /// Closes the panel at once and applies the new order afterwards, through a dispatcher
        /// post, on the UI thread.
        /// </summary>
        private void TagEditSave_Click(object sender, RoutedEventArgs e)
        {
            ShowScreeningPop(false);
            Task.Factory.StartNew(() =>
            {
                WaitCallback callback = delegate(object state)
                {
                    try
                    {
                        SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                        SynchronizationContext.Current.Post(pl =>
                        {
                            SetFontTagSort();
                        }, null);
                    }
                    catch (Exception ex)
                    {
                        LoggerHelper.WriteError(ex.ToString(), "标签排序错误", "我的标签", ErrorLevel.顶级,FontPlusUser.GetInstance().Token , "");
                    } 
                };
                ThreadPool.UnsafeQueueUserWorkItem(callback, null);
            });
        }
        /// <summary>
        /// Cancel drops any drag order without touching FontTagList or SelfFontTagList.
        /// </summary>
        private void TagEditCancel_Click(object sender, RoutedEventArgs e)
        {
            ShowScreeningPop(false);
            tagsortlist.Items.Clear();
            vm.SetDetailListVisibility();//本地的设计是每次设置完标签，都会把我的标签页全部刷一遍。
                                         //但是这次的设计是每次设置完标签。就不刷新我的标签页了。
                                         //但是点击提交按钮或者取消按钮的话，这个时间去执行一次刷新显示的函数。
        }
        /// <summary>
        /// Sort panel position i maps to FontTagList index i + 1 and to SelfFontTagList index i.
        /// For example, with a panel of [B, A] and a FontTagList of [X, A, B], B moves from 2 to 1,
        /// and A is then already at 2.
        /// </summary>
        private void SetFontTagSort()
        {
            bool isset = false;
            for (int i = 0; i < tagsortlist.Items.Count; i++)
            {
                var control = tagsortlist.Items[i] as FontTagUserControl;
                var fonttag = control.FontTag;
                int index = vm.FontTagList.IndexOf(fonttag);
                // When FontTagList already holds the tag at the expected index, its
                // SelfFontTagList position is left unchecked too.
                if (index == i + 1)
                {
                    continue;
                }
                else
                {
                    isset = true;
                    if (index >= 0)
                    {
                        vm.FontTagList.Move(index, i + 1);
                    }
                    
                    // The SelfFontTagList is reordered by removing the tag and inserting it at the
                    // panel index, unless it is already there.
                    int fontplususerindex = FontPlusUser.GetInstance().SelfFontTagList.IndexOf(fonttag);
                    if (fontplususerindex >= 0 && fontplususerindex == i)
                    {
                        continue;
                    }
                    FontPlusUser.GetInstance().SelfFontTagList.RemoveAt(fontplususerindex);
                    FontPlusUser.GetInstance().SelfFontTagList.Insert(i, fonttag);
                }
            }
            // The stack is rebuilt and the view model told only when at least one tag moved;
            // IsLoadingData is held true around the rebuild and the sort.
            if (isset)
            {
                vm.IsLoadingData = true;
                AddSelfFontTagToStackPanel();
                vm.SetFontTagSort();
                vm.IsLoadingData = false;
            }
            vm.SetDetailListVisibility();//本地的设计是每次设置完标签，都会把我的标签页全部刷一遍。
                                         //但是这次的设计是每次设置完标签。就不刷新我的标签页了。
                                         //但是点击提交按钮或者取消按钮的话，这个时间去执行一次刷新显示的函数。
            tagsortlist.Items.Clear();
        }
        /// <summary>
        /// Only tags with CanSetting go into the panel, in FontTagList order; if there are none,
        /// the panel does not open.
        /// </summary>
        private void TagEdit_Click(object sender, RoutedEventArgs e)
        {
            var ss = vm.FontTagList.Where(d => d.CanSetting);
            if (ss.Count() > 0)
            {
                ShowScreeningPop(true);
                foreach (EvriVio.Client.Entity.SelfFontTag fonttag in ss)
                {
                    FontTagUserControl control = new FontTagUserControl();
                    control.FontTag = fonttag;
                    tagsortlist.Items.Add(control);
                }
            }
        }

        private void Tagsortlist_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
        }
        /// <summary>
        /// A drag starts only while the left button is held over the list item that is already
        /// selected, so a first press selects the item and moving then drags it.
        /// </summary>
        private void Tagsortlist_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed) return;
            var p = e.GetPosition(this.tagsortlist);
            HitTestResult result = VisualTreeHelper.HitTest(this.tagsortlist, p);
            if (result == null) return;
            ListBoxItem listBoxItem = FindVisualParent<ListBoxItem>(result.VisualHit);
            if (listBoxItem == null) return;
            if (listBoxItem.Content != tagsortlist.SelectedItem) return;
            // The control itself is the drag payload, so Tagsortlist_DragOver reads it back by the
            // type FontTagUserControl.
            DataObject dataObject = new DataObject(listBoxItem.Content as FontTagUserControl);
            DragDrop.DoDragDrop(this.tagsortlist, dataObject, DragDropEffects.Move);
        }
        /// <summary>
        /// Reorders live while dragging, which is why the drop handler has nothing left to do;
        /// FontTagList is changed only when SetFontTagSort runs on save.
        /// </summary>
        private void Tagsortlist_DragOver(object sender, DragEventArgs e)
        {
            var p = e.GetPosition(this.tagsortlist);
            HitTestResult result = VisualTreeHelper.HitTest(this.tagsortlist, p);
            if (result == null) return;
            FontTagUserControl source = e.Data.GetData(typeof(FontTagUserControl)) as FontTagUserControl;
            if (source == null)
            {
                return;
            }
            ListBoxItem listBoxItem = FindVisualParent<ListBoxItem>(result.VisualHit);
            if (listBoxItem == null)
            {
                return;
            }
            FontTagUserControl target = listBoxItem.Content as FontTagUserControl;
            if (target == source)
            {
                return;
            }
            var sourceIndex = tagsortlist.Items.IndexOf(source);
            var targetIndex = tagsortlist.Items.IndexOf(target);
            // Moving down inserts after the target: for [A, B, C], dragging A over C removes A to
            // give [B, C], then inserts at 2, giving [B, C, A].
            if (sourceIndex < targetIndex)
            {
                tagsortlist.Items.Remove(source);
                Console.WriteLine(tagsortlist.Items.IndexOf(target) + 1);
                tagsortlist.Items.Insert(tagsortlist.Items.IndexOf(target) + 1, source);
            }
            else if (sourceIndex > targetIndex)
            {
                tagsortlist.Items.Remove(source);
                Console.WriteLine(tagsortlist.Items.IndexOf(target));
                tagsortlist.Items.Insert(tagsortlist.Items.IndexOf(target), source);
            }
            source.ControlMoveFlash();
        }

        private void Tagsortlist_OnDrop(object sender, DragEventArgs e)
        {
        }

        /// <summary>
        /// Walks up the visual tree starting at obj itself and returns the first element of type T,
        /// or null when the root is passed without a match.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject obj) where T : class
        {
            while (obj != null)
            {
                if (obj is T) return obj as T;
                obj = VisualTreeHelper.GetParent(obj);
            }
            return default(T);
        }
        private void List_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }
        #endregion



        /// <summary>
        /// Scroll offset and viewport height recorded at mouse-down, compared at mouse-up to see
        /// whether a scroll happened.
        /// </summary>
        double lastoffset = 0;
        double lastViewheight = 0;
        /// <summary>
        /// Builds the list of fonts to render by simulating heights down the stack. Tags whose
        /// bottom lies above the window top, less the margin out1, only add their ActualHeight; the
        /// others have their fonts estimated one by one.
        /// </summary>
        private void ScrollChange()
        {
            if (!this.IsLoaded) return;
            double height = 0;
            int space = 20;
            List<EvriVio.Client.Entity.LanvaVex> tempfontlayoutlist = new List<EvriVio.Client.Entity.LanvaVex>();
            try
            {
                for (int i = 0; i < stack.Children.Count; i++)
                {
                    FontTagDetailUserControl control = stack.Children[i] as FontTagDetailUserControl;
                    // Hidden tags add no height and none of their fonts, matching a collapsed
                    // control in the stack.
                    if (!control.FontTag.IsShow)
                    {
                        continue;
                    }
                    // For a font size of 18, maxSizeProportion is 18 × 23 / 18 = 23, and with
                    // space 20 the margin out1 is 3 × (23 + 20) = 129.
                    double maxSizeProportion = vm.CurrentFontSizeValue * 23 / 18;
                    double out1 = 3 * (maxSizeProportion + space);
                    if (height + control.ActualHeight > scrollview.VerticalOffset - out1)
                    {
                        // Each tag that is walked font by font adds a fixed 36 before its fonts.
                        height += 36;
                        int j = 0;
                        for (int i1 = 0; i1 < control.FontTag.FontList.Count; i1++)
                        {
                            //实际高度
                            if (tempfontlayoutlist.Count == 0)
                                height += control.FontTag.FontList[i1].SizeProportion + space;
                            else
                            {
                                //预览高度
                                if (control.FontTag.FontList[i1].SizeProportion < maxSizeProportion)
                                {
                                    height += control.FontTag.FontList[i1].SizeProportion + space;
                                }
                                else
                                {
                                    height += maxSizeProportion + space;
                                }
                            }
                            // j records the last font index reached in this tag, which decides
                            // below whether the next page is loaded.
                            j = i1;
                            // A font is collected when the running height lies between offset −
                            // out1 and offset + viewport + out1; the first font beyond the lower
                            // bound ends this tag's loop.
                            if (height > scrollview.VerticalOffset - out1)
                            {
                                if (height <= scrollview.VerticalOffset + scrollview.ViewportHeight + out1)
                                    tempfontlayoutlist.Add(control.FontTag.FontList[i1]);
                                else 
                                { 
                                    break; 
                                }
                            }
                        }
                        try
                        {
                            // For a tag whose IsDefault is "9999", reaching one of its last 50
                            // fonts loads the next page on a background task. For example, with
                            // 120 fonts, any j of 70 or more triggers it.
                            if(control.FontTag.IsDefault == "9999")
                            {
                                if (j >= control.FontTag.FontList.Count - 50)
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        vm.LoadNextPage();
                                    });
                                }
                            }
                        }
                        catch
                        {
                        }
                        

                        // Once the running height passes the viewport bottom plus
                        // maxSizeProportion, later tags are not examined at all.
                        if (height > scrollview.VerticalOffset + scrollview.ViewportHeight + maxSizeProportion)
                        {
                            break;
                        }
                    }
                    else
                    {
                        height += control.ActualHeight;
                    }

                }
                // The collected fonts, possibly empty, replace the view model's list before the
                // display is redrawn.
                vm.ViewTempFontList = tempfontlayoutlist;
                vm.DisplayAreaChanging();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
        private void Listview_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollChange();
        }
        /// <summary>
        /// The snapshot taken here lets the button-up handler skip the layout work when a click did
        /// not scroll.
        /// </summary>
        private void Scrollview_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            lastoffset = scrollview.VerticalOffset;
            lastViewheight = scrollview.ViewportHeight;
        }
        private void Scrollview_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Recomputes only if the offset or viewport height changed between press and release,
            // as after dragging the scrollbar thumb.
            if (lastoffset != scrollview.VerticalOffset || lastViewheight != scrollview.ViewportHeight)
            {
                ScrollChange();
            }
        }
        private void FontSearch_Click(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send<string>("myfont", MessageToken.ShowFontSearch);
        }

        /// <summary>
        /// Columns are floor((ActualWidth − 13) / 99) and rows are ceil(count / columns). At width
        /// 508 that gives 5 columns, so 26 tags need 6 rows, which is more than 5; the toggle then
        /// shows and the list is limited to 155.
        /// </summary>
        private void SetTagCollapseButtonStyle()
        {
	        // With no tags there are no rows to fit, and the toggle and height keep their current
	        // state.
	        if (vm.FontTagList.Count==0) return;
	        double wth = Convert.ToInt32(Math.Floor((ActualWidth-13)/99));
	        int row = Convert.ToInt32(Math.Ceiling(vm.FontTagList.Count/wth));
	        if (row > 5)
	        {
		        tagcollapse.Visibility = Visibility.Visible;
		        taglist.Height = 155;
				// Setting IsChecked here also fires Tagcollapse_Checked or Tagcollapse_Unchecked
				// when the value changes, which sets the same height again.
				tagcollapse.IsChecked = false;
	        }
	        else
	        {
		        tagcollapse.Visibility = Visibility.Hidden;
		        taglist.Height = double.NaN;
		        tagcollapse.IsChecked = true;
	        }

        }

		private void Tagcollapse_Checked(object sender, RoutedEventArgs e)
		{
			// NaN lets the tag list take its natural height, showing every row.
			taglist.Height = double.NaN;
		}

		private void Tagcollapse_Unchecked(object sender, RoutedEventArgs e)
		{
			taglist.Height = 155;
		}

	    private void CloudFont_Click(object sender, RoutedEventArgs e)
	    {
		    Messenger.Default.Send<object>(this,UIInteraction.MessageToken.CloudFontShown);
	    }

        /// <summary>
        /// Removes this page from every Messenger registration, including the sample chapter and
        /// tag delete messages set up in the constructor.
        /// </summary>
        private void Dispose()
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister(this);
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<object>(this);
        }

        /// <summary>
        /// On the UI thread, closes the sort panel without applying it, clears the keyword, puts
        /// the footer size back to 20 and recomputes the collapse toggle.
        /// </summary>
        private void PageReset()
        {
            Task.Factory.StartNew(() =>
            {
                WaitCallback callback = delegate (object state)
                {
                    try
                    {
                        SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                        SynchronizationContext.Current.Post(pl =>
                        {
                            mask.Visibility = System.Windows.Visibility.Hidden;
                            tagsortlist.Items.Clear();

                            keyword.Clear();
                            pageBottom.SetSizeValue(20);
	                        SetTagCollapseButtonStyle();
                        }, null);
                    }
                    catch (Exception ex)
                    {
                        LoggerHelper.WriteError(ex.ToString(), "标签初始化错误", "我的标签", ErrorLevel.顶级,FontPlusUser.GetInstance().Token , "");
                    } 
                };
                ThreadPool.UnsafeQueueUserWorkItem(callback, null);
                
            });
        } 

    }
}
