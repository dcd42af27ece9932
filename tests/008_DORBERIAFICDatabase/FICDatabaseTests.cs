using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using FI.FIC.Database;
using FI.FIC.Database.FIC;
using FI.FIC.Database.FIC.ExtDb;
using FI.FIC.Database.FICommon;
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
    /// The scripts are embedded resources that are not in the repo. The runtime's ResourceResolve
    /// event is raised for each one the initializers ask for: the names are recorded, and an empty
    /// script is handed back from a small resource-only assembly so the sequence goes on without a
    /// server. The connection string is unusable, so the first step that opens a connection throws.
    /// </summary>
    public class FICDbInitializerRunTests : IDisposable
    {
        private const string BadDb = "Bogus=1";
        private const string P = "FI.FIC.Database.FIC.";

        private static readonly string[] Common =
        {
            P + "Default.1_usertype.sql", P + "Default.2_tables.sql", P + "Default.2_alert_tables.sql",
            P + "Default.3_Index.sql", P + "Default.4_pro.sql", P + "Default.5_view.sql",
            P + "Default.6_ChartClass.sql", P + "Default.7_Sysparams.sql", P + "Default.8_ManagementTree.sql",
            P + "Default.9_operations.sql", P + "Default.updates.sql", P + "Default.11_CreateNotify.sql",
        };

        private static readonly string[] Extra =
        {
            P + "Default.10_Style.sql", P + "WeltaVex.10_Style.sql", P + "WeltaVex.updates.sql",
            P + "PRIDEREL.10_Style.sql", P + "PRIDEREL.embdc.sql", P + "PRIDEREL.managementtree.sql",
            P + "PRIDEREL.updates.sql", "FI.FIC.Database.FICommon.Default.updates.sql", P + "ExtDb.extdb.sql",
        };

        private static readonly Lazy<Assembly> Scripts = new Lazy<Assembly>(BuildScripts);

        private readonly List<string> requested = new List<string>();
        private readonly HashSet<string> withheld = new HashSet<string>();

        public FICDbInitializerRunTests()
        {
            AppDomain.CurrentDomain.ResourceResolve += OnResourceResolve;
        }

        public void Dispose()
        {
            AppDomain.CurrentDomain.ResourceResolve -= OnResourceResolve;
        }

        private Assembly OnResourceResolve(object sender, ResolveEventArgs e)
        {
            if (e.RequestingAssembly != typeof(FICoreDbInitializer).Assembly)
                return null;
            requested.Add(e.Name);
            return withheld.Contains(e.Name) ? null : Scripts.Value;
        }

        private static Assembly BuildScripts()
        {
            string dir = Path.Combine(Path.GetTempPath(), "fic008_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var ab = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("FicScripts008"), AssemblyBuilderAccess.Save, dir);
            var mb = ab.DefineDynamicModule("FicScripts008", "FicScripts008.dll");
            foreach (var name in Common.Concat(Extra))
                mb.DefineManifestResource(name, new MemoryStream(), ResourceAttributes.Public);
            ab.Save("FicScripts008.dll");
            return Assembly.LoadFile(Path.Combine(dir, "FicScripts008.dll"));
        }

        private class StoredVersion : FICDbInitializer
        {
            private readonly Version stored;
            public StoredVersion(string stored) : base(BadDb) { this.stored = stored == null ? null : new Version(stored); }
            protected override Version GetCurrentDbVersion() { return stored; }
        }

        public static IEnumerable<object[]> Variants()
        {
            yield return new object[] { "Default", new[] { P + "Default.10_Style.sql" } };
            yield return new object[] { "WeltaVex", new[] { P + "WeltaVex.10_Style.sql", P + "WeltaVex.updates.sql" } };
            yield return new object[] { "PRIDEREL", new[] { P + "PRIDEREL.10_Style.sql", P + "PRIDEREL.embdc.sql", P + "PRIDEREL.managementtree.sql", P + "PRIDEREL.updates.sql" } };
        }

        private static bool Run(FICDbInitializer db, string variant)
        {
            switch (variant)
            {
                case "Default": return db.RunDefault();
                case "WeltaVex": return db.RunWeltaVex();
                default: return db.RunPRIDEREL();
            }
        }

        // An unreadable stored version counts as none: all shared scripts run, then the variant's,
        // and only then is the version written (which needs the server, so it throws here).
        [Theory]
        [MemberData(nameof(Variants))]
        public void RunsSharedThenVariantScriptsBeforeRecordingVersion(string variant, string[] own)
        {
            Assert.Throws<ArgumentException>(() => Run(new FICDbInitializer(BadDb), variant));
            Assert.Equal(Common.Concat(own), requested);
        }

        [Theory]
        [InlineData("5.23.1024", false)]
        [InlineData("6.0", false)]
        [InlineData("5.23.1023", true)]
        [InlineData(null, true)]
        public void RunsOnlyWhenStoredVersionIsOlderOrMissing(string stored, bool runs)
        {
            var db = new StoredVersion(stored);
            Assert.Equal("5.23.1024", db.CurrentScriptVersion.ToString());
            if (runs)
                Assert.Throws<ArgumentException>(() => db.RunWeltaVex());
            else
                Assert.False(db.RunWeltaVex());
            Assert.Equal(runs ? 14 : 0, requested.Count);
        }

        // A missing script stops the sequence, except the notify script whose errors are swallowed.
        [Theory]
        [InlineData("Default.2_tables.sql", typeof(ArgumentNullException), 2)]
        [InlineData("Default.11_CreateNotify.sql", typeof(ArgumentException), 13)]
        public void MissingScriptStopsTheRunExceptNotify(string missing, Type error, int reached)
        {
            withheld.Add(P + missing);
            Assert.Throws(error, () => new FICDbInitializer(BadDb).RunDefault());
            Assert.Equal(Common.Concat(Extra).Take(13).Take(reached), requested);
        }

        [Fact]
        public void CommonAndExtDbRunTheirScriptOnEveryCall()
        {
            var common = new FICommonDbInitializer(BadDb);
            var ext = new ExtDbInitializer(BadDb);
            common.RunDefault();
            ext.Run();
            common.RunDefault();
            ext.Run();
            var c = "FI.FIC.Database.FICommon.Default.updates.sql";
            var x = P + "ExtDb.extdb.sql";
            Assert.Equal(new[] { c, x, c, x }, requested);
        }

        [Fact]
        public void BlankSqlTextOpensNoConnection()
        {
            new FICDbInitializer(BadDb).ExecuteSQLScripts(" \r\n\t", null);
        }
    }
}
