/*
 * Saves the user's own rights lists, and reads and saves user-group rights lists, behind FrsACL's
 * properties. Each save deletes an owner's rows in one table and reinserts the non-empty IDs, with
 * case-insensitive duplicates removed. User saves run in their own transaction and then empty the
 * instance's _Lists cache, so the next FrsACL property read queries the tables again. The group
 * methods are static. Their readers query the database on every call. Their writers only issue
 * statements inside the transaction the caller passes, and leave commit or rollback to the caller.
 * Report-scoped group rights are keyed by GroupID and RptInnerID together.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Zenlanix.Data;

namespace FI.FIC.FrsCalculator
{
    /// <summary>
    /// Writing a user's own rights, and reading and writing a user group's rights, in the same
    /// tables that FrsACL reads: the user's rows by LoginID, the group's rows (table + "_GRP") by
    /// GroupID; report-specific department and location rights in the Report* tables with
    /// RptInnerID; budget rights (Budget*ACL_GRP) are given to groups only.
    /// </summary>
    public partial class FrsACL
    {
        #region the user's own rights

        /// <summary>
        /// Report groups are the entries shorter than 10 characters, reports the others.
        /// </summary>
        public void SaveReportGrp() { SaveUserList("ReportGrpACL", "RptGroupID", ReportGrps); }
        /// <summary>
        /// Each of these saves the list returned by the matching property. GetList hands back the
        /// cached list object itself, so any items added to or removed from that list before the
        /// call are what gets written.
        /// </summary>
        public void SaveReport() { SaveUserList("ReportACL", "RptInnerID", Reports); }
        public void SaveDepartment() { SaveUserList("DepartmentACL", "DepartmentID", Departments); }
        public void SaveLocation() { SaveUserList("LocationACL", "LocationID", Locations); }
        public void SaveDrilldownDepartment() { SaveUserList("DrillDepartmentACL", "DepartmentID", DrilldownDepartments); }
        public void SaveDrilldownLocation() { SaveUserList("DrillLocationACL", "LocationID", DrilldownLocations); }
        public void SaveHiddenRptDepartment() { SaveUserList("DepartmentACL_DSRpt", "DepartmentID", HiddenRptDepartments); }
        public void SaveHiddenRptLocation() { SaveUserList("LocationACL_DSRpt", "LocationID", HiddenRptLocations); }

        /// <summary>
        /// Replaces the user's rows of the table by the IDs of the list.
        /// </summary>
        private void SaveUserList(string table, string field, List<string> ids)
        {
            // The delete and the inserts share one transaction. A failure part way through leaves
            // the user's previous rows in place rather than a partial list.
            using (FISqlTransaction tran = FRPTService.BeginDbTransaction())
            {
                try
                {
                    // All of the user's rows go first, so an empty list leaves the user with no
                    // own rows in this table. The group rows in the _GRP tables are not touched.
                    tran.ExecSQL("delete from " + table + " where LoginID={0}", UserID);
                    // Null and empty IDs are skipped. Duplicates that differ only in case collapse
                    // to the first one seen: ["D1", "d1", "", null] inserts only "D1".
                    foreach (string id in ids.Where(i => !string.IsNullOrEmpty(i)).Distinct(StringComparer.OrdinalIgnoreCase))
                    {
                        tran.ExecSQL("insert into " + table + "(LoginID," + field + ") values({0},{1})", UserID, id);
                    }
                    tran.Commit();
                }
                catch
                {
                    // After the rollback the exception is rethrown. The cache clearing below is
                    // then skipped, and the cached lists still match the unchanged tables.
                    tran.Rollback();
                    throw;
                }
            }
            lock (_Lists)
            {
                // Clears every cached key, not just this table's. Report-specific, user-only
                // ("|U"), user-and-group ("|G") and budget lists are all read afresh on next use.
                _Lists.Clear();
            }
        }

        #endregion

        #region a group's rights

        /// <summary>
        /// These read only the GroupID rows of one table, with no usergroups join, no report
        /// override and no caching. Each call therefore runs a query.
        /// </summary>
        public static List<string> GetGroupReports(string groupID) { return GetGroupList("ReportACL_GRP", "RptInnerID", groupID); }
        public static List<string> GetGroupReportGrps(string groupID) { return GetGroupList("ReportGrpACL_GRP", "RptGroupID", groupID); }
        public static List<string> GetGroupDepartments(string groupID) { return GetGroupList("DepartmentACL_GRP", "DepartmentID", groupID); }
        public static List<string> GetGroupLocations(string groupID) { return GetGroupList("LocationACL_GRP", "LocationID", groupID); }
        public static List<string> GetGroupDrilldownDepartments(string groupID) { return GetGroupList("DrillDepartmentACL_GRP", "DepartmentID", groupID); }
        public static List<string> GetGroupDrilldownLocations(string groupID) { return GetGroupList("DrillLocationACL_GRP", "LocationID", groupID); }
        public static List<string> GetGroupHiddenRptDepartments(string groupID) { return GetGroupList("DepartmentACL_GRP_DSRpt", "DepartmentID", groupID); }
        public static List<string> GetGroupHiddenRptLocations(string groupID) { return GetGroupList("LocationACL_GRP_DSRpt", "LocationID", groupID); }
        public static List<string> GetGroupBudgets(string groupID) { return GetGroupList("BudgetACL_GRP", "BudgetIID", groupID); }
        public static List<string> GetGroupBudgetDepartments(string groupID) { return GetGroupList("BudgetDepartmentACL_GRP", "DepartmentID", groupID); }
        public static List<string> GetGroupBudgetLocations(string groupID) { return GetGroupList("BudgetLocationACL_GRP", "LocationID", groupID); }

        /// <summary>
        /// The entries shorter than 10 characters are report groups, the others reports.
        /// </summary>
        public static void SaveGroupReports(FIDbTransaction tran, string groupID, string[] reports)
        {
            // A null array is treated as empty, so both report tables are still cleared for the
            // group.
            string[] all = reports ?? new string[0];
            // Entries are split by length. A short code such as "G01" goes to ReportGrpACL_GRP,
            // and a 36-character Guid string goes to ReportACL_GRP. Null entries are dropped here;
            // empty strings land in the group list, where SaveGroupList skips them.
            SaveGroupList(tran, "ReportGrpACL_GRP", "RptGroupID", groupID, all.Where(r => r != null && r.Length < 10));
            SaveGroupList(tran, "ReportACL_GRP", "RptInnerID", groupID, all.Where(r => r != null && r.Length >= 10));
        }

        /// <summary>
        /// Passing null or an empty array removes all of the group's rows in that table.
        /// </summary>
        public static void SaveGroupDepartments(FIDbTransaction tran, string groupID, string[] ids) { SaveGroupList(tran, "DepartmentACL_GRP", "DepartmentID", groupID, ids); }
        public static void SaveGroupLocations(FIDbTransaction tran, string groupID, string[] ids) { SaveGroupList(tran, "LocationACL_GRP", "LocationID", groupID, ids); }
        public static void SaveGroupDrilldownDepartments(FIDbTransaction tran, string groupID, string[] ids) { SaveGroupList(tran, "DrillDepartmentACL_GRP", "DepartmentID", groupID, ids); }
        public static void SaveGroupDrilldownLocations(FIDbTransaction tran, string groupID, string[] ids) { SaveGroupList(tran, "DrillLocationACL_GRP", "LocationID", groupID, ids); }
        public static void SaveGroupHiddenRptDepartments(FIDbTransaction tran, string groupID, string[] ids) { SaveGroupList(tran, "DepartmentACL_GRP_DSRpt", "DepartmentID", groupID, ids); }
        public static void SaveGroupHiddenRptLocations(FIDbTransaction tran, string groupID, string[] ids) { SaveGroupList(tran, "LocationACL_GRP_DSRpt", "LocationID", groupID, ids); }
        public static void SaveGroupBudgets(FIDbTransaction tran, string groupID, string[] ids) { SaveGroupList(tran, "BudgetACL_GRP", "BudgetIID", groupID, ids); }
        public static void SaveGroupBudgetDepartments(FIDbTransaction tran, string groupID, string[] ids) { SaveGroupList(tran, "BudgetDepartmentACL_GRP", "DepartmentID", groupID, ids); }
        public static void SaveGroupBudgetLocations(FIDbTransaction tran, string groupID, string[] ids) { SaveGroupList(tran, "BudgetLocationACL_GRP", "LocationID", groupID, ids); }

        #endregion

        #region a group's rights in one report

        /// <summary>
        /// Only rows whose RptInnerID equals report are returned. Unlike GetRightList in FrsACL,
        /// rows stored under "ALL" are not added unless "ALL" itself is passed.
        /// </summary>
        public static List<string> GetGroupReportDepartments(string groupID, string report) { return GetGroupReportList("ReportDepartmentACL_GRP", "DepartmentID", groupID, report); }
        public static List<string> GetGroupReportLocations(string groupID, string report) { return GetGroupReportList("ReportLocationACL_GRP", "LocationID", groupID, report); }
        public static List<string> GetGroupReportDrilldownDepartments(string groupID, string report) { return GetGroupReportList("ReportDrillDepartmentACL_GRP", "DepartmentID", groupID, report); }
        public static List<string> GetGroupReportDrilldownLocations(string groupID, string report) { return GetGroupReportList("ReportDrillLocationACL_GRP", "LocationID", groupID, report); }
        public static List<string> GetGroupReportHiddenRptDepartments(string groupID, string report) { return GetGroupReportList("ReportDepartmentACL_GRP_DSRpt", "DepartmentID", groupID, report); }
        public static List<string> GetGroupReportHiddenRptLocations(string groupID, string report) { return GetGroupReportList("ReportLocationACL_GRP_DSRpt", "LocationID", groupID, report); }

        /// <summary>
        /// Gives the group the same IDs in every report listed (a report may be "ALL").
        /// </summary>
        public static void SaveGroupReportDepartments(FIDbTransaction tran, string groupID, string[] reports, string[] ids) { SaveGroupReportList(tran, "ReportDepartmentACL_GRP", "DepartmentID", groupID, reports, ids); }
        public static void SaveGroupReportLocations(FIDbTransaction tran, string groupID, string[] reports, string[] ids) { SaveGroupReportList(tran, "ReportLocationACL_GRP", "LocationID", groupID, reports, ids); }
        public static void SaveGroupReportDrilldownDepartments(FIDbTransaction tran, string groupID, string[] reports, string[] ids) { SaveGroupReportList(tran, "ReportDrillDepartmentACL_GRP", "DepartmentID", groupID, reports, ids); }
        public static void SaveGroupReportDrilldownLocations(FIDbTransaction tran, string groupID, string[] reports, string[] ids) { SaveGroupReportList(tran, "ReportDrillLocationACL_GRP", "LocationID", groupID, reports, ids); }
        public static void SaveGroupReportHiddenRptDepartments(FIDbTransaction tran, string groupID, string[] reports, string[] ids) { SaveGroupReportList(tran, "ReportDepartmentACL_GRP_DSRpt", "DepartmentID", groupID, reports, ids); }
        public static void SaveGroupReportHiddenRptLocations(FIDbTransaction tran, string groupID, string[] reports, string[] ids) { SaveGroupReportList(tran, "ReportLocationACL_GRP_DSRpt", "LocationID", groupID, reports, ids); }

        #endregion

        private static List<string> GetGroupList(string table, string field, string groupID)
        {
            DataTable dt = FRPTService.GetDatatable("select " + field + " from " + table + " where GroupID={0}", groupID);
            // Values are converted by RPTPubFun.GetFieldStringValue and de-duplicated
            // case-insensitively. The first spelling is kept, in whatever order the query returns
            // rows, since it has no ORDER BY.
            return dt.Rows.Cast<DataRow>().Select(r => RPTPubFun.GetFieldStringValue(r[0])).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        private static List<string> GetGroupReportList(string table, string field, string groupID, string report)
        {
            DataTable dt = FRPTService.GetDatatable("select " + field + " from " + table + " where GroupID={0} and RptInnerID={1}", groupID, report);
            // Same conversion and de-duplication as GetGroupList, applied to the single report's
            // rows.
            return dt.Rows.Cast<DataRow>().Select(r => RPTPubFun.GetFieldStringValue(r[0])).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Replaces the group's rows of the table, in the caller's transaction.
        /// </summary>
        private static void SaveGroupList(FIDbTransaction tran, string table, string field, string groupID, IEnumerable<string> ids)
        {
            // Nothing is committed here; if the caller rolls back, the deleted rows come back.
            tran.ExecSQL("delete from " + table + " where GroupID={0}", groupID);
            // A null ids sequence is treated as empty, leaving the group with no rows in this
            // table.
            foreach (string id in (ids ?? new string[0]).Where(i => !string.IsNullOrEmpty(i)).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                tran.ExecSQL("insert into " + table + "(GroupID," + field + ") values({0},{1})", groupID, id);
            }
        }

        private static void SaveGroupReportList(FIDbTransaction tran, string table, string field, string groupID, string[] reports, string[] ids)
        {
            // Each distinct non-empty report is replaced separately, and rows the group has for
            // unlisted reports stay. For example, reports ["R1","ALL"] with ids ["D1","D2"] delete
            // both reports' rows and insert four rows.
            foreach (string report in (reports ?? new string[0]).Where(r => !string.IsNullOrEmpty(r)).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                // With reports null or empty nothing is deleted and ids are ignored. With ids
                // empty, the listed reports' rows are only deleted.
                tran.ExecSQL("delete from " + table + " where GroupID={0} and RptInnerID={1}", groupID, report);
                // The ID filter is re-run for every report, so the same de-duplicated set is
                // written under each one.
                foreach (string id in (ids ?? new string[0]).Where(i => !string.IsNullOrEmpty(i)).Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    tran.ExecSQL("insert into " + table + "(GroupID,RptInnerID," + field + ") values({0},{1},{2})", groupID, report, id);
                }
            }
        }
    }
}
