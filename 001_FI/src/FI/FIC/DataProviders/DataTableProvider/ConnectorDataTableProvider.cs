/*
 * Loads rows for report data tables whose source is reached through a connector agent named in the
 * connection string, and, in a second class, for Excel sources read by an external table reader.
 * For connector tables, LoadDataTable picks one of three sources: a local SQL Server cache table
 * that is reloaded from the agent when needed, a copy table kept by a data transfer service, or a
 * direct agent query. GetCommandSQL and GetDTSQL build the SQL for each source after substituting
 * global variables. The two filter strings and the dsm manager are instance state that
 * LoadDataTable sets before it builds commands, so GetCommandSQL and GetFillDataMode depend on
 * being called after that. Rows are then tested with IsValid and capped at MaxRecordsToLoad,
 * either while a reader runs or in a second pass over a table that has already been filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Odbc;
using FI.FIC.DataProviders.HelpClass;
using FI.FIC.DataProviders.Manager;
using FI.FIC.DataProviders;
using System.Data.Common;
using FI.FIC.Models;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using VALRITRA.FI.UrlGenerator;
using Zenlanix.Data.Connector.DataObjects;
using FI.FIC.DataProviders.DataTableProvider.Extended;

namespace FI.FIC.DataProviders.DataTableProvider
{
    /// <summary>
    /// 外部数据表的Provider
    /// </summary>
    public class ConnectorDataTableProvider : FDataTableProvider
    {
        /// <summary>
        /// Set only in the non-cache path of LoadDataTable and never cleared. Once it names a copy
        /// table, both GetCommandSQL overloads answer every later non-schema request on this
        /// instance with a select from that table.
        /// </summary>
        private FICDataServiceManager dsm;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dt">DataTableStructure实例</param>
        /// <param name="userid">用户id</param>
        protected internal ConnectorDataTableProvider(DataTableStructure dt, Guid userid): base(dt, userid)
        {
            // Any exception from either decryption step is discarded, so the provider is still
            // built and later queries run with whatever connection and table values the structure
            // holds. The steps are wrapped separately, so a failure in the first does not skip the
            // second.
            try
            {
                DataTableSecurity.DecryptDataConnection(dt.DataConnection);
            }
            catch
            {
            }
            try
            {
                DataTableSecurity.DecryptDataTable(DTStructure);
            }
            catch { }
        }

        /// <summary>
        /// Shared by LoadDataTable, both GetCommandSQL overloads and GetFillDataMode. They start
        /// empty and are filled from GetFilterConditionSQLString by LoadDataTable, so a command
        /// built before that carries no filter. When both are empty there is no WHERE clause and
        /// the fill mode is DataAdapter.
        /// </summary>
        protected string DatatableFilterConditionSQLString = "";
        protected string ChartFilterConditionSQLString = "";

        /// <summary>
        /// 数据表DataTableSQL属性值
        /// </summary>
        private string _DataTableSQL = string.Empty;


        /// <summary>
        /// 获取数据表的SQL，该SQL使用了动态销量替换过了
        /// </summary>
        /// <returns></returns>
        protected virtual string GetDTSQL(bool forceRefresh = true)
        {
            // The cache check comes before the memoized SQL. With forceRefresh false and an
            // existing cache table, the caller reads the cache even when _DataTableSQL already
            // holds the substituted source SQL. The cache name is bracket-quoted for SQL Server.
            if (DTStructure.UseLocalCache && !forceRefresh && CacheDataTableHelper.FindCacheDataTable(FICExtDbAccess, DTStructure.CacheDataTableName))
            {
                return string.Format("select * from [{0}]",DTStructure.CacheDataTableName);
            }
            // Substitution runs once per instance: the result is kept in _DataTableSQL and
            // returned on later calls, so global variables reloaded afterwards never reach it. An
            // empty result is recomputed on every call, because the test is IsNullOrEmpty.
            if (string.IsNullOrEmpty(_DataTableSQL))
            {
                string strNewSQLString = DTStructure.DataTableSQL;
                List<KeyValuePair<string,string>> dyVars = DTGlobalVariable.Items.ToList();
                foreach (var datasql in DTGlobalVariable.Items)
                {
                    // Each key is used as a regular-expression pattern and each value as a Regex
                    // replacement string. Characters that are special in either syntax, such as $
                    // in a value, are therefore interpreted rather than copied literally.
                    Regex replaceRegex = new Regex(datasql.Key);
                    
                    strNewSQLString = replaceRegex.Replace(strNewSQLString, datasql.Value);
                }
                // Any "@@" left after the first pass is taken as a variable with no current entry.
                // The variable list is reloaded and every replacement is applied again to the
                // partly substituted text. This retry happens only once, so any "@@" still left
                // after the reload stays in the SQL.
                if(strNewSQLString.Contains("@@"))
                {
                    DTGlobalVariable.ReLoadGlobalVariable();
                    List<KeyValuePair<string, string>> dyVars2 = DTGlobalVariable.Items.ToList();
                    foreach (var datasql in dyVars2)
                    {
                        Regex replaceRegex = new Regex(datasql.Key);

                        strNewSQLString = replaceRegex.Replace(strNewSQLString, datasql.Value);
                    }
                }
                _DataTableSQL = strNewSQLString;
            }
            return _DataTableSQL;
        }

        /// <summary>
        /// 是否需要两段计算
        /// </summary>
        protected virtual bool TwoPhasesExecute
        {
            get
            {
                bool findExcelSql = false;
                bool isTwoPhases = false;

                // FindExcelSql parses the connection string on every read of this property, and
                // LoadDataTable reads it several times per load. Example: a table whose own
                // TwoPhasesExecute is false, on an Excel agent, with empty DataTableSQL, still
                // returns true.
                findExcelSql = this.FindExcelSql();
                if (this.DTStructure.TwoPhasesExecute | findExcelSql)
                {
                    isTwoPhases = true;
                }

                return isTwoPhases;
            }
        }

        /// <summary>
        /// 如果数据连接串中，表示excel的sqlText部分，数据表中的sql是空值的时候，应该启用二段执行方式，只显示需要查询的字段，而不是直接查询。
        /// </summary>
        /// <returns></returns>
        private bool FindExcelSql()
        {
            // Both conditions are needed. An Excel agent with its own DataTableSQL runs in one
            // phase, and a non-Excel agent with empty SQL is not switched to two phases here.
            AgentInfoStruct info = ConnectorManager.GetAgentInfoFromConnectionString(DTStructure.DataConnection.ConnectionString);
            if (info.AgentDbType == AgentDataConnectionTypes.Excel && string.IsNullOrEmpty(DTStructure.DataTableSQL))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 取得专用的数据库连接。
        /// </summary>
        /// <returns>DbConnection实例</returns>
        protected DbConnection GetExtDbConnection()
        {
            // Returned unopened, and the caller owns and disposes it. The adapter path lets Fill
            // open it, and the reader path opens it in ExecuteReader. LoadDataTable uses it to
            // read back the local cache table, which is why the command and adapter factories
            // below are also SqlClient types.
            return new SqlConnection(FICParams.FICExtDbConnectionString);
        }

        /// <summary>
        /// 是否使用SQL块
        /// </summary>
        protected virtual bool IsSQLBlock
        {
            get
            {
                // When true, neither GetCommandSQL overload wraps the substituted SQL in an outer
                // select, so no filter string is added to the SQL text for these tables.
                return this.TwoPhasesExecute || this.DTStructure.IsAdvancedSql;
            }
        }

        /// <summary>
        /// 取得物理结构
        /// </summary>
        /// <returns></returns>
        public override List<FICDataColumn> GetSchemaTable()
        {
            // The call below binds to the one-argument GetCommandSQL overload, because C# prefers
            // the candidate that needs no default argument. That overload calls GetDTSQL with
            // forceRefresh true, so the schema always comes from the source SQL and never from the
            // cache table. With schemaTable true it wraps the SQL in an outer select, or sends it
            // unchanged for SQL blocks and two-phase tables.
            var cm = new ConnectorManager();
            AgentInfoStruct info = ConnectorManager.GetAgentInfoFromConnectionString(DTStructure.DataConnection.ConnectionString);
            string excelsheetxml = "";
            // For Excel agents, the sheet and file name are packed into the extra XML argument.
            // Other agents get an empty string.
            if(info.AgentDbType == AgentDataConnectionTypes.Excel)
            {
                excelsheetxml = cm.CreateReserveXml(this.DTStructure.ExcelSheetName, this.DTStructure.ExcelFileName);
            }
            // Passes 0 in the position where the load calls pass their row limit (-1 or
            // MaxRecordsToLoad).
            var queryCommand = cm.CreateQueryCommand(this.GetCommandSQL(true),
                    info.AgentIID, info.AgentDbIID, info.AgentToken, TwoPhasesExecute, 0, false, excelsheetxml);
            if (this.Parameters.Count > 0)
            {
                // schemaTable true makes GetParamValue supply the default or a type placeholder,
                // such as 0 or today's date. The schema query can then bind every parameter even
                // when the user has set no values.
                this.AssignParameterValue(queryCommand, true);
            }
            return FICUtility.ConvertToFICDataColumns(cm.GetSchemaTable(queryCommand));
        }

        /// <summary>
        /// 抽象方法，由子类实现预览数据表的实际过程。
        /// </summary>
        /// <param name="forceRefresh">当DataTable设置了使用本地缓存的时候，设置本参数为True，强制刷新本地缓存</param>
        /// <param name="preview">为了复制逻辑时优化速度而设置的参数，目前只设置为true时候，不受其他参数影响，强制查询数据表。避免直接点击预览时间过长问题。</param>
        /// <returns>包含数据的DataTable</returns>
        protected override DataTable LoadDataTable(bool forceRefresh, bool preview)
        {
            DataTable dt = new DataTable();
            // For cached tables the helper decides whether the cache must be reloaded, replacing
            // the caller's forceRefresh. A false result sends the call to the second branch. A
            // preview skips the cache test entirely.
            if (this.DTStructure.UseLocalCache && !preview)
            {
                forceRefresh = CacheDataTableHelper.NeedLoad(FICExtDbAccess, this.DTStructure, forceRefresh);
            }

            //情况一： 如果本地表缓存，直接从本地表中获得数据
            if (this.DTStructure.UseLocalCache & forceRefresh && !preview)
            {

                // The filters are cleared first so that the agent query built below has no WHERE
                // clause and the whole source result is written to the cache. Filtering is applied
                // afterwards, when the cache is read back.
                DatatableFilterConditionSQLString = "";
                ChartFilterConditionSQLString = "";

                var cm1 = new ConnectorManager();
                AgentInfoStruct info1 = ConnectorManager.GetAgentInfoFromConnectionString(DTStructure.DataConnection.ConnectionString);
                string excelsheetxml1 = "";
                if (info1.AgentDbType == AgentDataConnectionTypes.Excel)
                {
                    excelsheetxml1 = cm1.CreateReserveXml(this.DTStructure.ExcelSheetName, this.DTStructure.ExcelFileName);
                }
                // This is the two-argument overload with forceRefresh true, so GetDTSQL skips its
                // cache branch and returns the source SQL. Two-phase tables pass -1 and load every
                // row; other tables are capped at MaxRecordsToLoad even when filling the cache.
                var queryCommand1 = cm1.CreateQueryCommand(this.GetCommandSQL(false, true),
                        info1.AgentIID, info1.AgentDbIID, info1.AgentToken, TwoPhasesExecute,
                        TwoPhasesExecute ? -1 : this.MaxRecordsToLoad, false, excelsheetxml1);
                if (this.Parameters.Count > 0)
                {
                    this.AssignParameterValue(queryCommand1, false);
                }
                // Returns the data and the original schema table. Both are handed to BulkCopyTable
                // along with the cache table name, and the indexes and cache log are set after the
                // copy.
                dt = cm1.GetConnectorDataTableAndSchemaTable(queryCommand1, out DataTable origdt);
                CacheDataTableHelper.BulkCopyTable(this.DTStructure.CacheDataTableName, dt, origdt);
                CacheDataTableHelper.SetDataTableIndex(FICExtDbAccess,
                this.DTStructure.DataTableIndexes, this.DTStructure.CacheDataTableName);//设置索引信息，提高读取速度。
                CacheDataTableHelper.SetCacheLog(FICExtDbAccess, this.DTStructure);

                // The filters are computed only now, after the cache has been filled, so that the
                // read-back query includes them.
                DatatableFilterConditionSQLString = this.GetFilterConditionSQLString(FilterConditionType.Datatable);
                ChartFilterConditionSQLString = this.GetFilterConditionSQLString(FilterConditionType.Chart);

                // DataReader when either filter string is set, DataAdapter otherwise.
                FillDataMode mode = this.GetFillDataMode();
                using (DbConnection db = GetExtDbConnection())
                {
                    if (mode == FillDataMode.DataAdapter)
                    {
                        // forceRefresh false makes GetDTSQL return select * from the freshly
                        // filled cache table, and the two-argument GetCommandSQL then wraps it
                        // with the filter. Example for a non-block table with cache T and filter
                        // a>1: select * from (select * from [T]) t where a>1.
                        dt = LoadDataTableFromDataAdapter(db,false);
                    }
                    else
                    {
                        dt = LoadDataTableFromDataReader(db,false);
                    }
                    if (SpecialGlobalFilter != null)
                    {
                        this.FilterSpecialGlobalFilter(dt);
                    }

                    // RefreshTime is attached only on this branch. Tables returned from the other
                    // branch get no such property from this method.
                    dt.ExtendedProperties["RefreshTime"] = CacheDataTableHelper.GetCacheDataTableCacheTime(FICExtDbAccess, this.DTStructure.IID);

                    return dt;
                }
            }
            else
            {
                DatatableFilterConditionSQLString = this.GetFilterConditionSQLString(FilterConditionType.Datatable);
                ChartFilterConditionSQLString = this.GetFilterConditionSQLString(FilterConditionType.Chart);

                FillDataMode mode = this.GetFillDataMode();
                // A data transfer manager is created only for a saved table (IID not the
                // empty-Guid string) of SQL type, with no table parameters, not cached and not
                // previewed. Because UseLocalCache must be false, the forceRefresh passed on is
                // always the caller's own.
                if (!preview)
                {
                    if (!DTStructure.IID.Equals(Guid.Empty.ToString()) && this.DTStructure.Type == EMDataTableType.SQL)
                    {
                        if (DTStructure.TableParams == null || DTStructure.TableParams.Count == 0)
                        {
                            if (!DTStructure.UseLocalCache)
                            {

                                dsm = new FICDataServiceManager(forceRefresh, DTStructure.IID.ToString());

                            }
                        }
                    }
                }

                // The test reads the field, so a manager left from an earlier load on this
                // instance also sends this load to its copy table, even for a preview.
                if (dsm == null || string.IsNullOrEmpty(dsm.CopyTableName))
                {
                    var cm1 = new ConnectorManager();
                    AgentInfoStruct info1 = ConnectorManager.GetAgentInfoFromConnectionString(DTStructure.DataConnection.ConnectionString);
                    string excelsheetxml1 = "";
                    if (info1.AgentDbType == AgentDataConnectionTypes.Excel)
                    {
                        excelsheetxml1 = cm1.CreateReserveXml(this.DTStructure.ExcelSheetName, this.DTStructure.ExcelFileName);
                    }
                    // This binds to the one-argument overload, which calls GetDTSQL with its
                    // default forceRefresh of true. This path therefore always queries the agent
                    // and never the cache table, even for a cached table whose cache did not need
                    // reloading. Filters are still added to the SQL there for tables that are
                    // neither two-phase nor SQL blocks.
                    var queryCommand1 = cm1.CreateQueryCommand(this.GetCommandSQL(false),
                            info1.AgentIID, info1.AgentDbIID, info1.AgentToken, TwoPhasesExecute,
                            TwoPhasesExecute ? -1 : this.MaxRecordsToLoad, false, excelsheetxml1);
                    if (this.Parameters.Count > 0)
                    {
                        this.AssignParameterValue(queryCommand1, false);
                    }
                    dt = cm1.GetConnectorDataTable(queryCommand1);
                    if (SpecialGlobalFilter != null)
                    {
                        this.FilterSpecialGlobalFilter(dt);
                    }
                }
                //情况二： 如果启用的数据传输服务，从数据传输储存中取数据。
                else
                {
                    // The copy lives in the database named by the manager's destination string, so
                    // a plain SqlConnection is used instead of the agent. GetCommandSQL(false)
                    // returns select * from the copy table, because dsm has a CopyTableName on
                    // this branch, so no filter is added to the SQL.
                    using (System.Data.SqlClient.SqlConnection db = new SqlConnection(dsm.FICDataServiceDestDbString))
                    {
                        //从传输储存中然后取数
                        db.Open();
                        System.Data.SqlClient.SqlCommand cmd1 = new System.Data.SqlClient.SqlCommand();
                        cmd1.Connection = db;
                        cmd1.CommandTimeout = this.DTStructure.QueryTimeout;
                        cmd1.CommandText = GetCommandSQL(false);
                        System.Data.SqlClient.SqlDataAdapter dap1 = new System.Data.SqlClient.SqlDataAdapter();
                        dap1.SelectCommand = cmd1;
                        // Two-phase tables and a limit of 0 or less fill every row. Otherwise Fill
                        // stops after recordsToLoad rows, starting at record 0.
                        int recordsToLoad = TwoPhasesExecute ? -1 : MaxRecordsToLoad;
                        if (recordsToLoad <= 0)
                            dap1.Fill(dt);
                        else
                            dap1.Fill(0, recordsToLoad, new DataTable[] { dt });
                        // Dropping the copy table's sync-time column keeps that service column out
                        // of the result.
                        if (dt.Columns.Contains("FIC_DTSVC_SYNC_TIME"))
                            dt.Columns.Remove("FIC_DTSVC_SYNC_TIME");//去除FIC_DTSVC_SYNC_TIME
                    }
                }

                //两段计算数据表之下的数据过滤功能
                // No reader ran on this path, whatever the mode: the rows were filled as a whole,
                // so they are filtered and limited as adapter results.
                dt = this.ProcessTwoPhasesExecuteForFilter(dt, FillDataMode.DataAdapter);
                if (SpecialGlobalFilter != null)
                {
                    this.FilterSpecialGlobalFilter(dt);
                }

                return dt;
            }
        }

        /// <summary>
        /// 从激发DataAdapter模式直接产生的数据。
        /// </summary>
        /// <param name="db">数据连接实例</param>
        /// <param name="forceRefresh"></param>
        /// <returns>产生的数据表</returns>
        protected virtual DataTable LoadDataTableFromDataAdapter(DbConnection db, bool forceRefresh = true)
        {
            DbCommand cmd = this.GetDbCommand(db, false, forceRefresh);//这个模式的DataReader,在输出时会把连接的所有Source列包括进来！
            cmd.Connection = db;
            var dap = this.GetDbDataAdapter();
            dap.SelectCommand = cmd;
            DataTable dt = new DataTable();
            // Fill opens and closes the connection itself when it is closed, and a limit of 0 or
            // less loads everything. No IsValid test runs here; LoadDataTable calls this method
            // only when GetFillDataMode returns DataAdapter, that is, when both filter strings are
            // empty.
            if (MaxRecordsToLoad <= 0)
                dap.Fill(dt);
            else
                dap.Fill(0, MaxRecordsToLoad, new DataTable[] { dt });
            return dt;
        }

        /// <summary>
        /// 取得DbCommand实例。重载可以取得特定类型的Command
        /// </summary>
        /// <returns>DbCommand实例</returns>
        protected DbCommand GetDbCommand()
        {
            // A SqlCommand matches the SqlConnection from GetExtDbConnection and the
            // SqlDataAdapter below. GetDbCommand(db, ...) sets the same timeout again after
            // calling this.
            return new SqlCommand()
            {
                CommandTimeout = this.DTStructure.QueryTimeout
            };
        }

        /// <summary>
        /// 取得DbDataAdapter类。
        /// </summary>
        /// <returns></returns>
        protected DbDataAdapter GetDbDataAdapter()
        {
            return new SqlDataAdapter();
        }

        /// <summary>
        /// 从激发DataReader模式直接产生的数据。
        /// </summary>
        /// <param name="db">数据连接实例</param>
        /// <param name="forceRefresh"></param>
        /// <returns>产生的数据表</returns>
        protected virtual DataTable LoadDataTableFromDataReader(DbConnection db, bool forceRefresh = true)
        {
            // A limit of 0 or less means no limit. Int32.MaxValue is used instead, so the counter
            // test below never stops the loop early.
            int maxRecordsToLoad = MaxRecordsToLoad <= 0 ? Int32.MaxValue : MaxRecordsToLoad;
            // ExecuteReader runs with CommandBehavior.CloseConnection, so disposing the reader
            // also closes db.
            using (DbDataReader reader = this.ExecuteReader(db, false, forceRefresh))
            {
                DataTable tblSchema = reader.GetSchemaTable();

                // The result columns come from the reader's schema table, and each row array is
                // sized to that column count. GetValues copies only as many values as the array
                // holds.
                DataTable dt = this.CreateResultDataTable(tblSchema);
                int loadCount = 0;
                int colsCount = dt.Columns.Count;

                // BeginLoadData suspends notifications, index upkeep and constraints during the
                // bulk add, and EndLoadData restores them.
                dt.BeginLoadData();
                while (reader.Read())
                {
                    // Rows that fail IsValid are skipped and do not count toward the limit, so the
                    // limit counts kept rows. Example: with a limit of 100 and every second row
                    // invalid, about 200 rows are read.
                    if (IsValid(reader))
                    {
                        Object[] arr = new Object[colsCount];
                        reader.GetValues(arr);
                        dt.Rows.Add(arr);
                        loadCount++;
                        if (loadCount >= maxRecordsToLoad)
                            break;
                    }
                }
                reader.Close();
                dt.EndLoadData();
                return dt;
            }

        }


        /// <summary>
        /// 取得SQL命令
        /// </summary>
        /// <param name="schemaTable">是否取得结构SQL</param>
        /// <param name="cache">是否使用的是数据源的SQL,如果本地表缓存，则不使用数据源，直接转为从本地存储获得数据。</param>
        /// <returns>返回Command CommandText的值</returns>
        protected virtual string GetCommandSQL(bool schemaTable, bool forceRefresh = true)
        {
            // Non-schema requests go to the data transfer copy whenever dsm has one. Schema
            // requests always fall through to the source SQL.
            if (dsm != null && !string.IsNullOrEmpty(dsm.CopyTableName) && !schemaTable)
            {
                return string.Format("select * from {0}",dsm.CopyTableName);
            }
            else //情况二:数据表不使用临时数据存储服务 ,程序自动采用vm及复杂SQL中间表方式，将数据发值临时表。
            {
                string cmdText = "";
                // Unlike the one-argument overload, this one passes forceRefresh to GetDTSQL, so a
                // false value can turn the inner SQL into a select from the local cache table.
                if (IsSQLBlock)
                {
                    cmdText = GetDTSQL(forceRefresh);
                }
                else if (schemaTable)
                {
                    // where 1=0 returns no rows but the full column list. Example: select * from
                    // (select a,b from x) t where 1=0.
                    cmdText = string.Format("select * from ({0}) t where 1=0", GetDTSQL(forceRefresh));
                }
                else
                {
                    // With in-memory datatable filtering on, the datatable filter stays out of the
                    // SQL, and only the chart filter goes into the WHERE clause.
                    if (!string.IsNullOrEmpty(DatatableFilterConditionSQLString) && FICParams.FilterDatatableInMemory)
                    {
                        if (!string.IsNullOrEmpty(ChartFilterConditionSQLString))
                        {
                            cmdText = string.Format("select * from ({0}) t where {1}", GetDTSQL(forceRefresh), ChartFilterConditionSQLString);
                        }
                        else
                        {
                            cmdText = GetDTSQL(forceRefresh);
                        }
                    }
                    else if (string.IsNullOrEmpty(DatatableFilterConditionSQLString) && string.IsNullOrEmpty(ChartFilterConditionSQLString))
                    {
                        cmdText = GetDTSQL(forceRefresh);
                    }
                    else
                    {
                        // Both filters are requested again from GetFilterConditionSQLString
                        // instead of joining the two fields. An empty result leaves the SQL
                        // unwrapped.
                        string whereClause = GetFilterConditionSQLString(FilterConditionType.Both);
                        if (string.IsNullOrEmpty(whereClause))
                        {
                            cmdText = GetDTSQL(forceRefresh);
                        }
                        else
                        {
                            cmdText = string.Format("select * from ({0}) t where {1}", GetDTSQL(forceRefresh), whereClause);
                        }
                    }
                }

                return cmdText;
            }            
        }


        /// <summary>
        /// 执行命令，得到数据读取器
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="schemaTable">是否只获取表架构</param>
        /// <param name="forceRefresh">不注释</param>
        /// <returns>返回数据读取器</returns>
        protected virtual DbDataReader ExecuteReader(DbConnection db, bool schemaTable, bool forceRefresh = true)
        {
            // Opening is skipped when the caller has already opened db. Either way, the connection
            // is closed when the reader is closed.
            DbCommand cmd = this.GetDbCommand(db, schemaTable, forceRefresh);
            cmd.Connection = db;
            if (db.State != ConnectionState.Open)
            {
                db.Open();
            }
            return cmd.ExecuteReader(CommandBehavior.CloseConnection);     
        }

        /// <summary>
        /// 取得实际执行的DbCommand实例
        /// </summary>
        /// <param name="db">DbConnection实例</param>
        /// <param name="schemaTable">是否取得结构SQL</param>
        /// <param name="forceRefresh">不注释</param>
        /// <returns>取得了一个配置好了的DbCommand实例。</returns>
        protected virtual DbCommand GetDbCommand(DbConnection db, bool schemaTable, bool forceRefresh = true)
        {
            // The text comes from the two-argument GetCommandSQL, so forceRefresh reaches GetDTSQL
            // and can select the cache table.
            DbCommand cmd = this.GetDbCommand();
            cmd.Connection = db;
            cmd.CommandTimeout = this.DTStructure.QueryTimeout;
            cmd.CommandText = this.GetCommandSQL(schemaTable, forceRefresh);
            return cmd;
        }

        /// <summary>
        /// 取得填充数据集的模式
        /// </summary>
        /// <returns>填充数据集的模式</returns>
        public FillDataMode GetFillDataMode()
        {
            // DataAdapter exactly when both filter strings are empty. Any non-empty filter string
            // gives DataReader, whose read loop tests each row with IsValid.
            if (string.IsNullOrEmpty(DatatableFilterConditionSQLString) && string.IsNullOrEmpty(ChartFilterConditionSQLString))
            {
                return FillDataMode.DataAdapter;
            }
            else if (IsSQLBlock)
            {
                return FillDataMode.DataReader;
            }
            else if (!string.IsNullOrEmpty(DatatableFilterConditionSQLString) || !string.IsNullOrEmpty(ChartFilterConditionSQLString))
            {
                return FillDataMode.DataReader;
            }
            else
            {
                return FillDataMode.DataAdapter;
            }
        }

        /// <summary>
        /// 处理两段计算数据表下的数据过滤
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        private DataTable ProcessTwoPhasesExecuteForFilter(DataTable dt, FillDataMode mode)
        {
            // Only DataAdapter results get this second pass, since reader results were already
            // tested row by row. Clone copies the columns and constraints but no rows, and rows
            // are then added back under the same IsValid test and limit as the reader loop.
            if (mode == FillDataMode.DataAdapter)//带过滤器的SQL块数据表统一采用reader模式读取数据
            {
                DataTable result = dt.Clone();
                int maxRecordsToLoad = MaxRecordsToLoad <= 0 ? Int32.MaxValue : MaxRecordsToLoad;
                int loadCount = 0;
                result.BeginLoadData();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var dr = dt.Rows[i];
                    if (IsValid(dr))
                    {
                        result.Rows.Add(dr.ItemArray);
                        loadCount++;
                        if (loadCount >= maxRecordsToLoad)
                            break;
                    }
                }
                result.EndLoadData();
                return result;
            }
            return dt;
        }

        /// <summary>
        /// 取得SQL命令
        /// </summary>
        /// <param name="schemaTable">是否取得结构SQL</param>
        /// <returns>返回Command CommandText的值</returns>
        protected virtual string GetCommandSQL(bool schemaTable)
        {
            // Unlike the two-argument overload, this one calls GetDTSQL with its default
            // forceRefresh of true, so the text never comes from the cache table. Its schema form
            // has no where 1=0 clause, and two-phase tables get the substituted SQL unchanged.
            string cmdText = "";
            //数据指令。
            //情况一：数据表使用数据传输服务
            if (dsm != null && !string.IsNullOrEmpty(dsm.CopyTableName) && !schemaTable)
            {
                return string.Format("select * from {0}",dsm.CopyTableName);
            }
            else //情况二:数据表不使用临时数据存储服务 ,程序自动采用vm及复杂SQL中间表方式，将数据发值临时表。
            {
                // Two-phase tables skip all of the wrapping below and are sent with no filter
                // clause.
                if (!TwoPhasesExecute)//不 两段执行
                {
                    if (IsSQLBlock)
                    {
                        cmdText = GetDTSQL();
                    }
                    else if (schemaTable)
                    {
                        cmdText = string.Format("select * from ({0}) t", GetDTSQL());
                    }
                    else
                    {
                        // The filter rules match the other overload: the datatable filter stays
                        // out of the SQL when filtering in memory; otherwise both filters are
                        // combined into one WHERE clause.
                        if (!string.IsNullOrEmpty(DatatableFilterConditionSQLString) && FICParams.FilterDatatableInMemory)
                        {
                            if (!string.IsNullOrEmpty(ChartFilterConditionSQLString))
                            {
                                cmdText = string.Format("select * from ({0}) t where {1}", GetDTSQL(), ChartFilterConditionSQLString);
                            }
                            else
                            {
                                cmdText = GetDTSQL();
                            }
                        }
                        else
                        {
                            string whereClause = GetFilterConditionSQLString(FilterConditionType.Both);
                            if (string.IsNullOrEmpty(whereClause))
                            {
                                cmdText = GetDTSQL();
                            }
                            else
                            {
                                cmdText = string.Format("select * from ({0}) t where {1}", GetDTSQL(), whereClause);
                            }
                        }
                    }
                }
                else
                {
                    cmdText = GetDTSQL();
                }
            }

            return cmdText;
        }

        /// <summary>
        /// 将本地参数传递给实际的DataCommand实例
        /// </summary>
        /// <param name="dbcmd">实际的DataCommand实例</param>
        protected void AssignParameterValue(QueryCommand dbcmd, bool schemaTable)
        {
            QueryCommand cmd = dbcmd;

            // Where is lazy, so each local parameter is checked against cmd.Parameters as it
            // stands at that moment. A name the command already has is skipped, and so is a second
            // local parameter with a name that this loop has already added.
            var parameters = this.Parameters.Where(t => !cmd.Parameters.Any(p => p.Name == t.Name));
            foreach (var param in parameters)
            {
                switch (param.DataType)
                {
                    case DBDataType.Int:
                        // Convert.ToInt32 turns null into 0, so an unset Int parameter with no
                        // default is sent as "0". A value that cannot be converted throws here.
                        cmd.Parameters.Add(new QueryParam(param.Name, Convert.ToInt32(GetParamValue(schemaTable, param)).ToString(), QueryPramTypes.Int32));
                        break;
                    case DBDataType.DateTime:
                        // An unset parameter with no default is sent as null.
                        cmd.Parameters.Add(new QueryParam(param.Name, GetParamValue(schemaTable, param)?.ToString(), QueryPramTypes.DateTime));
                        break;
                    case DBDataType.Decimal:
                        // Decimal values are sent as Double. BigInt below is sent as Int32 with
                        // the value's text, and UniqueIdentifier and Bit are sent as strings.
                        cmd.Parameters.Add(new QueryParam(param.Name, GetParamValue(schemaTable, param)?.ToString(), QueryPramTypes.Double));
                        break;
                    case DBDataType.UniqueIdentifier:
                        cmd.Parameters.Add(new QueryParam(param.Name, GetParamValue(schemaTable, param)?.ToString(), QueryPramTypes.String));
                        break;
                    case DBDataType.BigInt:
                        cmd.Parameters.Add(new QueryParam(param.Name, GetParamValue(schemaTable, param)?.ToString(), QueryPramTypes.Int32));
                        break;
                    case DBDataType.Bit:
                        cmd.Parameters.Add(new QueryParam(param.Name, GetParamValue(schemaTable, param)?.ToString(), QueryPramTypes.String));
                        break;
                    // Parameters of any other data type are not added, so the command gets no
                    // value for them.
                    default:
                        break;
                }
            }           
        }

        /// <summary>
        /// 取得参数值。
        /// </summary>
        /// <param name="schemaTable"></param>
        /// <param name="param"></param>
        /// <returns>参数值</returns>
        protected static object GetParamValue(bool schemaTable, FParameter param)
        {
            switch (param.DataType)
            {
                case DBDataType.Int:
                    // Run queries take the user's value when one is set and not null; otherwise
                    // they take the default, which may be null. Schema queries take the default or
                    // a type placeholder, so the statement can still bind.
                    if (!schemaTable)
                    {
                        return (!param.ValueSetted || (param.Value == null)) ? param.DefaultValue : param.Value;
                    }
                    else
                    {
                        return (param.DefaultValue != null) ? param.DefaultValue : 0;
                    }
                case DBDataType.DateTime:
                    if (!schemaTable)
                    {
                        return (!param.ValueSetted || (param.Value == null)) ? param.DefaultValue : param.Value;
                    }
                    else
                    {
                        // Example: a DateTime parameter with no default gets today's date for
                        // schema queries.
                        return (param.DefaultValue != null) ? param.DefaultValue : DateTime.Today;
                    }
                case DBDataType.Decimal:
                    if (!schemaTable)
                    {
                        return (!param.ValueSetted || (param.Value == null)) ? param.DefaultValue : param.Value;
                    }
                    else
                    {
                        return (param.DefaultValue != null) ? param.DefaultValue : 0d;
                    }
                case DBDataType.UniqueIdentifier:
                    if (!schemaTable)
                    {
                        // An unset parameter with a null default gives null.
                        return (!param.ValueSetted || (param.Value == null)) ? param.DefaultValue?.ToString() : param.Value.ToString();
                    }
                    else
                    {
                        // A unique-identifier parameter with no default gets the empty-Guid string
                        // for schema queries.
                        return (param.DefaultValue != null) ? param.DefaultValue : Guid.Empty.ToString();
                    }
                case DBDataType.BigInt:
                    if (!schemaTable)
                    {
                        return (!param.ValueSetted || (param.Value == null)) ? param.DefaultValue : param.Value;
                    }
                    else
                    {
                        return (param.DefaultValue != null) ? param.DefaultValue : 0;
                    }
                case DBDataType.Bit:
                    if (!schemaTable)
                    {
                        return (!param.ValueSetted || (param.Value == null)) ? param.DefaultValue?.ToString() : param.Value.ToString();
                    }
                    else
                    {
                        return (param.DefaultValue != null) ? param.DefaultValue : Guid.Empty.ToString();
                    }
                default:
                    if (!schemaTable)
                    {
                        return (!param.ValueSetted || (param.Value == null)) ? param.DefaultValue.ToString() : param.Value.ToString();
                    }
                    else
                    {
                        return (param.DefaultValue != null) ? param.DefaultValue : Guid.Empty.ToString();
                    }
            }
        }        
    }

    /// <summary>
    /// 外部数据表的Provider
    /// </summary>
    public class ExcelDataTableProvider : ExtendedDataTableProvider
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dt">DataTableStructure实例</param>
        /// <param name="userid">用户id</param>
        protected internal ExcelDataTableProvider(DataTableStructure dt, Guid userid) : base(dt, userid)
        {
            // This is the same decryption as the connector provider, with any failure ignored in
            // each step separately.
            try
            {
                DataTableSecurity.DecryptDataConnection(dt.DataConnection);
            }
            catch
            {
            }
            try
            {
                DataTableSecurity.DecryptDataTable(DTStructure);
            }
            catch { }
        }

        /// <summary>
        /// 抽象方法，由子类实现加载数据表的实际过程。
        /// </summary>
        /// <param name="forceRefresh">强制强制刷新缓存表</param>
        /// <returns>包含数据的DataTable</returns>
        protected override DataTable LoadDataTable(bool forceRefresh, bool preview)
        {
            // The external reader receives the connection string and the table SQL. Unlike the
            // schema calls below, no LicenseID is set here. forceRefresh and preview are not used
            // by this load.
            RelationParameters relpara = new RelationParameters()
            {
                DCParameters = DTStructure.DataConnection.ConnectionString,
                DTParameters = DTStructure.DataTableSQL
            };
            ExcelDataTable et = new ExcelDataTable();
            DataTable dtTemp = et.GetExternalDataTable(relpara);
            // A null read falls back to GetDataTable, which returns the schema call's result, so
            // the caller gets a table rather than null.
            if (dtTemp == null)
            {
                return GetDataTable();
            }
            // An empty table is returned as read, skipping the copy below.
            if (dtTemp.Rows.Count == 0)
            {
                return dtTemp;
            }
            // Rows are copied into a clone, keeping only those that pass IsValid, up to
            // MaxRecordsToLoad kept rows. A limit of 0 or less keeps all of them.
            int maxRecordsToLoad = MaxRecordsToLoad <= 0 ? Int32.MaxValue : MaxRecordsToLoad;
            int loadCount = 0;
            DataTable dtResult = dtTemp.Clone();
            dtResult.BeginLoadData();

            foreach (DataRow dr in dtTemp.Rows)
            {
                if (IsValid(dr))
                {
                    dtResult.Rows.Add(dr.ItemArray);
                    loadCount++;
                    if (loadCount >= maxRecordsToLoad)
                        break;
                }
            }
            dtResult.EndLoadData();
            return dtResult;
        }

        /// <summary>
        /// 取得物理结构
        /// </summary>
        /// <returns></returns>
        public override List<FICDataColumn> GetSchemaTable()
        {
            RelationParameters relpara = new RelationParameters()
            {
                DCParameters = DTStructure.DataConnection.ConnectionString,
                DTParameters = DTStructure.DataTableSQL,
                LicenseID = FICHostEnvironment.GetCompanyInfo().ID
            };
            ExcelDataTable et = new ExcelDataTable();
            // The reader's schema result is converted to the column list this provider reports.
            var columns = et.GetExternalDataTableSchema(relpara);

            return FICUtility.ColumnsConvertToFICDataColumns(columns);
        }

        /// <summary>
        /// Builds the same parameters as GetSchemaTable, including LicenseID, and returns the
        /// schema call's result unchanged as a DataTable. LoadDataTable uses it as its fallback
        /// when the data read returns null.
        /// </summary>
        public DataTable GetDataTable()
        {
            RelationParameters relpara = new RelationParameters()
            {
                DCParameters = DTStructure.DataConnection.ConnectionString,
                DTParameters = DTStructure.DataTableSQL,
                LicenseID = FICHostEnvironment.GetCompanyInfo().ID
            };
            ExcelDataTable et = new ExcelDataTable();
            return et.GetExternalDataTableSchema(relpara);
        }
    }
}
