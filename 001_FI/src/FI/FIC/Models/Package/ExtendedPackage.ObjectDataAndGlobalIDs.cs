/*
 * Reads the rows behind a package's referenced objects from the database into DataSets whose
 * tables are named by position, merges such DataSets, and rewrites an imported DataSet before it
 * is saved. The Get*ObjectData readers take an id list, run a batch of SELECT statements in the
 * given transaction, and name each result table through GetDataSet. The Process* methods then
 * change that one shared DataSet in place, using user-supplied mapping tables. They remove
 * imported objects that map onto existing ones, rename others, and redirect every foreign-key
 * column to the chosen target IDs. ProcessOldData adjusts rows from packages built by older system
 * versions.
 */
using System;
using System.Collections.Generic;
using Zenlanix.Data;
using System.Data;
using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.BaseObject;
using System.Xml.Linq;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Linq;

namespace FI.FIC.Models.Package
{
    public static partial class ExtendedPackage
    {

        #region  获取引用对象


        /// <summary>
        /// iids is pasted as-is into each IN clause, so it must already be a comma-separated list
        /// of SQL literals, such as the output of ConvertToSqlFilterType. A null or empty list
        /// returns null without touching the database.
        /// </summary>
        private static DataSet GetDataTableObjectData(string iids, FISqlTransaction tran)
        {
            string cmd = "";
            DataSet result = null;
            // An empty list would produce "in ()", which is not valid SQL, so the database is not
            // queried at all.
            if (string.IsNullOrEmpty(iids))
            {

                return result;
            }

            cmd += "select * from DataTable where IID in (" + iids + ");\r\n";
            cmd += "select * from TableField where DataTableID in (" + iids + ");\r\n";
            cmd += "select * from TableParams where DTIID in (" + iids + ");\r\n";
            cmd += "select * from TableFilter where DataTableID in (" + iids + ");\r\n";
            cmd += "select * from TransformationTable where ContactIID in (" + iids + ");\r\n";
            cmd += "select * from TransformationRowValue where DTIID in (" + iids + ");\r\n";
            cmd += "select * from TransformationColumn where DTIID in (" + iids + ");\r\n";
            // MultiLevelField rows are keyed by field IID rather than table IID, so they are
            // reached through a subquery on TableField.
            cmd += "select * from MultiLevelField where TableFieldIID in (select IID from TableField where DataTableID in (" + iids + "));\r\n";
            // The shared FROM fragment gives the relation rows and the class rows the same filter.
            // The class query then keeps only the three listed columns.
            string tmp = "from DataTableClassRelation where DataTableIID in (" + iids + ")";
            cmd += "select * " + tmp + "\r\n";
            cmd += @"select [IID]
      ,[DTClassName]
      ,[Description] from DataTableClass where IID in(select DTClassIID " + tmp + ")\r\n";
            // GetDataSet names result tables by position, so the order of these statements must
            // match the order of the names passed below.
            cmd += "select * from TableRelation where MasterTableIID in (" + iids + ")";

            string names = "";
            if (!string.IsNullOrEmpty(names))
            {
                cmd += "select * from GlobalVariable where name in (" + names + ")";
                result = GetDataSet(tran, cmd, "DataTable", "TableField", "TableParams", "TableFilter", "TransformationTable", "TransformationRowValue", "TransformationColumn", "MultiLevelField", "DataTableClassRelation", "DataTableClass", "TableRelation", "GlobalVariable");

            }
            else
            {
                // Eleven names, one for each statement above, in the same order.
                result = GetDataSet(tran, cmd, "DataTable", "TableField", "TableParams", "TableFilter", "TransformationTable", "TransformationRowValue", "TransformationColumn", "MultiLevelField", "DataTableClassRelation", "DataTableClass", "TableRelation");

            }
            return result;

        }
        /// <summary>
        /// Returns a single table named DataConnection, or null for an empty id list.
        /// </summary>
        internal static DataSet GetDataConnectionObjectData(string iids, FISqlTransaction tran)
        {
            string cmd = "";
            DataSet result = null;
            if (string.IsNullOrEmpty(iids))
            {

                return result;
            }

            cmd += "select * from DataConnection where IID in (" + iids + ");\r\n";
            result = GetDataSet(tran, cmd, "DataConnection");
            return result;


        }

