/*
 * Stores and reads report-system settings in the FRS database through static helpers. Most writers
 * replace data rather than edit it: a keyed row or a whole table is deleted and inserted again,
 * and multi-row saves run in a transaction that commits only after every insert. Data-importor
 * settings are keyed by the importor ID, the second comma-separated part of
 * FRSParam.FrsSourceDataProvider. Passwords and the Dsn pass through FRPTSecurity when written and
 * read. The connector Excel table is created and seeded from the Excel list the first time it is
 * read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Reflection;
using Zenlanix;
using Zenlanix.Data;
using FI.FIC.Contracts;
using FI.FIC.Contracts.DataObjects;
using VALRITRA.FI.UrlGenerator;
using FI.FIC.FrsCalculator;
using FI.Fifrs.DataProviders;
using Newtonsoft.Json;


namespace FI.FIC.Models.FRPT
{
    public class FrsSettingManager : FrsManagerBase
    {        
        
        /// <summary>
        /// Updates the row when the parameter exists and inserts it otherwise, all in one statement
        /// batch, so a parameter name keeps a single row.
        /// </summary>
        public static void SetFRPTParameter(string paramname, string value)
        {
            ManagerBase.FRSDbAccess.ExecSQL("if exists(select 1 from sysParams where Parameter={0}) " +
                " update sysParams set Value={1} where Parameter={0} " +
                " else insert into sysParams(Parameter,Value) values({0},{1}) ", paramname, value);
        }
                       
        /// <summary>
        /// Replaces the whole ValidAccount table. Each entry is "type,account" and both parts are
        /// trimmed, so " A , 1001" stores ('A','1001'). Entries with a blank type or no comma are
        /// skipped, and any parts after the second are ignored.
        /// </summary>
        public static void SaveValidAccounts(List<string> list)
        {
            using (FIDbTransaction tr = ManagerBase.BeginFRSDbTransaction())
            {
                tr.ExecSQL("delete from ValidAccount");
                foreach (string s in list)
                {
                    string[] ss = s.Split(',');
                    // Split always returns at least one element, so ss[0] can be read before the
                    // length test.
                    if (ss[0].Trim() != "" && ss.Length > 1)
                    {
                        tr.ExecSQL("insert into ValidAccount(AcctType,Account) values({0}, {1})", ss[0].Trim(), ss[1].Trim());
                    }
                }
                tr.Commit();
            }
        }               
        
        public static void SaveSourceDataProviderDll(string dllname, byte[] dll)
        {
            // Delete and insert run as one batch, so the stored content for an assembly name is
            // replaced rather than duplicated.
            ManagerBase.FRSDbAccess.ExecSQL("delete from DataProvider_G5 where Assembly={0} " +
                " insert into DataProvider_G5(Assembly,Content) values({0},{1})", dllname, dll);
        }

        /// <summary>
        /// Group5 数据接口 反射 获取class名称。
        /// </summary>
        public static string GetClassFullName(byte[] dll)
        {
            // Loads the raw assembly bytes into the running process and then checks only its
            // public types.
            Assembly ass = Assembly.Load(dll);

            //获取程序集中的所有类型信息.
            Type[] types = ass.GetExportedTypes();

            // Returns the full name of the first exported type that implements the data-provider
            // interface, matched by its full name, or "" when no type does.
            foreach (Type type in types)
            {
                //实现了某接口的类
                if (type.GetInterface("FI.Fifrs.DataProviders.Common.IFifrsDataProvider") != null)
                {
                   return type.FullName;
                }
            }

            return "";
        }

        public static string SourceDataProviderConnectionString
        {
            // Takes the importor ID from the second comma part of FrsSourceDataProvider ("" when
            // there is none); for "X,7" it is "7". It then reads that importor's Dsn row.
            get
            {
                string importorid = "";
                string[] ss = FRSParam.FrsSourceDataProvider.Split(new char[] { ',' });
                if (ss.Length > 1)
                {
                    importorid = ss[1];
                }
                object dsn = ManagerBase.FRSDbAccess.GetRC1BySQL("select AValue from DataImportorConfig where ImportorID={0} and AKey='Dsn'", importorid);
                string sdsn = FIDbAccess.GetFieldString(dsn, string.Empty);
                if (string.IsNullOrEmpty(sdsn))
                {
                    // With no stored Dsn, a fixed default connection string is returned.
                    return "Dsn=gldata1;";
                }

				try
                {
					sdsn = FRPTSecurity.DecryptString(sdsn);
                    return sdsn;
                }
                catch
                {
                    // If decryption throws, the stored text is returned as it is, so values that
                    // were never encrypted still read back.
                    return sdsn;
                }
            }
            set
            {
                string importorid = "";
                string[] ss = FRSParam.FrsSourceDataProvider.Split(new char[] { ',' });
                if (ss.Length > 1)
                {
                    importorid = ss[1];
                }

                // The value is trimmed, then encrypted, before it replaces this importor's Dsn
                // row.
                string sDsnEncryption = FRPTSecurity.EncryptString(value.Trim());

                ManagerBase.FRSDbAccess.ExecSQL("delete from DataImportorConfig where ImportorID={0} and AKey='Dsn' " +
                    " insert into DataImportorConfig(ImportorID,AKey,AValue) values({0},'Dsn',{1})", importorid, sDsnEncryption);

            }
        }

        /// <summary>
        /// 取得导Excel的列表
        /// </summary>
        public static DataTable GetExcelList()
        {
            // Any failure while querying returns null, so callers must handle a null table.
            try
            {
                DataTable dtSPExcelFiles = ManagerBase.FRSDbAccess.GetDataTableBySQL("SELECT ID,FileName,IsNetFile,NetUserID,NetPassword FROM SPExcelFiles");
                foreach (DataRow dr in dtSPExcelFiles.Rows)
                {
                    try
                    {
                        // Passwords are decrypted in place in the returned table. A password that
                        // fails to decrypt is blanked, and the remaining rows are still processed.
                        dr["NetPassword"] = FRPTSecurity.DecryptDBPassword(dr["NetPassword"].ToString());
                    }
                    catch (Exception)
                    {
                        dr["NetPassword"] = "";
                    }
                }
                return dtSPExcelFiles;

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 保存导Excel的列表
        /// </summary>
        public static void SetExcelList(DataTable dtExcelList)
        {
            // Clears SPExcelFiles and inserts every row of the given table, committing only at the
            // end. The ID column is not written.
            using (FIDbTransaction tr = ManagerBase.BeginFRSDbTransaction())
            {
                tr.ExecSQL("delete from SPExcelFiles ");
                foreach (DataRow dr in dtExcelList.Rows)
                {

                    string NetPassword = "";
                    try
                    {
                        // If encryption throws, NetPassword stays "" and an empty password is
                        // stored for that row.
                        NetPassword = FRPTSecurity.EncryptDBPassword(dr["NetPassword"].ToString());
                    }
                    catch (Exception)
                    {
                        

                    }
                    tr.ExecSQL("insert into SPExcelFiles(FileName,IsNetFile,NetUserID,NetPassword) values({0},{1},{2},{3})",
                        dr["FileName"].ToString(), dr["IsNetFile"], dr["NetUserID"].ToString(), NetPassword);

                }
                tr.Commit();
            }
        }

        /// <summary>
        /// 取得导Excel的名称列表
        /// </summary>
        public static DataTable GetConnectorExcelList()
        {
            try
            {
                // On the first call the table does not exist yet. It is created and seeded from
                // GetExcelList, keeping each ID and storing only the text after the last
                // backslash. For example, "C:\Data\Plan.xlsx" becomes "Plan.xlsx". Rows with an
                // empty FileName are skipped. A null from GetExcelList throws at dt.Rows and ends
                // in the outer catch, which returns null.
                if (!CheckSpConnectorExcelFiles())
                {
                    FRPTService.ExecSQL("  Create Table SPConnectorExcelFiles( ID int not null,  FileName [nvarchar](500) NULL,  PRIMARY KEY(ID) )", 120);
                    DataTable dt = GetExcelList();
                    if (dt.Rows.Count > 0)
                    {
                        using (FIDbTransaction tr = FRPTService.BeginDbTransaction())
                        {
                            for (int iRow = 0; iRow < dt.Rows.Count; iRow++)
                            {
                                string iD = dt.Rows[iRow]["ID"].ToString();
                                string FilePath = dt.Rows[iRow]["FileName"].ToString();
                                if (!string.IsNullOrEmpty(FilePath))
                                {
                                    string[] strArray = FilePath.Split('\\');
                                    string FileName = strArray[strArray.Length - 1];
                                    FRPTService.ExecSQL("insert into SPConnectorExcelFiles(ID,FileName) values({0},{1})", tr, iD, FileName);
                                }
                            }
                            tr.Commit();
                        }
                    }
                }
                return FRPTService.GetDataTableBySQL("SELECT ID,FileName FROM SPConnectorExcelFiles order by ID");

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 保存导Excel的名称列表
        /// </summary>
        public static void SetConnectorExcelList(DataTable dtExcelList)
        {
            // Replaces all connector Excel rows inside one transaction, keeping the IDs supplied
            // by the caller.
            using (FIDbTransaction tr = FRPTService.BeginDbTransaction())
            {
                FRPTService.ExecSQL("delete from SPConnectorExcelFiles ", tr);
                foreach (DataRow dr in dtExcelList.Rows)
                {
                    FRPTService.ExecSQL("insert into SPConnectorExcelFiles(ID,FileName) values({0},{1})", tr, dr["ID"], dr["FileName"].ToString());

                }
                tr.Commit();
            }
        }

        /// <summary>
        /// The table exists when sysobjects holds an entry with its name; a null scalar result
        /// means it does not.
        /// </summary>
        private static bool CheckSpConnectorExcelFiles()
        {
            bool bCheck = true;
            object oTable = ManagerBase.FRSDbAccess.GetRC1BySQL("select 1 from sysobjects where name='SPConnectorExcelFiles'");
            if (oTable == null)
            {
                bCheck = false;
            }

            return bCheck;
        }
 

        /// <summary>
        /// Acts only when FrsSourceDataProvider has exactly two comma parts. The second part is the
        /// importor ID whose Connector row is replaced.
        /// </summary>
        public static void SaveDataProviderByConnector(string server,string token,string agentIID,string agentDbIID,string agentToken)
        {
            string ssDtaProv = FRSParam.FrsSourceDataProvider;
            if (!String.IsNullOrEmpty(ssDtaProv))
            {
                string[] ss = ssDtaProv.Split(new char[] { ',' });
                if (ss.Length == 2)
                {
                    string importorID = ss[1];
                    StringBuilder sb = new StringBuilder();
                    // Produces "Server=s;Token=t;CompanyID=c;AgentIID=a;AgentDBIID=d;AgentToken=k"
                    // from trimmed arguments, with no trailing semicolon. The result is stored as
                    // built, without the encryption the Dsn setter applies.
                    sb.AppendFormat("Server={0};", server.Trim());
                    sb.AppendFormat("Token={0};", token.Trim());
                    sb.AppendFormat("CompanyID={0};", FRSLicense.CompanyID);
                    sb.AppendFormat("AgentIID={0};", agentIID.Trim());
                    sb.AppendFormat("AgentDBIID={0};", agentDbIID.Trim());
                    sb.AppendFormat("AgentToken={0}", agentToken.Trim());


                    string ssql = @"delete from DataImportorConfig where ImportorID={0} and AKey='Connector';
                                                insert into DataImportorConfig ([ImportorID]
                                                                              ,[AKey]
                                                                              ,[AValue]
                                                                              ,[Description]) values ({0},'Connector',{1},null);";


                    ManagerBase.FRSDbAccess.ExecSQL(ssql, importorID, sb.ToString());
                }
            }
        }
    }
}
