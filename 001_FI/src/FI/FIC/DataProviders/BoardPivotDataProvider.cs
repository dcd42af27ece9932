/*
 * Builds the list of selectable values for a board-level pivot that is linked to pivots on several
 * charts, and returns it as a grid of strings. GetBoardPivotData clones each linked chart and
 * decides once whether the linked pivots mix field and data-source kinds. It then fetches each
 * pivot's value table through SearchDT or GetFifrsPivotData. ProcessDataTableColumn reshapes each
 * table so its columns line up with the first table that loaded, and MergeDataTable appends only
 * rows whose whole-row key is new. The caller's search text is applied once to the merged table,
 * and DataTable2Model flattens the result.
 */
using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.DataProviders.ChartItems;
using FI.FIC.DataProviders.DataTableProvider;
using FI.FIC.Models;
using FI.FIC.Models.Chart;
using Zenlanix.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace FI.FIC.DataProviders
{
    public class BoardPivotDataProvider
    {
        /// <summary>
        /// Summarises the pivots linked to one board pivot. OnlyField and OnlyDs come from adding
        /// one to a pivot's UseDataSource, None means no pivot has been seen yet, and All means the
        /// kinds differ or a Fifrs chart is involved.
        /// </summary>
        private enum PivotUseType
        {
            None,
            OnlyField,
            OnlyDs,
            All
        }

        /// <summary>
        /// Returns null when the board pivot has no linked chart pivots, and an empty model when
        /// none of them yields a table. SearchOprator is stored in the condition, but the final
        /// filter uses only the field and the value.
        /// </summary>
        public DataTableModel GetBoardPivotData(string UserIID, string pivotIID, string SearchField, string SearchOprator, string SValue, string languageCode)
        {
            try
            {
                LoadBoardPivotDataArgs args = new LoadBoardPivotDataArgs() { item = UniversalDataOP.GetBoardPivotStructure(pivotIID, UserIID), IsData = true };
                SearchValues v = new SearchValues() { SearchField = SearchField, SearchOprator = SearchOprator, SValue = SValue };
                args.SearchCondition = new List<SearchValues> { v };

                if (args.item == null || args.item.BoardChartPivots == null || args.item.BoardChartPivots.Count <= 0)
                    return null;

                args.UserIID = UserIID;

                // Both dictionaries are filled in the first loop so the second loop can read each
                // clone and data-source flag without reloading the chart. A ChartPivotIID listed
                // twice makes Add throw, and that exception ends in the outer catch.
                Dictionary<BoardChartPivot, BaseChartStructure> dicBCP = new Dictionary<BoardChartPivot, BaseChartStructure>();
                Dictionary<string, bool> dicIsPivotUseDS = new Dictionary<string, bool>();
                PivotUseType pvtusetype = PivotUseType.None;

                foreach (BoardChartPivot boardchartpivot in args.item.BoardChartPivots)
                {
                    ChartItem childitem = ChartManager.GetChartItem(boardchartpivot.ChartIID.ToString(), UserIID, languageCode);
                    BaseChartStructure clonedBCS = new BaseChartStructure();
                    // The chart is copied into a fresh BaseChartStructure for each pivot, so the
                    // later loading works on its own object.
                    ObjectAssistance.ShadowClone(childitem, clonedBCS);
                    ChartPivotStructure pivot = DataTableProvider.FiltersHelper.GetPivotStructureByIID(clonedBCS.Pivots, boardchartpivot.ChartPivotIID);
                    bool isDS = pivot.UseDataSource == 1 ? true : false;

                    // A Fifrs chart forces All, and once All is set neither branch below can
                    // change it.
                    if (ChartClassDefines.IsFifrsChart(UniversalDataOP.GetChartClassIID(boardchartpivot.ChartIID)))
                    {
                        pvtusetype = PivotUseType.All;
                    }

                    if (pvtusetype == PivotUseType.None)
                    {
                        // Example: UseDataSource 0 gives (PivotUseType)1, which is OnlyField, and
                        // 1 gives OnlyDs. A later pivot whose value maps to the other kind
                        // switches the type to All.
                        pvtusetype = (PivotUseType)(pivot.UseDataSource + 1);
                    }
                    else if (pvtusetype != PivotUseType.All && pvtusetype != (PivotUseType)(pivot.UseDataSource + 1))
                    {
                        pvtusetype = PivotUseType.All;
                    }

                    dicIsPivotUseDS.Add(boardchartpivot.ChartPivotIID, isDS);
                    dicBCP.Add(boardchartpivot, clonedBCS);
                }

                DataTable result = null;
                List<SearchValues> cdt = args.SearchCondition;

                // Each pivot is loaded on its own. The first table that comes back non-null
                // becomes result and fixes the column set that later tables are merged into.
                foreach (BoardChartPivot bcp in args.item.BoardChartPivots)
                {
                    // Any failure in one pivot is swallowed so the remaining pivots still load,
                    // including a merge whose source lacks a column of result.
                    try
                    {
                        bool isDS = dicIsPivotUseDS[bcp.ChartPivotIID];
                        LoadChartPivotDataArgument chartArgs = new LoadChartPivotDataArgument()
                        {
                            BaseItem = dicBCP[bcp] ,
                            DrillDown = null,
                            IsDrilldownChart = false,
                            PivotCaption = bcp.PivotCaption,
                            PivotIID = bcp.ChartPivotIID
                        };
                        if (ChartClassDefines.IsFreeChart(chartArgs.BaseItem.ChartClassIID) == true)
                        {
                            // Free charts get the pivot's parameter data table, which SearchDT
                            // falls back to when the chart's own DataTableIID is the empty GUID.
                            chartArgs.PivotDataTableIID = chartArgs.BaseItem.Pivots.Find(t => { return t.IID.Equals(bcp.ChartPivotIID); }).ParamDTIID;
                        }
                        // Searching is turned off for each pivot so every pivot returns all its
                        // values. The caller's condition is applied once to the merged table
                        // below.
                        chartArgs.SearchCondition = null;
                        chartArgs.UserIID = UserIID;


                        bool IsFifrs = false;
                        // Stays empty for Fifrs pivots, so in the non-All case
                        // ProcessDataTableColumn finds no matching column and their columns keep
                        // their names.
                        string pivotField = "";
                        if (ChartClassDefines.IsFifrsChart(chartArgs.BaseItem.ChartClassIID) == true)
                        {
                            IsFifrs = true;
                        }

                        if (result == null)
                        {
                            result = IsFifrs ? GetFifrsPivotData(chartArgs, languageCode) : SearchDT(chartArgs, languageCode);

                            if (result == null)
                            {
                                // A pivot with no data is skipped, and the next pivot gets the
                                // chance to become the base table.
                                continue;
                            }

                            ChartPivotStructure pivot = FiltersHelper.GetPivotStructureByIID(dicBCP[bcp].Pivots, bcp.ChartPivotIID);
                            if (!IsFifrs)
                            {
                                pivotField = pivot.FieldName;
                            }

                            // When the table has a single column, that column is renamed to the
                            // board caption, so tables from different charts share one column name
                            // for the merge.
                            result = ProcessDataTableColumn(result, pivotField, args.item.Caption, isDS,pvtusetype);
                        }
                        else
                        {
                            DataTable tmpdt = IsFifrs ? GetFifrsPivotData(chartArgs, languageCode) : SearchDT(chartArgs, languageCode);

                            if (tmpdt == null)
                            {
                                continue;
                            }

                            ChartPivotStructure pivot = FiltersHelper.GetPivotStructureByIID(dicBCP[bcp].Pivots, bcp.ChartPivotIID);
                            if (!IsFifrs)
                            {
                                pivotField = pivot.FieldName;
                            }

                            tmpdt = ProcessDataTableColumn(tmpdt, pivotField, args.item.Caption, isDS, pvtusetype);

                            // Rows already in result are not added again, comparing all columns
                            // and ignoring case.
                            MergeDataTable(result, tmpdt);
                        }
                    }
                    catch
                    {
                    }
                }

                if(result!=null && cdt!=null)
                {
                    // cdt was set at the start and is never null here, so this filter runs
                    // whenever some table loaded. A SearchField that is not a column of the merged
                    // table throws and reaches the outer catch.
                    FilterResultByCondition(cdt, result);
                }
                return DataTable2Model(result);
            }
            catch (Exception ex)
            {
                FICHostEnvironment.WriteLog("Error", "SYSTEM", "BoardPivotDataProvider.GetBoardPivotData", ex.Message, ex.ToString());
                uint errorCode = ObjectCommon.GetExceptionCode(ex);

                // One specific inner error code is reported with its own error. Every other code
                // is passed to ErrorManager before a general chart-data error is thrown.
                if (errorCode == 0x65023009u)
                {
                    throw FIError.Exception(0x6502601Fu, "VALRITRA_Exception_E0X6502601F", ex);
                }

                ErrorManager.ExceptionGetChartData(errorCode, ex, languageCode);
                throw FIError.Exception(0x65026027u, "VALRITRA_Exception_E0X65026027", ex);
            }
        }

        /// <summary>
        /// Every cell is converted with ToString, so DBNull becomes an empty string. A null table
        /// gives a model with empty column and row lists.
        /// </summary>
        private DataTableModel DataTable2Model(DataTable dt)
        {
            DataTableModel model = new DataTableModel();
            model.ColumnNames = new List<string> {  };
            if (dt != null)
            {
                foreach (DataColumn dc in dt.Columns)
                {
                    model.ColumnNames.Add(dc.ColumnName);
                }
            }

            model.Datas = new List<RowModel>();
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    RowModel rm = new RowModel();
                    rm.CellDatas = new List<string>();

                    foreach (DataColumn dc in dt.Columns)
                    {
                        rm.CellDatas.Add(dr[dc.ColumnName].ToString());
                    }

                    model.Datas.Add(rm);
                }
            }

            return model;
        }

        /// <summary>
        /// Aligns one pivot's table with the others. When the kinds are mixed (All) and this pivot
        /// is not data-source based, a one-column table becomes an ID/Name table with the value
        /// copied into both columns, matching the id and name columns kept for data-source pivots.
        /// Tables with other column counts pass through unchanged, and data-source tables are never
        /// changed.
        /// </summary>
        private DataTable ProcessDataTableColumn(DataTable dt, string fieldName, string boardpivotcaption, bool isSource, PivotUseType type)
        {
            DataColumn dcol = null;

            if(type == PivotUseType.All && isSource==false)
            {
                if(dt.Columns.Count==1)
                {
                    DataTable tmpdt = new DataTable();
                    tmpdt.Columns.Add("ID", typeof(string));
                    tmpdt.Columns.Add("Name", typeof(string));

                    foreach(DataRow dr in dt.Rows)
                    {
                        DataRow tmpdr = tmpdt.NewRow();
                        tmpdr["ID"] = dr[0];
                        tmpdr["Name"] = dr[0];
                        tmpdt.Rows.Add(tmpdr);
                    }

                    dt = tmpdt.Copy();
                }

                return dt;
            }


            // Otherwise the column matching fieldName, ignoring case, is renamed to the trimmed,
            // lower-cased board caption, but only when it is the table's only column. For example,
            // a caption " Region " gives the name "region".
            if(isSource == false)
            {
                foreach (DataColumn dc in dt.Columns)
                {
                    if (string.Equals(dc.ColumnName, fieldName, StringComparison.OrdinalIgnoreCase))
                    {
                        dcol = dc;
                        break;
                    }
                }

                if (dcol != null && dcol.Table.Columns.Count == 1)
                {
                    dcol.Caption = boardpivotcaption.Trim().ToLower();
                    dcol.ColumnName = boardpivotcaption.Trim().ToLower();
                }
            }

            return dt;
        }

        /// <summary>
        /// Loads a Fifrs pivot's values using the field of the non-field pivot whose IID is
        /// args.PivotIID. UserIID must parse as a GUID, or the Guid constructor throws.
        /// </summary>
        private DataTable GetFifrsPivotData(LoadChartPivotDataArgument args, string languageCode)
        {
            FiltersHelper helper = new FiltersHelper(new Guid(args.UserIID));
            string pivotFieldName = GetPivotFieldNameByCaption(args.BaseItem.Pivots, args.PivotIID, false);
            DataTable result = helper.GetFifrsChartPivotData(args, pivotFieldName, languageCode);
            if (args.SearchCondition != null)
            {
                FilterResultByCondition(args.SearchCondition, result);
            }

            // For the year, month and period fields only the id column is kept. For any other
            // field, including an empty name, both id and name are kept. The filter above runs
            // before this pruning, so it can still test columns that are dropped here.
            string str = pivotFieldName.ToLower();
            if (((str == "year") || (str == "fiscalyear") || (str == "month"))
                || ((str == "fiscalmonth") || (str == "period")) || (str == "fiscalperiod"))
            {
                ProcessDataSourceColumn(result, new string[] { "id" });
            }
            else
            {
                ProcessDataSourceColumn(result);
            }

            return result;
        }

        /// <summary>
        /// Appends each source row whose key matches no row already in dest, ignoring case. Keys of
        /// dest rows are cached on first use, and rows added during the loop are keyed when a later
        /// scan reaches them, so duplicates inside source are dropped too. Values are copied by
        /// dest's column names, so source must contain every dest column or the indexer throws. The
        /// work grows with source rows times dest rows.
        /// </summary>
        private void MergeDataTable(DataTable dest, DataTable source)
        {
            Dictionary<DataRow, string> dicDataRowKey = new Dictionary<DataRow, string>();
            
            foreach (DataRow dr_source in source.Rows)
            {
                string parakey = GetDataRowKey(dr_source);
                bool isfit = false;

                foreach (DataRow dr_target in dest.Rows)
                {
                    string tmpkey = "";
                    if(!dicDataRowKey.TryGetValue(dr_target,out tmpkey))
                    {
                        tmpkey = GetDataRowKey(dr_target);
                        dicDataRowKey.Add(dr_target, tmpkey);
                    }

                    if (string.Equals(parakey, tmpkey, StringComparison.OrdinalIgnoreCase))
                    {
                        isfit = true;
                        break;
                    }
                }

                if (isfit == false)
                {
                    DataRow target_newdr = dest.NewRow();

                    foreach (DataColumn dc in dest.Columns)
                    {
                        target_newdr[dc.ColumnName] = dr_source[dc.ColumnName];
                    }

                    dest.Rows.Add(target_newdr);
                }
            }
        }

        /// <summary>
        /// Joins every cell, right-trimmed and lower-cased, with underscores, and DBNull gives an
        /// empty string. Example: ("North ", "A1") gives "north_a1". No separator is added while
        /// the key is still empty, so ("", "x") gives "x".
        /// </summary>
        private string GetDataRowKey(DataRow dr)
        {
            string strkey = "";
            for (int i = 0; i < dr.Table.Columns.Count; i++)
            {
                if(string.IsNullOrEmpty(strkey))
                {
                    strkey = ((dr[i] == null ? "" : dr[i].ToString().TrimEnd()) ).ToLower();
                }
                else
                {
                    strkey = strkey + "_" + ((dr[i] == null ? "" : dr[i].ToString().TrimEnd()) ).ToLower();
                }
            }

            return strkey;
        }

        /// <summary>
        /// The default pruning keeps the id and name columns.
        /// </summary>
        private void ProcessDataSourceColumn(DataTable dt)
        {
            ProcessDataSourceColumn(dt, new string[] { "id", "name" });
        }

        /// <summary>
        /// Removes every column whose name is not in arrColumns, ignoring case. Looping from the
        /// last column down keeps the indices of columns not yet checked valid after RemoveAt.
        /// </summary>
        private void ProcessDataSourceColumn(DataTable dt, string[] arrColumns)
        {
            Func<string, bool> exp = delegate (string column)
            {
                foreach (string defaultColumn in arrColumns)
                {
                    if (defaultColumn.Equals(column, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                return false;
            };

            for (int index = dt.Columns.Count - 1; index >= 0; index--)
            {
                string colName = dt.Columns[index].ColumnName;
                if (!exp(colName))
                {
                    dt.Columns.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Keeps only rows whose SearchField value, trimmed and lower-cased, contains the trimmed,
        /// lower-cased SValue. Conditions with a null, blank or exactly "*" value are skipped, and
        /// several conditions narrow the table one after another. Rows are removed in place from
        /// the last index down. A DBNull cell reads as empty and so fails any non-blank search.
        /// Example: SValue " No " keeps "North" and drops "South".
        /// </summary>
        private void FilterResultByCondition(List<SearchValues> searchCondition, DataTable oriDT)
        {
            foreach (SearchValues s in searchCondition)
            {
                if (!string.IsNullOrEmpty(s.SValue) && !string.IsNullOrEmpty(s.SValue.Trim()) && !string.Equals(s.SValue, "*"))
                {
                    for (int k = oriDT.Rows.Count - 1; k >= 0; k--)
                    {
                        string curVal = oriDT.Rows[k][s.SearchField] == null ? "" : oriDT.Rows[k][s.SearchField].ToString().Trim().ToLower();
                        if (!(curVal).Contains(s.SValue.Trim().ToLower()))
                        {
                            oriDT.Rows.RemoveAt(k);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the distinct values of an ordinary chart's pivot. They come from the chart's own
        /// data, or from a pivot data source when FiltersHelper reports one.
        /// </summary>
        private DataTable SearchDT(LoadChartPivotDataArgument args, string languageCode)
        {
            string iid = ((ChartItem)(args.BaseItem)).DataTableIID;
            string tempiid = iid;
            // A DataTableIID equal to the empty GUID falls back to the pivot data table, which is
            // set only for free charts.
            if (tempiid == Guid.Empty.ToString())
            {
                iid = args.PivotDataTableIID;
            }

            DataTableStructure ds = new DataTableManager().GetDataTableStructure(iid);
            FiltersHelper helper = new FiltersHelper(new Guid(args.UserIID), ds, new Guid(((ChartItem)args.BaseItem).IID), true);
            bool isdspivot = false;
            Guid id = helper.GetPivotDataSourceID(args.BaseItem, args.PivotCaption, out isdspivot);
            DataTable dt;
            // With no data source the values come from the chart's own data, and a chart with any
            // field pivot gives null instead.
            if (id == Guid.Empty)
            {
                foreach (ChartPivotStructure pivot in args.BaseItem.Pivots)
                {
                    if (pivot.IsFieldPivot == 1)
                    {
                        return null;
                    }
                }

                string fieldName = GetPivotFieldNameByCaption(args.BaseItem.Pivots, args.PivotIID, false);
                LoadChartDataArgument cdargs = new LoadChartDataArgument()
                {
                    RefreshDataImmediate = true,
                    Item = args.BaseItem,
                    IsDrilldownChart = args.IsDrilldownChart,
                    PivotValues = new List<PivotValue>(),
                    Filter = new List<ChartFilter>(),
                    DrillDown = args.DrillDown,
                    OriginalChartData = args.OriginalChartData
                };

                IChartItem ici = ChartItemFactory.GetChartItem(args.BaseItem);
                // The chart is loaded with no pivot values and no filters, so the table holds all
                // of its rows.
                ici.PrepareForLoadData(cdargs, new Guid(args.UserIID), languageCode);
                dt = ici.GetDataTable();
                // A missing condition becomes the wildcard "*", which GetDataTableOfSpecialField
                // treats as keep-all. This is the case when the call comes from GetBoardPivotData.
                if (args.SearchCondition == null)
                {
                    SearchValues s = new SearchValues() { SearchField = fieldName, SearchOprator = "like", SValue = "*" };
                    args.SearchCondition = new List<SearchValues> { s };
                }

                foreach (SearchValues s in args.SearchCondition)
                {
                    // Each condition narrows the one-column table by its value, always matched
                    // against fieldName rather than the condition's own SearchField.
                    dt = GetDataTableOfSpecialField(dt, fieldName, s.SValue);
                }

                dt = DistinctDataTable(dt, fieldName);
            }
            else
            {
                // On the data-source path, the helper's table is filtered, pruned to id and name,
                // and deduplicated on ID.
                dt = helper.GetAvaliableSourceForPivotSearch(new Guid(args.UserIID), args.BaseItem, args.PivotIID, id, isdspivot);
                if (dt == null)
                {
                    return null;
                }
            
                if (args.SearchCondition != null)
                {
                    FilterResultByCondition(args.SearchCondition, dt);
                }
                ProcessDataSourceColumn(dt);
                dt = DistinctDataTable(dt, "ID");
            }

            return dt;
        }

        private DataTable DistinctDataTable(DataTable dt2, string keyfield)
        {
            DataTable dt = dt2.Copy();

            Dictionary<string, DataRow> dic = new Dictionary<string, DataRow>();
            List<DataRow> delDRs = new List<DataRow>();
            foreach (DataRow dr in dt.Rows)
            {
                string v = (dr[keyfield] is System.DBNull || dr[keyfield] == null ? "" : dr[keyfield].ToString()).TrimEnd();
                try
                {
                    dr[keyfield] = v;
                }
                catch { }

                if (string.IsNullOrEmpty(v))
                {
                    v = "@null";
                }
                if (ContainKey(dic, v))
                {
                    delDRs.Add(dr);
                }
                else
                {
                    dic.Add(v, dr);
                }
            }
            // Rows are removed after the scan because the row collection cannot change during
            // foreach.
            foreach (DataRow dr in delDRs)
            {
                dt.Rows.Remove(dr);
            }
            return dt;
        }

        /// <summary>
        /// Searches the keys one by one, ignoring case. The dictionary itself compares ordinally,
        /// so this check is what stops two keys that differ only in case from both being added.
        /// </summary>
        private bool ContainKey(Dictionary<string, DataRow> tdic, string key)
        {
            bool result = false;
            foreach (KeyValuePair<string, DataRow> kv in tdic)
            {
                if (string.Equals(key, kv.Key, StringComparison.OrdinalIgnoreCase))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a one-column table of fieldName with the source column's type. It holds the rows
        /// whose trimmed, lower-cased value contains val lower-cased, or every row when val is "*".
        /// Returns null when the column is absent. Rows are read from last to first, and
        /// ToTable(true) drops exact duplicates.
        /// </summary>
        private DataTable GetDataTableOfSpecialField(DataTable oriDT, string fieldName, string val)
        {
            int colIndex = oriDT.Columns.IndexOf(fieldName);
            if (colIndex < 0)
            {
                return null;
            }

            DataTable dt = new DataTable();
            DataColumn col = new DataColumn()
            {
                Caption = fieldName,
                ColumnName = fieldName,
            };
            Type t = oriDT.Columns[colIndex].DataType;
            col.DataType = oriDT.Columns[colIndex].DataType;

            dt.Columns.Add(col);

            for (int i = oriDT.Rows.Count - 1; i >= 0; i--)
            {
                if (string.Equals(val, "*") || oriDT.Rows[i][fieldName].ToString().Trim().ToLower().Contains(val.ToLower()))
                {
                    DataRow dr = dt.NewRow();
                    // DBNull becomes the type's default, for example 0 for an int column and null
                    // for a string column. A non-string value that prints as empty is stored as
                    // "@null".
                    var v = oriDT.Rows[i][fieldName] == System.DBNull.Value ? DefaultForType(t) : oriDT.Rows[i][fieldName];
                    if (oriDT.Columns[fieldName].DataType.Name.ToLower() != "string" && v.ToString() == "")
                    {
                        v = "@null";
                    }
                    dr[fieldName] = v;
                    dt.Rows.Add(dr);
                }
            }
            return dt.DefaultView.ToTable(true);
        }

        /// <summary>
        /// Matches the pivot by IID, ignoring case, not by caption. With ispara false, pivots whose
        /// IsFieldPivot is 1 are skipped; with ispara true, only pivots whose IsFieldPivot is
        /// non-zero are searched. Returns an empty string when nothing matches.
        /// </summary>
        private string GetPivotFieldNameByCaption(List<ChartPivotStructure> pivots, string iid, bool ispara)
        {
            string fieldName = "";
            foreach (ChartPivotStructure p in pivots)
            {
                if (ispara == true)
                {
                    if (p.IsFieldPivot != 0)
                    {
                        if (string.Equals(p.IID.ToString(), iid.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            fieldName = p.FieldName;
                            break;
                        }
                    }
                }
                else
                {
                    if (p.IsFieldPivot == 1)
                    {
                        continue;
                    }

                    if (string.Equals(p.IID.ToString(), iid.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        fieldName = p.FieldName;
                        break;
                    }
                }
            }

            return fieldName;
        }

        /// <summary>
        /// Value types give their zero value through Activator, for example 0 or false, and
        /// reference types give null.
        /// </summary>
        private object DefaultForType(Type targetType)
        {
            return targetType.IsValueType ? Activator.CreateInstance(targetType) : null;
        }
    }
}
