using EvriVio.FontLogic.Utils;
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace EvriVio.Tests
{
    public class LoggerHelperTests
    {
        [Fact]
        public void WriteErrorIsKeptInTheErrorLog()
        {
            var message = "font download failed " + Guid.NewGuid();
            try
            {
                LoggerHelper.WriteError(message, "下载错误");
            }
            catch (NotImplementedException)
            {
                // Mono has no WMI: the web report's memory query throws, after the entry is queued.
            }

            // The entry is appended by a background task.
            var log = LogFile.GetLogFilePath(LogType.Error);
            for (int i = 0; i < 50 && !Holds(log, message); i++)
                Thread.Sleep(100);
            Assert.Contains(LoggerHelper.Read(LogType.Error), l => l.Message == message);
        }

        static bool Holds(string path, string text)
        {
            try { return File.ReadAllText(path).Contains(text); }
            catch (IOException) { return false; }
        }
    }
}
