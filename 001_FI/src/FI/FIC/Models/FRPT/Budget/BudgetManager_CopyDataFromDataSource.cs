/*
 * Rebuilds a budget's stored data entries from an external data source table. For each column and
 * each Data or FormulaMask cell, it queries the source table, filtered by department, location and
 * account, and adds the returned MTD amounts into a dictionary keyed by department, location,
 * column and cell. Along the way it fills allocation tables (per account, per region and per data
 * column), which it bulk-inserts after deleting the budget's old rows. Ten worker threads then
 * take the collected department|location pairs, recompute the budget for each pair with
 * BudgetCalculator, and overwrite data cells with the summed amounts or formula results. The rows
 * they collect are bulk-copied in one final transaction.
 */
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.FrsCalculator;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;

namespace FI.FIC.Models.FRPT.Budget
{
    public partial class BudgetManager
    {
        /// <summary>
        /// data source embed
        /// </summary>
        private void CopyDataFromDataSource(int dataSourceID, CalcType calcType, BudgetInfo budget, decimal weightedValue, int fiscalPeriod, string deps, string locs, AccountPercent accountPercent)
        {
            #region BaseMonth

            // fiscalPeriod is turned into startYear/startMonth here; each cell query later gets
            // these together with the column's own base year and month.
            int startMonth;
            int startYear;
            BudgetCalculator.GetColumnDate(fiscalPeriod, out startYear, out startMonth);

            #endregion BaseMonth

            string dsTableName = GetDataSourceTableName(dataSourceID);
            // The table name is checked before anything is deleted, so a missing or unusable data
            // source throws with code BCL060 and leaves the stored entries untouched.
            if (string.IsNullOrEmpty(dsTableName) || !CanUseData(dsTableName))
            {
                throw new ArgumentException("BCL060");
            }

            // Existing entries are cleared in memory and in storage first. Any later early exit,
            // such as a null Columns list, leaves the budget with no entries.
            budget.DataEntries = new List<BudgetDataEntry>();
            DeleteBudgetDataEntrys(budget.IID);

            // Holds the summed amount for each GetDicKey(dep, loc, column, cell) key, and
            // _depAndLocKeys holds each "dep|loc" pair seen in query results. The worker threads
            // read both later.
            var _colMonthData = new Dictionary<string, decimal>();
            var _depAndLocKeys = new List<string>();

            #region BudgetDataEntry Data.

            if (budget.Columns == null)
            {
                return;
            }

            var _DepList = new List<string>();
            var _LocList = new List<string>();

            // Both trees are loaded once here and also handed to every BudgetCalculator in the
            // worker threads.
            DLTreeNode department = DLTreeNode.LoadFromDataTable(FRPTService.GetAllDepartment());
            DLTreeNode location = DLTreeNode.LoadFromDataTable(FRPTService.GetAllLocation());

            // All calculation and all table writes happen only when both deps and locs are
            // non-empty. Otherwise _depAndLocKeys stays empty, the workers find nothing to pop and
            // no entries are written.
            if (!string.IsNullOrEmpty(deps) && !string.IsNullOrEmpty(locs))
            {
                // FindChildLinkedNodes fills _DepList and _LocList from the comma-separated roots.
                // These lists bound every department and location that is queried or allocated
                // below.
                department.FindChildLinkedNodes(deps.Split(',').ToList(), ref _DepList);
                location.FindChildLinkedNodes(locs.Split(',').ToList(), ref _LocList);

                DataTable dtDL = InitBudgetDepAndLocAccount();    // BudgetDepAndLocAccount 表结构（批量插入用）
                DataTable dtDLR = InitBudgetDepAndLocRegion();    // 区域配置表结构（批量插入用）
                DataTable dtYTDConfig = InitBudgetDepAndLocYTDConfig();    // BudgetDepAndLocYTDConfig 表结构（批量插入用）

                // If any column is of type UD, per-column YTD percentages are gathered in
                // ytdValues for every non-static column and written to dtYTDConfig at the end.
                bool needCalcEven = budget.Columns.Any(m => m.ColumnType == BudgetColumnType.UD);//是否计算以均值为计算基础的科目

                Dictionary<string, Dictionary<Guid, Dictionary<Guid, decimal>>> ytdValues = new Dictionary<string, Dictionary<Guid, Dictionary<Guid, decimal>>>();//以均值为计算基础的科目--临时用于缓存数据
                // The BudgetRegion license flag decides whether location-region maps are loaded
                // and whether region percentages are computed and stored. When it is off,
                // locRegion and locRegionParent stay null.
                bool budgetRegionMngment = FRSLicense.BudgetRegion;
                Dictionary<string, List<string>> locRegion = null;
                Dictionary<string, List<string>> locRegionParent = null;
                if (budgetRegionMngment)
                {
                    locRegion = DepartmentAndLocationManager.GetLocationRegion();
                    locRegionParent = DepartmentAndLocationManager.GetLocationRegionParent();
                }

                // Keyed by GetDicKey(dep, region key, column, cell); each value maps a source
                // location to its summed amount. The allocation step below splits these keys on
                // '|' into exactly these four parts.
                Dictionary<string, Dictionary<string, decimal>> Percents = new Dictionary<string, Dictionary<string, decimal>>();

                foreach (var column in budget.Columns)
                {
                    // Columns with NeedCalcColumn false are skipped entirely: no query, no
                    // dictionary data and no allocation rows.
                    if (!column.NeedCalcColumn) continue;
                    List<string> depIIDs;
                    List<string> locIIDs;
                    CalcDepartmentAndLocationFilter(column.DepartmentFilter, column.BranchFilter, out depIIDs, out locIIDs, department, location);

                    foreach (var cell in budget.Cells)
                    {
                        // Only Data and FormulaMask cells take part; other cell types are never
                        // queried.
                        if (!(cell.CellType == BudgetCellType.Data || cell.CellType == BudgetCellType.FormulaMask))
                        {
                            continue;
                        }
                        List<string> cellDepIIDs;
                        List<string> cellLocIIDs;
                        CalcDepartmentAndLocationFilter(cell.DepartmentFilter, cell.BranchFilter, out cellDepIIDs, out cellLocIIDs, department, location);

                        // The column and cell filters are combined, then narrowed to the preloaded
                        // department list. An empty result means this cell has no department in
                        // scope, so it is skipped without a query.
                        string cellDepIIDsStr = GetFilterByLoad(depIIDs, cellDepIIDs);
                        cellDepIIDsStr = GetPreLoadFilterString(_DepList, cellDepIIDsStr.Split(',').ToList());
                        if (string.IsNullOrEmpty(cellDepIIDsStr)) continue;
                        string cellLocIIDsStr = GetFilterByLoad(locIIDs, cellLocIIDs);
                        cellLocIIDsStr = GetPreLoadFilterString(_LocList, cellLocIIDsStr.Split(',').ToList());
                        if (string.IsNullOrEmpty(cellLocIIDsStr)) continue;

                        string depFilter;
                        // The string "ALL", in any case, means no department restriction, so no IN
                        // clause is appended. Otherwise the comma-separated IDs are placed
                        // directly inside the SQL IN list.
                        if (cellDepIIDsStr.Equals("ALL", StringComparison.OrdinalIgnoreCase))
                        {
                            depFilter = "";
                        }
                        else
                        {
                            depFilter = $" AND DepartmentID IN ({cellDepIIDsStr})";
                        }
                        string locFilter;
                        if (cellLocIIDsStr.Equals("ALL", StringComparison.OrdinalIgnoreCase))
                        {
                            locFilter = "";
                        }
                        else
                        {
                            locFilter = $" AND LocationID IN ({cellLocIIDsStr})";
                        }

                        #region BaseMonth

                        int YYYY;
                        int MM;

                        // The column's BaseMonth is converted to a year and month, which
                        // CreateDataSql uses together with the budget-wide start date.
                        BudgetCalculator.GetColumnDate(column.BaseMonth, out YYYY, out MM);

                        #endregion BaseMonth

                        // A cell whose accounts yield no SQL fragment is skipped. This also keeps
                        // CalcEven from running on it.
                        var accounts = GetCellAccountSQL(cell.Accounts);
                        if (string.IsNullOrEmpty(accounts))
                        {
                            continue;
                        }
                        var dataSQL = CreateDataSql(calcType, startYear, YYYY, MM, startMonth, accounts, dsTableName, depFilter, locFilter, column);
                        if (dataSQL == null) continue;

                        var dtData = FRPTService.GetDatatableFromData(dataSQL);

                        // An empty or null result skips the cell completely, including the
                        // historical and even allocation for its department/location pairs.
                        if (dtData == null || dtData.Rows.Count <= 0) continue;

                        // && binds tighter than ||, so this covers Data cells in any column and
                        // FormulaMask cells only in static columns.
                        if (cell.CellType == BudgetCellType.Data || column.IsStaticColumn && cell.CellType == BudgetCellType.FormulaMask)
                        {
                            int multiplier = 1;
                            foreach (DataRow dr in dtData.Rows)
                            {
                                var loc = dr["LocationID"].ToString();
                                var dep = dr["DepartmentID"].ToString();
                                var dataKey = GetDicKey(dep, loc, column.IID.ToString(), cell.IID.ToString());
                                decimal data;
                                // Static columns keep the raw MTD; the others are scaled by
                                // weightedValue. Both are rounded to 4 places, e.g. MTD 1000 with
                                // weightedValue 1.05 gives 1050.0000.
                                if (column.IsStaticColumn)
                                {
                                    data = MathExt.Round(Convert.ToDecimal(dr["MTD"]) * decimal.One * multiplier, 4);
                                }
                                else
                                {
                                    data = MathExt.Round(Convert.ToDecimal(dr["MTD"]) * weightedValue * multiplier, 4);
                                }
                                // For every locRegion entry whose list contains this row's
                                // location, the amount is added under a key with that entry's key
                                // in the location slot. The amount is then summed per source
                                // location in the inner dictionary.
                                if (budgetRegionMngment && locRegion != null)
                                {
                                    foreach (KeyValuePair<string, List<string>> par in locRegion)
                                    {
                                        //par---key:原始子区域ID;value：原始子区域所有父区域ID集合
                                        if (par.Value.Contains(loc))
                                        {
                                            string ytdKey = GetDicKey(dep, par.Key, column.IID.ToString(), cell.IID.ToString());//parent表示父区域
                                            if (!Percents.ContainsKey(ytdKey))
                                            {
                                                Dictionary<string, decimal> ph1 = new Dictionary<string, decimal>();
                                                ph1.Add(loc, data);
                                                Percents.Add(ytdKey, ph1);
                                            }
                                            else
                                            {
                                                if (Percents[ytdKey].ContainsKey(loc))
                                                {
                                                    Percents[ytdKey][loc] = Percents[ytdKey][loc] + data;
                                                }
                                                else
                                                {
                                                    Percents[ytdKey].Add(loc, data);
                                                }
                                            }
                                        }
                                    }
                                }
                                // Several rows or cells can map to the same key, so amounts are
                                // added rather than replaced.
                                if (_colMonthData.ContainsKey(dataKey))
                                {
                                    _colMonthData[dataKey] += data;
                                }
                                else
                                {
                                    _colMonthData.Add(dataKey, data);
                                }
                                var degandloc = dep + "|" + loc;
                                if (!_depAndLocKeys.Contains(degandloc))
                                {
                                    _depAndLocKeys.Add(degandloc);
                                }
                            }
                        }
                        // Allocation rows are built only for non-static columns. They use the
                        // cell's own department and location filters, not the combined ones, and
                        // each pair is kept only if it appears in the preloaded lists.
                        if (!column.IsStaticColumn)
                        {
                            foreach (var dep in cellDepIIDs)
                            {
                                if (!_DepList.Exists(t => t.Equals(dep, StringComparison.OrdinalIgnoreCase))) continue;
                                foreach (var loc in cellLocIIDs)
                                {
                                    if (!_LocList.Exists(t => t.Equals(loc, StringComparison.OrdinalIgnoreCase))) continue;
                                    // When accountPercent is Even and some column is UD, both
                                    // branches run: CalcHistoricalOrYtd fills ytdValues and
                                    // CalcEven writes even rows.
                                    if (accountPercent == AccountPercent.Historical || needCalcEven)  //计算历史比例
                                    {

                                        CalcHistoricalOrYtd(accountPercent, dtDL, needCalcEven, ytdValues, column, cell, dtData, dep, loc, locRegionParent);
                                    }
                                    if (accountPercent == AccountPercent.Even)// 均值计算
                                    {
                                        CalcEven(dtDL, column, cell, dep, loc);
                                    }
                                }
                            }
                        }
                    }
                }

                #region 计算区域分配比例

                // Turns each Percents entry into one percentage row per location listed for its
                // region key. Each share is that location's amount over the entry's total, rounded
                // to 4 places. The last location gets 100 minus the earlier shares unless its own
                // share is exactly 100. For example, amounts 1, 1, 1 give 33.3333, 33.3333 and
                // 33.3334.
                if (budgetRegionMngment && locRegion != null && locRegion.Keys.Count > 0)
                {
                    foreach (var ph2 in Percents)
                    {
                        string departmentID = ph2.Key.Split('|')[0];
                        string parentID = ph2.Key.Split('|')[1];
                        string columnIID = ph2.Key.Split('|')[2];
                        string cellIID = ph2.Key.Split('|')[3];
                        decimal ph20 = 0.00M;
                        foreach (var ph3 in locRegion)
                        {
                            if (ph3.Key.Equals(parentID))
                            {
                                // ph4 is the total over every location recorded for this key.
                                // Locations in the region list with no recorded amount get 0,
                                // except the last one, which takes the remainder.
                                decimal ph4 = ph2.Value.Sum(m => m.Value);
                                for (int ph5 = 0; ph5 < ph3.Value.Count; ph5++)
                                {
                                    string locKV = ph3.Value[ph5];
                                    decimal allotEvenPer;
                                    if (ph5 == ph3.Value.Count - 1)
                                    {
                                        decimal ph6 = 0.00M;
                                        if (ph2.Value.ContainsKey(locKV))
                                        {
                                            ph6 = ph2.Value[locKV];
                                        }
                                        // With a zero total, every earlier share is 0 and ph20
                                        // stays 0, so the last location receives 100.
                                        allotEvenPer = ph4 == 0.00M ? 0.00M : MathExt.Round(ph6 / ph4 * 100.00M, 4);
                                        if (allotEvenPer != 100)
                                        {
                                            allotEvenPer = MathExt.Round(100.00M - ph20, 4);
                                        }
                                    }
                                    else
                                    {
                                        if (ph2.Value.ContainsKey(locKV))
                                        {
                                            allotEvenPer = (ph4 == 0.00M ? 0.00M : MathExt.Round(ph2.Value[locKV] / ph4 * 100.00M, 4));
                                            ph20 += allotEvenPer;
                                        }
                                        else
                                        {
                                            allotEvenPer = 0.00M;
                                        }
                                    }
                                    // Region rows are written only for columns of type Data. The
                                    // row's AYM is taken from that column's BaseMonth, and
                                    // non-Data column keys produce no rows.
                                    var Column2Entry = budget.Columns.Where(m => m.ColumnType == BudgetColumnType.Data && m.IID.ToString() == columnIID).FirstOrDefault();
                                    if (Column2Entry != null)
                                    {
                                        DataRow drYTD = dtDLR.NewRow();
                                        drYTD["BudgetIID"] = budget.IID;
                                        drYTD["BudgetCellIID"] = cellIID;
                                        drYTD["DepartmentID"] = departmentID;
                                        drYTD["LocationID"] = locKV;
                                        drYTD["Percentages"] = allotEvenPer.ToString();
                                        drYTD["AYM"] = Column2Entry.BaseMonth;
                                        drYTD["ParentID"] = ph3.Key;
                                        dtDLR.Rows.Add(drYTD);
                                    }
                                }
                                // Only the first locRegion entry matching the parent ID is used.
                                break;
                            }
                        }
                    }
                }

                #endregion 计算区域分配比例

                // For each department|location pair and each cell, splits 100% across all Data
                // columns in proportion to the values gathered in ytdValues, using the same
                // rounding and last-gets-remainder rule as the region step. If the remainder for
                // the last column comes to exactly 100 (no earlier column had a share), it is set
                // to 0 instead, so a zero total gives 0 for every column.
                if (needCalcEven)
                {
                    var dataColList = budget.Columns.Where(m => m.ColumnType == BudgetColumnType.Data).ToList();
                    decimal cellSumPer = 0.00M;
                    foreach (var ytd in ytdValues)
                    {
                        // ytdValues keys are "department|location"; the inner keys are cell IIDs,
                        // and the innermost keys are column IIDs.
                        string[] dimental = ytd.Key.Split('|');
                        string departmentID = dimental[0];
                        string locationID = dimental[1];
                        foreach (var allotValue in ytd.Value)
                        {
                            cellSumPer = 0.00M;
                            decimal colPerSum = allotValue.Value.Sum(m => m.Value);
                            foreach (var dataColumn2YTD in dataColList)
                            {
                                decimal percentage;
                                // IndexOf picks the last Data column, which receives the remainder
                                // instead of its own rounded ratio.
                                if (dataColList.IndexOf(dataColumn2YTD) == dataColList.Count - 1)
                                {
                                    decimal colAllotValue = 0.00M;
                                    if (allotValue.Value.ContainsKey(dataColumn2YTD.IID))
                                    {
                                        colAllotValue = allotValue.Value[dataColumn2YTD.IID];
                                    }
                                    percentage = colPerSum == 0.00M ? 0.00M : MathExt.Round(colAllotValue / colPerSum * 100.00M, 4);
                                    if (percentage != 100.00M)
                                    {
                                        percentage = MathExt.Round(100.00M - cellSumPer, 4);
                                        if (percentage == 100.00M)
                                        {
                                            percentage = 0.00M;
                                        }
                                    }
                                }
                                else
                                {
                                    if (allotValue.Value.ContainsKey(dataColumn2YTD.IID))
                                    {
                                        percentage = (colPerSum == 0.00M ? 0.00M : MathExt.Round(allotValue.Value[dataColumn2YTD.IID] / colPerSum * 100.00M, 4));
                                        cellSumPer += percentage;
                                    }
                                    else
                                    {
                                        percentage = 0.00M;
                                    }
                                }

                                DataRow dr = dtYTDConfig.NewRow();
                                dr["IID"] = Guid.NewGuid();
                                dr["BudgetIID"] = budget.IID;
                                dr["BudgetCellIID"] = allotValue.Key;
                                dr["BudgetColumnIID"] = dataColumn2YTD.IID;
                                dr["Percentages"] = percentage.ToString();
                                dr["DepartmentID"] = departmentID;
                                dr["LocationID"] = locationID;
                                dtYTDConfig.Rows.Add(dr);
                            }
                        }
                    }
                }

                // The old per-account and YTD rows for this budget are deleted and the new ones
                // bulk-copied in a single transaction, so a failure rolls both back and rethrows.
                using (var _Connect = FRPTService.BeginDbTransaction())
                {
                    try
                    {
                        FRPTService.ExecSQL($"delete from BudgetDepAndLocAccount where BudgetIID='{budget.IID}'", _Connect);
                        FRPTService.ExecSQL($"delete from BudgetDepAndLocYTDConfig where BudgetIID='{budget.IID}'", _Connect);

                        _Connect.CommandTimeout = 300;
                        _Connect.BulkCopy(dtDL, dtDL.TableName);
                        _Connect.BulkCopy(dtYTDConfig, dtYTDConfig.TableName);
                        _Connect.Commit();
                    }
                    catch (Exception ex)
                    {
                        _Connect.Rollback();
                        throw ex;
                    }
                    finally
                    {
                        _Connect.Connection.Close();
                    }
                }

                // Region rows go through a separate data-database transaction that runs after the
                // first one has committed. A failure here rolls back only the region rows, and
                // BudgetRegionConfig is cleared only when the license flag is on.
                if (budgetRegionMngment)
                {
                    using (var _Connect = FRPTService.BeginDataDbTransaction())
                    {
                        try
                        {
                            FRPTService.ExecSQL($"delete from BudgetRegionConfig where BudgetIID='{budget.IID}'", _Connect);

                            _Connect.CommandTimeout = 300;
                            _Connect.BulkCopy(dtDLR, dtDLR.TableName);
                            _Connect.Commit();
                        }
                        catch (Exception ex)
                        {
                            _Connect.Rollback();
                            throw ex;
                        }
                        finally
                        {
                            _Connect.Connection.Close();
                        }
                    }
                }
            }

            #endregion BudgetDataEntry Data.

            #region 分行计算数据

            _depAndLocKeys = _depAndLocKeys.Distinct().ToList();
            var dtEntry = InitBudgetDataEntry();
            // Ten threads share _DepAndLocList as a work queue. Each thread pops pairs until the
            // stack is empty, and each pair is popped by exactly one thread because Pop happens
            // under the lock.
            Stack<Thread> ts = new Stack<Thread>();
            Stack<string> _DepAndLocList = new Stack<string>(_depAndLocKeys);
            List<object[]> _Entries = new List<object[]>();
            Exception _threadError = null;

            // The budget definition is reloaded once after the old entries were deleted and passed
            // to every thread's calculator.
            BudgetInfo _TMPBUDGET = GetBudgetByIID(budget.IID.ToString());

            #region 多线程处理

            try
            {
                for (int i = 0; i < 10; i++)
                {
                    Thread t = new Thread(() =>
                    {
                        try
                        {
                        // The Count test outside the lock is only a loop hint. The check inside
                        // the lock guards against another thread emptying the stack in between,
                        // which would leave depAndLoc null and skip the pass.
                        while (_DepAndLocList.Count > 0)
                        {
                            string depAndLoc = null;
                            lock (_DepAndLocList)
                            {
                                if (_DepAndLocList.Count > 0)
                                {
                                    depAndLoc = _DepAndLocList.Pop();
                                }
                            }

                            if (!string.IsNullOrEmpty(depAndLoc))
                            {
                                var cache = new BudgetCache();
                                string[] depLoc = depAndLoc.Split('|');
                                // Each pair gets its own calculator, built for the current year
                                // and month, the pair's department and location, and "en-us", plus
                                // a fresh BudgetCache for formula evaluation.
                                BudgetCalculator _Calculator = new BudgetCalculator(DateTime.Now.Year, DateTime.Now.Month, depLoc[0], depLoc[1], "en-us");
                                _Calculator.DepartmentTree = department;
                                _Calculator.LocationTree = location;

                                var tmpBudget = _Calculator.GetBudgetByBudgetIID(_TMPBUDGET);
                                List<BudgetDataEntry> canSaveEntry = tmpBudget.DataEntries.Where(m => m != null && m.CanSave).ToList();

                                if (budget.Cells != null && budget.Cells.Count > 0)
                                {
                                    // Entries are sorted by the CellType value of their matching
                                    // cell in tmpBudget. An entry whose cell is missing sorts with
                                    // the default type of a new BudgetCell.
                                    canSaveEntry = canSaveEntry.OrderBy(m => (tmpBudget.Cells.FirstOrDefault(c => c.IID.Equals(m.BudgetCellIID)) ?? new BudgetCell()).CellType).ToList();
                                }

                                foreach (var entry in canSaveEntry)
                                {
                                    // Cell and column are looked up in the original budget passed
                                    // in; entries without a match there are skipped and not saved.
                                    var cell = FindBudgetCellByCellIID(budget, entry.BudgetCellIID);
                                    if (cell == null) continue;
                                    var column = FindBudgetColumnByColumnIID(budget, entry.BudgetColumnIID);
                                    if (column == null) continue;

                                    if (cell.CellType == BudgetCellType.Data || column.IsStaticColumn && cell.CellType == BudgetCellType.FormulaMask)
                                    {
                                        var _key = GetDicKey(entry.BudgetDepartment, entry.BudgetLocation, entry.BudgetColumnIID.ToString(), entry.BudgetCellIID.ToString());
                                        decimal _value;
                                        // Data entries take the amount summed from the source
                                        // query for the same department, location, column and
                                        // cell. Without a match they keep the value the calculator
                                        // produced.
                                        if (_colMonthData.TryGetValue(_key, out _value))
                                        {
                                            entry.BudgetData = _value;
                                        }
                                    }
                                    else if (cell.CellType == BudgetCellType.FormulaMask && !column.IsStaticColumn)
                                    {
                                        // Non-static FormulaMask entries are computed from
                                        // tmpBudget by the cell's and column's OrderIndex, sharing
                                        // this pair's cache.
                                        entry.BudgetData = BudgetFormula.CalcFormula(tmpBudget, cell.OrderIndex, column.OrderIndex, cache);
                                    }

                                    // Negative formula cells are sign-flipped only in non-static
                                    // columns and only when UseABS is 0.
                                    if (cell.CellType == BudgetCellType.FormulaMask && cell.IsNegative == 1 && !column.IsStaticColumn && budget.UseABS == 0)
                                    {
                                        entry.BudgetData *= -1;
                                    }

                                    // _Entries is shared by all threads, so adds are locked. The
                                    // array order must match the field order read back into
                                    // dtEntry below.
                                    lock (_Entries)
                                    {
                                        _Entries.Add(new object[] { entry.IID, entry.BudgetIID, entry.BudgetCellIID, entry.BudgetColumnIID, entry.BudgetYear,
                                            entry.BudgetMonth, entry.BudgetData, entry.BudgetLocation, entry.BudgetDepartment });
                                    }
                                }
                            }
                        }
                        }
                        catch (Exception threadEx)
                        {
                            // Only the first thread exception is kept; the same lock used for the
                            // work queue serializes the check. Other threads keep running until
                            // the queue is empty.
                            lock (_DepAndLocList)
                            {
                                if (_threadError == null) _threadError = threadEx;
                            }
                        }
                    });
                    t.Name = "calcEntry" + i;
                    t.Start();

                    ts.Push(t);
                }
                // All threads are joined before the first captured error is rethrown, so no worker
                // is still writing to _Entries when the method leaves.
                while (ts.Count > 0)
                {
                    Thread p = ts.Pop();
                    p.Join();
                }
                if (_threadError != null) throw _threadError;
            }
            catch (Exception e)
            {
                // Both thread errors and the rethrown first error are logged under
                // "_DepAndLocList" and then rethrown to the caller.
                FICHostEnvironment.WriteLogAsyc("Error", "FRS", "_DepAndLocList", e.Message, e.ToString());
                throw e;
            }
            #endregion 多线程处理

            // Entries are written only if at least one was produced. The earlier deletion at the
            // start still stands when none were.
            if (_Entries.Count > 0)
            {
                foreach (var entry in _Entries)
                {
                    DataRow dr = dtEntry.NewRow();
                    dr["IID"] = entry[0];
                    dr["BudgetIID"] = entry[1];
                    dr["BudgetCellIID"] = entry[2];
                    dr["BudgetColumnIID"] = entry[3];
                    dr["BudgetYear"] = entry[4];
                    dr["BudgetMonth"] = entry[5];
                    dr["BudgetData"] = entry[6];
                    dr["BudgetLocation"] = entry[7];
                    dr["BudgetDepartment"] = entry[8];
                    dtEntry.Rows.Add(dr);
                }

                #region 事务处理.

                using (var _Connect = FRPTService.BeginDataDbTransaction())
                {
                    try
                    {
                        _Connect.CommandTimeout = 300;
                        // All collected entries go in one bulk copy with a 300-second timeout, so
                        // either all are committed or none are.
                        _Connect.BulkCopy(dtEntry, dtEntry.TableName);
                        _Connect.Commit();
                    }
                    catch (Exception ex)
                    {
                        // A failure during Rollback is swallowed so that the original bulk-copy
                        // exception is the one rethrown.
                        try
                        {
                            _Connect.Rollback();
                        }
                        catch
                        {
                            //Ignored.
                        }
                        throw ex;
                    }
                    finally
                    {
                        _Connect.Connection.Close();
                    }
                }

                #endregion 事务处理.
            }

            #endregion 分行计算数据
        }

