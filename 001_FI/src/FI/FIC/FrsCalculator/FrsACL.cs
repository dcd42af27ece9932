using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FI.FIC.Contracts.DataObjects.BaseObject;

namespace FI.FIC.FrsCalculator
{
    /// <summary>
    /// Report, department and location rights of one FRS user, optionally for one report. Rights
    /// come from the user's own rows (LoginID) and from his user groups (usergroups, *_GRP
    /// tables); the literal "ALL" grants every item. Report-specific department/location rights
    /// (Report*ACL, RptInnerID = report or "ALL"), when there are any, replace the general ones,
    /// as in FifrsDTACL. Admins may use everything. Lists are read once, on first use.
    /// </summary>
    public partial class FrsACL
    {
        public const string ALL = "ALL";

        private readonly Dictionary<string, List<string>> _Lists = new Dictionary<string, List<string>>();

        public FrsACL(string userid)
            : this(userid, "")
        {
        }

        public FrsACL(string userid, string rptid)
        {
            UserID = userid ?? "";
            ReportID = rptid ?? "";
            User = FI.FIC.Models.UserManager.GetUserByUserIdFromFrs(UserID);
        }

        public string UserID { get; private set; }

        /// <summary>
        /// The report the department and location rights are read for ("" for none).
        /// </summary>
        public string ReportID { get; private set; }

        public UserItem User { get; private set; }

        public bool isAdmin
        {
            get { return User != null && User.UserIsAdminOrSuperAdmin; }
        }

        /// <summary>
        /// Designers may use every report.
        /// </summary>
        public bool isDesigner
        {
            get { return User != null && (User.IsFrsDesigner || User.UserIsAdminOrSuperAdmin); }
        }

        #region Lists

        private List<string> GetList(string key, string sql, params object[] values)
        {
            List<string> list;
            lock (_Lists)
            {
                if (_Lists.TryGetValue(key, out list))
                    return list;
            }
            list = new List<string>();
            DataTable dt = FRPTService.GetDatatable(sql, values);
            foreach (DataRow dr in dt.Rows)
            {
                string id = RPTPubFun.GetFieldStringValue(dr[0]);
                if (!list.Contains(id, StringComparer.OrdinalIgnoreCase))
                    list.Add(id);
            }
            lock (_Lists)
            {
                _Lists[key] = list;
            }
            return list;
        }

        /// <summary>
        /// IDs from the user's own table (table + suffix) and, unless foruseronly, from his
        /// groups' table (table + "_GRP" + suffix).
        /// </summary>
        private List<string> GetUserAndGroupList(string table, string field, bool foruseronly, string suffix = "")
        {
            string sql = "select " + field + " from " + table + suffix + " where LoginID={0}";
            if (!foruseronly)
            {
                sql += " union select b." + field + " from usergroups a," + table + "_GRP" + suffix + " b where a.GroupID=b.GroupID and a.UserID={0}";
            }
            return GetList(table + suffix + (foruseronly ? "|U" : "|G"), sql, UserID);
        }

        /// <summary>
        /// General rights, replaced by the report's own rights when it has any.
        /// </summary>
        private List<string> GetRightList(string table, string field, bool foruseronly, string suffix = "")
        {
            if (ReportID != "")
            {
                string sql = "select " + field + " from Report" + table + suffix + " where LoginID={0} and (RptInnerID={1} or RptInnerID='ALL')";
                if (!foruseronly)
                {
                    sql += " union select b." + field + " from usergroups a,Report" + table + "_GRP" + suffix + " b where a.GroupID=b.GroupID and a.UserID={0} and (b.RptInnerID={1} or b.RptInnerID='ALL')";
                }
                List<string> rptlist = GetList("Report" + table + suffix + (foruseronly ? "|U" : "|G"), sql, UserID, ReportID);
                if (rptlist.Count > 0)
                    return rptlist;
            }
            return GetUserAndGroupList(table, field, foruseronly, suffix);
        }

