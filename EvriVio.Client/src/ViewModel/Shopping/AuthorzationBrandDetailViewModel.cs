/*
 * Shows the detail page of one authorization brand and submits the order for the fonts chosen in
 * the cart. It loads the brand's cover from the local image cache and reloads it every five
 * seconds until the file is on disk. The selected fonts, the authorization list, the token and the
 * special info all come from the FontPlusUser singleton. Submitting asks the shopping service for
 * an order, opens the returned address in the browser and sends the order-waiting message. An
 * empty authorization list, or a declined prompt after a carts_error of "1", sends the user back
 * to the cart page instead.
 */
using System;
using GalaSoft.MvvmLight;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.Messaging;
using EvriVio.Client.UIInteraction;
using EvriVio.Client.Controls;
using EvriVio.Client.Entity;
using GalaSoft.MvvmLight.Command;
using EvriVio.Client.Service;
using Newtonsoft.Json.Linq;
using EvriVio.FontLogic.Utils;
using EvriVio.FontLogic;
using System.Threading;
using System.Timers;

namespace EvriVio.Client.ViewModel.Shopping
{
    public class AuthorzationBrandDetailViewModel:ViewModelBase
    {
        public AuthorzationBrandDetailViewModel(AuthorzationBrand authorzation)
        {
            // The brand is stored before Init, because the queued image work reads
            // Brand.BrandImageUrl.
            Brand = authorzation;
           
            Submit = new RelayCommand(SubmitOrder);
            Init();
            _timer.Interval = 5000;
            _timer.Elapsed += _timer_Elapsed;
        }
                          
        public AuthorzationBrand Brand { get; set; }
        
        private string _totalPrice = "";
        public string TotalPrice
        {
            get
            {
                return _totalPrice;
            }
            set
            {
                _totalPrice = value;
                RaisePropertyChanged(() => TotalPrice);
            }
        }


        private string _favorablePrice = "";
        public string FavorablePrice
        {
            get
            {
                return _favorablePrice;
            }
            set
            {
                _favorablePrice = value;
                RaisePropertyChanged(() => FavorablePrice);
            }
        }

        private bool _canSubmitOrder = false;
        public bool CanSubmitOrder
        {
            get
            {
                return _canSubmitOrder;
            }
            set
            {
                _canSubmitOrder = value;
                RaisePropertyChanged(() => CanSubmitOrder);
            }
        }

        public RelayCommand Submit { get; }

        /// <summary>
        /// Both initializers read the singleton once, when the view model is built, so later
        /// changes to the special info or to the selected font list are not seen here. SubmitOrder
        /// sends this SpecialInfo value, not the singleton's current one.
        /// </summary>
        public string SpecialInfo { get; set; }= FontPlusUser.GetInstance().SpecialInfo;

        public int FontCount { get; set; } = FontPlusUser.GetInstance().SelectedShoppingFontList.Count;

