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
        // group's row goes in the manager's transaction, its relations through a second connection
        // meanwhile; both are gone at once (not after the 30 s of a lock wait that rolls the group back).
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
    }
}
