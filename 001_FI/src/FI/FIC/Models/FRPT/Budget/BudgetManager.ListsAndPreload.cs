/*
 * Reads report and budget lists from the databases and manages cached, precomputed budget results.
 * Each budget-list method queries the Budget table ordered by name and version, builds one
 * ReportSummary per row, then buckets the rows by budget name into ReportGroupSummary arrays. The
 * methods differ only in which rows they keep and how they set CanEntry. SavePreLoadBudgetResult
 * writes a cached result as a serialized, compressed string in RptDsnCache, and
 * GetPreLoadBudgetResult reads it back, deleting the row after a non-empty read.
 * RefreshForecastActual replaces one department and location's actual rows inside a data-database
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.DataProviders.DataTableProvider;
using System.Data;
using FI.FIC.FrsCalculator;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO.Compression;
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects.BaseObject;
using System.Data.Common;
using System.Data.SqlClient;
using FI.FIC.Models.Chart;

namespace FI.FIC.Models.FRPT.Budget
{
    public partial class BudgetManager
    {
       

        #region 获取收集报表类型（科目表、费用项目表）
        /// <summary>
        /// Returns id/name pairs for tables with RptType 0 only. The name is the translation for
        /// languageCode, else the 'en-us' translation, else the untranslated Tables.TableName.
        /// </summary>
        public static List<ObjectBaseInfo> GetReportIDAndNameList(string languageCode)
        {
            List<ObjectBaseInfo> lstAccountSchemes = new List<ObjectBaseInfo>();
            // languageCode goes into the SQL text after EscapeSqlLiteral doubles its quotes. A
            // null code formats as an empty literal.
            foreach (DataRow row in FRPTService.GetDataTableBySQL(string.Format(@"select t.InnerID,isnull(isnull(tl.[TableName],tll.[TableName]),t.[TableName]) as TableName from Tables t 
                                left join Tables_LGRes tl on t.InnerID = tl.RptInnerID and tl.LGID = '{0}'
                                left join Tables_LGRes tll on t.InnerID = tll.RptInnerID and tll.LGID = 'en-us' where t.RptType=0", EscapeSqlLiteral(languageCode))).Rows)
            {
                // Column 0 is InnerID and column 1 is the resolved name, by their position in the
                // select list.
                lstAccountSchemes.Add(new ObjectBaseInfo() { IID = row[0].ToString(), Name = row[1].ToString() });
            }
            return lstAccountSchemes;
        }

        /// <summary>
        /// Uses the same name fallback as GetReportIDAndNameList but has no RptType filter, so
        /// every table is listed.
        /// </summary>
        public static List<ObjectBaseInfo> GetAllReportIDAndNameList(string languageCode)
        {
            List<ObjectBaseInfo> lstAccountSchemes = new List<ObjectBaseInfo>();
            foreach (DataRow row in FRPTService.GetDataTableBySQL(string.Format(@"select t.InnerID,isnull(isnull(tl.[TableName],tll.[TableName]),t.[TableName]) as TableName from Tables t 
                                left join Tables_LGRes tl on t.InnerID = tl.RptInnerID and tl.LGID = '{0}'
                                left join Tables_LGRes tll on t.InnerID = tll.RptInnerID and tll.LGID = 'en-us' order by TableName", EscapeSqlLiteral(languageCode))).Rows)
            {
                lstAccountSchemes.Add(new ObjectBaseInfo() { IID = row[0].ToString(), Name = row[1].ToString() });
            }
            return lstAccountSchemes;
        }
        #endregion

        #region 获取已定义的预算数据可输入列表


        /// <summary>
        /// 获取已定义的预算数据可输入列表
        /// </summary>
        /// <param name="userIid">用户IID</param>
        /// <returns></returns>
        public static ReportGroupSummary[] GetBudgetRegionList(string userIid)
        {
            UserManager.GetUserByIIDFromFrs(userIid);

            List<ReportSummary> lstSummaries = new List<ReportSummary>();
            // Each row is one budget version. The ordering puts each name's versions next to each
            // other, and the grouping below keeps them in version order within each group.
            foreach (DataRow row in FRPTService.FRSDB.GetDataTableBySQL("select IID,BudgetName,LedgerID,BudgetVersion,Locked,ModifyTime,ForecastGL from Budget order by BudgetName,BudgetVersion").Rows)
            {
                string iid = row["IID"].GetFieldStringValue();

                ReportSummary rs = new ReportSummary();
                // GetBudgetRegionCount runs once per budget row. Budgets with zero regions are
                // left out of the result entirely rather than returned with CanEntry false.
                int count = GetBudgetRegionCount(iid);
                rs.CanEntry = count > 0;
                if (rs.CanEntry)
                {
                    rs.IID = iid;
                    rs.TableName = row["BudgetName"].GetFieldStringValue();
                    rs.LedgerID = row["LedgerID"].GetFieldStringValue();
                    rs.Version = row["BudgetVersion"].GetFieldStringValue();
                    // Only a Locked value of exactly 1 counts as locked; 0, 2 or any other value
                    // reads as unlocked.
                    rs.IsLocked = row["Locked"].GetFieldIntValue() == 1;
                    rs.LastModifyTime = row["ModifyTime"].GetFieldStringValue();
                    // ReportType is 1 when ForecastGL is non-empty and 0 when it is empty.
                    rs.ReportType = string.IsNullOrEmpty(row["ForecastGL"].GetFieldStringValue())?0:1;
                    lstSummaries.Add(rs);
                }
            }

            //打包处理，将预算名相同的分组
            Dictionary<string, List<ReportSummary>> dictionary = new Dictionary<string, List<ReportSummary>>();
            foreach (ReportSummary rowSummary in lstSummaries)
            {
                List<ReportSummary> lstSummary;
                // Buckets summaries by budget name. For rows Sales v1, Sales v2 and Cost v1 this
                // gives two groups: Sales holds two reports in version order and Cost holds one.
                if (!dictionary.TryGetValue(rowSummary.TableName, out lstSummary))
                {
                    lstSummary = new List<ReportSummary>();
                    dictionary[rowSummary.TableName] = lstSummary;
                }
                lstSummary.Add(rowSummary);
            }

            List<ReportGroupSummary> lstGroupSummary = new List<ReportGroupSummary>();
            // The order of the groups follows the dictionary's key enumeration, which Dictionary
            // does not promise to be sorted.
            foreach (String tableName in dictionary.Keys)
            {
                ReportGroupSummary groupSummary = new ReportGroupSummary();
                groupSummary.GroupName = tableName;
                groupSummary.Reports = dictionary[tableName].ToArray();
                lstGroupSummary.Add(groupSummary);
            }
            return lstGroupSummary.ToArray();
        }
		/// <summary>
        /// 获取已定义的预算数据可输入列表
        /// </summary>
        /// <param name="userIid">用户IID</param>
        /// <returns></returns>
        public static ReportGroupSummary[] GetBudgetList(string userIid)
        {
            // The FRS user supplies the UserID for the ACL check and is also passed to
            // IsBudgetAdmin.
            var user=UserManager.GetUserByIIDFromFrs(userIid);

            FrsACL frsACL = new FrsACL(user.UserID);
            List<ReportSummary> lstSummaries = new List<ReportSummary>();
            var dt = FRPTService.FRSDB.GetDataTableBySQL("select IID,BudgetName,LedgerID,BudgetVersion,Locked,ModifyTime,ForecastGL from Budget order by BudgetName,BudgetVersion");
            // Admin status is computed once, outside the loop. Because the condition
            // short-circuits, an admin gets CanEntry true on every budget without any CanUseBudget
            // lookups.
            var isAdmin = IsBudgetAdmin(user, false);
            foreach (DataRow row in dt.Rows)
            {
                string iid = row["IID"].GetFieldStringValue();

                ReportSummary rs = new ReportSummary();
                // Unlike GetBudgetRegionList, rows without entry rights stay in the list with
                // CanEntry false, so callers receive every budget and must check the flag.
                if (!isAdmin && !frsACL.CanUseBudget(iid))
                {
                    rs.CanEntry = false;
                }
                else
                {
                    rs.CanEntry = true;
                }
                rs.IID = iid;
                rs.TableName = row["BudgetName"].GetFieldStringValue();
                rs.LedgerID = row["LedgerID"].GetFieldStringValue();
                rs.Version = row["BudgetVersion"].GetFieldStringValue();
                rs.IsLocked = row["Locked"].GetFieldIntValue() == 1;
                rs.LastModifyTime = row["ModifyTime"].GetFieldStringValue();
                rs.ReportType= string.IsNullOrEmpty(row["ForecastGL"].GetFieldStringValue()) ? 0 : 1;
                lstSummaries.Add(rs);
            }

            //打包处理，将预算名相同的分组
            Dictionary<string, List<ReportSummary>> dictionary = new Dictionary<string, List<ReportSummary>>();
            foreach (ReportSummary rowSummary in lstSummaries)
            {
                List<ReportSummary> lstSummary;
                if (!dictionary.TryGetValue(rowSummary.TableName, out lstSummary))
                {
                    lstSummary = new List<ReportSummary>();
                    dictionary[rowSummary.TableName] = lstSummary;
                }
                lstSummary.Add(rowSummary);
            }

            List<ReportGroupSummary> lstGroupSummary = new List<ReportGroupSummary>();
            foreach (String tableName in dictionary.Keys)
            {
                ReportGroupSummary groupSummary = new ReportGroupSummary();
                groupSummary.GroupName = tableName;
                groupSummary.Reports = dictionary[tableName].ToArray();
                lstGroupSummary.Add(groupSummary);
            }
            return lstGroupSummary.ToArray();
        }

        #endregion 

        #region 获取所有预算名称列表
        /// <summary>
        /// 获取所有预算名称列表
        /// </summary>
        /// <returns></returns>
        public static ReportGroupSummary[] GetBudgetList()
        {
            // Lists every budget with no user context, and CanEntry is forced false on all rows
            // whatever the rights.
            List<ReportSummary> lstSummaries = new List<ReportSummary>();
            foreach (DataRow row in FRPTService.FRSDB.GetDataTableBySQL("select IID,BudgetName,LedgerID,BudgetVersion,Locked,ModifyTime,ForecastGL from Budget order by BudgetName,BudgetVersion").Rows)
            {
                string iid = row["IID"].GetFieldStringValue();

                ReportSummary rs = new ReportSummary();
                rs.CanEntry = false;
                rs.IID = iid;
                rs.TableName = row["BudgetName"].GetFieldStringValue();
                rs.LedgerID = row["LedgerID"].GetFieldStringValue();
                rs.Version = row["BudgetVersion"].GetFieldStringValue();
                rs.IsLocked = row["Locked"].GetFieldIntValue() == 1;
                rs.LastModifyTime = row["ModifyTime"].GetFieldStringValue();
                rs.ReportType = string.IsNullOrEmpty(row["ForecastGL"].GetFieldStringValue()) ? 0 : 1;
                lstSummaries.Add(rs);
            }

            //打包处理，将预算名相同的分组
            Dictionary<string, List<ReportSummary>> dictionary = new Dictionary<string, List<ReportSummary>>();
            foreach (ReportSummary rowSummary in lstSummaries)
            {
                List<ReportSummary> lstSummary;
                if (!dictionary.TryGetValue(rowSummary.TableName, out lstSummary))
                {
                    lstSummary = new List<ReportSummary>();
                    dictionary[rowSummary.TableName] = lstSummary;
                }
                lstSummary.Add(rowSummary);
            }

            List<ReportGroupSummary> lstGroupSummary = new List<ReportGroupSummary>();
            foreach (String tableName in dictionary.Keys)
            {
                ReportGroupSummary groupSummary = new ReportGroupSummary();
                groupSummary.GroupName = tableName;
                groupSummary.Reports = dictionary[tableName].ToArray();
                lstGroupSummary.Add(groupSummary);
            }
            return lstGroupSummary.ToArray();
        }
        #endregion

        #region 预先加载计算预算结果并存储
        /// <summary>
        /// 预先加载计算预算结果并存储
        /// </summary>
        /// <param name="iid">预算IID</param>
        /// <param name="result">计算结果</param>
        /// <returns></returns>
        public static void SavePreLoadBudgetResult(string iid, string result)
        {
            // Stores result as a BinaryFormatter-serialized string, compressed, in a new
            // RptDsnCache row keyed by iid. Any failure is logged and does not reach the caller,
            // and a later GetPreLoadBudgetResult then returns iid as if the result were still
            // pending.
            try
            {

                using (MemoryStream ptr = new MemoryStream())
                {
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    binaryFormatter.Serialize(ptr, result);
                    ptr.Position = 0;
                    // GetPreLoadBudgetResult reverses these steps: it decompresses the bytes, then
                    // deserializes a single string.
                    var data = CompressionHelper.Compress(ptr.ToArray());
                    FRPTService.ExecSQL("insert RptDsnCache(RptInnerID,RptData,LastUpdateTime) values ({0},{1},getdate())", iid, data);

                }



            }
            catch (Exception ex)
            {
                RPTPubFun.WriteToLog("ERROR", ex.StackTrace, ex.Message);
            }

        }
        #endregion

        #region 手工更新实际数和预测数据
        /// <summary>
        /// 手工更新实际数和预测数据
        /// </summary>
        /// <param name="budgetIID">预算IID</param>
        /// <param name="dep">部门</param>
        /// <param name="loc">地点</param>
        /// <param name="languageCode">语言代码</param>
        /// <returns></returns>
        public BudgetInfo RefreshForecastActual(string budgetIID, string dep, string loc, string languageCode)
        {
            try
            {
                BudgetInfo budgetInfo = GetBudgetByIID(budgetIID.ToString());
                int actualGl;
                // A missing or non-numeric ActualGL leaves actualGl at 0 rather than throwing.
                int.TryParse(budgetInfo.ActualGL, out actualGl);
                // The fetched rows are filtered again to exact, case-sensitive matches on dep and
                // loc, so only that pair is written back and returned.
                var lstData = CopyActualForecastFromDataSource(actualGl, budgetInfo, 1, dep, loc)
                    .Where(m => m.BudgetDepartment.Equals(dep) && m.BudgetLocation.Equals(loc)).ToList();

                // Builds the IN list from actual columns only; columns with IIDs A and B give
                // 'A','B'. Entries for non-actual budget columns are left in place.
                var cols = string.Join(",", budgetInfo.Columns.Where(m => m.IsActual == 1)
                      .Select(m => $"'{EscapeSqlLiteral(Convert.ToString(m.IID))}'").ToArray());
                using (FIDbTransaction conn = FRPTService.BeginDataDbTransaction())
                {
                    try
                    {
                        // The delete runs in the transaction, with a 120-second timeout, so if the
                        // save then fails, the rollback brings the old actual rows back. The
                        // connection is closed in every case.
                        FRPTService.ExecDataSQL(string.Format("delete from BudgetDataEntry where BudgetDepartment='{0}' and BudgetLocation='{1}' and " +
                            " BudgetColumnIID in ({2});", EscapeSqlLiteral(dep), EscapeSqlLiteral(loc), cols)
                            , (SqlTransaction)conn.Transaction, 120);
                        // SaveBudgetData receives the same transaction, so its writes commit or
                        // roll back together with the delete.
                        SaveBudgetData(lstData, conn);
                        conn.Commit();
                    }
                    catch (Exception ex)
                    {
                        // On failure the delete is undone and the exception goes up to the outer
                        // catch, which rethrows it to the caller.
                        conn.Rollback();
                        throw ex;
                    }
                    finally
                    {
                        conn.Connection.Close();
                    }
                }

                // The returned budgetInfo carries only the refreshed rows for dep and loc as its
                // DataEntries.
                budgetInfo.DataEntries = lstData;
                return budgetInfo;

            }
            catch (Exception ex)
            {
                throw ex;
            }


        }
        #endregion


        #region 获取预先加载的结果
        /// <summary>
        /// 获取预先加载的结果
        /// </summary>
        /// <param name="iid">预算IID</param>
        /// <returns>返回空表示成功；返回预算IID表示结果尚未计算完毕；否则返回计算结果或错误信息</returns>
        public static string GetPreLoadBudgetResult(string iid)
        {
            // The return values share one string: iid means not ready, an empty string means
            // success, and any other string is either a computed result or an error message.
            // Callers therefore compare against iid and "" first.
            try
            {

                // A null iid throws on ToString, and the catch below returns that exception's
                // message.
                var databytes = FRPTService.GetRC1Bytes(string.Format(@"select RptData from RptDsnCache where RptInnerID='{0}'", EscapeSqlLiteral(iid.ToString())));


                // No row or an empty blob means nothing has been stored yet, so iid is returned to
                // signal pending.
                if (databytes == null || databytes.Length == 0)
                {
                    return iid;
                }
                databytes = CompressionHelper.Decompress(databytes);
                using (MemoryStream ptr = new MemoryStream(databytes))
                {
                    ptr.Position = 0;
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    // The binder throws for any type the formatter asks it to resolve. A payload
                    // holding anything beyond the expected string therefore fails with a
                    // SerializationException, whose message the outer catch returns.
                    binaryFormatter.Binder = new StringOnlyBinder();
                    var result = (string)binaryFormatter.Deserialize(ptr);
                    if (string.IsNullOrEmpty(result))
                    {
                        return iid;
                    }
                    // The cache row is removed once a non-empty result is read, so a second call
                    // for the same iid returns iid again.
                    FRPTService.ExecSQL("delete RptDsnCache where RptInnerID={0}", iid);
                    //if the result like "xxxx@ERROR error message" then return error message
                    if (result.IndexOf("@ERROR ", StringComparison.OrdinalIgnoreCase) >= 0)
                    {

                        // The marker check ignores case but Replace does not. "x@ERROR disk full"
                        // throws "xdisk full", while "@error disk full" throws with its text
                        // unchanged; the outer catch turns either into the return value.
                        throw new Exception(result.Replace("@ERROR ", ""));
                    }
                    // Only the exact, case-sensitive text "Success" maps to the empty-string
                    // success code. Any other text is returned as the result.
                    if (result == "Success")
                    {
                        return "";
                    }
                    return result;
                }

            }
            catch (Exception ex)
            {

                // Every failure, including decompression, the cast and the error marker above,
                // comes back as a message string rather than an exception.
                return ex.Message;

            }
        }

        public static bool ExistsBudget(string iid) {
            // True when at least one Budget row has this IID.
            return FRPTService.GetRC1Int("select count(1) from Budget where IID={0}", iid) > 0;
        }
        #endregion

        private static string EscapeSqlLiteral(string value)
        {
            // Doubles single quotes for use inside a quoted SQL literal, so O'Brien becomes
            // O''Brien. Null stays null, which string.Format then renders as empty.
            return value == null ? null : value.Replace("'", "''");
        }

        private sealed class StringOnlyBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                throw new SerializationException("Unexpected type in cached budget result: " + typeName);
            }
        }

    }




}
