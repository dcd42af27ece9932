/*
 * Stores and loads the extra settings of dimension charts inside a caller-supplied transaction:
 * sort rules, target (dynamic Y) data, a total row with its columns and column objects, and
 * extension columns with their parameters, languages, Y mapping, details and filters. Add and
 * Modify follow the same order: write sorts, save target proportions using match fields from the
 * subclass's CreateXStructure, replace the total row by delete-then-insert, then replace the
 * extension columns. Get reads the same tables back onto the DimChart, and Delete clears them by
 * chart IID. Every ChartItem passed in is cast to DimChart, so any other type throws
 * InvalidCastException.
 */
using Zenlanix;
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;


namespace FI.FIC.Models.Chart
{
    /// <summary>
    /// Subclasses must supply CreateXStructure; the rest of the save, load and delete logic for the
    /// shared DimChart settings lives here.
    /// </summary>
    public abstract class DimChartOP : CustomizableChartOP
    {
        #region 继承
        /// <summary>
        /// Returns the match-field expression that is written into TargetY.TargetYMatchFields
        /// before the target proportions are saved; CreateXStructureWithList is the helper a
        /// subclass can use to build it.
        /// </summary>
        protected abstract string CreateXStructure(ChartItem entity);
        #region 扩展信息新增
        /// <summary>
        /// Unlike OtherInformationModify, existing sort and dynamic Y rows are not deleted first,
        /// so this expects a chart that has no such rows yet; the total row and extension columns
        /// are still replaced.
        /// </summary>
        public override void OtherInformationAdd(FIDbTransaction tran, ChartItem entity)
        {
            base.OtherInformationAdd(tran, entity);
            DimChart dimChart = (DimChart)entity;
            //保存排序
            if (dimChart.Sorts != null)
            {
                // Each sort is bound to the chart twice, by ChartIID and by ObjectIID as the IID
                // string, with SortType.Chart; OtherInformationGet and DeleteChartByIID filter on
                // both columns, so a sort missing either value would be neither read back nor
                // deleted.
                foreach (ChartSort chartSort in dimChart.Sorts)
                {
                    chartSort.ChartIID = dimChart.IID;
                    chartSort.ObjectIID = dimChart.IID.ToString();
                    chartSort.SortType = SortType.Chart;
                    SaveChartSort(tran, chartSort);
                }
            }
            //保存Target
            if (dimChart.TargetY != null)
            {
                // The match fields are recomputed from the entity at every save, so any
                // TargetYMatchFields value on the incoming object is overwritten.
                dimChart.TargetY.TargetYMatchFields = CreateXStructure(entity);
                Models.Chart.DynamicYDataOP.AddChartDynamicYProportions(tran, dimChart.IID, dimChart.TargetY);
            }

            // Deleting before adding makes the total row a replacement; AddTotalRow does nothing
            // when TotalRow is null, so the chart is then left with no total row.
            DeleteTotalRow(tran, dimChart.IID);
            AddTotalRow(tran, dimChart.IID, dimChart.TotalRow);
            // SaveChartExtensionColumns clears the chart's existing extension rows itself before
            // inserting, so no separate delete is needed here.
            SaveChartExtensionColumns(tran, entity);//保存扩展列
        }
        #endregion
        #region 扩展信息删除
        /// <summary>
        /// Does the same cleanup as the string overload below, using the entity's IID.
        /// </summary>
        public override void OtherInformationDelete(FIDbTransaction tran, ChartItem entity)
        {
            base.OtherInformationDelete(tran, entity);
            //删除图表动态Y轴数据
            DeleteChartByIID(tran, entity.IID.ToString());
            //删除扩展列
            DeleteChartExtensionColumns(tran, entity.IID.ToString());
        }

        /// <summary>
        /// Same cleanup as the entity overload, for callers that only have the chart key.
        /// </summary>
        public override void OtherInformationDelete(FIDbTransaction tran, string key)
        {
            base.OtherInformationDelete(tran, key);
            DeleteChartByIID(tran, key);
            DeleteChartExtensionColumns(tran, key);
        }

        #endregion

