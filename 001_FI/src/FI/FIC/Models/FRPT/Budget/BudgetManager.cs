/*
 * Builds a budget's structure and data by copying either another budget or a financial report,
 * then stores the result with a delete-and-replace save. Copying from a budget loads the source,
 * gives its columns, cells, accounts and language rows new Guids, and records each old-to-new id
 * pair in a map. That map is then used to re-point allocation rows, YTD configs and data entries,
 * and rows whose ids do not map are dropped. Copying from a report builds thirteen columns plus a
 * YTD column, turns each accepted row into a cell whose accounts share 100 percent, and can derive
 * data entries. Both paths end in SaveBudgetAndReplaceData, which writes structure and data
 * entries in two separate transactions.
 */
using Zenlanix.Data;
using FrsClient = FI.FIC.FrsCalculator.FRPTService;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using FI.FIC;
using FI.FIC.Contracts.DataObjects.FRS;

namespace FI.FIC.Models.FRPT.Budget
{
    /// <summary>
    /// 改成预算报表保存结构和数据逻辑
    /// </summary>
    public partial class BudgetManager
    {
        /// <summary>
        /// Copies budget selectBudgetIID into the identity of budget, moving dated columns to
        /// budgetYear and, when copyData is true, scaling copied figures by weightedValue. The
        /// source object from GetBudgetByIID is changed in place, saved, and returned.
        /// </summary>
        private BudgetInfo CopyBudgetStructAndData(BudgetInfo budget, Guid selectBudgetIID, decimal weightedValue, bool copyData, int budgetYear)
        {
            // The loaded source becomes the result. Its own id, name, version, lock, ledger, audit
            // and language fields are overwritten from budget, so the saved copy keeps the
            // target's identity and the source's layout.
            BudgetInfo retValue = this.GetBudgetByIID(selectBudgetIID.ToString());
            retValue.IID = budget.IID;
            retValue.BudgetName = budget.BudgetName;
            retValue.BudgetVersion = budget.BudgetVersion;
            retValue.Locked = budget.Locked;
            retValue.LockPassword = budget.LockPassword;
            retValue.LockTime = budget.LockTime;
            retValue.LockUser = budget.LockUser;
            retValue.LedgerID = budget.LedgerID;
            retValue.CreateTime = budget.CreateTime;
            retValue.ModifyTime = budget.ModifyTime;
            retValue.CreateUser = budget.CreateUser;
            retValue.ModifyUser = budget.ModifyUser;
            retValue.Languages = budget.Languages;
            // Both GL fields are cleared, so the copy never carries the source's GL settings.
            retValue.ActualGL = string.Empty;
            retValue.ForecastGL = string.Empty;

            // guidMapper holds old-to-new ids for columns and cells together, so an id must not
            // appear as both a column and a cell, or Add throws. staticClumnMapper holds only
            // static columns and is used later to keep their data entries unweighted.
            Dictionary<Guid, Guid> guidMapper = new Dictionary<Guid, Guid>();
            Dictionary<Guid, Guid> staticClumnMapper = new Dictionary<Guid, Guid>();
            //替换列
            foreach (BudgetColumn col in retValue.Columns)
            {
                col.BudgetIID = budget.IID;
                Guid newColID = Guid.NewGuid();

                // Only non-static columns move to the target ledger and year. Static columns keep
                // their BaseMonth.
                if (!col.IsStaticColumn)
                {
                    col.LedgerID = budget.LedgerID;
                    int year, month;
                    BudgetCalculator.GetColumnDate(col.BaseMonth, out year, out month);
                    if (budgetYear != year)
                    {
                        // The month is kept and the year is replaced: month 3 with budgetYear 2025
                        // gives 2025*100+3 = 202503. Columns already in budgetYear are left as
                        // they are.
                        col.BaseMonth = budgetYear * 100 + month;
                    }
                }
                else
                {
                    staticClumnMapper.Add(col.IID, newColID);
                }
                // The mapping has to be recorded before the next line overwrites col.IID, because
                // later steps look up the old id.
                guidMapper.Add(col.IID, newColID);
                col.IID = newColID;
                // Every copied column is reset to IsActual 0, whatever it was in the source.
                col.IsActual = 0;
                foreach (BudgetColumnLanguage lang in col.Languages)
                {
                    lang.BudgetIID = budget.IID;
                    lang.BudgetColumnIID = newColID;
                }
            }

            //复制表格
            foreach (BudgetCell cell in retValue.Cells)
            {
                cell.BudgetIID = budget.IID;
                Guid newCellID = Guid.NewGuid();
                guidMapper.Add(cell.IID, newCellID);
                cell.IID = newCellID;
                // When copyData is false, the entered text is blanked on the cell and on each of
                // its language rows, which leaves the layout without content.
                if (!copyData)
                {
                    cell.EnterText = string.Empty;
                }
                foreach (BudgetCellLanguage cellLang in cell.Languages)
                {
                    cellLang.BudgetIID = budget.IID;
                    cellLang.BudgetCellIID = newCellID;
                    if (!copyData)
                    {
                        cellLang.EnterText = string.Empty;
                    }
                }
                // Accounts are re-keyed only when CellHasAccount approves the cell. They get fresh
                // ids and point at the new cell.
                if (CellHasAccount(cell))
                {
                    foreach (var acc in cell.Accounts)
                    {
                        acc.IID = Guid.NewGuid();
                        acc.BudgetIID = budget.IID;
                        acc.BudgetCellIID = newCellID;
                    }
                }
            }

            //复制分配表
            List<BudgetDepAndLocAccount> dlAccounts = GetDepAndLocAccounts(selectBudgetIID);
            // Allocation rows are read again for the source budget and re-pointed to the new
            // cells. A cell id that is not in guidMapper makes TryGetValue output Guid.Empty, so
            // such a row is removed by the filter below.
            foreach (BudgetDepAndLocAccount item in dlAccounts)
            {
                item.BudgetIID = budget.IID;
                Guid newGuid = Guid.Empty;
                guidMapper.TryGetValue(item.BudgetCellIID, out newGuid);
                // The first four characters are read as a year and replaced with budgetYear. For
                // example, "202403" with budgetYear 2025 becomes "202503".
                item.AYM = item.AYM.Replace(item.AYM.Substring(0, 4), budgetYear.ToString());
                item.BudgetCellIID = newGuid;
            }

            //清理分配表
            dlAccounts = dlAccounts.Where(m => !m.BudgetCellIID.Equals(Guid.Empty)).ToList();
            // Allocation rows are saved here, before SaveBudgetAndReplaceData runs for the budget
            // itself.
            SaveDepAndLocAccounts(budget.IID, dlAccounts);

            //复制YTD配置
            List<BudgetDepAndLocYTDConfig> dlYTDConfigs = GetDepAndLocYTDConfigs(selectBudgetIID);
            // A YTD config needs both its cell and its column to map. If either one misses, it
            // becomes Guid.Empty and the whole config is filtered out before saving.
            foreach (BudgetDepAndLocYTDConfig item in dlYTDConfigs)
            {
                item.BudgetIID = budget.IID;
                Guid newCellGuid = Guid.Empty;
                guidMapper.TryGetValue(item.BudgetCellIID, out newCellGuid);
                item.BudgetCellIID = newCellGuid;
                Guid newColGuid = Guid.Empty;
                guidMapper.TryGetValue(item.BudgetColumnIID, out newColGuid);
                item.BudgetColumnIID = newColGuid;
            }

            //清理YTD配置
            dlYTDConfigs = dlYTDConfigs.Where(m => !m.BudgetCellIID.Equals(Guid.Empty) && !m.BudgetColumnIID.Equals(Guid.Empty)).ToList();
            SaveDepAndLocYTDConfigs(budget.IID, dlYTDConfigs);

            //复制数据entry
            if (copyData)
            {
                // Each source entry gets a new IID and the target budget id. Only entries whose
                // column and then cell both map are remapped and marked CanSave, and
                // SaveBudgetData writes only marked entries.
                List<BudgetDataEntry> dataentrys = FICUtility.ExecuteEntitysByDataTable<BudgetDataEntry>(this.GetBudgetDataEntrys(selectBudgetIID));
                foreach (var e in dataentrys)
                {
                    e.IID = Guid.NewGuid();
                    e.BudgetIID = budget.IID;

                    Guid newTempGuid;
                    // The original column id is kept here because the line after a successful
                    // lookup overwrites BudgetColumnIID, and staticClumnMapper is keyed by the old
                    // ids.
                    var tempColGuid = e.BudgetColumnIID;
                    if (guidMapper.TryGetValue(e.BudgetColumnIID, out newTempGuid))
                    {
                        //col guid替换成功
                        e.BudgetColumnIID = newTempGuid;
                        if (guidMapper.TryGetValue(e.BudgetCellIID, out newTempGuid))
                        {
                            //cell guid替换成功
                            e.BudgetCellIID = newTempGuid;

                            // Entries in static columns keep their year and are multiplied by 1.
                            // All other entries take budgetYear and are scaled: 1000 with
                            // weightedValue 1.05 gives 1050. Both results pass through
                            // MathExt.Round with 4 as its second argument.
                            if (staticClumnMapper.TryGetValue(tempColGuid, out newTempGuid))
                            {
                                e.BudgetData = MathExt.Round(e.BudgetData * 1, 4);
                            }
                            else
                            {
                                e.BudgetYear = budgetYear;
                                e.BudgetData = MathExt.Round(e.BudgetData * weightedValue, 4);
                            }

                            //可以保存
                            e.CanSave = true;
                        }
                    }
                }

                // DataEntries is set only when copyData is true, so otherwise it keeps whatever
                // GetBudgetByIID loaded.
                retValue.DataEntries = dataentrys;
            }

            // SaveBudgetAndReplaceData calls EncryptBudgetLockPassword on this same object before
            // writing, and the second DecryptBudgetLockPassword runs after that save, before the
            // object is returned to the caller.
            DecryptBudgetLockPassword(retValue);
            SaveBudgetAndReplaceData(retValue);
            DecryptBudgetLockPassword(retValue);
            return retValue;
        }

