using EvriVio.Client.ViewModel.FontCompletion;
using EvriVio.FontLogic.Utils;
using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace EvriVio.Tests
{
    public class FontCompletionViewModelTests
    {
        [Fact]
        public void FontParserListsThePptxTypefacesAndFindsAFamilyNameInTheLibrary()
        {
            // The library LocalDBTests lays out holds the family 晨露黑体 only in sort_name.
            new LocalDBTests();
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pptx");
            using (Package package = Package.Open(path, FileMode.Create))
            {
                foreach (var part in new[] { new[] { "/docProps/app.xml", "<Properties/>" },
                    new[] { "/ppt/slides/slide1.xml", "<p:sld xmlns:p=\"urn:p\" xmlns:a=\"urn:a\"><a:latin typeface=\"+mn-lt\"/><a:latin typeface=\"晨露黑体\"/><a:ea typeface=\"清风黑体\"/></p:sld>" },
                    new[] { "/ppt/theme/theme1.xml", "<a:theme xmlns:a=\"urn:a\"><a:latin typeface=\"晨露黑体\"/><a:ea typeface=\"远山宋体\"/></a:theme>" } })
                {
                    byte[] xml = Encoding.UTF8.GetBytes(part[1]);
                    package.CreatePart(new Uri(part[0], UriKind.Relative), "application/xml").GetStream().Write(xml, 0, xml.Length);
                }
            }
            // The service stand-in is started, and BaseUrl pointed at it, before the parse reports to it.
            Assert.NotNull(ProxyTests.Service);
            // Listing the found fonts needs the WPF application, which the tests don't run, so the parse logs an error;
            // its entry is waited for, lest the log's background write overwrite a later test's entry.
            string log = LogFile.GetLogFilePath(LogType.Error);
            Func<int> logged = () => { try { string t = File.ReadAllText(log); XDocument.Parse(t); return Regex.Matches(t, "FontCompletionViewModel").Count; } catch (Exception) { return -1; } };
            int before = logged();
            var vm = new FontCompletionViewModel();
            vm.FontParser(path);
            Assert.True(SpinWait.SpinUntil(() => !vm.IsFileParsing, 30000));
            SpinWait.SpinUntil(() => logged() > before, 10000);
            Assert.Equal(new[] { "晨露黑体", "清风黑体", "远山宋体" }, vm.FontNames.OrderBy(f => f, StringComparer.Ordinal));
            Assert.Equal(new[] { "清风黑体", "远山宋体" }, vm.UnDistinguishFonts.OrderBy(f => f, StringComparer.Ordinal));
        }
    }
}