        internal static DataSet GetGlobalFilterObjectData(string iids, FISqlTransaction tran)
        {

            string cmd = "";
            DataSet result = null;
            if (string.IsNullOrEmpty(iids))
            {

                return result;
            }

            cmd += "select * from GlobalFilter where IID in (" + iids + ");\r\n";
            result = GetDataSet(tran, cmd, "GlobalFilter");
            return result;

        }

        /// <summary>
        /// The join produces one result set named Snapshots holding columns from both tables. A
        /// snapshot with several SnapshotToFRS rows appears once per link row, and one with none is
        /// left out.
        /// </summary>
        internal static DataSet GetSnapshotObjectData(string iids, FISqlTransaction tran)
        {

            string cmd = "";
            DataSet result = null;
            if (string.IsNullOrEmpty(iids))
            {

                return result;
            }

            cmd += "select * from Snapshots s inner join SnapshotToFRS stf on s.[id]=stf.SnapshotID where s.[ID] in (" + iids + ");\r\n";
            result = GetDataSet(tran, cmd, "Snapshots");
            return result;

        }

        internal static DataSet GetDataTableCacheObjectData(string iids, FISqlTransaction tran)
        {

            string cmd = "";
            DataSet result = null;
            if (string.IsNullOrEmpty(iids))
            {

                return result;
            }

            cmd += "select * from DataTableCacheSchedule d where d.[IID] in (" + iids + ");\r\n";
            result = GetDataSet(tran, cmd, "DataTableCacheSchedule");
            return result;

        }

        /// <summary>
        /// PluginDataTable rows are found through each plugin's DataTableIID column, not by the
        /// plugin IID itself.
        /// </summary>
        internal static DataSet GetPluginObjectData(string iids, FISqlTransaction tran)
        {
            string cmd = "";
            DataSet result = null;
            if (string.IsNullOrEmpty(iids))
            {

                return result;
            }
            cmd += "select * from Plugin where IID in (" + iids + ");\r\n";
            cmd += "select * from PlugInCaption where PluginIID in (" + iids + ");\r\n";
            cmd += "select * from PluginDataImport where PluginIID in (" + iids + ");\r\n";
            cmd += "select * from PluginDataTable where IID in (select DataTableIID from Plugin where IID in (" + iids + "));\r\n";
            result = GetDataSet(tran, cmd, "Plugin", "PlugInCaption", "PluginDataImport", "PluginDataTable");
            return result;
        }

        /// <summary>
        /// Color schemes are matched on SchemeIID rather than on an IID column.
        /// </summary>
        internal static DataSet GetColorSchemeOjbectData(string iids, FISqlTransaction tran)
        {

            string cmd = "";
            DataSet result = null;
            if (string.IsNullOrEmpty(iids))
            {

                return result;
            }

            cmd += "select * from ColorScheme where [SchemeIID] in (" + iids + ");\r\n";
            result = GetDataSet(tran, cmd, "ColorScheme");

            return result;
        }

        internal static DataSet GetCategoryObjectData(string iids, FISqlTransaction tran)
        {

            string cmd = "";
            DataSet result = null;
            if (string.IsNullOrEmpty(iids))
            {

                return result;
            }

            cmd += @"select [IID]
      ,[CategoryName]
      ,[Description] from Category where IID in (" + iids + ");\r\n";
            result = GetDataSet(tran, cmd, "Category");
            return result;


        }

        /// <summary>
        /// Renames result tables in order, names[0] to table 0 and so on. Math.Min keeps a mismatch
        /// harmless. With 11 names and 10 tables, the last name is unused. With more tables than
        /// names, the extra tables keep their default names. A null DataSet is returned unchanged.
        /// </summary>
        private static DataSet GetDataSet(FISqlTransaction db, string sql, params string[] names)
        {
            DataSet ds = GetDataSetBySQL(db, sql);

            if (ds != null && names != null && names.Length > 0)
            {
                int len = Math.Min(names.Length, ds.Tables.Count);
                for (int i = 0; i < len; i++)
                {
                    ds.Tables[i].TableName = names[i];


                }
            }
            return ds;

        }
        #endregion

