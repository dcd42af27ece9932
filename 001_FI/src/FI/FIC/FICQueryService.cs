/*
 * Answers client queries about workspaces, boards, charts and shared lookups, and saves a few
 * per-user chart and grid settings. Most methods forward to a manager or data provider, passing
 * the caller's CurrentUserIID and ClientLanguage from FICServiceBase. Chart data calls create a
 * fresh ChartDataProvider each time. They pass either a stored chart IID or a structure that
 * DeserializeChartStructure builds from client JSON, choosing the concrete type by a chart class
 * identifier. Methods that take another user's IID route it through ResolveQueryUserIID, so a
 * non-admin caller always falls back to their own identity.
 */
using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders;
using FI.FIC.Models;
using Zenlanix.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using BLObject = FI.FIC.Contracts.DataObjects.BLObject;
using DataTableProvider = FI.FIC.DataProviders.DataTableProvider;

namespace FI.FIC
{
    /// <summary>
    /// 此类不需要做权限控制
    /// </summary>
    public class FICQueryService : FICServiceBase, IFICQuery
    {
        /// <summary>
        /// Returns true without touching any manager or data source, so a client can only learn
        /// from it that the service answered the call.
        /// </summary>
        public bool TestConnection()
        {
            return true;
        }

        #region 工作空间操作

        /// <summary>
        /// Lists the workspaces the manager returns for the current user in the client's language,
        /// copied from the manager's list into an array.
        /// </summary>
        [UserRightAttribute(JudgePermissionType.OnlyLogin)]
        public WorkSpace[] GetWorkspaces()
        {
            return WorkspaceManager.GetWorkspaceList(this.CurrentUserIID, this.ClientLanguage).ToArray();
        }

        /// <summary>
        /// 获取工作空间列表（根据过滤条件，并且工作空间已经分组）
        /// </summary>
        [UserRightAttribute(JudgePermissionType.OnlyLogin)]
        public WorkSpaceInfo[] GetWorkspaceByFilter(string groupIID, Int64 level, string creator, string workspaceName)
        {
            // The trailing -1 is fixed here, so callers of this method can never choose the
            // manager's last argument.
            return WorkspaceManager.GetWorkspaceByFilter(this.CurrentUserIID, groupIID, level, creator, workspaceName, this.ClientLanguage, -1);
        }

        /// <summary>
        /// Same filter arguments as GetWorkspaceByFilter, but sent to the manager's save-as query,
        /// which takes no trailing fixed argument.
        /// </summary>
        public WorkSpaceInfo[] GetWorkspaceSaveAsList(string groupIID, Int64 level, string creator, string workspaceName)
        {
            return WorkspaceManager.GetWorkspaceSaveAsList(this.CurrentUserIID, groupIID, level, creator, workspaceName, this.ClientLanguage);
        }

        public WorkSpaceInfo GetWorkspaceByIID(string wspIID)
        {
            return WorkspaceManager.GetWorkspaceByIID(wspIID, this.CurrentUserIID, this.ClientLanguage);
        }

        public WorkSpacePivotInfo[] GetWorkSpacePivotInfo(string wspIID)
        {
            // Passing null instead of pivot structures is what separates this stored-pivot lookup
            // from GetTempWorkSpacePivotInfo, which sends the manager pivots supplied by the
            // client.
            return WorkspaceManager.GetWorkSpacePivotInfo(this.CurrentUserIID, wspIID, this.ClientLanguage, null);
        }

        public WorkSpacePivotInfo[] GetTempWorkSpacePivotInfo(string wspIID, WorkspacePivotStructure[] wspPivots)
        {
            // Lets the client get pivot info for pivot structures it sends in, through the same
            // manager method as GetWorkSpacePivotInfo.
            return WorkspaceManager.GetWorkSpacePivotInfo(this.CurrentUserIID, wspIID, this.ClientLanguage, wspPivots);
        }

        public WorkSpace GetDefaultWorkspace()
        {
            // No workspace IID is given; the manager picks the workspace from the current user and
            // language alone.
            return WorkspaceManager.GetWorkspaceInfo(this.CurrentUserIID, this.ClientLanguage);
        }

        public bool GetWorkspacePersonalCheck(string wspIID)
        {
            return WorkspaceManager.GetWorkspacePersonalCheck(wspIID, this.CurrentUserIID);
        }

        /// <summary>
        /// The false flag is passed to the manager on every call from this method.
        /// </summary>
        public Board[] GetBoards(string wspiid)
        {
            return BoardManager.GetBoardByWSPIID(wspiid, this.CurrentUserIID, this.ClientLanguage, false).ToArray();
        }

