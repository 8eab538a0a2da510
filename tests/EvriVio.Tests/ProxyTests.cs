/*
 * Drives Proxy's web-service calls end to end against a local Server on a free loopback port. The
 * static Service field starts the server once per test run. It also writes a minimal client exe
 * and config so AppConfig can store the DES-encrypted BaseUrl, and overwrites Proxy's cached
 * BaseUrl by reflection. Other test classes read ProxyTests.Service first, so this setup runs
 * before they reach the service. LogIn gives a test a freshly registered account, so tests sharing
 * the server don't see each other's tags or carts.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using EvriVio.FontLogic.Info;
using EvriVio.FontLogic.Service;
using EvriVio.FontLogic.Utils;
using EvriVio.Stubs.FontService;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EvriVio.Tests
{
    /// <summary>
    /// The web-service jobs through Proxy, against the service stand-in on a free 127.0.0.1 port,
    /// with BaseUrl set through AppConfig and Encrypt as the client's config holds it.
    /// </summary>
    public class ProxyTests
    {
        /// <summary>
        /// Reading this field from any test class runs StartService through the static initializer,
        /// and only once.
        /// </summary>
        internal static readonly Server Service = StartService();
        /// <summary>
        /// This counter numbers LogIn's phones; it is incremented with Interlocked because xUnit
        /// can run test classes in parallel.
        /// </summary>
        private static int _phone;

        private static Server StartService()
        {
            // Binding port 0 lets the OS pick a free port, which is read and then released so the
            // Server can take it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server server = new Server(port);
            server.Start();
            // AppConfig opens the client's EvriVio.Client.exe.config, which needs the exe beside it.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EvriVio.Client.exe");
            // These files are written only when absent, so an existing client exe and config are
            // left as they are.
            if (!File.Exists(exe))
                File.WriteAllText(exe, "");
            string config = exe + ".config";
            if (!File.Exists(config))
                File.WriteAllText(config, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings><add key=\"Version\" value=\"0.9.9.10_beta\" /><add key=\"SourceType\" value=\"0.0.0\" /></appSettings></configuration>");
            // BaseUrl is stored DES-encrypted, the form in which the client's config holds it.
            AppConfig.SetValue("BaseUrl", Encrypt.EncryptDES(server.BaseUrl));
            // Proxy reads BaseUrl once; a test that reached Proxy earlier (an error report) read the client's own config.
            typeof(Proxy).GetField("BaseUrl", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, server.BaseUrl);
            return server;
        }

        /// <summary>Registers a new phone with the code the stand-in sent and logs in; returns the token.</summary>
        private static string LogIn()
        {
            // Phones run 13900000001, 13900000002 and so on: 139 plus the counter padded to eight
            // digits gives eleven digits.
            string phone = "139" + System.Threading.Interlocked.Increment(ref _phone).ToString("D8");
            Assert.Equal(0, Proxy.SendPhoneVerificationCode(phone).errcode);
            // Codes holds the code the server sent to each phone, so registration uses the real
            // one.
            Assert.Equal(0, Proxy.UserRegistration(phone, Service.Codes[phone], "secret-1").errcode);
            JsonRoot login = Proxy.UserLogin(phone, "secret-1", "");
            Assert.Equal(0, login.errcode);
            return JObject.Parse(login.Data.ToString())["token"].ToString();
        }

        [Fact]
        public void RegisterThenLogInAndAWrongPasswordIsRefused()
        {
            string phone = "13700000001";
            Proxy.SendPhoneVerificationCode(phone);
            // A code that differs from the one sent is refused before the correct registration
            // goes through.
            Assert.NotEqual(0, Proxy.UserRegistration(phone, "000000x", "pw").errcode);
            JsonRoot registered = Proxy.UserRegistration(phone, Service.Codes[phone], "pw");
            Assert.Equal(phone, JObject.Parse(registered.Data.ToString())["telephone"].ToString());

            JsonRoot refused = Proxy.UserLogin(phone, "wrong", "");
            Assert.NotEqual(0, refused.errcode);
            Assert.False(string.IsNullOrEmpty(refused.message));
            JObject user = JObject.Parse(Proxy.UserLogin(phone, "pw", "").Data.ToString());
            Assert.False(string.IsNullOrEmpty(user["token"].ToString()));
            // A login with empty phone and password but a valid token returns the same user.
            Assert.Equal(phone, JObject.Parse(Proxy.UserLogin("", "", user["token"].ToString()).Data.ToString())["telephone"].ToString());
        }

        [Fact]
        public void KeywordSearchAnswersTheMatchingFontIds()
        {
            JObject result = JObject.Parse(Proxy.FontSearchingByKeyword(LogIn(), "Brook", "1"));
            // The second call passes the returned encrypt value back with page 1 and must answer
            // the same ids.
            Assert.Equal("19,20,21", result["fids"].ToString());
            Assert.Equal("19,20,21", JObject.Parse(Proxy.FontSearchingByKeyword(result["encrypt"].ToString(), 1))["fids"].ToString());
        }

        [Fact]
        public void TagIsCreatedFilledListedAndDeleted()
        {
            string token = LogIn();
            string id = JObject.Parse(Proxy.FontTagCreate(token, "海报").Data.ToString())["id"].ToString();
            Proxy.AddFontToSelfFontTag(token, 5, id);
            // The tag holds only font 5, so Single also confirms that nothing else was added.
            JToken fonts = JObject.Parse(Proxy.GetFontTagDetail(token, id, "1"))["tag_info"][0]["fonts"];
            Assert.Equal(5, (int)fonts.Single()["fontid"]);
            Assert.Contains(id, Proxy.GetMyFontTag(token, ""));

            Proxy.DelFontTag(token, id);
            Assert.DoesNotContain(id, Proxy.GetMyFontTag(token, ""));
        }

        [Fact]
        public void ReleasedCollectionIsListed()
        {
            string token = LogIn();
            string id = JObject.Parse(Proxy.FontTagCreate(token, "合集").Data.ToString())["id"].ToString();
            Proxy.AddFontToSelfFontTag(token, 7, id);
            Assert.Equal(0, Proxy.FontAggregationRelease(token, "海报字体合集 " + id, id, "0", "", "说明", "", "1", "设计", "").errcode);
            // The released collection's title, made unique by the tag id, must appear in the first
            // page of recommendations.
            Assert.Contains("海报字体合集 " + id, JObject.Parse(Proxy.GetAggregationRecommendation(1))["collection"].ToString());
        }

        [Fact]
        public void CartAddListDeleteAndTheOrderStaysUnpaid()
        {
            string token = LogIn();
            Proxy.AddToShoppingCart(token, "1,2");
            // The cart answers its ids as a comma-separated list in the order they were added.
            Assert.Equal("1,2", JObject.Parse(Proxy.GetShoppingCartData(token).ToString())["fids"].ToString());
            Proxy.DeleteFromShoppingCart(token, "1");
            Assert.Equal("2", JObject.Parse(Proxy.GetShoppingCartData(token).ToString())["fids"].ToString());

            Proxy.GetAuthorzationOrder(11, "2", token, "");
            // Ordering font 2 creates one order, which the count for this account then shows.
            Assert.Equal(1, (int)JObject.Parse(Proxy.GetAuthorzationOrderNumber(token).ToString())["num"]);
        }

        [Fact]
        public void FontLibraryDownloadMatchesItsMd5()
        {
            JObject data = JObject.Parse(Proxy.GetInitializationData("", "", ""));
            Assert.Equal("2", data["data_expire"].ToString());
            string zip = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
            // On success HttpDownload returns the path it wrote to.
            Assert.Equal(zip, HttpUtils.HttpDownload(data["data_url"].ToString(), zip, ""));
            Assert.Equal(data["data_md5"].ToString(), ValnoNix.GetMD5HashFromFile(zip));
            // For a file the server doesn't have, HttpDownload returns an empty string rather than
            // throwing.
            Assert.Equal("", HttpUtils.HttpDownload(Service.BaseUrl + "/files/none.zip", zip, ""));
        }

        [Fact]
        public void CompletionReportGivesAnIdAndTheFontDownloadParsesToTheCatalogueNames()
        {
            // Of the two reported fonts, only QingfengHei-Regular comes back with a download
            // entry.
            JObject report = JObject.Parse(Proxy.FontDistinguish(LogIn(), "a.psd", "QingfengHei-Regular", "Missing-Font").ToString());
            string url = report["fonts"].Single()["download_url"].ToString();
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            string file = ValnoNix.ExtractZipFile(HttpUtils.HttpDownload(url, Path.Combine(dir, Path.GetFileName(url)), ""), url, dir);
            Assert.Equal("1.ttf", Path.GetFileName(file));
            TTFParser ttf = new TTFParser();
            ttf.Parse(new FileInfo(file));
            // These are the full name, family, subfamily and PostScript name read from the
            // downloaded TTF.
            Assert.Equal(new[] { "清风黑体 常规", "清风黑体", "Regular", "QingfengHei-Regular" }, new[] { ttf.FontName, ttf.FamilyName, ttf.SubFamilyName, ttf.PostscriptName });
            // The result is reported under the unique_id that the report handed out.
            Proxy.FontCompletionResult(report["unique_id"].ToString(), "QingfengHei-Regular", "", 0, "");
        }

        [Fact]
        public void ServiceErrorAndConnectionErrorAreThrown()
        {
            // An unknown token gets an error answer from the server, which Proxy raises as a
            // WebException carrying its message and a Source.
            WebException refused = Assert.Throws<WebException>(() => Proxy.GetMyFontTag("unknown-token", ""));
            Assert.Contains("接口返回错误", refused.Message);
            Assert.False(string.IsNullOrEmpty(refused.Source));

            // Nothing listens on loopback port 1, so the post fails to connect, and the message
            // comes from the connection error, not from a service answer.
            Exception down = Assert.ThrowsAny<Exception>(() => HttpUtils.httpPost(new HttpURL { Url = "http://127.0.0.1:1/login" }, 2));
            Assert.Contains("接口连接错误", down.Message);
        }
    }
}
