using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using Newtonsoft.Json;
using Zenlanix.Data;
using DataTable = System.Data.DataTable;

namespace FI.FIC.Models
{
    /// <summary>
    /// FIC data tables (table DataTable) with their fields (TableField), parameters (TableParams),
    /// transformation (TransformationTable) and classes (DataTableClass through
    /// DataTableClassRelation).
    /// </summary>
    public partial class DataTableManager : ManagerBase
    {
        public DataTableStructure GetDataTableStructure(string dataTableIID)
        {
            return GetDataTableStructure(dataTableIID, null);
        }

        /// <summary>
        /// Loads the data table with its fields, parameters, connection and, for a transform
        /// table, its transformation. The stored SQL is decrypted. A null db reads the FIC
        /// database; an unknown table gives null.
        /// </summary>
        public DataTableStructure GetDataTableStructure(string dataTableIID, FIDbAccess db)
        {
            if (db == null)
            {
                db = FICDbAccess;
            }
            DataTable dt = db.GetDataTableBySQL("select * from DataTable where IID={0}", dataTableIID);
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            DataTableStructure result = new DataTableStructure();
            EntityStore.Fill(dt.Rows[0], result);
            result.ConnectionIID = FIDbAccess.GetFieldString(dt.Rows[0]["ConnectionID"], null);
            if (!string.IsNullOrEmpty(result.DataTableSQL))
            {
                result.DataTableSQL = DataTableSecurity.GetDTTableSQLInfo(result.DataTableSQL).DataTableSQL;
            }
            result.Fields = db.GetObjectsBySQL<TableField>("select * from TableField where DataTableID={0} order by OrderIndex", dataTableIID).ToList();
            result.TableParams = GetTableParams(dataTableIID, db);
            if (!string.IsNullOrEmpty(result.ConnectionIID))
            {
                result.DataConnection = DataConnectionManager.GetDataConnection(result.ConnectionIID, db);
            }
            if (result.Type == EMDataTableType.TRANSFORM)
            {
                result.TransformationTable = db.GetObjectsBySQL<TransformationTable>("select * from TransformationTable where ContactIID={0}", dataTableIID).FirstOrDefault();
            }
            return result;
        }

        public List<TableParams> GetTableParams(string dataTableIID)
        {
            return GetTableParams(dataTableIID, FICDbAccess);
        }

        private static List<TableParams> GetTableParams(string dataTableIID, FIDbAccess db)
        {
            return db.GetObjectsBySQL<TableParams>("select * from TableParams where DTIID={0} order by OrderIndex", dataTableIID).ToList();
        }

        public TableField[] GetDataTableFields(string dataTableIID)
        {
            return FICDbAccess.GetObjectsBySQL<TableField>("select * from TableField where DataTableID={0} order by OrderIndex", dataTableIID);
        }

        /// <summary>
        /// Every data table with its class name (CategoryName; empty for a table in no class),
        /// description, creator and creation time, by name.
        /// </summary>
        public DataTable GetDataTableData()
        {
            return FICDbAccess.GetDataTableBySQL(
                "select d.IID,d.DataTableName,isnull(c.DTClassName,'') as CategoryName,d.Description,d.Creater,d.CreateTime " +
                "from DataTable d left join DataTableClassRelation r on r.DataTableIID=d.IID " +
                "left join DataTableClass c on c.IID=r.DTClassIID order by d.DataTableName");
        }

        /// <summary>
        /// The IID and name of every data table.
        /// </summary>
        public DataTable GetDataTableList()
        {
            return FICDbAccess.GetDataTableBySQL("select IID,DataTableName from DataTable order by DataTableName");
        }

        public List<DataTableClass> GetDataTableClass()
        {
            var list = new List<DataTableClass>();
            foreach (DataRow row in FICDbAccess.GetDataTableBySQL("select IID,DTClassName,Description from DataTableClass order by DTClassName").Rows)
            {
                list.Add(new DataTableClass
                {
                    IID = FIDbAccess.GetFieldString(row["IID"]),
                    DTClassName = FIDbAccess.GetFieldString(row["DTClassName"]),
                    Description = FIDbAccess.GetFieldString(row["Description"])
                });
            }
            return list;
        }

        /// <summary>
        /// A parameter needs a name or a caption: the missing one is taken from the other, both
        /// trimmed.
        /// </summary>
        public void CheckTableParams(TableParams item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (string.IsNullOrWhiteSpace(item.Name) && string.IsNullOrWhiteSpace(item.Caption))
            {
                throw new ArgumentException("A data table parameter needs a name or a caption.");
            }
            item.Name = string.IsNullOrWhiteSpace(item.Name) ? item.Caption.Trim() : item.Name.Trim();
            item.Caption = string.IsNullOrWhiteSpace(item.Caption) ? item.Name : item.Caption.Trim();
        }

        /// <summary>
        /// The text form of a lock record (JSON), as kept in a data table's DTInfo.
        /// </summary>
        public string CovertDTInfoToString(DTLockInfo lockInfo)
        {
            return JsonConvert.SerializeObject(lockInfo);
        }

        /// <summary>
        /// After a custom connection moved to another server, the data tables on it that keep a
        /// local copy of their data drop the copy's name, so the next load reads the new server
        /// and builds a fresh copy. Nothing changes when the server stayed the same.
        /// </summary>
        public void SynchronizeFRPTData(DataConnectionStructure oldConnection, string connectionIID, bool serverChanged)
        {
            if (!serverChanged)
            {
                return;
            }
            FICDbAccess.ExecSQL("update DataTable set CacheDataTableName=null where ConnectionID={0} and UseLocalCache=1", connectionIID);
        }
    }
}
