/*
 * Tests BudgetManager.SaveBudgetAndReplaceData against two databases made by
 * SqlServer.NewDatabase. The FRS database holds sysParams and the budget definition tables. The
 * data database, named in sysParams DataDBName, holds BudgetDataEntry. A proxy host returns the
 * FRS database as FrsDbConnectionString, and the data connection string FRSParam keeps is cleared
 * at setup and at teardown. The single test stores entries, makes the save fail in the data
 * database and counts the entries left afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using FI.FIC;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.Models.FRPT.Budget;
using Tests.FIFIC;
using Xunit;

namespace Tests.FIModels
{
    /// <summary>
    /// Budget saves through the SQL Server stand-in, with an FRS database and the data database it
    /// names in sysParams DataDBName.
    /// </summary>
    [Collection("FICHostEnvironment")]
    public class BudgetManagerTests : IDisposable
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
            /// Only the get_FrsDbConnectionString call returns the test's FRS database; any other
            /// call is invoked on _host with its arguments, and the ReturnMessage carries the value
            /// with no out-arguments.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object ret = call.MethodName == "get_FrsDbConnectionString" ? _frsDb : call.MethodBase.Invoke(_host, call.Args);
                return new ReturnMessage(ret, null, 0, call.LogicalCallContext, call);
            }
        }

        private readonly string _db;
        private readonly string _dataDb;
        /// <summary>
        /// Used as BudgetIID of the seeded entries and of the BudgetInfo being saved.
        /// </summary>
        private readonly Guid _budget = Guid.NewGuid();

        public BudgetManagerTests()
        {
            _db = SqlServer.NewDatabase("budget");
            _dataDb = SqlServer.NewDatabase("budgetdata");
            Exec("create table sysParams(Parameter nvarchar(50), Value nvarchar(200))");
            // The data database is found by name, so its InitialCatalog is stored rather than the
            // whole connection string.
            Exec("insert sysParams(Parameter,Value) values('DataDBName', '" + new SqlConnectionStringBuilder(_dataDb).InitialCatalog + "')");
            Exec("create table Budget(IID uniqueidentifier, BudgetName nvarchar(100))");
            // The five tables share one column layout: ids for budget, cell and column, a cell
            // type and a description.
            foreach (string table in new[] { "BudgetCell", "BudgetColumn", "BudgetLanguage", "BudgetCellLanguage", "BudgetColumnLanguage" })
            {
                Exec("create table " + table + "(IID uniqueidentifier, BudgetIID uniqueidentifier, BudgetCellIID uniqueidentifier, BudgetColumnIID uniqueidentifier, " +
                    "CellType int, Description nvarchar(100))");
            }
            Exec("create table BudgetAccount(BudgetIID uniqueidentifier, BudgetCellIID uniqueidentifier, Account nvarchar(50), SubAccount nvarchar(50))");
            Exec("create table BudgetDepAndLocAccount(BudgetIID uniqueidentifier, BudgetCellIID uniqueidentifier)");
            Exec("create table BudgetDepAndLocYTDConfig(BudgetIID uniqueidentifier, BudgetCellIID uniqueidentifier, BudgetColumnIID uniqueidentifier)");
            // BudgetLocation and BudgetDepartment are not null, so an entry with no location makes
            // the insert fail.
            ExecData("create table BudgetDataEntry(IID uniqueidentifier primary key, BudgetIID uniqueidentifier, BudgetCellIID uniqueidentifier, BudgetColumnIID uniqueidentifier, " +
                "BudgetYear int, BudgetMonth int, BudgetData decimal(18,4), BudgetLocation nvarchar(50) not null, BudgetDepartment nvarchar(50) not null)");
            // Clears any data connection string a previous test left in FRSParam before the host
            // is set.
            SetDataDbConnectionString("");
            FICHostEnvironment.SetHost((IFICHost)new FrsDbHost(_db).GetTransparentProxy());
        }

        public void Dispose()
        {
            // Clears it again so tests after this class do not reach this class's data database.
            SetDataDbConnectionString("");
        }

        /// <summary>FRSParam keeps the data database's connection string for the process.</summary>
        private static void SetDataDbConnectionString(string value)
        {
            typeof(FRSParam).GetField("_FrsDataDbConnectionString", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        private void Exec(string sql)
        {
            // The one-argument overloads choose the database; this one and ExecData both open a
            // new connection per statement.
            Exec(_db, sql);
        }

        private void ExecData(string sql)
        {
            Exec(_dataDb, sql);
        }

        private static void Exec(string db, string sql)
        {
            using (var conn = new SqlConnection(db))
            {
                conn.Open();
                new SqlCommand(sql, conn).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Always reads from the data database, where the entries live; ExecuteScalar's result is
        /// converted to int.
        /// </summary>
        private int Count(string sql)
        {
            using (var conn = new SqlConnection(_dataDb))
            {
                conn.Open();
                return Convert.ToInt32(new SqlCommand(sql, conn).ExecuteScalar());
            }
        }

        private void AddEntry(Guid cell, Guid column, string dep, string loc)
        {
            // Values follow the table's column order, so loc comes before dep although the
            // parameters are (dep, loc); year, month and amount are fixed.
            ExecData(string.Format("insert BudgetDataEntry values('{0}','{1}','{2}','{3}',2024,1,10,'{4}','{5}')", Guid.NewGuid(), _budget, cell, column, loc, dep));
        }

        [Fact]
        public void SaveBudgetAndReplaceData_FailedDataSave_KeepsTheFixedCellsEntries()
        {
            Guid fixedCell = Guid.NewGuid();
            Guid cell = Guid.NewGuid();
            Guid column = Guid.NewGuid();
            // Both seeded entries share one column, department D1 and location L1, and differ only
            // in their cell.
            AddEntry(fixedCell, column, "D1", "L1");
            AddEntry(cell, column, "D1", "L1");
            var budget = new BudgetInfo { IID = _budget, BudgetName = "Plan" };
            budget.Columns.Add(new BudgetColumn { IID = column, BudgetIID = _budget });
            // Only fixedCell has a department and location account; its stored entry is checked
            // after the failed save as well.
            budget.Cells.Add(new BudgetCell { IID = fixedCell, BudgetIID = _budget, DepAndLocAccounts = new List<BudgetDepAndLocAccount> { new BudgetDepAndLocAccount() } });
            budget.Cells.Add(new BudgetCell { IID = cell, BudgetIID = _budget });
            // The data save fails on an entry without a location; the whole save is undone.
            budget.DataEntries.Add(new BudgetDataEntry { IID = Guid.NewGuid(), BudgetIID = _budget, BudgetCellIID = cell, BudgetColumnIID = column, BudgetDepartment = "D1", CanSave = true });

            // The new entry's BudgetLocation is null, so its insert hits the not null column and
            // the save throws.
            Assert.ThrowsAny<SqlException>(() => new BudgetManager().SaveBudgetAndReplaceData(budget));

            // One entry per cell remains, so the failed save leaves the data entries of both cells
            // as they were before the call.
            Assert.Equal(1, Count("select count(*) from BudgetDataEntry where BudgetCellIID='" + cell + "'"));
            Assert.Equal(1, Count("select count(*) from BudgetDataEntry where BudgetCellIID='" + fixedCell + "'"));
        }
    }
}
