/*
 * Caches fully rendered report tables in the RPTPresentCache table and serves them back.
 * SaveRenderResult and SaveRenderResultNotCalc build a lookup key from the report id, the period,
 * sorted comma-joined department and location lists, and the drill-down lists. GetCacheHTMLJSON
 * calculates the report and splits it into a fixed-header table and a scrolling table, serialized
 * together as JSON. UpdateCacheHtml replaces the matching rows; when Redis is on, the JSON goes to
 * Redis and only its key is stored. GetPresentCache rebuilds the same key, reads the newest row,
 * resolves a Redis key if needed, and counts the hit, so reader and writer must build the key
 * strings the same way.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.UI.HtmlControls;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.FrsCalculator.FRTCache;
using FI.FIC.Models.FRPT;
using Newtonsoft.Json;

namespace FI.FIC.FrsCalculator
{
    /// <summary>
    /// Holds one cell calculation request: row and column ids, a single year and month, a from/to
    /// period range, and department and location filters.
    /// </summary>
    class CalcCellDataParam
    {
        public int year = 0;
        public int month = 0;
        public Guid rowid;
        public Guid colid;
        public int fromyear;
        public int frommon;
        public int toyear;
        public int tomon;
        public string department;
        public string location;

        public Guid key = Guid.Empty;

    }
    class RptCalcParam
    {
        public ReportRow Row;
        public ReportColumn Col;
        public string AddtionalFilter = "";
    }

    internal static class ReportPresentCache
    {
        /// <summary>
        /// 获取被全部用于筛选的部门
        /// </summary>
        /// <returns></returns>
        public static List<string> GetAllDepartmentsForCacheFilter()
        {
            // Returns the IDs of rows whose PID is empty, meaning departments with no parent. On
            // any error the exception is logged and the list collected so far is returned, which
            // may be empty.
            List<string> list = new List<string>();
            try
            {
                DataTable dt = FRPTService.GetDataTableBySQL("select ID,PID from Department");
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        // A database NULL arrives as DBNull, whose ToString() is empty, so
                        // IsNullOrEmpty is the check that catches it.
                        if (row["PID"] == null || string.IsNullOrEmpty(row["PID"].ToString()))
                        {
                            list.Add(row["ID"].ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                RPTPubFun.WriteToLog("Error", "ReportPresentCache.GetAllDepartmentsForCacheFilter", e.ToString());
            }
            return list;
        }

        /// <summary>
        /// 获取被全部用于筛选的地区
        /// </summary>
        /// <returns></returns>
        public static List<string> GetAllLocationsForCacheFilter()
        {
            // Same as the department version but over the Location table: top-level location IDs,
            // or whatever was collected before a logged error.
            List<string> list = new List<string>();
            try
            {
                DataTable dt = FRPTService.GetDataTableBySQL("select ID,PID from Location");
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        if (row["PID"] == null || string.IsNullOrEmpty(row["PID"].ToString()))
                        {
                            list.Add(row["ID"].ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                RPTPubFun.WriteToLog("Error", "ReportPresentCache.GetAllLocationsForCacheFilter", e.ToString());
            }
            return list;
        }

        /// <summary>
        /// Looks up a cached render for the given report, period and filters. Html and CalcID come
        /// from the newest matching row; when nothing matches they keep the defaults of a new
        /// ReportPresentCacheData.
        /// </summary>
        public static ReportPresentCacheData GetPresentCache(CellParamData param,
            IEnumerable<string> renderDepartments, IEnumerable<string> renderLocations, string userID, FrsACL acl)
        {
            ReportPresentCacheData result = new ReportPresentCacheData();
            // When this setting is off, the cache is bypassed: Html is null and CalcID is the
            // empty GUID.
            if (!RPTCacheConfigManager.G5Xcellerator())
            {
                result.Html = null;
                result.CalcID = Guid.Empty.ToString();
                return result;
            }

            string reptID = param.RptID;
            string fromYM = RptDateConvert.ConvertYMString(param.FromYear, param.FromMonth);
            string ToYM = RptDateConvert.ConvertYMString(param.ToYear, param.ToMonth);
            // Sorting before joining makes the key independent of input order, e.g. {"B","A"} and
            // {"A","B"} both become "A,B", matching how the save path builds it.
            string departments = string.Join(",", renderDepartments.OrderBy(s => s).ToArray());
            string locations = string.Join(",", renderLocations.OrderBy(s => s).ToArray());
            string drillDepartments = "";
            string drillLocations = "";
            if (acl != null)
            {
                drillDepartments = string.Join(",", acl.DrilldownDepartments.OrderBy(s => s).ToArray());
                drillLocations = string.Join(",", acl.DrilldownLocations.OrderBy(s => s).ToArray());
            }
            string connectStr = FRSParam.FrsDataDbConnectionString;
            // The admin user only reads rows saved by admin, and every other user only reads
            // non-admin rows. Ordering by CalcDateTime descending makes row 0 the newest
            // calculation.
            string sql = string.Format(@"select RptTable,CalcIID,IID from [{1}] 
 where RptInnerID = @p1 and FromYM = @p2 and ToYM = @p3 and Department = @p4 and Location = @p5 and DrillDownDepartment = @p6 and DrillDownLocation = @p7 {0} order by CalcDateTime desc", userID.Equals("admin") ? " and UserID='admin'" : " and UserID<>'admin'", "RPTPresentCache");
            using (SqlConnection dotID = new SqlConnection(connectStr))
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = dotID;
                cmd.CommandText = sql;
                cmd.CommandTimeout = 600;
                // new Guid(reptID) runs outside the try block, so a report id that is not a GUID
                // throws to the caller rather than being logged.
                cmd.Parameters.Add(new SqlParameter("p1", SqlDbType.UniqueIdentifier) { Value = new Guid(reptID) });
                cmd.Parameters.Add(new SqlParameter("p2", SqlDbType.VarChar) { Value = fromYM });
                cmd.Parameters.Add(new SqlParameter("p3", SqlDbType.VarChar) { Value = ToYM });
                cmd.Parameters.Add(new SqlParameter("p4", SqlDbType.NVarChar) { Value = departments });
                cmd.Parameters.Add(new SqlParameter("p5", SqlDbType.NVarChar) { Value = locations });
                cmd.Parameters.Add(new SqlParameter("p6", SqlDbType.NVarChar) { Value = drillDepartments });
                cmd.Parameters.Add(new SqlParameter("p7", SqlDbType.NVarChar) { Value = drillLocations });
                try
                {
                    dotID.Open();
                    DataTable data = new DataTable();
                    SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                    adapter.Fill(data);

                    if (data.Rows.Count > 0)
                    {
                        string html = data.Rows[0]["RptTable"].ToString();
                        // With Redis on, the save path stores a GUID string (36 characters) in
                        // RptTable instead of JSON, so a short value is treated as a Redis key and
                        // swapped for the cached bytes.
                        if (FRSParam.UseRedis && html.Length < 50)
                        {
                            DateTime Expiration = DateTime.Now;
                            byte[] bytes = FICHostEnvironment.GetCacheData(html, true, ref Expiration);
                            html = System.Text.Encoding.UTF8.GetString(bytes);
                        }
                        // The stored JSON carries the scrolling table, the fixed-row table and the
                        // fixed column width produced by GetCacheHTMLJSON.
                        var jsonResult = JsonConvert.DeserializeObject<ReportPresentCacheData>(html);
                        if (jsonResult != null)
                        {
                            result.Html = jsonResult.Html;
                            result.FixedWidth = jsonResult.FixedWidth;
                            result.FixedRows = jsonResult.FixedRows;
                        }
                        result.CalcID = data.Rows[0]["CalcIID"].ToString();
                        // Each successful read bumps the row's HitTimes counter.
                        RecordPresentCacheGetTimes(data.Rows[0]["IID"].ToString());
                    }
                }
                catch (SqlException e)
                {
                    // Only SqlException is caught here; a JSON parse failure or a cache-read
                    // failure propagates to the caller.
                    result.Html = string.Empty;
                    result.CalcID = Guid.Empty.ToString();
                    RPTPubFun.WriteToLog("Error", "ReportPresentCache.GetPresentCache", e.ToString());
                }
            }
            return result;
        }

        /// <summary>
        /// 记录报表缓存被调用的次数
        /// </summary>
        /// <param name="cacheIID"></param>
        private static void RecordPresentCacheGetTimes(string cacheIID)
        {
            // ISNULL treats a row that has never been counted as zero, so its first hit stores 1.
            string sql = @"update [RPTPresentCache] set HitTimes = ISNULL(HitTimes,0) + 1 where [IID] = {0}";
            try
            {
                FRPTService.ExecDataSQL(sql, cacheIID);
            }
            catch (SqlException e)
            {
                RPTPubFun.WriteToLog("Error", "ReportPresentCache.RecordPresentCacheGetTimes", e.ToString());
            }
        }

        /// <summary>
        /// Deletes cached renders of one report and config that were calculated before
        /// startCalcTime, leaving rows written during the current run.
        /// </summary>
        internal static void ClearPresentCache(DateTime startCalcTime, string configIID, string rptInnerID)
        {
            string sql = @"delete [RPTPresentCache] where [RptInnerID] = {0} and [ConfigIID] = {1} and [CalcDateTime] < {2}";
            try
            {
                FRPTService.ExecDataSQL(sql, rptInnerID, configIID, startCalcTime);
            }
            catch (Exception e)
            {
                RPTPubFun.WriteToLog("Error", "ReportPresentCache.ClearPresentCache", e.ToString());
            }
        }

        /// <summary>
        /// Database time is used because CalcDateTime is written with getdate() on insert, so a
        /// cutoff taken here compares on the same clock.
        /// </summary>
        internal static DateTime GetCurrentTimeOfDatabase()
        {
            return FRPTService.GetRC1Datetime("select getdate();");
        }


        /// <summary>
        /// Builds the cache key from the render's own department and location lists, recalculates
        /// the report, and writes the result. The key strings are fixed before GetCacheHTMLJSON
        /// runs, so they keep the original lists even if the render's lists are cleared there.
        /// </summary>
        public static void SaveRenderResult(ReportRender render, string userid, RPTPresentCacheConfig config, FrsACL acl, int isCurrentMonth = 0)
        {
            Guid reptID = render.Report.InnerID;
            string fromYM = RptDateConvert.ConvertYMString(render.FromYear, render.FromMonth);
            string ToYM = RptDateConvert.ConvertYMString(render.ToYear, render.ToMonth);
            string departments = string.Join(",", render.Departments.OrderBy(s => s).ToArray());
            string locations = string.Join(",", render.Locations.OrderBy(s => s).ToArray());
            string drillDepartments = "";
            string drillLocations = "";
            if (acl != null)
            {
                drillDepartments = string.Join(",", acl.DrilldownDepartments.OrderBy(s => s).ToArray());
                drillLocations = string.Join(",", acl.DrilldownLocations.OrderBy(s => s).ToArray());
            }
            string generatedHtml = GetCacheHTMLJSON(render, userid, config);
            string connectStr = FRSParam.FrsDataDbConnectionString;
            UpdateCacheHtml(render, userid, connectStr, reptID, fromYM, ToYM, departments, locations, drillDepartments, drillLocations, generatedHtml, config, isCurrentMonth);
        }

        /// <summary>
        /// Calculates the report and splits the HTML into a fixed part and a scrolling part.
        /// Returns them as compact JSON with FixedRows, Html and FixedWidth.
        /// </summary>
        private static string GetCacheHTMLJSON(ReportRender render, string userid, RPTPresentCacheConfig config)
        {
            try
            {
                // Users listed in the config get the report calculated with an empty department
                // filter, and likewise for locations below.
                if (config.UsersAllPatchConfigDepts.Contains(userid))
                {
                    render.Departments.Clear();
                }
                if (config.UsersAllPatchConfigLocs.Contains(userid))
                {
                    render.Locations.Clear();
                }
                render.CalcReport();
            }
            catch (Exception e)
            {
                RPTPubFun.WriteToLog("CalcReport Error", "ReportPresentCache.SaveRenderResult", e.Message, e.StackTrace);
                // The error is logged and rethrown, so no cache row is written for a failed
                // calculation.
                throw;
            }

            ReportPresentCacheData jsonData = new ReportPresentCacheData();

            var reportTable = render.CreateTableStructure(true);
            // The calculation id, with hyphens removed and upper-cased, is stamped on both tables
            // so the fixed and scrolling parts can be tied to the same calculation.
            string reportID = render.CalcID.ToString().Replace("-", "");
            reportTable.Attributes.Add("CalcRptID", reportID.ToUpper());
            HtmlTable fixedTable = new HtmlTable();
            fixedTable.Attributes["class"] = reportTable.Attributes["class"];
            fixedTable.Attributes["CalcRptID"] = reportTable.Attributes["CalcRptID"];
            fixedTable.Width = reportTable.Width;
            var fixedRowCellTotalWidth = 0;
            var removeRowList = new List<int>();
            // Scans rows until the first "reportbottom" row. Rows of class noScrollCol are copied
            // to the fixed table and queued for removal. For other rows, the leading noScrollRow
            // cells are measured to find the width of the frozen columns.
            for (int i = 0; i < reportTable.Rows.Count; i++)
            {
                HtmlTableRow tr = reportTable.Rows[i];
                var tabClass = tr.Attributes["class"];
                //固定行  
                if (tabClass == "noScrollCol")
                {
                    fixedTable.Rows.Add((HtmlTableRow)FRSQueryService.CloneControl(tr, false, false));
                    // Inserting at the front keeps the indexes in descending order, e.g. rows 0,
                    // 1, 2 are stored as [2, 1, 0], so later RemoveAt calls don't shift rows not
                    // yet removed.
                    removeRowList.Insert(0, i);
                }
                else if (tabClass == "reportbottom")
                {
                    break;
                }
                else
                {
                    bool rowPageBreak = !string.IsNullOrEmpty(tr.Attributes["PageBreak"]);
                    var cellCloneList = new List<HtmlTableCell>();
                    int currRowWidth = 0;
                    foreach (HtmlTableCell td in tr.Cells)
                    {
                        var tdClass = td.Attributes["class"];
                        // Only the leading run of noScrollRow cells counts; the first other cell
                        // ends that row's scan.
                        if (tdClass != "noScrollRow")
                        {
                            break;
                        }
                        // Page-break rows and merged cells are skipped for width, so a colspan
                        // cell doesn't inflate the frozen width.
                        if (!rowPageBreak && td.ColSpan <= 1)
                        {
                            //找到固定列 且无合并单元格
                            currRowWidth += td.Width.ToInteger();
                        }
                        cellCloneList.Add((HtmlTableCell)FRSQueryService.CloneControl(td, false, rowPageBreak));
                    }
                    // The frozen width is the widest row, e.g. leading cells of 120 and 80 give
                    // 200; a later row of 150 leaves it at 200.
                    if (fixedRowCellTotalWidth < currRowWidth)
                    {
                        fixedRowCellTotalWidth = currRowWidth;
                    }
                }

            }

            foreach (var rowIndex in removeRowList)
            {
                reportTable.Rows.RemoveAt(rowIndex);
            }
            jsonData.FixedWidth = fixedRowCellTotalWidth;
            //存有固定列的情况 表格布局方式为fixed
            if (fixedRowCellTotalWidth > 0)
            {
                reportTable.Style.Add("table-layout", "fixed");
            }

            using (System.IO.StringWriter stringWriter = new System.IO.StringWriter())
            {
                fixedTable.RenderControl(new System.Web.UI.HtmlTextWriter(stringWriter));
                jsonData.FixedRows = stringWriter.ToString();
            }

            using (System.IO.StringWriter stringWriter = new System.IO.StringWriter())
            {
                reportTable.RenderControl(new System.Web.UI.HtmlTextWriter(stringWriter));
                jsonData.Html = stringWriter.ToString();
            }
            var serializeSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }; //不序列化空属性
            return JsonConvert.SerializeObject(jsonData, Formatting.None, serializeSettings);//序列化
        }
        /// <summary>
        /// Runs one batch that clears older matching rows and inserts the new one. The insert is
        /// guarded, so it happens only if the config row still has the same BasePeriod,
        /// DepartmentKeys and LocationKeys.
        /// </summary>
        private static void UpdateCacheHtml(ReportRender render, string userid, string connectionString, Guid reptID,
            string fromYM, string ToYM, string departments, string loctions, string drillDepartment,
            string drillLocation, string generatedHtml, RPTPresentCacheConfig config, int isCurrentMonth)
        {
            // Keeps admin and non-admin caches apart, matching the read filter in GetPresentCache.
            string userCondition = userid.Equals("admin") ? " and UserID='admin'" : " and UserID<>'admin'";
            string existsSql =
                $"if exists(select 1 from {"RPTPresentCacheConfig"} where IID = @p11 and BasePeriod = @p13 and DepartmentKeys = @p14 and LocationKeys = @p15)";
            // The first delete removes rows for the same config and cache type, or rows where
            // these are null, with the same filters regardless of period. The second delete
            // removes rows for the same period and filters. Only the insert depends on the
            // if-exists test, so a changed config still clears the old rows but adds none.
            string sql =
                $@"delete from [{"RPTPresentCache"}] where (ConfigIID = @p11 or ConfigIID is null) and (CacheType = @p12 or CacheType is null) and Department=@p4 and Location=@p5 and RptInnerID=@p1 and DrillDownDepartment=@p9 and DrillDownLocation=@p10 {userCondition};
                                            delete from [{"RPTPresentCache"}] where FromYM=@p2 and ToYM=@p3 and Department=@p4 and Location=@p5 and RptInnerID=@p1 and DrillDownDepartment=@p9 and DrillDownLocation=@p10 {userCondition};" + existsSql
                   +
                   @" insert [RPTPresentCache]([IID],[RptInnerID],[FromYM],[ToYM],[Department],[Location],[DrillDownDepartment],[DrillDownLocation],[CalcDateTime],[RptTable],CalcIID,UserID,ConfigIID,CacheType) 
                    values(NEWID(),@p1,@p2,@p3,@p4,@p5,@p9,@p10,getdate(),@p6,@p7,@p8,@p11,@p12);";

            if (FRSParam.UseRedis)
            {
                // Reads the value stored for this key before the deletes run. A short value is an
                // earlier Redis key and is reused, so the Redis entry is overwritten instead of
                // creating a new one each save.
                var targetKey = FRPTService.GetDataRC1String($"select RptTable from [{"RPTPresentCache"}] where FromYM={EscapeSqlLiteral(fromYM)} and ToYM={EscapeSqlLiteral(ToYM)} and Department='{EscapeSqlLiteral(departments)}' and Location='{EscapeSqlLiteral(loctions)}' and RptInnerID='{reptID}' and DrillDownDepartment='{EscapeSqlLiteral(drillDepartment)}' and DrillDownLocation='{EscapeSqlLiteral(drillLocation)}' {userCondition};");
                Guid baseKey = Guid.NewGuid();
                if (!string.IsNullOrEmpty(targetKey) && targetKey.Length < 50)
                {
                    Guid.TryParse(targetKey, out baseKey);
                }
                byte[] dataToCache = System.Text.Encoding.UTF8.GetBytes(generatedHtml);
                // This equals 604800, the number of seconds in seven days.
                int timeLive = 7 * 24 * 3600;
                FICHostEnvironment.SetCacheData(baseKey.ToString(), dataToCache, timeLive, false, DateTime.Now);
                // From here on, only the Redis key is written to RptTable; GetPresentCache
                // recognizes it by its length.
                generatedHtml = baseKey.ToString();
            }

            //连接数据库，删除并添加缓存
            using (SqlConnection dotID = new SqlConnection(connectionString))
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = dotID;
                cmd.CommandText = sql;
                cmd.CommandTimeout = 600;
                cmd.Parameters.Add(new SqlParameter("p1", SqlDbType.UniqueIdentifier) { Value = reptID });
                cmd.Parameters.Add(new SqlParameter("p2", SqlDbType.VarChar) { Value = fromYM });
                cmd.Parameters.Add(new SqlParameter("p3", SqlDbType.VarChar) { Value = ToYM });
                cmd.Parameters.Add(new SqlParameter("p4", SqlDbType.NVarChar) { Value = departments });
                cmd.Parameters.Add(new SqlParameter("p5", SqlDbType.NVarChar) { Value = loctions });
                // A size of int.MaxValue keeps large rendered JSON from being sized down to a
                // shorter parameter length.
                cmd.Parameters.Add(new SqlParameter("p6", SqlDbType.NVarChar) { Value = generatedHtml, Size = int.MaxValue });
                cmd.Parameters.Add(new SqlParameter("p7", SqlDbType.UniqueIdentifier) { Value = new Guid(render.CalcID) });
                cmd.Parameters.Add(new SqlParameter("p8", SqlDbType.VarChar) { Value = userid });
                cmd.Parameters.Add(new SqlParameter("p9", SqlDbType.NVarChar) { Value = drillDepartment });
                cmd.Parameters.Add(new SqlParameter("p10", SqlDbType.NVarChar) { Value = drillLocation });
                cmd.Parameters.Add(new SqlParameter("p11", SqlDbType.UniqueIdentifier) { Value = config.IID });
                // isCurrentMonth is stored as CacheType and also limits the first delete to rows
                // of the same type.
                cmd.Parameters.Add(new SqlParameter("p12", SqlDbType.Int) { Value = isCurrentMonth });
                cmd.Parameters.Add(new SqlParameter("p13", SqlDbType.NVarChar) { Value = config.BasePeriod ?? string.Empty });
                cmd.Parameters.Add(new SqlParameter("p14", SqlDbType.NVarChar) { Value = config.DepartmentKeys ?? string.Empty });
                cmd.Parameters.Add(new SqlParameter("p15", SqlDbType.NVarChar) { Value = config.LocationKeys ?? string.Empty });

                try
                {
                    dotID.Open();
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
                catch (SqlException e)
                {
                    RPTPubFun.WriteToLog("Error", "ReportPresentCache.SaveRenderResult", e.ToString());
                    // The error is logged and rethrown, so callers see a failed save.
                    throw;
                }
            }
        }

        /// <summary>
        /// Doubles single quotes, so O'Neil becomes O''Neil; null stays null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Like SaveRenderResult, but the caller supplies the department and location key strings
        /// instead of having them joined from the render. The ACL is attached to the render first.
        /// The report is still calculated through GetCacheHTMLJSON.
        /// </summary>
        internal static void SaveRenderResultNotCalc(ReportRender render, string userid, RPTPresentCacheConfig config, FrsACL acl,
            string departments, string loctions, int isCurrentMonth = 0)
        {
            render._XcellatorRenderAcL = acl;
            Guid reptID = render.Report.InnerID;
            string fromYM = RptDateConvert.ConvertYMString(render.FromYear, render.FromMonth);
            string ToYM = RptDateConvert.ConvertYMString(render.ToYear, render.ToMonth);
            string drillDepartments = "";
            string drillLocations = "";
            if (acl != null)
            {
                drillDepartments = string.Join(",", acl.DrilldownDepartments.OrderBy(s => s).ToArray());
                drillLocations = string.Join(",", acl.DrilldownLocations.OrderBy(s => s).ToArray());
            }
            string generatedHtml = GetCacheHTMLJSON(render, userid, config);
            string connectStr = FRSParam.FrsDataDbConnectionString;
            UpdateCacheHtml(render, userid, connectStr, reptID, fromYM, ToYM, departments, loctions, drillDepartments, drillLocations, generatedHtml, config, isCurrentMonth);
        }
    }
}
