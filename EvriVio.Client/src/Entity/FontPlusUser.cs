/*
 * Process-wide store for the signed-in user, the addresses the server supplies and runtime caches.
 * It is created eagerly as a single instance and reached through GetInstance. Login fills the user
 * fields through GetUser, the startup call fills the addresses through GetCommonData, and
 * UserRefresh and UserLogout later rewrite the same fields by reusing GetUser. An empty Token
 * means nobody is signed in, and GetUserExtendInfo, UserRefresh and MemberJust check it first.
 * Each list either starts non-null or is created on first read, so reading needs no null check
 * unless a caller assigns null to a non-lazy list.
 */
using EvriVio.Client.Service;
using EvriVio.Client.Themes;
using EvriVio.Client.ViewModel.Shopping;
using EvriVio.FontLogic.Info;
using EvriVio.FontLogic.Service;
using EvriVio.FontLogic.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;

namespace EvriVio.Client.Entity
{
    /// <summary>
    /// 当前用户：登录信息、服务器下发的公用数据及运行中的缓存（单例）。
    /// GetUser 由登录返回填充用户信息，GetCommonData 由初始化返回填充各地址；集合从一开始就不为null
    /// </summary>
    public class FontPlusUser
    {
        private static readonly FontPlusUser _instance = new FontPlusUser();

        public static FontPlusUser GetInstance()
        {
            return _instance;
        }

        private FontPlusUser()
        {
            // If SourceType is missing or not numeric, TryParse fails and VersionHandle stays 0.
            // WindowsDocking is true only when the configured value is exactly "1".
            int versionHandle = 0;
            Int32.TryParse(AppConfig.GetValue("SourceType"), out versionHandle);
            VersionHandle = versionHandle;
            WindowsDocking = Config.GetInstance().WindowsDocking == "1";
        }

        #region 用户信息
        public string Token { get; private set; } = "";
        public string UserId { get; private set; } = "";
        public string UserName { get; private set; } = "";
        public string UserHeadImg { get; private set; } = "";
        public string Telephone { get; set; } = "";
        /// <summary>
        /// common / evip / advip_master / advip_sub / member
        /// </summary>
        public string VipType { get; private set; } = "";
        public string VipLevel { get; private set; } = "";
        public string VipCompany { get; private set; } = "";
        public string SpecialInfo { get; private set; } = "";
        /// <summary>
        /// 会员到期日 yyyy-MM-dd
        /// </summary>
        public string MemberUserExpire { get; private set; } = "";
        public int VipCompanyCouponNum { get; private set; } = 0;
        /// <summary>
        /// 会员活动类型（登录信息的 trial_type）
        /// </summary>
        public int MemberActivityType { get; private set; } = 9;
        public int HasAgreedMemberAgreement { get; set; } = 0;
        /// <summary>
        /// 版本类型，取自配置 SourceType：1 购物版，2 会员版
        /// </summary>
        public int VersionHandle { get; private set; }
        public int ShoppingOrderNumber { get; set; } = 0;
        public bool ShowFirstGuide { get; private set; } = false;
        /// <summary>
        /// 程序启动时间
        /// </summary>
        public DateTime StartTime { get; } = DateTime.Now;

        /// <summary>
        /// _baseTime and _baseWatch together make up BaseDate, and only RefreshBaseTime resets
        /// them. For example, calibrated at 10:00 and read 90 minutes later, BaseDate gives 11:30
        /// even if the system clock was moved in between.
        /// </summary>
        private DateTime _baseTime = DateTime.Now;
        private readonly System.Diagnostics.Stopwatch _baseWatch = System.Diagnostics.Stopwatch.StartNew();
        /// <summary>
        /// 当前时间：上次校准时的系统时间加上此后经过的时间，期间改动系统时钟不影响它
        /// </summary>
        public DateTime BaseDate { get { return _baseTime.Add(_baseWatch.Elapsed); } }

        public DataUpdateService.ActivateSecret UserActivateSecret { get; private set; } = new DataUpdateService.ActivateSecret();
        public VipInformation VipInfo { get; } = new VipInformation();
        #endregion

