using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders.DataTableProvider;
using FI.FIC.DataProviders.DataTableProvider.Extended;
using Zenlanix.Data;
using DataTable = System.Data.DataTable;

namespace FI.FIC.Models
{
    /// <summary>
    /// The data table management that the FIC services offer: lists, saving, copying and
    /// deleting data tables with their fields (TableField), parameters (TableParams) and
    /// transformation, their fields read from a query, previews, dependencies and the extended
    /// data tables' expected results.
    /// </summary>
    public partial class DataTableManager
    {
        private const int PreviewRows = 100;
        private const int SampleRows = 10;

        /// <summary>
        /// The data table as the user edits it; null for an unknown table.
        /// </summary>
        public DataTableStructure GetDataTableStructure(Guid userIID, Guid dataTableIID, string languageCode)
        {
            return GetDataTableStructure(dataTableIID.ToString());
        }

        #region lists

        /// <summary>
        /// The data tables of the class (all for an empty class) whose name contains tableName.
        /// </summary>
        public MDataTableDefines[] GetDataTableManagementList(string userIID, string languageCode, string catalogIID, string tableName)
        {
            var pars = new List<object>();
            string sql = "select d.IID,d.DataTableName,d.Description,d.[Type],d.DTTypeIID,d.Creater,d.CreateTime,d.IsActive,isnull(c.DTClassName,'') as CategoryName,d.DataTableSQL from DataTable d "
                + "left join DataTableClassRelation r on r.DataTableIID=d.IID left join DataTableClass c on c.IID=r.DTClassIID where 1=1";
            if (!string.IsNullOrEmpty(catalogIID))
            {
                sql += " and r.DTClassIID={" + pars.Count + "}";
                pars.Add(catalogIID);
            }
            if (!string.IsNullOrEmpty(tableName))
            {
                sql += " and d.DataTableName like {" + pars.Count + "}";
                pars.Add("%" + tableName + "%");
            }
            return ToDefines(FICDbAccess.GetDataTableBySQL(sql + " order by d.DataTableName", pars.ToArray()), userIID);
        }

        /// <summary>
        /// The data tables of every type but notTableType (a number; empty for all types).
        /// </summary>
        public MDataTableDefines[] GetDataTableList(string userIID, string notTableType)
        {
            int type;
            bool filter = int.TryParse(notTableType, out type);
            DataTable dt = FICDbAccess.GetDataTableBySQL("select d.IID,d.DataTableName,d.Description,d.[Type],d.DTTypeIID,d.Creater,d.CreateTime,d.IsActive,'' as CategoryName,d.DataTableSQL from DataTable d"
                + (filter ? " where d.[Type]<>{0}" : "") + " order by d.DataTableName", type);
            return ToDefines(dt, userIID);
        }

        /// <summary>
        /// IID and name of the data tables of the class (all for an empty class), as a table.
        /// </summary>
        public DataTable GetDataTableList(string userIID, string categoryIID, string languageCode)
        {
            if (string.IsNullOrEmpty(categoryIID))
            {
                return GetDataTableList();
            }
            return FICDbAccess.GetDataTableBySQL("select d.IID,d.DataTableName from DataTable d inner join DataTableClassRelation r on r.DataTableIID=d.IID where r.DTClassIID={0} order by d.DataTableName", categoryIID);
        }

        /// <summary>
        /// The data tables that the user group may read (DataRight, see GrantedTablesCondition).
        /// </summary>
        public List<DataTableInfo> GetDataTableListForUserGroup(string userGroupIID, string languageCode)
        {
            var pars = new List<object>();
            string sql = "select IID,DataTableName from DataTable where " + GrantedTablesCondition("IID", pars, null, new[] { userGroupIID }) + " order by DataTableName";
            return ToInfos(FICDbAccess.GetDataTableBySQL(sql, pars.ToArray()));
        }

        /// <summary>
        /// The data tables with own (not global) filters that the user group may read, for the
        /// authorization of the group's filters.
        /// </summary>
        public List<DataTableInfo> GetHaveTableFilterDataTableListForUserGroup(string userGroupIID, string languageCode)
        {
            var pars = new List<object>();
            string sql = "select IID,DataTableName from DataTable where IID in (select DataTableID from TableFilter where IsGlobal=0) and "
                + GrantedTablesCondition("IID", pars, null, new[] { userGroupIID }) + " order by DataTableName";
            return ToInfos(FICDbAccess.GetDataTableBySQL(sql, pars.ToArray()));
        }

