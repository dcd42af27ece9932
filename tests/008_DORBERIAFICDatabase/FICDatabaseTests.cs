using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using FI.FIC.Database;
using FI.FIC.Database.FIC;
using FI.FIC.Database.FIC.ExtDb;
using FI.FIC.Database.FICommon;
using Zenlanix.Data;
using Xunit;

namespace Tests.FICDatabase
{
    public class SplitSQLBlockTests
    {
        // "|" marks line ends in the input; expected blocks are given with "|" for each line end.
        [Theory]
        [InlineData("a|GO|b|", new[] { "a|", "b|" })]
        [InlineData("a|  go  |b|Go|", new[] { "a|", "b|" })]
        [InlineData("a|GO 5|go -- x|GO|", new[] { "a|GO 5|go -- x|" })]
        [InlineData("GO|GO|a|", new[] { "", "", "a|" })]
        [InlineData("a|GO|  |", new[] { "a|" })]
        [InlineData("", new string[0])]
        public void SplitsAtLinesThatAreOnlyGo(string sql, string[] expected)
        {
            string text = sql.Replace("|", "\r\n");
            var want = expected.Select(s => s.Replace("|", Environment.NewLine)).ToArray();
            Assert.Equal(want, FICoreDbInitializer.SplitSQLBlock(text));
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(text)))
                Assert.Equal(want, FICoreDbInitializer.SplitSQLBlock(ms));
        }
    }

    /// <summary>
    /// The initializers run their embedded scripts on new databases of the SQL Server stand-in.
    /// </summary>
    public class FICDbInitializerRunTests
    {
        private const string BadDb = "Bogus=1";

        private class StoredVersion : FICDbInitializer
        {
            private readonly Version stored;
            public StoredVersion(string db, string stored) : base(db) { this.stored = stored == null ? null : new Version(stored); }
            protected override Version GetCurrentDbVersion() { return stored; }
        }

        // The site's variant: every script runs (tables, the procedure, the chart classes and
        // operations), then the version is recorded, and a second run leaves the database as it is.
        [Fact]
        public void RunWeltaVex_CreatesTheObjectsOnceAndRecordsTheVersion()
        {
            string cs = SqlServer.NewDatabase("fic");
            Assert.True(new FICDbInitializer(cs).RunWeltaVex());
            var db = new FISqlConnection(cs);
            Assert.Equal("5.23.1024", db.GetRC1BySQL("select ParamValue from SystemParams where ParamCode='FICORE_DB_VERSION'"));
            int classes = (int)db.GetRC1BySQL("select count(*) from ChartClass");
            Assert.True(classes > 0);
            db.ExecSQL("exec DelExpiredMessage");

            Assert.False(new FICDbInitializer(cs).RunWeltaVex());
            Assert.Equal(classes, db.GetRC1BySQL("select count(*) from ChartClass"));
        }

        [Theory]
        [InlineData("5.23.1024", false)]
        [InlineData("6.0", false)]
        [InlineData("5.23.1023", true)]
        [InlineData(null, true)]
        public void RunsOnlyWhenStoredVersionIsOlderOrMissing(string stored, bool runs)
        {
            var db = new StoredVersion(runs ? SqlServer.NewDatabase("ficver") : BadDb, stored);
            Assert.Equal("5.23.1024", db.CurrentScriptVersion.ToString());
            Assert.Equal(runs, db.RunWeltaVex());
        }

        // The extension database's name comes from SystemParams: RunExtDb creates its tables there,
        // and the FICommon and extension scripts may run again on every call.
        [Fact]
        public void ExtAndCommonScriptsRunOnTheirDatabasesOnEveryCall()
        {
            string cs = SqlServer.NewDatabase("fic");
            string ext = SqlServer.NewDatabase("ficext");
            var fic = new FICDbInitializer(cs);
            fic.RunWeltaVex();
            fic.SetExtDBName(new System.Data.SqlClient.SqlConnectionStringBuilder(ext).InitialCatalog, true);
            fic.RunExtDb();
            new ExtDbInitializer(ext).Run();
            Assert.Equal(0, new FISqlConnection(ext).GetRC1BySQL("select count(*) from OBJECTCACHE"));

            var common = new FICommonDbInitializer(cs);
            common.RunDefault();
            common.RunDefault();
            common.SetSystemParams("A", "1", false);
            common.SetSystemParams("A", "2", false);
            Assert.Equal("1", new FISqlConnection(cs).GetRC1BySQL("select ParamValue from SysParams where ParamName='A'"));
        }

        [Fact]
        public void BlankSqlTextOpensNoConnection()
        {
            new FICDbInitializer(BadDb).ExecuteSQLScripts(" \r\n\t", null);
        }
    }
}