        /// <summary>
        /// 转换为数据库过滤器类型参数
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static string ConvertToSqlFilterType(List<string> list)
        {
            string filterType = "";

            foreach (string type in list)
            {
                string quoted = "'" + (type ?? string.Empty).Replace("'", "''") + "'";
                if (string.IsNullOrEmpty(filterType))
                {
                    filterType = quoted;
                }
                else
                {
                    filterType += "," + quoted;
                }
            }
            return filterType;

        }

        #region 将source的数据整体合并到destination的数据集中

        /// <summary>
        /// Merges every table of original into destination. If destination already has a table with
        /// the same name, the rows are copied with ImportRow and original keeps its table.
        /// Otherwise the table object itself is moved out of original. The loop runs backwards
        /// because moved tables are removed from original.Tables while it is iterated.
        /// </summary>
        internal static void TransferTable(DataSet original, DataSet destination)
        {
            if (original != null)
            {
                for (int i = original.Tables.Count - 1; i >= 0; i--)
                {
                    DataTable table = original.Tables[i];
                    if (destination.Tables.Contains(table.TableName))
                    {

                        foreach (DataRow dr in table.Rows)
                        {
                            destination.Tables[table.TableName].ImportRow(dr);
                        }
                    }
                    else
                    {
                        original.Tables.Remove(table);
                        destination.Tables.Add(table);
                    }
                }
            }
        }

        /// <summary>
        /// Appends each string not yet present, keeping first-seen order. destination is checked
        /// after every add, so a value repeated in original is added once.
        /// </summary>
        internal static void UnionList(List<string> original, List<string> destination)
        {
            foreach (string type in original)
            {
                if (!destination.Contains(type))
                {
                    destination.Add(type);
                }
            }
        }

        #endregion

        #region 删除导入的数据中的无效对象


        /// <summary>
        /// Supplies the overload with a factory that, given an object type, returns a predicate
        /// saying whether an id should be deleted. Ids listed in needImportObjects for that type
        /// are kept and all others are deleted. If the type has no listed ids, every id of that
        /// type is deleted.
        /// </summary>
        public static void DeleteImportObjectData(DataSet dataSet, DataSet needImportObjects)
        {

            DeleteImportObjectData(dataSet, t =>
            {
                Predicate<string> del = null;
                List<string> lst = FindIIDCollection(needImportObjects, t.ToString());
                if (lst != null && lst.Count > 0)
                {
                    // Sort and BinarySearch both use the default string comparer, so sorting once
                    // makes each lookup logarithmic and consistent with the sort.
                    lst.Sort();
                    del = (id => lst.BinarySearch(id) < 0);
                }
                else
                {
                    del = (id => true);
                }
                return del;
            });


        }

        #endregion

        #region 替换全局ID
        /// <summary>
        /// Rewrites category references from the imported group IDs to target IDs. The imported
        /// Category rows are cleared first, so afterwards the table holds only the categories
        /// created here. FindTheSameNameCatagory searches that cleared table, so two mapping rows
        /// with the same new name share one newly created category.
        /// </summary>
        public static void ProcessCatalog(DataSet dataSet, DataTable catalogTable)
        {
            if (catalogTable != null)
            {
                DataTable catalog = dataSet.Tables["Category"];
                if (catalog != null)
                {
                    catalog.Rows.Clear();
                    foreach (DataRow dr in catalogTable.Rows)
                    {
                        string newCatalogID;
                        // Only the text "true", in any letter case, creates or reuses a named
                        // group. Any other value, including DBNull (which gives ""), uses
                        // SystemGroupId directly.
                        if (dr["IsCreateSystemGroup"].ToString().ToLower() == "true")
                        {
                            newCatalogID = FindTheSameNameCatagory(catalog, dr["SystemGroupNewName"].ToString());
                            if (string.IsNullOrEmpty(newCatalogID))
                            {
                                DataRow newRow = catalog.NewRow();
                                newRow["IID"] = Guid.NewGuid();
                                newRow["CategoryName"] = dr["SystemGroupNewName"];
                                newRow["Description"] = dr["Description"];

                                catalog.Rows.Add(newRow);

                                newCatalogID = newRow["IID"].ToString();
                            }



                        }
                        else
                        {
                            newCatalogID = dr["SystemGroupId"].ToString();
                        }

                        // The same mapping is applied to five tables. DataTable stores its
                        // category in TableTypeID rather than CategoryID.
                        ReplaceFieldValue(dataSet, "WorkSpace", "CategoryID", dr["ImportGroupId"].ToString(), newCatalogID);
                        ReplaceFieldValue(dataSet, "Board", "CategoryID", dr["ImportGroupId"].ToString(), newCatalogID);
                        ReplaceFieldValue(dataSet, "Chart", "CategoryID", dr["ImportGroupId"].ToString(), newCatalogID);                        
                        ReplaceFieldValue(dataSet, "MessageType", "CategoryID", dr["ImportGroupId"].ToString(), newCatalogID);
                        ReplaceFieldValue(dataSet, "DataTable", "TableTypeID", dr["ImportGroupId"].ToString(), newCatalogID);
                    }
                }
            }
        }

