using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders.ChartItems;
using FI.FIC.DataProviders.HelpClass;
using FI.FIC.DataProviders.ResolveConditionHelper;
using FI.FIC.Models;
using Newtonsoft.Json;

namespace FI.FIC.DataProviders.DataTableProvider
{
    /// <summary>
    /// What one user may see of one data table, and the filters that come from it.
    /// <para>
    /// Access: an admin (or no user at all, as for system loads) sees the whole table; any other
    /// user needs a data right on the table (given to the user, one of the user's groups, or a
    /// data table class holding it). The table's own filters (TableFilter rows with IsGlobal=0)
    /// and the global filters linked to its fields (IsGlobal=1, GlobalFilterID) then restrict the
    /// rows by the conditions and values given to the user and the user's groups
    /// (GlobalFilterManager). The values given to several of them are joined with "or"; different
    /// filters with "and". A filter for which the user is given nothing lets no row through. A
    /// global filter that the host supplies itself (FICHostEnvironment.GetSpecialGlobalFilters) is
    /// applied in memory (SpecialGlobalFilter) with the values the host gives for the user.
    /// </para>
    /// <para>
    /// Also: the chart's fixed filters and parameters, the system parameters (@CY, @USERTODAY,
    /// @CUserID, ...), "@first"/"@last" expressions, value checks by column type and tree
    /// (ID/PID) helpers used by the chart items.
    /// </para>
    /// </summary>
    public class FiltersHelper
    {
        /// <summary>Leaf field name that lets no row through (see FDataTableProviderFilter.CannotAccessAnything).</summary>
        internal const string CannotAccessField = "[CannotAccessDTOrGlobalFilter]";

        [ThreadStatic]
        private static Guid _currentUserIID;

        private readonly UserItem _user;
        private readonly Guid _objectIID;
        private readonly bool _objectIsChart;
        private readonly bool _ignoreUserFilter;
        private EDataTableAccessRightType? _userPower;
        private bool _analyzed;
        private FDataTableProviderFilter _dtAndGlobalFilter;

        #region constructors

        public FiltersHelper()
            : this(Guid.Empty, (DataTableStructure)null)
        {
        }

        public FiltersHelper(Guid userIID)
            : this(userIID, (DataTableStructure)null)
        {
        }

        public FiltersHelper(Guid userIID, Guid dataTableIID)
            : this(userIID, new DataTableManager().GetDataTableStructure(dataTableIID.ToString()))
        {
        }

        public FiltersHelper(Guid userIID, DataTableStructure dt)
            : this(userIID, dt, Guid.Empty, true, false)
        {
        }

        /// <param name="objectIID">The chart (or, when objectIsChart is false, the alert message) the table is read for.</param>
        /// <param name="objectIsChart">True when objectIID is a chart.</param>
        public FiltersHelper(Guid userIID, DataTableStructure dt, Guid objectIID, bool objectIsChart)
            : this(userIID, dt, objectIID, objectIsChart, false)
        {
        }

        /// <param name="ignoreUserFilter">True to read the whole table (as the system does, e.g. the source rows of an alert, which are filtered per receiver later).</param>
        public FiltersHelper(Guid userIID, DataTableStructure dt, Guid objectIID, bool objectIsChart, bool ignoreUserFilter)
            : this(userIID == Guid.Empty ? null : UserManager.GetUser(userIID.ToString()), userIID, dt, objectIID, objectIsChart, ignoreUserFilter)
        {
        }

        public FiltersHelper(UserItem user, DataTableStructure dt, Guid chartIID)
            : this(user, dt, chartIID, true)
        {
        }

        public FiltersHelper(UserItem user, DataTableStructure dt, Guid objectIID, bool objectIsChart)
            : this(user, user == null ? Guid.Empty : new Guid(user.IID), dt, objectIID, objectIsChart, false)
        {
        }

        private FiltersHelper(UserItem user, Guid userIID, DataTableStructure dt, Guid objectIID, bool objectIsChart, bool ignoreUserFilter)
        {
            _user = user;
            UserIID = userIID;
            DTStructure = dt;
            _objectIID = objectIID;
            _objectIsChart = objectIsChart;
            _ignoreUserFilter = ignoreUserFilter;
            UserDTAndGlobalFilter = new List<ChartFilter>();
            SpecialGlobalFilter = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            ListAllReationDataTableIID = new List<Guid>();
            ChartFixedFilter = new List<ChartFilter>();
        }

        #endregion

        #region properties

        /// <summary>
        /// The user whose system parameters (@CUserID, @USERTODAY, ...) ProcessSystemParam resolves;
        /// set before calling it (kept per thread).
        /// </summary>
        public static Guid CurrentUserIID
        {
            get { return _currentUserIID; }
            set { _currentUserIID = value; }
        }

        public Guid UserIID { get; private set; }

        public DataTableStructure DTStructure { get; private set; }

        /// <summary>The table and global filters of the user, as chart filters (filled by AnalyzeDTAndGlobalFilter).</summary>
        public List<ChartFilter> UserDTAndGlobalFilter { get; private set; }

        /// <summary>Host-supplied global filters: field name to the allowed values (lower case).</summary>
        public Dictionary<string, Dictionary<string, string>> SpecialGlobalFilter { get; private set; }

        /// <summary>The special (fleet) filters of the host, as SpecialGlobalFilter.</summary>
        public Dictionary<string, Dictionary<string, string>> SpecialFleetFilter
        {
            get { return SpecialGlobalFilter; }
        }

        /// <summary>Data tables whose user filters the data of this table depends on.</summary>
        public List<Guid> ListAllReationDataTableIID { get; private set; }

        /// <summary>The chart's fixed filters, as given to AnalyzeChartFixedFilter.</summary>
        public List<ChartFilter> ChartFixedFilter { get; private set; }

        /// <summary>The chart's fixed filters as a provider filter.</summary>
        public FDataTableProviderFilter FChartFixedFilter { get; private set; }

        internal EDataTableAccessRightType UserPower
        {
            get
            {
                if (!_userPower.HasValue)
                {
                    _userPower = GetUserPower();
                }
                return _userPower.Value;
            }
        }

        public bool CanAccessThisDT
        {
            get { return UserPower != EDataTableAccessRightType.None; }
        }

        private bool IsUnrestricted
        {
            get { return _ignoreUserFilter || UserIID == Guid.Empty || (_user != null && _user.UserIsAdminOrSuperAdmin); }
        }

        private bool HasTable
        {
            get { return DTStructure != null && !string.IsNullOrEmpty(DTStructure.IID) && DTStructure.IID != Guid.Empty.ToString(); }
        }

        #endregion

        #region access and user filters