        /// <summary>
        /// 计算科目均值
        /// </summary>
        private static void CalcEven(DataTable dtDL, BudgetColumn column, BudgetCell cell, string dep, string loc)
        {
            // Gives each account of the cell an equal share of 100 rounded to 4 places, with the
            // last account taking 100 minus the earlier shares. For example, 3 accounts give
            // 33.3333, 33.3333 and 33.3334. An empty account list makes the division throw
            // DivideByZeroException. Each share becomes one dtDL row for the given department and
            // location, stamped with the column's BaseMonth as AYM.
            var per = MathExt.Round(100m / Convert.ToDecimal(cell.Accounts.Count), 4);
            decimal hangsum = 0;
            foreach (BudgetAccount accantEven in cell.Accounts)
            {
                // IndexOf finds the last account, so the rounding remainder always lands on it,
                // and hangsum adds up only the earlier shares.
                if (cell.Accounts.IndexOf(accantEven) == cell.Accounts.Count - 1)
                {
                    per = 100M - hangsum;
                }
                else
                {
                    hangsum += per;
                }
                DataRow dr = dtDL.NewRow();
                dr["BudgetIID"] = accantEven.BudgetIID;
                dr["BudgetCellIID"] = accantEven.BudgetCellIID;
                dr["Account"] = accantEven.Account;
                dr["SubAccount"] = accantEven.SubAccount;
                dr["FullAccount"] = accantEven.FullAccount;
                dr["Percentages"] = per.ToString();
                dr["DepartmentID"] = dep;
                dr["LocationID"] = loc;
                dr["AYM"] = column.BaseMonth;
                dtDL.Rows.Add(dr);
            }
        }
    }
}
