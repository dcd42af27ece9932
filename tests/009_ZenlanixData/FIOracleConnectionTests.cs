/*
 * Calls FIOracleConnection's non-public static GetParamedCommand and GetParamedSQL by reflection
 * to check how {n} placeholders become :pn bind parameters. It then checks that every call fails
 * when no Oracle server can be opened.
 */
using System;
using System.Linq;
using System.Reflection;
using Oracle.DataAccess.Client;
using Xunit;
using Zenlanix.Data;

namespace Tests.ZenlanixData
{
    public class FIOracleConnectionTests
    {
        const BindingFlags Static = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

        static OracleCommand Command(string sql, object[] values)
        {
            try
            {
                // Reflection wraps any thrown exception in TargetInvocationException, so the inner
                // one is rethrown for Assert.Throws to see its real type.
                return (OracleCommand)typeof(FIOracleConnection).GetMethod("GetParamedCommand", Static).Invoke(null, new object[] { sql, values });
            }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        [Fact]
        public void ValuesBecomeNamedOracleParameters()
        {
            var cmd = Command("select * from T where A={0} and B={1} and C={0}", new object[] { 5, null });
            // A repeated {0} reuses :p0, so there is one parameter per value and not one per
            // placeholder.
            Assert.Equal("select * from T where A=:p0 and B=:p1 and C=:p0", cmd.CommandText);
            Assert.Equal(new[] { ":p0", ":p1" }, cmd.Parameters.Select(p => p.ParameterName));
            // A null value is bound as DBNull.Value.
            Assert.Equal(new object[] { 5, DBNull.Value }, cmd.Parameters.Select(p => p.Value));
            Assert.Equal(120, cmd.CommandTimeout);

            // A count of 3 rewrites {0}..{2} without needing the values.
            Assert.Equal(":p0,:p1,:p2", typeof(FIOracleConnection).GetMethod("GetParamedSQL", Static).Invoke(null, new object[] { "{0},{1},{2}", 3 }));
        }

        [Fact]
        public void WithoutValuesTheSqlIsKeptAsWritten()
        {
            foreach (var values in new[] { null, new object[0] })
            {
                // With null or empty values, braces are left alone even when they are not numeric
                // placeholders.
                var cmd = Command("select '{x}' from DUAL", values);
                Assert.Equal("select '{x}' from DUAL", cmd.CommandText);
                Assert.Empty(cmd.Parameters);
            }
        }

        [Fact]
        public void MorePlaceholdersThanValuesIsAFormatError()
        {
            // A placeholder index beyond the values fails the same way string.Format does.
            Assert.Throws<FormatException>(() => Command("select {1} from DUAL", new object[] { 1 }));
        }

        [Fact]
        public void EveryCallFailsWhenNoOracleServerOpens()
        {
            var db = new FIOracleConnection("Data Source=ORCL;User Id=u;Password=p");
            Assert.Throws<InvalidOperationException>(() => db.TestConnection());
            Assert.Throws<InvalidOperationException>(() => db.GetDataTableBySQL("select {0} from DUAL", 1));
            Assert.Throws<InvalidOperationException>(() => db.ExecSQL("delete from T"));
            Assert.Throws<InvalidOperationException>(() => db.GetRC1BySQL("select 1 from DUAL"));
            Assert.Throws<InvalidOperationException>(() => db.GetFIDataTableBySQL("select 1 from DUAL"));
            Assert.Throws<InvalidOperationException>(() => DataHelper.GetRC1Int64(db, 1, "select 1 from DUAL"));
            // The transaction constructor opens its connection straight away, so it throws too.
            Assert.Throws<InvalidOperationException>(() => new FIOracleTransaction("Data Source=ORCL"));
            // BulkCopy is not implemented for Oracle, whether or not a server is reachable.
            Assert.Throws<NotImplementedException>(() => db.BulkCopy(new System.Data.DataTable(), "T"));
        }
    }
}
