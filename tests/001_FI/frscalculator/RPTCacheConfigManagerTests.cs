/*
 * Tests saving report cache configurations through RPTCacheConfigManager against a database made
 * by SqlServer.NewDatabase. The constructor creates the tables the manager uses. It points
 * sysParams DataDBName at the same database, so one database is both the FRS and the data
 * database. It also clears the data connection string FRSParam keeps and installs a proxy host
 * whose FrsDbConnectionString is this database. Save hands the manager the whole configuration set
 * of one report, and Departments reads back every stored department name, so each assertion checks
 * the full stored set after a save.
 */
using System;
using System.Data.SqlClient;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using FI.FIC;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.FrsCalculator.FRTCache;
using Tests.FIFIC;
using Xunit;

namespace Tests.FrsCalculator
{
    /// <summary>
    /// The report cache (Xcellerator) configurations saved through the SQL Server stand-in; one
    /// database serves as the FRS database and, through sysParams DataDBName, as the data database.
    /// </summary>
    [Collection("FICHostEnvironment")]
    public class RPTCacheConfigManagerTests : IDisposable
    {
        /// <summary>The test host, with the FRS database of the test.</summary>
        private sealed class FrsDbHost : RealProxy
        {
            /// <summary>
            /// Every IFICHost member other than the FrsDbConnectionString getter is answered by
            /// this FakeFICHost.
            /// </summary>
            private readonly FakeFICHost _host = new FakeFICHost();
            private readonly string _frsDb;
            public FrsDbHost(string frsDb) : base(typeof(IFICHost)) { _frsDb = frsDb; }
            /// <summary>
            /// Runs for each call made through the transparent proxy. A property getter arrives
            /// under the name get_FrsDbConnectionString, so only that call returns the test
            /// database; any other call is invoked on _host with its own arguments.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object ret = call.MethodName == "get_FrsDbConnectionString" ? _frsDb : call.MethodBase.Invoke(_host, call.Args);
                // Null out-arguments with a count of 0 return only the value, and passing back the
                // call context and the call lets the proxy pair the reply with its call.
                return new ReturnMessage(ret, null, 0, call.LogicalCallContext, call);
            }
        }

        private readonly string _db;
        /// <summary>
        /// A new report ID for each test instance, used as InnerID of the Tables row and as
        /// RptInnerID of each configuration Config builds.
        /// </summary>
        private readonly Guid _report = Guid.NewGuid();

        public RPTCacheConfigManagerTests()
        {
            _db = SqlServer.NewDatabase("rptcache");
            Exec("create table sysParams(Parameter nvarchar(50), Value nvarchar(200))");
            // The database name is taken from the connection string's InitialCatalog, so a lookup
            // of the data database by this name finds this same database.
            Exec("insert sysParams(Parameter,Value) values('DataDBName', '" + new SqlConnectionStringBuilder(_db).InitialCatalog + "')");
            Exec("create table Tables(InnerID nvarchar(50), TableName nvarchar(100), GroupID nvarchar(50), RptType int, CanSelectMutipleDepts int, " +
                "CanSelectMutipleLocs int, CanBeDataSource int, CanUsePreformation int)");
            Exec("create table Tables_LGRes(RptInnerID nvarchar(50), LGID nvarchar(10), TableName nvarchar(100))");
            Exec("create table RptDsnCache(RptInnerID nvarchar(50), RptData varbinary(max), LastUpdateTime datetime)");
            // The keys lists of a configuration have a limited width, as in the product database.
            Exec("create table RPTPresentCacheConfig(IID uniqueidentifier primary key, RptInnerID uniqueidentifier, BasePeriod nvarchar(50), Offset int, " +
                "Department nvarchar(200), DepartmentKeys nvarchar(200) check (len(DepartmentKeys) <= 20), Location nvarchar(200), LocationKeys nvarchar(200), " +
                "CreateTime datetime, LastCacheTime datetime)");
            Exec("create table RPTPresentCache(ConfigIID uniqueidentifier, RptInnerID uniqueidentifier, CacheType int)");
            // Values are given in column order, so the last 1 sets CanUsePreformation and the 1, 1
            // before the 0 allow several departments and locations.
            Exec("insert Tables values('" + _report + "', 'P&L', '', 0, 1, 1, 0, 1)");
            // Empties the static field before the host is set, so no connection string left by an
            // earlier test stays in FRSParam.
            SetDataDbConnectionString("");
            // The host is process-wide, which is why the class sits in the FICHostEnvironment
            // collection; xUnit does not run tests of one collection in parallel.
            FICHostEnvironment.SetHost((IFICHost)new FrsDbHost(_db).GetTransparentProxy());
        }

