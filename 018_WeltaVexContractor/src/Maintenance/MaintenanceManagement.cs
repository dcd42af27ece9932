/*
 * Reads and writes preventive-maintenance schedules and their intervals, per-asset schedule
 * assignments, maintenance log records and PM alerts. It combines a PM service client, created per
 * call from the session id, with direct SQL against the MAINTENANCELOG, MACHINES, ALERTS and
 * PM_ALERTS tables. Schedule reads map service items into PmScheduleInfo and copy intervals with
 * Helper.CloneProperty. For HM, RDM and TBM schedules they also expand the recurring intervals
 * into a sorted list of due points through GetAllIntervals and its divisor and multiple helpers.
 * Log reads call MachineManagement.RefreshBaseData and load makes, models and types, so that
 * ConvertToMaintenanceLogInfo can turn ids into names. The class keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zenlanix.Fleet.Services.AssetHealth;
using WeltaVex.Contractor.Machines;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Data;
using System.Data;

namespace WeltaVex.Contractor.Maintenance
{
    /// <summary>
    /// Static methods only; each call opens its own service client or database instance and holds
    /// nothing afterwards.
    /// </summary>
    public class MaintenanceManagement
    {
        /// <summary>
        /// Asks the service for schedules of the given type and filter text with intervals loaded,
        /// then narrows to pmid on the client side. A null or empty service result, or a pmid that
        /// matches nothing, yields an empty array rather than null.
        /// </summary>
        public static PmScheduleInfo[] GetPmSchedule(string sessionid, string pmtype, string pmid, string filter)
        {
            var client = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.AssetHealth.PMClient>(sessionid);

            //	(string companyId, string scheduleType = null, string filterText = null, bool loadIntervals = false)
            PMScheduleItem[] pms = client.GetPMScheduleItems(SystemParams.CompanyID, pmtype, filter,true);
            if (pms == null || pms.Length == 0)
                return new PmScheduleInfo[0];

            // The match on Id is exact and case-sensitive; an empty pmid keeps every schedule
            // returned by the service.
            if (!string.IsNullOrEmpty(pmid))
                pms = pms.Where(m => m.Id == pmid).ToArray();

            List<PmScheduleInfo> pmlist = new List<PmScheduleInfo>();
            foreach (var p in pms)
            {
                PmScheduleInfo pm = new PmScheduleInfo();
                pm.PmScheduleID = p.Id;
                pm.PmScheduleName = p.Name;
                pm.PmScheduleUom = p.UOM;
                pm.PmScheduleType = p.ScheduleType;
                pm.Notes = p.Notes;

                // A schedule without intervals gets an empty Intervals array and leaves
                // AllIntervals unset.
                if (p.Intervals != null && p.Intervals.Count > 0)
                {
                    List<PmIntervalItem> pis = new List<PmIntervalItem>();
                    foreach (var pii in p.Intervals)
                    {
                        PmIntervalItem pi = new PmIntervalItem();
                        // CloneProperty fills the remaining fields, and the service item's Id is
                        // then written into PmIntervalID, because the two types name that field
                        // differently.
                        Helper.CloneProperty(pi, pii);
                        pi.PmIntervalID = pii.Id;
                        pis.Add(pi);
                    }
                    pm.Intervals = pis.ToArray();

                    // Only these three schedule types get the expanded due-point list; any other
                    // type leaves AllIntervals null even when it has intervals.
                    if (pm.PmScheduleType == "HM" || pm.PmScheduleType == "RDM" ||pm.PmScheduleType == "TBM" )
                    {
                        pm.AllIntervals = GetAllIntervals(p);
                    }
                }
                else
                {
                    pm.Intervals = new PmIntervalItem[0];
                }

                pmlist.Add(pm);
            }

            return pmlist.ToArray();
        }

        /// <summary>
        /// Maps one schedule the same way GetPmSchedule maps each item in its list, with the same
        /// empty-interval and schedule-type rules; the result is read from prm without a null
        /// check.
        /// </summary>
        public static PmScheduleInfo GetPMScheduleByID(string sessionid, string scheduleid)
        {
            var client = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.AssetHealth.PMClient>(sessionid);

            PMScheduleItem prm = client.GetPMScheduleItem(SystemParams.CompanyID, scheduleid, true);
            PmScheduleInfo pm = new PmScheduleInfo();
            pm.PmScheduleID = prm.Id;
            pm.PmScheduleName = prm.Name;
            pm.PmScheduleUom = prm.UOM;
            pm.PmScheduleType = prm.ScheduleType;
            pm.Notes = prm.Notes;

            if (prm.Intervals != null && prm.Intervals.Count > 0)
            {
                List<PmIntervalItem> pis = new List<PmIntervalItem>();
                foreach (var pii in prm.Intervals)
                {
                    PmIntervalItem pi = new PmIntervalItem();
                    Helper.CloneProperty(pi, pii);
                    pi.PmIntervalID = pii.Id;
                    pis.Add(pi);
                }
                pm.Intervals = pis.ToArray();

                if (pm.PmScheduleType == "HM" || pm.PmScheduleType == "RDM" || pm.PmScheduleType == "TBM")
                {
                    pm.AllIntervals = GetAllIntervals(prm);
                }
            }
            else
            {
                pm.Intervals = new PmIntervalItem[0];
            }

            return pm;
        }

        /// <summary>
        /// Get all the intervals for a pm
        /// </summary>
        /// <param name="sc"></param>
        /// <returns></returns>
        private static int[] GetAllIntervals(PMScheduleItem sc)
        {
            /*
             * In order to get all intervals we need to devise an algorithm for that.
             * For example, if you have two configurations - every 500 hours and every 1000 hours
             * the every 500 hours has higher priority (same interval higher priority overwrites 
             * High Priority wins.
             * So we use a Dictionary to record it.
             * Once we have this dictionary, we can sort based on key.
             * 
             */

            Dictionary<int, PMIntervalItem> idic = new Dictionary<int, PMIntervalItem>();

            // Only recurring intervals take part. They are sorted by ascending interval and,
            // within the same interval, by descending Priority, so an entry with a lower Priority
            // number comes later and can overwrite an earlier one in the fill loop.
            var ics = sc.Intervals.Where(i => i.Recurring).OrderBy(i => i.Interval).ThenByDescending(i => i.Priority).ToList();
            // Without any recurring interval the method returns null, which leaves the caller's
            // AllIntervals null.
            if (ics.Count == 0) return null;

            // get the min common multiple of the intervals
            int multi = 0;
            // multi starts as the first interval and is folded with each following one into their
            // least common multiple. Example: 500 and 1000 give 1000; 250 and 400 give 2000.
            for (int i = 0; i < ics.Count; i++)
            {
                var ii = ics[i];
                if (multi <= 0)
                    multi = ii.Interval;
                else
                    multi = GetMinCommonMultiple(multi, ii.Interval);
            }

            // A negative common multiple, or one above 10,240,000, is replaced by the largest
            // interval, which is the last entry in the ascending list. This limits how far the
            // fill loop counts.
            if (multi < 0 || multi > 10240000)   // overflow risk?
                multi = ics.LastOrDefault().Interval;

            // fill up
            for (int i = 0; i < ics.Count; i++)
            {
                // Each recurring interval writes all of its multiples up to multi into idic.
                // Afterwards the keys are returned in ascending order, cut to the first 1000.
                var ii = ics[i];
                int a = ii.Interval;
                // Example: with intervals 500 and 1000, multi is 1000. The 500 entry writes keys
                // 500 and 1000, and the 1000 entry reaches key 1000 again.
                while (a <= multi)
                {
                    if (idic.ContainsKey(a))
                    {
                        // A lower Priority value wins an existing key. With equal Priority the
                        // newcomer replaces the entry only if it has the same interval. In the
                        // 500/1000 example, key 1000 keeps the 500 entry when that entry has
                        // Priority 1 and the 1000 entry has Priority 2. Only the keys are
                        // returned.
                        if (ii.Priority < idic[a].Priority || (ii.Priority == idic[a].Priority && ii.Interval == idic[a].Interval))
                            idic[a] = ii;
                    }
                    else
                        idic[a] = ii;

                    a += ii.Interval;
                }
            }

            // order now.
            return idic.Select(r => r.Key).OrderBy(r => r).Take(1000).ToArray();

        }

        /// <summary>
        /// Euclid's algorithm, written recursively. It first orders the pair so that a is not
        /// smaller than b, then recurses on (a % b, b) until b divides a. Example: (250, 400)
        /// becomes (400, 250), then (150, 250), then (100, 150), then (50, 100), which returns 50.
        /// </summary>
        private static int GetMaxCommonDivisor(int a, int b)
        {
            if (a < b)
            {
                // Swaps a and b by addition and subtraction, without a temporary. Example: a=250,
                // b=400 gives a=650, then b=250, then a=400.
                a = a + b;
                b = a - b;
                a = a - b;
            }

            if (a % b == 0)
                return b;
            else
                return GetMaxCommonDivisor(a % b, b);
        }

        private static int GetMinCommonMultiple(int a, int b)
        {
            // The product divided by the greatest common divisor. Example: 250 × 400 / 50 = 2000.
            return (a * b) / GetMaxCommonDivisor(a, b);
        }

        /// <summary>
        /// Fetches the intervals of one schedule straight from the service and maps each one as in
        /// the schedule readers. A null or empty reply gives an empty array.
        /// </summary>
        public static PmIntervalItem[] GetPmInterval(string sessionid, string scheduleid)
        {
            var client = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.AssetHealth.PMClient>(sessionid);

            PMIntervalItem[] pis = client.GetPMIntervals(SystemParams.CompanyID, scheduleid);
            if (pis == null || pis.Length == 0)
                return new PmIntervalItem[0];

            List<PmIntervalItem> pilist = new List<PmIntervalItem>();
            foreach (var pii in pis)
            {
                PmIntervalItem pi = new PmIntervalItem();

                Helper.CloneProperty(pi, pii);
                pi.PmIntervalID = pii.Id;

                pilist.Add(pi);
            }

            return pilist.ToArray();
        }

        /// <summary>
        /// Lists every schedule, with no type or filter text. When includeinterval is set, it also
        /// maps intervals and marks the schedules assigned to the asset. Without includeinterval,
        /// intervals are empty arrays, no assignment lookup is made, and Selected keeps its
        /// default.
        /// </summary>
        public static PMAssetAlertInfo[] GetPmScheduleByAsset(string sessionid, long assetid, bool includeinterval)
        {
            List<PMAssetAlertInfo> assetalerts = new List<PMAssetAlertInfo>();

            PMClient client = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.AssetHealth.PMClient>(sessionid);
            //	(string companyId, string scheduleType = null, string filterText = null, bool loadIntervals = false)
            PMScheduleItem[] pms = client.GetPMScheduleItems(SystemParams.CompanyID, "", string.Empty, true);

            // Assignments are fetched once, before the loop, and only when includeinterval asks
            // for them.
            PMAssetAlertItem[] assetPms = null;
            if (includeinterval)
                assetPms = client.GetPMAssetAlertItems(SystemParams.CompanyID, assetid);

            foreach (var p in pms)
            {
                PMAssetAlertInfo pm = new PMAssetAlertInfo();
                pm.PmScheduleID = p.Id;
                pm.PmScheduleName = p.Name;
                pm.PmScheduleUom = p.UOM;
                pm.PmScheduleType = p.ScheduleType;
                pm.Notes = p.Notes;

                if (includeinterval && p.Intervals != null && p.Intervals.Count > 0)
                {
                    List<PmIntervalItem> pis = new List<PmIntervalItem>();
                    foreach (var pii in p.Intervals)
                    {
                        PmIntervalItem pi = new PmIntervalItem();
                        Helper.CloneProperty(pi, pii);
                        pi.PmIntervalID = pii.Id;
                        pis.Add(pi);
                    }
                    pm.Intervals = pis.ToArray();

                    if (pm.PmScheduleType == "HM" || pm.PmScheduleType == "RDM" || pm.PmScheduleType == "TBM")
                    {
                        pm.AllIntervals = GetAllIntervals(p);
                    }

                }
                else
                {
                    pm.Intervals = new PmIntervalItem[0];
                }

                if (includeinterval && assetPms != null)
                {
                    // check if assigned
                    var ap = assetPms.FirstOrDefault(a => a.PMScheduleId.Equals(pm.PmScheduleID, StringComparison.OrdinalIgnoreCase));
                    // The first assignment whose schedule id matches, ignoring case, is used. Its
                    // PMScheduleId replaces the schedule id, so the result carries the
                    // assignment's spelling of the id.
                    if (ap != null)
                    {
                        pm.Selected = true;
                        pm.AssetId = ap.AssetId;
                        pm.PmScheduleID = ap.PMScheduleId;
                        pm.PmIntervalId = ap.PMIntervalId;
                        pm.ServiceName = ap.ServiceName;
                        pm.LastAlertTime = ap.LastAlertTime;

                        pm.StartDate = ap.StartDate;
                        pm.StartHours = ap.StartHours;
                        pm.StartOdometer = ap.StartOdometer;
                        pm.StartIntervalValue = ap.StartIntervalValue;
                        pm.UnMaintainedAlert = ap.UnMaintainedAlert;
                    }
                }

                assetalerts.Add(pm);
            }

            return assetalerts.ToArray();
        }

        /// <summary>
        /// Builds a service schedule item from the client model and sends it as one update,
        /// together with its intervals. When si.Intervals is null or empty, no intervals are added.
        /// </summary>
        public static void UpdatePmSchedule(string sessionid, PmScheduleInfo si, string useriid)
        {
            PMScheduleItem psclient = new PMScheduleItem();
            psclient.Id = si.PmScheduleID;
            psclient.Name = si.PmScheduleName;
            psclient.UOM = si.PmScheduleUom;
            psclient.ScheduleType = si.PmScheduleType;
            psclient.Notes = si.Notes;

            if (si.Intervals != null && si.Intervals.Length > 0)
            {
                List<PMIntervalItem> pis = new List<PMIntervalItem>();
                foreach (var pii in si.Intervals)
                {
                    PMIntervalItem pi = new PMIntervalItem();
                    Helper.CloneProperty(pi, pii);
                    pi.Id = pii.PmIntervalID;
                    // Each interval is stamped with this schedule's Id, which replaces anything
                    // the clone may have put into ScheduleId.
                    pi.ScheduleId = psclient.Id;
                    pis.Add(pi);
                }
                psclient.Intervals.AddRange(pis);
            }

            PMClient client = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.AssetHealth.PMClient>(sessionid);
            client.UpdatePMSchedule(SystemParams.CompanyID, psclient, useriid);
        }

        /// <summary>
        /// Maps one client interval back to a service interval. PmIntervalID becomes Id, and the
        /// interval is sent in its own update call.
        /// </summary>
        public static void UpdatePmInterval(string sessionid, PmIntervalItem piclient, string useriid)
        {
            PMIntervalItem pi = new PMIntervalItem();
            Helper.CloneProperty(pi, piclient);
            pi.Id = piclient.PmIntervalID;

            PMClient client = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.AssetHealth.PMClient>(sessionid);
            client.UpdatePMInterval(SystemParams.CompanyID, pi, useriid);
        }

        /// <summary>
        /// Queries logs in a date range, optionally for one asset and one asset type, newest added
        /// first. It then drops rows the user may not see and applies the search text in memory.
        /// </summary>
        public static MaintenanceLogInfo[] GetMaintenanceLog(string sessionid, long assetid, string maintenancetype, int machinetype, string searchtxt, DateTime starttime, DateTime endtime, string useriid)
        {
            // Widens the range to whole days. A start at 14:20 becomes 00:00:00 on the same day,
            // and an end at 09:00 becomes 23:59:59 on its day.
            DateTime starttimelow = new DateTime(starttime.Year, starttime.Month, starttime.Day, 0, 0, 0);
            DateTime endtimehigh = new DateTime(endtime.Year, endtime.Month, endtime.Day, 23, 59, 59);

            string sql = @"select a.MAINTENANCEID,a.MACHINEID,a.MAINTENANCEDATE,a.MAINTENANCEHOURS,a.NOTES,a.ALERTID,b.MACHINENAME,b.MACHINENAME2, b.VIN,b.MAKEID, b.MODELID,b.TYPEID,ISNULL(b.ENGINEHOURS,0) as ENGINEHOURS,
            t.ALERTTYPE,t.ALERTTITLE,t.ALERTTIME_UTC,ISNULL(a.ODOMETER,0) AS ODOMETER,ISNULL(a.ODOMETERUOM,'Hour') AS ODOMETERUOM, isnull(LOGTYPE,'Hours') AS LOGTYPE ,a.COST,a.INVOICENUMBER,a.COMPLETEDBY,a.COMPLETEDBYUSERNAME,
            (select top 1 ATTACHID from ATTACHES with(nolock) where SOURCE='MaintenanceLog' and REFID=a.MAINTENANCEID and isnull(DELETED,0)=0) ATTACHID
            from MAINTENANCELOG a with(nolock) left join ALERTS t with(nolock) on a.ALERTID=t.ALERTID,MACHINES b 
            where a.MACHINEID = b.MACHINEID and ISNULL(b.HIDE,0)<>1 and a.MAINTENANCEDATE>={0} and a.MAINTENANCEDATE<={1} ";
            // assetid of 0 or less means all assets, and machinetype below 0 means all types.
            // ORDER BY is added in both branches, so it always comes last.
            if (assetid > 0)
            {
                sql += " and  a.MACHINEID=" + assetid.ToString();
            }
            if (machinetype >= 0)
            {
                sql += " and  b.TYPEID=" + machinetype.ToString() + "  ORDER BY a.ADDEDON DESC";
            }
            else
            {
                sql += "  ORDER BY a.ADDEDON DESC";
            }

            FISqlConnection dbi = SystemParams.GetDbInstance(); 
            // The two widened dates fill the {0} and {1} placeholders of the query.
            DataTable dt = dbi.GetDataTableBySQL(sql, starttimelow, endtimehigh);
            if (dt.Rows.Count == 0)
            {
                return new MaintenanceLogInfo[0];
            }

            long[] availabeassetids = null;
            var client = FleetServiceClientHelper.CreateClient<AssetQueryClient>(sessionid);
            WeltaVex.Contractor.Users.UserInfo userInfo = WeltaVex.Contractor.Users.UserManagement.GetUserByIID(useriid);

            // Only user types below Admin are limited to their available assets. The check in the loop
            // relies on availabeassetids having been loaded under this same condition.
            if(userInfo.UserType < Users.UserTypes.Admin)
                availabeassetids = client.GetAvailableAssetsForUsers(SystemParams.CompanyID, useriid);

            // RefreshBaseData runs before the make, model and type arrays are read.
            // ConvertToMaintenanceLogInfo uses these arrays to turn the ids of each row into
            // names.
            MachineManagement.RefreshBaseData();
            AssetMake[] makes = MachineManagement.GetMachineMakes();
            AssetModel[] models = MachineManagement.GetMachineModels();
            AssetType[] types = MachineManagement.GetMachineTypes();
            List<MaintenanceLogInfo> infolist = new List<MaintenanceLogInfo>();
            foreach (DataRow dr in dt.Rows)
            {
                long machid = FIDbAccess.GetFieldInt64(dr["MACHINEID"], 0);

                // Rows for assets outside the user's available list are skipped.
                if (userInfo.UserType < Users.UserTypes.Admin && !availabeassetids.Contains(machid))
                    continue;

                MaintenanceLogInfo mli = ConvertToMaintenanceLogInfo(dr, makes, models, types);

                // Only this query joins ALERTS, so the alert fields are read here and not in
                // ConvertToMaintenanceLogInfo. Rows without an alert get empty strings and
                // DateTime.MinValue.
                mli.AlertTitle = FIDbAccess.GetFieldString(dr["ALERTTITLE"], string.Empty);
                mli.AlertType = FIDbAccess.GetFieldString(dr["ALERTTYPE"], string.Empty);
                mli.AlertTime = FIDbAccess.GetFieldDateTime(dr["ALERTTIME_UTC"], DateTime.MinValue);
                // The subquery returns one non-deleted attachment id from ATTACHES with SOURCE
                // 'MaintenanceLog' for this log. Any non-blank id sets HasAttachment.
                mli.HasAttachment = !string.IsNullOrWhiteSpace(FIDbAccess.GetFieldString(dr["ATTACHID"], string.Empty));
                if (string.IsNullOrWhiteSpace(searchtxt))
                {
                    infolist.Add(mli);
                }
                else
                {
                    // A row is kept if any of these fields contains the search text according to
                    // Helper.Contains, including the formatted maintenance date. Blank search text
                    // keeps every row.
                    if(Helper.Contains(mli.MachineID.ToString(), searchtxt) || Helper.Contains(mli.MachinePin, searchtxt) ||Helper.Contains(mli.MachineName,searchtxt)
                        || Helper.Contains(mli.MachineName2, searchtxt) || Helper.Contains(mli.MachineMake, searchtxt) || Helper.Contains(mli.MachineModel, searchtxt)
                        || Helper.Contains(mli.MachineType, searchtxt) || Helper.Contains(mli.StrForMaintenanceDate, searchtxt) || Helper.Contains(mli.Notes, searchtxt))
                    {
                        infolist.Add(mli);
                    }
                }
            }
            return infolist.ToArray();
        }

        /// <summary>
        /// Loads one log by id, excluding hidden machines, together with its alert columns. When no
        /// row matches, it returns a new empty MaintenanceLogInfo rather than null.
        /// </summary>
        public static MaintenanceLogInfo GetMaintenanceInfo(string maintenanceid)
        {
            FISqlConnection dbi = SystemParams.GetDbInstance();
            DataTable dt = dbi.GetDataTableBySQL(@"select a.MAINTENANCEID,a.MACHINEID,a.MAINTENANCEDATE,a.MAINTENANCEHOURS,a.NOTES,a.ALERTID,b.MACHINENAME,b.MACHINENAME2,b.VIN,b.MAKEID,b.MODELID,b.TYPEID,ISNULL(b.ENGINEHOURS,0) as ENGINEHOURS,
            t.ALERTTYPE,t.ALERTTITLE,t.ALERTTIME_UTC,ISNULL(a.ODOMETER,0) AS ODOMETER,ISNULL(a.ODOMETERUOM,'Hour') AS ODOMETERUOM, isnull(LOGTYPE,'Hours') AS LOGTYPE 
            ,a.COST,a.INVOICENUMBER,a.COMPLETEDBY,a.COMPLETEDBYUSERNAME from MAINTENANCELOG a left join ALERTS t on a.ALERTID=t.ALERTID,MACHINES b 
            where a.MACHINEID = b.MACHINEID and ISNULL(b.HIDE,0)<>1 and a.MAINTENANCEID={0} ORDER BY a.ADDEDON DESC", maintenanceid);
            if (dt.Rows.Count == 0)
            {
                return new MaintenanceLogInfo();
            }
            MachineManagement.RefreshBaseData();
            AssetMake[] makes = MachineManagement.GetMachineMakes();
            AssetModel[] models = MachineManagement.GetMachineModels();
            AssetType[] types = MachineManagement.GetMachineTypes();
            return ConvertToMaintenanceLogInfo(dt.Rows[0], makes, models, types);
        }

        /// <summary>
        /// Unlike GetMaintenanceLog, this query has no HIDE filter and no alert join, and a null
        /// ODOMETERUOM falls back to 'Mile' instead of 'Hour'.
        /// </summary>
        public static MaintenanceLogInfo[] GetMaintenanceLogByMachineID(long MachineID,string maintenanceType)
        {
            string sql = @"select a.MAINTENANCEID,a.MACHINEID,a.MAINTENANCEDATE,a.MAINTENANCEHOURS,a.NOTES,a.ALERTID,b.MACHINENAME,b.MACHINENAME2,b.VIN,b.MAKEID,b.MODELID,b.TYPEID,ISNULL(b.ENGINEHOURS,0) as ENGINEHOURS, ISNULL(a.ODOMETER,0) AS ODOMETER,ISNULL(a.ODOMETERUOM,'Mile') AS ODOMETERUOM, isnull(LOGTYPE,'Hours') AS LOGTYPE 
                               ,a.COST,a.INVOICENUMBER,a.COMPLETEDBY,a.COMPLETEDBYUSERNAME from MAINTENANCELOG a, MACHINES b where a.MACHINEID = b.MACHINEID and  a.MACHINEID={0}";
            // A null maintenanceType adds no LOGTYPE clause. The second argument is still passed,
            // but the SQL then has no {1} placeholder.
            if(maintenanceType !=null) sql += " and LOGTYPE={1} ";
            sql += " ORDER BY a.ADDEDON DESC";
            FISqlConnection dbi = SystemParams.GetDbInstance();
            DataTable dt = dbi.GetDataTableBySQL(sql, MachineID, maintenanceType);
            if (dt.Rows.Count == 0)
            {
                return new MaintenanceLogInfo[0];
            }
            MachineManagement.RefreshBaseData();
            AssetMake[] makes = MachineManagement.GetMachineMakes();
            AssetModel[] models = MachineManagement.GetMachineModels();
            AssetType[] types = MachineManagement.GetMachineTypes();
            List<MaintenanceLogInfo> infolist = new List<MaintenanceLogInfo>();
            foreach (DataRow dr in dt.Rows)
            {
                MaintenanceLogInfo mli = ConvertToMaintenanceLogInfo(dr,makes,models,types);
                infolist.Add(mli);
            }
            return infolist.ToArray();
        }

        /// <summary>
        /// Like GetMaintenanceInfo, but it does not skip hidden machines, does not join ALERTS, and
        /// uses 'Mile' as the odometer unit default.
        /// </summary>
        public static MaintenanceLogInfo GetMaintenanceLogByMaintenanceID(string MaintenanceID)
        {
            FISqlConnection dbi = SystemParams.GetDbInstance();
            DataTable dt = dbi.GetDataTableBySQL(@"select a.MAINTENANCEID,a.MACHINEID,a.MAINTENANCEDATE,a.MAINTENANCEHOURS,a.NOTES,a.ALERTID,b.MACHINENAME,b.MACHINENAME2,b.VIN,b.MAKEID,b.MODELID,b.TYPEID
               ,ISNULL(b.ENGINEHOURS,0) as ENGINEHOURS,ISNULL(a.ODOMETER,0) AS ODOMETER,ISNULL(a.ODOMETERUOM,'Mile') AS ODOMETERUOM, isnull(LOGTYPE,'Hours') AS LOGTYPE 
              ,a.COST,a.INVOICENUMBER,a.COMPLETEDBY,a.COMPLETEDBYUSERNAME from MAINTENANCELOG a , MACHINES b where a.MACHINEID = b.MACHINEID and a.MAINTENANCEID={0}", MaintenanceID);
            if (dt.Rows.Count == 0)
            {
                return new MaintenanceLogInfo();
            }
            MachineManagement.RefreshBaseData();
            AssetMake[] makes = MachineManagement.GetMachineMakes();
            AssetModel[] models = MachineManagement.GetMachineModels();
            AssetType[] types = MachineManagement.GetMachineTypes();
            return ConvertToMaintenanceLogInfo(dt.Rows[0], makes, models, types);
        }

        public static void UpdateMaintenanceLog(MaintenanceLogInfo ml, string addedby)
        {
            // On insert, addedby ({5}) fills both ADDEDBY and LASTUPDATEDBY; on update it only
            // fills LASTUPDATEDBY. Completed is passed as 1 or 0 in {13}. That value sets the
            // COMPLETED column and also selects the branch for the completion timestamp.
            FISqlConnection dbi = SystemParams.GetDbInstance();
            // This is an upsert keyed on MAINTENANCEID. An update keeps ADDEDBY and ADDEDON.
            // COMPLETEDDATE_UTC is set in UTC when Completed first becomes 1, kept on later saves
            // while Completed stays 1, and cleared otherwise.
            dbi.ExecSQL(@"if exists(select 1 from MAINTENANCELOG where MAINTENANCEID={0}) update MAINTENANCELOG set MACHINEID ={1},MAINTENANCEDATE ={2},
                MAINTENANCEHOURS={3},NOTES={4},LASTUPDATEDBY={5},LASTUPDATEDON=GETUTCDATE(),ALERTID={6},ODOMETER={7},ODOMETERUOM={8},LOGTYPE={9},COST={10},INVOICENUMBER={11},COMPLETEDBYUSERNAME={12},COMPLETED={13},COMPLETEDDATE_UTC= (case {13} when 1 then (case when ISNULL(COMPLETED,0)=1 and COMPLETEDDATE_UTC is not null then COMPLETEDDATE_UTC else GETUTCDATE() end) else null end) where MAINTENANCEID={0} else insert into MAINTENANCELOG(MAINTENANCEID,
                MACHINEID,MAINTENANCEDATE,MAINTENANCEHOURS,NOTES,ADDEDBY,ADDEDON,LASTUPDATEDBY,LASTUPDATEDON,ALERTID,ODOMETER,ODOMETERUOM,LOGTYPE,COST,INVOICENUMBER,COMPLETEDBYUSERNAME,COMPLETED,COMPLETEDDATE_UTC) values({0},{1},{2},{3},{4},{5},GETUTCDATE(),{5},GETUTCDATE(),{6},{7},{8},{9},{10},{11},{12},{13},(case {13} when 1 then GETUTCDATE() else null end))",
                ml.MaintenanceID, ml.MachineID, ml.MaintenanceDate, ml.MaintenanceHours, ml.Notes, addedby, ml.AlertID, ml.ODOMeter, ml.ODOMemterUOM, ml.LogType, ml.Cost, ml.InvoiceNumber, ml.CompletedByName, ml.Completed ? 1 : 0);
        }

        /// <summary>
        /// Only the MAINTENANCELOG row with this id is deleted; this method sends no statement to
        /// ATTACHES or ALERTS.
        /// </summary>
        public static void DeleteMaintenanceLog(string maintencelogid)
        {
            FISqlConnection dbi = SystemParams.GetDbInstance();
            dbi.ExecSQL("delete from MAINTENANCELOG where MAINTENANCEID={0}", maintencelogid);
        }

        /// <summary>
        /// Only Get uncompleted PMalerts.
        /// </summary>
        /// <param name="machineid"></param>
        /// <param name="maintencelogid"></param>
        /// <returns></returns>
        public static PMAlert[] GetUnCompletedPMAlerts(long machineid,string maintencelogid)
        {
            // Returns the machine's PM alerts that are neither completed nor acknowledged. It also
            // returns any alert already linked to the given maintenance log, so that log's own
            // alert is listed even after it was completed. A PM_ALERTS row with no matching ALERTS
            // row counts as open, because ISNULL turns the missing flags into 0.
            List<PMAlert> pmalerts = new List<PMAlert>();
            FISqlConnection dbi = SystemParams.GetDbInstance();
            DataTable dt = dbi.GetDataTableBySQL("select LOGID,pm.ALERTID,pm.ALERTTIME_UTC,ALERTTITLE from PM_ALERTS pm left join ALERTS a on pm.ALERTID=a.ALERTID where pm.MACHINEID={0} and ((ISNULL(a.COMPLETED,0)<>1 and ISNULL(a.ACKNOWLEDGED,0)<>1) or exists(select 1 from MAINTENANCELOG ml where ml.ALERTID=a.ALERTID and MAINTENANCEID={1} ))",machineid,maintencelogid);
            foreach (DataRow dr in dt.Rows)
            {
                PMAlert pm = new PMAlert();
                pm.LogID = FIDbAccess.GetFieldString(dr["LOGID"], string.Empty);
                pm.AlertID = FIDbAccess.GetFieldString(dr["ALERTID"], string.Empty);
                pm.AlertTitle = FIDbAccess.GetFieldString(dr["ALERTTITLE"], string.Empty);
                DateTime t = FIDbAccess.GetFieldDateTime(dr["ALERTTIME_UTC"], DateTime.MinValue);
                // AlertTime stays unset when the alert time is null; otherwise it is formatted as
                // month/day/year with a 12-hour clock and AM/PM.
                if (t != DateTime.MinValue)
                    pm.AlertTime = t.ToString("M/d/yyyy h:mm:ss tt");
                pmalerts.Add(pm);
            }
            return pmalerts.ToArray();
        }

        /// <summary>
        /// Sets or clears the completion flag and records completedby either way. Completing stamps
        /// the current UTC time, and each later completing call overwrites that time again;
        /// reopening sets it to null. Placeholders follow argument order: {0} is the flag, {1} the
        /// alert id, {2} the user.
        /// </summary>
        public static void SetPMAlertCompleted(long alertID,bool completed,string completedby)
        {
            FISqlConnection dbi = SystemParams.GetDbInstance();
            dbi.ExecSQL("update ALERTS set COMPLETED={0},COMPLETEDBY={2},COMPLETEDDATE_UTC=(case {0} when 1 then GETUTCDATE() else null end) where ALERTID={1}", completed ? 1 : 0, alertID, completedby);
        }

        /// <summary>
        /// Maps the columns shared by every log query. A null ALERTID becomes -1, and the unit and
        /// log-type defaults apply only when the query did not already supply them through ISNULL.
        /// An unknown make, model or type id yields an empty name.
        /// </summary>
        private static MaintenanceLogInfo ConvertToMaintenanceLogInfo(DataRow dr, AssetMake[] makes, AssetModel[] models, AssetType[] types)
        {
            MaintenanceLogInfo mli = new MaintenanceLogInfo();
            mli.MaintenanceID = FIDbAccess.GetFieldString(dr["MAINTENANCEID"], string.Empty);
            mli.MachineID = FIDbAccess.GetFieldInt(dr["MACHINEID"], 0);
            mli.MaintenanceDate = FIDbAccess.GetFieldDateTime(dr["MAINTENANCEDATE"], DateTime.MinValue);
            mli.MaintenanceHours = FIDbAccess.GetFieldDouble(dr["MAINTENANCEHOURS"], 0);
            mli.Notes = FIDbAccess.GetFieldString(dr["NOTES"], string.Empty);
            mli.AlertID = FIDbAccess.GetFieldInt(dr["ALERTID"], -1);
            mli.MachinePin = FIDbAccess.GetFieldString(dr["VIN"], string.Empty);
            mli.MachineName = FIDbAccess.GetFieldString(dr["MACHINENAME"], string.Empty);
            mli.MachineName2 = FIDbAccess.GetFieldString(dr["MACHINENAME2"], string.Empty);
            mli.EngineHours = FIDbAccess.GetFieldDouble(dr["ENGINEHOURS"], 0);
            mli.ODOMeter = FIDbAccess.GetFieldDouble(dr["ODOMETER"], 0);
            mli.ODOMemterUOM = FIDbAccess.GetFieldString(dr["ODOMETERUOM"], "Mile");
            mli.LogType = FIDbAccess.GetFieldString(dr["LOGTYPE"], "Hours");

            mli.Cost = FIDbAccess.GetFieldDouble(dr["COST"], 0);
            mli.InvoiceNumber = FIDbAccess.GetFieldString(dr["INVOICENUMBER"], "");
            mli.CompletedByName = FIDbAccess.GetFieldString(dr["COMPLETEDBYUSERNAME"], "");

            int make = FIDbAccess.GetFieldInt(dr["MAKEID"], 0);
            AssetMake myMake = MachineManagement.GetMachineMake(makes, make);
            mli.MachineMake = myMake == null ? string.Empty : myMake.Name;

            int model = FIDbAccess.GetFieldInt(dr["MODELID"], 0);
            AssetModel myModel = MachineManagement.GetMachineModel(models, model);
            mli.MachineModel = myModel == null ? string.Empty : myModel.Name;

            int type = FIDbAccess.GetFieldInt(dr["TYPEID"], 0);
            AssetType myType = MachineManagement.GetMachineType(types, type);
            mli.MachineType = myType == null ? string.Empty : myType.Name;

            return mli;
        }

        #region work order
        /// <summary>
        /// Lists maintenance logs whose alert is not linked in WORKORDER_ALERTS. The list can be
        /// narrowed by assignee, asset group and filter text. A missing or inactive user gets an
        /// empty array.
        /// </summary>
        public static WorkOrderListItemClient[] GetMaintenanceWorkOrders(string sessionid, string custid, string[] assignedusers, string[] asseitgroups, string filter, string useriid)
        {
            var userClient = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.User.UserQueryClient>(custid, sessionid);
            var userinfo = userClient.GetUserByIID(useriid);
            if (userinfo == null || !userinfo.Active)
            {
                return new WorkOrderListItemClient[0];
            }

            if (userinfo == null || !userinfo.Active)
            {
                return new WorkOrderListItemClient[0];
            }
            // A user whose CompanyID differs from the system company, compared without case, gets
            // an empty array unless the flag tested second is set.
            if (string.Compare(userinfo.CompanyID, SystemParams.CompanyID, true) != 0 && !userinfo.IsForesightUser)
            {
                return new WorkOrderListItemClient[0];
            }

            string strSQL = @"select m.MAINTENANCEID,m.COMPLETEDBY,(select USERNAME from USERS with(nolock) where USERS.USERIID=m.COMPLETEDBY) as ASSIGNEDTONAME,m.NOTES,m.MAINTENANCEDATE
            ,b.MACHINEID,b.VIN,b.MACHINENAME,b.MACHINENAME2 from MAINTENANCELOG m with(nolock) left join MACHINES b with(nolock) on b.MACHINEID=m.MACHINEID
			where m.ALERTID not in (select ALERTID from WORKORDER_ALERTS with(nolock)) and m.MACHINEID = b.MACHINEID and ISNULL(b.HIDE,0)<>1  ";

            // 过滤（指派)
            if (!userinfo.IsForesightUser && userinfo.ContactType == Zenlanix.Fleet.Services.User.ContactTypes.Department)
            {
                // Department contacts without that flag see only logs whose COMPLETEDBY is their
                // own id, and assignedusers is ignored for them. Everyone else is filtered by
                // assignedusers only when that list is non-empty.
                strSQL += " and m.COMPLETEDBY in (" + JoinSQLString(new string[] { useriid }) + ") ";
            }
            else
            {
                if (assignedusers != null && assignedusers.Length > 0)
                {
                    string users = JoinSQLString(assignedusers);
                    strSQL += " and m.COMPLETEDBY in (" + users + ") ";
                }
            }

            // 过滤（机器群）
            var dbinstance = SystemParams.GetDbInstance();
            long[] machineids = null;
            if (asseitgroups != null && asseitgroups.Length > 0)
            {
                // Group membership is applied in memory, after the query. If the groups resolve to
                // no machines, machineids is empty and no asset filter is applied.
                machineids = MachineManagement.GetGroupMachines(asseitgroups, dbinstance);
            }

            // filter
            DataTable dt = null;
            if (string.IsNullOrWhiteSpace(filter))
                dt = dbinstance.GetDataTableBySQL(strSQL + " order by m.MAINTENANCEID");
            else
                dt = dbinstance.GetDataTableBySQL(strSQL + " and (m.NOTES like {0} or b.MACHINEID like {0} or b.VIN like {0}  or b.MACHINENAME like {0} or b.MACHINENAME2 like {0})  order by m.MAINTENANCEID", "%" + filter + "%");

            if (dt.Rows.Count == 0)
                return new WorkOrderListItemClient[0];

            List<WorkOrderListItemClient> maintenanceWorkOrders = new List<WorkOrderListItemClient>();
            foreach (DataRow dr in dt.Rows)
            {
                WorkOrderListItemClient wo = new WorkOrderListItemClient();

                long machineId = FIDbAccess.GetFieldInt64(dr["MACHINEID"], 0);
                if (machineids != null && machineids.Length > 0)
                {
                    if (!machineids.Contains(machineId))
                        continue;
                }

                wo.AssetId = machineId;
                wo.MaintenanceID = FIDbAccess.GetFieldString(dr["MAINTENANCEID"], string.Empty);
                wo.Description = FIDbAccess.GetFieldString(dr["NOTES"], string.Empty);
                wo.CompleteDate = FIDbAccess.GetFieldDateTime(dr["MAINTENANCEDATE"], DateTime.MinValue);
                wo.AssetName = FIDbAccess.GetFieldString(dr["MACHINENAME"], string.Empty);
                // The query reads no work-order number, so it is left blank.
                wo.WorkOrderNumber = "";

                maintenanceWorkOrders.Add(wo);
            }

            return maintenanceWorkOrders.ToArray();
        }

        /// <summary>
        /// Wraps each item in single quotes, doubles any quote inside it, and joins the items with
        /// commas. A null item becomes ''. Example: ab and o'x give 'ab','o''x'. An empty sequence
        /// returns an empty string.
        /// </summary>
        public static string JoinSQLString(IEnumerable<string> items)
        {
            StringBuilder sb = new StringBuilder();

            foreach (string item in items)
            {
                string escaped = (item ?? string.Empty).Replace("'", "''");
                if (sb.Length == 0)
                {
                    sb.Append("'" + escaped + "'");
                }
                else
                {
                    sb.Append(",'" + escaped + "'");
                }
            }

            return sb.ToString();
        }

        #endregion

        #region Work Order for Mobile Maintenance Log add
        /// <summary>
        /// Lists assets available for a maintenance entry. A missing companyid falls back to the
        /// system company. The list comes from the asset service using the search text and, for
        /// users below Admin, their available asset ids. It can then be narrowed by type and is
        /// enriched with current odometers.
        /// </summary>
        public static MaintenanceMachineInfo[] GetMaintenanceMachines(string sessionid, int machinetype,string searchtxt, string useriid, string companyid = null)
        {
            if (string.IsNullOrEmpty(companyid))
                companyid = SystemParams.CompanyID;

            long[] availabeassetids = null;
            var client = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Asset.AssetQueryClient>(companyid, sessionid);
            WeltaVex.Contractor.Users.UserInfo userInfo = WeltaVex.Contractor.Users.UserManagement.GetUserByIID(useriid);

            // Only user types below Admin pass a list of their available assets. For other types, null
            // is passed.
            if (userInfo.UserType < Users.UserTypes.Admin)
                availabeassetids = client.GetAvailableAssetsForUsers(companyid, useriid);

            AssetBasicInfo[] amsMachines = client.GetAssetBasicInfo(companyid, searchtxt, availabeassetids, 0);
            // A machinetype of -1 keeps all types; any other value keeps only assets with that
            // TypeID.
            if (amsMachines != null && machinetype != -1)  // all machines?
                amsMachines = amsMachines.Where(m => m.TypeID == machinetype).ToArray();

            long[] machids = null;
            if (amsMachines != null)
                machids = amsMachines.AsEnumerable().Select(m => m.ID).ToArray();
            // Current primary odometers are fetched in one call for all listed asset ids, not once
            // per asset.
            var dicOdos = client.GetAssetsCurrentPrimaryOdometer(companyid, machids);

            List<MaintenanceMachineInfo> infolist = new List<MaintenanceMachineInfo>();
            foreach (var machine in amsMachines)
            {
                // Hidden assets are left out of the result, even though the service returned them.
                if (machine.Hide)
                {
                    // skip
                    continue;
                }
                MaintenanceMachineInfo mmi = new MaintenanceMachineInfo();
                mmi.MachineID = machine.ID;
                mmi.VIN = machine.VIN;
                mmi.MachineName = machine.Name;
                mmi.MachineName2 = machine.Name2;
                mmi.Make = machine.MakeName;
                mmi.Model = machine.ModelName;
                mmi.TypeID = machine.TypeID;
                mmi.MachineType = machine.TypeName;
                mmi.Hide = machine.Hide;
                // A null EngineHours becomes 0. Odometer is set only when an entry with the same
                // asset id exists, and otherwise keeps its default.
                mmi.EngineHours = machine.EngineHours == null ? 0 : machine.EngineHours.Value;

                if (dicOdos != null && dicOdos.Length > 0)
                {
                    var odo = dicOdos.FirstOrDefault(o => o.AssetID == mmi.MachineID);
                    if (odo != null)
                        mmi.Odometer = odo.Corrected;
                }

                infolist.Add(mmi);
            }
            return infolist.ToArray();
        }

        /// <summary>
        /// Maps a machine row into MaintenanceMachineInfo, resolving make, model and type names as
        /// ConvertToMaintenanceLogInfo does; TypeID becomes 0 when the type is not found. MACHINEID
        /// is read with Convert.ToInt64, so it must hold a value.
        /// </summary>
        public static MaintenanceMachineInfo ConvertToMaintenanceMachineInfo(DataRow dr, AssetMake[] makes, AssetModel[] models, AssetType[] types)
        {
            MaintenanceMachineInfo mmi = new MaintenanceMachineInfo();
            mmi.MachineID = Convert.ToInt64(dr["MACHINEID"]);
            mmi.MachineName = FIDbAccess.GetFieldString(dr["MACHINENAME"], string.Empty);
            mmi.MachineName2 = FIDbAccess.GetFieldString(dr["MACHINENAME2"], string.Empty);
            mmi.VIN = FIDbAccess.GetFieldString(dr["VIN"], string.Empty);
            mmi.EngineHours = FIDbAccess.GetFieldDouble(dr["ENGINEHOURS"], 0);
            mmi.Odometer = FIDbAccess.GetFieldDouble(dr["ODOMETER"], 0);

            int make = FIDbAccess.GetFieldInt(dr["MAKEID"], 0);
            AssetMake myMake = MachineManagement.GetMachineMake(makes, make);
            mmi.Make = myMake == null ? string.Empty : myMake.Name;

            int model = FIDbAccess.GetFieldInt(dr["MODELID"], 0);
            AssetModel myModel = MachineManagement.GetMachineModel(models, model);
            mmi.Model = myModel == null ? string.Empty : myModel.Name;

            int type = FIDbAccess.GetFieldInt(dr["TYPEID"], 0);
            AssetType myType = MachineManagement.GetMachineType(types, type);
            mmi.TypeID = myType == null ? 0 : myType.ID;
            mmi.MachineType = myType == null ? string.Empty : myType.Name;

            // Each start column is read only if the row's table has that column, so rows from
            // queries without these columns map without error. The odometer column is named
            // STARTOTOMETER.
            if (dr.Table.Columns.Contains("STARTDATE"))
            {
                mmi.StartDate = FIDbAccess.GetFieldDateTime(dr["STARTDATE"], DateTime.MinValue);
            }

            if (dr.Table.Columns.Contains("STARTHOURS"))
            {
                mmi.StartHours = FIDbAccess.GetFieldDouble(dr["STARTHOURS"], 0);
            }

            if (dr.Table.Columns.Contains("STARTOTOMETER"))
            {
                mmi.StartOdometer = FIDbAccess.GetFieldDouble(dr["STARTOTOMETER"], 0);
            }

            return mmi;
        }
        #endregion
    }
}
