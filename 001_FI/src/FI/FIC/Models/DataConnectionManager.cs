/*
 * Lists, reads, saves and deletes data connections. Connections come from two places: rows in the
 * DataConnection table (with companion ExtendedDC, ExtendedDCLogin and EmbedExtendedDataConnection
 * rows), and host-defined entries from FICHostEnvironment.GetSpecialDatabaseConnections, whose
 * IIDs start with HostSpecialDCIIDPrefix. For a handful of fixed IIDs, the stored connection
 * string is replaced by one taken from FRSParam, FICParams or the host, either in full
 * (setConnectionStr) or with the password masked (setEncryptConnectionStr). Each public write
 * method opens and commits its own transaction when given a null transaction; otherwise it runs
 * its tran_ worker inside the caller's transaction. Every save first goes through CheckBeforeSave,
 * which rebuilds and encrypts the connection string from DetailProperties and then validates the
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using Zenlanix.Data;
using System.Web.Script.Serialization;
using System.Web;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Models
{
    /// <summary>
    /// All members are static. Database access goes through ManagerBase's FICDbAccess and
    /// BeginFICDbTransaction.
    /// </summary>
    public class DataConnectionManager : ManagerBase

    {
        /// <summary>
        /// Fixed IIDs of built-in rows. setConnectionStr and setEncryptConnectionStr compare
        /// against them ignoring case. GetDataConnections compares CacheDatabaseIID with plain
        /// string equality, so there the case must match exactly.
        /// </summary>
        private const string CacheDatabaseIID = "00000000-0000-0000-0000-000000000001";
        private const string ReportServerIID = "00000000-0000-0000-0000-000000000003";
        private const string ExternalDCIID = "00000000-0000-0000-0000-000000000004";
        private const string FrsFTGCacheDCIID = "00000000-0000-0000-0000-000000000005";
        private const string FrsDataDCIID = "00000000-0000-0000-0000-000000000006";
        private const string ExtDbDCIID = "00000000-0000-0000-0000-000000000007";
        private const string UserAgentDCIID = "00000000-0000-0000-0000-000000001000";
        private const string FrsRepositoryInterface = "76640D29-9ED7-4750-9A63-16CCFA89A0D9";
        /// <summary>
        /// Any IID that begins with this prefix is looked up in the host's special connection list
        /// instead of, or after, the DataConnection table.
        /// </summary>
        private const string HostSpecialDCIIDPrefix = "10000000-0000-0000-0000-";

        /// <summary>
        /// Error codes thrown through FIError.Exception or passed to ErrorManager.AnalyzeException
        /// as the fallback code for this manager.
        /// </summary>
        private const uint DataConnectionErrorCode = 1694658560u;
        private const uint RepositoryErrorCode = 1694658568u;
        private const uint DataConnectionNameRequiredCode = 1694658698u;
        private const uint DataConnectionNameDuplicateCode = 1694658699u;
        private const uint DataConnectionIsUsedCode = 1694658700u;

        /// <summary>
        /// Host-special keys never reach the database; they are built from host configuration and
        /// carry the host's real connection string. Other keys read the first matching row through
        /// db (FICDbAccess when db is null), and setConnectionStr then swaps in a configured string
        /// for the fixed IIDs. The result is null when nothing matches. key must not be null,
        /// because IsHostSpecialDC calls StartsWith on it.
        /// </summary>
        public static FDataConnection GetDataConnection(string key, FIDbAccess db = null)
        {
            if (db == null)
            {
                db = FICDbAccess;
            }
            FDataConnection item;
            if (DataConnectionManager.IsHostSpecialDC(key))
            {
                item = DataConnectionManager.GetSpecialDCByIID(key);
            }
            else
            {
                item = db.GetObjectsBySQL<FDataConnection>("select * from DataConnection where IID={0}", key).FirstOrDefault();
                DataConnectionManager.setConnectionStr(item);
            } 
            return item;
        }


        /// <summary>
        /// A table row takes priority; a host-special key is looked up only when no row exists. For
        /// a row, the string unwrapped by GetDCConnectionStringInfo is parsed into
        /// DetailProperties, and then type-specific extras are loaded. HideConnectionString
        /// replaces the returned string with a mask. Otherwise setConnectionStr may overwrite it
        /// with a configured value for the fixed IIDs.
        /// </summary>
        public static DataConnectionStructure GetDataConnecionStructrue(string key, bool HideConnectionString = false)
        {
            DataConnectionStructure dataConection = FICDbAccess.GetObjectsBySQL<DataConnectionStructure>("select * from DataConnection where IID={0}", key).FirstOrDefault();
            if (dataConection != null)
            {
                string connectionString = dataConection.ConnectionString;
                // Special DCs are parsed from an empty string, so none of their DetailProperties
                // come from the stored text.
                if (!dataConection.IsSpecialDC)
                {
                    connectionString = DataTableSecurity.GetDCConnectionStringInfo(dataConection.ConnectionString).ConnectionString;
                }
                else
                {
                    connectionString = "";
                }
                dataConection.DetailProperties = DataTableSecurity.AnalysisConnectionString(dataConection.ConnectionType, connectionString);

                if (dataConection.ConnectionType == DataConnectionType.External)
                {
                    // Only the first ExtendedDC row for the connection and the first login row
                    // under it are used. When a row is missing, ExtendedInfo or LoginInfo stays
                    // null, and the deserialization is skipped.
                    dataConection.ExtendedInfo = FICDbAccess.GetObjectsBySQL<ExtendedDataConnection>("select * from ExtendedDC where DataConntionIID={0}", dataConection.IID).FirstOrDefault();
                    if (dataConection.ExtendedInfo != null)
                    {
                        dataConection.ExtendedInfo.LoginInfo = FICDbAccess.GetObjectsBySQL<ExtendedDataConnectionLogin>("select * from ExtendedDCLogin where EDCIID={0}", dataConection.ExtendedInfo.IID).FirstOrDefault();
                        if (dataConection.ExtendedInfo.LoginInfo != null)
                        {
                            JavaScriptSerializer js = new JavaScriptSerializer();
                            dataConection.ExtendedInfo.LoginInfo.ClientKVValues = js.Deserialize<FICDictionaryEntry[]>(dataConection.ExtendedInfo.LoginInfo.KVValue);
                        }
                    };
                }
                else if (dataConection.ConnectionType == DataConnectionType.Custom)
                {
                    dataConection.EmbedExtended = FICDbAccess.GetObjectsBySQL<EmbedExtendedDataConnection>("select * from EmbedExtendedDataConnection where IID={0}", dataConection.EmbedExtendedIID).FirstOrDefault();
                }
                else if (dataConection.ConnectionType == DataConnectionType.MSSQL)
                {
                    // This is a case-sensitive substring search on the unwrapped string, so the
                    // flag is set only when the text matches this exact casing. MSSQLReadOnly is
                    // otherwise left at its loaded value.
                    if (connectionString.IndexOf("ApplicationIntent=ReadOnly")>=0)
                        dataConection.MSSQLReadOnly = 1;
                }
                if(HideConnectionString)
                {
                    dataConection.ConnectionString = "******" ;
                }
                else
                {
                    setConnectionStr(dataConection);
                }

            }
            else if (DataConnectionManager.IsHostSpecialDC(key))
            {
                dataConection = new DataConnectionStructure();

                SpecialDatabaseConnectionInfo[] dcinfos = FICHostEnvironment.GetSpecialDatabaseConnections();
                if (dcinfos != null)
                {
                    SpecialDatabaseConnectionInfo di = dcinfos.Where(t => t.ID.Equals(key, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                    if (di != null)
                    {
                        dataConection.IID = di.ID;
                        dataConection.ConnectionName = di.DisplayName;
                        dataConection.ConnectionType = (DataConnectionType)DataConnectionManager.HostSpecialDCType(di.DatabaseType);
                        dataConection.ConnectionString = di.ConnectionString;
                    }
                }
                else
                {
                    return null;
                }
            }

            return dataConection;
        }
        /// <summary>
        /// Upper-cases the host's type name and maps it to a DataConnectionType. Unknown names fall
        /// back to MSSQL: "oracle" gives Oracle, while "DB2" gives MSSQL. type must not be null.
        /// </summary>
        private static int HostSpecialDCType(string type)
        {
            switch (type.ToUpper())
            {
                case "MSSQL":
                    return (int)DataConnectionType.MSSQL;
                case "ORACLE":
                    return (int)DataConnectionType.Oracle;
                case "ODBC":
                    return (int)DataConnectionType.ODBC;
                default:
                    return (int)DataConnectionType.MSSQL;
            }
        }
        /// <summary>
        /// Checks the fixed IIDs in order, ignoring case, and overwrites ConnectionString with the
        /// matching configured value. A host-special IID takes the host entry's string when one is
        /// found. Any other IID, including CacheDatabaseIID, keeps its current string. A null item
        /// or a null IID leaves everything unchanged.
        /// </summary>
        private static void setConnectionStr(FDataConnection tempItem)
        {
            if (tempItem == null)
            {
                return;
            }
            if (tempItem.IID != null)
            {
                if (tempItem.IID.Equals(ReportServerIID, StringComparison.OrdinalIgnoreCase))
                {
                    tempItem.ConnectionString = FRSParam.FRSReportServiceURL;
                }
                else if (tempItem.IID.Equals(ExternalDCIID, StringComparison.OrdinalIgnoreCase))
                {
                    tempItem.ConnectionString = FICHostEnvironment.FIExternalDBConnectionString;
                }
                else if (tempItem.IID.Equals(FrsFTGCacheDCIID, StringComparison.OrdinalIgnoreCase))
                {
                    tempItem.ConnectionString = FICHostEnvironment.FrsDbConnectionString;
                }
                else if (tempItem.IID.Equals(FrsDataDCIID, StringComparison.OrdinalIgnoreCase))
                {
                    tempItem.ConnectionString = FRSParam.FrsDataDbConnectionString;
                }
                else if (tempItem.IID.Equals(ExtDbDCIID, StringComparison.OrdinalIgnoreCase))
                {
                    tempItem.ConnectionString = FICParams.FICExtDbConnectionString;
                }
                else if (tempItem.IID.Equals(UserAgentDCIID, StringComparison.OrdinalIgnoreCase))
                {
                    tempItem.ConnectionString = FICParams.AgentDbConnectionString;
                }
                else if (DataConnectionManager.IsHostSpecialDC(tempItem.IID))
                {
                    SpecialDatabaseConnectionInfo[] dcinfos = FICHostEnvironment.GetSpecialDatabaseConnections();
                    if (dcinfos != null)
                    {
                        SpecialDatabaseConnectionInfo di = dcinfos.Where(t => t.ID.Equals(tempItem.IID, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                        if (di != null)
                        {
                            tempItem.ConnectionString = di.ConnectionString;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// StartsWith with a culture-sensitive, case-sensitive comparison; the prefix holds only
        /// digits and dashes, so case plays no part.
        /// </summary>
        private static bool IsHostSpecialDC(string iid)
        {
            return iid.StartsWith(HostSpecialDCIIDPrefix);
        }
        /// <summary>
        /// 取数据库连接CST的方法
        /// </summary>
        /// <param name="useriid">用户IID</param>
        /// <returns></returns>
        public static List<FDataConnectionDefines> GetDataConnections(string useriid)
        {
            // Builds the connection list for a user: host-special entries first, then filtered
            // rows from GetDataConnectionList, each annotated with secrecy flags and whether
            // something references it. Connection strings are cleared before return. Any exception
            // is rethrown through ErrorManager.AnalyzeException with DataConnectionErrorCode as
            // the fallback.
            List<FDataConnectionDefines> result = new List<FDataConnectionDefines>();
            try
            {
                //DataConnectionList
                HashSet<string> set = new HashSet<string>();
                // These are the IIDs of connections used by data tables or by plugin data tables;
                // UNION removes duplicates. The same two sources drive CheckBeforeDelete and
                // GetDependencysByDCId.
                string sql = @"
select distinct ConnectionID from datatable
union
select pdt.ConnectionIID from Plugin as p
inner join PluginDataTable as pdt on p.DataTableIID=pdt.IID and p.DataTableIID is not null";
                DataTable dt = FICDbAccess.GetDataTableBySQL(sql);
                foreach (DataRow r in dt.Rows)
                {
                    // A DBNull value passes this null check and adds an empty string. No non-empty
                    // IID matches that entry. Upper-casing lets the later Contains test ignore
                    // case.
                    if (r[0] != null)
                    {
                        set.Add(r[0].ToString().ToUpper());
                    }
                }

                // InitSpecialDC fills result before the database rows are added, so host entries
                // come first in the returned list.
                dt = DataConnectionManager.GetDataConnectionList(useriid);
                //从IIS的配置Web.config获取数据库连接
                DataConnectionManager.InitSpecialDC(result, set);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // GetUserByIID(useriid) is dereferenced here, so when rows exist the user must
                    // resolve on the host.
                    string uzone = FICUtility.GetUserTimeZone(FICHostEnvironment.GetUserByIID(useriid).UserTimeZone);
                    foreach (DataRow dr in dt.Rows)
                    {
                        FDataConnectionDefines dc = new FDataConnectionDefines
                        {
                            IID = FIDbAccess.GetFieldString(dr["IID"], string.Empty),
                            ConnectionName = FIDbAccess.GetFieldString(dr["ConnectionName"], string.Empty),
                            ConnectionString = FIDbAccess.GetFieldString(dr["ConnectionString"], string.Empty),
                            Description = FIDbAccess.GetFieldString(dr["Description"], string.Empty),
                            Creater = FIDbAccess.GetFieldString(dr["Creater"], string.Empty),
                            CreateTime = FIDbAccess.GetFieldDateTime(dr["CreateTime"], DateTime.MinValue),
                            CreateTimeDisplay = FIDbAccess.GetFieldDateTime(dr["CreateTime"], DateTime.MinValue).ToString("M/d/yyyy h:mm:ss tt"),
                            ModifyTime = FIDbAccess.GetFieldDateTime(dr["ModifyTime"], DateTime.MinValue),
                            ModifyUser = FIDbAccess.GetFieldString(dr["ModifyUser"], string.Empty),
                            ConnectionType = (DataConnectionType)FIDbAccess.GetFieldInt(dr["ConnectionType"], 0),
                            EmbedExtendedIID = FIDbAccess.GetFieldString(dr["EmbedExtendedIID"], string.Empty),
                        };
                        // CreateTime and ModifyTime are converted to the user's zone. The
                        // CreateTimeDisplay set from the raw value in the initializer is
                        // overwritten with the converted time.
                        DateTime udt = FICUtility.GetUserDisplayDateTime(uzone, dc.CreateTime, false);
                        dc.CreateTimeDisplay = udt.ToString("M/d/yyyy h:mm:ss tt");
                        dc.CreateTime = udt;
                        udt = FICUtility.GetUserDisplayDateTime(uzone, dc.ModifyTime, false);
                        dc.ModifyTime = udt;
                        dc.Userid = dc.Creater;
                        dc.UserName = UserManager.GetUserNameByIID(dc.Creater);
                        // 去除FRS数据库连接
                        if (!string.IsNullOrEmpty(dc.IID) && dc.IID != CacheDatabaseIID)
                        {
                            // A row is hidden only when all three hold: FRS is not installed, the
                            // type is Custom, and the upper-cased EmbedExtendedIID equals
                            // FrsRepositoryInterface.
                            if (FICHostEnvironment.FRSInstalled || dc.ConnectionType != DataConnectionType.Custom ||
                            !(dc.EmbedExtendedIID.ToUpper() == FrsRepositoryInterface))
                            {
                                // The row with this IID has its string blanked before parsing, so
                                // its PulishType and PackageID come from an empty string.
                                if (dc.IID == "00000000-0000-0000-0000-000000001000")
                                {
                                    dc.ConnectionString = "";
                                }
                                DCConnectionString dcs = DataTableSecurity.GetDCConnectionStringInfo(dc.ConnectionString);
                                dc.PulishType = dcs.PublishType;
                                dc.PackageID = dcs.PackageID;

                                // ClientSecretType ends up 0 exactly when SecretType is 1. Special
                                // and repository-interface connections get SecretType 0 and
                                // ClientSecretType 1. Packaged connections (PackageID set and not
                                // the empty Guid) copy SecretType. Everything else gets SecretType
                                // 1 and ClientSecretType 0. For example, a package with SecretType
                                // 2 yields 2 and 1, and ProtectedDC becomes "No".
                                if (dc.IsSpecialDC || dc.EmbedExtendedIID.ToUpper() == FrsRepositoryInterface)
                                {
                                    dc.SecretType = 0;
                                    dc.ClientSecretType = 1;
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(dcs.PackageID) && !dcs.PackageID.Equals(Guid.Empty.ToString()))
                                    {
                                        //扩展维度里面不存储PackageID
                                        dc.SecretType = dcs.SecretType;
                                        if (dcs.SecretType == 1)
                                        { dc.ClientSecretType = 0; }
                                        else
                                        {
                                            dc.ClientSecretType = 1;
                                           
                                        }
                                    }
                                    else
                                    {
                                        dc.SecretType = 1;
                                        dc.ClientSecretType = 0;
                                    }
                                }
                                // Refences matches against the upper-cased IIDs gathered at the
                                // start of the method.
                                dc.Refences = set.Contains(dc.IID.ToUpper());
                                dc.IsPackage = !string.IsNullOrEmpty(dc.PackageID) && dc.PackageID != Guid.Empty.ToString();
                                dc.ProtectedDC = dc.SecretType == 0 ? "Yes" : "No";
                                dc.ConnectionTypeStr = DataConnectionManager.GetDCLevelString(dc.ConnectionType);
                                // The string is dropped before the item is added, so only the
                                // values derived from it (PulishType and PackageID) reach the
                                // caller.
                                dc.ConnectionString = null;
                                result.Add(dc);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ErrorManager.AnalyzeException(ObjectCommon.GetExceptionCode(ex), DataConnectionErrorCode, ex);
            }
            return result;
        }
        /// <summary>
        /// Appends one entry per host connection, with no connection string and InternalLevel 1.
        /// Each entry is marked protected (SecretType 0, ClientSecretType 1), stamped with the
        /// current time, and has Refences taken from the referenced-IID set. Nothing is added when
        /// the host has no list.
        /// </summary>
        private static void InitSpecialDC(List<FDataConnectionDefines> result, HashSet<string> set)
        {
            SpecialDatabaseConnectionInfo[] dcinfos = FICHostEnvironment.GetSpecialDatabaseConnections();
            if (dcinfos != null)
            {
                foreach (SpecialDatabaseConnectionInfo di in dcinfos)
                {
                    FDataConnectionDefines dc = new FDataConnectionDefines();
                    dc.ConnectionName = di.DisplayName;
                    dc.ConnectionString = null;
                    dc.ConnectionType = (DataConnectionType)DataConnectionManager.HostSpecialDCType(di.DatabaseType);
                    dc.ConnectionTypeStr = GetDCLevelString(dc.ConnectionType);
                    dc.IID = di.ID;
                    dc.InternalLevel = 1;
                    dc.MSSQLReadOnly = 0;
                    dc.SecretType = 0;
                    dc.ClientSecretType = 1;
                    dc.CreateTime = DateTime.Now;
                    dc.CreateTimeDisplay = FIDbAccess.GetFieldDateTime(dc.CreateTime, DateTime.MinValue).ToString("M/d/yyyy h:mm:ss tt");
                    dc.ProtectedDC = "Yes";
                    dc.Refences = set.Contains(dc.IID.ToUpper());
                    result.Add(dc);
                }
            }
        }
        /// <summary>
        /// Inserts at index 0, 1, 2 and so on, so host entries land at the front of result in host
        /// order, ahead of any rows already in it; GetDataConnectionsInDTM relies on this. The
        /// connection string is shown only as a mask.
        /// </summary>
        private static void InitSpecialDC(List<FDataConnection> result)
        {
            SpecialDatabaseConnectionInfo[] dcinfos = FICHostEnvironment.GetSpecialDatabaseConnections();
            if (dcinfos != null)
            {
                int index = 0;
                foreach (SpecialDatabaseConnectionInfo di in dcinfos)
                {
                    FDataConnection dc = new FDataConnection();
                    dc.ConnectionName = di.DisplayName;
                    dc.ConnectionType = (DataConnectionType)DataConnectionManager.HostSpecialDCType(di.DatabaseType);
                    dc.IID = di.ID;
                    dc.InternalLevel = 1;
                    dc.MSSQLReadOnly = 0;
                    dc.SecretType = 0;
                    dc.CreateTime = DateTime.Now;
                    dc.ConnectionString = "******";
                    dc.CreateTimeDisplay = FIDbAccess.GetFieldDateTime(dc.CreateTime, DateTime.MinValue).ToString("M/d/yyyy h:mm:ss tt");
                    result.Insert(index, dc);
                    index++;
                }
            }
        }
        /// <summary>
        /// A case-insensitive linear search. Unlike both InitSpecialDC overloads, this returns the
        /// host's real connection string. The result is null when there is no list or no match.
        /// </summary>
        private static FDataConnection GetSpecialDCByIID(string iid)
        {
            SpecialDatabaseConnectionInfo[] dcinfos = FICHostEnvironment.GetSpecialDatabaseConnections();
            if (dcinfos != null)
            {
                foreach (SpecialDatabaseConnectionInfo di in dcinfos)
                {
                    if (di.ID.Equals(iid, StringComparison.OrdinalIgnoreCase))
                    {
                        return new FDataConnection()
                        {
                            ConnectionName = di.DisplayName,
                            ConnectionType = (DataConnectionType)DataConnectionManager.HostSpecialDCType(di.DatabaseType),
                            IID = di.ID,
                            InternalLevel = 1,
                            MSSQLReadOnly = 0,
                            SecretType = 0,
                            ConnectionString = di.ConnectionString
                        };
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Display name of the type. Types without a case here, such as OLEDB, give an empty
        /// string.
        /// </summary>
        private static string GetDCLevelString(DataConnectionType dataConnectionType)
        {
            string info = "";
            switch (dataConnectionType)
            {
                case DataConnectionType.MSSQL:
                    info = "MSSQL";
                    break;
                case DataConnectionType.ODBC:
                    info = "ODBC";
                    break;
                case DataConnectionType.SQLAnywhere:
                    info = "SQLAnywhere";
                    break;
                case DataConnectionType.Oracle:
                    info = "Oracle";
                    break;
                case DataConnectionType.External:
                    info = "External";
                    break;
                case DataConnectionType.Custom:
                    info = "Custom";
                    break;
                case DataConnectionType.Connector:
                    info = "Connector";
                    break;
            }
            return info;
        }
        /// <summary>
        /// Builds the WHERE text. An unknown user gets " And 1=2 ", so no rows come back. An admin
        /// or super admin has useriid reset to the empty Guid, which drops the creator filter.
        /// Anyone else sees only the rows they created. The InternalLevel filter depends separately
        /// on UserType not being ADMIN. useriid is always passed as the {0} argument, even when the
        /// SQL has no placeholder.
        /// </summary>
        private static DataTable GetDataConnectionList(string useriid)
        {
            
            string sql = "";
            string strWHERE = "";
            string strWHERE_0 = "";
            UserItem user = UserManager.GetUser(useriid);
            if (user == null)
            {
                strWHERE_0 = " And 1=2 ";
            }
            else if (user.UserIsAdminOrSuperAdmin)
            {
                useriid =Guid.Empty.ToString();
            }
            if (!Guid.Empty.ToString().Equals(useriid))
            {
                strWHERE = " And a.Creater={0}";
            }
            if (user != null)
            {
                if (user.UserType != Contracts.DataObjects.Enumeration.FICUserTypes.ADMIN)
                {
                    strWHERE += " And a.InternalLevel<>1 ";
                }
            }

            sql = "select a.* from DataConnection a where 1=1 " + strWHERE + strWHERE_0 + " order by a.ConnectionName";
            return FICDbAccess.GetDataTableBySQL(sql, useriid);
        }

        /// <summary>
        /// Returns the host entries, with masked strings, followed by the database rows whose type
        /// is one of the listed relational kinds; External and Custom rows are dropped. Database
        /// rows carry only IID, name and type. When the user is not found, the unfiltered query is
        /// used, so InternalLevel 1 rows are included.
        /// </summary>
        public static FDataConnection[] GetDataConnectionListByUser(string userIID)
        {
            try
            {
                List<FDataConnection> result = new List<FDataConnection>();
                string sql;
                UserItem user = UserManager.GetUser(userIID);
                if (user != null && user.UserType != Contracts.DataObjects.Enumeration.FICUserTypes.ADMIN)
                {
                    sql = "select a.*,b.UserID,b.UserName from DataConnection a left join Users b on a.Creater=b.IID  where a.IID not in ('" + CacheDatabaseIID + "') and a.InternalLevel<>1 order by a.ConnectionName ";
                }
                else
                {
                    sql = "select a.*,b.UserID,b.UserName from DataConnection a left join Users b on a.Creater=b.IID  where a.IID not in ('" + CacheDatabaseIID + "') order by a.ConnectionName ";
                }

                DataTable list = FICDbAccess.GetDataTableBySQL(sql);
                DataConnectionManager.InitSpecialDC(result);
                foreach (DataRow dr in list.Rows)
                {
                    // Get Data
                    FDataConnection DC = new FDataConnection();
                    DC.IID = FIDbAccess.GetFieldString(dr["IID"], string.Empty);
                    DC.ConnectionName = FIDbAccess.GetFieldString(dr["ConnectionName"], string.Empty);
                    DC.ConnectionType = (DataConnectionType)FIDbAccess.GetFieldInt(dr["ConnectionType"], 0);
                    if (DC.ConnectionType == DataConnectionType.MSSQL
                        || DC.ConnectionType == DataConnectionType.Oracle
                        || DC.ConnectionType == DataConnectionType.ODBC
                        || DC.ConnectionType == DataConnectionType.OLEDB
                        || DC.ConnectionType == DataConnectionType.SQLAnywhere
                        || DC.ConnectionType == DataConnectionType.Connector
                        )
                    { result.Add(DC); }
                }
                return result.ToArray();
            }
            catch (Exception ex)
            {
                throw ErrorManager.AnalyzeException(ObjectCommon.GetExceptionCode(ex), DataConnectionErrorCode, ex);
            }
        }

        /// <summary>
        /// An upsert by IID. It counts existing rows, then calls UpdateDataConnection or
        /// AddDataConnection with a null transaction, so each of those opens and commits its own
        /// transaction.
        /// </summary>
        public static void SaveDataConnection(DataConnectionStructure entity)
        {
            string sql = "select count(*) from DataConnection where IID={0}";
            int rc = FIDbAccess.GetFieldInt(FICDbAccess.GetRC1BySQL(sql, entity.IID), 0);
            if (rc > 0)
            { DataConnectionManager.UpdateDataConnection(null, entity); }
            else
            { DataConnectionManager.AddDataConnection(null, entity); }
        }

        /// <summary>
        /// Writes dcs exactly as given, without CheckBeforeSave, so no rebuilding, encryption or
        /// name checks take place. The change runs in its own transaction and is committed at once.
        /// </summary>
        public static void UpdateDataConnectionString(string dcs, string dcIID)
        {
            using (FISqlTransaction stran = DataConnectionManager.BeginFICDbTransaction())
            {
                stran.ExecSQL("update DataConnection set ConnectionString={0} where IID={1}", dcs, dcIID);
                stran.Commit();
            }
        }

        /// <summary>
        /// With a null tran, the method calls itself with a new transaction, takes the else branch,
        /// and commits afterwards. If the worker throws, Commit is not reached before the using
        /// block disposes the transaction.
        /// </summary>
        public static void AddDataConnection(FIDbTransaction tran, DataConnectionStructure entity)
        {
            if (tran == null)
            {
                using (FISqlTransaction stran = DataConnectionManager.BeginFICDbTransaction())
                {
                    AddDataConnection(stran, entity);
                    stran.Commit();
                }
            }
            else
            {
                tran_AddDataConnection(tran, entity);
            }
        }

        /// <summary>
        /// CheckBeforeSave must run first: it sets the timestamps and the encrypted
        /// ConnectionString that the insert stores, and it throws on an empty or duplicate name
        /// before anything is written. The main row is inserted before the extended rows.
        /// </summary>
        private static void tran_AddDataConnection(FIDbTransaction tran, DataConnectionStructure entity)
        {
            CheckBeforeSave(entity);
            tran.ExecSQL("insert into DataConnection(IID,ConnectionName,Description,ConnectionString,Creater,CreateTime,ModifyTime,ModifyUser,ConnectionType,EmbedExtendedIID,InternalLevel) values({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10})", entity.IID, entity.ConnectionName, entity.Description, entity.ConnectionString, entity.Creater, entity.CreateTime, entity.ModifyTime, entity.ModifyUser, entity.ConnectionType, entity.EmbedExtendedIID, entity.InternalLevel);
            AddExtendedDC(tran, entity);
        }

        /// <summary>
        /// Acts only for External connections that carry ExtendedInfo. New GUIDs are generated on
        /// every call, so an update, which deletes and re-adds these rows, gives them fresh IIDs.
        /// The login row is inserted before the ExtendedDC row it points to.
        /// </summary>
        private static void AddExtendedDC(FIDbTransaction tran, DataConnectionStructure entity)
        {
            if (entity.ConnectionType == DataConnectionType.External && entity.ExtendedInfo != null)
            {
                entity.ExtendedInfo.DataConnectionIID = entity.IID.ToString();
                entity.ExtendedInfo.IID = Guid.NewGuid().ToString();
                if (entity.ExtendedInfo.LoginInfo != null)
                {
                    entity.ExtendedInfo.LoginInfo.EDCIID = entity.ExtendedInfo.IID;
                    entity.ExtendedInfo.LoginInfo.IID = Guid.NewGuid().ToString();
                    JavaScriptSerializer js = new JavaScriptSerializer();
                    // ClientKVValues is stored as a JSON string in KVValue.
                    // GetDataConnecionStructrue reverses this with Deserialize into
                    // ZALVITRADictionaryEntry[].
                    entity.ExtendedInfo.LoginInfo.KVValue = js.Serialize(entity.ExtendedInfo.LoginInfo.ClientKVValues);
                    tran.ExecSQL("insert into ExtendedDCLogin(IID,EDCIID,KVValue,URL) values({0},{1},{2},{3})", entity.ExtendedInfo.LoginInfo.IID, entity.ExtendedInfo.LoginInfo.EDCIID, entity.ExtendedInfo.LoginInfo.KVValue, entity.ExtendedInfo.LoginInfo.URL);
                };
                tran.ExecSQL("insert into ExtendedDC(IID,DataConntionIID,IsCAAuthentication,LoginType) values({0},{1},{2},{3})", entity.ExtendedInfo.IID, entity.ExtendedInfo.DataConnectionIID, entity.ExtendedInfo.IsCAAuthentication, entity.ExtendedInfo.LoginType);
            }
        }

        /// <summary>
        /// Mutates entity before validating it. CreateTime defaults to now when unset, ModifyTime
        /// is always set to now, and ConnectionString is rebuilt from DetailProperties and then
        /// encrypted. An entity rejected for its name has therefore already been altered. The
        /// duplicate check excludes the entity's own IID, so keeping the current name passes. The
        /// check reads through FICDbAccess, not through any caller's transaction.
        /// </summary>
        private static void CheckBeforeSave(DataConnectionStructure entity)
        {
            if (entity.CreateTime.Equals(DateTime.MinValue))
            {
                entity.CreateTime = DateTime.Now;
            }
            entity.ModifyTime = DateTime.Now;
            if (entity.ConnectionType == DataConnectionType.MSSQL)
            {
                // The read-only flag is copied into DetailProperties only when MSSQLReadOnly is 1.
                // A value of 0 leaves whatever DetailProperties already holds.
                if (entity.MSSQLReadOnly == 1)
                {
                    entity.DetailProperties.MSSQLReadOnly = true;
                }
            }
            entity.ConnectionString = DataTableSecurity.CreateConnectionString(entity.ConnectionType, entity.DetailProperties);
            DataTableSecurity.EncryptDataConnection(entity);

            if (String.IsNullOrEmpty(entity.ConnectionName))
            {
                throw FIError.Exception(DataConnectionNameRequiredCode);
            }

            //检查数据库连接名是否重复
            if (FIDbAccess.GetFieldInt(FICDbAccess.GetRC1BySQL("select count(*) from DataConnection where IID!={0} and ConnectionName={1}", entity.IID, entity.ConnectionName), 0) > 0)
            {
                FIError.Properties[FICProperty.DCName] = entity.ConnectionName;
                throw FIError.Exception(DataConnectionNameDuplicateCode);
            }

        }

        /// <summary>
        /// 删除连接信息
        /// </summary>
        /// <param name="key">连接IID</param>
        /// <returns></returns>
        public static void DeleteDataConnection(FIDbTransaction tran, string key, bool nocheck = false)
        {
            // nocheck skips the reference checks. The transaction handling matches
            // AddDataConnection.
            if (tran == null)
            {
                using (FISqlTransaction stran = DataConnectionManager.BeginFICDbTransaction())
                {
                    tran_DeleteDataConnection(stran, key, nocheck);
                    stran.Commit();
                }
            }
            else
            {
                tran_DeleteDataConnection(tran, key, nocheck);
            }
        }

        /// <summary>
        /// The checks run inside tran. The main row is removed before its ExtendedDC and
        /// ExtendedDCLogin rows, all in the same transaction.
        /// </summary>
        private static void tran_DeleteDataConnection(FIDbTransaction tran, string key, bool nocheck)
        {
            if (!nocheck)
            {
                CheckBeforeDelete(key, tran);
            }
            tran.ExecSQL("delete from DataConnection where IID={0}", key);
            DeleteOtherInfo(tran, key);
        }

        /// <summary>
        /// Login rows go first because they are found through ExtendedDC. Deleting ExtendedDC first
        /// would leave them unmatched. Both statements run as one batch sharing parameter {0}.
        /// </summary>
        private static void DeleteOtherInfo(FIDbTransaction tran, string key)
        {
            tran.ExecSQL(@"delete from ExtendedDCLogin where EDCIID in (select IID from ExtendedDC where DataConntionIID={0});
                delete from ExtendedDC where DataConntionIID={0}", key);
        }

        /// <summary>
        /// Refuses the delete when any data table, or any PluginDataTable bound to a plugin, uses
        /// the connection. db is the caller's transaction when one is given, so the counts see that
        /// transaction's writes. The (int) cast unboxes, so it needs the count to come back as an
        /// int.
        /// </summary>
        private static void CheckBeforeDelete(string key, FIDbAccess db = null)
        {
            string sql = "select count(*) from DataTable where ConnectionID={0}";
            if (db == null)
            {
                db = FICDbAccess;
            }
            if ((int)db.GetRC1BySQL(sql, key) > 0)
            {
                SetConnectionName();
                throw FIError.Exception(DataConnectionIsUsedCode);
            }

            sql = "select count(*) from PluginDataTable where ConnectionIID={0} and IID in (select DataTableIID from Plugin)";
            if ((int)db.GetRC1BySQL(sql, key) > 0)
            {
                SetConnectionName();
                throw FIError.Exception(DataConnectionIsUsedCode);
            }
        }

        private static void SetConnectionName()
        {
        }
        /// <summary>
        /// 更新连接信息
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static void UpdateDataConnection(FIDbTransaction tran, DataConnectionStructure entity)
        {
            if (tran == null)
            {
                using (FISqlTransaction stran = DataConnectionManager.BeginFICDbTransaction())
                {
                    tran_UpdateDataConnection(stran, entity);
                    stran.Commit();
                }
            }
            else
            {
                tran_UpdateDataConnection(tran, entity);
            }
        }

        /// <summary>
        /// Runs in this order: validate and encrypt, snapshot the stored Custom row, clear the
        /// extended rows, update the main row, re-add the extended rows, then synchronize.
        /// Re-adding after the update keeps the extended rows matched to the entity as saved.
        /// </summary>
        private static void tran_UpdateDataConnection(FIDbTransaction tran, DataConnectionStructure entity)
        {
            CheckBeforeSave(entity);
            DataConnectionStructure tempEntity = null;
            if (entity.ConnectionType == DataConnectionType.Custom)
            {
                // The stored row is read before this transaction rewrites it, so the old
                // DetailProperties can be compared with the new ones after the update. The read
                // goes through FICDbAccess, not through tran.
                tempEntity = DataConnectionManager.GetDataConnecionStructrue(entity.IID.ToString());
            }
            
            // The extended rows are always cleared and rebuilt from entity, so an update whose
            // entity has no ExtendedInfo removes them.
            DataConnectionManager.DeleteOtherInfo(tran, entity.IID.ToString());

            tran.ExecSQL("update DataConnection set ConnectionName={1},Description={2},ConnectionString={3},Creater={4},CreateTime={5},ModifyTime={6},ModifyUser={7},ConnectionType={8},EmbedExtendedIID={9},InternalLevel={10} where IID={0}", entity.IID, entity.ConnectionName, entity.Description, entity.ConnectionString, entity.Creater, entity.CreateTime, entity.ModifyTime, entity.ModifyUser, entity.ConnectionType, entity.EmbedExtendedIID, entity.InternalLevel);

            AddExtendedDC(tran, entity);
            // serverChanged uses an ordinal comparison, so "SRV1" and "srv1" count as different.
            // Any exception from the comparison or from SynchronizeFRPTData is caught and ignored,
            // so tran still proceeds. Nothing is synchronized when no stored row existed
            // beforehand.
            if (entity.ConnectionType == DataConnectionType.Custom)
            {
                try
                {
                    if (tempEntity != null)
                    {
                        bool serverChanged = (String.CompareOrdinal(tempEntity.DetailProperties.ServerName, entity.DetailProperties.ServerName) != 0);
                        DataTableManager manager = new DataTableManager();
                        manager.SynchronizeFRPTData(tempEntity, entity.IID, serverChanged);
                    }
                }
                catch
                {
                }
            }
        }

        internal static void CheckIPLimit(Contracts.DataObjects.Enumeration.DataConnectionType dataConnectionType, DataConnectionProperty DetailProperties)
        {
        }


        /// <summary>
        /// 根据IID返回维度连接扩展表的信息
        /// </summary>
        /// <param name="iid"></param>
        /// <returns></returns>
        public static EmbedExtendedDataConnection GetEmbedExtendedDataConnection(string iid)
        {
            // Returns the first matching row, or null when there is none.
            return FICDbAccess.GetObjectsBySQL<EmbedExtendedDataConnection>("select * from EmbedExtendedDataConnection where IID={0}", iid).FirstOrDefault();
        }

        /// <summary>
        /// Returns the first matching row, or null when there is none.
        /// </summary>
        internal static EmbedExtendedDataTable GetEmbedExtendedDataTable(string iid)
        {
            return FICDbAccess.GetObjectsBySQL<EmbedExtendedDataTable>("select * from EmbedExtendedDataTable where IID={0}", iid).FirstOrDefault();
        }

        /// <summary>
        /// Lists what depends on a connection: data tables found by ConnectionID, and plugins
        /// joined to PluginDataTable by ConnectionIID. When nothing matches, the arrays are empty
        /// rather than null.
        /// </summary>
        public static Dependencys GetDependencysByDCId(string dataconnectionid)
        {
            Dependencys dependencys = new Dependencys();
            List<DependencysItem> tables = new List<DependencysItem>();
            DataTable dt = FICDbAccess.GetDataTableBySQL("select DataTableName,Description from datatable where ConnectionID={0}", dataconnectionid);
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    string name = FIDbAccess.GetFieldString(row["DataTableName"], string.Empty);
                    string desc = FIDbAccess.GetFieldString(row["Description"], string.Empty);
                    tables.Add(new DependencysItem
                    {
                        Values = new Dependency
                        {
                            Name = new FI.FIC.Contracts.DataObjects.Chart.DisplayData { Value = name, DisplayValue = name },
                            Description = new FI.FIC.Contracts.DataObjects.Chart.DisplayData { Value = desc, DisplayValue = desc }
                        }
                    });
                }
            }
            dependencys.DataTables = tables.ToArray();

            List<DependencysItem> filters = new List<DependencysItem>();
            // Plugin names and descriptions fill the same Dependency shape as the tables, with
            // Value and DisplayValue set to the same text.
            dt = FICDbAccess.GetDataTableBySQL(@"select p.IID,p.PluginName,Description,PluginCode,DataTableIID from Plugin as p 
inner join PluginDataTable as pdt on p.DataTableIID=pdt.IID and p.DataTableIID is not null 
where pdt.ConnectionIID={0}", dataconnectionid);
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    string name = FIDbAccess.GetFieldString(row["PluginName"], string.Empty);
                    string desc = FIDbAccess.GetFieldString(row["Description"], string.Empty);
                    filters.Add(new DependencysItem
                    {
                        Values = new Dependency
                        {
                            Name = new FI.FIC.Contracts.DataObjects.Chart.DisplayData { Value = name, DisplayValue = name },
                            Description = new FI.FIC.Contracts.DataObjects.Chart.DisplayData { Value = desc, DisplayValue = desc }
                        }
                    });
                }
            }
            dependencys.CustomFilterTypes = filters.ToArray();
            return dependencys;
        }

        /// <summary>
        /// Excludes the CacheDatabaseIID row and the Custom and External types. Host-special
        /// entries are not added. A null IID falls back to the empty Guid string.
        /// </summary>
        public static FDataConnection[] GetDataConnectionNotExtend()
        {
            List<FDataConnection> result = new List<FDataConnection>();
            try
            {
                DataTable list = FICDbAccess.GetDataTableBySQL("select IID,ConnectionName,ConnectionType from DataConnection where IID not in ('" + CacheDatabaseIID + "') order by ConnectionName");
                foreach (DataRow dr in list.Rows)
                {
                    // Get Data
                    DataConnectionType connectionType = (DataConnectionType)FIDbAccess.GetFieldInt(dr["ConnectionType"], 0);
                    //不是维度和外部数据库连接
                    if (connectionType != DataConnectionType.Custom && connectionType != DataConnectionType.External)
                    {
                        result.Add(new FDataConnection { IID = FIDbAccess.GetFieldString(dr["IID"], Guid.Empty.ToString()), ConnectionName = FIDbAccess.GetFieldString(dr["ConnectionName"], string.Empty) });
                    }
                }
                return result.ToArray();
            }
            catch (Exception ex)
            {
                // The exception code is analysed first. The wrapping FIError carrying
                // RepositoryErrorCode is thrown afterwards.
                ObjectCommon.DataBaseExceptionAnalyse(ObjectCommon.GetExceptionCode(ex), ex);
                throw FIError.Exception(RepositoryErrorCode, ex);
            }
        }

        /// <summary>
        /// 取得全部数据连接
        /// </summary>
        /// <returns></returns>
        public static FDataConnection[] GetDataConnectionsInDTM(string userIID)
        {
            // Returns every connection except CacheDatabaseIID (and except InternalLevel 1 rows
            // for non-ADMIN users), plus the host entries, with secrets masked and a blank row at
            // index 0. Each item is decrypted first. Fixed IIDs are then overwritten with
            // configured strings whose passwords are masked, and the remaining ordinary items are
            // masked below.
            List<FDataConnection> result;
            // Holds the IID being processed, so the error log can name the item that failed.
            string id = "";
            try
            {
                UserItem user = UserManager.GetUser(userIID);
                string userFilter = "";
                if (user != null && user.UserType != Contracts.DataObjects.Enumeration.FICUserTypes.ADMIN)
                {
                    userFilter = " and InternalLevel<>1";
                }
                string sql = string.Format("select * from DataConnection where IID not in ('" + CacheDatabaseIID + "') {0} order by ConnectionName",
                    userFilter);
                result = FICDbAccess.GetObjectsBySQL<FDataConnection>(sql).ToList();
                // Host entries are inserted ahead of the rows just read, before the masking loop
                // runs.
                DataConnectionManager.InitSpecialDC(result);

                foreach (FDataConnection tempItem in result)
                {
                    id = tempItem.IID;
                    DataTableSecurity.DecryptDataConnection(tempItem);
                    DataConnectionManager.setEncryptConnectionStr(tempItem);
                    // Items reporting IsSpecialDC keep the string set above. Every other item is
                    // masked by one of the two paths below.
                    if (!tempItem.IsSpecialDC)
                    {
                        bool isEmbededAndPackage = false;
                        // A packaged connection with SecretType 0 has its whole string masked. Any
                        // other connection, for example one with a PackageID and SecretType 1, is
                        // parsed, has only its password masked, and is rebuilt, so its server and
                        // other settings stay visible.
                        if (!FICUtility.StringIsNullOrGuidEmpty(tempItem.PackageID)) 
                        {
                            if (tempItem.SecretType == 0)
                            {
                                isEmbededAndPackage = true;
                            }
                        }

                        if (isEmbededAndPackage)
                        {
                            //不是普通的数据库连接，封锁连接串
                            tempItem.ConnectionString = "******";
                        }
                        else
                        {
                            //普通数据库连接封锁密码
                            DataConnectionProperty props = DataTableSecurity.AnalysisConnectionString(tempItem.ConnectionType, tempItem.ConnectionString);
                            props.PassWord = "******";
                            // Read-only intent is flagged again from the raw text before
                            // rebuilding, in the same way CheckBeforeSave sets MSSQLReadOnly
                            // before CreateConnectionString.
                            if (tempItem.ConnectionString.IndexOf("ApplicationIntent=ReadOnly") >= 0)
                            {
                                props.MSSQLReadOnly = true;
                            }
                            tempItem.ConnectionString = DataTableSecurity.CreateConnectionString(tempItem.ConnectionType, props);
                        }
                    }
                }
                // add a blank row 添加空行，以便创建多维数据集时可以选择空连接
                result.Insert(0, new FDataConnection
                { IID = Guid.Empty.ToString(), ConnectionName = " ", ConnectionString = " " });

                return result.ToArray();
            }
            catch (System.Exception ex)
            {
                // Logs the failing item's IID and the message, analyses the code, and then
                // rethrows using RepositoryErrorCode.
                uint exCode = ObjectCommon.GetExceptionCode(ex);
                FICHostEnvironment.WriteLogAsyc("Error", "ZALVITRA", "GetDataConnectionsInDTM", id + " " + ex.Message, ex.ToString());
                ObjectCommon.DataBaseExceptionAnalyse(exCode, ex);
                throw FIError.Exception(RepositoryErrorCode, ex);
            }

        }

        /// <summary>
        /// Uses the same fixed-IID table as setConnectionStr, but the values pass through
        /// GetEncryptConnectionString. The report service URL is copied unmasked, and the
        /// user-agent IID gets a full mask. Host-special IIDs are not handled, so those items keep
        /// their current string.
        /// </summary>
        private static void setEncryptConnectionStr(FDataConnection tempItem)
        {
            if (tempItem == null)
            {
                return;
            }
            if (tempItem.IID != null)
            {
                if (tempItem.IID.Equals(ReportServerIID, StringComparison.OrdinalIgnoreCase))
                {
                    tempItem.ConnectionString = FRSParam.FRSReportServiceURL;
                }
                else if (tempItem.IID.Equals(ExternalDCIID, StringComparison.OrdinalIgnoreCase))
                {
                    tempItem.ConnectionString = GetEncryptConnectionString(FICHostEnvironment.FIExternalDBConnectionString);
                }
                else if (tempItem.IID.Equals(FrsFTGCacheDCIID, StringComparison.OrdinalIgnoreCase))
                {
                    tempItem.ConnectionString = GetEncryptConnectionString(FICHostEnvironment.FrsDbConnectionString);
                }
                else if (tempItem.IID.Equals(FrsDataDCIID, StringComparison.OrdinalIgnoreCase))
                {
                    tempItem.ConnectionString = GetEncryptConnectionString(FRSParam.FrsDataDbConnectionString);
                }
                else if (tempItem.IID.Equals(ExtDbDCIID, StringComparison.OrdinalIgnoreCase))
                {
                    tempItem.ConnectionString = GetEncryptConnectionString(FICParams.FICExtDbConnectionString);
                }
                else if (tempItem.IID.Equals(UserAgentDCIID, StringComparison.OrdinalIgnoreCase))
                {
                    tempItem.ConnectionString = "******";
                }
            }
        }

        /// <summary>
        /// Parses the input as a SQL Server connection string, so text in another format makes the
        /// builder throw ArgumentException. Besides masking Password with seven asterisks, it sets
        /// Max Pool Size to 200 and Connect Timeout to 300 in the output. So "Server=s;Password=p"
        /// comes back with the server kept, the password masked, and both of those settings added.
        /// </summary>
        private static string GetEncryptConnectionString(string connectionStr)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionStr);
            builder.Password = "*******";
            builder.MaxPoolSize = 200;
            builder.ConnectTimeout = 300;
            return builder.ToString();
        }
    }
}