        /// <summary>
        /// Makes the same manager call as GetBoards with the same false flag; only the declared
        /// element type of the returned array differs.
        /// </summary>
        public BoardClient[] GetBoardsClient(string wspiid)
        {
            return BoardManager.GetBoardByWSPIID(wspiid, this.CurrentUserIID, this.ClientLanguage, false).ToArray();
        }

        public BoardInfo GetBoardByIID(string boardiid)
        {
            return BoardManager.GetBoardByIID(boardiid, this.CurrentUserIID, this.ClientLanguage);
        }

        public BoardPivots[] GetBoardPivots(string boardIID, string wspIID)
        {
            return BoardManager.GetBoardPivots(boardIID, this.CurrentUserIID, wspIID, this.ClientLanguage).ToArray();
        }

        public BoardInfo[] GetBoardsByFilter(string groupIID, Int64 level, string creator, string boardName)
        {
            return BoardManager.GetBoardsByFilter(this.CurrentUserIID, groupIID, level, creator, boardName, this.ClientLanguage);
        }

        public BoardInfo[] GetBoardSaveAsList(string groupIID, Int64 level, string creator, string boardName)
        {
            return BoardManager.GetBoardSaveAsList(this.CurrentUserIID, groupIID, level, creator, boardName, this.ClientLanguage);
        }

        /// <summary>
        /// Filters one board pivot's data by a field, an operator and a value, all passed through
        /// unchanged with the current user and language.
        /// </summary>
        public DataTableModel GetBoardPivotData(string pivotIID, string SearchField, string SearchOprator, string SValue)
        {
            // A new provider is created per request, so no state is shared between calls.
            BoardPivotDataProvider pp = new BoardPivotDataProvider();
            return pp.GetBoardPivotData(this.CurrentUserIID, pivotIID, SearchField, SearchOprator, SValue, this.ClientLanguage);
        }

        #endregion 工作空间操作

        #region 图形操作

        public ChartListItemInfo[] GetCharts(string boardiid, bool useDefault)
        {
            return ChartManager.GetCharts(boardiid, this.CurrentUserIID, this.ClientLanguage, useDefault).ToArray();
        }

        public ChartInfo[] GetChartsByFilter(string type, string groupIID, Int64 level, string creator, string chartName, bool getPinned)
        {
            return ChartManager.GetChartsByFilter(this.CurrentUserIID, type, groupIID, level, creator, chartName, this.ClientLanguage, getPinned);
        }

        public ChartInfo[] GetChartsByFilterForSubscription(string userIid, string type, string groupIID, Int64 level, string creator, string chartName, bool getPinned)
        {
            // Lets the caller name a user for subscription listings, but ResolveQueryUserIID swaps
            // in the caller's own IID unless the caller is an admin.
            return ChartManager.GetChartsByFilter(ResolveQueryUserIID(userIid), type, groupIID, level, creator, chartName, this.ClientLanguage, getPinned);

        }

        public ChartInfo[] GetChartList(string type, string groupIID, Int64 level, string chartName)
        {
            return ChartManager.GetChartList(this.CurrentUserIID, type, groupIID, level, chartName, this.ClientLanguage);
        }

        public ChartInfo[] GetChartSaveAsList(string type, string groupIID, Int64 level, string creator, string chartName)
        {
            return ChartManager.GetChartSaveAsList(this.CurrentUserIID, type, groupIID, level, creator, chartName, this.ClientLanguage);
        }

        /// <summary>
        /// Loads data for a stored chart; the empty fourth argument takes the place of the original
        /// chart IID that the drilldown methods pass.
        /// </summary>
        public ChartQueryResult GetChartData(ChartQueryParam queryparam)
        {
            ChartDataProvider cp = new ChartDataProvider(this.ClientLanguage);
            return cp.GetChartQueryResult(queryparam, this.ClientLanguage, this.CurrentUserIID, "");
        }

        public ChartQueryResult GetChartDataWithNoWait(ChartQueryParam queryparam, string userIid)
        {
            ChartDataProvider cp = new ChartDataProvider(this.ClientLanguage);
            // Runs the query as the resolved user with no client structure or table (the two
            // nulls), and with two trailing flags, false and true, that no other call in this
            // class sets.
            return cp.GetChartQueryResult(queryparam, this.ClientLanguage, ResolveQueryUserIID(userIid), "", null, null, false, true);
        }