        /// <summary>
        /// The data tables with own (not global) filters, for the authorization of a user.
        /// </summary>
        public List<DataTableInfo> GetHaveTableFilterDataTableList(string userIID, string languageCode)
        {
            return ToInfos(FICDbAccess.GetDataTableBySQL("select IID,DataTableName from DataTable where IID in (select DataTableID from TableFilter where IsGlobal=0) order by DataTableName"));
        }

        /// <summary>
        /// A condition on the column: a data table that DataRight grants (RightValue not 0) to the
        /// user (ObjectType User) or to one of the groups (ObjectType UserGroup), itself
        /// (DataTableType 0) or through its class (DataTableType not 0, DataTableClassRelation).
        /// The values are added to pars; with neither user nor group no table matches.
        /// </summary>
        internal static string GrantedTablesCondition(string column, List<object> pars, string userIID, IEnumerable<string> groupIIDs)
        {
            var who = new List<string>();
            if (!string.IsNullOrEmpty(userIID))
            {
                who.Add("(ObjectType={" + pars.Count + "} and ObjectID={" + (pars.Count + 1) + "})");
                pars.Add((int)DBObjectType.User);
                pars.Add(userIID);
            }
            List<string> groups = (groupIIDs ?? new string[0]).Where(g => !string.IsNullOrEmpty(g)).ToList();
            if (groups.Count > 0)
            {
                who.Add("(ObjectType={" + pars.Count + "} and ObjectID in (" + string.Join(",", groups.Select((g, i) => "{" + (pars.Count + 1 + i) + "}").ToArray()) + "))");
                pars.Add((int)DBObjectType.UserGroup);
                pars.AddRange(groups);
            }
            if (who.Count == 0)
            {
                return "1=2";
            }
            string rights = "RightValue<>0 and (" + string.Join(" or ", who.ToArray()) + ")";
            return "(" + column + " in (select DataTableID from DataRight where ISNULL(DataTableType,0)=0 and " + rights + ") or "
                + column + " in (select DataTableIID from DataTableClassRelation where DTClassIID in (select DataTableID from DataRight where ISNULL(DataTableType,0)<>0 and " + rights + ")))";
        }

        /// <summary>
        /// The extended data table types (EmbedExtendedDataTable).
        /// </summary>
        public EmbedExtendedDataTable[] GetDataTableTypeList(string userIID)
        {
            return FICDbAccess.GetObjectsBySQL<EmbedExtendedDataTable>("select * from EmbedExtendedDataTable");
        }

        /// <summary>
        /// The plugins that can serve as filter sources.
        /// </summary>
        public Plugin[] GetPluginFilter()
        {
            return new PluginManager().GetPlugin().ToArray();
        }

        #endregion

        #region fields and parameters

        public TableField[] GetDataTableFieldsFromStore(string dataTableIID)
        {
            return GetDataTableFields(dataTableIID);
        }

        /// <summary>
        /// The data table's fields; with hideSystem, fields whose name starts with "Is_" (system
        /// columns) are left out.
        /// </summary>
        public TableField[] TableFields(string dataTableIID, bool hideSystem)
        {
            TableField[] fields = GetDataTableFields(dataTableIID);
            return hideSystem ? fields.Where(f => f.FieldName == null || !f.FieldName.StartsWith("Is_", StringComparison.OrdinalIgnoreCase)).ToArray() : fields;
        }

        /// <summary>
        /// The fields of the query's result, read from its schema on the connection.
        /// </summary>
        public TableField[] GetDataTableFieldsFromSql(string connectionIID, EMDataTableType type, string sqlText, Guid dtType, List<TableParams> tableParams, bool isAdvSql, bool twoPhasesExecute,
            string userIID, string sheetName, string fileName)
        {
            DataTable schema = new PluginManager().GetDTSchema(connectionIID, type, dtType, sqlText, tableParams.ToArray(), isAdvSql, twoPhasesExecute, userIID, sheetName, fileName);
            return ToFields(schema);
        }

        /// <summary>
        /// The fields that the transformation gives, read from the schema of its result.
        /// </summary>
        public TableField[] GetDataTableFieldsFromTransformationTable(TransformationTable table, Guid userIID, string languageCode)
        {
            var structure = new DataTableStructure
            {
                IID = Guid.NewGuid().ToString(),
                Type = EMDataTableType.TRANSFORM,
                TransformationTable = table,
                Fields = new List<TableField>(),
                TableParams = new List<TableParams>(),
            };
            using (FDataTableProvider provider = FDataTableProvider.Create(structure, userIID))
            {
                return ToFields(provider.GetNullDataTable());
            }
        }