        /// <summary>
        /// 保存预算的结构信息和数据信息，保存信息前会删除预算的原有信息。（如果保存失败会回滚数据）
        /// </summary>
        public void SaveBudgetAndReplaceData(BudgetInfo budget)
        {
            if (budget == null)
            {
                throw new ArgumentNullException("budget");
            }
            // The bulk-copy tables and the fixed-entry SQL are built from budget before any
            // transaction opens and before the lock password is encrypted below.
            List<DataTable> bulkCopyTables = this.GetSaveBudgetBulkCopyTables(budget);
            string fixedEntrySQL = this.GetUpdateFixedEntrySql(budget);
            // The outer transaction covers the structure tables. A second transaction, opened
            // inside it, covers the data entries.
            using (FIDbTransaction tran = FrsClient.BeginDbTransaction())
            {
                //执行删除脚本
                try
                {
                    // Encryption changes the passed object itself, which is why callers run
                    // DecryptBudgetLockPassword after this method returns.
                    this.EncryptBudgetLockPassword(budget);
                    // The modify scripts run first, then the allocation and YTD scripts, then the
                    // budget row. Only after that are the bulk-copy tables inserted, all on the
                    // same transaction.
                    FrsClient.ExecSQL(this.GetModifyBudgetSQLs(budget.IID), tran);
                    FrsClient.ExecSQL(this.GetModifyBudgetDepAndLocAccountSQL(budget), tran);
                    FrsClient.ExecSQL(this.GetModifyBudgetDepAndLocYTDConfigSQL(budget), tran);
                    SaveBudgetIntoDB(budget, tran);

                    // The larger timeout is set just before the bulk inserts, which can be large
                    // for budgets with many cells.
                    tran.CommandTimeout = 300;
                    foreach (DataTable copyTable in bulkCopyTables)
                    {
                        tran.BulkCopy(copyTable, copyTable.TableName);
                    }

                    // Inside the data transaction, the fixed entries are saved, every existing
                    // entry of the budget is deleted (deleteAll true), and the new entries are
                    // inserted. This transaction commits before the outer one does.
                    using (FIDbTransaction dataTran = FrsClient.BeginDataDbTransaction())
                    {
                        try
                        {
                            this.SaveBudgetFixedEntryIntoDB(fixedEntrySQL, dataTran);
                            this.DeleteBudgetDataEntrys(budget.IID, dataTran, true, null, null);
                            this.SaveBudgetData(budget.DataEntries, dataTran);
                            dataTran.Commit();
                        }
                        catch (Exception ex)
                        {
                            // Any failure rolls back the data transaction and rethrows. The outer
                            // catch then rolls back the structure transaction too.
                            dataTran.Rollback();
                            throw ex;
                        }
                        finally
                        {
                            // The data connection is closed whether the inner block succeeds or
                            // fails.
                            dataTran.Connection.Close();
                        }
                    }
                    tran.Commit();
                    return;
                }
                catch
                {
                    // Every exception from the structure steps or from the inner block lands here.
                    // The structure work is rolled back and the same exception is rethrown to the
                    // caller.
                    tran.Rollback();
                    throw;
                }
                finally
                {
                    tran.Connection.Close();
                }
            }
        }


