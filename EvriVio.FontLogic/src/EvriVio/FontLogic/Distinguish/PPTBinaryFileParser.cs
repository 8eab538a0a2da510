/*
 * Collects the names of the fonts used in a binary PowerPoint file into FontInfo. The base
 * constructor parses the compound file, and this constructor then calls ReadCurrentUser. That
 * method either follows the Current User atom to the latest UserEditAtom, its persist directory
 * and the DocumentContainer, or, when the atom's type is not 0x0FF6, scans the PowerPoint Document
 * stream for a record of type 0x03E8. Both paths end in ReadDocumentContainer, which descends to
 * the font collection, where GetFont adds each font-entity name. Every record is read as an 8-byte
 * header: 2 bytes of version/instance, 2 bytes of type and a 4-byte length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Packaging;
using System.IO;

namespace EvriVio.FontLogic.Distinguish
{
    public class PPTBinaryFileParser : OfficeBinaryFileParser
    {

        /// <summary>
        /// The stream is closed once reading is done. Afterwards, the four listed names are removed
        /// from FontInfo, whatever added them.
        /// </summary>
        public PPTBinaryFileParser(string filePath):base(filePath)
        {
            ReadCurrentUser(_stream);
            _stream.Close();
            _stream.Dispose();
            FontInfo.Remove("+mn-lt");
            FontInfo.Remove("+mj-lt");
            FontInfo.Remove("+mn-ea");
            FontInfo.Remove("+mj-ea");
        }
        /// <summary>
        /// Ignores null or empty names and names already present, so FontInfo holds each name once.
        /// </summary>
        private void Add(string fontname)
        {
            if (string.IsNullOrEmpty(fontname)) return;
            if (!FontInfo.Contains(fontname))
            {
                FontInfo.Add(fontname);
            }
        }

        /// <summary>
        /// Reads entries until totalLength bytes past the start have been consumed. It returns the
        /// first offset whose persist id equals docPersistIdRef; if none matches, indexing the
        /// empty list throws.
        /// </summary>
        private long ReadPersistDirectoryEntry(FileStream stream, long totalLength,string docPersistIdRef)
        {
            long totalpos = stream.Position;

            List<long> offsets = new List<long>();
            long docPersistId = Convert.ToInt64(docPersistIdRef, 16);

            while (stream.Position - totalpos < totalLength)
            {
                string uiHex = ReadToHex(stream,4);

                // The 32-bit entry header packs a 12-bit count above a 20-bit first id: "00300001"
                // gives cPersist 3 and persistIdSeed 1, so the three offsets that follow belong to
                // ids 1, 2 and 3.
                long persistIdSeed = Convert.ToInt64(uiHex.Substring(3, 5), 16);
                long cPersist = Convert.ToInt64(uiHex.Substring(0, 3), 16);

                for (var i = 0; i < cPersist; i++)
                {
                    long lOffset = ReadInt(stream);
                    if (persistIdSeed + i == docPersistId)
                    {
                        offsets.Add(lOffset);
                    }
                }
            }
            return offsets[0];
        }

        /// <summary>
        /// 读取persistdirectoryatom 返回文档开始偏移
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="offset"></param>
        /// <param name="docPersistIdRef"></param>
        /// <returns></returns>
        private long ReadPersisDirectoryAtom(FileStream stream, long offset, string docPersistIdRef)
        {
            // offset is already a file position. The 8-byte header is read here, and its length r
            // bounds the entry scan.
            stream.Seek(offset, SeekOrigin.Begin);

            string v = ReadToHex(stream, 2);

            string t = ReadToHex(stream, 2);

            long r = ReadInt(stream);

            return ReadPersistDirectoryEntry(stream, r, docPersistIdRef);

        }
        /// <summary>
        /// 读取字体嵌入相关信息
        /// </summary>
        /// <param name="stream"></param>
        private void ReadFontEmbedDataBlob(FileStream stream)
        {
            // Skips one whole record by its length.
            string version = ReadToHex(stream, 2);
            string ins = ReadToHex(stream, 2);
            long len = ReadInt(stream);
            stream.Position += len;
        }

        /// <summary>
        /// 获取字体
        /// </summary>
        /// <param name="stream"></param>
        private void GetFont(FileStream stream)
        {
            string version = ReadToHex(stream, 2);
            // Despite its name, this holds the record type from the header's second 2 bytes.
            string ins = ReadToHex(stream, 2);
            long len = ReadInt(stream);
            Console.WriteLine(len.ToString("X8"));
            // Records of any other type are skipped by their length.
            if (ins.PadLeft(4, '0') != "0FB7")
            {
                stream.Position += len;
                return;
            }
            // 64 name bytes, the charset byte and 3 more bytes make up the 68-byte body of a font
            // entity.
            string fontname = GetUnicodeString(stream, 64);
            int charset = stream.ReadByte();
            stream.Position += 3; //fixlengthFont Pitchandfamily tt
            Add(fontname);
        }
        private void ReadFontCollectionContainer(FileStream stream)
        {
            string version = ReadToHex(stream, 2);
            string ins = ReadToHex(stream, 2);
            long len = ReadInt(stream);
            long totalpos = stream.Position;

            // Each GetFont call consumes one child record, until the container's length is used
            // up.
            while (stream.Position - totalpos < len)
            {
                GetFont(stream);
            }
        }
        private void ReadDocumentTextInfoContainer(FileStream stream)
        {
            string version = ReadToHex(stream, 2);
            string ins = ReadToHex(stream, 2);
            long len = ReadInt(stream);
            // A leading record of type 0x0409 is skipped by its length, and the header after it is
            // read in its place.
            if (ins.PadLeft(4, '0') == "0409")
            {
                stream.Position += len;  //skip extension
                version = ReadToHex(stream, 2);
                ins = ReadToHex(stream, 2);
                len = ReadInt(stream);
            }

            if (ins.PadLeft(4, '0') == "03F2")
            {
                // The 4 skipped bytes and the length len1 are the header of the first child
                // record. Skipping len1 passes its body, so the next header read belongs to the
                // font collection.
                stream.Position += 4; //skip SSSlideInfoAtm
                long len1 = ReadInt(stream);
                stream.Position += len1; //skip SummaryID
                ReadFontCollectionContainer(stream);
            }
        }
        private void ReadExObjListContainer(FileStream stream)
        {
            // Skips one whole record by its length.
            string version = ReadToHex(stream, 2);
            string ins = ReadToHex(stream, 2);
            long len = ReadInt(stream);
            stream.Position += len;
        }
        /// <summary>
        /// 读取文档 PPS文档开始的dataffer
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="offset"></param>
        private void ReadDocumentContainer(FileStream stream, long offset)
        {
            //定位到相对流offset
            stream.Seek(offset, SeekOrigin.Begin);

            //开始读
            string version = ReadToHex(stream, 2);
            string ins = ReadToHex(stream, 2);
            // After the header, 48 bytes are skipped, so the next record read is expected to be
            // the text-info container.
            long len = ReadInt(stream);
            stream.Position += 48; //Skip SlideSize RoundTripSlideSize DocInfoList
            ReadDocumentTextInfoContainer(stream);

        }

        /// <summary>
        /// 读取最近修改偏移量
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="offset"></param>
        private void ReadUserEditAtom(FileStream stream,long offset)
        {
            //转换
            DirectoryEntry directoryEntry = Directories.First(a => a.DirName.Contains("PowerPoint Document"));

            // First throws if no directory name contains "PowerPoint Document". pos is the file
            // position of the stream's first sector.
            long pos = GetStartPositionOfTotal(directoryEntry.SectorID);

            // Only the offset check below reads pdirOffsetInFile; the seeks follow the sector chain.
            long pdirOffsetInFile = pos + offset;

            // offset is relative to the PowerPoint Document stream, so it is mapped through that
            // stream's sector chain.
            stream.Seek(GetStartPositionOfTotal(directoryEntry.SectorID, offset), SeekOrigin.Begin);

            //读入头
            RecordHeader recordheader = new RecordHeader();
            recordheader.recVerInstance = ReadShort(stream);
            recordheader.recType = ReadShort(stream);
            recordheader.recLen = ReadInt(stream);


            //跳到 offsetLastEdit 准备开始取值
            stream.Position += 4; //lastSlideID

            stream.Position += 2; //version

            string minorVersion = ReadToHex(stream, 1);
            string majorVersion = ReadToHex(stream, 1);
            // Both offsets are relative to the PowerPoint Document stream.
            long offsetLastEdit = ReadInt(stream);
            long offsetPersistDirectory = ReadInt(stream);

            // With SectorID 10 and 512-byte sectors, pos is 5632; for offset 3000 the limit is
            // 8632, so an offsetPersistDirectory of 2900 passes when offsetLastEdit is below 2900.
            if (offsetPersistDirectory > offsetLastEdit && offsetPersistDirectory < pdirOffsetInFile)
            {
                // The persist id of the document, kept as hex text so that
                // ReadPersistDirectoryEntry can convert it and match against it.
                string docPersistIdRef = ReadToHex(stream, 4);
                long bit1 = ReadInt(stream);
                int cPersist = ReadShort(stream);
                stream.Position += 2; //cptlastslideview  例如不改变页数的样式调整等
                long pIdRef = ReadInt(stream);
                // The persist directory's offset and the document start it returns are both
                // stream-relative, so both go through the sector chain.
                long start = ReadPersisDirectoryAtom(stream, GetStartPositionOfTotal(directoryEntry.SectorID, offsetPersistDirectory), docPersistIdRef);

                ReadDocumentContainer(stream, GetStartPositionOfTotal(directoryEntry.SectorID, start));
            }
            else
            {
                throw new Exception("UserEditAtom的offsetPersistDirectory非法");
            }

        }
        /// <summary>
        /// 读
        /// </summary>
        /// <param name="stream"></param>
        void ReadCurrentUser(FileStream stream)
        {
            // First throws if no entry name contains "Current User". The atom is read onward from
            // the file position of the stream's first sector.
            DirectoryEntry directoryEntry = Directories.First(a => a.DirName.Contains("Current User"));

            long pos = GetStartPositionOfTotal(directoryEntry.SectorID);

            //开始读取正文部分
            stream.Seek(pos, SeekOrigin.Begin);

            RecordHeader recordheader = new RecordHeader();
            recordheader.recVerInstance = ReadShort(stream);

            Console.WriteLine(recordheader.recVerInstance.ToString("X8"));

            recordheader.recType = ReadShort(stream);

            Console.WriteLine(recordheader.recType.ToString("X8"));

            // For a recType of 0x0FF6, ToString("X4") gives "0FF6".
            if (recordheader.recType.ToString("X4") != "0FF6")
            {
                //有些非标准的PPT没有这个ID
                ReadPPTDocument(stream);
            }
            else
            {
                recordheader.recLen = ReadInt(stream);

                // Taken after recLen, so size is compared against the bytes counted from the size
                // field onward.
                long position = stream.Position;

                long size = ReadInt(stream);

                long headerToken = ReadInt(stream);

                long offsetToCurrentEdit = ReadInt(stream); //User Edit

                int lenUserName = ReadShort(stream);

                string docFileVersion = ReadToHex(stream, 2);
                string majorVersionNumber = ReadToHex(stream, 1);
                string minorVersionNumber = ReadToHex(stream, 1);

                stream.Position += 2; //unused fixed as 0x0000

                // The ANSI user name is lenUserName bytes long.
                string ansiUserName = GetDefaultString(stream, lenUserName);


                string relVersion = ReadToHex(stream, 4);



                // The Unicode name is read only when size leaves room after the ANSI fields; it is
                // two bytes per character, hence lenUserName * 2.
                if (stream.Position - position < size)
                {
                    string unicodeUserName = GetUnicodeString(stream, lenUserName * 2);
                }

                ReadUserEditAtom(stream, offsetToCurrentEdit);
            }
        }


        private RecordHeader ReadRecordHeader(FileStream stream)
        {
            // Reads the 8-byte header; in little-endian mode each field is byte-swapped.
            RecordHeader recordheader = new RecordHeader();
            recordheader.recVerInstance = ReadShort(stream);
            Console.WriteLine(recordheader.recVerInstance.ToString("X8"));
            recordheader.recType = ReadShort(stream);
            Console.WriteLine(recordheader.recType.ToString("X8"));
            recordheader.recLen = ReadInt(stream);
            return recordheader;
        }
        /// <summary>
        /// 读取非标准office格式文档
        /// </summary>
        /// <param name="stream"></param>
        private void ReadPPTDocument(FileStream stream)
        {
            // Scans the PowerPoint Document stream record by record from the file position of its
            // first sector.
            DirectoryEntry directoryEntry = Directories.First(a => a.DirName.Contains("PowerPoint Document"));
            long pos = GetStartPositionOfTotal(directoryEntry.SectorID);

            stream.Seek(pos, SeekOrigin.Begin);

            // Bounded by the stream length, measured from pos.
            while (stream.Position - pos < directoryEntry.StreamLength)
            {
                RecordHeader recordheader = ReadRecordHeader(stream);
                Console.WriteLine(recordheader.recType.ToString("X2").PadLeft(4, '0'));
                // A long of 0x3E8 formats as "3E8", and PadLeft turns it into "03E8".
                if (recordheader.recType.ToString("X2").PadLeft(4, '0') == "03E8")
                {
                    // Steps back the 8 header bytes, because ReadDocumentContainer seeks to the
                    // record start and reads the header again.
                    ReadDocumentContainer(stream, stream.Position - 8);
                    break;
                }
               stream.Position += recordheader.recLen;
            }
        }
        /// <summary>
        /// Shadows the base class's RecordHeader of the same shape; this is the type this class's
        /// methods create.
        /// </summary>
        public class RecordHeader
        {
            public long recVerInstance { get; set; }
            public long recType { get; set; }
            public long recLen { get; set; }
        }
    }

}