        /// <summary>
        /// The numeric fields of the data table.
        /// </summary>
        public FieldCanbeY[] GetDataTableFieldsAppData(string dataTableIID)
        {
            return GetDataTableFields(dataTableIID)
                .Where(f => f.FieldDataType == DBDataType.Integer || f.FieldDataType == DBDataType.Float || f.FieldDataType == DBDataType.Number)
                .Select(f => new FieldCanbeY { FieldName = f.FieldName, Caption = f.FieldName, FieldDataType = f.FieldDataType }).ToArray();
        }

        public List<TableParams> GetDataTableParams(string dataTableIID)
        {
            return GetTableParams(dataTableIID);
        }

        /// <summary>
        /// The parameters of the data table that other data tables' parameters refer to.
        /// </summary>
        public List<string> GetDataTableParamsRefStatus(string dataTableIID)
        {
            DataTable dt = FICDbAccess.GetDataTableBySQL("select distinct ParentParamIID from TableParams where ParentDTIID={0} and ParentParamIID is not null", dataTableIID);
            return dt.Rows.Cast<DataRow>().Select(r => FIDbAccess.GetFieldString(r[0])).ToList();
        }

        /// <summary>
        /// The parameters that the query text names (@Name), as new parameters of the data table.
        /// </summary>
        public List<TableParams> GetDataTableParentParamsFromSql(EMDataTableType type, string sqlText)
        {
            var result = new List<TableParams>();
            if (string.IsNullOrEmpty(sqlText))
            {
                return result;
            }
            foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(sqlText, @"(?<!@)@(?<name>[A-Za-z_][A-Za-z0-9_]*)"))
            {
                string name = m.Groups["name"].Value;
                if (!result.Any(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)))
                {
                    result.Add(new TableParams { IID = Guid.NewGuid().ToString(), Name = name, Caption = name, DataType = DBDataType.String });
                }
            }
            return result;
        }

        #endregion

        #region save, copy, delete

        /// <summary>
        /// Saves the data table (new or over the stored one) with its fields, parameters and
        /// transformation; the SQL is stored encrypted.
        /// </summary>
        public void SaveDataTable(DataTableStructure item, string userIID, string languageCode)
        {
            ValidateDataTableNameExists(item.IID, item.DataTableName);
            // The wizard sends the SQL as plain text (as the providers allow): it then keeps the
            // settings of an unencrypted table.
            DataTableStructure copy;
            try
            {
                copy = DataTableSecurity.DecryptDataTableCopy(item);
            }
            catch
            {
                string sql = item.DataTableSQL;
                item.DataTableSQL = null;
                copy = DataTableSecurity.DecryptDataTableCopy(item);
                item.DataTableSQL = sql;
            }
            copy.DataTableSQL = item.DataTableSQL;
            DataTableSecurity.EncryptDataTable(copy);
            using (FISqlTransaction tran = BeginFICDbTransaction())
            {
                try
                {
                    DataTable old = tran.GetDataTableBySQL("select Creater,CreateTime from DataTable where IID={0}", item.IID);
                    string creater = old.Rows.Count > 0 ? FIDbAccess.GetFieldString(old.Rows[0]["Creater"]) : userIID;
                    DateTime created = old.Rows.Count > 0 ? FIDbAccess.GetFieldDateTime(old.Rows[0]["CreateTime"], DateTime.Now) : DateTime.Now;
                    tran.ExecSQL("delete from TableField where DataTableID={0};delete from TableParams where DTIID={0};delete from TransformationTable where ContactIID={0};delete from DataTable where IID={0}", item.IID);
                    tran.ExecSQL("insert into DataTable(IID,DataTableName,Description,DataTableSQL,ConnectionID,[Type],DTTypeIID,QueryTimeout,UseLocalCache,CacheDataTableName,RefreshTimeSpan,IsAdvancedSql,TwoPhasesExecute,IsActive,TableTypeID,TableNotes,ExcelSheetName,ExcelFileName,DataTableIndexes,AsOfSource,Creater,CreateTime,ModifyTime) "
                        + "values({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12},{13},{14},{15},{16},{17},{18},{19},{20},{21},{22})",
                        item.IID, item.DataTableName ?? string.Empty, item.Description ?? string.Empty, copy.DataTableSQL ?? string.Empty, (object)item.ConnectionIID ?? DBNull.Value, (int)item.Type,
                        (object)item.DTTypeIID ?? DBNull.Value, item.QueryTimeout, item.UseLocalCache, (object)item.CacheDataTableName ?? DBNull.Value, item.RefreshTimeSpan, item.IsAdvancedSql,
                        item.TwoPhasesExecute, item.IsActive, (object)item.TableTypeID ?? DBNull.Value, (object)item.TableNotes ?? DBNull.Value, (object)item.ExcelSheetName ?? DBNull.Value,
                        (object)item.ExcelFileName ?? DBNull.Value, (object)item.DataTableIndexes ?? DBNull.Value, (object)item.AsOfSource ?? DBNull.Value, creater, created, DateTime.Now);
                    int index = 0;
                    foreach (TableField field in item.Fields ?? new List<TableField>())
                    {
                        EntityStore.Insert(tran, "TableField", field, EntityStore.Column("IID", Guid.NewGuid().ToString()), EntityStore.Column("DataTableID", item.IID), EntityStore.Column("OrderIndex", index++));
                    }
                    index = 0;
                    foreach (TableParams param in item.TableParams ?? new List<TableParams>())
                    {
                        param.DTIID = item.IID;
                        if (string.IsNullOrEmpty(param.IID))
                        {
                            param.IID = Guid.NewGuid().ToString();
                        }
                        EntityStore.Insert(tran, "TableParams", param, EntityStore.Column("OrderIndex", index++));
                    }
                    if (item.Type == EMDataTableType.TRANSFORM && item.TransformationTable != null)
                    {
                        EntityStore.Insert(tran, "TransformationTable", item.TransformationTable, EntityStore.Column("ContactIID", item.IID));
                    }
                    tran.Commit();
                }
                catch
                {
                    tran.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Saves a copy of the data table under the name in data (key "datatablename"); returns
        /// the copy's IID.
        /// </summary>
        public string SaveAsDataTable(string dataTableIID, Dictionary<string, object> data, string languageCode, string userIID)
        {
            DataTableStructure item = GetDataTableStructure(dataTableIID);
            if (item == null)
            {
                throw new ArgumentException("The data table does not exist: " + dataTableIID);
            }
            object name;
            if (data != null && data.TryGetValue("datatablename", out name))
            {
                item.DataTableName = Convert.ToString(name);
            }
            item.IID = Guid.NewGuid().ToString();
            item.CacheDataTableName = null;
            foreach (TableParams param in item.TableParams ?? new List<TableParams>())
            {
                param.IID = Guid.NewGuid().ToString();
            }
            SaveDataTable(item, userIID, languageCode);
            return item.IID;
        }

        /// <summary>
        /// Deletes the data table with its fields, parameters, filters, transformation and class
        /// links. A data table that charts use is refused unless force is set.
        /// </summary>
        public void DeleteDataTable(FIDbTransaction tran, string dataTableIID, bool force)
        {
            if (!force && Convert.ToInt32((tran ?? FICDbAccess).GetRC1BySQL("select count(1) from Chart where DataTableIID={0}", dataTableIID)) > 0)
            {
                throw new InvalidOperationException("The data table is used by charts.");
            }
            const string sql = "delete from TableField where DataTableID={0};delete from TableParams where DTIID={0};delete from TableFilter where DataTableID={0};"
                + "delete from TransformationTable where ContactIID={0};delete from DataTableClassRelation where DataTableIID={0};delete from DataTable where IID={0}";
            if (tran != null)
            {
                tran.ExecSQL(sql, dataTableIID);
                return;
            }
            using (FISqlTransaction own = BeginFICDbTransaction())
            {
                try
                {
                    own.ExecSQL(sql, dataTableIID);
                    own.Commit();
                }
                catch
                {
                    own.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Another data table already having the name is refused.
        /// </summary>
        public void ValidateDataTableNameExists(string dataTableIID, string dataTableName)
        {
            if (Convert.ToInt32(FICDbAccess.GetRC1BySQL("select count(1) from DataTable where DataTableName={0} and IID<>{1}", dataTableName ?? string.Empty, dataTableIID ?? string.Empty)) > 0)
            {
                throw new ArgumentException("A data table named " + dataTableName + " already exists.");
            }
        }

        /// <summary>
        /// A local cache table name is usable when it is a plain identifier that no other data
        /// table uses.
        /// </summary>
        public bool ValidateCacheDataTableName(string dataTableIID, string dataTableName, string languageCode)
        {
            if (string.IsNullOrWhiteSpace(dataTableName) || !System.Text.RegularExpressions.Regex.IsMatch(dataTableName, "^[A-Za-z_][A-Za-z0-9_]*$"))
            {
                return false;
            }
            return Convert.ToInt32(FICDbAccess.GetRC1BySQL("select count(1) from DataTable where CacheDataTableName={0} and IID<>{1}", dataTableName, dataTableIID ?? string.Empty)) == 0;
        }

        /// <summary>
        /// Switches the data tables on or off; returns null.
        /// </summary>
        public string SetDatatableActive(DTActiveInfo[] infos)
        {
            foreach (DTActiveInfo info in infos ?? new DTActiveInfo[0])
            {
                SetDatatableActive(info.IID, info.IsActive);
            }
            return null;
        }

        public string SetDatatableActive(string dataTableIID, bool active)
        {
            FICDbAccess.ExecSQL("update DataTable set IsActive={1} where IID={0}", dataTableIID, active);
            return null;
        }

        /// <summary>
        /// True when the licence's data table count would be passed by adding newQuantity data
        /// tables. A negative licence value means no limit.
        /// </summary>
        public bool OverstepDatatableMaxQuantity(long newQuantity)
        {
            int max = FICLicense.MaxDatatables;
            if (max < 0)
            {
                return false;
            }
            return Convert.ToInt64(FICDbAccess.GetRC1BySQL("select count(1) from DataTable")) + newQuantity > max;
        }

        #endregion

        #region data

        /// <summary>
        /// The names of the charts, transformations and message types that use the data table.
        /// </summary>
        public DTDependencys GetDependencysByDTId(string dataTableIID, string languageCode)
        {
            var result = new DTDependencys();
            result.Charts.AddRange(Names("select ChartName from Chart where DataTableIID={0}", dataTableIID));
            result.DataTables.AddRange(Names("select d.DataTableName from DataTable d inner join TransformationTable t on t.ContactIID=d.IID where t.SelectedDataTableIID={0}", dataTableIID));
            result.MessageTypes.AddRange(Names("select MessageTypeName from MessageType where DataTableID={0}", dataTableIID));
            return result;
        }

        /// <summary>
        /// The fields and first rows of each data table.
        /// </summary>
        public SampleDataTableResult GetSampleDataTableResult(string[] dataTableIIDs)
        {
            var result = new SampleDataTableResult();
            foreach (string iid in dataTableIIDs ?? new string[0])
            {
                result.Fields[iid] = GetDataTableFields(iid);
                try
                {
                    using (FDataTableProvider provider = FDataTableProvider.Create(new Guid(iid), new Guid(UserManager.GetAdminIID())))
                    {
                        result.Data[iid] = FIDbAccess.ConvertDataTable(provider.LoadData(false, SampleRows, true).Data, SampleRows);
                    }
                }
                catch (Exception ex)
                {
                    WriteLog("Error", "DataTableManager.GetSampleDataTableResult", ex.Message, ex.ToString());
                }
            }
            return result;
        }

        /// <summary>
        /// The first rows of the data table as defined (not yet saved), or the error.
        /// </summary>
        public DTPreviewResult GetDTPreviewResult(DataTableStructure structure, string userIID)
        {
            var result = new DTPreviewResult();
            try
            {
                using (FDataTableProvider provider = FDataTableProvider.Create(structure, new Guid(userIID)))
                {
                    DataTable data = provider.LoadData(true, PreviewRows, true).Data;
                    result.Data = FIDbAccess.ConvertDataTable(data, PreviewRows);
                    result.Fields = ToFields(data);
                }
            }
            catch (Exception ex)
            {
                result.ErrorMessage = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// The first rows of a query on a connection, or the error.
        /// </summary>
        public DTPreviewResult GetDTPreviewRDataTable(string connectionIID, string sqlText)
        {
            var result = new DTPreviewResult();
            try
            {
                var connection = DataConnectionManager.GetDataConnecionStructrue(connectionIID, false);
                DataTableSecurity.DecryptDataConnection(connection);
                DataTable data = new FISqlConnection(connection.ConnectionString).GetDataTableBySQL(PreviewRows, sqlText);
                result.Data = FIDbAccess.ConvertDataTable(data, PreviewRows);
                result.Fields = ToFields(data);
            }
            catch (Exception ex)
            {
                result.ErrorMessage = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// True when the data table has parameters fed by another data table's parameters, so its
        /// pivots can follow the other's.
        /// </summary>
        public bool DataTableEnablePivotLinkage(string dataTableIID)
        {
            return Convert.ToInt32(FICDbAccess.GetRC1BySQL("select count(1) from TableParams where DTIID={0} and ParentParamIID is not null", dataTableIID)) > 0;
        }

        #endregion

        #region extended data tables

        /// <summary>
        /// Asks the extended data table type's library for its expected result (cmdType) with the
        /// given parameters, on the data connection.
        /// </summary>
        public string GetExpectResultWithParametersByDTTypeIID(string dtTypeIID, string dataConnectionIID, string cmdParameters, string cmdType, string languageCode)
        {
            EmbedExtendedDataTable dtType = FICDbAccess.GetObjectsBySQL<EmbedExtendedDataTable>("select * from EmbedExtendedDataTable where IID={0}", dtTypeIID).FirstOrDefault();
            DataConnectionStructure connection = DataConnectionManager.GetDataConnecionStructrue(dataConnectionIID, false);
            DataTableSecurity.DecryptDataConnection(connection);
            ReflectionDLLInformation dll = ExtendedDllManager.GetDLLInformation(dtType, connection == null ? null : connection.EmbedExtended);
            var parameters = new RelationParameters
            {
                DCParameters = connection == null ? null : connection.ConnectionString,
                CmdParameters = cmdParameters,
                LanguageCode = languageCode,
            };
            return ExtendedDTWrapper.GetExpectResult(dll.DLLFileName, dll.ClassFullName, parameters, cmdType);
        }

        /// <summary>
        /// Same, with the library of the data connection's type.
        /// </summary>
        public string GetExpectResultWithParametersByDCIID(string dataConnectionIID, string cmdParameters, string cmdType, string languageCode)
        {
            return GetExpectResultWithParametersByDTTypeIID(null, dataConnectionIID, cmdParameters, cmdType, languageCode);
        }

        #endregion

        private static List<string> Names(string sql, string iid)
        {
            return FICDbAccess.GetDataTableBySQL(sql, iid).Rows.Cast<DataRow>().Select(r => FIDbAccess.GetFieldString(r[0])).ToList();
        }

        private static List<DataTableInfo> ToInfos(DataTable dt)
        {
            return dt.Rows.Cast<DataRow>().Select(r => new DataTableInfo { IID = FIDbAccess.GetFieldString(r["IID"]), DataTableName = FIDbAccess.GetFieldString(r["DataTableName"]) }).ToList();
        }

        private static MDataTableDefines[] ToDefines(DataTable dt, string userIID)
        {
            return dt.Rows.Cast<DataRow>().Select(r => new MDataTableDefines
            {
                IID = FIDbAccess.GetFieldString(r["IID"]),
                DataTableName = FIDbAccess.GetFieldString(r["DataTableName"]),
                Description = FIDbAccess.GetFieldString(r["Description"]),
                CategoryName = FIDbAccess.GetFieldString(r["CategoryName"]),
                Type = FIDbAccess.GetFieldInt(r["Type"], 0),
                DTTypeIID = FIDbAccess.GetFieldString(r["DTTypeIID"]),
                Creater = FIDbAccess.GetFieldString(r["Creater"]),
                CreateTime = BoardManager.ToUserTime(userIID, FIDbAccess.GetFieldDateTime(r["CreateTime"], DateTime.MinValue)).ToString("M/d/yyyy h:mm:ss tt"),
                IsActive = ChartManager.IsTrue(r["IsActive"]),
                IsPackage = !string.IsNullOrEmpty(FIDbAccess.GetFieldString(r["DataTableSQL"])) && !FICUtility.StringIsNullOrGuidEmpty(DataTableSecurity.GetDTTableSQLInfo(FIDbAccess.GetFieldString(r["DataTableSQL"])).PackageID),
            }).ToArray();
        }

        /// <summary>
        /// One field per column, typed by the column's data type.
        /// </summary>
        private static TableField[] ToFields(DataTable table)
        {
            if (table == null)
            {
                return new TableField[0];
            }
            return table.Columns.Cast<DataColumn>().Select(c => new TableField { FieldName = c.ColumnName, FieldDataType = ToDBDataType(c.DataType) }).ToArray();
        }

        private static DBDataType ToDBDataType(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return DBDataType.Boolean;
                case TypeCode.DateTime: return DBDataType.DateTime;
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64: return DBDataType.Integer;
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal: return DBDataType.Float;
                default: return DBDataType.String;
            }
        }
    }
}
