/*
 * Applies an imported package to the database inside an FISqlTransaction. The Delete methods
 * remove rows that already exist for the objects being imported. The Set methods write the
 * package's DataSet tables back through SaveDataTableByAdd. Three methods handle link tables
 * (WSPBoard, ChartContainer and WorkspacePivotRelation). They drop package rows whose link is
 * already in the database, and they delete database links to boards or charts that are missing
 * from the package but listed in constructorObject. Every other Delete method takes a ready-made
 * SQL IN list, returns at once when it is null or empty, and has a Set method for the same kind of
 * object.
 */
using FI.FIC.Models.Security;
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects.Enumeration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Linq;
using System.Xml.Serialization;

namespace FI.FIC.Models.Package
{
    public static partial class ExtendedPackage
    {
        /// <summary>
        /// 删除工作状态环境下对象数据
        /// </summary>
        /// <param name="dicWS">工作状态ID列表</param>
        /// <param name="dicBoard">仪表盘ID列表</param>
        /// <param name="dataSet">导入导出数据集</param>
        /// <param name="constructorObject">外部对象列表</param>
        /// <param name="tran">当前事务数据库</param>
        private static void DeleteWSPBoardObjectData(Dictionary<string, string> dicWS, Dictionary<string, string> dicBoard, DataSet dataSet, DataTable constructorObject, FISqlTransaction tran)
        {
            // All work depends on the package carrying a WSPBoard table. Without it, neither the
            // package filtering nor the database deletes run.
            if (dataSet.Tables.Contains("WSPBoard"))
            {
                DataTable WSPBoard = dataSet.Tables["WSPBoard"];
                DataRow[] drs;
                // Only the dictionary values, the workspace IDs, are read. Keys are ignored, and a
                // null or empty value is skipped.
                foreach (KeyValuePair<string, string> item in dicWS)
                {
                    if (!string.IsNullOrEmpty(item.Value))
                    {
                        // This reads the workspace's board links that have no UserIID, once per
                        // workspace and inside tran. The deletes below do not refresh this
                        // snapshot.
                        DataTable UserWSPBoard = GetDataTable(tran, string.Format("select * from WSPBoard where WSPID='{0}' and UserIID is null", item.Value));
                        #region   这里将导入包中的WSPBoard数据进行加以过滤  仅需要导入ws中引用的Board
                        foreach (KeyValuePair<string, string> itemBoard in dicBoard)
                        {
                            if (!string.IsNullOrEmpty(itemBoard.Value))
                            {
                                // This selects the package rows that link this workspace to this
                                // board. The array is empty when there are none.
                                drs = WSPBoard.Select(string.Format("WSPID='{0}' AND BoardID='{1}'", item.Value, itemBoard.Value));
                                if (drs != null && drs.Length > 0)
                                {
                                    foreach (DataRow dr in drs)
                                    {

                                        // Example: if the database already links workspace W to
                                        // board B and the package has a row (W, B), the package
                                        // row is dropped, so a later SaveDataTableByAdd on
                                        // WSPBoard does not see it. Removing rows while looping is
                                        // fine here because drs is a separate array, not the Rows
                                        // collection.
                                        if (UserWSPBoard.Select(string.Format("BoardID='{0}'", itemBoard.Value)).Length > 0)
                                        {
                                            WSPBoard.Rows.Remove(dr);  //如果数据库中已存在对应数据  这里移除
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                        #region  单条执行删除WSPBoard
                        // The second pass runs over the database links. A link is deleted only
                        // when its board is absent from dicBoard and constructorObject has a Board
                        // entry with that ID as NewObjectIID.
                        foreach (DataRow drUser in UserWSPBoard.Rows)
                        {
                            // The ID is upper-cased before ContainsValue, which compares strings
                            // case-sensitively. So it only matches dicBoard values that are held
                            // in upper case.
                            string Uboardid = drUser["BoardID"].ToString().ToUpper();  //需要特别处理的Board   
                            if (!dicBoard.ContainsValue(Uboardid))
                            {
                                // ObjectType is matched against the integer value of
                                // BusinessObjectType.Board, so an entry of another type with the
                                // same IID does not lead to a delete.
                                drs = constructorObject.Select(string.Format("NewObjectIID='{0}' AND ObjectType={1}", Uboardid, (int)BusinessObjectType.Board));
                                if (drs != null && drs.Length > 0)
                                {
                                    // The statement is keyed on WSPID and BoardID only.
                                    ExecuteSQL(tran, string.Format("delete from WSPBoard where WSPID='{0}' AND BoardID='{1}'", item.Value, Uboardid));
                                   
                                }
                            }
                        }
                        #endregion
                    }
                }
            }
        }

        /// <summary>
        /// 删除仪表盘环境下对象数据
        /// </summary>
        /// <param name="dicBoard">仪表盘ID列表</param>
        /// <param name="dicChart">图表ID列表</param>
        /// <param name="dataSet">导入导出数据集</param>
        /// <param name="constructorObject">外部对象列表</param>
        /// <param name="tran">当前事务数据库</param>
        private static void DeleteChartContainerObjectData(Dictionary<string, string> dicBoard, Dictionary<string, string> dicChart,  DataSet dataSet, DataTable constructorObject, FISqlTransaction tran)
        {
            // This follows the same two-pass scheme as DeleteWSPBoardObjectData, one level down.
            // Boards hold charts through ChartContainer rows keyed on BoardID and ChartIID.
            if (dataSet.Tables.Contains("ChartContainer"))
            {
                DataTable ChartContainer = dataSet.Tables["ChartContainer"];
                DataRow[] drs;
                foreach (KeyValuePair<string, string> item in dicBoard)
                {
                    if (!string.IsNullOrEmpty(item.Value))
                    {
                        // This reads the board's chart placements that have no UserIID, once per
                        // board and without a refresh after deletes.
                        DataTable UserChartContainer = GetDataTable(tran, string.Format("select * from ChartContainer where BoardID='{0}' and UserIID is null", item.Value));
                        #region   这里将导入包中的ChartContainer数据进行加以过滤  仅需要导入ws中引用的ChartContainer
                        foreach (KeyValuePair<string, string> itemChart in dicChart)
                        {
                            if (!string.IsNullOrEmpty(itemChart.Value))
                            {
                                drs = ChartContainer.Select(string.Format("BoardID='{0}' AND ChartIID='{1}'", item.Value, itemChart.Value));
                                if (drs != null && drs.Length > 0)
                                {
                                    foreach (DataRow dr in drs)
                                    {
                                        // Example: when board B already holds chart C in the
                                        // database, the package row (B, C) is removed from the
                                        // package's ChartContainer table.
                                        if (UserChartContainer.Select(string.Format("ChartIID='{0}'", itemChart.Value)).Length > 0)
                                        {
                                            ChartContainer.Rows.Remove(dr);  //如果数据库中已存在对应数据  这里移除
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                        #region  单条执行删除ChartContainer
                        foreach (DataRow drUser in UserChartContainer.Rows)
                        {
                            // The ID is upper-cased before the case-sensitive ContainsValue check,
                            // as in the WSPBoard pass.
                            string Cchartid = drUser["ChartIID"].ToString().ToUpper();  //需要特别处理的chart
                            if (!dicChart.ContainsValue(Cchartid))
                            {
                                // The placement is deleted only when constructorObject lists this
                                // chart with the Chart object type.
                                drs = constructorObject.Select(string.Format("NewObjectIID='{0}' AND ObjectType={1}", Cchartid, (int)BusinessObjectType.Chart));
                                if (drs != null && drs.Length > 0)
                                {
                                    // The statement is keyed on BoardID and ChartIID only.
                                    ExecuteSQL(tran, string.Format("delete from ChartContainer where BoardID='{0}' AND ChartIID='{1}'", item.Value, Cchartid));
                                  
                                }
                            }
                        }
                        #endregion
                    }
                }
            }
        }

        /// <summary>
        /// 删除关联图表环境下对象数据
        /// </summary>
        /// <param name="dicWS">工作状态ID列表</param>
        /// <param name="dicBoard">仪表盘ID列表</param>
        /// <param name="dicChart">图表ID列表</param>
        /// <param name="dataSet">导入导出数据集</param>
        /// <param name="constructorObject">外部对象列表</param>
        /// <param name="tran">当前事务数据库</param>
        private static void DeleteWSPPiovtObjectData(Dictionary<string, string> dicWS, Dictionary<string, string> dicBoard, Dictionary<string, string> dicChart,DataSet dataSet, DataTable constructorObject, FISqlTransaction tran)
        {
            // Reconciles three-way links between workspace, board and chart. Rows whose ChartIID
            // is Guid.Empty or null act as board-level links and are handled after the chart loop,
            // apart from chart-level links.
            if (dataSet.Tables.Contains("WorkspacePivotRelation")) //如果关系表已存在   判断以下三个表是否存在数据   ，如果存在则循环判断，放回导入包中  否则不做处理
            {
                DataTable WpR = dataSet.Tables["WorkspacePivotRelation"];
                // drs is reused for both package and database selections. boardDrs and expDrs hold
                // the constructorObject matches for the board and the chart.
                DataRow[] drs,expDrs,boardDrs;
                DataTable dtWR;
                foreach (KeyValuePair<string, string> itemWs in dicWS)
                {
                    if (!string.IsNullOrEmpty(itemWs.Value))
                    {
                        // This reads all relation rows for the workspace, with no UserIID filter,
                        // once per workspace. Deletes made further down do not update it.
                        dtWR = GetDataTable(tran, string.Format("select * from WorkspacePivotRelation where WorkspacePivotIID='{0}'", itemWs.Value));
                        foreach (KeyValuePair<string, string> itemBoard in dicBoard)
                        {
                            if (!string.IsNullOrEmpty(itemBoard.Value))
                            {
                                foreach (KeyValuePair<string, string> itemChart in dicChart)
                                {
                                    if (!string.IsNullOrEmpty(itemChart.Value))
                                    {
                                        // This selects the package rows for the exact triple
                                        // (workspace, board, chart) taken from the three
                                        // dictionaries.
                                        drs = WpR.Select(string.Format("WorkspacePivotIID='{0}' AND BoardIID='{1}' AND ChartIID='{2}'", itemWs.Value, itemBoard.Value, itemChart.Value));  //导入包中的数据
                                        if (drs != null && drs.Length > 0)
                                        {
                                            foreach (DataRow dr in drs)
                                            {
                                                // 注意：不删除boardid对应的关系对象ChartIID=empty  重要；
                                                DataRow[] dbDrs = dtWR.Select(string.Format("BoardIID='{0}' AND  ChartIID='{1}'", itemBoard.Value,  itemChart.Value)); //工作状态数据
                                                // dbDrs needs no workspace condition because dtWR
                                                // was read for itemWs only. Any database row with
                                                // the same board and chart makes the package row a
                                                // duplicate.
                                                if (dbDrs.Length > 0)
                                                {
                                                    WpR.Rows.Remove(dr);  //如果两个表有重复数据  首先将导入包中的重复数据移除
                                                }
                                            }
                                        }
                                        //过滤条件   BoardIID,chartiid 如果不都包含在导入包中   则将工作状态中的数据删除掉
                                        #region
                                        drs = dtWR.Select("ChartIID is not null");

                                        // This cleanup sits inside the chart loop. It repeats for
                                        // every board and chart pair over the same dtWR rows, and
                                        // repeating a delete for a key already removed changes
                                        // nothing.
                                        foreach (DataRow drtw in drs)
                                        {
                                            string Boardid = drtw["BoardIID"].ToString().ToUpper();  //需要特别处理的WorkspacePivotRelation     
                                            string chartid = drtw["ChartIID"].ToString().ToUpper();  //需要特别处理的WorkspacePivotRelation            
                                            // Example: the database row (B1, C9) where B1 is in
                                            // dicBoard and C9 is not is a candidate. It is deleted
                                            // only if constructorObject lists B1 as a Board and C9
                                            // as a Chart.
                                            if (!(dicBoard.ContainsValue(Boardid) && dicChart.ContainsValue(chartid)))
                                            {
                                                boardDrs = constructorObject.Select(string.Format("NewObjectIID='{0}' AND ObjectType={1}", Boardid, (int)BusinessObjectType.Board));
                                                expDrs = constructorObject.Select(string.Format("NewObjectIID='{0}' AND ObjectType={1}", chartid, (int)BusinessObjectType.Chart));
                                                if (boardDrs != null && boardDrs.Length > 0 && expDrs != null && expDrs.Length > 0)
                                                {
                                                    
                                                    // The delete is limited to the current workspace and
                                                    // the exact board and chart IDs.
                                                    ExecuteSQL(tran, string.Format("delete from WorkspacePivotRelation where WorkspacePivotIID='{0}' AND BoardIID='{1}' AND ChartIID='{2}'", itemWs.Value, Boardid, chartid));
                                               
                                                }
                                            }
                                        }
                                        #endregion
                                    }
                                }
                                //过滤条件 ChartIID=empty
                                drs = WpR.Select(string.Format("WorkspacePivotIID='{0}' AND BoardIID='{1}' AND (ChartIID='{2}' OR ChartIID is null)", itemWs.Value, itemBoard.Value,  Guid.Empty)); 
                                // This selects board-level package rows, where ChartIID is
                                // Guid.Empty (formatted as the hyphenated zero GUID) or null. Such
                                // a row is dropped when the database already has any board-level
                                // link for this board.
                                if (drs != null && drs.Length > 0)
                                {
                                    foreach (DataRow dr in drs)
                                    {
                                        DataRow[] dbDrs = dtWR.Select(string.Format("BoardIID='{0}' AND (ChartIID='{1}' OR ChartIID is null)",  itemBoard.Value, Guid.Empty)); //工作状态数据
                                        if (dbDrs.Length > 0)
                                        {
                                            WpR.Rows.Remove(dr);  //如果两个表有重复数据  首先将导入包中的重复数据移除

                                        }
                                    }


                                }
                                #region
                                // Database board-level links are checked once for each board of
                                // dicBoard, always over the same dtWR rows.
                                drs = dtWR.Select(string.Format("ChartIID='{0}' OR ChartIID is null", Guid.Empty));

                                foreach (DataRow drtw in drs)
                                {
                                    string Boardid = drtw["BoardIID"].ToString().ToUpper();  //需要特别处理的WorkspacePivotRelation 
                                    if (!dicBoard.ContainsValue(Boardid)) //如果导入包不包含该仪表盘  则删除工作状态中的数据
                                    {
                                        // Deletion also requires the board to appear in
                                        // constructorObject with the Board object type.
                                        boardDrs = constructorObject.Select(string.Format("NewObjectIID='{0}' AND ObjectType={1}", Boardid, (int)BusinessObjectType.Board));

                                        if (boardDrs != null && boardDrs.Length > 0 )
                                        {
                                            // One statement removes both forms of board-level
                                            // link, Guid.Empty and null ChartIID.
                                            ExecuteSQL(tran, string.Format("delete from WorkspacePivotRelation where WorkspacePivotIID='{0}' AND BoardIID='{1}' AND (ChartIID='{2}' OR ChartIID is null)", itemWs.Value, Boardid, Guid.Empty));
                                       
                                        }
                                    }
                                }
                                #endregion
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Builds one batch of delete statements for the charts in iids, a SQL IN list that is
        /// inserted as is. Some deletes find their rows through a subquery on ChartPivot,
        /// DrillDown, DrilldownForUrl, ChartDynamicYProportion, FavoriteItem, ScatterPlotStyle or
        /// ChartExtensionColumn. Each of these comes before the delete of the table its subquery
        /// reads, because afterwards that subquery would find nothing.
        /// </summary>
        private static void DeleteChartObjectData(string iids, FISqlTransaction tran)
        {
            string sql = "";
            //删除导入IID对应的图表及其关联对象
            if (string.IsNullOrEmpty(iids))
            {
                return;
            }
            // ChartPivotData rows are found through ChartPivot, which is emptied further down.
            sql = sql + "delete from ChartPivotData where PivotIID in (select IID from ChartPivot where ChartIID in (" + iids + "));\r\n";

            // This goes through two levels, DrilldownForUrl and then DrillDown, so it must precede
            // the deletes of both.
            sql = sql + "delete from DrilldownUrlParamValues where IID in (select IID from DrilldownForUrl where DrilldownIID in (select IID from DrillDown where ChartIID in (" + iids + ")));\r\n";

            sql = sql + "delete from DrilldownForUrl where DrillDownIID in (select IID from DrillDown where ChartIID in (" + iids + "));\r\n";

            sql = sql + "delete from DrillDownDetail where DrillDownIID in (select IID from DrillDown where ChartIID in (" + iids + "));\r\n";

            sql = sql + "delete from DrillDownFilter where DrillDownIID in (select IID from DrillDown where ChartIID in (" + iids + "));\r\n";

            sql = sql + "delete from DrillDownY where DrillDownIID in (select IID from DrillDown where ChartIID in (" + iids + "));\r\n";

            // ChartDynamicYColor is found through ChartDynamicYProportion, and FavoriteContent
            // through FavoriteItem. Both parent tables are deleted later in the batch.
            sql = sql + "delete from ChartDynamicYColor where ProportionIID in (select IID from ChartDynamicYProportion where ChartIID in (" + iids + "));\r\n";

            sql = sql + "delete from FavoriteContent where FavoritesTypeIID in (select IID from FavoriteItem where ChartIID in (" + iids + "));\r\n";

            // From here on, most statements key directly on ChartIID, so their order among
            // themselves does not matter to the subqueries.
            sql = sql + "delete from Chart where IID in (" + iids + ");\r\n";

            sql = sql + "delete from ChartFilter where ChartIID in (" + iids + ");\r\n";

            sql = sql + "delete from ChartParamValue where ChartIID in (" + iids + ");\r\n";

            sql = sql + "delete from ChartPivot where ChartIID in (" + iids + ");\r\n";

            sql = sql + "delete from ChartPropertyValue where ChartIID in (" + iids + ");\r\n";

            sql = sql + "delete from ChartLanguage where ChartIID in (" + iids + ");\r\n";

            sql = sql + "delete from ChartPivotLanguage where ChartIID in (" + iids + ");\r\n";

            sql = sql + "delete from ChartXYLanguage where ChartIID in (" + iids + ");\r\n";

            sql = sql + "delete from ChartAggregateLanguage where ChartIID in (" + iids + ");\r\n";

            sql = sql + "delete from ChartSort where ChartIID in (" + iids + ");\r\n";

            sql = sql + "delete from ChartXYZ where ChartIID in (" + iids + ");\r\n";

            sql = sql + "delete from DrillDown where ChartIID in (" + iids + ");\r\n";

            // SubscribeMessage is matched on its ChartID column.
            sql = sql + "delete from SubscribeMessage where ChartID in (" + iids + ");\r\n";

            sql = sql + "delete from ChartDynamicYProportion where ChartIID in (" + iids + ");\r\n";

            sql = sql + "delete from ChartDynamicYDataComposition where ChartIID in (" + iids + ");\r\n";

            sql = sql + "delete from ChartDynamicYData where ChartIID in (" + iids + ");\r\n";

            sql = sql + "delete from ChartGaugeDynamicData where ChartIID in (" + iids + ");\r\n";

            sql = sql + "delete from ChartGaugeDynamicY where ChartIID in (" + iids + ");\r\n";

            sql = sql + "delete from ChartTotalRow where ChartIID in (" + iids + ");\r\n";

            sql = sql + "delete from ChartTotalRowColumn where ChartIID in (" + iids + ");\r\n";

            sql = sql + "delete from ChartTotalRowColumnObject where ChartIID in (" + iids + ");\r\n";

            sql = sql + "delete from FavoriteItem where ChartIID in (" + iids + ");\r\n";

            #region 自由表清除相关
            // ScatterPlotFilter is reached through ScatterPlotStyle, so it is deleted before
            // ScatterPlotStyle.
            sql = sql + "delete from ScatterPlotFilter where ScatterStyleIID in ( select IID from ScatterPlotStyle where ChartIID in(" + iids + "));\r\n";

            sql = sql + "delete from ScatterPlotStyle where ChartIID in(" + iids + ");\r\n";

            sql = sql + "delete from ScatterTargetStructure where  ChartIID in(" + iids + ");\r\n";
            //自由表清除

            sql = sql + "delete from FreeChartCell where  ChartIID in(" + iids + ");\r\n";

            sql = sql + "delete from FreeChartCellColorFilter where  ChartIID in(" + iids + ");\r\n";

            sql = sql + "delete from FreeChartCellLanguage where  ChartIID in(" + iids + ");\r\n";

            sql = sql + "delete from FreeChartColumn where  ChartIID in(" + iids + ");\r\n";

            sql = sql + "delete from FreeChartRow where  ChartIID in(" + iids + ");\r\n";

            sql = sql + "delete from FreeChartCellDataFilter where  ChartIID in(" + iids + ");\r\n";

            #endregion

            #region 交叉表清除
            // The language and parameter rows of extension columns are matched through
            // ChartExtensionColumn IIDs. They are removed before ChartExtensionColumn, which comes
            // last in the batch.
            sql = sql + "delete from ChartExtensionColumnLanguage where  IID in(select IID from ChartExtensionColumn where  ChartIID in(" + iids + "));\r\n";

            sql = sql + "delete from ChartExtensionColumnParamValue where  IID in(select IID from ChartExtensionColumn where  ChartIID in(" + iids + "));\r\n";

            sql = sql + "delete from ChartExtensionDetail where  ChartIID in(" + iids + ");\r\n";

            sql = sql + "delete from ChartExtensionFilter where  ChartIID in(" + iids + ");\r\n";

            sql = sql + "delete from ChartExtensionY where  ChartIID in(" + iids + ");\r\n";

            sql = sql + "delete from ChartExtensionColumn where  ChartIID in(" + iids + ");\r\n";

            #endregion
            // The whole batch goes to ExecuteSQL in one call. Statements are separated by
            // semicolons and CRLF.
            ExecuteSQL(tran, sql);
        }

        /// <summary>
        /// Message-type IDs are matched against ChartIID in DrillDown, ChartFilter and
        /// ChartParamValue as well as against the message tables. So this clears drilldown data
        /// hung on a message type the same way it is cleared for a chart.
        /// </summary>
        private static void DeleteMessageTypeObjectData(string iids, FISqlTransaction tran)
        {
            string sql = "";
            if (string.IsNullOrEmpty(iids))
            {
                return;
            }
            // The drilldown child tables come first because they find their rows through
            // DrillDown, which is deleted last.
            sql = sql + "delete from DrillDownDetail where DrillDownIID in (select IID from DrillDown where ChartIID in (" + iids + "));\r\n";
            sql = sql + "delete from DrillDownFilter where DrillDownIID in (select IID from DrillDown where ChartIID in (" + iids + "));\r\n";
            sql = sql + "delete from DrillDownY where DrillDownIID in (select IID from DrillDown where ChartIID in (" + iids + "));\r\n";
            // DrilldownUrlParamValues goes through DrilldownForUrl, so it runs before the
            // DrilldownForUrl delete on the next line.
            sql = sql + "delete from DrilldownUrlParamValues where IID in (select IID from DrilldownForUrl where DrillDownIID in (select IID from DrillDown where ChartIID in (" + iids + ")));\r\n";
            sql = sql + "delete from DrilldownForUrl where DrillDownIID in (select IID from DrillDown where ChartIID in (" + iids + "));\r\n";
            sql = sql + "delete from MessageType where IID in (" + iids + ");\r\n";
            sql = sql + "delete from Messagekey where MessageID in (" + iids + ");\r\n";
            sql = sql + "delete from MessageParams where MessageID in (" + iids + ");\r\n";
            sql = sql + "delete from MessageFilter where MessageIID in (" + iids + ");\r\n";
            // Only shared filters are removed, meaning those whose UserIID is null or empty.
            // Per-user filters stay.
            sql = sql + "delete from ChartFilter where ChartIID in (" + iids + ") and (UserIID is null or UserIID='');\r\n";
            sql = sql + "delete from ChartParamValue where ChartIID in (" + iids + ");\r\n";
            sql = sql + "delete from DrillDown where ChartIID in (" + iids + ");\r\n";
            ExecuteSQL(tran, sql);
        }

        /// <summary>
        /// Deletes a data table's definition with its fields, parameters, filters, transformation
        /// rows, class links and master-side table relations, in one batch.
        /// </summary>
        private static void DeleteDataTableObjectData(string iids, FISqlTransaction tran)
        {
            string sql = "";
            if (string.IsNullOrEmpty(iids))
            {
                return;
            }
            sql = sql + "delete from DataTable where IID in (" + iids + ");\r\n";
            // MultiLevelField is found through TableField, so it runs before TableField is
            // deleted.
            sql = sql + "delete from MultiLevelField where TableFieldIID in (select IID from TableField where DataTableID in (" + iids + "));\r\n";
            sql = sql + "delete from TableField where DataTableID in (" + iids + ");\r\n";
            sql = sql + "delete from TableParams where DTIID in (" + iids + ");\r\n";
            sql = sql + "delete from TableFilter where DataTableID in (" + iids + ");\r\n";
            // TransformationTable rows are matched on ContactIID, not on a data-table column name.
            sql = sql + "delete from TransformationTable where ContactIID in (" + iids + ");\r\n";
            sql = sql + "delete from TransformationRowValue where DTIID in (" + iids + ");\r\n";
            sql = sql + "delete from TransformationColumn where DTIID in (" + iids + ");\r\n";
            sql = sql + "delete from DataTableClassRelation where DataTableIID in (" + iids + ")\r\n";
            sql = sql + "delete from TableRelation where MasterTableIID in (" + iids + ")\r\n";
            ExecuteSQL(tran, sql);
        }

        /// <summary>
        /// Only the DataConnection rows are removed. Nothing here cascades to tables that use the
        /// connection.
        /// </summary>
        private static void DeleteDataConnectionObjectData(string iids, FISqlTransaction tran)
        {
            string sql = "";
            if (string.IsNullOrEmpty(iids))
            {
                return;
            }
            sql = sql + "delete from DataConnection where IID in (" + iids + ");\r\n";
            ExecuteSQL(tran, sql);
        }

        private static void DeleteDataSourceObjectData(string iids, FISqlTransaction tran)
        {
            string sql = "";
            if (string.IsNullOrEmpty(iids))
            {
                return;
            }
            // PluginDataTable rows are found through Plugin.DataTableIID, so this must run before
            // the Plugin rows are deleted.
            sql = sql + "delete from PluginDataTable where IID in(select DataTableIID from Plugin where IID in (" + iids + "));\r\n";
            sql = sql + "delete from Plugin where IID in (" + iids + ");\r\n";
            sql = sql + "delete from PluginCaption where PluginIID in (" + iids + ");\r\n";
            sql = sql + "delete from PluginDataImport where PluginIID in (" + iids + ");\r\n";
            ExecuteSQL(tran, sql);
        }

        /// <summary>
        /// Removes the GlobalFilter rows for the given IIDs in tran.
        /// </summary>
        private static void DeleteGlobalFilterObjectData(string iids, FISqlTransaction tran)
        {
            string sql = "";
            if (string.IsNullOrEmpty(iids))
            {
                return;
            }
            sql = sql + "delete from GlobalFilter where IID in (" + iids + ");\r\n";
            ExecuteSQL(tran, sql);
        }

        private static void DeleteSnapshotObjectData(string iids, FISqlTransaction tran)
        {
            if (string.IsNullOrEmpty(iids))
            {
                return;
            }
            // The snapshot rows are matched on the bracket-quoted ID column, and their
            // SnapshotToFRS rows on SnapshotID.
            string sql = "delete from Snapshots where [ID] in (" + iids + ");\r\n";
            string sqlFRS = "delete from SnapshotToFRS where SnapshotID in (" + iids + ");\r\n";
            // There are two separate ExecuteSQL calls, Snapshots first and then SnapshotToFRS,
            // both in tran.
            ExecuteSQL(tran, sql);
            ExecuteSQL(tran, sqlFRS);
        }

        /// <summary>
        /// Removes cache schedules in tran, then removes the cached tables and their registry rows
        /// through a second connection.
        /// </summary>
        private static void DeleteDataTableCacheObjectData(string iids, FISqlTransaction tran)
        {
            if (string.IsNullOrEmpty(iids))
            {
                return;
            }
            string sql = "delete from DataTableCacheSchedule where [IID] in (" + iids + ");\r\n";
            ExecuteSQL(tran, sql);
            // Everything after this point runs on a separate FISqlConnection, outside tran, so a
            // rollback of tran does not restore dropped cache tables or registry rows.
            FISqlConnection ficDb = new FISqlConnection(FICParams.FICExtDbConnectionString);
            List<string> list = new List<string>();
            // A failed lookup is caught and ignored. The list then stays empty and no table is
            // dropped.
            try
            {
                // The cache table names are read before their FICLOCALCACHEOBJECT rows are deleted
                // below, because after that delete they could no longer be found.
                sql = "select CacheDataTableName from FICLOCALCACHEOBJECT where [DataTableIID] in (" + iids + ");\r\n";
                var dataTable = ficDb.GetDataTableBySQL(sql);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    foreach (DataRow dr in dataTable.Rows)
                    {
                        // Column 0 is CacheDataTableName, the only column the query selects.
                        list.Add(dr[0].ToString());
                    }
                }
            }
            catch { }
            if (list.Count > 0)
            {
                foreach (string item in list)
                {
                    // Each drop has its own try, so one failing drop does not stop the others.
                    try
                    {
                        ficDb.ExecSQL("drop table [" + item + "]");
                    }
                    catch { }
                }
            }
            // The registry rows are deleted whether or not the drops succeeded, and any error is
            // ignored.
            try
            {
                sql = "delete from FICLOCALCACHEOBJECT where DataTableIID in (" + iids + ");\r\n";
                ficDb.ExecSQL(sql);
            }
            catch { }
        }

        private static void DeleteColorSchemeObjectData(string iids, FISqlTransaction tran)
        {
            if (string.IsNullOrEmpty(iids))
            {
                return;
            }
            // The color scheme rows are matched on SchemeIID.
            string sql = "delete from ColorScheme where [SchemeIID] in (" + iids + ");\r\n";
            ExecuteSQL(tran, sql);
        }


        /// <summary>
        /// Writes the workspace tables from the package, the WorkSpace table first and then its
        /// language, board link, pivot and relation tables. The WSPBoard and WorkspacePivotRelation
        /// rows are whatever remains after any trimming by the Delete methods. Four IsCover column
        /// names go only with the WorkSpace table.
        /// </summary>
        private static void SetWorkspaceObjectData(DataSet dataSet, FISqlTransaction tran)
        {
            SaveDataTableByAdd(dataSet, "WorkSpace", tran, new string[] { "IsCoverRefreshTime", "IsCoverTargetData", "IsCoverMaxRecCount", "IsCoverTableFilter" });
            SaveDataTableByAdd(dataSet, "WorkSpaceLanguage", tran);
            SaveDataTableByAdd(dataSet, "WSPBoard", tran);
            SaveDataTableByAdd(dataSet, "WorkspacePivot", tran);
            SaveDataTableByAdd(dataSet, "WorkspacePivotLanguage", tran);
            SaveDataTableByAdd(dataSet, "WorkspacePivotRelation", tran);
        }

        /// <summary>
        /// Board tables follow the same pattern. Board takes the IsCover column list, and
        /// ChartContainer holds the rows left after any trimming by DeleteChartContainerObjectData.
        /// </summary>
        private static void SetBoardObjectData(DataSet dataSet, FISqlTransaction tran)
        {
            SaveDataTableByAdd(dataSet, "Board", tran, new string[] { "IsCoverRefreshTime", "IsCoverTargetData", "IsCoverMaxRecCount", "IsCoverTableFilter" });
            SaveDataTableByAdd(dataSet, "BoardLanguage", tran);
            SaveDataTableByAdd(dataSet, "ChartContainer", tran);
            SaveDataTableByAdd(dataSet, "BoardPivot", tran);
            SaveDataTableByAdd(dataSet, "BoardPivotLanguage", tran);
            SaveDataTableByAdd(dataSet, "BoardChartPivot", tran);
        }

        /// <summary>
        /// Writes the same 45 tables that DeleteChartObjectData clears, with the subquery-linked
        /// child tables first and then Chart with the IsCover column list.
        /// </summary>
        private static void SetChartObjectData(DataSet dataSet, FISqlTransaction tran)
        {
            SaveDataTableByAdd(dataSet, "ChartPivotData", tran);
            SaveDataTableByAdd(dataSet, "DrillDownDetail", tran);
            SaveDataTableByAdd(dataSet, "DrillDownFilter", tran);
            SaveDataTableByAdd(dataSet, "DrillDownY", tran);
            SaveDataTableByAdd(dataSet, "DrilldownUrlParamValues", tran);
            SaveDataTableByAdd(dataSet, "DrilldownForUrl", tran);
            SaveDataTableByAdd(dataSet, "ChartDynamicYColor", tran);
            SaveDataTableByAdd(dataSet, "FavoriteContent", tran);

            SaveDataTableByAdd(dataSet, "Chart", tran, new string[] { "IsCoverRefreshTime", "IsCoverTargetData", "IsCoverMaxRecCount", "IsCoverTableFilter" });
            SaveDataTableByAdd(dataSet, "ChartFilter", tran);
            SaveDataTableByAdd(dataSet, "ChartParamValue", tran);
            SaveDataTableByAdd(dataSet, "ChartPivot", tran);
            SaveDataTableByAdd(dataSet, "ChartLanguage", tran);
            SaveDataTableByAdd(dataSet, "ChartPivotLanguage", tran);
            SaveDataTableByAdd(dataSet, "ChartXYLanguage", tran);
            SaveDataTableByAdd(dataSet, "ChartAggregateLanguage", tran);
            SaveDataTableByAdd(dataSet, "ChartPropertyValue", tran);
            SaveDataTableByAdd(dataSet, "ChartSort", tran);
            SaveDataTableByAdd(dataSet, "ChartXYZ", tran);
            SaveDataTableByAdd(dataSet, "DrillDown", tran);
            SaveDataTableByAdd(dataSet, "SubscribeMessage", tran);
            SaveDataTableByAdd(dataSet, "ChartDynamicYProportion", tran);
            SaveDataTableByAdd(dataSet, "ChartDynamicYDataComposition", tran);
            SaveDataTableByAdd(dataSet, "ChartDynamicYData", tran);
            SaveDataTableByAdd(dataSet, "ChartGaugeDynamicData", tran);
            SaveDataTableByAdd(dataSet, "ChartGaugeDynamicY", tran);
            SaveDataTableByAdd(dataSet, "ChartTotalRow", tran);
            SaveDataTableByAdd(dataSet, "ChartTotalRowColumn", tran);
            SaveDataTableByAdd(dataSet, "ChartTotalRowColumnObject", tran);
            SaveDataTableByAdd(dataSet, "FavoriteItem", tran);
            //自由表支持表
            SaveDataTableByAdd(dataSet, "ScatterTargetStructure", tran);
            SaveDataTableByAdd(dataSet, "ScatterPlotStyle", tran);
            SaveDataTableByAdd(dataSet, "ScatterPlotFilter", tran);

            SaveDataTableByAdd(dataSet, "FreeChartCell", tran);
            SaveDataTableByAdd(dataSet, "FreeChartCellColorFilter", tran);
            SaveDataTableByAdd(dataSet, "FreeChartCellLanguage", tran);
            SaveDataTableByAdd(dataSet, "FreeChartColumn", tran);
            SaveDataTableByAdd(dataSet, "FreeChartRow", tran);
            SaveDataTableByAdd(dataSet, "FreeChartCellDataFilter", tran);
            //交叉表支撑表
            SaveDataTableByAdd(dataSet, "ChartExtensionColumn", tran);
            SaveDataTableByAdd(dataSet, "ChartExtensionColumnLanguage", tran);
            SaveDataTableByAdd(dataSet, "ChartExtensionColumnParamValue", tran);
            SaveDataTableByAdd(dataSet, "ChartExtensionDetail", tran);
            SaveDataTableByAdd(dataSet, "ChartExtensionFilter", tran);
            SaveDataTableByAdd(dataSet, "ChartExtensionY", tran);
        }

        /// <summary>
        /// Only the four message tables are written here.
        /// </summary>
        private static void SetMessageTypeObjectData(DataSet dataSet, FISqlTransaction tran)
        {
            SaveDataTableByAdd(dataSet, "MessageType", tran);
            SaveDataTableByAdd(dataSet, "Messagekey", tran);
            SaveDataTableByAdd(dataSet, "MessageParams", tran);
            SaveDataTableByAdd(dataSet, "MessageFilter", tran);
        }

        private static void SetDataTableObjectData(DataSet dataSet, FISqlTransaction tran)
        {
            // DataTable passes three more column names than the plain IsCover list: PublishType,
            // SecretType and IsMapped.
            string[] hiddenFields = new string[] { "PublishType", "SecretType", "IsCoverRefreshTime", "IsCoverTargetData", "IsCoverMaxRecCount", "IsCoverTableFilter", "IsMapped" };
            SaveDataTableByAdd(dataSet, "DataTable", tran, hiddenFields);
            SaveDataTableByAdd(dataSet, "TableField", tran);
            SaveDataTableByAdd(dataSet, "TableFilter", tran);
            SaveDataTableByAdd(dataSet, "TableParams", tran);
            SaveDataTableByAdd(dataSet, "TransformationTable", tran);
            SaveDataTableByAdd(dataSet, "TransformationRowValue", tran);
            SaveDataTableByAdd(dataSet, "TransformationColumn", tran);
            SaveDataTableByAdd(dataSet, "MultiLevelField", tran);
            // IndexOf returns -1 when the package has no DataTableClass table, and the class step
            // is then skipped.
            var index = dataSet.Tables.IndexOf("DataTableClass");
            if (index >= 0)
            {
                foreach (DataRow row in dataSet.Tables[index].Rows)
                {
                    // Classes are added row by row through CheckAndAddOnly, keyed on the IID
                    // column, rather than through SaveDataTableByAdd. DeleteDataTableObjectData
                    // never removes DataTableClass rows.
                    CheckAndAddOnly(tran, "DataTableClass", "IID", row);
                }
            }
            // Class relations are written after the class rows they refer to.
            SaveDataTableByAdd(dataSet, "DataTableClassRelation", tran);
            SaveDataTableByAdd(dataSet, "TableRelation", tran);
        }

        private static void SetDataConnectionObjectData(DataSet dataSet, FISqlTransaction tran)
        {
            string[] hiddenFields = new string[] { "PublishType", "SecretType", "IsCoverRefreshTime", "IsCoverTargetData", "IsCoverMaxRecCount", "IsCoverTableFilter" };
            // The DataConnection table is written with the PublishType and SecretType names plus
            // the IsCover list.
            SaveDataTableByAdd(dataSet, "DataConnection", tran, hiddenFields);
        }

        private static void SetDataSourceObjectData(DataSet dataSet, FISqlTransaction tran)
        {
            // Plugin rows are written first, then their captions, import settings and data tables.
            SaveDataTableByAdd(dataSet, "Plugin", tran, new string[] { "IsCoverRefreshTime", "IsCoverTargetData", "IsCoverMaxRecCount", "IsCoverTableFilter" });
            SaveDataTableByAdd(dataSet, "PluginCaption", tran);
            SaveDataTableByAdd(dataSet, "PlugInDataImport", tran);
            SaveDataTableByAdd(dataSet, "PluginDataTable", tran);
        }

        private static void SetGlobalFilterObjectData(DataSet dataSet, FISqlTransaction tran)
        {
            // GlobalFilter is written with the IsCover column list.
            SaveDataTableByAdd(dataSet, "GlobalFilter", tran, new string[] { "IsCoverRefreshTime", "IsCoverTargetData", "IsCoverMaxRecCount", "IsCoverTableFilter" });
        }

        private static void SetSnapshotObjectData(DataSet dataSet, FISqlTransaction tran)
        {
            // Besides the IsCover names, this list names SnapshotID and the ledger, period,
            // account and amount columns.
            string[] hiddenFields = new string[] { "IsCoverRefreshTime", "IsCoverTargetData", "IsCoverMaxRecCount", "IsCoverTableFilter", "SnapshotID", "LedgerID", "Year", "Month", "Department", "Location", "Account", "SubAcct", "OriDepartment", "OriLocation", "OriAccount", "OriSubAcct", "YTD", "MTD", "AutoCalcYTD", "AutoCalcMTD" };
            SaveDataTableByAdd(dataSet, "Snapshots", tran, hiddenFields);
            if (dataSet.Tables.Contains("Snapshots"))
            {
                // Copy duplicates both schema and rows, so the Snapshots table in dataSet stays
                // unchanged.
                DataTable dtFRS = dataSet.Tables["Snapshots"].Copy();
                dtFRS.TableName = "SnapshotToFRS";
                // The loop drops column 0 before each test. Example: for columns (ID, Name,
                // SnapshotID, LedgerID), it removes ID and Name and stops with SnapshotID first,
                // keeping SnapshotID and every column after it. So SnapshotID must exist and must
                // not already be column 0, or the loop eventually reads Columns[0] of an empty
                // collection and throws.
                do
                {
                    dtFRS.Columns.Remove(dtFRS.Columns[0]);
                }
                while (!dtFRS.Columns[0].ColumnName.Equals("SnapshotID"));// 保证SnapshotID在第一个字段上
                // The trimmed copy is bulk-copied in tran into the table named by its new
                // TableName, SnapshotToFRS.
                tran.BulkCopy(dtFRS, dtFRS.TableName);
            }
        }

        private static void SetDataTableCacheObjectData(DataSet dataSet, FISqlTransaction tran)
        {
            string[] hiddenFields = new string[] { "PublishType", "SecretType", "IsCoverRefreshTime", "IsCoverTargetData", "IsCoverMaxRecCount", "IsCoverTableFilter" };
            // The cache schedule table is written with the PublishType and SecretType names plus
            // the IsCover list.
            SaveDataTableByAdd(dataSet, "DataTableCacheSchedule", tran, hiddenFields);
        }

        private static void SetColorSchemeObjectData(DataSet dataSet, FISqlTransaction tran)
        {
            string[] hiddenFields = new string[] { "PublishType", "SecretType", "IsCoverRefreshTime", "IsCoverTargetData", "IsCoverMaxRecCount", "IsCoverTableFilter" };
            // The ColorScheme table is written with the same six-name column list as
            // DataTableCacheSchedule.
            SaveDataTableByAdd(dataSet, "ColorScheme", tran, hiddenFields);
        }
    }
}
