/*
 * Keeps the preformation cache settings of reports and runs a database-backed queue of calculation
 * tasks. SaveAllPreformationConfigInfo validates the settings submitted per report and rewrites
 * the whole RPTPresentCacheConfig table inside one transaction. It then drops cache rows whose
 * setting is gone and syncs the CanUsePreformation flags in Tables. XcelleratorStart starts a
 * thread that, inside configured time windows, queues every enabled setting into the
 * RPTCalcXcelleratorPool table. It also starts a 30-second timer that takes one queued task at a
 * time and hands it to RPTCalcPreformation. Pool rows move from CalcState 0 (pending) to 1
 * (running, tagged with machine and site name), and Mutex rows with an expiry time coordinate
 * servers that share the database.
 */
using System.Data;
using System.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.Models;
using System.Timers;
using System.Web;
using FI.FIC.Models.FRPT;
using FI.FIC.FrsCalculator.RPTCache;
using Zenlanix.Data;

namespace FI.FIC.FrsCalculator.FRTCache
{
    /// <summary>
    /// Instance methods edit and read settings. Static methods own the task pool, the timer and the
    /// background thread, so they can be called without any instance state.
    /// </summary>
    public class RPTCacheConfigManager
    {
        #region 常量定义

        /// <summary>
        /// Name of the task pool table. It is formatted straight into SQL text, so the string must
        /// stay a valid table name.
        /// </summary>
        private const string CalcXcelleratorPool = "RPTCalcXcelleratorPool";
        /// <summary>
        /// Name of the table holding calculated cache rows, which are linked to a setting through
        /// ConfigIID and to a report through RptInnerID.
        /// </summary>
        public const string RPTPresentCache = "RPTPresentCache";
        /// <summary>
        /// Name of the settings table. GetConfigsFromPool formats it into SQL as a bracketed table
        /// name.
        /// </summary>
        public const string RPTPresentCacheConfig = "RPTPresentCacheConfig";

        #endregion




        #region 增删改配置

