/*
 * Shows the user's font tags as a vertical stack of expandable tag detail controls inside a scroll
 * viewer, and keeps the view model's list of on-screen fonts in step with the scroll position.
 * Events from the bottom bar, the messenger, the view model and each tag control lead into a few
 * routines: rebuilding or editing the stack's children, the sort dialog, and ScrollChange, which
 * measures the tags against the viewport and hands the visible fonts to the view model. Many
 * handlers queue a thread-pool callback that posts work back to the application dispatcher, so the
 * UI change runs later on the UI thread. The sort dialog maps its position i to view model index i
 * + 4 and user tag list index i + 1.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Threading;
using EvriVio.Client.Controls;
using EvriVio.Client.Entity;
using EvriVio.Client.ViewModel;
using EvriVio.Client.ViewModel.FontTag;
using EvriVio.GeneralTools.StaticMethod;

namespace EvriVio.Client.View.FontTag
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using UIInteraction;
    using GalaSoft.MvvmLight.Messaging;
    using EvriVio.FontLogic.Info;
    using EvriVio.FontLogic.Utils;

    /// <summary>
    /// MyFontPage.xaml 的交互逻辑
    /// </summary>
    public partial class MyFontPage : Page
    {
        /// <summary>
        /// View model created in the constructor and set as DataContext; every handler below reads
        /// or writes it, so it must exist before any event is subscribed.
        /// </summary>
        private MyFontViewModel vm;

        /// <summary>
        /// Scroll offset captured on left mouse down; compared on mouse up so ScrollChange runs
        /// only if a drag actually moved the view.
        /// </summary>
        private double lastoffset = 0;
        /// <summary>
        /// Viewport height captured with lastoffset, so a height change between mouse down and up
        /// also counts as movement.
        /// </summary>
        private double lastViewheight = 0;

        public MyFontPage()
        {
            // Named elements such as pageBottom, stack and scrollview exist only after
            // InitializeComponent, so it has to run before the handlers below are attached.
            InitializeComponent();

            vm = new MyFontViewModel();

            // Width changes alter both the font area width and how many tag columns fit, so the
            // size handler re-measures both.
            this.SizeChanged += FontSearchPage_SizeChanged;

            pageBottom.FontSizeChanged += (fontsize) =>
            {
                // The size is stored before re-measuring because ScrollChange derives the height
                // of each expanded font row from CurrentFontSizeValue.
                vm.CurrentFontSizeValue = fontsize;
                if (this.IsLoaded)
                    ScrollChange();
            };

            pageBottom.OnFontWordChanged += (word) =>
            {
                // A word change only asks the view model to redraw; unlike a size change it does
                // not call ScrollChange.
                vm.CurrentFontWord = word;

                if (this.IsLoaded)
                    vm.DisplayAreaChanging();
            };

            // Messenger registrations are keyed on this page; Dispose removes them when the
            // UserLogout message arrives.
            Messenger.Default.Register<object>(this, MessageToken.FontSampleChapterChange, (currentSize) =>
            {
                if (this.IsLoaded)
                    vm.DisplayAreaChanging();
            });

            Messenger.Default.Register<object>(this, MessageToken.UserLogout, (sender) =>
            {
                Dispose();
            });

            Messenger.Default.Register<string>(this, MessageToken.FontTagDel, (fonttagId) =>
            {
                // The message carries the deleted tag's id string, which is removed from the
                // stack, the sort dialog and the view model.
                FontTagDelete(fonttagId);
            });

            Messenger.Default.Register<object>(this, MessageToken.FontTagCreate, (sender) =>
            {
                try
                {
                    // The guide tip shows at most once: it requires a loaded page, the configured
                    // Version equal to the literal below, and FontTagCreated still "0", which is
                    // then set to "1"; any exception is swallowed.
                    if (this.IsLoaded)
                    {
                        if (AppConfig.GetValue("Version") == "0.9.9.10_beta")
                        {
                            if (Config.GetInstance().FontTagCreated == "0")
                            {
                                //还没有引导过，显示引导
                                functionTipsGrid.Visibility = Visibility.Visible;
                                Config.GetInstance().FontTagCreated = "1";
                            }
                        }
                    }
                }
                catch
                { }
            });

            //页面重建
            vm.OnFontTagAdd += AddSelfFontTagToStackPanel;
            //页面创建
            vm.AddToList += AddSelfFontTagToStackPanel;

            //刷新左侧字体列表
            vm.OnRefreshDataArea += (goTop) =>
            {
                // The scroll to top is queued on the dispatcher, so it runs after this handler
                // returns, and only when goTop is true.
                this.Dispatcher.BeginInvoke(new Action(() =>
               {
                   try
                   {
                       if (goTop)
                       {
                           scrollview.UpdateLayout();
                           scrollview.ScrollToTop();
                       }
                   }
                   catch
                   { }
               }));

                // Runs on a pool thread so the wait below does not block the UI while the queued
                // scroll to top takes effect.
                var responeFunc = new WaitCallback((a) =>
                {
                    int i = 20;
                    if (goTop)
                    {
                        // Polls the offset through Dispatcher.Invoke, since it may only be read on
                        // the UI thread; at most 20 tries of 50 ms, about one second, ending early
                        // once the offset is 200 or less. When goTop is false no waiting happens.
                        while (i > 0 && (double)scrollview.Dispatcher.Invoke(new Func<double>(() => scrollview.VerticalOffset)) > 200)
                        {
                            Thread.Sleep(50);
                            i--;
                        }
                    }

                    // Installing a dispatcher context on the pool thread and posting to it queues
                    // the delegate on the UI thread; the same pattern recurs throughout this page.
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post(delegate(object pl)
                    {
                        ScrollChange();
                        MemoryGC.ClearMemory();
                    }, null);
                });
                ThreadPool.QueueUserWorkItem(responeFunc);
            };

            //页面刷新
            vm.OnResetAll += PageReset;

            //标签显隐
            vm.OnSetTagVisibility += () =>
            {
                //标签排序是异步的，等添加完成后再执行
                var responeFunc = new WaitCallback((a) =>
                {
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post(delegate(object pl)
                    {
                        try
                        {
                            // Copies IsShow from the view model onto each stack child, matching by
                            // FontTagId, or by IsDefault when the child's id is empty; First
                            // throws if no entry matches, which ends the loop and is logged.
                            for (int i = 0; i < stack.Children.Count; i++)
                            {
                                var child = stack.Children[i] as FontTagDetailUserControl;
                                if (!string.IsNullOrEmpty(child.FontTag.FontTagId))
                                    child.FontTag.IsShow = vm.FontTagList.First(f => f.FontTagId == child.FontTag.FontTagId).IsShow;
                                else
                                    child.FontTag.IsShow = vm.FontTagList.First(f => f.IsDefault == child.FontTag.IsDefault).IsShow;
                            }
                        }
                        catch (Exception ex)
                        {
                            LoggerHelper.WriteError(ex.ToString(), "标签显隐设置失败", "我的字库", ErrorLevel.Error, FontPlusUser.GetInstance().Token, "");
                        }
                    }, null);
                });
                ThreadPool.UnsafeQueueUserWorkItem(responeFunc, null);
            };

            //退出登录
            vm.OnUserLogout += () =>
            {
                var responeFunc = new WaitCallback((a) =>
                {
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post(delegate(object pl)
                    {
                        try
                        {
                            // Keeps only the stack's first four children, then removes index 2
                            // before index 1 so the second removal is not shifted; for example
                            // children A,B,C,D,E become A,D. Fewer than three children makes
                            // RemoveAt throw, which is logged.
                            if (this.stack.Children.Count > 4)
                            {
                                this.stack.Children.RemoveRange(4, this.stack.Children.Count - 4);
                            }
                            this.stack.Children.RemoveAt(2);
                            this.stack.Children.RemoveAt(1);
                            this.stack.UpdateLayout();
                            this.scrollview.UpdateLayout();
                            // After the children change the detail list visibility is recomputed,
                            // and the memory clear below runs whether or not removal failed.
                            vm.SetDetailListVisibility(false);
                        }
                        catch (Exception ex)
                        {
                            LoggerHelper.WriteError("this.stack.Children.Count：" + this.stack.Children.Count + "\r\n" + ex.ToString(), "标签删除出错", "我的字库", ErrorLevel.Error, "", "");
                        }
                        MemoryGC.ClearMemory();
                    }, null);
                });
                ThreadPool.QueueUserWorkItem(responeFunc);
            };

            //刷新其他标签
            vm.OnRefreshOtherFontTag += RefreshOtherFontTagInStackPanel;

            this.DataContext = vm;
        }

        void FontSearchPage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The grid follows the page width, and the font area gets 20 less, e.g. an 800-wide
            // page gives CurrentFontWidth 780.
            mainGd.Width = this.ActualWidth;
            vm.CurrentFontWidth = this.ActualWidth - 20;

            // Column count depends on ActualWidth, so the collapse button is recomputed before the
            // visible fonts are re-measured.
            SetTagCollapseButtonStyle();
            ScrollChange();
        }

        private void FontTagDelete(string fonttagId)
        {
            // Removal order: the first matching stack child, then the first matching sort dialog
            // item, then the collapse button, and only then the view model entry. A child that is
            // not a FontTagDetailUserControl makes the cast null and the access throws, which is
            // logged.
            try
            {
                //在StackPanel中查找此索引并删除
                int index = -1;
                for (int i = 0; i < this.stack.Children.Count; i++)
                {
                    var stackfonttag = (stack.Children[i] as FontTagDetailUserControl);
                    if (stackfonttag.FontTag.FontTagId == fonttagId)
                    {
                        index = i; break;
                    }
                }
                //从StackPanel中清除掉此元素
                if (index >= 0)
                {
                    stack.Children.RemoveAt(index);
                }

                //在排序列表中查找此索引并删除
                if (tagsortlist.Items.Count > 0)
                {
                    int indexList = -1;
                    for (int i = 0; i < tagsortlist.Items.Count; i++)
                    {
                        var stackTempTag = (tagsortlist.Items[i] as FontTagUserControl);
                        if (stackTempTag.FontTag.FontTagId == fonttagId)
                        {
                            indexList = i; break;
                        }
                    }
                    //从排序列表中清除掉此元素
                    if (indexList >= 0)
                    {
                        tagsortlist.Items.RemoveAt(indexList);
                    }
                }

                SetTagCollapseButtonStyle();
                vm.FontTagDelete(fonttagId);
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "删除标签错误", "我的字库", ErrorLevel.Error, FontPlusUser.GetInstance().Token, fonttagId);
            }
        }



        #region 标签生成
        /// <summary>
        /// Builds a detail control for one tag and wires its events: expanding or collapsing
        /// re-measures the visible fonts, collecting a font resets detail list visibility on the UI
        /// thread, and a single upload shows the sync tip.
        /// </summary>
        private FontTagDetailUserControl FontTagControlCreate(SelfFontTag fonttag)
        {
            //标签详情控件
            FontTagDetailUserControl tag = new FontTagDetailUserControl();
            tag.FontTag = fonttag;
            tag.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            tag.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            // Expanded tags change the stacked heights ScrollChange adds up, so every expand
            // change triggers a new measurement.
            tag.OnExpandChanged += ScrollChange;
            tag.OnFontCollectChanged += () =>
            {
                var responeFunc = new WaitCallback((a) =>
                {
                    try
                    {
                        SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                        SynchronizationContext.Current.Post(delegate(object pl)
                        {
                            //标签的显隐状态
                            vm.SetDetailListVisibility(false);
                        }, null);
                    }
                    catch (Exception ex)
                    {
                        LoggerHelper.WriteError(ex.ToString(), "标签字体错误", "我的字库", ErrorLevel.Error, FontPlusUser.GetInstance().Token, "");
                    }
                });
                ThreadPool.UnsafeQueueUserWorkItem(responeFunc, null);
            };

            tag.OnFontSingleUpload += () =>
            {
                try
                {
                    // The tip text is replaced only the first time, while FontUploadTip is "0";
                    // the flag is then stored as "1".
                    uploadTipsGrid.Visibility = Visibility.Visible;

                    if (Config.GetInstance().FontUploadTip == "0")
                    {
                        uploadTipsText.Text = "字体正在同步，点击查看进度";
                        Config.GetInstance().FontUploadTip = "1";
                    }

                    var responeFunc = new WaitCallback((a) =>
                    {
                        // The sleep runs on a pool thread, so the tip stays visible about three
                        // seconds without blocking the UI before it is collapsed.
                        Thread.Sleep(3000);
                        try
                        {
                            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                            SynchronizationContext.Current.Post(delegate(object pl)
                            {
                                uploadTipsGrid.Visibility = Visibility.Collapsed;
                            }, null);
                        }
                        catch (Exception ex)
                        {
                            LoggerHelper.WriteError(ex.ToString(), "标签字体错误", "我的字库", ErrorLevel.Error, FontPlusUser.GetInstance().Token, "");
                        }
                    });
                    ThreadPool.UnsafeQueueUserWorkItem(responeFunc, null);
                }
                catch (Exception ex)
                {
                    LoggerHelper.WriteError(ex.ToString(), "标签字体错误", "我的字库", ErrorLevel.Error, FontPlusUser.GetInstance().Token, "");
                }
            };
             
            return tag;
        }

        //刷新其他标签
        private void RefreshOtherFontTagInStackPanel()
        {
            try
            {
                // Removes from the end down to index 4, so indexes still to visit are not shifted;
                // a stack of 7 children loses 6, 5 and 4 and keeps 0 to 3.
                for (int i = this.stack.Children.Count - 1; i > 3; i--)
                {
                    this.stack.Children.RemoveAt(i);
                }

                // Re-adds view model entries from index 3 onward, skipping any whose IsDefault
                // isn't "0".
                for (int i = 3; i <= vm.FontTagList.Count - 1; i++)
                {
                    if (vm.FontTagList[i].IsDefault != "0")
                        continue;
                    var tag = FontTagControlCreate(vm.FontTagList[i]);
                    stack.Children.Add(tag);
                }

                SetTagCollapseButtonStyle();
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError("this.stack.Children.Count：" + this.stack.Children.Count + "\r\n" + ex.ToString(), "标签刷新出错", "我的字库", ErrorLevel.Error, FontPlusUser.GetInstance().Token, "");
            }
        }

        //添加所有标签
        private void AddSelfFontTagToStackPanel()
        {
            try
            {
                // Full rebuild: one control per view model entry, in list order. Each entry has
                // its own try so one failing tag is logged and the rest are still added.
                stack.Children.Clear();

                for (int i = 0; i < vm.FontTagList.Count; i++)
                {
                    try
                    {
                        var tag = FontTagControlCreate(vm.FontTagList[i]);
                        stack.Children.Add(tag);
                    }
                    catch (Exception ex)
                    {
                        LoggerHelper.WriteError(ex.ToString(), "标签UI错误", "我的字库", ErrorLevel.Error, FontPlusUser.GetInstance().Token, "");
                    }
                }

                SetTagCollapseButtonStyle();
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "标签UI错误2", "我的字库", ErrorLevel.Error, FontPlusUser.GetInstance().Token, "");
            }
        }

        //添加单个标签
        private void AddSelfFontTagToStackPanel(SelfFontTag fonttag, int index)
        {
            //特殊标签，进行确认后再添加
            if(fonttag.IsDefault != "0")
            {
                // For a tag whose IsDefault isn't "0", the child at index is read, so index must
                // be below the child count; if that child has the same IsDefault it is replaced
                // rather than duplicated.
                var stackfonttag = (stack.Children[index] as FontTagDetailUserControl);
                if (stackfonttag.FontTag.IsDefault== fonttag.IsDefault)
                {
                    stack.Children.RemoveAt(index);
                }
            }

            var fontKindDetail = FontTagControlCreate(fonttag);
            // Insert shifts any child at index and later down by one.
            stack.Children.Insert(index, fontKindDetail);

            SetTagCollapseButtonStyle();
        }

        #endregion



        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The sync tip shows on load while FontUploadTip is "0"; the flag is only set to "1"
            // when the tip is clicked or a single upload happens.
            if(Config.GetInstance().FontUploadTip=="0")
            {
                uploadTipsGrid.Visibility = Visibility.Visible;
                uploadTipsText.Text = "同步字体数据，多端随时使用";
            }
            else
                uploadTipsGrid.Visibility = Visibility.Collapsed;

            //初始化时进行一次左侧大区域展示
            ScrollChange();
        }

        #region 排序编辑

        //显示或隐藏前置弹框
        private void ShowScreeningPop(bool isShow)
        {
            // Slides the mask horizontally over 0.3 seconds: showing moves it from its own width
            // to 0, hiding moves it from 0 to its width and then collapses it when the storyboard
            // completes.
            this.mask.Visibility = Visibility.Visible;

            TranslateTransform trans = new TranslateTransform();
            this.mask.RenderTransform = trans;

            DoubleAnimation anshow = new DoubleAnimation();
            if (isShow)
            {
                anshow.From = this.mask.ActualWidth;
                anshow.To = 0;
            }
            else
            {
                anshow.From = 0;
                anshow.To = this.mask.ActualWidth;
            }

            anshow.Duration = new Duration(TimeSpan.FromSeconds(0.3));

            // A fresh name scope on every call lets "translate" be registered again, since
            // RegisterName rejects a name already in the same scope.
            NameScope.SetNameScope(this, new NameScope());
            this.RegisterName("translate", trans);

            Storyboard st = new Storyboard();
            st.AutoReverse = false;
            st.Children.Add(anshow);

            //设置UI控件为动画对象
            Storyboard.SetTargetName(anshow, "translate");
            //设置动画改变对象的属性
            Storyboard.SetTargetProperty(anshow, new PropertyPath(TranslateTransform.XProperty));

            st.Completed += (sender, e) =>
            {
                if (!isShow)
                {
                    this.mask.Visibility = Visibility.Collapsed;
                }
            };

            this.mask.BeginStoryboard(st);
        }

        /// <summary>
        /// Hides the dialog first; SetFontTagSort then runs on the UI thread through a task, a pool
        /// thread and a dispatcher post, so it happens after this click handler has returned.
        /// </summary>
        private void TagEditSave_Click(object sender, RoutedEventArgs e)
        {
            //隐藏排序弹框
            ShowScreeningPop(false);

            Task.Factory.StartNew((() =>
            {
                var responeFunc = new WaitCallback((a) =>
                {
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post(delegate(object pl)
                    {
                        try
                        {
                            SetFontTagSort();
                        }
                        catch (Exception ex)
                        {
                            LoggerHelper.WriteError(ex.ToString(), "标签排序错误", "我的字库", ErrorLevel.Error, FontPlusUser.GetInstance().Token, "");
                        }
                    }, null);
                });
                ThreadPool.UnsafeQueueUserWorkItem(responeFunc, null);
            }));
        }

        private void TagEditCancel_Click(object sender, RoutedEventArgs e)
        {
            //隐藏排序弹框
            ShowScreeningPop(false);

            // Cancelling discards the dialog's items, leaving the view model and user tag list
            // order unchanged.
            tagsortlist.Items.Clear();

            //标签的显隐状态
            vm.SetDetailListVisibility(false);
        }

        /// <summary>
        /// Applies the dialog order: dialog item i belongs at view model index i + 4 and user tag
        /// list index i + 1. Items already there or missing from the list are skipped. Only a view
        /// model move marks the order as changed and triggers the rebuild and save below.
        /// </summary>
        private void SetFontTagSort()
        {
            bool changed = false;
            for (int i = 0; i < tagsortlist.Items.Count; i++)
            {
                var child = tagsortlist.Items[i] as FontTagUserControl;
                var tag = child.FontTag;
                // Example: the first item (i = 0) found at index 6 gives Move(6, 4); found at 4,
                // or not found (-1), is skipped.
                int oldIndex = vm.FontTagList.ToList().FindIndex(t => t.FontTagId == tag.FontTagId);
                //如果ListDetail的index和新各自的index相等，不需要重新排序
                //如果oldIndex在vmFontTagList中没有，那么不需要排序，只要保证仓库清册是新建的，再刷新仓库清册的标签即可,oldIndex=-1
                if (oldIndex == i + 4 || oldIndex < 0)
                    continue;
                changed = true;

                //改变排序
                if (oldIndex >= 0)
                {
                    vm.FontTagList.Move(oldIndex, i + 4);
                }
                int oldUserIndex = FontPlusUser.GetInstance().SelfFontTagList.FindIndex(t2 => t2.FontTagId == tag.FontTagId);
                // && binds tighter than ||, so this skips when the tag is already at i + 1 or is
                // not in the user list; e.g. i = 0 with oldUserIndex 3 removes at 3 and inserts at
                // 1.
                if (oldUserIndex >= 0 && oldUserIndex == i + 1 || oldUserIndex < 0)
                    continue;
                FontPlusUser.GetInstance().SelfFontTagList.RemoveAt(oldUserIndex);
                FontPlusUser.GetInstance().SelfFontTagList.Insert(i + 1, tag);
            }

            if (changed)
            {
                // IsLoadingData is set around the rebuild of children after index 3 and the view
                // model's sort call.
                vm.IsLoadingData = true;
                RefreshOtherFontTagInStackPanel();
                vm.SetFontTagSort();
                vm.IsLoadingData = false;
            }
            //标签的显隐状态
            vm.SetDetailListVisibility(false);

            tagsortlist.Items.Clear();

            //通知右侧视图的徽标图标更新
            Messenger.Default.Send<object>(null, MessageToken.FontTagMove);
        }

        private void TagEdit_Click(object sender, RoutedEventArgs e)
        {
            //若没有登录，点击图标跳转登录框
            if (string.IsNullOrEmpty(FontPlusUser.GetInstance().Token))
            {
                MyFontViewModel.LoginJust();
                return;
            }

            if (functionTipsGrid.Visibility == Visibility.Visible)
            {
                functionTipsGrid.Visibility = Visibility.Collapsed;
                Config.GetInstance().FontTagCreated = "1";
            }
            // Only tags with CanSetting true and IsDefault "0" enter the dialog; if there are none
            // a warning shows for 3000 ms and the dialog stays hidden.
            var tags = vm.FontTagList.Where(d => d.CanSetting && d.IsDefault == "0");
            if (tags.Count() > 0)
            {
                //显示排序弹框
                ShowScreeningPop(true);

                //只把当前用户创建的标签加入排序
                foreach (var item in tags)
                {
                    FontTagUserControl tag = new FontTagUserControl();
                    tag.FontTag = item;
                    // Once the dialog list becomes empty through deletion, the dialog closes as if
                    // Cancel were clicked.
                    tag.OnFontTagDelete += () =>
                    {
                        if (tagsortlist.Items.Count == 0)
                        {
                            TagEditCancel_Click(null, new RoutedEventArgs());
                        }
                    };
                    tagsortlist.Items.Add(tag);
                }
            }
            else
            {
                TransparentMessageBox.Show("默认标签不支持编辑及删除", TransparentMessageBox.TranparentBoxType.Warn, 3000);
            }
        }

        private void Tagsortlist_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {

        }
        //拖控件
        private void Tagsortlist_MouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts only with the left button held over the selected item; the dragged
            // FontTagUserControl itself is packed in the DataObject. DoDragDrop does not return
            // until the drag ends.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point point = e.GetPosition(tagsortlist);

                //按下鼠标左键点下的按钮
                HitTestResult result = VisualTreeHelper.HitTest(tagsortlist, point);
                if (result == null)
                {
                    return;
                }

                //从鼠标点这一级起（包括鼠标点这一级）向上查找，找第一个ListBoxItem的对象，该对象或者为空  
                ListBoxItem dragedItem = FindVisualParent<ListBoxItem>(result.VisualHit);
                if (dragedItem == null || dragedItem.Content != tagsortlist.SelectedItem)
                {
                    return;
                }
                var dragItem = dragedItem.Content as FontTagUserControl;
                DataObject data = new DataObject(dragItem);

                //将要被传递的数据与被拖控件、拖拽效果打包开始拖拽  
                DragDrop.DoDragDrop(tagsortlist, data, DragDropEffects.Move);//此处产生拖拽效果  
            }
        }

        //拖拽经过
        private void Tagsortlist_DragOver(object sender, DragEventArgs e)
        {
            //鼠标指向的控件  
            Point point = e.GetPosition(tagsortlist);
            // Reorders live while dragging, not on drop. Nothing happens if no item is hit, the
            // data isn't a FontTagUserControl, or the target is the dragged item.
            HitTestResult result = VisualTreeHelper.HitTest(tagsortlist, point);
            if (result == null)
            {
                return;
            }
            var data = e.Data.GetData(typeof(FontTagUserControl)) as FontTagUserControl;
            if (data == null)
                return;
            //从鼠标点这一级起（包括鼠标点这一级）向上查找，找第一个ListBoxItem的对象，该对象或者为空  
            ListBoxItem targetItem = FindVisualParent<ListBoxItem>(result.VisualHit);
            if (targetItem == null)
                return;
            var targetObj = targetItem.Content as FontTagUserControl;
            //如果目标控件不是源控件  
            if (targetObj == data)
                return;

            int oldIndex = tagsortlist.Items.IndexOf(data);
            int targetIndex = tagsortlist.Items.IndexOf(targetObj);
            // Dragging down: remove, then insert after the target's new index; in A,B,C dragging A
            // over C gives B,C,A.
            if (oldIndex < targetIndex)
            {
                tagsortlist.Items.Remove(data);
                Console.WriteLine(tagsortlist.Items.IndexOf(targetObj) + 1);
                tagsortlist.Items.Insert(tagsortlist.Items.IndexOf(targetObj) + 1, data);
            }
            else if (oldIndex > targetIndex)
            {
                tagsortlist.Items.Remove(data);
                Console.WriteLine(tagsortlist.Items.IndexOf(targetObj));
                tagsortlist.Items.Insert(tagsortlist.Items.IndexOf(targetObj), data);
            }

            //拖动的元素发生移动的时候橙色小光
            data.ControlMoveFlash();
        }

        //释放
        private void Tagsortlist_OnDrop(object sender, DragEventArgs e)
        {

        }



        //辅助方法：按类型查找父控件  
        public static T FindVisualParent<T>(DependencyObject obj) where T : class
        {
            // Walks up the visual tree starting with obj itself and returns the first T, or null
            // at the root.
            while (obj != null)
            {
                if (obj is T)
                    return obj as T;

                obj = VisualTreeHelper.GetParent(obj);
            }
            return null;
        }

        #endregion



        #region 滚动行为

        private void List_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }

        //右侧区域滚动
        private void ScrollChange()
        {
            // Skipped before the page loads; Page_Loaded makes the first call. The measurement
            // itself runs later on the UI thread through a task, a pool thread and a dispatcher
            // post.
            if (!this.IsLoaded)
                return;

            Task.Factory.StartNew((() =>
            {
                var responeFunc = new WaitCallback((a) =>
                {
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post(delegate(object pl)
                    {

                        // Running total of stacked content height, compared with the scroll offset
                        // to find which fonts lie in the viewport plus a margin.
                        double height = 0;
                        // Added to each font row's height.
                        int titleheight = 20;
                        // Added for each collapsed tag, and for the header of an expanded tag that
                        // is measured font by font.
                        int sigletitleheight = 38;

                        var tempFonts = new List<LanvaVex>();

                        try
                        {
                            //stackpanel中包含多个标签，其中前四个默认显示的标签，需要根据IsShow属性来设置显隐和加入滚动计算
                            for (int i = 0; i < stack.Children.Count; i++)
                            {
                                // Hidden tags add no height. A child that is not a
                                // FontTagDetailUserControl makes child null; the exception ends
                                // the whole pass and the view model is not updated.
                                var child = stack.Children[i] as FontTagDetailUserControl;
                                if (child.FontTag.IsShow == false)
                                    continue;

                                //fonttag未展开
                                if (!child.FontTag.IsExpanded)
                                {
                                    height += sigletitleheight;
                                }
                                else
                                {
                                    //fonttag已经展开
                                    double maxfontheight = vm.CurrentFontSizeValue * 23 / 18;

                                    //和上下控件差不多，保证字体毛刺部分不会消失
                                    double offset = 3 * (maxfontheight + titleheight);

                                    //height + ActualHeight 说明标签区域的结尾大于滚动条的开头，要加入计算
                                    if (height + child.ActualHeight > this.scrollview.VerticalOffset - offset)
                                    {
                                        // Example with font size 18: the row cap is 18 * 23 / 18 =
                                        // 23 and the margin is 3 * (23 + 20) = 129. An expanded
                                        // tag ending at or above VerticalOffset - 129 adds its
                                        // ActualHeight; otherwise its fonts are measured one by
                                        // one.
                                        height += sigletitleheight;
                                        int fontIndex = 0;
                                        for (int fontIndex2 = 0; fontIndex2 < child.FontTag.FontList.Count; fontIndex2++)
                                        {
                                            // Until a first font has been collected, rows add
                                            // their full SizeProportion; after that each row is
                                            // capped at maxfontheight, e.g. 30 counts as 23 at
                                            // size 18.
                                            if (tempFonts.Count == 0)
                                                height += child.FontTag.FontList[fontIndex2].SizeProportion + titleheight;
                                            else
                                            {
                                                if (child.FontTag.FontList[fontIndex2].SizeProportion < maxfontheight)
                                                {
                                                    height += child.FontTag.FontList[fontIndex2].SizeProportion + titleheight;
                                                }
                                                else
                                                {
                                                    height += maxfontheight + titleheight;
                                                }
                                            }

                                            // Records the last font examined; the paging check
                                            // below uses it.
                                            fontIndex = fontIndex2;

                                            //height > this.scrollview.VerticalOffset - offset：说明当前字体区域的结尾大于滚动条的开头
                                            //height <= this.scrollview.VerticalOffset + this.scrollview.ViewportHeight + offset：说明当前字体区域的结尾小于滚动条的结尾
                                            if (height > this.scrollview.VerticalOffset - offset)
                                            {
                                                // A font is kept when its row ends after
                                                // VerticalOffset - offset and at or before
                                                // VerticalOffset + ViewportHeight + offset; the
                                                // first row past that bound stops this tag's loop.
                                                if (height <= this.scrollview.VerticalOffset + this.scrollview.ViewportHeight + offset)
                                                    tempFonts.Add(child.FontTag.FontList[fontIndex]);
                                                else
                                                {
                                                    //如果当前要显示的字体超过滚动条
                                                    break;
                                                }
                                            }
                                        }

                                        //如果是字库则往后翻，50：到底部之前开始
                                        try
                                        {
                                            if (child.FontTag.IsDefault == "9999")
                                            {
                                                // Requests the next page when the last font examined
                                                // is within 50 of the list end, e.g. index 160 of
                                                // 200 fonts since 160 ≥ 150; an empty list also
                                                // qualifies because 0 ≥ -50.
                                                if (fontIndex >= child.FontTag.FontList.Count - 50)
                                                {
                                                    //加载下一页
                                                    Task.Factory.StartNew((() =>
                                                    {
                                                        vm.LoadNextPage();
                                                    }));
                                                }
                                            }
                                        }
                                        catch
                                        { }

                                        // Once the running height passes the viewport bottom plus
                                        // one capped row, later tags cannot be visible and the
                                        // scan stops.
                                        if (height > this.scrollview.VerticalOffset + this.scrollview.ViewportHeight + maxfontheight)
                                        {
                                            break;//如果当前要显示的标签超过滚动条,直接跳出
                                        }
                                    }
                                    else
                                    {
                                        // Expanded tag wholly above the margin: its rendered
                                        // height is added without examining its fonts.
                                        height += child.ActualHeight;
                                    }
                                }
                            }

                            //当前面板中应该显示的字体，放在改变完显示字体
                            vm.ViewTempFontList = tempFonts;
                            // The collected fonts are stored first, then the view model is told
                            // the display area changed.
                            vm.DisplayAreaChanging();
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                        }
                    }, null);
                });
                ThreadPool.UnsafeQueueUserWorkItem(responeFunc, null);
            }));
        }

        //右侧区域滚动
        private void Listview_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The measurement is queued and runs after this handler returns, not inline.
            ScrollChange();
        }
        private void Scrollview_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Offset and viewport are recorded at press so release can tell whether a scrollbar
            // drag or similar action moved anything.
            lastoffset = scrollview.VerticalOffset;
            lastViewheight = scrollview.ViewportHeight;
        }

        //拖动右侧滚动条之类的行为
        private void Scrollview_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click that changed neither the offset nor the viewport height triggers no
            // re-measurement.
            if (lastoffset != scrollview.VerticalOffset || lastViewheight != scrollview.ViewportHeight)
            {
                ScrollChange();
            }
        }
        #endregion



        #region 搜索

        private void FontSearch_Click(object sender, RoutedEventArgs e)
        {
            // LastPage "myfont" is sent with the request, and the messenger delivers it to
            // whatever handles ShowFontSearch.
            SearchPageInfo searchInfo = new SearchPageInfo
            {
                LastPage = "myfont"
            };

            Messenger.Default.Send<SearchPageInfo>(searchInfo, MessageToken.ShowFontSearch);
        }
        #endregion



        #region 展开收起标签

        private void SetTagCollapseButtonStyle()
        {
            // With no tags, the button and list height keep whatever state they had.
            if (vm.FontTagList.Count == 0)
                return;

            // Example: width 800 gives floor(787 / 99) = 7 columns; 40 tags give ceil(40 / 7) = 6
            // rows, over 5, so the button shows and the list is fixed at 155 high and unchecked.
            // columnCount is a double, so the division below is not integer division.
            double columnCount = Convert.ToInt32(Math.Floor((this.ActualWidth - 13) / 99));
            int rowCount = Convert.ToInt32(Math.Ceiling(vm.FontTagList.Count / columnCount));
            if (rowCount > 5)
            {
                tagcollapse.Visibility = Visibility.Visible;
                taglist.Height = 155;
                tagcollapse.IsChecked = false;
            }
            else
            {
                tagcollapse.Visibility = Visibility.Collapsed;
                taglist.Height = double.NaN;
                tagcollapse.IsChecked = true;
            }
        }

        private void Tagcollapse_Checked(object sender, RoutedEventArgs e)
        {
            // Checked means expanded: NaN lets the list size to its content.
            taglist.Height = double.NaN;
        }

        private void Tagcollapse_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecked collapses the list back to the fixed 155 height used by
            // SetTagCollapseButtonStyle.
            taglist.Height = 155;
        }

        #endregion

        private void CloudFont_Click(object sender, RoutedEventArgs e)
        {
            // Only sends a message; what opens in response is handled elsewhere.
            Messenger.Default.Send<object>(this, MessageToken.CloudFontShown);
        }

        private void Dispose()
        {
            // Removes every messenger registration made by this page; called from the UserLogout
            // message handler.
            Messenger.Default.Unregister(this);
            Messenger.Default.Unregister<object>(this);
            Messenger.Default.Unregister<object>(this, MessageToken.UserLogout);
            Messenger.Default.Unregister<string>(this, MessageToken.FontTagDel);
            Messenger.Default.Unregister<object>(this, MessageToken.FontTagCreate);
        }

        private void PageReset()
        {
            // Queued on the UI thread like the other handlers: closes the sort mask, empties the
            // dialog list, resets the bottom bar size to 20 and recomputes the collapse button.
            Task.Factory.StartNew((() =>
            {
                var responeFunc = new WaitCallback((a) =>
                {
                    try
                    {
                        SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
                        SynchronizationContext.Current.Post(delegate(object pl)
                        {
                            mask.Visibility = Visibility.Collapsed;
                            tagsortlist.Items.Clear();
                            pageBottom.SetSizeValue(20);
                            SetTagCollapseButtonStyle();
                        }, null);
                    }
                    catch (Exception ex)
                    {
                        LoggerHelper.WriteError(ex.ToString(), "标签初始化错误", "我的标签", ErrorLevel.Error, FontPlusUser.GetInstance().Token, "");
                    }
                });
                ThreadPool.UnsafeQueueUserWorkItem(responeFunc, null);
            }));
        }

        private void FunctionTips_Click(object sender, RoutedEventArgs e)
        {
            // Dismissing the guide stores FontTagCreated "1", so the FontTagCreate message will
            // not show it again.
            functionTipsGrid.Visibility = Visibility.Collapsed;
            Config.GetInstance().FontTagCreated = "1";
        }

        private void UploadTips_Click(object sender, RoutedEventArgs e)
        {
            // Dismissing the sync tip stores FontUploadTip "1", so later page loads keep it
            // collapsed.
            uploadTipsGrid.Visibility = Visibility.Collapsed;
            Config.GetInstance().FontUploadTip = "1";
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // The page sends itself with the unload message; its messenger registrations stay
            // until Dispose runs.
            Messenger.Default.Send<object>(this, MessageToken.MyFontUnloaded);
        }
    }
}
