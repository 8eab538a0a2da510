/*
 * Builds a tiny sfnt file with a single name table, writes it to a temp path and checks what
 * TTFParser reads back. The first test expects each name to be chosen by its language ID, with the
 * 0x804 entry becoming FontName and the 0x409 one FontNameEng. It also expects an MD5 equal to
 * ValnoNix's hash of the same file. The second test cuts the file off inside the name records and
 * expects no properties and an empty font name.
 */
using System.IO;
using System.Linq;
using System.Text;
using EvriVio.FontLogic.Utils;
using Xunit;

namespace EvriVio.Tests
{
    public class TTFParserTests
    {
        /// <summary>
        /// A minimal sfnt holding only a name table: (nameID, language, text) records on the Windows platform.
        /// </summary>
        public static string WriteFont(string path, params (int id, int lang, string text)[] names)
        {
            var strings = names.Select(n => Encoding.BigEndianUnicode.GetBytes(n.text)).ToArray();
            var ms = new MemoryStream();
            // Every sfnt field is big-endian, so the high byte goes first; U32 writes its two
            // 16-bit halves.
            void U16(int v) { ms.WriteByte((byte)(v >> 8)); ms.WriteByte((byte)v); }
            void U32(int v) { U16(v >> 16); U16(v & 0xFFFF); }
            // The 12-byte offset table plus the 16-byte "name" table record put the name table at
            // file offset 28.
            U32(0x00010000); U16(1); U16(16); U16(0); U16(0);
            ms.Write(Encoding.ASCII.GetBytes("name"), 0, 4); U32(0); U32(28); U32(0);
            // Strings start after the 6-byte header and the 12-byte records, so six records give
            // 78, which is file offset 106.
            U16(0); U16(names.Length); U16(6 + 12 * names.Length);
            // off is each string's running byte offset: "Test Sans" encodes to 18 bytes, so the
            // next string starts at 18.
            for (int i = 0, off = 0; i < names.Length; off += strings[i].Length, i++)
            {
                U16(3); U16(1); U16(names[i].lang); U16(names[i].id); U16(strings[i].Length); U16(off);
            }
            foreach (var s in strings) ms.Write(s, 0, s.Length);
            File.WriteAllBytes(path, ms.ToArray());
            return path;
        }

        [Fact]
        public void ParseReadsChineseAndEnglishNames()
        {
            var path = WriteFont(Path.GetTempFileName(), (1, 0x409, "Test Sans"), (2, 0x409, "Regular"), (4, 0x409, "Test Sans"),
                (4, 0x804, "测试黑体"), (5, 0x409, "Version 1.0"), (6, 0x409, "TestSans-Regular"));
            var ttf = new TTFParser();
            ttf.Parse(new FileInfo(path));

            Assert.True(ttf.FontProperties.Count > 0);
            Assert.Equal("测试黑体", ttf.FontName);
            Assert.Equal("Test Sans", ttf.FontNameEng);
            Assert.Equal("TestSans-Regular", ttf.PostscriptName);
            Assert.Equal("Version 1.0", ttf.FontVersionEng);
            Assert.Equal(FontLanguageType.Chinese, ttf.FontLanguageType);
            Assert.Equal(ValnoNix.GetMD5HashFromFile(path), ttf.MD5OfFile);
        }

        [Fact]
        public void ParseOfATruncatedFontLeavesNoProperties()
        {
            var path = WriteFont(Path.GetTempFileName(), (4, 0x409, "Test Sans"), (6, 0x409, "TestSans-Regular"));
            // 40 bytes keep the 28-byte header, the 6-byte name header and only half of the first
            // record.
            File.WriteAllBytes(path, File.ReadAllBytes(path).Take(40).ToArray());
            var ttf = new TTFParser();
            ttf.Parse(new FileInfo(path));
            Assert.Empty(ttf.FontProperties);
            Assert.Equal("", ttf.FontName);
        }
    }
}