        public List<string> Reports { get { return GetUserAndGroupList("ReportACL", "RptInnerID", false); } }
        public List<string> ReportsForUser { get { return GetUserAndGroupList("ReportACL", "RptInnerID", true); } }
        public List<string> ReportGrps { get { return GetUserAndGroupList("ReportGrpACL", "RptGroupID", false); } }
        public List<string> ReportGrpsForUser { get { return GetUserAndGroupList("ReportGrpACL", "RptGroupID", true); } }

        public List<string> Departments { get { return GetRightList("DepartmentACL", "DepartmentID", false); } }
        public List<string> DepartmentsForUser { get { return GetRightList("DepartmentACL", "DepartmentID", true); } }
        public List<string> Locations { get { return GetRightList("LocationACL", "LocationID", false); } }
        public List<string> LocationsForUser { get { return GetRightList("LocationACL", "LocationID", true); } }

        public List<string> DrilldownDepartments { get { return GetRightList("DrillDepartmentACL", "DepartmentID", false); } }
        public List<string> DrilldownDepartmentsForUser { get { return GetRightList("DrillDepartmentACL", "DepartmentID", true); } }
        public List<string> DrilldownLocations { get { return GetRightList("DrillLocationACL", "LocationID", false); } }
        public List<string> DrilldownLocationsForUser { get { return GetRightList("DrillLocationACL", "LocationID", true); } }

        /// <summary>
        /// Rights on reports that serve as data sources of other reports (hidden reports).
        /// </summary>
        public List<string> HiddenRptDepartments { get { return GetRightList("DepartmentACL", "DepartmentID", false, "_DSRpt"); } }
        public List<string> HiddenRptDepartmentsForUser { get { return GetRightList("DepartmentACL", "DepartmentID", true, "_DSRpt"); } }
        public List<string> HiddenRptLocations { get { return GetRightList("LocationACL", "LocationID", false, "_DSRpt"); } }
        public List<string> HiddenRptLocationsForUser { get { return GetRightList("LocationACL", "LocationID", true, "_DSRpt"); } }

        #endregion

        #region Checks

        private static bool Contains(List<string> list, string id)
        {
            return list.Contains(id, StringComparer.OrdinalIgnoreCase);
        }

        public bool CanUseReport(Guid rptid)
        {
            return CanUseReport(rptid.ToString());
        }

        /// <summary>
        /// Admins and designers may use every report; others need the report, its report group
        /// or "ALL".
        /// </summary>
        public bool CanUseReport(string rptid)
        {
            if (isDesigner) return true;
            if (Contains(Reports, rptid) || Contains(Reports, ALL)) return true;
            if (Contains(ReportGrps, ALL)) return true;
            string grp = FRPTService.GetRC1String("select GroupID from Tables where InnerID={0}", rptid);
            return !string.IsNullOrEmpty(grp) && Contains(ReportGrps, grp);
        }

        public bool CanUseAllDepartment()
        {
            return isAdmin || Contains(Departments, ALL);
        }

        public bool CanUseAllLocation()
        {
            return isAdmin || Contains(Locations, ALL);
        }

        public bool CanUseAllHiddenRptDepartment()
        {
            return isAdmin || Contains(HiddenRptDepartments, ALL);
        }

        public bool CanUseAllHiddenRptLocation()
        {
            return isAdmin || Contains(HiddenRptLocations, ALL);
        }

        /// <summary>
        /// A right on the item or on any of its parents covers it.
        /// </summary>
        private bool CanUse(List<string> rights, string id, bool isdepartment)
        {
            if (isAdmin || Contains(rights, ALL) || Contains(rights, id)) return true;
            DataTable parents = isdepartment ? FRPTService.GetAllParentDepartment(id) : FRPTService.GetAllParentLocation(id);
            foreach (DataRow dr in parents.Rows)
            {
                if (Contains(rights, RPTPubFun.GetFieldStringValue(dr["ID"]))) return true;
            }
            return false;
        }