        /// <summary>
        /// 增加配置
        /// </summary>
        public int AddConfig(List<RPTPresentCacheConfig> addEntities, FIDbTransaction tran)
        {
            // Counts the rows sent to the database, not the rows the database reports as affected.
            int rc = 0;
            if (addEntities.Count > 0)
            {
                foreach (var entity in addEntities)
                {
                    // BasePeriod is the ninth argument, so it is referenced as {8} even though it
                    // is the third column; keep the placeholder numbers matched to the argument
                    // order when adding columns.
                    FRPTService.ExecSQL(@" insert RPTPresentCacheConfig(IID,RptInnerID,BasePeriod,Offset,Department,DepartmentKeys,Location,LocationKeys,CreateTime) 
                                            values({0},{1},{8},{2},{3},{4},{5},{6},{7})", tran, entity.IID.ToString(), entity.RptInnerID.ToString(), entity.Offset, entity.Department,
                                                            entity.DepartmentKeys, entity.Location, entity.LocationKeys, entity.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"), entity.BasePeriod);
                    rc++;
                }
            }

            return rc;
        }

        /// <summary>
        /// 编辑配置
        /// </summary>
        public int EditConfig(List<RPTPresentCacheConfig> editEntities, FIDbTransaction tran)
        {
            int rc = 0;
            if (editEntities.Count > 0)
            {
                foreach (var entity in editEntities)
                {
                    // Deletes the row and inserts it again rather than updating it. Inside
                    // SaveAllPreformationConfigInfo the table has already been cleared in the same
                    // transaction, so the delete usually finds nothing there.
                    string sqlFragement = " delete RPTPresentCacheConfig where IID = {0};";
                    sqlFragement += @" insert RPTPresentCacheConfig(IID,RptInnerID,Offset,Department,DepartmentKeys,Location,LocationKeys,BasePeriod,CreateTime,LastCacheTime) ";
                    sqlFragement += @" values({0},{1},{2},{3},{4},{5},{6},{7},{8},{9});";
                    // When only the base period changed and both key sets are the same, only cache
                    // rows of CacheType 0 are dropped. Any other change drops every cache row of
                    // the setting. For example, BasePeriod "-3~0" becoming "-6~0" with unchanged
                    // keys keeps the non-zero cache types.
                    if (entity.BasePeriod != entity.OldBasePeriod
                        && entity.DepartmentKeys == entity.OldDepartmentKeys
                        && entity.LocationKeys == entity.OldLocationKeys)
                        sqlFragement += @" delete from [RPTPresentCache] where ConfigIID = {0} and CacheType = 0;";
                    else
                        sqlFragement += @" delete from [RPTPresentCache] where ConfigIID = {0};";

                    // A missing LastCacheTime, or one equal to DateTime.MinValue, is passed as
                    // null so the column is written empty rather than with the minimum date.
                    string lastCacheTime = @entity.LastCacheTime != null && @entity.LastCacheTime > DateTime.MinValue
                        ? @entity.LastCacheTime.Value.ToString("yyyy-MM-dd HH:mm:ss")
                        : null;
                    FRPTService.ExecSQL(sqlFragement, tran, entity.IID.ToString(), entity.RptInnerID.ToString(), entity.Offset,
                                                        entity.Department, entity.DepartmentKeys, entity.Location, entity.LocationKeys,
                                                        entity.BasePeriod, entity.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"), lastCacheTime);
                    rc++;
                }
            }

            return rc;
        }


        /// <summary>
        /// 修改或添加报表时，修改相关报表的配置信息
        /// </summary>
        /// <param name="reportConfigs">报表配置信息</param>
        public int EditConfigReportInfo(ReportXcelleratorConfigManager[] reportConfigs)
        {
            // A null or empty array skips per-report handling and falls to the branch that
            // switches off every report and empties RptDsnCache.
            if (reportConfigs != null && reportConfigs.Length > 0)
            {
                string sql = string.Empty;
                foreach (ReportXcelleratorConfigManager item in reportConfigs)
                {
                    // The report behind these settings was replaced by another report, so its
                    // settings, cache rows, flags and data-source cache move to the new ID.
                    if (item.OldReportID != item.ReportID)
                    {
                        // Settings-table names are qualified with FRSParam.FrsDataDBName because
                        // this batch runs through ExecSQL, which addresses Tables unqualified.
                        sql += string.Format(@"; update {0}.dbo.RPTPresentCacheConfig set RptInnerID = '{1}' where RptInnerID = '{2}'", FRSParam.FrsDataDBName, item.ReportID, item.OldReportID);
                        sql += string.Format(@"; delete from {0}.dbo.[RPTPresentCache] where RptInnerID = '{1}'", FRSParam.FrsDataDBName, item.OldReportID);
                        // The old report is switched off, and the new report gets the enabled
                        // state requested by the caller.
                        sql += string.Format(@"; update dbo.Tables set CanUsePreformation = {0} where InnerID = '{1}'; update dbo.Tables set CanUsePreformation = {2} where InnerID = '{3}'", 0, item.OldReportID, item.IsEnablePreformation ? 1 : 0, item.ReportID);
                        sql += string.Format(@" ;delete [RptDsnCache] where [RptInnerID] in ('{0}','{1}')", item.OldReportID, item.ReportID);
                    }
                    else
                    {
                        // The report ID is unchanged. The flag is rewritten every time, but
                        // RptDsnCache is cleared only when the enabled state actually flipped.
                        sql += string.Format(@"; update dbo.Tables set CanUsePreformation = {0} where InnerID = '{1}'", item.IsEnablePreformation ? 1 : 0, item.ReportID);
                        if (item.OldIsEnablePreformation != item.IsEnablePreformation)
                            sql += string.Format(@" ;delete [RptDsnCache] where [RptInnerID] = '{0}'", item.ReportID);
                    }
                }

                //去除预制计算但是没有配置参数的报表
                string reportIDs = string.Join("','", reportConfigs.Select(m => m.ReportID.ToString()));
                // After the per-report statements, any report still flagged on is switched off if
                // it is neither in the submitted list nor has any setting left. For example,
                // report X flagged 1, not submitted and with no RPTPresentCacheConfig row, ends
                // with flag 0.
                sql += ";update a set CanUsePreformation=0 from dbo.Tables a where CanUsePreformation=1"
               + " and InnerID not in('" + reportIDs + "') and not exists(select 1 from " + FRSParam.FrsDataDBName + ".dbo.RPTPresentCacheConfig b where b.RptInnerID=a.InnerID)";

                // Returns 1 once the batch ran; the empty-input branch returns 0.
                if (!string.IsNullOrEmpty(sql))
                {
                    FRPTService.ExecSQL(sql);
                    return 1;
                }
            }
            else
            {
                // With no submitted reports, every enabled report is switched off and the whole
                // data-source cache is truncated.
                FRPTService.ExecSQL("update dbo.Tables set CanUsePreformation = 0 where CanUsePreformation=1;truncate table [RptDsnCache]");
            }
            return 0;
        }


        /// <summary>
        /// 删除配置
        /// </summary>
        public int DeleteConfig(List<RPTPresentCacheConfig> delEntities)
        {
            // Holds the value returned by ExecDataSQL for the whole batch, not a per-entity count
            // as in AddConfig.
            int rc = 0;
            if (delEntities.Count > 0)
            {
                string sql = string.Empty;
                foreach (var entity in delEntities)
                {
                    // Each entity adds a pair of statements that remove the setting row and all of
                    // its cache rows, so one call covers the whole list.
                    sql += string.Format(@" delete RPTPresentCacheConfig where IID = '{0}'   delete from [{1}] where ConfigIID = '{0}'",
                    entity.IID.ToString(), RPTPresentCache);
                }
                if (!string.IsNullOrEmpty(sql)) rc = FRPTService.ExecDataSQL(sql);
            }

            return rc;
        }

        /// <summary>
        /// 编辑配置输入参数已存在时，将原先的覆盖更新
        /// </summary>
        public int CoverEditConfig(List<RPTPresentCacheConfig> coverEditEntities, FIDbTransaction tran)
        {
            // Used for settings whose period and keys are unchanged, or whose IID is not in the
            // stored table. Unlike EditConfig, it leaves their cache rows in place.
            int rc = 0;
            if (coverEditEntities.Count > 0)
            {
                foreach (var entity in coverEditEntities)
                {
                    string sqlFragement = " delete RPTPresentCacheConfig where IID = {0};";
                    sqlFragement += @" insert RPTPresentCacheConfig(IID,RptInnerID,Offset,Department,DepartmentKeys,Location,LocationKeys,BasePeriod,CreateTime,LastCacheTime) ";
                    sqlFragement += @" values({0},{1},{2},{3},{4},{5},{6},{7},{8},{9});";

                    // Same rule as in EditConfig: an absent or minimum LastCacheTime is written as
                    // null, so an untouched setting keeps its last cache time.
                    string lastCacheTime = @entity.LastCacheTime != null && @entity.LastCacheTime > DateTime.MinValue
                        ? @entity.LastCacheTime.Value.ToString("yyyy-MM-dd HH:mm:ss")
                        : null;
                    FRPTService.ExecSQL(sqlFragement, tran, entity.IID.ToString(), entity.RptInnerID.ToString(), entity.Offset, entity.Department,
                                                        entity.DepartmentKeys, entity.Location, entity.LocationKeys,
                                                        entity.BasePeriod, entity.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"), lastCacheTime);
                    rc++;
                }
            }

            return rc;
        }

        /// <summary>
        /// 取消以前的配置信息
        /// </summary>
        public int ClearAllConfig(FIDbTransaction tran)
        {
            int rc = 0;
            string sql = @"delete from RPTPresentCacheConfig";
            // The transaction's connection object is cast to SqlTransaction so the delete runs in
            // the same transaction as the inserts that follow in SaveAllPreformationConfigInfo.
            if (!string.IsNullOrEmpty(sql)) rc = FRPTService.ExecDataSQL(sql, (SqlTransaction)tran.Transaction);

            return rc;
        }

        /// <summary>
        /// 删除无效的缓存数据（不存在且未启动配置中的缓存）
        /// </summary>
        public int ClearCacheNotInConfig()
        {
            int rc = 0;
            // Removes cache rows tied to a setting that no longer exists. Rows with a null
            // ConfigIID are kept.
            string sql = @"delete t1 from [RPTPresentCache] t1
                           where t1.ConfigIID is not null
	                           and not exists(select 1 from RPTPresentCacheConfig t2 where t2.IID = t1.ConfigIID)";
            if (!string.IsNullOrEmpty(sql)) rc = FRPTService.ExecDataSQL(sql);

            return rc;
        }
        #endregion

        #region 获取配置

        /// <summary>
        /// 根据报表内部ID获取配置信息
        /// </summary>
        public List<RPTPresentCacheConfig> GetConfigs(string rptInnerID)
        {
            // Reads only the settings of one report, whatever that report's CanUsePreformation
            // flag is.
            DataTable configInfoDT = FRPTService.GetDatatableFromData(
                @"select * from RPTPresentCacheConfig where [RptInnerID] = {0}", rptInnerID);
            return initRPTPresentCacheConfig(configInfoDT);
        }

        /// <summary>
        /// 获取所有的可发起预制计算的配置信息
        /// </summary>
        public List<RPTPresentCacheConfig> GetAllConfigs()
        {
            // Only settings whose report has CanUsePreformation = 1 are returned. The settings
            // table is qualified with the data database name because Tables is read from the
            // database GetDataTableBySQL connects to.
            DataTable configInfoDT = FRPTService.GetDataTableBySQL(string.Format(
                @"select t1.* from {0}.dbo.RPTPresentCacheConfig t1
                           inner join Tables t2 on t2.InnerID = t1.RptInnerID
                           where t2.CanUsePreformation = 1", FRSParam.FrsDataDBName));
            return initRPTPresentCacheConfig(configInfoDT);
        }

        /// <summary>
        /// 初始化参数
        /// </summary>
        private static List<RPTPresentCacheConfig> initRPTPresentCacheConfig(DataTable configInfoDT)
        {
            // A null table yields an empty list, never null, so callers can enumerate the result
            // directly.
            List<RPTPresentCacheConfig> returnValue = new List<RPTPresentCacheConfig>();
            if (configInfoDT != null)
            {
                foreach (DataRow dr in configInfoDT.Rows)
                {
                    RPTPresentCacheConfig item = new RPTPresentCacheConfig();
                    Guid _iid = Guid.Empty;
                    // A missing or unparsable GUID leaves the field as Guid.Empty instead of
                    // failing the whole read.
                    Guid.TryParse(Zenlanix.Data.FIDbAccess.GetFieldString(dr["IID"], string.Empty), out _iid);
                    item.IID = _iid;
                    Guid _rptInnerID = Guid.Empty;
                    Guid.TryParse(Zenlanix.Data.FIDbAccess.GetFieldString(dr["RptInnerID"], string.Empty), out _rptInnerID);
                    item.RptInnerID = _rptInnerID;
                    item.Offset = Zenlanix.Data.FIDbAccess.GetFieldInt(dr["Offset"], 0);
                    item.BasePeriod = Zenlanix.Data.FIDbAccess.GetFieldString(dr["BasePeriod"], string.Empty);
                    item.Department = Zenlanix.Data.FIDbAccess.GetFieldString(dr["Department"], string.Empty);
                    item.DepartmentKeys = Zenlanix.Data.FIDbAccess.GetFieldString(dr["DepartmentKeys"], string.Empty);
                    item.Location = Zenlanix.Data.FIDbAccess.GetFieldString(dr["Location"], string.Empty);
                    item.LocationKeys = Zenlanix.Data.FIDbAccess.GetFieldString(dr["LocationKeys"], string.Empty);
                    item.CreateTime = Zenlanix.Data.FIDbAccess.GetFieldDateTime(dr["CreateTime"], DateTime.MinValue);
                    DateTime tmpLastCacheTime = Zenlanix.Data.FIDbAccess.GetFieldDateTime(dr["LastCacheTime"], DateTime.MinValue);
                    // LastCacheTime stays unset when the column is empty, since the reader then
                    // returns DateTime.MinValue.
                    if (tmpLastCacheTime > DateTime.MinValue) item.LastCacheTime = tmpLastCacheTime;
                    // ID is only read when the query supplies it. GetConfigsFromPool selects the
                    // pool row's ID, which UpdateConfigInPool and FailedCalcXcellerator later use
                    // to address that pool row.
                    if (configInfoDT.Columns.Contains("ID"))
                    {
                        item.ID = Zenlanix.Data.FIDbAccess.GetFieldInt(dr["ID"], 0);
                    }
                    returnValue.Add(item);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// 获取所有的配置信息（包括停用的报表）
        /// </summary>
        public static List<RPTPresentCacheConfig> GetAllConfigsIncludeDisable()
        {
            // Reads the settings table without joining Tables, so settings of reports that are
            // switched off are included. SaveAllPreformationConfigInfo compares against this list.
            DataTable configInfoDT = FRPTService.GetDatatableFromData(@"select * from RPTPresentCacheConfig");
            return initRPTPresentCacheConfig(configInfoDT);
        }
        #endregion

        #region 预制报表开关设置
        /// <summary>
        /// 获取预制报表开关设置
        /// </summary>
        /// <param name="rptInnerID">报表内部ID</param>
        /// <returns>预制报表开关状态（0-Normal;1-Enable;-1-Disable;2-ExpressSettingCount）</returns>
        public int IsEnableReportPreformation(string rptInnerID)
        {
            // Stays 0 when the report row is missing or the value does not parse as an integer. A
            // database null becomes an empty string, which fails TryParse and yields 0.
            int value = 0;
            DataTable ReportSetting = FRPTService.GetDatatable(
                @"select CanUsePreformation from Tables where [InnerID] = {0}", rptInnerID);
            if (ReportSetting.Rows.Count > 0
                && ReportSetting.Rows[0]["CanUsePreformation"] != null
                && !int.TryParse(ReportSetting.Rows[0]["CanUsePreformation"].ToString(), out value))
            {
                value = 0;
            }
            return value;
        }

        /// <summary>
        /// 判断报表是否存在
        /// </summary>
        public bool IsReportExists(string rptInnerID)
        {
            // A report exists when the query returns a non-empty InnerID.
            return !string.IsNullOrEmpty(FRPTService.GetRC1String(
                                  "select InnerID from Tables where InnerID = {0}", rptInnerID));
        }

        /// <summary>
        /// 判断报表是否期间表
        /// </summary>
        public bool IsReportByRange(string rptInnerID)
        {
            string sql = "select ByRange from [Tables] where [InnerID] = {0}";
            // Only a ByRange value of exactly 1 counts as a range report.
            return FRPTService.GetRC1Int(sql, rptInnerID) == 1;
        }

        /// <summary>
        /// 判断当前License是否允许启动预制计算
        /// </summary>
        /// <returns>Enable-Enable;Diabled-Disable;OverLimit-超过License限定个数</returns>
        public string IsLicenseEnablePreformation()
        {
            // This value is kept when the license limit is exactly 0 and no report is enabled.
            string returnValue = "Diabled";
            int usedPreformationCount = this.GetPreformationCount();
            // A negative limit means no limit. A limit below the current count gives OverLimit;
            // for example, limit 5 with 6 enabled reports is OverLimit, while limit 5 with 5
            // reports is Enable. Limit 0 with 3 enabled reports also reaches OverLimit, because 0
            // < 3 is tested before the positive check.
            if (FRSLicense.PreCalcReports < 0) returnValue = "Enable";
            else if (FRSLicense.PreCalcReports < usedPreformationCount) returnValue = "OverLimit";
            else if (FRSLicense.PreCalcReports > 0) returnValue = "Enable";

            return returnValue;
        }

        /// <summary>
        /// Counts reports in Tables whose CanUsePreformation is 1.
        /// </summary>
        public int GetPreformationCount()
        {
            int usedPreformationCount = 0;
            DataTable dt = FRPTService.GetDataTableBySQL(@"select Count(1) as UsedPreformationCount from Tables where [CanUsePreformation] = 1");
            if (dt.Rows.Count > 0)
            {
                usedPreformationCount = int.Parse(dt.Rows[0]["UsedPreformationCount"].ToString());
            }
            return usedPreformationCount;
        }

        /// <summary>
        /// Same count as GetPreformationCount but without the given report, so re-enabling an
        /// already enabled report does not count it twice.
        /// </summary>
        private int GetPreformationCountExceptCurRpt(string rptInnerID)
        {
            int usedPreformationCount = 0;
            DataTable dt = FRPTService.GetDatatable(@"select Count(1) as UsedPreformationCount from Tables where [CanUsePreformation] = 1 and InnerID <> {0}", rptInnerID);
            if (dt.Rows.Count > 0)
            {
                usedPreformationCount = int.Parse(dt.Rows[0]["UsedPreformationCount"].ToString());
            }
            return usedPreformationCount;
        }

        /// <summary>
        /// 判断在当前报表需要设置为Preformation的情况下，是否还可以设置License下可以设置的个数
        /// </summary>
        /// <param name="setRptInnerID">将设置为Preformation的报表InnerID</param>
        /// <returns>是-设置报表后相关清除操作由调用端自行执行</returns>
        public bool CanSetMoreReportForPreformation(string setRptInnerID)
        {
            bool returnValue = true;
            // With a positive limit, room exists only if the other enabled reports are fewer than
            // the limit. For example, limit 3 with 2 others allows it and 3 others refuses it. A
            // negative limit always allows, and 0 always refuses.
            if (FRSLicense.PreCalcReports > 0)
            {
                int usedPreformationCount = this.GetPreformationCountExceptCurRpt(setRptInnerID);
                returnValue = FRSLicense.PreCalcReports > usedPreformationCount;
            }
            else if (FRSLicense.PreCalcReports == 0) returnValue = false;

            return returnValue;
        }

        /// <summary>
        /// 设置预制报表开关
        /// </summary>
        public string EnableReportPreformation(string rptInnerID, int canUsePreformation)
        {
            string returnValue = "Successed";
            try
            {
                // The flag update and the RptDsnCache delete run as one batch, with {1} used in
                // both. Any exception is turned into the "Error" result instead of being rethrown.
                FRPTService.FRSDB.ExecSQL(@"update [Tables] set CanUsePreformation = {0} where [InnerID] = {1}; delete [RptDsnCache] where [RptInnerID] = {1}",
                         canUsePreformation, rptInnerID);
            }
            catch (Exception)
            {
                returnValue = "Error";
            }
            return returnValue;
        }
        #endregion

        #region Others
        /// <summary>
        /// 针对特殊字符作出处理，禁止传入
        /// </summary>
        /// <param name="Str">需要检查的字符串</param>
        private bool ProcessSqlStr(string Str)
        {
            // Each keyword carries its trailing space, and IndexOf is an ordinal, case-sensitive
            // match. "select x" is flagged, but "SELECT x" or "select" at the end of the string is
            // not.
            string SqlStr = "exec |insert |select |delete |update |count |chr |mid |master |truncate |char |declare ";
            bool ErrorStr = false;
            try
            {
                if (Str != "")
                {
                    foreach (string i in SqlStr.Split('|'))
                    {
                        if (Str.IndexOf(i) >= 0)
                        {
                            ErrorStr = true;
                        }
                    }
                }
            }
            catch
            {
                // Any failure while checking counts the string as rejected.
                ErrorStr = true;
            }
            return ErrorStr;
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            // Doubles single quotes so a value can sit inside a quoted SQL literal. Null passes
            // through unchanged.
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion

        #region Xcellerator

        /// <summary>
        /// 启动Xcellerator任务，将任务进行写入
        /// </summary>
        public static void WriteConfigToPool(IEnumerable<RPTPresentCacheConfig> configs)
        {
            // Builds one batch for all settings, each statement starting with ';'. An empty input
            // leaves the string empty and sends nothing.
            string sql = string.Empty;
            foreach (var item in configs)
            {
                // A setting is queued only if it has no pending (CalcState 0) row. A running row
                // does not block a new pending one, so one IID can have two pool rows;
                // FailedCalcXcellerator relies on that case.
                sql += string.Format(@";if not exists(select 1 from {1} where IID = '{0}' and CalcState = 0)
	                        insert {1}(IID,CalcState) values('{0}',0)", item.IID.ToString(), CalcXcelleratorPool);
            }
            if (!string.IsNullOrEmpty(sql))
            {
                try
                {
                    FRPTService.ExecDataSQL(sql);
                }
                catch (Exception ex)
                {
                    // Failures are only logged, so callers such as the timer thread keep running.
                    RPTPubFun.WriteToLog("Error", "RPTCacheConfigManager.WriteConfigToPool", ex.ToString());
                }
            }
        }

        /// <summary>
        /// 启动Xcellerator任务，将任务进行写入
        /// </summary>
        public static void WriteConfigToPool(IEnumerable<Guid> configs)
        {
            // Same queuing as the overload above, taking bare setting IIDs. RefreshXcellerator
            // uses this overload.
            string sql = string.Empty;
            foreach (var item in configs)
            {
                sql += string.Format(@";if not exists(select 1 from {1} where IID = '{0}' and CalcState = 0)
	                        insert {1}(IID,CalcState) values('{0}',0)", item.ToString(), CalcXcelleratorPool);
            }
            if (!string.IsNullOrEmpty(sql))
            {
                try
                {
                    FRPTService.ExecDataSQL(sql);
                }
                catch (Exception ex)
                {
                    RPTPubFun.WriteToLog("Error", "RPTCacheConfigManager.WriteConfigToPool", ex.ToString());
                }
            }
        }

        /// <summary>
        /// 获取计算任务
        /// </summary>
        private static List<RPTPresentCacheConfig> GetConfigsFromPool()
        {
            List<RPTPresentCacheConfig> lstResult = null;
            // Picks at most one pool row together with its setting. The row is either pending, or
            // marked running but with no unexpired Mutex row whose LockedBy holds its IID, which
            // lets work abandoned by another server be taken over.
            string sql = string.Format(
                @"select top 1 t1.ID,t2.* from {0}.dbo.{1} t1 
                                        inner join {0}.dbo.[{2}] t2 on t2.IID = t1.IID 
                                        where t1.CalcState = 0 
                                            or (t1.CalcState = 1 and not exists(select 1 from {0}.dbo.[Mutex] t3 where Cast(t1.IID as nvarchar(50)) = t3.LockedBy and ExpireTime > GetDate()))",
                FRSParam.FrsDataDBName, CalcXcelleratorPool, RPTPresentCacheConfig);
            try
            {
                // When the HTMLXcellerator system parameter is not "Yes", no task is taken and
                // null is returned.
                if (!G5Xcellerator())
                {
                    return null;
                }
                DataTable configInfoDT = FRPTService.GetDataTableBySQL(sql);
                lstResult = initRPTPresentCacheConfig(configInfoDT);
                // A task was found but this server already runs its maximum, so nothing is
                // returned and the row stays for a later tick or another server.
                if (lstResult != null && lstResult.Count > 0 && !CanGetXcelleratorTask())
                {
                    lstResult = null;
                }
            }
            catch (Exception ex)
            {
                // On error lstResult may still be null or hold the rows read so far, and that
                // value is returned.
                RPTPubFun.WriteToLog("Error", "RPTCacheConfigManager.GetConfigsFromPool", ex.ToString());
            }
            return lstResult;
        }

        private static bool CanGetXcelleratorTask()
        {
            bool canStart = true;
            try
            {
                string serverName = GetServerAndSiteName();
                // Counts running pool rows tagged with this machine and site name, so the limit
                // applies per server and site, not globally.
                int curCount = FRPTService.GetRC1Int(string.Format("select count(1) from {0}.dbo.{2} where CalcState = 1 and ServerName = N'{1}'", FRSParam.FrsDataDBName, serverName, CalcXcelleratorPool));
                int maxCount = FRPTService.GetRC1Int("SELECT [Value] FROM [sysParams] where Parameter='XcelleratorCalcingCount'");
                // A missing, zero or negative XcelleratorCalcingCount falls back to 10; for
                // example, 9 running tasks under the default still allows one more.
                if (maxCount <= 0)
                    maxCount = 10;
                canStart = curCount < maxCount;
            }
            catch { }
            return canStart;
        }



        /// <summary>
        /// 开始执行任务
        /// </summary>
        public static void UpdateConfigInPool(RPTPresentCacheConfig config)
        {
            string serverName = GetServerAndSiteName();
            // Marks the pool row as running and tags it with this server's name and start time.
            // CanGetXcelleratorTask and ReCalcXcelleratorTaskOfUnCompleted later find rows by that
            // name.
            string sql = string.Format("update {2} set CalcState = 1,[ServerName] = N'{0}',[CalcBeginTime] = getdate() where ID = {1}",
                            serverName, config.ID, CalcXcelleratorPool);
            if (!string.IsNullOrEmpty(sql))
            {
                try
                {
                    FRPTService.ExecDataSQL(sql);
                }
                catch (Exception ex)
                {
                    RPTPubFun.WriteToLog("Error", "RPTCacheConfigManager.UpdateConfigInPool", ex.ToString());
                }
            }
        }

        /// <summary>
        /// 任务执行完成
        /// </summary>
        public static void UpdateConfigOnTaskCompleted(string configIID)
        {
            // Only stamps the setting's LastCacheTime; the pool row is removed separately by
            // DeleteCalcXcelleratorTask.
            string sql = @";update [RPTPresentCacheConfig] set [LastCacheTime] = getdate() where IID = {0}";
            try
            {
                FRPTService.ExecDataSQL(sql, configIID);
                // Each finished task pulls the next one from the pool right away, so tasks run
                // back to back without waiting for the 30-second timer.
                List<RPTPresentCacheConfig> nextConfigs = GetConfigsFromPool();
                if (nextConfigs != null && nextConfigs.Count > 0)
                    RPTCalcPreformation.StartCalcPreformation(nextConfigs);
            }
            catch (Exception ex)
            {
                RPTPubFun.WriteToLog("Error", "RPTCacheConfigManager.UpdateConfigOnTaskCompleted", ex.ToString());
            }
        }


        /// <summary>
        /// 计算失败
        /// </summary>
        public static void FailedCalcXcellerator(RPTPresentCacheConfig config)
        {
            // When the same IID has more than one pool row, the failed row is deleted and the
            // other row stays. Otherwise the failed row goes back to pending, so it is retried
            // later.
            string sql = string.Format(@"if ISNULL((select COUNT(1) from dbo.{2} where IID = '{0}'),0) > 1
	                                        delete {2} where ID = {1}
                                         else 
                                            update {2} set CalcState = 0 where ID = {1}", config.IID.ToString(), config.ID, CalcXcelleratorPool);
            try
            {
                FRPTService.ExecDataSQL(sql);
            }
            catch (Exception ex)
            {
                RPTPubFun.WriteToLog("Error", "RPTCacheConfigManager.FailedCalcXcellerator", ex.ToString());
            }

        }

        /// <summary>
        /// 删除已经完成的任务
        /// </summary>
        public static void DeleteCalcXcelleratorTask(int taskID)
        {
            string sql = string.Format("delete {1} where ID = {0}", taskID, CalcXcelleratorPool);
            try
            {
                FRPTService.ExecDataSQL(sql);
            }
            catch (Exception ex)
            {
                RPTPubFun.WriteToLog("Error", "RPTCacheConfigManager.DeleteCalcXcelleratorTask", ex.ToString());
            }
        }

        /// <summary>
        /// 获取服务器名称和站点名称
        /// </summary>
        private static string GetServerAndSiteName()
        {
            string serverName = string.Empty;
            try
            {
                // The result looks like "MACHINE_Site". If reading the site name throws, the
                // machine name alone is returned, without the underscore.
                serverName = System.Environment.MachineName;
                // The site's name as HostingEnvironment gives it (ApplicationHost.GetSiteName() on IIS);
                // Mono's System.Web has no HostingEnvironment.ApplicationHost.
                serverName += "_" + System.Web.Hosting.HostingEnvironment.SiteName;
            }
            catch (Exception)
            {
            }
            return serverName;
        }

        /// <summary>
        /// 将指定服务器指定站点正在计算中的任务，重置为待计算
        /// </summary>
        private static void ReCalcXcelleratorTaskOfUnCompleted()
        {
            // Uses the same server-and-site tag that UpdateConfigInPool wrote, so only this
            // server's rows are reset.
            string serverName = GetServerAndSiteName();
            // First removes the Mutex rows held by this server's running tasks, then puts those
            // tasks back to pending. After that, GetConfigsFromPool can hand them out again on any
            // server.
            string sql = string.Format(
                @";delete t2 from {1} t1 
                                          inner join Mutex t2 on Cast(t1.IID as nvarchar(50)) = t2.LockedBy 
                                          where t1.CalcState = 1 and t1.ServerName = N'{0}' 
                                        ;update {1} set CalcState = 0 where CalcState = 1 and ServerName = N'{0}'", serverName, CalcXcelleratorPool);
            try
            {
                FRPTService.ExecDataSQL(sql);
            }
            catch (Exception ex)
            {
                RPTPubFun.WriteToLog("Error", "RPTCacheConfigManager.ReCalcXcelleratorTaskOfUnCompleted", ex.ToString());
            }
        }

        /// <summary>
        /// 停止时，打印信息至日志
        /// </summary>
        public static void ApplicationStop()
        {
            // Logs the server-and-site tag and the local time at shutdown.
            string logInfo = string.Format("Server:{0},  Time:{1}", GetServerAndSiteName(), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            RPTPubFun.WriteToLog("Application_Stop", "CalcPreformation", logInfo);
        }

        /// <summary>
        /// 删除无效的任务
        /// </summary>
        private static void DeleteInvalidTask()
        {
            // Removes pool rows whose setting no longer exists, such as rows for settings dropped
            // by a later save.
            string sql = @";delete t1 from RPTCalcXcelleratorPool t1 
                            where not exists(select 1 from RPTPresentCacheConfig t2 where t2.IID = t1.IID)";
            try
            {
                FRPTService.ExecDataSQL(sql);
            }
            catch (Exception ex)
            {
                RPTPubFun.WriteToLog("Error", "RPTCacheConfigManager.DeleteInvalidTask", ex.ToString());
            }
        }


        /// <summary>
        /// 启动定时器
        /// </summary>
        public static void SetTimer(Timer xcelleratorTaskTimer)
        {
            // Logs the server-and-site tag when the timer is set up.
            string logInfo = string.Format("Server:{0},  Time:{1}", GetServerAndSiteName(), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            RPTPubFun.WriteToLog("SetTimer", "CalcPreformation", logInfo);
            if (xcelleratorTaskTimer != null)
            {
                // The handler is attached and the cleanup below runs only when a timer is
                // supplied. A null timer only gets the log entry.
                xcelleratorTaskTimer.Enabled = true;
                xcelleratorTaskTimer.Elapsed += new ElapsedEventHandler(xcelleratorTaskTimer_Elapsed);
                // Dropping orphaned tasks and resetting this server's interrupted tasks here keeps
                // stale rows from being handed out on the first ticks.
                DeleteInvalidTask();  //删除无效的任务
                ReCalcXcelleratorTaskOfUnCompleted();
            }
        }

        /// <summary>
        /// Each tick takes at most one task, and only when the server is below its running limit.
        /// </summary>
        private static void xcelleratorTaskTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            List<RPTPresentCacheConfig> lstEntities = GetConfigsFromPool();
            if (lstEntities != null && lstEntities.Count > 0)
                RPTCalcPreformation.StartCalcPreformation(lstEntities);
        }


        public void SaveAllPreformationConfigInfo(ReportXcelleratorConfigManager[] _reportConfigs, string ClientLanguage)
        {
            #region ValidateGeneralInfo
            // Checks run in this order: period format first, then duplicate combinations, then
            // empty keys. The first failing check throws a localized message, with an English
            // fallback when the resource is missing.
            if (!ValidateData(_reportConfigs))
            {
                string txtResult = FRPTLanguage.GetResource(ClientLanguage, "BLRD0136");
                if (string.IsNullOrEmpty(txtResult)) txtResult = "Range of Periods has an invalid value.";
                throw FIError.Exception(0, txtResult);
            }
            if (HasRepeationItem(_reportConfigs))
            {
                string txtResult = FRPTLanguage.GetResource(ClientLanguage, "BLRD0132");
                if (string.IsNullOrEmpty(txtResult)) txtResult = "Same combination already exists.";
                throw FIError.Exception(0, txtResult);
            }
            foreach (ReportXcelleratorConfigManager item in _reportConfigs)
            {
                // Both DepartmentKeys and LocationKeys must be non-empty in every setting of every
                // report.
                if (item.Configs.Any(m => string.IsNullOrEmpty(m.LocationKeys) || string.IsNullOrEmpty(m.DepartmentKeys)))
                {
                    string txtResult = FRPTLanguage.GetResource(ClientLanguage, "BLRD0133");
                    if (string.IsNullOrEmpty(txtResult)) txtResult = "Department or location can't be empty.";
                    throw FIError.Exception(0, txtResult);
                }
            }
            #endregion

            #region AddPreforamtionConfig

            List<RPTPresentCacheConfig> addList = new List<RPTPresentCacheConfig>();
            List<RPTPresentCacheConfig> editList = new List<RPTPresentCacheConfig>();
            List<RPTPresentCacheConfig> coverEditList = new List<RPTPresentCacheConfig>();
            List<RPTPresentCacheConfig> origConfigs = GetAllConfigsIncludeDisable();
            List<FReportValueObjectClient> reports = FI.FIC.Models.FRPT.ReportManager.GetReportValueObjects(ClientLanguage);
            foreach (ReportXcelleratorConfigManager item in _reportConfigs)
            {
                if (item.Configs == null || item.Configs.Length == 0) continue;

                // Records the report's current enabled state as the old state, so
                // EditConfigReportInfo clears the data-source cache only when the state changes.
                FReportValueObjectClient rpt = reports.FirstOrDefault(m => m.InnerID == item.Configs[0].RptInnerID);
                if (rpt != null) item.OldIsEnablePreformation = rpt.CanUsePreformation;
                // The old report ID must be taken from the first setting before the loop
                // overwrites RptInnerID with item.ReportID. Otherwise a report change could not be
                // detected.
                item.OldReportID = item.Configs[0].RptInnerID;

                foreach (RPTPresentCacheConfig config in item.Configs)
                {
                    // Offset is always reset to 0, whatever the client sent.
                    config.Offset = 0;//默认都设置为0
                    config.RptInnerID = item.ReportID;
                    // A setting with an empty IID is new and gets a fresh IID and creation time.
                    if (config.IID == Guid.Empty)
                    {
                        config.IID = Guid.NewGuid();
                        config.CreateTime = DateTime.Now;
                        addList.Add(config);
                    }
                    else
                    {
                        // An existing setting counts as edited only when its stored base period,
                        // department keys or location keys differ. Its old values go along so
                        // EditConfig can choose which cache rows to drop.
                        RPTPresentCacheConfig origConfig = origConfigs.FirstOrDefault(m => m.IID == config.IID && (
                            m.BasePeriod != config.BasePeriod || m.DepartmentKeys != config.DepartmentKeys || m.LocationKeys != config.LocationKeys));
                        if (origConfig != null)
                        {
                            config.OldBasePeriod = origConfig.BasePeriod;
                            config.OldDepartmentKeys = origConfig.DepartmentKeys;
                            config.OldLocationKeys = origConfig.LocationKeys;
                            editList.Add(config);
                        }
                        else
                        {
                            // An unchanged setting, or one whose IID is not in the stored table,
                            // is written back as it is and keeps its cache.
                            coverEditList.Add(config);
                        }
                    }

                }
            }

            // 先删后插在同一事务中，任何一条失败都回滚并抛出，原有配置保持不变
            using (FIDbTransaction tran = FRPTService.BeginDataDbTransaction())
            {
                // The whole table is cleared and every submitted setting is inserted again.
                // Settings left out by the client are therefore removed, and their cache rows are
                // dropped by ClearCacheNotInConfig below.
                this.ClearAllConfig(tran);
                this.AddConfig(addList, tran);
                this.EditConfig(editList, tran);
                this.CoverEditConfig(coverEditList, tran);
                tran.Commit();
            }
            // Runs after the commit, outside the transaction, so it sees the new set of settings.
            this.ClearCacheNotInConfig();
            // Report flags and data-source caches are updated last, once the settings table has
            // its final content.
            this.EditConfigReportInfo(_reportConfigs);

            #endregion
        }

        private bool HasRepeationItem(ReportXcelleratorConfigManager[] _reportConfigs)
        {
            bool hasRepeation = false;
            foreach (ReportXcelleratorConfigManager report in _reportConfigs)
            {
                // Sorting by the three keys places equal combinations next to each other, so
                // comparing neighbours finds every duplicate. Duplicates are only looked for
                // within one report. For example, two settings with department "A", location "L"
                // and period "0" in the same report give true.
                List<RPTPresentCacheConfig> lstConfigs = report.Configs
                .OrderBy(m => m.DepartmentKeys).ThenBy(m => m.LocationKeys).ThenBy(m => m.BasePeriod).ToList();

                for (int i = 0; i < lstConfigs.Count - 1; i++)
                {
                    if (lstConfigs[i].DepartmentKeys == lstConfigs[i + 1].DepartmentKeys
                        && lstConfigs[i].LocationKeys == lstConfigs[i + 1].LocationKeys
                        && lstConfigs[i].BasePeriod == lstConfigs[i + 1].BasePeriod)
                    {
                        hasRepeation = true;
                    }
                }
            }
            return hasRepeation;
        }

        /// <summary>
        /// 验证报表预制计算配置参数
        /// </summary>
        private bool ValidateData(ReportXcelleratorConfigManager[] _reportConfigs)
        {
            bool hasError = false;
            foreach (ReportXcelleratorConfigManager report in _reportConfigs)
            {
                foreach (RPTPresentCacheConfig config in report.Configs)
                {
                    if (string.IsNullOrEmpty(config.BasePeriod))
                    {
                        hasError = true;
                        continue;
                    }

                    // Accepted forms are a single integer or two integers joined by '~', and the
                    // first part may be empty. For example, "-3~0", "2" and "~2" pass, while "3~"
                    // fails because the empty second part does not parse.
                    string[] periodarr = config.BasePeriod.Split('~');
                    int val;
                    if (periodarr[0] != "" && !int.TryParse(periodarr[0], out val))
                    {
                        hasError = true;
                        continue;
                    }

                    if (periodarr.Length > 1)
                    {
                        if (!int.TryParse(periodarr[1], out val))
                        {
                            hasError = true;
                            continue;
                        }
                    }
                    else if (periodarr.Length > 2)
                    {
                        hasError = true;
                        continue;
                    }
                }
            }
            return !hasError;
        }


        #region 预制计算引擎定时器相关方法

        internal static void RefreshXcellerator(string[] configIIDs)
        {
            // A null or empty array does nothing.
            if (configIIDs != null && configIIDs.Length > 0)
            {
                Guid iidOut;
                List<Guid> configIIDList = new List<Guid>();
                foreach (string iid in configIIDs)
                {
                    // Strings that are not valid GUIDs are skipped, and the rest are queued.
                    if (Guid.TryParse(iid, out iidOut))
                    {
                        configIIDList.Add(iidOut);
                    }
                }
                // The license check and the pool write run on a thread-pool thread, so the caller
                // returns without waiting for the database.
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(RefreshXcellerator), configIIDList);
            }
        }

        private static void RefreshXcellerator(object obj)
        {
            List<Guid> configIIDList = obj as List<Guid>;
            if (configIIDList != null && configIIDList.Count > 0)
            {
                RPTCacheConfigManager RptCacheCfgMngr = new RPTCacheConfigManager();
                // Tasks are queued only when the license state is exactly "Enable".
                if (RptCacheCfgMngr.IsLicenseEnablePreformation()!="Enable")
                {
                    return;
                }
                WriteConfigToPool(configIIDList);
            }
        }


        public static void CalcReportPreformations()
        {
            //1.判断是否配置了预制计算的时间
            string timeConfigValue = FRPTService.GetRC1String("SELECT [Value] FROM [sysParams] where Parameter='PreformationTime'");
            if (!string.IsNullOrEmpty(timeConfigValue))
            {
                // PreformationTime is a comma-separated list of clock times. If the value contains
                // only commas, no entries remain, the time check is skipped and the run goes on.
                string[] timeConfigValues = timeConfigValue.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                if(timeConfigValues.Length > 0)
                {
                    bool inTimeRange = false;
                    DateTime now = DateTime.Now;
                    foreach (var time in timeConfigValues)
                    {
                        DateTime configTime = Convert.ToDateTime(time);
                        // A time matches when the hour is equal and the current minute is in
                        // [configured minute, configured minute + 5). For example, with "16:30",
                        // 16:33 matches and 16:35 does not, so a 5-minute loop normally hits each
                        // configured time once. An entry that Convert.ToDateTime cannot read
                        // throws out of this method.
                        if(now.Hour == configTime.Hour && now.Minute >= configTime.Minute && now.Minute < configTime.Minute+ 5) //4:05预制的定时器，通过改configTime.Minute+ 5 作为5分钟定时器的偏移量
                        {
                            inTimeRange = true;
                            break;
                        }
                    }
                    if (!inTimeRange) // 不在预制计算配置时间区间内，不执行预制计算
                        return;
                }
            }else
                return;//没有配置预置计算的时间，不执行预制计算
            //2.判断enable的预置计算报表
            if (!G5Xcellerator())
            {
                return;
            }
            RPTCacheConfigManager RptCacheCfgMngr = new RPTCacheConfigManager();
            if (RptCacheCfgMngr.IsLicenseEnablePreformation() != "Enable")
            {
                return;
            }
            //3.分布式执行
            string logInfo = "CalcReportPreformations";
            // Only the first server to take this Mutex within 300 seconds queues the tasks.
            // Servers that find it already held return without doing anything.
            if (!XcelleratorLocked(logInfo.GetHashCode(), logInfo, 300))
            {
                RPTCacheConfigManager cacheConfigMngr = new RPTCacheConfigManager();
                List<RPTPresentCacheConfig> configs = null;
                try
                {
                    configs = cacheConfigMngr.GetAllConfigs();
                }
                catch (Exception ex)
                {
                    RPTPubFun.WriteToLog("Error", "FDataImporter.CalcReportPreformations", ex.ToString());
                }
                // A failed read is logged and ends the run, so a half-built pool is never written.
                if (configs == null)
                    return;

                RPTCacheConfigManager.WriteConfigToPool(configs);
            }
        }

        internal static bool G5Xcellerator()
        {
            string returnValue = FRPTService.GetRC1String("SELECT [Value] FROM [sysParams] where Parameter='HTMLXcellerator'");
            // Preformation is on only when the HTMLXcellerator parameter equals "Yes", ignoring
            // case.
            return returnValue.Equals("Yes", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 新进程创建FRSMutext互斥锁
        /// </summary>
        /// <param name="id">所进行动作的ID</param>
        /// <param name="lockedBy">所进行动作</param>
        /// <param name="expireSeconds">动作进行多少秒后自动失效</param>
        /// <returns>True：锁定失败</returns>
        public static bool XcelleratorLocked(int id, string lockedBy, int expireSeconds)
        {
            try
            {
                // An expired row of the same resource and holder is removed first, so an old lock
                // does not block forever.
                FRPTService.ExecDataSQL("delete from Mutex where ExpireTime<=GetDate() and ResourceID={0} and LockedBy = {1}", id.ToString(), lockedBy);

                // A live lock means another holder has it, and true is returned. Otherwise a new
                // row expiring expireSeconds from now is inserted and false is returned.
                if (FRPTService.GetRC1Int("select count(*) from " + FRSParam.FrsDataDBName + ".dbo.Mutex where ResourceID={0} and LockedBy = {1}", id.ToString(), lockedBy) > 0)
                {
                    return true;
                }
                else
                {
                    FRPTService.ExecDataSQL("insert Mutex(ResourceID,LockedBy,LockTime,ExpireTime) values({0},{1},GetDate(),DATEADD(S," + expireSeconds.ToString() + ",GETDATE()))"
                                      , id.ToString(), lockedBy);
                    return false;
                }
            }
            catch
            {
                // On a database error, false is returned, which callers read as "not locked" and
                // go ahead.
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Shared by XcelleratorStart, which replaces it with a new instance, and XcelleratorStop,
        /// which stops and disposes whichever instance is current.
        /// </summary>
        private static Timer xcelleratorTaskTimer = new Timer();


        /// <summary>
        /// 在应用程序启动时，启动线程
        /// </summary>
        public static void XcelleratorStart()
        {
            try
            {
                // The background thread starts the five-minute loop; any failure to start it is
                // ignored, and the timer is still set up.
                System.Threading.Thread thread = new System.Threading.Thread(TimeCalcXcellerator);
                thread.Start();
            }
            catch (Exception)
            {
            }

            xcelleratorTaskTimer = new Timer();
            // The interval is 30000 ms, so every 30 seconds the timer tries to take one task from
            // the pool.
            xcelleratorTaskTimer.Interval = 30000;
            //启动定时器
            RPTCacheConfigManager.SetTimer(xcelleratorTaskTimer);
            //日志
            RPTPubFun.WriteToLog("Application_Start", "CalcPreformation", "");
        }

        /// <summary>
        /// 线程，使用time.sleep，每5分钟，发起一次预制计算
        /// </summary>
        private static void TimeCalcXcellerator(object obj)
        {
            // The first call runs at once; later calls follow every 300000 ms (5 minutes), which
            // matches the 5-minute window checked in CalcReportPreformations.
            int waitTime = 300000; //单位毫秒，等于5分钟
            while (true)
            {
                try
                {
                    // Every exception, including bad time entries, is swallowed so the loop never
                    // ends.
                    RPTCacheConfigManager.CalcReportPreformations();
                }
                catch
                {

                }
                System.Threading.Thread.Sleep(waitTime);
            }
        }


        /// <summary>
        /// 在应用程序停止时，停止定时器
        /// </summary>
        public static void XcelleratorStop()
        {
            // The timer is stopped before this server's running tasks are reset to pending, so no
            // new task starts between the two steps.
            xcelleratorTaskTimer.Stop();
            xcelleratorTaskTimer.Dispose();
            RPTCacheConfigManager.ReCalcXcelleratorTaskOfUnCompleted();
            RPTCacheConfigManager.ApplicationStop();
        }
        #endregion

    }
}
