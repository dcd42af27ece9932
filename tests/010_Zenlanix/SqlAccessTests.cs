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
        static FISqlConnection NewDb()
        {
            var db = new FISqlConnection(SqlServer.NewDatabase("access"));
            db.ExecSQL("create table Item(IID uniqueidentifier not null primary key, Name nvarchar(100) not null, Qty int)");
            return db;
        }

        // {n} in the SQL is the n-th value, a null value is stored as NULL, maxrows caps the rows read
        [Fact]
        public void ValuesTakeTheirPlacesByNumber()
        {
            var db = NewDb();
            db.ExecSQL("insert into Item(Qty,Name,IID) values({2},{1},{0})", Guid.NewGuid(), "Bolt", 3);
            db.ExecSQL("insert into Item(IID,Name,Qty) values({1},{0},{2})", "Nut", Guid.NewGuid(), null);

            Assert.Equal(3, db.GetRC1BySQL("select Qty from Item where Name={0}", "Bolt"));
            Assert.Equal(DBNull.Value, db.GetRC1BySQL("select Qty from Item where Name={0}", "Nut"));
            Assert.Equal(new object[] { "Bolt" }, db.GetDataTableBySQL(1, "select Name from Item order by Name").Rows.Cast<DataRow>().Select(r => r[0]));
        }

        // An error in a transaction reaches the caller as SqlException, and the transaction's end without
        // Commit undoes its rows and bulk copy; Commit keeps them.
        [Fact]
        public void TransactionNotCommittedUndoesRowsAndBulkCopy()
        {
            var db = NewDb();
            var rows = new DataTable("Item");
            rows.Columns.Add("IID", typeof(Guid));
            rows.Columns.Add("Name", typeof(string));
            rows.Columns.Add("Qty", typeof(int));
            for (int i = 0; i < 3; i++)
                rows.Rows.Add(Guid.NewGuid(), "Bulk" + i, i);

            Assert.Throws<SqlException>(() =>
            {
                using (var tran = new FISqlTransaction(db.ConnectionString))
                {
                    tran.ExecSQL("insert into Item(IID,Name) values({0},{1})", Guid.NewGuid(), "One");
                    tran.BulkCopy(rows, "Item");
                    Assert.Equal(4, tran.GetRC1BySQL("select count(*) from Item"));
                    tran.ExecSQL("insert into Missing(a) values({0})", 1);
                    tran.Commit();
                }
            });
            Assert.Equal(0, db.GetRC1BySQL("select count(*) from Item"));

            using (var tran = new FISqlTransaction(db.ConnectionString))
            {
                tran.BulkCopy(rows, "Item");
                tran.Commit();
            }
            Assert.Equal(new[] { "Bulk0", "Bulk1", "Bulk2" },
                db.GetDataTableBySQL("select Name from Item order by Qty").Rows.Cast<DataRow>().Select(r => (string)r[0]));
        }
    }
}
