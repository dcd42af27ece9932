using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using FI.FIC.Database;
using FI.FIC.Database.FIC;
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
            // DelExpiredMessage: a message older than its ValidTimeSpan minutes goes, with its shown state
            foreach (var (iid, age) in new[] { ("old", 61), ("new", 59) })
                db.ExecSQL("insert into MessagePool(IID,CreateTime,ValidTimeSpan) values({0},dateadd(minute,-{1},getdate()),60) insert into UserMessageShowState(MessagePoolIID) values({0})", iid, age);
            db.ExecSQL("exec DelExpiredMessage");
            Assert.Equal("newnew", db.GetRC1BySQL("select min(IID)+max(IID) from MessagePool"));
            Assert.Equal("newnew", db.GetRC1BySQL("select min(MessagePoolIID)+max(MessagePoolIID) from UserMessageShowState"));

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

        // The FICommon scripts may run again on every call; a parameter keeps its first value.
        [Fact]
        public void CommonScriptsRunOnEveryCallAndKeepTheFirstParamValue()
        {
            string cs = SqlServer.NewDatabase("fic");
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