        /// <summary>
        /// Deletes either every entry of the budget or only one department-and-location pair. With
        /// deleteAll false, it does nothing unless both depId and locId are non-empty. The values
        /// go in as {0}-style arguments to ExecSQL, not as text joined into the SQL.
        /// </summary>
        private void DeleteBudgetDataEntrys(Guid budgetIID, FIDbTransaction tran, bool deleteAll, string depId, string locId)
        {
            //删除全部数据
            if (deleteAll)
            {
                FrsClient.ExecSQL("delete from BudgetDataEntry where BudgetIID={0}", tran, budgetIID);
                return;
            }
            if (string.IsNullOrEmpty(depId) || string.IsNullOrEmpty(locId))
            {
                return;
            }
            //删除指定的部门+地点
            FrsClient.ExecSQL("delete from BudgetDataEntry where BudgetDepartment={0} and BudgetLocation={1} and BudgetIID={2}", tran, depId, locId, budgetIID);
        }

        /// <summary>
        /// Bulk inserts the entries that are marked CanSave. A null list does nothing at all, while
        /// a list with no marked entries still bulk copies an empty table.
        /// </summary>
        private void SaveBudgetData(List<BudgetDataEntry> dataEntries, FIDbTransaction tran)
        {
            if (dataEntries != null)
            {
                // The table name is passed to BulkCopy as the destination table. The order of the
                // columns added here must match the order of the values in Rows.Add below.
                DataTable copyTable = new DataTable("BudgetDataEntry");
                copyTable.Columns.Add("IID", typeof(Guid));
                copyTable.Columns.Add("BudgetIID", typeof(Guid));
                copyTable.Columns.Add("BudgetCellIID", typeof(Guid));
                copyTable.Columns.Add("BudgetColumnIID", typeof(Guid));

                copyTable.Columns.Add("BudgetYear", typeof(int));
                copyTable.Columns.Add("BudgetMonth", typeof(int));
                copyTable.Columns.Add("BudgetData", typeof(decimal));

                copyTable.Columns.Add("BudgetLocation", typeof(String));
                copyTable.Columns.Add("BudgetDepartment", typeof(String));
                foreach (var de in dataEntries)
                {
                    //仅保存 已经计算过的实际值
                    if (de.CanSave)
                    {
                        copyTable.Rows.Add(
                        de.IID,
                        de.BudgetIID,
                        de.BudgetCellIID,
                        de.BudgetColumnIID,
                        de.BudgetYear,
                        de.BudgetMonth,
                        de.BudgetData,
                        de.BudgetLocation,
                        de.BudgetDepartment
                        );
                    }
                }
                tran.CommandTimeout = 300;
                tran.BulkCopy(copyTable, copyTable.TableName);
            }
        }

