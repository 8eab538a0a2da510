using EvriVio.FontLogic.Distinguish;
using System;
using System.IO;
using System.Text;
using Xunit;

namespace EvriVio.Tests
{
    public class DistinguishTests
    {
        static string Write(string ext, Action<string> make)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ext);
            make(path);
            return path;
        }

        // Big-endian concatenation: int -> 4 bytes, short -> 2 bytes, string -> ASCII, byte[] as is.
        static byte[] Be(params object[] parts)
        {
            var m = new MemoryStream();
            foreach (var p in parts)
            {
                var b = p is int i ? new[] { (byte)(i >> 24), (byte)(i >> 16), (byte)(i >> 8), (byte)i }
                      : p is short s ? new[] { (byte)(s >> 8), (byte)s }
                      : p as byte[] ?? Encoding.ASCII.GetBytes((string)p);
                m.Write(b, 0, b.Length);
            }
            return m.ToArray();
        }

        static byte[] Le(Action<BinaryWriter> write)
        {
            var m = new MemoryStream();
            write(new BinaryWriter(m));
            return m.ToArray();
        }

        [Theory]
        [InlineData(0)]
        [InlineData(768)] // an indexed-colour image's palette: its length is in bytes
        public void PsdTextLayerFontsAreFoundWithoutPhotoshopDefaults(int colourData)
        {
            Func<string, byte[]> font = n => Be("<< /Name (", Encoding.BigEndianUnicode.GetBytes("\uFEFF" + n), ") >> ");
            var engine = Be("<< /ResourceDict << /FontSet [ ", font("AdobeInvisFont"), font("清风黑体_GBK"), "] >> >>");
            var text = Be((short)1, new byte[48], (short)50, 16, 0, 0, "TxLr", 1, 10, "EngineData", "tdta", engine.Length, engine,
                          (short)1, 16, 0, 0, "warp", 0, new byte[32]);
            var extra = Be(0, 0, new byte[4], "8BIM", "TySh", text.Length, text);
            var layers = Be((short)1, 0, 0, 0, 0, (short)0, "8BIM", "norm", new byte[] { 255, 0, 0, 0 }, extra.Length, extra);
            var layersAndMask = Be(layers.Length, layers, 0);
            var path = Write(".psd", p => File.WriteAllBytes(p, Be("8BPS", (short)1, new byte[6], (short)3, 1, 1, (short)8, (short)(colourData == 0 ? 3 : 2), colourData, new byte[colourData], 0, layersAndMask.Length, layersAndMask)));

            Assert.Equal(new[] { "清风黑体_GBK" }, new PSDParser(path).FontInfo);
            File.Delete(path);
        }

        [Theory]
        [InlineData(1, false)]
        [InlineData(2, false)] // the document is the entry's second persist id, not its seed
        [InlineData(1, true)] // the document stream's second sector lies after a foreign one
        public void PptFontCollectionIsFoundThroughCurrentUserAndPersistDirectory(int docPersistId, bool split)
        {
            var fonts = new[] { "Breeze Sans", "远山宋体" };
            int persist = 0;
            var doc = Le(w =>
            {
                Action<short, short, int> rec = (ver, type, len) => { w.Write(ver); w.Write(type); w.Write(len); };
                rec(0, 0, split ? 504 : 0); // the DocumentContainer lies where the persist directory says, not at 0
                w.Write(new byte[split ? 504 : 0]); // split: the records below start in the stream's second sector
                int container = (int)w.BaseStream.Position;
                rec(15, 0x3E8, 72 + 76 * fonts.Length); // DocumentContainer, then DocumentAtom
                w.Write(new byte[48]);
                rec(15, 0x3F2, 16 + 76 * fonts.Length); // Environment: one child record, then FontCollection
                rec(0, 0, 0);
                rec(15, 0x7D5, 76 * fonts.Length);
                foreach (var f in fonts) { rec(0, 0xFB7, 68); w.Write(Encoding.Unicode.GetBytes(f.PadRight(32, '\0'))); w.Write(0); }
                persist = (int)w.BaseStream.Position;
                // one entry from persist id 1, whose id docPersistId is at the container and the ids before it at 0
                rec(0, 0x1772, 4 + 4 * docPersistId); w.Write(docPersistId << 20 | 1);
                for (int id = 1; id < docPersistId; id++) w.Write(0);
                w.Write(container);
                rec(0, 0xFF5, 28); w.Write(0L); w.Write(0); w.Write(persist); w.Write(docPersistId); w.Write(0L); // UserEditAtom
            });
            // CurrentUserAtom pointing at the UserEditAtom, the last 36 bytes of the document stream
            var user = Le(w => { w.Write(0x0FF60000); w.Write(24); w.Write(20); w.Write(unchecked((int)0xE391C05F)); w.Write(doc.Length - 36); w.Write(0); w.Write(3); w.Write(8); });

            var cfb = Le(w =>
            {
                w.Write(0xE11AB1A1E011CFD0UL); w.Write(new byte[16]); w.Write((short)0x3E); w.Write((short)3); w.Write((ushort)0xFFFE);
                w.Write((short)9); w.Write((short)6); w.Write(new byte[10]);
                foreach (var v in new[] { 1, 1, 0, 4096, -2, 0, -2, 0, 0 }) w.Write(v); // FAT in sector 0, directory in sector 1
                for (int i = 1; i < 109; i++) w.Write(-1);
                foreach (var v in split ? new[] { -3, -2, -2, 5, -1, -2 } : new[] { -3, -2, -2, -2 }) w.Write(v); // FAT: itself, then the chains
                for (int i = split ? 6 : 4; i < 128; i++) w.Write(-1);
                Action<string, byte, int, int, int, int> entry = (name, type, left, child, start, size) =>
                {
                    var n = Encoding.Unicode.GetBytes(name + "\0");
                    w.Write(n); w.Write(new byte[64 - n.Length]); w.Write((short)n.Length); w.Write(type); w.Write((byte)1);
                    w.Write(left); w.Write(-1); w.Write(child); w.Write(new byte[36]); w.Write(start); w.Write(size); w.Write(0);
                };
                entry("Root Entry", 5, -1, 1, -2, 0);
                entry("PowerPoint Document", 2, 2, -1, 3, doc.Length);
                entry("Current User", 2, -1, -1, 2, user.Length);
                w.Write(new byte[128]);
                w.Write(user); w.Write(new byte[512 - user.Length]);
                int head = split ? 512 : doc.Length;
                w.Write(doc, 0, head); w.Write(new byte[split ? 512 : 0]); // split: a foreign sector between the two
                w.Write(doc, head, doc.Length - head); w.Write(new byte[512 - (doc.Length - head)]);
            });
            var path = Write(".ppt", p => File.WriteAllBytes(p, cfb));

            Assert.Equal(fonts, new PPTBinaryFileParser(path).FontInfo);
            File.Delete(path);
        }
    }
}
