/*
 * Precomputes report results into a present cache for each cache configuration, starting on the
 * calling thread and finishing on thread-pool workers. StartCalcPreformation takes a database
 * mutex for each configuration and resolves the report's users and their access lists. It keeps
 * only users whose leaf departments and locations cover the configuration's, then queues a worker
 * with the configuration and a snapshot of the access lists. The worker renders each month of the
 * offset window and the base period once for a representative user, saves that result for every
 * user with the same drill-down, then repeats the same periods for the "admin" view. On success it
 * completes the task, calls the cache clear with its start time, deletes the task and releases the
 * mutex; the failure paths mark the task failed and release the mutex instead.
 */
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.FrsCalculator.FRTCache;
using FI.FIC.Models;
using FI.FIC.Models.FRPT;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;

namespace FI.FIC.FrsCalculator.RPTCache
{
    /// <summary>
    /// Holds no state of its own: the ACL and report-user caches live only for one
    /// StartCalcPreformation call, and workers receive everything else through
    /// CalcPreformationClass.
    /// </summary>
    public static class RPTCalcPreformation
    {
        /// <summary>
        /// 数据转换之后开始预计算报表
        /// </summary>
        /// <param name="configs"></param>
        internal static void StartCalcPreformation(List<RPTPresentCacheConfig> configs)
        {
            // A null or empty list does nothing, so no lock is taken and no worker is queued.
            if (configs != null && configs.Count > 0)
            {
                // Holds one FrsACL per user and report, keyed by GetUserReportKey, so a user
                // listed under several configurations of the same report has its ACL built once
                // per call.
                Dictionary<string, FrsACL> dicUserAcl = new Dictionary<string, FrsACL>();
                // Holds the user table per report, so GetReportUsers runs one query per distinct
                // report in this call.
                Dictionary<Guid, DataTable> dicReportInnerID = new Dictionary<Guid, DataTable>();
                foreach (RPTPresentCacheConfig config in configs)
                {
                    // A true result means a live lock row exists for this configuration, so it is
                    // skipped. A false result leaves a lock row that the queued worker releases,
                    // not this loop.
                    if (XcelleratorLocked(config.IID.GetHashCode(), config.IID.ToString(), FRSParam.PreCalcTimeout))
                    {
                        continue;
                    }
                    RPTCacheConfigManager.UpdateConfigInPool(config);

                    DataTable dt;
                    if (dicReportInnerID.ContainsKey(config.RptInnerID))
                    {
                        dt = dicReportInnerID[config.RptInnerID];
                    }
                    else
                    {
                        dt = GetReportUsers(config.RptInnerID.ToString());
                        dicReportInnerID.Add(config.RptInnerID, dt);
                    }
                    // When the user query failed, the table is empty and this loop adds no users
                    // for the configuration.
                    foreach (DataRow dr in dt.Rows)
                    {
                        string userID = dr["UserID"].ToString();
                        FrsACL pro;
                        string userReportKey = GetUserReportKey(userID, config.RptInnerID);
                        if (dicUserAcl.ContainsKey(userReportKey))
                        {
                            pro = dicUserAcl[userReportKey];
                        }
                        else
                        {
                            pro = new FrsACL(userID, config.RptInnerID.ToString());
                            dicUserAcl.Add(userReportKey, pro);
                        }

                        // Adds the user to config.UsersWithThisConfig only when the user's
                        // departments and locations cover the configuration's; see
                        // SetUsersWithThisConfig.
                        SetUsersWithThisConfig(config, pro.UserID, pro.Departments, pro.Locations);
                    }



                    // Expands the configured department keys to leaf IDs. When that count equals
                    // the count of all departments, "admin" is put in the same all-match list that
                    // SetUsersWithThisConfig fills per user.
                    var departmentIDs = GetLeafNodeDepartmentIDs(config.DepartmentKeys.Split(',').ToList());
                    var allDeptIDs = FRPTService.GetAllDepartmentIDs();
                    if (departmentIDs.Count == allDeptIDs.Count)
                    {
                        config.UsersAllPatchConfigDepts.Add("admin");
                    }

                    // Same count comparison for locations, filling UsersAllPatchConfigLocs.
                    var locationIDs = GetLeafNodeLocationIDs(config.LocationKeys.Split(',').ToList());
                    var allLocationIDs = FRPTService.GetAllLocationIDs();
                    if (locationIDs.Count == allLocationIDs.Count)
                    {
                        config.UsersAllPatchConfigLocs.Add("admin");
                    }
                    // Each queued plan gets its own copy of dicUserAcl. Entries added for later
                    // plans go only into the original dictionary.
                    var p = new CalcPreformationClass { Config = config, DicUserAcl = new Dictionary<string, FrsACL>(dicUserAcl) };
                    // The worker runs on a pool thread, so StartCalcPreformation returns before
                    // any render runs.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(CalcPreformation), p);
                }


            }
        }