        #region 扩展信息获取
        public override void OtherInformationGet(ChartItem entity)
        {
            base.OtherInformationGet(entity);
            // Both placeholders get the chart IID string, matching how sorts are written with
            // ObjectIID equal to the chart IID.
            List<ChartSort> chartSorts = ManagerBase.FICDbAccess.GetObjectsBySQL<ChartSort>("select * from ChartSort where ChartIID={0} and ObjectIID={1} order by OrderIndex", entity.IID.ToString(), entity.IID.ToString()).ToList();
            //获取排序
            DimChart dimChart = (DimChart)entity;
            // Sorts are always replaced by the query result, so an empty list clears any sorts
            // already on the object.
            dimChart.Sorts = chartSorts;
            //获取target
            dimChart.TargetY = DynamicYDataOP.GetTargetY(entity.IID);
            //获取TotalRow
            ChartTotalRowStructure chartTotalRowStructure = GetTotalRow(dimChart.IID) ?? new ChartTotalRowStructure
            {
                Visible = false
            };
            // When no ChartTotalRow row exists, an invisible placeholder is assigned, so TotalRow
            // is never null after loading.
            dimChart.TotalRow = chartTotalRowStructure;
            // Extension columns are loaded last, through a query per child table for each column.
            GetChartExtensionColumns(entity);
        }
        #endregion

        /// <summary>
        /// Replaces the stored settings: DeleteChartByIID first removes dynamic Y data, the total
        /// row and sorts, then everything is written again in the same order as
        /// OtherInformationAdd.
        /// </summary>
        public override void OtherInformationModify(FIDbTransaction tran, ChartItem entity)
        {
            base.OtherInformationModify(tran, entity);
            DimChart dimChart = (DimChart)entity;
            #region 删除图表排序
            // Without this delete, the sort inserts below would add duplicate rows next to the old
            // ones, because sorts are never updated in place.
            DeleteChartByIID(tran, entity.IID.ToString());
            #endregion

            #region 新增图表排序
            //保存排序
            if (dimChart.Sorts != null)
            {
                foreach (ChartSort chartSort in dimChart.Sorts)
                {
                    chartSort.ChartIID = dimChart.IID;
                    chartSort.ObjectIID = dimChart.IID.ToString();
                    chartSort.SortType =  SortType.Chart;
                    SaveChartSort(tran, chartSort);
                }
            }
            #endregion

            #region 修改Target
            //修改Target
            if (dimChart.TargetY != null)
            {
                // The target is re-added after the delete above has already removed the old
                // dynamic Y data for this chart.
                dimChart.TargetY.TargetYMatchFields = CreateXStructure(entity);
                DynamicYDataOP.AddChartDynamicYProportions(tran, dimChart.IID, dimChart.TargetY);
            }
            #endregion

            // The total row was already removed by DeleteChartByIID above; the insert then writes
            // the current TotalRow, if any.
            DeleteTotalRow(tran, dimChart.IID);
            AddTotalRow(tran, dimChart.IID, dimChart.TotalRow);
            SaveChartExtensionColumns(tran, entity);//保存扩展列
        }


        /// <summary>
        /// Inserts one ChartSort row using the sort's own IID; this method never generates a key,
        /// so callers must set IID beforehand (AlterIID assigns fresh GUIDs).
        /// </summary>
        private static void SaveChartSort(FIDbTransaction tran, ChartSort sort)
        {
            tran.ExecSQL("insert into  ChartSort(IID,ChartIID,SortField,SortDirection,OrderIndex,SortType,ObjectIID) values({0},{1},{2},{3},{4},{5},{6})",
                sort.IID, sort.ChartIID, sort.SortField, sort.SortDirection, sort.OrderIndex, sort.SortType, sort.ObjectIID);
        }

