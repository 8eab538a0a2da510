/*
 * Reads the naming table of a TrueType or OpenType font file and turns its records into display
 * names, taking the first font when the file is a collection. Parse opens the file and has
 * ReadNames walk the header, the table directory and the name records with big-endian reads. Pick
 * then chooses one value per name ID by language. Parse keeps each ID's Chinese-first choice in
 * FontProperties, copies the common IDs into the named properties, and sets the English variants
 * and FontLanguageType. A non-empty FontProperties marks a parsed font, and MD5OfFile only hashes
 * the file in that case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace EvriVio.FontLogic.Utils
{
    /// <summary>
    /// 读取 TrueType/OpenType 字体文件（TTC 取第一个字体）的 name 表
    /// </summary>
    public class TTFParser
    {
        /// <summary>
        /// name 表中的名称（nameID → 名称，优先中文），Count 为 0 表示不是有效字体
        /// </summary>
        public Dictionary<int, string> FontProperties { get; private set; } = new Dictionary<int, string>();

        /// <summary>
        /// 字体全名（优先中文）
        /// </summary>
        public string FontName { get; set; } = "";
        public string FontNameEng { get; set; } = "";
        public string PostscriptName { get; set; } = "";
        public string PostscriptNameEng { get; set; } = "";
        public string FamilyName { get; set; } = "";
        public string SubFamilyName { get; set; } = "";
        public string FontVersion { get; set; } = "";
        public string FontVersionEng { get; set; } = "";
        /// <summary>
        /// 文件的 MD5，首次读取时计算
        /// </summary>
        public string MD5OfFile
        {
            get
            {
                // The hash is computed at most once and then cached. While FontProperties is empty
                // no hashing happens and "" is returned, and _md5 stays null, so a later read
                // after a successful Parse still computes it.
                if (_md5 == null && FontProperties.Count > 0)
                    _md5 = ValnoNix.GetMD5HashFromFile(FilePath);
                return _md5 ?? "";
            }
        }
        private string _md5;
        public string FilePath { get; set; } = "";
        public FontLanguageType FontLanguageType { get; set; } = FontLanguageType.None;

        private class NameRecord
        {
            public int Platform, Language, NameId;
            public string Value;
        }

        /// <summary>
        /// 解析字体文件，文件无效时各名称保持为空
        /// </summary>
        public void Parse(FileInfo file)
        {
            // FilePath is set before any reading, so it keeps the path even when the file turns
            // out not to be a font.
            FilePath = file.FullName;
            try
            {
                List<NameRecord> records;
                using (BinaryReader reader = new BinaryReader(file.OpenRead()))
                {
                    records = ReadNames(reader);
                }
                // No usable records means the file is not treated as a font: FontProperties stays
                // empty and FontLanguageType stays None.
                if (records.Count == 0)
                    return;
                // Every distinct name ID found, not only the ones copied below, gets its
                // Chinese-first value here.
                foreach (int id in records.Select(r => r.NameId).Distinct())
                    FontProperties[id] = Pick(records, id, true);
                FamilyName = Get(1);
                SubFamilyName = Get(2);
                FontName = Get(4);
                FontVersion = Get(5);
                PostscriptName = Get(6);
                // The English variants call Pick with chinese false, so the fallback chain starts
                // at US English and only reaches other languages when no English record exists.
                FontNameEng = Pick(records, 4, false);
                FontVersionEng = Pick(records, 5, false);
                PostscriptNameEng = Pick(records, 6, false);
                // This scans records of every name ID, and Chinese wins, so a font carrying both
                // Chinese and English names is classed Chinese.
                if (records.Any(IsChinese))
                    FontLanguageType = FontLanguageType.Chinese;
                else if (records.Any(IsEnglish))
                    FontLanguageType = FontLanguageType.Western;
            }
            catch (Exception)
            {
                // Clearing makes Count 0 the invalid-font signal for callers and for MD5OfFile;
                // the string properties are not reset here.
                FontProperties.Clear();
            }
        }

        private string Get(int nameId)
        {
            return FontProperties.TryGetValue(nameId, out string value) ? value : "";
        }

        private static bool IsChinese(NameRecord r)
        {
            // Windows language IDs keep the primary language in the low 10 bits, so 0x0804 and
            // 0x0404 both give 0x004 and count as Chinese; on the Macintosh platform the language
            // codes 19 and 33 are the Chinese ones.
            return r.Platform == 3 ? (r.Language & 0x3FF) == 0x04 : r.Platform == 1 && (r.Language == 19 || r.Language == 33);
        }

        private static bool IsEnglish(NameRecord r)
        {
            // Every English locale matches, for example 0x0409 and 0x0809, since both have 0x09 in
            // the low 10 bits; on the Macintosh platform English is language 0.
            return r.Platform == 3 ? (r.Language & 0x3FF) == 0x09 : r.Platform == 1 && r.Language == 0;
        }

        /// <summary>
        /// 按语言挑选名称：中文优先（简体优先）或英文优先，其余语言兜底
        /// </summary>
        private static string Pick(List<NameRecord> records, int nameId, bool chinese)
        {
            // Records with an empty value are dropped first, so an empty Chinese entry cannot hide
            // a filled English one.
            var candidates = records.Where(r => r.NameId == nameId && !string.IsNullOrEmpty(r.Value)).ToList();
            NameRecord best = null;
            if (chinese)
                best = candidates.FirstOrDefault(r => r.Platform == 3 && r.Language == 0x0804) ?? candidates.FirstOrDefault(IsChinese);
            // When nothing earlier matched, the order is exact Windows 0x0409, then any English,
            // then the first remaining record of any language.
            best = best ?? candidates.FirstOrDefault(r => r.Platform == 3 && r.Language == 0x0409) ?? candidates.FirstOrDefault(IsEnglish) ?? candidates.FirstOrDefault();
            // NUL padding is cut first, then whitespace, because Trim() alone leaves '\0'
            // characters in place.
            return best == null ? "" : best.Value.Trim('\0').Trim();
        }

        private static List<NameRecord> ReadNames(BinaryReader reader)
        {
            List<NameRecord> records = new List<NameRecord>();
            // The first four bytes are either the sfnt version of a single font or the 'ttcf' tag
            // of a collection.
            uint version = ReadUInt32(reader);
            long fontOffset = 0;
            if (version == 0x74746366) // 'ttcf'：取第一个字体
            {
                // These two reads skip the collection header's version and font count, leaving the
                // reader at the first font's offset.
                ReadUInt32(reader);
                ReadUInt32(reader);
                fontOffset = ReadUInt32(reader);
                // Table offsets inside a collection are counted from the file start, so fontOffset
                // is only needed to find this font's own header.
                reader.BaseStream.Position = fontOffset;
                version = ReadUInt32(reader);
            }
            if (version != 0x00010000 && version != 0x4F54544F && version != 0x74727565) // 1.0、'OTTO'、'true'
                return records;
            // numTables sits right after the four-byte version. The jump to fontOffset + 12 skips
            // searchRange, entrySelector and rangeShift to reach the 16-byte table records.
            int numTables = ReadUInt16(reader);
            reader.BaseStream.Position = fontOffset + 12;
            long nameOffset = -1;
            for (int i = 0; i < numTables; i++)
            {
                string tag = Encoding.ASCII.GetString(reader.ReadBytes(4));
                ReadUInt32(reader);
                uint offset = ReadUInt32(reader);
                ReadUInt32(reader);
                // If a directory lists "name" twice, the later entry wins.
                if (tag == "name")
                    nameOffset = offset;
            }
            if (nameOffset < 0)
                return records;
            reader.BaseStream.Position = nameOffset;
            // The name table's format field is skipped. stringOffset is relative to the start of
            // the name table, which is why storage adds nameOffset.
            ReadUInt16(reader);
            int count = ReadUInt16(reader);
            long storage = nameOffset + ReadUInt16(reader);
            for (int i = 0; i < count; i++)
            {
                int platform = ReadUInt16(reader);
                int encoding = ReadUInt16(reader);
                int language = ReadUInt16(reader);
                int nameId = ReadUInt16(reader);
                int length = ReadUInt16(reader);
                int offset = ReadUInt16(reader);
                Encoding enc;
                // Unicode and Windows strings are UTF-16 big-endian. Macintosh strings with
                // encoding 0 are read as code page 28591 (ISO-8859-1), and any other platform or
                // encoding is skipped before its string is read, so the reader already sits at the
                // next 12-byte record.
                if (platform == 0 || platform == 3)
                    enc = Encoding.BigEndianUnicode;
                else if (platform == 1 && encoding == 0)
                    enc = Encoding.GetEncoding(28591);
                else
                    continue;
                // The position is saved because each string lives in the storage area, and the
                // loop must come back to read the next record.
                long next = reader.BaseStream.Position;
                reader.BaseStream.Position = storage + offset;
                records.Add(new NameRecord { Platform = platform, Language = language, NameId = nameId, Value = enc.GetString(reader.ReadBytes(length)) });
                reader.BaseStream.Position = next;
            }
            return records;
        }

        private static int ReadUInt16(BinaryReader reader)
        {
            byte[] b = reader.ReadBytes(2);
            // A short read throws here instead of returning a partial value; Parse catches it and
            // marks the file as invalid.
            if (b.Length < 2)
                throw new EndOfStreamException();
            // Font data is big-endian: bytes 0x01 0x02 give 0x0102 = 258.
            return (b[0] << 8) | b[1];
        }

        private static uint ReadUInt32(BinaryReader reader)
        {
            // C# evaluates operands left to right, so the high half is read first: bytes 00 01 00
            // 00 give 0x00010000, the TrueType version.
            return (uint)ReadUInt16(reader) << 16 | (uint)ReadUInt16(reader);
        }
    }
}
