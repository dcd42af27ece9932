/*
 * Runs SQL against two databases and builds report results on top of them. FRSDB, GetDatatable,
 * GetRC1* and ExecSQL use the report metadata connection string from FICHostEnvironment, while
 * FRSDataDB, GetDatatableFromData and ExecDataSQL use the ledger data connection string from
 * FRSParam. Queries written with {0}, {1} placeholders go through GetParamedSQL and
 * GetParamedCommand, which bind the supplied values as @p0, @p1 parameters. The remaining methods
 * use these helpers to read department and location trees, user access lists, report row and
 * column indexes and year ranges. They also load or render reports and return display data with
 * numeric error codes, and registering cell references in EXTREFCELL can start a cache refresh
 * through CalcZALVITRACache.
 */
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.Models.FRPT;
using FI.FIC.Models.FRPT.Budget;
using FI.FIC.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace FI.FIC.FrsCalculator
{
    public static class FRPTService
    {
        /// <summary>
        /// Returns a new FISqlConnection on the ledger data database on every access; nothing is
        /// cached, so two reads of this property give two independent objects.
        /// </summary>
        public static FIDbAccess FRSDataDB
        {
            get { return new FISqlConnection(FRSParam.FrsDataDbConnectionString); }
        }
        /// <summary>
        /// Same pattern as FRSDataDB but on the report metadata database: a fresh FISqlConnection
        /// each time the getter runs.
        /// </summary>
        public static FIDbAccess FRSDB
        {
            get { return new FISqlConnection(FICHostEnvironment.FrsDbConnectionString); }
        }
        public static DataTable GetDataTableBySQL(string sql)
        {
            return FRSDB.GetDataTableBySQL(sql);
        }
        /// <summary>
        /// Runs inside a transaction the caller owns, so the caller must have opened the connection
        /// and must commit or roll back; this method only executes and returns the affected row
        /// count.
        /// </summary>
        public static int ExecDataSQL(string sql, SqlTransaction tran, int timeout = 120)
        {
            SqlCommand cmd = new SqlCommand(sql, tran.Connection, tran);
            cmd.CommandTimeout = timeout;
            return cmd.ExecuteNonQuery();
        }
        public static int ExecDataSQL(string sql, int timeout = 120)
        {
            // The using block closes the connection after the single command, so each call is its
            // own unit of work with no surrounding transaction.
            using (SqlConnection conn = new SqlConnection(FRSParam.FrsDataDbConnectionString))
            {
                SqlCommand cmd = new SqlCommand(sql, conn);
                cmd.CommandTimeout = timeout;
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }
        public static int ExecDataSQL(string sql, params object[] values)
        {
            // With no values there are no placeholders to bind, so the call falls through to the
            // plain overload with its default 120-second timeout.
            if (values == null || values.Length == 0) return ExecDataSQL(sql);
            using (SqlConnection conn = new SqlConnection(FRSParam.FrsDataDbConnectionString))
            {
                conn.Open();
                // The command is built before its connection is attached, because
                // GetParamedCommand only fills in text and parameters.
                SqlCommand cmd = GetParamedCommand(sql, values);
                cmd.Connection = conn;
                return cmd.ExecuteNonQuery();
            }
        }
        private static SqlCommand GetParamedCommand(string s, object[] objects)
        {
            SqlCommand cmd = new SqlCommand();
            // Default timeout; GetDatatableFromConnection raises it to 180 after this returns.
            cmd.CommandTimeout = 120;
            cmd.CommandText = GetParamedSQL(s, objects.Length);
            for (int i = 0; i < objects.Length; i++)
            {
                SqlParameter p = new SqlParameter();
                p.ParameterName = "@p" + i.ToString();
                // A null argument is sent as DBNull.Value, so passing null yields SQL NULL rather
                // than an unset parameter.
                p.Value = objects[i] == null ? DBNull.Value : objects[i];
                cmd.Parameters.Add(p);
            }
            return cmd;
        }
        private static string GetParamedSQL(string s, int paramscount)
        {
            object[] objects = new object[paramscount];
            for (int i = 0; i < paramscount; i++)
                objects[i] = "@p" + i.ToString();
            return string.Format(s, objects);
        }
        /// <summary>
        /// 用户是报表设计员或管理员
        /// </summary>
        /// <param name="uid"></param>
        /// <returns></returns>
        public static bool IsDesignerOrAdmin(string uid)
        {
            // Only the first returned row is read; a value of 1 in either column sets the matching
            // flag.
            DataTable dt = FRSDB.GetDataTableBySQL("select ISADMIN,ISDESIGNER from LOGINS where LoginID={0}", uid);
            bool isadmin = false, isdesigner = false;
            if (dt.Rows.Count > 0)
            {
                isadmin = FIDbAccess.GetFieldInt(dt.Rows[0][0], 0) == 1;
                isdesigner = FIDbAccess.GetFieldInt(dt.Rows[0][1], 0) == 1;
            }
            // False when the login is not found, since both flags keep their initial false.
            return isadmin | isdesigner;
        }
        /// <summary>
        /// 报表与总账表使用关系
        /// </summary>
        /// <returns></returns>
        public static DataTable GetRptFICUseData(Guid rptInnerID)
        {
            // Returns every EXTREFCELL row for the report, one per referenced cell.
            return GetDatatable("select * from EXTREFCELL where RptInnerID={0}", rptInnerID.ToString());
        }
        public static ReportResultData GetReportBasePrivate(CellParamData param,string lgid,FICUserInfo user)
        {
            FI.FIC.Models.FRPT.Report m_report;
            // Discards the loaded report and keeps only the flags copied into the result.
            return GetReportBasePrivate(param, lgid, user, out m_report);
        }
        public static int GetCurrentReportCount()
        {
            // GetRC1Int turns a failed query into 0, so 0 can mean either no reports or an error.
            return GetRC1Int("select count(*) from Tables");
        }
        public static bool RptIsZALVITRAUsed(Guid rptInnerID)
        {
            // True when at least one EXTREFCELL row points at this report.
            return GetRC1Int("select count(*) from EXTREFCELL where RptInnerID={0}", rptInnerID.ToString()) > 0;
        }
        public static ReportResultData GetReportBasePrivate(CellParamData param, string lgid, FICUserInfo user, out FI.FIC.Models.FRPT.Report report)
        {
            ReportResultData data = new ReportResultData();
            // Loads by param.RptID; a missing report is turned into an exception at once so
            // callers never get a result with default flags.
            var m_report = FI.FIC.Models.FRPT.ReportLoader.Load(param.RptID);
            if (m_report == null)
                throw new Exception("Report is null.");
            // The language is set on the report before it is handed back through the out
            // parameter.
            m_report.SetLGID(lgid);
            // Only the department and location selection options, tree view and date-range flags
            // are copied; no report data is calculated here.
            data.CanSelectDepts = m_report.CanSelectDepartments;
            data.CanSelectLocs = m_report.CanSelectLocations;
            data.CanSelectMultiDepts = m_report.CanSelectMutipleDepartments;
            data.CanSelectMultiLocs = m_report.CanSelectMutipleLocations;
            data.UseTreeView = m_report.UseTreeView;
            data.ByDateRange = m_report.ByDateRange;
            report = m_report;
            return data;
        }
        /// <summary>
        /// Compares the licensed pre-calculation limit with the number of reports flagged for
        /// pre-calculation. A negative limit means "Enable" whatever the count. Otherwise the limit
        /// is checked against the count: limit 5 with 7 flagged gives "OverLimit", limit 5 with 5
        /// flagged gives "Enable", and limit 0 with 0 flagged gives "Disabled". Limit 0 with 3
        /// flagged gives "OverLimit", since 0 &lt; 3 is tested before the positive case.
        /// </summary>
        public static string IsLicenseEnablePreformation()
        {
            string isEnable = "Disabled";
            int reportPrintCount = GetPreformationCount();
            if (FRSLicense.PreCalcReports < 0)
            {
                isEnable = "Enable";
            }
            else if (FRSLicense.PreCalcReports < reportPrintCount)
            {
                isEnable = "OverLimit";
            }
            else if (FRSLicense.PreCalcReports > 0)
            {
                isEnable = "Enable";
            }

            return isEnable;
        }
        private static int GetPreformationCount()
        {
            int useCout = 0;
            // The aggregate always returns one row, so the Rows.Count check only guards against an
            // empty result object.
            DataTable dt = GetDataTableBySQL("select Count(1) as UsedPreformationCount from Tables where [CanUsePreformation] = 1");
            if (dt.Rows.Count > 0)
            {
                useCout = int.Parse(dt.Rows[0]["UsedPreformationCount"].ToString());
            }
            return useCout;
        }
        #region 部门
        public static DataTable GetDepartmentsTreeData(string pid)
        {
            // The table-valued function returns the subtree under pid; rows come back in its sort
            // column order.
            return GetDatatable("select * from dbo.GetAllChildDepartment({0}) order by sort", pid);
        }
        #endregion

        #region 地点
        /// <summary>
        /// 获得地点的数据表
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        public static DataTable GetLocationsTreeData(string pid)
        {
            return GetDatatable("select * from dbo.GetAllChildLocation({0}) order by sort", pid);
        }
        /// <summary>
        /// 显示所有的联属明细
        /// </summary>
        /// <returns></returns>
        public static DataTable GetLocationsAllLinkedChild(string pid)
        {
            // Unlike GetLocationsAllUnLinkedChild, this returns only the ID column, for the linked
            // entries.
            return GetDatatable("select ID from dbo.GetAllChildLocation({0}) where IsLinkedID=1", pid);
        }
        /// <summary>
        /// 显示所有的非联属明细
        /// </summary>
        /// <returns></returns>
        public static DataTable GetLocationsAllUnLinkedChild(string pid)
        {
            return GetDatatable("select * from dbo.GetAllChildLocation({0}) where IsLinkedID=0", pid);
        }
        #endregion
        #region 报表最大和最小年份
        /// <summary>
        /// Finds the year span of the ledger tables used by the report and then clamps it to the
        /// calculation window. The first query maps the report's TableCols ledger IDs to DataSource
        /// table names. One "select min(ayear), max(ayear)" per table is joined with union, and the
        /// outer select takes the overall min and max.
        /// </summary>
        public static void GetMaxAndMinYear(out int min, out int max, string rptInnerID)
        {
            var dataSource = GetDatatable("select TableName from DataSource where id in(select distinct LedgerID from TableCols where RptInnerID={0})", rptInnerID);
            if (dataSource.Rows.Count > 0)
            {
                StringBuilder sql = new StringBuilder();
                sql.AppendLine("select min(minyera) minyera ,max(maxyear) maxyear from (");
                // Example: tables L1 and L2 produce "select ... from L1", "union", "select ...
                // from L2", all wrapped in "select min(minyera), max(maxyear) from ( ... ) t". The
                // union keyword is appended between statements only, never after the last one.
                for (int i = 0; i < dataSource.Rows.Count; i++)
                {
                    var TableName = dataSource.Rows[i]["TableName"]?.ToString();
                    // TableName is concatenated into the SQL text and cannot be bound as a
                    // parameter, because it names a table.
                    sql.AppendLine("select min(ayear) minyera ,max(ayear) maxyear from " + TableName);
                    if (i < dataSource.Rows.Count - 1)
                        sql.AppendLine("union");
                }
                sql.AppendLine(" ) t");
                // The union runs on the ledger data database, not on the metadata database that
                // held the table names.
                DataTable dt = GetDatatableFromData(sql.ToString());
                if (dt.Rows.Count == 0)
                {
                    min = DateTime.Today.Year;
                    max = min;
                }
                min = RPTPubFun.GetFieldIntValue(dt.Rows[0][0]);
                max = RPTPubFun.GetFieldIntValue(dt.Rows[0][1]);
            }
            else
            {
                // A report with no ledger tables starts from 0 and 0, which the clamps below then
                // lift to the current window.
                min = 0; max = 0;
            }
            // Max is raised to at least the current fiscal year, so the range always reaches the
            // present.
            int curfiscalyear = GetCurrentFiscalYear();
            if (max < curfiscalyear) max = curfiscalyear;
            // Min is raised to at least this year minus the configured years plus one. Example:
            // with the setting at 3 in year Y the floor is Y-2, so older ledger years are left out
            // of the range.
            int defmin = DateTime.Today.Year - FRSParam.FrsYearsToCalcBeforeCurrentYear+1;  //防止过长时间的数据影响计算速度
            if (min < defmin) min = defmin;
        }
        public static DataTable GetDatatableFromData(string sql, params object[] values)
        {
            return GetDatatableFromConnection(sql, FRSParam.FrsDataDbConnectionString, values);
        }
        #endregion
        public static DataTable GetDatatable(string sql, params object[] values)
        {
            return GetDatatableFromConnection(sql, FICHostEnvironment.FrsDbConnectionString, values);
        }
        /// <summary>
        /// Opens a fresh connection for each query and closes it when the using block ends. The
        /// DataTable is filled fully before return, so it stays usable afterwards.
        /// </summary>
        private static DataTable GetDatatableFromConnection(string sql, string connection,params object[] values)
        {
            using (SqlConnection cnn = new SqlConnection(connection))
            {
                cnn.Open();
                SqlCommand cmd = GetParamedCommand(sql, values);
                cmd.Connection = cnn;
                // Overrides the 120-second default set in GetParamedCommand, giving reads 180
                // seconds.
                cmd.CommandTimeout = 180;
                DataTable dt = new DataTable();
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                sda.Fill(dt);
                return dt;
            }
        }
        /// <summary>
        /// Returns the first column of the first row as an int. Any exception, such as a conversion
        /// failure, becomes 0. A null result also gives 0, because Convert.ToInt32 maps null to 0.
        /// </summary>
        public static int GetRC1Int(string sql, params object[] p)
        {
            try
            {
                return Convert.ToInt32(FRSDB.GetRC1BySQL(sql, p));
            }
            catch (Exception)
            {
                return 0;
            }
        }
        public static int GetRC1Int(string sql, FIDbTransaction tran, params object[] p)
        {
            try
            {
                // The transaction object is cast to FIDbAccess so the query runs on the
                // transaction's connection; if it is not one, the cast gives null and the
                // resulting exception also returns 0.
                return Convert.ToInt32((tran as FIDbAccess).GetRC1BySQL(sql, p));
            }
            catch (Exception)
            {
                return 0;
            }
        }
        public static int GetDataRC1Int(string sql)
        {
            try
            {
                // Same 0-on-failure rule as GetRC1Int, but against the ledger data database and
                // without parameters.
                return Convert.ToInt32(FRSDataDB.GetRC1BySQL(sql));
            }
            catch (Exception)
            {
                return 0;
            }
        }
        public static string GetDataRC1String(string sql)
        {
            try
            {
                // A null result throws on ToString and so comes back as null, while DBNull turns
                // into an empty string.
                return FRSDataDB.GetRC1BySQL(sql).ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }
        public static string GetRC1String(string sql, params object[] p)
        {
            try
            {
                object val = FRSDB.GetRC1BySQL(sql, p);
                // Null and DBNull both map to an empty string, and so does any exception; callers
                // such as GetDepartmentName rely on "" to mean "not found".
                return (val == null || Convert.IsDBNull(val)) ? string.Empty : val.ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        public static string GetRC1String(string sql, FIDbTransaction tran, params object[] p)
        {
            try
            {
                object val = (tran as FIDbAccess).GetRC1BySQL(sql, p);
                return (val == null || Convert.IsDBNull(val)) ? string.Empty : val.ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        public static DateTime GetRC1Datetime(string sql)
        {
            try
            {
                // A DBNull result, for example max() over no rows, cannot be converted and lands
                // in the catch, so the caller gets the current time instead.
                return Convert.ToDateTime(FRSDB.GetRC1BySQL(sql));
            }
            catch (Exception)
            {
                return DateTime.Now;
            }
        }
        public static byte[] GetRC1Bytes(string sql)
        {
            try
            {
                var val = FRSDB.GetRC1BySQL(sql);
                // Null or DBNull gives null; a value that is not a byte array fails the cast and
                // also gives null through the catch.
                if (val == null || Convert.IsDBNull(val))
                    return null;
                else
                    return (byte[])val;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Runs without parameters on the metadata database, in its own short-lived connection.
        /// </summary>
        public static void ExecSQL(string sql, int timeout = 120)
        {
            using (SqlConnection cnn = new SqlConnection(FICHostEnvironment.FrsDbConnectionString))
            {
                SqlCommand cmd = new SqlCommand(sql, cnn);
                cmd.CommandTimeout = timeout;
                cnn.Open();
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Hands back a new transaction wrapper on the metadata database; the caller owns it and
        /// must commit or dispose it.
        /// </summary>
        public static FISqlTransaction BeginDbTransaction()
        {
            return new FISqlTransaction(FICHostEnvironment.FrsDbConnectionString);
        }
        /// <summary>
        /// Same as BeginDbTransaction but on the ledger data database.
        /// </summary>
        public static FISqlTransaction BeginDataDbTransaction()
        {
            return new FISqlTransaction(FRSParam.FrsDataDbConnectionString);
        }
        /// <summary>
        /// Binds values the same way as GetParamedCommand and then borrows the wrapper's connection
        /// and transaction, so the statement commits or rolls back with the rest of that
        /// transaction.
        /// </summary>
        public static void ExecSQL(string sql, FIDbTransaction tran, params object[] values)
        {
            SqlCommand cmd = GetParamedCommand(sql, values);
            cmd.Connection = tran.Transaction.Connection as SqlConnection;
            cmd.Transaction = tran.Transaction as SqlTransaction;
            cmd.ExecuteNonQuery();
        }
        public static void ExecSQL(string sql, params object[] values)
        {
            // Placeholder handling here is left to FIDbAccess.ExecSQL rather than
            // GetParamedCommand.
            FRSDB.ExecSQL(sql, values);
        }
        #region 部门

        public static DataTable GetAllDepartments()
        {
            // Returns only the columns needed for tree building, ordered by OrderID and then ID.
            return GetDatatable("select ID,Description,PID,IsLinkedID from Department order by OrderID,ID");
        }
        public static List<string> GetAllDepartmentIDs()
        {
            List<string> list = new List<string>();
            var datatable = GetDataTableBySQL("select ID from Department");
            foreach (DataRow dr in datatable.Rows)
            {
                // Each row's ID is added as a string, in whatever order the database returns them.
                if (dr["ID"] != null)
                    list.Add(dr["ID"].ToString());
            }
            return list;
        }
        public static DataTable GetDepartmentsByPid(string pid)
        {
            return GetDatatable("select * from Department where PID={0} order by OrderID,ID", pid);
        }
        public static DataTable GetDepartmentsTreeDataWithAllChild(string id)
        {
            return GetDatatable("select * from dbo.GetDepartmentWithAllChild({0}) order by sort", id);
        }
        #endregion
        #region 地点
        public static DataTable GetAllLocations()
        {
            return GetDatatable("select ID,Description,PID,IsLinkedID from location order by OrderID,ID");
        }
        public static List<string> GetAllLocationIDs()
        {
            List<string> list = new List<string>();
            var datatable = GetDataTableBySQL("select ID from Location");
            foreach (DataRow dr in datatable.Rows)
            {
                if (dr["ID"] != null)
                    list.Add(dr["ID"].ToString());
            }
            return list;
        }
        /// <summary>
        /// 获得父地点下的所有子地点
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        public static DataTable GetLocationsByPid(string pid)
        {
            return GetDatatable("select * from location where PID={0} order by OrderID,ID", pid);
        }

        /// <summary>
        /// Builds a tree of PivotItem nodes from a flat table of ID, Description and PID rows by
        /// recursing on each child ID. A node is kept if the user may use it, if an ancestor was
        /// usable (parentCanUse is passed down), or if any descendant was kept. Example: parent P
        /// is not allowed but child C is, so P is kept with C as its only child.
        /// </summary>
        public static PivotItem[] GetPivotItemsByDepOrLoc(DataTable allDatas, string pid, string DrillBy, FrsACL acl, bool parentCanUse)
        {
            List<PivotItem> children = new List<PivotItem>();
            // The filter is set on the shared DefaultView; ToTable copies the filtered rows before
            // the loop, so the recursive calls that reset the filter do not change the rows being
            // walked.
            allDatas.DefaultView.RowFilter = string.Format("PID='{0}'", pid);
            foreach (DataRow dr in allDatas.DefaultView.ToTable().Rows)
            {
                PivotItem item = new PivotItem()
                {
                    Value = dr["ID"].ToString(),
                    Text = dr["Description"].ToString(),
                    PID = pid
                };
                //如果父级联属不能用
                bool parentCanUse1 = parentCanUse || (DrillBy == "D" ? acl.CanUseDepartment(dr["ID"].ToString()) : acl.CanUseLocation(dr["ID"].ToString()));
                // Recursing before the keep test lets a branch the user cannot use still appear
                // when some descendant below it passed.
                item.Children = GetPivotItemsByDepOrLoc(allDatas, dr["ID"].ToString(), DrillBy, acl, parentCanUse1);
                if (parentCanUse1 || item.Children.Length > 0)
                    children.Add(item);
            }
            return children.ToArray();
        }
        public static void ImportExcelSPData(byte[] exceldata)
        {
            // The import is handed to FDataImporter with the raw bytes unchanged.
            FDataImporter importer = new FDataImporter();
            importer.ImportExcelSPData(exceldata);
        }
        /// <summary>
        /// 获得地点的数据表
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        public static DataTable GetLocationsTreeDataWithAllChild(string id)
        {
            return GetDatatable("select * from dbo.GetLocationWithAllChild({0}) order by sort", id);
        }
        #endregion
        #region 其它数据
        public static string GetDepartmentName(string id)
        {
            string s = GetRC1String("select description from department where ID={0}", id);
            // An empty string from GetRC1String, whether missing row, null column or query error,
            // falls back to the ID itself.
            return s == "" ? id : s;
        }
        public static string GetLocationName(string id)
        {
            string s = GetRC1String("select description from location where ID={0}", id);
            return s == "" ? id : s;
        }
        /// <summary>
        /// 获取某部门的部门类型编号
        /// </summary>
        /// <param name="id">部门编号</param>
        /// <returns></returns>
        public static string GetDeptTypeIDByDept(string id)
        {
            // Walks up the PID chain until a department has no parent and returns that root ID.
            // Example: C has PID B, B has PID A, A has an empty PID, so C gives A. An unknown ID
            // also returns itself, since its PID reads as "".
            string pid = GetRC1String("select PID from Department where ID={0}", id);
            if (string.IsNullOrEmpty(pid)) return id;
            return GetDeptTypeIDByDept(pid);
        }
        /// <summary>
        /// 判断指定的子部门编号是否属于指定的父级部门
        /// </summary>
        public static bool IsChildDepartment(string pid, string cid)
        {
            // Argument order matters: {1} is the child, whose ancestor list the function returns,
            // and {0} is the candidate parent looked for in that list.
            DataTable dt = GetDatatable("select * from dbo.GetAllParentDepartment({1}) where ID={0}", pid, cid);
            return dt != null && dt.Rows.Count > 0;
        }

        public static DataTable GetAllParentLocation(string id)
        {
            return GetDatatable("select ID from dbo.GetAllParentLocation({0})", id);
        }

        public static bool IsChildLocation(string pid, string cid)
        {
            // Same test as IsChildDepartment, against the location hierarchy.
            DataTable dt = GetDatatable("select * from dbo.GetAllParentLocation({1}) where ID={0}", pid, cid);
            return dt != null && dt.Rows.Count > 0;
        }
        /// <summary>
        /// 获取财务数据库的最近刷新数据的日期。
        /// </summary>
        /// <returns></returns>
        public static DateTime GetLastRefreshDataDatetime()
        {
            try
            {
                // ImportLogs rows are filtered on the exact LogType text shown. With no matching
                // rows, max() returns NULL and GetRC1Datetime substitutes the current time.
                return GetRC1Datetime("select max(ImportDate) from ImportLogs where LogType='Sucess'");
            }
            catch
            {
                return DateTime.Now;
            }
        }
        #endregion

        #region 计算实现function
        /// <summary>
        /// 获取报表数据详细信息
        /// </summary>
        /// <param name="rptInnerID"></param>
        /// <param name="rowInnerID"></param>
        /// <param name="colInnerID"></param>
        /// <returns></returns>
        internal static DataTable GetReportCellDataDetail(Guid rptInnerID, Guid rowInnerID, Guid colInnerID, int fromYear, int toYear)
        {
            DataTable table;
            try
            {
                // The detail is computed as the host user "admin" rather than the caller, using
                // the older GetCellValueDetail_Old path with a year range.
                FICUserInfo user = FI.FIC.Models.UserManager.GetHostUserByID("admin"); ;
                var report = FI.FIC.Models.FRPT.ReportLoader.Load(rptInnerID.ToString());
                table = ReportCalculator.CreateInstance(report, user, false).GetCellValueDetail_Old(rowInnerID, colInnerID, fromYear, toYear);
            }
            catch (Exception exception)
            {
                throw exception;
            }
            return table;
        }
        #endregion

        #region session池
        public static string GetUserCanUseDepartments(string lgid, string uid, string rptId)
        {
            string otherText = "";
            // Selects only leaf departments, meaning those whose ID is no other row's PID, that
            // UserCanUsesThisDepartment allows for this user and report.
            var dtdeps = GetDatatable("select * from dbo.GetAllChildDepartment('') where ID not in (select PID from Department) and dbo.UserCanUsesThisDepartment({0},ID,{1})=1 order by sort", uid, rptId);
            if (dtdeps != null)
            {
                foreach (DataRow dr in dtdeps.Rows)
                {
                    // Each name is written with a leading ", ", and Substring(2) strips the first
                    // one. Example: A and B give ", A, B", then "A, B".
                    otherText += ", " + dr["Description"].ToString();
                }
            }
            if (otherText != "")
                otherText = otherText.Substring(2);
            // With no allowed departments, the result is the localized label followed by ": " and
            // nothing else.
            return FRPTLanguage.GetResource(lgid, "MBD008") + ": " + otherText;
        }

        public static string GetUserCanUseLocations(string lgid, string uid, string rptId)
        {
            string otherText = "";
            // Same leaf-only, permission-filtered query as the department version, using the
            // location table and function.
            var dtlocs = GetDatatable("select * from dbo.GetAllChildLocation('') where ID not in (select PID from Location) and dbo.UserCanUsesThisLocation({0},ID,{1})=1 order by sort", uid, rptId);
            if (dtlocs != null)
            {
                foreach (DataRow dr in dtlocs.Rows)
                {
                    otherText += ", " + dr["Description"].ToString();
                }
            }
            if (otherText != "")
                otherText = otherText.Substring(2);
            return FRPTLanguage.GetResource(lgid, "MBD009") + ": " + otherText;
        }

        public static string GetDepartmentdescription(decimal id)
        {
            // Compares numerically, so the IDs "007" and "7" both match the value 7; non-numeric
            // IDs are excluded by ISNUMERIC.
            return GetRC1String(string.Format("select Description from department where ISNUMERIC(ID) = 1 and cast(ID as numeric)={0}", id));
        }

        public static string GetLocationdescription(decimal id)
        {
            return GetRC1String(string.Format("select Description from location where ISNUMERIC(ID) = 1 and cast(ID as numeric)={0}", id));
        }

        public static DataTable GetAllParentDepartment(string id)
        {
            return GetDatatable("select * from GetAllParentDepartment({0})", id);
        }
        #endregion

        #region Public Functions
        public static void AddRefrenceWithCache(Guid innerID, string rptInnerID, Guid rowInnerID, Guid colInnerID, bool calccache)
        {
            // The count is read before the insert, so it shows whether this exact report, row,
            // column and cache flag existed already.
            int iCount = FRPTService.GetRC1Int("select count(*) from EXTREFCELL where RptInnerID={0} and RowInnerID={1} and ColInnerID={2} and CalcCache={3}",
                rptInnerID.ToString(), rowInnerID.ToString(), colInnerID.ToString(), calccache ? 1 : 0);
            FRPTService.FRSDB.ExecSQL("exec AddCellRefrence {0},{1},{2},{3},{4}", innerID.ToString(), rptInnerID, rowInnerID.ToString(), colInnerID.ToString(), calccache ? 1 : 0);
            // The cache refresh runs only on the first registration and inline on the calling
            // thread, unlike AddRefrence, which uses threads.
            if (iCount == 0) //第一次增加时才刷新，如已经存在则认将经被刷新。
            {
                // The report ID is passed as a string because CalcZALVITRACache casts its object
                // argument back to string.
                CalcZALVITRACache(rptInnerID);
            }
        }

        /// <summary>
        /// Takes object so it can also serve as a ParameterizedThreadStart; state must be a string
        /// holding a GUID. A bad value, like any failure in the refresh, ends in the empty catch.
        /// </summary>
        private static void CalcZALVITRACache(object state)
        {
            try
            {
                Guid rptInnerID = new Guid((string)state);
                //如果该报表已经计算过了，则再分析所有计算过的报表，看是否已经失效
                if (FICCache.ReportByReferenced(rptInnerID))
                {
                    FICCache fcache = new FICCache();
                    fcache.CalcFICCache(rptInnerID);
                }
            }
            catch (Exception)
            {
                //自动刷新失败，只有丢失自动刷新功能，对系统没有其它影响
            }
        }

        /// <summary>
        /// Copies the period and the comma-split department and location lists into a fresh render.
        /// Example: "D1,D2" becomes ["D1","D2"], while an empty string becomes a list with one
        /// empty entry. Calculation errors are only logged, so a calc ID is returned even when the
        /// report did not finish.
        /// </summary>
        public static string CreateReport(CellParamData param, FICUserInfo user, int timezoneoffset, string lgid)
        {
            ReportRender render = ReportRender.CreateInstance(param.RptID, user,lgid, true);
            render.FromYear = param.FromYear;
            render.FromMonth = param.FromMonth;
            render.ToYear = param.ToYear;
            render.ToMonth = param.ToMonth;
            render.Departments = new List<string>(param.Department.Split(','));
            render.Locations = new List<string>(param.Location.Split(','));
            render.IsDisplayPermissions = param.IsDisplayPermissions;
            render.TimeZoneOffset = timezoneoffset;
            try
            {
                render.CalcReport();
            }
            catch (Exception ex)
            {
                RPTPubFun.WriteToLog("CalcReport Error", "FRPTService.CreateReport", ex.Message);
            }

            // Dashes are removed from the GUID text, leaving its 32 hex digits as the ID handed
            // back to callers.
            return render.CalcID.ToString().Replace("-", "");
        }

        internal static EReportDisplayData CreateReportExcelDisplay(string calcid, string lgid, int timezoneoffset, string nodeList, out string footer,out Dictionary<ECellDisplayData,object> originVals, string[] rows, out string rptId)
        {
            footer = "";
            ReportRender render = null;
            try
            {
                // Rebuilds the render from an earlier calc ID. rptId is taken here, and the
                // null-conditional gives null when no render came back.
                render = ReportRender.CreateInstance(calcid, lgid);
                rptId = render?.Report.InnerID.ToString();
            }
            catch (Exception ex)
            {
                throw new Zenlanix.FIException(ex.Message, ex);
            }
            // A null render means the stored calculation could not be found; ErrorCode 3 reports
            // this, and originVals is set to null because an out parameter must be assigned.
            if (render == null)
            {
                //表示计算过程存储丢失
                var retdata = new EReportDisplayData();
                retdata.ErrorCode = 3;
                originVals = null;
                return retdata;
            }
            // Marks the render as an Excel export before building the display data.
            render._isExcelExport = true;
            render.TimeZoneOffset = timezoneoffset;
            footer = render.Report.Footer;//页尾
            var reportDisplayData= render.CreateReportDisplayData(nodeList, rows);
            // The original cell values are read after CreateReportDisplayData, which fills them.
            originVals = render._originVals;
            return reportDisplayData;
        }

        /// <summary>
        /// Checks access first and returns ErrorCode 2 with a localized message if the user cannot
        /// use the report. A missing render gives ErrorCode 3, and a calculation exception gives
        /// ErrorCode 5 with the exception text. Only when all of these pass is the display data
        /// built, narrowed to the selected department and location.
        /// </summary>
        internal static EReportDisplayData CreateReportDisplay(EReportDisplayParam param, string userid,string lgid, int timezoneoffset, string selectedDept, string selectedLoc)
        {
            FrsACL acl = new FrsACL(userid);
            if (!acl.CanUseReport(param.rptInnerID))
            {
                return new EReportDisplayData()
                {
                    ErrorMessage = FRPTLanguage.GetResource(lgid, "VP016"),
                    ErrorCode = 2,
                };
            }

            FICUserInfo user = FI.FIC.Models.UserManager.GetHostUserByID(userid);
            ReportRender render = ReportRender.CreateInstance(param.rptInnerID.ToString(), user,lgid, true);
            if (render == null)
                return new EReportDisplayData()
                {
                    ErrorMessage = FRPTLanguage.GetResource(lgid, "VP020"),
                    ErrorCode = 3,
                };
            render.FromYear = param.fromYear;
            render.FromMonth = param.fromMonth;
            render.ToYear = param.toYear;
            render.ToMonth = param.toMonth;
            // Split yields one entry per comma-separated ID, so "D1,D2" adds two departments and
            // an empty string adds one empty ID.
            string[] sdepts = param.departmentID.Split(',');
            render.Departments = new List<string>();
            foreach (string s in sdepts)
            {
                render.Departments.Add(s);
            }
            string[] slocs = param.locationID.Split(',');
            render.Locations = new List<string>();
            foreach (string s in slocs)
            {
                render.Locations.Add(s);
            }
            render.TimeZoneOffset = timezoneoffset;
            try
            {
                render.CalcReport();
            }
            catch (Exception ep)
            {
                return new EReportDisplayData()
                {
                    ErrorMessage = ep.Message,
                    ErrorCode = 5,
                };
            }


            return render.CreateReportDisplayData(selectedDept, selectedLoc, true);
        }

        internal static bool ExistsReport(Guid innerid)
        {
            return FI.FIC.Models.FRPT.ReportManager.ExistsReport(innerid);
        }

        /// <summary>
        /// The five arrays are parallel and indexed by the same i, so each must be at least as long
        /// as innerIds. Every reference is inserted in order on the calling thread. Afterwards, one
        /// cache refresh is started for each distinct report that had at least one reference with
        /// calccache true.
        /// </summary>
        internal static void AddRefrence(Guid[] innerIds, Guid[] rptInnerIds, Guid[] rowInnerIds, Guid[] colInnerIds, bool[] calccaches)
        {
            List<Guid> rptInnerIdsCalculated = new List<Guid>();

            for (int i = 0; i < innerIds.Length; i++)
            {
                FRPTService.FRSDB.ExecSQL("exec AddCellRefrence {0},{1},{2},{3},{4}",
                    innerIds[i].ToString(), rptInnerIds[i].ToString(), rowInnerIds[i].ToString(), colInnerIds[i].ToString(), calccaches[i] ? 1 : 0);
                // The Contains check removes duplicates, so a report named in several references
                // is refreshed only once.
                if (calccaches[i] && !rptInnerIdsCalculated.Contains(rptInnerIds[i]))
                {
                    rptInnerIdsCalculated.Add(rptInnerIds[i]);
                }
            }
            foreach (var rptInnerID in rptInnerIdsCalculated)
            {
                string rptInnerIdStr = rptInnerID.ToString();
                // Each refresh runs on its own foreground thread. It is not awaited, and any
                // exception is swallowed inside CalcZALVITRACache.
                Thread thread = new Thread(new ParameterizedThreadStart(CalcZALVITRACache));
                thread.Start(rptInnerIdStr);
            }
        }

        /// <summary>
        /// Same clamping as the per-report overload, but the span comes from the GetMinMaxYear
        /// function on the ledger data database instead of a union over the report's tables.
        /// </summary>
        public static void GetMaxAndMinYear(out int min, out int max)
        {
            DataTable dt = FRSDataDB.GetDataTableBySQL("select * from GetMinMaxYear()");
            // With no row, both bounds start at today's year before the fiscal-year and window
            // clamps are applied.
            if (dt.Rows.Count == 0)
            {
                min = DateTime.Today.Year;
                max = min;
            }
            else
            {
                // This read happens only when a row came back.
                min = FIDbAccess.GetFieldInt(dt.Rows[0][0], 0);
                max = FIDbAccess.GetFieldInt(dt.Rows[0][1], 0);
            }
            int curfiscalyear = FRPTService.GetCurrentFiscalYear();
            if (max < curfiscalyear) max = curfiscalyear;
            int defmin = DateTime.Today.Year - FRSParam.FrsYearsToCalcBeforeCurrentYear+1;  //防止过长时间的数据影响计算速度
            if (min < defmin) min = defmin;
        }
        /// <summary>
        /// 获取当前会计年
        /// </summary>
        /// <returns></returns>
        static int GetCurrentFiscalYear()
        {
            // The fiscal year is the calendar year of today shifted by FrsPeriodOffset months.
            // Example: with an offset of 6 in July, the shifted date falls in January of the next
            // year, so that year is returned.
            var currentPeriod = DateTime.Now.AddMonths(FRSParam.FrsPeriodOffset);
            return currentPeriod.Year;
        }
        #endregion

        internal static DataTable GetReportCellDataDetailNew(Guid rptInnerID, Guid rowInnerID, Guid colInnerID, ReportDataParam[] reportParam, string userid)
        {
            DataTable table;
            try
            {
                FICUserInfo user = FI.FIC.Models.UserManager.GetHostUserByID(userid);
                var report = FI.FIC.Models.FRPT.ReportLoader.Load(rptInnerID.ToString());
                // The calculator runs as the given user, and InitFifrsDTACL is called on it before
                // the cell detail is queried with the supplied parameters.
                var reportCalc = ReportCalculator.CreateInstance(report, user, false);
                reportCalc.InitFifrsDTACL();
                table = reportCalc.GetCellValueDetail(rowInnerID, colInnerID, reportParam);
            }
            catch (Exception exception)
            {
                throw exception;
            }
            return table;
        }

        internal static IEnumerable<FReportValueObjectClient> GetReportValueObjects(string lgid)
        {
            return FI.FIC.Models.FRPT.ReportManager.GetReportValueObjects(lgid);
        }

        internal static bool IsAutoExtendCell(Guid rptid, Guid rowid, Guid colid)
        {
            // True when either the row ID or the column ID has an entry in TableRowColExt for this
            // report.
            object o = FRSDB.GetRC1BySQL("select count(*) from TableRowColExt where RptInnerID={0} and RowColInnerID in ({1}, {2})", rptid, rowid, colid);
            int result = 0;
            // If the count cannot be parsed, result stays 0 and the method returns false.
            Int32.TryParse(o.ToString(), out result);
            return result > 0;
        }

        internal static void RemoveRefrence(Guid innerID)
        {
            // Removal goes through the stored procedure; unlike adding, no cache refresh is
            // started.
            FRSDB.ExecSQL("exec RemoveCellRefrence {0}", innerID.ToString());
        }

        /// <summary>
        /// Returns cached pre-calculated HTML for a report. A non-admin whose ACL has no
        /// departments or no locations gets an empty result after a log line. Otherwise the
        /// department and location filters are resolved, the report's selection flags are copied,
        /// and cached HTML is fetched when the report allows pre-calculation. Reports without that
        /// flag return only the flags, with Html unset.
        /// </summary>
        public static ReportResultData GetReportPresentCache(CellParamData param, string lgid, FICUserInfo user, int utcoffset)
        {
            ReportResultData data = new ReportResultData();
            DateTime pagebegin = DateTime.Now;

            FrsACL acl = new FrsACL(user.ID, param.RptID);
            if (!acl.isAdmin)
            {
                if (acl.Departments.Count <= 0 || acl.Locations.Count <= 0)
                {
                    string log1 = string.Format("State:{0}", "NoAclPower");
                    RPTPubFun.WriteToLog("Imformation", "ReportPresentCache.GetPresentCache", log1);
                    return data;
                }
            }
            FI.FIC.Models.FRPT.Report m_report = null; ReportRender render = null;
            #region 只用了报表的属性判断
            bool isrecordlog = FRSParam.FrsRecordPerformanceLog;
            // A render is created only when performance logging is on, because AddPerformanceLog
            // at the end needs one; otherwise the report definition is loaded directly.
            if (isrecordlog)
            {
                render = ReportRender.CreateInstance(param.RptID, user,lgid, true);
                m_report = render.Report;
            }
            else
                m_report = FI.FIC.Models.FRPT.ReportLoader.Load(param.RptID);
            #endregion

            List<string> cacheDeptIDList = new List<string>();
            List<string> cacheLocIDList = new List<string>();
            // An empty filter means "everything the ACL allows": the ACL's list, or the full cache
            // filter list when the user may use all departments.
            if (string.IsNullOrEmpty(param.Department))
            {
                cacheDeptIDList = acl.Departments;
                if (acl.CanUseAllDepartment())
                {
                    cacheDeptIDList = ReportPresentCache.GetAllDepartmentsForCacheFilter();
                }
            }
            else
            {
                foreach (string sdeptid in param.Department.Split(','))
                {
                    cacheDeptIDList.Add(sdeptid);
                }
            }
            if (string.IsNullOrEmpty(param.Location))
            {
                cacheLocIDList = acl.Locations;
                if (acl.CanUseAllLocation())
                {
                    cacheLocIDList = ReportPresentCache.GetAllLocationsForCacheFilter();
                }
            }
            else
            {
                foreach (string slocid in param.Location.Split(','))
                {
                    cacheLocIDList.Add(slocid);
                }
            }

            data.CanSelectDepts = m_report.CanSelectDepartments;
            data.CanSelectLocs = m_report.CanSelectLocations;
            data.CanSelectMultiDepts = m_report.CanSelectMutipleDepartments;
            data.CanSelectMultiLocs = m_report.CanSelectMutipleLocations;
            data.UseTreeView = m_report.UseTreeView;

            if (m_report.CanUsePreformation)
            {
                string caluserid = acl.UserID;
                // Admins are looked up in the cache as "admin", and the ACL is dropped so only the
                // report's own limits apply.
                if (acl.isAdmin)
                {
                    caluserid = "admin";
                    acl = null;//这儿只用到报表限制
                }
                var presentData = ReportPresentCache.GetPresentCache(param, cacheDeptIDList, cacheLocIDList, caluserid, acl);
                string html = presentData.Html;
                string calcid = presentData.CalcID;
                if (!string.IsNullOrEmpty(html))
                {
                    // Finds the "as of" cell. Its date attribute holds year, month, day, hour,
                    // minute and second separated by commas.
                    Regex regexAsof = new Regex("<td id=\"asof\" date=.*?</td>");
                    Match matchAsof = regexAsof.Match(html);
                    if (!string.IsNullOrEmpty(matchAsof.Value))
                    {
                        // The +6 skips the six characters of date=" so the substring starts at the
                        // first digit; it ends just before the closing quote that precedes
                        // colspan.
                        int datestart = matchAsof.Value.IndexOf("date=\"") + 6;//时间参数开始位置
                        int dateend = matchAsof.Value.IndexOf("\" colspan");
                        var timeparams = matchAsof.Value.Substring(datestart, dateend - datestart).Split(',');
                        if (timeparams.Length >= 6)
                        {
                            int year = int.Parse(timeparams[0]);
                            int month = int.Parse(timeparams[1]);
                            int day = int.Parse(timeparams[2]);
                            int hour = int.Parse(timeparams[3]);
                            int minute = int.Parse(timeparams[4]);
                            int second = int.Parse(timeparams[5]);
                            DateTime nd = new DateTime(year, month, day, hour, minute, second);
                            // Shifts the stored time by the caller's offset in minutes. Example:
                            // hour 10 with utcoffset 60 becomes hour 9.
                            nd = nd.AddMinutes(-1 * utcoffset);
                            string astext = FRPTLanguage.GetResource(lgid, "VP021") + "&nbsp;&nbsp;" + nd.ToString();
                            // The cell is rebuilt with the adjusted time in the same comma format,
                            // a colspan of 11 and the localized label. Replace swaps every match
                            // of the pattern for this one cell.
                            string ast = string.Format("<td id=\"asof\" date=\"{0}\" colspan=\"11\">{1}</td>", nd.ToString("yyyy,M,d,H,m,s"), astext);//属性date维护为UTC时间
                            html = regexAsof.Replace(html, ast);
                        }
                    }
                }
                if (!string.IsNullOrEmpty(html))
                {
                    // Cache sync runs only when HTML came back, using the raw department and
                    // location parameters rather than the resolved lists.
                    CalculatorHelper.SyncCacheByXcellerator(calcid, param.Department, param.Location);
                }
                data.Html = html;
                data.FixedWidth = presentData.FixedWidth;
                data.FixedRows = presentData.FixedRows;
                data.FixedColsCount = presentData.FixedColsCount;
                data.FixedRowCols = presentData.FixedRowCols;
                data.CalcID = calcid;
            }
            if (isrecordlog)
                render.AddPerformanceLog("All done", string.Empty, pagebegin, DateTime.Now);
            return data;
        }

        internal static int GetReportColID(Guid rptInnerID, Guid colInnerID)
        {
            // OrderIndex is the column's position; a missing column gives 0 through GetRC1Int.
            return GetRC1Int(string.Format("select OrderIndex from TableCols where RptInnerID='{0}' and InnerID='{1}'", rptInnerID.ToString(), colInnerID.ToString()));
        }
        internal static string[] GetCellAccounts(Guid rptInnerID, Guid rowInnerID, Guid colInnerID)
        {
            // The report's type decides which account-range rows apply; an unknown report returns
            // null rather than an empty array.
            var reportValObj = FI.FIC.Models.FRPT.ReportManager.GetReportValueObject("en-us", rptInnerID);
            if (reportValObj == null)
                return null;
            string sql = "select FromAccount,FromSubAccount,ToAccount,ToSubAccount from accountsfilter with(NOLOCK) where RptInnerID={0} and RowInnerID={1} ";
            // Type 0 reports read the ranges stored under the all-zero column GUID, so one range
            // set applies to the whole row; other types read the ranges for the given column. The
            // third argument is always bound, even when the text has no {2}.
            if (reportValObj.RptType == 0)
                sql += " and ColInnerID='00000000-0000-0000-0000-000000000000'";//表报用单元格单独的账户范围表
            else
                sql += " and ColInnerID={2}";
            var resuList = new List<string>();
            var dt = GetDatatable(sql, rptInnerID.ToString(), rowInnerID.ToString(), colInnerID.ToString());
            // Each result joins the four fields in the order from account, from sub-account, to
            // account, to sub-account, separated by the character with code 200.
            char split = Convert.ToChar(200);
            foreach (DataRow dr in dt.Rows)
            {
                string s = RPTPubFun.GetFieldStringValue(dr[0]);
                s += split + RPTPubFun.GetFieldStringValue(dr[1]);
                s += split + RPTPubFun.GetFieldStringValue(dr[2]);
                s += split + RPTPubFun.GetFieldStringValue(dr[3]);
                resuList.Add(s);
            }
            return resuList.ToArray();
        }

        internal static Guid GetReportColInnerID(Guid rptInnerID, int colID)
        {
            // A missing row gives "", which fails TryParse and leaves Guid.Empty as the "not
            // found" value.
            string sid = GetRC1String(string.Format("select InnerID from TableCols with(NOLOCK) where RptInnerID='{0}' and OrderIndex={1}", rptInnerID.ToString(), colID));
            Guid guidid = Guid.Empty;
            Guid.TryParse(sid, out guidid);
            return guidid;
        }

        internal static Guid GetReportRowInnerID(Guid rptInnerID, int rowID)
        {
            // Row version of GetReportColInnerID: OrderIndex in, InnerID out, Guid.Empty when not
            // found.
            string sid = GetRC1String(string.Format("select InnerID from TableRows with(NOLOCK) where RptInnerID='{0}' and OrderIndex={1}", rptInnerID.ToString(), rowID));
            Guid guidid = Guid.Empty;
            Guid.TryParse(sid, out guidid);
            return guidid;
        }
        internal static int GetReportRowID(Guid rptInnerID, Guid rowInnerID)
        {
            // Inverse of GetReportRowInnerID; returns 0 when the row is absent.
            return GetRC1Int(string.Format("select OrderIndex from TableRows with(NOLOCK) where RptInnerID='{0}' and InnerID='{1}'", rptInnerID.ToString(), rowInnerID.ToString()));
        }

        internal static DataTable GetDepartmentsTreeDataWithAllLinkedChild()
        {
            return GetDatatable("select * from Department with(NOLOCK) where IsLinkedID = 1");
        }

        internal static DataTable GetLocationsTreeDataWithAllLinkedChild()
        {
            return GetDatatable("select * from Location with(NOLOCK) where IsLinkedID = 1");
        }
        /// <summary>
        /// 按界面语言获取报表名称
        /// </summary>
        /// <param name="lgid">语言id</param>
        /// <param name="rptinnerid">报表内码</param>
        /// <returns></returns>
        public static string GetReportName(string lgid, string rptinnerid)
        {
            // The left join brings in the name for the requested language, and isnull falls back
            // to the base TableName when that language has none.
            return RPTPubFun.GetFieldStringValue(FRSDB.GetRC1BySQL("select top 1 isnull(l.TableName,t.TableName) as TableName from Tables t left join Tables_LGRes l on l.RptInnerID=t.InnerID and l.LGID={0} where InnerID={1}", lgid, rptinnerid));
        }

        /// <summary>
        /// 获取报表预计算时间设置
        /// </summary>
        /// <returns></returns>
        public static string GetPreformationTime()
        {
            return GetRC1String("select Value from sysParams where Parameter='PreformationTime'");
        }

        /// <summary>
        /// 保存报表预计算时间设置
        /// </summary>
        public static void SetPreformationTime(string value)
        {
            // The delete and the insert run as one batch, so at most one PreformationTime row
            // remains after each save.
            string sqll = "delete from sysParams where Parameter='PreformationTime';";
            sqll += " insert sysParams(Parameter,Value) values('PreformationTime',{0})";
            FRPTService.FRSDB.ExecSQL(sqll, value);
        }

        /// <summary>
        /// 获取用户的部门拨款过滤
        /// </summary>
        /// <param name="userIID"></param>
        /// <returns></returns>
        public static List<string> GetUserBudgetDepartment(string userIID)
        {
            // Collects the departments that budget group ACL rows grant to any group the user
            // belongs to, mapping UserIID to LoginID through logins. No distinct is applied, so a
            // department granted to several of the user's groups appears once per group.
            DataTable dt = GetDatatable(@"select * from DepartmentACL_GRP_Budget d 
                                        where exists (select u.groupid from usergroups u 
                                        where u.UserID=(select LoginID from logins where UserIID={0}) 
                                        and u.GroupID = d.GroupID)", userIID
                                        );
            List<string> lst = new List<string>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    lst.Add(dr["DepartmentID"].ToString());
                }
            }
            return lst;
        }

        /// <summary>
        /// 获取用户的地点拨款过滤
        /// </summary>
        /// <param name="userIID"></param>
        /// <returns></returns>
        public static List<string> GetUserBudgetLocation(string userIID)
        {
            // Same group-based lookup as GetUserBudgetDepartment, returning LocationID values from
            // the location budget ACL.
            DataTable dt = GetDatatable(@"select * from LocationACL_GRP_Budget d 
                                        where exists (select u.groupid from usergroups u 
                                        where u.UserID=(select LoginID from logins where UserIID={0}) 
                                        and u.GroupID = d.GroupID)", userIID
                                        );
            List<string> lst = new List<string>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    lst.Add(dr["LocationID"].ToString());
                }
            }
            return lst;
        }

        public static string GetBudgetName(string lgid, string budgetID)
        {
            // Returns the budget name in the requested language, falling back to the base name; a
            // missing budget gives "".
            return GetRC1String("select isnull(b.BudgetName,a.BudgetName) from Budget a left join BudgetLanguage b on b.BudgetIID=a.IID and b.LanguageCode={0} where a.IID={1}", lgid, budgetID);
        }



        public static DataTable GetAllDepartment()
        {
            return GetDataTableBySQL("select * from Department");
        }

        public static DataTable GetAllLocation()
        {
            return GetDataTableBySQL("select * from Location");
        }


        //检测用户录入的字符是否非法
        public static bool IsValidInputString(string value)
        {
            // Rejects any "<" followed straight away by a letter or "/". Example: "a<b" and "</x"
            // are rejected, while "a < b" and "<3" pass. Null or empty input counts as valid.
            if (!string.IsNullOrEmpty(value))
            {
                Regex regex = new Regex("<[a-zA-Z/]");
                return !regex.IsMatch(value);
            }
            return true;
        }
        #region 报表包

        public static byte[] GetFRPTBinaryReportPackage(FI.FIC.Models.FRPT.CExportReportParameter exportParameter, Guid[] rptinnerids)
        {
            return ReportConvertor.GetFRPTBinaryReportPackage(exportParameter, rptinnerids);
        }

        public static byte[] GetBudgetBinaryReportPackage(FI.FIC.Models.FRPT.CExportReportParameter exportParameter, Guid[] rptinnerids)
        {
            return BudgetConvertor.GetBudgetBinaryReportPackage(exportParameter, rptinnerids);
        }

        #endregion

        #region ORM
        public static T ExecuteEntityByAssembly<T>(string sql) where T : new()
        {
            T retItem = new T();
            // The query runs on the metadata database, and FICUtility maps the resulting table to
            // a single T.
            return FICUtility.ExecuteEntityByDataTable<T>(GetDatatable(sql));
        }
        public static T ExecuteEntityByAssembly<T>(string sql, params object[] p) where T : new()
        {
            T retItem = new T();
            return FICUtility.ExecuteEntityByDataTable<T>(GetDatatable(sql, p));
        }

        public static List<T> ExecuteEntitysByAssembly<T>(string sql) where T : new()
        {
            List<T> retItem = new List<T>();
            // Same as the single-entity version, but every row becomes a T in the returned list.
            return FICUtility.ExecuteEntitysByDataTable<T>(GetDatatable(sql));
        }   
        public static List<T> ExecuteEntitysByAssembly<T>(string sql,params object[] p) where T : new()
        {
            List<T> retItem = new List<T>();
            return FICUtility.ExecuteEntitysByDataTable<T>(GetDatatable(sql, p));
        }
        #endregion
    }
}
