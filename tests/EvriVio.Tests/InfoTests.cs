using System;
using System.IO;
using System.Linq;
using System.Threading;
using EvriVio.FontLogic.Info;
using EvriVio.FontLogic.Utils;
using Xunit;

namespace EvriVio.Tests
{
    public class InfoTests
    {
        [Fact]
        public void ConfigValueIsReadBackByAFreshInstance()
        {
            var version = System.Guid.NewGuid().ToString();
            Config.GetInstance().DataVersion = version;
            Assert.Equal(version, new Config().DataVersion);
        }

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

        // Writes and deletes run on a background task; wait until the saved file shows the change.
        static void WaitForLogFile(Func<string, bool> done)
        {
            for (int i = 0; i < 100; i++, Thread.Sleep(50))
            {
                try { if (done(File.ReadAllText(LogFile.GetLogFilePath(LogType.Behavior)))) return; } catch (IOException) { }
            }
        }

        [Fact]
        public void LoggerReadsBehaviourLogsBackAndDeletesThem()
        {
            var message = "草稿" + Guid.NewGuid();
            LoggerHelper.WriteBehavior(InfoBehavior.Fetch_Draft, message, "p1");
            WaitForLogFile(t => t.Contains(message));
            var log = LoggerHelper.Read(LogType.Behavior, InfoBehavior.Fetch_Draft).Single(x => x.Message == message);
            Assert.Equal("p1", log.Parameter1);

            LoggerHelper.Delete(InfoBehavior.Fetch_Draft);
            WaitForLogFile(t => !t.Contains(message));
            Assert.Empty(LoggerHelper.Read(LogType.Behavior, InfoBehavior.Fetch_Draft));
        }
    }
}
