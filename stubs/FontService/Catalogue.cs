// Stand-in for the font web service: the font catalogue (catalogue.json) and what is built from it,
// the fonts.sqlite library in the zip the client downloads at its start, and each font's zip holding
// a minimal TrueType file named as the catalogue names the font.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;

namespace EvriVio.Stubs.FontService
{
    public partial class Server
    {
        // The columns of the fonts table in fonts.sqlite, as the client's LocalDB reads them.
        private static readonly string[] Columns = { "fontid", "fontname", "ps_name", "sort_name", "tags", "image", "night_image", "download_url",
            "font_weight", "type", "language", "codeid", "marketing", "is_3d", "is_sell", "has_info", "is_install", "heat", "default_sort", "is_sort_default", "keyword" };

        private JObject _catalogue;
        private List<JObject> _fonts;
        private byte[] _libraryZip, _updateZip;
        private string _libraryMd5, _updateMd5;

        private void LoadCatalogue(string file)
        {
            _catalogue = JObject.Parse(File.ReadAllText(file, Encoding.UTF8));
            _fonts = _catalogue["fonts"].Select(f => (JObject)f).ToList();
            _libraryZip = BuildLibraryZip();
            // The incremental update (data_expire 1) for a library of the current version: no changed rows.
            _updateZip = Zip("update.txt", Encoding.UTF8.GetBytes("[]"));
            using (MD5 md5 = MD5.Create())
            {
                _libraryMd5 = string.Concat(md5.ComputeHash(_libraryZip).Select(b => b.ToString("x2")));
                _updateMd5 = string.Concat(md5.ComputeHash(_updateZip).Select(b => b.ToString("x2")));
            }
        }

        private JObject Font(int id)
        {
            JObject font = _fonts.FirstOrDefault(f => (int)f["fontid"] == id);
            if (font == null) throw new ApiError(40, "字体不存在: " + id);
            return font;
        }

        /// <summary>One font as the client's LanvaVex reads it, its URLs pointing at this stand-in.</summary>
        private JObject FontJson(JObject f)
        {
            JObject json = new JObject();
            foreach (string column in Columns)
                json[column] = f[column] ?? "";
            int id = (int)f["fontid"];
            json["image"] = BaseUrl + "/files/img/" + id + ".png";
            json["night_image"] = BaseUrl + "/files/img/" + id + "_night.png";
            json["download_url"] = BaseUrl + "/files/font/" + f["type"] + "/" + id + ".zip";
            // The client matches tags and marketing as ",id," (tags like '%,101,%', marketing like '%,vip,%').
            json["tags"] = "," + f["tags"] + ",";
            json["marketing"] = "," + f["marketing"] + ",";
            json["has_info"] = "1";
            json["is_install"] = "1";
            json["default_sort"] = 1000 - (int)f["heat"];
            json["is_sort_default"] = "0";
            return json;
        }

        private JArray FontsJson(IEnumerable<int> ids)
        {
            return new JArray(ids.Where(id => _fonts.Any(f => (int)f["fontid"] == id)).Select(id => FontJson(Font(id))));
        }

