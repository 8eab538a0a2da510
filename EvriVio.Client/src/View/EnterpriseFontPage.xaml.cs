/*
 * Code-behind for a WPF page that lists enterprise fonts, bound to an EnterpriseFontViewModel that
 * it creates and that all handlers share. The page reacts to messenger messages (collection
 * change, reset to defaults, sample change, font location, family expand, filter close, logout)
 * and to view-model events (paid/unpaid availability, scroll to top, filter panel). Most handlers
 * queue work on the thread pool and post it back to the application dispatcher, so the posted
 * lambdas touch controls on the UI thread. Page_Loaded starts a 300 ms timer that Page_Unloaded
 * stops, and ListBox_ScrollChanged feeds the scroll offset and viewport size into the view model.
 */
namespace EvriVio.Client.View
{
  using System;
  using System.CodeDom.Compiler;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Input;
  using System.Windows.Media;
  using System.Windows.Media.Animation;
  using System.Windows.Threading;
  using EvriVio.Client.ViewModel;
  using EvriVio.Client.Entity;



  public partial class EnterpriseFontPage: Page
  {
	
		#region Property


		#endregion

		#region Field

		/// <summary>
		/// Created once in the constructor and set as DataContext, so XAML bindings and every
		/// handler here use this same instance.
		/// </summary>
		private EnterpriseFontViewModel vm;

		/// <summary>
		/// Ticks only between Page_Loaded and Page_Unloaded and refreshes the font info buttons for
		/// the visible rows.
		/// </summary>
		private DispatcherTimer _fontInfoTimer = new DispatcherTimer();

		#endregion

		#region InitializeComponent

		/// <summary>
		/// 构造函数
		/// </summary>
		public EnterpriseFontPage()
		{

			this.InitializeComponent();
			vm = new EnterpriseFontViewModel();
			this.DataContext = vm;

			// The font id payload is not used; the whole collection is refreshed, and only if the
			// page is loaded when the posted work finally runs.
			GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<int>(this, UIInteraction.MessageToken.ChangeFontCollected, (fontId) =>
			{
				try
				{
					System.Threading.WaitCallback callBack = new System.Threading.WaitCallback((a) =>
					{
						new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher).Post((pl) =>
						{
							if (this.IsLoaded)
								vm.RefreshFontCollection();
						}, null);
					});
					// Queuing and then posting defers the refresh until after the sender's call
					// returns, so IsLoaded is read at that later moment.
					System.Threading.ThreadPool.UnsafeQueueUserWorkItem(callBack, null);
				}
				catch { }
			});

			// Does nothing while vm.FirstLoad is true; otherwise it clears the view model, resets
			// it and then clears the bottom bar, in that order, on the dispatcher.
			GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<object>(this, UIInteraction.MessageToken.EnterpriseFontDefault, (sender) =>
			{
				System.Threading.Tasks.Task.Factory.StartNew(() =>
				{
					System.Threading.WaitCallback callBack = new System.Threading.WaitCallback((a) =>
					{
						// Gives the pool thread a dispatcher-backed context, so the Current.Post
						// on the next line runs the lambda on the UI thread.
						System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
						System.Threading.SynchronizationContext.Current.Post((pl) =>
						{
							if (vm != null && !vm.FirstLoad)
							{
								vm.ClearAll();
								vm.ResetAll();
								pageBottom.Clear();
							}
						}, null);
					});
					System.Threading.ThreadPool.UnsafeQueueUserWorkItem(callBack, null);
				});
			});

			GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<object>(this, UIInteraction.MessageToken.FontSampleChapterChange, (currentSize) =>
			{
				RefreshPage();
			});


			GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<FontInfo>(this, EvriVio.Client.UIInteraction.MessageToken.FontInfo,(sender) =>
			{
				if (!IsLoaded) return;

				// If no font matches, CurrentScrollVeritcalIndex keeps its old value; FontLocation
				// reads it on the next load.
				LanvaVex font = vm.FontList.FirstOrDefault(f => f.FontId == sender.fontid);
				if (font != null)
				{
					vm.CurrentScrollVeritcalIndex = vm.FontList.IndexOf(font);
				}
				
			});