        /// <summary>
        /// Decides whose identity a query runs under. A case-insensitive match with the caller
        /// returns the caller's own stored casing, so "abc" from caller "ABC" yields "ABC".
        /// Otherwise the caller is looked up: an admin or super admin gets the requested IID, and
        /// everyone else, including an unknown caller, silently gets their own IID back.
        /// </summary>
        private string ResolveQueryUserIID(string userIid)
        {
            if (string.Equals(userIid, this.CurrentUserIID, StringComparison.OrdinalIgnoreCase))
                return this.CurrentUserIID;
            var currentUser = UserManager.GetUserByUserIID(this.CurrentUserIID);
            if (currentUser != null && currentUser.UserIsAdminOrSuperAdmin)
                return userIid;
            return this.CurrentUserIID;
        }
        /// <summary>
        /// Returns the chart definition as stored for the current user and language, without the
        /// date-pivot processing that GetChartStructureByEmail applies.
        /// </summary>
        public ChartItem GetChartStructure(string chartIid)
        {
            return ChartManager.GetChartItem(chartIid, this.CurrentUserIID, this.ClientLanguage);
        }

        /// <summary>
        /// 解决邮件订阅下发后的图形出问题
        /// </summary>
        /// <param name="chartIid"></param>
        /// <returns></returns>
        public ChartItem GetChartStructureByEmail(string chartIid)
        {
            // Loads the chart as the current user. Then, only for customizable charts, each DATE
            // pivot has its max and min values passed through FiltersHelper.ProcessSystemParam
            // using the user's time zone. The pivot objects are changed in place, so the returned
            // chartInfo carries the processed values.
            var chartInfo = ChartManager.GetChartItem(chartIid, CurrentUserIID, ClientLanguage);

            List<ChartPivotStructure> pivots = null;
            // Other chart types leave pivots null and are returned exactly as loaded.
            if (chartInfo is CustomizableChart)
            {
                var customizeChart = (CustomizableChart)chartInfo;
                pivots = customizeChart.Pivots;
            }

            if (pivots != null)
            {
                // The time zone is looked up once before the loop and only when there are pivots
                // to process.
                string TimeZone = FICUtility.GetUserTimeZone(FICHostEnvironment.GetUserByIID(CurrentUserIID).UserTimeZone);
                foreach (var pt in pivots)
                {
                    // Pivots of any other data type keep their stored min and max values.
                    if (pt.DataType == (int)PivotDataType.DATE)
                    {
                        pt.MaxPivotValue = DataTableProvider.FiltersHelper.ProcessSystemParam(pt.MaxPivotValue, TimeZone);
                        pt.MinPivotValue = DataTableProvider.FiltersHelper.ProcessSystemParam(pt.MinPivotValue, TimeZone);
                    }
                }
            }

            return chartInfo;
        }

