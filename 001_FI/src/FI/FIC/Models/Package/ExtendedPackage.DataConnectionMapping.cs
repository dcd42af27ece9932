/*
 * Remaps data-connection references in an imported package DataSet. ProcessDCMapping reads a
 * choice table that pairs each incoming connection (NowDCIID) with an existing one (ExistingDCIID)
 * unless IsUsingNow is set. It flags DataTable rows and deletes the replaced DataConnection and
 * OriginalObjects rows at once. It also returns a chained Action that later rewrites connection
 * columns and saves the choices. MapTableDCField supplies a fallback for connections not otherwise
 * resolved, using the newest mapping stored by earlier imports of a package with the same
 * constructor and name. The remaining helpers map old workspace, board and chart IIDs to new ones,
 * read object names per table, and hand out new IIDs keyed by type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Zenlanix.Data;

using FI.FIC.Contracts;
using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Models.Package;

namespace FI.FIC.Models.Package
{
    public static partial class ExtendedPackage
    {
        /// <summary>
        /// Process Data Connection Map 
        /// </summary>
        private static Action ProcessDCMapping(DataSet dataSet, PackageInfo package, DataTable dtNowToExistingDC, Zenlanix.Data.FISqlTransaction tran)
        {
            // Stays null when any input is null, so callers must null-check the result before
            // invoking it.
            Action act = null;
            if (dataSet == null || package == null || dtNowToExistingDC == null)
            {
                return act;
            }

            Dictionary<Guid, Guid> nowToExisting = null;
            if (dtNowToExistingDC != null)
            {
                // Only rows with IsUsingNow false become entries. For example, Now=A, Existing=B,
                // IsUsingNow=false gives A→B, while an IsUsingNow=true row keeps its own
                // connection. A NowDCIID repeated among these rows makes ToDictionary throw.
                nowToExisting= (from dr in dtNowToExistingDC.AsEnumerable()
                                where !Convert.ToBoolean(dr["IsUsingNow"]) 
                                select dr).ToDictionary(i => ToGuid(i["NowDCIID"]), i => ToGuid(i["ExistingDCIID"]));

                int pos = dataSet.Tables.IndexOf("DataTable");
                if (pos >= 0 && nowToExisting != null && nowToExisting.Count > 0)
                {
                    DataTable dt = dataSet.Tables[pos];
                    if (!dt.Columns.Contains("IsMapped"))
                    {
                        // The column defaults to false, so existing rows read false until set
                        // below.
                        dt.Columns.Add(new DataColumn{ Caption = "IsMapped", ColumnName = "IsMapped", DataType = typeof(bool), DefaultValue = false });
                    }
                    // pos now holds the ConnectionID column index and is captured by every queued
                    // lambda below.
                    pos = dt.Columns.IndexOf("ConnectionID");
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Reset on every pass so a flag left from an earlier run cannot survive
                        // when the connection is no longer mapped.
                        dr["IsMapped"] = false;
                        // Each closure captures its own row and target Guid, so each queued
                        // assignment rewrites exactly one row.
                        var tmp = dr;
                        Guid existingDC;
                        if (nowToExisting.TryGetValue(ToGuid(dr[pos]), out existingDC))
                        {
                            dr["IsMapped"] = true;
                            // IsMapped is set now, but ConnectionID keeps the imported IID until
                            // the returned Action runs.
                            act += () => { tmp[pos] = existingDC; };
                        }
                    }
                }

                if (nowToExisting != null && nowToExisting.Count > 0)
                {
                    // Deletes the replaced connections from the package so they are not imported.
                    // The predicate parses each value as a Guid. This runs before MapTableDCField,
                    // so replaced connections are already gone from DataConnection when it checks
                    // that table.
                    RemoveDataRow(dataSet, "DataConnection", "IID", s => nowToExisting.ContainsKey(new Guid(s)));
                    RemoveDataRow(dataSet, "OriginalObjects", "ObjectId", s => nowToExisting.ContainsKey(new Guid(s)));
                }
            }

            // Map data connection
            DataTable dtDCMapping = GetMappedDCTable(package.Contructor, package.PackageName, tran);
            // dtDCMapping holds earlier mappings, newest first. dtConstructObject lists
            // connections already created for this constructor together with the OldObjectIID each
            // came from.
            DataTable dtConstructObject = GetDCListForConstructor(package.Contructor, tran);

            Action act1 = null;
            // DataTable keys its connection by ConnectionID and PluginDataTable by ConnectionIID.
            // Each call returns null when it has nothing to rewrite.
            act1 = MapTableDCField(dataSet, package, "DataTable", "IID", "ConnectionID", dtNowToExistingDC, dtDCMapping, dtConstructObject);
            if (act1 != null)
            {
                act += act1;
            }

            act1 = MapTableDCField(dataSet, package, "PluginDataTable", "IID", "ConnectionIID", dtNowToExistingDC, dtDCMapping, dtConstructObject);
            if (act1 != null)
            {
                act += act1;
            }

            if (dtNowToExistingDC != null)
            {
                var package1 = package;
                var dt = dtNowToExistingDC;
                // Queued last, so it runs after the column rewrites. It uses the same transaction,
                // which must still be open when the Action is invoked.
                act += () => SaveMappedDCs(package1, dt, tran);
            }

            return act;
        }

        /// <summary>
        /// Get the datatable of Package DC Map
        /// </summary>
        public static DataTable GetMappedDCTable(string constructor, string pkname, Zenlanix.Data.FISqlTransaction tran)
        {
            // Single quotes are doubled to escape them inside the SQL literals. Mappings from
            // every matching package are returned, ordered by MappedDateTime descending.
            string sql = "select * from PackageDCMapping where PackageIID in (select IID from PackageInfo where Contructor='" + constructor.Replace("'", "''") + "' and PackageName='"
                         + pkname.Replace("'", "''") + "' and PackageType=2) order by MappedDateTime desc";

            return GetDataTable(tran, sql);
        }

        /// <summary>
        /// Get DC list dependenced by Object
        /// </summary>
        /// <param name="constructor">constructor</param>
        /// <param name="tran">System.Data.IDbTransaction</param>
        /// <returns>DataTable</returns>
        private static DataTable GetDCListForConstructor(string constructor, Zenlanix.Data.FISqlTransaction tran)
        {
            // The join copies each connection's OldObjectIID onto its row, limited to
            // constructorobject rows of this constructor with ObjectType 6.
            string sql = "select DC.*, CB.OldObjectIID from DataConnection as DC, constructorobject as CB where DC.IID=CB.NewObjectIID "
                             + " and DC.IID  in (select NewObjectIID from constructorobject where constructor='" + constructor.Replace("'", "''") + "' and ObjectType=6)";
            return GetDataTable(tran, sql);
        }

        /// <summary>
        /// Queues rewrites of connFieldName for rows of tableName. It returns null when the table
        /// is absent, the mapping history is empty, or no row qualifies.
        /// </summary>
        private static Action MapTableDCField(DataSet dataSet, PackageInfo package, string tableName, string keyFieldName, string connFieldName
            , DataTable dtNowToExistingDC, DataTable dtDCMapping, DataTable dtConstructObject)
        {
            Action act = null;

            int pos = dataSet.Tables.IndexOf(tableName);
            if (pos >= 0 && dtDCMapping.Rows.Count > 0)
            {
                DataTable dt = dataSet.Tables[pos];
                pos = dt.Columns.IndexOf(connFieldName);
                foreach (DataRow dr in dt.Rows)
                {
                    // Rows without a key, and rows without a connection, are left as they are.
                    if (ToGuid(dr[keyFieldName]) == Guid.Empty)
                    {
                        continue;
                    }

                    Guid dcIID = ToGuid(dr[connFieldName]);
                    if (dcIID == Guid.Empty)
                    {
                        continue;
                    }

                    // Get Mapped DC IID
                    if (!IsImportedDCMapped(dcIID, dtNowToExistingDC)
                        && !IsTheDCOfDTImportedInCurrentPackage(dcIID, dataSet)
                        && !HasTheDCBeenImportedInPreviousPackage(dtConstructObject, dcIID))
                    {
                        // The history fallback applies only when the connection was not chosen in
                        // this import, is not shipped in this package, and was not created by an
                        // earlier import of this constructor.
                        var tmp = dr;
                        Guid mappedDCIID = GetMappedDCFromPrePackage(dcIID, dtDCMapping);
                        if (mappedDCIID != Guid.Empty)
                        {
                            act += () => { tmp[pos] = mappedDCIID; };
                        }
                    }
                }
            }

            return act;
        }

        /// <summary>
        /// Uses the first row whose NowDCIID matches and returns true only when its IsUsingNow is
        /// false. It returns false if that value cannot be converted, no row matches, or the table
        /// is null.
        /// </summary>
        private static bool IsImportedDCMapped(Guid dcIID, DataTable dtNowToExistingDC)
        {
            bool isMapped = false;
            if (dtNowToExistingDC == null)
            {
                return isMapped;
            }

            foreach (DataRow dr in dtNowToExistingDC.Rows)
            {
                if (ToGuid(dr["NowDCIID"]) == dcIID)
                {
                    try
                    {
                        isMapped = !Convert.ToBoolean(dr["IsUsingNow"]);
                        break;
                    }
                    catch
                    {
                        break;
                    }
                }
            }

            return isMapped;
        }

        /// <summary>
        /// Scans the package's DataConnection rows; connections removed in ProcessDCMapping no
        /// longer count.
        /// </summary>
        private static bool IsTheDCOfDTImportedInCurrentPackage(Guid dcIID, DataSet ds)
        {
            if (ds == null)
            {
                return false;
            }
            int pos = ds.Tables.IndexOf("DataConnection");
            if (pos >= 0)
            {
                foreach (DataRow dr in ds.Tables[pos].Rows)
                {
                    if (ToGuid(dr["IID"]) == dcIID)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Rows whose OldObjectIID cannot be read are skipped by the empty catch.
        /// </summary>
        private static bool HasTheDCBeenImportedInPreviousPackage(DataTable constructObjectDT, Guid dcIID)
        {
            if (constructObjectDT == null)
            {
                return false;
            }

            foreach (DataRow dr in constructObjectDT.Rows)
            {
                try
                {
                    if (ToGuid(dr["OldObjectIID"]) == dcIID)
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                }
            }

            return false;
        }

        /// <summary>
        /// Keeps the DestDCIID of the latest-dated row for this source, whatever the row order. For
        /// example, A→X at t1 and A→Y at a later t2 give Y. Rows dated no later than 1900-01-01, or
        /// with unreadable values, never win. The result is Guid.Empty if nothing matches.
        /// </summary>
        private static Guid GetMappedDCFromPrePackage(Guid dcIID, DataTable dtDCMapping)
        {
            Guid mappedDCIID = Guid.Empty;
            DateTime now = new DateTime(1900, 1, 1);
            foreach (DataRow dr in dtDCMapping.Rows)
            {
                try
                {
                    var dt = Convert.ToDateTime(dr["MappedDateTime"]);
                    if (ToGuid(dr["SrcDCIID"]) == dcIID && now < dt)
                    {
                        mappedDCIID = ToGuid(dr["DestDCIID"]);
                        now = dt;
                    }
                }
                catch
                {
                }
            }
            return mappedDCIID;
        }

        /// <summary>
        /// Persists one PackageDCMapping per row that has IsUsingNow false and non-empty source and
        /// target. Each is stamped with the current time, so GetMappedDCFromPrePackage treats it as
        /// the newest mapping next time. Rows that fail conversion are skipped silently, and
        /// nothing is saved if the list is empty.
        /// </summary>
        private static void SaveMappedDCs(PackageInfo package, DataTable dtNowToExistingDC, Zenlanix.Data.FISqlTransaction tran)
        {
            if (dtNowToExistingDC == null)
            {
                return;
            }

            List<PackageDCMapping> listMapping = new List<PackageDCMapping>();
            PackageDCMapping mapping = null;
            foreach (DataRow dr in dtNowToExistingDC.Rows)
            {
                try
                {
                    if (Convert.ToBoolean(dr["IsUsingNow"]))
                    {
                        continue;
                    }

                    mapping = new PackageDCMapping();
                    // IDs are stored as strings, so unset values are detected by comparing against
                    // Guid.Empty.ToString().
                    mapping.IID = Guid.NewGuid().ToString();
                    mapping.SrcDCIID = ToGuid(dr["NowDCIID"]).ToString();
                    if (mapping.SrcDCIID == Guid.Empty.ToString())
                    {
                        continue;
                    }
                    mapping.DestDCIID = ToGuid(dr["ExistingDCIID"]).ToString();
                    if (mapping.DestDCIID == Guid.Empty.ToString())
                    {
                        continue;
                    }
                    mapping.MappedDateTime = DateTime.Now;
                    mapping.PackageIID = package.IID;

                    listMapping.Add(mapping);
                }
                catch
                {
                }
            }

            if (listMapping.Count > 0)
            {
                SaveCollection(tran, "PackageDCMapping", listMapping);
            }
        }

        /// <summary>
        /// Maps each WorkSpace row's IID string to the uppercased NewObjectIID of its Workspace
        /// constructor record, or to an empty string when none exists. A repeated IID in the table
        /// makes Add throw.
        /// </summary>
        private static Dictionary<string, string> FindWorkSpaceObjectData(DataSet dataSet, DataTable constructorObject)
        {
            Dictionary<string, string> workSpaceData = new Dictionary<string, string>();
            if (dataSet.Tables.Contains("WorkSpace"))
            {
                DataRow[] drs;
                foreach (DataRow dataRow in dataSet.Tables["WorkSpace"].Rows)
                {
                    var oldIID = dataRow["IID"].ToString();
                    // The IID is placed inside quotes in the DataTable.Select filter, and only the
                    // first matching record is used.
                    drs = constructorObject.Select(string.Format("OldObjectIID='{0}' AND ObjectType={1}", oldIID, (int)EPackageObjectType.Workspace));

                    if (drs != null && drs.Length > 0)
                    {
                        workSpaceData.Add(oldIID, drs[0]["NewObjectIID"].ToString().ToUpper());
                    }
                    else
                    {
                        workSpaceData.Add(oldIID, "");
                    }
                }
            }
            return workSpaceData;

        }

        /// <summary>
        /// Works like FindWorkSpaceObjectData but for Board rows matched against Dashboard records.
        /// </summary>
        private static Dictionary<string, string> FindBoardObjectData(DataSet dataSet, DataTable constructorObject)
        {
            Dictionary<string, string> boardData = new Dictionary<string, string>();
            if (dataSet.Tables.Contains("Board"))
            {
                DataRow[] drs;
                foreach (DataRow dataRow in dataSet.Tables["Board"].Rows)
                {
                    var oldIID = dataRow["IID"].ToString();
                    drs = constructorObject.Select(string.Format("OldObjectIID='{0}' AND ObjectType={1}", oldIID, (int)EPackageObjectType.Dashboard));
                    if (drs != null && drs.Length > 0)
                    {
                        boardData.Add(oldIID, drs[0]["NewObjectIID"].ToString().ToUpper());
                    }
                    else
                    {
                        boardData.Add(oldIID, "");
                    }
                }
            }
            return boardData;

        }

        /// <summary>
        /// Works like FindWorkSpaceObjectData but for Chart rows matched against GraphicalChart
        /// records.
        /// </summary>
        private static Dictionary<string, string> FindChartObjectData(DataSet dataSet, DataTable constructorObject)
        {
            Dictionary<string, string> chartData = new Dictionary<string, string>();
            if (dataSet.Tables.Contains("Chart"))
            {
                DataRow[] drs;
                foreach (DataRow dataRow in dataSet.Tables["Chart"].Rows)
                {
                    var oldIID = dataRow["IID"].ToString();
                    drs = constructorObject.Select(string.Format("OldObjectIID='{0}' AND ObjectType={1}", oldIID, (int)EPackageObjectType.GraphicalChart));

                    if (drs != null && drs.Length > 0)
                    {
                        chartData.Add(oldIID, drs[0]["NewObjectIID"].ToString().ToUpper());
                    }
                    else
                    {
                        chartData.Add(oldIID, "");
                    }
                }
            }
            return chartData;

        }

        /// <summary>
        /// Returns true when the IID exists in either the Plugin or the GlobalFilter table. Both
        /// queries always run through the transaction cast to FIDbAccess.
        /// </summary>
        private static bool IsSystemDataSourceorGlobalFilterIID(Guid iid, Zenlanix.Data.FISqlTransaction tran)
        {
            Plugin p = ((FIDbAccess)tran).GetObjectsBySQL<Plugin>("select * from Plugin where IID={0}", iid.ToString()).FirstOrDefault();
            GlobalFilter g = ((FIDbAccess)tran).GetObjectsBySQL<GlobalFilter>("select * from GlobalFilter where IID={0}", iid.ToString()).FirstOrDefault();

            if (p != null || g != null)
            {
                return true;
            }

            return false;
        }

        private static void GetObjectName(DataRow row, ref string oldName, ref string newName)
        {
            // The table name is matched case-insensitively. For an unlisted table, oldName and
            // newName keep the values passed in.
            switch (row.Table.TableName.ToLower())
            {
                case "workspace":
                    newName = Convert.ToString(row["wspname"]);
                    // Without an OldObjectName column, the old name is taken to equal the current
                    // one.
                    if (row.Table.Columns.Contains("OldObjectName"))
                    {
                        oldName = Convert.ToString(row["OldObjectName"]);
                    }
                    else
                    {
                        oldName = newName;
                    }
                    break;
                case "board":
                    newName = Convert.ToString(row["boardname"]);
                    if (row.Table.Columns.Contains("OldObjectName"))
                    {
                        oldName = Convert.ToString(row["OldObjectName"]);
                    }
                    else
                    {
                        oldName = newName;
                    }
                    break;
                case "chart":
                    newName = Convert.ToString(row["chartname"]);
                    if (row.Table.Columns.Contains("OldObjectName"))
                    {
                        oldName = Convert.ToString(row["OldObjectName"]);
                    }
                    else
                    {
                        oldName = newName;
                    }
                    break;
                case "message":
                    newName = Convert.ToString(row["messagetypename"]);
                    if (row.Table.Columns.Contains("OldObjectName"))
                    {
                        oldName = Convert.ToString(row["OldObjectName"]);
                    }
                    else
                    {
                        oldName = newName;
                    }
                    break;
                case "datatable":
                    newName = Convert.ToString(row["datatablename"]);
                    if (row.Table.Columns.Contains("OldObjectName"))
                    {
                        oldName = Convert.ToString(row["OldObjectName"]);
                    }
                    else
                    {
                        oldName = newName;
                    }
                    break;
                case "dataconnection":
                    newName = Convert.ToString(row["connectionname"]);
                    if (row.Table.Columns.Contains("OldObjectName"))
                    {
                        oldName = Convert.ToString(row["OldObjectName"]);
                    }
                    else
                    {
                        oldName = newName;
                    }
                    break;
                case "plugin":
                    newName = Convert.ToString(row["pluginname"]);
                    if (row.Table.Columns.Contains("OldObjectName"))
                    {
                        oldName = Convert.ToString(row["OldObjectName"]);
                    }
                    else
                    {
                        oldName = newName;
                    }
                    break;
                case "globalfilter":
                    newName = Convert.ToString(row["filtername"]);
                    if (row.Table.Columns.Contains("OldObjectName"))
                    {
                        oldName = Convert.ToString(row["OldObjectName"]);
                    }
                    else
                    {
                        oldName = newName;
                    }
                    break;
                case "snapshots":
                    newName = Convert.ToString(row["Name"]);
                    if (row.Table.Columns.Contains("OldObjectName"))
                    {
                        oldName = Convert.ToString(row["OldObjectName"]);
                    }
                    else
                    {
                        oldName = newName;
                    }
                    break;
                case "colorscheme":
                    newName = Convert.ToString(row["Scheme"]);
                    if (row.Table.Columns.Contains("OldObjectName"))
                    {
                        oldName = Convert.ToString(row["OldObjectName"]);
                    }
                    else
                    {
                        oldName = newName;
                    }
                    break;
            }
        }

        /// <summary>
        /// 获取新iid
        /// </summary>
        public static object GetNewIID(string type, object id, IDictionary<string, Guid> mapID)
        {
            // Calls the private overload and drops the flag telling whether the IID was already
            // known.
            bool isOld = true;
            return GetNewIID(type, id, mapID, ref isOld);
        }

        private static object GetNewIID(string type, object id, IDictionary<string, Guid> mapID, ref bool isOld)
        {
            // Values that ToGuid turns into Guid.Empty come back unchanged and are not recorded.
            Guid iid = ToGuid(id);
            if (iid == Guid.Empty)
            {
                return id;
            }

            // Without a type, a fresh Guid is returned on each call and nothing is stored in
            // mapID.
            if (type == null)
            {
                return Guid.NewGuid();
            }

            // Keying by type and IID lets the same old IID get different new IIDs under different
            // types. The first call for "Chart."+iid stores a new Guid and sets isOld to false;
            // later calls with that key return the same Guid with isOld true.
            string key = type + "." + iid;
            Guid value;
            isOld = mapID.TryGetValue(key, out value);
            if (!isOld)
            {
                value = Guid.NewGuid();
                mapID.Add(key, value);
            }

            return value;
        }

        /// <summary>
        /// Keeps only the low 16 bits, so 0x00030002 yields 2.
        /// </summary>
        private static EDrilldownSrc GetDrillDownSrc(int type)
        {
            return (EDrilldownSrc)(type & 0xFFFF);
        }
    }
}
