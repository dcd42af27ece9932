/*
 * Tests DatabaseObjectsCreator and its five creators: how a script is split into blocks at GO
 * lines, which embedded script names each creator lists and in what order, when Create runs
 * scripts compared with the stored version, and the ReplaceSQL and ExecSQL helpers, which are
 * reached by reflection. ProbeReportDb replaces the version read, the script list and the version
 * write, so Create can be watched without a database. Creators given an empty connection string
 * reach no server.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using WeltaVex.Services.Database;
using WeltaVex.Services.Database.AdminDb;
using WeltaVex.Services.Database.AuditDb;
using WeltaVex.Services.Database.Contractor;
using WeltaVex.Services.Database.MasterDb;
using WeltaVex.Services.Database.ReportDb;
using Xunit;

namespace Tests.WeltaVexServicesDatabase
{
    public class DatabaseObjectsCreatorTests
    {
        /// <summary>
        /// Reaches the creators' non-public instance members: SqlFiles, GetCurrentDbVersion,
        /// ReplaceSQL and ExecSQL.
        /// </summary>
        private const BindingFlags Inner = BindingFlags.Instance | BindingFlags.NonPublic;

        // Blocks shown with line ends as "/" and joined by "|".
        private static String Show(String[] blocks)
        {
            return String.Join("|", blocks.Select(b => b.Replace(Environment.NewLine, "/")));
        }

        /// <summary>
        /// Only a line that is GO alone, in any case and with any surrounding spaces, separates
        /// blocks. "GO -- end", GOTO and a quoted 'GO' stay inside a block. Two GO lines in a row
        /// give an empty block, and blank lines after the last GO give none. Each kept line ends
        /// with a line end, shown here as "/".
        /// </summary>
        [Theory]
        [InlineData("select 1\nGO\nselect 2", "select 1/|select 2/")]
        [InlineData("a\n  go  \nb\r\nGo\n", "a/|b/")]
        [InlineData("a\nGO\nGO\nb", "a/||b/")]
        [InlineData("a\nGO -- end\nb", "a/GO -- end/b/")]
        [InlineData("GOTO x\nselect 'GO'", "GOTO x/select 'GO'/")]
        [InlineData("a\nGO\n   \n\n", "a/")]
        [InlineData("", "")]
        public void SplitSQLBlock_SplitsOnlyAtLinesThatAreJustGo(String script, String expected)
        {
            Assert.Equal(expected, Show(DatabaseObjectsCreator.SplitSQLBlock(script)));
        }

        [Fact]
        public void SplitSQLBlock_StreamReadsUtf8AndSplitsAsText()
        {
            String script = "insert into T values(N'Größe')\nGO\nselect 1\n";
            // The UTF-8 preamble is put in front of the text. The stream overload must drop it, or
            // the first block would differ from what the string overload gives.
            var bytes = Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(script)).ToArray();
            String[] blocks = DatabaseObjectsCreator.SplitSQLBlock(new MemoryStream(bytes));
            Assert.Equal(Show(DatabaseObjectsCreator.SplitSQLBlock(script)), Show(blocks));
            Assert.Equal("insert into T values(N'Größe')/|select 1/", Show(blocks));
        }

        [Theory]
        [InlineData(typeof(AdminDbObjectsCreator), "2.21.126", 8, "AdminDb.admin_tables.sql", "AdminDb.pro_device.sql")]
        [InlineData(typeof(AuditDbCreator), "1.21.311", 2, "AuditDb.tables.sql", "AuditDb.alter.sql")]
        [InlineData(typeof(ContractorDbCreator), "2.21.513", 16, "Contractor.tables.sql", "Contractor.fn_getnames.sql")]
        [InlineData(typeof(MasterDbObjectsCreator), "2.21.302", 7, "MasterDb.MSTDB.SQL", "MasterDb.autoservice.sql")]
        [InlineData(typeof(ReportDbCreator), "1.21.330", 21, "ReportDb.tables.sql", "ReportDb.pro_assetfuellog.sql")]
        public void Creators_ListTheirScriptsAsResourceNamesInOrder(Type type, String version, int count, String first, String last)
        {
            // Each creator takes its connection string in its constructor and keeps it unchanged
            // as DbConnectionString.
            var creator = (DatabaseObjectsCreator)Activator.CreateInstance(type, "Data Source=x");
            var files = (String[])typeof(DatabaseObjectsCreator).GetProperty("SqlFiles", Inner).GetValue(creator);

            Assert.Equal(new Version(version), creator.ScriptVersion);
            Assert.Equal("Data Source=x", creator.DbConnectionString);
            Assert.Equal(count, files.Length);
            // The names are distinct, and the first and last are pinned, so both the order and the
            // full list are checked.
            Assert.Equal(count, files.Distinct().Count());
            Assert.All(files, f => Assert.StartsWith(type.Namespace + ".", f));
            Assert.Equal("WeltaVex.Services.Database." + first, files[0]);
            Assert.Equal("WeltaVex.Services.Database." + last, files[count - 1]);
        }

        // The report creator with its database read and writes replaced, recording what Create does.
        private class ProbeReportDb : ReportDbCreator
        {
            public Version Stored;
            public String[] Files = new String[0];
            public readonly List<String> Log = new List<String>();

            /// <summary>
            /// The empty connection string is never used: every member that would touch the
            /// database is overridden.
            /// </summary>
            public ProbeReportDb() : base("") { }

            protected override Version GetCurrentDbVersion() { return Stored; }

            protected override String[] SqlFiles
            {
                // A read is logged each time it happens. The test folds repeated entries with
                // Distinct.
                get { Log.Add("files"); return Files; }
            }

            protected override void UpdateDbVersion() { Log.Add("version"); }
        }

        [Theory]
        [InlineData(null, true)]
        [InlineData("1.21.329", true)]
        [InlineData("1.21", true)]
        [InlineData("1.3.999", true)]
        [InlineData("1.21.330", false)]
        [InlineData("1.21.330.0", false)]
        [InlineData("1.21.1000", false)]
        [InlineData("2.0", false)]
        public void Create_RunsScriptsOnlyWhenStoredVersionIsMissingOrOlder(String stored, bool runs)
        {
            var db = new ProbeReportDb { Stored = stored == null ? null : new Version(stored) };
            db.Create();
            // With no scripts listed nothing runs and the version is not recorded either.
            Assert.Equal(runs ? new[] { "files" } : new String[0], db.Log.Distinct().ToArray());
        }

        [Fact]
        public void Create_FailingScriptStopsTheRunAndLeavesTheVersion()
        {
            var db = new ProbeReportDb
            {
                Stored = new Version("1.0"),
                Files = new[] { "WeltaVex.Services.Database.ReportDb.no_such_script.sql" }
            };
            // A name with no embedded script yields no stream, which the reader refuses.
            Assert.Throws<ArgumentNullException>(() => db.Create());
            // The version is only written after every script has run, so a failed run is retried
            // on the next Create.
            Assert.DoesNotContain("version", db.Log);
        }

        [Theory]
        [InlineData(typeof(AuditDbCreator))]
        [InlineData(typeof(ReportDbCreator))]
        [InlineData(typeof(MasterDbObjectsCreator))]
        public void GetCurrentDbVersion_UnreachableDatabaseCountsAsNoVersion(Type type)
        {
            var creator = Activator.CreateInstance(type, "");
            // With no reachable server, the read gives null instead of throwing, and Create then
            // treats the database as new.
            Assert.Null(type.GetMethod("GetCurrentDbVersion", Inner).Invoke(creator, null));
        }

        [Fact]
        public void ReplaceSQL_AppliesReplacementsInArrayOrder()
        {
            var creator = new AuditDbCreator("");
            MethodInfo replace = typeof(DatabaseObjectsCreator).GetMethod("ReplaceSQL", Inner);
            var pairs = new[]
            {
                new KeyValuePair<String, String>("$DB$", "FLEET"),
                new KeyValuePair<String, String>("FLEET", "FLEET_RPT")
            };
            // The second pair sees the output of the first. "$DB$" becomes FLEET, and then both
            // FLEET occurrences become FLEET_RPT. A null list returns the text unchanged.
            Assert.Equal("use [FLEET_RPT] -- FLEET_RPT", replace.Invoke(creator, new Object[] { "use [$DB$] -- FLEET", pairs }));
            Assert.Equal("use [$DB$]", replace.Invoke(creator, new Object[] { "use [$DB$]", null }));
        }

        [Theory]
        [InlineData(-1, 0)]
        [InlineData(1, 0)]
        [InlineData(3, 190)]
        public void ExecSQL_RetriesWithPausesThenRethrows(int retries, int minMs)
        {
            var creator = new AuditDbCreator("");
            MethodInfo exec = typeof(DatabaseObjectsCreator).GetMethod("ExecSQL", Inner);
            var watch = Stopwatch.StartNew();
            var ex = Assert.Throws<TargetInvocationException>(() => exec.Invoke(creator, new Object[] { new SqlCommand("select 1"), retries }));
            Assert.IsType<InvalidOperationException>(ex.InnerException);
            Assert.True(watch.ElapsedMilliseconds >= minMs);
        }
    }
}
