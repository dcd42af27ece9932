/*
 * Declares the FIC query service's remote calls as signatures only, with no behaviour of its own.
 * The using directives bring in the data objects, chart types, enumerations and JSON types that
 * the parameters and results use. Because a request can reach only what is declared here, adding,
 * renaming or retyping a member changes what clients can call.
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
    /// The FIC query service: workspaces, boards and charts as the user sees them, chart data and drill-downs, and the user's own settings.
    /// A request names this interface as its service type (ServiceProcessor); only its methods can
    /// be called remotely, so it lists every public method of FICQueryService.
    /// </summary>
    public interface IFICQuery
    {
        bool TestConnection();
        WorkSpace[] GetWorkspaces();
        /// <summary>
        /// The workspace, board and chart lists below all filter by a category IID, a level, a
        /// creator and a name. The save-as list takes the same filter arguments as the filtered
        /// list beside it.
        /// </summary>
        WorkSpaceInfo[] GetWorkspaceByFilter(string groupIID, Int64 level, string creator, string workspaceName);
        WorkSpaceInfo[] GetWorkspaceSaveAsList(string groupIID, Int64 level, string creator, string workspaceName);
        WorkSpaceInfo GetWorkspaceByIID(string wspIID);
        WorkSpacePivotInfo[] GetWorkSpacePivotInfo(string wspIID);
        /// <summary>
        /// Unlike GetWorkSpacePivotInfo, it is passed the pivot structures in the call, so it can
        /// describe pivots that exist only in the request.
        /// </summary>
        WorkSpacePivotInfo[] GetTempWorkSpacePivotInfo(string wspIID, WorkspacePivotStructure[] wspPivots);
        WorkSpace GetDefaultWorkspace();
        bool GetWorkspacePersonalCheck(string wspIID);
        Board[] GetBoards(string wspiid);
        BoardClient[] GetBoardsClient(string wspiid);
        BoardInfo GetBoardByIID(string boardiid);
        BoardPivots[] GetBoardPivots(string boardIID, string wspIID);
        BoardInfo[] GetBoardsByFilter(string groupIID, Int64 level, string creator, string boardName);
        BoardInfo[] GetBoardSaveAsList(string groupIID, Int64 level, string creator, string boardName);
        /// <summary>
        /// The search is passed as three separate strings: a field, an operator and a value.
        /// </summary>
        DataTableModel GetBoardPivotData(string pivotIID, string SearchField, string SearchOprator, string SValue);
        ChartListItemInfo[] GetCharts(string boardiid, bool useDefault);
        ChartInfo[] GetChartsByFilter(string type, string groupIID, Int64 level, string creator, string chartName, bool getPinned);
        /// <summary>
        /// This is the only chart list here that is given the user's IID as an argument instead of
        /// leaving it out of the signature.
        /// </summary>
        ChartInfo[] GetChartsByFilterForSubscription(string userIid, string type, string groupIID, Int64 level, string creator, string chartName, bool getPinned);
        ChartInfo[] GetChartList(string type, string groupIID, Int64 level, string chartName);
        ChartInfo[] GetChartSaveAsList(string type, string groupIID, Int64 level, string creator, string chartName);
        ChartQueryResult GetChartData(ChartQueryParam queryparam);
        /// <summary>
        /// Takes the same query parameter as GetChartData plus an explicit user IID.
        /// </summary>
        ChartQueryResult GetChartDataWithNoWait(ChartQueryParam queryparam, string userIid);
        ChartItem GetChartStructure(string chartIid);
        ChartItem GetChartStructureByEmail(string chartIid);
        /// <summary>
        /// The preview calls also carry a chart class and item string. This one also carries a JSON
        /// target object.
        /// </summary>
        ChartQueryResult GetChartPreviewData(ChartQueryParam queryparam, string chartClass, string item, JObject target);
        ChartQueryResult GetPreviewDrilldownChartData(string originalChartIID, ChartQueryParam queryparam, string chartClass, string item);
        /// <summary>
        /// Drill-down calls are given the IID of the chart being drilled from, as well as the
        /// query.
        /// </summary>
        ChartQueryResult GetDrilldownChartData(string originalChartIID, ChartQueryParam queryparam);
        ChartClassInfo[] GetChartClassList();
        /// <summary>
        /// Grid widths are saved and deleted in pairs: one pair keyed by chart IID, the other by a
        /// management name.
        /// </summary>
        void SaveChartGridLayout(BaseGridWidth[] gridColumns, string chartIID);
        void SaveManagementGridLayout(BaseGridWidth[] gridColumns, string ManagementName);
        void DeleteGridWidth(string chartIID);
        void DeleteManagementGridWidth(string ManagementName);
        /// <summary>
        /// Each of these four calls stores one per-chart user setting. The fixed-columns call
        /// carries both an enabled flag and a column count.
        /// </summary>
        void SaveUserOpertionValuesByY2Zero(string chartIID, bool SetYAxisToZero);
        void SaveUserOpertionValuesByAutoRefresh(string chartIID, bool autoRefresh);
        void SaveUserOpertionValuesByUseChartPersonal(string chartIID, bool useChartPersonal);
        void SaveUserOpertionValuesByFixedColumns(string chartIID, bool enabled, long fixedColumns);
        StyleInfo[] GetAllSKin();
        ChartColorScheme[] GetChartColorSchemes();
        void SaveSchemeChartColor(ChartColor[] colors, string schemeIID);
        CategoryInfo[] GetGroupList();
        LevelInfo[] GetLevelList();
        GeneratorUrl[] GetGeneratorUrls(string ChartIID, ChartQueryParam param);
        /// <summary>
        /// Uses the BLObject alias for the structure being previewed, since the chart is passed in
        /// rather than read by IID alone.
        /// </summary>
        GeneratorUrl[] GetGeneratorUrlsForPreview(string ChartIID, ChartQueryParam param, BLObject.BaseChartStructure structure);
        void SaveUserMessageShowState(string MessagePoolID, string ShowState);
        TableField[] GetDataTableFields(string dataTableIID);
        Pivot[] DeduplicationPivots(QueryPivots query);
        string GetGlobalVariableValue(string value);
        UserParameters GetUserParameters();
        bool CanAccessPublic();
        string GetSysParamValue(string val);
        void WriteLog(string source, string message, string detail);
        string GetPackageLogoICO(Int64 level, string objectIID, Int64 objectType);
        Dependencys GetDependencysByDCId(string dataconnectionid);
        string FleetAuthRequest(string sitePath);
        string GetChartNote(string iid);
        string GetChartInternalNote(string iid);
        FormattedItem[] GetFormattedItems(FormattedItem[] items);
        /// <summary>
        /// Takes both the user and the chart IIDs and answers with a single yes or no.
        /// </summary>
        bool ValidateUserChartPermission(string userIID, string chartIID);
    }
}
