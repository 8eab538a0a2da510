using EvriVio.Client.ViewModel.FontCompletion;
using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace EvriVio.Tests
{
    public class FontCompletionViewModelTests
    {
        [Fact]
        public void FontParserListsTheTypefacesOfAllPptxPartsWithoutThemePlaceholders()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pptx");
            using (Package package = Package.Open(path, FileMode.Create))
            {
                foreach (var part in new[] { new[] { "/docProps/app.xml", "<Properties/>" },
                    new[] { "/ppt/slides/slide1.xml", "<p:sld xmlns:p=\"urn:p\" xmlns:a=\"urn:a\"><a:latin typeface=\"+mn-lt\"/><a:latin typeface=\"Arial\"/><a:ea typeface=\"微软雅黑\"/></p:sld>" },
                    new[] { "/ppt/theme/theme1.xml", "<a:theme xmlns:a=\"urn:a\"><a:latin typeface=\"Arial\"/><a:ea typeface=\"黑体\"/></a:theme>" } })
                {
                    byte[] xml = Encoding.UTF8.GetBytes(part[1]);
                    package.CreatePart(new Uri(part[0], UriKind.Relative), "application/xml").GetStream().Write(xml, 0, xml.Length);
                }
            }
            // The service stand-in is started, and BaseUrl pointed at it, before the parse reports to it.
            Assert.NotNull(ProxyTests.Service);
            var vm = new FontCompletionViewModel();
            vm.FontParser(path);
            Assert.True(SpinWait.SpinUntil(() => !vm.IsFileParsing, 30000));
            Assert.Equal(new[] { "Arial", "微软雅黑", "黑体" }, vm.FontNames.OrderBy(f => f, StringComparer.Ordinal));
        }
    }
}
