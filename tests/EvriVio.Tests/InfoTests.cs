using EvriVio.FontLogic.Info;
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

            UserCache.SaveUserInfoToCache(cache, false, true);
            cache = UserCache.GetUser();
            Assert.Equal("", cache.LoingPassword);
            Assert.True(cache.IsLoggedOut);
        }
    }
}
