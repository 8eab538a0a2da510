/*
 * Holds the shopping cart page. Init refreshes the cart through MainViewModel, reads the rows for
 * the cart's font ids from LocalDB and wraps each in a ShoppingFont, which starts selected. A
 * row's Select command raises SelectChanged, which Add wires to TotalCheck so SelectedCount and
 * IsTotalCheck follow the selection. DeleteFont removes selected rows locally, from the shared
 * cart list and on the server. GoNext copies the selected rows into the shared
 * SelectedShoppingFontList and, if needed, loads authorization categories before asking for the
 * next page. Most UI work is queued to the thread pool and posted back to the WPF dispatcher, so
 * it runs after the calling method returns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using EvriVio.Client.Controls;
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.Client.UIInteraction;
using EvriVio.FontLogic.Service;
using EvriVio.FontLogic.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace EvriVio.Client.ViewModel.Shopping
{
    public class ShoppingCartViewModel : ViewModelBase
    {
        private List<ShoppingFont> _tempList = new List<ShoppingFont>();
        private bool _isEditing = false;
        private bool _dataEmpty = true;
        /// <summary>
        /// Starts true because every new row is selected by default.
        /// </summary>
        private bool _isTotalCheck = true;
        private int _selectedCount = 0;
        private bool _showVipDescription = false;
        public ObservableCollection<ShoppingFont> FontList { get; } = new ObservableCollection<ShoppingFont>();
        /// <summary>
        /// DisplayAreaChanging reads these two values as row positions and row counts, not pixels.
        /// </summary>
        public double ScrollViewportHeight { get; set; } = 0;
        public double ScrollVerticalOffset { get; set; } = 0;


        public ShoppingCartViewModel()
        {
            Confirm = new RelayCommand(GoNext, false);
            Delete = new RelayCommand(DeleteFont, false);
            Edit = new RelayCommand(EditFontList, false);
        }

        public bool IsEditing
        {
            get => _isEditing;
            set
            {
                _isEditing = value;
                RaisePropertyChanged(() => IsEditing);
            }
        }

        public bool IsTotalCheck
        {
            get => _isTotalCheck;
            set
            {
                _isTotalCheck = value;
                RaisePropertyChanged(() => IsTotalCheck);
            }

        }

        public int SelectedCount
        {
            get => _selectedCount;
            set
            {
                _selectedCount = value;
                RaisePropertyChanged(() => SelectedCount);
            }
        }

        public RelayCommand Confirm { get; }
        public RelayCommand Delete { get; }
        public RelayCommand Edit { get; }



        public bool DataEmpty
        {
            get => _dataEmpty;
            set
            {
                _dataEmpty = value;
                RaisePropertyChanged(() => DataEmpty);
            }
        }

        public bool ShowVipDescription
        {
            get => _showVipDescription;
            set
            {
                _showVipDescription = value;
                RaisePropertyChanged(() => ShowVipDescription);
            }
        }

        private void GoNext()
        {
            // The shared selection is cleared first, so it always mirrors the current rows; if
            // nothing is selected it stays empty after the warning.
            FontPlusUser.GetInstance().SelectedShoppingFontList.Clear();
            foreach (ShoppingFont font in FontList)
            {
                if (font.IsSelected) FontPlusUser.GetInstance().SelectedShoppingFontList.Add(font);
            }
            if (FontPlusUser.GetInstance().SelectedShoppingFontList.Count == 0)
            {
                TransparentMessageBox.Show("请选择至少一款字体", TransparentMessageBox.TranparentBoxType.Warn);
                return;
            }
            // Categories are fetched only when none are cached; a false return stops the
            // navigation with an error box.
            if (FontPlusUser.GetInstance().AuthorzationList.Count == 0)
            {
                int total = 0;
                if (!AuthorzationCategory.GetCategories(ref total))
                {
                    TransparentMessageBox.Show("获取授权信息出错", TransparentMessageBox.TranparentBoxType.Error);
                    return;
                }
            }
            Messenger.Default.Send(this, MessageToken.ShowAuthorzationList);

        }

        private void DeleteFont()
        {
            // Counts every selected row, so 0 warns, and for example 3 gives "确定将这3款字体删除？".
            int selected = FontList.Count(o => o.IsSelected);
            if (selected <= 0)
            {
                TransparentMessageBox.Show("请选择字体", TransparentMessageBox.TranparentBoxType.Warn);
                return;
            }
            bool? ret = SelfMessageBox.Show("确定将这" + selected + "款字体删除？", SelfMessageBox.MessageBoxType.YesAndNo, "再想想", "确定");
            // Only true, the confirm button, deletes; false and null from a closed dialog do
            // nothing.
            if (ret == true)
            {
                WaitCallback wb = new WaitCallback(a =>
                {
                    SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post(pl =>
                    {
                        string codes = "";
                        try
                        {
                            // Walks backwards so removing a row does not shift rows not yet
                            // visited. With rows 0 to 3 and rows 1 and 3 selected, row 3 goes
                            // first, then row 1, and none is skipped.
                            for (int i = FontList.Count - 1; i >= 0; i--)
                            {
                                if (FontList[i].IsSelected)
                                {
                                    codes += FontList[i].MyFont.FontId + ",";
                                    // The id also leaves the user's ShoppingFontList, which Init
                                    // uses to load the rows.
                                    FontPlusUser.GetInstance().ShoppingFontList.Remove(FontList[i].MyFont.FontId);
                                    FontList.Remove(FontList[i]);
                                }
                            }
                            // The rows are already removed locally when this runs, so an exception
                            // here shows the error box without putting them back.
                            ShoppingService.DeleteFromShoppingCart(FontPlusUser.GetInstance().Token, codes.Trim(','));
                            SelectedCount = FontList.Count(f => f.IsSelected);
                            DataEmpty = FontList.Count == 0;
                            // The same message Init sends after refreshing the cart.
                            Messenger.Default.Send(0, MessageToken.AddToShoppingCart);
                        }
                        catch (Exception exp)
                        {
                            // The type check is exact, so only a plain WebException skips logging;
                            // the error box is shown for every failure.
                            if (!exp.GetType().Equals(typeof(WebException)))
                                LoggerHelper.WriteError(exp.ToString(),
                            "购物车删除字体失败", "字体商城",
                            ErrorLevel.General, FontPlusUser.GetInstance().Token, "");
                            TransparentMessageBox.Show("删除失败，请稍候重试！", TransparentMessageBox.TranparentBoxType.Error);

                        }

                    }, null);
                });
                ThreadPool.UnsafeQueueUserWorkItem(wb, null);
            }
        }

        /// <summary>
        /// Runs inside Init's posted callback, so FontList changes here happen on the UI thread.
        /// </summary>
        private void Add(System.Data.DataTable dt)
        {
            List<LanvaVex> temp = new List<LanvaVex>();
            foreach (System.Data.DataRow item in dt.Rows)
            {
                temp.Add(LanvaVex.Converter(item, Entity.FontPlusUser.GetInstance().CurrentTheme, 35));
            }
            // With no rows there is no image load, and DisplayAreaChanging is not queued.
            if (temp.Count == 0) return;
            temp.ForEach(o =>
            {
                ShoppingFont t = new ShoppingFont(o);
                // Every row reports its Select command to TotalCheck, which is how the counters
                // follow single clicks.
                t.SelectChanged += TotalCheck;
                FontList.Add(t);
            });
            // Queues another post, so the visible images load only after Init's callback has
            // finished.
            DisplayAreaChanging();
        }


        public void DisplayAreaChanging()
        {
            WaitCallback wb = new WaitCallback(a =>
            {
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl =>
                {
                    // Returns early only when all three values are zero; a non-empty list at the
                    // top still loads rows.
                    if (ScrollVerticalOffset == 0 && ScrollViewportHeight == 0 && FontList.Count == 0) return;
                    // end is offset plus viewport, capped at the row count. For example offset 4,
                    // viewport 6 and 8 rows give 10, so end becomes 8.
                    double end = ScrollVerticalOffset + ScrollViewportHeight <= FontList.Count ? ScrollVerticalOffset + ScrollViewportHeight : FontList.Count;
                    // Starts one row above the offset, so offset 4 gives start 3; offsets of 1 or
                    // less start at 0. Convert.ToInt32 rounds to the nearest integer, so
                    // fractional bounds move to whole rows.
                    double start = ScrollVerticalOffset > 1 ? ScrollVerticalOffset - 1 : 0;
                    List<ShoppingFont> fonts = new List<ShoppingFont>();
                    for (int i = Convert.ToInt32(start); i < Convert.ToInt32(end); i++)
                    {
                        // Only rows in [start, end) get their FontImage; rows outside keep their
                        // current image.
                        FontList[i].MyFont.CurrentImage = FontList[i].MyFont.FontImage;
                    }
                }, null);
            });
            ThreadPool.UnsafeQueueUserWorkItem(wb, null);
        }

        public void Init()
        {
            WaitCallback wb = new WaitCallback(a =>
            {
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl =>
                {
                    FontList.Clear();
                    // Runs the cart refresh on the UI thread before the ids in ShoppingFontList
                    // are read below.
                    MainViewModel.GetShoppingCartFontList();
                    Messenger.Default.Send(0, MessageToken.AddToShoppingCart);
                    System.Data.DataTable dt = new System.Data.DataTable();
                    // Each load leaves edit mode and marks the header as all selected, matching
                    // the default selection of the new rows.
                    IsEditing = false;
                    IsTotalCheck = true;
                    dt = LocalDB.GetFontDataByIds(FontPlusUser.GetInstance().ShoppingFontList, "fontid");
                    Add(dt);
                    // Every new row starts selected, so the selected count equals the row count.
                    SelectedCount = FontList.Count;
                    DataEmpty = FontList.Count == 0;
                    // The VIP note appears whenever VipLevel holds any non-empty value.
                    ShowVipDescription = !string.IsNullOrEmpty(FontPlusUser.GetInstance().VipLevel);
                }, null);
            });
            ThreadPool.UnsafeQueueUserWorkItem(wb, null);
        }

        private void TotalCheck()
        {
            SelectedCount = FontList.Count(f => f.IsSelected);
            // With 5 rows, 5 selected sets true and 4 sets false, but 3 or fewer leave
            // IsTotalCheck unchanged. An empty list counts as fully selected.
            if (SelectedCount == FontList.Count) IsTotalCheck = true;
            else if (SelectedCount == FontList.Count - 1) IsTotalCheck = false;
        }

        public void TotalSelect(bool isCheck)
        {
            WaitCallback wb = new WaitCallback(a =>
            {
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl =>
                {
                    // Setting IsSelected does not raise SelectChanged, so the totals are
                    // recomputed once after the loop.
                    foreach (ShoppingFont font in FontList)
                    {
                        font.IsSelected = isCheck;
                    }
                    TotalCheck();
                }, null);
            });
            ThreadPool.UnsafeQueueUserWorkItem(wb, null);
        }

        public void EditFontList()
        {
            // Runs at once on the calling thread, unlike TotalSelect, and leaves IsEditing as it
            // is.
            foreach (ShoppingFont font in FontList)
            {
                font.IsSelected = false;
            }
            // Sets false first so the header is cleared even when TotalCheck changes nothing. An
            // empty list still ends as true, because 0 equals 0.
            IsTotalCheck = false;
            TotalCheck();
        }

        /// <summary>
        /// Cart row wrapping a LanvaVex. It is selected by default.
        /// </summary>
        public class ShoppingFont : ViewModelBase
        {
            private bool _isSelected = true;
            /// <summary>
            /// The constructor sets all three flags again, so these initial values never remain.
            /// </summary>
            private bool _isBasicFont = true;
            private bool _isGoodFont = false;
            private bool _isHeartbeatFont = false;
            /// <summary>
            /// Add subscribes TotalCheck here, and only FontSelect raises it.
            /// </summary>
            public Action SelectChanged = null;
            public ShoppingFont(LanvaVex font)
            {
                MyFont = font;
                Select = new RelayCommand(FontSelect, false);
                // A Marketing value containing "m1" marks the row as a good font, and one
                // containing "m2" marks it as basic; both can be true at once.
                if (font.Marketing.Contains("m1"))
                {
                    IsGoodFont = true;
                }
                else IsGoodFont = false;
                if (font.Marketing.Contains("m2"))
                {
                    IsBasicFont = true;
                }
                else IsBasicFont = false;
                IsHeartbeatFont = font.IsHeartbeatFont;
            }

            public bool IsSelected
            {
                get => _isSelected;
                set
                {
                    _isSelected = value;
                    RaisePropertyChanged(() => IsSelected);
                }
            }
            public bool IsBasicFont
            {
                get => _isBasicFont;
                set
                {
                    _isBasicFont = value;
                    RaisePropertyChanged(() => IsBasicFont);
                }
            }
            public bool IsGoodFont
            {
                get => _isGoodFont;
                set
                {
                    _isGoodFont = value;
                    RaisePropertyChanged(() => IsGoodFont);
                }
            }
            public bool IsHeartbeatFont
            {
                get => _isHeartbeatFont;
                set
                {
                    _isHeartbeatFont = value;
                    RaisePropertyChanged(() => IsHeartbeatFont);
                }
            }

            public RelayCommand Select { get; }
            /// <summary>
            /// Does not change IsSelected itself; it only tells the owner to recount the selection.
            /// </summary>
            private void FontSelect()
            {
                SelectChanged?.Invoke();
            }
            public LanvaVex MyFont { get; set; }
        }

    }
}
