/*
 * Builds and runs data-table providers: the static Create methods load a table's stored structure
 * and connection, turn recognised extended tables into Common tables with a matching connection
 * type, and then pick a concrete subclass by table type and connection type. The base constructor
 * builds the table-level filter and the parameter list that later feed the cache key and the
 * filter SQL. LoadData checks that the table is active and the user has access, sets the row
 * limit, computes a SHA-256 cache key, and either returns a table from the host cache or calls
 * ForceLoadDataAndSetToCache. That method uses DataTableProviderWaittingPool so that one caller
 * per key runs the subclass's LoadDataTable while the others poll the shared pool item. Afterwards
 * it caches the result in the background and can write performance logs. A result whose row count
 * reaches the limit comes back with its rows cleared and an error code set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Zenlanix;
using Zenlanix.Data;
using Zenlanix.Security;
using FI.FIC;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.FrsCalculator;
using FI.FIC.Models;
using System.Data;
using System.Data.Common;
using Oracle.DataAccess.Client;
using System.Data.SqlClient;
using FI.FIC.DataProviders.DataTableProvider.DailySales;

namespace FI.FIC.DataProviders.DataTableProvider
{
    /// <summary>
    /// DataProvider的抽象类
    /// DataSource从数据库获取的模式: 一次性全部记载模式; 分块载入模式; 随机载入模式
    /// 全部装入: 在数据源将数据全部装入内存(物理内存+虚拟内存）（区分读写缓存）; 挂起队列(等待队列)（一个共享（公用）数据表只加载一次数据到Memory和DataFile(clear)）
    /// 装入: 系统启动后台线程（单线程池／多线程池）定期对Memory和DataFile（clear?）进行扫描,（1-查找有更新数据的DataTable，2-update？）
    /// 分块载入: 根据Filter从内存中检索显示数据
    /// 随机载入: 从数据库导入数据(32K一次性？异步操作），并存储在dataFile(Clear）
    /// 关键流程:
    ///     单个DataProvider已经在跑数据状况下再次收到载入数据请求
    ///     获取的数目过大
    /// </summary>
    public abstract class FDataTableProvider : IDisposable
    {
        /// <summary>
        /// Fallback cap for LoadData, used only when FICParams.MAX_RECORDS_DT_ALLOWED is zero or
        /// negative.
        /// </summary>
        private const int DFT_MAX_RECORDS_DTALLOWED = 5000000;  //可从FICParams.MAX_RECORDS_DT_ALLOWED获取
        /// <summary>
        /// Each read builds a new connection object from the host connection string, so every
        /// ExecSQL call in the logging methods below gets its own instance.
        /// </summary>
        public static FIDbAccess FICDbAccess
        {
            get
            {
                return new FISqlConnection(FICHostEnvironment.FICDbConnectionString);
            }
        }

        /// <summary>
        /// Same pattern as FICDbAccess, but it reads the external connection string from FICParams
        /// on every access.
        /// </summary>
        public static FIDbAccess FICExtDbAccess
        {
            get
            {
                return new FISqlConnection(FICParams.FICExtDbConnectionString);
            }
        }
        /// <summary>
        /// Forwards to the host's asynchronous logger and always passes "FIC" as the category, so
        /// callers only supply the type, source, message and detail.
        /// </summary>
        protected static void WriteLog(string logtype, string source, string message, string detail)
        {
            FICHostEnvironment.WriteLogAsyc(logtype, "FIC", source, message, detail);
        }
        /// <summary>
        /// The exception's Message becomes the summary and its full ToString(), including the stack
        /// trace, becomes the detail.
        /// </summary>
        protected static void WriteLog(string logtype, string source, Exception ex)
        {
            FICHostEnvironment.WriteLogAsyc(logtype, "FIC", source, ex.Message, ex.ToString());
        }
        /// <summary>
        /// 创建一个DataProvider
        /// </summary>
        /// <param name="dtid"></param>
        /// <returns></returns>
        public static FDataTableProvider Create(Guid dtid, Guid userid)
        {
            // For a Transformation table, the TableParams of the table it selects as its source
            // replace its own. The base constructor therefore builds its FParameter list from the
            // source table's parameters. The structure is then handed to the overload below.
            DataTableManager bdt = new DataTableManager();
            //Transformation类型特殊处理
            DataTableStructure dt = bdt.GetDataTableStructure(dtid.ToString());
            if (dt.Type == EMDataTableType.Transformation)
            {
                DataTableStructure ins = bdt.GetDataTableStructure(dt.TransformationTable.SelectedDataTableIID);
                dt.TableParams = ins.TableParams;
            }
            return FDataTableProvider.Create(dt, userid);
        }
        /// <summary>
        /// 创建一个DataProvider
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static FDataTableProvider Create(DataTableStructure dt, Guid userid)
        {
            // A null structure gives a null provider rather than an exception, so callers must
            // check the result.
            if (dt == null)
            {
                return null;
            }
            // The connection is fetched only when none is attached and ConnectionIID is set and is
            // not the empty-Guid string. Only Extended tables have the fetched connection
            // decrypted in place.
            if (dt.DataConnection == null && dt.ConnectionIID != null && !dt.ConnectionIID.Equals(Guid.Empty.ToString()))
            {
                if (dt.Type == EMDataTableType.Extended)
                {
                    dt.DataConnection = DataConnectionManager.GetDataConnecionStructrue(dt.ConnectionIID, false);
                    DataTableSecurity.DecryptDataConnection(dt.DataConnection);
                }
                else
                {
                    dt.DataConnection = DataConnectionManager.GetDataConnecionStructrue(dt.ConnectionIID, false);
                }
            }
            // A null DTTypeIID skips the reclassification completely. An empty string falls back
            // to the embedded table's IID when there is one.
            if (dt.DTTypeIID != null)
            {
                string DTTypeIID_ModelReplace = dt.DTTypeIID;

                if (string.IsNullOrEmpty(dt.DTTypeIID) && dt.EmbedDataTable != null)
                {
                    DTTypeIID_ModelReplace = dt.EmbedDataTable.IID;
                }

                // The four checks run one after another and do not exclude each other: each match
                // forces Type to Common so the switch below goes down the Common branch. If more
                // than one matched, the last one would decide ConnectionType.
                if (FICUtility.IsExcelExtendDataTable(DTTypeIID_ModelReplace))
                {
                    dt.Type = EMDataTableType.Common;
                    if (dt.DataConnection != null)
                        dt.DataConnection.ConnectionType = FI.FIC.Contracts.DataObjects.Enumeration.DataConnectionType.EXCEL;
                }
                if (FICUtility.IsFIFRSExtendDataTable(DTTypeIID_ModelReplace))
                {
                    dt.Type = EMDataTableType.Common;
                    if (dt.DataConnection != null)
                        dt.DataConnection.ConnectionType = FI.FIC.Contracts.DataObjects.Enumeration.DataConnectionType.FIFRS;
                }

                if (FICUtility.IsFRSExtendDataTable(DTTypeIID_ModelReplace))
                {
                    dt.Type = EMDataTableType.Common;
                    if (dt.DataConnection != null)
                        dt.DataConnection.ConnectionType = DataConnectionType.FRS;
                }

                //add for Daily Sales
                if (FICUtility.IsDailySalesExtendDataTable(DTTypeIID_ModelReplace))
                {
                    dt.Type = EMDataTableType.Common;
                    if (dt.DataConnection != null)
                        dt.DataConnection.ConnectionType = DataConnectionType.DAILYSALES;
                }
            }

            FDataTableProvider dp;
            //create different DataProvider by difference dt.Type
            switch (dt.Type)
            {
                // Dispatch on the table type. For Common tables, CONNECTOR connections are handled
                // here and every other connection type goes to CreateCommonDataTableProvider. Any
                // type not listed yields null.
                case EMDataTableType.Composite:
                    dp = new CompositeDataTableProvider(dt, userid);
                    break;
                case EMDataTableType.Extended:
                    dp = new ExtendedDataTableProvider(dt, userid);
                    break;
                case EMDataTableType.Transformation:
                    dp = new TransformationDataTableProvider(dt, userid);
                    break;
                case EMDataTableType.Inner:
                    dp = new InnerDataTableProvider(dt, userid);
                    break;
                case EMDataTableType.Common:
                    if (dt.DataConnection.ConnectionType == DataConnectionType.CONNECTOR)
                    {
                        dp = new ConnectorDataTableProvider(dt, userid);
                    }
                    else
                    {
                        dp = CreateCommonDataTableProvider(dt, userid);
                    }
                    break;
                default:
                    dp = null;
                    break;
            }
            return dp;
        }
        /// <summary>
        /// 创建一个基本类型的DataProvider
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private static FDataTableProvider CreateCommonDataTableProvider(DataTableStructure dt, Guid userid)
        {
            // Maps the connection type to a provider class, and any type not listed falls back to
            // the ODBC provider. A missing connection throws an FIError here, unlike the
            // null-structure case in Create, which returns null.
            if (dt.DataConnection != null)
            {
                switch (dt.DataConnection.ConnectionType)
                {
                    case DataConnectionType.SQL:
                        return new MSSQLDataTableProvider(dt, userid);
                    case DataConnectionType.ORACLE:
                        return new OracleDataTableProvider(dt, userid);
                    case DataConnectionType.OLEDB:
                        return new OLEDBDataTableProvider(dt, userid);
                    case DataConnectionType.ODBC:
                        return new ODBCDataTableProvider(dt, userid);
                    case DataConnectionType.EXCEL:
                        return new ExcelDataTableProvider(dt, userid);
                    case DataConnectionType.FIFRS:
                        return new FIFRSDataTableProvider(dt, userid);
                    case DataConnectionType.FRS:
                        return new FRPTDataTableProvider(dt, userid);
                    case DataConnectionType.DAILYSALES:
                        return new DailySalesDataTableProvider(dt, userid);
                    default:
                        return new ODBCDataTableProvider(dt, userid);
                }
            }
            else
            {
                throw FIError.Exception(1694658565, "VALRITRA_Exception_E0X65027005");
            }
        }

        #region Fields&Properities
        /// <summary>
        /// Model used by DoLoadDataTable to read and clear the table's active flag after repeated
        /// timeouts.
        /// </summary>
        private DataTableManager dm = new FI.FIC.Models.DataTableManager();

        /// <summary>
        /// DataTable Structure
        /// </summary>
        public DataTableStructure DTStructure
        {
            get;
            private set;
        }
        /// <summary>
        /// user id
        /// </summary>
        public Guid UserID
        {
            get;
            private set;
        }

        /// <summary>
        /// Chart ID
        /// </summary>
        internal Guid ChartIID
        {
            // Chart identifier that other code in the assembly can read and set; nothing in this
            // class uses it.
            get;
            set;
        }
        /// <summary>
        /// parameters for datatable provider
        /// </summary>
        public List<FParameter> Parameters
        {
            get;
            private set;
        }
        /// <summary>
        /// DataTableProviderFilter
        /// </summary>
        public FDataTableProviderFilter DatatableFilter
        {
            get;
            private set;
        }
        /// <summary>
        /// Chart filter,database and chart filter, may be null
        /// </summary>
        public FDataTableProviderFilter ChartFilter
        {
            // Settable after construction and may be null. GetFilterConditionSQLString turns a
            // null filter into an empty string, and LoadData checks for null before reading
            // CannotAccessAnything.
            get;
            set;
        }
        /// <summary>
        /// dict[display field][value key] == value item display
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> SpecialGlobalFilter { get; set; }
        /// <summary>
        /// Get Parameter by Guid index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public FParameter this[Guid id]
        {
            get
            {
                // Returns the first parameter whose ID matches, or null if none does. Parameters
                // is filled in the constructor, so the list itself exists once the object is
                // built.
                return this.Parameters.FirstOrDefault
                    (
                    obj =>
                    {
                        return obj.ID.Equals(id);
                    }
                );
            }
        }
        /// <summary>
        /// Code of DataTable
        /// </summary>
        public string Name
        {
            get
            {
                return this.DTStructure.DataTableName;
            }
        }
        /// <summary>
        /// Datatable IID
        /// </summary>
        public string ID
        {
            get
            {
                return this.DTStructure.IID;
            }
        }
        /// <summary>
        /// Max Rectypes record count
        /// </summary>
        public int MaxRecordsToLoad
        {
            // LoadData stores the effective limit plus one here, so a result with this many rows
            // means the real limit was exceeded. ForceLoadDataAndSetToCache and
            // UpdatePerformanceLog also read it.
            get;
            protected set;
        }
        #endregion

        #region Methods
        /// <summary>
        ///构造函数， 初始化类成员对象 
        /// </summary>
        /// <param name="ds"></param>
        internal protected FDataTableProvider(DataTableStructure dt, Guid userid)
        {
            //generate table name for sub class use
            this.TempTableName = Guid.NewGuid().ToString();

            //data
            _sourceRefreshTime = DateTime.MinValue;
            // The user id and structure are stored before the filter and parameter setup below,
            // because FiltersHelper.ProcessParams receives this instance.
            this.UserID = userid;
            this.DTStructure = dt;

            //create FF and add condition
            this.DatatableFilter = new FDataTableProviderFilter() { IsAndLogical = true };
            // FiltersHelper combines the table's filter with the user's global filter. Only a
            // non-null, valid result is added as a child of the AND-joined DatatableFilter. Its
            // SpecialGlobalFilter map is kept for the row pruning in FilterSpecialGlobalFilter.
            FiltersHelper filterHelper = new FiltersHelper(userid, dt);
            FDataTableProviderFilter globalFilter = filterHelper.AnalyzeDTAndGlobalFilter();
            SpecialGlobalFilter = filterHelper.SpecialGlobalFilter;
            if (globalFilter != null && globalFilter.IsValid)
            {
                this.DatatableFilter.Items.Add(globalFilter);
            }

            //create and add parameter
            this.Parameters = new List<FParameter>();
            // Each TableParams entry becomes one FParameter. The Guid constructor throws on a null
            // or badly formed string, so IID, ParentDTIID, ParentParamIID and ParamRelation must
            // all hold valid Guid text or construction fails.
            foreach (TableParams param in dt.TableParams)
            {
                FParameter p = new FParameter()
                {
                    ID = new Guid(param.IID),
                    Name = param.Name,
                    DataType = param.DataType,
                    ParentDTIID = new Guid(param.ParentDTIID),
                    ParentIID = new Guid(param.ParentParamIID),
                    ParamRelation = new Guid(param.ParamRelation),
                    DefaultValue = param.ParaDefValue
                };
                // The list is complete before ProcessParams runs, so the filter binding that
                // follows can see every parameter.
                Parameters.Add(p);
            }

            //binding the filter 
            FiltersHelper.ProcessParams(dt, this, userid);
        }
        /// <summary>
        /// Turns a string into a value for the given DBDataType. Booleans become the integer 1 or
        /// 0: after trimming, "true" or "yes" in any case, or "1", gives 1, and anything else,
        /// including null or empty, gives 0. For example, " Yes " trims to "Yes", matches "yes"
        /// ignoring case, and gives 1. When a conversion fails, DateTime falls back to today,
        /// Decimal to zero, GUID to Guid.Empty and Integer to 0. A null string becomes empty, and a
        /// type not listed returns null.
        /// </summary>
        private object ConvertValue(string val, DBDataType typ)
        {
            object o = null;
            switch (typ)
            {
                case DBDataType.Boolean:
                    if (string.IsNullOrEmpty(val))
                    {
                        o = 0;
                    }
                    else
                        if (string.Equals(val.Trim(), "true", StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(val.Trim(), "yes", StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(val.Trim(), "1"))
                        {
                            o = 1;
                        }
                        else
                        {
                            o = 0;
                        }
                    break;
                case DBDataType.DateTime:
                    try
                    {
                        o = Convert.ToDateTime(val);
                    }
                    catch
                    {
                        o = DateTime.Today;
                    }
                    break;
                case DBDataType.Decimal:
                    try
                    {
                        o = Convert.ToDecimal(val);
                    }
                    catch
                    {
                        o = 0d;
                    }
                    break;

                case DBDataType.GUID:
                    try
                    {
                        o = new Guid(val);
                    }
                    catch
                    {
                        o = Guid.Empty;
                    }
                    break;
                case DBDataType.Integer:
                    try
                    {
                        o = Convert.ToInt32(val);
                    }
                    catch
                    {
                        o = 0;
                    }
                    break;
                case DBDataType.String:
                    o = val ?? string.Empty;
                    break;
            }
            return o;
        }

        /// <summary>
        /// 返回一个类型的缓存标识
        /// </summary>
        /// <returns></returns>
        protected virtual string GetCacheKey(int maxrecords)
        {
            // Local-cache tables use only their IID as the key, so every request for that table
            // shares one pool entry. FIFRS tables get a new Guid each time, so their key never
            // repeats and no two loads share a cache entry or a pool entry. All other tables build
            // a long text from the table's properties, which is then hashed.
            StringBuilder sb = new StringBuilder();
            if (this.DTStructure.UseLocalCache)
            {
                return this.DTStructure.IID;
            }
            if (this.DTStructure.IsFifrsDT)
            {
                sb.Append(Guid.NewGuid().ToString());
            }
            else
            {
                // The raw maxrecords argument goes in, not MaxRecordsToLoad, so calls with
                // different limits never share a key. The IID, SQL and connection string are
                // upper-cased, so differences in letter case alone do not split the cache.
                sb.Append(maxrecords.ToString());
                sb.Append(this.DTStructure.IID.ToString().ToUpper());
                if (!string.IsNullOrEmpty(this.DTStructure.DataTableSQL))
                {
                    sb.Append(this.DTStructure.DataTableSQL.ToUpper());
                }
                sb.Append(this.DTStructure.ExcelSheetName);
                sb.Append(this.DTStructure.ExcelFileName);
                if (this.DTStructure.DataConnection != null && !string.IsNullOrEmpty(this.DTStructure.DataConnection.ConnectionString))
                {
                    sb.Append(this.DTStructure.DataConnection.ConnectionString.ToUpper());
                }
                foreach (FParameter p in Parameters)
                {
                    sb.Append(p.ToString());
                }
                // The combined table and chart filter SQL is part of the key, so a different chart
                // filter produces a different cached result.
                sb.Append(this.GetFilterConditionSQLString(FilterConditionType.Both));
                // Parts that depend on the user: the values of the alert special global filters,
                // and, for users who are not admins, each related table's global filter value for
                // this user. Users with different row restrictions therefore get different keys,
                // while admins skip the related-table part.
                if (this.UserID != Guid.Empty)
                {
                    UserItem ui = UserManager.GetUser(this.UserID.ToString());
                    if (this.DTStructure.IID != Guid.Empty.ToString())
                    {
                        FiltersHelper fh = new FiltersHelper(UserID, new Guid(this.DTStructure.IID));
                        List<ChartFilter> lfilter = fh.GetAlertSpecialGlobalFilter(this.UserID.ToString(), this.DTStructure.IID);
                        if (lfilter != null)
                        {
                            foreach (ChartFilter cf in lfilter)
                            {
                                sb.Append(cf.FilterValue);
                            }
                        }
                        if (!ui.UserIsAdminOrSuperAdmin)
                        {
                            if (fh.ListAllReationDataTableIID.Count > 0)
                            {
                                foreach (Guid item in fh.ListAllReationDataTableIID)
                                {
                                    sb.Append(FiltersHelper.GetUserGlobalFilterValue(item, this.UserID));
                                }
                            }
                        }
                    }
                }
                // Embedded extended tables other than Excel add the user id itself, which makes
                // their keys per user.
                if (this.DTStructure.EmbedDataTable != null && FICUtility.IsExtendDataTableExceptExcel(DTStructure.EmbedDataTable.IID))
                {
                    sb.Append(this.UserID.ToString());
                }
            }
            // The text is encoded as UTF-8, hashed with SHA-256 and written as hex, which gives a
            // key of fixed length however long the SQL or filters are.
            return FIUtility.ToHex(SecurityHelper.ComputeSHA256(Encoding.UTF8.GetBytes(sb.ToString())));
        }

        /// <summary>
        /// 这个函数可以返回空的DataTable，用以传给前台页面，以免连数据结构都为空时会引发异常
        /// </summary>
        /// <returns></returns>
        protected virtual DataTable CreateResultDataTable(DataTable schemaTable)
        {
            // Builds an empty table with one column per schema row, using that row's "ColumnName"
            // and "DataType" values, the layout of DbDataReader.GetSchemaTable. The DataType cell
            // must hold a Type for the cast to work.
            DataTable dt = new DataTable();
            foreach (DataRow dr in schemaTable.Rows)
            {
                dt.Columns.Add(dr["ColumnName"].ToString(), (Type)dr["DataType"]);
            }
            return dt;
        }
        /// <summary>
        /// 载入源数据
        /// </summary>
        protected abstract DataTable LoadDataTable(bool forceRefresh, bool preview);


        /// <summary>
        /// 内部缓存结果表标识， 为了测照327没有使用base64
        /// </summary>
        protected internal string TempTableName;
        /// <summary>
        /// 获取Schema结果表， 继承类必须要实现自己的方法
        /// </summary>
        /// <returns></returns>
        public abstract List<FICDataColumn> GetSchemaTable();

        /// <summary>
        /// Get filter sql template
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        protected virtual string GetFilterConditionSQLString(FDataTableProviderFilter filter)
        {
            // A null filter gives an empty string, so the combined form in the FilterConditionType
            // overload still works when ChartFilter is unset.
            if (filter != null)
            {
                SQLFilterConvertor sql = new SQLFilterConvertor(filter);
                return sql.ToSQLCondition();
            }
            else
            {
                return "";
            }
        }


        /// <summary>
        /// Removes every row whose lower-cased value in any key column is not a key of that
        /// column's inner map. A null inner map removes all rows. The loop runs from the last row
        /// to the first so that RemoveAt does not shift rows not yet visited. For example, with
        /// {"Region": {"east": ...}}, a row with Region "East" becomes "east" and is kept, while
        /// "West" is removed.
        /// </summary>
        protected virtual void FilterSpecialGlobalFilter(DataTable dt)
        {
            if (dt != null && dt.Rows.Count > 0 && this.SpecialGlobalFilter.Keys.Count > 0)
            {
                int rowin = dt.Rows.Count - 1;
                for (int i = rowin; i >= 0; i--)
                {
                    DataRow dr = dt.Rows[i];
                    bool isValid = true;
                    foreach (var key in this.SpecialGlobalFilter.Keys)
                    {
                        string val = dr[key].ToString().ToLower();
                        if (this.SpecialGlobalFilter[key] == null || !this.SpecialGlobalFilter[key].ContainsKey(val))
                        {
                            isValid = false;
                            break;
                        }
                    }
                    if (!isValid)
                    {
                        dt.Rows.RemoveAt(i);
                    }
                }
            }
        }
        /// <summary>
        /// 得到用户等级和数据源自定的Filter的SQL
        /// </summary>
        /// <returns></returns>
        protected string GetFilterConditionSQLString(FilterConditionType filtertype)
        {
            // Datatable and Chart each return one filter's SQL. Any other value, such as Both,
            // builds both and joins them with ConcatSQLCondition, passing true.
            if (filtertype == FilterConditionType.Datatable)
            {
                return this.GetFilterConditionSQLString(this.DatatableFilter);
            }
            else if (filtertype == FilterConditionType.Chart)
            {
                return this.GetFilterConditionSQLString(this.ChartFilter);
            }
            else
            {
                string sql = this.GetFilterConditionSQLString(this.DatatableFilter);
                string sql2 = this.GetFilterConditionSQLString(this.ChartFilter);
                return SQLFilterConvertor.ConcatSQLCondition(sql, sql2, true);
            }
        }

        /// <summary>
        /// 返回空DataTable
        /// </summary>
        /// <returns></returns>
        public DataTable GetNullDataTable()
        {
            // Returns the schema's columns with no rows. LoadData returns this when either filter
            // denies all access, so callers still get a table with the right shape.
            List<FICDataColumn> dt = GetSchemaTable();
            DataTable result = new DataTable();
            foreach (FICDataColumn dc in dt)
            {
                result.Columns.Add(dc.ColumnName, dc.DataType);
            }
            return result;
        }
        #endregion

        /// <summary>
        /// The constructor sets this to MinValue, which means "not set". Subclasses may assign
        /// SourceRefreshTime, and only a value other than MinValue is stamped onto a freshly loaded
        /// table as "RefreshTime".
        /// </summary>
        System.DateTime _sourceRefreshTime;
        public System.DateTime SourceRefreshTime
        {
            get { return _sourceRefreshTime; }
            set { _sourceRefreshTime = value; }
        }

        /// <summary>
        /// Created in ForceLoadDataAndSetToCache just before WritePerformanceLog is queued, then
        /// used by both logging methods on thread-pool threads. It belongs to the instance, so a
        /// second load on the same provider replaces it.
        /// </summary>
        private PerformanceRecorder prObject;

        /// <summary>
        /// ExecSQL fills the placeholders {0} to {6} in order from its arguments, and the database
        /// sets LOGTIME. The update statement finds the row by its IID, and the delete removes
        /// entries whose LOGTIME is more than 7 days old. That purge runs after every update.
        /// </summary>
        private const string PERFLOG_SQL = @"insert into DTPERFLOG(IID,DTIID,DTNAME,CHARTFILTER,OTHERFILTER,SQLSCRIPT,FILTERUNMODE,LOGTIME)
                                         values({0},{1},{2},{3},{4},{5},{6},getdate())";
        private const string PERFLOG_UPDATESQL = @"update DTPERFLOG SET ROWS={1},COLS={2},QUERYTIMES={3},MAXRECORDSTOLOAD={4},ENDTIME=getdate(),LOGCONTENT={5} WHERE IID={0}";
        private const string PERFLOG_SQL_DEL = @"delete DTPERFLOG where datediff(day,LOGTIME,getdate())>7";

        /// <summary>
        /// Retries LoadDataTable only on timeouts. retry counts from 0 and total is the number of
        /// attempts allowed. With total 3, attempts run at retry 0, 1 and 2 with one-second sleeps
        /// between them. At retry 2 the check 2 &lt; 2 fails, so the table is disabled. With total
        /// at 1 or below, the first timeout disables it at once. Other exceptions are rethrown
        /// without a retry.
        /// </summary>
        private DataTable DoLoadDataTable(bool forceRefresh, bool preview, int retry, int total)
        {
            try
            {
                return this.LoadDataTable(forceRefresh, preview);
            }
            catch (Exception e)
            {
                if (IsTimeoutException(e))
                {
                    if (retry < total - 1)
                    {
                        System.Threading.Thread.Sleep(1000);
                        return this.DoLoadDataTable(forceRefresh, preview, retry + 1, total);
                    }
                    else
                    {
                        // The active flag is read before it is cleared, so the notice email goes
                        // out only when the table switches from active to inactive. Later timeouts
                        // on a table that is already inactive send nothing.
                        bool isActive = dm.GetDatatableActive(this.ID);
                        dm.SetDatatableActive(this.ID, false);

                        //Notice Alert
                        if (isActive)
                        {
                            // Missing "SiteUrl" or "SupportEmail" entries leave empty strings,
                            // which are passed on to the email unchanged.
                            Dictionary<string, string> additionValue = FICHostEnvironment.GetAdditionalParameter();
                            string webSiteUrl = "";
                            string supportUrl = "";
                            if (additionValue.ContainsKey("SiteUrl"))
                            {
                                webSiteUrl = additionValue["SiteUrl"];
                            }
                            if (additionValue.ContainsKey("SupportEmail"))
                            {
                                supportUrl = additionValue["SupportEmail"];
                            }
                            dm.SendDataTableAutoDisabledEmail(this.DTStructure.DataTableName, this.DTStructure.QueryTimeout, webSiteUrl, supportUrl);
                        }

                        // Uses the same error code and message that LoadData throws for a table
                        // that is already inactive.
                        throw FIError.Exception(1694655026, "The data table has been disabled. Please contact your administrator.");
                    }
                }
                else
                {
                    throw e;
                }
            }
        }

        public static bool IsTimeoutException(Exception ex)
        {
            if (ex == null)
            {
                return false;
            }
            if (ex.Message == "@TimeOut@")
            {
                return true;
            }
            if (ex is FIException && (ex as FIException).ErrorCode == 1696596003)
            {
                return true;
            }
            else if (ex is SqlException)
            {
                if (((SqlException)ex).Number == -2)
                {
                    return true;
                }
            }
            else if (ex is OracleException)
            {
                if (((OracleException)ex).Number == 28 || ((OracleException)ex).Number == 2396 || ((OracleException)ex).Number == 12535 || ((OracleException)ex).Number == 1013)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 刷新DataTable， 只有DataTable有怎样的请求过重要该方法
        /// </summary>
        /// <param name="url"></param>
        private DataTableResult ForceLoadDataAndSetToCache(string cachekey, bool forceRefresh, bool preview)
        {
            //进入队里的时候两种情况
            //1是新的一个DTProvider产生了，所以DTProvider Cache没有发现命中。故产生了等待队列。
            //2是在跑1的时候，又产生了DTProvider，但是没有查询到Cache命中和等待队列命中。
            //case 1 正常情况
            //case 2 在状态"State.Loading"时，可能产生的load时间过长时导致超时
            string logIID;
            DataTable tb;
            TimeSpan sp;
            DPWaittingPoolObject item;
            // The pool decides, for each key, whether this caller should load or wait, and returns
            // the shared item either way. A flag other than ToLoadData or Waitting skips both
            // branches and reads the item's Error and Data directly.
            DPWaittingPoolBehavor flag = DataTableProviderWaittingPool.Waitting(cachekey, out item);
            if (flag == DPWaittingPoolBehavor.ToLoadData)
            {
                // t1 marks the start of the load for the elapsed time written to the performance
                // log.
                bool allowperf = FICParams.AllowPerformanceLog;
                long t1 = DateTime.Now.Ticks;
                logIID = "";
                try
                {
                    #region Performance Logs
                    // The performance row is inserted on a thread-pool thread so the load does not
                    // wait for it. Tables whose IID is the empty Guid are never logged.
                    if (allowperf && this.DTStructure.IID != Guid.Empty.ToString())
                    {
                        logIID = Guid.NewGuid().ToString();
                        prObject = new PerformanceRecorder(this.DTStructure.DataTableName);
                        ThreadPool.QueueUserWorkItem(objState =>
                        {
                            this.WritePerformanceLog(logIID);
                        }, null);
                    }
                    #endregion
                    // Timeout retries and auto-disable apply only when the license allows it and
                    // this is not a preview. Previews call LoadDataTable once.
                    if (FICLicense.AutoDisableDataTable && !preview)
                    {
                        tb = DoLoadDataTable(forceRefresh, preview, 0, FICParams.AutoDisableDataTableRetryTimes);
                    }
                    else
                    {
                        tb = this.LoadDataTable(forceRefresh, preview);
                    }
                    // Data and Error are filled before State becomes Loaded, because waiters poll
                    // State and then read Error and Data straight away.
                    item.Data = tb;
                    item.Error = null;
                    item.State = DPWattingPoolState.Loaded;
                    DataTableProviderWaittingPool.Remove(cachekey);
                }
                catch (Exception ex)
                {
                    // On failure, waiters see Loaded with Error set and rethrow the same
                    // exception. The item is released and removed from the pool before the error
                    // is logged. The bare throw keeps the original stack trace.
                    item.State = DPWattingPoolState.Loaded;
                    item.Error = ex;
                    item.Decref();
                    DataTableProviderWaittingPool.Remove(cachekey, true);
                    #region Performance Logs
                    if (allowperf)
                    {
                        if (!string.IsNullOrEmpty(logIID))
                        {
                            ThreadPool.QueueUserWorkItem(objState =>
                            {
                                this.UpdatePerformanceLog(logIID, 0.00, 0, 0, ex.Message);
                            }, null);
                        }
                    }
                    #endregion
                    WriteLog("Error", this.GetType().FullName + ".ForceLoadDataAndSetToCache(string cachekey)", ex);
                    throw;
                }
                long t2 = DateTime.Now.Ticks;
                sp = TimeSpan.FromTicks(t2 - t1);
                // The result is cached in the background only when it is under the limit, caching
                // is enabled and the table does not use local cache. With a limit of 1000,
                // MaxRecordsToLoad is 1001, so 1000 rows are cached and 1001 rows are not.
                // RefreshTimeSpan is converted to an int and used as the cache lifetime.
                if ((tb.Rows.Count < this.MaxRecordsToLoad) && FICParams.CacheResult && !this.DTStructure.UseLocalCache)
                {
                    ThreadPool.QueueUserWorkItem(objState =>
                    {
                        FICHostEnvironment.SetCacheDataTable(cachekey, tb, Convert.ToInt32(this.DTStructure.RefreshTimeSpan), false, DateTime.Now);
                    }, null);
                }
                if (allowperf)
                {
                    if (!string.IsNullOrEmpty(logIID))
                    {
                        ThreadPool.QueueUserWorkItem(objState =>
                        {
                            this.UpdatePerformanceLog(logIID, sp.TotalSeconds, tb.Rows.Count, tb.Columns.Count, "");
                        }, null);
                    }
                }
                DataTableResult result = new DataTableResult();
                // Stamping SourceRefreshTime into ExtendedProperties lets later cache hits and
                // waiting callers read the same refresh time from the table.
                if (!this.SourceRefreshTime.Equals(DateTime.MinValue))
                {
                    tb.ExtendedProperties["RefreshTime"] = this.SourceRefreshTime;
                }
                result.Data = tb;
                result.IsFromCache = false;
                // GetRefreshTime returns that stamp marked as UTC, or the current local time when
                // there is no stamp.
                result.RefreshTime = GetRefreshTime(tb);
                return result;
            }
            else if (flag == DPWaittingPoolBehavor.Waitting)
            {
                // Waiters poll every 50 ms until the loading caller moves the item out of Loading.
                // This loop has no timeout of its own.
                while (item.State == DPWattingPoolState.Loading)
                {
                    System.Threading.Thread.Sleep(50);
                }
            }
            // The loading caller's exception object is rethrown to every waiter.
            if (item.Error != null)
            {
                throw item.Error;
            }
            else
            {
                DataTableResult result = new DataTableResult();
                result.Data = item.Data;
                result.IsFromCache = false;
                // The stored time keeps its ticks and only has its Kind relabelled as Utc, with no
                // conversion. Without a stamp, the item's FinishTime is used.
                if (item.Data.ExtendedProperties.ContainsKey("RefreshTime"))
                {
                    result.RefreshTime = Convert.ToDateTime(item.Data.ExtendedProperties["RefreshTime"]);
                    result.RefreshTime = new DateTime(result.RefreshTime.Ticks, DateTimeKind.Utc);
                }
                else
                {
                    result.RefreshTime = item.FinishTime;
                }
                // Each waiter releases its hold on the shared pool item once it has copied the
                // data reference.
                item.Decref();
                return result;
            }
        }
        /// <summary>
        /// 性能日志记录
        /// </summary>
        /// <param name="iid"></param>
        private void WritePerformanceLog(string iid)
        {
            #region  不要创建Database，导致DataProvider循环创建
            // Inserts the opening performance row: the chart filter SQL, the table filter SQL, the
            // "Memory" or "Database" filter mode, and a script made of the table SQL, each
            // parameter value and the combined filter. Any exception is swallowed, so a logging
            // failure never affects the load.
            try
            {
                string sqlChart = this.GetFilterConditionSQLString(FilterConditionType.Chart);
                string sqlOthers = this.GetFilterConditionSQLString(FilterConditionType.Datatable);
                string unmode = FICParams.FilterDatatableInMemory ? "Memory" : "Database";
                // The recorder is only used for tables with a real IID, the same condition under
                // which ForceLoadDataAndSetToCache creates it.
                if (this.DTStructure.IID != Guid.Empty.ToString())
                {
                    prObject.RecordPerformanceLog("End " + this.DTStructure.DataTableName);
                    prObject.GetPerformanceLog();
                }
                StringBuilder builder = new StringBuilder();
                builder.AppendLine(this.DTStructure.DataTableSQL);
                builder.AppendLine(" @Params@ ");
                foreach (FParameter p in this.Parameters)
                {
                    builder.AppendLine(p.Value.ToString() + " ");
                }
                builder.AppendLine(" @Filter@ ");
                builder.AppendLine(GetFilterConditionSQLString(FilterConditionType.Both));
                FICDbAccess.ExecSQL(PERFLOG_SQL, iid, this.DTStructure.IID.ToString(), this.DTStructure.DataTableName, sqlChart, sqlOthers, builder.ToString(), unmode);
            }
            catch
            {
            }
            #endregion
        }

        /// <summary>
        /// On success, the log content is the recorder's log for tables with a real IID, and
        /// otherwise null. On failure it is the error message. The row is then updated and old rows
        /// are purged, and any exception is swallowed.
        /// </summary>
        private void UpdatePerformanceLog(string iid, double times, int rows, int cols, string errorMessage)
        {
            try
            {
                string logcontent = null;
                if (string.IsNullOrEmpty(errorMessage))
                {
                    if (this.DTStructure.IID != Guid.Empty.ToString())
                    {
                        prObject.RecordPerformanceLog("End " + this.DTStructure.DataTableName);
                        logcontent = prObject.GetPerformanceLog();
                    }
                }
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    logcontent = errorMessage;
                }
                FICDbAccess.ExecSQL(PERFLOG_UPDATESQL, iid, rows, cols, times, this.MaxRecordsToLoad, logcontent);
                FICDbAccess.ExecSQL(PERFLOG_SQL_DEL);
            }
            catch { }
        }
        /// <summary>
        /// 得到更新时间
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        private DateTime GetRefreshTime(DataTable table)
        {
            // A stored "RefreshTime" keeps its ticks and is marked as UTC. If it is missing or
            // cannot be converted, the current local time is returned.
            try
            {
                if (table.ExtendedProperties.ContainsKey("RefreshTime"))
                {
                    DateTime result = Convert.ToDateTime(table.ExtendedProperties["RefreshTime"]);
                    result = new DateTime(result.Ticks, DateTimeKind.Utc);
                    return result;
                }
            }
            catch { }
            return DateTime.Now;
        }
        /// <summary>
        /// 从Cache或者数据库获取数据
        /// </summary>
        /// <param name="forceRefresh">是否强制刷新数据</param>
        /// <param name="maxRecords">最大记录行数</param>
        /// <returns></returns>
        public DataTableResult LoadData(bool forceRefresh, int maxRecords, bool preview = false)
        {
            // Steps in order: reject an inactive table, return the empty schema table when a
            // filter denies all access (no key, no load, no ErrorCode), set the limit, build the
            // key, then choose forced load, local cache, cache hit or load on cache miss.
            DataTableResult dtresult;
            try
            {
                if (!this.DTStructure.IsActive)
                {
                    throw FIError.Exception(1694655026, "The data table has been disabled. Please contact your administrator.");
                }
                if (this.DatatableFilter.CannotAccessAnything || (this.ChartFilter != null && this.ChartFilter.CannotAccessAnything))
                {
                    dtresult = new DataTableResult();
                    dtresult.Data = GetNullDataTable();
                    return dtresult;
                }
                // Examples: maxRecords 0 with a configured maximum of 200000 gives 200001. A
                // configured maximum of 0 or below falls back to 5000000 and gives 5000001.
                // maxRecords 500 within the range gives 501. The extra row lets one additional row
                // show that the limit was exceeded.
                if (maxRecords <= 0 || maxRecords > FICParams.MAX_RECORDS_DT_ALLOWED)
                {
                    this.MaxRecordsToLoad = FICParams.MAX_RECORDS_DT_ALLOWED;
                    if (this.MaxRecordsToLoad <= 0)
                    {
                        this.MaxRecordsToLoad = FDataTableProvider.DFT_MAX_RECORDS_DTALLOWED;
                    }
                }
                else
                {
                    this.MaxRecordsToLoad = maxRecords;
                }
                this.MaxRecordsToLoad += 1;
                #region 封装性能监控
                long begin_ticks;
                // The key is built from the caller's maxRecords, not from the adjusted limit.
                string cachekey = GetCacheKey(maxRecords);
                #endregion
                begin_ticks = DateTime.Now.Ticks;
                // forceRefresh, or CacheMode "NONE" in any letter case, skips the cache lookup.
                // ForceLoadDataAndSetToCache may still write the result to the cache afterwards.
                if (forceRefresh || (string.Compare(FICParams.CacheMode, "NONE", true) == 0))
                {
                    dtresult = ForceLoadDataAndSetToCache(cachekey, forceRefresh, preview);
                    // An over-limit result keeps its columns but loses its rows and gets ErrorCode
                    // 1694662688. The pool entry for the key is also removed.
                    if (dtresult != null && dtresult.Data != null && dtresult.Data.Rows.Count >= this.MaxRecordsToLoad)
                    {
                        dtresult.ErrorCode = 1694662688;
                        dtresult.Data.Rows.Clear();
                        DataTableProviderWaittingPool.Remove(cachekey);
                    }
                }
                else
                {
                    DateTime t0 = DateTime.Now;
                    // Local-cache tables always go through the pool with forceRefresh false, and
                    // their IID-only key makes concurrent requests for the same table share one
                    // load.
                    if (this.DTStructure.UseLocalCache)
                    {
                        dtresult = ForceLoadDataAndSetToCache(cachekey, false, preview);
                        //外加图表数据大于DataTable的行数限制做限制
                        if (dtresult.Data.Rows.Count >= this.MaxRecordsToLoad)
                        {
                            dtresult.ErrorCode = 1694662688;
                            dtresult.Data.Rows.Clear();
                            DataTableProviderWaittingPool.Remove(cachekey);
                        }
                    }
                    else
                    {
                        // t0 starts as the current time and is passed by reference. Its value
                        // afterwards is the fallback refresh time when the cached table has no
                        // stamp.
                        DataTable result = FICHostEnvironment.GetCacheDataTable(cachekey, true, ref t0);
                        if (result != null)
                        {
                            dtresult = new DataTableResult();
                            dtresult.IsFromCache = true;
                            if (result.ExtendedProperties.ContainsKey("RefreshTime"))
                            {
                                dtresult.RefreshTime = Convert.ToDateTime(result.ExtendedProperties["RefreshTime"]);
                                dtresult.RefreshTime = new DateTime(dtresult.RefreshTime.Ticks, DateTimeKind.Utc);
                            }
                            else if (FICUtility.IsExtendDataTableExceptExcel(this.DTStructure.DTTypeIID) || FICUtility.ContainExtendDT(this.DTStructure))
                            {
                                // For extended tables (other than Excel), or tables that contain
                                // one, the last refresh time comes from FRPTService. It is stored
                                // in UTC on the cached table, so later hits take the first branch.
                                t0 = FRPTService.GetLastRefreshDataDatetime();
                                result.ExtendedProperties.Add("RefreshTime", t0.ToUniversalTime());
                                dtresult.RefreshTime = t0.ToUniversalTime();
                            }
                            else
                            {
                                dtresult.RefreshTime = t0;
                            }
                            dtresult.Data = result;
                            // A cache hit over the limit is cleared the same way, but there is no
                            // pool entry to remove.
                            if (dtresult.Data.Rows.Count >= this.MaxRecordsToLoad)
                            {
                                dtresult.ErrorCode = 1694662688;
                                dtresult.Data.Rows.Clear();
                            }
                        }
                        else
                        {
                            dtresult = ForceLoadDataAndSetToCache(cachekey, forceRefresh, preview);
                            //此处附加条件为 : 数据库表本身的行数大于框架配置项中允许取得的最大行数；
                            if (dtresult.Data.Rows.Count >= this.MaxRecordsToLoad)
                            {
                                dtresult.ErrorCode = 1694662688;
                                dtresult.Data.Rows.Clear();
                                DataTableProviderWaittingPool.Remove(cachekey);
                            }
                        }
                    }
                }
                if (dtresult != null)
                {
                    // TimeSpent covers the whole call, including time spent waiting on another
                    // caller's load.
                    dtresult.TimeSpent = TimeSpan.FromTicks((DateTime.Now.Ticks - begin_ticks));
                }
            }
            catch (Exception e)
            {
                //Log message
                WriteLog("Error", this.GetType().FullName + ".LoadData(bool forceRefresh, int maxRecords)", e);
                // Every failure is logged with this method as the source and then rethrown
                // unchanged.
                throw;
            }

            return dtresult;
        }
        /// <summary>
        /// 检查是否符合Filter
        /// </summary>
        /// <param name="rd"></param>
        /// <returns></returns>
        protected virtual bool IsValid(System.Data.Common.DbDataReader rd)
        {
            // The reader must pass DatatableFilter first, and ChartFilter is checked only if it
            // does.
            if (DataCompareHelper.IsValid(rd, this.DatatableFilter))
            {
                return DataCompareHelper.IsValid(rd, this.ChartFilter);
            }
            return false;
        }
        /// <summary>
        /// 检查是否符合Filter
        /// </summary>
        /// <param name="rd"></param>
        /// <returns></returns>
        protected virtual bool IsValid(System.Data.DataRow dr)
        {
            // Same rule for a row: it must pass both the table filter and the chart filter.
            if (DataCompareHelper.IsValid(dr, this.DatatableFilter) && DataCompareHelper.IsValid(dr, this.ChartFilter))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 是否有COMMAND方式获取读数据
        /// </summary>
        /// <returns></returns>
        public virtual bool CanGetDataFromDataReader()
        {
            // The base provider reports no reader support, and its LoadDataFromDataReader returns
            // null.
            return false;
        }
        /// <summary>
        /// 从数据库获取一个DataReader读取数据到datatable
        /// </summary>
        /// <returns></returns>
        public virtual DbDataReader LoadDataFromDataReader()
        {
            return null;
        }

        /// <summary>
        /// Hook for subclasses to release their resources. The base version does nothing.
        /// </summary>
        protected virtual void Dispose(bool dispos)
        {
        }

        #region IDisposable Members
        /// <summary>
        /// The flag makes Dispose(true) run at most once. An exception it throws is swallowed and
        /// the instance is still marked disposed. There is no finalizer, so Dispose(false) is never
        /// called from this class.
        /// </summary>
        bool Disposed = false;
        public void Dispose()
        {
            if (!this.Disposed)
            {
                try { this.Dispose(true); }
                catch { }
                this.Disposed = true;
            }
        }
        #endregion
    }
}
