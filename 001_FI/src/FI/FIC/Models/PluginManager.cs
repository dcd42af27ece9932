/*
 * Manages data-source plugins. It reads a plugin's stored definition (the Plugin row plus its data
 * table, import mapping and captions) and loads the plugin's values, either from the LookupData
 * table or by running the plugin's SQL on its own connection. It then reshapes the rows into
 * ID/Name/PID columns with HasData and IsEnd flags. GetSourceData is the main read path:
 * ConstructTempDTStructure builds a throwaway table structure and an optional row filter, a
 * provider loads the rows, and the result is renamed, deduplicated or capped, and has its DateTime
 * values cut to whole seconds. Saving goes through the public SavePluginStructure, which
 * normalizes the entity and then inserts or replaces it inside one transaction after
 * CheckBeforeSave. Deleting first checks that no filter, table field or table parameter still
 * refers to the plugin.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.DataProviders;
using DataTableProvider = FI.FIC.DataProviders.DataTableProvider;
using Zenlanix.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace FI.FIC.Models
{
    public class PluginManager : ManagerBase
    {
        /// <summary>
        /// Loads one plugin with its child rows and returns null when no Plugin row matches, though
        /// an empty or all-zero-GUID key throws before any query runs. The data table is looked up
        /// only when DataTableIID is set, and its SQL goes through
        /// DataTableSecurity.GetDTTableSQLInfo, the counterpart of the SetDTTableSQL call made in
        /// CheckBeforeSave. The import settings take the first matching row, and the captions take
        /// every matching row.
        /// </summary>
        public PluginStructure GetPluginStructure(string key)
        {
            try
            {
                if (string.IsNullOrEmpty(key) || System.Guid.Empty.ToString().Equals(key))
                    throw new ArgumentNullException("key");
                PluginStructure result = FICDbAccess.GetObjectsBySQL<PluginStructure>("select * from Plugin where IID={0}", key).FirstOrDefault();
                if (result == null)
                    return null;
                //check data table is exist
                if (!string.IsNullOrEmpty(result.DataTableIID) && !System.Guid.Empty.ToString().Equals(result.DataTableIID))
                {
                    result.DataTable = FICDbAccess.GetObjectsBySQL<PluginDataTable>("select * from PluginDataTable where IID={0}", result.DataTableIID).FirstOrDefault();
                    if (result.DataTable != null)
                        result.DataTable.DataTableSQL = DataTableSecurity.GetDTTableSQLInfo(result.DataTable.DataTableSQL).DataTableSQL;
                }
                result.DataImport = FICDbAccess.GetObjectsBySQL<PluginDataImport>("select * from PluginDataImport where PluginIID={0}", key).FirstOrDefault();
                result.PlugInCaptions = FICDbAccess.GetObjectsBySQL<PlugInCaption>("select * from PlugInCaption where PluginIID={0}", key).ToArray();
                return result;
            }
            catch (Exception e)
            {
                // Every failure here, including the ArgumentNullException for a bad key, is
                // rethrown through ErrorManager.AnalyzeException with this method's own error
                // code.
                throw ErrorManager.AnalyzeException(ObjectCommon.GetExceptionCode(e), 1694658603u, e);
            }
        }

        /// <summary>
        /// Loads the structure by IID and passes it to the PluginStructure overload, so the values
        /// come back with all columns typed as string.
        /// </summary>
        public System.Data.DataTable GetPluginData(string pluginIID)
        {
            PluginStructure entity = GetPluginStructure(pluginIID);
            return GetPluginData(entity);
        }


        /// <param name="idOrName">0Id,1Name</param>
        public DataTable GetPluginData(string pluginIID, string dtIID, string userIID, string filter, int idOrName)
        {
            // The rows come from GetSourceData with fromLazy set, so they are capped at
            // PivotValueMaxCount rather than deduplicated by ID. The filter string and idOrName
            // choose the ID or Name match that ConstructTempDTStructure builds. A malformed
            // pluginIID makes the Guid constructor throw FormatException.
            var entity = new Guid(pluginIID);
            var data = GetSourceData(entity, null, filter, true, idOrName);

            if (data == null)
                return null;

            // When FICParams.IsRallaRiaSite is set, the per-user filtering below is skipped and
            // every user gets the full result.
            if (!FICParams.IsRallaRiaSite)
            {
                //we handle the data only when the user is not admin.

                var _tdic = new Dictionary<int, List<string>>();
                // Admins and super admins skip this block and receive every loaded row; other
                // users get the rows narrowed by their table and global filters.
                if (UserManager.GetUser(userIID).UserIsAdminOrSuperAdmin == false)
                {
                    var userGuid   = new Guid(userIID);
                    var tableguid  = new Guid(dtIID);
                    var tabelFi    = new DataTableProvider.FiltersHelper(userGuid, tableguid);
                    var pluginGuid = new Guid(pluginIID);
                    // The filter map, keyed by int with lists of strings, is built from the user,
                    // the data table dtIID and this plugin. PivotDataSourceHelper.GetSourceData
                    // then applies it to the rows already loaded.
                    _tdic = tabelFi.GetUserDTandGlobalFilter(userGuid, tableguid, pluginGuid);

                    var ph = new DataProviders.HelpClass.PivotDataSourceHelper();
                    data = ph.GetSourceData(data, _tdic);
                }
            }

            // By this point a null can only come from the helper call above, because the earlier
            // check already returned on a null source.
            if (data == null)
                return null;

            return data;
        }

        /// <summary>
        /// Reads every value of a plugin directly, without the ID/Name renaming that GetSourceData
        /// does. Inner sources read LookupData by LDSID ordered by SortOrder and drop duplicates on
        /// ID. Other sources run the plugin's SQL on its decrypted connection and drop duplicates
        /// on the import ValueField. ProcessTable then makes every column a string.
        /// </summary>
        public DataTable GetPluginData(PluginStructure entity)
        {
            System.Data.DataTable table;
            string dfField = "";

            // The value 1 selects the LookupData path; any other value needs a PluginDataTable on
            // the entity or the next branch throws.
            if (entity.IsInnerDataSource == 1)
            {
                string sql = "select [LDSID],[ID],[Description],[PID],[SortOrder] from LookupData where LDSID={0} order by SortOrder";
                table   = FICDbAccess.GetDataTableBySQL(sql, entity.IID);
                dfField = "ID";
            }
            else
            {
                if (entity.DataTable == null)
                    throw FIError.Exception(1694658683u);

                FIC.Contracts.DataObjects.BaseObject.FDataConnection dataConnection = DataConnectionManager.GetDataConnection(entity.DataTable.ConnectionIID.ToString());
                // DecryptDataConnection is called on the fetched connection object, and that same
                // object is then passed to OtherManager.GetDataTable.
                DataTableSecurity.DecryptDataConnection(dataConnection);

                table = OtherManager.GetDataTable(dataConnection, entity.DataTable.DataTableSQL, 0);

                // Requires the plugin to have an import row, because its ValueField names the
                // column used to drop duplicate rows.
                dfField = entity.DataImport.ValueField;
            }

            // Duplicates are removed on dfField first, then DateTime values are truncated to whole
            // seconds, and only then is the table converted to strings.
            table = FIC.DataProviders.HelpClass.DataTableHelper.Distinct(table, dfField);
            ProcessDataTableDateTime(table);

            return ProcessTable(table);
        }
        private DataTable ProcessTable(DataTable dt)
        {
            DataTable newTable = new DataTable();
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                newTable.Columns.Add(dt.Columns[i].ColumnName, typeof(string));
            }

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = newTable.NewRow();
                // The new table's columns match the source columns one to one, so index j
                // addresses the same column in both tables.
                for (int j = 0; j < newTable.Columns.Count; j++)
                {
                    if (dt.Rows[i][j] == DBNull.Value)
                    {
                        if (dt.Columns[j].DataType == typeof(string))
                        {
                            dr[j] = "";
                        }
                        else
                        {
                            dr[j] = "@NULL";
                        }
                    }
                    else
                    {
                        dr[j] = dt.Rows[i][j];
                    }
                }
                newTable.Rows.Add(dr);
            }
            return newTable;
        }


        /// <summary> 
        /// 获取数据源 
        /// </summary> 
        /// <param name="plugIID">数据插件IID</param>  
        /// <param name="filterStr">过滤条件 用','分割</param>  
        /// <param name="fromLazy">是否数据源加载状态下</param>  
        /// <param name="idOrName">过滤条件参数 Id或者名称</param>  
        public System.Data.DataTable GetSourceData(Guid plugIID, DataTableProvider.FDataTableProviderFilter filter = null, string filterStr = "", bool fromLazy = false, int idOrName = -1)
        {
            bool IsInnerDS = false;
            PluginStructure dsStructure = null;
            string tableFilter = "";

            // Returns the SQL to run plus three outputs: whether the source is LookupData, the
            // loaded plugin, and a DataView row filter. The row filter is only filled for external
            // sources and must be applied after loading.
            DataTableStructure dtStructure = ConstructTempDTStructure(plugIID, out IsInnerDS, out dsStructure, out tableFilter, filterStr, idOrName);

            // Null here means plugIID was Guid.Empty or no plugin with that IID exists.
            if (dtStructure == null)
                return null;

            // The SQL is run as written (IsAdvancedSql), and the IID is Guid.Empty because this
            // structure was built in memory rather than read from a stored data table.
            dtStructure.IsAdvancedSql = true;
            dtStructure.IID = Guid.Empty.ToString();

            // Everything returned below is a Copy of the provider's data, taken inside this using
            // block before the provider is disposed.
            using (DataTableProvider.FDataTableProvider provider = DataTableProvider.FDataTableProvider.Create(dtStructure, Guid.Empty))
            {
                // An optional provider-level filter is added to DatatableFilter before loading, so
                // it takes effect during the query itself.
                if (filter != null)
                {
                    provider.DatatableFilter.Items.Add(filter);
                }

                var result = provider.LoadData(true, Int32.MaxValue);

                System.Data.DataTable Result;

                // tableFilter is a DataView RowFilter expression such as "(Code in ('A','B'))". It
                // runs on a copy after the full query has returned, so the provider's own table is
                // left unfiltered.
                if (!string.IsNullOrEmpty(tableFilter) && result != null)
                {
                    System.Data.DataTable Temp = result.Data.Copy();
                    Temp.DefaultView.RowFilter = tableFilter;

                    Result = Temp.DefaultView.ToTable().Copy();
                }
                else
                {
                    Result = result == null ? null : result.Data.Copy();
                }

                // External sources are mapped by the import settings: ValueField becomes ID,
                // DisplayField becomes Name and ParentField becomes PID.
                if (!IsInnerDS)
                {
                    string valueField = dsStructure.DataImport.ValueField;
                    string textField = dsStructure.DataImport.DisplayField;
                    string parField = dsStructure.DataImport.ParentField;
                    //因为要映射为 ID Name PID 所以 数据表里面的这样三个字段需要去掉
                    if (Result != null)
                    {
                        if (Result.Columns.Count > 1)
                        {
                            // When the result already has its own ID, Name or PID column, those
                            // columns are renamed out of the way first so the later mapping can't
                            // produce duplicate names. Mapped fields get a Temp suffix, and the
                            // local field names follow that suffix. Unmapped columns named ID,
                            // Name or PID get a new GUID appended. For example, with ValueField
                            // Name and DisplayField Title, column Name becomes NameTemp and later
                            // ID, while Title later becomes Name.
                            if (Result.Columns.Contains("ID") || Result.Columns.Contains("Name") || Result.Columns.Contains("PID"))
                            {
                                foreach (DataColumn dc in Result.Columns)
                                {
                                    if (!string.IsNullOrEmpty(valueField) && string.Equals(dc.ColumnName, valueField, StringComparison.OrdinalIgnoreCase))
                                    {
                                        valueField = valueField + "Temp";
                                        dc.ColumnName = valueField;
                                    }
                                    else if (!string.IsNullOrEmpty(textField) && string.Equals(dc.ColumnName, textField, StringComparison.OrdinalIgnoreCase))
                                    {
                                        textField = textField + "Temp";
                                        dc.ColumnName = textField;
                                    }
                                    else if (!string.IsNullOrEmpty(parField) && string.Equals(dc.ColumnName, parField, StringComparison.OrdinalIgnoreCase))
                                    {
                                        parField = parField + "Temp";
                                        dc.ColumnName = parField;
                                    }
                                    // This check runs after the Temp rename, so a mapped field
                                    // already carries its new name here and only unmapped ID, Name
                                    // or PID columns receive the GUID suffix.
                                    if (string.Equals(dc.ColumnName, "ID", StringComparison.OrdinalIgnoreCase))
                                    {
                                        dc.ColumnName = "ID" + System.Guid.NewGuid().ToString();
                                    }
                                    else if (string.Equals(dc.ColumnName, "Name", StringComparison.OrdinalIgnoreCase))
                                    {
                                        dc.ColumnName = "Name" + System.Guid.NewGuid().ToString();
                                    }
                                    else if (string.Equals(dc.ColumnName, "PID", StringComparison.OrdinalIgnoreCase))
                                    {
                                        dc.ColumnName = "PID" + System.Guid.NewGuid().ToString();
                                    }

                                }
                            }
                        }

                        #region 对数据结果和字段类型进行更改

                        // Second pass: the columns that match the possibly suffixed field names
                        // are renamed to the fixed names ID, Name and PID.
                        foreach (DataColumn dc in Result.Columns)
                        {
                            if (!string.IsNullOrEmpty(valueField) && string.Equals(dc.ColumnName, valueField, StringComparison.OrdinalIgnoreCase))
                            {
                                dc.ColumnName = "ID";
                                //将ID 类型赋值到extension，用于后来判断是否该变类型
                                var plugIdField = dsStructure.PlugInCaptions.ToList().Find(pic => pic.FieldName == dsStructure.DataImport.ValueField);
                                if (plugIdField != null)
                                    dc.ExtendedProperties.Add("DBDataType", plugIdField.FieldDataType);
                            }
                            else if (!string.IsNullOrEmpty(textField) && string.Equals(dc.ColumnName, textField, StringComparison.OrdinalIgnoreCase))
                            {
                                dc.ColumnName = "Name";
                                //将Name 类型赋值到extension，用于后来判断是否该变类型
                                var plugNameField = dsStructure.PlugInCaptions.ToList().Find(pic => pic.FieldName == dsStructure.DataImport.DisplayField);
                                if (plugNameField != null)
                                    dc.ExtendedProperties.Add("DBDataType", plugNameField.FieldDataType);
                            }
                            else if (!string.IsNullOrEmpty(parField) && string.Equals(dc.ColumnName, parField, StringComparison.OrdinalIgnoreCase))
                            {
                                dc.ColumnName = "PID";
                            }
                        }

                        #endregion

                        // A source without a display column gets Name copied from ID, so every row
                        // still has a label.
                        if (!Result.Columns.Contains("Name"))
                        {
                            Result.Columns.Add("Name", typeof(string));
                            foreach (DataRow dr in Result.Rows)
                                dr["Name"] = dr["ID"];
                        }

                        // Without a parent field, PID is added as an empty column, which leaves
                        // the data flat.
                        if (!Result.Columns.Contains("PID"))
                        {
                            Result.Columns.Add("PID", typeof(string));
                        }
                    }
                }

                else if (Result != null)
                {
                    // For LookupData sources, each caption named Key (any case) with type Integer
                    // triggers UpdateDataTable, which makes ID an int column. Aggregate calls it
                    // once per matching caption, and the lambda ignores p, so several such
                    // captions repeat the same conversion.
                    Result = dsStructure.PlugInCaptions.Where(p => p.FieldName.Equals("Key", StringComparison.OrdinalIgnoreCase) && p.FieldDataType == Contracts.DataObjects.Enumeration.DBDataType.Integer)
                     .Aggregate(Result, (current, p) => this.UpdateDataTable(current));

                    // Only the first column named Description (case ignored) is renamed to Name;
                    // the break stops at that first match.
                    foreach (DataColumn dc in Result.Columns)
                    {
                        if (string.Equals(dc.ColumnName, "Description", StringComparison.OrdinalIgnoreCase))
                        {
                            dc.ColumnName = "Name";
                            break;
                        }
                    }
                }

                // HasData and IsEnd are added as boolean columns defaulting to false, but only
                // when the source does not already supply them.
                if (Result != null)
                {
                    if (!Result.Columns.Contains("HasData"))
                    {
                        var dc = new System.Data.DataColumn() { Caption = "HasData" };
                        dc.ColumnName = dc.Caption;
                        dc.DataType   = typeof(Boolean);
                        dc.DefaultValue = false;
                        Result.Columns.Add(dc);
                    }
                    if (!Result.Columns.Contains("IsEnd"))
                    {
                        var dc = new System.Data.DataColumn() { Caption = "IsEnd" };
                        dc.ColumnName = dc.Caption;
                        dc.DataType   = typeof(Boolean);
                        dc.DefaultValue = false;
                        Result.Columns.Add(dc);
                    }
                }


                #region 一些过滤的处理

                // The lazy load keeps the first PivotValueMaxCount rows in load order; for
                // example, with a maximum of 500 and 1200 loaded rows, rows 0 to 499 remain. This
                // path does not deduplicate, while the non-lazy path removes repeated IDs instead
                // of capping.
                if (fromLazy)
                {
                    var MaxCount = FICParams.PivotValueMaxCount;
                    if (Result != null && Result.Rows.Count > MaxCount)
                    {
                        // Clone copies only the schema, and ItemArray carries each kept row's
                        // values. BeginLoadData suspends notifications and constraint checks while
                        // the rows are added in bulk.
                        var newdt = Result.Clone();
                        newdt.BeginLoadData();
                        for (var i = 0; i < MaxCount; i++)
                        {
                            newdt.Rows.Add(Result.Rows[i].ItemArray);
                        }
                        newdt.EndLoadData();
                        Result = newdt;
                        newdt  = null;
                    }
                }
                else
                {
                    // Duplicates are found by trimmed ID with case ignored, and the first row for
                    // each ID is kept.
                    Result = Result == null ? null : DistinctDataTable(Result, "ID");
                }

                #endregion

                // Runs last, so sub-second precision is dropped from whichever rows survived the
                // filtering above.
                ProcessDataTableDateTime(Result);

                return Result;
            }
        }

        /// <summary>
        /// Non-lazy call with no filter string, so the result is deduplicated by ID rather than
        /// capped.
        /// </summary>
        public System.Data.DataTable GetSourceData(string pluginIID, DataTableProvider.FDataTableProviderFilter filter)
        {
            return GetSourceData(new Guid(pluginIID), filter, "", false, -1);
        }

        /// <summary>
        /// Converts the source rows into LookupData objects ordered by SortOrder ascending. The
        /// sort needs a column named sortorder to exist in the loaded result. LDSID is set to the
        /// requested plugin IID on every item.
        /// </summary>
        public List<LookupData> GetSourceData(string plugIID)
        {
            System.Data.DataTable source = GetSourceData(plugIID, null);
            source.DefaultView.Sort = "sortorder asc";
            System.Data.DataTable sorted = source.DefaultView.ToTable();
            List<LookupData> result = new List<LookupData>();
            LookupData entity = null;
            int index = 0;
            foreach (DataRow dr in sorted.Rows)
            {
                entity = new LookupData();
                entity.LDSID = plugIID;
                entity.ID = dr["ID"] == null ? "" : dr["ID"].ToString();
                entity.Description = dr["Name"] == null ? "" : dr["Name"].ToString();
                entity.PID = dr["PID"] == null ? "" : dr["PID"].ToString();
                try
                {
                    // A SortOrder that can't be converted, such as DBNull (which makes
                    // Convert.ToInt32 throw) or non-numeric text, falls back to the row's
                    // zero-based position after sorting. For example, the fourth row gets 3.
                    entity.SortOrder = dr["SortOrder"] == null ? index : Convert.ToInt32(dr["SortOrder"]);
                }
                catch
                {
                    entity.SortOrder = index;
                }
                index++;
                result.Add(entity);
            }
            return result;
        }

        /// <summary>
        /// Drops sub-second precision from every DateTime column, so 10:15:30.750 becomes 10:15:30.
        /// One delegate per DateTime column is chained into removeTime, and each row then passes
        /// through the chain once. The copy ini gives each lambda its own column index instead of
        /// sharing the loop variable i. The rebuilt value has DateTimeKind.Unspecified.
        /// </summary>
        private void ProcessDataTableDateTime(DataTable table)
        {
            // A null table, which GetSourceData can pass, is ignored.
            if (table != null)
            {
                Action<DataRow> removeTime = null;
                for (int i = table.Columns.Count - 1; i >= 0; i--)
                {
                    if (table.Columns[i].DataType == typeof(DateTime))
                    {
                        int ini = i;
                        removeTime += dr =>
                                      {
                                          if (dr[ini] != null && dr[ini] != DBNull.Value)
                                          {
                                              DateTime tempdt = Convert.ToDateTime(dr[ini]);
                                              dr[ini]         = new DateTime(tempdt.Year, tempdt.Month, tempdt.Day, tempdt.Hour, tempdt.Minute, tempdt.Second);
                                          }
                                      };
                    }
                }
                // A table with no DateTime column leaves removeTime null, and the rows are not
                // visited at all.
                if (removeTime != null)
                {
                    foreach (DataRow dr in table.Rows)
                    {
                        removeTime.Invoke(dr);
                    }
                }
            }
        }

        private System.Data.DataTable DistinctDataTable(System.Data.DataTable dt2, string keyfield)
        {
            System.Data.DataTable Result = dt2.Copy();
            Dictionary<string, DataRow> tdic  = new Dictionary<string, DataRow>();
            var                         duplicateRows = new List<DataRow>();
            foreach (DataRow dr in Result.Rows)
            {
                var tkey = (dr[keyfield] == null ? "" : dr[keyfield].ToString()).TrimEnd();
                try
                {
                    // Writes the trimmed key back into the row. The empty catch skips key columns
                    // whose type can't take the string, and those rows keep their original value.
                    dr[keyfield] = tkey;
                }
                catch
                {
                }
                if (string.IsNullOrEmpty(tkey))
                    tkey = "@null";
                if (ContainKey(tdic, tkey))
                {
                    duplicateRows.Add(dr);
                    continue;
                }
                tdic.Add(tkey, dr);
            }
            // Rows are removed only after enumeration finishes, because changing the Rows
            // collection during a foreach throws.
            foreach (var dr in duplicateRows)
                Result.Rows.Remove(dr);
            return Result;
        }

        /// <summary> 
        /// dictionary 包含key的方法，忽略大小写
        /// </summary> 
        private bool ContainKey(Dictionary<string, DataRow> tdic, string key)
        {
            // Scans every stored key with a case-insensitive comparison, because the dictionary
            // uses the default comparer, which is case-sensitive.
            return tdic.Any(it => string.Equals(key, it.Key, StringComparison.OrdinalIgnoreCase));
        }


        /// <summary> 
        /// 处理数据类型，用来和DW一致 
        /// </summary> 
        private DataTable UpdateDataTable(DataTable argDataTable)
        {
            // Clone copies only the schema, which lets the ID column's DataType change before any
            // rows exist; a DataColumn's type can't be changed once it holds data.
            DataTable dataTable = argDataTable.Clone();
            foreach (DataColumn column in dataTable.Columns)
            {
                if (column.ColumnName == "ID")
                {
                    column.DataType = typeof(int);
                }
            }
            foreach (DataRow row in argDataTable.Rows)
            {
                DataRow dr = dataTable.NewRow();
                foreach (DataColumn dcTarget in dataTable.Columns)
                {
                    if (dcTarget.ColumnName == "ID")
                    {
                        // int.Parse throws FormatException on a non-numeric ID such as "A01", and
                        // also on DBNull, whose ToString is empty. In those cases the whole load
                        // fails.
                        dr[dcTarget.ColumnName] = int.Parse(row[dcTarget.ColumnName].ToString());
                    }
                    else
                    {
                        dr[dcTarget.ColumnName] = row[dcTarget.ColumnName];
                    }
                }
                dataTable.Rows.Add(dr);
            }
            return dataTable;
        }

        /// <summary>
        /// 构建临时数据源结构用来查询得到数据
        /// </summary>
        private FIC.Contracts.DataObjects.BLObject.DataTableStructure ConstructTempDTStructure(Guid pluginIID, out bool IsInnerDS, out PluginStructure entity, out string tableFilter, string filter = "", int idOrName = -1)
        {
            // Builds the query for GetSourceData. tableFilter starts empty and is set only on the
            // external branch, and every early exit still assigns all the out parameters.
            tableFilter = "";

            if (pluginIID == Guid.Empty)
            {
                IsInnerDS = false;
                entity    = null;
                return null;
            }

            DataTableStructure result = new DataTableStructure();
            // GetPluginStructure throws on an empty key and returns null for an unknown IID; the
            // null case is handled just below.
            entity = GetPluginStructure(pluginIID.ToString());

            if (entity == null)
            {
                IsInnerDS = false;
                return null;
            }

            // IsInnerDS is true for DataContainer sources, whose values are stored in LookupData
            // under the plugin IID.
            IsInnerDS = entity.IsInnerDataSource == (int)FIC.Contracts.DataObjects.Enumeration.DataSourceType.DataContainer;

            if (entity.IsInnerDataSource == (int)FIC.Contracts.DataObjects.Enumeration.DataSourceType.DataContainer)
            {
                // The neutral " and 1=1 " keeps the format string valid when no filter applies.
                string filterSQL = " and 1=1 ";
                string mySQL     = "select * from LookupData where LDSID='{0}' {1} order by SortOrder";

                if (!string.IsNullOrEmpty(filter))
                {
                    // Single quotes are doubled so the filter text can sit inside SQL string
                    // literals.
                    string safeFilter = filter.Replace("'", "''");
                    // A comma means a list of exact IDs: "A,B,,C" becomes and ID in ('A','B','C'),
                    // with empty items dropped and idOrName ignored. Without a comma, idOrName 0
                    // matches ID by substring, 1 matches Description by substring using an
                    // N-prefixed Unicode literal, and any other value adds no filter.
                    if (safeFilter.IndexOf(',') >= 0)
                    {
                        string[] _tstr = safeFilter.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                        if (_tstr.Length > 0)
                            filterSQL = string.Format(" and ID in ('{0}')", string.Join("','", _tstr));
                    }
                    else if (idOrName == 0)
                    {
                        filterSQL = string.Format(" and (ID like '%{0}%')", safeFilter);
                    }
                    else if (idOrName == 1)
                    {
                        filterSQL = string.Format(" and (Description like N'%{0}%')", safeFilter);
                    }
                }
                // The plugin IID is put in quotes and used as the LookupData LDSID.
                result.DataTableSQL = string.Format(mySQL, pluginIID, filterSQL);
                if (result.DataConnection == null)
                {
                    result.DataConnection = new FIC.Contracts.DataObjects.BaseObject.FDataConnection();
                }
                // LookupData values are read through FIC's own database connection string, not
                // through a stored data connection.
                result.DataConnection.ConnectionString = FICHostEnvironment.FICDbConnectionString;
            }
            else
            {
                if (entity.DataTable == null)
                    throw FIError.Exception(1694658683u);

                string connectiionIID = entity.DataTable.ConnectionIID.ToString();

                FIC.Contracts.DataObjects.BaseObject.FDataConnection _tconn = DataConnectionManager.GetDataConnection(connectiionIID);

                string condStr = "";
                string sql     = entity.DataTable.DataTableSQL;

                if (!string.IsNullOrEmpty(filter))
                {
                    // For external sources the filter is not added to the SQL. It becomes a
                    // DataView RowFilter over the mapped field, which GetSourceData applies after
                    // loading. Convert(..., System.String) lets LIKE work on non-text columns; for
                    // example, ValueField Code with filter 12 gives (Convert(Code, System.String)
                    // like '%12%').
                    string safeFilter = filter.Replace("'", "''");
                    if (safeFilter.IndexOf(',') >= 0)
                    {
                        string[] _tstr = safeFilter.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                        if (_tstr.Length > 0)
                            condStr = string.Format("({1} in ('{0}'))", string.Join("','", _tstr), entity.DataImport.ValueField);
                    }
                    else if (idOrName == 0)
                    {
                        condStr = string.Format("(Convert({1}, System.String) like '%{0}%')", safeFilter, entity.DataImport.ValueField);
                    }
                    else if (idOrName == 1)
                    {
                        condStr = string.Format("(Convert({1}, System.String) like '%{0}%')", safeFilter, entity.DataImport.DisplayField);
                    }
                    // 额外过滤条件使用Table.DefaultView.RowFilter给出。
                    tableFilter = condStr;
                }
                else
                {
                    sql = entity.DataTable.DataTableSQL;
                }

                result.DataTableSQL = sql;
                result.DataConnection = _tconn;
            }
            // The temporary structure is marked active on both branches before it is returned.
            result.IsActive = true;
            return result;
        }

        /// <summary>
        /// Matches by case-insensitive substring after building the full list, including the
        /// package and Ref flags, and then filters it in memory.
        /// </summary>
        public Plugin[] GetPluginList(string pluginName)
        {
            return GetPluginList().Where(m => m.PluginName.ToUpper().Contains(pluginName.ToUpper())).ToArray();
        }

        /// <summary>
        /// Lists the objects that refer to a plugin: global filters, non-global table filters, data
        /// tables whose fields are bound to it, and table parameters that use it as their data
        /// source. The UNION also drops identical rows. DependType is replaced by a localized label
        /// for the first three kinds; TableParams rows and any other type get an empty string.
        /// </summary>
        public PluginDependency[] GetDependencysByPluginId(string PluginIID, string languageCode)
        {
            try
            {
                List<PluginDependency> result = new List<PluginDependency>();
                string sql =
                    @"select IID,FilterName as Name,Description ,'GlobalFilter' as DependType from GlobalFilter where pluginID={0}
                                    union
                                    select IID,DataTableName as Name,Description,'TableFilter' as DependType from DataTable where IID in (
                                        select DataTableID from TableFilter  where IsGlobal =0 and pluginID={0})
                                    union
                                    select IID,DataTableName as Name,Description,'TableMultiLevel' as DependType from DataTable where IID in (select DataTableID  from TableField where PluginIID  ={0})
                                    union
                                    select IID, Name, Caption, 'TableParams' as DependType from TableParams where DataSourceID={0}
                        ";
                // The single PluginIID argument fills every {0} placeholder in all four unioned
                // selects.
                foreach (DataRow dr in FICDbAccess.GetDataTableBySQL(sql, PluginIID).Rows)
                {
                    PluginDependency entity = new PluginDependency();
                    entity.DependType = FIDbAccess.GetFieldString(dr["DependType"], string.Empty);
                    entity.Name = FIDbAccess.GetFieldString(dr["Name"], string.Empty);
                    entity.Description = FIDbAccess.GetFieldString(dr["Description"], string.Empty);
                    switch (entity.DependType)
                    {
                        case "GlobalFilter":
                            entity.DependType = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_MODULES_PLUGINCTR_A011");
                            break;
                        case "TableFilter":
                            entity.DependType = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_MODULES_PLUGINCTR_A012");
                            break;
                        case "TableMultiLevel":
                            entity.DependType = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_MODULES_PLUGINCTR_A013");
                            break;
                        default:
                            entity.DependType = "";
                            break;
                    }
                    result.Add(entity);
                }
                return result.ToArray();
            }
            catch (Exception e)
            {
                throw ErrorManager.AnalyzeException(ObjectCommon.GetExceptionCode(e), 1694658720u, e);
            }
        }

        /// <summary>
        /// Builds a table with one column per public Plugin property, typed like that property, and
        /// one row per non-null plugin. A null source returns null, and an empty source returns a
        /// table with columns but no rows.
        /// </summary>
        private DataTable DataTableLoad(IEnumerable<Plugin> source)
        {
            if (source == null)
                return null;
            DataTable dataTable = new DataTable();
            PropertyInfo[] properties = typeof(Plugin).GetProperties();
            foreach (PropertyInfo info in properties)
            {
                DataColumn column = new DataColumn(info.Name, info.PropertyType);
                dataTable.Columns.Add(column);
            }
            foreach (Plugin myobj in source)
            {
                if (myobj != null)
                {
                    DataRow dbRow = dataTable.NewRow();
                    for (int j = 0; j < dataTable.Columns.Count; j++)
                    {
                        foreach (PropertyInfo info in properties)
                        { dbRow[info.Name] = (info.GetValue(myobj, null)); }
                    }
                    dataTable.Rows.Add(dbRow);
                }
            }
            return dataTable;
        }

        /// <summary>
        ///  判断是否含有相同的字段
        /// </summary>
        private int GetColumnIndex(DataTable dt, string columnName)
        {
            // Returns the index of the first column whose name matches with case ignored, or -1
            // when none matches.
            int index = -1;
            foreach (DataColumn dc in dt.Columns)
            {
                if (string.Compare(dc.ColumnName, columnName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    index = dt.Columns.IndexOf(dc);
                    break;
                }
            }
            return index;
        }

        public List<Plugin> GetPlugin()
        {
            // Returns every plugin ordered by name, without the IsPackaged and Ref flags that
            // GetPluginList sets.
            return FICDbAccess.GetObjectsBySQL<Plugin>("select * from Plugin order by PluginName").ToList();
        }

        public Plugin GetPluginByIID(string pluginiid)
        {
            // Returns the first plugin with that IID, or null when none matches.
            return FICDbAccess.GetObjectsBySQL<Plugin>("select * from Plugin where IID={0}", pluginiid).FirstOrDefault<Plugin>();
        }

        /// <summary>
        /// Loads all plugins ordered by name and sets two flags on each. IsPackaged comes from the
        /// constructorObject map through OtherManager.IsTheObjectThirdParty. Ref is set when any
        /// global filter, non-global table filter, table field or table parameter points at the
        /// plugin.
        /// </summary>
        public Plugin[] GetPluginList()
        {
            try
            {
                List<Plugin> result          = FICDbAccess.GetObjectsBySQL<Plugin>("select * from Plugin order by PluginName").ToList();
                DataTable objectMap          = FICDbAccess.GetDataTableBySQL("select NewObjectIID from constructorObject");
                foreach (Plugin entity in result)
                    entity.IsPackaged = OtherManager.IsTheObjectThirdParty(objectMap, entity.IID);

                #region  Ref
                try
                {
                    // Referenced plugin IDs are collected in uppercase into a set, so the IID
                    // comparison ignores case. Any failure in this block is swallowed, and Ref
                    // keeps the value the loaded objects already had.
                    var dict      = new HashSet<string>();
                    string sql    = @"select  distinct(pluginid) as iid from GlobalFilter  union  select distinct(pluginID) as iid from TableFilter  where IsGlobal =0  union  select distinct(PluginIID) as iid from TableField  union  select distinct(DataSourceID) as iid from TableParams";
                    DataTable dtRef = FICDbAccess.GetDataTableBySQL(sql);
                    foreach (DataRow r in dtRef.Rows)
                    {
                        if (r[0] != null)
                            dict.Add(r[0].ToString().ToUpper());
                    }

                    foreach (Plugin s in result)
                    {
                        s.Ref = dict.Contains(s.IID.ToUpper());
                    }
                }
                catch (Exception)
                {
                }
                #endregion

                return result.ToArray();
            }
            catch (Exception e)
            {
                throw ErrorManager.AnalyzeException(ObjectCommon.GetExceptionCode(e), 1694658602u, e);
            }
        }
        /// <summary>
        /// Normalizes the entity and then routes it to insert or update. The code and name are cut
        /// to 100 characters and the description to 200, and a missing creator becomes userIID.
        /// IsFlat is 0 only when ParentField is non-blank and differs from ValueField with case
        /// ignored; otherwise it is 1. For example, ValueField Code with ParentField code counts as
        /// flat.
        /// </summary>
        public void SavePluginStructure(PluginStructure entity, string userIID)
        {
            try
            {
                if (entity.PluginCode != null && entity.PluginCode.Length > 100)
                {
                    entity.PluginCode = entity.PluginCode.Substring(0, 100);
                }
                if (entity.PluginName != null && entity.PluginName.Length > 100)
                {
                    entity.PluginName = entity.PluginName.Substring(0, 100);
                }
                if (entity.Description != null && entity.Description.Length > 200)
                {
                    entity.Description = entity.Description.Substring(0, 200);
                }
                if (string.IsNullOrEmpty(entity.Creater) || System.Guid.Empty.ToString().Equals(entity.Creater))
                    entity.Creater = userIID;
                if (entity.DataImport != null && !string.IsNullOrEmpty(entity.DataImport.ParentField) && !string.IsNullOrEmpty(entity.DataImport.ParentField.Trim()) && !string.Equals(entity.DataImport.ValueField, entity.DataImport.ParentField, StringComparison.OrdinalIgnoreCase))
                    entity.IsFlat = 0;
                else
                    entity.IsFlat = 1;

                // For Datatable sources, the plugin SQL's schema is read through GetDTSchema, and
                // the type of the ValueField column is recorded as DSIDDataType. For example, an
                // Int64 column gives Integer and a Double gives Number. This expects
                // entity.DataTable to be set and a result column named after ValueField to exist.
                if (entity.IsInnerDataSource == (int)FIC.Contracts.DataObjects.Enumeration.DataSourceType.Datatable)
                {
                    var dt = GetDTSchema(entity.DataTable.ConnectionIID, FIC.Contracts.DataObjects.Enumeration.EMDataTableType.Normal, System.Guid.Empty, entity.DataTable.DataTableSQL, new List<TableParams>(), true, false, userIID, "", "");
                    if (entity.DataImport != null)
                    {
                        entity.DSIDDataType = GetColumnType(dt.Columns[entity.DataImport.ValueField].DataType);
                    }
                }
                //判断插件中的数据结构是否已存在(已存在 更新修改数据 不存在 增加数据)
                if ((int)FICDbAccess.GetRC1BySQL("select count(*) from Plugin where IID={0}", entity.IID) > 0)
                {
                    // An existing IID goes to UpdatePlugin, which replaces the row and its
                    // children. An empty IID counts zero rows, so it goes to the insert path,
                    // where CheckBeforeSave assigns a new GUID.
                    UpdatePlugin(entity);
                }
                else
                {
                    SavePluginStructure(entity);
                }
            }
            catch (Exception e)
            {
                throw ErrorManager.AnalyzeException(ObjectCommon.GetExceptionCode(e), 1694658605u, e);
            }
        }

        /// <summary>
        /// 获得临时数据源结构
        /// </summary>
        public System.Data.DataTable GetDTSchema(string connectionIID, FIC.Contracts.DataObjects.Enumeration.EMDataTableType type, System.Guid dtTypeIID, string sqlText, IEnumerable<TableParams> tplist, bool isAdvSql, bool twoPhasesExecute, string userIID, string sheetName, string fileName)
        {
            // Creates a provider for a throwaway structure from GetTempDTStructure under the given
            // user and returns its GetNullDataTable result. The provider is disposed as the call
            // returns, and a malformed userIID makes the Guid constructor throw.
            using (DataTableProvider.FDataTableProvider provider =
                DataTableProvider.FDataTableProvider.Create(GetTempDTStructure(connectionIID, type, dtTypeIID, sqlText, tplist, isAdvSql, twoPhasesExecute, sheetName, fileName), new Guid(userIID)))
            {
                return provider.GetNullDataTable();
            }
        }

        /// <summary>
        /// 获得数据表字段集合
        /// </summary>
        public List<DataTableProvider.FICDataColumn> GetDTSchemaColumns(string connectionIID, FIC.Contracts.DataObjects.Enumeration.EMDataTableType type, Guid dtTypeIID, string sqlText, IEnumerable<TableParams> tplist, bool isAdvSql, bool twoPhasesExecute, string userIID, string sheetName, string fileName)
        {
            // Same setup as GetDTSchema, but returns the provider's list of schema columns instead
            // of a table.
            using (DataTableProvider.FDataTableProvider provider = DataTableProvider.FDataTableProvider.Create(GetTempDTStructure(connectionIID, type, dtTypeIID, sqlText, tplist, isAdvSql, twoPhasesExecute, sheetName, fileName), new Guid(userIID)))
            {
                return provider.GetSchemaTable();
            }
        }

        /// <summary>
        /// Builds an unsaved DataTableStructure with an all-zero IID from the arguments. Embedded
        /// tables also get their embed definition and a decrypted connection with parsed
        /// properties. Advanced SQL has each bracketed name that matches an existing data table's
        /// name (trimmed, case ignored) replaced by that table's IID, so "[Sales]" becomes "[" plus
        /// the IID of the Sales table. Other types keep only the fields set here.
        /// </summary>
        private DataTableStructure GetTempDTStructure(string connectionIID, FIC.Contracts.DataObjects.Enumeration.EMDataTableType type, Guid dtTypeIID, string sqlText, IEnumerable<TableParams> tplist, bool isAdvSql, bool twoPhasesExecute, string sheetName, string fileName)
        {
            DataTableStructure dtStructure = new DataTableStructure()
            {
                IID                = Guid.Empty.ToString(),
                ConnectionIID      = connectionIID,
                TwoPhasesExecute   = twoPhasesExecute,
                DataTableSQL       = sqlText,
                Type               = type,
                DTTypeIID          = dtTypeIID.ToString(),
                ExcelSheetName     = sheetName,
                ExcelFileName      = fileName
            };

            if (tplist != null)
            {
                dtStructure.TableParams = tplist.ToList();
            }

            dtStructure.IsAdvancedSql = isAdvSql;

            if (type != Contracts.DataObjects.Enumeration.EMDataTableType.Advanced)
            {
                if (type == Contracts.DataObjects.Enumeration.EMDataTableType.EmbedDataTable)
                {
                    dtStructure.EmbedDataTable = DataConnectionManager.GetEmbedExtendedDataTable(dtTypeIID.ToString());
                    FIC.Contracts.DataObjects.BLObject.DataConnectionStructure ss = DataConnectionManager.GetDataConnecionStructrue(connectionIID, false);
                    ss.EmbedExtended = DataConnectionManager.GetEmbedExtendedDataConnection(ss.EmbedExtendedIID);

                    // The connection structure is decrypted before its connection string is parsed
                    // into DetailProperties, and the parsed result is attached to the structure.
                    DataTableSecurity.DecryptDataConnection(ss);

                    ss.DetailProperties = DataTableSecurity.AnalysisConnectionString(FIC.Contracts.DataObjects.Enumeration.DataConnectionType.EmbedExtended, ss.ConnectionString);
                    dtStructure.DataConnection = ss;
                }
            }
            else if (dtStructure.Type == Contracts.DataObjects.Enumeration.EMDataTableType.Advanced)
            {
                DataTableManager manager   = new DataTableManager();
                System.Data.DataTable dataTable = manager.GetDataTableList();
                // Names are rewritten when the list is null or non-empty, and an empty list skips
                // the block. With a null list no name can match, so the SQL stays as written.
                if (dataTable == null || dataTable.Rows.Count > 0)
                {
                    //先解决[已经有数据表]
                    Regex regex              = new Regex("\\[[^\\[\\]]+\\]");
                    MatchCollection mcs      = regex.Matches(dtStructure.DataTableSQL);
                    if (mcs.Count > 0)
                    {
                        foreach (Match m in mcs)
                        {
                            string dispname = m.Value.Replace("[", "").Replace("]", "").Trim();
                            string dispid   = "";
                            if (dataTable != null)
                            {
                                foreach (DataRow dr in dataTable.Rows)
                                {
                                    if (string.Equals(dispname, dr["DataTableName"].ToString().Trim(), StringComparison.OrdinalIgnoreCase))
                                    {
                                        dispid = dr["IID"].ToString();
                                        break;
                                    }
                                }
                            }
                            if (!string.IsNullOrEmpty(dispid))
                                dtStructure.DataTableSQL = dtStructure.DataTableSQL.Replace("[" + dispname + "]", "[" + dispid + "]");
                        }
                    }
                }
            }
            return dtStructure;
        }

        /// <summary>
        /// Maps a CLR type to a DBDataType by its TypeCode: bool to Boolean; char, every integral
        /// type and decimal to Integer; float and double to Number; DateTime to DateTime; and
        /// everything else, including string and types with TypeCode Object such as Guid, to Text.
        /// </summary>
        private FIC.Contracts.DataObjects.Enumeration.DBDataType GetColumnType(Type typ)
        {
            var Type_Result = FIC.Contracts.DataObjects.Enumeration.DBDataType.Text;
            switch (Type.GetTypeCode(typ))
            {
                case System.TypeCode.Boolean:
                    Type_Result = FIC.Contracts.DataObjects.Enumeration.DBDataType.Boolean;
                    break;

                case System.TypeCode.Char:
                case System.TypeCode.SByte:
                case System.TypeCode.Byte:
                case System.TypeCode.Int16:
                case System.TypeCode.UInt16:
                case System.TypeCode.Int32:
                case System.TypeCode.UInt32:
                case System.TypeCode.Int64:
                case System.TypeCode.UInt64:
                case System.TypeCode.Decimal:
                    Type_Result = FIC.Contracts.DataObjects.Enumeration.DBDataType.Integer;
                    break;

                case System.TypeCode.Single:
                case System.TypeCode.Double:
                    Type_Result = FIC.Contracts.DataObjects.Enumeration.DBDataType.Number;
                    break;

                case System.TypeCode.DateTime:
                    Type_Result = FIC.Contracts.DataObjects.Enumeration.DBDataType.DateTime;
                    break;

                default:
                    Type_Result = FIC.Contracts.DataObjects.Enumeration.DBDataType.Text;
                    break;
            }
            return Type_Result;
        }
        /// <summary>
        /// Inserts a new plugin and all its child rows in one transaction. CheckBeforeSave runs
        /// first, so a validation exception leaves the transaction uncommitted with nothing
        /// written. Lookup values are written only when LookDatas is non-null.
        /// </summary>
        private void SavePluginStructure(PluginStructure entity)
        {
            using (Zenlanix.Data.FIDbTransaction tran = ManagerBase.BeginFICDbTransaction())
            {
                CheckBeforeSave(entity);
                tran.ExecSQL(@"insert into Plugin(IID,PluginName,Description,PluginCode,DataTableIID,PKField,Flags,IsInnerDataSource,IsFlat,DSIDDataType,Creater,PublishType,SecretType) values({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12})",
                    entity.IID, entity.PluginName, entity.Description, entity.PluginCode, entity.DataTableIID, entity.PKField, entity.Flags, entity.IsInnerDataSource, entity.IsFlat, entity.DSIDDataType, entity.Creater, entity.PublishType, entity.SecretType);

                // DataImport is known to be non-null here, because CheckBeforeSave throws
                // otherwise, and its PluginIID was just set to the plugin's IID.
                tran.ExecSQL(@"insert into PluginDataImport(IID,PluginIID,ValueField,DisplayField,ParentField,FirstNodeCondition,SortStr) values({0},{1},{2},{3},{4},{5},{6})",
                    entity.DataImport.IID, entity.DataImport.PluginIID, entity.DataImport.ValueField, entity.DataImport.DisplayField, entity.DataImport.ParentField, entity.DataImport.FirstNodeCondition, entity.DataImport.SortStr);

                if (entity.DataTable != null)
                {
                    // DataTable.IID was set to DataTableIID in CheckBeforeSave, which links the
                    // PluginDataTable row to the Plugin row inserted above.
                    tran.ExecSQL(@"insert into PluginDataTable(IID,ConnectionIID,DataTableSQL) values({0},{1},{2})",
                        entity.DataTable.IID, entity.DataTable.ConnectionIID, entity.DataTable.DataTableSQL);
                }
                if (entity.PlugInCaptions != null)
                {
                    foreach (PlugInCaption pc in entity.PlugInCaptions)
                    {
                        tran.ExecSQL(@"insert into PlugInCaption(IID,PluginIID,FieldName,FieldCaption,FieldDataType) values({0},{1},{2},{3},{4})",
                            pc.IID, pc.PluginIID, pc.FieldName, pc.FieldCaption, pc.FieldDataType);
                    }
                }

                SaveSourceData(entity.LookDatas, entity.IID, tran);

                tran.Commit();
            }
        }

        /// <summary>
        /// A null array leaves the stored values untouched. An empty array deletes every value for
        /// the plugin and inserts nothing, and any other array replaces the full set.
        /// </summary>
        private void SaveSourceData(FIC.Contracts.DataObjects.BaseObject.LookupData[] sourceData, string plugIID, Zenlanix.Data.FIDbTransaction tran)
        {
            if (sourceData == null) return;
            tran.ExecSQL("delete from LookupData where LDSID={0}", plugIID);
            foreach (var data in sourceData)
            {
                tran.ExecSQL("insert into LookupData(LDSID,ID,Description,PID,SortOrder) values({0},{1},{2},{3},{4})",
                    plugIID, data.ID, data.Description, data.PID, data.SortOrder);
            }
        }

        /// <summary>
        /// Validates the entity and fills its keys before writing. Missing plugin, import and
        /// data-table IIDs get new GUIDs, and DataImport, DataTable and every caption are linked to
        /// the plugin IID. The data-table SQL goes through DataTableSecurity.SetDTTableSQL with no
        /// package, no publish type and the non-confidential flag. Captions always get fresh IIDs,
        /// so their old rows can't be matched by IID, and UpdatePlugin deletes and reinserts them.
        /// The name must be present and unused by any other plugin.
        /// </summary>
        private void CheckBeforeSave(PluginStructure entity)
        {
            if(entity.DataImport == null)
                throw new ArgumentNullException("entity", "entity.DataImport is Null");

            if (string.IsNullOrEmpty(entity.IID) || Guid.Empty.ToString().Equals(entity.IID))
                entity.IID = Guid.NewGuid().ToString();
            if (string.IsNullOrEmpty(entity.DataImport.IID) || Guid.Empty.ToString().Equals(entity.DataImport.IID))
                entity.DataImport.IID = Guid.NewGuid().ToString();
            if (entity.DataTable != null)
            {
                if (string.IsNullOrEmpty(entity.DataTableIID) || Guid.Empty.ToString().Equals(entity.DataTableIID))
                    entity.DataTableIID = Guid.NewGuid().ToString();
                entity.DataTable.IID = entity.DataTableIID;
                DTTableSQL _tTableinfo = new DTTableSQL() { DataTableSQL = entity.DataTable.DataTableSQL, PackageID = "", PublishType = (int)FIC.Contracts.DataObjects.Enumeration.EMObjectPublishType.ObjPublish_Null, SecretType = (int)FIC.Contracts.DataObjects.Enumeration.EMObjectSecretType.ObjIsNotConfidential };
                entity.DataTable.DataTableSQL = DataTableSecurity.SetDTTableSQL(_tTableinfo);
            }
            entity.DataImport.PluginIID = entity.IID;
            if (entity.PlugInCaptions != null)
            {
                foreach (PlugInCaption pc in entity.PlugInCaptions)
                {
                    pc.IID = Guid.NewGuid().ToString();
                    pc.PluginIID = entity.IID;
                }
            }
            if (string.IsNullOrEmpty(entity.PluginName))
                throw FIError.Exception(1694658715u);
            if (CheckNameRepeat(entity.IID, entity.PluginName))
            {
                FIError.Properties[FICProperty.PluginName] = entity.PluginName;
                throw FIError.Exception(1694658716u);
            }
        }

        /// <summary>
        /// Excludes the plugin's own row, so saving a plugin under its current name does not count
        /// as a repeat.
        /// </summary>
        private bool CheckNameRepeat(string IID, string Name)
        {
            return (int)FICDbAccess.GetRC1BySQL("select count(*) from Plugin where IID!={0} and PluginName={1}", IID, Name) > 0;
        }


        /// <summary>
        /// With a null transaction it opens and commits its own; otherwise it works inside the
        /// caller's transaction and leaves the commit to the caller. nocheck skips the reference
        /// checks in CheckBeforeDelete.
        /// </summary>
        public void DeletePlugin(Zenlanix.Data.FIDbTransaction tran, string key, bool nocheck = false)
        {
            if (tran == null)
            {
                using (var _Itran = ManagerBase.BeginFICDbTransaction())
                {
                    tran_DeletePlugin(_Itran, key, nocheck);
                    _Itran.Commit();
                }
            }
            else
            {
                tran_DeletePlugin(tran, key, nocheck);
            }
        }

        private void tran_DeletePlugin(Zenlanix.Data.FIDbTransaction tran, string key, bool nocheck = false)
        {
            if (!nocheck)
                CheckBeforeDelete(key);

            // PluginDataTable is deleted before the Plugin row, because its IID is found through
            // Plugin.DataTableIID; in the reverse order the data table row would be left behind.
            tran.ExecSQL(@" delete from PluginDataTable where IID in (select DataTableIID from Plugin where IID={0})", key);
            tran.ExecSQL("delete from Plugin where IID={0}", key);
            DeleteChildrenInfomation(tran, key);
        }
        private void DeleteChildrenInfomation(Zenlanix.Data.FIDbTransaction tran, string IID)
        {
            // The import settings, captions and lookup values are all keyed by the plugin IID and
            // removed in one batch.
            tran.ExecSQL(@" delete from PluginDataImport where PluginIID={0};
            delete from PlugInCaption where PluginIID={0};
            delete from LookupData where LDSID={0};", IID);
        }

        /// <summary>
        /// Refuses deletion while the plugin is still referenced. Discrete global filters, discrete
        /// non-global table filters, table fields and table parameters each raise their own error,
        /// checked in that order, so only the first one found is reported. Unlike the Ref flag in
        /// GetPluginList, filters of other FilterType values don't block deletion.
        /// </summary>
        private void CheckBeforeDelete(string key)
        {
            // 判断是否有监控到 全局过滤器 、表条件过滤 、表多级编码 表设计列关联了该数据源
            string sqlCount = @"select count(*) from GlobalFilter where PluginID={0} and FilterType={1}";
            object countObj = FICDbAccess.GetRC1BySQL(sqlCount, key, (int)Contracts.DataObjects.Enumeration.DBFilterType.Discrete);
            if (countObj != null && (int)countObj > 0)
                throw FIError.Exception(1694658717u);

            sqlCount = @"select count(*) from TableFilter where PluginID={0} and IsGlobal =0 and FilterType={1}";
            countObj = FICDbAccess.GetRC1BySQL(sqlCount, key, (int)Contracts.DataObjects.Enumeration.DBFilterType.Discrete);
            if (countObj != null && (int)countObj > 0)
                throw FIError.Exception(1694658721u);

            sqlCount = @"select count(*) from TableField where PluginIID={0}";
            countObj = FICDbAccess.GetRC1BySQL(sqlCount, key);
            if (countObj != null && (int)countObj > 0)
                throw FIError.Exception(1694658722u);

            sqlCount = @"select count(*) from TableParams where DataSourceID={0}";
            countObj = FICDbAccess.GetRC1BySQL(sqlCount, key);
            if (countObj != null && (int)countObj > 0)
                throw FIError.Exception(1694658735u);
        }

        /// <summary>
        /// Replaces the child rows instead of updating them: the old data table, import settings
        /// and captions are deleted, then written again from the entity; lookup values only when
        /// the entity supplies them.
        /// </summary>
        public void UpdatePlugin(PluginStructure entity)
        {
            // CheckBeforeSave runs first, renewing the caption IIDs and transforming the SQL. The
            // old data table is found through the stored DataTableIID, so its delete must run
            // before the update below overwrites that link.
            using (Zenlanix.Data.FIDbTransaction tran = ManagerBase.BeginFICDbTransaction())
            {
                CheckBeforeSave(entity);
                tran.ExecSQL(@"delete from PluginDataTable where IID in(select DataTableIID from Plugin where IID={0})", entity.IID);

                // LookupData is left to SaveSourceData, which keeps the stored values when
                // LookDatas is null.
                tran.ExecSQL(@"delete from PluginDataImport where PluginIID={0}; delete from PlugInCaption where PluginIID={0};", entity.IID);

                // Every column except IID is overwritten from the entity, including Creater, which
                // the public SavePluginStructure has already filled when it was empty.
                tran.ExecSQL("update Plugin set PluginName={1},Description={2},PluginCode={3},DataTableIID={4},PKField={5},Flags={6},IsInnerDataSource={7},IsFlat={8},DSIDDataType={9},Creater={10},PublishType={11},SecretType={12} where IID={0}",
                    entity.IID, entity.PluginName, entity.Description, entity.PluginCode, entity.DataTableIID, entity.PKField, entity.Flags, entity.IsInnerDataSource, entity.IsFlat, entity.DSIDDataType, entity.Creater, entity.PublishType, entity.SecretType);
                if (entity.DataTable != null)
                {
                    tran.ExecSQL(@"insert into PluginDataTable(IID,ConnectionIID,DataTableSQL) values({0},{1},{2})",
                       entity.DataTable.IID, entity.DataTable.ConnectionIID, entity.DataTable.DataTableSQL);
                }
                tran.ExecSQL(@"insert into PluginDataImport(IID,PluginIID,ValueField,DisplayField,ParentField,FirstNodeCondition,SortStr) values({0},{1},{2},{3},{4},{5},{6})",
                    entity.DataImport.IID, entity.DataImport.PluginIID, entity.DataImport.ValueField, entity.DataImport.DisplayField, entity.DataImport.ParentField, entity.DataImport.FirstNodeCondition, entity.DataImport.SortStr);
                if (entity.PlugInCaptions != null)
                {
                    foreach (PlugInCaption pc in entity.PlugInCaptions)
                    {
                        tran.ExecSQL(@"insert into PlugInCaption(IID,PluginIID,FieldName,FieldCaption,FieldDataType) values({0},{1},{2},{3},{4})",
                   pc.IID, pc.PluginIID, pc.FieldName, pc.FieldCaption, pc.FieldDataType);
                    }
                }
                SaveSourceData(entity.LookDatas, entity.IID, tran);
                tran.Commit();
            }
        }

        /// <summary>
        /// Reads the workbook through ImportFromExcel and keeps the rows that have an ID or a
        /// Description, as ConvertDataTable2LookupDatas decides.
        /// </summary>
        public LookupData[] ImportExcelDataSource(byte[] excelBytes)
        {
            ImportFromExcel excelHelper = new ImportFromExcel();
            DataTable dt = excelHelper.LoadExcelData(excelBytes);
            var ds = ConvertDataTable2LookupDatas(dt);
            return ds.ToArray<LookupData>();
        }

        public LookupData[] ImportXmlDataSource(XDocument xDoc)
        {
            // Only the first table in the XML is used, and XML with no tables gives an empty
            // array.
            DataTable[] dtAry = ImportFromXml.LoadFromXml(xDoc);
            DataTable dt = null;
            if (dtAry.Length > 0)
                dt = dtAry[0].Copy();
            var ds = ConvertDataTable2LookupDatas(dt);
            return ds.ToArray<LookupData>();
        }

        /// <summary>
        /// Maps the ID, Description and ParentID columns onto LookupData. A missing ID or
        /// Description column gives an empty string, and PID stays unset when there is no ParentID
        /// column. Rows where both ID and Description are empty are skipped, and a null table gives
        /// an empty list.
        /// </summary>
        private List<LookupData> ConvertDataTable2LookupDatas(DataTable dt)
        {
            List<LookupData> result = new List<LookupData>();
            if (dt != null)
            {
                LookupData entity = null;

                foreach (DataRow dr in dt.Rows)
                {
                    entity = new LookupData();
                    if (dt.Columns.Contains("ID"))
                        entity.ID = FIDbAccess.GetFieldString(dr["ID"], string.Empty);
                    else
                        entity.ID = string.Empty;
                    if (dt.Columns.Contains("Description"))
                        entity.Description = FIDbAccess.GetFieldString(dr["Description"], string.Empty);
                    else
                        entity.Description = string.Empty;
                    if (dt.Columns.Contains("ParentID"))
                        entity.PID = FIDbAccess.GetFieldString(dr["ParentID"], string.Empty);
                    if (!string.IsNullOrEmpty(entity.ID) || !string.IsNullOrEmpty(entity.Description))
                        result.Add(entity);
                }
            }
            return result;
        }
    }

}
