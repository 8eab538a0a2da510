/*
 * Tests LoggerHelper's error and behaviour logs by writing entries, waiting until the background
 * write reaches the log file, then reading them back through LoggerHelper.Read. Each message
 * carries a fresh GUID, so entries left by earlier runs can't satisfy a check.
 */
using EvriVio.FontLogic.Utils;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace EvriVio.Tests
{
    public class LoggerHelperTests
    {
        // WriteError reports to the web service too: the stand-in is started before Proxy first reads BaseUrl.
        public LoggerHelperTests()
        {
            Assert.NotNull(ProxyTests.Service);
        }

        // Writes and deletes run on a background task; wait until the file parses whole and shows the change
        // (Read deletes a log it cannot parse).
        static void WaitFor(LogType type, Func<string, bool> done)
        {
            // Polls at most 100 times, 50 ms apart (about five seconds), then returns without
            // failing; the assertions that follow report a timeout.
            for (int i = 0; i < 100; i++, Thread.Sleep(50))
            {
                // A locked, half-written or absent file throws here and just counts as not done
                // yet.
                try { string t = File.ReadAllText(LogFile.GetLogFilePath(type)); XDocument.Parse(t); if (done(t)) return; } catch (Exception) { }
            }
        }

        [Fact]
        public void WriteErrorIsKeptInTheErrorLog()
        {
            var message = "font download failed " + Guid.NewGuid();
            LoggerHelper.WriteError(message, "下载错误");
            WaitFor(LogType.Error, t => t.Contains(message));
            Assert.Contains(LoggerHelper.Read(LogType.Error), l => l.Message == message);
        }

        [Fact]
        public void BehaviourLogsAreReadBackByBehaviourAndDeletedByIt()
        {
            var draft = "草稿" + Guid.NewGuid();
            var search = "搜索" + Guid.NewGuid();
            LoggerHelper.WriteBehavior(InfoBehavior.Fetch_Draft, draft, "p1");
            WaitFor(LogType.Behavior, t => t.Contains(draft));
            LoggerHelper.WriteBehavior(InfoBehavior.Search, search);
            WaitFor(LogType.Behavior, t => t.Contains(search));
            // Filtering by Fetch_Draft must drop the Search entry written after it.
            var logs = LoggerHelper.Read(LogType.Behavior, InfoBehavior.Fetch_Draft);
            Assert.DoesNotContain(logs, l => l.Message == search);
            Assert.Equal("p1", logs.Single(l => l.Message == draft).Parameter1);

            // Only Fetch_Draft entries go; the final assertion checks the Search entry survives.
            LoggerHelper.Delete(InfoBehavior.Fetch_Draft);
            WaitFor(LogType.Behavior, t => !t.Contains(draft));
            Assert.Empty(LoggerHelper.Read(LogType.Behavior, InfoBehavior.Fetch_Draft));
            Assert.Contains(LoggerHelper.Read(LogType.Behavior, InfoBehavior.Search), l => l.Message == search);
        }
    }
}