        /// <summary>
        /// Turns client JSON into the concrete chart type named by chartClass. A null or empty
        /// class gives null. The class is upper-cased first, so a lower-case identifier matches
        /// too. An unrecognized identifier falls back to deserializing as the base ChartItem. Each
        /// identifier in this switch is also one that GetChartClassList offers.
        /// </summary>
        private ChartItem DeserializeChartStructure(string chartClass, string item)
        {
            if (string.IsNullOrEmpty(chartClass))
                return null;
            switch (chartClass.ToUpper())
            {
                case "A570F4BD-79A9-488B-8D26-7D3871061718":
                    return JsonConvert.DeserializeObject<BLObject.Grid2D>(item);
                case "10FDC141-4F5E-4EA8-AD69-1D1040CD3A5F":
                    return JsonConvert.DeserializeObject<BLObject.Grid3D>(item);
                case "0C0D543E-C659-4E9F-B408-CE9392A495AD":
                    return JsonConvert.DeserializeObject<BLObject.List>(item);
                case "A43A7DC9-F8F3-4202-84F8-34B3239960CC":
                    return JsonConvert.DeserializeObject<BLObject.RSS>(item);
                case "1A810091-A69B-4FD0-9A4C-5D57AF7EBE7F":
                    return JsonConvert.DeserializeObject<BLObject.Video>(item);
                case "2CA6E0D1-D675-4A2C-8BEF-325CFCD674BB":
                    return JsonConvert.DeserializeObject<BLObject.Stock>(item);
                case "FBA92B54-E4A1-4CED-8C71-72BA307909C5":
                    return JsonConvert.DeserializeObject<BLObject.Favorites>(item);
                case "DD84F196-0028-4E38-A36D-27C214F65C53":
                    return JsonConvert.DeserializeObject<BLObject.Alert>(item);
                case "2F9F6C14-FA70-4F31-8BAB-01A32933EFCE":
                    return JsonConvert.DeserializeObject<BLObject.Column2D>(item);
                case "228D7392-9BE7-4D22-87A0-61444B48F7D2":
                    return JsonConvert.DeserializeObject<BLObject.Column3D>(item);
                case "2EF390CC-AB7A-402B-8624-6B38ECCC1440":
                    return JsonConvert.DeserializeObject<BLObject.Bar2D>(item);
                case "F7233BA2-B13C-4062-9E68-F2AE102B2ED2":
                    return JsonConvert.DeserializeObject<BLObject.Bar3D>(item);
                case "04941378-D5B2-462A-8A5F-C92BC344F1F1":
                    return JsonConvert.DeserializeObject<BLObject.Line2D>(item);
                case "9A6CBBEA-9108-4FC1-9A2E-1411139F41CF":
                    return JsonConvert.DeserializeObject<BLObject.Line3D>(item);
                case "2254A334-3C12-4F1C-A12C-82FADA556BA4":
                    return JsonConvert.DeserializeObject<BLObject.ColumnLine>(item);
                case "18923B34-9288-4079-B16A-C04ED1E09A63":
                    return JsonConvert.DeserializeObject<BLObject.Pie>(item);
                case "FD555BDE-8BAC-4F89-99CC-09C5D9C11F58":
                    return JsonConvert.DeserializeObject<BLObject.Gauge>(item);
                case "3E47D021-F7E6-42EC-96E3-C4626C7E176B":
                    return JsonConvert.DeserializeObject<BLObject.ScatterPlotChart>(item);
                case "DFEB1C9A-10A3-4BA3-BAD1-DA5108C703EA":
                    return JsonConvert.DeserializeObject<BLObject.FRPT>(item);
                case "7F8C5164-5960-4A65-9501-3DF88F90F4E5":
                    return JsonConvert.DeserializeObject<BLObject.FreeChart>(item);
                case "6F35DB66-32A8-43AE-8B4E-FB74FC8BA971":
                    return JsonConvert.DeserializeObject<BLObject.WebForm>(item);
                case "0C71443C-49B5-474D-B1CD-1A53030DEC53":
                    return JsonConvert.DeserializeObject<BLObject.MapView>(item);
                default:
                    return JsonConvert.DeserializeObject<ChartItem>(item);
            }
        }

        /// <summary>
        /// Previews an unsaved chart: the structure comes from client JSON, and an optional JObject
        /// becomes a DataTable handed to the provider. A null target sends a null table. The empty
        /// string again stands where a drilldown's original chart IID would go.
        /// </summary>
        public ChartQueryResult GetChartPreviewData(ChartQueryParam queryparam, string chartClass, string item, JObject target)
        {
            var structure = DeserializeChartStructure(chartClass, item);
            DataTable dt = target == null ? null : FICUtility.ConvertToDataTable(target);
            ChartDataProvider cp = new ChartDataProvider(this.ClientLanguage);
            return cp.GetChartQueryResult(queryparam, this.ClientLanguage, this.CurrentUserIID, "", structure, dt);
        }

        /// <summary>
        /// Same deserialization as the preview, but it carries the original chart IID for drilldown
        /// and never passes a table.
        /// </summary>
        public ChartQueryResult GetPreviewDrilldownChartData(string originalChartIID, ChartQueryParam queryparam, string chartClass, string item)
        {
            var structure = DeserializeChartStructure(chartClass, item);
            ChartDataProvider cp = new ChartDataProvider(this.ClientLanguage);
            return cp.GetChartQueryResult(queryparam, this.ClientLanguage, this.CurrentUserIID, originalChartIID, structure, null);
        }

        /// <summary>
        /// Drilldown from a stored chart: only the original chart IID is added to the plain
        /// GetChartData call.
        /// </summary>
        public ChartQueryResult GetDrilldownChartData(string originalChartIID, ChartQueryParam queryparam)
        {
            ChartDataProvider cp = new ChartDataProvider(this.ClientLanguage);
            return cp.GetChartQueryResult(queryparam, this.ClientLanguage, this.CurrentUserIID, originalChartIID);
        }

