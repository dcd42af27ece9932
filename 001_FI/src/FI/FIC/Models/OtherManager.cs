/*
 * Converts ADO.NET DataTables into FIDataTable objects and builds the lookup data that charts and
 * settings lists need. DataTableToFIDataTable is the shared converter: the query methods load rows
 * through FICDbAccess, ChartManager, FiltersHelper or PluginManager, often reduce them to distinct
 * values, and pass the result through it into a dictionary keyed by field name. DistinctDataTable
 * and ContainKey provide the de-duplication used for plugin ID/Name lists, which ignores case and
 * trailing spaces. The methods with a try block log or report a failure and rethrow it wrapped by
 * FIError.Exception; the rest let exceptions propagate.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders.DataTableProvider;
using FI.FIC.DataProviders.HelpClass;
using FI.FIC.DataProviders.UrlGenerator;
using FI.FIC.DataProviders;
using Zenlanix.Data;
using VALRITRA.FI.UrlGenerator;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using UrlGenerator = FI.FIC.DataProviders.UrlGenerator.UrlGenerator;

namespace FI.FIC.Models {
    public partial class OtherManager : ManagerBase {
        private const string DEFAULT_DECIMAL_FORMAT = "0.######";

        /// <summary>
        /// Copies a DataTable into an FIDataTable column by column and row by row. Each column's
        /// .NET type must have an entry in _TypeMapping, or the reverse lookup throws before any
        /// row is copied. SaveDBNull keeps DBNull cells as they are; otherwise they become the
        /// type's default value. With convertDateTime, DateTime cells are turned into strings after
        /// conversion.
        /// </summary>
        internal static FIDataTable DataTableToFIDataTable(DataTable table, bool SaveDBNull = false, bool convertDateTime = false)       {
            FIDataTable table2 = new FIDataTable();
            // Inverts _TypeMapping so a column's DataType.FullName leads to its
            // FIDataTableColumnTypes value.
            Dictionary<string, FIDataTableColumnTypes> reverseMapping = _TypeMapping.ToDictionary(m => m.Key.FullName, m => m.Value);
            foreach (DataColumn column in table.Columns) {
                table2.AddColumn(column.Caption, reverseMapping[column.DataType.FullName]);
            }
            // Column types are captured once so each cell can be mapped back to a .NET type by its
            // position.
            List<FIDataTableColumnTypes> columnTypes = table2.Columns.Select(m => m.DataType).ToList();
            foreach (DataRow row in table.Rows) {
                object[] items = row.ItemArray;
                for (int i = 0; i < items.Length; i++) {
                    object item = items[i];
                    // Maps the column's enum type back to a .NET type. If several types share one
                    // enum value, the first entry in _TypeMapping decides.
                    Type type = _TypeMapping.FirstOrDefault(m => m.Value == columnTypes[i]).Key;
                    if (!type.IsInstanceOfType(item)) {
                        try {
                            if (item is DBNull) {
                                if (!SaveDBNull) {
                                    // For decimal this builds a zero with the sign bit set (lo,
                                    // mid, hi = 0, isNegative = true, scale = 0). Other types get
                                    // Activator.CreateInstance, which gives zero or false for
                                    // value types and "" for none because string has no
                                    // parameterless constructor, so that call throws and the catch
                                    // takes over.
                                    item = type == typeof(decimal) ? (object)new decimal(0, 0, 0, true, 0) : Activator.CreateInstance(type);
                                }
                            }
                            else {
                                item = Convert.ChangeType(item, type);
                            }
                        }
                        catch {
                            // If conversion fails, a Guid headed for a string column keeps its
                            // text. Anything else falls back to the value-type default, or to null
                            // for reference types.
                            if (type == typeof(string) && item is Guid) {
                                item = item.ToString();
                            }
                            else {
                                item = type.IsValueType ? Activator.CreateInstance(type) : null;
                            }
                        }
                    }

                    // The default DateTime value (0001-01-01 00:00:00) becomes the literal "@null"
                    // instead of a date string. Cells that are not DateTime are left untouched.
                    if (convertDateTime && item is DateTime) {
                        DateTime date = (DateTime)item;
                        if (date == default(DateTime)) {
                            item = "@null";
                        }
                        else {
                            item = date.ToString();
                        }
                    }
                    items[i] = item;
                }
                table2.Rows.Add(items);
            }

            return table2;
        }

        /// <summary>
        /// Turns every DateTime column into formatted strings first, then converts with SaveDBNull
        /// and convertDateTime both false.
        /// </summary>
        internal static FIDataTable DataTableDateTimeToFIDataTable(DataTable dt, string DateTimeformat = "yyyy-MM-dd") {
            return DataTableToFIDataTable(DataTableDateTimeToString(dt, DateTimeformat), false, false);
        }

        /// <summary>
        /// Returns a copy whose DateTime columns are typed as string and hold formatted values. If
        /// the table has no DateTime columns, the same dt instance is returned unchanged. A null or
        /// empty format uses DateTime.ToString(); the format "UTC", matched case-insensitively,
        /// stores the millisecond count from GetLongTime.
        /// </summary>
        internal static DataTable DataTableDateTimeToString(DataTable dt, string DateTimeformat = "yyyy-MM-dd") {
            // Maps each DateTime column's name to its index, so row arrays can be patched by
            // position.
            var dtcloums = dt.Columns.Cast<DataColumn>().Where(col => col.DataType == typeof(DateTime))
                             .ToDictionary(col => col.ColumnName, col => dt.Columns.IndexOf(col));
            if (dtcloums.Count > 0) {
                DataTable tmpdt = new DataTable();
                // Clone copies only the schema. Column types can only be changed while the table
                // is empty, which is why they are retyped before any row is loaded.
                tmpdt = dt.Clone();
                foreach (DataColumn column in tmpdt.Columns) {
                    if (dtcloums.ContainsKey(column.ColumnName)) {
                        column.DataType = typeof(string);
                    }
                }
                // BeginLoadData and EndLoadData bracket the bulk load. LoadDataRow with false adds
                // each row in the Added state rather than as accepted.
                tmpdt.BeginLoadData();
                foreach (DataRow row in dt.Rows) {
                    // Works on a copy of the item array, so the source row is not modified.
                    var arr = row.ItemArray.ToArray();
                    foreach (KeyValuePair<string, int> dc in dtcloums) {
                        if (string.IsNullOrEmpty(DateTimeformat)) {
                            arr[dc.Value] = arr[dc.Value].GetFieldDateTime(DateTime.MinValue).ToString();
                        }
                        else {
                            DateTime time = arr[dc.Value].GetFieldDateTime(DateTime.MinValue);
                            if (DateTimeformat.Equals("UTC", StringComparison.OrdinalIgnoreCase)) {
                                arr[dc.Value] = GetLongTime(time);
                            }
                            else {
                                arr[dc.Value] = time.ToString(DateTimeformat);
                            }

                        }
                    }
                    tmpdt.LoadDataRow(arr, false);
                }
                tmpdt.EndLoadData();
                return tmpdt;
            }
            return dt;
        }

        public static long GetLongTime(DateTime time) {
            // Converts to UTC, subtracts a fixed tick offset, and divides by 10,000 ticks per
            // millisecond. For example, a UTC time one second past the offset has 10,000,000 ticks
            // of difference, which gives 1000.
            return (time.ToUniversalTime().Ticks - 621355968000000000L) / 10000L;
        }

        /// <summary>
        /// Reads the current time from the database server with GETDATE rather than the local
        /// clock, so each access costs a query. The cast assumes the scalar comes back as a
        /// DateTime.
        /// </summary>
        public static DateTime Now {
            get {
                return (DateTime)FICDbAccess.GetRC1BySQL("select GETDATE()");
            }
        }

        /// <summary>
        /// 获取图表XAxisValue的分组结果
        /// </summary>
        /// <param name="chartIID"></param>
        /// <param name="languageCode"></param>
        /// <returns></returns>
        public FIDataTable GetTargetData(string chartIID, string languageCode) {
            // A null result from ChartManager is passed on as null rather than as an empty table.
            // On failure the error is logged, reported through ErrorManager, and rethrown wrapped.
            try {
                DataTable datatable = ChartManager.GetTargetData(chartIID, languageCode);
                if (datatable == null) {
                    return null;
                }
                return DataTableToFIDataTable(datatable);
            }
            catch (Exception ex) {
                FICHostEnvironment.WriteLogAsyc("Error", "FIC", GetType().FullName + ".GetTargetData(chartIID)", ex.Message, ex.ToString());
                ErrorManager.ExceptionGetChartData(ObjectCommon.GetExceptionCode(ex), ex, languageCode);
                throw FIError.Exception(1694654502u, "VALRITRA_Exception_E0X65026026", ex);
            }
        }


        /// <summary>
        /// Returns distinct values per field for chart axes and pivots, keyed by field name, with
        /// null for fields that have no source. Keys must be unique across xFieldNames and
        /// pivotFields, because a repeated key makes Dictionary.Add throw, and that ends in the
        /// catch block. loginUserIId must parse as a Guid.
        /// </summary>
        public static Dictionary<string, FIDataTable> GetExternalDataDistinct(string dataTableIID, Dictionary<string, bool> xFieldNames,
            List<ChartPivotStructure> pivotFields, string loginUserIId, string languageCode) {
            try {
                Dictionary<string, FIDataTable> dic = new Dictionary<string, FIDataTable>();
                DataTableManager tablemanager = new DataTableManager();
                DataTableStructure tableStructure = tablemanager.GetDataTableStructure(dataTableIID);
                // A TRANSFORM table takes its parameters from the table it selects as its source.
                if (tableStructure.Type == EMDataTableType.TRANSFORM) {
                    tableStructure.TableParams = tablemanager.GetTableParams(tableStructure.TransformationTable.SelectedDataTableIID);
                }
                DataTable dt = null;
                // Cascading: a parameter takes its default value from a field pivot whose
                // ParamDTIID and FieldName match its DTIID and Caption, compared
                // case-insensitively. If several pivots match, the last one wins. This runs before
                // FiltersHelper is built, so the query sees these defaults.
                if (tableStructure.TableParams != null && tableStructure.TableParams.Count > 0) {
                    foreach (TableParams p in tableStructure.TableParams) {
                        //参数相关级联
                        foreach (ChartPivotStructure chartPivot in pivotFields) {
                            if (chartPivot.IsFieldPivot == 1 && p.DTIID.Equals(chartPivot.ParamDTIID, StringComparison.OrdinalIgnoreCase)
                                && p.Caption.Equals(chartPivot.FieldName, StringComparison.OrdinalIgnoreCase)) {
                                p.ParaDefValue = chartPivot.DefaultValue;
                            }
                        }
                    }
                }

                FiltersHelper helper = new FiltersHelper(new Guid(loginUserIId), tableStructure);

                PluginManager pmg = new PluginManager();
                // The filtered table is loaded once and shared by every branch that reads distinct
                // column values from it.
                dt = helper.GetDataTable();
                if (xFieldNames != null && xFieldNames.Count > 0) {
                    foreach (var fieldname in xFieldNames) {
                        // A true value means the field takes its values from a plugin source, as
                        // distinct ID/Name pairs. False means the distinct values of that column
                        // in dt. A plugin ID that is empty or not a Guid yields a null entry.
                        if (fieldname.Value) {
                            var fieldDataSource = helper.GetFieldDataSource(fieldname.Key);
                            DataTable datatable;
                            Guid pluginIID;
                            if (!string.IsNullOrEmpty(fieldDataSource.PluginIID) && Guid.TryParse(fieldDataSource.PluginIID, out pluginIID)) {
                                datatable = new PluginManager().GetSourceData(pluginIID).DefaultView.ToTable(true, new string[] { "ID", "Name" });
                                datatable = DistinctDataTable(datatable, "ID");
                                dic.Add(fieldname.Key, datatable == null ? null : DataTableToFIDataTable(datatable));
                            }
                            else {
                                dic.Add(fieldname.Key, null);
                            }
                        }
                        else {
                            DataTable datatable = dt.DefaultView.ToTable(true, new string[] { fieldname.Key });
                            datatable = DataTableHelper.Distinct(datatable.TableName, datatable, fieldname.Key);
                            dic.Add(fieldname.Key, datatable == null ? null : DataTableToFIDataTable(datatable));
                        }
                    }
                }
                if (pivotFields != null && pivotFields.Count > 0) {
                    // sourceIID is reset for each pivot, so a pivot that finds no source
                    // gets a null entry.
                    Guid sourceIID = Guid.Empty;
                    foreach (ChartPivotStructure chartPivot in pivotFields) {
                        // Field pivots use the source that FiltersHelper resolves for the field.
                        // Other pivots use the field's plugin, if it has one. Field pivots are
                        // keyed by TargetFieldName, all others by FieldName.
                        if (chartPivot.UseDataSource == 1) {
                            sourceIID = Guid.Empty;
                            if (chartPivot.IsFieldPivot == 1) {
                                sourceIID = helper.GetSourceDataIID(chartPivot.FieldName);
                            }
                            else {
                                var fieldDataSource = helper.GetFieldDataSource(chartPivot.FieldName);
                                Guid pluginIID;
                                if (!string.IsNullOrEmpty(fieldDataSource.PluginIID) && Guid.TryParse(fieldDataSource.PluginIID, out pluginIID)) {
                                    sourceIID = pluginIID;
                                }
                            }
                            if (sourceIID == Guid.Empty) {
                                dic.Add(chartPivot.IsFieldPivot == 1 ? chartPivot.TargetFieldName : chartPivot.FieldName, null);
                            }
                            else {
                                DataTable datatable = pmg.GetSourceData(sourceIID).DefaultView.ToTable(true, new string[] { "ID", "Name" });
                                datatable = DataTableHelper.Distinct(datatable.TableName, datatable, "ID");
                                dic.Add(chartPivot.IsFieldPivot == 1 ? chartPivot.TargetFieldName : chartPivot.FieldName, datatable == null ? null : DataTableToFIDataTable(datatable));
                            }
                        }
                        else {
                            // A field pivot that does not use a data source has no values of its
                            // own, so it gets a null entry.
                            if (chartPivot.IsFieldPivot == 1) {
                                dic.Add(chartPivot.TargetFieldName, null);
                                continue;
                            }
                            DataTable datatable = dt.DefaultView.ToTable(true, new string[] { chartPivot.FieldName });
                            datatable = DataTableHelper.Distinct(datatable.TableName, datatable, chartPivot.FieldName);
                            dic.Add(chartPivot.FieldName, datatable == null ? null : DataTableToFIDataTable(datatable));
                        }
                    }
                }
                // DataTableToFIDataTable was called here without convertDateTime, so DateTime
                // cells in DateTime-typed columns are turned into strings in place afterwards.
                // Unlike that option, default dates are not replaced with "@null".
                foreach (var entry in dic) {
                    if (entry.Value == null) {
                        continue;
                    }
                    for (int i = 0; i < entry.Value.Columns.Count; i++) {
                        if (entry.Value.Columns[i].DataType == FIDataTableColumnTypes.DateTime) {
                            List<object[]> rows = entry.Value.Rows;
                            for (int j = 0; j < rows.Count; ++j) {
                                object value = rows[j][i];
                                if (value is DateTime) {
                                    rows[j][i] = value.ToString();
                                }
                            }
                        }
                    }
                }

                return dic;
            }
            catch (Exception ex) {
                ManagerBase.WriteLog("Error", typeof(OtherManager).FullName + ".GetExternalDataDistinct", ex.Message, ex.ToString());
                uint code = ObjectCommon.GetExceptionCode(ex);
                // One specific inner exception code is rethrown straight away with its own message
                // key, skipping ErrorManager. Every other code is reported to ErrorManager first
                // and then rethrown with the general key.
                if (code == 1694654500u) {
                    throw FIError.Exception(1694654501u, "VALRITRA_Exception_E0X65026025", ex);
                }
                else {
                    ErrorManager.ExceptionGetChartData(code, ex, languageCode);
                }

                throw FIError.Exception(1694654501u, "VALRITRA_Exception_E0X65026024", ex);
            }
        }

        static DataTable DistinctDataTable(DataTable dt2, string keyfield) {
            DataTable dt = dt2.Copy();
            Dictionary<string, DataRow> tdic = new Dictionary<string, DataRow>();
            var removeRows = new List<DataRow>();
            foreach (DataRow row in dt.Rows) {
                var id = (row[keyfield] is DBNull || row[keyfield] == null) ? "" : row[keyfield].ToString();
                id = id.TrimEnd();  // 必须要去除右边的空白符 否则 apple "男" 和 banana "男" 不同
                try {
                    // Writes the trimmed key back into the row. The empty catch ignores columns
                    // that cannot hold a string.
                    row[keyfield] = id;
                }
                catch {
                }
                if (id.Equals("")) {
                    id = "@null";
                }
                if (ContainKey(tdic, id)) {
                    removeRows.Add(row);
                }
                else {
                    tdic.Add(id, row);
                }
            }
            // Rows are removed only after the scan, because removing them inside the foreach would
            // change the collection being enumerated.
            foreach (DataRow row in removeRows) {
                dt.Rows.Remove(row);
            }
            return dt;
        }

        /// <summary>
        /// 忽略大小写模式，检查Key是否包含于传入的字典
        /// </summary>
        /// <param name="tdic"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        static bool ContainKey(Dictionary<string, DataRow> tdic, string key) {
            // Scans every stored key with OrdinalIgnoreCase instead of a hashed lookup, so each
            // call is linear in the number of keys seen so far.
            return tdic.Any(it => string.Equals(key, it.Key, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// 用于双数值型指标的数据查询，不包含FieldPivot
        /// </summary>
        /// <param name="dataTableIID"></param>
        /// <param name="pivotFields"></param>
        /// <param name="loginUserIId"></param>
        /// <param name="languageCode"></param>
        /// <returns></returns>
        public static Dictionary<string, FIDataTable> GetPivotValuesforGuage(string dataTableIID,
            List<ChartPivotStructure> pivotFields, string loginUserIId, string languageCode) {
            // With no pivot fields the result is an empty dictionary. Unlike
            // GetExternalDataDistinct, parameter defaults are not copied from pivots here.
            Dictionary<string, FIDataTable> dic = new Dictionary<string, FIDataTable>();
            DataTableManager tablemanager = new DataTableManager();
            try {


                if (pivotFields != null && pivotFields.Count > 0) {

                    DataTableStructure tableStructure = tablemanager.GetDataTableStructure(dataTableIID);
                    if (tableStructure.Type == EMDataTableType.TRANSFORM) {

                        // Takes TableParams from the full structure of the selected source table,
                        // not from GetTableParams.
                        tableStructure.TableParams = tablemanager.GetDataTableStructure(tableStructure.TransformationTable.SelectedDataTableIID).TableParams;
                    }

                    FiltersHelper helper = new FiltersHelper(new Guid(loginUserIId), tableStructure);
                    PluginManager pmg = new PluginManager();

                    DataTable dt = null;
                    Guid sourceIID = Guid.Empty;
                    foreach (ChartPivotStructure chartPivot in pivotFields) {
                        if (chartPivot.UseDataSource == 1) {
                            sourceIID = Guid.Empty;
                            if (chartPivot.IsFieldPivot == 1)
                                sourceIID = helper.GetSourceDataIID(chartPivot.FieldName);
                            else {
                                var fieldDataSource = helper.GetFieldDataSource(chartPivot.FieldName);
                                Guid pluginIID;
                                // Guid.TryParse returns false for a null or empty string, so a
                                // field without a plugin falls through to a null entry.
                                if (Guid.TryParse(fieldDataSource.PluginIID, out pluginIID)) {
                                    sourceIID = pluginIID;
                                }
                            }
                            if (sourceIID == Guid.Empty) {
                                dic.Add(chartPivot.IsFieldPivot == 0 ? chartPivot.FieldName : chartPivot.TargetFieldName, null);
                            }
                            else {
                                DataTable dt2 = pmg.GetSourceData(sourceIID);
                                if (dt2 != null) {
                                    DataTable datatable = dt2.DefaultView.ToTable(true, new string[] { "ID", "Name" });
                                    datatable = DistinctDataTable(datatable, "ID");
                                    // convertDateTime is true, so DateTime values become strings
                                    // and default dates become "@null".
                                    dic.Add(chartPivot.IsFieldPivot == 0 ? chartPivot.FieldName : chartPivot.TargetFieldName, DataTableToFIDataTable(datatable, false, true));
                                }
                                else {
                                    dic.Add(chartPivot.IsFieldPivot == 0 ? chartPivot.FieldName : chartPivot.TargetFieldName, null);
                                }
                            }
                        }
                        else {
                            if (chartPivot.IsFieldPivot == 1) {
                                dic.Add(chartPivot.TargetFieldName, null);
                                continue;
                            }

                            // The filtered table is loaded lazily, only when the first non-field
                            // pivot without a data source is reached. It is loaded before the
                            // COUNT check, so a COUNT pivot still triggers the load but then gets
                            // null.
                            if (dt == null)
                                dt = helper.GetDataTable();
                            if (chartPivot.ValueMode == ChartPivotValueMode.COUNT) {
                                dic.Add(chartPivot.FieldName, null);
                                continue;
                            }

                            if (dt == null) {
                                dic.Add(chartPivot.FieldName, null);
                                continue;
                            }
                            DataTable datatable = dt.DefaultView.ToTable(true, new string[] { chartPivot.FieldName });
                            datatable = DistinctDataTable(datatable, chartPivot.FieldName);
                            dic.Add(chartPivot.FieldName, DataTableToFIDataTable(datatable, false, true));
                        }
                    }
                }
            }
            catch (Exception ex) {
                ManagerBase.WriteLog("Error", typeof(OtherManager).FullName + ".GetPivotValuesforGuage", ex.Message, ex.ToString());
                ErrorManager.ExceptionGetChartData(ObjectCommon.GetExceptionCode(ex), ex, languageCode);
                throw FIError.Exception(1694654499u, "VALRITRA_Exception_E0X65026023", ex);
            }
            // Returned outside the try block, so every pivot that got this far has an entry: a
            // table or null.
            return dic;
        }


        /// <summary>
        /// 获取FRPT报表列表
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, FIDataTable> GetFRPTReportList(string languageCode) {
            // Returns a new empty dictionary whatever the language code.
            return new Dictionary<string, FIDataTable>();
        }

        /// <summary>
        /// True when any row's NewObjectIID equals objIID, ignoring case. A null table gives false,
        /// and a DBNull cell compares as an empty string.
        /// </summary>
        public static bool IsTheObjectThirdParty(DataTable constructorObject, string objIID) {
            if (constructorObject == null) return false;
            return constructorObject.Rows.Cast<DataRow>().Any(dr => string.Equals(objIID, dr["NewObjectIID"].ToString(), StringComparison.OrdinalIgnoreCase));
        }

        public static Dictionary<string, FIDataTable> GetDataTableFieldsByListGuid(List<string> dataTableIIDs) {
            try {
                // Distinct is case-sensitive, so the same ID written in different cases is kept
                // twice and queried twice.
                dataTableIIDs = dataTableIIDs.Distinct().ToList();
                Dictionary<string, FIDataTable> dic = new Dictionary<string, FIDataTable>();
                // Builds a quoted IN list, doubling single quotes inside each ID. For example,
                // ["a", "b'c"] becomes "'a','b''c',", and the trailing comma is cut off before
                // formatting. An empty list leaves the string empty, so no query runs and an empty
                // dictionary is returned.
                string wherestr = dataTableIIDs.Aggregate("", (current, item) => current + $"'{item?.Replace("'", "''")}',");
                if (!string.IsNullOrEmpty(wherestr)) {
                    string sql = "select * from TableField where DataTableID in({0})";
                    sql = string.Format(sql, wherestr.Substring(0, wherestr.Length - 1));
                    DataTable dt = FICDbAccess.GetDataTableBySQL(sql);
                    foreach (string id in dataTableIIDs) {
                        // The shared DefaultView is filtered again for each ID. Every ID gets its
                        // own table, even an empty one that keeps the TableField schema when
                        // nothing matches.
                        DataView dv = dt.DefaultView;
                        dv.RowFilter = $"DataTableID='{id?.Replace("'", "''")}'";
                        DataTable tmpdt = dv.ToTable();
                        dic.Add(id, DataTableToFIDataTable(tmpdt));
                    }
                }
                return dic;
            }
            catch (Exception ex) {
                ObjectCommon.DataBaseExceptionAnalyse(ObjectCommon.GetExceptionCode(ex), ex);
                throw FIError.Exception(1694654991u, ex);
            }
        }


        /// <summary>
        /// Returns an empty array when the query yields no rows. Missing names or IIDs fall back to
        /// an empty string through GetFieldString.
        /// </summary>
        public static CategoryInfo[] GetGroupList() {
            List<CategoryInfo> groupList = new List<CategoryInfo>();
            string sql = "select * from CateGory order by CategoryName";
            DataTable dt = FICDbAccess.GetDataTableBySQL(sql);
            if (dt != null && dt.Rows.Count > 0) {
                foreach (DataRow row in dt.Rows) {
                    CategoryInfo group = new CategoryInfo() {
                        CategoryName = row["CategoryName"].GetFieldString(string.Empty),
                        IID = row["IID"].GetFieldString(string.Empty),
                    };
                    groupList.Add(group);
                }
            }
            return groupList.ToArray();
        }


        /// <summary>
        /// Removes rows whose GradeName repeats once trimmed and lower-cased, keeping the first row
        /// of each group. It then lists IDs 2, 1 and 0 first, followed by all other rows, and
        /// finally sorts everything by GradeName.
        /// </summary>
        public static LevelInfo[] GetLevelList() {
            List<LevelInfo> groupList = new List<LevelInfo>();
            string sql = "select * from Levels order by GradeName";
            DataTable dt = FICDbAccess.GetDataTableBySQL(sql);
            //处理掉GradeName重复的值
            Dictionary<string, List<DataRow>> tmpDic = new Dictionary<string, List<DataRow>>();
            foreach (DataRow row in dt.Rows) {
                // A DBNull cell is not null; its ToString gives "", so every unnamed level falls
                // into one group.
                string name = row["GradeName"] == null ? "" : row["GradeName"].ToString().Trim().ToLower();
                if (tmpDic.TryGetValue(name, out List<DataRow> rlist)) {
                    rlist.Add(row);
                }
                else {
                    rlist = new List<DataRow> { row };
                    tmpDic.Add(name, rlist);
                }
            }
            foreach (var item in tmpDic) {
                if (item.Value.Count > 1) {
                    // Removes from the end down to index 1, so the first row read for each name
                    // survives. For example, names "Gold", "gold " and "GOLD" keep only "Gold".
                    for (int i = item.Value.Count - 1; i > 0; i--) {
                        dt.Rows.Remove(item.Value[i]);
                    }
                }
            }
            // Because of the removals above, the view sees only surviving rows. If several rows
            // share an ID, only the first one in view is used.
            dt.DefaultView.RowFilter = "ID=2";
            if (dt.DefaultView.Count > 0) {
                groupList.Add(new LevelInfo() {
                    ID = 2,
                    GradeName = dt.DefaultView[0]["GradeName"].GetFieldString(string.Empty)
                });
            }
            dt.DefaultView.RowFilter = "ID=1";
            if (dt.DefaultView.Count > 0) {
                groupList.Add(new LevelInfo() {
                    ID = 1,
                    GradeName = dt.DefaultView[0]["GradeName"].GetFieldString(string.Empty)
                });
            }
            dt.DefaultView.RowFilter = "ID=0";
            if (dt.DefaultView.Count > 0) {
                groupList.Add(new LevelInfo() {
                    ID = 0,
                    GradeName = dt.DefaultView[0]["GradeName"].GetFieldString(string.Empty)
                });
            }
            foreach (DataRow row in dt.Rows) {
                int id = row["ID"].GetFieldInt(0);
                if (id == 2 || id == 1 || id == 0) {
                    continue;
                }
                groupList.Add(new LevelInfo() {
                    ID = id,
                    GradeName = row["GradeName"].GetFieldString(string.Empty)
                });
            }

            // OrderBy is stable, so the 2, 1, 0 insertion order only matters among entries with
            // exactly equal GradeName.
            return groupList.OrderBy(a => a.GradeName).Select(a => a).ToArray();
        }

        public static List<UrlGenerator> GetUrlGenerators() {
            // OrderIndex is renumbered from each row's position (0, 1, 2, …) instead of copying
            // the stored orderindex value.
            DataTable table = FICDbAccess.GetDataTableBySQL("select * from UrlGenerator order by orderindex");
            List<UrlGenerator> urls = new List<UrlGenerator>();
            UrlGenerator url;
            UrlGeneratorManager ugmanager = new UrlGeneratorManager();
            uint i = 0;
            foreach (DataRow row in table.Rows) {
                url = new UrlGenerator() {
                    UrlGeneratorID = row["UrlGeneratorID"].ToString(),
                    Name = row["Name"].ToString(),
                    Description = row["Description"].ToString(),
                    RunDLL = row["RunDLL"].ToString(),
                    FullClassName = row["FullClassName"].ToString(),
                    Version = row["Version"].ToString(),
                    OrderIndex = (int)i++
                };
                // Each generator is instantiated by ID so its declared parameters can be copied
                // into Params. When Parameters is null, Params is left unset.
                IUrlGenerator generator = ugmanager.GetIUrlGenerator(url.UrlGeneratorID);
                if (generator.Parameters != null) {
                    url.Params = generator.Parameters.ToList();
                }

                urls.Add(url);
            }
            url = new UrlGenerator() {
                Name = "Default",
                UrlGeneratorID = "335F9999-4EA9-4E7E-A81F-EA26FE6BEC7A"
            };
            // A fixed "Default" entry is put first, so the list is never empty even when the table
            // has no rows.
            urls.Insert(0, url);
            return urls;
        }
    }
}
