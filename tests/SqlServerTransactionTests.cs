using System.Data.SqlClient;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    public class SqlServerTransactionTests
    {
        // Beside one connection's open transaction on the SQL Server stand-in, a second connection's
        // delete from another table and its insert of a new row into the transaction's table run at once
        // and stay when the transaction rolls back; its read of
        // the row the transaction changed waits for the rollback and reads the row as it was.
        [Fact]
        public void SecondConnection_WritesAnotherTableAtOnce_ReadsTheTransactionsRowAfterItsEnd()
        {
            string cs = SqlServer.NewDatabase("tran");
            using (var a = new SqlConnection(cs))
            using (var b = new SqlConnection(cs))
            {
                a.Open();
                b.Open();
                new SqlCommand("create table Groups(ID int, Name nvarchar(20)); create table Links(ID int, GroupID int);"
                    + "insert into Groups values (1, 'g'); insert into Links values (1, 1), (2, 1)", a).ExecuteNonQuery();
                SqlTransaction tran = a.BeginTransaction();
                new SqlCommand("update Groups set Name = 'changed' where ID = 1", a, tran).ExecuteNonQuery();

                Assert.Equal(2, new SqlCommand("delete from Links where GroupID = 1", b).ExecuteNonQuery());
                Assert.Equal(1, new SqlCommand("insert into Groups values (2, 'new')", b).ExecuteNonQuery());
                Task<object> read = Task.Run(() => new SqlCommand("select Name from Groups where ID = 1", b).ExecuteScalar());
                Assert.False(read.Wait(1000));
                tran.Rollback();
                Assert.Equal("g", read.Result);
                Assert.Equal(0, (int)new SqlCommand("select count(*) from Links", a).ExecuteScalar());
                Assert.Equal(2, (int)new SqlCommand("select count(*) from Groups", a).ExecuteScalar());
            }
        }
    }
}