        public void Dispose()
        {
            // Resets the static field again so tests after this class do not see this class's
            // database.
            SetDataDbConnectionString("");
        }

        /// <summary>FRSParam keeps the data database's connection string for the process.</summary>
        private static void SetDataDbConnectionString(string value)
        {
            // Reflection on a private static field with a null target; if the field is renamed,
            // GetField returns null and this line throws NullReferenceException.
            typeof(FRSParam).GetField("_FrsDataDbConnectionString", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        private void Exec(string sql)
        {
            using (var conn = new SqlConnection(_db))
            {
                conn.Open();
                new SqlCommand(sql, conn).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Sorted by Department and joined by commas, e.g. Sales and Finance give "Finance,Sales";
        /// no rows give an empty string.
        /// </summary>
        private string Departments()
        {
            using (var conn = new SqlConnection(_db))
            {
                conn.Open();
                var names = new System.Collections.Generic.List<string>();
                using (var reader = new SqlCommand("select Department from RPTPresentCacheConfig order by Department", conn).ExecuteReader())
                {
                    while (reader.Read()) names.Add(reader.GetString(0));
                }
                return string.Join(",", names);
            }
        }

        /// <summary>
        /// Only the IID and the department fields vary between calls; base period, location and
        /// creation time are fixed.
        /// </summary>
        private RPTPresentCacheConfig Config(Guid iid, string department, string departmentKeys)
        {
            return new RPTPresentCacheConfig { IID = iid, RptInnerID = _report, BasePeriod = "0", Department = department, DepartmentKeys = departmentKeys,
                Location = "Head office", LocationKeys = "HQ", CreateTime = new DateTime(2024, 1, 2) };
        }

        private void Save(params RPTPresentCacheConfig[] configs)
        {
            // One entry for the test report with preformation enabled carries all the given
            // configurations, saved with language en-us.
            new RPTCacheConfigManager().SaveAllPreformationConfigInfo(new[] { new ReportXcelleratorConfigManager { ReportID = _report, IsEnablePreformation = true, Configs = configs } }, "en-us");
        }

        [Fact]
        public void SaveAll_KeepsEveryConfig_WithOrdinaryNames_AndOnAFailedInsert()
        {
            Guid sales = Guid.NewGuid();
            Guid finance = Guid.NewGuid();
            Save(Config(sales, "Sales", "S"), Config(finance, "Finance", "F"));
            Assert.Equal("Finance,Sales", Departments());

            // Names holding a word of the old keyword list ("count ") are ordinary names.
            Save(Config(sales, "Sales", "S"), Config(finance, "Account Dept", "F"), Config(Guid.Empty, "Discount Sales", "DS"));
            // Finance's IID now carries Account Dept and the Guid.Empty configuration was stored,
            // giving exactly three rows.
            Assert.Equal("Account Dept,Discount Sales,Sales", Departments());

            // A new configuration over too many departments is refused by the database: the save
            // fails and the stored configurations stay.
            Assert.ThrowsAny<SqlException>(() => Save(Config(sales, "Sales", "S"), Config(Guid.Empty, "All", "D01,D02,D03,D04,D05,D06,D07,D08")));
            // The set is unchanged, Sales included, so the failed save leaves the rows stored
            // before it in place.
            Assert.Equal("Account Dept,Discount Sales,Sales", Departments());
        }
    }
}