        /// <summary>
        /// Gives the sorts and the whole total-row tree new GUIDs and points the sorts at the
        /// chart's current IID; ObjectIID is not changed here because the Add and Modify paths set
        /// it from the chart IID when saving.
        /// </summary>
        public override void AlterIID(ChartItem entity, string oldIID)
        {
            base.AlterIID(entity, oldIID);
            DimChart dimChart = (DimChart)entity;
            #region 改变排序ID

            if (dimChart.Sorts != null)
            {
                foreach (ChartSort chartSort in dimChart.Sorts)
                {
                    chartSort.IID = Guid.NewGuid().ToString();
                    chartSort.ChartIID = dimChart.IID;
                }
            }
            #endregion
            if (dimChart.TotalRow != null)
            {
                // AddTotalRow keeps any non-empty IID it receives, so without these new GUIDs the
                // total row, columns and objects would be inserted with the keys they already had.
                dimChart.TotalRow.IID = Guid.NewGuid().ToString();
                if (dimChart.TotalRow.TotalColumns != null)
                {
                    foreach (ChartTotalRowColumnStructure column in dimChart.TotalRow.TotalColumns)
                    {
                        column.IID = Guid.NewGuid().ToString();
                        if (column.TotalStructure != null)
                        {
                            foreach (ChartTotalRowColumnObject columnObject in column.TotalStructure)
                            {
                                columnObject.IID = Guid.NewGuid().ToString();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when TargetY is null, because RemoveConstTargetData then returns at once;
        /// otherwise the dynamic Y data is fetched for the Y fields and, for scatter plots, the SXS
        /// fields as well.
        /// </summary>
        public override DataTable GetTargetData(ChartItem entity)
        {
            DataTable dynamicYData = null;
            DimChart chart = (DimChart)entity;
            if (chart.TargetY != null)
            {
                if (chart is ScatterPlotChart)
                {
                    List<string> yFields = DynamicYDataOP.GetDynamicYFields(chart.YS);
                    // Scatter plots have a second set of Y entries in SXS, and its fields are
                    // appended so a single query covers both sets.
                    yFields.AddRange(DynamicYDataOP.GetDynamicYFields((chart as ScatterPlotChart).SXS));

                    dynamicYData = DynamicYDataOP.GetDynamicYData(chart, chart.TargetY.TargetYMatchFields, yFields);
                }
                else
                {
                    dynamicYData = DynamicYDataOP.GetDynamicYData(chart, chart.TargetY.TargetYMatchFields, DynamicYDataOP.GetDynamicYFields(chart.YS));
                }
            }
            // Columns for Y entries that carry a cell expression are dropped from the result,
            // first for YS and then, for scatter plots, for SXS.
            RemoveConstTargetData(dynamicYData, chart.YS);
            if (chart is ScatterPlotChart)
            {
                RemoveConstTargetData(dynamicYData, (chart as ScatterPlotChart).SXS);
            }

            return dynamicYData;
        }

        /// <summary>
        /// 删除动态Y轴中常量的列
        /// </summary>
        /// <param name="dynamicYData"></param>
        /// <param name="ys"></param>
        private void RemoveConstTargetData(DataTable dynamicYData, IEnumerable<ChartY> ys)
        {
            if (dynamicYData == null)
            {
                return;
            }
            DataColumn dataColumn;
            // A column is removed only for a Y entry that is neither Const nor Fixed and has a
            // non-empty CellExpression; the column is matched by FieldName ignoring case, so an
            // entry named "Sales" with an expression removes a column named "SALES".
            foreach (ChartY y in ys)
            {
                if (y.YType == ChartYType.Const || y.YType == ChartYType.Fixed)
                    continue;
                if (string.IsNullOrEmpty(y.CellExpression))
                    continue;
                dataColumn = dynamicYData.Columns.Cast<DataColumn>().FirstOrDefault(it => string.Equals(it.ColumnName, y.FieldName, StringComparison.OrdinalIgnoreCase));
                if (dataColumn != null)
                {
                    dynamicYData.Columns.Remove(dataColumn);
                }
            }
        }

        /// <summary>
        /// Joins the wrapped column names with "+"; for the list A, B the result is the wrapped A,
        /// then "+", then the wrapped B, and an empty list gives "".
        /// </summary>
        protected string CreateXStructureWithList(List<string> list)
        {
            string res = "";
            foreach (string field in list)
            {
                if (string.IsNullOrEmpty(res))
                {
                    res = StringProcessor.DataColumnNameInWrapper(field);
                }
                else
                {
                    res += "+" + StringProcessor.DataColumnNameInWrapper(field);
                }
            }
            return res;
        }

        /// <summary>
        /// Delegates to StringProcessor, which adds value only when the list does not already
        /// contain it, with case handling chosen by IgnoreCase.
        /// </summary>
        protected void AddInListWhetherNotIn(List<string> list, string value, bool IgnoreCase)
        {
            StringProcessor.AddInListWhetherNotIn(list, value, IgnoreCase);
        }

        /// <summary>
        /// 删除图表数据
        /// </summary>
        /// <param name="IID"></param>
        private void DeleteChartByIID(FIDbTransaction tran, string IID)
        {
            //删除动态Y轴数据
            DynamicYDataOP.DeleteDynamicYData(tran, IID);
            //删除总和行
            DeleteTotalRow(tran, IID);
            // Only rows whose ChartIID and ObjectIID both equal the chart IID are deleted, the
            // same key shape the save and load paths use.
            tran.ExecSQL("delete from ChartSort where ChartIID={0} and ObjectIID={0}", IID);
        }

        /// <summary>
        /// 删除扩展列
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="chartIID"></param>
        private void DeleteChartExtensionColumns(FIDbTransaction tran, string chartIID)
        {
            // Language and parameter rows carry the extension column's IID rather than the
            // chart's, so they are found through a subquery and must be deleted before the
            // ChartExtensionColumn rows that the subquery reads.
            string sql = @"delete from ChartExtensionColumnLanguage where IID in(select IID from ChartExtensionColumn where ChartIID ={0});
                                               delete from ChartExtensionColumnParamValue where IID in(select IID from ChartExtensionColumn where ChartIID ={0});
                                               delete from ChartExtensionDetail where ChartIID={0};
                                               delete from ChartExtensionFilter where ChartIID={0};
                                               delete from ChartExtensionY where ChartIID={0};
                                               delete from ChartExtensionColumn where ChartIID={0};";
            tran.ExecSQL(sql, chartIID);
        }

        /// <summary>
        /// 保存扩展列
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="entity"></param>
        public void SaveChartExtensionColumns(FIDbTransaction tran, ChartItem entity)
        {
            // Delete-then-insert replaces the whole set, and each column, Y mapping, detail and
            // filter gets a new GUID on every save, so these IIDs do not stay the same from one
            // save to the next.
            DeleteChartExtensionColumns(tran, entity.IID.ToString());
            DimChart chart = (DimChart)entity;
            if (chart.EColumns != null)
            {
                foreach (ChartExtensionColumn item in chart.EColumns)
                {
                    item.IID = Guid.NewGuid().ToString();
                    item.ChartIID = entity.IID;
                    if (string.IsNullOrEmpty(item.DestChartIID))
                    {
                        // An empty or null DestChartIID is stored as the empty-GUID string.
                        item.DestChartIID = Guid.Empty.ToString();
                    }
                    tran.ExecSQL("insert into  ChartExtensionColumn(IID,ChartIID,ColumnURL,OrderIndex,SendAuthentication,ColumnHeader,ColumnTitle,DestChartIID,Type) values({0},{1},{2},{3},{4},{5},{6},{7},{8})",
                        item.IID, item.ChartIID, item.ColumnURL, item.OrderIndex, item.SendAuthentication, item.ColumnHeader, item.ColumnTitle, item.DestChartIID, item.Type);

                    // The ChartExtensionY row is written only when DestYCaption is set; otherwise
                    // the column is saved without one.
                    if (item.ChartExtensionY != null && item.ChartExtensionY.DestYCaption != null)
                    {
                        item.ChartExtensionY.IID = Guid.NewGuid().ToString();
                        item.ChartExtensionY.ChartExtensionIID = item.IID;
                        item.ChartExtensionY.ChartIID = entity.IID;
                        tran.ExecSQL("insert into  ChartExtensionY(IID,ChartExtensionIID,IsFixedString,DestYCaption,Map,ChartIID) values({0},{1},{2},{3},{4},{5})", item.ChartExtensionY.IID, item.ChartExtensionY.ChartExtensionIID, item.ChartExtensionY.IsFixedString, item.ChartExtensionY.DestYCaption, item.ChartExtensionY.Map, item.ChartExtensionY.ChartIID);
                    }
                    if (item.UrlParams != null)
                    {
                        int i = 0;
                        foreach (var param in item.UrlParams)
                        {
                            // Parameter rows reuse the extension column's IID as their own, which
                            // is the key that the delete subquery and GetChartExtensionColumns
                            // match on; OrderIndex is renumbered from list position, so three
                            // parameters get 0, 1 and 2.
                            param.IID = item.IID;
                            param.OrderIndex = i;
                            i++;
                            tran.ExecSQL("insert into  ChartExtensionColumnParamValue(IID,ParamName,ParamExpression,OrderIndex) values({0},{1},{2},{3})", param.IID, param.ParamName, param.ParamExpression, param.OrderIndex);
                        }
                    }
                    if (item.ColumnLanguage != null)
                    {
                        foreach (var columnLanguage in item.ColumnLanguage)
                        {
                            // Language rows likewise take the extension column's IID, so a column
                            // has at most one key for all its languages, separated by
                            // LanguageCode.
                            columnLanguage.IID = item.IID;
                            tran.ExecSQL("insert into  ChartExtensionColumnLanguage(IID,LanguageCode,ColumnHeader,ColumnTitle) values({0},{1},{2},{3})", columnLanguage.IID, columnLanguage.LanguageCode, columnLanguage.ColumnHeader, columnLanguage.ColumnTitle);
                        }
                    }
                    if (item.Details != null)
                    {
                        int i = 0;
                        foreach (var detail in item.Details)
                        {
                            // Details and filters get their own new GUIDs and link back through
                            // ChartExtensionIID, which is what the load queries filter on.
                            detail.IID = Guid.NewGuid().ToString();
                            detail.ChartExtensionIID = item.IID;
                            detail.ChartIID = item.ChartIID;
                            detail.OrderIndex = i;
                            i++;
                            tran.ExecSQL("insert into  ChartExtensionDetail(IID,ChartExtensionIID,PivotIID,PivotCaption,DrilldownValueMode,DrilldownValue,OrderIndex,ChartIID) values({0},{1},{2},{3},{4},{5},{6},{7})", detail.IID, detail.ChartExtensionIID, detail.PivotIID, detail.PivotCaption, detail.DrilldownValueMode, detail.DrilldownValue, detail.OrderIndex, detail.ChartIID);
                        }
                    }
                    if (item.Filters != null)
                    {
                        int i = 0;
                        foreach (var filter in item.Filters)
                        {
                            filter.IID = Guid.NewGuid().ToString();
                            filter.ChartExtensionIID = item.IID;
                            // A null FilterValue is stored as an empty string.
                            if (string.IsNullOrEmpty(filter.FilterValue))
                            {
                                filter.FilterValue = "";
                            }
                            filter.OrderIndex = i;
                            filter.ChartIID = item.ChartIID;
                            i++;
                            tran.ExecSQL("insert into  ChartExtensionFilter(IID,ChartExtensionIID,ColumnName,OperationString,FilterValue,OrderIndex,Expresion,FilterType,ChartIID) values({0},{1},{2},{3},{4},{5},{6},{7},{8})", filter.IID, filter.ChartExtensionIID, filter.ColumnName, filter.OperationString, filter.FilterValue, filter.OrderIndex, filter.Expresion, filter.FilterType, filter.ChartIID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the chart's extension columns by OrderIndex and then, for each column, issues
        /// separate queries for its parameters, languages, Y mapping, details and filters; the Y
        /// mapping is the first match or null.
        /// </summary>
        public void GetChartExtensionColumns(ChartItem entity)
        {
            DimChart chart = (DimChart)entity;
            chart.EColumns = ManagerBase.FICDbAccess.GetObjectsBySQL<ChartExtensionColumn>("select * from ChartExtensionColumn where ChartIID={0} Order by OrderIndex", chart.IID).ToList();
            if (chart.EColumns != null && chart.EColumns.Count > 0)
            {
                foreach (ChartExtensionColumn item in chart.EColumns)
                {
                    item.UrlParams = ManagerBase.FICDbAccess.GetObjectsBySQL<ChartExtensionColumnParamValue>("select * from ChartExtensionColumnParamValue where IID={0} Order by OrderIndex", item.IID).ToList();
                    item.ColumnLanguage = ManagerBase.FICDbAccess.GetObjectsBySQL<ChartExtensionColumnLanguage>("select * from ChartExtensionColumnLanguage where IID={0}", item.IID).ToList();
                    item.ChartExtensionY = (ManagerBase.FICDbAccess.GetObjectsBySQL<ChartExtensionY>("select * from ChartExtensionY where ChartExtensionIID={0}", item.IID).FirstOrDefault());
                    item.Details = ManagerBase.FICDbAccess.GetObjectsBySQL<ChartExtensionDetail>("select * from ChartExtensionDetail where ChartExtensionIID={0} Order by OrderIndex", item.IID).ToList();
                    item.Filters = ManagerBase.FICDbAccess.GetObjectsBySQL<ChartExtensionFilter>("select * from ChartExtensionFilter where ChartExtensionIID={0} Order by OrderIndex", item.IID).ToList();
                }
            }
        }

        #region 总和行
        /// <summary>
        /// Writes the total row, its columns and their objects; the row gets a new GUID when its
        /// IID is null, empty or the empty GUID, while columns and objects are given one only when
        /// their IID equals the empty GUID, so their IIDs must not be null.
        /// </summary>
        private static void AddTotalRow(FIDbTransaction tran, string chartIID, ChartTotalRowStructure totalRow)
        {
            if (totalRow != null)
            {
                if (string.IsNullOrEmpty(totalRow.IID) || totalRow.IID.Equals(Guid.Empty.ToString()))
                {
                    totalRow.IID = Guid.NewGuid().ToString();
                }
                totalRow.ChartIID = chartIID;

                tran.ExecSQL("insert into  ChartTotalRow(IID,ChartIID,Visible,Description) values({0},{1},{2},{3})",
                    totalRow.IID, totalRow.ChartIID, totalRow.Visible, totalRow.Description);
                if (totalRow.TotalColumns != null)
                {
                    var i = 0;
                    foreach (ChartTotalRowColumnStructure column in totalRow.TotalColumns)
                    {
                        if (column.IID.Equals(Guid.Empty.ToString()))
                        {
                            column.IID = Guid.NewGuid().ToString();
                        }
                        column.ChartIID = chartIID;
                        // OrderIndex is rewritten from list position, so three columns are stored
                        // as 0, 1 and 2 whatever values they arrived with.
                        column.OrderIndex = i;
                        column.RowIID = totalRow.IID;

                        tran.ExecSQL("insert into  ChartTotalRowColumn(IID,ChartIID,RowIID,GridCaption,OrderIndex,TotalType) values({0},{1},{2},{3},{4},{5})",
                            column.IID, column.ChartIID, column.RowIID, column.GridCaption, column.OrderIndex, column.TotalType);
                        if (column.TotalStructure != null)
                        {
                            int j = 0;
                            foreach (ChartTotalRowColumnObject columnObject in column.TotalStructure)
                            {
                                if (columnObject.IID.Equals(Guid.Empty.ToString()))
                                {
                                    columnObject.IID = Guid.NewGuid().ToString();
                                }
                                columnObject.ChartIID = chartIID;
                                // Objects are linked to their column through ColumnIID, which
                                // GetTotalRow uses to read them back; their OrderIndex is
                                // renumbered from zero within each column.
                                columnObject.ColumnIID = column.IID;
                                columnObject.OrderIndex = j;

                                tran.ExecSQL("insert into  ChartTotalRowColumnObject(IID,ChartIID,ColumnIID,FixValue,Expression,OrderIndex) values({0},{1},{2},{3},{4},{5})",
                                    columnObject.IID, columnObject.ChartIID, columnObject.ColumnIID, columnObject.FixValue, columnObject.Expression, columnObject.OrderIndex);
                                j++;
                            }
                        }
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the first ChartTotalRow row for the chart, or null when there is none; columns and
        /// their objects are loaded only when the row is visible, so an invisible row comes back
        /// without them being read.
        /// </summary>
        private static ChartTotalRowStructure GetTotalRow(string chartIID)
        {
            ChartTotalRowStructure rowStructure = ManagerBase.FICDbAccess.GetObjectsBySQL<ChartTotalRowStructure>("select * from ChartTotalRow where ChartIID={0}", chartIID).FirstOrDefault();
            if (rowStructure != null && rowStructure.Visible)
            {
                List<ChartTotalRowColumnStructure> totalColumns = ManagerBase.FICDbAccess.GetObjectsBySQL<ChartTotalRowColumnStructure>("select * from ChartTotalRowColumn where ChartIID={0} and RowIID={1} order by OrderIndex", chartIID, rowStructure.IID).ToList();
                foreach (ChartTotalRowColumnStructure column in totalColumns)
                {
                    column.TotalStructure = ManagerBase.FICDbAccess.GetObjectsBySQL<ChartTotalRowColumnObject>("select * from ChartTotalRowColumnObject where ColumnIID={0} order by OrderIndex", column.IID).ToList();
                }
                rowStructure.TotalColumns = totalColumns;
            }
            return rowStructure;
        }

        /// <summary>
        /// All three tables carry ChartIID, so one batch of deletes keyed by the chart removes the
        /// row, its columns and their objects without a subquery.
        /// </summary>
        private static void DeleteTotalRow(FIDbTransaction tran, string chartIID)
        {
            string deleteTotalRow = @"
Delete from ChartTotalRow where ChartIID={0}
Delete from ChartTotalRowColumn where ChartIID={0}
Delete from ChartTotalRowColumnObject where ChartIID={0}
";
            tran.ExecSQL(deleteTotalRow, chartIID);
        }
        #endregion
        #endregion
    }
}
