/*
 * Stores report groups in the ReportGroup table: creates, renames, deletes and reorders them, and
 * maps between group IDs and names. Group "00" is a built-in default group that is never read from
 * the table. Lookups return "00" for empty or unknown input, and Groups lists it first as "Default
 * Group". New IDs are zero-padded numbers one above the current highest, and new groups go to the
 * end of the order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using FI.FIC.FrsCalculator;
using System.Xml.Serialization;
using System.Xml.Schema;

using FI.FIC.Contracts.DataObjects.FRS;
using FI.Fifrs.DataProviders.Common;

namespace FI.FIC.Models.FRPT
{
    /// <summary>
    /// Plain ID and name pair, returned by AddGroup and read by SaveGroupsOrder.
    /// </summary>
    [Serializable]
    public class ReportGroup
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }

    public class ReportGroupManager : FrsManagerBase
    {
        #region 取新id与排序值

        private static string GetNewGroupID()
        {
            // For digit-only IDs, sorting by length before value puts the numerically largest ID
            // first, for example "100" ahead of "99".
            DataTable tb = FRPTService.GetDataTableBySQL("select top 1 GroupID from ReportGroup order by len(GroupID) desc, GroupID desc");
            if (tb.Rows.Count == 0)
                return "01";

            string s = RPTPubFun.GetFieldStringValue(tb.Rows[0][0]);
            if (s == "")
                return "01";

            // For example, a top ID of "09" gives 10, returned as "10", and "05" gives "06". A
            // non-numeric top ID makes Convert.ToInt32 throw a FormatException.
            int count = Convert.ToInt32(s);
            count = count + 1;

            if (count < 10)
                return "0" + count.ToString();

            return count.ToString();
        }

        private static int GetNewOrderID()
        {
            DataTable tb = FRPTService.GetDataTableBySQL("select max(OrderID) from ReportGroup");
            if (tb.Rows.Count == 0)
                return 1;

            // The next order value is the current maximum plus one; a maximum of 4 gives 5.
            return RPTPubFun.GetFieldIntValue(tb.Rows[0][0]) + 1;
        }

        #endregion 取新id与排序值

        #region 分组增删改

        //根据Group Id获取group name
        public static string GetGroupNameById(string groupId)
        {
            // For the default group and for unknown IDs this returns the ID "00" rather than a
            // name, so callers cannot tell those cases apart.
            if (string.IsNullOrEmpty(groupId) || groupId == "00")
            {
                return "00";
            }
            var dt = FRPTService.GetDatatable("SELECT [GroupName] FROM [ReportGroup] WHERE [GroupId] = {0}", groupId); ;
            if (dt.Rows.Count == 0)
            {
                return "00";
            }
            return RPTPubFun.GetFieldStringValue(dt.Rows[0][0]);
        }

        //根据Group Name获取group id。
        //如果存储中没有相关分组且create new if not exists的值为true,创建新的分组
        public string GetGroupIDByName(string groupName, bool createNewIfNotExists)
        {
            // An empty name maps to the default group. An existing name returns its stored ID, and
            // a missing name is created only when createNewIfNotExists is true; otherwise "00" is
            // returned.
            if (string.IsNullOrEmpty(groupName))
            {
                return "00";
            }
            var dt = FRPTService.GetDatatable("SELECT [GroupID] FROM [ReportGroup] WHERE [GroupName] = {0}", groupName); ;
            if (dt.Rows.Count == 0)
            {
                if (createNewIfNotExists)
                {
                    return this.AddGroup(groupName).ID;
                }
                return "00";
            }
            return RPTPubFun.GetFieldStringValue(dt.Rows[0][0]);
        }

        public ReportGroup AddGroup(string name)
        {
            // Blank or whitespace names are rejected with null. The name is trimmed before it is
            // stored, and PID is stored as an empty string.
            if (string.IsNullOrEmpty(name) || name.Trim() == "")
                return null;

            string newid = GetNewGroupID();
            int neworder = GetNewOrderID();
            FRPTService.ExecSQL("insert into ReportGroup(GroupID,GroupName,PID, OrderID) values({0},{1},{2},{3})", newid, name.Trim(), "", neworder);

            return new ReportGroup() { ID = newid, Name = name.Trim() };
        }

        public void SetGroupName(string id, string newname)
        {
            // Blank new names are ignored without error, and an unknown ID updates no rows.
            if (string.IsNullOrEmpty(newname) || newname.Trim() == "")
                return;

            FRPTService.ExecSQL("update ReportGroup set GroupName={0} where GroupID={1}", newname.Trim(), id);
        }

        public bool CanDeleteGroup(string id)
        {
            // "00" can never be deleted. Any other group can be deleted only when no row in the
            // tables table references it.
            if (id == "00")
                return false;

            DataTable tb = FRPTService.GetDatatable("select count(*) from tables where GroupID={0}", id);

            return RPTPubFun.GetFieldIntValue(tb.Rows[0][0]) == 0;
        }

        public void DeleteGroup(string id)
        {
            // Null or empty IDs are ignored. A group still in use throws instead of being deleted.
            if (string.IsNullOrEmpty(id))
                return;

            if (!CanDeleteGroup(id))
                throw (new Exception("Can not delete this Group"));

            FRPTService.ExecSQL("delete from ReportGroup where GroupID={0}", id);
        }
        #endregion 分组增删改

        /// <summary>
        /// The default group is added first, and any stored "00" row is excluded so it is not
        /// listed twice. The other groups follow in OrderID order.
        /// </summary>
        public static List<ReportGroupSummary> Groups()
        {
            DataTable tb = ManagerBase.FRSDbAccess.GetDataTableBySQL("select GroupID,GroupName from ReportGroup where GroupID<>'00' order by OrderID");

            List<ReportGroupSummary> dest = new List<ReportGroupSummary>();
            ReportGroupSummary rg = new ReportGroupSummary();
            rg.GroupID = "00";
            rg.GroupName = "Default Group";
            dest.Add(rg);
            foreach (DataRow dr in tb.Rows)
            {
                ReportGroupSummary rg2 = new ReportGroupSummary();
                rg2.GroupID = RPTPubFun.GetFieldStringValue(dr["GroupID"]);
                rg2.GroupName = RPTPubFun.GetFieldStringValue(dr["GroupName"]);
                dest.Add(rg2);
            }
            return dest;
        }

        public static void SaveGroupsOrder(List<ReportGroup> groups)
        {
            string script = "";
            for (int i = 0; i < groups.Count; i++)
            {
                // List position becomes the order value, starting at 1. Single quotes in IDs are
                // doubled so they stay inside the string literal, and null IDs become empty
                // strings. All updates run together as one script.
                script += string.Format("update ReportGroup set OrderID={0} where GroupID='{1}' ", i + 1, (groups[i].ID ?? "").Replace("'", "''"));
            }

            try
            {
                // Exceptions are caught here and not rethrown, so the caller gets no signal when
                // reordering fails.
                FRPTService.ExecSQL(script, 120);
            }
            catch (Exception)
            { 
            }
        }

    }
}