        #region 地址
        public string AggregationShareBaseUrl { get; private set; } = "";
        public string EvvotecUserBuyUrl { get; private set; } = "";
        public string FontAuthorizationUrl { get; private set; } = "";
        public string HeartbeatFontUrl { get; private set; } = "";
        public string FreeFontDescUrl { get; private set; } = "";
        public string ForgetPasswordUrl { get; private set; } = "";
        public string HelpUrl { get; private set; } = "";
        public string LoginUrlOfQQ { get; private set; } = "";
        public string MemberAgreeUrl { get; private set; } = "";
        public string MemberGroupUrl { get; private set; } = "";
        public string MemberRightsDescribeUrl { get; private set; } = "";
        public string PrivacyAgreeUrl { get; private set; } = "";
        public string QQGroupUrl { get; private set; } = "";
        public string QuestionnaireUrl { get; private set; } = "";
        public string RegisterAgreeUrl { get; private set; } = "";
        public string SelfInfoUrl { get; private set; } = "";
        public string ShoppingOrderUrl { get; private set; } = "";
        public string UpdatePasswordUrl { get; private set; } = "";
        public string VipCompanyManagementUrl { get; private set; } = "";
        public string VipUrl { get; private set; } = "";
        public string UserActivateUrl { get; private set; } = "";
        public string UserSettingsUrl { get; private set; } = "";
        public string WebStaticResourcesUrl { get; private set; } = "";
        public string ZjwAuthManageUrl { get; private set; } = "";
        public string ZjwAuthUrl { get; private set; } = "";
        public string ZjwCommonUrl { get; private set; } = "";
        public string FeaturedFirstDownloadUrl { get; set; } = "";
        #endregion

        #region 缓存
        // 元素类型带有WPF字段的集合在首次使用时才创建
        private List<LanvaVex> _localFontList;
        /// <summary>
        /// Getters like this one create the list on first read. Assigning null just makes the next
        /// read create a fresh empty list, and UserLogout relies on this by nulling the backing
        /// fields.
        /// </summary>
        public List<LanvaVex> LocalFontList { get { return _localFontList ?? (_localFontList = new List<LanvaVex>()); } set { _localFontList = value; } }
        public List<SelfFontTag> SelfFontTagList { get; set; } = new List<SelfFontTag>();
        private List<FontAggregation> _myConcernList;
        public List<FontAggregation> MyConcernList { get { return _myConcernList ?? (_myConcernList = new List<FontAggregation>()); } set { _myConcernList = value; } }
        private List<FontAggregation> _myReleaseList;
        public List<FontAggregation> MyReleaseList { get { return _myReleaseList ?? (_myReleaseList = new List<FontAggregation>()); } set { _myReleaseList = value; } }
        private List<FontAggregation> _recommendAggregationList;
        public List<FontAggregation> RecommendAggregationList { get { return _recommendAggregationList ?? (_recommendAggregationList = new List<FontAggregation>()); } set { _recommendAggregationList = value; } }
        public List<AggregationService.AggregationMark> AggreMark { get; set; } = new List<AggregationService.AggregationMark>();
        public List<MainService.MemberActivityTips> MemberActivityTipsList { get; private set; } = new List<MainService.MemberActivityTips>();
        public List<string> TempFontFileNameList { get; } = new List<string>();
        /// <summary>
        /// KeywordRecommand returns this very instance, so reassigning SearchRecommend also changes
        /// what KeywordRecommand gives.
        /// </summary>
        public List<string> SearchRecommend { get; set; } = new List<string>();
        /// <summary>
        /// 搜索框的推荐关键字，即 SearchRecommend
        /// </summary>
        public List<string> KeywordRecommand { get { return SearchRecommend; } }
        /// <summary>
        /// These get-only lists keep one instance for the life of the process. UserLogout clears
        /// WebActivateFontList and ShoppingFontList in place, so any code holding those references
        /// sees them emptied.
        /// </summary>
        public List<int> WebActivateFontList { get; } = new List<int>();
        public List<int> RecommendFontIdList { get; } = new List<int>();
        public List<int> ShoppingFontList { get; } = new List<int>();
        public List<int> PraiseFontidList { get; set; } = new List<int>();
        public List<int> VipPaidFontIds { get; set; } = new List<int>();
        public List<int> VipUnPaidFontIds { get; set; } = new List<int>();
        private List<ShoppingCartViewModel.ShoppingFont> _selectedShoppingFontList;
        /// <summary>
        /// There is no setter; UserLogout drops this list by nulling the backing field. References
        /// taken before logout keep the old items, while the next read gets a new empty list.
        /// </summary>
        public List<ShoppingCartViewModel.ShoppingFont> SelectedShoppingFontList { get { return _selectedShoppingFontList ?? (_selectedShoppingFontList = new List<ShoppingCartViewModel.ShoppingFont>()); } }
        private List<AuthorzationCategory> _authorzationList;
        public List<AuthorzationCategory> AuthorzationList { get { return _authorzationList ?? (_authorzationList = new List<AuthorzationCategory>()); } set { _authorzationList = value; } }
        /// <summary>
        /// 待下载的图片地址
        /// </summary>
        public ConcurrentQueue<string> ImagePath { get; } = new ConcurrentQueue<string>();
        #endregion