        /// <summary>fonts.sqlite (tables fonts and keywords) zipped, as the start's full download expects it.</summary>
        private byte[] BuildLibraryZip()
        {
            string db = Path.Combine(Path.GetTempPath(), "fontservice-" + Guid.NewGuid().ToString("N") + ".sqlite");
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + db + ";Pooling=False"))
            {
                connection.Open();
                Execute(connection, "CREATE TABLE fonts (" + string.Join(", ", Columns.Select(c => c + (c == "fontid" ? " INTEGER PRIMARY KEY" : c == "heat" || c == "default_sort" ? " INTEGER" : " TEXT"))) + ")");
                Execute(connection, "CREATE TABLE keywords (keyword TEXT)");
                foreach (JObject font in _fonts)
                {
                    JObject row = FontJson(font);
                    Execute(connection, "INSERT INTO fonts VALUES (" + string.Join(", ", Columns.Select(c => "@" + c)) + ")", Columns.Select(c => (object)row[c].ToString()).ToArray());
                }
                foreach (string keyword in _fonts.Select(f => (string)f["sort_name"]).Concat(_catalogue["classes"].SelectMany(c => c["data"]).Select(t => (string)t["tagname"])).Distinct())
                    Execute(connection, "INSERT INTO keywords VALUES (@keyword)", keyword);
            }
            byte[] zip = Zip("fonts.sqlite", File.ReadAllBytes(db));
            File.Delete(db);
            return zip;
        }

        private static byte[] Zip(string name, byte[] data)
        {
            return Zip(new Dictionary<string, byte[]> { [name] = data });
        }

        private static byte[] Zip(Dictionary<string, byte[]> files)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                    foreach (KeyValuePair<string, byte[]> file in files)
                        using (Stream entry = zip.CreateEntry(file.Key).Open())
                            entry.Write(file.Value, 0, file.Value.Length);
                return ms.ToArray();
            }
        }

        private static void Execute(SqliteConnection connection, string sql, params object[] values)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue(ParamName(sql, i), values[i]);
                command.ExecuteNonQuery();
            }
        }

        private static string ParamName(string sql, int index)
        {
            string rest = sql.Split('@')[index + 1];
            return "@" + new string(rest.TakeWhile(ch => char.IsLetterOrDigit(ch) || ch == '_').ToArray());
        }

        /// <summary>
        /// A font's download: a zip holding its font file under the name the client gives it (ID.type, from
        /// download_url), so that the extracted file is the one the client then looks for.
        /// </summary>
        private byte[] FontZip(string id)
        {
            int fontId;
            if (!int.TryParse(id, out fontId) || !_fonts.Any(f => (int)f["fontid"] == fontId)) return null;
            return Zip(fontId + "." + Font(fontId)["type"], FontFile(Font(fontId)));
        }

        /// <summary>An enterprise user's package (download_url of eVipInfo): the files of the fonts its licence covers.</summary>
        private byte[] EnterpriseZip(string uid)
        {
            if (!_users.Values.Any(u => u.Uid == uid && u.VipType == "evip")) return null;
            return Zip(Ids((string)_catalogue["enterprise"]["font_ids"]).ToDictionary(id => id + "." + Font(id)["type"], id => FontFile(Font(id))));
        }

        /// <summary>
        /// A minimal TrueType file: an sfnt holding only a 'name' table with the font's family (sort_name),
        /// subfamily (the style after the PostScript name's '-'), full name, version and PostScript name, on the
        /// Windows platform, in Chinese (0x0804) where the text is not ASCII, else in English (0x0409).
        /// </summary>
        private byte[] FontFile(JObject font)
        {
            string ps = (string)font["ps_name"];
            int[] ids = { 1, 2, 4, 5, 6 };
            string[] names = { (string)font["sort_name"], ps.Substring(ps.LastIndexOf('-') + 1), (string)font["fontname"], "Version " + _catalogue["version"], ps };
            byte[][] texts = names.Select(Encoding.BigEndianUnicode.GetBytes).ToArray();
            MemoryStream table = new MemoryStream(), sfnt = new MemoryStream();
            void U16(MemoryStream s, long v) { s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
            U16(table, 0); U16(table, ids.Length); U16(table, 6 + 12 * ids.Length);
            for (int i = 0, offset = 0; i < ids.Length; offset += texts[i++].Length)
                foreach (int v in new[] { 3, 1, names[i].All(c => c < 128) ? 0x0409 : 0x0804, ids[i], texts[i].Length, offset })
                    U16(table, v);
            foreach (byte[] text in texts) table.Write(text, 0, text.Length);
            long length = table.Length;
            while (table.Length % 4 != 0) table.WriteByte(0);
            byte[] data = table.ToArray();
            uint sum = 0;
            for (int i = 0; i < data.Length; i += 4) sum += (uint)(data[i] << 24 | data[i + 1] << 16 | data[i + 2] << 8 | data[i + 3]);
            // version 1.0, one table (searchRange 16, entrySelector 0, rangeShift 0), then its record: tag, checksum, offset, length
            foreach (int v in new[] { 1, 0, 1, 16, 0, 0 }) U16(sfnt, v);
            sfnt.Write(Encoding.ASCII.GetBytes("name"), 0, 4);
            foreach (long v in new long[] { sum, 28, length }) { U16(sfnt, v >> 16); U16(sfnt, v); }
            sfnt.Write(data, 0, data.Length);
            return sfnt.ToArray();
        }

        /// <summary>The screening conditions: the catalogue's tag classes, one tab a class and the member tab (tag vip).</summary>
        private JObject Conditions()
        {
            JArray classes = (JArray)_catalogue["classes"].DeepClone();
            foreach (JObject tag in classes.SelectMany(c => c["data"]))
                tag["ids"] = string.Join(",", FontsWithTag((string)tag["tagid"]));
            return new JObject
            {
                ["tag_version"] = _catalogue["tag_version"],
                ["tags"] = classes,
                ["show_list"] = new JArray(classes.Select(c => c["data"][0]).Select(t => new JObject { ["tagid"] = t["tagid"], ["tagname"] = t["tagname"] })
                    .Concat(new[] { new JObject { ["tagid"] = "vip", ["tagname"] = "会员" } }))
            };
        }

        private IEnumerable<int> FontsWithTag(string tagId)
        {
            return _fonts.Where(f => ((string)f["tags"]).Split(',').Contains(tagId)).Select(f => (int)f["fontid"]);
        }

        /// <summary>The featured-first file: for each tab, its three hottest fonts, in recommend (the ids ScreeningKeyValuePair.GetRecommendIds
        /// puts first) and in recommend_font.</summary>
        private JObject Recommend()
        {
            return new JObject
            {
                ["version"] = _catalogue["version"],
                ["data"] = new JArray(Conditions()["show_list"].Select(t =>
                {
                    string ids = string.Join(",", FontsWithTag((string)t["tagid"]).OrderBy(id => (int)Font(id)["heat"]).Take(3));
                    return new JObject { ["tagid"] = t["tagid"], ["recommend"] = ids, ["recommend_font"] = ids };
                }))
            };
        }
    }
}
