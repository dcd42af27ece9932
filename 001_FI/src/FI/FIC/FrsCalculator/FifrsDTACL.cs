/*
 * Decides which departments and locations one user may see in one report, and builds a list of the
 * permitted IDs as quoted SQL literals. The constructor loads both hierarchies in full (ID, name,
 * parent ID, link flag) into dictionaries that ignore case. It then loads four ID lists from the
 * user's own grants and their group grants: report-specific and general, each for departments and
 * for locations. The access checks compare those lists against an item, its ancestors and its
 * descendants, found through the parent and child helpers. All data is read once during
 * construction, so an instance does not see later database changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Zenlanix.Data;

namespace FI.FIC.FrsCalculator
{
    public class FifrsDTACL
    {
        public const string FALSE_CONDITION = "(1=0)";
        const string ALL = "ALL";
        public FI.FIC.Contracts.DataObjects.BaseObject.UserItem User { get; private set; }
        /// <summary>
        /// Empty when the user is null, so the grant queries in Init then run with an empty login
        /// ID.
        /// </summary>
        public string UserID
        {
            get
            {
                return User == null ? string.Empty : User.UserID;
            }
        }
        public string ReportID { get; private set; }
        /// <summary>
        /// A null user is never an admin; an admin gets full access (1) from both access checks
        /// before any list is consulted.
        /// </summary>
        public bool IsAdmin { get { return User != null && (User.UserIsAdminOrSuperAdmin); } }
        public bool IsDesigner { get { return User != null && (User.IsFrsDesigner); } }

        /// <summary>
        /// Keys ignore case, so "d1" and "D1" find the same entry; loading two IDs that differ only
        /// in case makes Add throw.
        /// </summary>
        public Dictionary<string, KeyValueItem> Departments { get; private set; } = new Dictionary<string, KeyValueItem>(StringComparer.OrdinalIgnoreCase);

        public Dictionary<string, KeyValueItem> Locations { get; private set; } = new Dictionary<string, KeyValueItem>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Grant lists of IDs. The report-specific lists take precedence; the general lists are
        /// used only when the matching report list is empty.
        /// </summary>
        List<string> ReportDepartmentACL_DSRpt = new List<string>();
        List<string> ReportLocationACL_DSRpt = new List<string>();
        List<string> DepartmentACL_DSRpt = new List<string>();
        List<string> LocationACL_DSRpt = new List<string>();

        public FifrsDTACL(FI.FIC.Contracts.DataObjects.BaseObject.UserItem user, string reportid)
        {
            this.User = user;
            this.ReportID = reportid;
            Init();
        }

        public FifrsDTACL(string uid, string reportid)
        {
            this.User = FI.FIC.Models.UserManager.GetUserByUserIdFromFrs(uid);
            this.ReportID = reportid;
            Init();
        }

        void Init()
        {
            // Each query below binds {0} to the user ID and {1} to the report ID. It unions direct
            // grants with grants given through the user's groups, so an ID granted both ways
            // appears once.
            LoadDepartments();
            LoadLocations();
            LoadFirstFieldValues(ReportDepartmentACL_DSRpt, @"select DepartmentID from ReportDepartmentACL_DSRpt with(NOLOCK) where loginid={0} and rptinnerid={1} union 
                    select DepartmentID from usergroups a with(NOLOCK),ReportDepartmentACL_GRP_DSRpt b with(NOLOCK) where a.GroupID=b.GroupID and a.UserID={0} and b.rptinnerid={1}", UserID, ReportID);
            LoadFirstFieldValues(ReportLocationACL_DSRpt, @"select LocationID from ReportLocationACL_DSRpt with(NOLOCK) where loginid={0} and rptinnerid={1} union 
                select LocationID from usergroups a with(NOLOCK),ReportLocationACL_GRP_DSRpt b with(NOLOCK) where a.GroupID=b.GroupID and a.UserID={0} and b.rptinnerid={1}", UserID, ReportID);
            LoadFirstFieldValues(DepartmentACL_DSRpt, @"select DepartmentID from departmentacl_dsrpt with(NOLOCK) where LoginID={0} union 
                 select DepartmentID from usergroups a with(NOLOCK),departmentacl_grp_dsrpt b with(NOLOCK) where a.GroupID=b.GroupID and a.UserID={0}", UserID);
            LoadFirstFieldValues(LocationACL_DSRpt, @"select LocationID from locationacl_dsrpt with(NOLOCK) where LoginID={0}  union 
                 select LocationID from usergroups a with(NOLOCK),locationacl_grp_dsrpt b with(NOLOCK) where a.GroupID=b.GroupID and a.UserID={0}", UserID);
        }

        void LoadDepartments()
        {
            // Name and PID fall back to an empty string, and a positive ISLINKEDID value sets
            // IsLinkedID.
            foreach (DataRow row in FRPTService.FRSDB.GetDataTableBySQL("select ID,DESCRIPTION,PID,ISLINKEDID from DEPARTMENT with(NOLOCK)").Rows)
            {
                KeyValueItem item = new KeyValueItem();
                item.ID = row[0].ToString();
                item.Name = FIDbAccess.GetFieldString(row[1], string.Empty);
                item.PID = FIDbAccess.GetFieldString(row[2], string.Empty);
                item.IsLinkedID = FIDbAccess.GetFieldInt(row[3], 0) > 0;
                Departments.Add(item.ID, item);
            }
        }

        void LoadLocations()
        {
            foreach (DataRow row in FRPTService.FRSDB.GetDataTableBySQL("select ID,DESCRIPTION,PID,ISLINKEDID from LOCATION with(NOLOCK)").Rows)
            {
                KeyValueItem item = new KeyValueItem();
                item.ID = row[0].ToString();
                item.Name = FIDbAccess.GetFieldString(row[1], string.Empty);
                item.PID = FIDbAccess.GetFieldString(row[2], string.Empty);
                item.IsLinkedID = FIDbAccess.GetFieldInt(row[3], 0) > 0;
                Locations.Add(item.ID, item);
            }
        }

        /// <summary>
        /// Every Exists overload compares IDs with string.Compare ignoring case, matching the
        /// dictionaries' key handling.
        /// </summary>
        static bool Exists(string id, IEnumerable<string> items)
        {
            foreach (string item in items)
            {
                if (string.Compare(item, id, true) == 0)
                    return true;
            }
            return false;
        }

        static bool Exists(string id, IEnumerable<KeyValueItem> items)
        {
            foreach (KeyValueItem item in items)
            {
                if (string.Compare(item.ID, id, true) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True when the two sequences share at least one ID; this is how a grant list is tested
        /// against a set of ancestors or descendants.
        /// </summary>
        static bool Exists(IEnumerable<string> a, IEnumerable<string> b)
        {
            foreach (string item in a)
            {
                foreach (string item2 in b)
                {
                    if (string.Compare(item, item2, true) == 0)
                        return true;
                }
            }
            return false;
        }

        static bool Exists(IEnumerable<string> a, IEnumerable<KeyValueItem> b)
        {
            foreach (string item in a)
            {
                foreach (KeyValueItem item2 in b)
                {
                    if (string.Compare(item, item2.ID, true) == 0)
                        return true;
                }
            }
            return false;
        }

        static void LoadFirstFieldValues(List<string> dest, string sql, params object[] values)
        {
            DataTable table = FRPTService.FRSDB.GetDataTableBySQL(sql, values);
            // Grows the capacity to fit the new rows before they are added; existing entries in
            // dest are kept.
            dest.Capacity += table.Rows.Count;
            foreach (DataRow row in table.Rows)
            {
                dest.Add(FIDbAccess.GetFieldString(row[0], string.Empty));
            }
        }

        /// <summary>
        /// Follows PID links upward, adding the nearest parent first, and stops at the first PID
        /// with no matching item.
        /// </summary>
        static void GetParentItems(Dictionary<string, KeyValueItem> items, KeyValueItem item, List<KeyValueItem> parents)
        {
            KeyValueItem parent = null;
            if (items.TryGetValue(item.PID, out parent))
            {
                parents.Add(parent);
                GetParentItems(items, parent, parents);
            }
        }

        /// <summary>
        /// For D3 → D2 → D1 (D1's PID not found) this returns [D2, D1]; the item itself is not
        /// included, and a blank or unknown id gives an empty array.
        /// </summary>
        static KeyValueItem[] GetParentItems(Dictionary<string, KeyValueItem> items, string id)
        {
            if (string.IsNullOrWhiteSpace(id))
                return new KeyValueItem[0];
            KeyValueItem item = null;
            if (items.TryGetValue(id, out item))
            {
                List<KeyValueItem> parents = new List<KeyValueItem>();
                GetParentItems(items, item, parents);
                return parents.ToArray();
            }
            return new KeyValueItem[0];
        }

        static void GetLeafChildItems(Dictionary<string, KeyValueItem> items, KeyValueItem item, List<KeyValueItem> children)
        {
            int childItemCount = 0;
            foreach (var kv in items)
            {
                if (string.Compare(kv.Value.PID, item.ID, true) == 0)
                {
                    childItemCount++;
                    GetChildItems(items, kv.Value, children);
                }
            }
            if (childItemCount == 0)
                children.Add(item);
        }

        /// <summary>
        /// Depth-first: each child is added before its own descendants. Every level scans the whole
        /// dictionary.
        /// </summary>
        static void GetChildItems(Dictionary<string, KeyValueItem> items, KeyValueItem parent, List<KeyValueItem> children)
        {
            foreach (var kv in items)
            {
                if (string.Compare(kv.Value.PID, parent.ID, true) == 0)
                {
                    children.Add(kv.Value);
                    GetChildItems(items, kv.Value, children);
                }
            }
        }

        /// <summary>
        /// A blank id means the whole hierarchy; an unknown id gives an empty array; otherwise the
        /// result is the item itself followed by all its descendants.
        /// </summary>
        static KeyValueItem[] GetChildItems(Dictionary<string, KeyValueItem> items, string id)
        {
            if (string.IsNullOrWhiteSpace(id))
                return items.Values.ToArray();
            KeyValueItem item = null;
            items.TryGetValue(id, out item);
            if (item == null)
                return new KeyValueItem[0];
            List<KeyValueItem> children = new List<KeyValueItem>(items.Count);
            children.Add(item);
            GetChildItems(items, item, children);
            return children.ToArray();
        }

        public KeyValueItem[] GetDepartmentsWithAllChild(string deptid)
        {
            return GetChildItems(this.Departments, deptid);
        }

        public KeyValueItem[] GetLocationsWithAllChild(string locid)
        {
            return GetChildItems(this.Locations, locid);
        }

        /// <summary>
        /// Returns 1 for full access: admin, a direct grant, "ALL", or a granted ancestor. It
        /// returns 2 when only some descendant is granted, and 0 otherwise. Example: with only D2
        /// granted and D2 under D1, D1 gives 2 and D2 gives 1.
        /// </summary>
        public int UserCanUsesThisDepartment_HRpt(string deptid)
        {
            KeyValueItem[] parents = null;
            KeyValueItem[] children = null;

            if (IsAdmin)
                return 1;

            // A non-empty report-specific list replaces the general list entirely; the two are not
            // merged.
            if (this.ReportDepartmentACL_DSRpt.Count > 0)
            {
                if (Exists(deptid, ReportDepartmentACL_DSRpt) || Exists(FifrsDTACL.ALL, ReportDepartmentACL_DSRpt))
                    return 1;
                parents = GetParentItems(this.Departments, deptid);
                if (Exists(ReportDepartmentACL_DSRpt, parents))
                    return 1;
                // This array starts with deptid itself, but a direct match has already returned 1,
                // so a hit here can only come from a descendant.
                children = GetDepartmentsWithAllChild(deptid);
                if (Exists(ReportDepartmentACL_DSRpt, children))
                    return 2;
                return 0;
            }
            else
            {
                if (Exists(deptid, DepartmentACL_DSRpt) || Exists(FifrsDTACL.ALL, DepartmentACL_DSRpt))
                    return 1;
                parents = GetParentItems(this.Departments, deptid);
                if (Exists(DepartmentACL_DSRpt, parents))
                    return 1;
                children = GetDepartmentsWithAllChild(deptid);
                if (Exists(DepartmentACL_DSRpt, children))
                    return 2;
                return 0;
            }
        }

        /// <summary>
        /// Same rules and return codes as the department check, using the location hierarchy and
        /// location grant lists.
        /// </summary>
        public int UserCanUsesThisLocation_HRpt(string locid)
        {
            KeyValueItem[] parents = null;
            KeyValueItem[] children = null;

            if (IsAdmin)
                return 1;

            if (this.ReportLocationACL_DSRpt.Count > 0)
            {
                if (Exists(locid, ReportLocationACL_DSRpt) || Exists(FifrsDTACL.ALL, ReportLocationACL_DSRpt))
                    return 1;
                parents = GetParentItems(this.Locations, locid);
                if (Exists(ReportLocationACL_DSRpt, parents))
                    return 1;
                children = GetLocationsWithAllChild(locid);
                if (Exists(ReportLocationACL_DSRpt, children))
                    return 2;
                return 0;
            }
            else
            {
                if (Exists(locid, LocationACL_DSRpt) || Exists(FifrsDTACL.ALL, LocationACL_DSRpt))
                    return 1;
                parents = GetParentItems(this.Locations, locid);
                if (Exists(LocationACL_DSRpt, parents))
                    return 1;
                children = GetLocationsWithAllChild(locid);
                if (Exists(LocationACL_DSRpt, children))
                    return 2;
                return 0;
            }
        }

        /// <summary>
        /// Expands each requested ID to itself and all its descendants. It keeps each resulting ID
        /// that has full access and joins the kept IDs as comma-separated quoted literals. Example:
        /// request D1 with children D2 and D3, and only D2 granted. D1 scores 2 and D3 scores 0, so
        /// the result is 'D2'.
        /// </summary>
        public string GetDeptOrLocGlobalFilterID_HRpt(List<string> items, bool isdepartment)
        {
            List<string> ids = new List<string>(100);
            StringBuilder sb = new StringBuilder();
            // An empty request becomes one blank ID, which expands to every item. The caller's
            // list gains this entry.
            if (items.Count == 0)
            {
                items.Add("");
            }
            foreach (string item in items)
            {
                IEnumerable<KeyValueItem> itemsIn;

                if (isdepartment)
                    itemsIn = GetDepartmentsWithAllChild(item);
                else
                    itemsIn = GetLocationsWithAllChild(item);
                foreach (var kv in itemsIn)
                {
                    // Requested subtrees can overlap, so an ID already emitted is skipped to keep
                    // the output free of repeats.
                    if (Exists(kv.ID, ids))
                        continue;
                    if (isdepartment)
                    {
                        // Only full access (1) qualifies; an item reachable only through a granted
                        // descendant (2) is left out.
                        if (UserCanUsesThisDepartment_HRpt(kv.ID) != 1)
                            continue;
                    }
                    else
                    {
                        if (UserCanUsesThisLocation_HRpt(kv.ID) != 1)
                            continue;
                    }
                    ids.Add(kv.ID);
                    // Single quotes are doubled so an ID like O'Neil becomes 'O''Neil' inside the
                    // literal.
                    string quotedId = kv.ID.Replace("'", "''");
                    if (sb.Length == 0)
                        sb.Append(string.Format("'{0}'", quotedId));
                    else
                        sb.Append(string.Format(",'{0}'", quotedId));
                }
            }

            // Empty when no ID passed the checks.
            return sb.ToString();
        }


    }

    /// <summary>
    /// One node of the department or location hierarchy; PID holds the parent's ID.
    /// </summary>
    public class KeyValueItem : IEquatable<KeyValueItem>
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string PID { get; set; }
        public bool IsLinkedID { get; set; }

        /// <summary>
        /// Equality uses ID alone, ignoring case; Name, PID and IsLinkedID are not compared.
        /// </summary>
        public bool Equals(KeyValueItem other)
        {
            if (other == null)
                return false;
            return string.Compare(other.ID, ID, true) == 0;
        }
    }
}
