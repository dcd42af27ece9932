/*
 * Lists the tables, views and column metadata behind a stored data connection for the MSSQL,
 * Oracle, ODBC and Connector connection types. GetDBTableInfo and GetTableFields each load the
 * connection by ID and decrypt it, then branch on ConnectionType to a private helper. Each helper
 * queries a system catalog, a connector agent or an ADO.NET schema collection, and maps every row
 * into DBTableInfo or DBTableField. Native column type names are folded into the coarse DBDataType
 * categories by one of four mapping methods, chosen by where the row came from. The MSSQL and
 * Oracle helpers and both ODBC connection opens rethrow failures as FIException carrying
 * DataConnectionConnectFailed, while the ODBC helpers first retry with other catalog queries and
 * schema collections.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders.Manager;
using Zenlanix;
using Zenlanix.Data;
using VALRITRA.FI.UrlGenerator;
using Oracle.DataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Linq;
using System.Web;

namespace FI.FIC.Models
{
    /// <summary>
    /// Keeps no per-instance state of its own, so each call stands alone and builds its own
    /// connections.
    /// </summary>
    public class SQLGeneratorManager : ManagerBase
    {
        /// <summary>
        /// Message text for every FIException this class throws. Callers get the same wording
        /// whether the connection could not open or a later query or row mapping failed.
        /// </summary>
        public const string DataConnectionConnectFailed = "The selected Data Connection doesn't connect to the server.";
        /// <summary>
        /// Returns column metadata for the named tables. The result is empty when connectionIID is
        /// null, when a non-connector connection gets no table names, or when the connection type
        /// has no branch below.
        /// </summary>
        public List<DBTableField> GetTableFields(string connectionIID, string[] tables)
        {
            List<DBTableField> result = new List<DBTableField>();
            if (connectionIID != null)
            {
                FDataConnection dataConnection = DataConnectionManager.GetDataConnecionStructrue(connectionIID);
                // Runs before any branch reads ConnectionString, so every helper below receives
                // the string as it stands after this call.
                DataTableSecurity.DecryptDataConnection(dataConnection);
                if (dataConnection.ConnectionType == DataConnectionType.Connector)
                {
                    // The connector helper adds to this same list instead of returning one. It
                    // does its own null and empty checks on tables, so the quoting below is never
                    // needed on this path.
                    GetConnectorTableField(tables, dataConnection, result);
                }
                else if (tables != null && tables.Length > 0)
                {
                    // Builds a single-quoted, comma-separated list for SQL IN clauses and
                    // DataTable filters. A null name becomes an empty string, and each embedded
                    // quote is doubled, which both SQL and DataColumn expressions read as one
                    // literal quote. Example: {"Orders", "O'Brien"} becomes 'Orders','O''Brien'.
                    string tableFilters = "'" + string.Join("','", tables.Select(t => (t ?? string.Empty).Replace("'", "''")).ToArray<string>()) + "'";
                    // Any other connection type leaves result as the empty list created above.
                    switch (dataConnection.ConnectionType)
                    {
                        case DataConnectionType.MSSql:
                            result = GetMSSQLDBTableFields(dataConnection.ConnectionString, tableFilters);
                            break;
                        case DataConnectionType.Oracle:
                            result = GetOracleDBTableFields(dataConnection.ConnectionString, tableFilters);
                            break;
                        case DataConnectionType.ODBC:
                            result = GetODBCDBTableFields(dataConnection.ConnectionString, tableFilters);
                            break;
                        default:
                            break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the connection's tables and views, keyed by DBTableType. A key is present only
        /// if at least one object of that type was found. A null connectionIID, an empty catalog or
        /// an unhandled connection type all yield an empty dictionary.
        /// </summary>
        public Dictionary<DBTableType, List<DBTableInfo>> GetDBTableInfo(string connectionIID)
        {
            Dictionary<DBTableType, List<DBTableInfo>> dict = new Dictionary<DBTableType, List<DBTableInfo>>();
            if (connectionIID != null)
            {
                FDataConnection dataConnection = DataConnectionManager.GetDataConnecionStructrue(connectionIID);
                DataTableSecurity.DecryptDataConnection(dataConnection);
                // Stays null when ConnectionType matches no case below; the check before grouping
                // covers that.
                List<DBTableInfo> result = null;
                if (dataConnection.ConnectionType == DataConnectionType.Connector)
                {
                    ConnectorManager connectorManager = new ConnectorManager();
                    // The agent's address and credentials are parsed out of the connection string,
                    // not read from separate connection fields.
                    AgentInfoStruct agentInfoStr = ConnectorManager.GetAgentInfoFromConnectionString(dataConnection.ConnectionString);
                    KeyValuePair<string, string>[] dbTalbeViews = connectorManager.GetDataBaseTableAndView(agentInfoStr);
                    result = new List<DBTableInfo>();
                    if (dbTalbeViews != null)
                    {
                        foreach (KeyValuePair<string, string> item in dbTalbeViews)
                        {
                            DBTableInfo info = new DBTableInfo();
                            info.TableName = item.Key;
                            // Only a value equal to "table", ignoring case, counts as a table. Any
                            // other string the agent sends is treated as a view.
                            info.TableType = item.Value.Equals("table", StringComparison.OrdinalIgnoreCase) ? DBTableType.Table : DBTableType.View;
                            result.Add(info);
                        }
                    }
                }
                else
                {
                    switch (dataConnection.ConnectionType)
                    {
                        case DataConnectionType.MSSql:
                            result = GetMSSQLDBTableInfo(dataConnection.ConnectionString);
                            break;
                        case DataConnectionType.Oracle:
                            result = GetOracleDBTableInfo(dataConnection.ConnectionString);
                            break;
                        case DataConnectionType.ODBC:
                            result = GetODBCDBTableInfo(dataConnection.ConnectionString);
                            break;
                    }
                }
                if (result != null && result.Count > 0)
                {
                    // GroupBy yields each TableType once, in order of first appearance, so the Add
                    // below never meets a duplicate key.
                    foreach (var item in result.GroupBy(m => {
                        return m.TableType;
                    }))
                    {
                        if (item.Any())
                        {
                            dict.Add(item.Key, item.ToList());
                        }
                    }
                }
            }
            return dict;
        }
        /// <summary>
        /// Reads user tables (xtype U) and views (xtype V) from SQL Server's sysobjects catalog,
        /// ordered by name. An empty connection string returns an empty list without connecting.
        /// </summary>
        private List<DBTableInfo> GetMSSQLDBTableInfo(string connStr)
        {
            List<DBTableInfo> result = new List<DBTableInfo>();
            if (!string.IsNullOrEmpty(connStr))
            {
                DataTable dt = new DataTable();
                string sql = "select name as TabName,xtype from sysobjects where xtype in ('U','V') order by name";
                try
                {
                    FIDbAccess db = new FISqlConnection(connStr);
                    dt = db.GetDataTableBySQL(sql);
                    foreach (DataRow dr in dt.Rows)
                    {
                        DBTableInfo info = new DBTableInfo();
                        info.TableName = dr["TabName"].ToString();
                        // sysobjects.xtype is a fixed-width char column, so the value is trimmed
                        // before comparing. Without the trim, "U " would not equal "U" and every
                        // table would be reported as a view.
                        info.TableType = dr["xtype"].ToString().Trim().ToUpper() == "U" ? DBTableType.Table : DBTableType.View;
                        result.Add(info);
                    }
                }
                catch (Exception ex)
                {
                    // Covers both connecting and reading rows, so a bad column name in a result
                    // also surfaces as a connection failure.
                    throw new FIException(EC.Common_DB_DataConnectFailed, DataConnectionConnectFailed, ex);
                }
            }
            return result;
        }

        /// <summary>
        /// Column lookup for ODBC connections, with two steps. It first tries an Oracle-style
        /// user_tab_cols query; if that query or its row mapping throws, it falls back to the
        /// driver's "Columns" schema collection. Only a failure to open the connection is wrapped
        /// in FIException.
        /// </summary>
        private List<DBTableField> GetODBCDBTableFields(string connStr, string tableFilters)
        {
            List<DBTableField> results = new List<DBTableField>();
            if (!string.IsNullOrEmpty(tableFilters))
            {
                DataTable dt = new DataTable();
                using (OdbcConnection conn = new OdbcConnection(connStr))
                {
                    try
                    {
                        // Opened on its own so that an unreachable server fails fast. The fallback
                        // further down would otherwise mask it.
                        conn.Open();
                    }
                    catch (Exception ex)
                    {
                        throw new FIException(EC.Common_DB_DataConnectFailed, DataConnectionConnectFailed, ex);
                    }
                    try
                    {
                        // user_tab_cols only lists columns of tables owned by the connected user.
                        // Its NULLABLE column holds 'Y' or 'N'.
                        string sql = @"select  COLUMN_NAME  as ColumnName,table_name as TabName,DATA_TYPE as TypeName,DATA_LENGTH,NULLABLE,DATA_PRECISION,DATA_SCALE  
                                from  user_tab_cols  
                                where table_name in (" + tableFilters + ")";
                        OdbcCommand cmd = new OdbcCommand();
                        cmd.Connection = conn;
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandText = sql;
                        OdbcDataAdapter da = new OdbcDataAdapter(cmd);
                        da.Fill(dt);
                        foreach (DataRow dr in dt.Rows)
                        {
                            DBTableField info = new DBTableField();
                            info.TableName = dr["TabName"].ToString();
                            // Uses the Oracle type mapping because this branch only succeeds
                            // against a catalog shaped like Oracle's.
                            info.FieldType = GetOracleDataType(dr["TypeName"].ToString());
                            info.FieldTypeName = dr["TypeName"].ToString();
                            info.FieldName = dr["ColumnName"].ToString();
                            int length = 0;
                            // DATA_PRECISION and DATA_SCALE are null for non-numeric columns and
                            // read as empty strings. TryParse then fails and the property keeps
                            // its default, which applies to each of these parse steps.
                            if (int.TryParse(dr["DATA_LENGTH"].ToString(), out length))
                            {
                                info.Length = length;
                            }
                            info.IsNullAble = dr["NULLABLE"].ToString().Equals("Y", StringComparison.OrdinalIgnoreCase);
                            int precision = 0;
                            if (int.TryParse(dr["DATA_PRECISION"].ToString(), out precision))
                            {
                                info.Precision = precision;
                            }
                            int scale = 0;
                            if (int.TryParse(dr["DATA_SCALE"].ToString(), out scale))
                            {
                                info.Scale = scale;
                            }
                            results.Add(info);
                        }
                    }
                    catch (Exception)
                    {
                        // The ODBC "Columns" schema collection has TABLE_NAME, TYPE_NAME,
                        // COLUMN_SIZE, NULLABLE and DECIMAL_DIGITS columns. It returns columns for
                        // every table visible to the driver, so it is narrowed with the same
                        // quoted list built by GetTableFields.
                        dt = conn.GetSchema("Columns");
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            // DataTable.Select takes the same IN syntax as SQL, so the quoted list
                            // works here unchanged.
                            DataRow[] rows = dt.Select("TABLE_NAME in (" + tableFilters + ")");
                            DataView dv = dt.DefaultView;
                            dv.RowFilter = "TABLE_NAME in (" + tableFilters + ")";
                            DataTable table = dv.ToTable();
                            foreach (DataRow dr in rows)
                            {
                                DBTableField info = new DBTableField();
                                info.TableName = dr["TABLE_NAME"].ToString();
                                // Driver type names vary by data source, so the broader exact-name
                                // mapping is used instead of the Oracle one.
                                info.FieldType = GetAllDBDataType(dr["TYPE_NAME"].ToString());
                                info.FieldTypeName = dr["TYPE_NAME"].ToString();
                                info.FieldName = dr["COLUMN_NAME"].ToString();
                                int length = 0;
                                if (int.TryParse(dr["COLUMN_SIZE"].ToString(), out length))
                                {
                                    info.Length = length;
                                }
                                // ODBC reports nullability as 0, 1 or 2, and only 1 marks a
                                // nullable column. A value of 2 (unknown) is treated as not
                                // nullable.
                                info.IsNullAble = dr["NULLABLE"].ToString().Equals("1");
                                int scale = 0;
                                if (int.TryParse(dr["DECIMAL_DIGITS"].ToString(), out scale))
                                {
                                    info.Scale = scale;
                                }
                                results.Add(info);
                            }
                        }
                    }
                }
            }
            return results;
        }
        /// <summary>
        /// Asks the connector agent for the fields of each requested table, one request per table
        /// ID. The row's TableName is the ID that was requested, not a value returned by the agent.
        /// Errors from the agent are not wrapped here.
        /// </summary>
        private void GetConnectorTableField(string[] tables, FDataConnection connection, List<DBTableField> result)
        {
            ConnectorManager manager = new ConnectorManager();
            AgentInfoStruct infoStr = ConnectorManager.GetAgentInfoFromConnectionString(connection.ConnectionString);
            if (tables != null && tables.Length > 0)
            {
                foreach (string tableId in tables)
                {
                    DataTable temp = manager.GetTableAndViewFields(infoStr, tableId);
                    foreach (DataRow dr in temp.Rows)
                    {
                        DBTableField info = new DBTableField();
                        info.TableName = tableId;
                        info.FieldType = GetConnectorDataType(dr["DataType"].ToString());
                        info.FieldTypeName = dr["DataType"].ToString();
                        info.FieldName = dr["ColumnName"].ToString();
                        int length = 0;
                        if (int.TryParse(dr["ColumnSize"].ToString(), out length))
                        {
                            info.Length = length;
                        }
                        // Convert.ToBoolean accepts "True" or "False" in any case. Any other text,
                        // including an empty string from a null, throws FormatException.
                        info.IsNullAble = Convert.ToBoolean(dr["AllowDBNull"].ToString());
                        int precision = 0;
                        if (int.TryParse(dr["NumericPrecision"].ToString(), out precision))
                        {
                            info.Precision = precision;
                        }
                        int scale = 0;
                        if (int.TryParse(dr["NumericScale"].ToString(), out scale))
                        {
                            info.Scale = scale;
                        }
                        result.Add(info);
                    }
                }
            }
        }
        /// <summary>
        /// Table listing for ODBC, trying four sources in order until one fills the table: a
        /// sys.systable catalog, SQL Server's sysobjects, Oracle's user_objects, and finally the
        /// driver's "Tables" and "Views" schema collections. Each source is renamed or aliased to
        /// TabName and xtype, so one mapping loop handles all four.
        /// </summary>
        private List<DBTableInfo> GetODBCDBTableInfo(string connStr)
        {
            List<DBTableInfo> results = new List<DBTableInfo>();
            if (!string.IsNullOrEmpty(connStr))
            {
                // Skips objects created by the listed system users and tables whose names start
                // with pbcat. table_type values 'BASE' and 'View' mark tables and views.
                string sql = @"SELECT  sys.systable.table_name as TabName,sys.systable.table_type as xtype
                                FROM sys.systable, sys.SYSUSER
                                WHERE sys.systable.creator = sys.SYSUSER.user_id
                                    AND sys.SYSUSER.user_name NOT IN ( 'SYS', 'dbo','rs_systabgroup' ) 
                                    AND sys.systable.table_name NOT LIKE 'pbcat%'
                                    and sys.systable.table_type in('View','base')
                                ORDER BY sys.systable.table_name";
                DataTable dt = new DataTable();
                using (OdbcConnection conn = new OdbcConnection(connStr))
                {
                    try
                    {
                        conn.Open();
                    }
                    catch (Exception ex)
                    {
                        throw new FIException(EC.Common_DB_DataConnectFailed, DataConnectionConnectFailed, ex);
                    }
                    OdbcCommand cmd = new OdbcCommand();
                    cmd.Connection = conn;
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = sql;
                    OdbcDataAdapter da = new OdbcDataAdapter(cmd);
                    try
                    {
                        da.Fill(dt);
                    }
                    catch (Exception)
                    {
                        // The adapter holds a reference to cmd, so changing CommandText is enough
                        // for the next Fill to run the new query.
                        sql = "select name as TabName,xtype from sysobjects where xtype in ('U','V') order by name";
                        cmd.CommandText = sql;
                        try
                        {
                            da.Fill(dt);
                        }
                        catch (Exception)
                        {
                            sql = @"Select object_name as TabName,object_type as xtype From user_objects Where object_type in ('VIEW','TABLE')";
                            cmd.CommandText = sql;
                            try
                            {
                                da.Fill(dt);
                            }
                            catch (Exception)
                            {
                                // This last step is not in a try, so its exceptions reach the
                                // caller unwrapped. The filter only runs when rows exist, which
                                // keeps an empty collection from hitting a missing column.
                                dt = conn.GetSchema("Tables");
                                if (dt.Rows.Count > 0)
                                {
                                    dt.DefaultView.RowFilter = "TABLE_TYPE = 'TABLE'";
                                    dt = dt.DefaultView.ToTable();
                                }
                                DataTable view = conn.GetSchema("Views");
                                if (view.Rows.Count > 0)
                                {
                                    view.DefaultView.RowFilter = "TABLE_TYPE = 'VIEW'";
                                    view = view.DefaultView.ToTable();
                                }
                                // Merge appends the view rows to the table rows. The two columns
                                // are then renamed so the mapping loop below reads them like the
                                // SQL results.
                                dt.Merge(view);
                                dt.Columns["TABLE_NAME"].ColumnName = "TabName";
                                dt.Columns["TABLE_TYPE"].ColumnName = "xtype";
                            }
                        }
                    }
                }
                // Type codes that count as a table across the four sources: BASE from
                // sys.systable, U from sysobjects, and TABLE from user_objects and the schema
                // collections. For example, "U " trims to U and becomes Table, while "View"
                // uppercases to VIEW, is not listed, and becomes View.
                List<string> tableTypes = new List<string>() { "BASE", "TABLE", "U" };
                foreach (DataRow dr in dt.Rows)
                {
                    DBTableInfo info = new DBTableInfo();
                    info.TableName = dr["TabName"].ToString();
                    info.TableType = tableTypes.Contains(dr["xtype"].ToString().Trim().ToUpper()) ? DBTableType.Table : DBTableType.View;
                    results.Add(info);
                }
            }
            return results;
        }

        /// <summary>
        /// Column lookup for SQL Server. It joins syscolumns to sysobjects for the table name and
        /// to systypes for the type name. Matching both xtype and xusertype picks one systypes row
        /// per column, so a column is not listed once per alias type.
        /// </summary>
        private List<DBTableField> GetMSSQLDBTableFields(string connStr, string tableFilters)
        {
            List<DBTableField> results = new List<DBTableField>();
            if (!string.IsNullOrEmpty(tableFilters))
            {
                DataTable dt = new DataTable();
                try
                {
                    FIDbAccess db = new FISqlConnection(connStr);
                    string sql = @"select t1.name as ColumnName,t3.name as TypeName,t2.name as TabName,t2.xtype,t1.isnullable,t1.length as chartLength,t1.prec,t1.scale from syscolumns t1 
                                inner join sysobjects t2 on t2.id = t1.id 
                                inner join systypes t3 on t3.xtype = t1.xtype and t3.xusertype = t1.xusertype
                                where t2.name in (" + tableFilters + ") ";
                    dt = db.GetDataTableBySQL(sql);
                    foreach (DataRow dr in dt.Rows)
                    {
                        DBTableField info = new DBTableField();
                        info.TableName = dr["TabName"].ToString();
                        info.FieldType = GetMSSQLDataType(dr["TypeName"].ToString());
                        info.FieldTypeName = dr["TypeName"].ToString();
                        info.FieldName = dr["ColumnName"].ToString();
                        int length = 0;
                        // syscolumns.length is the storage size in bytes, so an nvarchar(10)
                        // column reports 20 here.
                        if (int.TryParse(dr["chartLength"].ToString(), out length))
                        {
                            info.Length = length;
                        }
                        // syscolumns.isnullable holds 1 for nullable columns and 0 otherwise.
                        info.IsNullAble = dr["isnullable"].ToString().Equals("1", StringComparison.OrdinalIgnoreCase);
                        int precision = 0;
                        if (int.TryParse(dr["prec"].ToString(), out precision))
                        {
                            info.Precision = precision;
                        }
                        int scale = 0;
                        if (int.TryParse(dr["scale"].ToString(), out scale))
                        {
                            info.Scale = scale;
                        }
                        results.Add(info);
                    }

                }
                catch (Exception ex)
                {
                    throw new FIException(EC.Common_DB_DataConnectFailed, DataConnectionConnectFailed, ex);
                }
            }
            return results;
        }
        /// <summary>
        /// Runs a query on a new Oracle connection. With isSchemaTable it returns only the reader's
        /// column schema (one row per result column) instead of data rows. Otherwise it returns
        /// data rows, capped by FICParams.MAX_RECORDS_DT_ALLOWED.
        /// </summary>
        public static DataTable GETDataTableByOrcale(string connStr, string sql, bool isSchemaTable = false)
        {
            Oracle.DataAccess.Client.OracleConnection con = new Oracle.DataAccess.Client.OracleConnection(connStr);
            Oracle.DataAccess.Client.OracleCommand SelectCommand = new Oracle.DataAccess.Client.OracleCommand();
            SelectCommand.Connection = con;
            SelectCommand.CommandText = sql;
            DataTable dt = new DataTable();
            if (isSchemaTable)
            {
                if (SelectCommand.Connection.State == ConnectionState.Closed)
                {
                    // ExecuteReader needs an open connection, unlike DataAdapter.Fill, which opens
                    // and closes a closed connection itself. CloseConnection closes it again when
                    // the reader is disposed.
                    SelectCommand.Connection.Open();
                }
                using (IDataReader de = SelectCommand.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    dt = de.GetSchemaTable();
                }
            }
            else
            {
                var adapter = new Oracle.DataAccess.Client.OracleDataAdapter(SelectCommand);
                int MaxRecord = FICParams.MAX_RECORDS_DT_ALLOWED;
                // A cap of zero or less means no limit. Otherwise only rows 0 to cap-1 are loaded;
                // with a cap of 5000, the first 5000 rows are kept.
                if (MaxRecord <= 0)
                {
                    adapter.Fill(dt);
                }
                else
                {
                    adapter.Fill(0, MaxRecord, dt);
                }
            }
            return dt;
        }
        /// <summary>
        /// Column lookup for Oracle through user_tab_cols, so only tables owned by the connected
        /// user are found. Oracle compares these names case-sensitively, so the requested names
        /// must match the case stored in the catalog.
        /// </summary>
        private List<DBTableField> GetOracleDBTableFields(string connStr, string tableFilters)
        {
            List<DBTableField> results = new List<DBTableField>();
            if (!string.IsNullOrEmpty(tableFilters))
            {
                DataTable dt = new DataTable();
                try
                {
                    string sql = @"select  COLUMN_NAME  as ColumnName,table_name as TabName,DATA_TYPE as TypeName,DATA_LENGTH,NULLABLE,DATA_PRECISION,DATA_SCALE  
                                from  user_tab_cols  
                                where table_name in (" + tableFilters + ")";
                    // The row cap in GETDataTableByOrcale applies here too, so at most
                    // MAX_RECORDS_DT_ALLOWED columns come back when the cap is positive.
                    dt = GETDataTableByOrcale(connStr, sql);
                    foreach (DataRow dr in dt.Rows)
                    {
                        DBTableField info = new DBTableField();
                        info.TableName = dr["TabName"].ToString();
                        info.FieldType = GetOracleDataType(dr["TypeName"].ToString());
                        info.FieldTypeName = dr["TypeName"].ToString();
                        info.FieldName = dr["ColumnName"].ToString();
                        int length = 0;
                        if (int.TryParse(dr["DATA_LENGTH"].ToString(), out length))
                        {
                            info.Length = length;
                        }
                        info.IsNullAble = dr["NULLABLE"].ToString().Equals("Y", StringComparison.OrdinalIgnoreCase);
                        int precision = 0;
                        if (int.TryParse(dr["DATA_PRECISION"].ToString(), out precision))
                        {
                            info.Precision = precision;
                        }
                        int scale = 0;
                        if (int.TryParse(dr["DATA_SCALE"].ToString(), out scale))
                        {
                            info.Scale = scale;
                        }
                        results.Add(info);
                    }

                }
                catch (Exception ex)
                {
                    throw new FIException(EC.Common_DB_DataConnectFailed, DataConnectionConnectFailed, ex);
                }
            }
            return results;
        }
        /// <summary>
        /// Lists the connected user's own tables and views from user_objects. Any object_type other
        /// than TABLE is reported as a view.
        /// </summary>
        private List<DBTableInfo> GetOracleDBTableInfo(string connStr)
        {
            List<DBTableInfo> results = new List<DBTableInfo>();
            if (!string.IsNullOrEmpty(connStr))
            {
                try
                {
                    string sql = @"Select object_name as TabName,object_type as xtype From user_objects Where object_type in ('VIEW','TABLE')";
                    DataTable dt = GETDataTableByOrcale(connStr, sql, false);
                    DBTableInfo info = new DBTableInfo(); ;
                    foreach (DataRow dr in dt.Rows)
                    {
                        info = new DBTableInfo();
                        info.TableName = dr["TabName"].ToString();
                        info.TableType = dr["xtype"].ToString().Trim().ToUpper() == "TABLE" ? DBTableType.Table : DBTableType.View;
                        results.Add(info);
                    }
                }
                catch (Exception ex)
                {
                    throw new FIException(EC.Common_DB_DataConnectFailed, DataConnectionConnectFailed, ex);
                }
            }
            return results;
        }

        /// <summary>
        /// 获取数据类型
        /// </summary>
        private DBDataType GetConnectorDataType(string typeName)
        {
            // Matches by substring, with the groups checked top to bottom and the first hit
            // winning. Example: "numeric(18,2)" contains "numeric" and maps to REAL, and
            // "datetime2" holds no earlier keyword, so it reaches the date group and maps to
            // DateTime. Text with no keyword, such as "varchar", stays String.
            DBDataType result = DBDataType.String;
            typeName = typeName.ToLower();
            if (typeName.IndexOf("tinyint", StringComparison.OrdinalIgnoreCase) >= 0
                || typeName.IndexOf("smallint", StringComparison.OrdinalIgnoreCase) >= 0
                || typeName.IndexOf("int", StringComparison.OrdinalIgnoreCase) >= 0
                || typeName.IndexOf("bigint", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                result = DBDataType.Integer;
            }
            else if (typeName.IndexOf("smallrealint", StringComparison.OrdinalIgnoreCase) >= 0
                || typeName.IndexOf("money", StringComparison.OrdinalIgnoreCase) >= 0
                || typeName.IndexOf("float", StringComparison.OrdinalIgnoreCase) >= 0
                || typeName.IndexOf("decimal", StringComparison.OrdinalIgnoreCase) >= 0
                || typeName.IndexOf("numeric", StringComparison.OrdinalIgnoreCase) >= 0
                || typeName.IndexOf("smallmoney", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                result = DBDataType.REAL;
            }
            else if (typeName.IndexOf("date", StringComparison.OrdinalIgnoreCase) >= 0
                || typeName.IndexOf("time", StringComparison.OrdinalIgnoreCase) >= 0
                || typeName.IndexOf("datetime2", StringComparison.OrdinalIgnoreCase) >= 0
                || typeName.IndexOf("smalldatetime", StringComparison.OrdinalIgnoreCase) >= 0
                || typeName.IndexOf("datetime", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                result = DBDataType.DateTime;
            }
            else if (typeName.IndexOf("bit", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                result = DBDataType.BOOL;
            }
            else if (typeName.IndexOf("uniqueidentifier", StringComparison.OrdinalIgnoreCase) >= 0
                || typeName.IndexOf("guid", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                result = DBDataType.GUID;
            }
            else
            {
                result = DBDataType.String;
            }
            return result;
        }
        /// <summary>
        /// Exact match on the lowercased name, used for ODBC schema-collection type names. A name
        /// with extra text, such as "varchar(10)" or "int identity", matches no case and becomes
        /// String.
        /// </summary>
        private DBDataType GetAllDBDataType(string typeName)
        {
            DBDataType result = DBDataType.String;
            typeName = typeName.ToLower();
            switch (typeName)
            {
                case "integer":
                case "tinyint":
                case "bigint":
                case "unsigned int":
                case "unsigned smallint":
                case "unsigned bigint":
                case "smallint":
                case "int":
                    result = DBDataType.Integer;
                    break;
                case "decimal":
                case "numeric":
                case "double":
                case "number":
                case "money":
                case "float":
                case "real":
                case "smallmoney":
                    result = DBDataType.REAL;
                    break;
                case "datetime":
                case "date":
                case "time":
                case "datetime2":
                case "smalldatetime":
                    result = DBDataType.DateTime;
                    break;
                case "bit":
                    result = DBDataType.BOOL;
                    break;
                case "guid":
                case "uniqueidentifier":
                    result = DBDataType.GUID;
                    break;
                default:
           	        result = DBDataType.String;
                    break;
            }
            return result;
        }
        /// <summary>
        /// Exact match on SQL Server systypes names after lowercasing. For example, "INT" maps to
        /// Integer and "nvarchar" falls through to String.
        /// </summary>
        private DBDataType GetMSSQLDataType(string typeName)
        {
            DBDataType result = DBDataType.String;
            typeName = typeName.ToLower();
            switch (typeName)
            {
                case "tinyint":
                case "smallint":
                case "int":
                case "bigint":
                    result = DBDataType.Integer;
                    break;
                case "decimal":
                case "numeric":
                case "real":
                case "money":
                case "float":
                case "smallmoney":
                    result = DBDataType.REAL;
                    break;
                case "datetime":
                case "date":
                case "time":
                case "datetime2":
                case "smalldatetime":
                    result = DBDataType.DateTime;
                    break;
                case "bit":
                    result = DBDataType.BOOL;
                    break;
                case "guid":
                case "uniqueidentifier":
                    result = DBDataType.GUID;
                    break;
                default:
                    result = DBDataType.String;
                    break;
            }
            return result;
        }
        /// <summary>
        /// Only a few Oracle type names are mapped. NUMBER is REAL even for whole-number columns,
        /// and names such as "TIMESTAMP(6)" or "VARCHAR2" match no case and become String.
        /// </summary>
        private DBDataType GetOracleDataType(string typeName)
        {
            DBDataType result = DBDataType.String;
            typeName = typeName.ToLower();
            switch (typeName)
            {
                case "integer":
                    result = DBDataType.Integer;
                    break;
                case "real":
                case "float":
                case "decimal":
                case "number":
                    result = DBDataType.REAL;
                    break;
                case "date":
                    result = DBDataType.DateTime;
                    break;
                default:
                    result = DBDataType.String;
                    break;
            }
            return result;
        }
    }
}
