/*
 * Tests LocalDB's font queries against a small SQLite file that the constructor rebuilds: three
 * fonts with names, PostScript names, sort names, tags and heat, plus two keywords. xUnit makes a
 * new class instance for each test, so every test starts from the same three rows, whatever
 * UpdateData added before. The tests cover keyword search over names, condition filters with
 * sorting and counting, ordering by an id list, and replacing rows by fontid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using EvriVio.FontLogic.Service;
using Microsoft.Data.Sqlite;
using Xunit;

namespace EvriVio.Tests
{
    public class LocalDBTests
    {
        public LocalDBTests()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fonts.sqlite");
            File.Delete(path);
            // Pooling=False makes disposing close the file, so no pooled connection keeps it open
            // for the next File.Delete.
            using (var conn = new SqliteConnection("Data Source=" + path + ";Pooling=False"))
            {
                conn.Open();
                var cmd = conn.CreateCommand();
                cmd.CommandText = "create table fonts (fontid integer primary key, fontname text, ps_name text, sort_name text, image text, night_image text, "
                    + "download_url text, codeid text, language text, font_weight text, heat integer, default_sort integer, is_sort_default integer, "
                    + "tags text, marketing text, is_3d text, is_sell text, has_info text, is_install text);"
                    + "create table keywords (keyword text);"
                    + "insert into fonts (fontid, fontname, ps_name, sort_name, tags, heat) values (1, '清风黑体 常规', 'QingfengHei', '黑体', ',5,', 3),"
                    + " (2, '远山宋体 常规', 'YuanshanSong', '宋体', ',6,', 1), (3, '晨露黑体 粗体', 'ChenluHei-Bold', '晨露黑体', ',5,', 2);"
                    + "insert into keywords values ('黑体'), ('宋体');";
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Convert is used because SQLite integer columns come back as 64-bit values.
        /// </summary>
        static int[] Ids(DataTable dt) => dt.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["fontid"])).ToArray();

        [Fact]
        public void KeywordSearchFindsFontsByName()
        {
            // 黑体 is in font 1's name and sort_name and in font 3's name, but not in font 2's, so
            // only 1 and 3 match.
            Assert.Equal(new[] { 1, 3 }, Ids(LocalDB.GetFontData(new SearchCriteria { SearchMode = SearchMode.Keyword, Keyword = "黑体" })));
            Assert.Equal(new[] { "晨露黑体 粗体" }, LocalDB.GetFontBaseData("晨露").Rows.Cast<DataRow>().Select(r => r["fontname"].ToString()));
            // The prefix 黑 matches the keyword 黑体 and not 宋体.
            Assert.Equal("黑体", LocalDB.GetRelationKeywordsByKeyword("黑").Rows[0]["keyword"]);
        }

        [Fact]
        public void ConditionSearchFiltersSortsAndCounts()
        {
            var crit = new SearchCriteria { SearchMode = SearchMode.SearchOld, Conditions = "and (( tags like '%,5,%' )) ", SortOrder = " heat asc" };
            // The tag ',5,' picks fonts 1 and 3; heat ascending puts 3 (heat 2) before 1 (heat 3).
            Assert.Equal(new[] { 3, 1 }, Ids(LocalDB.GetFontData(crit)));
            Assert.Equal(2, LocalDB.GetFontCount(crit));
            // Listed ids come first and do not widen the condition.
            crit.Ids.Add("1,2");
            crit.Field.Add("fontid");
            // Traced: 1 is listed and passes the tag filter, 2 is listed but fails it, and 3
            // passes unlisted, which gives 1 then 3.
            Assert.Equal(new[] { 1, 3 }, Ids(LocalDB.GetFontData(crit)));
        }

        [Fact]
        public void IdSearchKeepsTheListOrder()
        {
            Assert.Equal(new[] { 2, 1 }, Ids(LocalDB.GetFontData(new SearchCriteria { Ids = { "2,1," }, Field = { "fontid" } })));
            // Results follow the list order: ChenluHei-Bold is font 3, YuanshanSong is font 2, and
            // the entry holding a quote matches no ps_name.
            Assert.Equal(new[] { 3, 2 }, Ids(LocalDB.GetFontDataByIds(new List<string> { "ChenluHei-Bold", "x' or 1=1 --", "YuanshanSong" }, "ps_name")));
            // heat < 3 keeps font 3 (heat 2) and drops font 1 (heat 3).
            Assert.Equal(new[] { 3 }, Ids(LocalDB.GetFontDataByIds("1,3", "fontid", new SearchCriteria { Conditions = " and heat < 3" })));
        }

        [Fact]
        public void UpdateDataReplacesRowsByFontId()
        {
            var table = new DataTable();
            table.Columns.Add("fontid", typeof(long));
            table.Columns.Add("fontname");
            table.Columns.Add("unknown_column");
            table.Rows.Add(2L, "远山新宋", "x");
            table.Rows.Add(4L, "新字体", "y");
            // Font 2 is replaced and font 4 added, so the count is 2; the column the fonts table
            // lacks doesn't make the update fail.
            Assert.Equal(2, LocalDB.UpdateData(table));
            Assert.Equal("远山新宋", LocalDB.GetFontField("fontid", "2", "fontname"));
            Assert.Equal("新字体", LocalDB.GetFontDataById(4).Rows[0]["fontname"]);
        }
    }
}