        /// <summary>
        /// Builds the chart type choices in a fixed order, each label looked up by resource key in
        /// the client's language. The order of the Add calls is the order the client receives.
        /// </summary>
        public ChartClassInfo[] GetChartClassList()
        {
            List<ChartClassInfo> cs = new List<ChartClassInfo>();

            ChartClassInfo cc = new ChartClassInfo("DD84F196-0028-4E38-A36D-27C214F65C53", ResManager.GetLanguage(this.ClientLanguage, "VALRITRA_FIC_CLIENT_FICCONTROLS_CHARTSELECTCTRL_A006"));
            cs.Add(cc);

            cc = new ChartClassInfo("2EF390CC-AB7A-402B-8624-6B38ECCC1440", ResManager.GetLanguage(this.ClientLanguage, "VALRITRA_FIC_CLIENT_FICCONTROLS_CHARTSELECTCTRL_A007"));
            cs.Add(cc);

            cc = new ChartClassInfo("F7233BA2-B13C-4062-9E68-F2AE102B2ED2", ResManager.GetLanguage(this.ClientLanguage, "VALRITRA_FIC_CLIENT_FICCONTROLS_CHARTSELECTCTRL_A008"));
            cs.Add(cc);

            cc = new ChartClassInfo("2F9F6C14-FA70-4F31-8BAB-01A32933EFCE", ResManager.GetLanguage(this.ClientLanguage, "VALRITRA_FIC_CLIENT_FICCONTROLS_CHARTSELECTCTRL_A009"));
            cs.Add(cc);

            cc = new ChartClassInfo("228D7392-9BE7-4D22-87A0-61444B48F7D2", ResManager.GetLanguage(this.ClientLanguage, "VALRITRA_FIC_CLIENT_FICCONTROLS_CHARTSELECTCTRL_A010"));
            cs.Add(cc);

            cc = new ChartClassInfo("FBA92B54-E4A1-4CED-8C71-72BA307909C5", ResManager.GetLanguage(this.ClientLanguage, "VALRITRA_FIC_CLIENT_FICCONTROLS_CHARTSELECTCTRL_A011"));
            cs.Add(cc);

            //如果安装了众阅，
            if (FICHostEnvironment.FRSInstalled)
            {
                // This entry is added only when FICHostEnvironment.FRSInstalled is true, and it
                // then sits between the sixth entry and the gauge entry.
                cc = new ChartClassInfo("DFEB1C9A-10A3-4BA3-BAD1-DA5108C703EA", ResManager.GetLanguage(this.ClientLanguage, "VALRITRA_FIC_CLIENT_FICCONTROLS_CHARTSELECTCTRL_A024"));
                cs.Add(cc);
            }
            cc = new ChartClassInfo("FD555BDE-8BAC-4F89-99CC-09C5D9C11F58", ResManager.GetLanguage(this.ClientLanguage, "VALRITRA_FIC_CLIENT_FICCONTROLS_CHARTSELECTCTRL_A012"));
            cs.Add(cc);

            cc = new ChartClassInfo("A570F4BD-79A9-488B-8D26-7D3871061718", ResManager.GetLanguage(this.ClientLanguage, "VALRITRA_FIC_CLIENT_FICCONTROLS_CHARTSELECTCTRL_A013"));
            cs.Add(cc);
            cc = new ChartClassInfo("10FDC141-4F5E-4EA8-AD69-1D1040CD3A5F", ResManager.GetLanguage(this.ClientLanguage, "VALRITRA_FIC_CLIENT_FICCONTROLS_CHARTSELECTCTRL_A014"));
            cs.Add(cc);
            cc = new ChartClassInfo("04941378-D5B2-462A-8A5F-C92BC344F1F1", ResManager.GetLanguage(this.ClientLanguage, "VALRITRA_FIC_CLIENT_FICCONTROLS_CHARTSELECTCTRL_A015"));
            cs.Add(cc);
            cc = new ChartClassInfo("9A6CBBEA-9108-4FC1-9A2E-1411139F41CF", ResManager.GetLanguage(this.ClientLanguage, "VALRITRA_FIC_CLIENT_FICCONTROLS_CHARTSELECTCTRL_A016"));
            cs.Add(cc);
            cc = new ChartClassInfo("0C0D543E-C659-4E9F-B408-CE9392A495AD", ResManager.GetLanguage(this.ClientLanguage, "VALRITRA_FIC_CLIENT_FICCONTROLS_CHARTSELECTCTRL_A017"));
            cs.Add(cc);
            cc = new ChartClassInfo("18923B34-9288-4079-B16A-C04ED1E09A63", ResManager.GetLanguage(this.ClientLanguage, "VALRITRA_FIC_CLIENT_FICCONTROLS_CHARTSELECTCTRL_A018"));
            cs.Add(cc);
            cc = new ChartClassInfo("3E47D021-F7E6-42EC-96E3-C4626C7E176B", ResManager.GetLanguage(this.ClientLanguage, "VALRITRA_FIC_CLIENT_FICCONTROLS_CHARTTYPESELECTIONCTRL_A014"));
            cs.Add(cc);
            cc = new ChartClassInfo("2254A334-3C12-4F1C-A12C-82FADA556BA4", ResManager.GetLanguage(this.ClientLanguage, "VALRITRA_FIC_CLIENT_FICCONTROLS_CHARTTYPESELECTIONCTRL_A015"));
            cs.Add(cc);
            cc = new ChartClassInfo("7F8C5164-5960-4A65-9501-3DF88F90F4E5", ResManager.GetLanguage(this.ClientLanguage, "VALRITRA_FIC_CLIENT_FICCONTROLS_CHARTTYPESELECTIONCTRL_A016"));
            cs.Add(cc);
            cc = new ChartClassInfo("A43A7DC9-F8F3-4202-84F8-34B3239960CC", ResManager.GetLanguage(this.ClientLanguage, "VALRITRA_FIC_CLIENT_FICCONTROLS_CHARTTYPESELECTIONCTRL_A010"));
            cs.Add(cc);
            cc = new ChartClassInfo("2CA6E0D1-D675-4A2C-8BEF-325CFCD674BB", ResManager.GetLanguage(this.ClientLanguage, "VALRITRA_FIC_CLIENT_FICCONTROLS_CHARTSELECTCTRL_A019"));
            cs.Add(cc);
            cc = new ChartClassInfo("1A810091-A69B-4FD0-9A4C-5D57AF7EBE7F", ResManager.GetLanguage(this.ClientLanguage, "VALRITRA_FIC_CLIENT_FICCONTROLS_CHARTSELECTCTRL_A020"));
            cs.Add(cc);
            cc = new ChartClassInfo("6F35DB66-32A8-43AE-8B4E-FB74FC8BA971", ResManager.GetLanguage(this.ClientLanguage, "VALRITRA_FIC_CLIENT_FICCONTROLS_CHARTTYPESELECTIONCTRL_A017"));
            cs.Add(cc);
            cc = new ChartClassInfo("0C71443C-49B5-474D-B1CD-1A53030DEC53", ResManager.GetLanguage(this.ClientLanguage, "VALRITRA_FIC_CLIENT_FICCONTROLS_CHARTTYPESELECTIONCTRL_A018"));
            cs.Add(cc);

            return cs.ToArray();
        }