        /// <summary>
        /// Worker body for one configuration: grouped subscribed users first, then the admin view,
        /// then task completion and release of the mutex taken in StartCalcPreformation. Each
        /// failure after render creation marks the task failed, releases the mutex and returns
        /// without the completion steps.
        /// </summary>
        private static void CalcPreformation(object obj)
        {
            CalcPreformationClass transData = obj as CalcPreformationClass;
            if (transData != null)
            {
                // Read before any rendering, so ClearPresentCache at the end receives the database
                // time at which this run began.
                var dbtime = ReportPresentCache.GetCurrentTimeOfDatabase();
                RPTPresentCacheConfig config = transData.Config;
                Dictionary<string, FrsACL> dicUserAcl = transData.DicUserAcl;
                if (config == null)
                {
                    return;
                }
                // When this system parameter reads "true" in any letter case, both month loops are
                // skipped, but the base-period renders and the completion steps still run.
                bool blockCalc = (FRPTService.GetRC1String("SELECT [Value] FROM [sysParams] where Parameter='XcelleratorNotCalcingNow'").Equals("true", StringComparison.OrdinalIgnoreCase));


                var configManager = new RPTCacheConfigManager();
                // A range report gets the base-period render even when its from and to months
                // differ; other reports get it only for a single month.
                bool isReportByRange = configManager.IsReportByRange(config.RptInnerID.ToString());
                // Both default to the current time when no base period is set; they are read only
                // under BasePeriod checks.
                DateTime fromMonth = DateTime.Now;
                DateTime toMonth = DateTime.Now;
                if (!string.IsNullOrEmpty(config.BasePeriod))
                {
                    string tmpBasePeriod = config.BasePeriod;
                    // A period such as "~3" becomes "0~3", so an empty start is taken as offset 0.
                    if (tmpBasePeriod.StartsWith("~"))
                        tmpBasePeriod = "0" + tmpBasePeriod;
                    // Each part is an integer passed to RptDateConvert.GetBaseMonth with the
                    // current time; a part that does not parse leaves that bound at the current
                    // time.
                    var p = tmpBasePeriod.Split('~');
                    int fMonth;
                    if (int.TryParse(p[0], out fMonth))
                    {
                        fromMonth = RptDateConvert.GetBaseMonth(DateTime.Now, fMonth);
                    }
                    // A single value such as "2" gives a one-month period with fromMonth equal to
                    // toMonth.
                    if (p.Length > 1)
                    {
                        int tMonth;
                        if (int.TryParse(p[1], out tMonth))
                        {
                            toMonth = RptDateConvert.GetBaseMonth(DateTime.Now, tMonth);
                        }
                    }
                    else
                    {
                        toMonth = fromMonth;
                    }
                    // Swapped so fromMonth is never later than toMonth, whatever order the parts
                    // came in.
                    if (fromMonth > toMonth)
                    {
                        DateTime dt = fromMonth;
                        fromMonth = toMonth;
                        toMonth = dt;
                    }
                }
                DateTime beginMonth = DateTime.Now;
                // Only a negative offset moves the start back. Example: Offset -2 starts two
                // months ago with monthCount 3, covering two months ago, last month and this
                // month; Offset 2 starts now and also covers 3 months going forward; null gives
                // one month.
                if (config.Offset != null && config.Offset < 0)
                {
                    beginMonth = DateTime.Now.AddMonths((int)config.Offset);
                }
                int monthCount = Math.Abs(config.Offset.GetValueOrDefault()) + 1;

                // Collects keys of the months rendered for users, so a base period already covered
                // can be skipped; it stays empty when no user qualifies or calculation is blocked.
                List<string> calcedMonth = new List<string>();
                // 指定部门和机构列表订阅的用户进行缓存
                if (config.UsersWithThisConfig.Count > 0)
                {
                    // The returned list has the first user plus the users whose sorted drill-down
                    // departments and locations equal that user's. Users with a different
                    // drill-down are dropped, and the first user's render is saved for each
                    // remaining user.
                    var lstFirstUserHaveAcl = RemoveUsersByEqualDrillDown(config, dicUserAcl);

                    // Index 0 is always present: this branch needs at least one user, and the
                    // first user is never removed from the list.
                    string firstUserHaveAcl = lstFirstUserHaveAcl[0];
                    ReportRender render = null;
                    try
                    {
                        // The render is built with the representative user's identity, so that
                        // user's access drives the result saved for the whole group.
                        FICUserInfo admin = UserManager.GetHostUserByID(firstUserHaveAcl);
                        render = ReportRender.CreateInstance(config.RptInnerID.ToString(), admin, "en-us", true);
                    }
                    catch (Exception ex)
                    {
                        // Creation failure aborts the whole configuration, including the admin
                        // view, after marking it failed and freeing the mutex.
                        RPTCacheConfigManager.FailedCalcXcellerator(config);
                        ReleaseXcelleratorLock(config.IID.GetHashCode(), config.IID.ToString());
                        RPTPubFun.WriteToLog("Error", "FDataImporter.CalcPreformation.ReportRender.CreateInstance", ex.ToString());
                        return;
                    }
                    if (!blockCalc)
                    {
                        // One render object is reused; each iteration overwrites its period and
                        // its department and location lists.
                        for (int i = 0; i < monthCount; i++)
                        {
                            // Example: beginMonth two months back and i = 2 gives the current
                            // month as a single-month period.
                            DateTime month = beginMonth.AddMonths(i);
                            render.FromYear = month.Year;
                            render.FromMonth = month.Month;
                            render.ToYear = month.Year;
                            render.ToMonth = month.Month;
                            // The lists are rebuilt from the configuration keys every month
                            // because the previous iteration may have cleared them.
                            var deps = config.DepartmentKeys.Split(',');
                            render.Departments = new List<string>();
                            foreach (var dep in deps)
                            {
                                render.Departments.Add(dep);
                            }
                            var locs = config.LocationKeys.Split(',');
                            render.Locations = new List<string>();
                            foreach (var loc in locs)
                            {
                                render.Locations.Add(loc);
                            }

                            try
                            {
                                // The sorted, comma-joined keys are taken before any clearing, so
                                // the saved entry is keyed by the configured lists even when the
                                // render runs with empty ones. Example: keys "D2,D1" give "D1,D2".
                                var department = string.Join(",", render.Departments.OrderBy(s => s).ToArray());
                                var location = string.Join(",", render.Locations.OrderBy(s => s).ToArray());
                                // When the representative user matches the configured departments
                                // exactly, the render gets an empty department list instead of the
                                // configured keys; locations follow the same rule below.
                                if (config.UsersAllPatchConfigDepts.Contains(firstUserHaveAcl))
                                {
                                    render.Departments.Clear();

                                }
                                if (config.UsersAllPatchConfigLocs.Contains(firstUserHaveAcl))
                                {
                                    render.Locations.Clear();
                                }
                                // Rendered once; the result is then saved without recalculation
                                // for each user in the group.
                                render.CalcReport();

                                foreach (string userID in lstFirstUserHaveAcl)
                                {
                                    // The lookup throws if a user has no entry; the ACL copy is
                                    // taken after this configuration's users were added in
                                    // StartCalcPreformation.
                                    FrsACL acl = dicUserAcl[GetUserReportKey(userID, config.RptInnerID)];

                                    // The last argument is 1 only for the first month of the
                                    // window, where i is 0, and 0 for every later month.
                                    ReportPresentCache.SaveRenderResultNotCalc(render, userID, config, acl, department, location, month == beginMonth ? 1 : 0);
                                }
                            }
                            catch
                            {
                                // A render or save error stops this configuration's run; months
                                // already saved stay saved.
                                RPTCacheConfigManager.FailedCalcXcellerator(config);
                                ReleaseXcelleratorLock(config.IID.GetHashCode(), config.IID.ToString());
                                return;
                            }
                            // Key built as year, month, year, month; for month 3 of year Y it is
                            // "Y3Y3", the same shape the base-period step builds for a one-month
                            // period.
                            calcedMonth.Add(string.Format("{0}{1}{0}{1}", month.Year, month.Month));


                        }
                    }
                    if (!string.IsNullOrEmpty(config.BasePeriod))
                    {
                        // Example: a non-range report with base period "2" has from and to in the
                        // same month, so it qualifies; "0~3" qualifies only for a range report,
                        // unless both bounds land in one month.
                        if (isReportByRange || (fromMonth.Year == toMonth.Year && fromMonth.Month == toMonth.Month))
                        {
                            string calcYearMonth = string.Format("{0}{1}{2}{3}", fromMonth.Year, fromMonth.Month, toMonth.Year, toMonth.Month);
                            // Skipped when the month loop already rendered the same period, which
                            // avoids a second render and save.
                            if (calcedMonth.All(m => m != calcYearMonth))
                            {
                                render.FromYear = fromMonth.Year;
                                render.FromMonth = fromMonth.Month;
                                render.ToYear = toMonth.Year;
                                render.ToMonth = toMonth.Month;
                                var deps = config.DepartmentKeys.Split(',');
                                render.Departments = new List<string>();
                                foreach (var dep in deps)
                                {
                                    render.Departments.Add(dep);
                                }
                                var locs = config.LocationKeys.Split(',');
                                render.Locations = new List<string>();
                                foreach (var loc in locs)
                                {
                                    render.Locations.Add(loc);
                                }
                                try
                                {
                                    var department = string.Join(",", render.Departments.OrderBy(s => s).ToArray());
                                    var location = string.Join(",", render.Locations.OrderBy(s => s).ToArray());
                                    if (config.UsersAllPatchConfigDepts.Contains(firstUserHaveAcl))
                                    {
                                        render.Departments.Clear();
                                    }
                                    if (config.UsersAllPatchConfigLocs.Contains(firstUserHaveAcl))
                                    {
                                        render.Locations.Clear();
                                    }
                                    render.CalcReport();

                                    foreach (string userID in lstFirstUserHaveAcl)
                                    {
                                        FrsACL acl = dicUserAcl[GetUserReportKey(userID, config.RptInnerID)];
                                        // The flag is always 0 for the base-period result.
                                        ReportPresentCache.SaveRenderResultNotCalc(render, userID, config, acl, department, location, 0);
                                    }
                                }
                                catch
                                {
                                    RPTCacheConfigManager.FailedCalcXcellerator(config);
                                    ReleaseXcelleratorLock(config.IID.GetHashCode(), config.IID.ToString());
                                    return;
                                }
                            }
                        }
                    }
                }


                // 计算admin用户看到的机构和部门视图

                ReportRender renderAll = null;
                try
                {
                    // The admin view is attempted whether or not any user qualified above, using
                    // the host user "admin".
                    FICUserInfo admin = UserManager.GetHostUserByID("admin");
                    renderAll = ReportRender.CreateInstance(config.RptInnerID.ToString(), admin, "en-us", true);
                }
                catch (Exception ex)
                {
                    RPTCacheConfigManager.FailedCalcXcellerator(config);
                    ReleaseXcelleratorLock(config.IID.GetHashCode(), config.IID.ToString());
                    RPTPubFun.WriteToLog("Error", "FDataImporter.CalcPreformation.ReportRender.CreateInstance", ex.ToString());
                    return;
                }
                if (!blockCalc)
                {


                    // Same window as the user loop, but here the save call is handed the
                    // unrendered object and no lists are cleared.
                    for (int i = 0; i < monthCount; i++)
                    {
                        DateTime month = beginMonth.AddMonths(i);
                        renderAll.FromYear = month.Year;
                        renderAll.FromMonth = month.Month;
                        renderAll.ToYear = month.Year;
                        renderAll.ToMonth = month.Month;
                        var deps = config.DepartmentKeys.Split(',');
                        renderAll.Departments = new List<string>();
                        foreach (var dep in deps)
                        {
                            renderAll.Departments.Add(dep);
                        }
                        var locs = config.LocationKeys.Split(',');
                        renderAll.Locations = new List<string>();
                        foreach (var loc in locs)
                        {
                            renderAll.Locations.Add(loc);
                        }
                        try
                        {
                            // Saved under "admin" with no ACL; the first month is again flagged 1.
                            ReportPresentCache.SaveRenderResult(renderAll, "admin", config, null, month == beginMonth ? 1 : 0);
                        }
                        catch
                        {
                            RPTCacheConfigManager.FailedCalcXcellerator(config);
                            ReleaseXcelleratorLock(config.IID.GetHashCode(), config.IID.ToString());
                            return;
                        }

                    }
                }
                if (!string.IsNullOrEmpty(config.BasePeriod))
                {
                    if (isReportByRange || (fromMonth.Year == toMonth.Year && fromMonth.Month == toMonth.Month))
                    {
                        string calcYearMonth = string.Format("{0}{1}{2}{3}", fromMonth.Year, fromMonth.Month, toMonth.Year, toMonth.Month);
                        // Reuses calcedMonth from the user branch, so with no qualifying users or
                        // with calculation blocked, this check always passes.
                        if (calcedMonth.All(m => m != calcYearMonth))
                        {
                            renderAll.FromYear = fromMonth.Year;
                            renderAll.FromMonth = fromMonth.Month;
                            renderAll.ToYear = toMonth.Year;
                            renderAll.ToMonth = toMonth.Month;
                            var deps = config.DepartmentKeys.Split(',');
                            renderAll.Departments = new List<string>();
                            foreach (var dep in deps)
                            {
                                renderAll.Departments.Add(dep);
                            }
                            var locs = config.LocationKeys.Split(',');
                            renderAll.Locations = new List<string>();
                            foreach (var loc in locs)
                            {
                                renderAll.Locations.Add(loc);
                            }
                            try
                            {
                                ReportPresentCache.SaveRenderResult(renderAll, "admin", config, null, 0);
                            }
                            catch
                            {
                                RPTCacheConfigManager.FailedCalcXcellerator(config);
                                ReleaseXcelleratorLock(config.IID.GetHashCode(), config.IID.ToString());
                                return;
                            }
                        }
                    }
                }



                // Reached only when no step above returned. The task is marked complete, the cache
                // is cleared against the start time and the task is deleted, and the mutex is
                // released last.
                RPTCacheConfigManager.UpdateConfigOnTaskCompleted(config.IID.ToString());
                ReportPresentCache.ClearPresentCache(dbtime, config.IID.ToString(), config.RptInnerID.ToString());


                RPTCacheConfigManager.DeleteCalcXcelleratorTask(config.ID);

                ReleaseXcelleratorLock(config.IID.GetHashCode(), config.IID.ToString());
            }
        }

