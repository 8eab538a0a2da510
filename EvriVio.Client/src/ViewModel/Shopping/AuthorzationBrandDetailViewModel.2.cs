/*
 * Shows one authorization brand for the fonts the user picked and places the order for it. The
 * constructor stores the brand, builds the Submit command and calls Init. Init queues a
 * cover-image load onto the WPF dispatcher and starts a 5-second timer that reloads the cover
 * until the image file exists locally. Cleanup stops that timer. SubmitOrder reads the selected
 * fonts and the authorization list from the shared FontPlusUser object and calls ShoppingService.
 * It parses the JSON reply, opens the returned URL in a browser and messages the shell to show the
 * waiting state.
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
using System.Net;
using System.Threading;
using System.Timers;
using System.Windows.Media.Imaging;

namespace EvriVio.Client.ViewModel.Shopping
{
    public class AuthorzationBrandDetailViewModel : ViewModelBase
    {
        private string _totalPrice = "";
        private string _favorablePrice = "";
        private bool _canSubmitOrder = false;
        /// <summary>
        /// Init runs before the interval and Elapsed handler are assigned, and Init itself starts
        /// the timer when the brand has an image URL. The cover load it queues runs later, on the
        /// UI thread, after this constructor has returned.
        /// </summary>
        public AuthorzationBrandDetailViewModel(AuthorzationBrand authorzation)
        {
            Brand = authorzation;
            Submit = new RelayCommand(SubmitOrder, false);
            Init();
            _timer.Interval = 5000;
            _timer.Elapsed += _timer_Elapsed;
        }

        /// <summary>
        /// SpecialInfo and FontCount are copied from the shared user object once, when the view
        /// model is built; later changes to that object do not reach them unless something sets
        /// them again.
        /// </summary>
        public string SpecialInfo { get; set; } = FontPlusUser.GetInstance().SpecialInfo;

        public int FontCount { get; set; } = FontPlusUser.GetInstance().SelectedShoppingFontList.Count;

        public AuthorzationBrand Brand { get; set; }

        private System.Timers.Timer _timer = new System.Timers.Timer();

        public string TotalPrice
        {
            get => _totalPrice;
            set
            {
                _totalPrice = value;
                RaisePropertyChanged(() => TotalPrice);
            }
        }
        public string FavorablePrice
        {
            get => _favorablePrice;
            set
            {
                _favorablePrice = value;
                RaisePropertyChanged(() => FavorablePrice);
            }
        }
        public bool CanSubmitOrder
        {
            get => _canSubmitOrder;
            set
            {
                _canSubmitOrder = value;
                RaisePropertyChanged(() => CanSubmitOrder);
            }
        }


        public RelayCommand Submit { get; }
        private void SubmitOrder()
        {
            string result = "";
            string fids = "";
            // Builds a comma list with a trailing comma, for example fonts 12 and 34 give
            // "12,34,", which Trim(',') below turns into "12,34"; with no selected fonts an empty
            // string is sent.
            FontPlusUser.GetInstance().SelectedShoppingFontList.ForEach(f => { fids += f.MyFont.FontId + ","; });
            try
            {
                // An empty authorization list is treated as an expired order: the user is told and
                // sent back to the cart without calling the service.
                if (FontPlusUser.GetInstance().AuthorzationList.Count == 0)
                {
                    SelfMessageBox.Show("已超时，请重新下单？", SelfMessageBox.MessageBoxType.Nomal);
                    Messenger.Default.Send(this, MessageToken.ShowShoppingCartPage);
                    return;
                }
                // Until this call returns, result is still empty, so an exception thrown inside it
                // is logged with an empty response.
                result = ShoppingService.GetAuthorzationOrder(this.Brand.BrandID, fids.Trim(','), FontPlusUser.GetInstance().Token, "");
                //{"carts_error":0,"jump_url":"\/Font\/indentphone.jhtml?cartIds=1,2,3,4&orderToken=2222111111"}
                JObject j = JObject.Parse(result);
                // A missing key makes the JObject indexer return null, so ToString throws and
                // control goes to the catch below.
                string url = j["jump_url"].ToString();
                string path = j["carts_error"].ToString();

                // carts_error "1" means some fonts are already in an order. Only a false dialog
                // result goes back to the cart; true, and null from a dialog closed without a
                // choice, both go on to the browser.
                if (path == "1")
                {
                    bool? ret = SelfMessageBox.Show("字体已在订单中，是否重复购买？", SelfMessageBox.MessageBoxType.YesAndNo, "我再想想", "继续");
                    if (ret == false)
                    {
                        Messenger.Default.Send(this, MessageToken.ShowShoppingCartPage);
                        return;
                    }
                }
                // The browser opens first; the waiting message is sent only after the URL was
                // handed off without an exception.
                UserCenterViewModel.OpenBrowser(url);
                
                Messenger.Default.Send(this, MessageToken.ShoppingOrderWaitting);

            }
            catch (Exception exp)
            {
                // The type check is exact, so only a plain WebException skips the log, and
                // subclasses are still logged; the error box is shown in every case.
                if (!exp.GetType().Equals(typeof(WebException)))
                {
                    LoggerHelper.WriteError("提交购物订单错误：" + exp.ToString(),
                    "提交购物订单错误", "字体商城",
                    ErrorLevel.General, FontPlusUser.GetInstance().Token, result);
                }
                TransparentMessageBox.Show("提交订单出错，请重试！", TransparentMessageBox.TranparentBoxType.Error);

            }

        }


        /// <summary>
        /// System.Timers fires on a pool thread. The BitmapImage is therefore built and assigned
        /// through the WPF dispatcher. Polling stops once the cover image exists locally, or when
        /// the page unloads.
        /// </summary>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // The pool-thread work item installs a dispatcher context only so that Post can
                // run the image code on the UI thread.
                WaitCallback wb = new WaitCallback(a =>
                {
                    SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                    SynchronizationContext.Current.Post(pl =>
                    {
                        try
                        {
                            BitmapImage bi = new BitmapImage();
                            // bi is passed by ref and may be replaced, so the instance that is
                            // assigned is whatever the cache left in it.
                            ImageCache.LoadLocalImageSource(Brand.BrandImageUrl, ref bi);
                            Brand.CoverImage = bi;
                            // The cover is reassigned on every tick, even before the file exists;
                            // the timer stops only after the local file is found.
                            if (FontService.IsLocalImageExist(Brand.BrandImageUrl, false))
                            {
                                _timer.Stop();
                            }
                        }
                        catch (Exception exp)
                        {
                            LoggerHelper.WriteError("授权类型详情页UI渲染问题" + exp.ToString(),
                            "授权类型错误", "字体商城",
                            ErrorLevel.General, FontPlusUser.GetInstance().Token, "");
                        }

                    }, null);
                });
                // An error while queueing is swallowed; the timer keeps running and the next tick
                // tries again.
                ThreadPool.UnsafeQueueUserWorkItem(wb, null);
            }
            catch { }

        }

        /// <summary>
        /// Loads the cover once when a URL is set, and only then starts the timer, which retries
        /// until the image exists locally or the page unloads.
        /// </summary>
        public void Init()
        {
            WaitCallback wb = new WaitCallback(a =>
            {
                SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
                SynchronizationContext.Current.Post(pl =>
                {
                    try
                    {
                        // With an empty URL nothing is loaded, and the check below also leaves the
                        // timer stopped, so the cover is never retried.
                        if (!string.IsNullOrEmpty(Brand.BrandImageUrl))
                        {
                            BitmapImage bi = new BitmapImage();
                            ImageCache.LoadLocalImageSource(Brand.BrandImageUrl, ref bi);
                            Brand.CoverImage = bi;
                        }
                    }
                    catch (Exception exp)
                    {
                        LoggerHelper.WriteError("授权类型详情页UI渲染问题" + exp.ToString(),
                        "授权类型错误", "字体商城",
                        ErrorLevel.General, FontPlusUser.GetInstance().Token, "");
                    }
                }, null);
            });
            ThreadPool.UnsafeQueueUserWorkItem(wb, null);
            // This check runs at once, while the load above is still queued, so the timer can
            // start before the first image is assigned.
            if (!string.IsNullOrEmpty(Brand.BrandImageUrl)) _timer.Start();
        }

        /// <summary>
        /// The page calls this when it unloads, so the cover reload does not go on, or keep this
        /// view model alive, after the user has left; Init starts it again when the page loads.
        /// </summary>
        public override void Cleanup()
        {
            _timer.Stop();
            base.Cleanup();
        }

    }
}