        private EDataTableAccessRightType GetUserPower()
        {
            if (IsUnrestricted || !HasTable)
            {
                return EDataTableAccessRightType.FullAccess;
            }
            if (_user == null)
            {
                return EDataTableAccessRightType.None;
            }
            var manager = new OtherManager();
            List<string> tables = manager.GetDataTablePermissions(UserIID.ToString(), DBObjectType.User, false);
            tables.AddRange(manager.GetOtherDataTablePermissions(UserIID.ToString(), DBObjectType.User, false));
            if (!tables.Any(t => string.Equals(t, DTStructure.IID, StringComparison.OrdinalIgnoreCase)))
            {
                return EDataTableAccessRightType.None;
            }
            return GetTableFilters(DTStructure.IID).Count > 0 ? EDataTableAccessRightType.LimetedAccess : EDataTableAccessRightType.FullAccess;
        }

        /// <summary>A TableFilter row: an own filter of the table or the link of one of its fields to a global filter.</summary>
        private class TableFilterLink
        {
            public string IID;
            public string FieldName;
            public bool IsGlobal;
            public string GlobalFilterID;
            public string PluginID;
        }

        private class GivenValue
        {
            public string Condition;
            public string Value;
        }

        private static List<TableFilterLink> GetTableFilters(string dataTableIID)
        {
            DataTable tb = ManagerBase.FICDbAccess.GetDataTableBySQL(
                "select IID,FieldName,IsGlobal,GlobalFilterID,PluginID from TableFilter where DataTableID={0}", dataTableIID);
            return tb.Rows.Cast<DataRow>().Select(r => new TableFilterLink
            {
                IID = Convert.ToString(r["IID"]),
                FieldName = Convert.ToString(r["FieldName"]),
                IsGlobal = !Convert.IsDBNull(r["IsGlobal"]) && Convert.ToInt32(r["IsGlobal"]) != 0,
                GlobalFilterID = Convert.ToString(r["GlobalFilterID"]),
                PluginID = Convert.ToString(r["PluginID"])
            }).ToList();
        }

        /// <summary>The user and the user's groups, whose given values add up.</summary>
        private static List<KeyValuePair<string, DBObjectType>> GetGrantees(Guid userIID)
        {
            var list = new List<KeyValuePair<string, DBObjectType>>
            {
                new KeyValuePair<string, DBObjectType>(userIID.ToString(), DBObjectType.User)
            };
            List<string> groups = FICHostEnvironment.GetUserGroupIDByUserIID(userIID.ToString());
            if (groups != null)
            {
                list.AddRange(groups.Where(g => !string.IsNullOrEmpty(g)).Select(g => new KeyValuePair<string, DBObjectType>(g, DBObjectType.UserGroup)));
            }
            return list;
        }

        /// <summary>The conditions and values given to the user and groups, by global filter IID and by table filter IID.</summary>
        private static void GetGivenValues(Guid userIID, string dataTableIID, out Dictionary<string, List<GivenValue>> global, out Dictionary<string, List<GivenValue>> table)
        {
            global = new Dictionary<string, List<GivenValue>>(StringComparer.OrdinalIgnoreCase);
            table = new Dictionary<string, List<GivenValue>>(StringComparer.OrdinalIgnoreCase);
            foreach (var grantee in GetGrantees(userIID))
            {
                GlobalFilterAuthorize[] globals = grantee.Value == DBObjectType.User
                    ? GlobalFilterManager.GetGlobalFilterAuthorizeForUser(grantee.Key)
                    : GlobalFilterManager.GetGlobalFilterAuthorizeForGroup(grantee.Key);
                foreach (var g in globals ?? new GlobalFilterAuthorize[0])
                {
                    AddGiven(global, g.IID, g.FilterCondition, g.FilterValue);
                }
                if (!string.IsNullOrEmpty(dataTableIID))
                {
                    TableFilterAuthorize[] tables = grantee.Value == DBObjectType.User
                        ? GlobalFilterManager.GetTableFilterAuthorizeForUser(grantee.Key, dataTableIID)
                        : GlobalFilterManager.GetTableFilterAuthorizeForGroup(grantee.Key, dataTableIID);
                    foreach (var t in tables ?? new TableFilterAuthorize[0])
                    {
                        AddGiven(table, t.IID, t.FilterCondition, t.FilterValue);
                    }
                }
            }
        }

        private static void AddGiven(Dictionary<string, List<GivenValue>> dic, string iid, string condition, string value)
        {
            if (string.IsNullOrEmpty(iid) || (string.IsNullOrEmpty(condition) && string.IsNullOrEmpty(value)))
            {
                return;
            }
            List<GivenValue> list;
            if (!dic.TryGetValue(iid, out list))
            {
                list = new List<GivenValue>();
                dic.Add(iid, list);
            }
            list.Add(new GivenValue { Condition = condition, Value = value });
        }

