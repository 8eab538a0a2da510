/*
 * Backs the shopping-cart page: it reads the cart's font ids from the FontPlusUser singleton,
 * loads their rows from the local database, wraps each as a ShoppingFont and tracks which are
 * selected. The selection drives deleting fonts from the cart both on the server and locally,
 * checking or unchecking all fonts, and confirming. Confirming copies the selected fonts into the
 * singleton's SelectedShoppingFontList, which the brand detail page uses for the order. Init,
 * DeleteFont, TotalSelect and DisplayAreaChanging queue their work to the thread pool and post it
 * to the UI dispatcher, so each returns before its effect shows.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using EvriVio.Client.Controls;
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.Client.UIInteraction;
using EvriVio.FontLogic.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading;
using EvriVio.FontLogic.Service;

namespace EvriVio.Client.ViewModel.Shopping
{
    /// <summary>
    /// 购物车页面
    /// </summary>
    public class ShoppingCartViewModel : ViewModelBase
    {
        /// <summary>
        /// Selection starts true, so a freshly loaded cart has every font selected.
        /// </summary>
        public class ShoppingFont : GalaSoft.MvvmLight.ViewModelBase
        {
            /// <summary>
            /// Add hooks TotalCheck to this delegate so the counts are refreshed after each
            /// selection change.
            /// </summary>
            public Action SelectChanged = null;
            public ShoppingFont(LanvaVex font)
            {
                MyFont = font;
                Select = new RelayCommand(FontSelect);
                // Tags are matched with commas on both sides. A value like ",m1,m2," sets both
                // flags, while "m1,m2" sets neither, because its first and last tags lack the
                // outer commas.
                if(font.Marketing.Contains(",m1,")){
                    IsGoodFont = true;
                }
                else
                    IsGoodFont = false;
                if(font.Marketing.Contains(",m2,")){
                    IsBasicFont = true;
                }
                else
                    IsBasicFont = false;
            }

            private bool _isSelected = true;
            public bool IsSelected
            {
                get
                {
                    return _isSelected;
                }
                set
                {
                    _isSelected = value;
                    RaisePropertyChanged(() => IsSelected);
                }
            }

            private bool _isBasicFont = true;
            public bool IsBasicFont {
                get {
                    return _isBasicFont;
                }
                set {
                    _isBasicFont = value;
                    RaisePropertyChanged(() => IsBasicFont);
                }
            }

            private bool _isGoodFont = false;
            public bool IsGoodFont
            {
                get
                {
                    return _isGoodFont;
                }
                set
                {
                    _isGoodFont = value;
                    RaisePropertyChanged(() => IsGoodFont);
                }
            }

            public RelayCommand Select { get; }

            /// <summary>
            /// 字体选择状态变化
            /// </summary>
            private void FontSelect()
            {
                // FontSelect does not toggle IsSelected itself; TotalCheck reads IsSelected as it
                // stands when the command runs.
                if (SelectChanged != null)
                {
                    SelectChanged();
                }
            }

            public LanvaVex MyFont { get; set; }
        }

        public ObservableCollection<ShoppingFont> FontList { get; } = new ObservableCollection<ShoppingFont>();
        List<ShoppingFont> _tempList = new List<ShoppingFont>();
        public ShoppingCartViewModel()
        {
            Confirm = new RelayCommand(GoNext);
            Delete = new RelayCommand(DeleteFont);
            Edit = new RelayCommand(EditFontList);
        }

        private bool _isEditing = false;
        public bool IsEditing
        {
            get
            {
                return _isEditing;
            }
            set
            {
                _isEditing = value;
                RaisePropertyChanged(() => IsEditing);
            }
        }

        /// <summary>
        /// DataEmpty starts true and only changes once Init or DeleteFont counts the fonts.
        /// </summary>
        private bool _dataEmpty = true;
        private bool _isTotalCheck = true;
        public bool IsTotalCheck
        {
            get
            {
                return _isTotalCheck;
            }
            set
            {
                _isTotalCheck = value;
                RaisePropertyChanged(() => IsTotalCheck);
            }
        }

        private int _selectedCount = 0;
        public int SelectedCount
        {
            get
            {
                return _selectedCount;
            }
            set
            {
                _selectedCount = value;
                RaisePropertyChanged(() => SelectedCount);
            }
        }

        public RelayCommand Confirm { get; }      

        public RelayCommand Delete { get; }        

        /// <summary>
        /// 编辑字体列表
        /// </summary>
        public RelayCommand Edit { get; }    

        public bool DataEmpty
        {
            get
            {
                return _dataEmpty;
            }
            set
            {
                _dataEmpty = value;
                RaisePropertyChanged(() => DataEmpty);
            }
        }

        private void GoNext()
        {
            // The shared list is cleared and refilled from the current selection, so it matches
            // this page at the moment of confirming.
            FontPlusUser.GetInstance().SelectedShoppingFontList.Clear();
            foreach (ShoppingFont sf in FontList)
            {
                if (sf.IsSelected)
                    FontPlusUser.GetInstance().SelectedShoppingFontList.Add(sf);
            }
            if(FontPlusUser.GetInstance().SelectedShoppingFontList.Count == 0)
            {
                TransparentMessageBox.Show("请选择至少一款字体", TransparentMessageBox.TranparentBoxType.Warn);
            }
            else
            {
                // Authorization categories are fetched only when the singleton has none. If that
                // fetch fails, the user stays on the cart, and SelectedShoppingFontList keeps the
                // selection just copied.
                if (FontPlusUser.GetInstance().AuthorzationList.Count == 0)
                {
                    int message = 0;
                    if (!AuthorzationCategory.GetCategories(ref message))
                    {
                        TransparentMessageBox.Show("获取授权信息出错", TransparentMessageBox.TranparentBoxType.Error);
                        return;
                    }
                }
                Messenger.Default.Send<object>(this, MessageToken.ShowAuthorzationList);
            }         
            
        }

        /// <summary>
        /// 删除字体
        /// </summary>
        private void DeleteFont()
        {
            int _selectCount = FontList.Count(o => (o.IsSelected == true));

            //若无选中，则提示
            if (_selectCount <= 0)
            {
                TransparentMessageBox.Show("请选择字体", TransparentMessageBox.TranparentBoxType.Warn);
                return;
            }
            // Only a true result deletes. The removal itself runs later on the UI thread, after
            // DeleteFont has returned.
            if ((SelfMessageBox.Show("确定将这" + _selectCount + "款字体删除？", SelfMessageBox.MessageBoxType.YesAndNo, "再想想", "确定") == true))
            {
                WaitCallback workThread = a =>
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(
                     new System.Windows.Threading.DispatcherSynchronizationContext(
                         System.Windows.Application.Current.Dispatcher));
                    System.Threading.SynchronizationContext.Current.Post(pl =>
                    {
                       
                        string fontIDs = "";
                        try
                        {

                            // Walking backwards lets items be removed by index without skipping
                            // the next one. Because of that, the ids are gathered in reverse
                            // order: fonts 7, 8 and 9 with 7 and 9 selected give "9,7" after
                            // trimming.
                            for (int i = FontList.Count - 1; i >= 0; i--)
                            {
                                if (FontList[i].IsSelected)
                                {
                                    fontIDs = fontIDs + FontList[i].MyFont.FontId.ToString() + ",";
                                    FontPlusUser.GetInstance().ShoppingFontList.Remove(FontList[i].MyFont.FontId);
                                    FontList.Remove(FontList[i]);
                                }
                            }
                            ShoppingService.DeleteFromShoppingCart(FontPlusUser.GetInstance().Token, fontIDs.Trim(','));
                            // After the service call, the counts are recomputed from what remains,
                            // and an AddToShoppingCart message with 0 is sent.
                            SelectedCount = FontList.Count(f => f.IsSelected);
                            DataEmpty = FontList.Count == 0;

                            Messenger.Default.Send<int>(0, MessageToken.AddToShoppingCart);
                        }
                        catch (Exception ex)
                        {
                            if(!ex.GetType().Equals(typeof(System.Net.WebException)))
                                LoggerHelper.WriteError(ex.ToString(), "购物车删除字体失败", "字体商城",
                        ErrorLevel.Normal, FontPlusUser.GetInstance().Token);

                            TransparentMessageBox.Show("删除失败，请稍候重试！", TransparentMessageBox.TranparentBoxType.Error);
                        }
                       
                    }, null);
                };
                ThreadPool.UnsafeQueueUserWorkItem(workThread, null);
            }
        }

        /// <summary>
        /// Each row becomes a LanvaVex through LanvaVex.Converter with the current theme. An empty
        /// table returns early, so DisplayAreaChanging runs only when fonts were added.
        /// </summary>
        private void Add(DataTable dt)
        {
            List<LanvaVex> testUsers = new List<LanvaVex>();
            foreach (DataRow row in dt.Rows)
            {
                testUsers.Add(LanvaVex.Converter(row, FontPlusUser.GetInstance().CurrentTheme, 29));
            }          

            if (testUsers.Count == 0)
                return;
            testUsers.ForEach(o => {
                ShoppingFont useThisFont = new ShoppingFont(o);
                useThisFont.SelectChanged += TotalCheck;
                FontList.Add(useThisFont);               
            });
            DisplayAreaChanging(); 
          

        }

        /// <summary>
        /// Both values are compared with FontList.Count, so they are treated as counts of items,
        /// not pixels.
        /// </summary>
        public double ScrollViewportHeight { get; set; } = 0;
        public double ScrollVerticalOffset { get; set; } = 0;
        public void DisplayAreaChanging()
        {
            WaitCallback workThread = a =>
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(
                 new System.Windows.Threading.DispatcherSynchronizationContext(
                     System.Windows.Application.Current.Dispatcher));
                System.Threading.SynchronizationContext.Current.Post(pl =>
                {
                    if (ScrollVerticalOffset == 0 && ScrollViewportHeight == 0 && FontList.Count == 0)
                        return;
                    // The range runs from one item above the offset up to offset plus viewport,
                    // capped at the list length. Offset 3, viewport 5 and 20 fonts give items 2 to
                    // 7, and an offset of 0 or 1 starts at item 0. Convert.ToInt32 rounds
                    // fractional bounds to the nearest whole number.
                    double toThis = ScrollVerticalOffset + ScrollViewportHeight <= FontList.Count ? ScrollVerticalOffset + ScrollViewportHeight : FontList.Count;
                    double startThis = ScrollVerticalOffset > 1 ? ScrollVerticalOffset - 1 : 0;
                    List<ShoppingFont> temp = new List<ShoppingFont>();
                    for (int i =  Convert.ToInt32(startThis); i < Convert.ToInt32(toThis); i++)
                    {
                        // Only fonts in that range get CurrentImage set from FontImage, so images
                        // are assigned as rows come into view.
                        FontList[i].MyFont.CurrentImage = FontList[i].MyFont.FontImage;
                    }
                }, null);
            };
            ThreadPool.UnsafeQueueUserWorkItem(workThread, null);          
        }

        public void Init()
        {  
            WaitCallback workThread = a =>
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(
                 new System.Windows.Threading.DispatcherSynchronizationContext(
                     System.Windows.Application.Current.Dispatcher));
                System.Threading.SynchronizationContext.Current.Post(pl =>
                {
                    // FontList is cleared first, and the AddToShoppingCart message with 0 is sent
                    // before the font rows are read.
                    FontList.Clear();
                    MainViewModel.GetShoppingCartFontList();
                    Messenger.Default.Send<int>(0, MessageToken.AddToShoppingCart);
                    DataTable ds = new DataTable();
                    IsEditing = false;
                    IsTotalCheck = true;
                    ds = LocalDB.GetFontDataByIds(FontPlusUser.GetInstance().ShoppingFontList, "fontid");
                    Add(ds);
                    // Every new ShoppingFont starts selected, so the selected count equals the
                    // number loaded, matching IsTotalCheck set to true above.
                    SelectedCount = FontList.Count;
                    DataEmpty = FontList.Count == 0;
                    // ShowVipDescription is set true only for the three types listed. Init never
                    // sets it back to false.
                    if (FontPlusUser.GetInstance().VipType == "evip" || FontPlusUser.GetInstance().VipType == "advip_master" || FontPlusUser.GetInstance().VipType == "advip_sub")
                        ShowVipDescription = true;
                }, null);
            };
            ThreadPool.UnsafeQueueUserWorkItem(workThread, null);
        }

        private bool _showVipDescription = false;
        public bool ShowVipDescription
        {
            get
            {
                return _showVipDescription;
            }
            set
            {
                _showVipDescription = value;
                RaisePropertyChanged(() => ShowVipDescription);
            }
        }

        private void TotalCheck()
        {
            // IsTotalCheck becomes true when all fonts are selected and false when exactly one is
            // not. Any other count leaves it unchanged: 3 of 5 selected keeps the old value. With
            // an empty list, 0 equals 0, so it becomes true.
            SelectedCount = FontList.Count(f => f.IsSelected);
            if (SelectedCount == FontList.Count)
                IsTotalCheck = true;
            else if (SelectedCount == FontList.Count - 1)
                IsTotalCheck = false;
        }

        public void TotalSelect(bool isCheck)
        {
            WaitCallback workThread = a =>
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(
                 new System.Windows.Threading.DispatcherSynchronizationContext(
                     System.Windows.Application.Current.Dispatcher));
                System.Threading.SynchronizationContext.Current.Post(pl =>
                {
                    // Every font takes isCheck before TotalCheck recounts, so checking all gives a
                    // SelectedCount equal to FontList.Count.
                    foreach (ShoppingFont sf in FontList)
                    {
                        sf.IsSelected = isCheck;
                    }
                    TotalCheck();
                }, null);
            };
            ThreadPool.UnsafeQueueUserWorkItem(workThread, null);
        }

        public void EditFontList()
        {
                // Every selection is cleared, and TotalCheck then sets SelectedCount to 0. For an
                // empty list, TotalCheck turns IsTotalCheck back to true.
                foreach (ShoppingFont sf in FontList)
                {
                    sf.IsSelected = false;
                }
                IsTotalCheck = false;
                TotalCheck();          
        }      
    }
}
