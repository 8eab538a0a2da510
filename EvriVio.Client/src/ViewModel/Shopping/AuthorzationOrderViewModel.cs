/*
 * Builds the order view for the fonts selected in the shopping cart. It gathers the checked
 * authorization brands, picks the first one and fetches a price every time Brand changes. Commands
 * let the view ask the page to slide the brand picker in or out through OnShowPop, choose a brand
 * and submit. Submitting requests an order, may ask the user to confirm a duplicate purchase, then
 * opens the returned jump_url in a browser. It then sends a message so the waiting-for-payment
 * page is shown.
 */
using EvriVio.Client.Controls;
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.Client.UIInteraction;
using EvriVio.FontLogic.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace EvriVio.Client.ViewModel.Shopping
{
    /// <summary>
    /// 授权订单：购物车中选中的字体，在勾选的授权类型中选一种，显示价格并提交订单
    /// </summary>
    public class AuthorzationOrderViewModel : ViewModelBase
    {
        private AuthorzationBrand _brand = null;
        private string _totalPrice = "";

        public AuthorzationOrderViewModel()
        {
            // Takes only brands with IsChecked true from every authorization entry, in list order.
            // If none are checked, BrandList stays empty, Brand stays null and no price is
            // fetched.
            FontPlusUser.GetInstance().AuthorzationList.ForEach(a => a.BrandList.Where(b => b.IsChecked).ToList().ForEach(b => BrandList.Add(b)));
            ShowAuthorzation = new RelayCommand(() => OnShowPop?.Invoke(true));
            SelectBrand = new RelayCommand<AuthorzationBrand>(brand =>
            {
                Brand = brand;
                OnShowPop?.Invoke(false);
            });
            Submit = new RelayCommand(SubmitOrder);
            // Runs last so the Brand setter's GetPrice sees a filled BrandList. The SpecialInfo
            // initializer has already run, so it is included in the first price request.
            Brand = BrandList.FirstOrDefault();
        }

        #region 属性
        /// <summary>
        /// 请求页面滑入（true）或滑出（false）授权类型选择框
        /// </summary>
        public Action<bool> OnShowPop = null;
        /// <summary>
        /// 勾选的授权类型
        /// </summary>
        public ObservableCollection<AuthorzationBrand> BrandList { get; } = new ObservableCollection<AuthorzationBrand>();
        /// <summary>
        /// Captured once at construction, so later changes to the cart selection do not change this
        /// count.
        /// </summary>
        public int FontCount { get; } = FontPlusUser.GetInstance().SelectedShoppingFontList.Count;
        public string SpecialInfo { get; set; } = FontPlusUser.GetInstance().SpecialInfo;
        public RelayCommand ShowAuthorzation { get; }
        public RelayCommand<AuthorzationBrand> SelectBrand { get; }
        public RelayCommand Submit { get; }
        /// <summary>
        /// 选中的授权类型，选中后取价格
        /// </summary>
        public AuthorzationBrand Brand
        {
            get { return _brand; }
            set
            {
                _brand = value;
                RaisePropertyChanged(() => Brand);
                GetPrice();
            }
        }
        public string TotalPrice
        {
            get { return _totalPrice; }
            set
            {
                _totalPrice = value;
                RaisePropertyChanged(() => TotalPrice);
            }
        }
        #endregion

        /// <summary>
        /// Joins the FontId of every selected font with commas, for example ids 12 and 34 give
        /// "12,34". An empty selection gives "".
        /// </summary>
        string FontIds()
        {
            return string.Join(",", FontPlusUser.GetInstance().SelectedShoppingFontList.Select(f => f.MyFont.FontId));
        }

        void GetPrice()
        {
            // Cleared first so an old price never stays visible when Brand is null or the request
            // fails.
            TotalPrice = "";
            if (Brand == null) return;
            try
            {
                JObject obj = JObject.Parse(ShoppingService.GetAuthorzationPrice(Brand.BrandID, FontIds(), FontPlusUser.GetInstance().Token, SpecialInfo));
                // A reply without a "price" key leaves the price empty.
                TotalPrice = obj["price"]?.ToString() ?? "";
            }
            catch (Exception ex)
            {
                // Compares the exact type, so only WebException itself goes unlogged. Any other
                // failure is logged with the token, and the price stays "".
                if (!ex.GetType().Equals(typeof(System.Net.WebException)))
                    LoggerHelper.WriteError("获取授权价格错误：" + ex.ToString(), "获取授权价格错误", "字体商城", ErrorLevel.Normal, FontPlusUser.GetInstance().Token);
            }
        }

        /// <summary>
        /// 提交订单后打开支付页，并显示等待支付页
        /// </summary>
        void SubmitOrder()
        {
            // With no brand chosen, the picker is opened instead of submitting.
            if (Brand == null)
            {
                OnShowPop?.Invoke(true);
                return;
            }
            string json = "";
            try
            {
                json = ShoppingService.GetAuthorzationOrder(Brand.BrandID, FontIds(), FontPlusUser.GetInstance().Token, SpecialInfo);
                JObject obj = JObject.Parse(json);
                // The dialog appears only when carts_error is "1". Any result other than true
                // sends the user back to the cart page without opening payment.
                if (obj["carts_error"]?.ToString() == "1" &&
                    SelfMessageBox.Show("字体已在订单中，是否重复购买？", SelfMessageBox.MessageBoxType.YesAndNo, "我再想想", "继续") != true)
                {
                    Messenger.Default.Send(this, MessageToken.ShowShoppingCartPage);
                    return;
                }
                // A reply without jump_url throws here, and the catch below logs it and shows the
                // error box.
                UserCenterViewModel.OpenBrowser(obj["jump_url"].ToString());
                Messenger.Default.Send(this, MessageToken.ShoppingOrderWaitting);
            }
            catch (Exception ex)
            {
                // The raw reply is logged as well; it is still "" if the request itself threw.
                if (!ex.GetType().Equals(typeof(System.Net.WebException)))
                    LoggerHelper.WriteError("提交购物订单错误：" + ex.ToString(), "提交购物订单错误", "字体商城", ErrorLevel.Normal, FontPlusUser.GetInstance().Token, json);
                TransparentMessageBox.Show("提交订单出错，请重试！", TransparentMessageBox.TranparentBoxType.Error);
            }
        }
    }
}
