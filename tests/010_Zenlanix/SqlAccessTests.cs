using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;
using Zenlanix.Data;

namespace Tests.Zenlanix010
{
    // 010's SQL Server access (FISqlConnection, FISqlTransaction) on the SQL Server stand-in.
    public class SqlAccessTests
    {
        const string Create = @"create table Item(IID uniqueidentifier not null primary key, Name nvarchar(100) not null,
Qty int, Price decimal(18,2), Done bit, Made datetime, Data varbinary(max), Weight float)";

        static FISqlConnection NewDb()
        {
            var db = new FISqlConnection(SqlServer.NewDatabase("access"));
            db.ExecSQL(Create);
            return db;
        }

        [Fact]
        public void ParameterisedSql_ReadsEachColumnAsItsDeclaredType()
        {
            var db = NewDb();
            var iid = Guid.NewGuid();
            var made = new DateTime(2024, 5, 6, 7, 8, 9);
            db.ExecSQL("insert into Item(IID,Name,Qty,Price,Done,Made,Data,Weight) values({0},{1},{2},{3},{4},{5},{6},{7})",
                iid, "Bolt", 3, 12.5m, true, made, new byte[] { 1, 2 }, 0.25);
            db.ExecSQL("insert into Item(IID,Name) values({0},{1})", Guid.NewGuid(), "Nut");

            var t = db.GetDataTableBySQL("select * from Item where Name={0}", "BOLT"); // text compares ignore case
            var r = Assert.Single(t.Rows.Cast<DataRow>());
            Assert.Equal(iid, r["IID"]);
            Assert.Equal("Bolt", r["Name"]);
            Assert.Equal(3, r["Qty"]);
            Assert.Equal(12.5m, r["Price"]);
            Assert.Equal(true, r["Done"]);
            Assert.Equal(made, r["Made"]);
            Assert.Equal(new byte[] { 1, 2 }, r["Data"]);
            Assert.Equal(0.25, r["Weight"]);

            Assert.Equal(2, db.GetRC1BySQL("select count(*) from Item"));
            Assert.Equal(DBNull.Value, db.GetRC1BySQL("select Qty from Item where Name={0}", "Nut"));
            Assert.Equal(1, db.GetDataTableBySQL(1, "select top 5 Name from Item order by Name").Rows.Count);
        }

        [Fact]
        public void Transaction_RollbackUndoesRowsAndBulkCopy_CommitKeepsThem()
        {
            var db = NewDb();
            var rows = new DataTable("Item");
            rows.Columns.Add("IID", typeof(Guid));
            rows.Columns.Add("Name", typeof(string));
            rows.Columns.Add("Qty", typeof(int));
            for (int i = 0; i < 3; i++)
                rows.Rows.Add(Guid.NewGuid(), "Bulk" + i, i);

            using (var tran = new FISqlTransaction(db.ConnectionString))
            {
                tran.ExecSQL("insert into Item(IID,Name) values({0},{1})", Guid.NewGuid(), "One");
                tran.BulkCopy(rows, "Item");
                Assert.Equal(4, tran.GetRC1BySQL("select count(*) from Item"));
                tran.Rollback();
            }
            Assert.Equal(0, db.GetRC1BySQL("select count(*) from Item"));

            using (var tran = new FISqlTransaction(db.ConnectionString))
            {
                tran.BulkCopy(rows, "Item");
                tran.Commit();
            }
            Assert.Equal(new[] { "Bulk0", "Bulk1", "Bulk2" },
                db.GetDataTableBySQL("select Name from Item order by Qty").Rows.Cast<DataRow>().Select(r => (string)r[0]));
        }

        [Fact]
        public void ServerError_ReachesTheCallerAsSqlException()
        {
            var db = NewDb();
            var e = Assert.Throws<SqlException>(() => db.ExecSQL("insert into Missing(a) values({0})", 1));
            Assert.Equal(208, e.Number);
            Assert.Contains("Missing", e.Message);
            db.ExecSQL("insert into Item(IID,Name) values({0},{1})", Guid.NewGuid(), "After");
            Assert.Equal(1, db.GetRC1BySQL("select count(*) from Item"));
        }
    }
}
