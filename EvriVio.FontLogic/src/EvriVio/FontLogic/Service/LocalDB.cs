/*
 * Reads and updates the local font catalogue, a SQLite file beside the executable, opening a fresh
 * unpooled connection for every call. Query and Execute build commands whose arguments bind by
 * position to @p0, @p1 and so on. Param appends a value and returns its placeholder, which keeps
 * SQL text and argument list aligned. BuildWhere turns a SearchCriteria plus the user's scope
 * settings into a where clause and an order by list, which GetFontData, GetFontCount and the
 * criteria form of GetFontDataByIds wrap in select statements. UpdateData writes rows with insert
 * or replace inside one transaction, using only columns the fonts table has.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using EvriVio.FontLogic.Info;
using Microsoft.Data.Sqlite;

namespace EvriVio.FontLogic.Service
{
    /// <summary>
    /// 本地字库（程序目录下下载的 fonts.sqlite）。
    /// 表 fonts：fontid, fontname, ps_name, sort_name, image, night_image, download_url, codeid, language,
    /// font_weight, heat, default_sort, is_sort_default, tags, marketing, is_3d, is_sell, has_info, is_install；
    /// 表 keywords：keyword。
    /// </summary>
    public static class LocalDB
    {
        /// <summary>
        /// Resolved once from the application base directory, so every public query reads the same
        /// file whatever the current working directory is.
        /// </summary>
        private static readonly string DbPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fonts.sqlite");

        // 不用连接池：全量更新时要能替换文件
        internal static SqliteConnection Open(string path, SqliteOpenMode mode = SqliteOpenMode.ReadWrite)
        {
            // Mode is passed through so callers can choose; with the default ReadWrite, opening a
            // file that does not exist fails instead of creating an empty database.
            var conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Mode = mode, Pooling = false }.ToString());
            conn.Open();
            return conn;
        }

        /// <summary>
        /// Loads the whole result into a DataTable whose columns are all typed object, so each
        /// value keeps the type SQLite returned (long, double, string, byte[] or DBNull). The
        /// connection is closed before the table is returned.
        /// </summary>
        internal static DataTable Query(string path, string sql, List<object> args, SqliteOpenMode mode = SqliteOpenMode.ReadWrite)
        {
            using (var conn = Open(path, mode))
            using (var cmd = Command(conn, sql, args))
            {
                // Every query's table gets this name, including the keyword and count queries.
                DataTable dt = new DataTable("fonts");
                using (var reader = cmd.ExecuteReader())
                {
                    // Columns come from the reader's field names, so a query with no rows still
                    // returns a table with its columns; two selected columns with the same name
                    // would make Columns.Add throw.
                    for (int i = 0; i < reader.FieldCount; i++)
                        dt.Columns.Add(reader.GetName(i), typeof(object));
                    while (reader.Read())
                    {
                        object[] values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        dt.Rows.Add(values);
                    }
                }
                return dt;
            }
        }

        /// <summary>
        /// Runs a statement on its own short-lived connection and returns ExecuteNonQuery's count;
        /// LocalSysDB uses it with ReadWriteCreate to create its file and table.
        /// </summary>
        internal static int Execute(string path, string sql, List<object> args, SqliteOpenMode mode = SqliteOpenMode.ReadWrite)
        {
            using (var conn = Open(path, mode))
            using (var cmd = Command(conn, sql, args))
                return cmd.ExecuteNonQuery();
        }

        // 命令的参数依次为 @p0、@p1……
        private static SqliteCommand Command(SqliteConnection conn, string sql, List<object> args)
        {
            var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < args.Count; i++)
                cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            return cmd;
        }

        private static string Param(List<object> args, object value)
        {
            // Appends the value and returns the placeholder for its index, e.g. with two args
            // already present it adds a third and returns @p2.
            args.Add(value);
            return "@p" + (args.Count - 1);
        }

        // 逗号分隔的值列表，前后加逗号，用于 instr 判断
        private static string IdList(IEnumerable<string> ids)
        {
            // Each input may itself be comma separated; pieces are split, trimmed and empties
            // dropped, then wrapped in commas, e.g. { "12, 5", null, "7" } becomes ",12,5,7,". The
            // outer commas let instr look for ",5," without matching 15 or 51; an empty list gives
            // ",,", which only an empty field value would match.
            return "," + string.Join(",", ids.SelectMany(s => (s ?? "").Split(',')).Select(s => s.Trim()).Where(s => s.Length > 0)) + ",";
        }

        // 用户设置：只看 GBK 字体、只看含繁体的字体
        private static string SettingsWhere()
        {
            // Settings are read on every call, so a change in Config applies to the next query;
            // with both settings off the result is "", which is why callers start from 1 = 1.
            string where = "";
            if (Config.GetInstance().FontScope == "1")
                where += " and codeid = '3'";
            if (Config.GetInstance().HasChineseTraditional == "1")
                where += " and language in ('1', '3')";
            return where;
        }

        /// <summary>
        /// 按条件拼出 where 与 order by
        /// </summary>
        private static void BuildWhere(SearchCriteria criteria, List<object> args, bool idsRestrict, out string where, out string order)
        {
            // Starting from 1 = 1 lets every later fragment, the settings clauses and Conditions
            // included, be appended with a leading and.
            StringBuilder sb = new StringBuilder("1 = 1" + SettingsWhere());
            // A null keyword is treated as empty; in Keyword mode that gives the pattern %%, which
            // matches every non-null name.
            string keyword = criteria.Keyword ?? "";
            switch (criteria.SearchMode)
            {
                case SearchMode.Keyword:
                    // One placeholder is reused in all three like tests, so only one argument is
                    // added; the keyword is inserted as typed, so % or _ in it act as wildcards.
                    string like = Param(args, "%" + keyword + "%");
                    sb.Append(" and (fontname like " + like + " or ps_name like " + like + " or sort_name like " + like + ")");
                    break;
                case SearchMode.Accurate:
                    sb.Append(" and fontname = " + Param(args, keyword));
                    break;
                case SearchMode.Letter:
                    // Prefix match: keyword A becomes the pattern A%.
                    sb.Append(" and fontname like " + Param(args, keyword + "%"));
                    break;
            }
            // Appended as raw SQL after a space; an empty string adds nothing.
            sb.Append(" " + criteria.Conditions);

            // Ids 与 Field 成对：列出的字体按列表顺序排在前面；没有其他条件时只查列出的字体
            List<string> orders = new List<string>();
            List<string> inList = new List<string>();
            // Pairs each Field with the Ids entry at the same index, drops fields past Ids.Count,
            // then groups by field name. For example Field {fontid, ps_name, fontid} with Ids
            // {"3,1", "abc", "9"} gives one fontid list ",3,1,9," and one ps_name list ",abc,".
            var fields = criteria.Field.Select((f, i) => new { f, i }).Where(x => x.i < criteria.Ids.Count).GroupBy(x => x.f);
            foreach (var g in fields)
            {
                // pos is the 1-based offset of ",value," in the list, or 0 when absent. Ordering
                // by pos = 0 and then pos puts listed rows first in list order. With ",3,1,9," the
                // offsets are 3→1, 1→3, 9→5, so rows come back 3, 1, 9, then all others.
                string pos = "instr(" + Param(args, IdList(g.Select(x => criteria.Ids[x.i]))) + ", ',' || " + g.Key + " || ',')";
                inList.Add(pos + " > 0");
                orders.Add(pos + " = 0, " + pos);
            }
            // Default and Heat modes with blank Conditions count as unconditioned; the settings
            // clauses do not count as a condition.
            bool hasCondition = !string.IsNullOrWhiteSpace(criteria.Conditions) || criteria.SearchMode == SearchMode.Keyword
                || criteria.SearchMode == SearchMode.Accurate || criteria.SearchMode == SearchMode.Letter;
            // Joined with or, so a row found in any field's list qualifies; when idsRestrict is
            // false the lists only shape the order.
            if (idsRestrict && !hasCondition && inList.Count > 0)
                sb.Append(" and (" + string.Join(" or ", inList) + ")");

            // SortOrder replaces the heat ordering rather than adding to it, and it always follows
            // the listed-id keys, so listed fonts stay on top.
            if (!string.IsNullOrWhiteSpace(criteria.SortOrder))
                orders.Add(criteria.SortOrder);
            else if (criteria.SearchMode == SearchMode.Heat)
                orders.Add("heat asc");
            // fontid is the last key, so rows equal on all earlier keys still come back in a fixed
            // order.
            orders.Add("fontid");
            where = sb.ToString();
            order = string.Join(", ", orders);
        }

        /// <summary>
        /// 按条件查找字体
        /// </summary>
        public static DataTable GetFontData(SearchCriteria criteria)
        {
            List<object> args = new List<object>();
            // A null criteria means Default mode with no ids and no conditions, so only the
            // settings filter and the fontid order apply.
            BuildWhere(criteria ?? new SearchCriteria(), args, true, out string where, out string order);
            return Query(DbPath, "select * from fonts where " + where + " order by " + order, args);
        }

        /// <summary>
        /// 按条件统计字体数量
        /// </summary>
        public static int GetFontCount(SearchCriteria criteria)
        {
            List<object> args = new List<object>();
            BuildWhere(criteria ?? new SearchCriteria(), args, true, out string where, out string order);
            // Uses the same where clause as GetFontData, so the count matches the rows it would
            // return; the order part is discarded, and count(*) arrives as a long, hence
            // Convert.ToInt32.
            return Convert.ToInt32(Query(DbPath, "select count(*) from fonts where " + where, args).Rows[0][0]);
        }

        /// <summary>
        /// 按字段值列表查找字体，按列表顺序返回
        /// </summary>
        /// <param name="ids">逗号分隔的值</param>
        /// <param name="field">fontid 或 ps_name</param>
        /// <param name="criteria">再按此条件筛选</param>
        public static DataTable GetFontDataByIds(string ids, string field, SearchCriteria criteria = null)
        {
            List<object> args = new List<object>();
            // The list takes @p0 before BuildWhere adds its own parameters, so theirs continue
            // from @p1 in the same argument list.
            string pos = "instr(" + Param(args, IdList(new[] { ids })) + ", ',' || " + field + " || ',')";
            // Ordering by pos alone returns rows in list order, e.g. ids "9,2" puts fontid 9
            // before 2; ids with no row are simply absent.
            string where = pos + " > 0", order = pos;
            if (criteria != null)
            {
                // 列出的字体再按条件筛选，条件里的 Ids 只影响排序
                BuildWhere(criteria, args, false, out string critWhere, out string critOrder);
                where += " and " + critWhere;
                // The criteria's order keys come after pos, so they only decide among rows that
                // share the same field value.
                order += ", " + critOrder;
            }
            return Query(DbPath, "select * from fonts where " + where + " order by " + order, args);
        }

        /// <summary>
        /// 按字段值列表查找字体
        /// </summary>
        public static DataTable GetFontDataByIds(List<string> ids, string field)
        {
            return GetFontDataByIds(string.Join(",", ids), field);
        }

        /// <summary>
        /// 按字体id列表查找字体
        /// </summary>
        public static DataTable GetFontDataByIds(List<int> ids, string field)
        {
            // Joins the numbers into the comma form that the string overload parses and orders by.
            return GetFontDataByIds(string.Join(",", ids), field);
        }

        /// <summary>
        /// 按字体id查找字体
        /// </summary>
        public static DataTable GetFontDataById(int fontId)
        {
            // No settings filter is applied here; a missing id gives an empty table that still has
            // the fonts columns.
            return Query(DbPath, "select * from fonts where fontid = @p0", new List<object> { fontId });
        }

        /// <summary>
        /// 激活字体整理用的全部字体
        /// </summary>
        /// <param name="orderBy">SQL 排序片段</param>
        /// <param name="hasSettings">是否按用户设置筛选</param>
        public static DataTable GetFontDataForActivate(string orderBy, bool hasSettings)
        {
            string where = hasSettings ? " where 1 = 1" + SettingsWhere() : "";
            // With hasSettings false there is no where clause at all, and a blank orderBy leaves
            // the row order to SQLite.
            return Query(DbPath, "select * from fonts" + where + (string.IsNullOrWhiteSpace(orderBy) ? "" : " order by " + orderBy), new List<object>());
        }

        /// <summary>
        /// 字体名包含关键字的字体
        /// </summary>
        public static DataTable GetFontBaseData(string keyword)
        {
            // Unlike Keyword mode in BuildWhere, this matches fontname only, ignores the user
            // settings and returns three columns.
            return Query(DbPath, "select fontid, fontname, ps_name from fonts where fontname like @p0 order by heat, fontid", new List<object> { "%" + keyword + "%" });
        }

        /// <summary>
        /// 包含输入内容的关联关键字
        /// </summary>
        public static DataTable GetRelationKeywordsByKeyword(string keyword)
        {
            return Query(DbPath, "select distinct keyword from keywords where keyword like @p0", new List<object> { "%" + keyword + "%" });
        }

        /// <summary>
        /// 读取一个字段：field = value 的第一行的 column 值，没有时为空
        /// </summary>
        public static string GetFontField(string field, string value, string column)
        {
            // field and column are spliced into the SQL text and only value is bound. A NULL
            // column value also yields "", since Convert.ToString of DBNull is empty.
            DataTable dt = Query(DbPath, "select " + column + " from fonts where " + field + " = @p0 limit 1", new List<object> { value });
            return dt.Rows.Count > 0 ? Convert.ToString(dt.Rows[0][0]) : "";
        }

        /// <summary>
        /// 增量更新：按 fontid 写入或替换行，只写字库表已有的列
        /// </summary>
        /// <returns>写入的行数</returns>
        public static int UpdateData(DataTable table)
        {
            List<string> dbColumns = Query(DbPath, "select name from pragma_table_info('fonts')", new List<object>()).Rows
                .Cast<DataRow>().Select(r => r[0].ToString()).ToList();
            // The match is exact and case sensitive, and the columns keep the DataTable's order.
            List<string> columns = table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).Where(dbColumns.Contains).ToList();
            int count = 0;
            // With no usable column, no connection is opened and 0 is returned.
            if (columns.Count == 0)
                return 0;
            // All rows share one connection and transaction; if any insert throws, the transaction
            // is disposed uncommitted and every row is rolled back.
            using (var conn = Open(DbPath))
            using (var tran = conn.BeginTransaction())
            {
                // Placeholder i binds columns[i], and each row's argument list is built in the
                // same order, e.g. columns fontid, fontname give insert or replace into fonts
                // (fontid, fontname) values (@p0, @p1).
                string sql = "insert or replace into fonts (" + string.Join(", ", columns) + ") values ("
                    + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")";
                foreach (DataRow row in table.Rows)
                {
                    using (var cmd = Command(conn, sql, columns.Select(c => row[c]).ToList()))
                    {
                        // Microsoft.Data.Sqlite requires a command on a connection with an open
                        // transaction to name that transaction, or execution throws.
                        cmd.Transaction = tran;
                        // count adds up what each statement reports.
                        count += cmd.ExecuteNonQuery();
                    }
                }
                tran.Commit();
            }
            return count;
        }
    }
}
