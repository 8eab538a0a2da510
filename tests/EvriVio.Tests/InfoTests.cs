/*
 * Checks the cached login record and the cloud-sync config file. Saving with remember on keeps the
 * password, while saving again with a logout flag blanks it and marks IsLoggedOut. A malformed
 * sync XML falls back to a default timestamp and is rewritten on the next set.
 */
using EvriVio.FontLogic.Info;
using System;
using System.IO;
using Xunit;

namespace EvriVio.Tests
{
    public class InfoTests
    {
        [Fact]
        public void UserCacheKeepsThePasswordOnlyWhenRememberedAndMarksLogout()
        {
            UserCache.SaveUserInfoToCache(new UserCache { LoginName = "13800000000", LoingPassword = "pw", Token = "tk", AutoLogin = true }, true);
            var cache = UserCache.GetUser();
            Assert.Equal(new[] { "13800000000", "pw", "tk" }, new[] { cache.LoginName, cache.LoingPassword, cache.Token });
            Assert.True(cache.AutoLogin);
            Assert.False(cache.IsLoggedOut || cache.IsOldAes);

            // The record is saved again with the second flag false and the third true; the
            // password is then read back empty and IsLoggedOut is set.
            UserCache.SaveUserInfoToCache(cache, false, true);
            cache = UserCache.GetUser();
            Assert.Equal("", cache.LoingPassword);
            Assert.True(cache.IsLoggedOut);
        }

        [Fact]
        public void AnUnreadableCloudSynchronizationFileStartsAnew()
        {
            // The file stops inside an open element, so it can't be parsed as XML.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CloudSynchronizationConfig.xml"), "<Configuration><LocalFontTimeStamp>");
            var config = new CloudSynchronizationConfig();
            Assert.Equal(new DateTime(1900, 1, 1).ToString("yyyy-MM-dd hh:mm:ss"), config.LocalFontTimeStamp);
            config.LocalFontTimeStamp = "2026-12-14 06:00:00";
            // A new instance reads the file again, so this shows that the setter wrote it.
            Assert.Equal("2026-12-14 06:00:00", new CloudSynchronizationConfig().LocalFontTimeStamp);
        }
    }
}
