using System.Linq;
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.FontLogic.Info;
using EvriVio.FontLogic.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EvriVio.Tests
{
    /// <summary>
    /// The client's service classes and FontPlusUser against the service stand-in that ProxyTests starts.
    /// They share the FontPlusUser singleton and the user cache; xunit.runner.json runs the test classes one after another.
    /// </summary>
    public class ClientServiceTests
    {
        /// <summary>
        /// Static because xunit makes a new class instance for each test, so the count carries
        /// across tests and each registration in one run gets a new phone.
        /// </summary>
        private static int _phone;

        public ClientServiceTests()
        {
            // Starts the stand-in and sets BaseUrl before Proxy first reads it.
            Assert.NotNull(ProxyTests.Service);
        }

        /// <summary>Registers a new phone through LoginService and logs it in as FontPlusUser.</summary>
        private static void LogIn()
        {
            // With D8 padding the first call gives "13800000001", the next "13800000002", so every
            // phone is 11 digits.
            string phone = "138" + System.Threading.Interlocked.Increment(ref _phone).ToString("D8");
            LoginService.SendPhoneVerificationCode(phone);
            // Codes[phone] exists only because SendPhoneVerificationCode ran just before; without
            // it the lookup throws KeyNotFoundException.
            Assert.Equal(0, LoginService.UserRegistration(phone, ProxyTests.Service.Codes[phone], "pw-1").errcode);
            JsonRoot root = LoginService.UserLogin(phone, "pw-1");
            Assert.Equal(0, root.errcode);
            // Handing the login data to GetUser is what fills FontPlusUser's Token, which every
            // later call in these tests reads.
            FontPlusUser.GetInstance().GetUser(JsonConvert.DeserializeObject<LoginService.UserInfo>(root.Data.ToString()));
            Assert.Equal(phone, FontPlusUser.GetInstance().Telephone);
        }

        [Fact]
        public void GetUserStartsTheSessionAndUserLogoutEndsIt()
        {
            LogIn();
            Assert.False(string.IsNullOrEmpty(FontPlusUser.GetInstance().Token));
            // The tests expect -2 for a signed-in account that is not a member, 0 once signed out,
            // and -1 or 1 for an expired or valid member.
            Assert.Equal(-2, FontPlusUser.GetInstance().MemberJust());
            FontTagService.FontTagCreate(FontPlusUser.GetInstance().Token, "logout");
            FontTagService.GetUserFontTagListData();
            Assert.NotEmpty(FontPlusUser.GetInstance().SelfFontTagList);
            // Saving a cache with AutoLogin true and the live token lets the check below show that
            // UserLogout clears both and sets IsLoggedOut.
            UserCache.SaveUserInfoToCache(new UserCache { Token = FontPlusUser.GetInstance().Token, AutoLogin = true }, true);

            FontPlusUser.GetInstance().UserLogout();
            Assert.Equal("", FontPlusUser.GetInstance().Token);
            Assert.Equal(0, FontPlusUser.GetInstance().MemberJust());
            Assert.Empty(FontPlusUser.GetInstance().SelfFontTagList);
            UserCache cache = UserCache.GetUser();
            Assert.True(cache.IsLoggedOut && !cache.AutoLogin && cache.Token == "");
        }

        [Fact]
        public void InitialisationDataFillsTheCommonUrlsAndSearchRecommendation()
        {
            FontPlusUser.GetInstance().GetCommonData(DataUpdateService.GetInitializationInfo());
            Assert.StartsWith("http://127.0.0.1", FontPlusUser.GetInstance().HelpUrl);
            Assert.False(string.IsNullOrEmpty(FontPlusUser.GetInstance().UserActivateSecret.key));
            Assert.NotNull(DataUpdateService.GetInitializationData("", "", "").data_version);
            MainService.GetSearchRecommendData();
            Assert.NotEmpty(FontPlusUser.GetInstance().KeywordRecommand);
            // The member page lists its fonts under the vip tab.
            Assert.Contains(JsonConvert.DeserializeObject<ScreeningCondition>(DataUpdateService.GetScreeningConditions()).TabList, t => t.tagid == "vip");
        }

        [Fact]
        public void AMemberWhoseExpiryDateIsEmptyOrUnreadableIsExpired()
        {
            FontPlusUser user = FontPlusUser.GetInstance();
            // The boundary is the last two cases: a date one day before BaseDate is expired (-1),
            // while BaseDate itself still counts as a member (1).
            var cases = new[] { ("", -1), ("soon", -1), (user.BaseDate.AddDays(-1).ToString("yyyy-MM-dd"), -1), (user.BaseDate.ToString("yyyy-MM-dd"), 1) };
            try
            {
                foreach (var (expire, expected) in cases)
                {
                    user.GetUser(new LoginService.UserInfo { token = "t", vip_type = "member", user_expire = expire });
                    Assert.Equal(expected, user.MemberJust());
                }
            }
            finally
            {
                // Resets the shared user with an empty UserInfo so later tests do not start with
                // the member token "t".
                user.GetUser(new LoginService.UserInfo());
            }
        }

        [Fact]
        public void TagsPraiseAndMarks()
        {
            LogIn();
            string token = FontPlusUser.GetInstance().Token;
            string id = JObject.Parse(FontTagService.FontTagCreate(token, "mine").Data.ToString())["id"].ToString();
            string other = JObject.Parse(FontTagService.FontTagCreate(token, "other").Data.ToString())["id"].ToString();
            // Putting 19 in "other" first lets the next call, which sends only "mine", prove that
            // 19 is taken out of "other".
            FontTagService.AddFontToSelfFontTag(token, 19, other);
            // The font's tags become exactly the set sent: in "mine", out of "other"; "" takes font 20 out of all.
            FontTagService.AddFontToSelfFontTag(token, 19, id);
            FontTagService.AddFontToSelfFontTag(token, 20, id + "," + other);
            FontTagService.AddFontToSelfFontTag(token, 20, "");
            FontTagService.GetUserFontTagListData();
            // Font 20 went into both tags and was then cleared by "", so "mine" holds only 19 and
            // "other" holds nothing.
            Assert.Equal(new[] { 19 }, FontPlusUser.GetInstance().SelfFontTagList.Single(t => t.FontTagId == id).FontIdList);
            Assert.Empty(FontPlusUser.GetInstance().SelfFontTagList.Single(t => t.FontTagId == other).FontIdList);

            FontService.SetFontPraise("20", "");
            FontService.GetMyPraiseFonts();
            // The praise is checked through the list that GetMyPraiseFonts reloads, not through a
            // return value.
            Assert.Contains(20, FontPlusUser.GetInstance().PraiseFontidList);

            AggregationService.GetAggregationMark();
            Assert.NotEmpty(FontPlusUser.GetInstance().AggreMark);
        }

        [Fact]
        public void WebHandOffActivationAndRecognitionGoThroughTheService()
        {
            LogIn();
            // GetCommonData must run first because the link below is encrypted with the key and iv
            // it stores in UserActivateSecret.
            FontPlusUser.GetInstance().GetCommonData(DataUpdateService.GetInitializationInfo());
            var secret = FontPlusUser.GetInstance().UserActivateSecret;
            // The link is the scheme, then the URL-escaped AES ciphertext of the JSON, then a
            // slash; WebInfoAnalysis has to decrypt it back to fid "19".
            string link = "evrivio://" + System.Uri.EscapeDataString(Encrypt.AESEncrypt("{\"open_type\":1,\"fid\":\"19\"}", secret.key, secret.iv)) + "/";
            Assert.Equal("19", WebInteractionService.WebInfoAnalysis(link).fid);
            WebInteractionService.ActivateFonts("19", "");
            // Single() fails on zero or several fonts, so this needs a user that has activated
            // nothing else, which LogIn's new phone gives.
            Assert.Equal("19", WebInteractionService.GetSelfWebFontFromService().Single().fid);

            OCRService.OCRSendResult sent = OCRService.SendOCRImageToService("ocr/a.png");
            // The ticket returned when the image is sent is the key by which the result is
            // fetched.
            Assert.Equal(0, OCRService.GetOCRResultFromService(sent.ticket).errcode);
        }
    }
}
