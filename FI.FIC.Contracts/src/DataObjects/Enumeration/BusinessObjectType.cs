/*
 * Numbers the kinds of FIC business objects. The explicit values run from 0 to 33 without gaps,
 * and it is the number that is kept, so existing members must keep their values and a new kind
 * goes after 33.
 */
using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Kind of a FIC business object (stored as ObjectType in package lists, permissions and notifications).
    /// </summary>
    [Serializable]
    public enum BusinessObjectType
    {
        WorkSpace = 0,
        /// <summary>
        /// Workspace is a second name for 0. Turning 0 back into text may give either spelling, so
        /// compare these values by number and not by name.
        /// </summary>
        Workspace = WorkSpace,
        Board = 1,
        Chart = 2,
        MessageType = 3,
        DataTable = 4,
        DataConnection = 5,
        DataSource = 6,
        GlobalFilter = 7,
        DataTableCacheSchedule = 8,
        Snapshot = 9,
        ColorScheme = 10,
        Plugin = 11,
        PluginDataTable = 12,
        VirtualDC = 13,
        BoardPivot = 14,
        ChartPivot = 15,
        ChartXY = 16,
        CompositeChart = 17,
        OldCompositeChart = 18,
        Dashboard = 19,
        DataTableColDrillRule = 20,
        Display = 21,
        Encrypt_Object = 22,
        FRSParameter = 23,
        FreeChartCell = 24,
        IndicatorCard = 25,
        Message = 26,
        Multilevelfield = 27,
        RulesPackage = 28,
        ScatterPlotStyle = 29,
        TableField = 30,
        Tablefilter = 31,
        UserGroup = 32,
        UserRule = 33
    }
}
