/*
 * Keeps a per-user SQLite table that links local font files, by MD5, to font ids, reusing
 * LocalDB's Query and Execute helpers and their @pN parameters. Every access goes through the
 * private Query, which first makes sure the file and table exist; reads skip rows whose is_deleted
 * is not 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using EvriVio.FontLogic.Utils;
using Microsoft.Data.Sqlite;

namespace EvriVio.FontLogic.Service
{
    /// <summary>
    /// 本机字体文件与字库id的对应（用户目录下的 LocalSysDB.sqlite，表 local_fonts）
    /// </summary>
    public static class LocalSysDB
    {
        private static readonly string[] Columns = { "font_id", "font_name", "ps_name", "font_en_name", "font_version", "is_deleted", "font_md5", "font_path" };

        // 已建表的库文件，每个文件只建一次表
        private static string _createdPath = null;

        private static DataTable Query(string sql, List<object> args)
        {
            string path = Path.Combine(LocalTemp.GetUserPath(), "LocalSysDB.sqlite");
            // The path is rebuilt on each call, and the create statement runs again on the first
            // call, when the user path changes, or when the file has been removed since.
            if (_createdPath != path || !File.Exists(path))
            {
                // ReadWriteCreate is needed because LocalDB's default ReadWrite mode would not
                // create a missing file.
                LocalDB.Execute(path, "create table if not exists local_fonts (font_id integer, font_name text, ps_name text, font_en_name text, "
                    + "font_version text, is_deleted integer default 0, font_md5 text, font_path text)", new List<object>(), SqliteOpenMode.ReadWriteCreate);
                _createdPath = path;
            }
            // Later statements use the default ReadWrite mode, which works because the file exists
            // by this point.
            return LocalDB.Query(path, sql, args);
        }

        /// <summary>
        /// 按字体文件 MD5 查字体id，没有时为 0
        /// </summary>
        public static int SelectFontByMD5(string md5)
        {
            DataTable dt = Query("select font_id from local_fonts where font_md5 = @p0 and is_deleted = 0 limit 1", new List<object> { md5 });
            // font_id arrives as a long, and 0 stands for not found.
            return dt.Rows.Count > 0 ? Convert.ToInt32(dt.Rows[0][0]) : 0;
        }

        /// <summary>
        /// 按字体id读取记录（没有记录时返回带全部列的空表）
        /// </summary>
        public static DataTable GetData(string fontId)
        {
            // fontId is bound as text; the integer affinity of font_id makes SQLite compare a
            // numeric string as a number.
            return Query("select " + string.Join(", ", Columns) + " from local_fonts where font_id = @p0 and is_deleted = 0", new List<object> { fontId });
        }

        /// <summary>
        /// 写入表中新加的行
        /// </summary>
        public static void InsertData(DataTable table)
        {
            // Only rows in Added state are written, each through its own connection and without a
            // transaction. RowState is not reset here, so passing the same table again writes
            // those rows again, and a row lacking any of the eight columns throws at row[c].
            foreach (DataRow row in table.Rows.Cast<DataRow>().Where(r => r.RowState == DataRowState.Added))
            {
                Query("insert into local_fonts (" + string.Join(", ", Columns) + ") values (" + string.Join(", ", Columns.Select((c, i) => "@p" + i)) + ")",
                    Columns.Select(c => row[c]).ToList());
            }
        }
    }
}
