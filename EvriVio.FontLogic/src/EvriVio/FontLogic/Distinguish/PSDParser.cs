/*
 * Reads a Photoshop PSD file and collects the font names used by its text layers into the
 * inherited FontInfo list. The constructor calls GetFontInfo(FileStream), which checks the
 * big-endian header and skips the color mode data and image resources. It then hands the layer and
 * mask section to LoadLayerAndMask, LoadLayers and LoadLayerInfo. A text block ('TySh') is read
 * through AnalysisDescriptor and AnalysisOSType; when a 'tdta' value appears, its bytes are parsed
 * by ReadRawData and GetFontInfo(dictionary) merges each FontSet name into FontInfo. After
 * parsing, a few default font names are removed. The two Parse methods walk the same layout
 * separately and do not feed FontInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace EvriVio.FontLogic.Distinguish
{
    /// <summary>
    /// 分析PhotoShop的PSD格式图片，将里面的字体当作额外数据获取到，添加到文件信息中
    /// </summary>
    public class PSDParser:FileDistinguish
    {
        /// <summary>
        /// Holds the fixed header fields in the order the Parse methods read them; each 2-byte or
        /// 4-byte value is widened to long.
        /// </summary>
        public class PSDHeader
        {
            public string signature;
            public long version;
            public long reserved1;
            public long reserved2;
            public long reserved3;
            public long number_of_channels;
            public long height_of_image;
            public long width_of_image;
            public long depth;
            public long color_mode;
        }

        /// <summary>
        /// One image resource record as read by Parse(BinaryReader): signature, id, name length and
        /// name, then the data size; the data bytes themselves are skipped rather than stored.
        /// </summary>
        public class PSDImageResource
        {
            public string signature;
            public long UniqueID;
            public int nNameSize;
            public string name;
            public long nResourceSize;
            public byte[] data;
        }

        #region 公用函数

        /// <summary>
        /// Instance dictionary; inside GetFontInfo(Dictionary, string, List) a parameter with the
        /// same name hides this field.
        /// </summary>
        private Dictionary<string, object> properties = new Dictionary<string, object>();

        public PSDParser(string filePath)
        {
            // Opens the file read-only and lets other readers share it; GetFontInfo must start at
            // offset 0 because it checks the signature first.
            using (FileStream file = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                GetFontInfo(file);
                file.Close();
                file.Dispose();
                // The font-list cleanup touches only FontInfo, so it runs after the file is
                // closed.
                RemoveDefaultFonts("AdobeInvisFont");
                RemoveDefaultFonts("AdobeHeitiStd-Regular");
                RemoveDefaultFonts("SimSun");
            }
        }

        /// <summary>
        /// Removes only the first entry that contains fontname as a substring, so "SimSun" also
        /// matches a longer name that contains it; a second matching entry stays in the list.
        /// </summary>
        private void RemoveDefaultFonts(string fontname)
        {
            var fontTemp = FontInfo.FirstOrDefault(f => f.Contains(fontname));
            if(!string.IsNullOrEmpty(fontTemp))
                FontInfo.Remove(fontTemp);
        }

        /// <summary>
        /// Decodes two bytes as a big-endian 16-bit value, e.g. 0x01 0x02 gives 258; a short read
        /// returns -1, which is the same value bytes 0xFF 0xFF produce. Calls passing a FileStream
        /// bind to this overload rather than the Stream one.
        /// </summary>
        public static short ReadShort(FileStream stream)
        {
            byte[] buffer = new byte[2];
            if (stream.Read(buffer, 0, buffer.Length) < buffer.Length)
            {
                return -1;
            }
            return (short)((buffer[0] << 8) | buffer[1]);
        }

        public static short ReadShort(Stream stream)
        {
            byte[] buffer = new byte[2];
            if (stream.Read(buffer, 0, buffer.Length) < buffer.Length)
            {
                return -1;
            }
            return (short)((buffer[0] << 8) | buffer[1]);
        }

        /// <summary>
        /// Decodes four bytes as a big-endian 32-bit value, e.g. 0x00 0x00 0x01 0x00 gives 256; a
        /// first byte of 0x80 or more yields a negative int, and a short read returns -1.
        /// </summary>
        public static int ReadInt(FileStream stream)
        {
            byte[] buffer = new byte[4];
            if (stream.Read(buffer, 0, buffer.Length) < buffer.Length)
            {
                return -1;
            }
            return ((buffer[0] << 24) | (buffer[1] << 16) | (buffer[2] << 8) | buffer[3]);
        }

        public static int ReadInt(Stream stream)
        {
            byte[] buffer = new byte[4];
            if (stream.Read(buffer, 0, buffer.Length) < buffer.Length)
            {
                return -1;
            }
            return ((buffer[0] << 24) | (buffer[1] << 16) | (buffer[2] << 8) | buffer[3]);
        }

        /// <summary>
        /// Throws when length is negative or larger than the bytes left after Position; the stream
        /// must support Length and Position, which FileStream and MemoryStream do.
        /// </summary>
        private static void CheckLength(Stream stream, long length)
        {
            if (length < 0 || length > stream.Length - stream.Position)
                throw new EndOfStreamException("数据长度超出文件范围: " + length);
        }

        /// <summary>
        /// Turns the -1 end-of-stream result of ReadByte into an EndOfStreamException, so the
        /// text-parsing loops that use it cannot spin forever at the end of data.
        /// </summary>
        private static int ReadByteOrThrow(Stream stream)
        {
            int value = stream.ReadByte();
            if (value < 0)
                throw new EndOfStreamException();
            return value;
        }

        /// <summary>
        /// The 4-byte prefix counts UTF-16 code units, so a count of 3 reads 6 bytes; a failed
        /// prefix read gives -1, doubled to -2, which CheckLength rejects.
        /// </summary>
        private string GetUnicodeString(Stream stream)
        {
            int length = ReadInt(stream);
            length *= 2;
            CheckLength(stream, length);
            byte[] buffer = new byte[length];
            stream.Read(buffer, 0, length);
            return Encoding.BigEndianUnicode.GetString(buffer, 0, length);
        }

        /// <summary>
        /// Reads a 4-byte code such as "8BPS" or "TEXT" and decodes it with the platform default
        /// encoding.
        /// </summary>
        private string GetDefaultString(Stream stream)
        {
            CheckLength(stream, 4);
            byte[] buffer = new byte[4];
            stream.Read(buffer, 0, 4);
            return Encoding.Default.GetString(buffer);
        }

        private string GetDefaultString(Stream stream, int length)
        { 
            CheckLength(stream, length);
            byte[] buffer = new byte[length];
            stream.Read(buffer, 0, length);
            return Encoding.Default.GetString(buffer);
        }

        /// <summary>
        /// Reads a descriptor key or class ID: a length of 0 means a 4-byte code follows, otherwise
        /// that many bytes form the name. For example, 0 then "Txt " gives "Txt ", and 6 then six
        /// bytes gives a six-character name.
        /// </summary>
        private string GetDefaultStringContainsZeroPadding(Stream stream)
        {
            int length = ReadInt(stream);
            string str = "";
            if (length == 0)
            {
                str = GetDefaultString(stream);
            }
            else 
            {
                str = GetDefaultString(stream,length);
            }
            return str;
        }

        /// <summary>
        /// The size counted for padding includes the length byte: a 5-byte string occupies 6 bytes,
        /// 6 % 4 = 2, so 2 more bytes are skipped when padding is 4.
        /// </summary>
        private string GetPascalString(Stream stream, int padding)
        {
            long originalPos = stream.Position;
            var length = stream.ReadByte();
            byte[] buffer = new byte[length];
            stream.Read(buffer, 0, length);
            string str = Encoding.Default.GetString(buffer);
            long size = stream.Position - originalPos;
            var temp = Convert.ToInt32(size) % padding;
            if (temp != 0)
            {
                stream.Seek(padding - temp, SeekOrigin.Current);
            }
            return str;
        }

        private void JumpStreamWithPadding(Stream stream, long length, int padding = 2)
        {
            // Odd lengths are rounded up to the next even offset, e.g. 7 advances 8 bytes; the
            // padding argument does not change this.
            if (length % 2 == 1)//长度按偶数补齐
            {
                stream.Seek(length + 1, SeekOrigin.Current);
            }
            else
            {
                stream.Seek(length, SeekOrigin.Current);
            }
        }

        /// <summary>
        /// 跳过字符流中的空白字符
        /// </summary>
        /// <param name="stream">要读取的字符流</param>
        /// <returns>跳过后字符</returns>
        private byte SkipWhitespaces(Stream stream)
        {
            byte cur;
            do
            {
                // Only space, tab and '\n' are skipped; the returned byte has already been
                // consumed, which is why callers step Position back by one before re-reading it.
                cur = (byte)ReadByteOrThrow(stream);
            } while (cur == ' ' || cur == '\t' || cur == '\n');
            return cur;
        }

        /// <summary>
        /// 从字符流中读取name，直到碰到第一个空格或换行符
        /// </summary>
        /// <param name="stream">带读取的字符流</param>
        /// <returns>得到的name</returns>
        private string ReadName(Stream stream)
        {
            // The terminating space or newline is consumed and not stored. The character
            // SkipWhitespaces consumed just before the call is not part of the name, so a
            // one-character key prefix is dropped; GetFontInfo then looks keys up without it, e.g.
            // "FontSet".
            string name = "";
            while (true)
            {
                char cur = (char)ReadByteOrThrow(stream);
                if (cur == ' ' || cur == '\n') break;
                name += cur;
            }
            return name;
        }

        /// <summary>
        /// Returns null at ']' (end of a list), a string for '(' text, a List&lt;object&gt; for '['
        /// and a string for any other bare token; a '&lt;' at this point is handled by callers,
        /// which send it to ReadRawData instead.
        /// </summary>
        private object ReadValue(Stream stream)
        {

            // Uses plain ReadByte, so end of data gives (char)0xFFFF and falls into the bare-token
            // branch, where ReadByteOrThrow then throws.
            char cur = (char)stream.ReadByte();
            //遇到']'返回空表示列表读取完毕
            if (cur == ']')
            {
                return null;
            }
            //读取字符类型的值
            if (cur == '(')
            {
                // The two bytes after '(' are consumed by ReadShort before the characters start;
                // the loop stops only when a high byte equals ')'.
                string val = "";
                int bytesToGo = (ReadShort(stream) & 0x0ffff);
                while (true)
                {
                    sbyte curHighBits = (sbyte)ReadByteOrThrow(stream);
                    if (curHighBits == ')') return val;
                    sbyte curLowBits = (sbyte)ReadByteOrThrow(stream);
                    // A backslash in the low byte escapes the following byte, so an escaped ')' or
                    // '\\' is taken as a literal character.
                    if (curLowBits == '\\')
                    {
                        curLowBits = (sbyte)ReadByteOrThrow(stream);
                    }
                    /* /r/n -> /n */
                    if (curLowBits == '\r')
                    {
                        // A '\r' low byte is stored as "\n" and the high byte is dropped.
                        val += "\n";
                    }
                    else
                    {
                        // Each pair forms one UTF-16 character from high and low bytes, e.g. 0x00
                        // 0x41 gives 'A' and 0x4E 0x2D gives U+4E2D.
                        val += (char)((curHighBits << 8) | (byte)curLowBits);
                    }
                }
            }
            //读取键值集合类型的数据
            if (cur == '[')
            {
                // List items may be dictionaries or plain values; the list ends when the nested
                // reader returns null at ']'.
                List<object> val = new List<object>();
                while (true)
                {
                    cur = (char)SkipWhitespaces(stream);
                    //下一个是'<'读取KeyValue结构
                    if (cur == '<')
                    {
                        // Steps back over the '<' that SkipWhitespaces consumed so ReadRawData
                        // sees the opening "<<" itself.
                        stream.Position -= 1;
                        object temp = ReadRawData(stream);
                        if (temp == null)
                        {
                            return val;
                        }
                        else
                        {
                            val.Add(temp);
                        }
                    }
                    //下一个不是'<' 重新读值结构
                    else
                    {
                        // Steps back so ReadValue reads the item's first character, including a
                        // closing ']' that ends the list.
                        stream.Position -= 1;
                        object temp = ReadValue(stream);
                        if (temp == null)
                        {
                            return val;
                        }
                        else
                        {
                            val.Add(temp);
                        }
                    }
                }
            }
            //读取无具体结构的数据
            string key = "";
            // A bare token such as 12.5, true or a name runs up to the next space or newline,
            // which is consumed; numbers are kept as strings, not converted.
            do
            {
                key += cur;
                cur = (char)ReadByteOrThrow(stream);
            }
            while (cur != '\n' && cur != ' ');
            return key;
        }

        /// <summary>
        /// Parses a "&lt;&lt; key value ... &gt;&gt;" block into a dictionary whose values are
        /// nested dictionaries, lists or strings; at ']' it returns null so ReadValue's list loop
        /// can stop.
        /// </summary>
        private Dictionary<string, object> ReadRawData(Stream stream)
        {
            char cur = (char)SkipWhitespaces(stream);
            if (cur == ']')
            {
                return null;
            }

            //跳过'<<'
            if (cur == '<')
            {
                // The first '<' was taken by SkipWhitespaces; this reads the second one.
                stream.ReadByte();
            }
            Dictionary<string, object> data = new Dictionary<string, object>();
            while (true)
            {
                cur = (char)SkipWhitespaces(stream);
                //'>>'
                if (cur == '>')
                {
                    // Consumes the second '>' so the caller continues after the whole closing
                    // ">>".
                    stream.ReadByte();
                    return data;
                }
                // A repeated key overwrites the earlier value because assignment is by indexer.
                string key = ReadName(stream);
                cur = (char)SkipWhitespaces(stream);
                //读取KeyValue结构
                if (cur == '<')
                {
                    // A value starting with '<' is a nested dictionary; any other value is read by
                    // ReadValue after stepping back one byte.
                    stream.Position -= 1;
                    data[key] = ReadRawData(stream);
                }
                //读取KeyValue中Value结构
                else
                {
                    stream.Position -= 1;
                    data[key] = ReadValue(stream);
                }
            }
        }
        #endregion

        #region Analysis Tagged Block

        /// <summary>
        /// These Analysis methods read one descriptor value of a given type, moving the stream past
        /// it so the next key lines up; apart from 'tdta' text, the values are discarded.
        /// </summary>
        private void AnalysisEnumerated(Stream stream)
        {
            string typeID = GetDefaultStringContainsZeroPadding(stream);
            string enumValue = GetDefaultStringContainsZeroPadding(stream);
            return;
        }
        private void AnalysisEnumeratedReference(Stream stream)
        {
            string name = GetUnicodeString(stream);
            string classID = GetDefaultStringContainsZeroPadding(stream);
            string typeID = GetDefaultStringContainsZeroPadding(stream);
            string enumValue = GetDefaultStringContainsZeroPadding(stream);

            return;
        }
        private long AnalysisInteger(Stream stream)
        {
            long result = ReadInt(stream);
            return result;
        }
        /// <summary>
        /// Consumes exactly 8 bytes and converts them with BitConverter in the machine's byte
        /// order.
        /// </summary>
        private long AnalysisLargeInteger(Stream stream)
        {
            byte[] buffer = new byte[8];
            stream.Read(buffer, 0, 8);
            return BitConverter.ToInt64(buffer, 0);
        }
        /// <summary>
        /// Each list item carries its own 4-byte type code, so items are dispatched one by one
        /// through AnalysisOSType.
        /// </summary>
        private void AnalysisList(Stream stream)
        {
            int count = ReadInt(stream);
            for (int i = 1; i <= count; i++)
            {
                AnalysisOSType(stream);
            }
        }
        /// <summary>
        /// An alias is a 4-byte length followed by that many bytes, which are skipped.
        /// </summary>
        private void AnalysisAlias(Stream stream)
        {
            int length = ReadInt(stream);
            stream.Position += length;
            return;
        }
        /// <summary>
        /// The one boolean byte is consumed only to keep the stream aligned.
        /// </summary>
        private void AnalysisBoolean(Stream stream)
        {
            /* Boolean type unused */
            /* skip */
            Convert.ToBoolean(stream.ReadByte());
            return;
        }
        private void AnalysisOffset(Stream stream)
        {
            string Name = GetUnicodeString(stream);
            string ClassID = GetDefaultStringContainsZeroPadding(stream);
            int offset = ReadInt(stream);
            return;
        }
        private string AnalysisString(Stream stream)
        {
            return GetUnicodeString(stream);
        }
        private  void AnalysisClass(Stream stream)
        {
            string name = GetUnicodeString(stream);
            string classID = GetDefaultStringContainsZeroPadding(stream);
            return;
        }
        private double AnalysisDouble(Stream stream)
        {
            byte[] buffer = new byte[8];
            stream.Read(buffer, 0, 8);
            // An all-zero 8-byte buffer returns 0 directly; other buffers go through BitConverter
            // in the machine's byte order.
            if (buffer[0] == 0 && buffer[1] == 0 && buffer[2] == 0 && buffer[3] == 0 && buffer[4] == 0 && buffer[5] == 0 && buffer[6] == 0 && buffer[7] == 0)
                return 0;
            return BitConverter.ToDouble(buffer, 0);
        }
        private void AnalysisUnitFloat(Stream stream)
        {
            // Skips a fixed 12 bytes without reading any field.
            stream.Seek(12, SeekOrigin.Current);
        }
        private  void AnalysisProperty(Stream stream)
        {
            
            string Name = GetUnicodeString(stream);
            string ClassID = GetDefaultStringContainsZeroPadding(stream);
            string KeyID = GetDefaultStringContainsZeroPadding(stream);

            return;
        }
        /// <summary>
        /// Each reference item starts with a 4-byte form code that selects the reader below.
        /// </summary>
        private  void AnalysisReference(Stream stream)
        {
            int itemCounts = ReadInt(stream);
            for (int i = 1; i <= itemCounts; i++)
            {
                string ostype = GetDefaultString(stream);
                switch (ostype)
                {
                    case "prop":
                        AnalysisProperty(stream);
                        break;
                    case "Clss":
                        AnalysisClass(stream);
                        break;
                    case "Enmr":
                        AnalysisEnumeratedReference(stream);
                        break;
                    case "rele":
                        AnalysisOffset(stream);
                        break;
                    // "Idnt" items consume no further bytes here.
                    case "Idnt":
                        break;
                    // An unrecognized code is printed and no bytes beyond the code are consumed,
                    // so the next item is read from the current position.
                    default:
                        Console.WriteLine(ostype);
                        break;
                }

            }
            return;
        }
        /// <summary>
        /// Reads a 4-byte type code and dispatches to the matching reader; codes without a case are
        /// printed and nothing more is read.
        /// </summary>
        private  void AnalysisOSType(Stream stream)
        {
            string ostype = GetDefaultString(stream);
            switch (ostype)
            {
                case "TEXT":
                    string text = AnalysisString(stream);
                    Console.WriteLine(text);
                    break;
                case "obj ":
                    AnalysisReference(stream);
                    break;
                case "Objc":
                    AnalysisDescriptor(stream);
                    break;
                case "enum":
                    AnalysisEnumerated(stream);
                    break;
                case "UntF":
                    AnalysisUnitFloat(stream);
                    break;
                case "doub":
                    AnalysisDouble(stream);
                    break;
                case "type":
                    AnalysisClass(stream);
                    break;
                case "GlbC":
                    AnalysisClass(stream);
                    break;
                case "bool":
                    AnalysisBoolean(stream);
                    break;
                case "alis":
                    AnalysisAlias(stream);
                    break;
                case "VlLs":
                    AnalysisList(stream);
                    break;
                case "long":
                    AnalysisInteger(stream);
                    break;
                case "comp":
                    AnalysisLargeInteger(stream);
                    break;

                //part in ResourceBlock
                case "tdta":
                    // The text engine data is a 4-byte length plus that many bytes; CheckLength
                    // rejects a length beyond the end of the file before the buffer is allocated.
                    int length = ReadInt(stream);
                    CheckLength(stream, length);
                    byte[] buffer = new byte[length];
                    stream.Read(buffer, 0, length);
                    // A MemoryStream is used because ReadRawData steps Position backwards, which
                    // needs a seekable stream.
                    Stream valueStream = new MemoryStream(buffer);
                    Dictionary<string, object> data = new Dictionary<string, object>();
                    data = ReadRawData(valueStream);
                    // Both resource dictionaries are searched, and names already in FontInfo are
                    // not added again, so a font listed in each appears once.
                    FontInfo = GetFontInfo(data, "ResourceDict", FontInfo);
                    FontInfo = GetFontInfo(data, "DocumentResources", FontInfo);
                    break;
                default:
                    Console.WriteLine(ostype);
                    break;

            }
            return ;
        }
        /// <summary>
        /// A descriptor is a Unicode name, a class ID and an item count, each item being a key
        /// followed by a typed value; "Objc" values recurse back into this method.
        /// </summary>
        private void AnalysisDescriptor(Stream stream)
        {
            string name = GetUnicodeString(stream);
            string classID = GetDefaultStringContainsZeroPadding(stream);
            int itemCounts = ReadInt(stream);
            for (int i = 1; i <= itemCounts; i++)
            {
                string keyName = GetDefaultStringContainsZeroPadding(stream);
                AnalysisOSType(stream);
            }

            return;
        }
        #endregion

        #region Analysis PSD

        /// <summary>
        /// Reads the mask section length; zero or a negative value returns after consuming only the
        /// length field, otherwise the section is skipped.
        /// </summary>
        private void LoadMask(FileStream stream)
        {
            long maskDataLength = ReadInt(stream);
            if (maskDataLength <= 0) return;
            stream.Seek(maskDataLength, SeekOrigin.Current);

            return;
        }

        /// <summary>
        /// With hasHeader true, a section length comes first and the layer count follows; nested
        /// "Layr", "Lr32" and "Lr16" blocks call with false, so no length is read and the final
        /// seek goes to 0 + 0, after which LoadLayerInfo moves past the block.
        /// </summary>
        private void LoadLayers(FileStream stream, bool hasHeader)
        {
            long layerInfoLength = 0;
            long pastLayerPostion = 0;
            if (hasHeader)
            {
                layerInfoLength = ReadInt(stream);
                pastLayerPostion = stream.Position;
                if (layerInfoLength <= 0)
                {
                    Console.WriteLine("木有最外层图层");
                    return;
                }
            }

            long lengthOfChannelImageData = 0;

            // A negative layer count is made positive, e.g. -3 reads 3 layer records.
            int layerCounts = ReadShort(stream);
            if (layerCounts < 0)
            {
                layerCounts = Math.Abs(layerCounts);
            }
            for (int i = 1; i <= layerCounts; i++)
            {
                long top = ReadInt(stream);
                long left = ReadInt(stream);
                long bottom = ReadInt(stream);
                long right = ReadInt(stream);
                // Each channel entry is a 2-byte id and a 4-byte data length; the channel image
                // data itself is not read.
                int channelCount = ReadShort(stream);
                List<long> data = new List<long>();
                for (int j = 1; j <= channelCount; j++)
                {
                    int channelID = ReadShort(stream);
                    long lengthOfChannel = ReadInt(stream);
                    data.Add(lengthOfChannel);
                    lengthOfChannelImageData += lengthOfChannel;
                }
                //blend mode signature，固定值8BIM
                byte[] bytes = new byte[4];
                stream.Read(bytes, 0, 4);
                string blendModeSignature = Encoding.Default.GetString(bytes);
                //blend mode key
                byte[] keys = new byte[4];
                stream.Read(keys, 0, 4);
                string blendModeKey = Encoding.Default.GetString(keys);
                //图层透明度，0为完全透明，255为不透明
                stream.Seek(4, SeekOrigin.Current);
                //Extra data field
                int lengthofExtraData = ReadInt(stream);
                // Marks where the extra-data field starts, so the loop below can stop after
                // lengthofExtraData bytes.
                long pastExtraDataPosition = stream.Position;

                //图层蒙版数据
                int lengthOfLayerMaskData = ReadInt(stream);
                stream.Seek(lengthOfLayerMaskData, SeekOrigin.Current);
                //图层混合数据
                int lengthOfLayerBlendData = ReadInt(stream);
                stream.Seek(lengthOfLayerBlendData, SeekOrigin.Current);
                //图层名称
                long pastLayerNamePosition = stream.Position;
                // The layer name is a length byte plus text, padded to a multiple of 4 counting
                // the length byte: 9 name bytes take 10, 10 % 4 = 2, so 2 more are skipped.
                int layerNameLength = stream.ReadByte();
                byte[] nameBytes = new byte[layerNameLength];
                stream.Read(nameBytes, 0, layerNameLength);
                string layerName =Encoding.Default.GetString(nameBytes);
                //Padding
                long name_size = stream.Position - pastLayerNamePosition;
                int padding2_0 = Convert.ToInt32(name_size) % 4;
                if (padding2_0 != 0)
                {
                    stream.Seek(4 - padding2_0, SeekOrigin.Current);
                }

                //additional layer information segmentation
                while (stream.Position - pastExtraDataPosition < lengthofExtraData)
                {
                    // Reads tagged blocks until the position passes the end of this layer's extra
                    // data; a text block among them adds fonts through its descriptor.
                    LoadLayerInfo(stream, false);
                }
            }

            // Moves to the end of the layer info section as given by its length field, whatever
            // the records consumed.
            stream.Position = pastLayerPostion + layerInfoLength;

        }

        /// <summary>
        /// Reads one tagged block: "8BIM", a 4-byte key and a 4-byte length. Any other signature
        /// throws with the file length and name in the message.
        /// </summary>
        private void LoadLayerInfo(FileStream stream, bool globalLayerInfo)
        {
            //Signature signature，固定值8BIM
            string signature =GetDefaultString(stream);
            if (signature != "8BIM") throw new Exception("signature错误 文件长度" + stream.Length + " " + stream.Name);
            //key
            string key =GetDefaultString(stream);
            //length of layer information
            long position = stream.Position;
            // position marks the start of the length field, so the block ends at position + 4 +
            // length.
            long length = ReadInt(stream);

            Console.WriteLine(key);

            switch (key)
            {
                case "Layr":
                case "Lr32":
                case "Lr16":
                    LoadLayers(stream, false);
                    break;

                //文字键值开始,TySh
                case "TySh":
                    // A text block is a version, 48 bytes of transform data skipped, a text
                    // version and descriptor version, the text descriptor, then the same for warp
                    // data and 32 trailing bytes.
                    int version1 = ReadShort(stream);

                    //Transform Information
                    stream.Seek(48, SeekOrigin.Current);

                    int version2 = ReadShort(stream);

                    /*Text Data */

                    int textlength = ReadInt(stream);
                    // The text descriptor holds the 'tdta' engine data, which is where fonts are
                    // collected.
                    AnalysisDescriptor(stream);

                    /* warp info */

                    int version3 = ReadShort(stream);

                    int warplength = ReadInt(stream);
                    AnalysisDescriptor(stream);

                    /* other */
                    stream.Position += 32;

                    break;
                //文字键值结束
            }
            //seek to the start of next information.
            stream.Position = position + length;

            // After jumping to position + length, the extra 4 accounts for the length field. For
            // example, position 1000 and length 20 end at 1024.
            stream.Position += 4;
            // Global blocks are also padded to 4 bytes from the length field: length 21 ends 25
            // bytes on, so 3 pad bytes are skipped.
            if (globalLayerInfo)
            {
                ReadPadding(stream, position, 4);
            }
        }

        /// <summary>
        /// Advances so that the bytes read since startPosition become a multiple of padMultiple.
        /// </summary>
        public void ReadPadding(Stream stream, long startPosition, int padMultiple)
        {
            long curentBytes = stream.Position - startPosition;
            int padBytes = GetPadding((int)curentBytes, padMultiple);
            stream.Position += padBytes;
        }

        /// <summary>
        /// Returns how many bytes bring length up to a multiple, e.g. length 10 with multiple 4
        /// gives 2 and length 8 gives 0; negative arguments throw ArgumentException.
        /// </summary>
        public static int GetPadding(int length, int padMultiple)
        {
            if (length < 0 || padMultiple < 0)
                throw new ArgumentException();

            int remainder = length % padMultiple;

            if (remainder == 0)
                return 0;
            else
            {
                int padBytes = padMultiple - remainder;
                return padBytes;
            }
        }

        private void  LoadLayerAndMask(FileStream stream)
        {
            // A zero or negative section length means there is no layer data, so nothing else is
            // read.
            long layerAndMaskInfoLength = ReadInt(stream);
            if (layerAndMaskInfoLength <= 0)
                return;
            long lastLayerpossition = stream.Position;
            // end bounds the global tagged blocks that follow the layers and the mask.
            long end = lastLayerpossition + layerAndMaskInfoLength;

            // The order matters: layer info comes first, then the global mask, then tagged blocks,
            // each read from where the previous one stopped.
            LoadLayers(stream, true);

            LoadMask(stream);

            //Additional Layer Information
            while (stream.Position < end)
            {
                // Each global block is read with padding, so the loop condition compares an
                // aligned position with end.
                LoadLayerInfo(stream, true);
            }
        }

        #endregion

        #region Get Font Name

        private void GetFontInfo(FileStream stream)
        {
            //File header 26 bytes
            //Signature signature，固定值8BPS
            string signature =GetDefaultString(stream);
            // Only the "8BPS" signature is accepted; anything else throws with the signature read.
            if (signature != "8BPS")
                throw new Exception("文件头校验错误,当前signature=" + signature);
            // The header is 26 bytes; 4 were read as the signature, so the remaining 22 are
            // skipped unread.
            stream.Position += 22; 
            //Color mode data
            long indexPaletteLenth =ReadInt(stream);
            // Color mode data is a 4-byte length plus data, skipped without reading.
            stream.Position += indexPaletteLenth;

            //Image resource length
            long imageResourcesLength =ReadInt(stream);
            long pass_Image_Resources_Position = stream.Position;
            // Image resources are skipped as a block; fonts come only from the layer section,
            // added to FontInfo as a side effect rather than returned.
            stream.Seek(imageResourcesLength, SeekOrigin.Current);

            //Layer and Mask Information
            LoadLayerAndMask(stream);

        }


        /// <summary>
        /// Looks up properties[resourceName]["FontSet"], takes each entry's "Name" string and adds
        /// it to fonts unless it is empty or already present. The same list is mutated and
        /// returned, so callers may chain it.
        /// </summary>
        private List<string> GetFontInfo(Dictionary<string, object> properties,string resourceName,List<string> fonts)
        {
            if (properties.ContainsKey(resourceName))
            {
                var tempObj = properties[resourceName] as Dictionary<string, object>;
                // A missing resource or FontSet key adds nothing and returns fonts unchanged.
                if (tempObj.ContainsKey("FontSet"))
                {
                    var fontSetObj = tempObj["FontSet"] as List<object>;
                    fontSetObj.ForEach(f => 
                    {
                        var temp = f as Dictionary<string, object>;
                        if (temp.ContainsKey("Name"))
                        {
                            // Text values from ReadValue are strings, so the cast matches names
                            // read from '(' text.
                            var name = (string)temp["Name"];
                            if (string.IsNullOrEmpty(name)) return;
                            if (!fonts.Contains(name))
                                fonts.Add(name);
                        }
                    });
                }
            }
            return fonts;
        }

        #endregion

        #region BinaryStream
        /// <summary>
        /// Walks the header, image resources and layer records with the tagged blocks parsed
        /// inline, printing keys and text to the console; the header values are stored in a local
        /// PSDHeader.
        /// </summary>
        private void Parse(FileStream stream)
        {
            PSDHeader header = new PSDHeader();

            byte[] tempBytes = new byte[4];
            stream.Read(tempBytes, 0, 4);
            header.signature = Encoding.Default.GetString(tempBytes);
            header.version = ReadShort(stream);
            header.reserved1 = ReadShort(stream);
            header.reserved2 = ReadShort(stream);
            header.reserved3 = ReadShort(stream);
            header.number_of_channels = ReadShort(stream);
            header.height_of_image = ReadInt(stream);
            header.width_of_image = ReadInt(stream);
            header.depth = ReadShort(stream);
            header.color_mode = ReadShort(stream);

            //Color mode data
            int tmp = ReadInt(stream);
            // Color mode data is skipped by its 4-byte length.
            stream.Position += tmp;
            //Image resource
            long imageResourceLen = ReadInt(stream);
            // The image resource section is skipped by its length; the recorded start is not used
            // afterwards.
            long startInformationPosition = stream.Position;
            stream.Seek(imageResourceLen, SeekOrigin.Current);

            // startAdditionalPosition marks the byte after the section length, from which both
            // later section-length checks measure.
            long layerAndMaskInfoLen = ReadInt(stream);
            long startAdditionalPosition = stream.Position;

            long globalLayerInfoLength = ReadInt(stream);
            long withoutFinalMaskPastLength = 0;

            // Each layer record here mirrors LoadLayers, except that tagged blocks are dispatched
            // in this method.
            int layerCounts = ReadShort(stream);
            for (int i = 1; i <= layerCounts; i++)
            {
                long top = ReadInt(stream);
                long left = ReadInt(stream);
                long bottom = ReadInt(stream);
                long right = ReadInt(stream);
                int channelCount = ReadShort(stream);
                List<long> data = new List<long>();
                for (int j = 1; j <= channelCount; j++)
                {
                    int channelID = ReadShort(stream);
                    long lengthOfChannel = ReadInt(stream);
                    data.Add(lengthOfChannel);
                    withoutFinalMaskPastLength += lengthOfChannel;
                }
                //blend mode signature，固定值8BIM
                byte[] bytes = new byte[4];
                stream.Read(bytes, 0, 4);
                string blendModeSignature = Encoding.Default.GetString(bytes);
                //blend mode key
                byte[] keys = new byte[4];
                stream.Read(keys, 0, 4);
                string blendModeKey = Encoding.Default.GetString(keys);
                //图层透明度，0为完全透明，255为不透明
                stream.Seek(4, SeekOrigin.Current);
                //Extra data field
                long lengthofExtraData = ReadInt(stream);

                long pastExtraDataPosition = stream.Position;

                //图层蒙版数据
                long lengthOfLayerMaskData = ReadInt(stream);
                stream.Seek(lengthOfLayerMaskData, SeekOrigin.Current);
                //图层混合数据
                long lengthOfLayerBlendData = ReadInt(stream);
                stream.Seek(lengthOfLayerBlendData, SeekOrigin.Current);
                //图层名称
                long pastLayerNamePosition = stream.Position;
                int layerNameLength = stream.ReadByte();
                byte[] nameBytes = new byte[layerNameLength];
                stream.Read(nameBytes, 0, layerNameLength);
                string layerName = Encoding.Default.GetString(nameBytes);
                //Padding
                long name_size = stream.Position - pastLayerNamePosition;
                int padding2_0 = Convert.ToInt32(name_size) % 4;
                if (padding2_0 != 0)
                {
                    stream.Seek(4 - padding2_0, SeekOrigin.Current);
                }

                //additional layer information segmentation
                while (stream.Position - pastExtraDataPosition < lengthofExtraData)
                {
                    //Signature signature，固定值8BIM
                    byte[] _signature = new byte[4];
                    // Inside the extra data, each block is signature, key and length; the
                    // signature is not checked here.
                    stream.Read(_signature, 0, 4);
                    string signature = Encoding.Default.GetString(_signature);

                    //key
                    byte[] _key = new byte[4];
                    stream.Read(_key, 0, 4);
                    string key = Encoding.Default.GetString(_key);

                    long length = ReadInt(stream);

                    // position is taken after the length field, so position + length is the
                    // block's end.
                    long position = stream.Position;
                    // An odd length is rounded up to even before skipping, e.g. 13 becomes 14.
                    if (length % 2 == 1) length += 1;
                    Console.WriteLine("附加图层标签： " + key);
                    switch (key)
                    {
                        case "tySh":
                            JumpStreamWithPadding(stream,length);
                            break;

                        //文字键值开始,TySh

                        case "TySh":
                            // Same text-block layout as in LoadLayerInfo: version, 48 skipped
                            // bytes, versions, text descriptor, warp descriptor, 32 trailing
                            // bytes.
                            int version1 = ReadShort(stream);

                            //Transform Information
                            stream.Seek(48, SeekOrigin.Current);

                            int version2 = ReadShort(stream);

                            /*Text Data */

                            int textlength = ReadInt(stream);
                            AnalysisDescriptor(stream);

                            /* warp info */

                            int version3 = ReadShort(stream);

                            int warplength = ReadInt(stream);
                            AnalysisDescriptor(stream);
                            stream.Position += 32;
                            break;
                        //文字键值结束

                        //图层Unicode名称
                        case "luni":
                            // Reads the Unicode layer name and prints it.
                            string newName = GetUnicodeString(stream);
                            Console.WriteLine(newName);

                            break;
                        //图层ID
                        case "lyid":
                            int layerID = ReadInt(stream);
                            break;
                        //图层唯一名称
                        case "lnsr":
                            string uniqueName = GetDefaultString(stream);
                            break;
                        //图层混合范围
                        case "clbl":
                            JumpStreamWithPadding(stream, length);
                            break;
                        //图层效果参数
                        case "infx":
                            JumpStreamWithPadding(stream, length);
                            break;
                        //Knockout setting
                        case "knko":
                            JumpStreamWithPadding(stream, length);
                            break;
                        //图层保护信息
                        case "lspf":
                            JumpStreamWithPadding(stream, length);
                            break;
                        //图层颜色
                        case "lclr":
                            JumpStreamWithPadding(stream, length);
                            break;
                        //图层效果
                        case "shmd":
                            // Each effect entry is two 4-byte codes, 4 skipped bytes and a
                            // length-prefixed body, all skipped except the lengths.
                            int count = ReadInt(stream);
                            for (int itemCounts = 1; itemCounts <= count; itemCounts++)
                            {
                                string blendModeKey1 = GetDefaultString(stream);
                                string sign = GetDefaultString(stream);
                                stream.Position += 4;
                                int itemLength = ReadInt(stream);
                                stream.Seek(itemLength, SeekOrigin.Current);
                            }
                            break;
                        //图层参考点
                        case "fxrp":
                            JumpStreamWithPadding(stream, length);
                            break;
                        default:
                            JumpStreamWithPadding(stream, length);
                            break;

                    }
                    //尝试跳到下一个块的位置
                    if (length + position != stream.Position)
                    {
                        // Resynchronizes to the recorded block end whenever a case read more or
                        // fewer bytes than the block length.
                        stream.Position = length + position;
                    }
                }
            }
            // The current offset plus the summed channel-data lengths is compared with the layer
            // info length; if it still falls short, the stream jumps to the end of that section.
            if (stream.Position + withoutFinalMaskPastLength - startAdditionalPosition < globalLayerInfoLength)
                stream.Position = startAdditionalPosition + globalLayerInfoLength;
            

            // The global mask is skipped by its length.
            long globalMaskLength = ReadInt(stream);
            stream.Seek(globalMaskLength, SeekOrigin.Current);
            // Blocks are read only when the section length exceeds the layer info and mask
            // lengths.
            if (globalMaskLength + globalLayerInfoLength < layerAndMaskInfoLen)
            {
                // Tagged blocks are read until the offset from startAdditionalPosition reaches the
                // section length.
                while (stream.Position - startAdditionalPosition < layerAndMaskInfoLen)
                {
                    //Signature signature，固定值8BIM
                    string signature = GetDefaultString(stream);

                    //key
                    string key = GetDefaultString(stream);

                    long position = stream.Position;
                    long length = ReadInt(stream);

                    // A text block here is read up to its text descriptor, and then the stream is
                    // set to position + length, with position taken before the length field.
                    if (key == "TySh")
                    {
                        Console.WriteLine("发现附加图层之文本图层");
                        int version1 = ReadShort(stream);

                        //Transform Information
                        stream.Seek(48, SeekOrigin.Current);

                        int version2 = ReadShort(stream);

                        /*Text Data */

                        int textlength = ReadInt(stream);
                        AnalysisDescriptor(stream);
                        stream.Seek(position + length, SeekOrigin.Begin);

                    }

                    // For "Txt2" a further 4-byte length and that many bytes are read as text and
                    // printed; for every other key, including "TySh", the else branch advances
                    // length bytes from the current position.
                    if (key == "Txt2")
                    {
                        int textlength = ReadInt(stream);
                        string content = GetDefaultString(stream,textlength);
                        Console.WriteLine(content);
                    }
                    else
                    {
                        stream.Seek(length, SeekOrigin.Current);
                    }
                    // An odd block length is followed by one pad byte.
                    if (length % 2 == 1)
                        stream.Position += 1;
                }
            }


        }
        #endregion

        #region BinaryReader
        /// <summary>
        /// Reads the same header through a BinaryReader, then loops over image resource records and
        /// reads the layer and mask lengths and the layer count.
        /// </summary>
        private void Parse(BinaryReader reader)
        {
            PSDHeader header = new PSDHeader();

            byte[] tempBytes = reader.ReadBytes(4);
            header.signature = Encoding.Default.GetString(tempBytes);
            header.version = reader.ReadInt16();
            header.reserved1 = reader.ReadInt16();
            header.reserved2 = reader.ReadInt16();
            header.reserved3 = reader.ReadInt16();
            header.number_of_channels = reader.ReadInt16();
            header.height_of_image = reader.ReadInt32();
            header.width_of_image = reader.ReadInt32();
            header.depth = reader.ReadInt16();
            header.color_mode = reader.ReadInt16();

            //Color mode data
            int tmp = reader.ReadInt32();
            // CheckLength throws before ReadBytes when the color mode length runs past the end of
            // the stream.
            CheckLength(reader.BaseStream, tmp);
            reader.ReadBytes(tmp);
            //Image resource
            long imageResourceLen = reader.ReadInt32();
            if (imageResourceLen > 0)
            {
                long actualImageResourceSize = imageResourceLen;
                // The loop bound is imageResourceLen, and each pass reads one full resource
                // record.
                for (int i = 1; i <= imageResourceLen; i++)
                {
                    PSDImageResource psdIR = new PSDImageResource();

                    byte[] ImageResourceSignature = reader.ReadBytes(4);
                    psdIR.signature = Encoding.Default.GetString(ImageResourceSignature);
                    psdIR.UniqueID = reader.ReadInt16();
                    psdIR.nNameSize = reader.ReadByte();

                    byte[] ImageResourceName = reader.ReadBytes(psdIR.nNameSize);
                    psdIR.name = Encoding.Default.GetString(ImageResourceName);

                    // When the name length is odd, one more byte is read.
                    if (psdIR.nNameSize % 2 == 1)
                    {
                        int val = reader.ReadByte();
                    }
                    psdIR.nResourceSize = reader.ReadInt32();
                    if (psdIR.nResourceSize > 0)
                    {
                        CheckLength(reader.BaseStream, psdIR.nResourceSize);
                        // Resource data is skipped in whole even units: a size of 5 reads 6 bytes
                        // and a size of 4 reads 4.
                        if (psdIR.nResourceSize % 2 == 0)
                            reader.ReadBytes((int)psdIR.nResourceSize);
                        else
                            reader.ReadBytes((int)psdIR.nResourceSize + 1);
                    }

                }
            }
            // The section lengths and layer count are read, but no layer records are decoded here.
            long layerAndMaskInfo = reader.ReadInt32();
            long globalLayerInfoLength = reader.ReadInt32();

            int layerCounts = reader.ReadInt16();
            for (int i = 1; i <= layerCounts; i++)
            {
            }

            return;
        }
        #endregion
    }
}