        /// <summary>
        /// 将drill down内容完全一致的用户进行分组，每组只取一个用户进行缓存
        /// </summary>
        /// <param name="config"></param>
        /// <param name="dicUserAcl"></param>
        /// <returns></returns>
        private static List<string> RemoveUsersByEqualDrillDown(RPTPresentCacheConfig config, Dictionary<string, FrsACL> dicUserAcl)
        {
            // Keys are user-report keys of group leaders. Only the key at index 0 of the copied
            // key array is ever compared against, and the user lists collected under it are not
            // returned.
            Dictionary<string, List<string>> dic = new Dictionary<string, List<string>>();
            // The result starts as a full copy of the users and mismatching users are removed from
            // that copy, so the loop over UsersWithThisConfig is never modified while it runs.
            string[] users = new string[config.UsersWithThisConfig.Count];
            config.UsersWithThisConfig.CopyTo(users);
            var userReportList = users.ToList();
            foreach (var user in config.UsersWithThisConfig)
            {
                string userReportKey = GetUserReportKey(user, config.RptInnerID);
                // The first user visited starts the dictionary and is never compared or removed.
                if (dic.Count == 0)
                {
                    dic.Add(userReportKey, new List<string>());
                } 
                else
                {
                    string[] keys = new string[dic.Keys.Count];
                    dic.Keys.CopyTo(keys, 0);
                    // Rebuilt from dic for every user, so additions to firstKeys below affect only
                    // this iteration.
                    var firstKeys = keys.ToList();
                    if (firstKeys.Count > 0)
                    {
                        // Both lookups throw if a key is missing from the ACL copy.
                        var firstAcl = dicUserAcl[firstKeys[0]];
                        var currentAcl = dicUserAcl[userReportKey];
                        // Sorting before joining makes the comparison order-insensitive:
                        // drill-down {B,A} matches {A,B}.
                        var firstDeps = string.Join(",", firstAcl.DrilldownDepartments.OrderBy(s => s).ToArray());
                        var currentDeps = string.Join(",", currentAcl.DrilldownDepartments.OrderBy(s => s).ToArray());
                        if (!firstDeps.Equals(currentDeps))
                        {
                            // A mismatching user gets its own key in dic but is removed from the
                            // result, so this run saves no render for it.
                            dic.Add(userReportKey, new List<string>());
                            firstKeys.Add(userReportKey);
                            userReportList.Remove(user);
                            continue;
                        }
                        var firstLocs = string.Join(",", firstAcl.DrilldownLocations.OrderBy(s => s).ToArray());
                        var currentLocs = string.Join(",", currentAcl.DrilldownLocations.OrderBy(s => s).ToArray());
                        if (!firstLocs.Equals(currentLocs))
                        {
                            dic.Add(userReportKey, new List<string>());
                            firstKeys.Add(userReportKey);
                            userReportList.Remove(user);
                            continue;
                        }
                        // 跟第一个drillDown acl相同的将用户加入进去
                        dic[firstKeys[0]].Add(user);
                        // The user stays in the result. Users whose drill-down differs are removed
                        // by value; the first user is never removed because it is never compared.
                    }
                }
            }


            // Example: users u1, u2 and u3, where u2 has a different department drill-down, return
            // u1 and u3.
            return userReportList;
        }
        /// <summary>
        /// 通过机构的NodeID获取它所有的子机构对应的DepartmentID的列表
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private static List<string> GetLeafNodeLocationIDs(List<string> list)
        {
            // A key "ALL" in any letter case uses the all-linked-children tree, and any other key
            // uses the subtree under that node. IDs are appended per key without removing
            // duplicates, so IDs from overlapping keys appear once per key.
            var locationIDs = new List<string>();
            if (list != null && list.Count > 0)
            {
                foreach (var nodeID in list)
                {
                    if (nodeID != null)
                    {
                        var dt = nodeID.Equals("ALL", StringComparison.OrdinalIgnoreCase) ? FRPTService.GetLocationsTreeDataWithAllLinkedChild() : FRPTService.GetLocationsTreeDataWithAllChild(nodeID);
                        if (dt != null)
                        {
                            foreach (DataRow dr in dt.Rows)
                            {
                                locationIDs.Add(dr["ID"].ToString());
                            }
                        }
                    }
                }
            }
            return locationIDs;
        }
        /// <summary>
        /// 通过部门的id获取它所有的子部门id的列表
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private static List<string> GetLeafNodeDepartmentIDs(List<string> list)
        {
            // Department counterpart of GetLeafNodeLocationIDs with the same "ALL" handling. Null
            // keys and null tables contribute nothing, and a null or empty list returns an empty
            // list.
            var departmentIDs = new List<string>();
            if (list != null && list.Count > 0)
            {
                foreach (var nodeID in list)
                {
                    if (nodeID != null)
                    {
                        var dt = nodeID.Equals("ALL", StringComparison.OrdinalIgnoreCase) ? FRPTService.GetDepartmentsTreeDataWithAllLinkedChild() : FRPTService.GetDepartmentsTreeDataWithAllChild(nodeID);
                        if (dt != null)
                        {
                            foreach (DataRow dr in dt.Rows)
                            {
                                departmentIDs.Add(dr["ID"].ToString());
                            }
                        }
                    }
                }
            }
            return departmentIDs;
        }

