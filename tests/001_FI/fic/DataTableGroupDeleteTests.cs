using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using FI.FIC;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Models;
using Xunit;

namespace Tests.FIC
{
    [Collection("FIC site")]
    public class DataTableGroupDeleteTests
    {
        private readonly FICSiteFixture Site;
        public DataTableGroupDeleteTests(FICSiteFixture site) { Site = site; }

        private static readonly Type Mgmt = typeof(IFICManagement);

        // A data-table group with two relations, deleted by the manager as FIC's service calls it: the
        // group's row and its relations go in the manager's transaction; both are gone at once (not
        // after the 30 s of a lock wait that rolls the group back).
        [Fact]
        public void DeleteDataTableGroup_DeletesTheGroupAndItsRelationsAtOnce()
        {
            Site.Result(Mgmt, "SaveDataTableGroup", "", "Old group", "");
            string iid = ((DataTableClass[])Site.Result(Mgmt, "GetTableClassList")).Single(g => g.DTClassName == "Old group").IID;
            Site.Result(Mgmt, "SaveRelations", iid, "t1,t2");

            var watch = Stopwatch.StartNew();
            DataTableGroupsManager.DeleteDataTableGroup(null, iid);
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), watch.Elapsed.ToString());

            Assert.DoesNotContain((DataTableClass[])Site.Result(Mgmt, "GetTableClassList"), g => g.IID == iid);
            using (var conn = new SqlConnection(Site.FICDb))
            {
                conn.Open();
                var count = new SqlCommand("select count(*) from DataTableClassRelation where DTClassIID = @g", conn);
                count.Parameters.AddWithValue("@g", iid);
                Assert.Equal(0, (int)count.ExecuteScalar());
            }
        }

        // A group deleted in a caller's transaction that is then rolled back keeps its group and its two
        // relations; a group whose relation delete fails (its table gone) is kept, and the manager's own
        // transaction reports the failure instead of returning as if deleted.
        [Fact]
        public void DeleteDataTableGroup_KeepsGroupAndRelationsOnRollback_ReportsFailure()
        {
            Site.Result(Mgmt, "SaveDataTableGroup", "", "Kept group", "");
            string iid = ((DataTableClass[])Site.Result(Mgmt, "GetTableClassList")).Single(g => g.DTClassName == "Kept group").IID;
            Site.Result(Mgmt, "SaveRelations", iid, "t1,t2");

            using (var tran = ManagerBase.BeginFICDbTransaction())
            {
                DataTableGroupsManager.DeleteDataTableGroup(tran, iid);
                tran.Rollback();
            }
            Assert.Contains((DataTableClass[])Site.Result(Mgmt, "GetTableClassList"), g => g.IID == iid);

            using (var conn = new SqlConnection(Site.FICDb))
            {
                conn.Open();
                var count = new SqlCommand("select count(*) from DataTableClassRelation where DTClassIID = @g", conn);
                count.Parameters.AddWithValue("@g", iid);
                Assert.Equal(2, (int)count.ExecuteScalar());

                new SqlCommand("drop table DataTableClassRelation", conn).ExecuteNonQuery();
                try
                {
                    Assert.ThrowsAny<Exception>(() => DataTableGroupsManager.DeleteDataTableGroup(null, iid));
                }
                finally
                {
                    new SqlCommand("create table [DataTableClassRelation] ([IID] nvarchar(50) not null, [DTClassIID] nvarchar(50) null, [DataTableIID] nvarchar(50) null)", conn).ExecuteNonQuery();
                }
            }
            Assert.Contains((DataTableClass[])Site.Result(Mgmt, "GetTableClassList"), g => g.IID == iid);
        }
    }
}
