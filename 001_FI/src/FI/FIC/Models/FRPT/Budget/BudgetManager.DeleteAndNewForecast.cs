/*
 * Deletes a budget together with its data-source table, builds a new forecast budget, and provides
 * helpers that split cell amounts by department and location. Deletion runs in two transactions:
 * the first deletes the budget rows and commits, and only then does a second transaction on the
 * data database drop the table. NewForecast first adds seven columns and then fills the cells,
 * either from a report structure or by moving the cells of an existing budget. It saves the budget
 * in one transaction and then copies actual and commit entries into it. CalcHistoricalOrYtd and
 * AddColumnTotal share a nested dictionary keyed "department|location", then by cell IID, then by
 * column IID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FI.FIC.Contracts.DataObjects.FRS;
using Zenlanix.Data;
using FI.FIC.FrsCalculator;
using System.Transactions;
using System.ComponentModel;

namespace FI.FIC.Models.FRPT.Budget
{
    public partial class BudgetManager
    {

        /// <summary>
        /// 刪除預算表數據
        /// </summary>
        /// <param name="budgetIID"></param>
        public string DeleteBudget(string budgetIID, string ledgerID, int budgetVersion)
        {
            // The table name is read inside the first transaction but used only after that
            // transaction has committed, so the drop never runs against uncommitted deletions.
            string dsTable = null;
            using (FIDbTransaction db = FRPTService.BeginDbTransaction())
            {
                try
                {
                    // The data source is found by name, built from the ledger and version: ledger
                    // "GL1" with version 3 gives "GL1 v 3".
                    string srcName = ledgerID + " v " + budgetVersion;
                    // If no DATASOURCE row matches, id stays -1 and is still passed to CanDelete.
                    int id = -1;
                    DataTable dtDataSource = db.GetDataTableBySQL(@"SELECT * FROM DATASOURCE WHERE SRCNAME={0}", srcName);
                    if (dtDataSource.Rows.Count > 0)
                    {
                        dsTable = dtDataSource.Rows[0]["TableName"].ToString();
                        id = Convert.ToInt32(dtDataSource.Rows[0]["ID"]);
                    }

                    // CanDelete uses this same transaction, so its check and the deletion see the
                    // same state.
                    if (this.CanDelete(id, db))
                    {
                        this.DeleteBudget(budgetIID, srcName, db);
                    }
                    else
                    {
                        // This return skips Commit, so the transaction is disposed without
                        // committing and the drop below is skipped, even though dsTable may
                        // already be set.
                        return "BGT003";
                    }

                    db.Commit();
                }
                catch
                {
                    // Any failure in the lookup or the deletion rolls back and rethrows, and the
                    // table drop is never reached.
                    db.Rollback();
                    throw;
                }
                finally
                {
                    db.Connection.Close();
                }
            }

            // The drop runs in its own data-database transaction after the budget deletion has
            // committed, so a failure here rethrows without undoing that deletion.
            if (!string.IsNullOrEmpty(dsTable))
            {
                using (FIDbTransaction db = FRPTService.BeginDataDbTransaction())
                {
                    try
                    {
                        // The name from the DATASOURCE row is wrapped in brackets so that names
                        // with spaces or reserved words are quoted.
                        FRPTService.ExecSQL($"drop table [{dsTable}]", db);
                        db.Commit();
                    }
                    catch
                    {
                        db.Rollback();
                        throw;
                    }
                    finally
                    {
                        db.Connection.Close();
                    }
                }
            }

            // An empty string means success; "BGT003" above is the only non-empty result.
            return "";
        }

        /// <summary>
        /// 拷貝預算表的Cell
        /// </summary>
        /// <param name="budget"></param>
        /// <param name="source"></param>
        private void CopyBudgetCell(BudgetInfo budget, BudgetInfo source, int year, int period)
        {
            // Maps each source cell IID to its new IID, so the department/location account rows
            // and YTD configs loaded below can be re-pointed to the copied cells.
            Dictionary<Guid, Guid> cellIIDDic = new Dictionary<Guid, Guid>();
            budget.FixedRows = source.FixedRows;
            budget.FixedColumns = source.FixedColumns;
            // The source cell objects are changed in place and added to the new budget, so the
            // source BudgetInfo no longer carries its original IIDs.
            foreach (var cell in source.Cells)
            {
                cell.BudgetIID = budget.IID;
                // 使用一個新的IID 並保留對應關係
                Guid newCellIID = Guid.NewGuid();
                // Add throws if two source cells share an IID.
                cellIIDDic.Add(cell.IID, newCellIID);
                cell.IID = newCellIID;
                foreach (var cellLang in cell.Languages)
                {
                    cellLang.BudgetIID = budget.IID;
                    cellLang.BudgetCellIID = newCellIID;
                }

                // Accounts get fresh IIDs only when CellHasAccount is true; otherwise they keep
                // their existing values.
                if (this.CellHasAccount(cell))
                {
                    foreach (var acct in cell.Accounts)
                    {
                        acct.IID = Guid.NewGuid();
                        acct.BudgetIID = budget.IID;
                        acct.BudgetCellIID = newCellIID;
                    }
                }
                budget.Cells.Add(cell);
            }


            //处理DepAndLocAccounts
            List<BudgetDepAndLocAccount> depLocAccountList = GetDepAndLocAccounts(source.IID);
            // Needs budget.Columns to be filled already; NewForecast calls AddForecastColumn
            // before this method.
            List<BudgetColumn> calcCols = budget.Columns.Where(m => m.NeedCalcColumn).ToList();
            foreach (var depLocAccs in depLocAccountList)
            {
                
                // Matches by the month part of yyyyMM: a source AYM of "202303" gives "03", which
                // matches a new column with BaseMonth 202403, and AYM is then rewritten to
                // "202403".
                BudgetColumn column = calcCols.FirstOrDefault(m => m.BaseMonth.ToString().Substring(4).Equals(depLocAccs.AYM.Substring(4)));
                if (column != null)
                {
                    depLocAccs.BudgetIID = budget.IID;
                    Guid cellIID = Guid.Empty;
                    // TryGetValue leaves Guid.Empty when the source cell was not copied, and the
                    // filter below drops such rows.
                    cellIIDDic.TryGetValue(depLocAccs.BudgetCellIID, out cellIID);
                    depLocAccs.AYM = column.BaseMonth.ToString();
                    depLocAccs.BudgetCellIID = cellIID;

                }
            }

            //过滤掉没有拷贝对象的数据
            depLocAccountList = depLocAccountList.Where(m => m.BudgetIID.Equals(budget.IID) && !m.BudgetCellIID.Equals(Guid.Empty)).ToList();
            // Rows with no matching column keep the source BudgetIID, so the filter above excludes
            // them from the save together with the rows that have no copied cell.
            SaveDepAndLocAccounts(budget.IID, depLocAccountList);


            List<BudgetDepAndLocYTDConfig> ytdCfgList = GetDepAndLocYTDConfigs(source.IID);
            foreach (var ytdCfg in ytdCfgList)
            {
                ytdCfg.BudgetIID = budget.IID;
                Guid cellIID = Guid.Empty;
                cellIIDDic.TryGetValue(ytdCfg.BudgetCellIID, out cellIID);
                ytdCfg.BudgetCellIID = cellIID;

                Guid colIID = Guid.Empty;
                // The source column is matched to a new forecast column by the month part of its
                // yyyyMM value, as for the department/location rows above. Entries left at
                // Guid.Empty are filtered out below and not saved.
                BudgetColumn srcCol = source.Columns?.FirstOrDefault(m => m.IID.Equals(ytdCfg.BudgetColumnIID));
                // The length check keeps Substring(4) from throwing on a BaseMonth that is too
                // short, such as 0 on the text column.
                if (srcCol != null && srcCol.BaseMonth.ToString().Length > 4)
                {
                    BudgetColumn newCol = calcCols.FirstOrDefault(m => m.BaseMonth.ToString().Substring(4).Equals(srcCol.BaseMonth.ToString().Substring(4)));
                    if (newCol != null)
                    {
                        colIID = newCol.IID;
                    }
                }
                ytdCfg.BudgetColumnIID = colIID;
            }

            // A config is saved only if both its cell and its column were remapped.
            ytdCfgList = ytdCfgList.Where(m => !m.BudgetCellIID.Equals(Guid.Empty) && !m.BudgetColumnIID.Equals(Guid.Empty)).ToList();
            SaveDepAndLocYTDConfigs(budget.IID, ytdCfgList);

        }

        /// <summary>
        /// Builds one budget cell per report row of a supported type, copying formatting, language
        /// texts and the accounts that the row's account filters resolve to in the given ledger.
        /// </summary>
        private void CopyReportCell(BudgetInfo budget, Report rpt, int year, int period, int ledgerid)
        {
            // copy 欄位框架
            budget.FixedRows = rpt.FixedRows;
            budget.FixedColumns = rpt.FixedCols;
            foreach (var row in rpt.Rows)
            {
                // Rows of any other type, for example headings or blank rows, produce no cell.
                if (row.RowType != RPTRowType.AccountLink && row.RowType != RPTRowType.Segment && row.RowType != RPTRowType.CustomColumn && row.RowType != RPTRowType.TestText && row.RowType != RPTRowType.Label && row.RowType != RPTRowType.Factor && row.RowType != RPTRowType.TestExpression)
                    continue;

                Guid newCellIID = Guid.NewGuid();
                BudgetCell cell = new BudgetCell
                {
                    IID = newCellIID,
                    Bold = row.Bold ? 1 : 0,
                    BranchFilter = row.RowType == RPTRowType.AccountLink ? row.BranchFilter : "",
                    DepartmentFilter = row.RowType == RPTRowType.AccountLink ? row.DepartmentFilter : "",
                    BudgetIID = budget.IID,
                    CellType = this.ConvertReportCell(row.RowType),
                    Description = row.Description,
                    DisplayFormat = this.ConvertDisplayFormat(row.DisplayFormat),
                    Formula = this.GetCellFormula(row),
                    Indent = row.Indent,
                    IsNegative = row.Negative ? 1 : 0,
                    Level = row.Level,
                    OrderIndex = row.OrderIndex,
                    FixedFilter = "",
                    Ratio = row.Ratio,
                    ShowMoneySymbol = row.ShowMoneySymbol ? 1 : 0,
                    Visible = row.Visible ? 1 : 0,
                    UnderLine = this.ConvertReportUnderLine(row.Underling)
                };
                // Each language text gets its own IID and is linked to both the new cell and the
                // budget.
                cell.Languages = new List<BudgetCellLanguage>();
                foreach (KeyValuePair<string, ReportRowRes> langres in row.Resources)
                {
                    BudgetCellLanguage lang = new BudgetCellLanguage
                    {
                        BudgetCellIID = newCellIID,
                        BudgetIID = budget.IID,
                        Description = langres.Value.Description,
                        LanguageCode = langres.Value.LGID,
                        IID = Guid.NewGuid()
                    };
                    cell.Languages.Add(lang);
                }
                cell.Accounts = new List<BudgetAccount>();
                // Accounts come from the row's filters in the ledger passed as ledgerid, which
                // NewForecast sets to the parsed ActualGL.
                DataTable dtAccounts = this.GetAllCellAccount(row.AccountFilters, ledgerid);
                if (dtAccounts.Rows.Count > 0)
                {
                    // Splits 100% evenly, rounded to four places: with 3 accounts divbase is
                    // 33.3333.
                    decimal divbase = MathExt.Round(100 / Convert.ToDecimal(dtAccounts.Rows.Count), 4);
                    decimal totalpercent = 0;
                    List<string> faccts = new List<string>();
                    foreach (DataRow drAccount in dtAccounts.Rows)
                    {
                        // The last account takes the remainder, so the shares add up to exactly
                        // 100: with 3 accounts the first two add up to 66.6666 and the last gets
                        // 33.3334.
                        if (dtAccounts.Rows.IndexOf(drAccount) == dtAccounts.Rows.Count - 1)
                        {
                            divbase = 100 - totalpercent;
                        }
                        else
                        {
                            totalpercent += divbase;
                        }

                        BudgetAccount acct = new BudgetAccount
                        {
                            Account = drAccount["Account"].ToString(),
                            BudgetCellIID = newCellIID,
                            BudgetIID = budget.IID,
                            FullAccount = drAccount["FullAccount"].ToString(),
                            IID = Guid.NewGuid(),
                            SubAccount = drAccount["SubAccount"].ToString(),
                            Percentages = divbase.ToString()
                        };
                        faccts.Add(acct.FullAccount);
                        cell.Accounts.Add(acct);
                    }
                }
                // A cell is added even when its filters match no accounts; it then has an empty
                // account list.
                budget.Cells.Add(cell);
            }
        }

        /// <summary>
        /// 加入預測欄位：一個說明欄及六個月份欄
        /// </summary>
        /// <param name="budget"></param>
        /// <param name="year"></param>
        /// <param name="period"></param>
        private void AddForecastColumn(BudgetInfo budget, int year, int period)
        {
            // period must be 1 to 12, or the DateTime constructor throws; the first month column
            // is two months before the period.
            DateTime month = new DateTime(year, period, 1);
            month = month.AddMonths(-2);
            // i = 0 builds the text description column; i = 1 to 6 build six monthly amount
            // columns. For year 2024 and period 3 these cover January to June 2024.
            for (int i = 0; i < 7; i++)
            {
                Guid columnIID = Guid.NewGuid();
                BudgetColumn column;
                BudgetColumnLanguage lang;
                if (i == 0)
                {
                    column = new BudgetColumn
                    {
                        BudgetIID = budget.IID,
                        BaseMonth = 0,
                        ColumnType = BudgetColumnType.Text,
                        IID = columnIID,
                        OrderIndex = i + 1,
                        BranchFilter = "",
                        DepartmentFilter = "",
                        Description = "",
                        Digits = 2,
                        DisplayFormat = DigitalFormat.General,
                        Formula = "",
                        LedgerID = budget.LedgerID,
                        Title = "",
                        Title1 = "",
                        Title2 = "",
                        Title3 = "",
                        Visible = 1,
                        Width = 300,
                        IsActual = 0,
                        Languages = new List<BudgetColumnLanguage>()
                    };
                    lang = new BudgetColumnLanguage
                    {
                        BudgetColumnIID = columnIID,
                        BudgetIID = budget.IID,
                        Description = "",
                        LanguageCode = "en-us",
                        Title = "",
                        Title1 = "",
                        Title2 = "",
                        Title3 = ""
                    };
                }
                else
                {
                    // IsActual is 1 for i = 1 to 3, which ends at the selected period (January to
                    // March in the example), and 0 for the three following forecast months.
                    column = new BudgetColumn
                    {
                        BudgetIID = budget.IID,
                        BaseMonth = int.Parse(month.ToString("yyyyMM")),
                        ColumnType = BudgetColumnType.Amount,
                        IID = columnIID,
                        OrderIndex = i + 1,
                        BranchFilter = "",
                        DepartmentFilter = "",
                        Description = "",
                        Digits = 2,
                        DisplayFormat = DigitalFormat.Number,
                        Formula = "",
                        LedgerID = budget.LedgerID,
                        Title = "",
                        Title1 = "Department: @Department",
                        Title2 = "Location: @Location",
                        Title3 = "@Month @Year",
                        Visible = 1,
                        IsActual = i < 4 ? 1 : 0,
                        Width = 150,
                        Languages = new List<BudgetColumnLanguage>()
                    };
                    lang = new BudgetColumnLanguage
                    {
                        BudgetColumnIID = columnIID,
                        BudgetIID = budget.IID,
                        Description = "",
                        LanguageCode = "en-us",
                        Title = "",
                        Title1 = "Department: @Department",
                        Title2 = "Location: @Location",
                        Title3 = "@Month @Year"
                    };
                    // The month moves forward only after an amount column, so the text column uses
                    // up no month.
                    month = month.AddMonths(1);
                }
                column.Languages.Add(lang);
                budget.Columns.Add(column);
            }
        }

        /// <summary>
        /// 計劃另存一份副本
        /// </summary>
        /// <param name="budget"></param>
        /// <param name="period"></param>
        /// <param name="year"></param>
        /// <param name="structid"></param>
        /// <returns></returns>
        public string NewForecast(BudgetInfo budget, int period, int year, Guid structid)
        {
            // A GL value that does not parse leaves the ledger as 0.
            int sourceGL = 0;
            int sourceFC = 0;
            int.TryParse(budget.ActualGL, out sourceGL);
            int.TryParse(budget.ForecastGL, out sourceFC);
            string msg = string.Empty;
            // Columns and cells are replaced, not merged. Columns are added before cells because
            // CopyBudgetCell matches against budget.Columns.
            budget.Columns = new List<BudgetColumn>();
            budget.Cells = new List<BudgetCell>();

            // 處理欄位
            Report rpt = Report.GetReport(structid);
            this.AddForecastColumn(budget, year, period);
            // structid is first tried as a report structure; if no report is found, it is treated
            // as the IID of an existing budget to copy.
            if (rpt != null)
            {
                CopyReportCell(budget, rpt, year, period, sourceGL);
            }
            else
            {
                var sourceBudget = this.GetBudgetByIID(structid.ToString());
                //處理單元格
                this.CopyBudgetCell(budget, sourceBudget, year, period);
            }

            using (FIDbTransaction db = FRPTService.BeginDbTransaction())
            {
                try
                {
                    // AddBudget returns a non-empty message on failure; it is thrown so that the
                    // catch rolls back and passes it to the caller.
                    msg = this.AddBudget(budget);
                    if (!string.IsNullOrEmpty(msg))
                    {
                        throw new Exception(msg);
                    }

                    // Changes from AddBudget and this save are committed together in one
                    // transaction.
                    this.SaveBudgetAndReplaceData(budget);
                    db.Commit();
                }
                catch (Exception ex)
                {
                    db.Rollback();
                    throw ex;
                }
                finally
                {
                    db.Connection.Close();
                }
            }

            // Entries are copied only after the budget rows have committed: ActualGL data as
            // Actual entries and ForecastGL data as Commit entries.
            List<BudgetDataEntry> dataBudget =
                this.CopyActualForecastFromDataSource(sourceGL, budget, (int)BudgetEntryType.Actual, null, null);
            var dataActual =
                this.CopyActualForecastFromDataSource(sourceFC, budget, (int)BudgetEntryType.Commit, null, null);
            var data = dataBudget.Concat(dataActual).ToList();
            // Both entry sets are saved in one call, with language "en-us" and no cell text
            // values.
            SaveBudgetDataEntrys(data, budget.IID, true, "en-us", new List<CellTextValue>());
            return budget.IID.ToString();
        }

        /// <summary>
        /// Sums MTD for one department/location pair. In YTD mode the total is added to the column
        /// totals; in Historical mode each cell account gets its share as a percentage row in dtDL.
        /// </summary>
        private static void CalcHistoricalOrYtd(AccountPercent accountPercent, DataTable dtDL, bool HasYTD, Dictionary<string, Dictionary<Guid, Dictionary<Guid, decimal>>> cell_ColumnData, BudgetColumn column, BudgetCell cell, DataTable dt, string dep, string loc, Dictionary<string, List<string>> dicRegionParent)
        {
            // Builds a DataTable.Select filter; the values are escaped because they are placed
            // inside quoted string literals.
            DataRow[] arrDataByDepLocID = dt.Select(string.Format("DepartmentID='{0}' And LocationID='{1}'", EscapeFilterValue(dep), EscapeFilterValue(loc)));
            // When the pair has no data, neither totals nor percentage rows are added.
            if (!arrDataByDepLocID.Any())
            {
                return;
            }

            //依科目彙總金額
            var accountTotals = new Dictionary<string, decimal>();
            // total always includes every row, but the per-account totals are kept only in
            // Historical mode.
            decimal total = 0;
            foreach (DataRow r in arrDataByDepLocID)
            {
                string fullAccount = r["FullAccount"].ToString();
                decimal mtd = Convert.ToDecimal(r["MTD"]);
                if (accountPercent == AccountPercent.Historical)
                {
                    if (!accountTotals.ContainsKey(fullAccount))
                    {
                        accountTotals.Add(fullAccount, mtd);
                    }
                    else
                    {
                        accountTotals[fullAccount] += mtd;
                    }
                }
                total += mtd;
            }

            if (HasYTD)
            {
                //累加到上層地區
                if (dicRegionParent != null && dicRegionParent.ContainsKey(loc))
                {
                    // The same total is also added under each parent region of the location, so
                    // parent regions collect the sums of their child locations.
                    foreach (string parentID in dicRegionParent[loc])
                    {
                        AddColumnTotal(cell_ColumnData, dep + "|" + parentID, cell, column, total);
                    }
                }
                AddColumnTotal(cell_ColumnData, dep + "|" + loc, cell, column, total);
            }

            if (accountPercent == AccountPercent.Historical)
            {
                decimal percentSum = 0;
                int lastNonZeroIndex = -1;
                // Marks where this call's rows begin in dtDL, so the correction below changes a
                // row added by this call and not an earlier one.
                int startIndex = dtDL.Rows.Count;
                for (int i = 0; i < cell.Accounts.Count; i++)
                {
                    BudgetAccount acct = cell.Accounts[i];
                    decimal amount;
                    if (!accountTotals.TryGetValue(acct.FullAccount, out amount))
                    {
                        amount = 0;
                    }
                    // Each account's share is rounded to four places: 100 out of a total of 300
                    // gives 33.3333, and a total of 0 gives 0 for every account.
                    decimal percent = total == 0 ? 0 : MathExt.Round(amount / total * 100, 4);
                    percentSum += percent;
                    if (percent != 0)
                    {
                        lastNonZeroIndex = i;
                    }

                    DataRow drDL = dtDL.NewRow();
                    drDL["BudgetIID"] = acct.BudgetIID;
                    drDL["BudgetCellIID"] = acct.BudgetCellIID;
                    drDL["Account"] = acct.Account;
                    drDL["SubAccount"] = acct.SubAccount;
                    drDL["FullAccount"] = acct.FullAccount;
                    drDL["Percentages"] = percent.ToString();
                    drDL["DepartmentID"] = dep;
                    drDL["LocationID"] = loc;
                    drDL["AYM"] = column.BaseMonth;
                    dtDL.Rows.Add(drDL);

                    //最後一筆時把尾差補到最後一個非零的科目
                    if (i == cell.Accounts.Count - 1)
                    {
                        // If no account got a non-zero share, the last account's row is the one
                        // corrected.
                        if (lastNonZeroIndex < 0)
                        {
                            lastNonZeroIndex = i;
                        }
                        // Rounding leftover: three accounts of 100 each out of 300 give 33.3333
                        // each, which sums to 99.9999, so 0.0001 is added and the last non-zero
                        // row becomes 33.3334.
                        percent = MathExt.Round(100 - percentSum, 4);
                        // A leftover of 100 means the shares sum to zero, as when every account is
                        // 0; the target row is then set to "0" rather than receiving 100.
                        if (percent == 100)
                        {
                            dtDL.Rows[startIndex + lastNonZeroIndex]["Percentages"] = "0";
                        }
                        else if (percent != 0)
                        {
                            decimal current = Convert.ToDecimal(dtDL.Rows[startIndex + lastNonZeroIndex]["Percentages"]);
                            dtDL.Rows[startIndex + lastNonZeroIndex]["Percentages"] = (current + percent).ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds amount under key, then cell IID, then column IID, creating each level on first use,
        /// so repeated calls for the same key, cell and column add up.
        /// </summary>
        private static void AddColumnTotal(Dictionary<string, Dictionary<Guid, Dictionary<Guid, decimal>>> cell_ColumnData, string key, BudgetCell cell, BudgetColumn column, decimal amount)
        {
            Dictionary<Guid, Dictionary<Guid, decimal>> cellData;
            if (!cell_ColumnData.TryGetValue(key, out cellData))
            {
                cellData = new Dictionary<Guid, Dictionary<Guid, decimal>>();
                cell_ColumnData.Add(key, cellData);
            }

            Dictionary<Guid, decimal> columnData;
            if (!cellData.TryGetValue(cell.IID, out columnData))
            {
                columnData = new Dictionary<Guid, decimal>();
                cellData.Add(cell.IID, columnData);
            }

            if (columnData.ContainsKey(column.IID))
            {
                columnData[column.IID] += amount;
            }
            else
            {
                columnData.Add(column.IID, amount);
            }
        }

        /// <summary>
        /// Doubles single quotes for a DataTable filter literal, for example "A'B" becomes "A''B";
        /// null becomes an empty string.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            return (value ?? "").Replace("'", "''");
        }
    }
}