        private void SubmitOrder()
        {
            string json = "";
            string fids = "";
            // Each selected font id is followed by a comma, and the trailing comma is trimmed at
            // the call, so ids 12 and 34 become "12,34". With no selected fonts the id list is an
            // empty string.
            FontPlusUser.GetInstance().SelectedShoppingFontList.ForEach(f => { fids += f.MyFont.FontId.ToString() + ","; });
            try
            {
                // With no authorization list loaded, a message box is shown and the cart page is
                // requested, and no order request is made.
                if (FontPlusUser.GetInstance().AuthorzationList.Count == 0)
                {
                    SelfMessageBox.Show("已超时，请重新下单？", SelfMessageBox.MessageBoxType.Nomal);
                    Messenger.Default.Send(this, MessageToken.ShowShoppingCartPage);
                    return;
                }
                json = ShoppingService.GetAuthorzationOrder(Brand.BrandID, fids.Trim(','),FontPlusUser.GetInstance().Token, SpecialInfo);
                // A body that is not valid JSON throws here and ends in the catch. A missing
                // jump_url or carts_error key also ends there, because the indexer gives null and
                // ToString on null throws.
                JObject obj = JObject.Parse(json);
                string jump_url = obj["jump_url"].ToString();
                string carts = obj["carts_error"].ToString();
                // For carts_error "1" a Yes/No box is shown. A false result returns to the cart
                // without opening the browser; a true result continues as for any other value.
                if (carts == "1")
                {              
                    if ((!SelfMessageBox.Show("字体已在订单中，是否重复购买？", SelfMessageBox.MessageBoxType.YesAndNo, "我再想想", "继续"))==true)
                    {
                        Messenger.Default.Send(this, MessageToken.ShowShoppingCartPage);
                        return;
                    }
                }
                UserCenterViewModel.OpenBrowser(jump_url);
                Messenger.Default.Send(this, MessageToken.ShoppingOrderWaitting);
            }
            catch (Exception ex)
            {
                // The type test is exact, so only a plain WebException skips the log and a
                // subclass would be logged. The logged json is still empty if the failure came
                // before the service answered. The error box is shown in every case.
                if (!ex.GetType().Equals(typeof(System.Net.WebException)))
                {
                    LoggerHelper.WriteError("提交购物订单错误：" + ex.ToString(), "提交购物订单错误", "字体商城",
                        ErrorLevel.Normal, FontPlusUser.GetInstance().Token,json);
                }
                TransparentMessageBox.Show("提交订单出错，请重试！", TransparentMessageBox.TranparentBoxType.Error);
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread. Its
        /// five-second interval is set in the constructor.
        /// </summary>
        private System.Timers.Timer _timer = new System.Timers.Timer();

        /// <summary>
        /// Runs on a thread-pool thread. The image work is posted to the UI dispatcher because the
        /// BitmapImage and the bound CoverImage belong to the UI thread. The timer stops once the
        /// image file exists locally, or when the page unloads; until then the cover is reloaded
        /// on every tick.
        /// </summary>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Setting a DispatcherSynchronizationContext on the pool thread and posting to it
                // queues the lambda on the UI dispatcher. The tick therefore returns at once and
                // the image work runs later.
                WaitCallback workThread = a =>
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(
                     new System.Windows.Threading.DispatcherSynchronizationContext(
                         System.Windows.Application.Current.Dispatcher));
                    System.Threading.SynchronizationContext.Current.Post(pl =>
                    {
                        // Errors are swallowed, so a failed load leaves the timer running and the
                        // next tick tries again.
                        try
                        {
                        BitmapImage tempImg = new System.Windows.Media.Imaging.BitmapImage();
                    
                        // The cover is replaced on every tick even when the file is already
                        // present. The existence check only decides whether this tick is the last.
                        ImageCache.LoadLocalImageSource(Brand.BrandImageUrl, ref tempImg);
                        Brand.CoverImage = tempImg;
                        if(FontService.IsLocalImageExist(Brand.BrandImageUrl, false))
                        {
                            _timer.Stop();
                        }
                        }
                        catch { }


                    }, null);
                };
                ThreadPool.UnsafeQueueUserWorkItem(workThread, null);
            }
            catch { }
        }

        /// <summary>
        /// Loads whatever image is cached now, skipping an empty URL, then starts the retry timer
        /// when there is a URL to retry.
        /// </summary>
        public void Init()
        {
            // As in the tick handler, the work is posted to the UI dispatcher. Init returns, and
            // the timer below may start, before the cover is set.
            WaitCallback workThread = a =>
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(
                 new System.Windows.Threading.DispatcherSynchronizationContext(
                     System.Windows.Application.Current.Dispatcher));
                System.Threading.SynchronizationContext.Current.Post(pl =>
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(Brand.BrandImageUrl))
                        {
                            BitmapImage tempImg = new System.Windows.Media.Imaging.BitmapImage();
                            ImageCache.LoadLocalImageSource(Brand.BrandImageUrl, ref tempImg);
                            Brand.CoverImage = tempImg;

                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerHelper.WriteError("授权类型详情页UI渲染问题" + ex.ToString(), "授权类型错误", "字体商城",
                    ErrorLevel.Normal, FontPlusUser.GetInstance().Token);
                    }

                }, null);
            };
            ThreadPool.UnsafeQueueUserWorkItem(workThread, null);
            // A brand with no image URL never starts the timer, so it never polls.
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