        /// <summary>
        /// For each mapping row, either merges an imported data source (plugin) into an existing
        /// one or renames it. A row with no existing IID and no new name is skipped.
        /// </summary>
        public static void ProcessDataSource(DataSet dataSet, DataTable dataSourceTable)
        {
            if (dataSourceTable != null)
            {
                DataTable pluginTable = dataSet.Tables["Plugin"];
                if (pluginTable != null)
                {
                    string newDataSourceID;
                    foreach (DataRow dr in dataSourceTable.Rows)
                    {
                        // DBNull gives an empty string through ToString, and an all-zero Guid
                        // string also counts as "no existing source selected".
                        if (dr["ExistingDSIID"] != null && !string.IsNullOrEmpty(dr["ExistingDSIID"].ToString()) && dr["ExistingDSIID"].ToString() != Guid.Empty.ToString())
                        {
                            newDataSourceID = dr["ExistingDSIID"].ToString();
                            // Quotes in the IID are doubled so the value stays a single literal
                            // inside the DataTable filter expression.
                            DataRow[] plugins = pluginTable.Select(string.Format("IID='{0}'", dr["NowDSIID"].ToString().Replace("'", "''")));
                            if (plugins != null && plugins.Length > 0)
                            {

                                // The imported plugin's captions, import settings and data table
                                // are dropped so that only the existing source remains. IID
                                // comparison ignores letter case.
                                RemoveDataRow(dataSet, "PlugInCaption", "PluginIID", s => dr["NowDSIID"].ToString().Equals(s, StringComparison.OrdinalIgnoreCase));
                                RemoveDataRow(dataSet, "PluginDataImport", "PluginIID", s => dr["NowDSIID"].ToString().Equals(s, StringComparison.OrdinalIgnoreCase));
                                // This runs before the plugin row is removed, because it reads
                                // DataTableIID from that row.
                                RemoveDataRow(dataSet, "PluginDataTable", "IID", s => plugins[0]["DataTableIID"].ToString().Equals(s, StringComparison.OrdinalIgnoreCase));
                                pluginTable.Rows.Remove(plugins[0]);
                            }

                            // References to the imported source in fields, filters, parameters and
                            // global filters are redirected to the existing source's IID. This
                            // happens even when no matching plugin row was found.
                            ReplaceFieldValue(dataSet, "TableField", "PluginIID", dr["NowDSIID"].ToString(), newDataSourceID);

                            ReplaceFieldValue(dataSet, "TableFilter", "PluginID", dr["NowDSIID"].ToString(), newDataSourceID);

                            ReplaceFieldValue(dataSet, "TableParams", "DataSourceID", dr["NowDSIID"].ToString(), newDataSourceID);

                            ReplaceFieldValue(dataSet, "GlobalFilter", "PluginID", dr["NowDSIID"].ToString(), newDataSourceID);
                        }

                        else
                        {
                            string newDataSourceName = dr["SystemDSNewName"].ToString();
                            if (string.IsNullOrEmpty(newDataSourceName))
                            {
                                continue;
                            }
                            DataRow[] dataSources = pluginTable.Select(string.Format("IID='{0}'", dr["NowDSIID"].ToString().Replace("'", "''")));
                            if (dataSources != null && dataSources.Length > 0)
                            {
                                dataSources[0]["PluginName"] = newDataSourceName;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as ProcessDataSource for global filters. An imported filter
        /// mapped to an existing one is removed and its TableFilter references are redirected.
        /// Otherwise it is renamed if a new name is given.
        /// </summary>
        public static void ProcessGlobalFilter(DataSet dataSet, DataTable globalFilterTable)
        {
            if (globalFilterTable != null)
            {
                DataTable globalFilterTab = dataSet.Tables["GlobalFilter"];
                if (globalFilterTab != null)
                {
                    string newGlobalFilterId;
                    foreach (DataRow dr in globalFilterTable.Rows)
                    {
                        if (dr["ExistingGFIID"] != null && !string.IsNullOrEmpty(dr["ExistingGFIID"].ToString()) && dr["ExistingGFIID"].ToString() != Guid.Empty.ToString())
                        {
                            newGlobalFilterId = dr["ExistingGFIID"].ToString();
                            DataRow[] globalFilters = globalFilterTab.Select(string.Format("IID='{0}'", dr["NowGFIID"].ToString().Replace("'", "''")));
                            if (globalFilters != null && globalFilters.Length > 0)
                            {
                                // Only the first matching row is removed, since IIDs are expected
                                // to be unique within the table.
                                globalFilterTab.Rows.Remove(globalFilters[0]);
                            }

                            ReplaceFieldValue(dataSet, "TableFilter", "GlobalFilterID", dr["NowGFIID"].ToString(), newGlobalFilterId);
                        }
                        else
                        {
                            string newGlobalFilterName = dr["SystemGFNewName"].ToString();
                            if (string.IsNullOrEmpty(newGlobalFilterName))
                            {
                                continue;
                            }
                            DataRow[] globalFilters = globalFilterTab.Select(string.Format("IID='{0}'", dr["NowGFIID"].ToString().Replace("'", "''")));
                            if (globalFilters != null && globalFilters.Length > 0)
                            {
                                globalFilters[0]["FilterName"] = newGlobalFilterName;
                            }
                        }
                    }
                }
            }
        }
        #region 处理导入/导出的表类
        /// <summary>
        ///  处理表类的逻辑：
        ///  默认：同名表类共享。
        ///  用户通过导入设置，选择取消表类共享，配置的内容记录在dtclass表中。
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="dtclass"></param>
        /// <param name="tran"></param>
        public static void ProcessDataTableClass(DataSet ds, DataTable dtclass, FISqlTransaction tran)
        {
            Dictionary<string, object> mapping = null;
            int idx = ds.Tables.IndexOf("DataTableClass");
            if (idx >= 0)
            {

                if (dtclass == null || dtclass.Rows.Count == 0)
                {
                    ds.Tables.RemoveAt(idx);
                }
                else
                {
                    // ToDictionary throws if dtclass repeats an ImportGroupId. A null or DBNull
                    // new name converts to "", which later falls back to the imported class name.
                    var dicImportTableClass = dtclass.Rows.Cast<DataRow>().ToDictionary(r => r["ImportGroupId"].ToString(), r => Convert.ToString(r["SystemGroupNewName"]));
                    mapping = new Dictionary<string, object>();
                    DataTable table = ds.Tables[idx];
                    int colIID = table.Columns.IndexOf("IID");
                    int colDTClassName = table.Columns.IndexOf("DTClassName");

                    // Local classes are grouped by lower-cased name, and the first IID is kept for
                    // each name, so duplicate local names do not cause a throw.
                    var dicLocalTableClass = ((FIDbAccess)tran).GetObjectsBySQL<DataTableClass>(@"select IID, DTClassName, [Description] from DataTableClass")
                        .GroupBy(c => c.DTClassName.ToLower(), c => c.IID).ToDictionary(g => g.Key, g => g.First());

                    // Runs backwards because rows are removed by index.
                    for (int i = table.Rows.Count - 1; i >= 0; i--)
                    {
                        DataRow dr = table.Rows[i];
                        string key = dr[colIID].ToString();
                        string className;
                        if (dicImportTableClass.TryGetValue(key, out className))
                        {
                            if (string.IsNullOrEmpty(className))
                                className = Convert.ToString(dr[colDTClassName]);

                            string dbClassID;
                            if (dicLocalTableClass.TryGetValue(className.ToLower(), out dbClassID))
                            {
                                table.Rows.RemoveAt(i);
                                mapping[key] = dbClassID;
                            }
                            else
                            {
                                // One new Guid string is stored in the mapping, in the row's IID,
                                // and in the local-name dictionary. A later imported class with
                                // the same name then reuses it. For example, with imported
                                // A(id1,"Sales") and B(id2,"sales") and no local match, B is
                                // visited first and gets g1. A then finds "sales", is removed, and
                                // maps id1 to g1.
                                mapping[key] = dr[colIID] = dicLocalTableClass[className.ToLower()] = Guid.NewGuid().ToString();
                                dr[colDTClassName] = className;
                            }
                        }
                        else
                        {
                            table.Rows.RemoveAt(i);
                        }
                    }
                }
            }
            // This phase also runs when DataTableClass was absent or removed. With no mapping, the
            // whole relation table is dropped.
            idx = ds.Tables.IndexOf("DataTableClassRelation");
            if (idx >= 0)
            {
                if (mapping == null || mapping.Count == 0)
                {
                    ds.Tables.RemoveAt(idx);
                    return;
                }
                DataTable table = ds.Tables[idx];
                int colDTClassIID = table.Columns.IndexOf("DTClassIID");
                for (int i = table.Rows.Count - 1; i >= 0; i--)
                {
                    object val;
                    // A relation whose class was removed or never mapped is deleted. The others
                    // point to the reused or new class IID.
                    if (mapping.TryGetValue(table.Rows[i][colDTClassIID].ToString(), out val))
                    {
                        table.Rows[i][colDTClassIID] = val;
                    }
                    else
                    {
                        table.Rows.RemoveAt(i);
                    }
                }
            }
        }
        #endregion

        #region 处理老数据，兼容性
        /// <summary>
        /// Does nothing for a null package or an empty DataSet. The drill-down fix is always
        /// applied. ProcessField is told to apply legacy handling when the package has no version
        /// or is older than 4.2.0.
        /// </summary>
        public static void ProcessOldData(DataSet dataSet, PackageInfo package)
        {
            if (package == null)
                return;
            if (dataSet == null || dataSet.Tables.Count == 0)
                return;

            ProcessDrillDownType(dataSet);

            string sysVersion = package.SystemVersion;

            bool isProcess = false;
            if (string.IsNullOrEmpty(sysVersion))
            {
                isProcess = true;
            }
            else
            {
                // new Version throws FormatException for unparsable text. Components that are not
                // given compare lower, so "4.2" counts as older than "4.2.0", and "4.1.9" is older
                // too.
                isProcess = new Version(sysVersion) < new Version("4.2.0");
            }

            ProcessField(dataSet, isProcess, package);
        }

        /// <summary>
        /// 处理钻取类型
        /// </summary>
        private static void ProcessDrillDownType(DataSet dataSet)
        {
            string tableName = "DrillDown";
            int index = dataSet.Tables.IndexOf(tableName);
            if (index >= 0)
            {
                DataTable tab = dataSet.Tables[index];
                // When the column exists, only rows whose Type is 0 are changed. A DBNull Type or
                // a malformed DestChartIID throws inside the try, and the row is skipped.
                if (tab.Columns.Contains("Type"))
                {
                    foreach (DataRow row in tab.Rows)
                    {
                        try
                        {
                            if (Convert.ToInt16(row["Type"]) == 0
                                && new Guid(row["DestChartIID"].ToString()) != Guid.Empty)
                            {
                                row["Type"] = EMDrilldownType.ChartType;
                            }
                        }
                        catch
                        {
                            continue;
                        }
                    }
                }
                else
                {
                    // Rows in a newly added column start as DBNull. Rows without a destination
                    // chart, or with an unparsable one, keep that value.
                    DataColumn column = new DataColumn("Type");
                    column.DataType = typeof(int);
                    tab.Columns.Add(column);

                    foreach (DataRow row in tab.Rows)
                    {
                        try
                        {
                            if (new Guid(row["DestChartIID"].ToString()) != Guid.Empty)
                            {
                                row["Type"] = EMDrilldownType.ChartType;
                            }

                        }
                        catch
                        {
                            continue;
                        }
                    }
                }
            }
        }

        #endregion

        #endregion
    }
}