        /// <summary>
        /// Grid widths are stored per user and keyed by a name plus a type string. Chart layouts
        /// use the chart IID with the Chart type, and management screens use a screen name with the
        /// Management type, through the same manager method.
        /// </summary>
        public void SaveChartGridLayout(BaseGridWidth[] gridColumns, string chartIID)
        {
            ChartManager.SaveChartGridLayout(gridColumns, this.CurrentUserIID, chartIID, EMGridWidthType.Chart.ToString());
        }

        public void SaveManagementGridLayout(BaseGridWidth[] gridColumns, string ManagementName)
        {
            ChartManager.SaveChartGridLayout(gridColumns, this.CurrentUserIID, ManagementName, EMGridWidthType.Management.ToString());
        }

        /// <summary>
        /// Deletes only the current user's Chart-type widths for this chart IID; management layouts
        /// under the same key are a different type and stay.
        /// </summary>
        public void DeleteGridWidth(string chartIID)
        {
            ChartManager.DeleteGridWidthByType(this.CurrentUserIID, EMGridWidthType.Chart.ToString(), chartIID);
        }

        public void DeleteManagementGridWidth(string ManagementName)
        {
            ChartManager.DeleteGridWidthByType(this.CurrentUserIID, EMGridWidthType.Management.ToString(), ManagementName);
        }

        /// <summary>
        /// Each of these save methods sends a ChartUserSelfInfo with just one property set from the
        /// argument, plus a null first argument; every other property keeps its default in the
        /// object passed.
        /// </summary>
        public void SaveUserOpertionValuesByY2Zero(string chartIID, bool SetYAxisToZero)
        {
            var chartSelf = new ChartUserSelfInfo()
            {
                SetYAxisToZero = SetYAxisToZero
            };
            ChartManager.SaveChartUserSelfInfo(null, chartSelf, CurrentUserIID, chartIID);
        }

        public void SaveUserOpertionValuesByAutoRefresh(string chartIID, bool autoRefresh)
        {
            var chartSelf = new ChartUserSelfInfo()
            {
                AutoRefresh = autoRefresh
            };
            ChartManager.SaveChartUserSelfInfo(null, chartSelf, this.CurrentUserIID, chartIID);

        }

