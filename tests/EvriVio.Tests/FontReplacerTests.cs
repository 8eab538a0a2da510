/*
 * Checks font replacement and installation. Replacing with no supported application raises a
 * FontException with a fixed header. A font written to a temp folder is reported absent, with an
 * empty string, until InstallFont copies it into the user font folder, after which FontExist
 * answers that copied path.
 */
using System;
using System.IO;
using EvriVio.FontLogic.Utils;
using Xunit;

namespace EvriVio.Tests
{
    public class FontReplacerTests
    {
        [Fact]
        public void ReplaceFontWithoutASupportedApplicationThrows()
        {
            var ttf = new TTFParser();
            var e = Assert.Throws<FontException>(() => FontReplacer.ReplaceFont(ttf));
            Assert.Equal("未发现支持的软件", e.Header);
        }

        [Fact]
        public void InstalledFontIsFoundByItsNames()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            // The name records are ID 4 (full name) and ID 6 (PostScript name) in language 0x409;
            // the GUID makes the full name unique, so a font installed by an earlier run can't
            // match it.
            var font = TTFParserTests.WriteFont(Path.Combine(dir, "evrivio-test.ttf"), (4, 0x409, "EvriVio Test " + Guid.NewGuid()), (6, 0x409, "EvriVioTest"));
            // The user font folder lies under LocalApplicationData, which Mono takes from XDG_DATA_HOME.
            var old = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dir, "data"));
            try
            {
                Assert.Equal("", FontReplacer.FontExist(font));
                FontReplacer.InstallFont(font);
                Assert.Equal(Path.Combine(ValnoNix.GetUserFontPath(), "evrivio-test.ttf"), FontReplacer.FontExist(font));
            }
            finally
            {
                // This is restored in finally so that later tests see the original font folder
                // even when an assertion fails.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", old);
            }
        }
    }
}