        /// <summary>
        /// Maps report underline styles to budget styles one to one. Any other value becomes None.
        /// </summary>
        private UnderlineType ConvertReportUnderLine(RPTUnderlineType rPTUnderlineType)
        {
            switch (rPTUnderlineType)
            {
                case RPTUnderlineType.None:
                    return UnderlineType.None;
                case RPTUnderlineType.DoubleLine:
                    return UnderlineType.DoubleLine;
                case RPTUnderlineType.SingleLine:
                    return UnderlineType.SingleLine;
                default:
                    return UnderlineType.None;

            }
        }

        /// <summary>
        /// ConstantValue rows become Formula cells, and GetCellFormula gives them a bracketed
        /// constant. SetUp rows, which CopyReportStructAndData also accepts, fall through to
        /// TextData.
        /// </summary>
        private BudgetCellType ConvertReportCell(RPTRowType rPTRowType)
        {
            switch (rPTRowType)
            {
                case RPTRowType.Financial:
                    return BudgetCellType.FinancialData;
                case RPTRowType.EmptyRow:
                    return BudgetCellType.EmptyRow;
                case RPTRowType.BlankRow:
                    return BudgetCellType.BlankRow;
                case RPTRowType.Formula:
                    return BudgetCellType.Formula;
                case RPTRowType.TextData:
                    return BudgetCellType.TextData;
                case RPTRowType.ConstantValue:
                    return BudgetCellType.Formula;
                default:
                    return BudgetCellType.TextData;
            }
        }

