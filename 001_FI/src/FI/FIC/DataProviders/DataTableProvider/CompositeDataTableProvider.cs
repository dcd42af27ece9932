/*
 * Runs a data table whose SQL refers to other data tables by bracketed GUID. Each referenced table
 * is copied into its own table in the external SQL Server database, GetCommandSQL rewrites the
 * GUIDs to those table names, and the rewritten query runs there. The constructor finds the GUIDs
 * and builds one source provider per matching active table. ExecuteReader and
 * LoadDataTableFromDataAdapter fill those tables before executing, using the thread pool when
 * there are several, with worker errors passed back through LastError and _ThreadCount. Any
 * failure, like Dispose, drops the tables and disposes and forgets the source providers.
 * DataCompareHelper separately compares field values by declared data type and evaluates nested
 * AND/OR filters against a DataRow or DbDataReader.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders.DataTableProvider.DailySales;
using FI.FIC.DataProviders.DataTableProvider.Extended;
using FI.FIC.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading;


namespace FI.FIC.DataProviders.DataTableProvider
{
    internal sealed class CompositeDataTableProvider : MSSQLDataTableProvider
    {
        /// <summary>
        /// Rows per batch sent by SqlBulkCopy in both BulkCopyTable overloads.
        /// </summary>
        const int BATCH_SIZE = 2000;

        /// <summary>
        /// 最后一个报错 多线程队列时使用
        /// </summary>
        System.Exception LastError = null;

        /// <summary>
        /// One provider per referenced source table, each with its own TempTableName. Filled by the
        /// constructor and emptied by DoClearTempTable; once empty, this instance prepares no
        /// source data and GetCommandSQL rewrites nothing.
        /// </summary>
        private readonly List<FDataTableProvider> SourceProviders = new List<FDataTableProvider>();

        /// <summary>
        /// 线程计数器。多线程队列加载数据时候判断是否完成
        /// </summary>
        int _ThreadCount = 0;



        /// <summary>
        /// ID[SQLRawData] 转换为 临时表
        /// </summary>
        static string ReplaceString(string src, string oldvalue, string newvalue)
        {
            string result = src;
            // Case-insensitive search for the bracketed id; each hit is replaced and the search
            // restarts from the beginning. Example: oldvalue "abc" and newvalue "T1" turn "from
            // [abc] join [ABC]" into "from [T1] join [T1]".
            var s = result.IndexOf(string.Format("[{0}]", oldvalue), StringComparison.OrdinalIgnoreCase);
            while (s >= 0)
            {
                // The +2 skips both brackets of the matched "[oldvalue]".
                result = string.Format("{0}[{1}]{2}", result.Substring(0, s), newvalue, result.Substring(s + oldvalue.Length + 2));
                s = result.IndexOf(string.Format("[{0}]", oldvalue), StringComparison.OrdinalIgnoreCase);
            }

            return result;

        }

        /// <summary>
        /// Looks up the given ids in the DataTable table and creates a provider for each row found.
        /// Ids with no row are skipped, and an id listed twice yields one provider, since IN
        /// matches each row once. Example: three ids give "... where IID in ({0},{1},{2})" with the
        /// ids passed as the argument array. An inactive table aborts construction with an
        /// exception.
        /// </summary>
        static void LoadSourceDataTableList(List<string> ls, List<FDataTableProvider> src, System.Guid userid)
        {
            // An empty list would produce "in ()", so nothing is queried.
            if (ls.Count == 0)
            {
                return;
            }

            string sql = "select IID,DataTableName from DataTable where IID in (";
            sql += string.Join(",", ls.Select((s, i) => "{" + i.ToString() + "}").ToArray());
            sql = string.Format("{0})", sql);

            var dt = FDataTableProvider.FICDbAccess.GetDataTableBySQL(sql, ls.ToArray<object>());
            foreach (DataRow dr in dt.Rows)
            {
                Guid datatableIID = new Guid(dr["IID"].ToString());
                FDataTableProvider dp = FDataTableProvider.Create(datatableIID, userid);
                if (!dp.DTStructure.IsActive)
                {
                    throw FIError.Exception(1694655026u, "The data table has been disabled. Please contact your administrator.");
                }
                // A new GUID per provider keeps temp table names distinct between instances; the
                // prefix makes the name start with a letter.
                dp.TempTableName = "CPDT" + Guid.NewGuid().ToString("N").ToUpper();
                src.Add(dp);
            }
        }


        /// <summary>
        /// Creates dest in the external database from cols and, when tb is given, bulk-loads its
        /// rows; with tb null only the empty table is created, which is what schema-only
        /// preparation uses. If loading fails the partly filled table is dropped, errors from that
        /// drop are ignored, and the original exception is rethrown.
        /// </summary>
        public static void BulkCopyTable(string dest, DataTable tb, List<FICDataColumn> cols)
        {
            using (var cnn = new SqlConnection(FICParams.FICExtDbConnectionString))
            {
                cnn.Open();
                var cmd = new SqlCommand(FICUtility.GetCreateTableSQL(dest, cols), cnn);
                cmd.ExecuteNonQuery();

                if (tb != null)
                {
                    var bulkCopy = new SqlBulkCopy(cnn);
                    bulkCopy.DestinationTableName = string.Format("[{0}]", dest);
                    // Timeout is in seconds.
                    bulkCopy.BulkCopyTimeout = 180;
                    bulkCopy.BatchSize = BATCH_SIZE;

                    try
                    {
                        bulkCopy.WriteToServer(tb);
                    }
                    catch
                    {
                        try
                        {
                            cmd.CommandText = string.Format("drop table [{0}]", dest);
                            cmd.ExecuteNonQuery();
                        }
                        catch { }
                        throw;
                    }

                }
            }
        }
        /// <summary>
        /// Like the overload above, but the table definition comes from the reader and its rows are
        /// streamed. The name-to-name column mappings make SqlBulkCopy match columns by name
        /// instead of by ordinal.
        /// </summary>
        private static void BulkCopyTable(string dest, DbDataReader rd)
        {
            using (var cnn = new SqlConnection(FICParams.FICExtDbConnectionString))
            {
                cnn.Open();
                var cmd = new SqlCommand(FICUtility.GetCreateTableSQL(dest, rd), cnn);
                cmd.ExecuteNonQuery();

                var bulkCopy = new SqlBulkCopy(cnn);
                bulkCopy.DestinationTableName = string.Format("[{0}]", dest);
                bulkCopy.BulkCopyTimeout = 180;
                bulkCopy.BatchSize = BATCH_SIZE;

                System.Data.DataTable schemTable = rd.GetSchemaTable();
                if (schemTable != null)
                {
                    foreach (DataRow row in schemTable.Rows)
                    {
                        var fdColumnName = row["ColumnName"].ToString();
                        bulkCopy.ColumnMappings.Add(fdColumnName, fdColumnName);

                    }
                }

                try
                {
                    bulkCopy.WriteToServer(rd);
                }
                catch
                {
                    try
                    {
                        cmd.CommandText = string.Format("drop table [{0}]", dest);
                        cmd.ExecuteNonQuery();
                    }
                    catch { }
                    throw;
                }
            }
        }

        /// <summary>
        /// Source discovery happens only here, so the set of source tables is fixed for the life of
        /// the instance unless a failure clears it.
        /// </summary>
        internal CompositeDataTableProvider(DataTableStructure dt, System.Guid userid)
            : base(dt, userid)
        {
            List<string> tables = new List<string>();
            ParseSourceTables(tables, GetDTSQL(true));
            LoadSourceDataTableList(tables, SourceProviders, userid);
        }

        protected override DbConnection GetDbConnection()
        {
            return new System.Data.SqlClient.SqlConnection(FICParams.FICExtDbConnectionString);
        }
        protected override string GetCommandSQL(DbConnection db, bool schemaTable, bool forceRefresh = true)
        {
            var result = base.GetCommandSQL(db, schemaTable);

            // Rewrites each source's bracketed id to its temp table name, one source at a time;
            // matching uses the text of fp.ID.ToString(), case-insensitively.
            return SourceProviders.Aggregate(result, (current, fp) => ReplaceString(current, fp.ID.ToString(), fp.TempTableName));
        }

        /// <summary>
        /// 将DataTable 转换为临时表名
        /// </summary>
        void PrepareSourceData(bool schemaTable)
        {
            // Reset so an error from an earlier call is not reported again.
            this.LastError = null;
            if (SourceProviders.Count <= 0)
            {
                return;
            }

            if (SourceProviders.Count > 1)
            {
                // The counter is raised before each item is queued, so the wait loop cannot see
                // zero while work is still unqueued; each worker lowers it exactly once, on
                // success or failure.
                this._ThreadCount = 0;
                //多线程生成  临时表
                foreach (var dp in SourceProviders)
                {
                    System.Threading.Interlocked.Increment(ref this._ThreadCount);
                    ThreadPool.QueueUserWorkItem((objState) =>
                    {
                        PrepareSourceData(dp, schemaTable);
                    });
                }
                // Polls every 10 ms until all workers are done. If several fail, LastError holds
                // whichever error was stored last.
                while (this._ThreadCount > 0)
                {
                    System.Threading.Thread.Sleep(10);
                }
            }
            else
            {
                // A single source runs on the calling thread; the counter is not used.
                this.PrepareSourceData(SourceProviders[0], schemaTable);
            }
        }

        /// <summary>
        /// Fills one source's temp table after copying this provider's parameter values into it.
        /// Schema-only mode creates an empty table from the source's columns; otherwise rows go
        /// straight from the source's reader when it supports one, or through a full in-memory
        /// load. No exception leaves this method: it goes to LastError, and the counter is
        /// decremented on both paths so the caller's wait ends.
        /// </summary>
        void PrepareSourceData(FDataTableProvider dp, bool schemaTable)
        {
            try
            {
                SetParameterValue(dp);
                if (schemaTable)
                {
                    List<FICDataColumn> schema = dp.GetSchemaTable();
                    CompositeDataTableProvider.BulkCopyTable(dp.TempTableName, null, schema);
                }
                else
                {
                    SetExtendArgs(dp);
                    if (dp.CanGetDataFromDataReader())
                    {
                        using (var rd = dp.LoadDataFromDataReader())
                        {
                            CompositeDataTableProvider.BulkCopyTable(dp.TempTableName, rd);
                        }
                    }
                    else
                    {
                        var result = dp.LoadData(true, -1);
                        var schema = dp.GetSchemaTable();
                        var dtData = result.Data;
                        {
                            if (dp is ExtendedDataTableProvider)
                            {
                                var isExcelData = dp.DTStructure.EmbedDataTable != null && FICUtility.IsExcelExtendDataTable(dp.DTStructure.EmbedDataTable.IID);
                                // Records the extended source's refresh time on this provider,
                                // converted to UTC for Excel-based extended tables. With several
                                // extended sources on worker threads, the value from whichever
                                // finishes last remains.
                                SourceRefreshTime = isExcelData ? result.RefreshTime.ToUniversalTime() : result.RefreshTime;
                            }

                            CompositeDataTableProvider.BulkCopyTable(dp.TempTableName, dtData, schema);
                        }
                    }
                }

                Interlocked.Decrement(ref this._ThreadCount);
            }
            catch (Exception e)
            {
                Interlocked.Decrement(ref this._ThreadCount);
                this.LastError = e;
            }
        }

        /// <summary>
        /// Gives each of the four extended-style provider types a new LoadDataOtherArgs: the login
        /// user's id when the user exists, empty fixed-filter, used-field and pivot lists, and the
        /// data-table and global filter for this provider's user against the source's structure.
        /// Other provider types are left unchanged.
        /// </summary>
        private void SetExtendArgs(FDataTableProvider dp)
        {

            if (dp == null)
            {
                return;
            }
            if (dp is ExtendedDataTableProvider)
            {
                ExtendedDataTableProvider edtp = dp as ExtendedDataTableProvider;
                edtp.OtherArgs = new LoadDataOtherArgs();

                var user = UserManager.GetUser(UserID.ToString());
                if (user != null)
                {
                    edtp.OtherArgs.LoginUserID = user.UserID;
                }
                edtp.OtherArgs.FixedFilter = new List<ChartFilter>();
                edtp.OtherArgs.UsedFields = new List<string>();
                edtp.OtherArgs.Pivots = new List<ChartPivotStructure>();
                FiltersHelper filterHelper = new FiltersHelper(UserID, dp.DTStructure);

                // DTFilter is set only when the analysis returns a result; otherwise it keeps its
                // default from the new LoadDataOtherArgs.
                if (filterHelper.AnalyzeDTAndGlobalFilter() != null)
                {
                    edtp.OtherArgs.DTFilter = filterHelper.UserDTAndGlobalFilter;
                }

            }
            if (dp is FIFRSDataTableProvider)
            {
                FIFRSDataTableProvider fdtp = dp as FIFRSDataTableProvider;
                fdtp.OtherArgs = new LoadDataOtherArgs();

                var user = UserManager.GetUser(UserID.ToString());
                if (user != null)
                {
                    fdtp.OtherArgs.LoginUserID = user.UserID;
                }

                fdtp.OtherArgs.FixedFilter = new List<ChartFilter>();
                fdtp.OtherArgs.UsedFields = new List<string>();
                fdtp.OtherArgs.Pivots = new List<ChartPivotStructure>();
                FiltersHelper filterHelper = new FiltersHelper(UserID, dp.DTStructure);

                if (filterHelper.AnalyzeDTAndGlobalFilter() != null)
                {
                    fdtp.OtherArgs.DTFilter = filterHelper.UserDTAndGlobalFilter;
                }
            }
            if (dp is FRPTDataTableProvider)
            {
                FRPTDataTableProvider fdtp = dp as FRPTDataTableProvider;
                fdtp.OtherArgs = new LoadDataOtherArgs();

                var user = UserManager.GetUser(UserID.ToString());
                if (user != null)
                {
                    fdtp.OtherArgs.LoginUserID = user.UserID;
                }

                fdtp.OtherArgs.FixedFilter = new List<ChartFilter>();
                fdtp.OtherArgs.UsedFields = new List<string>();
                fdtp.OtherArgs.Pivots = new List<ChartPivotStructure>();
                FiltersHelper filterHelper = new FiltersHelper(UserID, dp.DTStructure);

                if (filterHelper.AnalyzeDTAndGlobalFilter() != null)
                {
                    fdtp.OtherArgs.DTFilter = filterHelper.UserDTAndGlobalFilter;
                }
            }
            if (dp is DailySalesDataTableProvider)
            {
                DailySalesDataTableProvider fdtp = dp as DailySalesDataTableProvider;
                fdtp.OtherArgs = new LoadDataOtherArgs();

                var user = UserManager.GetUser(UserID.ToString());
                if (user != null)
                {
                    fdtp.OtherArgs.LoginUserID = user.UserID;
                }

                fdtp.OtherArgs.FixedFilter = new List<ChartFilter>();
                fdtp.OtherArgs.UsedFields = new List<string>();
                fdtp.OtherArgs.Pivots = new List<ChartPivotStructure>();
                FiltersHelper filterHelper = new FiltersHelper(UserID, dp.DTStructure);

                if (filterHelper.AnalyzeDTAndGlobalFilter() != null)
                {
                    fdtp.OtherArgs.DTFilter = filterHelper.UserDTAndGlobalFilter;
                }

            }
        }

        /// <summary>
        /// Copies values from this provider's parameters into the source's parameters; for each
        /// source parameter fp the first matching p wins. If p.ParentIID equals fp.ID, fp takes p's
        /// value, or, when p has a ParamRelation, the value of the parameter that relation names.
        /// Otherwise fp matches when its own non-empty ParamRelation equals p.ParentIID.
        /// </summary>
        private void SetParameterValue(FDataTableProvider dp)
        {
            foreach (FParameter fp in dp.Parameters)
            {
                foreach (FParameter p in Parameters)
                {
                    //如果有关系参数，将Parameters 关系参数名称替换掉

                    if (string.Equals(fp.ID, p.ParentIID))
                    {
                        if (p.ParamRelation != System.Guid.Empty)
                        {

                            FParameter findParm = this.Parameters.Find(t => string.Equals(t.ID, p.ParamRelation));
                            if (findParm == null)
                            {
                                // The related parameter is missing: stop searching and leave fp's
                                // value as it was.
                                break;

                            }
                            fp.Value = findParm.Value;
                            break;
                        }
                        else
                        {
                            fp.Value = p.Value;
                            break;
                        }
                    }
                    else if (fp.ParamRelation.Equals(p.ParentIID))
                    {
                        if (fp.ParamRelation != System.Guid.Empty)
                        {
                            fp.Value = p.Value;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The command is built before the temp tables are filled, and the reader opens with
        /// CloseConnection so disposing it closes db. Schema mode returns only column metadata,
        /// which fits the empty temp tables created in that mode. On success the temp tables stay
        /// until Dispose; on any failure they are dropped and the sources removed.
        /// </summary>
        protected override DbDataReader ExecuteReader(DbConnection db, bool schemaTable, bool forceRefresh = true)
        {

            try
            {
                DbCommand comd = this.GetDbCommand(db, schemaTable, forceRefresh);
                this.LastError = null;
                this.PrepareSourceData(schemaTable);
                // A worker's error is rethrown on the calling thread, which also sends it through
                // the cleanup below.
                if (this.LastError != null)
                {
                    throw this.LastError;
                }
                comd.CommandTimeout = base.DTStructure.QueryTimeout;
                comd.Connection = db;
                // Opened only if the caller has not; the returned reader then closes it.
                if (db.State != ConnectionState.Open)
                {
                    db.Open();
                }

                if (schemaTable)
                {
                    return comd.ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.CloseConnection);
                }
                else
                {
                    return comd.ExecuteReader(CommandBehavior.SingleResult | CommandBehavior.CloseConnection);
                }
            }
            catch (Exception ex)
            {
                this.ClearTempTable();
                throw;
            }
        }

        /// <summary>
        /// Same preparation as ExecuteReader, but rows are read into a DataTable by the provider's
        /// data adapter, which opens and closes a closed connection itself. Only the failure path
        /// clears the temp tables.
        /// </summary>
        protected override DataTable LoadDataTableFromDataAdapter(DbConnection db, bool forceRefresh = true)
        {
            DataTable dt = new DataTable();
            try
            {
                DbCommand comd = this.GetDbCommand(db, false, true);
                this.LastError = null;
                this.PrepareSourceData(false);
                if (this.LastError != null)
                {
                    throw this.LastError;
                }
                comd.CommandTimeout = base.DTStructure.QueryTimeout;
                comd.Connection = db;

                var adapter = this.GetDbDataAdapter();
                adapter.SelectCommand = comd;
                adapter.Fill(dt);
            }
            catch (Exception ex)
            {
                this.ClearTempTable();
                throw;
            }
            return dt;
        }

        /// <summary>
        /// Adds only this provider's own parameters (ParentDTIID empty) that the command does not
        /// already hold; the cast requires dbcmd to be a SqlCommand. Data types not listed are not
        /// added; DOUBLE becomes a decimal parameter and LONG a 32-bit int.
        /// </summary>
        protected override void AssignParameterValue(DbCommand dbcmd, bool schemaTable)
        {
            System.Data.SqlClient.SqlCommand comd = (System.Data.SqlClient.SqlCommand)dbcmd;
            foreach (FParameter fp in this.Parameters)
            {
                if (fp.ParentDTIID.Equals(Guid.Empty) && !comd.Parameters.Contains(fp.Name))
                {
                    switch (fp.DataType)
                    {
                        case DBDataType.TEXT: comd.Parameters.Add(fp.Name, SqlDbType.NVarChar).Value = SQLDataProvider.GetParamValue(schemaTable, fp); break;
                        case DBDataType.BIT: comd.Parameters.Add(fp.Name, SqlDbType.Bit).Value = SQLDataProvider.GetParamValue(schemaTable, fp); break;
                        case DBDataType.DATETIME: comd.Parameters.Add(fp.Name, SqlDbType.DateTime).Value = SQLDataProvider.GetParamValue(schemaTable, fp); break;
                        case DBDataType.DOUBLE: comd.Parameters.Add(fp.Name, SqlDbType.Decimal).Value = SQLDataProvider.GetParamValue(schemaTable, fp); break;
                        case DBDataType.GUID: comd.Parameters.Add(fp.Name, SqlDbType.UniqueIdentifier).Value = SQLDataProvider.GetParamValue(schemaTable, fp); break;
                        case DBDataType.LONG: comd.Parameters.Add(fp.Name, SqlDbType.Int).Value = SQLDataProvider.GetParamValue(schemaTable, fp); break;
                    }
                }
            }
        }

        private void ClearTempTable()
        {
            this.DoClearTempTable();

        }

        /// <summary>
        /// Builds one batch with a guarded DROP per temp table, disposing each source provider
        /// while building it, then runs the batch in the external database. Failures are logged
        /// with the batch text and not rethrown. The list is cleared either way, so a second call
        /// does nothing.
        /// </summary>
        private void DoClearTempTable()
        {
            if (SourceProviders.Count == 0)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            try
            {

                foreach (var t in SourceProviders)
                {
                    // The exists check lets the batch succeed for tables that were never created,
                    // for example when preparation failed before BulkCopyTable ran.
                    var sql = string.Format("if exists(select 1 from sysobjects where type='U' and name='{0}') drop table [{0}] ", t.TempTableName);
                    sb.AppendLine(sql);
                    //实现临时表、 DataTableProvider 就销毁掉
                    t.Dispose();
                }

                using (var cnn = new System.Data.SqlClient.SqlConnection(FICParams.FICExtDbConnectionString))
                {
                    cnn.Open();
                    new System.Data.SqlClient.SqlCommand(sb.ToString(), cnn).ExecuteNonQuery();
                }



            }
            catch (Exception err)
            {
                FDataTableProvider.WriteLog("Error", "DoClearTempTable", err.Message, err.ToString() + "\r\n" + sb.ToString());
            }
            SourceProviders.Clear();
        }

        #region IDisposable 成员

        /// <summary>
        /// Temp tables are dropped before the base disposal.
        /// </summary>
        protected override void Dispose(bool dispos)
        {
            this.ClearTempTable();
            base.Dispose(dispos);
        }

        #endregion

        #region FDataTableProvider Members

        protected override bool TwoPhasesExecute
        {
            get
            {
                return false;
            }
        }


        protected override bool IsSQLBlock
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Collects the text of every [...] block whose trimmed content parses as a GUID, recursing
        /// on the rest of the string after each closing bracket. Example: "select [Amount] from
        /// [&lt;guid&gt;] t" skips Amount and adds the GUID text. Duplicates are kept; the IN query
        /// in LoadSourceDataTableList merges them. Each bracket pair adds one level of recursion.
        /// </summary>
        private static void ParseSourceTables(List<string> tables, string sql)
        {
            if (string.IsNullOrEmpty(sql))
            {
                return;
            }

            var i = sql.IndexOf('[');
            if (i < 0)
            {
                return;
            }

            var j = sql.IndexOf(']', ++i);
            if (j < 0)
            {
                return;
            }

            if (j < i)
            {
                return;
            }

            string s = sql.Substring(i, j - i);
            if (Guid.TryParse(s.Trim(), out var iid))
            {
                tables.Add(s.Trim());
            }

            // Restarts at the closing bracket; the next search for '[' moves past it.
            ParseSourceTables(tables, sql.Substring(j));
        }
        #endregion
        #region

        /// <summary>
        /// Removes whitespace on both sides of the first case-insensitive occurrence of value and
        /// at both ends of src, reinserting value as passed. Example: "a  =  b" with "=" gives
        /// "a=b". Returns src unchanged when value is absent.
        /// </summary>
        static string RemoveBlank(string src, string value)
        {
            var s = src.IndexOf(value, StringComparison.OrdinalIgnoreCase);
            if (s >= 0)
            {
                var s1 = src.Substring(0, s).Trim();
                var s2 = src.Substring(s + value.Length).Trim();
                return string.Format("{0}{1}{2}", s1, value, s2);
            }
            else
            {
                return src;
            }
        }

        #endregion
    }

    /// <summary>
    /// Type-aware value comparison and in-memory filter evaluation for DataRow and DbDataReader
    /// rows.
    /// </summary>
    internal static class DataCompareHelper
    {
        /// <summary>
        /// Returned by Compare when v1 is null or DBNull (-999) or only v2 is (999). Callers here
        /// test only the sign or zero, so a null v1 ranks below and a null v2 above every value.
        /// </summary>
        const int NULL_VALUE_NEG = -999;
        const int NULL_VALUE = 999;
        const string DATETIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// 权限不足，无法访问所需数据
        /// </summary>
        public const string NODATA_FILTER_FIELDNAME = "[CannotAccessDTOrGlobalFilter]";

        /// <summary>
        /// 字段值按照指定的类型进行对比
        /// </summary>
        public static int Compare(DBDataType dataType, object v1, object v2)
        {
            // Also the fallback: a conversion failure in the switch is swallowed and leaves -999,
            // so an unconvertible value ranks below the other.
            int result = NULL_VALUE_NEG;
            // Checked first, so two nulls give -999, not 0.
            if (v1 == null || Convert.IsDBNull(v1))
            {
                return result;
            }

            if (v2 == null || Convert.IsDBNull(v2))
            {
                return NULL_VALUE;
            }

            try
            {
                switch (dataType)
                {
                    case DBDataType.BIT:
                        // Both sides reduce to "1" or "0", so "Yes" and true compare equal.
                        result = string.Compare(ConvertToBoolValueString(v1), ConvertToBoolValueString(v2), StringComparison.OrdinalIgnoreCase);
                        break;
                    case DBDataType.DATETIME:
                        result = Convert.ToDateTime(v1).CompareTo(Convert.ToDateTime(v2));
                        break;
                    case DBDataType.DOUBLE:
                        result = Convert.ToDecimal(v1).CompareTo(Convert.ToDecimal(v2));
                        break;
                    case DBDataType.GUID:
                        result = new Guid(v1.ToString()).CompareTo(new Guid(v2.ToString()));
                        break;
                    case DBDataType.LONG:
                        result = Convert.ToInt64(v1).CompareTo(Convert.ToInt64(v2));
                        break;
                    default:
                        // Text comparison ignores trailing whitespace and case; "abc  " equals
                        // "ABC".
                        result = string.Compare(v1.ToString().TrimEnd(), v2.ToString().TrimEnd(), StringComparison.OrdinalIgnoreCase);
                        break;
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// 尝试把值转成boolean
        /// </summary>
        static string ConvertToBoolValueString(object v)
        {
            string s = v.ToString();
            // Only true, yes and 1 in any case count as true; anything else, such as "on" or "-1",
            // maps to "0".
            if (string.Compare("true", s, StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare("yes", s, StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare("1", s, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return "1";
            }

            return "0";
        }


        /// <summary>
        /// Evaluates one leaf condition. Except for IsNull and IsNotNull, a null or DBNull value
        /// fails at once. A null filter.Value makes Compare return 999, so Equal fails while
        /// NotEqual and GreaterThan pass; for the null checks the Compare result is ignored.
        /// </summary>
        static bool IsValid(FDataTableProviderFilter filter, object v)
        {
            if (filter.Operator != FilterOperator.IsNotNull && filter.Operator != FilterOperator.IsNull)
            {
                if (Convert.IsDBNull(v) || v == null)
                {
                    return false;
                }
            }
            int i = Compare(filter.DataType, v, filter.Value);
            switch (filter.Operator)
            {
                case FilterOperator.Equal:
                    return i == 0;
                case FilterOperator.GreaterThan:
                    return i > 0;
                case FilterOperator.LessThan:
                    return i < 0;
                case FilterOperator.EqualOrGreaterThan:
                    return i >= 0;
                case FilterOperator.EqualOrLesseThan:
                    return i <= 0;
                case FilterOperator.NotEqual:
                    return i != 0;
                case FilterOperator.IsNull:
                    return v == null || Convert.IsDBNull(v);
                case FilterOperator.IsNotNull:
                    return v != null && !Convert.IsDBNull(v);
                case FilterOperator.In:
                    if (filter.Values.Select<object, int>(obj => Compare(filter.DataType, v, obj)).Any(j => j == 0))
                    {
                        return true;
                    }

                    return false;

                case FilterOperator.Between:
                    // Between is inclusive and uses only the first two values. Values [10, 20]
                    // with v = 20 give i1 = 1 and i2 = 0, so it passes; fewer than two values
                    // never match.
                    if (filter.Values.Count < 2)
                    {
                        return false;
                    }
                    int i1 = Compare(filter.DataType, v, filter.Values[0]);
                    int i2 = Compare(filter.DataType, v, filter.Values[1]);
                    return i1 >= 0 && i2 <= 0;

            }

            // Operators not handled above never match.
            return false;
        }

        /// <summary>
        /// 检查DbDataReader是否满足filter
        /// </summary>
        public static bool IsValid(DbDataReader rd, FDataTableProviderFilter filter)
        {
            // A missing or invalid filter accepts every row; CannotAccessAnything rejects every
            // row.
            if (filter == null)
            {
                return true;
            }

            if (!filter.IsValid)
            {
                return true;
            }

            if (filter.CannotAccessAnything)
            {
                return false;
            }

            if (filter.Items.Count == 0)
            {
                // A filter with no items is a leaf; reading a column name the reader lacks throws.
                object v = rd[filter.FieldName];
                return IsValid(filter, v);
            }
            else
            {
                // AND mode returns false at the first failing item and OR mode returns true at the
                // first passing one. Leaving the loop means all passed under AND (true) or none
                // passed under OR (false).
                bool isAnd = filter.IsAndLogical;
                foreach (var f in filter.Items)
                {
                    bool isValid = IsValid(rd, f);
                    if (filter.IsAndLogical && !isValid)
                    {
                        return false;
                    }

                    if (!filter.IsAndLogical & isValid)
                    {
                        return true;
                    }
                }

                return isAnd;
            }

        }

        /// <summary>
        /// 检查DataRow是否满足filter
        /// </summary>
        public static bool IsValid(DataRow dr, FDataTableProviderFilter filter)
        {
            // Same rules as the DbDataReader overload, reading the field from the row.
            if (filter == null)
            {
                return true;
            }

            if (!filter.IsValid)
            {
                return true;
            }

            if (filter.CannotAccessAnything)
            {
                return false;
            }

            if (filter.Items.Count == 0)
            {
                object v = dr[filter.FieldName];
                return IsValid(filter, v);
            }
            else
            {
                bool isAnd = filter.IsAndLogical;
                foreach (var f in filter.Items)
                {
                    bool isValid = IsValid(dr, f);
                    if (filter.IsAndLogical && !isValid)
                    {
                        return false;
                    }

                    if (!filter.IsAndLogical & isValid)
                    {
                        return true;
                    }
                }

                return isAnd;
            }

        }

        /// <summary>
        /// Case-sensitive form.
        /// </summary>
        public static bool IsEquals(Type datatype, object v1, object v2)
        {
            return DataCompareHelper.IsEquals(datatype, v1, v2, false);
        }

        /// <summary>
        /// Null or DBNull on either side is never equal, not even to another null. DateTimes are
        /// compared as text to the second, so 10:00:00.100 and 10:00:00.900 are equal; other values
        /// compare their ToString text, ignoring case only when asked.
        /// </summary>
        public static bool IsEquals(Type datatype, object v1, object v2, bool ignorCase)
        {
            if (v1 == null || Convert.IsDBNull(v1) || v2 == null || Convert.IsDBNull(v2))
            {
                return false;
            }
            if (datatype == typeof(DateTime))
            {
                string v1s = Convert.ToDateTime(v1).ToString(DATETIME_FORMAT);
                string v2s = Convert.ToDateTime(v2).ToString(DATETIME_FORMAT);
                return string.Compare(v1s, v2s, StringComparison.OrdinalIgnoreCase) == 0;
            }
            else
            {
                return string.Compare(v1.ToString(), v2.ToString(), ignorCase) == 0;
            }
        }
    }
}
