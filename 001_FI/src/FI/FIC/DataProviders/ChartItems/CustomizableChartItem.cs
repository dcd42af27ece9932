/*
 * Base class for chart items that read rows through a data-table provider. It turns pivot
 * selections, filters and parameters into load conditions and passes the loaded table to a
 * subclass's DoCalculate. DoPrepareForLoadData builds the filter helper (one per data table for
 * free charts), fills _Pivots and _pivotValues, and loads the pivots that come from a data source.
 * ResolveLoadDataConditions then rewrites those pivot values in place into filters and parameters.
 * DoLoadData loads the data, resolves @first/@last pivots, calculates and caches, while a static
 * token list keeps two concurrent loads from computing one result. The nested TargetDataComputer
 * sums target rows that match a chart row's X and pivot values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders.DataTableProvider;
using FI.FIC.DataProviders.HelpClass;
using FI.FIC.DataProviders.ResolveConditionHelper;
using FI.FIC.Models;

namespace FI.FIC.DataProviders.ChartItems
{
    /// <summary>
    /// Per-load state lives in instance fields that later steps read: the structures from the
    /// constructor, the pivot lists and helpers from DoPrepareForLoadData, the filters from
    /// ResolveLoadDataConditions and the loaded table from LoadDataFromDataSource. Each method
    /// reads what an earlier one filled, so the order of these calls matters.
    /// </summary>
    internal abstract class CustomizableChartItem : ChartItemBase
    {
        #region Constructors
        /// <summary>
        /// Loads the main structure unless DataTableIID holds the empty-GUID text. Free charts that
        /// have cells also get one structure for each distinct data table their cells reference.
        /// Each such table also gets an empty DataTable in DTFieldNameData under the same GUID key.
        /// </summary>
        protected CustomizableChartItem(BaseChartStructure ItemData)
            : base(ItemData)
        {
            if (!ItemData.DataTableIID.Equals(Guid.Empty.ToString()))
            {
                _DTStructure = GetDTStructure(ItemData.DataTableIID);
            }
            if (ChartClassDefines.IsFreeChart(ItemData.ChartClassIID) && ItemData.FCells != null)
            { 
                _DTStructures = new Dictionary<Guid, DataTableStructure>();
                DTFieldNameData = new Dictionary<Guid, DataTable>();
                foreach (FreeChartCell c in ItemData.FCells)
                {
                    Guid dtIID;
                    // Only DataTable cells whose value begins with a parsable GUID count. For
                    // "guid.Amount" the part before the first '.' is the key; a value without a
                    // dot is parsed whole.
                    if ( (c.CellType == FreeChartCellType.DataTable ) && Guid.TryParse(c.CellValue.Split('.')[0],out dtIID) )
                    {
                        // Several cells can name the same table, so this check keeps one structure
                        // and one DTFieldNameData entry per GUID. Dictionary.Add would throw on
                        // the second occurrence.
                        if (!_DTStructures.ContainsKey(dtIID))
                        {
                            DataTableStructure dts = this.GetDTStructure(dtIID.ToString());
                            _DTStructures.Add(dtIID, dts);
                            DTFieldNameData.Add(dtIID, new DataTable());
                        }
                    }
                }
            }
        }

        private DataTableStructure GetDTStructure(string dataTableIID)
        {
            DataTableManager magT = new DataTableManager();
            DataTableStructure dts = magT.GetDataTableStructure(dataTableIID);
            // Extended tables take their TableParams from the table selected in their
            // transformation. Parameter handling later in the load therefore sees that table's
            // parameters rather than the extended table's own.
            if (dts.Type == EMDataTableType.Extended)
            {
                DataTableStructure transdts = magT.GetDataTableStructure(dts.TransformationTable.SelectedDataTableIID);
                dts.TableParams = transdts.TableParams;
            }
            return dts;
        } 
        #endregion

        #region Data
        protected internal List<calcuY> YS = new List<calcuY>();
        /// <summary>
        /// 运算结果
        /// </summary>
        protected DataTable ResultData { get { return this._Data; } }
        /// <summary>
        /// 目标数据
        /// </summary>
        protected DataTable TargetData
        {
            get
            {
                // Preview always returns the target data passed in the arguments and never touches
                // _targetData. Otherwise the first read loads this chart's target data in the
                // default language, and later reads reuse it.
                if (Args.IsPreview) return Args.TargetYData;
                return this._targetData ?? (this._targetData = ChartManager.GetTargetData(Data.IID, FICUtility.DefaultLanguageCode));
            }
        }

        /// <summary>
        /// 数据集结构
        /// </summary>
        public DataTableStructure DTStructure { get { return this._DTStructure; } }

        /// <summary>
        /// 数据集结构字典集
        /// </summary>
        public Dictionary<Guid, DataTableStructure> DTStructures { get { return this._DTStructures; } }
        protected DateTime LastDataLoadTime
        {
            get { return this._lastDataLoadTime; }
            set { this._lastDataLoadTime = value; }
        }

        public FDataTableProviderFilter FCustomerFilter { get { return this._fcustomerFiler; } }

        #endregion

        #region Properties

        /// <summary>
        /// 枢纽数据
        /// </summary>
        protected List<CalculationPivotValue> PivotValues { get { return this._pivotValues; } }

        #endregion


        #region Fields

        /// <summary>
        /// Null when the constructor skipped an empty DataTableIID. In that case
        /// CachedResultExpired throws and GetConditionHashCode returns a random key.
        /// </summary>
        private DataTableStructure       _DTStructure;
        /// <summary>
        /// Set only for free charts that have cells. DoPrepareForLoadData, DoLoadData and
        /// ResolveLoadDataConditions switch to per-table work when it is non-null.
        /// </summary>
        private Dictionary<Guid, DataTableStructure> _DTStructures;
        /// <summary>
        /// Copy of the table last loaded by LoadDataFromDataSource, exposed as ResultData.
        /// DoLoadData's finally block drops it when it holds more than 1000 rows, so it cannot be
        /// relied on after DoLoadData returns.
        /// </summary>
        private DataTable                _Data;
        private List<CalculationPivotValue> _pivotValues = new List<CalculationPivotValue>();
        private DataTable                _targetData;
        private DateTime                 _lastDataLoadTime = DateTime.MinValue;
        /// <summary>
        /// Ends up holding the customer-filter tree built in ResolveLoadDataConditions, or null
        /// when there were no customer filters. The fixed-filter result assigned just before it is
        /// replaced.
        /// </summary>
        protected internal FDataTableProviderFilter _fcustomerFiler;
        /// <summary>
        /// The processed customer filters. GetOtherArgs reads their column names as used fields.
        /// </summary>
        protected internal List<ChartFilter> _customerFilter;
        /// <summary>
        /// PreparePivotLists splits _Pivots into these two lists. The first holds pivots whose
        /// options come from a plugin data source; the second holds non-field pivots that use no
        /// data source.
        /// </summary>
        protected internal List<PivotInfo> _pivotsFromDataSource = new List<PivotInfo>();
        protected internal List<PivotInfo> _pivotsFromDataTable = new List<PivotInfo>();
        /// <summary>
        /// Static and shared by every chart item: the tokens of results currently being computed.
        /// Every read and write goes through _lockObj. DoLoadData adds its token before loading and
        /// removes it in its finally block.
        /// </summary>
        public static readonly List<String> _CalculatingList = new List<string>();
        private static readonly object _lockObj = new object();
        /// <summary>
        /// One entry per chart pivot, in Data.Pivots order, filled by InitPivotInfo. Each PivotInfo
        /// shares its calculation value and PivotValueResult with the matching _pivotValues entry.
        /// </summary>
        protected internal List<PivotInfo> _Pivots = new List<PivotInfo>();
        protected internal PluginManager dataSource = new PluginManager();
        /// <summary>
        /// Set for ordinary charts and left null for free charts, which use _filterHelpers keyed by
        /// data-table GUID instead. Many methods test this field for null to choose between the
        /// two.
        /// </summary>
        protected internal FiltersHelper _filterHelper;
        protected internal Dictionary<Guid, FiltersHelper> _filterHelpers;
        public  Dictionary<Guid, DataTable> DTFieldNameData;
        /// <summary>
        /// Per-instance cache of plugin source tables, with one dictionary per DataSourceType
        /// value. The array has one slot for each of that enum's four members, and
        /// GetSourceDataTable creates each dictionary on first use.
        /// </summary>
        private readonly Dictionary<string, DataTable>[] _dataSources = new Dictionary<string, DataTable>[4];

        #endregion

        #region Virtual or Abstract Methods

        /// <summary>
        /// Subclasses fill resultData here. DoLoadData calls it once ResultData is loaded and
        /// ResolveSpecialPivots has fixed the pivot values, and before the pivot display defaults
        /// are resolved.
        /// </summary>
        protected abstract void DoCalculate(ChartResultData resultData);

        #endregion

        #region Protected Method

        /// <summary>
        /// Maps the stored column type to its CLR type. Any DBDataType value not listed returns
        /// null.
        /// </summary>
        private Type GetColumnDataType(DBDataType dtyp)
        {
            Type typ = null;
            switch (dtyp)
            {
                case DBDataType.Boolean:
                    typ = typeof(bool);
                    break;
                case DBDataType.DateTime:
                    typ = typeof(DateTime);
                    break;
                case DBDataType.Decimal:
                    typ = typeof(decimal);
                    break;
                case DBDataType.GUID:
                    typ = typeof(Guid);
                    break;
                case DBDataType.Integer:
                    typ = typeof(int);
                    break;
                case DBDataType.String:
                    typ = typeof(string);
                    break;
            }
            return typ;
        }

        /// <summary>
        /// Finds the field by case-insensitive name in DTStructure.Fields and returns its
        /// FieldDataType boxed. Returns null when no field matches; DTStructure must be set.
        /// </summary>
        protected object GetColumnDataType(string field)
        {
            object typ = null;
            foreach (TableField tf in DTStructure.Fields)
            {
                if (string.Equals(tf.FieldName, field, StringComparison.OrdinalIgnoreCase))
                {
                    typ = tf.FieldDataType;
                    break;
                }
            }
            return typ;
        }

        /// <summary>
        /// Both times are converted to UTC before subtracting. With a RefreshTimeSpan of 300, a
        /// result cached 299 seconds ago is still valid and one cached 300 seconds ago is expired.
        /// A span of zero or less expires every cached result.
        /// </summary>
        protected override bool CachedResultExpired(DateTime cacheTime)
        {
            if (DTStructure == null)
                throw FIError.Exception(1694662676);
            decimal refreshTimeSpan = DTStructure.RefreshTimeSpan;
            return (DateTime.Now.ToUniversalTime() - cacheTime.ToUniversalTime()).TotalSeconds >= (double)refreshTimeSpan;
        }

        /// <summary>
        /// Writes every input that changes the result into a text, mostly one item per line, and
        /// returns the hex of its SHA-256 over the UTF-8 bytes. Two loads share cached data only
        /// when all of this text matches. Without a structure a fresh GUID is returned, so no
        /// cached result is matched.
        /// </summary>
        protected override string GetConditionHashCode()
        {
            if (DTStructure == null)
                return Guid.NewGuid().ToString();

            string line;
            var sb = new StringBuilder();
            // Pivot selections come first. For a pivot Region with values East and West the line
            // is "Region=east,west,", followed by the multi-select flag, so the case of a value
            // does not split the cache.
            sb.AppendLine(Args.Item.IID.ToString());
            foreach (PivotInfo pi in _Pivots)
            {
                line = string.Format("{0}=", pi.PivotName);
                foreach (string v in pi.PivotValue.PValue)
                {
                    line += string.Format("{0},", v.ToLower());
                }
                sb.AppendLine(line);
                sb.AppendLine(pi.PivotValue.MutiSelect.ToString());
            }
            sb.AppendLine(Args.Item.ModifyTime.ToString("yyyy-MM-dd hh:mm:ss"));
            sb.AppendLine(Args.IsDrilldownChart || Args.IsDrilldownRefresh ? "yes" : "no");
            sb.AppendLine(Args.IsPreview ? "yes" : "no");
            sb.AppendLine(Args.LangaugeID);
            if (Args.SelectedX != null)
            {
                sb.AppendLine(Args.SelectedX.SelectedValue);
                sb.AppendLine(Args.SelectedX.ChildrenLeave.ToString());
            }
            if (Args.SelectedZ != null)
            {
                sb.AppendLine(Args.SelectedZ.SelectedValue);
                sb.AppendLine(Args.SelectedZ.ChildrenLeave.ToString());
            }
            sb.AppendLine(Args.YIID.ToString());
            if (Args.Filter != null)
            {
                foreach (ChartFilter f in Args.Filter)
                {
                    line = f.LeftChar + f.ColumnName + f.OperationString + f.FilterValue + f.RightChar + f.JoinChar;
                    sb.AppendLine(line);
                }
            }
            // A separate FiltersHelper is built here from the structure IID rather than reusing
            // _filterHelper. Its user-specific data-table and global filters are added, so users
            // with different row restrictions get different keys.
            var fh = new FiltersHelper(UserIID, new Guid(DTStructure.IID));
            fh.AnalyzeDTAndGlobalFilter();
            foreach (ChartFilter f in fh.UserDTAndGlobalFilter)
            {
                line = f.LeftChar + f.ColumnName + f.OperationString + f.FilterValue + f.RightChar + f.JoinChar;
                sb.AppendLine(line);
            }
            if (DTStructure != null && DTStructure.TableParams != null)
            {
                foreach (TableParams p in DTStructure.TableParams)
                {
                    // If any table parameter default mentions one of these user-dependent system
                    // parameters, the user IID is added once (the loop breaks), giving each user a
                    // separate cache entry for that table.
                    if (p.ParaDefValue.IndexOf(SysParam.CUserID.ToString(), StringComparison.OrdinalIgnoreCase) >= 0
                        || p.ParaDefValue.IndexOf(SysParam.CUserIID.ToString(), StringComparison.OrdinalIgnoreCase) >= 0
                        || p.ParaDefValue.IndexOf(SysParam.CUserName.ToString(), StringComparison.OrdinalIgnoreCase) >= 0
                        || p.ParaDefValue.IndexOf(SysParam.USERTODAY.ToString(), StringComparison.OrdinalIgnoreCase) >= 0
                        || p.ParaDefValue.IndexOf(SysParam.UserMonthStart.ToString(), StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        sb.AppendLine(UserIID.ToString());
                        break;
                    }
                }
            }
            // The remaining user-based parts are added only for a non-empty user IID. Special
            // global filter values are appended without line breaks.
            if (UserIID != Guid.Empty)
            {
                UserItem user = UserManager.GetUser(UserIID.ToString());
                List<ChartFilter> specialFilters = fh.GetAlertSpecialGlobalFilter(UserIID.ToString(), DTStructure.IID);
                if (specialFilters != null)
                {
                    foreach (ChartFilter f in specialFilters)
                    {
                        sb.Append(f.FilterValue);
                    }
                }
                // For users who are neither admin nor super admin, the global filter value of
                // every related data table is added, because those values change which rows the
                // user sees.
                if (!user.UserIsAdminOrSuperAdmin && fh.ListAllReationDataTableIID.Count > 0)
                {
                    foreach (Guid dtIID in fh.ListAllReationDataTableIID)
                    {
                        sb.Append(FiltersHelper.GetUserGlobalFilterValue(dtIID, UserIID));
                    }
                }
            }
            // && binds tighter than ||. The user IID is therefore added when an embedded table
            // exists and is an extended non-Excel table, or whenever ContainExtendDT is true,
            // whatever the embedded table is.
            if (DTStructure.EmbedDataTable != null && FICUtility.IsExtendDataTableExceptExcel(DTStructure.EmbedDataTable.IID) || FICUtility.ContainExtendDT(DTStructure))
            {
                sb.AppendLine(UserIID.ToString());
            }
            // Charts of the class tested by IsFifrsChart are also cached per user.
            if (ChartClassDefines.IsFifrsChart(Data.ChartClassIID))
            {
                sb.AppendLine(UserIID.ToString());
            }
            return Zenlanix.FIUtility.ToHex(Zenlanix.Security.SecurityHelper.ComputeSHA256(Encoding.UTF8.GetBytes(sb.ToString())));
        }

        /// <summary>
        /// An existing cached result is returned when no refresh is forced, this is not a preview,
        /// and either there are no parameters or the cache has not expired. With no parameters, an
        /// expired cache is still served. A new load then runs: load data, resolve special pivots,
        /// calculate, stamp the refresh time, resolve pivot defaults, cache.
        /// </summary>
        protected override ChartResultData DoLoadData()
        {
            if (CachedResult != null && (_Args.parameters == null || !CacheExpired)
                && !_Args.RefreshDataImmediate && !_Args.IsPreview)
            {
                return CachedResult;
            }

            // A second request for a token already in the static list gets an empty result with
            // SecondGetIdentitifer set to the token, instead of starting a parallel load. The
            // check and the add run under one lock, so two threads cannot both pass.
            lock (_lockObj)
            {
                if (_CalculatingList.Contains(Token))
                    return new ChartResultData() { SecondGetIdentitifer = Token };
                _CalculatingList.Add(Token);
            }

            try
            {
                var resultData = new ChartResultData();
                LoadDataFromDataSource(resultData);
                ResolveSpecialPivots();
                DoCalculate(resultData);
                // _lastDataLoadTime was set from the provider's refresh time by
                // LoadDataFromDataSource.
                resultData.DataTableLastRefreshDateTime = _lastDataLoadTime;
                ResolvePivotDefaultValues();
                string token = GetWaitToken();
                // Only results that are error-free and not previews are cached. A chart with both
                // a main structure and free-chart structures runs both blocks, and each passes the
                // same token variable through ChartCacheToken again. The free-chart entry is
                // stored with the empty-GUID text as its table IID.
                if (DTStructure != null && !_Args.IsPreview && resultData.ErrorCode == 0)
                {
                    ChartCacheToken(ref token);
                    ChartResultCacheManager.SetData(token, DTStructure.IID, Data.IID, resultData);
                }
                if (DTStructures != null && !_Args.IsPreview && resultData.ErrorCode == 0)
                {
                    ChartCacheToken(ref token);
                    ChartResultCacheManager.SetData(token, Guid.Empty.ToString(), Data.IID, resultData);
                }
                return resultData;
            }
            catch (Exception ex)
            {
                // On failure the pivot results still travel with the exception. Every pivot result
                // is marked AllData, qualifying tables are deduplicated and trimmed, and all
                // results are collected by PivotValue into
                // ex.Data["TmpPivotValuesFromDataSource"]. The exception is then rethrown by
                // throw;, which keeps its stack.
                WriteLog("Error", GetType().FullName + ".DoLoadData()", ex.Message, ex.ToString());
                var pivotResults = new Dictionary<PivotValue, PivotValueResult>();
                bool hasPivot = false;
                foreach (PivotInfo pi in _Pivots)
                {
                    CalculationPivotValue pval = pi.PivotValue;
                    PivotValueResult presult = pi.PivotResult;
                    presult.AllData = true;
                    // && binds tighter than ||. Data-source pivots that have a table, and every
                    // pivot when the chart class passes IsFifrsChart, get their table
                    // deduplicated; other pivots are recorded with a null result.
                    if (pi.Pivot.UseDataSource == 1 && presult.Table != null || ChartClassDefines.IsFifrsChart(Data.ChartClassIID))
                    {
                        // When the pivot table exceeds PivotValueMaxCount, a deduplicated but
                        // untrimmed copy is kept in AllValueTable. Table itself is then cut to the
                        // limit, keeping any rows whose value is selected.
                        if (presult.Table != null && presult.Table.Rows.Count > FICParams.PivotValueMaxCount)
                        {
                            presult.AllValueTable = presult.Table.Copy();
                            DistinctPivotDataTable(presult.AllValueTable, pi.Pivot, pval.PValue, false, false);
                        }
                        DistinctPivotDataTable(presult.Table, pi.Pivot, pval.PValue, true, false);
                        pivotResults.Add(pval.PivotValue, presult);
                    }
                    else
                    {
                        pivotResults.Add(pval.PivotValue, null);
                    }
                    hasPivot = true;
                }
                // The key is set only when at least one pivot existed.
                if (hasPivot)
                    ex.Data["TmpPivotValuesFromDataSource"] = pivotResults;
                throw;
            }
            finally
            {
                // Runs after success and after failure. Large loaded tables are released, and the
                // token is removed so later requests for the same result can load again.
                if (_Data != null && _Data.Rows.Count > 1000)
                    _Data = null;
                lock (_lockObj)
                {
                    _CalculatingList.Remove(Token);
                }
            }
        }

        /// <summary>
        /// Resets the per-load state to null or to new empty lists, so loops over the pivot lists
        /// stay valid afterwards. _filterHelpers, DTFieldNameData, the source-table cache and the
        /// static token list are left as they are.
        /// </summary>
        private void Clean()
        {
            _DTStructure = null;
            _DTStructures = null;
            _Data = null;
            _targetData = null;
            _pivotValues = new List<CalculationPivotValue>();
            _fcustomerFiler = null;
            _customerFilter = null;
            _pivotsFromDataSource = new List<PivotInfo>();
            _pivotsFromDataTable = new List<PivotInfo>();
            _Pivots = new List<PivotInfo>();
            _filterHelper = null;

        }

        /// <summary>
        /// Drops every row past PivotValueMaxCount, iterating from the end so each RemoveAt leaves
        /// the indexes still to visit unchanged. With 120 rows and a limit of 100, rows 119 down to
        /// 100 are removed. A null table is ignored.
        /// </summary>
        private void RemovePivotData(DataTable pivotTable, string format)
        {
            if (pivotTable == null)
                return;

            int max = FICParams.PivotValueMaxCount;


            if (string.IsNullOrEmpty(format) || string.IsNullOrEmpty(format.Trim()))
                format = "{0}";
            for (int i = pivotTable.Rows.Count - 1; i >= max; i--)
            {
                pivotTable.Rows.RemoveAt(i);
            }
        }

        /// <summary>
        /// Returns the provider's table for callers that want raw rows. The ChartResultData given
        /// to the loader is discarded, so an error code set on it is not reported here.
        /// </summary>
        protected override DataTable DoLoadDataTable()
        {
            var resultData = new ChartResultData();
            DataTableResult result = LoadDataFromDataSource(resultData);
            if (result != null)
                return result.Data;
            return null;
        }

        /// <summary>
        /// Free charts get one FiltersHelper per data table and keep _filterHelper null. Other
        /// charts get a single helper and fail early when the user has no access to the table or
        /// the table is inactive. Pivot setup follows in both cases, and only data-source pivots
        /// load their option lists here.
        /// </summary>
        protected override void DoPrepareForLoadData()
        {
            if (ChartClassDefines.IsFreeChart(Data.ChartClassIID))
            {
                if (DTStructures != null)
                {
                    _filterHelpers = new Dictionary<Guid, DataTableProvider.FiltersHelper>();
                    foreach(var pv in DTStructures) 
                    {
                        if (!_filterHelpers.ContainsKey(pv.Key))
                        {
                            FiltersHelper fh = new DataTableProvider.FiltersHelper(UserIID, pv.Value);
                            _filterHelpers.Add(pv.Key, fh);
                        }
                    }
                }
            }
            else
            {
                _filterHelper = new FiltersHelper(UserIID, DTStructure);
                // Access is checked before the active flag, so a user without rights gets the
                // access error even for a disabled table.
                if (!_filterHelper.CanAccessThisDT)
                    throw FIError.Exception(1694662678, "Please contact your administrator to request data table access rights for the chart.");
                if (!_DTStructure.IsActive) throw FIError.Exception(1694655025, "The data table for this Chart has been disabled. Please contact you administrator.");
            }
            // InitPivotInfo must run before PreparePivotLists, which splits the _Pivots list it
            // fills.
            InitPivotInfo();
            PreparePivotLists();
            if (_pivotsFromDataSource.Count > 0)
            {
                LoadPivotValuesFromDataSource();
            }
        }

        #region Compare Methods

        /// <summary>
        /// Orders pivot values by the case-insensitive text of their IID, the same comparison
        /// InitPivotInfo uses to pair them with chart pivots.
        /// </summary>
        protected internal static int SortPivot(PivotValue a, PivotValue b)
            => string.Compare(a.PivotIID.ToString(), b.PivotIID.ToString(), StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Ascending by OrderIndex; the sign of the difference gives the order.
        /// </summary>
        protected internal static int SortFilter(ChartFilter a, ChartFilter b)
        {
            return a.OrderIndex - b.OrderIndex;
        }

        /// <summary>
        /// Ascending by OrderIndex. SpecialPivot sorts its pivot's sort list with this, so the
        /// first sort is the primary key.
        /// </summary>
        protected internal static int ChartSortComparison(ChartSort x, ChartSort y)
        {
            return x.OrderIndex - y.OrderIndex;
        }

        #endregion

        #region Deal With Pivot Linkage
        /// <summary>
        /// The dictionary keys are lowercased IDs, so the lookup lowercases too and maps null to
        /// the empty string. A key that is not found yields null.
        /// </summary>
        private DataRow[] FindValue(String val, Dictionary<String, DataRow[]> dic) {
            val = val == null ? "" : val.ToLower();
            DataRow[] target = null;
            dic.TryGetValue(val, out target);
            return target;
         }

        /// <summary>
        /// Marks which pivot options have data when linkage is on. pivotsNeedToFill[i] is paired
        /// with pivotResults[i] by index, and the keys of each result dictionary are option IDs.
        /// The first row whose lowercased ID matches a key gets HasData = true. Tree pivots fed by
        /// a data source also mark the ancestors of every matched leaf.
        /// </summary>
        protected internal void ProcessPivotLinkage(List<PivotInfo> pivotsNeedToFill, Dictionary<string, object[]>[] pivotResults)
        {
            if (Data.PivotLinkage)
            {
                for (int i = 0; i < pivotsNeedToFill.Count; i++)
                {
                    var pvInfo = pivotsNeedToFill[i];
                    DataTable dataTable = pvInfo.PivotResult.Table;

                    // Groups rows by the lowercased text of their ID. A DBNull ID becomes the
                    // empty string, so all such rows share one group.
                    Dictionary<String, DataRow[]> rowCount4Pivot = dataTable.AsEnumerable().GroupBy(dr => dr["ID"] == null? "" : dr["ID"].ToString().ToLower(), dr=>dr)
                        .ToDictionary(g => g.Key, g=> g.ToArray());

                    List<string> keys = pivotResults[i].Keys.ToList<String>();

                    for (int j = 0, len = keys.Count; j < len; j++)
                    {
                        var row = FindValue(keys[j], rowCount4Pivot);
                        if (row != null && row.Length != 0)
                        {
                            var dr = row[0];
                            dr["HasData"] = true;
                            dr.AcceptChanges();
                        }
                    }
                    if (pvInfo.Pivot.UseDataSource == 1 && pvInfo.Pivot.OptionMode == EOptionMode.Tree)
                    {
                        List<DataRow>  _drs = new List<DataRow>();
                        // Distinct PID values. A row is a leaf when its own ID never appears among
                        // them: with rows A (empty PID) and B (PID A), A has a child and B is a
                        // leaf.
                        var pids = dataTable.DefaultView.ToTable(true, new string[] { "PID" });
                        foreach (DataRow dr in dataTable.Rows)
                        {
                            var id = dr["ID"] is DBNull ? "" : dr["ID"].ToString();
                            // The ID is passed through InvaildCharReplaceInSQL before it is placed
                            // inside the quotes of the Select expression.
                            dr["IsEnd"] = pids.Select(String.Format("PID='{0}'"
                                , DatabaseProcessor.InvaildCharReplaceInSQL(id))).Length == 0;
                            bool isEnd = false;
                            bool.TryParse(dr["IsEnd"].ToString(), out isEnd);

                            // Only leaves whose lowercased ID exactly equals a result key are
                            // marked. DelaWithParentRow then collects the leaf and all its
                            // ancestors in _drs.
                            if (isEnd && keys.Contains(id.ToLower()))
                            {
                                dr["HasData"] = true;
                                DelaWithParentRow(dr,true,_drs);

                            }
                        }
                        dataTable.AcceptChanges();
                        // Second pass over the inner rows. An inner node keeps HasData only when
                        // it lies on the ancestor chain of a matched leaf; every other inner node
                        // is set to false, overriding what the first loop set.
                        foreach (DataRow dr in dataTable.Rows)
                        {
                            if (!((bool)dr["IsEnd"]))
                            {
                                if (_drs.Contains(dr))
                                {
                                    dr["HasData"] = true;

                                }
                                else {
                                    dr["HasData"] = false;
                                  
                                }
                               
                            }
                        }
                        dataTable.AcceptChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Walks from a row up its PID chain. For each row it ORs hasData into HasData (DBNull
        /// counts as false), accepts the change and adds the row to drs. It stops at a row whose
        /// PID is DBNull or blank, or whose parent ID is not found in the table.
        /// </summary>
        protected internal void DelaWithParentRow(DataRow dr, bool hasData, List<DataRow> drs)
        {
            bool isNull=false;
            dr["HasData"] = dr["HasData"] == DBNull.Value ? false : dr["HasData"];
            dr["HasData"] = hasData || (bool)dr["HasData"];
            dr.AcceptChanges();
            drs.Add(dr);
            var pid = dr["PID"];
            if (pid == DBNull.Value)
            {
                isNull = true;
            }
            if (pid.ToString().Trim() == ""){
                isNull = true;
            }
            if (isNull) {
                return;
            }

            // Only the first row carrying the parent ID is followed.
            DataRow[] pidrows = dr.Table.Select(String.Format("ID='{0}'"
                , DatabaseProcessor.InvaildCharReplaceInSQL(pid.ToString())));
            if (pidrows.Length != 0)
            {
                DelaWithParentRow(pidrows[0],hasData,drs);
            }
        }

        #region Load From DataSource
        /// <summary>
        /// Creates a provider for the main structure and user, then applies the formatted
        /// parameters, the chart's fixed and special global filters and the extra arguments. It
        /// then loads and keeps a copy of the rows in _Data. It reads _filterHelper directly, so it
        /// relies on the single-helper setup that DoPrepareForLoadData makes for non-free charts.
        /// </summary>
        protected virtual DataTableResult LoadDataFromDataSource(ChartResultData resultData)
        {
            DataTableResult rsdtResult = null;
            using (var dp = FDataTableProvider.Create(DTStructure, UserIID))
            {

                dp.ChartIID = new Guid(Data.IID);

                if (FormatedParameter != null)
                {
                    foreach (var fp in FormatedParameter.Parameters)
                    {
                        // A parameter whose DataValidate flag is false is sent with its default
                        // value instead of its value.
                        dp[fp.ID].Value = fp.DataValidate ? fp.Value : fp.DefaultValue;
                    }
                    if (FormatedParameter.Filter != null)
                        dp.DatatableFilter.Items.Add(FormatedParameter.Filter);
                }
                dp.ChartFilter = _filterHelper.FChartFixedFilter;
                //在算法中引用的全局筛选条件 
                dp.SpecialGlobalFilter = _filterHelper.SpecialGlobalFilter;
                initExtendDataTableProviderOtherArgs(dp, DTStructure);
                // A reload is requested for tables flagged IsFifrsDT or when the caller asked for
                // an immediate refresh.
                rsdtResult = dp.LoadData(DTStructure.IsFifrsDT || Args.RefreshDataImmediate, -1, false);
                // Of the provider's error codes, only this one is copied onto the chart result.
                // Because ErrorCode is then non-zero, DoLoadData does not cache that result.
                if (rsdtResult.ErrorCode == 1694662688)
                {
                    resultData.ErrorCode = rsdtResult.ErrorCode;
                }
                _Data = rsdtResult.Data;
                // DataTable.Copy means the second-precision rewrite below changes this instance's
                // rows, not the table object the provider returned.
                _Data = _Data == null ? null : _Data.Copy();
                ProcessDataTableDateTime(_Data);
                _lastDataLoadTime = rsdtResult.RefreshTime;
            }
            return rsdtResult;
        }

        //初始化扩展数据集的参数
        protected void initExtendDataTableProviderOtherArgs(FDataTableProvider dp, DataTableStructure DTStructure)
        {
            // Only these four provider kinds take OtherArgs. Each gets its own LoadDataOtherArgs
            // built by GetOtherArgs, and any other provider is left unchanged.
            if (dp is ExtendedDataTableProvider)
                (dp as ExtendedDataTableProvider).OtherArgs = GetOtherArgs(DTStructure);
            if (dp is FIFRSDataTableProvider)
                (dp as FIFRSDataTableProvider).OtherArgs = GetOtherArgs(DTStructure);
            if (dp is FRPTDataTableProvider)
                (dp as FRPTDataTableProvider).OtherArgs = GetOtherArgs(DTStructure);
            if (dp is DataTableProvider.DailySales.DailySalesDataTableProvider)
                (dp as DataTableProvider.DailySales.DailySalesDataTableProvider).OtherArgs = GetOtherArgs(DTStructure);
        }

        /// <summary>
        /// Collects user, filter, field, pivot and X information for providers that accept it. The
        /// lists start empty and are filled only for structures with IsFifrsDT. Other structures
        /// receive just the login user ID and the fixed filter, which is empty when there is no
        /// helper.
        /// </summary>
        protected LoadDataOtherArgs GetOtherArgs(DataTableStructure dts)
        {
            var otherArgs = new LoadDataOtherArgs();
            UserItem user = UserManager.GetUser(UserIID.ToString());
            if (user != null)
                otherArgs.LoginUserID = user.UserID;
            otherArgs.FixedFilter = _filterHelper != null ? _filterHelper.ChartFixedFilter : new List<ChartFilter>();
            otherArgs.UsedFields = new List<string>();
            otherArgs.Pivots = new List<ChartPivotStructure>();
            otherArgs.DTFilter = new List<ChartFilter>();
            // ChartXs is bound to this first empty list. Reassigning xs to a clone below does not
            // change otherArgs.ChartXs until the assignment inside the IsFifrsDT block, so other
            // tables keep an empty X list.
            var xs = new List<ChartX>();
            otherArgs.ChartXs = xs;
            if (Data.XS != null && _filterHelper != null)
                xs = _filterHelper.Clone<List<ChartX>>(Data.XS);
            if (dts.IsFifrsDT)
            {
                // The used fields are the Y and SX field names, the names inside [..] of any Y or
                // SX expression that has no field name, and every fixed and customer filter
                // column. Duplicates are kept.
                otherArgs.UsedFields = GetUsedChartYField(Data.YS, otherArgs.FixedFilter, _customerFilter, Data.SXS);
                foreach (PivotInfo pi in _Pivots)
                {
                    var pivot = new ChartPivotStructure
                    {
                        FieldName = pi.PivotName,
                        OptionMode = pi.Pivot.OptionMode,
                        PivotCustomDatas = new List<string>()
                    };
                    otherArgs.Pivots.Add(pivot);
                    // Values is used when non-null, otherwise PValue. A pivot with "@all" among
                    // its values is removed from the list, since all values means no restriction;
                    // any values added before "@all" was reached go with it.
                    foreach (string val in pi.PivotValue.Values ?? pi.PivotValue.PValue)
                    {
                        if (string.Equals(val, "@all", StringComparison.OrdinalIgnoreCase))
                        {
                            otherArgs.Pivots.Remove(pivot);
                            break;
                        }
                        pivot.PivotCustomDatas.Add(val);
                    }
                }
                // The Z field is added to the cloned list xs, which then becomes
                // otherArgs.ChartXs.
                if (Data.Z != null)
                {
                    var z = new ChartX { FieldName = Data.Z.FieldName };
                    if (xs != null)
                        xs.Add(z);
                }
                if (xs != null)
                    otherArgs.ChartXs = xs;
            }
            return otherArgs;
        }

        /// <summary>
        /// Concatenates field names in the order Ys, SXs, fixed filters, customer filters. Any of
        /// the lists may be null and is then skipped.
        /// </summary>
        private List<string> GetUsedChartYField(List<ChartY> Ys, List<ChartFilter> Filters, List<ChartFilter> SelfFilters, List<ChartY> sxs)
        {
            var fields = new List<string>();
            if (Ys != null)
            {
                foreach (ChartY y in Ys)
                {
                    if (string.IsNullOrEmpty(y.FieldName))
                        fields.AddRange(GetExpressionFields(y.CellExpression));
                    else
                        fields.Add(y.FieldName);
                }
            }
            if (sxs != null)
            {
                foreach (ChartY sx in sxs)
                {
                    if (string.IsNullOrEmpty(sx.FieldName))
                        fields.AddRange(GetExpressionFields(sx.CellExpression));
                    else
                        fields.Add(sx.FieldName);
                }
            }
            if (Filters != null)
                fields.AddRange(Filters.Select(cf => cf.ColumnName));
            if (SelfFilters != null)
                fields.AddRange(SelfFilters.Select(cf => cf.ColumnName));
            return fields;
        }

        /// <summary>
        /// Extracts the names written in square brackets. For "[Sales]/[Qty]*100", splitting on '['
        /// gives "", "Sales]/" and "Qty]*100", which yield Sales and Qty. A segment that starts
        /// with ']' or has no ']' yields nothing. The sequence is lazy and is evaluated when
        /// AddRange reads it.
        /// </summary>
        private static IEnumerable<string> GetExpressionFields(string expression)
        {
            return expression.Split('[')
                .Select(s =>
                {
                    if (s.IndexOf(']') > 0)
                    {
                        string name = s.Substring(0, s.IndexOf(']'));
                        if (!string.IsNullOrEmpty(name))
                            return name;
                    }
                    return null;
                })
                .Where(s => !string.IsNullOrEmpty(s));
        }

        /// <summary>
        /// Rewrites every non-null DateTime cell to whole seconds, dropping fractions, so
        /// 10:15:30.750 becomes 10:15:30. The new value is built from its parts, so its
        /// DateTimeKind is Unspecified.
        /// </summary>
        private void ProcessDataTableDateTime(DataTable table)
        {
            if (table != null)
            {
                foreach (DataColumn col in table.Columns)
                {
                    if (col.DataType != typeof(DateTime)) continue;
                    foreach (DataRow dr in table.Rows)
                    {
                        if (dr[col] == null || dr[col] == DBNull.Value) continue;
                        DateTime dt = Convert.ToDateTime(dr[col]);
                        dr[col] = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
                    }
                }
            }
        }

        private void ResolvePivotDefaultValues()
        {
            foreach (PivotInfo pi in _Pivots)
            {
                string defval = pi.Pivot.DefaultValue;
                if (!defval.Contains("@") || defval.Equals("@all", StringComparison.OrdinalIgnoreCase))
                {
                    pi.PivotValue.PivotValue.DefaultValue = defval;
                }
                else
                {
                    SysParam param = SysParam.CY;
                    if (SystemParamDateProcess.IsSysparamFormula(defval, ref param))
                    {
                        //用户毫秒单位时区
                        if (param == SysParam.USERTODAY || param == SysParam.UserMonthStart)
                        {
                            // USERTODAY and UserMonthStart are evaluated in the user's time zone;
                            // other formulas use the default processing.
                            String UserTimeZone = FICUtility.GetUserTimeZone(User.UserTimeZone);
                            pi.PivotValue.PivotValue.DefaultValue = SystemParamDateProcess.ProcessSysparamFormula(defval, UserTimeZone);
                        }
                        else
                            pi.PivotValue.PivotValue.DefaultValue = SystemParamDateProcess.ProcessSysparamFormula(defval);
                    }
                    else if (defval.IndexOf("@first", StringComparison.OrdinalIgnoreCase) >= 0 ||
                             defval.IndexOf("@last", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        DataTable dt = pi.PivotResult.Table;
                        int index;
                        // Data-source pivots must have options; an empty option table throws
                        // rather than leaving the default unresolved.
                        if (pi.Pivot.UseDataSource == 1)
                        {
                            if (dt.Rows.Count <= 0)
                                throw FIError.Exception(1694961672, "VALRITRA_Exception_E0X65071008");//the pivot should have at least one element;

                            //取下拉树第一个叶子节点值
                            if (pi.Pivot.OptionMode == EOptionMode.Tree && pi.Pivot.IsTree)
                            {
                                if (dt.Columns.Contains("PID"))
                                {
                                    // Tree pivots choose among the root rows, those whose trimmed
                                    // PID is empty. The root count minus one (0 when there are no
                                    // roots) is passed to GetFirstOrLastExpressResult as the last
                                    // index. An index inside the roots selects that root's ID;
                                    // otherwise the index is applied to the whole table.
                                    var lookups = dt.AsEnumerable().ToLookup(dr => dr["PID"] == null ? "" : dr["PID"].ToString().Trim());
                                    int _index = (lookups[""].Count()) - 1;
                                    index = FiltersHelper.GetFirstOrLastExpressResult(defval, _index < 0 ? 0 : _index);
                                    if (lookups[""].Count() > index)
                                    {
                                        var id = lookups[""].ElementAt(index)["ID"];
                                        pi.PivotValue.PivotValue.DefaultValue = id == null ? "" : id.ToString().TrimEnd();
                                    }
                                    else {
                                        pi.PivotValue.PivotValue.DefaultValue
                                            = dt.Rows[index]["ID"] == null ? "" : dt.Rows[index]["ID"].ToString().TrimEnd();
                                    }
                                }
                                else {
                                    index = FiltersHelper.GetFirstOrLastExpressResult(defval, dt.Rows.Count - 1);
                                    pi.PivotValue.PivotValue.DefaultValue = dt.Rows[index]["ID"] == null ? "" : dt.Rows[index]["ID"].ToString().TrimEnd();
                                }
                              
                            }
                            else {

                                index = FiltersHelper.GetFirstOrLastExpressResult(defval, dt.Rows.Count - 1);
                                pi.PivotValue.PivotValue.DefaultValue = dt.Rows[index]["ID"] == null ? "" : dt.Rows[index]["ID"].ToString().TrimEnd();
                            }
                        }
                        else if (dt.Rows.Count > 0)
                        {
                            // Pivots not fed by a data source resolve @first/@last only when their
                            // table has rows; otherwise the display default stays as it was.
                            index = FiltersHelper.GetFirstOrLastExpressResult(defval, dt.Rows.Count - 1);
                            pi.PivotValue.PivotValue.DefaultValue = dt.Rows[index]["ID"] == null ? "" : dt.Rows[index]["ID"].ToString().TrimEnd();
                        }
                    }
                    else
                    {
                        // Other '@' values are validated with the parameter's type for field
                        // pivots and with the column's type otherwise. The String initialiser is
                        // always overwritten.
                        DBDataType typ = DBDataType.String;
                        typ = pi.Pivot.IsFieldPivot == 1 ? _filterHelper.GetTableParamsForChart(pi.Pivot.FieldName).DataType : _filterHelper.GetColumnDataType(pi.Pivot.FieldName);
                        pi.PivotValue.PivotValue.DefaultValue = Convert.ToString(_filterHelper.ValidateValue(typ, defval, pi.PivotValue.PivotValue.Operator, pi.Pivot.IsFieldPivot == 1));
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Pairs each chart pivot with the value passed in the arguments, matched by
        /// case-insensitive IID text. When none is passed, it builds a single-select value from the
        /// pivot's default. Each pair is recorded in both _Pivots and _pivotValues. Every call
        /// appends, so the lists must start empty, as the field initialisers or Clean leave them.
        /// </summary>
        protected void InitPivotInfo()
        {
            if (Args.PivotValues != null)
                Args.PivotValues.Sort(SortPivot);
            if (Data.Pivots != null)
            {
                PivotValue pv;
                foreach (var pt in Data.Pivots)
                {
                    #region 准备图表的枢纽
                    pv = null;
                    if (Args.PivotValues != null)
                    {
                        foreach (var item in Args.PivotValues)
                        {
                            if (item.PivotIID.ToString().Equals(pt.IID.ToString(), StringComparison.OrdinalIgnoreCase))
                            {
                                pv = item;
                                break;
                            }
                        }
                    }
                    if (pv == null)
                        pv = new PivotValue()
                        {
                            PivotCaption = pt.Caption,
                            PivotIID = pt.IID,
                            PValue = new List<string>() { pt.DefaultValue },
                            DTIID = pt.ParamDTIID,
                            MutiSelect = false,
                            CanMutiSelect = pt.MultiSelect
                        };
                    #endregion
                    var prv = new PivotValueResult();
                    var pi = new PivotInfo(pt, pv, prv);
                    _Pivots.Add(pi);

                    // A selection with no values gets the default as its only value, and a null
                    // first value is replaced by the default.
                    if (pi.PivotValue.PValue == null || pi.PivotValue.PValue.Count == 0)
                    {
                        pi.PivotValue.PValue = new List<string>() { pt.DefaultValue };
                    }
                    else if (pi.PivotValue.PValue[0] == null)
                    {
                        pi.PivotValue.PValue[0] = pt.DefaultValue;
                    }
                    // The calculation value is linked back to its structure and result, which
                    // later steps read through _pivotValues.
                    var pval = pi.PivotValue;
                    _pivotValues.Add(pval);
                    pval.Pivot = pt;
                    pval.PivotResult = prv;
                }
            }
        }

        /// <summary>
        /// Non-field pivots with UseDataSource 0 take their options from the data table; any pivot
        /// with UseDataSource 1 takes them from a data source. A field pivot with UseDataSource 0,
        /// or any other UseDataSource value, lands in neither list.
        /// </summary>
        protected void PreparePivotLists()
        {
            foreach (var pi in _Pivots)
            {
                if (pi.Pivot.IsFieldPivot == 0 && pi.Pivot.UseDataSource == 0)
                    _pivotsFromDataTable.Add(pi);
                else if (pi.Pivot.UseDataSource == 1)
                {
                    _pivotsFromDataSource.Add(pi);
                }
            }
        }

        /// <summary>
        /// Fills each data-source pivot's result table from its plugin source and flattens
        /// hierarchies for non-tree pivots. When IDs are hidden, it also turns names in the default
        /// and selected values into IDs. Pivots marked IsInstantSearch 2 are skipped.
        /// </summary>
        protected void LoadPivotValuesFromDataSource()
        {
            foreach (var pi in _pivotsFromDataSource)
            {
                if (pi.Pivot.UseDataSource == 0 || pi.Pivot.IsInstantSearch == 2)
                    continue;

                DataTable dataSourceTable = null;

                //调用插件时取得数据集的全局筛选条件 
                FiltersHelper fh = _filterHelper;
                // Free charts have no single helper, so the one for the pivot's ParamDTIID is
                // used. fh stays null when no helper exists for that table.
                if (_filterHelper == null)
                {
                    Guid dtiid = new Guid(pi.Pivot.ParamDTIID);
                    if (_filterHelpers.ContainsKey(dtiid))
                    {
                        fh = _filterHelpers[dtiid];
                    }
                }
                // Source tables are cached per pivot caption, so pivots with the same caption
                // share one load.
                dataSourceTable = GetSourceDataTable(DataSourceType.Pivot, pi.PivotCaption, fh);

                if (dataSourceTable != null)
                {
                    // Copies the source's DBDataType annotation onto the result's ID and Name
                    // columns when the source has one.
                    DataColumn col = pi.PivotResult.Table.Columns["ID"];
                    if (dataSourceTable.Columns["ID"].ExtendedProperties.Contains("DBDataType"))
                        col.ExtendedProperties.Add("DBDataType", dataSourceTable.Columns["ID"].ExtendedProperties["DBDataType"]);

                    col = pi.PivotResult.Table.Columns["Name"];
                    if (dataSourceTable.Columns["Name"].ExtendedProperties.Contains("DBDataType"))
                        col.ExtendedProperties.Add("DBDataType", dataSourceTable.Columns["Name"].ExtendedProperties["DBDataType"]);

                    // Each source row becomes a row holding ID, Name and PID, with null in the
                    // next two columns. BeginLoadData suspends notifications and constraints until
                    // EndLoadData. LoadDataRow with true accepts the rows at once; if the table
                    // has a primary key, a row with an existing key is updated rather than added.
                    pi.PivotResult.Table.BeginLoadData();
                    foreach (DataRow row in dataSourceTable.Rows)
                    {
                        pi.PivotResult.Table.LoadDataRow(new object[] { row["ID"], row["Name"], row["PID"], null, null }, true);
                    }
                    pi.PivotResult.Table.EndLoadData();

                    // From here dataSourceTable points at the pivot's own result table, so the
                    // edits below change the pivot's options.
                    dataSourceTable = pi.PivotResult.Table;

                    // non tree pivot should not exist hierarchy relationship.
                    if (pi.Pivot.IsTree == false)
                    {
                        // When the FICParams site flag is set, non-field pivots drop every row
                        // that is some row's parent and keep the rest with a blank PID, while
                        // field pivots only have PID blanked. For example, A (empty PID) with B
                        // and C (PID A) leaves B and C. Without the flag every PID is blanked. The
                        // loops run backwards so RemoveAt skips no row.
                        if (FICParams.IsRallaRiaSite)
                        {
                            bool flag = pi.Pivot.IsFieldPivot == 0;
                            var pids = dataSourceTable.AsEnumerable().Select(dr => dr["PID"] == null ? "" : dr["PID"].ToString()).Distinct().ToList();
                            for (int i = dataSourceTable.Rows.Count - 1; i >= 0; i--)
                            {
                                var id = dataSourceTable.Rows[i]["ID"] == null ? "" : dataSourceTable.Rows[i]["ID"].ToString();
                                if (pids.Contains(id) && flag)
                                    dataSourceTable.Rows.RemoveAt(i);
                                else
                                    dataSourceTable.Rows[i]["PID"] = "";
                            }
                        }
                        else
                        {
                            for (int i = dataSourceTable.Rows.Count - 1; i >= 0; i--)
                                dataSourceTable.Rows[i]["PID"] = "";
                        }
                    }


                    // Runs only when IDs are hidden. The pivot structure's DefaultValue and every
                    // selected value are mapped from a Name to its ID, so later filtering works on
                    // IDs.
                    if (pi.Pivot.UseDataSource == 1 && pi.Pivot.ShowIDValue == false)
                    {
                        pi.Pivot.DefaultValue = GetIDValueByNameFromDataSource(pi.Pivot.DefaultValue, pi);
                        if (pi.PivotValue != null && pi.PivotValue.PValue != null)
                        {
                            for (int i = 0; i < pi.PivotValue.PValue.Count; i++)
                            {
                                pi.PivotValue.PValue[i] = GetIDValueByNameFromDataSource(pi.PivotValue.PValue[i], pi);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a display name to its option ID. A value containing any of these system tokens, as
        /// a case-insensitive substring, is returned trimmed and unchanged. Otherwise the first
        /// option whose trimmed Name equals the value, ignoring case, supplies its ID; options
        /// whose ID already equals the value under the pivot's type are passed over. With the
        /// option (7, North), "North" yields "7". Null becomes "", and an unmatched value is
        /// returned trimmed.
        /// </summary>
        public static string GetIDValueByNameFromDataSource(string defVal, PivotInfo pi)
        {
            string val = defVal == null ? "" : defVal.TrimEnd();
            if (!string.IsNullOrEmpty(val))
            {
                if (val.IndexOf("@all", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        val.IndexOf("@first", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        val.IndexOf("@last", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        val.IndexOf("@cm", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        val.IndexOf("@cy", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        val.IndexOf("@cq", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        val.IndexOf("@cp", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        val.IndexOf("@cfy", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        val.IndexOf("@cfp", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        val.IndexOf("@today", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        val.IndexOf("@monthstart", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        val.IndexOf("@usertoday", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        val.IndexOf("@usermonthstart", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        val.IndexOf("@null", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        val.IndexOf("@offset", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        val.IndexOf("@null", StringComparison.OrdinalIgnoreCase) >= 0)
                    return val;
            }

            DataTable vDTable = pi.PivotResult.Table;
            if (vDTable != null)
            {
                foreach (DataRow vRow in vDTable.Rows)
                {
                    if (!Compare(vRow["ID"], val, (DBDataType)pi.Pivot.DataType))
                    {
                        if (string.Equals((vRow["Name"] == null || vRow["Name"] is DBNull ? "" : vRow["Name"].ToString().TrimEnd()), val, StringComparison.OrdinalIgnoreCase))
                        {
                            val = vRow["ID"] == null || vRow["ID"] is DBNull ? "" : vRow["ID"].ToString();
                            break;
                        }
                    }
                }
            }

            return val;
        }


        /// <summary>
        /// Tests two values for equality under a column type after trimming trailing blanks. Two
        /// nulls or DBNulls are equal, and one null is unequal to anything. Unparsable values and
        /// types not listed compare unequal.
        /// </summary>
        public static bool Compare(object val, object val2, DBDataType typ)
        {
            bool isNull = val == null || val is DBNull;
            bool isNull2 = val2 == null || val2 is DBNull;
            if (isNull && isNull2)
                return true;
            if (isNull)
                return false;
            if (isNull2)
                return false;
            bool flag = false;
            string strVal = val.ToString().TrimEnd();
            string strVal2 = val2.ToString().TrimEnd();
            switch (typ)
            {
                // Boolean: "1" and "true" in any case count as true and everything else as false;
                // the isNull variables are reused as the flags. So "1" equals "True", and "0"
                // equals "no".
                case DBDataType.Boolean:
                    try
                    {
                        if (string.Equals(strVal, "1") || string.Equals(strVal, "true", StringComparison.OrdinalIgnoreCase))
                            isNull = true;
                        if (string.Equals(strVal2, "1") || string.Equals(strVal2, "true", StringComparison.OrdinalIgnoreCase))
                            isNull2 = true;
                        flag = isNull == isNull2;
                    }
                    catch { }
                    break;
                case DBDataType.DateTime:
                    DateTime dt, dt2;
                    if (DateTime.TryParse(strVal, out dt) && DateTime.TryParse(strVal2, out dt2))
                    {
                        flag = dt == dt2;
                    }
                    break;
                case DBDataType.Decimal:
                    decimal dec, dec2;
                    if (decimal.TryParse(strVal, out dec) && decimal.TryParse(strVal2, out dec2))
                    {
                        flag = dec == dec2;
                    }
                    break;
                case DBDataType.GUID:
                    Guid gd, gd2;
                    if (Guid.TryParse(strVal, out gd) && Guid.TryParse(strVal2, out gd2))
                    {
                        flag = gd == gd2;
                    }
                    break;
                // Integer: the parts before '.' must parse and be equal, and both fractional parts
                // must be all zeros. "5" equals "5.00", and "5.0" does not equal "5.5". ".5" has
                // its dot at index 0, so it is parsed whole and fails.
                case DBDataType.Integer:
                    int index = strVal.IndexOf('.');
                    int index2 = strVal2.IndexOf('.');

                    int i1, i2;

                    if (int.TryParse(index > 0 ? strVal.Substring(0, index) : strVal, out i1))
                    {
                        if (int.TryParse(index2 > 0 ? strVal2.Substring(0, index2) : strVal2, out i2))  
                        {
                            if (i1 == i2)
                            {
                                isNull = IsAllZero(strVal, index);
                                isNull2 = IsAllZero(strVal2, index2);
                                flag = isNull & isNull2;
                            }
                        }
                       
                    }
                    break;
                // String: ordinal comparison, ignoring case.
                case DBDataType.String:
                    flag = string.Equals(strVal, strVal2, StringComparison.OrdinalIgnoreCase);
                    break;
            }
            return flag;
        }

        /// <summary>
        /// True when every character after pos is '0'. pos -1 (no dot) checks nothing and yields
        /// true, as does an empty or blank string. "12.000" with pos 2 gives true; "12.010" gives
        /// false.
        /// </summary>
        private static bool IsAllZero(string val, int pos)
        {
            bool isallzero = true;
            if (string.IsNullOrEmpty(val) || string.IsNullOrEmpty(val.TrimEnd()))
            {
                return true;
            }
            if (pos >= 0)
            {
                for (int i = pos + 1; i < val.Length; i++)
                {
                    if (!val[i].Equals('0'))
                    {
                        isallzero = false;
                        break;
                    }
                }
            }
            return isallzero;
        }

        protected DataTable GetSourceDataTable(DataSourceType dsType, string keyName)
        {
            return GetSourceDataTable(dsType, keyName, _filterHelper);
        }

        /// <summary>
        /// Returns the plugin source table for an X, Y or pivot field named by keyName, or for the
        /// chart's Z field, caching it per type and key for this instance. Only non-null tables are
        /// cached, so a key that found nothing is looked up again next time. When no field matches
        /// keyName the result is null.
        /// </summary>
        protected DataTable GetSourceDataTable(DataSourceType dsType, string keyName, FiltersHelper fh)
        {
            string key;
            DataTable result = null;
            if (dsType == DataSourceType.Z)
            {
                // The chart has one Z field, so a fixed key stands for it and keyName is not
                // needed.
                key = "ZZZ";
            }
            else
            {
                if (string.IsNullOrEmpty(keyName))
                    throw new ArgumentNullException("keyName");
                key = keyName;
            }

            var sources = _dataSources[(int)dsType];
            if (sources == null)
            {
                sources = new Dictionary<string, DataTable>();
                _dataSources[(int)dsType] = sources;
            }

            if (!sources.ContainsKey(key))
            {
                DataTable sourceTable = null;
                TableField field = null;
                // Looked up for every uncached load; only the pivot branch reads it.
                UserItem user = UserManager.GetUser(UserIID.ToString());
                var userFilter = new Dictionary<int, List<string>>();
                switch (dsType)
                {
                    case DataSourceType.Z:
                        field = fh.GetFieldDataSource(Data.Z.FieldName);
                        if (string.IsNullOrEmpty(field.PluginIID) || field.PluginIID == Guid.Empty.ToString())
                            throw FIError.Exception(1694961666, "VALRITRA_Exception_E0X65071002");
                        sourceTable = dataSource.GetSourceData(field.PluginIID, null);
                        if (sourceTable == null)
                            throw FIError.Exception(1694961667, "VALRITRA_Exception_E0X65071003");
                        // ID becomes the primary key when possible. If setting it throws, for
                        // example because IDs repeat, the table is left without a key.
                        try
                        {
                            sourceTable.PrimaryKey = new DataColumn[] { sourceTable.Columns["ID"] };
                        }
                        catch
                        {
                            sourceTable.PrimaryKey = new DataColumn[0];
                        }
                        break;
                    case DataSourceType.Y:
                        foreach (ChartY y in Data.YS)
                        {
                            // Only the first Y whose field name matches keyName, ignoring case, is
                            // loaded; the inner break leaves the loop after it.
                            if (!y.FieldName.Equals(keyName, StringComparison.OrdinalIgnoreCase))
                                continue;
                            field = fh.GetFieldDataSource(y.FieldName);
                            // An empty or empty-GUID plugin IID throws. A null one loads nothing
                            // and then fails the null-table check with a different error.
                            if (field.PluginIID != null && (string.IsNullOrEmpty(field.PluginIID) || field.PluginIID == Guid.Empty.ToString()))
                                throw FIError.Exception(1694961668, "VALRITRA_Exception_E0X65071004");
                            if (field.PluginIID != null)
                                sourceTable = dataSource.GetSourceData(field.PluginIID, null);
                            if (sourceTable == null)
                                throw FIError.Exception(1694961669, "VALRITRA_Exception_E0X65071005");
                            try
                            {
                                sourceTable.PrimaryKey = new DataColumn[] { sourceTable.Columns["ID"] };
                            }
                            catch
                            {
                                sourceTable.PrimaryKey = new DataColumn[0];
                            }
                            break;
                        }
                        break;
                    case DataSourceType.X:
                        foreach (ChartX x in Data.XS)
                        {
                            if (!x.FieldName.Equals(keyName, StringComparison.OrdinalIgnoreCase))
                                continue;
                            field = fh.GetFieldDataSource(x.FieldName);
                            if (field.PluginIID != null && (string.IsNullOrEmpty(field.PluginIID) || field.PluginIID == Guid.Empty.ToString()))
                                throw FIError.Exception(1694961668, "VALRITRA_Exception_E0X65071004");
                            if (field.PluginIID != null)
                                sourceTable = dataSource.GetSourceData(field.PluginIID, null);
                            if (sourceTable == null)
                                throw FIError.Exception(1694961669, "VALRITRA_Exception_E0X65071005");
                            try
                            {
                                sourceTable.PrimaryKey = new DataColumn[] { sourceTable.Columns["ID"] };
                            }
                            catch
                            {
                                sourceTable.PrimaryKey = new DataColumn[0];
                            }
                            break;
                        }
                        break;
                    // Every pivot with UseDataSource 1, a matching caption and an IsInstantSearch
                    // other than 2 is processed, with no break. When captions repeat, the last
                    // match's table is kept.
                    case DataSourceType.Pivot:
                        foreach (ChartPivotStructure pivot in Data.Pivots)
                        {
                            if (pivot.UseDataSource == 1 && pivot.Caption.Equals(keyName, StringComparison.OrdinalIgnoreCase) && pivot.IsInstantSearch != 2)
                            {
                                Guid pluginIID = Guid.Empty;
                                // Field pivots get their plugin from the helper's source-data
                                // lookup; other pivots get it from their field's data-source
                                // definition.
                                if (pivot.IsFieldPivot == 1)
                                {
                                    pluginIID = fh.GetSourceDataIID(pivot.FieldName);
                                }
                                else
                                {
                                    field = fh.GetFieldDataSource(pivot.FieldName);
                                    if (field != null && !string.IsNullOrEmpty(field.PluginIID))
                                        pluginIID = new Guid(field.PluginIID);
                                }
                                if (pluginIID == Guid.Empty)
                                    throw FIError.Exception(1694961670, "VALRITRA_Exception_E0X65071006");
                                sourceTable = dataSource.GetSourceData(pluginIID, null, "", false, -1);
                                if (sourceTable == null)
                                    throw FIError.Exception(1694961671, "VALRITRA_Exception_E0X65071007");
                                // Users other than admins, and only while the FICParams site flag
                                // is off, get just the source rows their data-table and global
                                // filters allow for this plugin.
                                if (!user.UserIsAdminOrSuperAdmin && !FICParams.IsRallaRiaSite)
                                {
                                    userFilter = fh.GetUserDTandGlobalFilter(UserIID, new Guid(fh.DTStructure.IID), pluginIID);
                                    var helper = new PivotDataSourceHelper();
                                    sourceTable = helper.GetSourceData(sourceTable, userFilter);
                                }
                            }
                        }
                        break;
                }
                if (sourceTable != null)
                {
                    result = sourceTable;
                    sources.Add(key, sourceTable);
                }
            }
            else
            {
                result = sources[key];
            }
            return result;
        }

        private void ResolveSpecialPivots()
        {
            var specialPivots = new List<SpecialPivot>();
            foreach (PivotInfo pi in _Pivots)
            {
                if (pi.PivotValue.PValue != null && pi.PivotValue.PValue.Count > 0)
                {
                    // Only the first value is inspected; a selection with a keyword later in its
                    // list is not treated as special.
                    string first = pi.PivotValue.PValue[0];
                    if (first.IndexOf("@first", StringComparison.OrdinalIgnoreCase) >= 0 || first.IndexOf("@last", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        specialPivots.Add(new SpecialPivot(pi.Pivot, pi.PivotValue.PivotValue, pi.PivotResult));
                    }
                }
            }
            FetchDefaultPivotValues(specialPivots);

            string val = "";
            foreach (CalculationPivotValue pv in _pivotValues)
            {
                if (pv.PValue.Count <= 0)
                    continue;
                val = pv.PivotValue.PValue[0];
                // Each global variable key is used as a regular expression over the first value
                // and is replaced by its value. Regex.Replace treats '$' sequences in that value
                // as substitution syntax.
                if (val.Contains("@@"))
                {
                    foreach (var item in DTGlobalVariable.Items.ToList())
                    {
                        Regex reg = new Regex(item.Key);
                        pv.PivotValue.PValue[0] = reg.Replace(pv.PivotValue.PValue[0], item.Value);
                        val = pv.PivotValue.PValue[0];
                    }
                }
                if (val.IndexOf("@first", StringComparison.OrdinalIgnoreCase) < 0 && val.IndexOf("@last", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    // Free charts validate with the helper of the pivot value's own data table,
                    // taking the type from that helper's column for the pivot field.
                    if (_filterHelper == null)
                    {
                        Guid dtiid = new Guid(pv.DataTableIID);
                        DBDataType typ = _filterHelpers[dtiid].GetColumnDataType(pv.Pivot.FieldName);
                        pv.PivotValue.PValue[0] = Convert.ToString(_filterHelpers[dtiid].ValidateValue(typ, val, pv.PivotValue.Operator, pv.Pivot.IsFieldPivot == 1));
                    }
                    else
                    {
                        DBDataType typ = _filterHelper.GetColumnDataType(pv.Pivot.FieldName);
                        pv.PivotValue.PValue[0] = Convert.ToString(_filterHelper.ValidateValue(typ, val, pv.PivotValue.Operator, pv.Pivot.IsFieldPivot == 1));
                    }
                }
            }
        }

        private void FetchDefaultPivotValues(IEnumerable<SpecialPivot> specialPivots)
        {
            var pivots = new List<SpecialPivot>();
            foreach (SpecialPivot sp in specialPivots)
            {
                if (!sp.FromDataSource)
                    pivots.Add(sp);
            }
            if (pivots.Count == 0)
                return;
            // Without loaded data the keywords stay in PValue[0] unchanged.
            if (ResultData == null)
                return;

            // for every pivot: the ranked candidate rows, each holding the sort values and the pivot value
            var ranked = new object[pivots.Count][][];
            // Each slot is an array of the sort values followed by the pivot value. The width is
            // the sort count plus one and the depth is |Index|+1, so "@first+2" (Index 2) keeps
            // the three best rows.
            var buffers = new object[pivots.Count][];
            for (int i = 0; i < pivots.Count; i++)
            {
                int depth = Math.Abs(pivots[i].Index) + 1;
                int width = pivots[i].Sorts.Count + 1;
                ranked[i] = new object[depth][];
                for (int j = 0; j < depth; j++)
                    ranked[i][j] = new object[width];
                buffers[i] = new object[width];
            }

            for (int i = 0; i < pivots.Count; i++)
            {
                int width = pivots[i].Sorts.Count + 1;
                for (int j = 0; j < width; j++)
                {
                    // The last column of each slot is the pivot field; every earlier column is a
                    // sort field.
                    string fieldName = j < width - 1 ? pivots[i].Sorts[j].FieldName : pivots[i].Pivot.FieldName;
                    bool isNumeric;
                    // DateTime counts as numeric here, but CompareValues checks for DateTime
                    // before the numeric flag and compares it as sortable text.
                    switch (ResultData.Columns[fieldName].DataType.Name.ToLower())
                    {
                        case "datetime":
                        case "int16":
                        case "int32":
                        case "int64":
                        case "float":
                        case "decimal":
                        case "single":
                        case "double":
                            isNumeric = true;
                            break;
                        default:
                            isNumeric = false;
                            break;
                    }
                    if (j < width - 1)
                        pivots[i].Sorts[j].IsNumeric = isNumeric;
                    else
                        pivots[i].IsNumeric = isNumeric;
                }
            }

            foreach (DataRow row in ResultData.Rows)
            {
                for (int i = 0; i < pivots.Count; i++)
                {
                    SpecialPivot sp = pivots[i];
                    int width = sp.Sorts.Count + 1;
                    object[][] slots = ranked[i];
                    object[] buffer = buffers[i];
                    var current = new object[width];
                    for (int j = 0; j < width; j++)
                    {
                        if (j < width - 1)
                        {
                            string fieldName = sp.Sorts[j].FieldName;
                            if (sp.Sorts[j].IsNumeric)
                                current[j] = row[fieldName] ?? (object)0;
                            else
                                current[j] = row[fieldName] ?? "";
                        }
                        else
                        {
                            current[j] = row[sp.Pivot.FieldName];
                        }
                    }

                    // Slots are scanned from the best rank. A negative comparison inserts the row
                    // before that slot, zero drops the row as a duplicate, and reaching an empty
                    // slot (first entry still null) places the row there.
                    int insertAt = -1;
                    decimal cmp = 0;
                    if (width == 1)
                    {
                        // Without sorts the pivot value itself is the key. It is reversed for
                        // @last, so the largest value ranks first.
                        for (int j = 0; j < slots.Length; j++)
                        {
                            object[] slot = slots[j];
                            cmp = 0;
                            if (slot[0] == null)
                            {
                                if (buffer[0] == null)
                                {
                                    cmp = -1;
                                    insertAt = j;
                                }
                                else
                                {
                                    cmp = CompareValues(current[0], buffer[0], sp.IsNumeric, !sp.IsFirst);
                                    if (cmp < 0)
                                        insertAt = j;
                                }
                            }
                            else
                            {
                                cmp = CompareValues(current[0], slot[0], sp.IsNumeric, !sp.IsFirst);
                            }
                            if (cmp == 0)
                                break;
                            if (cmp < 0)
                            {
                                insertAt = j;
                                break;
                            }
                            if (slot[0] == null)
                            {
                                Array.Copy(slot, buffer, buffer.Length);
                                insertAt = j;
                                break;
                            }
                        }
                    }
                    else
                    {
                        for (int j = 0; j < slots.Length; j++)
                        {
                            object[] slot = slots[j];
                            cmp = 0;
                            for (int g = 0; g < width - 1; g++)
                            {
                                // A sort's order is reversed when its direction and @first/@last
                                // differ. Ascending with @first keeps the smallest first;
                                // ascending with @last keeps the largest first. Sort keys are
                                // compared in order, and the first non-zero result decides.
                                bool reverse = sp.Sorts[g].IsASC != sp.IsFirst;
                                if (slot[g] == null)
                                {
                                    if (buffer[g] == null)
                                    {
                                        cmp = -1;
                                        insertAt = j;
                                        break;
                                    }
                                    cmp = CompareValues(current[g], buffer[g], sp.Sorts[g].IsNumeric, reverse);
                                    if (cmp == 0)
                                        continue;
                                    if (cmp < 0)
                                        insertAt = j;
                                    break;
                                }
                                cmp = CompareValues(current[g], slot[g], sp.Sorts[g].IsNumeric, reverse);
                                if (cmp != 0)
                                    break;
                            }
                            if (cmp == 0)
                                break;
                            if (cmp < 0)
                            {
                                insertAt = j;
                                break;
                            }
                            if (slot[0] == null)
                            {
                                Array.Copy(slot, buffer, buffer.Length);
                                insertAt = j;
                                break;
                            }
                        }
                    }

                    // Shifts the slots below insertAt down one place, letting the last fall off,
                    // then copies the row in. Trace with one ascending sort and @first+1 (two
                    // slots), amounts 30, 10, 20 for values X, Y, Z: 30 gives [30 X]; 10 goes
                    // first, [10 Y, 30 X]; 20 beats 30, [10 Y, 20 Z]. The result is Z.
                    if (insertAt >= 0)
                    {
                        for (int j = slots.Length - 1; j > insertAt; j--)
                            Array.Copy(slots[j - 1], slots[j], width);
                        Array.Copy(current, slots[insertAt], width);
                    }
                }
            }

            // Takes the deepest slot holding a non-null pivot value, so when fewer rows qualify
            // than |Index|+1, the last ranked row is used. An empty result for a numeric pivot
            // becomes "@null".
            for (int i = 0; i < pivots.Count; i++)
            {
                object[][] slots = ranked[i];
                for (int j = slots.Length - 1; j >= 0; j--)
                {
                    object[] slot = slots[j];
                    if (slot != null && slot[slot.Length - 1] != null)
                    {
                        pivots[i].PivotValue.PValue[0] = slot[slot.Length - 1].ToString().TrimEnd();
                        if (pivots[i].PivotValue.PValue[0] == "" && pivots[i].IsNumeric)
                            pivots[i].PivotValue.PValue[0] = "@null";
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a signed difference, negated when reverse is set. DateTimes are compared as
        /// "yyyy-MM-dd HH:mm:ss" text, which orders them chronologically. Numbers are compared by
        /// decimal subtraction, so 5 against 8 gives -3, or 3 when reversed. Other values are
        /// compared as case-insensitive text. Null and DBNull count as 0 or as the empty string.
        /// </summary>
        private decimal CompareValues(object a, object b, bool isNumber, bool reverse)
        {
            decimal result;
            if (a is DateTime || b is DateTime)
            {
                a = a == null || a is DBNull ? "" : Convert.ToDateTime(a).ToString("yyyy-MM-dd HH:mm:ss");
                b = b == null || b is DBNull ? "" : Convert.ToDateTime(b).ToString("yyyy-MM-dd HH:mm:ss");
                result = string.CompareOrdinal(a.ToString(), b.ToString());
            }
            else if (isNumber)
            {
                if (a == null || a is DBNull)
                    a = 0;
                if (b == null || b is DBNull)
                    b = 0;
                result = Convert.ToDecimal(a) - Convert.ToDecimal(b);
            }
            else
            {
                if (a == null || a is DBNull)
                    a = "";
                if (b == null || b is DBNull)
                    b = "";
                result = string.Compare(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
            }
            if (reverse)
                result *= -1;
            return result;
        }
        #endregion
        #region Drill down Filter Deal
        //whether drilldown with fixed filter or not
        #region Fixed And Customer Filter


        //@"Filters":[{"ColumnName":"UPGType","OperationString":"=","FilterValue":"Fuel","LeftChar":null,"RightChar":null,"JoinChar":"and","OrderIndex":0,"FilterType":0},{"ColumnName":"Grade","OperationString":"=","FilterValue":"2","LeftChar":null,"RightChar":null,"JoinChar":"and","OrderIndex":1,"FilterType":0},{"ColumnName":"Length","OperationString":"=","FilterValue":"3.5","LeftChar":null,"RightChar":null,"JoinChar":null,"OrderIndex":2,"FilterType":0},{"ColumnName":"QTY","OperationString":">","FilterValue":"40","LeftChar":null,"RightChar":null,"JoinChar":"Or","OrderIndex":3,"FilterType":1},{"ColumnName":"VolScrap","OperationString":"<=","FilterValue":"100","LeftChar":null,"RightChar":null,"JoinChar":"and","OrderIndex":4,"FilterType":1},{"ColumnName":"VolScrap","OperationString":"<=","FilterValue":"200","LeftChar":null,"RightChar":null,"JoinChar":"Or","OrderIndex":5,"FilterType":1}]
        //FixedFilter:[0,1,5,0]
        //CustomerFilter:[0,1,5,0]
        //Expression:(A and B) and C and *(D+E) or [(F+G)]
        //对应图表中基本属性页面的 【固定过滤条件】【控件本身的过滤条件】属性 

        private List<ChartFilter> GetFixedOrCustomerFilter(List<ChartFilter> cfs, bool IsFixed)
        {
            // Fixed mode keeps every filter except Custom ones, and customer mode keeps every
            // filter except Fixed ones, so filters of any other type appear in both results. A
            // null list gives an empty list.
            var cf = new List<ChartFilter>();
            if (cfs == null) return cf;
            foreach (var a in cfs)
            {
                if (IsFixed)
                {
                    //控件中存储过程的过滤条件 也要放在FixedFilter中　
                    if (a.FilterType == EMFilterType.Custom)
                        continue;
                }
                else
                {
                    //调整处理其他类型的过滤条件
                    if (a.FilterType == EMFilterType.Fixed)
                        continue;
                }
                cf.Add(a);
            }
            return cf;
        }

        protected bool IsTheValInSelectedList(string val, List<string> list)
        {
            bool flg = false;
            string value = val;
            foreach (var item in list)
            {
                // A list containing "@all" accepts every value; otherwise the comparison ignores
                // case.
                if (string.Equals(item, "@all", StringComparison.OrdinalIgnoreCase) || string.Equals(value, item, StringComparison.OrdinalIgnoreCase))
                {
                    flg = true;
                    break;
                }
            }
            return flg;
        }

        /// <summary>
        /// 算出目标集合里有，而源集合里没有的元素 也就是差集
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="soure"></param>
        protected void CustomAddRange(List<string> dest, List<string> soure)
        {
            // Adds each source item not yet in dest, ignoring case. Nothing is added when dest
            // already contains "@all".
            foreach (var item in soure)
            {
                if (!IsTheValInSelectedList(item, dest))
                {
                    dest.Add(item);
                }
            }
        }

        /// <summary>
        /// Turns pivots, filters and chart parameters into the load parameter, and runs the
        /// drilldown mapping first. A user with no table rights gets only a filter on the field
        /// name "[CannotAccessDTOrGlobalFilter]". Otherwise the fixed and customer filters are
        /// analysed, pivot values are resolved in place, and pivot and chart parameters are
        /// collected. Field pivots are then removed from _pivotValues.
        /// </summary>
        protected override LoadChartDataParameter ResolveLoadDataConditions(string languageCode)
        {
            var cfg = new LoadChartDataParameter();
            if (Args.IsDrilldownChart)
            {
                ChangePivotValueViaDrilldown(Args, _Pivots, languageCode);
            }

            if (_filterHelper != null)
            {
                if (_filterHelper.UserPower == EDataTableAccessRightType.None)
                {
                    // This early return skips AnalyzeChartPivotsFields, so pivot system parameters
                    // and @first/@last are resolved here instead.
                    ProcessSystemParamForPivot();
                    ProcessFirstAndLast();

                    cfg.Filter = new FDataTableProviderFilter { FieldName = "[CannotAccessDTOrGlobalFilter]" };
                    return cfg;
                }
                //部分角色或用户无全局及数据集级别的权限时 不再报错，而是显示无数据  

                if (_filterHelper.UserPower != EDataTableAccessRightType.None)
                {
                    _filterHelper.AnalyzeDTAndGlobalFilter();

                    List<ChartFilter> cfs = new List<ChartFilter>();
                    //fixed filter
                    cfs = GetFixedOrCustomerFilter(Args.IsDrilldownChart ? Args.Filter : Data.Filters, true);
                    cfs = _filterHelper.Clone<List<ChartFilter>>(cfs);//为了相同控件的相同参数的sql串相同
                    // Fixed filters come from the drilldown filter list when drilling down and
                    // from the chart's own filters otherwise, and are cloned before analysis.
                    _fcustomerFiler = _filterHelper.AnalyzeChartFixedFilter(cfs);
                    //customer filter
                    cfs = Args.IsDrilldownChart ? GetFixedOrCustomerFilter(Args.Filter, false) : GetFixedOrCustomerFilter(Args.Filter ?? Data.Filters, false);
                    cfs = _filterHelper.Clone<List<ChartFilter>>(cfs);//为了相同控件的相同参数的sql串相同
                    // Customer filters come from Args.Filter, falling back to the chart's filters
                    // only outside drilldown. This assignment replaces the fixed-filter result
                    // stored in _fcustomerFiler just above.
                    _fcustomerFiler = AnalyzeChartCustomerFilter(cfs);
                }
                //pivot filter,while it is a field pivot,it should add a desriction amount filter items;

            }//获取枢纽值参数
            // Drops "@all" pivots, then resolves and normalises the remaining pivot values in
            // place.
            AnalyzeChartPivotsFields();
            // Only tables with parameters get pivot and chart parameters. The list is cleared
            // first, so only these entries remain.
            if (DTStructure != null && DTStructure.TableParams != null  && DTStructure.TableParams.Count > 0)
            {
                cfg.Parameters.Clear();
                cfg.Parameters.AddRange(AnalyzeChartPivotsParams());
                if (_filterHelper != null)
                {
                    //参数值中是动态参数时，解决参数列表传出去，处理参数后，会把@mymonth替换成1，导致数据无法加载，本地可以，服务器无数据的问题    
                    List<ChartParamValue> cf = _filterHelper.Clone<List<ChartParamValue>>(Data.ParamValues);
                    cfg.Parameters.AddRange(_filterHelper.AnalyzeChartParams(cf));
                }
            }

            // Free charts replace that list with parameters gathered per data table, each using
            // its own helper and only the pivots that belong to that table.
            if (ChartClassDefines.IsFreeChart(Data.ChartClassIID))
            {
                if (DTStructures != null && DTStructures.Count > 0)
                {
                    cfg.Parameters.Clear();
                    foreach (var dts in DTStructures)
                    {
                        cfg.Parameters.AddRange(AnalyzeChartPivotsParams(_filterHelpers[dts.Key]));
                        //参数值中是动态参数时，解决参数列表传出去，处理参数后，会把@mymonth替换成1，导致数据无法加载，本地可以，服务器无数据的问题    
                        List<ChartParamValue> cf = _filterHelpers[dts.Key].Clone<List<ChartParamValue>>(Data.ParamValues);
                        cfg.Parameters.AddRange(_filterHelpers[dts.Key].AnalyzeChartParams(cf));
                    }
                }
            }


            //lookback all source pivot value
            for (int i = _pivotValues.Count - 1; i >= 0; i--)
            {
                // Field pivots have become parameters by now and are dropped, so later readers of
                // PivotValues see only non-field pivots. The loop runs backwards so RemoveAt skips
                // no entry.
                if (_pivotValues[i].Pivot.IsFieldPivot == 1)
                    _pivotValues.RemoveAt(i);
            }

            //解决控件1格式，控件2完全相同，但是刷新任一控件，均同时刷新这两个控件的问题 
            cfg.RefreshNow = Args.RefreshDataImmediate;
            return cfg;
        }

        private void ChangePivotValueViaDrilldown(LoadChartDataArgument conditions, List<PivotInfo> pv, string languageCode)
        {
            // Filters are mapped before pivot values.
            MapDrilldownHelper.MapDrilldownChartFilter(conditions, languageCode);
            MapDrilldownHelper.MapDrilldownPivotValues(conditions, pv, languageCode);
        }

        #endregion

        #region AnalyzeChartFilter
        //@"Filters":[{"ColumnName":"UPGType","OperationString":"=","FilterValue":"Fuel","LeftChar":null,"RightChar":null,"JoinChar":"and","OrderIndex":0,"FilterType":0},{"ColumnName":"Grade","OperationString":"=","FilterValue":"2","LeftChar":null,"RightChar":null,"JoinChar":"and","OrderIndex":1,"FilterType":0},{"ColumnName":"Length","OperationString":"=","FilterValue":"3.5","LeftChar":null,"RightChar":null,"JoinChar":null,"OrderIndex":2,"FilterType":0},{"ColumnName":"QTY","OperationString":">","FilterValue":"40","LeftChar":null,"RightChar":null,"JoinChar":"Or","OrderIndex":3,"FilterType":1},{"ColumnName":"VolScrap","OperationString":"<=","FilterValue":"100","LeftChar":null,"RightChar":null,"JoinChar":"and","OrderIndex":4,"FilterType":1},{"ColumnName":"VolScrap","OperationString":"<=","FilterValue":"200","LeftChar":null,"RightChar":null,"JoinChar":"Or","OrderIndex":5,"FilterType":1}]
        //FixedFilter:[0,1,5,0]
        //CustomerFilter:[0,1,5,0]
        //Expression:(A and B) and C and *(D+E) or [(F+G)]
        private FDataTableProviderFilter AnalyzeChartCustomerFilter(List<ChartFilter> cfs)
        {
            // An empty list gives a null filter and leaves _customerFilter as it was.
            if (cfs.Count <= 0) return null;
            // Values are adjusted through the helper before _customerFilter keeps the list, so
            // GetOtherArgs sees the processed filters.
            foreach (var a in cfs)
            {
                //调整处理参数与固定值类型不同的情况
                _filterHelper.ProcessFilterValue(a);
            }

            _customerFilter = cfs;

            // Filters are replaced by letters to build a boolean expression, which is parsed into
            // a tree whose leaves map back to the filters by letter.
            string expression = Construct4Expression(cfs);
            return ConvertCustomerFilterToFDTPF(expression, cfs);
        }



        /// <summary>
        /// Writes each filter as a letter, in list order, with its own brackets, joined to the
        /// previous one by that previous filter's JoinChar. "and" in any case, or null, gives '*';
        /// any other text gives '+'. Filters A (LeftChar "(", JoinChar "and"), B (RightChar ")",
        /// JoinChar "or") and C give "(A*B)+C". The last filter's JoinChar is not used.
        /// </summary>
        private string Construct4Expression(List<ChartFilter> cfs)
        {
            char start = 'A';
            string exp = "";
            ChartFilter filter = null;
            string andOr = "*";
            for (int i = 0; i < cfs.Count; i++)
            {
                filter = cfs[i];
                andOr = "*";
                if (i == 0)
                {
                    exp = filter.LeftChar ?? "";
                    exp += start;
                    exp += filter.RightChar;

                }
                else
                {
                    if (cfs[i - 1].JoinChar != null)
                        andOr = string.Equals(cfs[i - 1].JoinChar, "and", StringComparison.OrdinalIgnoreCase) ? "*" : "+";

                    exp += andOr;
                    exp += filter.LeftChar;
                    exp += start;
                    exp += filter.RightChar;
                }
                // The letter advances by character code, so filters after the 26th get the
                // characters that follow 'Z'.
                start = Convert.ToChar(Convert.ToInt16(start) + 1);
            }
            return exp;
        }




        private FDataTableProviderFilter ConvertCustomerFilterToFDTPF(string expression, List<ChartFilter> cfs)
        {
            var strPostOrder = new List<char>();

            // The expression is converted to postfix order, then to a tree of operators with
            // letter leaves.
            ParseExpession.ParseToPostOrder(expression, strPostOrder);
            var tree = ParseExpession.ConvertPostOrderToTree(strPostOrder);

            return ConvertLogicTreeToFDTPF(tree, cfs);
        }

        /// <summary>
        /// Leaves become single-condition filters through the helper. Each operator node becomes a
        /// filter with IsAndLogical set by its operator and exactly two items, left then right,
        /// which mirrors the expression's grouping.
        /// </summary>
        private FDataTableProviderFilter ConvertLogicTreeToFDTPF(Node tree,
                                                                            List<ChartFilter> cfs)
        {
            FDataTableProviderFilter fdtpf = null;
            if (tree.IsValue)
            {
                ChartFilter cf = ConvertLogicValue(tree.Value, cfs);
                fdtpf = _filterHelper.ConvertChartFilterToFDTPF(cf);
            }
            else
            {
                FDataTableProviderFilter leftFilter = ConvertLogicTreeToFDTPF(tree.LOperand, cfs);
                FDataTableProviderFilter rightFilter = ConvertLogicTreeToFDTPF(tree.ROperand, cfs);

                fdtpf = new FDataTableProviderFilter
                {
                    IsAndLogical = ConvertLogicOperator(tree.Operator)
                };
                fdtpf.Items.Add(leftFilter);
                fdtpf.Items.Add(rightFilter);
            }
            return fdtpf;

        }

        /// <summary>
        /// '*' means AND; '+' or anything else means OR.
        /// </summary>
        private bool ConvertLogicOperator(string oper)
        {
            if (oper == "*") return true;

            return false;
        }

        /// <summary>
        /// Finds the filter for a letter by walking A, B, C… alongside the list, ignoring case. A
        /// letter beyond the end of the list returns null.
        /// </summary>
        private ChartFilter ConvertLogicValue(string a, List<ChartFilter> cfs)
        {
            string start = "A";
            foreach (var cf in cfs)
            {
                if (string.Equals(start, a, StringComparison.OrdinalIgnoreCase))
                    return cf;
                start = Convert.ToChar(Convert.ToChar(start) + 1).ToString();
            }
            return null;
        }

        //枢紐字段组成的集合中，可能有过滤条件！！
        private FDataTableProviderFilter AnalyzeChartPivotsFields()
        {
            // Drops non-field pivots whose first value is "@all", unless NotShowALL is 1, because
            // "@all" puts no restriction on the data. The method works only through side effects
            // on _pivotValues and returns null on every path.
            for (int i = _pivotValues.Count - 1; i >= 0; i--)
            {
                if (_pivotValues[i].Pivot.IsFieldPivot != 1 && _pivotValues[i].Pivot.NotShowALL != 1)
                    if (_pivotValues[i].PValue.Count > 0 && string.Equals(_pivotValues[i].PValue[0], "@all", StringComparison.OrdinalIgnoreCase))
                    {
                        _pivotValues.RemoveAt(i);
                    }
            }
            if (_pivotValues.Count == 0)
                return null;

            // System parameters are resolved before @first/@last, and both before the trimming and
            // filtering below.
            ProcessSystemParamForPivot();
            ProcessFirstAndLast();

            List<ChartFilter> cfglist = new List<ChartFilter>();
            ChartFilter cfg = null;
            foreach (CalculationPivotValue pivotValue in _pivotValues)
            {
                // Trailing blanks are trimmed in both value lists.
                if (pivotValue.PValue != null)
                {
                    for (int i = 0; i < pivotValue.PValue.Count; i++)
                        pivotValue.PValue[i] = pivotValue.PValue[i].TrimEnd();
                }

                if (pivotValue.Values != null)
                {
                    for (int i = 0; i < pivotValue.Values.Count; i++)
                        pivotValue.Values[i] = pivotValue.Values[i].TrimEnd();
                }
                // Tree pivots that are not field pivots become a filter on their field: "=" for
                // one value, or "in" with the values joined by commas for several.
                if (pivotValue.Pivot.IsFieldPivot != 1)
                    if (pivotValue.Pivot.IsTree)
                    {
                        if (pivotValue.PValue != null)
                            cfg = new ChartFilter() { ColumnName = pivotValue.Pivot.FieldName, FilterValue = string.Join(",", pivotValue.PValue.ToArray()), OperationString = pivotValue.PValue.Count > 1 ? "in" : "=" };
                        cfglist.Add(cfg);
                    }
            }
            if (_filterHelper != null)
            {
                foreach (ChartFilter f in cfglist)
                {
                    // The helper's ProcessMultiLevel may rewrite each tree filter's value; the
                    // loop below copies the result back.
                    _filterHelper.ProcessMultiLevel(f);
                }
            }
            foreach (CalculationPivotValue pivotValue in _pivotValues)
            {
                if (pivotValue.Pivot.IsFieldPivot != 1)
                    if (pivotValue.Pivot.IsTree)
                        foreach (ChartFilter f in cfglist)
                        {
                            if (string.Equals(pivotValue.Pivot.FieldName, f.ColumnName, StringComparison.OrdinalIgnoreCase))
                            {
                                // The pivot's values are replaced by the comma-separated values of
                                // the first filter on its field, matched ignoring case.
                                pivotValue.ClearValue();
                                pivotValue.AddRange(f.FilterValue.Split(',').ToList());
                                break;
                            }
                        }
            }
            // Each value passes through ProcessIntegerValue with operator "=". Values is rewritten
            // when present, otherwise PValue. Free charts use the helper of the value's own data
            // table.
            foreach (CalculationPivotValue pivotValue in _pivotValues)
            {
                List<string> filtersWithNoQuotation = new List<string> { };
                string valAfterFilter = "";
                if (pivotValue.Values != null)
                {
                    foreach (string s in pivotValue.Values)
                    {
                        if (_filterHelper == null)
                        {
                            valAfterFilter = this._filterHelpers[new Guid(pivotValue.DataTableIID)].ProcessIntegerValue(s, pivotValue.Pivot.FieldName, "=", (pivotValue.Pivot.IsFieldPivot != 0));
                        }
                        else
                            valAfterFilter = _filterHelper.ProcessIntegerValue(s, pivotValue.Pivot.FieldName, "=", (pivotValue.Pivot.IsFieldPivot != 0));
                        filtersWithNoQuotation.Add(valAfterFilter);
                    }
                    pivotValue.Values.Clear();
                    pivotValue.Values.AddRange(filtersWithNoQuotation);
                }
                else
                {
                    foreach (string s in pivotValue.PValue)
                    {
                        if (_filterHelper == null)
                        {
                            valAfterFilter = this._filterHelpers[new Guid(pivotValue.DataTableIID)].ProcessIntegerValue(s, pivotValue.Pivot.FieldName, "=", (pivotValue.Pivot.IsFieldPivot != 0));
                        }
                        else
                            valAfterFilter = _filterHelper.ProcessIntegerValue(s, pivotValue.Pivot.FieldName, "=", (pivotValue.Pivot.IsFieldPivot != 0));
                        filtersWithNoQuotation.Add(valAfterFilter);
                    }
                    pivotValue.PValue.Clear();
                    pivotValue.PValue.AddRange(filtersWithNoQuotation);
                }
            }
            return null;
        } 
        #endregion
        #endregion
        /// <summary>
        /// Returns the chart pivot whose IID text equals the value's pivot IID, ignoring case, or
        /// null.
        /// </summary>
        private ChartPivotStructure CheckPivotOrParam(PivotValue pv)
        {
            foreach (ChartPivotStructure cp in Data.Pivots)
            {
                if (string.Equals(cp.IID.ToString(), pv.PivotIID.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    return cp;
                }
            }

            return null;
        }

        #region Analyze Pivots as Params
        /// <summary>
        /// Builds one parameter for each field pivot that has a value, taking name, type and GUIDs
        /// from the table parameter named by the pivot field. Only the first value is used.
        /// </summary>
        private List<FParameter> AnalyzeChartPivotsParams()
        {
            List<FParameter> fps = new List<FParameter>();
            FParameter fp = null;
            TableParams param = null;
            ChartPivotStructure cp = null;
            foreach (CalculationPivotValue pv in _pivotValues)
            {
                if (pv.PValue.Count > 0)
                {
                    //应该判断是否是字段枢纽，而不是是否是数据集参数，因为同一个数据集不同的参数枢纽，这里始终加载为数据集的第一个参数所以需要更改！
                    cp = CheckPivotOrParam(pv.PivotValue);
                    if (cp != null && cp.IsFieldPivot != 0)
                    {
                        // Needs _filterHelper; free charts use the overload that takes a helper.
                        param = _filterHelper.GetTableParamsForChart(pv.Pivot.FieldName);

                        // param.IID, ParentDTIID and ParamRelation must hold GUID text, since new
                        // Guid throws on anything else.
                        fp = new FParameter { DataType = param.DataType, ID = new Guid(param.IID), Name = param.Name, ParentDTIID = new Guid(param.ParentDTIID), ParamRelation = new Guid(param.ParamRelation) };
                        object val = _filterHelper.ValidateValue(fp.DataType, pv.PValue[0], "", true);/*设为真时，当值为null时，返回给定的默认值*/
                        fp.Value = val;
                        pv.PValue[0] = val.ToString(); //设置缓存项的关键字
                        fps.Add(fp);
                    }
                }
            }
            return fps;
        }

        #endregion

        //按照参数与枢纽值的所属数据表来 过滤枢纽值
        private List<FParameter> AnalyzeChartPivotsParams(FiltersHelper fh)
        {
            // Works like the overload above for one data table of a free chart. Only pivot values
            // whose DataTableIID equals the helper's table IID, by ordinal string comparison, are
            // considered.
            List<FParameter> fps = new List<FParameter>();
            FParameter fp = null;
            TableParams param = null;
            ChartPivotStructure cp = null;
            foreach (CalculationPivotValue pv in _pivotValues)
            {
                //增加过滤条件，如果参数与枢纽透视的数据表不一致 则不取
                if (pv.PValue.Count > 0 && pv.DataTableIID.Equals(fh.DTStructure.IID))
                {
                    //应该判断是否是字段枢纽，而不是是否是数据集参数，因为同一个数据集不同的参数枢纽，这里始终加载为数据集的第一个参数所以需要更改！
                    cp = CheckPivotOrParam(pv.PivotValue);
                    if (cp != null && cp.IsFieldPivot != 0)
                    {
                        param = fh.GetTableParamsForChart(pv.Pivot.FieldName);

                        fp = new FParameter { DataType = param.DataType, ID = new Guid(param.IID), Name = param.Name, ParentDTIID = new Guid(param.ParentDTIID), ParamRelation = new Guid(param.ParamRelation) };
                        object val = fh.ValidateValue(fp.DataType, pv.PValue[0], "", true);/*设为真时，当值为null时，返回给定的默认值*/
                        fp.Value = val;
                        pv.PValue[0] = val.ToString(); //设置缓存项的关键字
                        fps.Add(fp);
                    }
                }
            }
            return fps;
        }

        /// <summary>
        /// Type of the field pivot whose field name matches, ignoring case; String when none
        /// matches.
        /// </summary>
        private DBDataType GetChartPivotParamType(string paracaption)
        {
            foreach (ChartPivotStructure cs in Data.Pivots)
            {
                if (cs.IsFieldPivot != 0 && string.Equals(paracaption, cs.FieldName, StringComparison.OrdinalIgnoreCase))
                    return (DBDataType)cs.DataType;
            }

            return DBDataType.String;
        }
        #endregion

        #region Utility Method

        #region Pivot as Variables

        /// <summary>
        /// //when pivot as variables and not mutiSelect,the pivot contains system variables(ch)
        /// </summary>
        private void ProcessSystemParamForPivot()
        {
            // Maps each distinct first value of a pivot found in Data.Pivots to itself, so two
            // pivots holding "@usertoday" share one entry. ProcessSystemParam receives the
            // dictionary, and the processed values are read back from it afterwards.
            var vchToVal = new Dictionary<string, string>();
            foreach (var c in _pivotValues)
            {
                if (c.PValue.Count == 0)
                {
                    continue;
                }
                var cp = CheckPivotOrParam(c.PivotValue);
                if (cp != null)
                {
                    if (c.PValue[0] != null && !vchToVal.ContainsKey(c.PValue[0]))
                        vchToVal.Add(c.PValue[0], c.PValue[0]);
                }
            }

            // A static assignment, shared by every user of FiltersHelper in the process.
            FiltersHelper.CurrentUserIID = UserIID; //格式化系统参数USERTODAY，USERMONTHSTART

            // With a known user, processing gets the user's time zone; otherwise the default
            // overload is used.
            if (User != null)
            {
                //用户毫秒单位时区
                String UserTimeZone = FICUtility.GetUserTimeZone(User.UserTimeZone);
                FiltersHelper.ProcessSystemParam(vchToVal, UserTimeZone);
            }
            else
                FiltersHelper.ProcessSystemParam(vchToVal);
            // Only values found in the dictionary are replaced.
            foreach (var val in _pivotValues)
            {
                string valAfterProcess = null;
                if (val.PValue.Count != 0 && val.PValue[0] != null && vchToVal.TryGetValue(val.PValue[0], out valAfterProcess))
                    val.PValue[0] = valAfterProcess;
            }
        }

        //when pivot as variables and not mutiSelect,the pivot contains @first @last @at @be
        private void ProcessFirstAndLast()
        {
            // Resolves @first/@last for data-source pivots after sorting their option table by the
            // pivot's sorts. Other pivots are left to FetchDefaultPivotValues, and an empty option
            // table throws.
            foreach (var val in _pivotValues)
            {
                if (val.PValue.Count > 0 && val.PValue[0] != null)
                {
                    // A substring test on the lowercased, trimmed value, so "@First+1" qualifies.
                    if (val.PValue[0].ToLower().Trim().Contains("@first") || val.PValue[0].ToLower().Trim().Contains("@last"))
                    {
                        var cp = CheckPivotOrParam(val.PivotValue);
                        if (cp != null && val.Pivot.UseDataSource == 1)
                        {
                            var dt = val.PivotResult.Table;
                            if (dt.Rows.Count <= 0)
                                throw FIError.Exception(1694961672, "VALRITRA_Exception_E0X65071008");//the pivot should have at least one element;
                            //需要按照排序条件排序，避免默认值取的不正确
                            if (cp.Sorts.Count > 0)
                            {
                                // SortPivotResult works on copies, so the pivot's own table keeps
                                // its order.
                                dt = SortPivotResult(dt, cp.Sorts, cp.Caption);
                            }

                            int index;
                            //取下拉树第一个叶子节点值
                            if (val.Pivot.OptionMode == EOptionMode.Tree && val.Pivot.IsTree)
                            {
                                if (dt.Columns.Contains("PID"))
                                {
                                    // Tree pivots index into the root rows (blank trimmed PID), as
                                    // in ResolvePivotDefaultValues. An index beyond the roots
                                    // falls back to the whole table.
                                    var lookups = dt.AsEnumerable().ToLookup(dr => dr["PID"] == null ? "" : dr["PID"].ToString().Trim());
                                    var _index = (lookups[""].Count()) - 1;
                                    index = FiltersHelper.GetFirstOrLastExpressResult(val.PValue[0], _index < 0 ? 0 : _index);
                                    if (lookups[""].Count() > index)
                                    {
                                        var id = lookups[""].ElementAt(index)["ID"];
                                        val.PValue[0] = id == null ? "" : id.ToString().TrimEnd();
                                    }
                                    else
                                    {
                                        val.PValue[0] = dt.Rows[index]["ID"].ToString();
                                    }

                                }
                                else
                                {
                                    index = FiltersHelper.GetFirstOrLastExpressResult(val.PValue[0], dt.Rows.Count - 1);
                                    // An index outside the table leaves the keyword in place.
                                    if (index >= 0 && index < dt.Rows.Count)
                                        val.PValue[0] = dt.Rows[index]["ID"] == null ? "" : dt.Rows[index]["ID"].ToString().TrimEnd();
                                }


                            }
                            else
                            {
                                index = FiltersHelper.GetFirstOrLastExpressResult(val.PValue[0], dt.Rows.Count - 1);
                                if (index >= 0 && index < dt.Rows.Count)
                                    val.PValue[0] = dt.Rows[index]["ID"] == null ? "" : dt.Rows[index]["ID"].ToString().TrimEnd();
                            }

                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns the plugin source rows for a field, limited by the user's special global and
        /// data-table filters on that field. Without rights the empty option layout is returned. A
        /// field with no plugin gives null, and a plugin that returns no data gives the empty
        /// layout.
        /// </summary>
        protected DataTable GetAvaliableSourceForXZPivot(string fieldName)
        {
            if (_filterHelper.UserPower == EDataTableAccessRightType.None)
                return CreateDataSourceTable();
            // Special field names are converted to the real column before the filters and data
            // source are looked up.
            string realFieldName = _filterHelper.ConvertSpecialFieldName(fieldName);

            List<ChartFilter> specialGlboalFilter = _filterHelper.GetSpecialFieldDTAndGlobalFilter(realFieldName, _filterHelper.ChartFixedFilter);
            var fieldDataSource = _filterHelper.GetFieldDataSource(realFieldName);
            if (fieldDataSource != null && !string.IsNullOrEmpty(fieldDataSource.PluginIID) && fieldDataSource.PluginIID != Guid.Empty.ToString())
            {
                LoadChartDataParameter cfg = new LoadChartDataParameter();
                if (cfg.Filter == null)
                    cfg.Filter = new FDataTableProviderFilter();

                cfg.Filter.IsAndLogical = true;
                var fTemp = _filterHelper.ConvertFixedFilterToDTFDPF(specialGlboalFilter);
                if (fTemp != null)
                    cfg.Filter.Items.Add(fTemp);

                string valFieldName = "";
                string fieldNames = "";
                string parentFieldName = "";
                // Inner sources use the ID, Name and PID columns; for other plugins the helper
                // reports their value, name and parent columns.
                if (new PluginManager().GetPluginStructure(fieldDataSource.PluginIID).IsInnerDataSource == 1)
                {
                    valFieldName = "ID";
                    fieldNames = "Name";
                    parentFieldName = "PID";
                }
                else
                {
                    _filterHelper.GetPluginDataImport(new Guid(fieldDataSource.PluginIID), ref valFieldName, ref fieldNames, ref parentFieldName);
                }
                // The filter is rewritten to target the plugin's value column before the source is
                // queried with it.
                _filterHelper.ReplaceFilterFieldName(fTemp, valFieldName);

                return dataSource.GetSourceData(fieldDataSource.PluginIID, fTemp) ?? CreateDataSourceTable();
            }
            return null;
        }

        #region AreTheyAllInIt
        /// <summary>
        /// True when some group key equals pid under the helper's CompareTwo for the given type; a
        /// linear scan over the keys.
        /// </summary>
        protected bool Contains(ILookup<object, object> children, object pid, DBDataType typ)
        {
            bool contains = false;
            foreach (var cd in children)
            {
                if (_filterHelper.CompareTwo(cd.Key, pid, typ) == 0)
                {
                    contains = true;
                    break;
                }
            }
            return contains;
        }

        protected bool Contains(List<object> children, object pid, DBDataType typ)
        {
            bool contains = false;
            foreach (var cd in children)
            {
                if (_filterHelper.CompareTwo(cd, pid, typ) == 0)
                {
                    contains = true;
                    break;
                }
            }
            return contains;
        }

        /// <summary>
        /// Collects every descendant of parentid, discards those that appear as keys of children,
        /// and checks that each remaining node is in removedIDList. A node with no remaining
        /// descendants yields true.
        /// </summary>
        protected bool AreAllLeaveOfTheNodeRemoved(object parentid, ILookup<object, object> children, List<object> removedIDList, DBDataType typ)
        {
            var allLeaves = _filterHelper.GetNodeAllChildren(parentid, children);
            allLeaves.RemoveAll(it =>
            {
                return Contains(children, it, typ);
            });
            bool areAllRemoved = true;
            foreach (var le in allLeaves)
            {
                if (!Contains(removedIDList, le, typ))
                {
                    areAllRemoved = false;
                    break;
                }
            }
            return areAllRemoved;
        }
        #endregion

        /// <summary>
        /// True for a null row or a table without columns. Otherwise it returns false as soon as
        /// one column's value is not a null reference.
        /// </summary>
        protected bool IsTheDataRowNull(DataRow dr, DataTable dt)
        {
            if (dr == null)
                return true;
            foreach (DataColumn dc in dt.Columns)
            {
                if (dr[dc.ColumnName] != null)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a DataView sort string from the sorts whose field exists in the table, in list
        /// order. "asc" in any case gives Asc and any other direction gives Desc. Sorts [Amount
        /// asc, Name desc, Other asc] on a table without an Other column give "Amount Asc,Name
        /// Desc".
        /// </summary>
        protected string GetDataTableSortString(DataTable inputeTable, List<ChartSort> CreateXSorts)
        {
            var m_Sort = "";
            if (CreateXSorts != null)
            {
                foreach (var ss in CreateXSorts)
                {
                    if (inputeTable.Columns.Contains(ss.SortField))
                    {
                        if (string.IsNullOrEmpty(m_Sort))
                        {
                            m_Sort += string.Format("{0} {1}", ss.SortField,
                                            ss.SortDirection.ToString().ToLower() == "asc" ? SortDirection.Asc : SortDirection.Desc);
                        }
                        else
                        {
                            m_Sort += string.Format(",{0} {1}", ss.SortField,
                                                    ss.SortDirection.ToString().ToLower() == "asc" ? SortDirection.Asc : SortDirection.Desc);
                        }
                    }
                }
            }
            return m_Sort;
        }


        /// <summary>
        /// First chart pivot with this field name, ignoring case, or null.
        /// </summary>
        protected ChartPivotStructure GetChartPivotStructureByField(string field)
        {
            foreach (ChartPivotStructure cps in Data.Pivots)
            {
                if (string.Equals(cps.FieldName, field, StringComparison.OrdinalIgnoreCase))
                    return cps;
            }

            return null;
        }

        /// <summary>
        /// Sorts by the first sort, then refines. Each further sort groups the current table by the
        /// previous sort's field only, sorts every group by the next field, and appends the groups
        /// in the order their keys first appear. With sorts Region then Name, rows stay grouped by
        /// Region and are ordered by Name inside each Region. With no sorts a plain copy is
        /// returned.
        /// </summary>
        protected DataTable SortPivotResult(DataTable dt, List<ChartSort> chtSort, string pivotCaption)
        {
            var dtTemp = dt;
            if (chtSort == null || chtSort.Count < 1)
                return dtTemp.Copy();
            foreach (var dc in dt.Columns)
            {
                if ((dc as DataColumn).Unique)
                    break;
            }
            var count = chtSort.Count;
            dtTemp = SortPivotResultTable(dtTemp, chtSort[0], pivotCaption);
            var prevField = chtSort[0].SortField;
            for (int i = 1; i < count; i++)
            {
                var fieldName = prevField;
                // ToLookup keeps keys in order of first appearance, which is the order the
                // previous pass produced.
                var groups = dtTemp.AsEnumerable().ToLookup(dr => dr[fieldName]);
                DataTable rowsInTheSameGroup = null;
                DataTable sortedGroup = null;
                var dtTemp2 = dtTemp.Clone();
                foreach (var g in groups)
                {
                    rowsInTheSameGroup = groups[g.Key].Any() ? groups[g.Key].CopyToDataTable() : dtTemp.Clone();
                    sortedGroup = SortPivotResultTable(rowsInTheSameGroup, chtSort[i], pivotCaption);
                    // Merge adds each sorted group's rows to the new table. Because the groups
                    // arrive in key order, the earlier sort is preserved.
                    dtTemp2.Merge(sortedGroup);
                }
                dtTemp = dtTemp2;
                prevField = chtSort[i].SortField;
            }

            return dtTemp;
        }

        /// <summary>
        /// Sorts a copy of the table by one sort. Sorting by "id" when the pivot's plugin reports
        /// integer IDs compares the text numerically, so "9" precedes "10" ascending, where a text
        /// sort puts "10" first. Sorting by "id" without a plugin GUID returns the copy unsorted.
        /// Every other field uses a DataView sort string.
        /// </summary>
        private DataTable SortPivotResultTable(DataTable oriDT, ChartSort cs, string pivotCaption)
        {
            var dt = oriDT.Copy();
            if (string.Equals(cs.SortField, "id", StringComparison.OrdinalIgnoreCase))
            {
                bool isFieldToBeChecked = true;
                var tmp = _filterHelper.GetPivotDataSourceID(Data, pivotCaption, out isFieldToBeChecked);
                if (tmp != Guid.Empty)
                {
                    if (new PluginManager().GetPluginStructure(tmp.ToString()).DSIDDataType == DBDataType.Integer)
                    {
                        bool asc = string.Equals(cs.SortDirection, "asc", StringComparison.OrdinalIgnoreCase);
                        // List.Sort is not stable, so rows with equal or non-numeric IDs may
                        // change their relative order.
                        var drs = dt.AsEnumerable().ToList();
                        drs.Sort((dr1, dr2) =>
                        {
                            return CompareDataRow(dr1, dr2, "id", asc);
                        });
                        // CopyToDataTable throws on an empty sequence, hence the count check.
                        if (drs.Count > 0)
                            dt = drs.CopyToDataTable();
                        return dt;
                    }
                    else
                    {
                        var sortString = String.Format("{0} {1}", cs.SortField, cs.SortDirection);
                        dt.DefaultView.Sort = sortString;
                        dt = dt.DefaultView.ToTable();
                    }
                }
            }
            else
            {
                var sortString = String.Format("{0} {1}", cs.SortField, cs.SortDirection);
                dt.DefaultView.Sort = sortString;
                dt = dt.DefaultView.ToTable();
            }

            return dt;
        }

        /// <summary>
        /// Compares a column's text in both rows as integers, with the sign flipped for descending.
        /// If either value is not an int, the rows compare equal.
        /// </summary>
        private int CompareDataRow(DataRow dr1, DataRow dr2, string colname, bool isAsc)
        {
            int result = 0;
            int index1, index2;
            if (int.TryParse(dr1[colname].ToString(), out index1) && int.TryParse(dr2[colname].ToString(), out index2))
            {
                if (index1 > index2)
                    result = 1;
                else if (index1 < index2)
                    result = -1;
                else
                    result = 0;
                if (!isAsc)
                    result = -1 * result;
            }
            return result;
        }

        #region DataSource relative
        /// <summary>
        /// Empty option-table layout: string ID, Name and PID, bool IsEnd, and bool HasData
        /// defaulting to false.
        /// </summary>
        protected internal System.Data.DataTable CreateDataSourceTable()
        {
            var dt = new DataTable()
            {
                Columns = 
                { 
                    { "ID" , typeof(string) }, 
                    { "Name" , typeof(string) }, 
                    { "PID" , typeof(string) }, 
                    { "IsEnd" , typeof(bool) } 
                }
            };
            dt.Columns.Add("HasData", typeof(bool)).DefaultValue = false;
            dt.Columns["HasData"].DefaultValue = false;
            return dt;
        }

        /// <summary>
        /// Extracts the first "{0…}" placeholder whose body contains no '0'. "Date: {0:yyyy-MM}"
        /// gives "{0:yyyy-MM}". A format with no such match, such as "{0:00}", is returned
        /// unchanged.
        /// </summary>
        protected string AnalyzeDateFormat(string format)
        {
            string rst = format;
            Regex reg = new Regex("{0[^0]*}");
            MatchCollection mts = reg.Matches(rst);
            if (mts.Count > 0)
            {
                rst = mts[0].Value;
            }
            return rst;
        }

        /// <summary>
        /// Reduces a pivot option table in place. With removeMaxPivot, rows past PivotValueMaxCount
        /// are dropped unless their formatted ID is a selected value; with hasLinkPivot, rows with
        /// data are moved to the front first. Then, for DateTime pivots with a real format, rows
        /// whose formatted ID repeats are removed, keeping the first.
        /// </summary>
        protected void DistinctPivotDataTable(DataTable dt, ChartPivotStructure pivotStructure, List<string> vals, bool removeMaxPivot, bool hasLinkPivot)
        {
            if (dt == null)
                return;
            var typ = (DBDataType)pivotStructure.DataType;
            var format = pivotStructure.Format;
            string val = "";
            DataRow dr = null;

            if (removeMaxPivot)
            {
                var dtCopy = dt.Copy();
                if (hasLinkPivot)
                {
                    DataView dv = dt.DefaultView;
                    dv.Sort = "HasData Desc";
                    dtCopy = dv.ToTable();
                }

                int max = FICParams.PivotValueMaxCount;

                // Selected values are formatted the same way as the IDs, so the membership test
                // compares like with like.
                var _pivotvals = FormatedString(vals, format, typ);
                // With a limit of 100 and 150 rows where the row at index 120 is selected, indexes
                // 149 down to 100 are visited and all but 120 are removed, leaving 101 rows.
                for (int i = dtCopy.Rows.Count - 1; i >= max; i--)
                {
                    dr = dtCopy.Rows[i];
                    val = CommonOperation.FormatedVal(ConvertValToSpecialType(dr["ID"], (DBDataType)pivotStructure.DataType), format, (DBDataType)pivotStructure.DataType);
                    if (!IsInPivotList(_pivotvals, val))
                        dtCopy.Rows.RemoveAt(i);
                }
                // The original table is cleared and refilled from the reduced copy, so callers
                // holding dt see the result.
                dt.Clear();
                for (int i = 0; i < dtCopy.Rows.Count; i++)
                {
                    dt.ImportRow(dtCopy.Rows[i]);
                }
                dt.AcceptChanges();
            }

            // Stops for an empty or "{0}" format and for any type other than DateTime; only
            // formatted dates can collapse several IDs into one value.
            if (string.IsNullOrEmpty(pivotStructure.Format) || string.Equals(pivotStructure.Format, "{0}"))
                return;
            if (typ != DBDataType.DateTime)
                return;
            val = "";
            var tdic = new Dictionary<string, DataRow>();
            var todelete = new List<DataRow>();
            // Only the first date placeholder of the format is used.
            format = AnalyzeDateFormat(pivotStructure.Format);
            foreach (DataRow item in dt.Rows)
            {
                // With "{0:yyyy-MM}", every day of one month formats alike, so only that month's
                // first row survives.
                val = CommonOperation.FormatedVal(ConvertValToSpecialType(item["ID"], (DBDataType)pivotStructure.DataType), format, (DBDataType)pivotStructure.DataType);

                // When DataType is 4 and the formatted value is not "@null", a parsable ID is
                // rewritten as "yyyy-MM-dd HH:mm:ss". Pivots without a data source also show the
                // formatted value as Name. Exceptions here are swallowed, so one bad row does not
                // stop deduplication.
                try
                {
                    DateTime dt1;
                    //日期时间类型转换
                    if (pivotStructure.DataType == 4 &&
                        !val.Equals("@null", StringComparison.OrdinalIgnoreCase) &&
                        DateTime.TryParse(item["ID"].ToString(), out dt1))
                    {
                        item["ID"] = dt1.ToString("yyyy-MM-dd HH:mm:ss");
                    }

                    if (pivotStructure.UseDataSource == 0)
                        item["Name"] = val;
                }
                catch { }
                // An empty formatted value is keyed as "@null", so all such rows collapse into
                // one.
                if (string.IsNullOrEmpty(val))
                    val = "@null";
                // Keys are compared ignoring case by a linear scan rather than by dictionary
                // lookup.
                if (ContainKey(tdic, val))
                {
                    todelete.Add(item);
                    continue;
                }
                else
                    tdic.Add(val, item);
            }

            foreach (var dr1 in todelete)
            {
                dt.Rows.Remove(dr1);
            }

        }

        private bool ContainKey(Dictionary<string, DataRow> tdic, string key)
        {
            var contains = false;
            foreach (var v in tdic)
            {
                if (string.Equals(key, v.Key, StringComparison.OrdinalIgnoreCase))
                {
                    contains = true;
                    break;
                }
            }
            return contains;
        }

        /// <summary>
        /// Formats every value with the pivot's format and type, keeping the order.
        /// </summary>
        private List<string> FormatedString(List<string> vals, string format, DBDataType typ)
        {
            List<string> results = new List<string>();
            var valTemp = "";
            foreach (string val in vals)
            {
                valTemp = CommonOperation.FormatedVal(val, format, typ);
                results.Add(valTemp);
            }
            return results;
        }

        private bool IsInPivotList(List<string> vals, string val)
        {
            bool isIn = false;
            foreach (var _temVal in vals)
            {
                if (string.Equals(_temVal, val, StringComparison.OrdinalIgnoreCase))
                {
                    isIn = true;
                    break;
                }
            }
            return isIn;
        }

        protected object ConvertValToSpecialType(object val, DBDataType typ)
        {
            object val2 = val;
            if ((typ != DBDataType.String) && (val2 != null) && string.Equals(val2.ToString(), "@null", StringComparison.OrdinalIgnoreCase))
                return null;
            switch (typ)
            {
                case DBDataType.Boolean:

                    bool boolTemp;
                    if (bool.TryParse(val.ToString(), out boolTemp))
                        val2 = boolTemp;
                    break;
                case DBDataType.DateTime:
                    DateTime dtTemp;
                    if (DateTime.TryParse(val.ToString(), out dtTemp))
                        val2 = dtTemp;
                    break;
                case DBDataType.Decimal:
                    float flTemp;
                    if (float.TryParse(val.ToString(), out flTemp))
                        val2 = flTemp;
                    break;
                case DBDataType.GUID:
                    Guid gTemp;
                    if (Guid.TryParse(val.ToString(), out gTemp))
                        val2 = gTemp;
                    break;
                case DBDataType.Integer:
                    int iTemp;
                    if (int.TryParse(val.ToString(), out iTemp))
                        val2 = iTemp;
                    break;
            }
            return val2;
        }

        /// <summary>
        /// Enforces record limits in place. A positive MaxRecCount at or below ChartMaxRecords
        /// trims the table to that many rows. A larger MaxRecCount, or none at all, checks only the
        /// global limit; exceeding it clears the rows and sets this error code. With a global limit
        /// of 5000: MaxRecCount 100 and 250 rows keeps 100; MaxRecCount 8000 and 6000 rows clears
        /// the table.
        /// </summary>
        protected void ProcessLastRecords(DataTable rsdDT, ChartResultData result)
        {
            if (Data.MaxRecCount > 0)
            {
                if (Data.MaxRecCount > FICParams.ChartMaxRecords)
                {
                    if (rsdDT.Rows.Count > FICParams.ChartMaxRecords)
                    {
                        result.ErrorCode = 1694961681;
                        rsdDT.Rows.Clear();
                    }
                    return;
                }
                // Removing from the end keeps indexes valid while trimming.
                for (int i = rsdDT.Rows.Count - 1; i >= Data.MaxRecCount; i--)
                    rsdDT.Rows.RemoveAt(i);
            }
            else
            {
                if (rsdDT.Rows.Count > FICParams.ChartMaxRecords)
                {
                    result.ErrorCode = 1694961681;
                    rsdDT.Rows.Clear();
                }
                return;
            }
        }

        /// <summary>
        /// The values double as indexes into _dataSources, from X at 0 to Y at 3.
        /// </summary>
        protected enum DataSourceType
        {
            X = 0,
            Z,
            Pivot,
            Y
        }

        /// <summary>
        /// Computes target values for a chart row. Each target row's X and pivot fields are
        /// formatted once. A query expands multi-valued pivot selections into every combination and
        /// finds the best matching target row for each, treating "@*" as a wildcard. Tree pivots
        /// without a direct row try their child values and sum what they find. Y fields are summed,
        /// and AddCount counts the rows behind a sum.
        /// </summary>
        protected internal class TargetDataComputer
        {
            #region Constructors

            public TargetDataComputer(DataTable targetData, List<ChartX> lstXFields
                , List<PivotInfo> lstPivotFields, List<string> targetYFields, Dictionary<string, DBDataType> fieldDBDataTyps)
            {
                _targetData = targetData;
                // The row set is captured once here; rows added to or removed from the table later
                // are not seen.
                _targetDataRows = _targetData.AsEnumerable().ToArray();
                _lstXFields = lstXFields;
                _lstPivotFields = lstPivotFields;
                _targetYFields = targetYFields;
                _fieldDBDataTyps = fieldDBDataTyps;
                InitTargetData();
            }
            #endregion

            #region Fields

            DataTable _targetData;
            DataRow[] _targetDataRows;
            List<ChartX> _lstXFields;
            List<PivotInfo> _lstPivotFields;
            List<string> _targetYFields;
            Dictionary<string, DBDataType> _fieldDBDataTyps;

            /// <summary>
            /// Cache of resolved combinations by GenKey, shared by every query on this instance;
            /// the keys join values only, without field names.
            /// </summary>
            Dictionary<string, TargetDataValue> _targetDataDic = new Dictionary<string, TargetDataValue>();
            /// <summary>
            /// Formatted pivot values, keyed by "field_value".
            /// </summary>
            Dictionary<string, string> _cachePivotValuesDic = new Dictionary<string, string>();
            /// <summary>
            /// Formatted X and pivot values of each target row, built by InitTargetData.
            /// </summary>
            Dictionary<DataRow, Dictionary<String, string>> _targetDataFormatedVals = new Dictionary<DataRow, Dictionary<string, string>>();

            /// <summary>
            /// Child values per field and parent value, filled on demand by GetPivotSubValues.
            /// </summary>
            Dictionary<string, Dictionary<string, List<string>>> _pivotSubValues = new Dictionary<string, Dictionary<string, List<string>>>();
            /// <summary>
            /// Option IDs grouped by trimmed PID, one lookup per pivot field.
            /// </summary>
            Dictionary<string, ILookup<string, string>> _pivotValuesGroup = new Dictionary<string, ILookup<string, string>>();

            /// <summary>
            /// Combination lists per field count, from GetBinaryGroupsByPriority.
            /// </summary>
            Dictionary<int, List<int[]>> _binaryGroupDic = new Dictionary<int, List<int[]>>();
            #endregion

            #region Public Method

            /// <summary>
            /// Returns a table with the target schema. It holds one row of summed target Y values,
            /// or no rows when some combination has no target data. count receives the number of
            /// target rows summed.
            /// </summary>
            public DataTable ComputeTargetData(DataRow row,ref int count)
            {
                
                DataTable r = _targetData.Clone();
                var singleXPivotVals = GetFieldFormatedVal(row);
                TargetDataValue tdv = ComputeTargetData(singleXPivotVals, _targetDataRows,ref count);
                if (tdv.TargetDataFlags == EMTargetData.HasTargetData)
                {
                    DataRow drTarget;
                    drTarget = r.NewRow();
                    foreach (var targetYF in _targetYFields)
                        drTarget[targetYF] = tdv.Val[targetYF];
                    r.Rows.Add(drTarget);
 
                }
                return r;
            }

            /// <summary>
            /// Every combination of the row's values must find target data; a single miss makes the
            /// whole result NoTargetData. Found values are summed under the key "Total", with the
            /// field columns taken from the first combination.
            /// </summary>
            private TargetDataValue ComputeTargetData(Dictionary<string, List<string>> singleXPivotVals, DataRow[] rows, ref int count)
            {
                List<Dictionary<string, string>> xpivotVals = ConvertFieldFormatedValList(singleXPivotVals);

                List<TargetDataValue> lstTdv = new List<TargetDataValue>();
                TargetDataValue tdv;
                bool hasTargetData = false;
                foreach (var xpvals in xpivotVals)
                {
                    tdv = GetTargetDataValue(xpvals, rows);
                    if (tdv.TargetDataFlags == EMTargetData.NoTargetData)
                    {
                        hasTargetData = false;
                        break;
                    }
                    hasTargetData = true;
                    lstTdv.Add(tdv);
                }
                TargetDataValue ret;
                if (!hasTargetData)
                {
                    ret = new TargetDataValue();
                    ret.TargetDataFlags = EMTargetData.NoTargetData;
                }
                else
                {
                    ret = AddTargetDataValue("Total", lstTdv, xpivotVals[0]);
                }
                tdv = ret;
                // A NoTargetData result still reports AddCount 1, set by the TargetDataValue
                // constructor.
                count = tdv.AddCount;
                return tdv;
            }

            /// <summary>
            /// Returns target Y values for the given field selections, or an empty dictionary when
            /// there is no target data. MonthAverage fields are divided by the number of rows
            /// summed, with 0 treated as 1. Two monthly targets summing to 300 with AddCount 2 give
            /// 150.
            /// </summary>
            public Dictionary<string, decimal> GetTargetData(Dictionary<string, List<string>> singleXPivotVals, Dictionary<string, ChartY> targetYs)
            {
                int count=0;
                TargetDataValue tdv = ComputeTargetData(singleXPivotVals, _targetDataRows,ref count);
                count = count == 0 ? 1 : count;
                Dictionary<string, decimal> dicTargetData = new Dictionary<string, decimal>();
                if (tdv.TargetDataFlags == EMTargetData.HasTargetData)
                {
                    decimal v;
                    foreach (var targetYF in _targetYFields)
                    {
                        v = Convert.ToDecimal(tdv.Val[targetYF]);
                        if (targetYs[targetYF].CalcYType == CalcYTypeOption.MonthAverage)
                            dicTargetData.Add(targetYF, (v / count));
                        else
                            dicTargetData.Add(targetYF, v);
                    }
                }
                return dicTargetData;
            }

            #endregion

            #region Private Method

            /// <summary>
            /// X fields come first. A pivot is added only when it is a field pivot (stored under
            /// TargetFieldName) or when its field is not already an X field, so each ordinary pivot
            /// key appears once.
            /// </summary>
            private void InitTargetData()
            {
                string val = "";
                string fieldName = "";
                Dictionary<string, string> fieldFormatedVals;
                foreach (var row in _targetDataRows)
                {
                    fieldFormatedVals = new Dictionary<string, string>();
                    foreach (var bcs in _lstXFields)
                    {
                        val = GetFormatedVal(row[bcs.FieldName], _fieldDBDataTyps[bcs.FieldName], bcs.Format);
                        fieldFormatedVals.Add(bcs.FieldName, val);
                    }
                    foreach (var pi in _lstPivotFields)
                    {
                        if (pi.Pivot.IsFieldPivot != 0 || !fieldFormatedVals.ContainsKey(pi.Pivot.FieldName))
                        {
                            fieldName = pi.Pivot.IsFieldPivot == 0 ? pi.Pivot.FieldName : pi.Pivot.TargetFieldName;
                            val = GetFormatedVal(row[fieldName], _fieldDBDataTyps[fieldName], pi.Pivot.Format);
                            fieldFormatedVals.Add(fieldName, val);
                        }
                    }
                    _targetDataFormatedVals.Add(row, fieldFormatedVals);
                }
            }

            /// <summary>
            /// Resolves one value combination, cached by key. A matching row, exact or with "@*"
            /// wildcards, is used directly when none of its wildcard fields is an expandable tree
            /// pivot. Otherwise the expandable fields are solved: the other fields must still
            /// match, and combinations that replace expandable values by their children are tried
            /// in priority order until one yields data.
            /// </summary>
            private TargetDataValue GetTargetDataValue(Dictionary<string, string> xpvals, DataRow[] rows)
            {
                TargetDataValue tdv;
                string key = GenKey(xpvals);
                if (_targetDataDic.TryGetValue(key, out tdv))
                    return tdv;
                tdv = new TargetDataValue();
                tdv.Key = key;
                var match_row_field_matched_val = GetMatchedRows(xpvals, rows);
                var needSolvedFields = new List<string>();
                Dictionary<string, string> matchedRow;
                DataRow exist;
                if (match_row_field_matched_val.Count > 0)
                {
                    matchedRow = new Dictionary<string, string>();
                    // With several matches the most specific row is chosen, and that row's
                    // formatted values, not the query's, are checked for "@*".
                    exist = GetExtremMatchedRows(match_row_field_matched_val, matchedRow);

                    foreach (var item in matchedRow)
                    {
                        if (string.Equals(item.Value, "@*"))
                        {
                            needSolvedFields.Add(item.Key);
                        }
                    }
                    // Only tree, non-field pivots whose value has children, or whose value is
                    // "@all", stay in the list.
                    DetermineIfThePivotNeedSolved(needSolvedFields, xpvals);

                    if (needSolvedFields.Count <= 0)
                    {
                        tdv.Key = key;
                        tdv.TargetDataFlags = EMTargetData.HasTargetData;
                        tdv.Val = exist;
                        tdv.AddCount =1;
                        _targetDataDic.Add(key, tdv);
                        return tdv;
                    }
                }
                else
                {
                    // With no matching row, every queried field becomes a candidate for expansion.
                    matchedRow = xpvals;
                    foreach (var item in matchedRow)
                    {
                        needSolvedFields.Add(item.Key);
                    }

                    DetermineIfThePivotNeedSolved(needSolvedFields, xpvals);
                    if (needSolvedFields.Count <= 0)
                    {
                        tdv.Key = key;
                        tdv.TargetDataFlags = EMTargetData.NoTargetData;
                        _targetDataDic.Add(key, tdv);
                        return tdv;
                    }
                }
                // The fields not being expanded are the queried fields minus those to expand. The
                // expansion list is sorted so that BinarySearch, which uses the same default
                // comparer, can test membership.
                var needNoSolvedFields = xpvals.Select(r => r.Key).ToList();
                needSolvedFields.Sort();
                needNoSolvedFields.RemoveAll(s => needSolvedFields.BinarySearch(s) >= 0);
                List<DataRow> matchedRows = new List<DataRow>();

                // Narrows the rows to those matching every field that is not expanded. If any such
                // field matches nothing, the combination has no target data.
                if (!NoSolvedFieldValueIsInTargetData(xpvals, needNoSolvedFields, rows, matchedRows))
                {
                    tdv.TargetDataFlags = EMTargetData.NoTargetData;
                    _targetDataDic.Add(key, tdv);
                    return tdv;
                }

                // Fields whose child values occur in the remaining rows are tried first.
                List<string> adjustedNeedSolvedFields = AdjustSolvedFieldSort(needSolvedFields, xpvals, matchedRows.ToArray());

                var bGroups = GetBinaryGroupsByPriority(adjustedNeedSolvedFields.Count);

                bool hasTargetData = false;
                // The first combination with data wins, and combinations expanding fewer fields
                // are tried before those expanding more.
                foreach (var it in bGroups)
                {
                    tdv = ComputeXPivotTargedDataAfterSolved(key, it, adjustedNeedSolvedFields, xpvals, matchedRows.ToArray());
                    if (tdv.TargetDataFlags == EMTargetData.HasTargetData)
                    {
                        hasTargetData = true;
                        break;
                    }
                }
                if (!hasTargetData)
                {
                    tdv.TargetDataFlags = EMTargetData.NoTargetData;
                }
                _targetDataDic.Add(key, tdv);
                return tdv;
            }

            /// <summary>
            /// Filters rows field by field: each field keeps the candidates whose formatted value
            /// equals the query value, ignoring case, or is "@*". The next field works on what
            /// remains. It stops at the first field with no hit and returns false; on success the
            /// surviving rows are appended to matchedRows. An empty field list lets every row
            /// survive.
            /// </summary>
            private bool NoSolvedFieldValueIsInTargetData(Dictionary<string, string> xpvals, List<string> noNeedSolved, DataRow[] rows, List<DataRow> matchedRows)
            {
                bool allFound = true;
                string val = "";
                Dictionary<string, string> fieldFormatedVals;
                List<DataRow> candidates = rows.ToList();
                List<DataRow> found;
                foreach (var field in noNeedSolved)
                {
                    val = xpvals[field];
                    bool isFound = false;
                    found = new List<DataRow>();
                    foreach (var row in candidates)
                    {
                        fieldFormatedVals = _targetDataFormatedVals[row];
                        if (string.Equals(fieldFormatedVals[field], val, StringComparison.OrdinalIgnoreCase)
                            || string.Equals(fieldFormatedVals[field], "@*", StringComparison.OrdinalIgnoreCase))
                        {
                            isFound = true;
                            found.Add(row);
                        }
                    }
                    if (!isFound)
                    {
                        allFound = false;
                        break;
                    }
                    candidates = found;
                }
                if (allFound)
                {
                    foreach (var row in candidates)
                        matchedRows.Add(row);
                }
                return allFound;
            }

            /// <summary>
            /// Moves fields whose child values appear in the given rows to the front, in reverse of
            /// their list order, and keeps the others after them. It removes the moved fields from
            /// needSolvedFields, changing the caller's list. A single field is returned as the same
            /// list. For [Region, Product] where only Product's children appear, the result is
            /// [Product, Region].
            /// </summary>
            private List<string> AdjustSolvedFieldSort(List<string> needSolvedFields, Dictionary<string, string> xpvals, DataRow[] rows)
            {
                if (needSolvedFields.Count == 1)
                    return needSolvedFields;
                List<string> adjusted = new List<string>();
                Dictionary<string, string> fieldFormatedVals;
                PivotInfo pi;
                List<string> subValues;
                bool found;
                for (int i = needSolvedFields.Count - 1; i >= 0; i--)
                {
                    string field = needSolvedFields[i];
                    pi = GetPivotInfoByFieldName(field);
                    if (pi == null)
                        continue;
                    subValues = GetPivotSubValues(pi, xpvals[field]);
                    found = false;
                    foreach (var row in rows)
                    {
                        fieldFormatedVals = _targetDataFormatedVals[row];
                        foreach (var sub in subValues)
                        {
                            if (string.Equals(sub, fieldFormatedVals[field], StringComparison.OrdinalIgnoreCase))
                            {
                                found = true;
                                break;
                            }
                        }
                        if (found)
                            break;
                    }
                    if (found)
                    {
                        adjusted.Add(field);
                        needSolvedFields.RemoveAt(i);
                    }
                }
                adjusted.AddRange(needSolvedFields);
                return adjusted;
            }

            /// <summary>
            /// Builds the value lists for one combination. Fields marked 1 in it are replaced by
            /// their child values; a marked field without a PivotInfo is left out entirely, and all
            /// other fields keep their single value. Each resulting combination is resolved
            /// recursively, those without data are skipped, and the rest are summed under key.
            /// </summary>
            private TargetDataValue ComputeXPivotTargedDataAfterSolved(string key, int[] it, List<string> needSolvedFields, Dictionary<string, string> matchedRowDic, DataRow[] rows)
            {
                var fieldVals = new Dictionary<string, List<string>>();
                List<string> vals;
                PivotInfo pi;
                int index = 0;
                foreach (var item in matchedRowDic)
                {
                    vals = new List<string>();
                    index = needSolvedFields.IndexOf(item.Key);
                    if (index >= 0 && it[index] == 1)
                    {
                        pi = GetPivotInfoByFieldName(item.Key);
                        if (pi != null)
                        {
                            vals = GetPivotSubValues(pi, matchedRowDic[item.Key]);
                            fieldVals.Add(item.Key, vals);
                        }
                    }
                    else
                    {
                        fieldVals.Add(item.Key, vals);
                        vals.Add(matchedRowDic[item.Key]);
                    }
                }
                var xpivotVals = ConvertFieldFormatedValList(fieldVals);
                var tdvList = new List<TargetDataValue>();
                TargetDataValue tdv;
                foreach (var xpvals in xpivotVals)
                {
                    tdv = GetTargetDataValue(xpvals, rows);
                    if (tdv != null && tdv.TargetDataFlags != EMTargetData.NoTargetData)
                        tdvList.Add(tdv);
                }
                TargetDataValue ret = new TargetDataValue();
                // Unlike the top level, some child combinations may lack data here; the result is
                // NoTargetData only when none is found.
                if (tdvList.Count > 0)
                    ret = AddTargetDataValue(key, tdvList, matchedRowDic);
                else
                    ret.TargetDataFlags = EMTargetData.NoTargetData;
                ret.Key = key;
                return ret;
            }

            /// <summary>
            /// Sums the Y fields of the given results into a new row of the target schema, after
            /// copying the matched field values into their columns. Unparsable or DBNull values
            /// count as 0. AddCount ends as the sum of the children's counts: starting from 1,
            /// children with 1 and 2 give 1+1+2-1 = 3.
            /// </summary>
            private TargetDataValue AddTargetDataValue(string key, List<TargetDataValue> tdvList, Dictionary<string, string> matchedRowDic)
            {
                TargetDataValue ret = new TargetDataValue();
                if (tdvList.Count <= 0)
                {
                    ret.TargetDataFlags = EMTargetData.NoTargetData;
                    return ret;
                }
                DataRow drTarget = _targetData.NewRow();
                foreach (var item in matchedRowDic)
                {
                    drTarget[item.Key] = item.Value;
                }
                decimal targetVal1, targetVal2;
                targetVal1 = 0;
                targetVal2 = 0;
                foreach (var tdv in tdvList)
                {
                    foreach (var targetYF in _targetYFields)
                    {
                        decimal.TryParse(drTarget[targetYF].ToString(), out targetVal1);
                        decimal.TryParse(tdv.Val[targetYF].ToString(), out targetVal2);
                        drTarget[targetYF] = targetVal1 + targetVal2;
                    }
                    ret.AddCount = ret.AddCount + tdv.AddCount;
                }
                if (tdvList.Count > 0)
                {
                    ret.AddCount = ret.AddCount - 1;
                }
                ret.Key = key;
                ret.Val = drTarget;
                ret.TargetDataFlags = EMTargetData.HasTargetData;
                return ret;
            }

            private List<string> GetPivotSubValues(PivotInfo pi, string val)
            {
                var hasGotIndex = true;

                Dictionary<string, List<string>> pivotSubs = null;
                List<string> valList = null;

                var fieldName = pi.Pivot.IsFieldPivot == 0 ? pi.Pivot.FieldName : pi.Pivot.TargetFieldName;
                if (!_pivotSubValues.TryGetValue(fieldName, out pivotSubs))
                {
                    pivotSubs = new Dictionary<string, List<string>>();
                    _pivotSubValues.Add(fieldName, pivotSubs);
                    hasGotIndex = false;
                }
                else if (!pivotSubs.TryGetValue(val, out valList))
                {
                    hasGotIndex = false;
                }
                if (!hasGotIndex)
                {
                    valList = new List<string>();
                    pivotSubs.Add(val, valList);
                    ILookup<string, string> pivotValues;
                    if (!_pivotValuesGroup.TryGetValue(fieldName, out pivotValues))
                    {
                        pivotValues = pi.PivotResult.Table.AsEnumerable().ToLookup(
                            r => Convert.ToString(r["PID"]).TrimEnd(),
                            r => Convert.ToString(r["ID"]).TrimEnd()
                        );
                        _pivotValuesGroup.Add(fieldName, pivotValues);
                    }
                    var valTemp = "";
                    if (!string.Equals(val, "@all", StringComparison.OrdinalIgnoreCase))
                        valTemp = val;

                    foreach (var g in pivotValues)
                    {
                        if (string.Equals(g.Key, valTemp, StringComparison.OrdinalIgnoreCase))
                        {
                            string formatedVal = "";
                            foreach (var v in pivotValues[g.Key])
                            {
                                formatedVal = GetPivotFormatedVal(v, fieldName, (DBDataType)pi.Pivot.DataType, pi.Pivot.Format);
                                valList.Add(formatedVal);
                            }
                            break;
                        }
                    }
                }

                return valList;
            }

            /// <summary>
            /// First pivot whose FieldName equals field, ignoring case; TargetFieldName is not
            /// consulted.
            /// </summary>
            private PivotInfo GetPivotInfoByFieldName(string field)
            {
                PivotInfo rst = null;
                foreach (PivotInfo pi in _lstPivotFields)
                {
                    if (string.Equals(pi.Pivot.FieldName, field, StringComparison.OrdinalIgnoreCase))
                    {
                        rst = pi;
                        break;
                    }
                }
                return rst;
            }

            /// <summary>
            /// Returns every 0/1 array of the given length except all zeros, ordered by how many
            /// ones it holds. For equal counts, arrays with ones earlier come first. For 2 the
            /// result is [1,0], [0,1], [1,1]. Results are cached per length, and the cached list is
            /// returned to every caller.
            /// </summary>
            private List<int[]> GetBinaryGroupsByPriority(int number)
            {
                List<int[]> tmp;
                if (_binaryGroupDic.TryGetValue(number, out tmp))
                {
                    return tmp;
                }
                tmp = new List<int[]>();
                List<int[]> tmpTmp = new List<int[]>();


                int[] tempinttmp;
                // Each pass doubles the list by appending 0 and then 1 to every array: length 1
                // gives [0],[1], and length 2 gives [0,0],[0,1],[1,0],[1,1].
                for (var i = 1; i <= number; i++)
                {
                    if (tmp.Count <= 0)
                    {
                        tempinttmp = new int[1]; tempinttmp[0] = 0;
                        tmp.Add(tempinttmp);
                        tempinttmp = new int[1]; tempinttmp[0] = 1;
                        tmp.Add(tempinttmp);
                    }
                    else
                    {
                        tmpTmp = new List<int[]>();
                        foreach (var item in tmp)
                        {
                            tempinttmp = new int[i]; for (int j = 0; j < item.Length; j++) tempinttmp[j] = item[j];
                            tempinttmp[i - 1] = 0; tmpTmp.Add(tempinttmp);
                            tempinttmp = new int[i]; for (int j = 0; j < item.Length; j++) tempinttmp[j] = item[j];
                            tempinttmp[i - 1] = 1; tmpTmp.Add(tempinttmp);
                        }
                        tmp.Clear();
                        tmp.AddRange(tmpTmp);
                    }
                }
                for (int i = tmp.Count - 1; i >= 0; i--)
                {
                    bool allZero = true;
                    foreach (var item in tmp[i])
                    {
                        if (item != 0)
                        {
                            allZero = false;
                            break;
                        }
                    }
                    if (allZero)
                        tmp.RemoveAt(i);
                }

                var bac = new CustomBinaryArrayComparer();

                tmp.Sort(bac);
                _binaryGroupDic.Add(number, tmp);
                return tmp;
            }

            /// <summary>
            /// n choose k, as a falling factorial over a factorial: for 4 and 2, top is 4·3 = 12
            /// and bottom is 2, giving 6. k must be at least 1, because for k = 0 the divisor is 0.
            /// </summary>
            private int GetCombinationNumber(int number, int subnumber)
            {
                var top = number;
                for (int i = 1; i < subnumber; i++)
                {
                    top = top * (number - i);
                }
                var bottom = subnumber;
                for (int i = 1; i < subnumber - 1; i++)
                {
                    bottom = bottom * (subnumber - i);
                }

                return top / bottom;
            }

            private void DetermineIfThePivotNeedSolved(List<string> needSolvedFields, Dictionary<string, string> xpvals)
            {
                List<string> mustNotSolved = new List<string>();
                bool catchException = false;
                for (int i = needSolvedFields.Count - 1; i >= 0; i--)
                {
                    catchException = false;
                    // A key absent from xpvals throws KeyNotFoundException; the catch turns that
                    // into a removal.
                    try
                    {
                        if (string.Equals(xpvals[needSolvedFields[i]], "@all", StringComparison.OrdinalIgnoreCase))
                            continue;
                    }
                    catch
                    {
                        catchException = true;
                    }
                    var pivotinfo = GetPivotInfoByFieldName(needSolvedFields[i]);
                    if ((pivotinfo == null || pivotinfo.Pivot.IsFieldPivot != 0 || pivotinfo.Pivot.OptionMode != EOptionMode.Tree) || catchException)
                    {
                        mustNotSolved.Add(needSolvedFields[i]);
                        continue;
                    }
                    ILookup<string, string> pivotValues;
                    if (!_pivotValuesGroup.TryGetValue(needSolvedFields[i], out pivotValues))
                    {
                        pivotValues = pivotinfo.PivotResult.Table.AsEnumerable().ToLookup(
                            r => Convert.ToString(r["PID"]).TrimEnd(),
                            r => Convert.ToString(r["ID"]).TrimEnd()
                        );
                        _pivotValuesGroup.Add(pivotinfo.Pivot.FieldName, pivotValues);
                    }
                    catchException = false;
                    foreach (var g in pivotValues)
                    {
                        if (string.Equals(g.Key, xpvals[needSolvedFields[i]], StringComparison.OrdinalIgnoreCase))
                        {
                            if (!pivotValues[g.Key].Any())
                                break;
                            catchException = true;
                            break;
                        }
                    }
                    if (!catchException)
                        mustNotSolved.Add(needSolvedFields[i]);
                }

                foreach (var mns in mustNotSolved)
                {
                    needSolvedFields.Remove(mns);
                }
            }

            /// <summary>
            /// A row matches when, for every queried field, its formatted value is exactly "@*" or
            /// equals the query value, ignoring case. The row's formatted values are returned with
            /// it.
            /// </summary>
            private Dictionary<DataRow, Dictionary<string, string>> GetMatchedRows(Dictionary<string, string> xpvals, DataRow[] rows)
            {
                var rst = new Dictionary<DataRow, Dictionary<string, string>>();
                Dictionary<string, string> fieldFormatedVals;
                foreach (var row in rows)
                {
                    fieldFormatedVals = _targetDataFormatedVals[row];
                    bool isRowMatched = true;
                    foreach (var xp in xpvals)
                    {
                        if (!string.Equals(fieldFormatedVals[xp.Key], "@*") && !string.Equals(fieldFormatedVals[xp.Key], xp.Value, StringComparison.OrdinalIgnoreCase))
                        {
                            isRowMatched = false;
                            break;
                        }
                    }
                    if (isRowMatched)
                    {
                        rst.Add(row, fieldFormatedVals);
                    }
                }
                return rst;
            }

            /// <summary>
            /// Picks one row. First it keeps the rows with the fewest "@*" values. If several
            /// remain, for each field it drops rows with "@*" there, unless that would drop them
            /// all, and then takes the first. Rows {East, @*} and {@*, @*} have one and two
            /// wildcards, so the first wins. Its formatted values are copied into matchedRows.
            /// </summary>
            private DataRow GetExtremMatchedRows(Dictionary<DataRow, Dictionary<string, string>> rowList, Dictionary<string, string> matchedRows)
            {
                DataRow rst = null;
                if (rowList.Count == 1)
                {
                    rst = rowList.Keys.ElementAt<DataRow>(0);
                    foreach (var item in rowList.Values.ElementAt<Dictionary<string, string>>(0))
                    {
                        matchedRows.Add(item.Key, item.Value);
                    }
                    return rst;
                }
                Dictionary<DataRow, int> c = new Dictionary<DataRow, int>();
                int targetCount = 0;
                int min = int.MaxValue;
                foreach (var rs in rowList)
                {
                    targetCount = 0;
                    foreach (var item in rs.Value)
                    {
                        if (string.Equals(item.Value, "@*"))
                            targetCount++;
                    }
                    c.Add(rs.Key, targetCount);
                    if (min > targetCount)
                        min = targetCount;
                }
                foreach (var item in c)
                {
                    if (item.Value > min)
                        rowList.Remove(item.Key);
                }
                if (rowList.Count > 1)
                {
                    foreach (var key in rowList.Values.ElementAt<Dictionary<string, string>>(0).Select(r => r.Key)/*当字段枢纽没有看到含有@*的数据，需要把@*分组的数据也加入*/)
                    {
                        var tobeRemoved = new List<DataRow>();
                        foreach (var dr in rowList)
                        {
                            if (string.Equals(dr.Value[key], "@*"))
                            {
                                tobeRemoved.Add(dr.Key);
                            }
                        }
                        if (tobeRemoved.Count != rowList.Count)
                        {
                            for (int i = tobeRemoved.Count - 1; i >= 0; i--)
                                rowList.Remove(tobeRemoved[i]);
                        }
                    }
                }
                rst = rowList.Keys.ElementAt<DataRow>(0);
                foreach (var item in rowList.Values.ElementAt<Dictionary<string, string>>(0))
                {
                    matchedRows.Add(item.Key, item.Value);
                }
                return rst;
            }

            /// <summary>
            /// Joins the values in dictionary order with '_', without field names, so {Region:
            /// East, Product: A} gives "East_A". An empty first value is not followed by a
            /// separator.
            /// </summary>
            private string GenKey(Dictionary<string, string> xpvals)
            {
                string key = "";
                foreach (var xp in xpvals)
                {
                    key = string.IsNullOrEmpty(key) ? xp.Value : string.Format("{0}_{1}", key, xp.Value);
                }
                return key;
            }

            /// <summary>
            /// Expands per-field value lists into every combination, using the index strings from
            /// GenIndexList. {Region: [East, West], Product: [A]} gives {East, A} and {West, A}.
            /// The i-th index belongs to the i-th key because both walk the same dictionary.
            /// </summary>
            private List<Dictionary<string, string>> ConvertFieldFormatedValList(Dictionary<string, List<string>> singleXPivotVals)
            {
                List<Dictionary<string, string>> rst = new List<Dictionary<string, string>>();
                Dictionary<string, string> fieldFormatedVal;
                var keys = GenIndexList(singleXPivotVals);
                string[] vals;
                int idx;
                string k;
                foreach (var key in keys)
                {
                    vals = key.Split('_');

                    fieldFormatedVal = new Dictionary<string, string>();
                    for (int i = 0; i < vals.Length; i++)
                    {
                        idx = Convert.ToInt32(vals[i]);
                        k = singleXPivotVals.Keys.ElementAt<string>(i);

                        if (singleXPivotVals.Values.ElementAt<List<string>>(i).Count > 0)
                            fieldFormatedVal.Add(k, singleXPivotVals.Values.ElementAt<List<string>>(i)[idx]);
                    }
                    rst.Add(fieldFormatedVal);
                }
                return rst;
            }

            /// <summary>
            /// Builds index strings for the cartesian product, with later fields varying fastest.
            /// Lists of sizes 2 and 3 give six keys, "0_0" through "1_2".
            /// </summary>
            private List<string> GenIndexList(Dictionary<string, List<string>> keysDict)
            {
                List<string> keys = new List<string>();
                List<string> tmpKeys = null;
                foreach (var mkey in keysDict)
                {
                    if (keys.Count <= 0)
                    {
                        for (int i = 0; i < mkey.Value.Count; i++)
                        {
                            keys.Add(i.ToString());
                        }
                    }
                    else
                    {
                        tmpKeys = new List<string>();
                        foreach (var k_key in keys)
                        {
                            for (int i = 0; i < mkey.Value.Count; i++)
                            {
                                tmpKeys.Add(string.Format("{0}_{1}", k_key, i));
                            }
                        }
                        keys.Clear();
                        keys.AddRange(tmpKeys);
                    }
                }

                return keys;
            }

            /// <summary>
            /// Returns one formatted value per X field from the row and, for each pivot, every
            /// selected value formatted, keyed as in InitTargetData.
            /// </summary>
            protected Dictionary<string, List<string>> GetFieldFormatedVal(DataRow row)
            {
                Dictionary<string, List<string>> rst = new Dictionary<string, List<string>>();
                List<string> rstTemp;
                string val;
                foreach (var bcs in _lstXFields)
                {
                    rstTemp = new List<string>();
                    val = GetFormatedVal(row[bcs.FieldName], _fieldDBDataTyps[bcs.FieldName], bcs.Format);
                    rstTemp.Add(val);
                    rst.Add(bcs.FieldName, rstTemp);
                }
                foreach (var bcs in _lstPivotFields)
                {
                    if (bcs.Pivot.IsFieldPivot != 0 || !rst.ContainsKey(bcs.Pivot.FieldName))
                    {
                        rstTemp = new List<string>();
                        foreach (var pval in bcs.PivotValue.PValue)
                        {
                            val = GetPivotFormatedVal(pval, bcs.Pivot.FieldName, _fieldDBDataTyps[bcs.Pivot.FieldName], bcs.Pivot.Format);
                            rstTemp.Add(val);
                        }

                        rst.Add(bcs.Pivot.IsFieldPivot == 0 ? bcs.Pivot.FieldName : bcs.Pivot.TargetFieldName
                            , rstTemp);
                    }
                }
                return rst;

            }

            private string GetFormatedVal(object val, DBDataType typ, string format)
            {
                return CommonOperation.FormatedVal(ConvertValToSpecialType(val, typ), format, typ);
            }

            /// <summary>
            /// Cached by field and value only, so the first call's type and format decide the
            /// cached text for that pair.
            /// </summary>
            protected string GetPivotFormatedVal(string val, string field, DBDataType typ, string format)
            {
                string rst = "";
                var key = string.Format("{0}_{1}", field, val);
                if (!_cachePivotValuesDic.TryGetValue(key, out rst))
                {
                    rst = GetFormatedVal(val, typ, format);
                    _cachePivotValuesDic.Add(key, rst);
                }

                return rst;
            }

            private object ConvertValToSpecialType(object val, DBDataType typ)
            {
                object val2 = val;
                if ((typ != DBDataType.String) && (val2 != null) && string.Equals(val2.ToString(), "@null", StringComparison.OrdinalIgnoreCase))
                    return null;
                if (val == null)
                    return null;
                var strVal = val.ToString().TrimEnd();
                if (string.Equals(strVal, "@all", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(strVal, "@first", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(strVal, "@last", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(strVal, "@*", StringComparison.OrdinalIgnoreCase))
                    return val2;
                switch (typ)
                {
                    case DBDataType.Boolean:

                        bool boolTemp;
                        if (bool.TryParse(val.ToString(), out boolTemp))
                            val2 = boolTemp;
                        break;
                    case DBDataType.DateTime:
                        DateTime dtTemp;
                        if (DateTime.TryParse(val.ToString(), out dtTemp))
                            val2 = dtTemp;
                        break;
                    case DBDataType.Decimal:
                        float flTemp;
                        if (float.TryParse(val.ToString(), out flTemp))
                            val2 = flTemp;
                        break;
                    case DBDataType.GUID:
                        Guid gdTemp = Guid.Empty;
                        if (Guid.TryParse(val.ToString(), out gdTemp))
                            val2 = gdTemp;
                        break;
                    case DBDataType.Integer:
                        int iTemp;
                        if (int.TryParse(val.ToString(), out iTemp))
                            val2 = iTemp;
                        break;
                }
                return val2;
            }

            #region Comparer

            private enum EMTargetData
            {
                NoTargetData = 0,
                HasTargetData = 1
            }

            private class TargetDataValue
            {
                public string Key;
                public TargetDataValue()
                {
                    // AddCount starts at 1, so a single matched row counts once.
                    AddCount = 1;
                }
                public EMTargetData TargetDataFlags { get; set; }

                public DataRow Val { get; set; }

                public int AddCount { get; set; }
            }


            /// <summary>
            /// Sorts arrays with fewer ones first. For equal counts, at the first position where
            /// they differ, the array holding 1 comes first.
            /// </summary>
            private class CustomBinaryArrayComparer : IComparer<int[]>
            {
                #region IComparer<int[]> Members

                public int Compare(int[] a, int[] b)
                {
                    var t1 = Total(a);
                    var t2 = Total(b);
                    int ret = 0;
                    if (t1 < t2)
                    {
                        ret = -1;
                    }
                    else if (t1 > t2)
                    {
                        ret = 1;
                    }
                    else
                    {
                        for (int i = 0; i < a.Length; i++)
                        {
                            if (a[i] > b[i])
                            {
                                ret = -1;
                                break;
                            }
                            else if (a[i] < b[i])
                            {
                                ret = 1;
                                break;
                            }
                        }
                    }
                    return ret;
                }

                private int Total(int[] a)
                {
                    int ret = 0;
                    foreach (var item in a)
                    {
                        ret += item;
                    }
                    return ret;
                }
                #endregion
            }
            #endregion

            #endregion
        }

        protected internal class SortInfo
        {
            public string FieldName;

            public bool IsNumeric;

            public bool IsASC;

            public SortInfo(string fieldName, bool isAsc)
            {
                FieldName = fieldName;
                IsNumeric = false;
                IsASC = isAsc;
            }
        }

        protected internal class SpecialPivot : PivotInfo
        {
            public SpecialPivot(ChartPivotStructure pivotStruc, PivotValue pivotValue, PivotValueResult pivotResult)
                : base(pivotStruc, pivotValue, pivotResult)
            {
                FromDataSource = Pivot.UseDataSource == 1; //数据集或字段 from DataSource为true
                // Lowercased, so the keyword's case does not matter. A computed result that is not
                // an integer gives index 0.
                var val = PivotValue.PValue[0].ToLower();
                IsFirst = (val.Contains("@first"));
                int index;
                if (IsFirst)
                {
                    val = val.Replace("@first", "0");
                    if (!int.TryParse(tempUtils.Compute(val).ToString(), out index))
                        index = 0;
                    if (index < 0) index = 0;
                }
                else
                {
                    val = val.Replace("@last", "0");
                    if (!int.TryParse(tempUtils.Compute(val).ToString(), out index))
                        index = 0;
                    if (index > 0) index = 0;
                }
                Index = index;

                Pivot.Sorts.Sort(ChartSortComparison);
                foreach (var item in Pivot.Sorts)
                {
                    var isAsc = !item.SortDirection.Equals("desc", StringComparison.OrdinalIgnoreCase);
                    _sorts.Add(new SortInfo(item.SortField, isAsc));
                }
            }

            public bool IsFirst { get; private set; }

            public int Index { get; private set; }

            public bool FromDataSource { get; private set; }

            public bool IsNumeric { get; set; }

            private readonly List<SortInfo> _sorts = new List<SortInfo>();

            public List<SortInfo> Sorts { get { return this._sorts; } }
        }
        #endregion
        #endregion
    }
}
