/*
 * Loads a data table's rows from a SQL source, using connections, commands, adapters and parameter
 * binding that subclasses supply, and applies global-variable substitution, parameters, filters
 * and a row cap. LoadDataTable takes one of three paths: rebuild a local cache table and then
 * query it over the external database connection, read back a copy table named by a data-service
 * call, or query the source directly. GetFillDataMode chooses between an adapter fill and a reader
 * whose rows are checked one by one. GetCommandSQL builds matching query text and puts filters
 * into SQL wherever the in-memory checks won't apply them. The filter strings and FillMode are
 * instance state that LoadDataTable sets before any command is built, and once the dsm field holds
 * a copy table name it redirects GetCommandSQL to that table.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.DataProviders.HelpClass;
using FI.FIC.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace FI.FIC.DataProviders.DataTableProvider
{
    /// <summary>
    /// Subclasses provide the concrete connection, command, adapter and parameter binding.
    /// Everything else here works against the base DbConnection types, except the external-database
    /// paths, which use SqlClient directly.
    /// </summary>
    public abstract class SQLDataProvider : FDataTableProvider
    {
        /// <summary>
        /// Resolved table SQL. It is filled on the first GetDTSQL call that gets past the cache
        /// check and is returned unchanged for the life of this instance, so later global variable
        /// changes don't reach it.
        /// </summary>
        private String _DataTableSQL = string.Empty;

        /// <summary>
        /// WHERE-clause fragments for the table filter and the chart filter, where empty means no
        /// filter. LoadDataTable sets them before GetFillDataMode and GetCommandSQL read them.
        /// </summary>
        protected String DatatableFilterConditionSQLString = "";
        protected String ChartFilterConditionSQLString = "";
        /// <summary>
        /// Derived from the two filter strings by GetFillDataMode, so it must be recomputed
        /// whenever they change, as LoadDataTable does after restoring them.
        /// </summary>
        protected FillDataMode FillMode;
        /// <summary>
        /// Decrypts the connection and the table definition in place before any SQL is built. An
        /// exception from either step is caught and dropped, and the structure is then used as it
        /// stands.
        /// </summary>
        protected internal SQLDataProvider(DataTableStructure dt, Guid userid)
            : base(dt, userid)
        {
            #region Add Security Code
            try
            {
                DataTableSecurity.DecryptDataConnection(dt.DataConnection);
            }
            catch
            {
            }
            #endregion

            #region Add Security Code ADDDATE2010-10-13
            try
            {
                DataTableSecurity.DecryptDataTable(DTStructure);
            }
            catch
            {
            }
            #endregion
        }

        /// <summary>
        /// Returns a new, unopened SqlClient connection to the external database. The cache path
        /// uses it to query the cache table, and the caller disposes it.
        /// </summary>
        protected System.Data.SqlClient.SqlConnection GetExtDbConnection()
        {
            return new System.Data.SqlClient.SqlConnection(FICParams.FICExtDbConnectionString);
        }

        /// <summary>
        /// When the local cache is on, a refresh isn't forced and the cache table exists, returns a
        /// plain select from that table. Otherwise each global-variable key is used as a regex
        /// pattern and its matches are replaced by the value. If "@@" still appears afterwards, the
        /// variables are reloaded and the replacement runs once more over the partly substituted
        /// text. The outcome is stored in _DataTableSQL, so forceRefresh only affects the cache
        /// check.
        /// </summary>
        protected virtual String GetDTSQL(bool forceRefresh = true)
        {
            if (DTStructure.UseLocalCache && !forceRefresh)
            {
                if (CacheDataTableHelper.FindCacheDataTable(FICExtDbAccess, DTStructure.CacheDataTableName))
                {
                    return string.Format("select * from [{0}]", DTStructure.CacheDataTableName);
                }
            }
            if (string.IsNullOrEmpty(_DataTableSQL))
            {
                var dtSql = DTStructure.DataTableSQL;
                // ToList iterates over a copy, so the loop doesn't enumerate the live collection.
                foreach (var item in DTGlobalVariable.Items.ToList())
                {
                    // Keys are regex patterns, so metacharacters in a key are interpreted rather
                    // than matched literally.
                    System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(item.Key);
                    dtSql = reg.Replace(dtSql, item.Value);
                }
                if (dtSql.Contains("@@"))
                {
                    DTGlobalVariable.ReLoadGlobalVariable();
                    foreach (var item in DTGlobalVariable.Items.ToList())
                    {
                        System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(item.Key);
                        dtSql = reg.Replace(dtSql, item.Value);
                    }
                }
                _DataTableSQL = dtSql;
            }
            return _DataTableSQL;
        }

        /// <summary>
        /// Builds a provider command bound to db with the table's timeout and the text from
        /// GetCommandSQL. The subclass binds parameters only when the table defines any. In
        /// two-phase mode, building the text itself runs a query on db.
        /// </summary>
        protected virtual DbCommand GetDbCommand(DbConnection db, bool schemaTable, bool forceRefresh = true)
        {
            DbCommand cmd = GetDbCommand();
            cmd.Connection = db;
            cmd.CommandTimeout = DTStructure.QueryTimeout;
            cmd.CommandText = GetCommandSQL(db, schemaTable, forceRefresh);

            if (Parameters.Count > 0)
            {
                AssignParameterValue(cmd, schemaTable);
            }
            return cmd;
        }

        /// <summary>
        /// SqlClient counterpart of GetDbCommand, used against the external database. It binds
        /// through AssignSQLParameterValue instead of the subclass hook.
        /// </summary>
        protected SqlCommand GetSqlCommand(SqlConnection db, bool schemaTable, bool forceRefresh = true)
        {
            SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
            cmd.Connection = db;
            cmd.CommandTimeout = DTStructure.QueryTimeout;
            cmd.CommandText = GetCommandSQL(db, schemaTable, forceRefresh);

            if (Parameters.Count > 0)
            {
                AssignSQLParameterValue(cmd, schemaTable);
            }
            return cmd;
        }

        /// <summary>
        /// Adds one typed SqlClient parameter per table parameter and skips names already on the
        /// command, so calling it twice on one command doesn't duplicate them. A data type with no
        /// case below gets no parameter. Values come from GetParamValue, so schemaTable selects the
        /// placeholder defaults used for schema reads.
        /// </summary>
        protected void AssignSQLParameterValue(SqlCommand dbcmd, bool schemaTable)
        {
            var cmd = dbcmd as SqlCommand;
            foreach (var p in this.Parameters)
            {
                if (cmd.Parameters.Contains(p.Name))
                {
                    continue;
                }
                switch (p.DataType)
                {
                    case FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.Boolean:
                        cmd.Parameters.Add(p.Name, System.Data.SqlDbType.Bit).Value = GetParamValue(schemaTable, p);
                        break;
                    case FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.DateTime:
                        cmd.Parameters.Add(p.Name, System.Data.SqlDbType.DateTime).Value = GetParamValue(schemaTable, p);
                        break;
                    case FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.Decimal:
                        cmd.Parameters.Add(p.Name, System.Data.SqlDbType.Decimal).Value = GetParamValue(schemaTable, p);
                        break;
                    case FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.Guid:
                        cmd.Parameters.Add(p.Name, System.Data.SqlDbType.UniqueIdentifier).Value = GetParamValue(schemaTable, p);
                        break;
                    case FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.Int:
                        cmd.Parameters.Add(p.Name, System.Data.SqlDbType.Int).Value = GetParamValue(schemaTable, p);
                        break;
                    case FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.String:
                        cmd.Parameters.Add(p.Name, System.Data.SqlDbType.NVarChar).Value = GetParamValue(schemaTable, p);
                        break;

                }

            }
        }
        /// <summary>
        /// Provider hooks: the concrete source's connection, an unbound command, an adapter, and
        /// parameter binding for that command type.
        /// </summary>
        protected abstract DbConnection GetDbConnection();
        protected abstract DbCommand GetDbCommand();
        protected abstract DbDataAdapter GetDbDataAdapter();

        protected abstract void AssignParameterValue(DbCommand dbcmd, bool schemaTable);

        /// <summary>
        /// In two-phase mode the table SQL returns the text of a query rather than rows; see
        /// Get2ndPhaseSQL.
        /// </summary>
        protected virtual bool TwoPhasesExecute
        {
            get
            {
                return DTStructure.TwoPhasesExecute;
            }
        }

        /// <summary>
        /// Block SQL runs as it is and is never wrapped in a select. Filters therefore can't be
        /// pushed into it and are applied in memory by IsValid instead.
        /// </summary>
        protected virtual bool IsSQLBlock
        {
            get
            {
                return TwoPhasesExecute || DTStructure.IsAdvancedSql;
            }
        }

        /// <summary>
        /// With the local cache on and outside preview, NeedLoad decides whether the cache must be
        /// rebuilt and overrides forceRefresh. A rebuild reads the whole source with filters
        /// cleared, bulk copies it into the cache table, indexes it and logs the refresh. It then
        /// queries the cache table with filters over the external connection. In every other case
        /// filters are computed, and rows come either from the source or from a data-service copy
        /// table.
        /// </summary>
        protected override DataTable LoadDataTable(bool forceRefresh, bool preview)
        {
            DataTable dt = new DataTable();
            if (DTStructure.UseLocalCache && !preview)
            {
                // From here on, forceRefresh means the cache must be rebuilt. False makes GetDTSQL
                // point at the existing cache table.
                forceRefresh = CacheDataTableHelper.NeedLoad(FICExtDbAccess, DTStructure, forceRefresh);
            }

            if (DTStructure.UseLocalCache && forceRefresh && !preview)
            {
                // Cleared so the source read below is unfiltered and GetFillDataMode picks the
                // adapter, because the cache must hold every row.
                DatatableFilterConditionSQLString = "";
                ChartFilterConditionSQLString = "";

                FillMode = GetFillDataMode();
                using (DbConnection db = GetDbConnection())
                {
                    DataTable schema = null;
                    // This overload runs the source query twice: once to read the column schema
                    // that the bulk copy needs, once to fill the rows.
                    dt = LoadDataTableFromDataAdapter(db, out schema);

                    CacheDataTableHelper.BulkCopyTable(DTStructure.CacheDataTableName, dt, schema);
                    CacheDataTableHelper.SetDataTableIndex(FICExtDbAccess, DTStructure.DataTableIndexes, DTStructure.CacheDataTableName);
                    CacheDataTableHelper.SetCacheLog(FICExtDbAccess, DTStructure);

                    // Filters are restored only after the cache is written, and FillMode is
                    // recomputed so the cache query can take the reader path when the filters call
                    // for it.
                    DatatableFilterConditionSQLString = GetFilterConditionSQLString(FilterConditionType.Datatable);
                    ChartFilterConditionSQLString = GetFilterConditionSQLString(FilterConditionType.Chart);
                    FillMode = GetFillDataMode();
                    using (var dbext = GetExtDbConnection())
                    {
                        if (FillMode == FillDataMode.DataAdapter)
                        {
                            // forceRefresh false makes GetDTSQL return a select from the cache
                            // table, which now exists, and GetCommandSQL wraps that select with
                            // the filters.
                            dt = LoadDataTableFromSqlDataAdapter(dbext, forceRefresh: false);
                        }
                        else
                        {
                            dt = LoadDataTableFromSqlDataReader(dbext, forceRefresh: false);
                        }
                        if (SpecialGlobalFilter != null)
                        {
                            FilterSpecialGlobalFilter(dt);
                        }
                        // RefreshTime reports when the cache table was last written, not the time
                        // of this read.
                        dt.ExtendedProperties["RefreshTime"] = CacheDataTableHelper.GetCacheDataTableCacheTime(FICExtDbAccess, DTStructure.IID);
                    }
                }
                return dt;
            }


            // Reached when the cache is off, in preview, or when the cache is still current. In
            // the last case forceRefresh is now false, so GetDTSQL targets the cache table.
            DatatableFilterConditionSQLString = GetFilterConditionSQLString(FilterConditionType.Datatable);
            ChartFilterConditionSQLString = GetFilterConditionSQLString(FilterConditionType.Chart);

            FillMode = GetFillDataMode();


            if (!preview)
            {
                // The data service is asked only outside preview, for a saved SQL-type table that
                // has no table parameters and doesn't use the local cache. The manager's
                // constructor makes the remote call and stores the copy table name, which is empty
                // on any failure.
                if (this.DTStructure.IID != Guid.Empty.ToString() && this.DTStructure.Type == FI.FIC.Contracts.DataObjects.Enumeration.EMDataTableType.SQLDataTable)
                {
                    if (DTStructure.TableParams == null || DTStructure.TableParams.Count == 0)
                    {
                        if (this.DTStructure.UseLocalCache == false)
                        {
                            this.dsm = new FICDataServiceManager(forceRefresh, this.DTStructure.IID.ToString());
                        }
                    }
                }
            }

            // No copy table, because the service wasn't asked, is off or failed, so query the
            // source directly.
            if (this.dsm == null || string.IsNullOrEmpty(this.dsm.CopyTableName))
            {
                using (DbConnection db = GetDbConnection())
                {
                    if (FillMode == FillDataMode.DataAdapter)
                    {
                        dt = LoadDataTableFromDataAdapter(db);
                    }
                    else
                    {
                        dt = LoadDataTableFromDataReader(db);
                    }
                    if (SpecialGlobalFilter != null)
                    {
                        FilterSpecialGlobalFilter(dt);
                    }
                    if (DTStructure.UseLocalCache)
                    {
                        dt.ExtendedProperties["RefreshTime"] = CacheDataTableHelper.GetCacheDataTableCacheTime(FICExtDbAccess, DTStructure.IID);
                    }
                    // An AsOfSource overrides RefreshTime with that source's cache time, even when
                    // the local cache set it just above.
                    if (!string.IsNullOrEmpty(DTStructure.AsOfSource))
                    {
                        dt.ExtendedProperties["RefreshTime"] = CacheDataTableHelper.GetCacheDataTableCacheTime(FICExtDbAccess, DTStructure.AsOfSource);
                    }

                }
                return dt;
            }
            else
            {
                // Copy-table path: reads the copy table from the service's destination database,
                // or from the external database when no destination is configured.
                using (DbConnection db = new SqlConnection(this.dsm.FICDataServiceDestDbString))
                {
                    db.Open();
                    SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
                    cmd.Connection = db as SqlConnection;
                    cmd.CommandTimeout = DTStructure.QueryTimeout;
                    // db is null because dsm holds a copy table name, so GetCommandSQL returns the
                    // copy-table select without touching a connection.
                    cmd.CommandText = GetCommandSQL(null, false);

                    System.Data.SqlClient.SqlDataAdapter adapter = new System.Data.SqlClient.SqlDataAdapter();
                    adapter.SelectCommand = cmd;
                    if (MaxRecordsToLoad <= 0)
                    {
                        adapter.Fill(dt);
                    }
                    else
                    {
                        adapter.Fill(dt);
                    }
                    // Removes the service's sync-time column when present, so the result has only
                    // the table's own columns.
                    if (dt.Columns.Contains("FIC_DTSVC_SYNC_TIME"))
                    {
                        dt.Columns.Remove("FIC_DTSVC_SYNC_TIME");
                    }
                    // The copy table is unfiltered, so both the table and chart filters are
                    // applied here in memory and the row cap is applied to the rows that
                    // pass.
                    DataTable filledDataTable = dt.Clone();
                    // Example: with MaxRecordsToLoad 0, maxRows is int.MaxValue and the loop never
                    // stops early. With 100, it stops right after the 100th row that passes both
                    // filters.
                    int maxRows = MaxRecordsToLoad <= 0 ? int.MaxValue : MaxRecordsToLoad;
                    int recorded = 0;
                    // BeginLoadData suspends notifications, index maintenance and constraints
                    // while rows are copied, and EndLoadData restores them.
                    filledDataTable.BeginLoadData();
                    for (Int32 i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dataRow = dt.Rows[i];
                        if (IsValidNew(dataRow))
                        {
                            // ItemArray copies the values, so the returned table doesn't share
                            // rows with the filled one.
                            filledDataTable.Rows.Add(dataRow.ItemArray);
                            if (++recorded >= maxRows)
                            {
                                break;
                            }
                        }
                    }
                    filledDataTable.EndLoadData();

                    return filledDataTable;
                }
            }
        }

        /// <summary>
        /// No filters at all means the adapter, since nothing needs checking row by row. Block SQL
        /// can't be wrapped, so any filter forces the reader with in-memory checks. Otherwise the
        /// reader is used only when a table filter exists and is configured to run in memory.
        /// Example: plain SQL with only a chart filter uses the adapter, with the chart filter in
        /// the WHERE clause.
        /// </summary>
        protected virtual FillDataMode GetFillDataMode()
        {
            bool hasDatatableFilter = !string.IsNullOrEmpty(DatatableFilterConditionSQLString);
            bool hasChartFilter = !string.IsNullOrEmpty(ChartFilterConditionSQLString);

            if (!hasDatatableFilter && !hasChartFilter)
            {
                return FillDataMode.DataAdapter;
            }

            if (IsSQLBlock)
            {
                return FillDataMode.DataReader;
            }

            if (hasDatatableFilter && FICParams.FilterDatatableInMemory)
            {
                return FillDataMode.DataReader;
            }
            return FillDataMode.DataAdapter;
        }

        /// <summary>
        /// Executes the command once and reads the reader's schema, then closes the connection. A
        /// second, fresh command fills the table through the adapter, which reopens the closed
        /// connection and closes it again after the fill. Fill(0, max, dt) stops after max rows,
        /// and max of zero or less means no cap.
        /// </summary>
        protected virtual DataTable LoadDataTableFromDataAdapter(DbConnection db, out DataTable schema, bool forceRefresh = true)
        {
            DbCommand schemaCMD = GetDbCommand(db, false, forceRefresh);
            if (schemaCMD.Connection.State != ConnectionState.Open)
            {
                schemaCMD.Connection.Open();
            }
            var rd = schemaCMD.ExecuteReader();
            schema = rd.GetSchemaTable();
            if (schemaCMD.Connection.State != ConnectionState.Closed)
                schemaCMD.Connection.Close();

            // A fresh command is built for the fill, so in two-phase mode the first-phase query
            // runs again here.
            DbCommand cmd = GetDbCommand(db, false, forceRefresh);
            DbDataAdapter da = GetDbDataAdapter();
            da.SelectCommand = cmd;
            DataTable dt = new DataTable();
            if (MaxRecordsToLoad <= 0)
            {
                da.Fill(dt);
            }
            else
            {
                da.Fill(0, MaxRecordsToLoad, dt);
            }

            return dt;
        }

        /// <summary>
        /// Rows are not filtered in memory here. The adapter path relies on the filters being in
        /// the SQL text, which GetFillDataMode and GetCommandSQL arrange together.
        /// </summary>
        protected virtual DataTable LoadDataTableFromDataAdapter(DbConnection db, bool forceRefresh = true)
        {
            DbCommand cmd = GetDbCommand(db, false, forceRefresh);
            cmd.Connection = db;
            DbDataAdapter da = GetDbDataAdapter();
            da.SelectCommand = cmd;
            DataTable dt = new DataTable();
            if (MaxRecordsToLoad <= 0)
            {
                da.Fill(dt);
            }
            else
            {
                da.Fill(0, MaxRecordsToLoad, dt);
            }

            return dt;
        }

        /// <summary>
        /// SqlClient version of the adapter fill, used for the cache table on the external
        /// database.
        /// </summary>
        protected DataTable LoadDataTableFromSqlDataAdapter(SqlConnection db, bool forceRefresh = true)
        {
            SqlCommand cmd = GetSqlCommand(db, false, forceRefresh);
            cmd.Connection = db;
            SqlDataAdapter da = new SqlDataAdapter();
            da.SelectCommand = cmd;
            DataTable dt = new DataTable();
            if (MaxRecordsToLoad <= 0)
            {
                da.Fill(dt);
            }
            else
            {
                da.Fill(0, MaxRecordsToLoad, dt);
            }

            return dt;
        }

        /// <summary>
        /// Builds an empty table from the reader's schema, then copies each row that passes IsValid
        /// and stops at the cap. The cap counts only rows that pass, so 50 rows read with 10
        /// passing and a cap of 20 return all 10.
        /// </summary>
        protected virtual DataTable LoadDataTableFromDataReader(DbConnection db, bool forceRefresh = true)
        {
            int maxRows = MaxRecordsToLoad <= 0 ? int.MaxValue : MaxRecordsToLoad;


            using (DbDataReader rd = ExecuteReader(db, false, forceRefresh))
            {
                DataTable dt = CreateResultDataTable(rd.GetSchemaTable());
                int recorded = 0;
                int columnCount = dt.Columns.Count;
                dt.BeginLoadData();
                while (rd.Read())
                {
                    if (IsValid(rd))
                    {
                        object[] values = new object[columnCount];
                        rd.GetValues(values);
                        dt.Rows.Add(values);
                        if (++recorded >= maxRows)
                        {
                            break;
                        }
                    }

                }
                // Closing the reader also closes the connection, because ExecuteReader requested
                // CloseConnection.
                rd.Close();
                dt.EndLoadData();

                return dt;
            }
        }

        /// <summary>
        /// SqlClient version of the reader fill, used for the cache table. It applies the same
        /// IsValid checks and row cap.
        /// </summary>
        protected DataTable LoadDataTableFromSqlDataReader(SqlConnection db, bool forceRefresh = true)
        {
            int maxRows = MaxRecordsToLoad <= 0 ? int.MaxValue : MaxRecordsToLoad;


            using (var rd = ExecuteSqlReader(db, false, forceRefresh))
            {
                DataTable dt = CreateResultDataTable(rd.GetSchemaTable());
                int recorded = 0;
                int columnCount = dt.Columns.Count;
                dt.BeginLoadData();
                while (rd.Read())
                {
                    if (IsValid(rd))
                    {
                        object[] values = new object[columnCount];
                        rd.GetValues(values);
                        dt.Rows.Add(values);
                        if (++recorded >= maxRows)
                        {
                            break;
                        }
                    }

                }
                rd.Close();
                dt.EndLoadData();

                return dt;
            }
        }

        /// <summary>
        /// Opens db if needed and returns a reader that closes db when the reader is closed. The
        /// caller owns the reader.
        /// </summary>
        protected virtual DbDataReader ExecuteReader(DbConnection db, bool schemaTable, bool forceRefresh = true)
        {
            DbCommand cmd = GetDbCommand(db, schemaTable, forceRefresh);
            cmd.Connection = db;
            if (db.State != ConnectionState.Open)
            {
                db.Open();
            }
            // CloseConnection ties the connection's lifetime to the reader, so callers must close
            // or dispose the reader.
            return cmd.ExecuteReader(CommandBehavior.CloseConnection);
        }
        protected System.Data.SqlClient.SqlDataReader ExecuteSqlReader(System.Data.SqlClient.SqlConnection db, bool schemaTable, bool forceRefresh = true)
        {
            SqlCommand cmd = GetSqlCommand(db, schemaTable, forceRefresh);
            cmd.Connection = db;
            if (db.State != ConnectionState.Open)
            {
                db.Open();
            }
            return cmd.ExecuteReader(CommandBehavior.CloseConnection);
        }


        /// <summary>
        /// Runs the schemaTable variant of the command and converts the reader's schema into the
        /// table's column list. For plain SQL that command returns no rows because of where 1=0,
        /// and parameters get placeholder defaults.
        /// </summary>
        public override List<FICDataColumn> GetSchemaTable()
        {
            using (DbConnection db = GetDbConnection())
            {
                db.Open();
                using (DbDataReader rd = ExecuteReader(db, true))
                {
                    return FICUtility.ConvertToFICDataColumns(rd.GetSchemaTable());
                }
            }
        }
        /// <summary>
        /// A data-service copy table takes precedence for every non-schema command. Otherwise plain
        /// SQL is wrapped as the derived table t so a condition can be appended, and block SQL runs
        /// unchanged.
        /// </summary>
        protected virtual String GetCommandSQL(DbConnection db, bool schemaTable, bool forceRefresh = true)
        {
            // Schema reads skip the copy table and still go through the table's own SQL.
            if (this.dsm != null && !string.IsNullOrEmpty(this.dsm.CopyTableName) && !schemaTable)
            {
                return string.Format("select * from {0}", this.dsm.CopyTableName);
            }
            string cmdSql;
            if (!TwoPhasesExecute)
            {
                if (IsSQLBlock)
                {
                    cmdSql = GetDTSQL(forceRefresh);
                }
                else
                {
                    if (schemaTable)
                    {
                        // Schema read for plain SQL: the where 1=0 wrapper returns columns but no
                        // rows.
                        cmdSql = string.Format("select * from ({0}) t where 1=0", GetDTSQL(forceRefresh));
                    }
                    else
                    {
                        // The table filter runs in memory on the reader path, so only the chart
                        // filter goes into the SQL.
                        if (!string.IsNullOrEmpty(DatatableFilterConditionSQLString) && FICParams.FilterDatatableInMemory)
                        {
                            if (!string.IsNullOrEmpty(ChartFilterConditionSQLString))
                            {
                                cmdSql = string.Format("select * from ({0}) t where {1}",
                                    GetDTSQL(forceRefresh),
                                    ChartFilterConditionSQLString);
                            }
                            else
                            {
                                cmdSql = GetDTSQL(forceRefresh);
                            }
                        }
                        else if (string.IsNullOrEmpty(DatatableFilterConditionSQLString) &&
                            string.IsNullOrEmpty(ChartFilterConditionSQLString))
                        {
                            cmdSql = GetDTSQL(forceRefresh);
                        }
                        else
                        {
                            // Any other filtered case, including a table filter while in-memory
                            // filtering is off, goes into SQL as a single combined condition. An
                            // empty combined condition leaves the SQL unwrapped.
                            string filter = GetFilterConditionSQLString(FilterConditionType.Both);
                            if (string.IsNullOrEmpty(filter))
                            {
                                cmdSql = GetDTSQL(forceRefresh);
                            }
                            else
                            {
                                cmdSql = string.Format("select * from ({0}) t where {1}",
                                    GetDTSQL(forceRefresh),
                                    filter);
                            }
                        }
                    }
                }
            }
            else
            {
                // Two-phase: the row query text itself is produced by running the table SQL,
                // except when reading back from the local cache table.
                cmdSql = DTStructure.UseLocalCache && !forceRefresh ? GetDTSQL(false) : Get2ndPhaseSQL(db, schemaTable);
            }
            return cmdSql;
        }

        /// <summary>
        /// Runs the resolved table SQL with the table's parameters and takes the first column of
        /// the first row as the text of the real query. It opens db if it's closed and leaves it
        /// open for the caller's command.
        /// </summary>
        private string Get2ndPhaseSQL(DbConnection db, bool schemaTable)
        {
            DbCommand cmd = GetDbCommand();
            cmd.Connection = db;
            cmd.CommandTimeout = DTStructure.QueryTimeout;
            cmd.CommandText = GetDTSQL(true);

            if (Parameters.Count > 0)
            {
                AssignParameterValue(cmd, schemaTable);
            }

            if (db.State != ConnectionState.Open)
            {
                db.Open();
            }

            return cmd.ExecuteScalar().ToString();
        }

        /// <summary>
        /// Plain SQL already carries the chart filter in its WHERE clause, so only the table filter
        /// is checked here. Block SQL carries neither, so both are checked.
        /// </summary>
        protected override bool IsValid(DbDataReader rd)
        {
            if (IsSQLBlock)
            {
                return DataCompareHelper.IsValid(rd, DatatableFilter) && DataCompareHelper.IsValid(rd, ChartFilter);
            }

            return DataCompareHelper.IsValid(rd, DatatableFilter);
        }

        /// <summary>
        /// DataRow counterpart of the reader check, with the same split between plain SQL and block
        /// SQL.
        /// </summary>
        protected override bool IsValid(DataRow dr)
        {
            if (!IsSQLBlock)
            {
                return DataCompareHelper.IsValid(dr, DatatableFilter);
            }
            return DataCompareHelper.IsValid(dr, DatatableFilter) && DataCompareHelper.IsValid(dr, ChartFilter);
        }

        /// <summary>
        /// Checks both filters for any kind of SQL, because the copy-table select has no WHERE
        /// clause.
        /// </summary>
        protected bool IsValidNew(DataRow dr)
        {
            return DataCompareHelper.IsValid(dr, DatatableFilter) && DataCompareHelper.IsValid(dr, ChartFilter);
        }

        /// <summary>
        /// Returns false for every instance of this provider.
        /// </summary>
        public override bool CanGetDataFromDataReader()
        {
            return false;
        }

        /// <summary>
        /// Opens a source connection and returns a reader over the current command. The connection
        /// is closed together with the reader.
        /// </summary>
        public override DbDataReader LoadDataFromDataReader()
        {
            var con = GetDbConnection();
            con.Open();
            return ExecuteReader(con, false);

        }



        /// <summary>
        /// For a real query, returns the set value when one is set and non-null, otherwise the
        /// default. For schema reads the set value is ignored and a null default becomes a
        /// placeholder: 0, today, 0.0 or Guid.Empty text, so the zero-row query can still bind.
        /// Example: an Int parameter with no default binds 0 when reading the schema.
        /// </summary>
        protected static object GetParamValue(bool schemaTable, FParameter param)
        {
            switch (param.DataType)
            {
                case FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.Boolean:
                    if (!schemaTable)
                    {
                        if (!param.ValueSetted || param.Value == null)
                        {
                            return param.DefaultValue;
                        }
                        else
                        {
                            return param.Value;
                        }
                    }
                    else
                    {
                        return param.DefaultValue ?? 0;
                    }
                case FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.DateTime:
                    if (!schemaTable)
                    {
                        if (!param.ValueSetted || param.Value == null)
                        {
                            return param.DefaultValue;
                        }
                        else
                        {
                            return param.Value;
                        }
                    }
                    else
                    {
                        return param.DefaultValue ?? DateTime.Today;
                    }
                case FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.Decimal:
                    if (!schemaTable)
                    {
                        if (!param.ValueSetted || param.Value == null)
                        {
                            return param.DefaultValue;
                        }
                        else
                        {
                            return param.Value;
                        }
                    }
                    else
                    {
                        return param.DefaultValue ?? 0.0;
                    }
                case FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.Guid:
                    if (!schemaTable)
                    {
                        if (!param.ValueSetted || param.Value == null)
                        {
                            // Guid values are passed as text. A null default is bound as a
                            // database null.
                            return param.DefaultValue == null ? (object)DBNull.Value : param.DefaultValue.ToString();
                        }
                        else
                        {
                            return param.Value.ToString();
                        }
                    }
                    else
                    {
                        return param.DefaultValue ?? Guid.Empty.ToString();
                    }
                case FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.Int:
                    if (!schemaTable)
                    {
                        if (!param.ValueSetted || param.Value == null)
                        {
                            return param.DefaultValue;
                        }
                        else
                        {
                            return param.Value;
                        }
                    }
                    else
                    {
                        return param.DefaultValue ?? 0;
                    }
                case FI.FIC.Contracts.DataObjects.Enumeration.DBDataType.String:
                    if (!schemaTable)
                    {
                        if (!param.ValueSetted || param.Value == null)
                        {
                            // A null default is likewise bound as a database null.
                            return param.DefaultValue == null ? (object)DBNull.Value : param.DefaultValue.ToString();
                        }
                        else
                        {
                            return param.Value.ToString();
                        }
                    }
                    else
                    {
                        return param.DefaultValue ?? Guid.Empty.ToString();
                    }

                // Any type without its own case is returned as text.
                default:
                    if (!schemaTable)
                    {
                        if (!param.ValueSetted || param.Value == null)
                        {
                            return param.DefaultValue.ToString();
                        }
                        else
                        {
                            return param.Value.ToString();
                        }
                    }
                    else
                    {
                        return param.DefaultValue ?? Guid.Empty.ToString();
                    }
            }
        }

        /// <summary>
        /// Set only by LoadDataTable when the data service applies. Once its CopyTableName is
        /// non-empty, GetCommandSQL reads from the copy table for every non-schema command of this
        /// instance.
        /// </summary>
        private FICDataServiceManager dsm;
    }

    /// <summary>
    /// Asks the data service to refresh a table's copy and holds the resulting copy table name, or
    /// an empty name when the service is off, unconfigured or fails.
    /// </summary>
    public class FICDataServiceManager
    {
        public string CopyTableName { get; set; }
        /// <summary>
        /// Falls back to the external database connection string when no destination is configured.
        /// </summary>
        public string FICDataServiceDestDbString
        {
            get
            {
                string destdb = FICParams.FICDataServiceDestDbString;
                if (string.IsNullOrEmpty(destdb))
                {
                    destdb = FICParams.FICExtDbConnectionString;
                }
                return destdb;
            }
        }

        /// <summary>
        /// The remote call is made during construction, so creating the manager blocks until the
        /// service answers or fails.
        /// </summary>
        public FICDataServiceManager(bool forcerefresh, string dtIID)
        {
            this.CopyTableName = GetClientParams(forcerefresh, dtIID);
        }

        /// <summary>
        /// Returns the result table name only when the service reports no error and a non-empty
        /// name. Errors and exceptions are logged and produce an empty name, which sends
        /// LoadDataTable to the direct source query.
        /// </summary>
        private string GetClientParams(bool forcerefresh, string dtIID)
        {
            if (FICParams.CanUseFICDataService)
            {
                string wcfAddress = FICParams.FICDataServiceAddress;
                if (string.IsNullOrEmpty(wcfAddress))
                {
                    return "";
                }
                try
                {
                    var wcf = new DataService.FICDataServiceProvider(wcfAddress);
                    var result = wcf.RefreshDataTable(FICLicense.CompanyID, dtIID, forcerefresh);

                    if (string.IsNullOrEmpty(result.ErrorMessage) && !string.IsNullOrEmpty(result.ResultTableName))
                    {
                        return result.ResultTableName;
                    }
                    FICHostEnvironment.WriteLog("FIC", "Error", "FICDataServiceProvider-RefreshDataTable", result.ErrorMessage, dtIID);
                }
                catch (Exception ex)
                {
                    FICHostEnvironment.WriteLog("FIC", "Error", "FICDataServiceProvider-Create", ex.Message, ex.ToString());
                }
            }
            return "";
        }
    }
}