        /// <summary>
        /// 进行预计算之前分析
        /// </summary>
        /// <param name="config"></param>
        /// <param name="userID"></param>
        private static void SetUsersWithThisConfig(RPTPresentCacheConfig config, string userID, List<string> depts, List<string> locs)
        {
            // Starts true and is cleared by any failed check; the user is added only if it passes
            // both the department and location checks.
            bool sameWithConfig = true;
            // A user with no departments or no locations never qualifies and is not put in either
            // all-match list.
            if (depts.Count == 0 || locs.Count == 0)
            {
                sameWithConfig = false;
            }
            else
            {
                try
                {
                    var configDeptIDs = GetLeafNodeDepartmentIDs(config.DepartmentKeys.Split(',').ToList());
                    // A user department list containing "ALL" is taken as every department ID
                    // rather than expanded node by node.
                    var userDeptIDs = depts.Contains("ALL") ? FRPTService.GetAllDepartmentIDs() : GetLeafNodeDepartmentIDs(depts);
                    // Every configured leaf department must be in the user's set; the loop does
                    // not stop at the first miss, but the result is the same.
                    foreach (string deptID in configDeptIDs)
                    {
                        if (!userDeptIDs.Contains(deptID))
                        {
                            sameWithConfig = false;
                        }
                    }
                    // Equal counts after the containment check mark the user as matching the
                    // configured departments exactly. Example: configured {A,B} against user {A,B}
                    // is added; against {A,B,C} the user qualifies but is not added to this list.
                    if (sameWithConfig)
                    {
                        if (configDeptIDs.Count == userDeptIDs.Count)
                        {
                            config.UsersAllPatchConfigDepts.Add(userID);
                        }
                    }
                    // The location checks run even if the department check failed, but the
                    // location mark needs both checks to pass.
                    var configLocIDs = GetLeafNodeLocationIDs(config.LocationKeys.Split(',').ToList());
                    var userLocIDs = locs.Contains("ALL") ? FRPTService.GetAllLocationIDs() : GetLeafNodeLocationIDs(locs);
                    foreach (string locID in configLocIDs)
                    {
                        if (!userLocIDs.Contains(locID))
                        {
                            sameWithConfig = false;
                        }
                    }
                    if (sameWithConfig)
                    {
                        if (configLocIDs.Count == userLocIDs.Count)
                        {
                            config.UsersAllPatchConfigLocs.Add(userID);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An error while expanding trees drops the user, though marks already added to
                    // the all-match lists remain.
                    sameWithConfig = false;
                    RPTPubFun.WriteToLog("Error", "FDataImporter.SetUsersWithThisConfig", ex.ToString());
                }
            }
            if (sameWithConfig)
            {
                config.UsersWithThisConfig.Add(userID);
            }
        }

        private static string GetUserReportKey(string userID, Guid rptInnerID)
        {
            // Example: user "u1" gives "u1|" followed by the report GUID in its default string
            // form.
            return userID + "|" + rptInnerID;
        }

        /// <summary>
        /// 获取报表用户
        /// </summary>
        /// <returns></returns>
        private static DataTable GetReportUsers(string reportInnerID)
        {
            DataTable dt = null;
            // Collects every user who can see the report: direct and group grants on the report,
            // direct and group grants on its report group, designers who are not admins, and
            // direct and group grants on report group "ALL". UNION removes duplicate user IDs.
            string sql = string.Format(@"select LoginID as UserID FROM reportacl where RptInnerID='{0}'
union 
select t1.UserID FROM usergroups t1 
inner join reportacl_grp t2 on t2.GroupID = t1.GroupID and t2.RptInnerID='{0}'
union
select LoginID from reportgrpacl where RptGroupID in (select GroupID from Tables where InnerID='{0}')
union
select UserID from usergroups a,reportgrpacl_grp b where a.GroupID=b.GroupID and b.RptGroupID in (select GroupID from Tables where InnerID='{0}')
union
select LoginID as UserID from Logins where isDesigner=1 and isAdmin=0
union 
select LoginID from reportgrpacl where RptGroupID = 'ALL'
union
select UserID from usergroups a,reportgrpacl_grp b where a.GroupID=b.GroupID and b.RptGroupID ='ALL'
", reportInnerID);
            try
            {
                dt = FRPTService.GetDataTableBySQL(sql);
            }
            catch (SqlException ex)
            {
                RPTPubFun.WriteToLog("Error", "FDataImporter.GetReportWithUser", ex.ToString());
            }
            // A SqlException is logged and yields an empty table; other exception types propagate
            // to StartCalcPreformation.
            return dt ?? new DataTable();
        }

        /// <summary>
        /// 检查销加器锁是否到期或被占用
        /// </summary>
        /// <param name="id">资源id</param>
        /// <param name="lockedBy">需要锁定此资源的销加器位置</param>
        /// <param name="expireSeconds">销加器锁的持续时间</param>
        /// <returns></returns>
        private static bool XcelleratorLocked(int id, string lockedBy, int expireSeconds)
        {
            try
            {
                // Expired rows for this resource and owner are removed first, so a lock past its
                // expiry no longer blocks.
                FRPTService.ExecDataSQL("delete from Mutex where ExpireTime<=GetDate() and ResourceID={0} and LockedBy = {1}", id.ToString(), lockedBy);
                // A remaining row means another run still holds the lock, and the caller skips the
                // configuration.
                if (FRPTService.GetRC1Int(string.Format(@"select count(*) from {0}.dbo.Mutex where ResourceID={1} and LockedBy = '{2}'", FRSParam.FrsDataDBName, id, lockedBy)) > 0)
                {
                    return true;
                }
                else
                {
                    // Otherwise a row is inserted that expires expireSeconds after the database's
                    // current time, and false tells the caller it now holds the lock.
                    FRPTService.ExecDataSQL("insert Mutex(ResourceID,LockedBy,LockTime,ExpireTime) values({0},{1},GetDate(),DATEADD(S," + expireSeconds + ",GETDATE()))", id.ToString(), lockedBy);
                    return false;
                }
            }
            catch
            {
                // A database error also returns false, so the configuration is processed as if the
                // lock had been taken.
                return false;
            }
        }

        /// <summary>
        /// 销加器释放锁
        /// </summary>
        /// <param name="id">资源id</param>
        /// <param name="lockedBy">锁定此资源的销加器位置</param>
        private static void ReleaseXcelleratorLock(int id, string lockedBy)
        {
            try
            {
                // Removes the row regardless of its expiry; errors are swallowed, so release never
                // throws into the worker.
                FRPTService.ExecDataSQL("delete from Mutex where ResourceID={0} and LockedBy = {1}", id.ToString(), lockedBy);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Bundles the state handed to the pool thread through WaitCallback's single object
        /// argument.
        /// </summary>
        private class CalcPreformationClass
        {
            public RPTPresentCacheConfig Config { get; set; }
            public Dictionary<string, FrsACL> DicUserAcl { get; set; }
        }
    }
}
