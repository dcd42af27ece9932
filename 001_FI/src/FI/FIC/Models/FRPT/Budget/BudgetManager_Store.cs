using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.FrsCalculator;
using Zenlanix.Data;

namespace FI.FIC.Models.FRPT.Budget
{
    /// <summary>
    /// Writing budgets: the structure rows (Budget, BudgetColumn, BudgetCell and their language
    /// rows) go in by property name, as DataEntityHelper reads them back; the accounts are bulk
    /// copied. The lock password is kept encrypted as report lock passwords are (FRPTSecurity).
    /// </summary>
    public partial class BudgetManager
    {
        /// <summary>
        /// Saves the budget over any stored budget of the same IID: with data entries the data is
        /// replaced too (SaveBudgetAndReplaceData), without them only the structure is written.
        /// </summary>
        public void SaveBudget(BudgetInfo budget)
        {
            if (budget == null)
            {
                throw new ArgumentNullException("budget");
            }
            if (budget.DataEntries != null)
            {
                SaveBudgetAndReplaceData(budget);
                DecryptBudgetLockPassword(budget);
                return;
            }
            List<DataTable> bulkCopyTables = GetSaveBudgetBulkCopyTables(budget);
            using (FIDbTransaction tran = FRPTService.BeginDbTransaction())
            {
                try
                {
                    EncryptBudgetLockPassword(budget);
                    FRPTService.ExecSQL(GetModifyBudgetSQLs(budget.IID), tran);
                    SaveBudgetIntoDB(budget, tran);
                    foreach (DataTable copyTable in bulkCopyTables)
                    {
                        tran.BulkCopy(copyTable, copyTable.TableName);
                    }
                    tran.Commit();
                }
                catch
                {
                    tran.Rollback();
                    throw;
                }
                finally
                {
                    DecryptBudgetLockPassword(budget);
                }
            }
        }

        private void EncryptBudgetLockPassword(BudgetInfo budget)
        {
            if (budget != null && !string.IsNullOrEmpty(budget.LockPassword))
            {
                budget.LockPassword = FRPTSecurity.EncryptReportLockPassword(budget.LockPassword);
            }
        }

        private void DecryptBudgetLockPassword(BudgetInfo budget)
        {
            if (budget != null && !string.IsNullOrEmpty(budget.LockPassword))
            {
                budget.LockPassword = FRPTSecurity.DecryptReportLockPassword(budget.LockPassword);
            }
        }

        /// <summary>
        /// Writes the budget row with its columns, cells and the language rows of all three. The
        /// accounts are not written here (see GetSaveBudgetBulkCopyTables).
        /// </summary>
        private void SaveBudgetIntoDB(BudgetInfo budget, FIDbTransaction tran)
        {
            EntityStore.InsertByProperties(tran, "Budget", budget);
            foreach (BudgetLanguage language in budget.Languages ?? new List<BudgetLanguage>())
            {
                EntityStore.InsertByProperties(tran, "BudgetLanguage", language, EntityStore.Column("BudgetIID", budget.IID));
            }
            foreach (BudgetColumn column in budget.Columns ?? new List<BudgetColumn>())
            {
                EntityStore.InsertByProperties(tran, "BudgetColumn", column, EntityStore.Column("BudgetIID", budget.IID));
                foreach (BudgetColumnLanguage language in column.Languages ?? new List<BudgetColumnLanguage>())
                {
                    EntityStore.InsertByProperties(tran, "BudgetColumnLanguage", language,
                        EntityStore.Column("BudgetIID", budget.IID), EntityStore.Column("BudgetColumnIID", column.IID));
                }
            }
            foreach (BudgetCell cell in budget.Cells ?? new List<BudgetCell>())
            {
                EntityStore.InsertByProperties(tran, "BudgetCell", cell, EntityStore.Column("BudgetIID", budget.IID));
                foreach (BudgetCellLanguage language in cell.Languages ?? new List<BudgetCellLanguage>())
                {
                    EntityStore.InsertByProperties(tran, "BudgetCellLanguage", language,
                        EntityStore.Column("BudgetIID", budget.IID), EntityStore.Column("BudgetCellIID", cell.IID));
                }
            }
        }

