/*
 * Copies the result of a configured query from a source database into a table in the local cache
 * database. Import asks GetSourceTable for a (data, schema) pair: the query's connection is looked
 * up and dispatched by type to an OLE DB, Oracle, ODBC, SQL Server or connector reader, optionally
 * running the query in two phases. ImportData then opens the destination, recreates the table from
 * the reader's schema, runs the query's before-SQL, bulk copies the rows, runs the after-SQL and
 * upserts the FICLOCALCACHEOBJECT row that records the table and its expiry. Failures are logged
 * and rethrown; a success logs an empty message.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using Oracle.DataAccess.Client;
using System.IO;
using System.Text;
using System.Collections.Concurrent;
using System.Threading;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Models;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Data.Common;
using FI.FIC.DataProviders.Manager;

namespace FI.FIC.Cache
{
    /// <summary>
    /// Each instance serves one SQLQueryInfo; the static helpers keep no state and only build SQL
    /// or run it on the connection passed in.
    /// </summary>
    public class DataImportor
    {
        #region static members
        /// <summary>
        /// Type groups that GetColumnCommand matches, ignoring case, against the schema row's
        /// DataType full name; the first group that matches picks the SQL Server column type.
        /// </summary>
        private static readonly string[] SQL_STRING = new string[] { typeof(string).FullName };
        private static readonly string[] SQL_INT = new string[] { typeof(Int16).FullName, typeof(UInt16).FullName, typeof(Int32).FullName, typeof(UInt32).FullName, typeof(byte).FullName };
        private static readonly string[] SQL_INT64 = new string[] { typeof(Int64).FullName, typeof(UInt64).FullName };
        private static readonly string[] SQL_NUMERIC = new string[] { typeof(decimal).FullName, typeof(double).FullName };
        private static readonly string[] SQL_DATETIME = new string[] { typeof(DateTime).FullName };
        /// <summary>
        /// Object-typed columns fall into the binary group and become varbinary(max).
        /// </summary>
        private static readonly string[] SQL_BINARY = new string[] { typeof(byte[]).FullName, typeof(object).FullName };
        private static readonly string[] SQL_BOOLEAN = new string[] { typeof(bool).FullName, typeof(bool).FullName };
        private static readonly string SQL_GUID = typeof(Guid).FullName;

        private const string SQL_TRUNCATE = "if exists(select 1 from sysobjects where type='U' and name='{0}') truncate table [{0}]";
        /// <summary>
        /// The table name fills both the existence check and the bracketed name; the check is
        /// limited to user tables (type 'U'), so a missing table makes the drop a no-op.
        /// </summary>
        private const string SQL_DROPTABLE = "if exists(select 1 from sysobjects where type='U' and name='{0}') drop table [{0}]";
        /// <summary>
        /// Both SqlCommand.CommandTimeout and SqlBulkCopy.BulkCopyTimeout take seconds, so each
        /// command or bulk copy gets up to 30 minutes.
        /// </summary>
        private const int TIMEOUT = 1800;
        /// <summary>
        /// Runs one batch with at most three attempts and 200 ms between them; the third failure is
        /// rethrown. A new command is built for each attempt on the same open connection.
        /// </summary>
        private static void _ExecuteSQL(SqlConnection db, string sql)
        {
            int n = 0;
            while (true)
            {
                n++;
                try
                {
                    SqlCommand cmd = new SqlCommand(sql, db);
                    cmd.CommandTimeout = TIMEOUT;
                    cmd.ExecuteNonQuery();
                    break;
                }
                catch
                {
                    if (n >= 3)
                    {
                        throw;
                    }
                    System.Threading.Thread.Sleep(200);
                }
            }
        }
        /// <summary>
        /// Runs a script that may contain GO separators: each block goes through _ExecuteSQL in
        /// order and blank blocks are skipped. A block that still fails after its retries stops the
        /// rest of the script.
        /// </summary>
        private static void ExecuteSQL(SqlConnection db, string sqlblocks)
        {
            var items = SplitSQLBlock(sqlblocks);
            foreach (string sql in items)
            {
                if (string.IsNullOrWhiteSpace(sql))
                {
                    continue;
                }
                _ExecuteSQL(db, sql);
            }
        }
        /// <summary>
        /// Splits on lines whose trimmed text is GO in any letter case; GO itself is never sent.
        /// Example: "update a\nGO\nupdate b" yields two blocks, "update a" and "update b", each
        /// ending in a line break. Consecutive GO lines add empty blocks, and a trailing GO adds
        /// none because the leftover text is blank.
        /// </summary>
        private static string[] SplitSQLBlock(string txt)
        {
            List<string> list = new List<string>();
            using (StringReader sr = new StringReader(txt))
            {
                StringBuilder sb = new StringBuilder();
                while (true)
                {
                    string st = sr.ReadLine();
                    if (st == null)
                    {
                        break;
                    }
                    if (string.Compare("GO", st.Trim(), true) == 0)
                    {
                        list.Add(sb.ToString());
                        sb = new StringBuilder();
                    }
                    else
                    {
                        sb.AppendLine(st);
                    }
                }
                if (!string.IsNullOrWhiteSpace(sb.ToString().Trim()))
                {
                    list.Add(sb.ToString());
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// 生成create table 语句
        /// </summary>
        /// <param name="tablename"></param>
        /// <param name="schetable"></param>
        /// <returns></returns>
        private static string GetCreateTableSQLViaSchemaTable(string tablename, DataTable schetable)
        {
            // Builds one batch that drops any existing table of that name and recreates it, so
            // each import starts from an empty table. It has one column per schema row, in row
            // order, then FI_SYNC_TIME. No source column maps to FI_SYNC_TIME, so copied rows get
            // the UTC load time from its default. Example: rows Name (String, size 50, not null)
            // and Qty (Int32, nullable) give [Name] nvarchar(50) not null, [Qty] int null,
            // FI_SYNC_TIME.
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(SQL_DROPTABLE, tablename);
            sb.AppendLine();
            sb.AppendLine("create table [" + tablename + "] (");
            foreach (DataRow row in schetable.Rows)
            {
                string uu = GetColumnCommand(row);
                sb.AppendLine(uu + ",");
            }
            sb.AppendLine("FI_SYNC_TIME datetime null default getutcdate())");
            return sb.ToString();
        }
        /// <summary>
        /// 生成sql列部分的语句
        /// </summary>
        /// <param name="schetablerow"></param>
        /// <returns></returns>
        private static string GetColumnCommand(DataRow schetablerow)
        {
            // Turns one schema-table row into a column definition: the bracketed name, then a type
            // chosen by the first group that matches. ColumnSize, AllowDBNull and IsLong are
            // unboxed directly, so they must be present and non-null in the row.
            StringBuilder sb = new StringBuilder();

            sb.Append("[" + schetablerow["ColumnName"].ToString() + "] ");

            var size = (int)schetablerow["ColumnSize"];
            bool allowNull = (bool)schetablerow["AllowDBNull"];
            bool islong = (bool)schetablerow["IsLong"];
            string dtname = schetablerow["DataType"].ToString();
            if (Exists(dtname, SQL_STRING))
            {
                // Long strings ignore ColumnSize and AllowDBNull and always become nullable
                // nvarchar(max).
                if (islong)
                {
                    sb.Append(" nvarchar(max) null");
                }
                else
                {
                    // Example: size 50 with AllowDBNull false gives " nvarchar(50) not null".
                    sb.Append(string.Format(" nvarchar({0}) {1}", size, allowNull ? "null" : "not null"));
                }
            }
            else if (Exists(dtname, SQL_INT))
            {
                // Int16, UInt16, Int32, UInt32 and byte all become int.
                sb.Append(string.Format(" int {0}", allowNull ? "null" : "not null"));
            }
            else if (Exists(dtname, SQL_INT64))
            {
                sb.Append(string.Format(" bigint {0}", allowNull ? "null" : "not null"));
            }
            else if (Exists(dtname, SQL_NUMERIC))
            {
                int preciscion = Convert.ToInt32(schetablerow["NumericPrecision"]);
                int scale = Convert.ToInt32(schetablerow["NumericScale"]);
                // Scale 0 maps decimal and double to bigint, so values beyond the bigint range or with
                // fractions fail on insert or lose their fraction; scale over 50 falls back to
                // float.
                if (scale == 0)
                {
                    sb.Append(string.Format(" bigint {0}", allowNull ? "null" : "not null"));
                }
                else if (scale > 50)
                {
                    sb.Append(string.Format(" float {0}", allowNull ? "null" : "not null"));
                }
                else
                {
                    // Example: precision 18, scale 2 on a nullable column gives "numeric(18,2)
                    // null".
                    sb.Append(string.Format("numeric({0},{1}) {2}", preciscion, scale, allowNull ? "null" : "not null"));
                }
            }
            else if (Exists(dtname, SQL_DATETIME))
            {
                // DateTime maps to datetime2.
                sb.Append(string.Format(" datetime2 {0}", allowNull ? "null" : "not null"));
            }
            else if (Exists(dtname, SQL_BINARY))
            {
                // Binary and object columns are always nullable, whatever AllowDBNull says.
                sb.Append("varbinary(max) null");
            }
            else if (Exists(dtname, SQL_BOOLEAN))
            {
                sb.Append(string.Format(" bit {0}", allowNull ? "null" : "not null"));
            }
            else if (string.Compare(dtname, SQL_GUID, true) == 0)
            {
                sb.Append(string.Format(" uniqueidentifier {0}", allowNull ? "null" : "not null"));
            }
            else
            {
                // Any DataType not matched above becomes nullable nvarchar(max).
                sb.Append("nvarchar(max) null");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Tests a type name against one group, ignoring case; an empty group gives false.
        /// </summary>
        private static bool Exists(string s, IEnumerable<string> items)
        {
            foreach (string item in items)
            {
                if (string.Compare(item, s, true) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The drop-and-create batch has no GO lines, so it goes straight to _ExecuteSQL and gets
        /// its retries.
        /// </summary>
        private static void CreateTable(SqlConnection db, string desttbname, DataTable schematable)
        {
            string createsql = GetCreateTableSQLViaSchemaTable(desttbname, schematable);
            _ExecuteSQL(db, createsql);
        }


        /// <summary>
        /// Copies every row of tb, 1000 rows per batch, mapping each source column to the
        /// destination column of the same name. Destination columns with no source, such as
        /// FI_SYNC_TIME, take their defaults. The names match because the table was built from the
        /// same reader's schema.
        /// </summary>
        private static void BulkCopyTable(SqlConnection db, string desttbname, DataTable tb)
        {
            using (SqlBulkCopy bulkCopy = new SqlBulkCopy(db))
            {
                bulkCopy.DestinationTableName = "[" + desttbname + "]";
                bulkCopy.BulkCopyTimeout = TIMEOUT;
                bulkCopy.BatchSize = 1000;
                foreach (DataColumn column in tb.Columns)
                {
                    SqlBulkCopyColumnMapping mapping = new SqlBulkCopyColumnMapping(column.ColumnName, column.ColumnName);
                    bulkCopy.ColumnMappings.Add(mapping);
                }
                bulkCopy.WriteToServer(tb);
            }
        }

        #endregion

        /// <summary>
        /// The cache job this importer runs; it is set once in the constructor and read by every
        /// instance method.
        /// </summary>
        private SQLQueryInfo Query;

        /// <summary>
        /// Read from FICParams on every access, so a changed setting applies to the next import.
        /// </summary>
        private static string DestinationDbString
        {
            get
            {
                return FICParams.FICExtDbConnectionString;
            }
        }

        public DataImportor(SQLQueryInfo query)
        {
            this.Query = query;
        }

        /// <summary>
        /// Runs the query's optional pre-load script after the table is recreated and before any
        /// rows arrive, so the script sees an empty table.
        /// </summary>
        private void BeforeSaveResult(SqlConnection db)
        {
            if (!string.IsNullOrWhiteSpace(Query.SQLBefore))
            {
                ExecuteSQL(db, Query.SQLBefore);
            }
        }

        /// <summary>
        /// Runs the optional post-load script, then upserts the registry row keyed by the query ID.
        /// Example: ExpireMinutes 30 sets EXPIRATION to the current UTC time plus 30 minutes. An
        /// existing row keeps its DataTableName, while a new row gets an empty one.
        /// </summary>
        private void AfterSaveResult(SqlConnection db)
        {
            if (!string.IsNullOrWhiteSpace(Query.SQLAfter))
            {
                ExecuteSQL(db, Query.SQLAfter);
            }
            SqlCommand cmd = new SqlCommand("if exists(select 1 from FICLOCALCACHEOBJECT where DataTableIID=@p1) " +
                " update FICLOCALCACHEOBJECT set CacheDataTableName=@p2,CREATETIME=GETUTCDATE(),EXPIRATION=DATEADD(minute,@p3,getutcdate()) where DataTableIID=@p1" +
                " else insert into FICLOCALCACHEOBJECT(DataTableIID,DataTableName,CacheDataTableName,CREATETIME,EXPIRATION) " +
                " values(@p1,'',@p2,getutcdate(),DATEADD(minute,@p3,getutcdate()))", db);
            cmd.Parameters.Add("@p1", SqlDbType.NVarChar).Value = Query.ID;
            cmd.Parameters.Add("@p2", SqlDbType.NVarChar).Value = Query.DestinationTableName;
            cmd.Parameters.Add("@p3", SqlDbType.Int).Value = Query.ExpireMinutes;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// 将源数据导入本地缓存表
        /// </summary>
        /// <param name="srctb"></param>
        /// <param name="schetb"></param>
        private void ImportData(DataTable srctb, DataTable schetb)
        {
            // One destination connection carries every step in the order create, before-SQL, bulk
            // copy, after-SQL. The registry row is written only after the copy succeeds, and a
            // failure at any step stops all later steps.
            using (SqlConnection db = new SqlConnection(DestinationDbString))
            {
                db.Open();
                CreateTable(db, Query.DestinationTableName, schetb);
                BeforeSaveResult(db);
                BulkCopyTable(db, Query.DestinationTableName, srctb);
                AfterSaveResult(db);
                db.Close();
            }
        }

        /// <summary>
        /// Reads the source rows, then writes them; the auto flag is only passed on to the cache
        /// log. Both failure paths write to the cache log and the host log, then rethrow. A null
        /// source, from a missing connection or an unsupported connection type, is logged as no
        /// data and returns without touching the destination.
        /// </summary>
        public void Import(bool auto)
        {
            Tuple<DataTable, DataTable> src = null;
            try
            {
                src = GetSourceTable();
            }
            catch (Exception ex)
            {
                Log(ex.Message, auto);
                FICHostEnvironment.WriteLog("Error", "FIC-CACHE", this.GetType().FullName + ".Import", "Get source data failed, id=" + Query.ID, ex.ToString());
                throw;
            }
            if (src == null)
            {
                Log("There is no data returned, id=" + Query.ID, auto);
                FICHostEnvironment.WriteLog("Error", "FIC-CACHE", this.GetType().FullName + ".Import", "There is no data returned, id=" + Query.ID, string.Empty);
                return;
            }
            if (src != null)
            {
                try
                {
                    ImportData(src.Item1, src.Item2);
                }
                catch (Exception ex)
                {
                    Log(ex.Message, auto);
                    FICHostEnvironment.WriteLog("Error", "FIC-CACHE", this.GetType().FullName + ".Import", "Error occurred while copying source table to local cached table, id=" + Query.ID, ex.ToString());
                    throw;
                }
            }
            // An empty message records a successful run in the cache log.
            Log("", auto);
        }
        /// <summary>
        /// 保存日志
        /// </summary>
        private void Log(string error, bool auto)
        {
            // A new manager is created for each call and writes the query's ID and name with the
            // message.
            DataTableCacheManager csManager = new DataTableCacheManager();
            csManager.WriteLog(Query.ID, Query.Name, error, auto);
        }

        /// <summary>
        /// 获取源数据
        /// </summary>
        /// <returns></returns>
        protected Tuple<DataTable, DataTable> GetSourceTable()
        {
            // Looks up the connection by ID and decrypts it. A null connection yields null, which
            // Import reports as no data. Generic connections are read through ODBC and Access
            // connections through OLE DB.
            var dc = DataConnectionManager.GetDataConnection(Query.ConnectionId, null);
            DataTableSecurity.DecryptDataConnection(dc);
            if (dc == null)
            {
                return null;
            }
            switch (dc.ConnectionType)
            {
                case DataConnectionType.Generic:
                    return GetODBCData(dc);
                case DataConnectionType.Microsoft_SQL_Server:
                    return GetMSSQLData(dc);
                case DataConnectionType.Oracle_Database:
                    return GetOracleData(dc);
                case DataConnectionType.Microsoft_Access:
                    return GetOleData(dc);
                case DataConnectionType.Intercompany_Connector:
                    return GetConnectorData(dc);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Each provider-specific reader keeps its connection open only for the read; the DataTable
        /// is fully loaded before the using block disposes the connection.
        /// </summary>
        private Tuple<DataTable, DataTable> GetOleData(FDataConnection dc)
        {
            using (OleDbConnection connection = new OleDbConnection(dc.ConnectionString))
            {
                connection.Open();
                return GetSourceTable(connection);
            }
        }

        private Tuple<DataTable, DataTable> GetOracleData(FDataConnection dc)
        {
            using (OracleConnection connection = new OracleConnection(dc.ConnectionString))
            {
                connection.Open();
                return GetSourceTable(connection);
            }
        }

        private Tuple<DataTable, DataTable> GetODBCData(FDataConnection dc)
        {
            using (System.Data.Odbc.OdbcConnection connection = new System.Data.Odbc.OdbcConnection(dc.ConnectionString))
            {
                connection.Open();
                return GetSourceTable(connection);
            }
        }

        private Tuple<DataTable, DataTable> GetMSSQLData(FDataConnection dc)
        {
            using (SqlConnection connection = new SqlConnection(dc.ConnectionString))
            {
                connection.Open();
                return GetSourceTable(connection);
            }
        }

        /// <summary>
        /// For two-phase queries the body is run as a scalar, and the result is itself the SQL that
        /// is then read as data; a null or DBNull result throws. Example: a body that returns the
        /// text "select * from T" causes that statement to be run and its rows loaded.
        /// </summary>
        private Tuple<DataTable, DataTable> GetSourceTable(DbConnection srcdb)
        {
            if (Query.IsTwoPhase)
            {
                var cmd1 = srcdb.CreateCommand();
                cmd1.CommandText = Query.SQlBody;
                cmd1.CommandTimeout = TIMEOUT;
                var sql = cmd1.ExecuteScalar();
                if (sql == null || Convert.IsDBNull(sql))
                {
                    throw new Exception("The sql scription is not a valid two phase sql scription.");
                }
                return GetSourceTable(srcdb, sql.ToString());
            }
            else
            {
                return GetSourceTable(srcdb, Query.SQlBody);
            }
        }

        /// <summary>
        /// The schema table must be read before Load, because Load consumes the reader. Item1 is
        /// the data, named after the destination table, and Item2 is the schema, which is the order
        /// ImportData expects.
        /// </summary>
        private Tuple<DataTable, DataTable> GetSourceTable(DbConnection srcdb, string sql)
        {
            var cmd = srcdb.CreateCommand();
            cmd.CommandText = sql;
            cmd.CommandTimeout = TIMEOUT;
            using (var reader = cmd.ExecuteReader())
            {
                DataTable schematable = reader.GetSchemaTable();
                DataTable tb = new DataTable() { TableName = Query.DestinationTableName };
                tb.Load(reader);
                reader.Close();
                return new Tuple<DataTable, DataTable>(tb, schematable);
            }
        }

        /// <summary>
        /// Connector sources send the body and the two-phase flag to the agent named in the
        /// connection string, so two-phase handling happens on the agent rather than in
        /// GetSourceTable. The result comes back in the same (data, schema) order.
        /// </summary>
        private Tuple<DataTable, DataTable> GetConnectorData(FDataConnection dc)
        {
            var connectorMgr = new ConnectorManager();
            var agentinfo = ConnectorManager.GetAgentInfoFromConnectionString(dc.ConnectionString);
            var cmd = connectorMgr.CreateQueryCommand(Query.SQlBody,
                    agentinfo.AgentIID,
                    agentinfo.AgentDbIID,
                    agentinfo.AgentToken,
                    Query.IsTwoPhase, -1, false, string.Empty);
            DataTable schematable;
            var tb = connectorMgr.GetConnectorDataTableAndSchemaTable(cmd, out schematable);
            return new Tuple<DataTable, DataTable>(tb, schematable);
        }
    }
}