			// 字库伸缩：展开或收起家族字体，展开后让新行留在视区内
			GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<LanvaVex>(this, UIInteraction.MessageToken.FontFamilyExpand, (sender) =>
			{
				if (!IsLoaded) return;
				// The index is taken before FontExpand changes the list, so it is the row of the
				// family header.
				int index = vm.FontList.IndexOf(sender);
				System.Threading.WaitCallback callBack = new System.Threading.WaitCallback((a) =>
				{
					System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
					System.Threading.SynchronizationContext.Current.Post((pl) =>
					{
						vm.FontExpand(sender);
						// Scrolls only after an expand whose header lies less than 2 rows above
						// the viewport's bottom edge: offset 10, viewport 8, index 17 gives 18 -
						// 17 = 1.
						if (sender.FontFamilyIsExpanded && vm.ScrollVerticalOffset + vm.ScrollViewportHeight - index < 2)
						{
							// The target is clamped so that count + 1 stays in range: with offset
							// + viewport = 18 and 30 items, count is 18 and item 19 is shown; with
							// 19 items, count is 17 and the last item, 18, is shown.
							int count = (vm.ScrollVerticalOffset + vm.ScrollViewportHeight) < (vm.FontList.Count - 1) ? (vm.ScrollVerticalOffset + vm.ScrollViewportHeight) : (vm.FontList.Count - 2);
							// Lays the list out first so the rows just inserted by FontExpand
							// exist when ScrollIntoView runs.
							fontlist.UpdateLayout();
							fontlist.ScrollIntoView(vm.FontList[count + 1]);
						}
					}, null);
				});
				System.Threading.ThreadPool.UnsafeQueueUserWorkItem(callBack, null);
			});

			// After logout the page stops receiving messenger messages.
			GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<object>(this, UIInteraction.MessageToken.UserLogout, (sender) =>
			{
				Dispose();
			});

			// Both bottom-bar changes store the new value and then recompute the visible area with
			// it.
			pageBottom.FontSizeChanged +=(fontsize)=>
			{
				vm.CurrentFontSizeValue = fontsize;
				vm.DisplayAreaChanging();
			};

			pageBottom.OnFontWordChanged += (word) =>
			{
				vm.CurrentFontWord = word;
				vm.DisplayAreaChanging();
			};


			// The bool payload is ignored; the message only closes an open filter panel.
			GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<bool>(this, UIInteraction.MessageToken.ShowScreeningConditions, (isshow) =>
			{
				if(IsLoaded && vm.IsScreeningShow)
					vm.IsScreeningShow = false;
			});

			vm.OnNoUnPaidData += (hasNoUnPaid) =>
			{
				System.Threading.WaitCallback callBack = new System.Threading.WaitCallback((a) =>
				{
					System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
					System.Threading.SynchronizationContext.Current.Post((pl) =>
					{
						if (hasNoUnPaid)
						{
							unpaidRadio.Visibility = Visibility.Collapsed;
						}
						else
							unpaidRadio.Visibility = Visibility.Visible;
					}, null);
				});
				System.Threading.ThreadPool.UnsafeQueueUserWorkItem(callBack, null);
			};

			vm.OnNoPaidData +=(hasNoPaid)=>
			{
				System.Threading.WaitCallback callBack = new System.Threading.WaitCallback((a) =>
				{
					System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
					System.Threading.SynchronizationContext.Current.Post((pl) =>
					{
						if (hasNoPaid)
						{
							// Besides hiding the paid option, selection moves to unpaid so a
							// hidden radio button does not stay checked.
							paidRadio.Visibility = Visibility.Collapsed;
							unpaidRadio.IsChecked = true;
						}
						else
							paidRadio.Visibility = Visibility.Visible;
					}, null);
				});
				System.Threading.ThreadPool.UnsafeQueueUserWorkItem(callBack, null);
			};

			vm.ScrollToTop += () =>
			{
				System.Threading.WaitCallback callBack = new System.Threading.WaitCallback((a) =>
				{
					System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
					System.Threading.SynchronizationContext.Current.Post((pl) =>
					{
						// Any exception from scrolling is swallowed, and an empty list is skipped.
						try
						{
							if (vm.FontList.Count > 0)
								fontlist.ScrollIntoView(vm.FontList[0]);
						}
						catch { }
					}, null);
				});
				System.Threading.ThreadPool.UnsafeQueueUserWorkItem(callBack, null);
			};