        public void SaveUserOpertionValuesByUseChartPersonal(string chartIID, bool useChartPersonal)
        {
            var chartSelf = new ChartUserSelfInfo()
            {
                UseChartPersonal = useChartPersonal
            };
            ChartManager.SaveChartUserSelfInfo(null, chartSelf, this.CurrentUserIID, chartIID);
        }

        /// <summary>
        /// fixedColumns arrives as long and is narrowed to int. In the default unchecked context,
        /// values beyond the int range wrap, for example 4294967297 becomes 1.
        /// </summary>
        public void SaveUserOpertionValuesByFixedColumns(string chartIID, bool enabled, long fixedColumns)
        {
            var chartSelf = new ChartUserSelfInfo()
            {
                FixedColumnsEnabled = enabled,
                FixedColumns = (int)fixedColumns
            };
            ChartManager.SaveChartUserSelfInfo(null, chartSelf, this.CurrentUserIID, chartIID);
        }

        #endregion 图形操作

        #region 公共功能

        /// <summary>
        /// Skins are resolved per user and language.
        /// </summary>
        public StyleInfo[] GetAllSKin()
        {
            return WorkspaceManager.GetAllSKin(this.CurrentUserIID, this.ClientLanguage);
        }

        /// <summary>
        /// Color schemes need no user or language.
        /// </summary>
        public ChartColorScheme[] GetChartColorSchemes()
        {
            return ColorSchemeManager.GetChartColorSchemes();
        }

        public void SaveSchemeChartColor(ChartColor[] colors, string schemeIID)
        {
            ColorSchemeManager.SaveSchemeChartColor(colors, schemeIID);
        }

        /// <summary>
        /// GetGroupList
        /// </summary>
        /// <returns></returns>
        public CategoryInfo[] GetGroupList()
        {
            return OtherManager.GetGroupList();
        }

        /// <summary>
        /// GetLevelList
        /// </summary>
        /// <returns></returns>
        public LevelInfo[] GetLevelList()
        {
            return OtherManager.GetLevelList();
        }

        /// <summary>
        /// Unlike the chart data calls, URL generation also receives LoginSessionID along with the
        /// user IID.
        /// </summary>
        public GeneratorUrl[] GetGeneratorUrls(string ChartIID, ChartQueryParam param)
        {
            ChartDataProvider cp = new ChartDataProvider(this.ClientLanguage);
            return cp.GetGeneratorUrls(this.CurrentUserIID, this.LoginSessionID, ChartIID, param);
        }

        /// <summary>
        /// Same as GetGeneratorUrls, but builds URLs from an unsaved structure sent by the client.
        /// </summary>
        public GeneratorUrl[] GetGeneratorUrlsForPreview(string ChartIID, ChartQueryParam param, BLObject.BaseChartStructure structure)
        {
            ChartDataProvider cp = new ChartDataProvider(this.ClientLanguage);
            return cp.GetGeneratorUrls(this.CurrentUserIID, this.LoginSessionID, ChartIID, param, structure);
        }

        public void SaveUserMessageShowState(string MessagePoolID, string ShowState)
        {
            // ShowState travels as a string and is parsed with Convert.ToInt32, so "2" becomes 2,
            // null becomes 0, and non-numeric text throws FormatException before anything is
            // saved.
            MessageTypeManager.SaveUserMessageShowState(MessagePoolID, this.CurrentUserIID, Convert.ToInt32(ShowState));
        }

        public TableField[] GetDataTableFields(string dataTableIID)
        {
            DataTableManager dm = new DataTableManager();
            // Field lookup needs no user; the FICParams.IsRallaRiaSite flag is the only extra
            // input.
            return dm.TableFields(dataTableIID, FICParams.IsRallaRiaSite);
        }

        public Pivot[] DeduplicationPivots(QueryPivots query)
        {
            // Unlike the static OtherManager calls in this class, deduplication uses a new
            // OtherManager instance per call, with the current user and language.
            OtherManager om = new OtherManager();
            return om.DeduplicationPivots(query, this.CurrentUserIID, this.ClientLanguage);
        }
        public string GetGlobalVariableValue(string value)
        {
            return OtherManager.GetGlobalVariableValue(value);
        }
        public UserParameters GetUserParameters()
        {
            // Builds the parameters from the whole ClientContext rather than from just the user
            // IID.
            return UserParametersInfo.GetUserParameters(ClientContext);
        }

        /// <summary>
        /// 检查用户是否能访问公共文件夹
        /// </summary>
        /// <returns></returns>
        public bool CanAccessPublic()
        {
            return UserParametersInfo.CanAccessPublic(CurrentUserIID);
        }