        #region 状态
        public ScreeningCondition Condition { get; set; }
        public ThemeType CurrentTheme { get; set; } = ThemeType.Default;
        /// <summary>
        /// 正在替换的字体，-1 为空闲
        /// </summary>
        public int CurrentFont { get; set; } = -1;
        public int FontOCRStatus { get; set; } = 0;
        public int FeaturedFirstExpire { get; set; } = 0;
        public double BaseFontSizeValue { get; set; } = 30;

        private double _selfDPI = 0;
        /// <summary>
        /// 屏幕DPI，取不到时为96
        /// </summary>
        public double SelfDPI
        {
            get
            {
                // Graphics.FromHwnd(IntPtr.Zero) gives a screen device context, and its DpiX is
                // cached; if the call throws, 96 is cached instead. A value of 0 or below is never
                // kept, so the lookup runs again on the next read.
                if (_selfDPI <= 0)
                {
                    try
                    {
                        using (var g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
                            _selfDPI = g.DpiX;
                    }
                    catch
                    {
                        _selfDPI = 96;
                    }
                }
                return _selfDPI;
            }
        }

        public bool WindowsDocking { get; set; }
        public bool HasPopOpenning { get; set; } = false;
        public bool IsShowWindowMask { get; set; } = false;
        public bool HasWebInteraction { get; set; } = false;
        public string WebInteractionOfUid { get; set; } = "";
        public string SelfWebActivateFontSQL { get; set; } = "";
        public string UserRecentlyFontList { get; set; } = "";
        public string FontTagVersion { get; set; } = "";
        public string MyConcernVersion { get; set; } = "";
        public string FeaturedFirstVersion { get; set; } = "";
        #endregion

        #region 方法
        /// <summary>
        /// 登录成功后保存用户信息
        /// </summary>
        public void GetUser(LoginService.UserInfo user)
        {
            // The ?? fallbacks turn any null field of the login reply into an empty string. So
            // passing a new UserInfo, as UserLogout does, rewrites Token and the other fields here
            // from that object, apart from the two addresses guarded below.
            Token = user.token ?? "";
            UserId = user.uid ?? "";
            // The nick name wins when it is present, otherwise the account name is used; for
            // example, nick_name "" with uname "abc" gives "abc".
            UserName = string.IsNullOrEmpty(user.nick_name) ? (user.uname ?? "") : user.nick_name;
            UserHeadImg = user.head ?? "";
            Telephone = user.telephone ?? "";
            VipType = user.vip_type ?? "";
            VipLevel = user.secondary_vip_type ?? "";
            VipCompany = user.vip_company ?? "";
            MemberUserExpire = user.user_expire ?? "";
            MemberActivityType = user.trial_type;
            HasAgreedMemberAgreement = user.is_agreement;
            ShowFirstGuide = user.is_first == "1";
            SelfInfoUrl = user.myinfo_url ?? "";
            UpdatePasswordUrl = user.update_pwd_url ?? "";
            // Same preference: zjw_my_order when it is non-empty, otherwise my_order.
            ShoppingOrderUrl = string.IsNullOrEmpty(user.zjw_my_order) ? (user.my_order ?? "") : user.zjw_my_order;
            VipUrl = user.vip_url ?? "";
            VipCompanyManagementUrl = user.vip_manage_url ?? "";
            ZjwCommonUrl = user.zjw_login_url ?? "";
            ZjwAuthUrl = user.zjw_auth ?? "";
            ZjwAuthManageUrl = user.zjw_auth_manage ?? "";
            EvvotecUserBuyUrl = user.zjw_user_buy ?? "";
            // shop_url and heartbeat_url overwrite only when they are non-empty. The values that
            // GetCommonData stored therefore survive a login reply that leaves them out, and they
            // also survive logout.
            if (!string.IsNullOrEmpty(user.shop_url))
                FontAuthorizationUrl = user.shop_url;
            if (!string.IsNullOrEmpty(user.heartbeat_url))
                HeartbeatFontUrl = user.heartbeat_url;
        }

        /// <summary>
        /// 保存初始化接口返回的公用数据
        /// </summary>
        public void GetCommonData(DataUpdateService.InitialazationInfo info)
        {
            // Call order matters. Here HeartbeatFontUrl and FontAuthorizationUrl are overwritten
            // unconditionally, so calling GetCommonData after login replaces any values the login
            // supplied with the init values, which may be empty.
            HeartbeatFontUrl = info.heartbeat_url ?? "";
            FreeFontDescUrl = info.freefont_url ?? "";
            QuestionnaireUrl = info.questionnaire ?? "";
            WebStaticResourcesUrl = info.file_down_url ?? "";
            PrivacyAgreeUrl = info.privacyper ?? "";
            MemberAgreeUrl = info.member_server ?? "";
            MemberRightsDescribeUrl = info.member_rights ?? "";
            LoginUrlOfQQ = info.qq_login_url ?? "";
            UserActivateUrl = info.activate_url ?? "";
            // A missing secret block becomes a new ActivateSecret rather than null.
            UserActivateSecret = info.activate_secret_key ?? new DataUpdateService.ActivateSecret();
            FontAuthorizationUrl = info.shop_url ?? "";
            RegisterAgreeUrl = info.register_agree_url ?? "";
            HelpUrl = info.help_url ?? "";
            ForgetPasswordUrl = info.forget_pwd ?? "";
            AggregationShareBaseUrl = info.coll_share ?? "";
            QQGroupUrl = info.qq_group ?? "";
            MemberGroupUrl = info.member_group ?? "";
            UserSettingsUrl = info.setup_url ?? "";
            try
            {
                // Runs a server request synchronously. If it fails, the error is logged and the
                // previous tips list is kept, while the addresses above are already stored.
                MemberActivityTipsList = MainService.GetMemberActivityTips() ?? new List<MainService.MemberActivityTips>();
            }
            catch (Exception e)
            {
                LoggerHelper.WriteError(e.ToString(), "获取会员活动错误", "初始化", ErrorLevel.Info, Token);
            }
        }

        /// <summary>
        /// 刷新用户扩展信息（企业新字体券数、授权特殊信息）
        /// </summary>
        public void GetUserExtendInfo()
        {
            if (string.IsNullOrEmpty(Token))
                return;
            try
            {
                JObject json = JObject.Parse(MainService.GetVipUserExtend());
                // Each value is written only when its key is in the reply, so a missing key keeps
                // the previous count or text.
                if (json["coupon_num"] != null)
                    VipCompanyCouponNum = Convert.ToInt32(json["coupon_num"]);
                if (json["special_info"] != null)
                    SpecialInfo = json["special_info"].ToString();
            }
            catch (Exception e)
            {
                // The type check is exact, so only a plain WebException goes unlogged; any other
                // exception, including subclasses of WebException, is logged. Either way, fields
                // not yet written keep their previous values.
                if (!e.GetType().Equals(typeof(System.Net.WebException)))
                    LoggerHelper.WriteError(e.ToString(), "获取用户扩展信息错误", "用户", ErrorLevel.Info, Token);
            }
        }

        /// <summary>
        /// 会员判断：未登录为0；会员在有效期内为1，已过期或有效期读不出为-1；非会员为-2
        /// </summary>
        public int MemberJust()
        {
            if (string.IsNullOrEmpty(Token))
                return 0;
            if (VipType != "member")
                return -2;
            if (string.IsNullOrEmpty(MemberUserExpire))
                return -1;
            // The expiry is parsed with a yyyy-MM-dd short date pattern and compared by date only
            // against BaseDate. An expiry equal to BaseDate's date returns 1, and from the next
            // day on it returns -1. A parse failure also returns -1.
            DateTimeFormatInfo dtFormat = new DateTimeFormatInfo();
            dtFormat.ShortDatePattern = "yyyy-MM-dd";
            DateTime expire;
            try
            {
                expire = Convert.ToDateTime(MemberUserExpire, dtFormat);
            }
            catch
            {
                return -1;
            }
            return expire.Date >= BaseDate.Date ? 1 : -1;
        }

        /// <summary>
        /// 用当前令牌重新取用户信息
        /// </summary>
        public void UserRefresh()
        {
            if (string.IsNullOrEmpty(Token))
                return;
            try
            {
                // Logs in again with a blank name and password and the stored token. A non-zero
                // errcode leaves every field as it was.
                JsonRoot root = LoginService.UserLogin("", "", Token);
                if (root.errcode == 0)
                {
                    // The membership code is taken before and after GetUser. For example, it moves
                    // from -2 to 1 when a non-member becomes a member, and only such a change
                    // sends the notification.
                    int member = MemberJust();
                    GetUser(JsonConvert.DeserializeObject<LoginService.UserInfo>(root.Data.ToString()));
                    // 会员状态变了，各界面刷新
                    if (MemberJust() != member)
                        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<int>(1, UIInteraction.MessageToken.UserRefresh);
                }
            }
            catch (Exception e)
            {
                if (!e.GetType().Equals(typeof(System.Net.WebException)))
                    LoggerHelper.WriteError(e.ToString(), "刷新用户信息错误", "用户", ErrorLevel.Info, Token);
            }
        }

        /// <summary>
        /// 退出登录：清除用户信息和用户数据，本地登录信息记为已注销
        /// </summary>
        public void UserLogout()
        {
            // Reusing GetUser with a new UserInfo resets Token and the login-derived addresses, so
            // MemberJust, UserRefresh and GetUserExtendInfo then treat the user as signed out.
            GetUser(new LoginService.UserInfo());
            VipCompanyCouponNum = 0;
            SpecialInfo = "";
            ShoppingOrderNumber = 0;
            SelfFontTagList = new List<SelfFontTag>();
            // Nulling the lazy backing fields makes the next read create empty lists. The get-only
            // lists are cleared in place instead, because they cannot be reassigned.
            _myConcernList = null;
            _myReleaseList = null;
            PraiseFontidList = new List<int>();
            VipPaidFontIds = new List<int>();
            VipUnPaidFontIds = new List<int>();
            WebActivateFontList.Clear();
            ShoppingFontList.Clear();
            _selectedShoppingFontList = null;
            SelfWebActivateFontSQL = "";
            UserRecentlyFontList = "";
            FontTagVersion = "";
            MyConcernVersion = "";
            // The cached login is kept but saved back with an empty token and AutoLogin off. When
            // no cache exists, nothing is written.
            UserCache cache = UserCache.GetUser();
            if (cache != null)
            {
                cache.Token = "";
                cache.AutoLogin = false;
                UserCache.SaveUserInfoToCache(cache, true, true);
            }
        }

        /// <summary>
        /// 按系统时间重新校准 BaseDate
        /// </summary>
        public void RefreshBaseTime()
        {
            // Both must be reset together; resetting only one would make BaseDate count elapsed
            // time from the wrong starting point.
            _baseTime = DateTime.Now;
            _baseWatch.Restart();
        }
        #endregion

        /// <summary>
        /// 企业会员说明
        /// </summary>
        public class VipInformation
        {
            public string Describe { get; set; } = "";
        }
    }
}