			vm.OnScreeningShow +=(isShow)=>
			{
				System.Threading.WaitCallback callBack = new System.Threading.WaitCallback((a) =>
				{
					System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
					System.Threading.SynchronizationContext.Current.Post((pl) =>
					{
						ShowScreeningPop(isShow);
					}, null);
				});
				System.Threading.ThreadPool.UnsafeQueueUserWorkItem(callBack, null);
			};

			_fontInfoTimer.Tick += new EventHandler(ReadDataTimer_Tick);
			// 300 ms interval.
			_fontInfoTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);

		}


		#endregion

		#region Method

		private void Dispose()
		{
			// Detaches the page from the default messenger; the view-model and bottom-bar event
			// subscriptions stay attached.
			GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister(this);
			GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<object>(this);
			GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<FontInfo>(this);
			GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister<int>(this);
		}

		#region UI

		/// <summary>
		/// 页面Loaded
		/// </summary>
		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			// Three paths: first load runs Init in the background, data that is not yet loaded is
			// reloaded through RefreshData, and loaded data restores the saved font position and
			// then recomputes the visible area.
			if (vm != null && vm.FirstLoad)
			{
				System.Threading.Tasks.Task.Factory.StartNew(() =>
				{
					vm.Init(FontPlusUser.GetInstance().Condition);
				});
			}
			else
			{
				if (!vm.IsDataLoaded())
				{
					RefreshData();
				}
				else
				{
					FontLocation();
					System.Threading.Tasks.Task.Factory.StartNew(() => {
						vm.DisplayAreaChanging();
					});
				}
			}
			// Set on every load, whichever path ran above.
			vm.IsPageOnShow = true;
			_fontInfoTimer.Start();
		}

		/// <summary> 滚动条位置变化  </summary>
		private void ListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			// Viewport height plus 2, rounded, with a floor of 6: 3.4 gives 5 and is raised to 6,
			// while 10.6 gives 13.
			int viewportHeight = Convert.ToInt32(e.ViewportHeight + 2);
			if (viewportHeight < 6) viewportHeight = 6;
			vm.ScrollViewportHeight = viewportHeight;
			vm.ScrollVerticalOffset = Convert.ToInt32(e.VerticalOffset);

			// The visible-area update runs off the UI thread, so scroll events are not blocked by
			// it.
			System.Threading.Tasks.Task.Factory.StartNew(() => {
				vm.DisplayAreaChanging();
			});
		}

		/// <summary> 搜索 </summary>
		private void FontSearch_Click(object sender, RoutedEventArgs e)
		{
			// The LastPage tag names this page to the search view.
			SearchPageInfo searInfo = new SearchPageInfo()
			{
				LastPage = "enterprisevip"
			};
			GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<SearchPageInfo>(searInfo, UIInteraction.MessageToken.ShowFontSearch);
		}

		#endregion

		#region API

		/// <summary> 刷新 </summary>
		public void RefreshData()
		{
			System.Threading.Tasks.Task.Factory.StartNew(() =>
			{
				vm.Init(FontPlusUser.GetInstance().Condition);

				// Sent only after Init returns, so listeners refresh against the new data.
				GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<object>(this, UIInteraction.MessageToken.CloudFontRefresh);

			});
		}

		#endregion


		/// <summary> 页面内某些内容刷新,字体大小，样张，样本 </summary>
		private void RefreshPage()
		{
			if (!IsLoaded) return;

			vm.DisplayAreaChanging();

		}

		/// <summary> 字体定位 </summary>
		private void FontLocation()
		{
			// An index of 0 means no pending position, so the first font is never targeted.
			if (vm.CurrentScrollVeritcalIndex > 0 && vm.FontList.Count > 0)
			{
				System.Threading.WaitCallback callBack = new System.Threading.WaitCallback((a) =>
				{
					System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
					System.Threading.SynchronizationContext.Current.Post((pl) =>
					{
						// With 50 fonts, viewport 10 and index 20, the first branch runs: offset 5
						// gives 15 >= 5 and shows item 22; offset 18 gives 2 and shows item 28.
						// With index 45, 50 - 45 = 5 < 10 and item 45 itself is shown.
						if (vm.CurrentScrollVeritcalIndex + vm.ScrollViewportHeight < vm.FontList.Count)
						{
							this.fontlist.UpdateLayout();
							var tmpValue = vm.CurrentScrollVeritcalIndex - vm.ScrollVerticalOffset;
							if (tmpValue >= vm.ScrollViewportHeight / 2)
							{
								this.fontlist.ScrollIntoView(vm.FontList[vm.CurrentScrollVeritcalIndex + 2]);
							}
							else
							{
								this.fontlist.ScrollIntoView(vm.FontList[vm.CurrentScrollVeritcalIndex + vm.ScrollViewportHeight - 2]);
							}
						}
						else if (vm.FontList.Count - vm.CurrentScrollVeritcalIndex < vm.ScrollViewportHeight)
						{
							fontlist.UpdateLayout();
							this.fontlist.ScrollIntoView(vm.FontList[vm.CurrentScrollVeritcalIndex]);
						}
						// Cleared after use so a later load does not jump to the same font again.
						vm.CurrentScrollVeritcalIndex = 0;
					}, null);
				});
				System.Threading.ThreadPool.UnsafeQueueUserWorkItem(callBack, null);
			}
		}

		#endregion

		/// <summary> titlebar changed </summary>
		private void PaidRadio_Checked(object sender, RoutedEventArgs e)
		{
			// Only reacts once the view model's condition has categories.
			if (vm != null && vm.Condition.CategoryList.Count != 0)
				vm.TitlePaidTypeChanged();
		}



 

		/// <summary>
        ///显示筛选弹出框
        /// </summary>
		private void FilterButton_Click(object sender, RoutedEventArgs e)
		{
			// Toggles the filter panel.
			vm.IsScreeningShow = !vm.IsScreeningShow;
		}

         

		/// <summary>
        ///点击弹出框外围区域关闭筛选框
        /// </summary>
		private void MaskGrid_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Only a left-button press on the mask closes the panel.
			if (e.LeftButton == MouseButtonState.Pressed)
				vm.IsScreeningShow = false;
		}

        /// <summary>
        ///显示弹出筛选栏
        /// </summary>
        ///<param name="isShow">是否显示</param>
		private void ShowScreeningPop(bool isShow)
		{
			vm.IsScreeningShow = isShow;
			// The mask shows at the start of both animations and is collapsed only after a hide
			// finishes.
			mask.Visibility = Visibility.Visible;
			TranslateTransform trans = new TranslateTransform();
			screenGd.RenderTransform = trans;
			DoubleAnimation doubleAnimation = new DoubleAnimation();

			// Slides the panel along X: showing goes from its full width to 0, hiding from 0 to
			// its full width, over 0.3 s.
			if (isShow)// 显示
			{
				doubleAnimation.From = screenGd.ActualWidth;
				doubleAnimation.To = 0;
			}
			else // 隐藏
			{
				doubleAnimation.From = 0;
				doubleAnimation.To = screenGd.ActualWidth;
			}

			doubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.3));
		   
			// A fresh name scope on each call keeps RegisterName from throwing when the name
			// "translate" is registered again on a later call.
			NameScope.SetNameScope(this, new NameScope());
			RegisterName("translate", trans);

			Storyboard widthStoryboard = new Storyboard();
			widthStoryboard.AutoReverse = false;
			widthStoryboard.Children.Add(doubleAnimation);
			Storyboard.SetTargetName(doubleAnimation, "translate");
			Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(TranslateTransform.XProperty));

			widthStoryboard.Completed += delegate
			{
				if (!isShow)
				{
					mask.Visibility = Visibility.Collapsed;
				}
			};
		 
			screenGd.BeginStoryboard(widthStoryboard);
		}

		private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Keeps the main grid and the view model's font width equal to the page width.
			this.mainGd.Width = this.ActualWidth;
			vm.CurrentFontWidth = this.ActualWidth;
		}

		private void ReadDataTimer_Tick(object sender, EventArgs e)
		{
			// Font info buttons are left as they are while the filter panel is open.
			if (IsLoaded && !vm.IsScreeningShow)
				vm.SettingFontInfoButton(fontlist);
		}

		private void Fontlist_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Any mouse-wheel scroll closes an open info thumbnail and forgets which font owned
			// it.
			if(vm.InfoThumbnailFont!=null)
			{
				vm.InfoThumbnailFont.IsShowInfoThumbnail = false;
				vm.InfoThumbnailFont = null;
			}
		}

		private void Page_Unloaded(object sender, RoutedEventArgs e)
		{
			// Marks the page hidden and stops the timer, which Page_Loaded starts again.
			vm.IsPageOnShow = false;
			_fontInfoTimer.Stop();
		}
	}
}