        /// <summary>
        /// GetSysParamValue 无权限控制
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public string GetSysParamValue(string val)
        {
            // Looks up the value for the current user through Models.WorkspaceManager.
            return Models.WorkspaceManager.GetSysParamValue(val, CurrentUserIID);
        }

        public void WriteLog(string source, string message, string detail)
        {
            // Every client log entry is written at level "Error" with origin "Client", whatever
            // the message content, through the host's asynchronous writer.
            FICHostEnvironment.WriteLogAsyc("Error", "Client", source, message, detail);
        }

        public string GetPackageLogoICO(Int64 level, string objectIID, Int64 objectType)
        {
            // level and objectType arrive as Int64 and are narrowed to int for the package
            // manager.
            return new PackageManager().GetPackageLogoICO((int)level, objectIID, (int)objectType);
        }


        /// <summary>
        /// GetDependencysByDCId
        /// </summary>
        /// <param name="dataconnectionid"></param>
        /// <returns></returns>
        public Dependencys GetDependencysByDCId(string dataconnectionid)
        {
            return DataConnectionManager.GetDependencysByDCId(dataconnectionid);
        }

        /// <summary>
        /// Builds the URL the client should open. sitePath is joined verbatim, so it must end with
        /// its separator. When the user already has a token, the token and the site path are
        /// URL-encoded into a FleetRedirect.aspx query. Otherwise the manager builds a request URL
        /// from sitePath alone.
        /// </summary>
        public string FleetAuthRequest(string sitePath)
        {
            var sid = UserManager.GetValidateUserFleetToken(CurrentUserIID);
            if (sid != null)
            {
                return sitePath + "FleetRedirect.aspx?AuthResponse=" + HttpUtility.UrlEncode(sid) + "&path=" + HttpUtility.UrlEncode(sitePath);
            }
            else
            {
                return UserManager.GetFleetRequestUrl(sitePath);
            }
        }

        /// <summary>
        /// Notes are resolved by chart IID and language only; the current user is not passed.
        /// </summary>
        public string GetChartNote(string iid)
        {
            return FI.FIC.Models.ChartManager.GetChartNote(iid, this.ClientLanguage);
        }

        public string GetChartInternalNote(string iid)
        {
            return FI.FIC.Models.ChartManager.GetChartInternalNote(iid, this.ClientLanguage);
        }

        /// <summary>
        /// Fills each item's Texts by applying its Format to every value, for example format
        /// "Total: {0}" with value 5 gives "Total: 5". The same array is changed and returned.
        /// Items with no format or null Values keep their Texts unchanged. A value whose formatting
        /// throws is skipped, so Texts can be shorter than Values and positions can shift.
        /// </summary>
        public FormattedItem[] GetFormattedItems(FormattedItem[] items)
        {
            if (items != null && items.Length > 0)
            {
                for (int i = 0; i < items.Length; i++)
                {
                    FormattedItem item = items[i];
                    if (!string.IsNullOrEmpty(item.Format) && item.Values != null)
                    {
                        var list = new List<string>();
                        for (int j = 0; j < item.Values.Length; j++)
                        {
                            try
                            {
                                list.Add(string.Format(item.Format, item.Values[j]));
                            }
                            catch { }
                        }
                        item.Texts = list.ToArray();
                    }
                }
            }
            return items;
        }


        /// <summary>
        /// Checks the named user, not the caller. Admins pass at once without loading the chart.
        /// Otherwise the chart is loaded as that user and shallow-copied into a BaseChartStructure
        /// only to read DataTableIID. A chart with no data table passes. Otherwise the data table's
        /// filters decide, with chartIID parsed as a Guid, which throws if it is not one.
        /// </summary>
        public bool ValidateUserChartPermission(string userIID, string chartIID)
        {
            var user = UserManager.GetUserByUserIID(userIID);
            if (user.UserIsAdminOrSuperAdmin) return true;
            var chart = ChartManager.GetChartItem(chartIID,
                                                  userIID,
                                                  ClientLanguage);
            var userItem = new BLObject.BaseChartStructure();
            // The copy gives typed access to DataTableIID whatever concrete chart class was
            // loaded.
            ObjectAssistance.ShadowClone(chart, userItem);
            if (userItem.DataTableIID == null)
            {
                return true;
            }
            var dataTableModel = new DataTableManager().GetDataTableStructure(userItem.DataTableIID);

            var accessor = new DataTableProvider.FiltersHelper(user, dataTableModel, new Guid(chartIID));
            return accessor.CanAccessThisDT;
        }

        #endregion 公共功能
    }
}