        /// <summary>
        /// The accounts of the budget's cells as one BudgetAccount table, shaped like the stored
        /// table and filled by column name, ready to be bulk copied.
        /// </summary>
        private List<DataTable> GetSaveBudgetBulkCopyTables(BudgetInfo budget)
        {
            DataTable accounts = FRPTService.FRSDB.GetDataTableBySQL("select top 0 * from BudgetAccount");
            accounts.TableName = "BudgetAccount";
            foreach (BudgetCell cell in budget.Cells ?? new List<BudgetCell>())
            {
                if (cell.Accounts == null)
                {
                    continue;
                }
                foreach (BudgetAccount account in cell.Accounts)
                {
                    DataRow row = accounts.NewRow();
                    foreach (var pi in typeof(BudgetAccount).GetProperties())
                    {
                        if (accounts.Columns.Contains(pi.Name))
                        {
                            row[pi.Name] = pi.GetValue(account, null) ?? DBNull.Value;
                        }
                    }
                    if (accounts.Columns.Contains("BudgetIID"))
                    {
                        row["BudgetIID"] = budget.IID;
                    }
                    if (accounts.Columns.Contains("BudgetCellIID"))
                    {
                        row["BudgetCellIID"] = cell.IID;
                    }
                    accounts.Rows.Add(row);
                }
            }
            return new List<DataTable> { accounts };
        }

        /// <summary>
        /// The stored entries of the budget's fixed cells are dropped, so the calculator derives
        /// them again from the cells' fixed amounts. Empty when the budget has no fixed cell.
        /// </summary>
        private string GetUpdateFixedEntrySql(BudgetInfo budget)
        {
            var fixedCells = (budget.Cells ?? new List<BudgetCell>()).Where(m => m.CellIsFixedDepAndLoc()).Select(m => string.Format("'{0}'", m.IID)).ToArray();
            if (fixedCells.Length == 0)
            {
                return string.Empty;
            }
            return string.Format("delete from BudgetDataEntry where BudgetIID='{0}' and BudgetCellIID in ({1})", budget.IID, string.Join(",", fixedCells));
        }

        /// <summary>
        /// Runs the fixed-entry script in the given data database transaction.
        /// </summary>
        private void SaveBudgetFixedEntryIntoDB(string fixedEntrySQL, FIDbTransaction tran)
        {
            if (!string.IsNullOrEmpty(fixedEntrySQL))
            {
                FRPTService.ExecDataSQL(fixedEntrySQL, (System.Data.SqlClient.SqlTransaction)tran.Transaction);
            }
        }

        /// <summary>
        /// A budget can be deleted unless report columns still read its data source (TABLECOLS
        /// with that LEDGERID). A budget without a data source (id -1) can always be deleted.
        /// </summary>
        private bool CanDelete(int dataSourceID, FIDbTransaction tran)
        {
            if (dataSourceID < 0)
            {
                return true;
            }
            return FRPTService.GetRC1Int("SELECT COUNT(*) FROM TABLECOLS WHERE LEDGERID={0}", tran, dataSourceID) == 0;
        }

        /// <summary>
        /// Deletes the budget's structure, its department/location settings and its data source
        /// row in the given transaction, and its data entries on the data database.
        /// </summary>
        private void DeleteBudget(string budgetIID, string srcName, FIDbTransaction tran)
        {
            Guid iid = new Guid(budgetIID);
            FRPTService.ExecSQL(GetModifyBudgetSQLs(iid), tran);
            FRPTService.ExecSQL("delete from BudgetDepAndLocAccount where BudgetIID={0};delete from BudgetDepAndLocYTDConfig where BudgetIID={0};delete from BudgetRegionConfig where BudgetIID={0}", tran, budgetIID);
            FRPTService.ExecSQL("DELETE FROM DATASOURCE WHERE SRCNAME={0}", tran, srcName);
            FRPTService.ExecDataSQL("delete from BudgetDataEntry where BudgetIID={0}", budgetIID);
        }

        /// <summary>
        /// A new budget must not repeat the name and version of a stored one; the message "BGT001"
        /// says so, an empty message lets the budget be added.
        /// </summary>
        private string CanAddBudgetInDB(BudgetInfo budget, FIDbTransaction tran)
        {
            int count = FRPTService.GetRC1Int("select count(*) from Budget where BudgetName={0} and BudgetVersion={1}", tran, budget.BudgetName, budget.BudgetVersion);
            return count > 0 ? "BGT001" : string.Empty;
        }
    }
}
