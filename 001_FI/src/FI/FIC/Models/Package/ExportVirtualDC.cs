/*
 * Moves virtual data connections between systems through package DataSets. GetExportData bundles
 * the VirtualRelative rows with the data connection rows they point to through ActualDCIID. Import
 * reads that same pair of tables back, rewrites connection strings of virtual connections that
 * already have an import mapping, and returns the names of the rest. CheckDCIsVirtual and
 * DeleteVirtualDC query and remove VirtualDC rows directly.
 */
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FI.FIC.Models.Package
{
    public class ExportVirtualDC : ManagerBase
    {
        #region Export
        public static DataSet GetExportData(DataTable table, FISqlTransaction tran)
        {
            DataSet dspackage = new DataSet();
            // Import finds the relation table by this exact name, so the two must stay in step.
            table.TableName = "VirtualRelative";
            // Collects the ActualDCIID values and turns them into a SQL filter. It then loads
            // those connections' rows within tran and copies them into the new DataSet, which
            // gives Import its DataConnection table.
            ExtendedPackage.TransferTable(ExtendedPackage.GetDataConnectionObjectData(ExtendedPackage.ConvertToSqlFilterType(ExtendedPackage.FindIIDCollection(table, "ActualDCIID")), tran), dspackage);
            // A DataTable can belong to only one DataSet, so Add throws if the caller's table is
            // already held by another one.
            dspackage.Tables.Add(table);
            return dspackage;
        }

        public static bool CheckDCIsVirtual(string DcIID)
        {
            var countObj = ManagerBase.FICDbAccess.GetRC1BySQL("select count(*) from VirtualDC where DataConntionIID={0}", DcIID);
            // A result that is not a boxed int, such as null, counts as not virtual; any positive
            // count means true.
            if (countObj is int && (int)countObj > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static void DeleteVirtualDC(string iid, Zenlanix.Data.FIDbAccess tran = null)
        {
            if (FICUtility.StringIsNullOrGuidEmpty(iid))
            {
                throw new ArgumentNullException("iid");
            }
            // With no transaction given, the delete runs on the shared FICDbAccess rather than
            // inside a caller's transaction.
            if (tran == null)
            {
                tran = FICDbAccess;
            }
            tran.ExecSQL("delete from VirtualDC where IID={0}", iid);
        }
        #endregion
        #region Import
        public static List<string> Import(DataSet dataSet, PackageInfo package)
        {
            //在虚拟连接的导出配置包中提取出连接字符串
            int index = dataSet.Tables.IndexOf("DataConnection");
            if (index < 0)
            {
                throw new Zenlanix.FIException(1694660657u, "The incorrect file of virtual data connection.", null);
            }
            DataTable table = dataSet.Tables[index];
            // Keys are lowercased IIDs, so the ActualDCIID lookup below matches whatever the
            // letter case in either table.
            Dictionary<string, string> mapConStr = new Dictionary<string, string>();
            int colIndex = table.Columns.IndexOf("IID");
            int colConStr = table.Columns.IndexOf("ConnectionString");
            foreach (DataRow row in table.Rows)
            {
                mapConStr[Convert.ToString(row[colIndex]).ToLower()] = row[colConStr].ToString();
            }

            index = dataSet.Tables.IndexOf("VirtualRelative");
            if (index < 0)
            {
                throw new Zenlanix.FIException(1694660657u, "The incorrect file of virtual data connection.", null);
            }
            table = dataSet.Tables[index];

            PackageManager ex = new PackageManager();
            // The package info is saved before any row is examined, so it stays saved even when
            // every row ends up in the returned list.
            ex.SaveExportDCPackageInfo(package);

            // Maps an old object IID from the package to the IID recorded for it on import, scoped
            // to the package's constructor and the VirtualDC type.
            string sql = "select NewObjectIID from constructorObject where constructor={0} and ObjectType={1} and OldObjectIID={2}";

            int newIndex, actualIndex, nameIndex;
            newIndex = table.Columns.IndexOf("VirtualDCIID"); //OldObjectIID  旧对象的IID
            actualIndex = table.Columns.IndexOf("ActualDCIID");
            nameIndex = table.Columns.IndexOf("VirtualDCName");

            List<string> collisionNames = new List<string>();

            foreach (DataRow row in table.Rows)
            {
                // row[newIndex] is the virtual connection's IID as exported; a null result means
                // no mapping exists for it.
                object newDCIIDObj = ManagerBase.FICDbAccess.GetRC1BySQL(sql, package.Contructor, BusinessObjectType.VirtualDC, row[newIndex]);
                if (newDCIIDObj != null)
                {
                    //覆盖冲突生成的IID
                    DataConnectionStructure actualDC = DataConnectionManager.GetDataConnecionStructrue(newDCIIDObj.ToString(), false);
                    string conStr;
                    // The connection loaded is the one under the mapped new IID, while its
                    // connection string comes from the exported actual connection found through
                    // ActualDCIID.
                    if (actualDC != null && mapConStr.TryGetValue(Convert.ToString(row[actualIndex]).ToLower(), out conStr))
                    {
                        DCConnectionString oldDCConectionInfo = DataTableSecurity.GetDCConnectionStringInfo(conStr);
                        // When the packaged string yields no DCConnectionString, it is stored as
                        // it stands. Otherwise the target is decrypted, given the parsed
                        // ConnectionString and encrypted again before the update.
                        if (oldDCConectionInfo == null)
                        {
                            actualDC.ConnectionString = conStr;
                        }
                        else
                        {
                            DataTableSecurity.DecryptDataConnection(actualDC);
                            actualDC.ConnectionString = oldDCConectionInfo.ConnectionString;
                            DataTableSecurity.EncryptDataConnection(actualDC);
                        }
                        DataConnectionManager.UpdateDataConnectionString(actualDC.ConnectionString, actualDC.IID);
                        continue;
                    }
                }
                // Rows with no mapping, no loaded connection or no matching exported string are
                // reported by name; updated rows skip this through continue.
                collisionNames.Add(row[nameIndex].ToString());
            }

            return collisionNames;
        }

        #endregion
    }
}
