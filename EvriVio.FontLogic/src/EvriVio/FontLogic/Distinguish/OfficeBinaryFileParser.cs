/*
 * Reads a Compound File Binary (OLE2) container and builds its sector tables and the list of its
 * directory entries. The constructor opens the file for reading and runs Parse. Parse reads the
 * header fields, then fills _msatIDList from the header's 109 slots and any DIFAT chain. It then
 * expands that list into the sector allocation table _satIDList, walks the directory chain into
 * Directories, and finally fills the short-sector table. The stream stays open in _stream so that
 * derived parsers can go on reading it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace EvriVio.FontLogic.Distinguish
{
    public class OfficeBinaryFileParser : FileDistinguish
    {
        /// <summary>
        /// Left open after construction; a derived class reads from it and is responsible for
        /// closing it.
        /// </summary>
        protected FileStream _stream;
        /// <summary>
        /// Stays false until Parse reads the byte-order field, so the version fields before it are
        /// read big-endian. After that, the FileStream overloads of ReadShort, ReadInt and
        /// ReadToHex reverse the bytes whenever this is true.
        /// </summary>
        bool _isLittleEndian = false;


        /// <summary>
        /// Number of SAT sectors from the header; GetMsatIDs throws unless the list it collects has
        /// exactly this many entries.
        /// </summary>
        int _countOfMSATSecotor = 0;

        int _countOfSSAT = 0;
        int _countOfDiFat = 0;

        /// <summary>
        /// Entry n holds the sector that follows sector n in its chain; -2 ends a chain.
        /// </summary>
        List<long> _satIDList = new List<long>();
        List<long> _ssatIDList = new List<long>();
        List<long> _msatIDList = new List<long>();

        public List<DirectoryEntry> Directories { get;set; } = new List<DirectoryEntry>();

        /// <summary>
        /// These defaults are replaced by Parse, which computes both sizes from the shift fields in
        /// the header.
        /// </summary>
        int _standardSecotrLength = 512;
        int _standardShortSectorLength = 64;

        /// <summary>
        /// Opening first with FileShare.Read; if that throws (for example, because another process
        /// holds the file open for writing), it retries with FileShare.ReadWrite.
        /// </summary>
        public OfficeBinaryFileParser(string filePath)
        {
            FileStream stream;
            try
            {
                stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch
            {
                stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            _stream = stream;
            Parse(stream);
       }

        /// <summary>
        /// Returns the first byte that is not a space, newline or tab. At end of stream, ReadByte's
        /// -1 is cast to 0xFF, which also ends the loop.
        /// </summary>
        protected byte SkipWhitespaces(System.IO.Stream stream)
        {
            byte b;
            do
            {
                b = (byte)stream.ReadByte();
            } while (b == (byte)' '  // space
                 || b == (byte)'\n' // return
                 || b == (byte)'\t' // tab
                 );
            return b;
        }
        /// <summary>
        /// Reads a fixed-size field, strips its trailing padding and decodes the rest as UTF-16.
        /// </summary>
        protected string GetUnicodeString(System.IO.Stream stream, int length)
        {
            var bytes = new byte[length];

            stream.Read(bytes, 0, length);
            var vb = bytes.ToList();
            // Strips trailing spaces, newlines, tabs and zero bytes. For "Root" stored as
            // R\0o\0o\0t\0 followed by zeros, this also removes the \0 after 't', leaving 7 bytes.
            for (int i = length - 1; i >= 0; i--)
            {
                if (vb[i] == ' ' || vb[i] == '\n' || vb[i] == '\t')
                {
                    vb.RemoveAt(i);
                }
                else if (vb[i] == '\0') //UTF16字符串，以2个0为结尾，需要判断与去掉
                {
                    vb.RemoveAt(i);
                }

                else
                {
                    break;
                }

            }

            // Restores an even byte count; in the example above, the 7 bytes become 8 again,
            // ending with the zero high byte of 't'.
            if (vb.Count % 2 == 1) vb.Add(0);
            // Cuts the list at the first two-byte unit that is zero. After RemoveRange, the loop
            // condition fails and the loop ends.
            for (int i = 0; i <= vb.Count - 2; i += 2)
            {
                var v = vb[i] << 8 | vb[i+1];
                if (v == 0)
                {
                    vb.RemoveRange(i, vb.Count - i);
                }
            }
           return Encoding.Unicode.GetString(vb.ToArray(), 0, vb.Count);
 
        }
        /// <summary>
        /// Trims the field the same way as GetUnicodeString, pads an odd count with a zero, and
        /// decodes it with the platform default encoding.
        /// </summary>
        protected string GetDefaultString(System.IO.Stream stream, int length)
        {
            var bytes = new byte[length];
            stream.Read(bytes, 0, length);
            var vb = bytes.ToList();
            for (int i = length - 1; i >= 0; i--)
            {
                if (vb[i] == ' ' || vb[i] == '\n' || vb[i] == '\t')
                {
                    vb.RemoveAt(i);
                }
                else if (vb[i] == '\0') //UTF16字符串，以2个0为结尾，需要判断与去掉
                {
                    vb.RemoveAt(i);
                }

                else
                {
                    break;
                }

            }
            if (vb.Count % 2 == 1) vb.Add(0);
            return Encoding.Default.GetString(vb.ToArray());

        }

        /// <summary>
        /// Returns -1 when fewer than 2 bytes remain, which is the same value a stored 0xFFFF
        /// gives. For bytes 02 00, big-endian order yields 0x0200, while little-endian mode
        /// reverses them and yields 0x0002.
        /// </summary>
        protected short ReadShort(FileStream stream)
        {
            var bytes = new byte[2];
            if (stream.Read(bytes, 0, bytes.Length) < bytes.Length)  return -1;

            if (_isLittleEndian)
                Array.Reverse(bytes);

            return (short)((bytes[0] << 8) | bytes[1]);
        }

        /// <summary>
        /// Always reads big-endian and ignores _isLittleEndian. This overload is chosen only when
        /// the argument's static type is Stream, not FileStream.
        /// </summary>
        protected short ReadShort(System.IO.Stream stream)
        {
            var bytes = new byte[2];
            if (stream.Read(bytes, 0, bytes.Length) <  bytes.Length) return -1;

           return (short)((bytes[0] << 8) | bytes[1]);
        }

        /// <summary>
        /// A short read returns -1, the same value as a stored 0xFFFFFFFF. The loops below treat -1
        /// as their stop marker in both cases.
        /// </summary>
        protected int ReadInt(FileStream stream)
        {
            var bytes = new byte[4];

            if (stream.Read(bytes, 0, bytes.Length) < bytes.Length)  return -1;

            if (_isLittleEndian)
                Array.Reverse(bytes);

            return (int)((bytes[0] << 24) | (bytes[1] << 16) | (bytes[2] << 8) | bytes[3]);
        }
        /// <summary>
        /// Static and always big-endian, like the Stream overload of ReadShort.
        /// </summary>
        protected static int ReadInt(System.IO.Stream stream)
        {
            var bytes = new byte[4];

            if (stream.Read(bytes, 0, bytes.Length) < bytes.Length) return -1;

            return (int)((bytes[0] << 24) | (bytes[1] << 16) | (bytes[2] << 8) | bytes[3]);
        }

        /// <summary>
        /// In little-endian mode the whole buffer is reversed, so the hex text reads as the number:
        /// the bytes E8 03 become "03E8". A short read leaves zero bytes in the buffer.
        /// </summary>
        protected string ReadToHex(FileStream stream, int bytelength)
        {
            var bytes = new byte[bytelength];
            stream.Read(bytes, 0, bytelength);
            if (_isLittleEndian)
                Array.Reverse(bytes);
            StringBuilder result = new StringBuilder();

            for (int i = 0; i < bytelength; i++)
            {
                result.Append(bytes[i].ToString("X2"));
            }
            return result.ToString();

        }

        /// <summary>
        /// The header takes the first 512 bytes and sector 0 follows it; with 512-byte sectors, sid
        /// 3 starts at 512 + 1536 = 2048.
        /// </summary>
        protected long GetStartPositionOfTotal(long sid)
        {
            return 512 + _standardSecotrLength * sid;
        }

        /// <summary>
        /// File position of a byte offset within the stream whose sector chain starts at sid: the
        /// chain is followed, since a stream's sectors need not lie one after another.
        /// </summary>
        protected long GetStartPositionOfTotal(long sid, long offset)
        {
            // With 512-byte sectors, an offset of 1300 selects the chain's third sector (1300 /
            // 512 = 2) and adds 1300 % 512 = 276 within it.
            long sector = GetDirIDList(sid)[(int)(offset / _standardSecotrLength)];
            return GetStartPositionOfTotal(sector) + offset % _standardSecotrLength;
        }


        /// <summary>
        /// 获取SAT扇区链
        /// </summary>
        /// <param name="stream"></param>
        private void GetSatIDs(FileStream stream)
        {

            //可用MSAT获取SAT链
            //获取下面这个列表 _satIDList
            for (var i = 0; i < _msatIDList.Count; i++)
            {
                //由HeadSector 扇区偏移
                stream.Seek(512 + _standardSecotrLength * _msatIDList[i], SeekOrigin.Begin);

                // Each MSAT-listed sector is read as 128 four-byte SAT entries.
                for (var j = 0; j < 128; j++)
                {
                    _satIDList.Add(ReadInt(stream));
                }
            }
        }

        /// <summary>
        /// 获取Msat列表相关
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="difatFirstsectorID"></param>
        private void GetMsatIDs(FileStream stream, long difatFirstsectorID)
        {
            // Offset 76 is where the header's array of 109 MSAT entries begins.
            stream.Seek(76, SeekOrigin.Begin);

            if (_countOfMSATSecotor > 0)
            {
                GetFirst109SectorID(stream);
            }
            else
            {
                throw new Exception("_countOfMSATSecotor有错误");
            }

            // A first DIFAT sector of -2 means the header's 109 slots hold the whole list.
            if (_countOfDiFat > 0 && difatFirstsectorID != -2)
            {
                GetLastSectorID(stream, difatFirstsectorID);
            }

            // The collected entries must match the SAT sector count in the header, or parsing
            // stops here with the values in the message.
            if (_msatIDList.Count != _countOfMSATSecotor)
            {
                throw new Exception("有非法数据" + "_msatIDList.Count："+_msatIDList.Count+ ", _countOfMSATSecotor：" + _countOfMSATSecotor + ",_countOfDiFat:" + _countOfDiFat +",difatFirstsectorID:" + difatFirstsectorID);
            }
        }



        /// <summary>
        /// 文件头中的前109个扇区号
        /// </summary>
        /// <param name="stream"></param>
        private void GetFirst109SectorID(FileStream stream)
        {
            // Stops at the first -1, which is either an unused slot or the end of the file.
            for (var i = 0; i < 109; i++)
            {
                long sectorid = ReadInt(stream);
                if (sectorid == -1) return;
                _msatIDList.Add(sectorid);
            }

        }


        /// <summary>
        /// 获取文档流较大情况下的MSAT其他的扇区链
        /// 所有的文档流达到这个限制才会出现这种情况。所以并不是所有文档都有这个情况。 
        /// DIFAT第一个扇区号
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="difatFirstsectorID"></param>
        private void GetLastSectorID(FileStream stream, long difatFirstsectorID)
        {
            long startid = difatFirstsectorID;
            try
            {
                while (true)
                {
                    // Each DIFAT sector holds (sector length - 4) / 4 entries, for example 127 at
                    // 512 bytes. Its last 4 bytes hold the next DIFAT sector, which is read after
                    // the loop.
                    long startpos = 512 + _standardSecotrLength * startid;
                    //seek到DIFAT
                    stream.Seek(startpos, SeekOrigin.Begin);
                    for (var j = 0; j < (_standardSecotrLength - 4) / 4; j++)
                    {
                        long nextsectorid = ReadInt(stream);

                        if ( nextsectorid == -1) return ;

                        _msatIDList.Add(nextsectorid);
                    }
                    startid = ReadInt(stream);
                    if (startid == -1) return ;
                }
            }
            catch (Exception ex)
            {
                // Any failure while walking the chain is rethrown with the current sector and the
                // sizes involved, so the message shows where the walk stopped.
                throw new Exception("startid：" + startid
                    + ", _standardSecotrLength:" + _standardSecotrLength
                    + ", _countOfDiFat:" + _countOfDiFat
                    + "其他信息" + ex.ToString()
                    );
            }
        }

        /// <summary>
        /// Follows _satIDList from firstsectorID until -2 and returns the sectors in chain order;
        /// if sat[1] = 5 and sat[5] = -2, starting at 1 gives [1, 5]. The SAT must already be
        /// filled.
        /// </summary>
        private List<long> GetDirIDList(long firstsectorID)
        {
            long startid = firstsectorID;
            List<long> dirIDList = new List<long>();
            while (true)
            {
                dirIDList.Add(startid);
                startid = _satIDList[(int)startid];
                if (startid == -2)
                {
                    break;
                }
            }
            return dirIDList;
        }

        private void GetDirectory(FileStream stream, long firstsectorID)
        {
            List<long> dirIDList = GetDirIDList(firstsectorID);

            for (int i = 0; i < dirIDList.Count; i++)
            {
                long startpos = GetStartPositionOfTotal(dirIDList[i]);
                stream.Seek(startpos, SeekOrigin.Begin);

                // Four 128-byte entries per sector: a 64-byte name, 2 bytes of name length, type,
                // color, three 4-byte links, 36 skipped bytes, the start sector, the size and 4
                // more bytes.
                for (int j = 0; j < 4; j++)
                {
                    DirectoryEntry directoryEntry = new DirectoryEntry();

                    directoryEntry.DirName = GetUnicodeString(stream, 64);
                    directoryEntry.DirNameLength = ReadShort(stream);
                    directoryEntry.DirType = stream.ReadByte();
                    directoryEntry.DirColor = stream.ReadByte();
                    directoryEntry.LeftID = ReadInt(stream);
                    directoryEntry.RigthID = ReadInt(stream);
                    directoryEntry.RootID = ReadInt(stream);
                    stream.Position += 16; //clsid
                    stream.Position += 4; //dwStateBits
                    stream.Position += 8; //llCreationTime
                    stream.Position += 8; //llModificationTime

                    directoryEntry.SectorID = ReadInt(stream);
                    directoryEntry.StreamLength = ReadInt(stream);
                    // Skips the 4 bytes that follow the size, so StreamLength holds only its low
                    // 32 bits.
                    stream.Position += 4;

                    // Entries with a zero name length are not added. SID is never filled here.
                    if (directoryEntry.DirNameLength != 0)
                        Directories.Add(directoryEntry);
                }

            }
        }

        /// <summary>
        /// Does nothing when the header reports no short-sector table. It walks the table's SAT
        /// chain and stops at the first -1.
        /// </summary>
        private void GetShortSectorIDList(FileStream stream, long shortFirstsectorID)
        {
            if (_countOfSSAT <= 0) return;

            List<long> shortSectorIDTableInSatList = GetShortSectorIDTableInSatList(shortFirstsectorID);

            for (int i = 0; i < shortSectorIDTableInSatList.Count; i++)
            {
                long startpos = 512 + _standardSecotrLength * shortSectorIDTableInSatList[i];
                stream.Seek(startpos, SeekOrigin.Begin);

                for (int j = 0; j < _standardSecotrLength / 4; j++)
                {
                    long sectorid = ReadInt(stream);
                    if (sectorid == -1) return;
                    _ssatIDList.Add(sectorid);
                }
            }
        }

        /// <summary>
        /// The same SAT chain walk as GetDirIDList.
        /// </summary>
        private List<long> GetShortSectorIDTableInSatList(long shortFirstsectorID)
        {
            long startid = shortFirstsectorID;
            List<long> dirIDList = new List<long>();
            while (true)
            {
                dirIDList.Add(startid);
                startid = _satIDList[(int)startid];
                if (startid == -2)
                {
                    break;
                }
            }
            return dirIDList;
        }

        private void Parse(FileStream stream)
        {
 
            byte[] doc_sig = new byte[8];
            stream.Read(doc_sig, 0, 8);

            // Only the first signature byte is compared.
            if (doc_sig[0].ToString("X2") != "D0")
            {
                throw new Exception("文件格式有误");
            }

            stream.Position += 16; //clsid


            int minorVersion = ReadShort(stream);
            int majorVersion = ReadShort(stream);

            // _isLittleEndian becomes true for any value read here other than 0xfffe.
            int byteOrder = ReadShort(stream);
            if (byteOrder == 0xfffe)
                _isLittleEndian = false;
            else
                _isLittleEndian = true;


            int sectorShift = ReadShort(stream);
            // The sector size is 2 to the power of the shift: 9 gives 512 and 12 gives 4096. The
            // short-sector shift works the same way, so 6 gives 64.
            _standardSecotrLength = Convert.ToInt32(Math.Pow(2, sectorShift));

            int shortSectorShift = ReadShort(stream);
            _standardShortSectorLength = Convert.ToInt32(Math.Pow(2, shortSectorShift));

            // Skipping 10 bytes brings the position to offset 44, where the SAT sector count
            // starts.
            stream.Position += 10; //unused



            _countOfMSATSecotor = ReadInt(stream);
            long firstDirSectorID = ReadInt(stream);

            stream.Position += 4; //transactionSignature

            long limitFileSize = ReadInt(stream);

            long firstSectorIDInSatList = ReadInt(stream);
            _countOfSSAT = ReadInt(stream);

            long difatFirstsectorID = ReadInt(stream);
            _countOfDiFat = ReadInt(stream);


            // The order of the calls below matters: GetSatIDs needs the MSAT, and both the
            // directory walk and the short-table walk index _satIDList.
            stream.Seek(76, SeekOrigin.Begin);
            GetMsatIDs(stream, difatFirstsectorID);
            GetSatIDs(stream);
            GetDirectory(stream, firstDirSectorID);

            if (firstSectorIDInSatList != -2) GetShortSectorIDList(stream, firstSectorIDInSatList);
        }

        /// <summary>
        /// Holds the three fields of an 8-byte record header.
        /// </summary>
        public class RecordHeader
        {
            public long recVerInstance { get; set; }
            public long recType { get; set; }
            public long recLen { get; set; }
        }

        /// <summary>
        /// Filled by GetDirectory from one 128-byte directory entry.
        /// </summary>
        public class DirectoryEntry
        {
            public string DirName { get; set; }
            public int DirNameLength { get; set; }
            public int DirType { get; set; }
            public int DirColor { get; set; }
            public long LeftID { get; set; }
            public long RigthID { get; set; }
            public long RootID { get; set; }
            public long SID { get; set; }
            public long StreamLength { get; set; }
            public long SectorID { get; set; }

        }
    }
}
