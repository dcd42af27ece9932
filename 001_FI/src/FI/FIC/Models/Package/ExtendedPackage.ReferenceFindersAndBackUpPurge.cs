/*
 * Finds, through direct SQL queries, which package objects a set of IIDs references or is
 * referenced by. It covers data tables to equipment connections, plugins and global filters;
 * messages and charts to data tables; charts to messages, color schemes and further charts; boards
 * to charts; workspaces to boards and plugins; plugins to connections; global filters to plugins;
 * and snapshots to source tables. Several lookups have a list overload that formats the IIDs with
 * ConvertToSqlFilterType and passes the resulting SQL IN-list text to a string overload; the
 * others quote the IIDs themselves by doubling apostrophes. Chart and data table lookups widen
 * their results through drill-down and extension recursion and through
 * FindDataTableReferenceDataTable. PurgePackageBackUp compares one package with earlier and later
 * imports that share its objects, then hands the deleted objects to RemoveBackUp, which strips
 * them from stored backups.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using Zenlanix;
using Zenlanix.Data;
using System.Data.SqlClient;
using System.Data.OracleClient;
using System.Linq.Expressions;
using FI.FIC.Models.Package;
namespace FI.FIC.Models.Package
{
    public static partial class ExtendedPackage
    {
        #region DataTable

        /// <summary>
        /// 查找引用指标卡数据表的设备IID
        /// </summary>
        public static List<string> FindDataTableReferenceEQPDC(List<string> dtIIDs)
        {
            // Equipment IIDs are collected lower-cased and without duplicates; a null or empty
            // input returns this list empty without querying.
            List<string> equipmentIds = new List<string>();
            DataTableStructure dataTable = null;
            if (dtIIDs == null || dtIIDs.Count == 0)
            {
                return equipmentIds;
            }
            // Each IID has its apostrophes doubled before joining, so the input a and b yields IID
            // in ('a','b').
            string sql = string.Format("select IID,[Type],DTTypeIID,DataTableSQL from DataTable where IID in ('{0}')", string.Join("','", dtIIDs.Select(i => i.Replace("'", "''"))));
            DataTable dtTable = FICDbAccess.GetDataTableBySQL(sql);
            foreach (DataRow row in dtTable.Rows)
            {
                // Any failure for a row lands in the empty catch and only that row is skipped, so
                // the remaining rows are still read. Failures include a Type that cannot be cast,
                // decryption or XML parsing errors, and an IID that is not a GUID.
                try
                {
                    dataTable = new DataTableStructure()
                    {
                        Type = (EMDataTableType)row["Type"],
                        DTTypeIID = row["DTTypeIID"].ToString(),
                        DataTableSQL = row["DataTableSQL"].ToString()
                    };
                    // Only custom-command tables whose DTTypeIID passes
                    // FICUtility.IsDailySalesExtendDataTable are examined; every other row
                    // contributes nothing.
                    if (dataTable.Type == EMDataTableType.CustomCommand && FICUtility.IsDailySalesExtendDataTable(dataTable.DTTypeIID))
                    {
                        // Decryption must come before parsing, because the XML is read afterwards
                        // from dataTable.DataTableSQL.
                        DataTableSecurity.DecryptDataTable(dataTable);
                        XElement dataTableSql = XElement.Parse(dataTable.DataTableSQL);
                        if (dataTableSql != null)
                        {
                            // Only the EQPConnection child directly under the root element is
                            // read; when it is missing, the row adds nothing.
                            XElement eqpIdElement = dataTableSql.Element("EQPConnection");
                            if (eqpIdElement != null)
                            {
                                string equipmentId = eqpIdElement.Value.ToLower();
                                // The Guid constructor serves only as a check: text that is not a
                                // GUID throws, and the catch drops the row before anything is
                                // added.
                                new Guid(equipmentId);
                                // The duplicate check runs on the lower-cased value, so case
                                // variants of the same IID count once.
                                if (!equipmentIds.Contains(equipmentId))
                                {
                                    equipmentIds.Add(equipmentId);
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            return equipmentIds;
        }
        /// <summary>
        /// 查找引用指标卡数据表的插件IID
        /// </summary>
        public static List<string> FindDataTableReferencePlugin(List<string> dtIIDs)
        {
            List<string> plugins = new List<string>();
            string sql = "";
            // dtIIDs must not be null; an empty list returns without any query.
            if (dtIIDs.Count < 1) { return plugins; }
            // strDTIIDs is the IN-list text shared by all four queries below.
            string strDTIIDs = ConvertToSqlFilterType(dtIIDs);
            // First source: plugins of global filters attached to the tables through TableFilter
            // rows with IsGlobal=1. DISTINCT already makes this first batch unique, so no Contains
            // check is needed here.
            sql = "select distinct PluginID from GlobalFilter where IID in (select GlobalFilterID from TableFilter where DataTableID in (" + strDTIIDs + ") and IsGlobal=1)";
            foreach (DataRow row in FICDbAccess.GetDataTableBySQL(sql).Rows)
            {
                plugins.Add(row["PluginID"].ToString());
            }
            // Second source: plugins of the tables' local filters (IsGlobal=0), each added only if
            // it is not already in the list.
            sql = "select distinct PluginID from TableFilter where DataTableID in (" + strDTIIDs + ") and IsGlobal=0";
            foreach (DataRow row in FICDbAccess.GetDataTableBySQL(sql).Rows)
            {
                if (!plugins.Contains(row["PluginID"].ToString()))
                {
                    plugins.Add(row["PluginID"].ToString());
                }
            }
            // Third source: data sources of the tables' parameters, merged into the same list as
            // the plugin IIDs.
            sql = "select distinct DataSourceID from TableParams where DTIID in (" + strDTIIDs + ")";
            foreach (DataRow row in FICDbAccess.GetDataTableBySQL(sql).Rows)
            {
                if (!plugins.Contains(row["DataSourceID"].ToString()))
                {
                    plugins.Add(row["DataSourceID"].ToString());
                }
            }
            // Fourth source: plugins named directly on table fields; rows with a null PluginIID
            // are excluded in SQL.
            sql = "select distinct PluginIID from TableField where PluginIID is not null and DataTableID in (" + strDTIIDs + ")";
            foreach (DataRow row in FICDbAccess.GetDataTableBySQL(sql).Rows)
            {
                if (!plugins.Contains(row["PluginIID"].ToString()))
                {
                    plugins.Add(row["PluginIID"].ToString());
                }
            }
            return plugins;
        }

        /// <summary>
        /// 查找引用指标卡数据表的全局过滤器IID
        /// </summary>
        public static List<string> FindDataTableReferenceGlobalFilter(List<string> dtIIDs)
        {
            List<string> globalFilters = new List<string>();
            string sql = "";
            // dtIIDs must not be null; an empty list returns without any query.
            if (dtIIDs.Count < 1) { return globalFilters; }
            string strDTIIDs = ConvertToSqlFilterType(dtIIDs);
            // Only filters flagged IsGlobal=1 are returned; local filters are picked up as plugin
            // references by FindDataTableReferencePlugin instead.
            sql = "select distinct GlobalFilterID from TableFilter where DataTableID in (" + strDTIIDs + ") and IsGlobal=1";
            foreach (DataRow row in FICDbAccess.GetDataTableBySQL(sql).Rows)
            {
                globalFilters.Add(row["GlobalFilterID"].ToString());
            }
            return globalFilters;
        }

        /// <summary>
        /// 查找引用消息
        /// </summary>
        public static List<string> FindMessageReferenceDataTable(List<string> iidlist)
        {
            List<string> subIIDList = new List<string>();

            // Returns an empty list for null or empty input without reaching the database.
            if (iidlist == null || iidlist.Count == 0)
            {
                return subIIDList;
            }
            // Apostrophes are doubled, and null entries stay null, which string.Join writes as
            // empty text, producing an '' item in the IN list.
            string sql = "select distinct DataTableID from MessageType where IID in ('" + string.Join("','", iidlist.Select(i => i == null ? null : i.Replace("'", "''")).ToArray()) + "')";
            DataTable dtTable = FICDbAccess.GetDataTableBySQL(sql);
            foreach (DataRow row in dtTable.Rows)
            {
                subIIDList.Add(row["DataTableID"].ToString());
            }
            // The directly referenced tables are widened with the tables that
            // FindDataTableReferenceDataTable finds for them. UnionList receives subIIDList as its
            // second argument, and subIIDList is the list returned.
            UnionList(FindDataTableReferenceDataTable(subIIDList), subIIDList);
            return subIIDList;
        }
        #endregion

        #region Chart
        /// <summary>
        /// 查找引用图形的数据表IID
        /// </summary>

        public static List<string> FindChartReferenceDataTable(List<string> chartIIDs)
        {
            // The list is formatted into IN-list text by ConvertToSqlFilterType and handled by the
            // string overload below.
            return FindChartReferenceDataTable(ConvertToSqlFilterType(chartIIDs));
        }
        public static List<string> FindChartReferenceDataTable(string chartIIDs)
        {
            List<string> subIIDList = new List<string>();
            string sql = "";
            // chartIIDs is already IN-list text; null or empty returns an empty list with no
            // query.
            if (string.IsNullOrEmpty(chartIIDs)) { return subIIDList; }
            // One query covers two sources: the chart property named DataTableIID, and free-chart
            // cells of CellType 1. For those cells, SUBSTRING(CellValue,0,37) keeps the first 36
            // characters, because SQL Server counts positions from 1. UNION removes duplicates
            // between the two parts.
            sql = string.Format(@"select distinct StringValue from ChartPropertyValue where ChartIID in ({0}) and PropertyName='DataTableIID'
union 
select distinct SUBSTRING(CellValue,0,37) as StringValue from FreeChartCell where CellType=1 and ChartIID in ({0})", chartIIDs);
            foreach (DataRow row in FICDbAccess.GetDataTableBySQL(sql).Rows)
            {
                subIIDList.Add(row["StringValue"].ToString());
            }
            // Data tables behind the messages these charts subscribe to are added next, skipping
            // any already found.
            sql = "select distinct DataTableID from MessageType where IID in (select MessageID from SubscribeMessage where ChartID in (" + chartIIDs + "))";
            foreach (DataRow row in FICDbAccess.GetDataTableBySQL(sql).Rows)
            {
                if (!subIIDList.Contains(row["DataTableID"].ToString()))
                {
                    subIIDList.Add(row["DataTableID"].ToString());
                }
            }
            // Tables that the found tables themselves reference are then merged in through
            // UnionList.
            UnionList(FindDataTableReferenceDataTable(subIIDList), subIIDList);
            return subIIDList;
        }

        /// <summary>
        /// 查找引用图形的图形IID
        /// </summary>
        /// <param name="chartList">需要扩大的图形集合，查找到的图形IID加入其中</param>
        public static void FindAllDrillDownCharts(List<string> chartList)
        {
            // chartList must not be null; an empty list is left unchanged and nothing is queried.
            if (chartList.Count < 1)
            {
                return;
            }
            string strCharts = ConvertToSqlFilterType(chartList);
            FindAllDrillDownCharts(chartList, strCharts);
        }
        /// <summary>
        /// chartList grows in place, and chartIIDs holds the IN-list text of every IID queried so
        /// far. Example: start with A, where A drills down to B and B has an extension column
        /// pointing to C. Round one adds B, then finds C using the list now holding A and B. Since
        /// something was added, round two runs with A, B and C, finds nothing new and stops.
        /// </summary>
        private static void FindAllDrillDownCharts(List<string> chartList, string chartIIDs)
        {
            string sql;
            //CHARTIIDLIST由外界传入，成员表示需要扩大的图形集合，方法结束时，成员个数进过处理，
            //此处将从数据库中找出的需要联合添加的图形IID存入CHARTIIDLIST中，以集合元素的多少作为再次调用此方法的标志。	
            bool bFurtherIID;
            string strCharts;
            // The IIDs of messages subscribed by these charts are formatted and appended to the
            // filter, so the DrillDown and ChartExtensionColumn queries below are also matched
            // against them.
            strCharts = ConvertToSqlFilterType(FindChartReferenceMessage(chartIIDs));
            // With no messages the filter stays as the chart IIDs alone, which avoids a stray
            // comma in the IN list.
            if (string.IsNullOrEmpty(strCharts))
            {
                strCharts = chartIIDs;
            }
            else
            {
                strCharts = chartIIDs + "," + strCharts;
            }
            //先查找钻取图形
            sql = "select DestChartIID from DrillDown where ChartIID in (" + strCharts + ")";
            // Each new drill-down target is added to chartList and appended, apostrophes doubled,
            // to strCharts. This lets both the extension query below and the next round include
            // it.
            DataTable dtTable = FICDbAccess.GetDataTableBySQL(sql);
            // Becomes true only when this round adds an IID not yet in chartList; it decides
            // whether to recurse. Since chartList can only grow, the recursion ends.
            bFurtherIID = false;
            foreach (DataRow row in dtTable.Rows)
            {
                if (!chartList.Contains(row["DestChartIID"].ToString()))
                {
                    chartList.Add(row["DestChartIID"].ToString());
                    strCharts = strCharts + ",'" + row["DestChartIID"].ToString().Replace("'", "''") + "'";
                    bFurtherIID = true;
                }
            }
            //再查找扩展图形
            sql = "select DestChartIID from ChartExtensionColumn where ChartIID in (" + strCharts + ")";
            // This query already sees the drill-down targets added just above, so a single round
            // can follow a drill-down and then an extension.
            dtTable = FICDbAccess.GetDataTableBySQL(sql);
            foreach (DataRow row in dtTable.Rows)
            {
                // Null or empty DestChartIID values are skipped.
                if (row["DestChartIID"] != System.DBNull.Value && (!string.IsNullOrEmpty(row["DestChartIID"].ToString())))
                {
                    if (!chartList.Contains(row["DestChartIID"].ToString()))
                    {
                        chartList.Add(row["DestChartIID"].ToString());
                        strCharts = strCharts + ",'" + row["DestChartIID"].ToString().Replace("'", "''") + "'";
                        bFurtherIID = true;
                    }
                }
            }
            // The enlarged strCharts is passed on, so the next round re-queries every chart found
            // so far, not only the new ones.
            if (bFurtherIID)
            {
                FindAllDrillDownCharts(chartList, strCharts);
            }
        }
        /// <summary>
        /// 查找引用图形的消息IID
        /// </summary>
        public static List<string> FindChartReferenceMessage(List<string> chartIIDs)
        {
            return FindChartReferenceMessage(ConvertToSqlFilterType(chartIIDs));
        }
        public static List<string> FindChartReferenceMessage(string chartIIDs)
        {
            List<string> subIIDList = new List<string>();

            if (string.IsNullOrEmpty(chartIIDs))
            {
                return subIIDList;
            }
            // Returns the distinct message IIDs subscribed by the given charts, or an empty list
            // for null or empty filter text.
            string sql = "select distinct MessageID from SubscribeMessage where ChartID in (" + chartIIDs + ")";
            DataTable dtTable = FICDbAccess.GetDataTableBySQL(sql);
            foreach (DataRow row in dtTable.Rows)
            {
                subIIDList.Add(row["MessageID"].ToString());
            }
            return subIIDList;
        }

        /// <summary>
        /// 查找图形引用的颜色方案IID
        /// </summary>
        public static List<string> FindChartReferenceColorScheme(List<string> chartIIDs)
        {
            return FindChartReferenceColorScheme(ConvertToSqlFilterType(chartIIDs));

        }
        public static List<string> FindChartReferenceColorScheme(string chartIIDs)
        {
            List<string> subIIDList = new List<string>();
            string sql = "";
            if (string.IsNullOrEmpty(chartIIDs)) { return subIIDList; }
            // ISNULL(StringValue,'') <> '' drops both null and empty color scheme values.
            sql = string.Format(@"select distinct StringValue from ChartPropertyValue where ChartIID in ({0}) and PropertyName='ColorScheme' and ISNULL(StringValue,'') <> ''", chartIIDs);

            foreach (DataRow row in FICDbAccess.GetDataTableBySQL(sql).Rows)
            {
                subIIDList.Add(row["StringValue"].ToString());
            }

            return subIIDList;
        }
        #endregion

        #region Board
        /// <summary>
        /// 查找面板引用的图形IID
        /// </summary>
        public static List<string> FindBoardReferenceChart(List<string> boardIIDList)
        {
            return FindBoardReferenceChart(ConvertToSqlFilterType(boardIIDList));
        }
        public static List<string> FindBoardReferenceChart(string boardIIDs)
        {
            List<string> subIIDList = new List<string>();
            string sql = "";
            if (string.IsNullOrEmpty(boardIIDs)) { return subIIDList; }
            // Only ChartContainer rows whose UserIID is null are read.
            sql = "select distinct ChartIID from ChartContainer where UserIID is null and BoardID in (" + boardIIDs + ")";
            foreach (DataRow row in FICDbAccess.GetDataTableBySQL(sql).Rows)
            {
                subIIDList.Add(row["ChartIID"].ToString());
            }
            // The board's charts are then extended in place with every drill-down and extension
            // chart; if no charts were found, this returns at once.
            FindAllDrillDownCharts(subIIDList);
            return subIIDList;
        }
        #endregion
        #region ClientWorkspace
        /// <summary>
        /// 查找工作区引用的面板IID
        /// </summary>
        public static List<string> FindWorkspaceReferenceBoard(List<string> workspaceIIDs)
        {
            List<string> subIIDList = new List<string>();
            string sql = "";
            if (workspaceIIDs == null || workspaceIIDs.Count == 0)
            {
                return subIIDList;
            }
            string strWSPIIDs = ConvertToSqlFilterType(workspaceIIDs);
            // Only WSPBoard rows whose UserIID is null are counted.
            sql = "select distinct BoardID from WSPBoard where UserIID is null and WSPID in (" + strWSPIIDs + ")";
            foreach (DataRow row in FICDbAccess.GetDataTableBySQL(sql).Rows)
            {
                subIIDList.Add(row["BoardID"].ToString());
            }
            return subIIDList;
        }
        /// <summary>
        /// 查找工作区引用的指标卡IID
        /// </summary>
        public static List<string> FindWorkspacePivotReferencePlugin(List<string> workspaceIIDs)
        {
            List<string> subIIDList = new List<string>();
            string sql = "";
            if (workspaceIIDs == null || workspaceIIDs.Count == 0)
            {
                return subIIDList;
            }
            string strWSPIIDs = ConvertToSqlFilterType(workspaceIIDs);
            // Pivot data sources that are null or equal to the all-zero GUID are excluded.
            // Selecting from Plugin keeps only IIDs that exist in that table.
            sql = "select distinct IID from Plugin where IID in (select DataSoruceIID from WorkspacePivot where  WorkspaceIID in(" + strWSPIIDs + ") and  DataSoruceIID is not null and DataSoruceIID <> '00000000-0000-0000-0000-000000000000')";
            foreach (DataRow row in FICDbAccess.GetDataTableBySQL(sql).Rows)
            {
                subIIDList.Add(row["IID"].ToString());
            }
            return subIIDList;
        }
        #endregion
        #region plugin
        /// <summary>
        /// 查找插件引用的外部数据源IID
        /// </summary>
        public static List<string> FindPluginReferenceExternalDataSource(List<string> plugIIDs)
        {
            List<string> subIIDList = new List<string>();
            string sql = "";
            if (plugIIDs == null || plugIIDs.Count == 0)
            {
                return subIIDList;
            }
            // The IN list is quoted here rather than through ConvertToSqlFilterType: apostrophes
            // are doubled and null entries become empty items.
            string strPlugINIDs = string.Join("','", plugIIDs.Select(i => i == null ? null : i.Replace("'", "''")).ToArray());
            // Plugin.DataTableIID leads to the PluginDataTable row, whose ConnectionIID is
            // returned when it is not null.
            sql = "select distinct ConnectionIID from PluginDataTable where ConnectionIID is not null and IID in (select DataTableIID from Plugin where IID in ('" + strPlugINIDs + "'))";
            foreach (DataRow row in FICDbAccess.GetDataTableBySQL(sql).Rows)
            {
                subIIDList.Add(row["ConnectionIID"].ToString());
            }
            return subIIDList;
        }
        #endregion

        #region globalFilter
        /// <summary>
        /// 查找全局过滤器引用的指标卡IID
        /// </summary>
        public static List<string> FindGloalFilterReferenceDataSource(List<string> globalIIDs)
        {
            List<string> subIIDList = new List<string>();
            string sql = "";
            if (globalIIDs == null || globalIIDs.Count == 0)
            {
                return subIIDList;
            }
            string strPlugINIDs = string.Join("','", globalIIDs.Select(i => i == null ? null : i.Replace("'", "''")).ToArray());
            // GlobalFilter.PluginID values that are null or all-zero are excluded, and the outer
            // select keeps only IIDs present in Plugin.
            sql = "select distinct IID from Plugin where IID in (select PluginID from GlobalFilter where IID in('" + strPlugINIDs + "') and  PluginID is not null and PluginID <> '00000000-0000-0000-0000-000000000000')";
            foreach (DataRow row in FICDbAccess.GetDataTableBySQL(sql).Rows)
            {
                subIIDList.Add(row["IID"].ToString());
            }
            return subIIDList;
        }
        #endregion

        #region snapshots
        /// <summary>
        /// 查找快照引用的数据表IID
        /// </summary>
        public static List<string> FindSnapshotReferenceDT(List<string> snapshotIIDs)
        {
            List<string> subIIDList = new List<string>();
            string sql = "";
            if (snapshotIIDs == null || snapshotIIDs.Count == 0)
            {
                return subIIDList;
            }
            string strPlugINIDs = string.Join("','", snapshotIIDs.Select(i => i == null ? null : i.Replace("'", "''")).ToArray());
            // SourceDT is aliased as IID, the column name read below.
            sql = "select distinct SourceDT as IID from Snapshots where [ID] in ('" + strPlugINIDs + "')";
            foreach (DataRow row in FICDbAccess.GetDataTableBySQL(sql).Rows)
            {
                subIIDList.Add(row["IID"].ToString());
            }
            return subIIDList;
        }
        #endregion

        #region PackageBackUp
        /// <summary>
        ///清除备份时 旧包中新增数据 
        /// </summary>
        /// <param name="packInfo">新的package</param>
        /// <param name="DelListdic">需要删除的redicid,可根据type取list</param>
        public static void PurgePackageBackUp(PackageInfo packInfo, Dictionary<BusinessObjectType, List<string>> DelListdic, FISqlTransaction tran)
        {
            // Loads every PackageList row of other packages that holds an object also listed in
            // packInfo, newest import first. This order decides which package each object maps to
            // below.
            DataTable dtpacklist = GetDataTable(tran, string.Format(@"select a.ImportTime, a.IID,a.PackageID,a.PackageName,a.Contructor,a.Version,b.ObjectIID,b.ObjectType 
from PackageInfo a,PackageList b where a.IID = b.PackageIID 
and a.IID <>'{0}'
and b.ObjectIID in (select ObjectIID from PackageList where PackageIID ='{0}')
order by a.ImportTime desc", packInfo.IID.ToString().Replace("'", "''")));
            // With no shared objects there is nothing to purge and the method ends.
            if (dtpacklist != null && dtpacklist.Rows.Count > 0)
            {
                //获得前期导入的导入包
                dtpacklist.DefaultView.RowFilter = string.Format(" ImportTime < #{0}#", packInfo.ImportTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                // The row filter set just above compares ImportTime as a DataView date literal to
                // millisecond precision; rows with exactly packInfo's time fall into neither set.
                // Each type and object is kept once, at its first row, so with newest-first order
                // each object maps to the latest package imported before packInfo.
                List<PackageList> packlistdatapre = new List<PackageList>();
                if (dtpacklist.DefaultView.Count > 0)
                {
                    for (int i = 0; i < dtpacklist.DefaultView.Count; i++)
                    {

                        string objectIID = dtpacklist.DefaultView[i]["ObjectIID"].ToString();
                        int objectType = int.Parse(dtpacklist.DefaultView[i]["ObjectType"].ToString());
                        if (packlistdatapre.FirstOrDefault(m => m.ObjectType == objectType && m.ObjectIID == objectIID) == null)
                        {
                            packlistdatapre.Add(new PackageList
                            {
                                PackageIID = dtpacklist.DefaultView[i]["IID"].ToString(),
                                ObjectIID = objectIID,
                                ObjectType = objectType
                            });
                        }
                    }
                }

                //获得后期导入的导入包
                dtpacklist.DefaultView.RowFilter = string.Format(" ImportTime > #{0}#", packInfo.ImportTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                // For later packages a duplicate overwrites PackageIID, so the last row in
                // newest-first order wins. Example: if later packages P4 and P3, with P3 imported
                // first, both hold object X, then P4 is seen first and X ends up mapped to P3, the
                // package imported soonest after packInfo.
                List<PackageList> packlistdatanext = new List<PackageList>();
                if (dtpacklist.DefaultView.Count > 0)
                {
                    for (int i = 0; i < dtpacklist.DefaultView.Count; i++)
                    {

                        string objectIID = dtpacklist.DefaultView[i]["ObjectIID"].ToString();
                        int objectType = int.Parse(dtpacklist.DefaultView[i]["ObjectType"].ToString());
                        var temp = packlistdatanext.FirstOrDefault(m => m.ObjectType == objectType && m.ObjectIID == objectIID);
                        if (temp == null)
                        {
                            packlistdatanext.Add(new PackageList
                            {
                                PackageIID = dtpacklist.DefaultView[i]["IID"].ToString(),
                                ObjectIID = objectIID,
                                ObjectType = objectType
                            });
                        }
                        else
                        {
                            temp.PackageIID = dtpacklist.DefaultView[i]["IID"].ToString();
                        }
                    }
                }
                //获得所有在导入包中包含了删除对象的packageiid对象
                List<string> iidlist = packlistdatapre.Select(m => m.ObjectIID).ToList();
                // Object IIDs from both sets are combined and made distinct; the object type is
                // not part of this key.
                iidlist.AddRange(packlistdatanext.Select(m => m.ObjectIID));
                var cc = iidlist.Distinct().ToList();
                // packlistdatanext1 collects deleted objects found both before and after packInfo,
                // and packlistdatanextNotDel collects deleted objects found only after it. Objects
                // present only in earlier packages are not handled at all.
                List<PackageList> packlistdatanext1 = new List<PackageList>();//后续包真正需要处理的数据                                              
                List<PackageList> packlistdatanextNotDel = new List<PackageList>();
                foreach (var objectId in cc)
                {
                    // Both lookups match on ObjectIID alone and take the first entry with that
                    // IID, whatever its type.
                    PackageList tempOld = packlistdatanext.FirstOrDefault(m => m.ObjectIID == objectId);
                    PackageList tempPre = packlistdatapre.FirstOrDefault(m => m.ObjectIID == objectId);
                    // An object qualifies only if a later package holds it and DelListdic lists it
                    // under that entry's type. The dictionary indexer throws KeyNotFoundException
                    // for a missing type, so every type seen in later packages needs a key.
                    if (tempOld != null && DelListdic[(BusinessObjectType)tempOld.ObjectType].Contains(objectId.ToString()))
                    {
                        if (tempPre != null)
                        {
                            packlistdatanext1.Add(tempOld);
                        }
                        else
                        {
                            packlistdatanextNotDel.Add(tempOld);
                        }
                    }
                }

                if (packlistdatanext1.Count > 0)
                {
                    //获取后期导入包的备份文件
                    byte[] backupcontent = FICDbAccess.GetRC1BySQL("select PackageBack from PackageContent where PackageIID={0}", packInfo.IID) as byte[];
                    DataSet ds = ToDataSet(backupcontent);
                    // If ToDataSet yields null, this whole branch is skipped; after that, the
                    // DataSet is prepared by ProcessOldData with packInfo before any removal.
                    if (ds != null)
                    {
                        //处理oldpackage
                        ProcessOldData(ds, packInfo);
                        // Objects are grouped by the later package holding them, and each group is
                        // passed with this DataSet to the four-argument RemoveBackUp overload.
                        foreach (var g in packlistdatanext1.GroupBy(m => m.PackageIID))
                        {
                            RemoveBackUp(g.Key, ds, g.ToList(), tran);
                        }
                    }
                }

                if (packlistdatanextNotDel.Count > 0)
                {
                    // Objects without an earlier package go, grouped by later package, to the
                    // three-argument overload below, which loads and rewrites that package's own
                    // backup.
                    foreach (var g in packlistdatanextNotDel.GroupBy(m => m.PackageIID))
                    {
                        RemoveBackUp(g.Key, g.ToList(), tran);
                    }
                }
            }
        }

        //已知packageIID和Package List，从package back中删除对应的数据
        private static void RemoveBackUp(string newPackageIID, List<PackageList> gList, FISqlTransaction tran)
        {
            // Null or empty groups return without touching the database.
            if (gList == null || (gList != null && gList.Count == 0))
            {
                return;
            }
            // The package record is read through the transaction, while the backup bytes on the
            // next line are read through FICDbAccess.
            PackageInfo newpackInfo = tran.GetObjectsBySQL<PackageInfo>("select * from PackageInfo where IID={0}", newPackageIID).FirstOrDefault();
            //获取package back
            byte[] backupcontent = FICDbAccess.GetRC1BySQL("select PackageBack from PackageContent where PackageIID={0}", newPackageIID) as byte[];
            DataSet ds = ToDataSet(backupcontent);
            if (ds != null)
            {
                //获得packagelist中需要处理的数据group by类型
                var serterData = gList.GroupBy(p => (BusinessObjectType)p.ObjectType, p => p.ObjectIID.ToString());
                //重新设置排序后放入字典中
                Dictionary<BusinessObjectType, List<string>> dic = new Dictionary<BusinessObjectType, List<string>>();
                // Builds a dictionary holding one list of object IIDs for each object type in the
                // group.
                foreach (var pp in serterData)
                {
                    dic.Add(pp.Key, pp.ToList());
                }
                //判断主备份文包中是否在后续的导入中含有。
                Func<BusinessObjectType, Predicate<string>> lst = (t) =>
                {
                    List<string> lstTemp = null;
                    Predicate<string> predicate = null;
                    // lst maps a type to a membership test for DeleteImportObjectData. A type with
                    // IIDs gets its list sorted in place, and any other type gets a test that
                    // always returns false.
                    if (dic != null && dic.TryGetValue(t, out lstTemp) && lstTemp.Count > 0)
                    {
                        lstTemp.Sort();
                        // BinarySearch relies on the default-order sort done just above; on an
                        // unsorted list it could miss IDs.
                        predicate = (id) => { return lstTemp.BinarySearch(id) >= 0; };
                    }
                    else
                    {
                        predicate = (id) => { return false; };
                    }
                    return predicate;
                };
                // The DataSet is prepared with this package's own PackageInfo before any deletion.
                ProcessOldData(ds, newpackInfo);
                //1.先删除导入对象的数据
                DeleteImportObjectData(ds, lst);
                //2.删除数据
                if (dic != null && dic.Count > 0)
                {
                    foreach (var pair in dic)
                    {
                        List<string> list = pair.Value;
                        list.Sort();
                        // Sorting here keeps the binary-search test valid for this loop as well.
                        Predicate<string> predicate = (id) => { return list.BinarySearch(id) >= 0; };
                        switch (pair.Key)
                        {
                            case BusinessObjectType.Board:
                                // For boards, rows of the backup's WSPBoard table whose BoardID is
                                // listed are removed.
                                RemoveDataRow(ds, "WSPBoard", "BoardID", predicate);
                                break;
                            case BusinessObjectType.Chart:
                                // For charts, rows of ChartContainer whose ChartIID is listed are
                                // removed.
                                RemoveDataRow(ds, "ChartContainer", "ChartIID", predicate);
                                break;
                            // No other type removes rows at this step; every type has already
                            // reached DeleteImportObjectData through lst.
                            case BusinessObjectType.ColorScheme://新版本可以不用处理
                                break;
                            case BusinessObjectType.CompositeChart://客户端图形不再继续使用该字段，暂时不用处理
                                break;
                            case BusinessObjectType.Dashboard://报表仪表板
                                break;
                            case BusinessObjectType.DataTable:
                                break;
                            case BusinessObjectType.DataTableColDrillRule://新版本暂时不用处理
                                break;
                            case BusinessObjectType.Display://第一版本不做处理
                                break;
                            case BusinessObjectType.Encrypt_Object://暂时不进行处理
                                break;
                            case BusinessObjectType.FRSParameter:
                                break;
                            case BusinessObjectType.GlobalFilter://使用到的指标卡随着备份的删除而不再保存
                                break;
                            case BusinessObjectType.IndicatorCard:
                                break;
                            case BusinessObjectType.OldCompositeChart:
                                break;
                            case BusinessObjectType.RulesPackage://规则包暂时不用处理
                                break;
                            case BusinessObjectType.UserGroup:
                                break;
                            case BusinessObjectType.UserRule:
                                break;
                            case BusinessObjectType.Workspace:
                                break;
                            default:
                                break;
                        }
                    }
                }
                // The changed DataSet is passed to UpdatePackageBack along with this package's IID
                // and the same transaction.
                UpdatePackageBack(ds, newPackageIID, tran);
            }
        }
        #endregion
    }
}
