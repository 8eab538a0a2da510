using System;
using System.Data;
using System.IO;
using System.Linq;
using Aliyun.OSS;
using EvriVio.Client.Entity;
using EvriVio.Client.Service;
using EvriVio.FontLogic.Info;
using EvriVio.FontLogic.Service;
using EvriVio.FontLogic.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using Uploader = EvriVio.Stubs.FontUploader.Program;

namespace EvriVio.Tests
{
    /// <summary>
    /// The uploading program's stand-in drains the upload queue the client fills, against the service stand-in that ProxyTests starts.
    /// </summary>
    public class FontUploadTests
    {
        [Fact]
        public void APassUploadsTheTaggedLocalFontAndItsTagAnswersItUploaded()
        {
            Assert.NotNull(ProxyTests.Service);
            string phone = "13600000001";
            LoginService.SendPhoneVerificationCode(phone);
            LoginService.UserRegistration(phone, ProxyTests.Service.Codes[phone], "pw-1");
            JsonRoot root = LoginService.UserLogin(phone, "pw-1");
            FontPlusUser.GetInstance().GetUser(JsonConvert.DeserializeObject<LoginService.UserInfo>(root.Data.ToString()));
            string token = FontPlusUser.GetInstance().Token;
            UserCache.SaveUserInfoToCache(new UserCache { Token = token, AutoLogin = true }, true);

            // A local font given its id and recorded in LocalSysDB as LanvaVex.GetFontId does (LanvaVex needs WPF), put into a
            // tag, then queued as My fonts' upload (GetFontsToBeUpload) queues the tagged local fonts not yet uploaded.
            string name = "UploadSans-" + Guid.NewGuid().ToString("N");
            string path = TTFParserTests.WriteFont(Path.Combine(Path.GetTempPath(), name + ".ttf"), (4, 0x409, name), (6, 0x409, name));
            string md5 = ValnoNix.GetMD5HashFromFile(path);
            int fontId = (int)JObject.Parse(FontService.SendLocalFont(JsonConvert.SerializeObject(new[] { new { font_name = name, ps_name = name, md5 = md5 } })))["fonts"][0]["font_id"];
            // The stand-in's ids start anew with each run: a row an earlier run left for this id would point at its file.
            File.Delete(Path.Combine(LocalTemp.GetUserPath(), "LocalSysDB.sqlite"));
            DataTable dt = LocalSysDB.GetData(fontId.ToString());
            DataRow row = dt.NewRow();
            row["font_id"] = fontId;
            row["is_deleted"] = 0;
            row["font_md5"] = md5;
            row["font_path"] = path;
            dt.Rows.Add(row);
            LocalSysDB.InsertData(dt);
            string tag = JObject.Parse(FontTagService.FontTagCreate(token, "本地").Data.ToString())["id"].ToString();
            FontTagService.AddFontToSelfFontTag(token, fontId, tag);
            JToken font = JObject.Parse(Proxy.GetFontTagDetail(token, tag, ""))["tag_info"][0]["fonts"].Single();
            Assert.Equal(new object[] { fontId, name, md5, 0 }, new object[] { (int)font["fontid"], (string)font["ps_name"], (string)font["md5"], (int)font["status"] });
            FontTagService.StartUploadFlow(font["fontid"].ToString());

            Assert.Equal(1, Uploader.Pass());
            Assert.Equal(2, (int)JObject.Parse(Proxy.GetFontTagDetail(token, tag, ""))["tag_info"][0]["fonts"][0]["status"]);
            Assert.Contains(fontId, JObject.Parse(Proxy.GetUserUploadedFonts(token))["fonts"].Select(t => (int)t));
            Assert.False(FontTagService.HasUploadingFont());
            Assert.Equal(0, CloudSynchronizationConfig.GetInstance().HasUploadFlow);
            ALiYunOssUpload.AliYunOSSConfig oss = ALiYunOssUpload.GetInstance().OSSConfig;
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(Path.Combine(OssClient.Root, oss.BucketName, oss.OssBasePath, name + ".ttf")));
        }
    }
}