        private DigitalFormat ConvertDisplayFormat(RPTDigitalFormat rPTDigitalFormat)
        {
            switch (rPTDigitalFormat)
            {
                case RPTDigitalFormat.Currency:
                    return DigitalFormat.Currency;
                case RPTDigitalFormat.Float:
                    return DigitalFormat.Float;
                case RPTDigitalFormat.Percent:
                    return DigitalFormat.Percent;
                case RPTDigitalFormat.Integer:
                    return DigitalFormat.Integer;
                default:
                    return DigitalFormat.Auto;

            }
        }

        /// <summary>
        /// Formula rows keep their formula. Constant rows get the constant value inside brackets,
        /// so a value of 12.5 gives "[12.5]". All other rows get an empty formula.
        /// </summary>
        private string GetCellFormula(ReportRow cell)
        {
            switch (cell.RowType)
            {
                case RPTRowType.Formula:
                    return cell.Formula;
                case RPTRowType.ConstantValue:
                    return "[" + GetConstValue(cell.ConstID, cell.DepartmentFilter, cell.BranchFilter).ToString() + "]";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Null ids are sent as empty strings, and the single scalar returned by dbo.GetConstValue
        /// is converted with Convert.ToDecimal. A text result that cannot be parsed throws a
        /// FormatException.
        /// </summary>
        protected decimal GetConstValue(string constId, string deptId, string locId)
        {
            return Convert.ToDecimal(FrsClient.GetRC1String("select dbo.GetConstValue({0},{1},{2})", constId ?? string.Empty, deptId ?? string.Empty, locId ?? string.Empty));
        }


        /// <summary>
        /// Only fixed, time and YTD columns are supported. Any other type throws an
        /// ArgumentException with message "BCL039".
        /// </summary>
        private BudgetColumnType ConvertReportColumn(RPTColumnType rPTColumnType)
        {
            switch (rPTColumnType)
            {
                case RPTColumnType.FixedColumn:
                    return BudgetColumnType.FixedColumn;
                case RPTColumnType.TimeColumn:
                    return BudgetColumnType.TimeColumn;
                case RPTColumnType.YTDColumn:
                    return BudgetColumnType.YTDColumn;
                default:
                    throw new ArgumentException("BCL039");
            }
        }
        /// <summary>
        /// Builds a new budget from report rpt: one fixed column, twelve month columns for
        /// budgetYear, and one YTD column, plus a cell for each accepted report row. When copyData
        /// is true, data entries come from GetDataEntrysByReport. The result is saved and returned.
        /// </summary>
        private BudgetInfo CopyReportStructAndData(BudgetInfo budget, Report rpt, FI.FIC.Contracts.DataObjects.FRS.CalcType calcType, decimal weightedValue, bool copyData, int ledgerID, int fiscalPeriod, int budgetYear, FI.FIC.Contracts.DataObjects.FRS.AccountPercent accountPercent)
        {
            int year;
            int month;
            // The year and month from fiscalPeriod are used only as arguments to
            // GetDataEntrysByReport.
            BudgetCalculator.GetColumnDate(fiscalPeriod, out year, out month);
            BudgetInfo retValue = new BudgetInfo
            {
                IID = budget.IID,
                BudgetName = budget.BudgetName,
                BudgetVersion = budget.BudgetVersion,
                LedgerID = budget.LedgerID,
                Languages = budget.Languages,
                CreateTime = budget.CreateTime,
                ModifyTime = budget.ModifyTime,
                Locked = budget.Locked,
                LockPassword = budget.LockPassword,
                LockTime = budget.LockTime,
                LockUser = budget.LockUser,
                CreateUser = budget.CreateUser,
                ModifyUser = budget.ModifyUser,
                Columns = new List<BudgetColumn>(),
                Cells = new List<BudgetCell>(),
                UseABS = budget.UseABS,
                FixedColumns = rpt.FixedCols,
                FixedRows = rpt.FixedRows
            };

            // Maps each new cell id to the FullAccount values of its accounts. Cells without
            // accounts get no entry.
            Dictionary<Guid, List<string>> cellAccMapper = new Dictionary<Guid, List<string>>();
            // Runs thirteen times. i = 0 builds the wide fixed label column. i = 1 to 12 build the
            // month columns, and with budgetYear 2025 their BaseMonth values run from 202501 to
            // 202512 with OrderIndex 2 to 13.
            for (int i = 0; i <= 12; i++)
            {
                Guid colID = Guid.NewGuid();
                BudgetColumn col;
                BudgetColumnLanguage lang;
                if (i == 0)
                {
                    col = new BudgetColumn
                    {
                        BudgetIID = retValue.IID,
                        BaseMonth = 0,
                        ColumnType = BudgetColumnType.FixedColumn,
                        IID = colID,
                        OrderIndex = i + 1,
                        BranchFilter = "",
                        DepartmentFilter = "",
                        Description = "",
                        Digits = rpt.Digits,
                        DisplayFormat = DigitalFormat.Auto,
                        Formula = "",
                        LedgerID = budget.LedgerID,
                        Title = "",
                        Title1 = "",
                        Title2 = "",
                        Title3 = "",
                        Visible = 1,
                        Width = 300,
                        Languages = new List<BudgetColumnLanguage>()
                    };
                    lang = new BudgetColumnLanguage
                    {
                        BudgetColumnIID = colID,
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
                    col = new BudgetColumn
                    {
                        BudgetIID = retValue.IID,
                        BaseMonth = budgetYear * 100 + i,
                        ColumnType = BudgetColumnType.TimeColumn,
                        IID = colID,
                        OrderIndex = i + 1,
                        BranchFilter = "",
                        DepartmentFilter = "",
                        Description = "",
                        Digits = rpt.Digits,
                        DisplayFormat = DigitalFormat.Currency,
                        Formula = "",
                        LedgerID = budget.LedgerID,
                        Title = "",
                        Title1 = "Department: @Department",
                        Title2 = "Location: @Location",
                        Title3 = "@Month @Year",
                        Visible = 1,
                        Width = 150,
                        Languages = new List<BudgetColumnLanguage>()
                    };
                    lang = new BudgetColumnLanguage
                    {
                        BudgetColumnIID = colID,
                        BudgetIID = budget.IID,
                        Description = "",
                        LanguageCode = "en-us",
                        Title = "",
                        Title1 = "Department: @Department",
                        Title2 = "Location: @Location",
                        Title3 = "@Month @Year"
                    };
                }
                col.Languages.Add(lang);
                retValue.Columns.Add(col);
            }

            // The YTD column takes OrderIndex 14, right after the twelfth month column, and its
            // BaseMonth is 0.
            Guid ytdColId = Guid.NewGuid();
            //创建YTD列
            BudgetColumn ytdCol = new BudgetColumn
            {
                BaseMonth = 0,
                BudgetIID = retValue.IID,
                ColumnType = BudgetColumnType.YTDColumn,
                IID = ytdColId,
                OrderIndex = 14,
                BranchFilter = "",
                DepartmentFilter = "",
                Description = "",
                Digits = rpt.Digits,
                DisplayFormat = DigitalFormat.Currency,
                Formula = "",
                LedgerID = budget.LedgerID,
                Title = "YTD",
                Visible = 1,
                Width = 150,
                Languages = new List<BudgetColumnLanguage>()
            };
            BudgetColumnLanguage ytdColLang = new BudgetColumnLanguage
            {
                BudgetColumnIID = ytdColId,
                BudgetIID = budget.IID,
                Description = "",
                LanguageCode = "en-us",
                Title = "YTD",
                Title1 = "",
                Title2 = "",
                Title3 = ""
            };
            ytdCol.Languages.Add(ytdColLang);
            retValue.Columns.Add(ytdCol);


            foreach (ReportRow row in rpt.Rows)
            {
                // Only these row types become cells. Rows of any other type are skipped and have
                // no cell in the budget.
                if (row.RowType == RPTRowType.Financial || row.RowType == RPTRowType.TextData || row.RowType == RPTRowType.EmptyRow || row.RowType == RPTRowType.Formula || row.RowType == RPTRowType.BlankRow || row.RowType == RPTRowType.ConstantValue || row.RowType == RPTRowType.SetUp)
                {
                    //添加预算行
                    Guid cellId = Guid.NewGuid();
                    BudgetCell cell = new BudgetCell
                    {
                        IID = cellId,
                        Bold = row.Bold ? 1 : 0,
                        BranchFilter = (row.RowType == RPTRowType.Financial) ? row.BranchFilter : "",
                        DepartmentFilter = (row.RowType == RPTRowType.Financial) ? row.DepartmentFilter : "",
                        BudgetIID = budget.IID,
                        CellType = ConvertReportCell(row.RowType),
                        Description = row.Description,
                        DisplayFormat = ConvertDisplayFormat(row.DisplayFormat),
                        Formula = GetCellFormula(row),
                        Indent = row.Indent,
                        IsNegative = row.Negative ? 1 : 0,
                        Level = row.Level,
                        OrderIndex = row.OrderIndex,
                        FixedFilter = "",
                        Ratio = row.Ratio,
                        ShowMoneySymbol = row.ShowMoneySymbol ? 1 : 0,
                        Visible = row.Visible ? 1 : 0,
                        UnderLine = ConvertReportUnderLine(row.Underling)
                    };

                    // One language row is added per entry in row.Resources, using the resource's
                    // description and language id.
                    cell.Languages = new List<BudgetCellLanguage>();
                    foreach (KeyValuePair<string, ReportRowRes> cellRes in row.Resources)
                    {
                        BudgetCellLanguage cellLang = new BudgetCellLanguage
                        {
                            BudgetCellIID = cellId,
                            BudgetIID = budget.IID,
                            Description = cellRes.Value.Description,
                            LanguageCode = cellRes.Value.LGID,
                            IID = Guid.NewGuid()
                        };
                        cell.Languages.Add(cellLang);
                    }

                    cell.Accounts = new List<BudgetAccount>();

                    // Accounts matching the row's filters share 100 percent evenly. With 3
                    // accounts, baseValue is 33.3333, the first two add up to 66.6666, and the
                    // last one gets 100 - 66.6666 = 33.3334, so the total is exactly 100.
                    DataTable accountTable = GetAllCellAccount(row.AccountFilters, ledgerID);
                    if (accountTable.Rows.Count > 0)
                    {
                        decimal baseValue = MathExt.Round(100 / (Convert.ToDecimal(accountTable.Rows.Count)), 4);

                        decimal currPercentage = decimal.Zero;
                        List<string> fullAccounts = new List<string>();
                        foreach (DataRow dr in accountTable.Rows)
                        {
                            // With a single account, row 0 is also the last row, so it gets 100 -
                            // 0 = 100.
                            if (accountTable.Rows.IndexOf(dr) == accountTable.Rows.Count - 1)
                            {
                                //如果是最后一行，百分比等于100-之前的百分比,修正浮点小数，保持百分比100
                                baseValue = 100 - currPercentage;
                            }
                            else
                            {
                                currPercentage = currPercentage + baseValue;
                            }

                            BudgetAccount account = new BudgetAccount
                            {
                                Account = dr["Account"].ToString(),
                                BudgetCellIID = cellId,
                                BudgetIID = budget.IID,
                                FullAccount = dr["FullAccount"].ToString(),
                                IID = Guid.NewGuid(),
                                SubAccount = dr["SubAccount"].ToString(),
                                Percentages = baseValue.ToString()
                            };
                            fullAccounts.Add(account.FullAccount);
                            cell.Accounts.Add(account);
                        }
                        // The cell id is a new Guid, so Add never finds a duplicate key. Cells
                        // with no matching accounts are left out of the map.
                        cellAccMapper.Add(cell.IID, fullAccounts);
                    }
                    retValue.Cells.Add(cell);
                }
            }

            if (copyData)
            {
                retValue.DataEntries = this.GetDataEntrysByReport(retValue, cellAccMapper, calcType, budget.IID, weightedValue, ledgerID, year, month, accountPercent);
            }

            // This save starts by encrypting the lock password on retValue, and the
            // DecryptBudgetLockPassword call after it runs before the object is returned.
            SaveBudgetAndReplaceData(retValue);
            DecryptBudgetLockPassword(retValue);
            return retValue;
        }



        /// <summary>
        /// Keeps each item of preLoadList that equals an item of loadList, ignoring case, and keeps
        /// the casing from preLoadList. Nothing stops the inner loop after a match, so duplicates
        /// in loadList add the same item more than once.
        /// </summary>
        private string GetPreLoadFilterString(List<string> preLoadList, List<string> loadList)
        {
            List<string> sqlArray = new List<string>();
            foreach (string preLoadAcc in preLoadList)
            {
                foreach (string loadAcc in loadList)
                {
                    if (preLoadAcc.Equals(loadAcc, StringComparison.OrdinalIgnoreCase))
                    {
                        sqlArray.Add(preLoadAcc);
                    }
                }
            }
            return GetListSQL(sqlArray);
        }

        /// <summary>
        /// Returns "ALL" when both lists are empty, and the list SQL of whichever list is non-empty
        /// when only one is. When both have items, it returns their case-insensitive intersection,
        /// or null if they share nothing. For example, column ["1001","2001"] with cell
        /// ["2001","3001"] gives ["2001"].
        /// </summary>
        private string GetFilterByColumnAndCell(List<string> column, List<string> cell)
        {
            if (column.Count > 0)
            {
                if (cell.Count > 0)
                {
                    //如果行和列同时存在值，则两个值进行匹配（就是取两个列表的交集）
                    List<string> listArray = new List<string>();
                    foreach (string preLoadAcc in column)
                    {
                        foreach (string loadAcc in cell)
                        {
                            if (preLoadAcc.Equals(loadAcc, StringComparison.OrdinalIgnoreCase))
                            {
                                // The cell list's spelling is kept, and break adds each column
                                // item at most once even if cell has duplicates.
                                listArray.Add(loadAcc);
                                break;
                            }
                        }
                    }
                    if (listArray.Count == 0)
                    {
                        //不存在节点的交集，该行不显示任何结果
                        return null;
                    }
                    return GetListSQL(listArray);
                }
                else
                {
                    return GetListSQL(column);
                }
            }
            else if (cell.Count > 0)
            {
                return GetListSQL(cell);
            }
            else
            {
                return "ALL";
            }
        }

        /// <summary>
        /// Works through the same four cases as GetFilterByColumnAndCell, but returns a plain
        /// comma-joined string instead of list SQL. An empty intersection gives "" instead of null.
        /// For example, column ["A","b"] with cell ["B"] gives "B".
        /// </summary>
        private string GetFilterByLoad(List<string> column, List<string> cell)
        {
            if (column.Count > 0)
            {
                if (cell.Count > 0)
                {
                    //如果行和列同时存在值，则两个值进行匹配（就是取两个列表的交集）
                    List<string> listArray = new List<string>();
                    foreach (string preLoadAcc in column)
                    {
                        foreach (string loadAcc in cell)
                        {
                            if (preLoadAcc.Equals(loadAcc, StringComparison.OrdinalIgnoreCase))
                            {
                                listArray.Add(loadAcc);
                                break;
                            }
                        }
                    }
                    if (listArray.Count == 0)
                    {
                        //不存在节点的交集，该行不显示任何结果
                        return "";
                    }
                    return string.Join(",", listArray.ToArray());
                }
                else
                {
                    return string.Join(",", column.ToArray());
                }
            }
            else if (cell.Count > 0)
            {
                return string.Join(",", cell.ToArray());
            }
            else
            {
                return "ALL";
            }
        }
    }
}