        public bool CanUseDepartment(string deptid)
        {
            return CanUse(Departments, deptid, true);
        }

        public bool CanUseLocation(string locid)
        {
            return CanUse(Locations, locid, false);
        }

        public bool CanUseDrilldownDepartment(string deptid)
        {
            return CanUse(DrilldownDepartments, deptid, true);
        }

        public bool CanUseDrilldownLocation(string locid)
        {
            return CanUse(DrilldownLocations, locid, false);
        }

        public bool CanUseBudget(string budgetiid)
        {
            if (isAdmin) return true;
            // Budget rights are given to user groups only.
            List<string> budgets = GetList("BudgetACL_GRP", "select b.BudgetIID from usergroups a,BudgetACL_GRP b where a.GroupID=b.GroupID and a.UserID={0}", UserID);
            return Contains(budgets, ALL) || Contains(budgets, budgetiid);
        }

        #endregion

        #region Trees

        /// <summary>
        /// Departments under pid ("" for all) that the user may use in the report, with the
        /// parents that lead to them.
        /// </summary>
        public DataTable GetDepartmentsTreeData(string pid, string rptid)
        {
            return FRPTService.GetDatatable("select * from dbo.GetAllChildDepartment({0}) where dbo.UserCanUsesThisDepartment({1},ID,{2})>0 order by sort",
                pid == FrsACL.ALL ? "" : pid, UserID, rptid);
        }

        public DataTable GetLocationsTreeData(string pid, string rptid)
        {
            return FRPTService.GetDatatable("select * from dbo.GetAllChildLocation({0}) where dbo.UserCanUsesThisLocation({1},ID,{2})>0 order by sort",
                pid == FrsACL.ALL ? "" : pid, UserID, rptid);
        }

        /// <summary>
        /// Same for a report used as a data source, by the hidden-report rights.
        /// </summary>
        public DataTable GetDepartmentsTreeData_Datasource(string pid, string rptid)
        {
            DataTable dt = FRPTService.GetDepartmentsTreeData(pid == FrsACL.ALL ? "" : pid);
            FifrsDTACL dtacl = new FifrsDTACL(User, rptid);
            for (int i = dt.Rows.Count - 1; i >= 0; i--)
            {
                if (dtacl.UserCanUsesThisDepartment_HRpt(RPTPubFun.GetFieldStringValue(dt.Rows[i]["ID"])) == 0)
                    dt.Rows.RemoveAt(i);
            }
            return dt;
        }

        public DataTable GetLocationsTreeData_Datasource(string pid, string rptid)
        {
            DataTable dt = FRPTService.GetLocationsTreeData(pid == FrsACL.ALL ? "" : pid);
            FifrsDTACL dtacl = new FifrsDTACL(User, rptid);
            for (int i = dt.Rows.Count - 1; i >= 0; i--)
            {
                if (dtacl.UserCanUsesThisLocation_HRpt(RPTPubFun.GetFieldStringValue(dt.Rows[i]["ID"])) == 0)
                    dt.Rows.RemoveAt(i);
            }
            return dt;
        }

        /// <summary>
        /// The department and all departments under it that the user may drill down into.
        /// </summary>
        public string[] GetDepartmentsWithChild(string deptid, string rptid)
        {
            DataTable dt = FRPTService.GetDatatable("select ID from dbo.GetDeptIDWithAllChild({0})", deptid);
            return dt.Rows.Cast<DataRow>().Select(r => RPTPubFun.GetFieldStringValue(r["ID"]))
                .Where(id => CanUseDrilldownDepartment(id)).ToArray();
        }

        public string[] GetLocationsWithChild(string locid, string rptid)
        {
            DataTable dt = FRPTService.GetDatatable("select ID from dbo.GetLocIDWithAllChild({0})", locid);
            return dt.Rows.Cast<DataRow>().Select(r => RPTPubFun.GetFieldStringValue(r["ID"]))
                .Where(id => CanUseDrilldownLocation(id)).ToArray();
        }

        #endregion
    }
}
