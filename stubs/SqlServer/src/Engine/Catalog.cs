// SQL Server stand-in: the catalog kept in each database file (procedures, functions) and SQL Server's catalog views over SQLite's.
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlServerStub.Engine
{
    /// <summary>
    /// Gives a SQLite connection a SQL Server-style catalog. Prepare creates the __procs table,
    /// which holds procedure and function text, and temporary views that reshape SQLite's schema
    /// tables into sysobjects, sys_*, syscolumns and INFORMATION_SCHEMA_* rows. The module methods
    /// store, load and drop that text, and ParseModule turns it into a ModuleDef.
    /// </summary>
    public static class Catalog
    {
        /// <summary>Makes the module table and the temporary catalog views (sysobjects, syscolumns, systypes, sys.*, INFORMATION_SCHEMA.*) on a new connection.</summary>
        public static void Prepare(SqliteConnection conn, string database)
        {
            string db = database.Replace("'", "''");
            Exec(conn, "create table if not exists __procs (name text primary key collate nocase, kind text, definition text)");
            // In these views every object sits in schema dbo with id 1 and one fixed creation
            // time, every index is nonclustered, and NUMERIC_PRECISION and NUMERIC_SCALE are
            // always null. SQL Server instead keeps real schemas and creation dates, has clustered
            // indexes, and fills precision and scale for numeric columns.
            Exec(conn, @"
create temp view if not exists sysobjects as
  select __objid(name) as id, name, xtype, xtype as type, 1 as uid, 0 as parent_obj, 0 as status, 0 as category, '2000-01-01 00:00:00.000' as crdate, '2000-01-01 00:00:00.000' as refdate
  from (select name, case type when 'table' then 'U' else 'V' end as xtype from main.sqlite_master
        where type in ('table', 'view') and name not like 'sqlite%' and name not like '\_\_%' escape '\'
        union all select name, kind from main.__procs);
create temp view if not exists sys_objects as
  select name, id as object_id, 1 as schema_id, 0 as parent_object_id, xtype as type,
    case xtype when 'U' then 'USER_TABLE' when 'V' then 'VIEW' when 'P' then 'SQL_STORED_PROCEDURE' when 'FN' then 'SQL_SCALAR_FUNCTION'
      when 'IF' then 'SQL_INLINE_TABLE_VALUED_FUNCTION' when 'TF' then 'SQL_TABLE_VALUED_FUNCTION' else 'SQL_TRIGGER' end as type_desc,
    0 as is_ms_shipped, crdate as create_date, crdate as modify_date from sysobjects;
create temp view if not exists sys_tables as select * from sys_objects where type = 'U';
create temp view if not exists sys_views as select * from sys_objects where type = 'V';
create temp view if not exists sys_procedures as select * from sys_objects where type = 'P';
create temp view if not exists sys_schemas as select 'dbo' as name, 1 as schema_id, 1 as principal_id;
create temp view if not exists sys_indexes as
  select il.name as name, __objid(m.name) as object_id, il.seq + 2 as index_id, 2 as type, 'NONCLUSTERED' as type_desc,
    il.""unique"" as is_unique, case il.origin when 'pk' then 1 else 0 end as is_primary_key,
    case il.origin when 'u' then 1 else 0 end as is_unique_constraint, 0 as is_disabled
  from main.sqlite_master m, pragma_index_list(m.name) il where m.type = 'table' and m.name not like '\_\_%' escape '\';
create temp view if not exists sys_columns as
  select __objid(m.name) as object_id, c.name as name, c.cid + 1 as column_id, case c.""notnull"" when 1 then 0 else 1 end as is_nullable,
    case when c.pk = 1 and c.type = 'INTEGER' then 1 else 0 end as is_identity, __typelen(c.type) as max_length, c.type as type_name
  from main.sqlite_master m, pragma_table_info(m.name) c where m.type in ('table', 'view') and m.name not like '\_\_%' escape '\';
create temp view if not exists systypes as
  select column1 as name, column2 as xtype, column3 as xusertype, column4 as length, column5 as prec, column6 as scale from (values
    ('bit', 104, 104, 1, 1, 0), ('tinyint', 48, 48, 1, 3, 0), ('smallint', 52, 52, 2, 5, 0), ('int', 56, 56, 4, 10, 0), ('bigint', 127, 127, 8, 19, 0),
    ('decimal', 106, 106, 17, 38, 38), ('numeric', 108, 108, 17, 38, 38), ('money', 60, 60, 8, 19, 4), ('smallmoney', 122, 122, 4, 10, 4),
    ('float', 62, 62, 8, 53, null), ('real', 59, 59, 4, 24, null), ('datetime', 61, 61, 8, 23, 3), ('smalldatetime', 58, 58, 4, 16, 0),
    ('date', 40, 40, 3, 10, 0), ('time', 41, 41, 5, 16, 7), ('datetime2', 42, 42, 8, 27, 7), ('datetimeoffset', 43, 43, 10, 34, 7),
    ('nvarchar', 231, 231, 8000, 4000, null), ('varchar', 167, 167, 8000, 8000, null), ('nchar', 239, 239, 8000, 4000, null), ('char', 175, 175, 8000, 8000, null),
    ('ntext', 99, 99, 16, 1073741823, null), ('text', 35, 35, 16, 2147483647, null), ('xml', 241, 241, -1, 0, null), ('varbinary', 165, 165, 8000, 8000, null),
    ('binary', 173, 173, 8000, 8000, null), ('timestamp', 189, 80, 8, 8, null), ('image', 34, 34, 16, 2147483647, null),
    ('uniqueidentifier', 36, 36, 16, 0, null), ('sysname', 231, 256, 256, 128, null));
create temp view if not exists syscolumns as
  select c.object_id as id, c.name, c.column_id as colid, c.column_id as colorder, c.is_nullable as isnullable,
    case when c.max_length > 0 and t.name in ('nvarchar', 'nchar') then c.max_length * 2 else ifnull(c.max_length, t.length) end as length,
    ifnull(t.xtype, 0) as xtype, ifnull(t.xusertype, 0) as xusertype,
    case when t.name in ('decimal', 'numeric') then __typeprec(c.type_name) else ifnull(c.max_length, t.prec) end as prec,
    case when t.name in ('decimal', 'numeric') then __typescale(c.type_name) else t.scale end as scale
  from sys_columns c left join systypes t on t.name = __basetype(c.type_name) and t.xusertype <> 256;
create temp view if not exists INFORMATION_SCHEMA_COLUMNS as
  select '" + db + @"' as TABLE_CATALOG, 'dbo' as TABLE_SCHEMA, m.name as TABLE_NAME, c.name as COLUMN_NAME, c.cid + 1 as ORDINAL_POSITION,
    c.dflt_value as COLUMN_DEFAULT, case c.""notnull"" when 1 then 'NO' else 'YES' end as IS_NULLABLE, __basetype(c.type) as DATA_TYPE,
    __typelen(c.type) as CHARACTER_MAXIMUM_LENGTH, null as NUMERIC_PRECISION, null as NUMERIC_SCALE
  from main.sqlite_master m, pragma_table_info(m.name) c where m.type in ('table', 'view') and m.name not like '\_\_%' escape '\' and m.name not like 'sqlite%';
create temp view if not exists INFORMATION_SCHEMA_TABLES as
  select '" + db + @"' as TABLE_CATALOG, 'dbo' as TABLE_SCHEMA, name as TABLE_NAME, case type when 'table' then 'BASE TABLE' else 'VIEW' end as TABLE_TYPE
  from main.sqlite_master where type in ('table', 'view') and name not like '\_\_%' escape '\' and name not like 'sqlite%';
create temp view if not exists INFORMATION_SCHEMA_ROUTINES as
  select '" + db + @"' as ROUTINE_CATALOG, 'dbo' as ROUTINE_SCHEMA, name as ROUTINE_NAME, case kind when 'P' then 'PROCEDURE' else 'FUNCTION' end as ROUTINE_TYPE from main.__procs;");
        }

        public static void Exec(SqliteConnection conn, string sql)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>A stable object id for a name (what object_id and sysobjects.id give).</summary>
        public static long ObjectId(string name)
        {
            // The id is a hash of the lowercased name, so dropping and recreating an object gives
            // it the same id again, unlike SQL Server, which assigns object ids itself.
            uint h = 2166136261;
            foreach (char c in name.ToLowerInvariant()) { h ^= c; h *= 16777619; }
            return (h & 0x3FFFFFFF) + 1000;
        }

        public static void SaveModule(SqliteConnection conn, string name, string kind, string text)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "insert or replace into __procs (name, kind, definition) values (@n, @k, @d)";
                cmd.Parameters.Add(new SqliteParameter("@n", name));
                cmd.Parameters.Add(new SqliteParameter("@k", kind));
                cmd.Parameters.Add(new SqliteParameter("@d", text));
                cmd.ExecuteNonQuery();
            }
        }

        public static bool DropModule(SqliteConnection conn, string name)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "delete from __procs where name = @n";
                cmd.Parameters.Add(new SqliteParameter("@n", name));
                return cmd.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>The create text of a module, or null.</summary>
        public static string LoadModule(SqliteConnection conn, string schema, string name)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "select definition from " + (schema == null ? "" : "[" + schema + "].") + "__procs where name = @n";
                cmd.Parameters.Add(new SqliteParameter("@n", name));
                return cmd.ExecuteScalar() as string;
            }
        }

        /// <summary>Parses "create procedure|function ..." text.</summary>
        public static ModuleDef ParseModule(string text)
        {
            var t = TSqlLexer.Tokenize(text);
            int i = 1;
            if (t[i].Is("or")) i += 2;
            var m = new ModuleDef();
            string what = t[i].Text.ToLowerInvariant();
            i++;
            while (i + 1 < t.Count && t[i + 1].IsSymbol(".")) i += 2;
            m.Name = t[i].Text;
            i++;
            if (what == "trigger") { m.Kind = "TR"; return m; }
            if (i < t.Count && t[i].IsSymbol(";")) i += 2;
            bool paren = i < t.Count && t[i].IsSymbol("(");
            if (paren) i++;
            while (i < t.Count && t[i].Kind == TokenKind.Variable)
            {
                var p = new ParamDef { Name = t[i].Text };
                i++;
                if (t[i].Is("as")) i++;
                int ts = i;
                i++;
                if (i < t.Count && t[i].IsSymbol("(")) { while (!t[i].IsSymbol(")")) i++; i++; }
                p.Type = ValueConverter.ParseType(string.Concat(t.GetRange(ts, i - ts).Select(x => x.Text)));
                if (i < t.Count && t[i].Is("readonly")) i++;
                if (i < t.Count && t[i].IsSymbol("="))
                {
                    i++;
                    int ds = i, depth = 0;
                    while (i < t.Count)
                    {
                        if (t[i].IsSymbol("(")) depth++;
                        else if (t[i].IsSymbol(")")) { if (depth == 0) break; depth--; }
                        else if (depth == 0 && (t[i].IsSymbol(",") || t[i].Is("output") || t[i].Is("out") || t[i].Is("as") || t[i].Is("readonly") || t[i].Is("with"))) break;
                        i++;
                    }
                    p.Default = t.GetRange(ds, i - ds);
                }
                while (i < t.Count && (t[i].Is("output") || t[i].Is("out") || t[i].Is("readonly"))) { if (!t[i].Is("readonly")) p.Output = true; i++; }
                m.Params.Add(p);
                if (i < t.Count && t[i].IsSymbol(",")) i++;
            }
            if (paren && i < t.Count && t[i].IsSymbol(")")) i++;
            if (what == "function")
            {
                if (!t[i].Is("returns")) throw new SqlServerError(102, "Incorrect syntax near '" + t[i].Text + "'.");
                i++;
                if (t[i].Is("table"))
                {
                    m.Kind = "IF";
                    i++;
                    while (!t[i].Is("return")) i++;
                    i++;
                    int s = i, e = t.Count;
                    if (t[i].IsSymbol("(")) { s = i + 1; e = t.Count - 1; while (e > s && !t[e].IsSymbol(")")) e--; }
                    m.InlineSelect = t.GetRange(s, e - s);
                    return m;
                }
                if (t[i].Kind == TokenKind.Variable)
                {
                    m.Kind = "TF";
                    m.ReturnTable = t[i].Text;
                    i += 2;
                    int open = i, depth = 0;
                    for (; i < t.Count; i++)
                    {
                        if (t[i].IsSymbol("(")) depth++;
                        else if (t[i].IsSymbol(")") && --depth == 0) break;
                    }
                    m.ReturnColumns = t.GetRange(open + 1, i - open - 1);
                    i++;
                }
                else
                {
                    m.Kind = "FN";
                    int ts = i;
                    i++;
                    if (i < t.Count && t[i].IsSymbol("(")) { while (!t[i].IsSymbol(")")) i++; i++; }
                    m.ReturnType = ValueConverter.ParseType(string.Concat(t.GetRange(ts, i - ts).Select(x => x.Text)));
                }
            }
            else m.Kind = "P";
            while (i < t.Count && !t[i].Is("as")) i++;
            i++;
            m.Body = i < t.Count ? StatementParser.Parse(text.Substring(t[i].Start)) : new List<Statement>();
            return m;
        }
    }
}
