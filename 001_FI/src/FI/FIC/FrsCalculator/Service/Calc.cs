/*
 * Reads and maintains user-defined constants kept in the CustomizeConst table, each with optional
 * per-department, per-location values in ConstDetail linked by PID. The static reads map rows to
 * CustomizeConst objects and load each constant's details in OrderID order. When a query fails
 * they swallow the error and return an empty or partly filled result. The instance methods add,
 * edit and delete constants and details. New IDs and OrderIDs come from the current column maxima
 * plus one. All SQL goes through FRPTService with {n} placeholders filled from an argument array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Web;

using Zenlanix.ServiceModel;
using Newtonsoft.Json;

namespace FI.FIC.FrsCalculator.Service
{
    /// <summary>
    /// 自定义常量明细（按部门、地点取值）
    /// </summary>
    [Serializable]
    public class CustomizeConstDetail
    {
        public string PID { get; set; }
        public string DeptID { get; set; }
        public string LocID { get; set; }
        public decimal Value { get; set; }
    }

    /// <summary>
    /// 自定义常量
    /// </summary>
    [Serializable]
    public class CustomizeConst
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Descr { get; set; }
        public decimal Value { get; set; }
        public int SRC { get; set; }
        public int Status { get; set; }
        public List<CustomizeConstDetail> Details { get; set; }
    }

    /// <summary>
    /// 自定义常量的读取与维护
    /// </summary>
    [Serializable]
    public class CustomizeConstManager
    {
        /// <summary>
        /// Returns a new CustomizeConst with a null ID when no row matches or any query throws.
        /// Details stays null, not an empty list, when the constant has no detail rows.
        /// </summary>
        public static CustomizeConst GetConst(string id)
        {
            var cust = new CustomizeConst();
            try
            {
                DataTable table = FRPTService.GetDatatable("select * from CustomizeConst where ID={0}", new object[] { id });
                if (table != null && table.Rows.Count > 0)
                {
                    DataRow row = table.Rows[0];
                    cust.ID = RPTPubFun.GetFieldStringValue(row["ID"]);
                    cust.Name = RPTPubFun.GetFieldStringValue(row["Name"]);
                    cust.Descr = RPTPubFun.GetFieldStringValue(row["Descr"]);
                    cust.Value = RPTPubFun.GetFieldDecimalValue(row["Value"]);
                    cust.SRC = RPTPubFun.GetFieldIntValue(row["SRC"]);
                    cust.Status = RPTPubFun.GetFieldIntValue(row["Status"]);
                    // Details are looked up by the id argument, which must equal the stored ID to
                    // match.
                    DataTable details = FRPTService.GetDatatable("select * from ConstDetail where PID={0} order by OrderID", new object[] { id });
                    if (details != null && details.Rows.Count > 0)
                    {
                        cust.Details = new List<CustomizeConstDetail>();
                        foreach (DataRow detailRow in details.Rows)
                        {
                            cust.Details.Add(ReadDetail(detailRow));
                        }
                    }
                }
            }
            catch
            {
            }
            return cust;
        }

        /// <summary>
        /// Runs one detail query per constant. If a query throws partway through, the list holds
        /// only the constants read before that point; if the first query fails, it is empty.
        /// </summary>
        public static List<CustomizeConst> GetConsts()
        {
            var list = new List<CustomizeConst>();
            try
            {
                DataTable table = FRPTService.GetDataTableBySQL("select * from CustomizeConst order by OrderID");
                foreach (DataRow row in table.Rows)
                {
                    var cust = new CustomizeConst();
                    cust.ID = RPTPubFun.GetFieldStringValue(row["ID"]);
                    cust.Name = RPTPubFun.GetFieldStringValue(row["Name"]);
                    cust.Descr = RPTPubFun.GetFieldStringValue(row["Descr"]);
                    cust.Value = RPTPubFun.GetFieldDecimalValue(row["Value"]);
                    cust.SRC = RPTPubFun.GetFieldIntValue(row["SRC"]);
                    cust.Status = RPTPubFun.GetFieldIntValue(row["Status"]);
                    DataTable details = FRPTService.GetDatatable("select * from ConstDetail where PID={0} order by OrderID", new object[] { cust.ID });
                    if (details != null && details.Rows.Count > 0)
                    {
                        cust.Details = new List<CustomizeConstDetail>();
                        foreach (DataRow detailRow in details.Rows)
                        {
                            cust.Details.Add(ReadDetail(detailRow));
                        }
                    }
                    list.Add(cust);
                }
            }
            catch
            {
            }
            return list;
        }

        /// <summary>
        /// Maps one ConstDetail row; OrderID is not read into the object.
        /// </summary>
        private static CustomizeConstDetail ReadDetail(DataRow row)
        {
            var detail = new CustomizeConstDetail();
            detail.PID = RPTPubFun.GetFieldStringValue(row["PID"]);
            detail.DeptID = RPTPubFun.GetFieldStringValue(row["DeptID"]);
            detail.LocID = RPTPubFun.GetFieldStringValue(row["LocID"]);
            detail.Value = RPTPubFun.GetFieldDecimalValue(row["Value"]);
            return detail;
        }

        /// <summary>
        /// Returns the raw constant rows without details, ordered by OrderID.
        /// </summary>
        public static DataTable GetConstTable()
        {
            return FRPTService.GetDataTableBySQL("select * from CustomizeConst order by OrderID");
        }

        /// <summary>
        /// True when any TableRows row references the constant through ConstID. A null query result
        /// is also reported as in use.
        /// </summary>
        public static bool UsingConst(string id)
        {
            DataTable table = FRPTService.GetDatatable("select count(*) from TableRows where ConstID={0}", new object[] { id });
            if (table == null)
            {
                return true;
            }
            return table.Rows.Count > 0 && RPTPubFun.GetFieldIntValue(table.Rows[0][0]) > 0;
        }

        /// <summary>
        /// Builds one batch with two placeholders per id. For example, ids ["A","B"] give "update …
        /// OrderID={0} where ID={1} update … OrderID={2} where ID={3}" with args [1,"A",2,"B"], so
        /// each OrderID becomes the id's 1-based position. Execution errors are ignored.
        /// </summary>
        public static void SaveConstsOrder(string[] ids)
        {
            string sql = "";
            object[] args = new object[ids.Length * 2];
            for (int i = 0; i < ids.Length; i++)
            {
                sql += "update CustomizeConst set OrderID={" + (i * 2).ToString() + "} where ID={" + (i * 2 + 1).ToString() + "} ";
                args[i * 2] = i + 1;
                args[i * 2 + 1] = ids[i];
            }
            try
            {
                FRPTService.ExecSQL(sql, args);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Next ID is the current maximum plus one as a string, so a maximum of 10004 gives
        /// "10005". An empty result, or a maximum read as 0, starts numbering at "10000".
        /// </summary>
        private static string GetNewConstID()
        {
            DataTable table = FRPTService.GetDataTableBySQL("select max(ID) from CustomizeConst ");
            if (table.Rows.Count == 0)
            {
                return "10000";
            }
            int maxId = RPTPubFun.GetFieldIntValue(table.Rows[0][0]);
            if (maxId == 0)
            {
                return "10000";
            }
            maxId++;
            return maxId.ToString();
        }

        /// <summary>
        /// Next constant OrderID is the maximum plus one; the no-rows case returns 1.
        /// </summary>
        private static int GetNewOrderID()
        {
            DataTable table = FRPTService.GetDataTableBySQL("select max(OrderID) from CustomizeConst");
            if (table.Rows.Count == 0)
            {
                return 1;
            }
            return RPTPubFun.GetFieldIntValue(table.Rows[0][0]) + 1;
        }

        /// <summary>
        /// OrderID numbering for details is kept separately within each PID.
        /// </summary>
        private static int GetNewDetailOrderID(string pid)
        {
            DataTable table = FRPTService.GetDatatable("select max(OrderID) from ConstDetail where PID={0}", new object[] { pid });
            if (table.Rows.Count == 0)
            {
                return 1;
            }
            return RPTPubFun.GetFieldIntValue(table.Rows[0][0]) + 1;
        }

        /// <summary>
        /// Exact match on Name as passed, without trimming. A null query result counts as existing.
        /// </summary>
        public bool ExistConst(string name)
        {
            DataTable table = FRPTService.GetDatatable("select * from CustomizeConst where Name={0}", new object[] { name });
            if (table == null)
            {
                return true;
            }
            return table.Rows.Count > 0;
        }

        /// <summary>
        /// Name and Descr must be non-null because both are trimmed before insert. The generated ID
        /// is written back onto the object passed in, which is also returned.
        /// </summary>
        public CustomizeConst AddConst(CustomizeConst cust)
        {
            string id = GetNewConstID();
            int orderId = GetNewOrderID();
            FRPTService.ExecSQL("insert into CustomizeConst(ID,Name,Descr,Value,OrderID,SRC,Status) values({0},{1},{2},{3},{4},{5},{6})",
                new object[] { id, cust.Name.Trim(), cust.Descr.Trim(), cust.Value, orderId, cust.SRC, cust.Status });
            cust.ID = id;
            return cust;
        }

        public void DeleteConst(string id)
        {
            // Both deletes run in one batch, reusing {0}, so the constant's detail rows go with
            // it.
            FRPTService.ExecSQL("delete from CustomizeConst where ID={0} delete from ConstDetail where PID={0}", new object[] { id });
        }

        /// <summary>
        /// Updates only Name, Descr and Value; SRC, Status and OrderID keep their stored values.
        /// </summary>
        public void EditConst(CustomizeConst cust)
        {
            FRPTService.ExecSQL("update CustomizeConst set Name={1},Descr={2},Value={3} where ID={0}",
                new object[] { cust.ID, cust.Name.Trim(), cust.Descr.Trim(), cust.Value });
        }

        /// <summary>
        /// A detail is identified by PID, DeptID and LocID together; a null query result counts as
        /// existing.
        /// </summary>
        public bool ExistConstDetail(string pid, string deptid, string locid)
        {
            DataTable table = FRPTService.GetDatatable("select * from ConstDetail where PID={0} and DeptID={1} and LocID={2}", new object[] { pid, deptid, locid });
            if (table == null)
            {
                return true;
            }
            return table.Rows.Count > 0;
        }

        /// <summary>
        /// DeptID and LocID are stored trimmed and must be non-null.
        /// </summary>
        public void AddConstDetail(CustomizeConstDetail detail)
        {
            int orderId = GetNewDetailOrderID(detail.PID);
            FRPTService.ExecSQL("insert into ConstDetail(PID,DeptID,LocID,Value,OrderID) values({0},{1},{2},{3},{4})",
                new object[] { detail.PID, detail.DeptID.Trim(), detail.LocID.Trim(), detail.Value, orderId });
        }

        /// <summary>
        /// Returns without deleting when pid is blank. DeptID and LocID are trimmed to match the
        /// trimmed values stored by AddConstDetail.
        /// </summary>
        public void DeleteConstDetail(string pid, string deptid, string locid)
        {
            if (string.IsNullOrEmpty(pid.Trim()))
            {
                return;
            }
            FRPTService.ExecSQL("delete from ConstDetail where PID={0} and DeptID={1} and LocID={2}",
                new object[] { pid, deptid.Trim(), locid.Trim() });
        }

        /// <summary>
        /// Finds the row by its old PID, DeptID and LocID and can move it to a different constant
        /// or key. A blank old or new PID leaves the data unchanged.
        /// </summary>
        public void EditConstDetail(string oldpid, string olddeptid, string oldlocid, CustomizeConstDetail detail)
        {
            if (string.IsNullOrEmpty(oldpid.Trim()) || string.IsNullOrEmpty(detail.PID.Trim()))
            {
                return;
            }
            FRPTService.ExecSQL("update ConstDetail set PID={0},DeptID={1},LocID={2},Value={3} where PID={4} and DeptID={5} and LocID={6}",
                new object[] { detail.PID, detail.DeptID.Trim(), detail.LocID.Trim(), detail.Value, oldpid, olddeptid.Trim(), oldlocid.Trim() });
        }
    }
}
