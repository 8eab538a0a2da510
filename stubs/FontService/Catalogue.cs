// Stand-in for the font web service: the font catalogue (catalogue.json) and what is built from it,
// the fonts.sqlite library in the zip the client downloads at its start.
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
        private byte[] _libraryZip;
        private string _libraryMd5;

        private void LoadCatalogue(string file)
        {
            _catalogue = JObject.Parse(File.ReadAllText(file, Encoding.UTF8));
            _fonts = _catalogue["fonts"].Select(f => (JObject)f).ToList();
            _libraryZip = BuildLibraryZip();
            using (MD5 md5 = MD5.Create())
                _libraryMd5 = string.Concat(md5.ComputeHash(_libraryZip).Select(b => b.ToString("x2")));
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
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                using (Stream entry = zip.CreateEntry("fonts.sqlite").Open())
                using (FileStream fs = File.OpenRead(db))
                    fs.CopyTo(entry);
                File.Delete(db);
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

        /// <summary>A font's download: a zip holding a placeholder file under the font's file name.</summary>
        private byte[] FontZip(string id)
        {
            int fontId;
            if (!int.TryParse(id, out fontId) || !_fonts.Any(f => (int)f["fontid"] == fontId)) return null;
            JObject font = Font(fontId);
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                using (StreamWriter writer = new StreamWriter(zip.CreateEntry(font["ps_name"] + "." + font["type"]).Open()))
                    writer.Write("placeholder for " + font["ps_name"]);
                return ms.ToArray();
            }
        }

        /// <summary>The screening conditions: the catalogue's tag classes and one tab a class.</summary>
        private JObject Conditions()
        {
            JArray classes = (JArray)_catalogue["classes"].DeepClone();
            foreach (JObject tag in classes.SelectMany(c => c["data"]))
                tag["ids"] = string.Join(",", FontsWithTag((string)tag["tagid"]));
            return new JObject
            {
                ["tag_version"] = _catalogue["tag_version"],
                ["tags"] = classes,
                ["show_list"] = new JArray(classes.Select(c => c["data"][0]).Select(t => new JObject { ["tagid"] = t["tagid"], ["tagname"] = t["tagname"] }))
            };
        }

        private IEnumerable<int> FontsWithTag(string tagId)
        {
            return _fonts.Where(f => ((string)f["tags"]).Split(',').Contains(tagId)).Select(f => (int)f["fontid"]);
        }

        /// <summary>The featured-first file: for each tab, its three hottest fonts.</summary>
        private JObject Recommend()
        {
            return new JObject
            {
                ["version"] = _catalogue["version"],
                ["data"] = new JArray(Conditions()["show_list"].Select(t => new JObject
                {
                    ["tagid"] = t["tagid"],
                    ["recommend"] = "1",
                    ["recommend_font"] = string.Join(",", FontsWithTag((string)t["tagid"]).OrderBy(id => (int)Font(id)["heat"]).Take(3))
                }))
            };
        }
    }
}