        private static bool IsSpecialGlobalFilter(string filterIID)
        {
            var specials = FICHostEnvironment.GetSpecialGlobalFilters();
            return specials != null && specials.Any(s => string.Equals(s.IID, filterIID, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Reads the table and global filters of the user into UserDTAndGlobalFilter and
        /// SpecialGlobalFilter and returns them as one "and" group (empty when the user is not
        /// restricted). Without access the group lets no row through.
        /// </summary>
        public FDataTableProviderFilter AnalyzeDTAndGlobalFilter()
        {
            if (_analyzed)
            {
                return _dtAndGlobalFilter;
            }
            _analyzed = true;
            UserDTAndGlobalFilter.Clear();
            SpecialGlobalFilter.Clear();
            ListAllReationDataTableIID.Clear();
            var result = new FDataTableProviderFilter { IsAndLogical = true };
            _dtAndGlobalFilter = result;
            if (!HasTable || IsUnrestricted)
            {
                return result;
            }
            if (UserPower == EDataTableAccessRightType.None)
            {
                result.Items.Add(new FDataTableProviderFilter { FieldName = CannotAccessField });
                return result;
            }
            List<TableFilterLink> links = GetTableFilters(DTStructure.IID);
            if (links.Count == 0)
            {
                return result;
            }
            ListAllReationDataTableIID.Add(new Guid(DTStructure.IID));
            Dictionary<string, List<GivenValue>> global, table;
            GetGivenValues(UserIID, DTStructure.IID, out global, out table);
            foreach (TableFilterLink link in links)
            {
                if (string.IsNullOrEmpty(link.FieldName))
                {
                    continue;
                }
                if (link.IsGlobal && IsSpecialGlobalFilter(link.GlobalFilterID))
                {
                    object[] values = FICHostEnvironment.GetSpecialGlobalFilterValuesByUser(UserIID.ToString(), link.GlobalFilterID);
                    var allowed = new Dictionary<string, string>();
                    foreach (object v in values ?? new object[0])
                    {
                        string s = Convert.ToString(v, CultureInfo.InvariantCulture).ToLower();
                        if (!allowed.ContainsKey(s))
                        {
                            allowed.Add(s, s);
                        }
                    }
                    SpecialGlobalFilter[link.FieldName] = allowed;
                    continue;
                }
                List<GivenValue> given;
                (link.IsGlobal ? global : table).TryGetValue(link.IsGlobal ? link.GlobalFilterID : link.IID, out given);
                if (given == null || given.Count == 0)
                {
                    result.Items.Add(new FDataTableProviderFilter { FieldName = CannotAccessField });
                    continue;
                }
                var group = new FDataTableProviderFilter { IsAndLogical = false };
                for (int i = 0; i < given.Count; i++)
                {
                    var cf = new ChartFilter
                    {
                        ColumnName = link.FieldName,
                        OperationString = NormalizeCondition(given[i].Condition, given[i].Value),
                        FilterValue = ProcessSystemParam(given[i].Value ?? string.Empty, UserTimeZone),
                        LeftChar = i == 0 ? "(" : null,
                        RightChar = i == given.Count - 1 ? ")" : null,
                        JoinChar = i == given.Count - 1 ? "and" : "or"
                    };
                    UserDTAndGlobalFilter.Add(cf);
                    group.Items.Add(ConvertChartFilterToFDTPF(cf));
                }
                result.Items.Add(group);
            }
            if (UserDTAndGlobalFilter.Count > 0)
            {
                UserDTAndGlobalFilter[UserDTAndGlobalFilter.Count - 1].JoinChar = null;
            }
            return result;
        }

        /// <summary>
        /// The table and global filters of the user for an alert message, as a DataView row filter
        /// (empty when the user is not restricted). The host's special filters stay in
        /// SpecialFleetFilter.
        /// </summary>
        public string AnalyzeDTAndGlobalFilter(string messageID)
        {
            return ToRowFilter(AnalyzeDTAndGlobalFilter());
        }

        /// <summary>The host-supplied global filters of the user on the table, one "in" filter per field.</summary>
        public List<ChartFilter> GetAlertSpecialGlobalFilter(string userIID, string dataTableIID)
        {
            var result = new List<ChartFilter>();
            if (string.IsNullOrEmpty(userIID) || string.IsNullOrEmpty(dataTableIID) || dataTableIID == Guid.Empty.ToString())
            {
                return result;
            }
            foreach (TableFilterLink link in GetTableFilters(dataTableIID).Where(l => l.IsGlobal && IsSpecialGlobalFilter(l.GlobalFilterID)))
            {
                object[] values = FICHostEnvironment.GetSpecialGlobalFilterValuesByUser(userIID, link.GlobalFilterID) ?? new object[0];
                result.Add(new ChartFilter
                {
                    ColumnName = link.FieldName,
                    OperationString = "in",
                    FilterValue = string.Join(",", values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)).ToArray()),
                    JoinChar = "and"
                });
            }
            return result;
        }

        /// <summary>The values the user is given for the filters of the table, as text (part of cache keys).</summary>
        public static string GetUserGlobalFilterValue(Guid dataTableIID, Guid userIID)
        {
            if (userIID == Guid.Empty)
            {
                return string.Empty;
            }
            List<TableFilterLink> links = GetTableFilters(dataTableIID.ToString());
            if (links.Count == 0)
            {
                return string.Empty;
            }
            Dictionary<string, List<GivenValue>> global, table;
            GetGivenValues(userIID, dataTableIID.ToString(), out global, out table);
            var sb = new StringBuilder();
            foreach (TableFilterLink link in links)
            {
                List<GivenValue> given;
                (link.IsGlobal ? global : table).TryGetValue(link.IsGlobal ? link.GlobalFilterID : link.IID, out given);
                sb.Append(link.FieldName).Append(':');
                foreach (GivenValue g in given ?? new List<GivenValue>())
                {
                    sb.Append(g.Condition).Append(g.Value).Append(';');
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// What the user's table filter (key 0) and global filters (key 1) leave of a data source:
        /// the IDs given for filters on that data source, null when no filter is on it (no
        /// restriction), an empty list when a filter is on it and the user is given nothing. Used
        /// with PivotDataSourceHelper.GetSourceData.
        /// </summary>
        public Dictionary<int, List<string>> GetUserDTandGlobalFilter(Guid userIID, Guid dataTableIID, Guid pluginIID)
        {
            var result = new Dictionary<int, List<string>> { { 0, null }, { 1, null } };
            string dtIID = dataTableIID == Guid.Empty ? null : dataTableIID.ToString();
            List<TableFilterLink> links = dtIID == null ? new List<TableFilterLink>() : GetTableFilters(dtIID);
            Dictionary<string, List<GivenValue>> global, table;
            GetGivenValues(userIID, dtIID, out global, out table);
            var globalFilters = GlobalFilterManager.GetGlobalFilter() ?? new GlobalFilter[0];
            foreach (TableFilterLink link in links.Where(l => !l.IsGlobal && SameIID(l.PluginID, pluginIID)))
            {
                AddIDs(result, 0, table, link.IID);
            }
            foreach (GlobalFilter g in globalFilters.Where(g => SameIID(g.PluginID, pluginIID)))
            {
                if (dtIID != null && !links.Any(l => l.IsGlobal && string.Equals(l.GlobalFilterID, g.IID, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }
                AddIDs(result, 1, global, g.IID);
            }
            return result;
        }

        private static void AddIDs(Dictionary<int, List<string>> result, int key, Dictionary<string, List<GivenValue>> given, string filterIID)
        {
            if (result[key] == null)
            {
                result[key] = new List<string>();
            }
            List<GivenValue> values;
            if (given.TryGetValue(filterIID, out values))
            {
                foreach (GivenValue v in values)
                {
                    result[key].AddRange(SplitValues(v.Value).Where(s => !result[key].Contains(s)));
                }
            }
        }

        private static bool SameIID(string iid, Guid guid)
        {
            Guid g;
            return Guid.TryParse(iid, out g) && g == guid;
        }

        /// <summary>The rows of a data source the user may pick in a workspace pivot that uses the global filters.</summary>
        public DataTable GetAvaliableSourceForWorkspacePivot(Guid userIID, Guid pluginIID)
        {
            DataTable source = new PluginManager().GetSourceData(pluginIID, null);
            if (source == null || IsAdmin(userIID))
            {
                return source;
            }
            return new PivotDataSourceHelper().GetSourceData(source, GetUserDTandGlobalFilter(userIID, Guid.Empty, pluginIID));
        }

        /// <summary>The rows of the pivot's data source the user may pick when searching a board pivot.</summary>
        public DataTable GetAvaliableSourceForPivotSearch(Guid userIID, BaseChartStructure chart, string pivotIID, Guid dataSourceIID, bool isDataSourcePivot)
        {
            if (dataSourceIID == Guid.Empty)
            {
                return null;
            }
            DataTable source = new PluginManager().GetSourceData(dataSourceIID, null);
            if (source == null || !isDataSourcePivot || IsAdmin(userIID))
            {
                return source;
            }
            Guid dtIID = HasTable ? new Guid(DTStructure.IID) : Guid.Empty;
            return new PivotDataSourceHelper().GetSourceData(source, GetUserDTandGlobalFilter(userIID, dtIID, dataSourceIID));
        }

        private bool IsAdmin(Guid userIID)
        {
            UserItem user = userIID == UserIID ? _user : UserManager.GetUser(userIID.ToString());
            return user == null || user.UserIsAdminOrSuperAdmin;
        }

        /// <summary>The options of a pivot of a FIFRS chart (departments, locations, years, months, periods).</summary>
        public DataTable GetFifrsChartPivotData(LoadChartPivotDataArgument args, string pivotFieldName, string languageCode)
        {
            var item = new FIFRSChartItem(args.BaseItem);
            var loadArgs = new LoadChartDataArgument
            {
                Item = args.BaseItem,
                RefreshDataImmediate = true,
                IsDrilldownChart = args.IsDrilldownChart,
                DrillDown = args.DrillDown,
                OriginalChartData = args.OriginalChartData,
                PivotValues = new List<PivotValue>(),
                Filter = new List<ChartFilter>()
            };
            item.PrepareForLoadData(loadArgs, UserIID, languageCode);
            var dt = new DataTable();
            dt.Columns.Add("ID", typeof(string));
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("PID", typeof(string));
            dt.Columns.Add("PName", typeof(string));
            dt.Columns.Add("IsEnd", typeof(bool));
            dt.Columns.Add("HasData", typeof(bool));
            item.FillPivotData(dt, pivotFieldName);
            return dt;
        }

        #endregion

        #region data

        /// <summary>The rows of the table the user may see.</summary>
        public DataTable GetDataTable()
        {
            return GetDataTable(false);
        }

        public DataTable GetDataTable(bool forceRefresh)
        {
            return GetDataTable(string.Empty, null, -1, forceRefresh, FICUtility.DefaultLanguageCode);
        }

        /// <summary>
        /// Loads the rows of the table the user may see (all of them when the user filters are
        /// ignored), restricted further by chartFilter and by a DataView row filter.
        /// </summary>
        public DataTable GetDataTable(string rowFilter, FDataTableProviderFilter chartFilter, int maxRecords, bool forceRefresh, string languageCode)
        {
            if (DTStructure == null)
            {
                return null;
            }
            if (!CanAccessThisDT)
            {
                throw FIError.Exception(1694662678, "Please contact your administrator to request data table access rights.");
            }
            FDataTableProvider dp = FDataTableProvider.Create(DTStructure, IsUnrestricted ? Guid.Empty : UserIID);
            if (dp == null)
            {
                return null;
            }
            if (chartFilter != null)
            {
                dp.ChartFilter = chartFilter;
            }
            DataTableResult result = dp.LoadData(forceRefresh, maxRecords);
            if (result == null)
            {
                return null;
            }
            if (result.ErrorCode != 0)
            {
                throw FIError.Exception(result.ErrorCode);
            }
            DataTable data = result.Data;
            if (data != null && !string.IsNullOrEmpty(rowFilter))
            {
                data.DefaultView.RowFilter = rowFilter;
                data = data.DefaultView.ToTable();
            }
            return data;
        }

        /// <summary>
        /// Resolves the system parameters in the default values of the provider's parameters for
        /// the user (in the user's time zone) and the global variables ("@@name").
        /// </summary>
        public static void ProcessParams(DataTableStructure dt, FDataTableProvider dp, Guid userid)
        {
            if (dp == null || dp.Parameters == null)
            {
                return;
            }
            Guid saved = CurrentUserIID;
            CurrentUserIID = userid;
            try
            {
                string timeZone = GetTimeZone(userid);
                foreach (FParameter p in dp.Parameters)
                {
                    string def = p.DefaultValue as string;
                    if (!string.IsNullOrEmpty(def))
                    {
                        p.DefaultValue = ProcessSystemParam(ReplaceGlobalVariables(def), timeZone);
                    }
                }
            }
            finally
            {
                CurrentUserIID = saved;
            }
        }

        #endregion

        #region chart filters and parameters

        /// <summary>Keeps the chart's fixed filters (values resolved) and returns them as one provider filter.</summary>
        public FDataTableProviderFilter AnalyzeChartFixedFilter(List<ChartFilter> cfs)
        {
            ChartFixedFilter = cfs ?? new List<ChartFilter>();
            foreach (ChartFilter cf in ChartFixedFilter)
            {
                ProcessFilterValue(cf);
            }
            FChartFixedFilter = ConvertFixedFilterToDTFDPF(ChartFixedFilter);
            return FChartFixedFilter;
        }

        /// <summary>
        /// Joins filters into one provider filter by their JoinChar ("and" binds closer than any
        /// other join, which is "or") and their LeftChar/RightChar parentheses. Null for none.
        /// </summary>
        public FDataTableProviderFilter ConvertFixedFilterToDTFDPF(List<ChartFilter> cfs)
        {
            if (cfs == null || cfs.Count == 0)
            {
                return null;
            }
            if (cfs.Count == 1)
            {
                return ConvertChartFilterToFDTPF(cfs[0]);
            }
            var exp = new StringBuilder();
            for (int i = 0; i < cfs.Count; i++)
            {
                if (i > 0)
                {
                    string join = cfs[i - 1].JoinChar;
                    exp.Append(join == null || string.Equals(join.Trim(), "and", StringComparison.OrdinalIgnoreCase) ? OperatorString.Multply : OperatorString.Plug);
                }
                exp.Append(cfs[i].LeftChar ?? string.Empty);
                exp.Append((char)('A' + i));
                exp.Append(cfs[i].RightChar ?? string.Empty);
            }
            var postOrder = new List<char>();
            ParseExpession.ParseToPostOrder(exp.ToString(), postOrder);
            return ConvertTree(ParseExpession.ConvertPostOrderToTree(postOrder), cfs);
        }

        private FDataTableProviderFilter ConvertTree(Node node, List<ChartFilter> cfs)
        {
            if (node.IsValue)
            {
                return ConvertChartFilterToFDTPF(cfs[node.Value[0] - 'A']);
            }
            var group = new FDataTableProviderFilter { IsAndLogical = node.Operator == OperatorString.Multply.ToString() };
            group.Items.Add(ConvertTree(node.LOperand, cfs));
            group.Items.Add(ConvertTree(node.ROperand, cfs));
            return group;
        }

        /// <summary>One chart filter as a provider filter leaf, its value typed by the column.</summary>
        public FDataTableProviderFilter ConvertChartFilterToFDTPF(ChartFilter cf)
        {
            if (cf == null)
            {
                return null;
            }
            DBDataType type = GetColumnDataType(cf.ColumnName);
            var f = new FDataTableProviderFilter { FieldName = cf.ColumnName, DataType = type };
            string op = (cf.OperationString ?? "=").Trim().ToLowerInvariant();
            string value = cf.FilterValue ?? string.Empty;
            switch (op)
            {
                case "in":
                    f.Operator = FilterOperator.In;
                    f.Values.AddRange(SplitValues(value).Select(v => ValidateValue(type, v, "=", false)).Where(v => v != null));
                    break;
                case "not in":
                    f.IsAndLogical = true;
                    foreach (string v in SplitValues(value))
                    {
                        f.Items.Add(new FDataTableProviderFilter { FieldName = cf.ColumnName, DataType = type, Operator = FilterOperator.NotEqual, Value = ValidateValue(type, v, "=", false) });
                    }
                    f.FieldName = string.Empty;
                    break;
                case "between":
                    f.Operator = FilterOperator.Between;
                    f.Values.AddRange(SplitValues(value).Take(2).Select(v => ValidateValue(type, v, "=", false)));
                    break;
                case "is null":
                case "isnull":
                    f.Operator = FilterOperator.IsNull;
                    break;
                case "is not null":
                case "isnotnull":
                    f.Operator = FilterOperator.IsNotNull;
                    break;
                default:
                    f.Operator = ToFilterOperator(op);
                    f.Value = ValidateValue(type, Unquote(value), "=", false);
                    break;
            }
            return f;
        }

        private static FilterOperator ToFilterOperator(string op)
        {
            switch (op)
            {
                case ">":
                    return FilterOperator.GreaterThan;
                case "<":
                    return FilterOperator.LessThan;
                case ">=":
                    return FilterOperator.EqualOrGreaterThan;
                case "<=":
                    return FilterOperator.EqualOrLesseThan;
                case "<>":
                case "!=":
                    return FilterOperator.NotEqual;
                default:
                    return FilterOperator.Equal;
            }
        }

        /// <summary>The filter's operator when the given condition names none: "in" for a list, "=" otherwise.</summary>
        private static string NormalizeCondition(string condition, string value)
        {
            if (!string.IsNullOrWhiteSpace(condition))
            {
                return condition.Trim();
            }
            return SplitValues(value).Count > 1 || (value ?? string.Empty).TrimStart().StartsWith("(") ? "in" : "=";
        }

        /// <summary>Sets the field of every leaf of the filter.</summary>
        public void ReplaceFilterFieldName(FDataTableProviderFilter filter, string fieldName)
        {
            if (filter == null)
            {
                return;
            }
            if (filter.Items.Count == 0)
            {
                if (!string.IsNullOrEmpty(filter.FieldName) && filter.FieldName != CannotAccessField)
                {
                    filter.FieldName = fieldName;
                }
                return;
            }
            foreach (FDataTableProviderFilter item in filter.Items)
            {
                ReplaceFilterFieldName(item, fieldName);
            }
        }

        /// <summary>The user's table/global filters and the given fixed filters that are on the field, joined with "and".</summary>
        public List<ChartFilter> GetSpecialFieldDTAndGlobalFilter(string fieldName, List<ChartFilter> fixedFilters)
        {
            AnalyzeDTAndGlobalFilter();
            var result = new List<ChartFilter>();
            var sources = UserDTAndGlobalFilter.Concat(fixedFilters ?? new List<ChartFilter>())
                .Where(f => string.Equals(f.ColumnName, fieldName, StringComparison.OrdinalIgnoreCase));
            foreach (ChartFilter f in sources)
            {
                ChartFilter c = Clone(f);
                c.LeftChar = null;
                c.RightChar = null;
                c.JoinChar = "and";
                result.Add(c);
            }
            if (result.Count > 0)
            {
                result[result.Count - 1].JoinChar = null;
            }
            return result;
        }

        /// <summary>
        /// The chart's values for the table's parameters, typed (system parameters resolved); a
        /// parameter without a chart value is left out.
        /// </summary>
        public List<FParameter> AnalyzeChartParams(List<ChartParamValue> values)
        {
            var result = new List<FParameter>();
            if (DTStructure == null || DTStructure.TableParams == null || values == null)
            {
                return result;
            }
            foreach (TableParams p in DTStructure.TableParams)
            {
                string pid = Convert.ToString(p.IID);
                ChartParamValue v = values.FirstOrDefault(cv => string.Equals(cv.IID, pid, StringComparison.OrdinalIgnoreCase));
                if (v == null)
                {
                    continue;
                }
                Guid saved = CurrentUserIID;
                CurrentUserIID = UserIID;
                string text;
                try
                {
                    text = ProcessSystemParam(ReplaceGlobalVariables(v.ParaValue ?? string.Empty), UserTimeZone);
                }
                finally
                {
                    CurrentUserIID = saved;
                }
                var fp = new FParameter
                {
                    ID = ToGuid(p.IID),
                    Name = p.Name,
                    DataType = p.DataType,
                    ParentDTIID = ToGuid(p.ParentDTIID),
                    ParentIID = ToGuid(p.ParentParamIID),
                    ParamRelation = ToGuid(p.ParamRelation)
                };
                fp.Value = ValidateValue(p.DataType, text, "", true);
                result.Add(fp);
            }
            return result;
        }

        private static Guid ToGuid(object o)
        {
            Guid g;
            return o != null && Guid.TryParse(o.ToString(), out g) ? g : Guid.Empty;
        }

        /// <summary>The parameter of the table that a field pivot sets (by name, then caption); null when none.</summary>
        public TableParams GetTableParamsForChart(string paramName)
        {
            if (DTStructure == null || DTStructure.TableParams == null)
            {
                return null;
            }
            return DTStructure.TableParams.FirstOrDefault(p => string.Equals(p.Name, paramName, StringComparison.OrdinalIgnoreCase))
                ?? DTStructure.TableParams.FirstOrDefault(p => string.Equals(p.Caption, paramName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The data source of a table parameter (Guid.Empty when none).</summary>
        public Guid GetSourceDataIID(string paramName)
        {
            TableParams p = GetTableParamsForChart(paramName);
            return p == null ? Guid.Empty : ToGuid(p.DataSourceID);
        }

        /// <summary>The field of the table; a field the table does not have comes back without a data source.</summary>
        public TableField GetFieldDataSource(string fieldName)
        {
            TableField field = null;
            if (DTStructure != null && DTStructure.Fields != null)
            {
                field = DTStructure.Fields.FirstOrDefault(f => string.Equals(f.FieldName, fieldName, StringComparison.OrdinalIgnoreCase));
            }
            return field ?? new TableField { FieldName = fieldName };
        }

        /// <summary>The type of a column of the table (or of a parameter of that name); String when unknown.</summary>
        public DBDataType GetColumnDataType(string fieldName)
        {
            if (DTStructure != null && DTStructure.Fields != null)
            {
                TableField f = DTStructure.Fields.FirstOrDefault(t => string.Equals(t.FieldName, fieldName, StringComparison.OrdinalIgnoreCase));
                if (f != null)
                {
                    return f.FieldDataType;
                }
            }
            TableParams p = GetTableParamsForChart(fieldName);
            return p != null ? p.DataType : DBDataType.String;
        }

        /// <summary>The table's field name for a name given with brackets, quotes or another case.</summary>
        public string ConvertSpecialFieldName(string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName))
            {
                return fieldName;
            }
            string name = fieldName.Trim().Trim('[', ']', '"', '\'');
            TableField f = DTStructure == null || DTStructure.Fields == null ? null
                : DTStructure.Fields.FirstOrDefault(t => string.Equals(t.FieldName, name, StringComparison.OrdinalIgnoreCase));
            return f != null ? f.FieldName : name;
        }

        /// <summary>The data source of the chart's pivot with that caption; isDataSourcePivot tells whether the pivot takes its options from a data source.</summary>
        public Guid GetPivotDataSourceID(BaseChartStructure chart, string pivotCaption, out bool isDataSourcePivot)
        {
            isDataSourcePivot = false;
            if (chart == null || chart.Pivots == null)
            {
                return Guid.Empty;
            }
            ChartPivotStructure pivot = chart.Pivots.FirstOrDefault(p => string.Equals(p.Caption, pivotCaption, StringComparison.OrdinalIgnoreCase));
            if (pivot == null || pivot.UseDataSource != 1)
            {
                return Guid.Empty;
            }
            isDataSourcePivot = true;
            if (pivot.IsFieldPivot == 1)
            {
                return GetSourceDataIID(pivot.FieldName);
            }
            return ToGuid(GetFieldDataSource(pivot.FieldName).PluginIID);
        }

        /// <summary>The value, display and parent fields of a plug-in data source.</summary>
        public void GetPluginDataImport(Guid pluginIID, ref string valueField, ref string displayFields, ref string parentField)
        {
            PluginStructure plugin = new PluginManager().GetPluginStructure(pluginIID.ToString());
            if (plugin == null || plugin.DataImport == null)
            {
                return;
            }
            valueField = plugin.DataImport.ValueField;
            displayFields = plugin.DataImport.DisplayField;
            parentField = plugin.DataImport.ParentField;
        }

        /// <summary>Resolves the system parameters and global variables in a filter's value and types it by its column.</summary>
        public void ProcessFilterValue(ChartFilter cf)
        {
            if (cf == null || cf.FilterValue == null)
            {
                return;
            }
            ProcessSystemParamForFilter(cf, true, UserIID.ToString());
            string op = (cf.OperationString ?? string.Empty).Trim().ToLowerInvariant();
            if (op == "in" || op == "not in" || op == "between" || op.Contains("null"))
            {
                return;
            }
            object v = ValidateValue(GetColumnDataType(cf.ColumnName), Unquote(cf.FilterValue), op, false);
            if (v != null)
            {
                cf.FilterValue = FormatValue(v);
            }
        }

        /// <summary>Resolves the system parameters and global variables in a filter's value, in the user's time zone when useTimeZone is set.</summary>
        public void ProcessSystemParamForFilter(ChartFilter cf, bool useTimeZone, string userIID)
        {
            if (cf == null || string.IsNullOrEmpty(cf.FilterValue))
            {
                return;
            }
            Guid user;
            Guid.TryParse(userIID, out user);
            Guid saved = CurrentUserIID;
            CurrentUserIID = user;
            try
            {
                cf.FilterValue = ProcessSystemParam(ReplaceGlobalVariables(cf.FilterValue), useTimeZone ? GetTimeZone(user) : string.Empty);
            }
            finally
            {
                CurrentUserIID = saved;
            }
        }

        /// <summary>
        /// Widens a filter on a tree field (a field with a data source of ID/PID rows) to the
        /// picked nodes and all nodes under them.
        /// </summary>
        public void ProcessMultiLevel(ChartFilter cf)
        {
            if (cf == null || string.IsNullOrEmpty(cf.FilterValue))
            {
                return;
            }
            Guid plugin = ToGuid(GetFieldDataSource(cf.ColumnName).PluginIID);
            if (plugin == Guid.Empty)
            {
                return;
            }
            DataTable source = new PluginManager().GetSourceData(plugin, null);
            if (source == null || !source.Columns.Contains("ID") || !source.Columns.Contains("PID"))
            {
                return;
            }
            var all = new List<object>();
            foreach (string v in SplitValues(cf.FilterValue))
            {
                foreach (object id in GetNodeAllChildren("ID", "PID", v, source, true, EChildNodeType.All, DBDataType.String))
                {
                    if (!all.Any(a => CompareTwo(a, id, DBDataType.String) == 0))
                    {
                        all.Add(id);
                    }
                }
            }
            if (all.Count > 0)
            {
                ChangeChartFilter(cf, all);
            }
        }

        /// <summary>A pivot value without quotes; an integer column's value as a whole number ("3.0" gives "3").</summary>
        public string ProcessIntegerValue(string value, string fieldName, string op, bool isFieldPivot)
        {
            if (value == null)
            {
                return null;
            }
            string v = Unquote(value);
            DBDataType type = isFieldPivot ? (GetTableParamsForChart(fieldName) == null ? DBDataType.String : GetTableParamsForChart(fieldName).DataType) : GetColumnDataType(fieldName);
            if (type == DBDataType.Integer || type == DBDataType.BigInt || type == DBDataType.SmallInt)
            {
                decimal d;
                if (decimal.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && d == decimal.Truncate(d))
                {
                    return decimal.Truncate(d).ToString(CultureInfo.InvariantCulture);
                }
            }
            return v;
        }

        /// <summary>
        /// The value typed for the column type; a list ("in", "between") is checked item by item and
        /// given back as text. Text that does not convert gives the type's default; so does an
        /// empty value when useDefaultWhenEmpty is set (null otherwise).
        /// </summary>
        public object ValidateValue(DBDataType type, string value, string op, bool useDefaultWhenEmpty)
        {
            string o = (op ?? string.Empty).Trim().ToLowerInvariant();
            if (value != null && (o == "in" || o == "not in" || o == "between"))
            {
                return string.Join(",", SplitValues(value).Select(v => FormatValue(ValidateValue(type, v, "=", true))).ToArray());
            }
            if (string.IsNullOrEmpty(value))
            {
                return useDefaultWhenEmpty ? DefaultOf(type) : (type == DBDataType.String ? (object)value : null);
            }
            switch (type)
            {
                case DBDataType.Integer:
                case DBDataType.SmallInt:
                    {
                        decimal d;
                        return decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && d >= int.MinValue && d <= int.MaxValue ? (object)(int)decimal.Truncate(d) : DefaultOf(type);
                    }
                case DBDataType.BigInt:
                    {
                        decimal d;
                        return decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && d >= long.MinValue && d <= long.MaxValue ? (object)(long)decimal.Truncate(d) : DefaultOf(type);
                    }
                case DBDataType.Float:
                case DBDataType.Decimal:
                    {
                        decimal d;
                        return decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) || decimal.TryParse(value, out d) ? (object)d : DefaultOf(type);
                    }
                case DBDataType.DateTime:
                    {
                        DateTime d;
                        return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) || DateTime.TryParse(value, out d) ? (object)d : DefaultOf(type);
                    }
                case DBDataType.Boolean:
                    {
                        string s = value.Trim();
                        return string.Equals(s, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(s, "yes", StringComparison.OrdinalIgnoreCase) || s == "1";
                    }
                case DBDataType.Guid:
                    {
                        Guid g;
                        return Guid.TryParse(value.Trim(), out g) ? g : Guid.Empty;
                    }
                default:
                    return value;
            }
        }

        private static object DefaultOf(DBDataType type)
        {
            switch (type)
            {
                case DBDataType.Integer:
                case DBDataType.SmallInt:
                    return 0;
                case DBDataType.BigInt:
                    return 0L;
                case DBDataType.Float:
                case DBDataType.Decimal:
                    return 0m;
                case DBDataType.DateTime:
                    return DateTime.Today;
                case DBDataType.Boolean:
                    return false;
                case DBDataType.Guid:
                    return Guid.Empty;
                default:
                    return string.Empty;
            }
        }

        private static string FormatValue(object v)
        {
            if (v is DateTime)
            {
                return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        /// <summary>A copy of the object (through JSON), so processing it leaves the original as it was.</summary>
        public T Clone<T>(T obj)
        {
            if (obj == null)
            {
                return default(T);
            }
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj));
        }

        #endregion

        #region tree values

        /// <summary>Compares two values as the given type (nulls first); text compares without case.</summary>
        public int CompareTwo(object a, object b, DBDataType type)
        {
            bool na = a == null || a is DBNull, nb = b == null || b is DBNull;
            if (na || nb)
            {
                return na && nb ? 0 : (na ? -1 : 1);
            }
            switch (type)
            {
                case DBDataType.Integer:
                case DBDataType.SmallInt:
                case DBDataType.BigInt:
                case DBDataType.Float:
                case DBDataType.Decimal:
                    {
                        decimal x, y;
                        if (decimal.TryParse(Convert.ToString(a, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                            && decimal.TryParse(Convert.ToString(b, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                        {
                            return x.CompareTo(y);
                        }
                        break;
                    }
                case DBDataType.DateTime:
                    {
                        try
                        {
                            return Convert.ToDateTime(a).CompareTo(Convert.ToDateTime(b));
                        }
                        catch (FormatException)
                        {
                        }
                        catch (InvalidCastException)
                        {
                        }
                        break;
                    }
                case DBDataType.Guid:
                    {
                        Guid x, y;
                        if (Guid.TryParse(a.ToString(), out x) && Guid.TryParse(b.ToString(), out y))
                        {
                            return x.CompareTo(y);
                        }
                        break;
                    }
            }
            return string.Compare(a.ToString().Trim(), b.ToString().Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>All nodes under parentID, children looked up by parent (breadth first).</summary>
        public List<object> GetNodeAllChildren(object parentID, ILookup<object, object> children)
        {
            var result = new List<object>();
            var queue = new Queue<object>();
            queue.Enqueue(parentID);
            var seen = new HashSet<object> { parentID };
            while (queue.Count > 0)
            {
                foreach (object child in children[queue.Dequeue()])
                {
                    if (child != null && seen.Add(child))
                    {
                        result.Add(child);
                        queue.Enqueue(child);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The IDs of the nodes under the node with ID value in a table of ID/PID rows (and of the
        /// node itself when includeSelf), all of them or only leaves or only parents.
        /// </summary>
        public List<object> GetNodeAllChildren(string idField, string pidField, object value, DataTable dt, bool includeSelf, EChildNodeType nodeType, DBDataType type)
        {
            var result = new List<object>();
            if (dt == null || value == null)
            {
                return result;
            }
            ILookup<string, DataRow> byParent = dt.AsEnumerable().ToLookup(r => Key(r[pidField]));
            var nodes = new List<DataRow>();
            DataRow self = dt.AsEnumerable().FirstOrDefault(r => CompareTwo(r[idField], value, type) == 0);
            var queue = new Queue<string>();
            var seen = new HashSet<string>();
            if (self != null)
            {
                if (includeSelf)
                {
                    nodes.Add(self);
                }
                queue.Enqueue(Key(self[idField]));
            }
            else
            {
                queue.Enqueue(Key(value));
            }
            while (queue.Count > 0)
            {
                string id = queue.Dequeue();
                if (!seen.Add(id))
                {
                    continue;
                }
                foreach (DataRow child in byParent[id])
                {
                    nodes.Add(child);
                    queue.Enqueue(Key(child[idField]));
                }
            }
            foreach (DataRow r in nodes)
            {
                bool isLeaf = !byParent[Key(r[idField])].Any();
                if (nodeType == EChildNodeType.All || (nodeType == EChildNodeType.Leaves) == isLeaf)
                {
                    result.Add(r[idField]);
                }
            }
            return result;
        }

        private static string Key(object o)
        {
            return o == null || o is DBNull ? string.Empty : o.ToString().Trim().ToLowerInvariant();
        }

        /// <summary>
        /// The IDs of the rows of an ID/PID table that a filter on the ID field picks: for "=" and
        /// "in" the given nodes with all the nodes under them, for "&lt;&gt;" and "not in" every
        /// other row. Null when the filter has no value.
        /// </summary>
        public List<object> ChangeFilterAndPivotValues(string op, string value, string idField, string pidField, DataTable dt, DBDataType type)
        {
            if (string.IsNullOrEmpty(value) || dt == null)
            {
                return null;
            }
            string o = (op ?? "=").Trim().ToLowerInvariant();
            bool negate = o == "<>" || o == "!=" || o == "not in";
            var given = new List<object>();
            foreach (string v in SplitValues(value))
            {
                foreach (object c in GetNodeAllChildren(idField, pidField, v, dt, true, EChildNodeType.All, type))
                {
                    if (!given.Any(x => CompareTwo(x, c, type) == 0))
                    {
                        given.Add(c);
                    }
                }
            }
            if (!negate)
            {
                return given;
            }
            return dt.AsEnumerable().Select(r => r[idField]).Where(id => !given.Any(x => CompareTwo(x, id, type) == 0)).ToList();
        }

        /// <summary>Makes the filter an "in" filter on the given values.</summary>
        public void ChangeChartFilter(ChartFilter cf, List<object> values)
        {
            if (cf == null || values == null)
            {
                return;
            }
            cf.OperationString = "in";
            cf.FilterValue = string.Join(",", values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)).ToArray());
        }

        #endregion

        #region system parameters and expressions

        private string UserTimeZone
        {
            get { return _user == null ? string.Empty : FICUtility.GetUserTimeZone(_user.UserTimeZone); }
        }

        private static string GetTimeZone(Guid userIID)
        {
            if (userIID == Guid.Empty)
            {
                return string.Empty;
            }
            UserItem user = UserManager.GetUser(userIID.ToString());
            return user == null ? string.Empty : FICUtility.GetUserTimeZone(user.UserTimeZone);
        }

        private static string ReplaceGlobalVariables(string value)
        {
            if (string.IsNullOrEmpty(value) || value.IndexOf("@@", StringComparison.Ordinal) < 0)
            {
                return value;
            }
            foreach (var item in DTGlobalVariable.Items.ToList())
            {
                value = new Regex(item.Key).Replace(value, item.Value);
            }
            return value;
        }

        /// <summary>Resolves the system parameters of each value of the map, in place.</summary>
        public static void ProcessSystemParam(Dictionary<string, string> values)
        {
            ProcessSystemParam(values, string.Empty);
        }

        /// <summary>Resolves the system parameters of each value of the map in the time zone, in place.</summary>
        public static void ProcessSystemParam(Dictionary<string, string> values, string timeZone)
        {
            if (values == null)
            {
                return;
            }
            foreach (string key in values.Keys.ToList())
            {
                values[key] = ProcessSystemParam(values[key], timeZone);
            }
        }

        /// <summary>
        /// The value with its system parameter resolved: @CUserIID, @CUserID and @CUserName for
        /// CurrentUserIID, the date parameters (@CY, @CM, @TODAY, @USERTODAY, ...) by
        /// SystemParamDateProcess in the time zone. Other text comes back as it is.
        /// </summary>
        public static string ProcessSystemParam(string value, string timeZone)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            SysParam sp = SysParam.CY;
            if (!SystemParamDateProcess.IsSysparamFormula(value, ref sp))
            {
                return value;
            }
            switch (sp)
            {
                case SysParam.CUserIID:
                    return ReplaceToken(value, "@CUserIID", CurrentUserIID.ToString());
                case SysParam.CUserID:
                case SysParam.CUserName:
                    {
                        UserItem user = CurrentUserIID == Guid.Empty ? null : UserManager.GetUser(CurrentUserIID.ToString());
                        if (sp == SysParam.CUserID)
                        {
                            return ReplaceToken(value, "@CUserID", user == null ? string.Empty : user.UserID);
                        }
                        return ReplaceToken(value, "@CUserName", user == null ? string.Empty : user.UserName);
                    }
                default:
                    return SystemParamDateProcess.ProcessSysparamFormula(value, timeZone ?? string.Empty);
            }
        }

        private static string ReplaceToken(string value, string token, string replacement)
        {
            return Regex.Replace(value, Regex.Escape(token), (replacement ?? string.Empty).Replace("$", "$$"), RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// The index that "@first", "@last" (with an offset such as "@first+1" or "@last-2") picks
        /// among maxIndex+1 items, kept within 0..maxIndex.
        /// </summary>
        public static int GetFirstOrLastExpressResult(string expression, int maxIndex)
        {
            if (maxIndex < 0)
            {
                maxIndex = 0;
            }
            if (string.IsNullOrEmpty(expression))
            {
                return 0;
            }
            string exp = expression.Trim();
            int baseIndex = 0;
            int at = exp.IndexOf("@last", StringComparison.OrdinalIgnoreCase);
            string token = "@last";
            if (at >= 0)
            {
                baseIndex = maxIndex;
            }
            else
            {
                at = exp.IndexOf("@first", StringComparison.OrdinalIgnoreCase);
                token = "@first";
            }
            if (at < 0)
            {
                return 0;
            }
            string rest = (exp.Substring(0, at) + "0" + exp.Substring(at + token.Length)).Replace(" ", string.Empty);
            int offset = 0;
            if (rest != "0")
            {
                offset = (int)decimal.Truncate(DatabaseProcessor.GetExpressResultNew(rest));
            }
            int index = baseIndex + offset;
            return index < 0 ? 0 : (index > maxIndex ? maxIndex : index);
        }

        /// <summary>The pivot with the IID (case does not matter); null when none.</summary>
        public static ChartPivotStructure GetPivotStructureByIID(List<ChartPivotStructure> pivots, string pivotIID)
        {
            if (pivots == null)
            {
                return null;
            }
            return pivots.FirstOrDefault(p => string.Equals(p.IID, pivotIID, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region text helpers

        /// <summary>The items of a value list: "('a','b')", "a,b" or "a;b" give a and b.</summary>
        internal static List<string> SplitValues(string value)
        {
            var result = new List<string>();
            if (string.IsNullOrEmpty(value))
            {
                return result;
            }
            string v = value.Trim();
            if (v.StartsWith("(") && v.EndsWith(")"))
            {
                v = v.Substring(1, v.Length - 2);
            }
            foreach (string part in v.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string s = Unquote(part);
                if (s.Length > 0)
                {
                    result.Add(s);
                }
            }
            return result;
        }

        private static string Unquote(string value)
        {
            string s = (value ?? string.Empty).Trim();
            if (s.Length >= 2 && ((s[0] == '\'' && s[s.Length - 1] == '\'') || (s[0] == '"' && s[s.Length - 1] == '"')))
            {
                s = s.Substring(1, s.Length - 2).Replace("''", "'");
            }
            return s;
        }

        /// <summary>A provider filter as a DataView row filter ("" for none).</summary>
        internal static string ToRowFilter(FDataTableProviderFilter filter)
        {
            if (filter == null)
            {
                return string.Empty;
            }
            if (filter.Items.Count > 0)
            {
                var parts = filter.Items.Select(ToRowFilter).Where(s => !string.IsNullOrEmpty(s)).ToList();
                if (parts.Count == 0)
                {
                    return string.Empty;
                }
                return parts.Count == 1 ? parts[0] : "(" + string.Join(filter.IsAndLogical ? " and " : " or ", parts.ToArray()) + ")";
            }
            if (string.IsNullOrEmpty(filter.FieldName))
            {
                return string.Empty;
            }
            if (filter.FieldName == CannotAccessField)
            {
                return "(1 = 0)";
            }
            string field = "[" + filter.FieldName.Replace("]", "\\]") + "]";
            switch (filter.Operator)
            {
                case FilterOperator.IsNull:
                    return "(" + field + " is null)";
                case FilterOperator.IsNotNull:
                    return "(" + field + " is not null)";
                case FilterOperator.In:
                    return filter.Values.Count == 0 ? "(1 = 0)" : "(" + field + " in (" + string.Join(",", filter.Values.Select(Literal).ToArray()) + "))";
                case FilterOperator.Between:
                    return filter.Values.Count < 2 ? "(1 = 0)" : "(" + field + " >= " + Literal(filter.Values[0]) + " and " + field + " <= " + Literal(filter.Values[1]) + ")";
                default:
                    if (filter.Value == null)
                    {
                        return "(1 = 0)";
                    }
                    string op = filter.Operator == FilterOperator.GreaterThan ? ">" : filter.Operator == FilterOperator.LessThan ? "<"
                        : filter.Operator == FilterOperator.EqualOrGreaterThan ? ">=" : filter.Operator == FilterOperator.EqualOrLesseThan ? "<="
                        : filter.Operator == FilterOperator.NotEqual ? "<>" : "=";
                    return "(" + field + " " + op + " " + Literal(filter.Value) + ")";
            }
        }

        private static string Literal(object v)
        {
            if (v is DateTime)
            {
                return "#" + ((DateTime)v).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "#";
            }
            if (v is bool)
            {
                return (bool)v ? "true" : "false";
            }
            if (v is int || v is long || v is decimal || v is double || v is float || v is short)
            {
                return Convert.ToString(v, CultureInfo.InvariantCulture);
            }
            return "'" + Convert.ToString(v, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
        }

        #endregion
    }
}
