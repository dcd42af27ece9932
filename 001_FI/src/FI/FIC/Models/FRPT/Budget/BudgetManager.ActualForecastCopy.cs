/*
 * Copies actual or forecast amounts from a ledger data-source table into budget data entries, and
 * builds the ledger queries and in-memory table schemas used when budget data is loaded.
 * CopyActualForecastFromDataSource works in two phases. First it queries monthly sums per
 * department and location for every matching column and data cell into a shared dictionary. Then
 * ten worker threads recalculate the budget for each department/location pair, overlay the queried
 * amounts and evaluate formula cells. GetDicKey ties the phases together, because both build keys
 * from the same four parts. CreateDataSql chooses which accounting months to sum from the column
 * type or calculation type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.FrsCalculator;
using System.Data;
using FI.FIC;
using System.Threading;
using FI.FIC.Contracts;
using System.Data.Common;
using FI.FIC.Models.FRPT;

namespace FI.FIC.Models.FRPT.Budget
{
    /// <summary>
    /// 预算管理
    /// </summary>
    public partial class BudgetManager
    {
        /// <summary>
        ///  复制实际数
        /// </summary>
        private List<BudgetDataEntry> CopyActualForecastFromDataSource(int dataSourceID, BudgetInfo budget, int isActual, string dep, string loc)
        {
            // The data source must resolve to a usable table name; otherwise the copy stops with
            // an ArgumentException carrying the code "BCL060".
            var tableName = GetDataSourceTableName(dataSourceID);
            if (string.IsNullOrEmpty(tableName) || !CanUseData(tableName))
            {
                throw new ArgumentException("BCL060");
            }
            // budget.DataEntries is replaced with an empty list and is not filled here; callers
            // get the copied entries from the return value.
            budget.DataEntries = new List<BudgetDataEntry>();
            // Maps "dep|loc|columnIID|cellIID" to the rounded monthly sum; it is filled by this
            // thread before any worker starts, and workers only read it.
            var dic = new Dictionary<string, decimal>();
            var depAndloc = new List<string>();
            var depList = new List<string>();
            var locList = new List<string>();
            // An empty dep or loc leaves its list empty, so the pre-load narrowing step gets
            // nothing extra to restrict by.
            if (!string.IsNullOrEmpty(dep))
            {
                depList.Add(dep);
            }
            if (!string.IsNullOrEmpty(loc))
            {
                locList.Add(loc);
            }
            var department = DLTreeNode.LoadFromDataTable(FRPTService.GetAllDepartment());
            var location = DLTreeNode.LoadFromDataTable(FRPTService.GetAllLocation());
            //获取所有的部门，地区和科目
            foreach (var column in budget.Columns)
            {
                // Only monthly columns whose IsActual flag equals the requested isActual take part
                // in the query phase.
                if (column.IsActual == isActual && column.ColumnType == BudgetColumnType.月度)
                {
                    if (budget.Cells != null)
                    {
                        //取得数据的部门/地区
                        List<string> departmentFilterList = new List<string>();
                        List<string> locationFilterList = new List<string>();
                        // The column's department and branch filters are expanded once per column
                        // against the department and location trees, then combined with each
                        // cell's own filters below.
                        CalcDepartmentAndLocationFilter(column.DepartmentFilter, column.BranchFilter, out departmentFilterList, out locationFilterList, department, location);
                        foreach (var cell in budget.Cells)
                        {
                            if (cell.CellType == BudgetCellType.数据列)
                            {
                                List<string> cellDepartmentFilterList = new List<string>();
                                List<string> cellLocationFilterList = new List<string>();
                                CalcDepartmentAndLocationFilter(cell.DepartmentFilter, cell.BranchFilter, out cellDepartmentFilterList, out cellLocationFilterList, department, location);

                                var departmentFilter = GetFilterByLoad(departmentFilterList, cellDepartmentFilterList);
                                // GetFilterByLoad returns a comma-separated list, which is split
                                // again so the optional dep argument can narrow it; a null result
                                // becomes empty, meaning no department restriction.
                                departmentFilter = GetPreLoadFilterString(depList, departmentFilter.Split(',').ToList()) ?? string.Empty;

                                var locationFilter = GetFilterByLoad(locationFilterList, cellLocationFilterList);
                                locationFilter = GetPreLoadFilterString(locList, locationFilter.Split(',').ToList()) ?? string.Empty;

                                // An empty filter adds no clause, so the query then covers every
                                // department (or location, below) in the table.
                                if (!string.IsNullOrWhiteSpace(departmentFilter))
                                {
                                    departmentFilter = string.Format(" AND DepartmentID IN ({0})", departmentFilter);
                                }
                                if (!string.IsNullOrWhiteSpace(locationFilter))
                                {
                                    locationFilter = string.Format(" AND LocationID IN ({0})", locationFilter);
                                }

                                int fyear, fmonth;
                                // The column's base month decides the single accounting month
                                // (AYM) that is summed for this column.
                                BudgetCalculator.GetColumnDate(column.BaseMonth, out fyear, out fmonth);

                                var accounts = GetCellAccountSQL(cell.Accounts);
                                // Cells with no accounts produce an empty account list and are
                                // skipped, so their entries receive no value from the query phase.
                                if (!string.IsNullOrEmpty(accounts))
                                {
                                    var aym = ToAYM(fyear, fmonth);
                                    var datatable = FRPTService.GetDatatableFromData(string.Format(
                                        @"select sum(MTDAmount) as MTD,DepartmentID, LocationID from [{2}] 
                                                where FullAccount in ({1}) and AYM ='{0}' {3} {4} group by DepartmentID, LocationID",
                                        aym, accounts, tableName, departmentFilter, locationFilter));

                                    if (datatable != null && datatable.Rows.Count > 0)
                                    {
                                        var depAndLocIID = 1;
                                        foreach (DataRow rowItem in datatable.Rows)
                                        {
                                            // The query groups by department and location, so each
                                            // row gives a distinct key for this column and cell;
                                            // Dictionary.Add would throw if the same key were
                                            // added twice.
                                            var dicKey = GetDicKey(rowItem["DepartmentID"].ToString(), rowItem["LocationID"].ToString(), column.IID.ToString(), cell.IID.ToString());
                                            dic.Add(dicKey, MathExt.Round(Convert.ToDecimal(rowItem["MTD"]) * depAndLocIID, 4));
                                            // Pairs are stored as "dep|loc" so the workers can
                                            // split them on '|' later; the same pair appears once
                                            // per column/cell combination until the Distinct
                                            // below.
                                            depAndloc.Add(rowItem["DepartmentID"].ToString() + "|" + rowItem["LocationID"].ToString());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            depAndloc = depAndloc.Distinct().ToList();
            var thList = new Stack<Thread>();
            // The distinct pairs become a shared work stack that the worker threads drain.
            var _DepAndLocList = new Stack<string>(depAndloc);
            var _Entries = new List<BudgetDataEntry>();
            // The budget is reloaded by its IID and passed to each calculator as the template to
            // recalculate for one department/location pair.
            var _TMPBUDGET =GetBudgetByIID(budget.IID.ToString());
            var cache = new BudgetCache();
            // Starts ten worker threads; each keeps taking pairs until the stack is empty.
            for (int i = 0; i < 10; i++)
            {
                Thread th2 = new Thread(new ThreadStart(delegate
                {
                    // Count is read outside the lock, so it is checked again under the lock before
                    // Pop; a thread that loses the race gets null and skips the iteration.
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
                            var depAndLocItem = depAndLoc.Split('|');
                            // Each pair gets its own calculator, built with the current year and
                            // month, that pair's department and location IDs, and the shared
                            // trees.
                            var calculator = new BudgetCalculator(DateTime.Now.Year, DateTime.Now.Month, depAndLocItem[0], depAndLocItem[1], "en-us")
                            {
                                DepartmentTree = department,
                                LocationTree = location
                            };
                            var budgetByHeader = calculator.GetBudgetByBudgetIID(_TMPBUDGET);
                            // Only non-null entries that the calculator marks as savable are
                            // considered.
                            var tmpEntries = budgetByHeader.DataEntries.Where(m => m != null && m.CanSave).ToList();
                            if (budget.Cells != null && budget.Cells.Count > 0)
                            {
                                // Entries are sorted by the type of their cell; an entry whose
                                // cell is not in budget.Cells sorts as a default BudgetCell.
                                // Values are written into budgetByHeader's own entry objects, so
                                // this order decides which entries already hold copied values when
                                // a formula is evaluated.
                                tmpEntries = tmpEntries.OrderBy(m => (budget.Cells.FirstOrDefault(c => c.IID.Equals(m.BudgetCellIID)) ?? new BudgetCell()).CellType).ToList();
                            }
                            foreach (var entry in tmpEntries)
                            {
                                var cell = FindBudgetCellByCellIID(budget, entry.BudgetCellIID);
                                var column = FindBudgetColumnByColumnIID(budget, entry.BudgetColumnIID);
                                // Entries belonging to columns of the other actual/forecast kind
                                // keep their calculated values and are not returned.
                                if (column.IsActual == isActual)
                                {
                                    if (cell.CellType == BudgetCellType.数据列)
                                    {
                                        var key = GetDicKey(entry.BudgetDepartment, entry.BudgetLocation, entry.BudgetColumnIID.ToString(), entry.BudgetCellIID.ToString());
                                        decimal value = 0;
                                        // A data cell with no queried amount for its department,
                                        // location, column and cell keeps the value the calculator
                                        // produced.
                                        if (dic.TryGetValue(key, out value))
                                        {
                                            entry.BudgetData = value;
                                        }
                                    }
                                    else if (cell.CellType == BudgetCellType.函数值)
                                    {
                                        //计算函数列值
                                        entry.BudgetData = BudgetFormula.CalcFormula(budgetByHeader, cell.OrderIndex, column.OrderIndex, cache);
                                    }
                                    if (entry.CanSave)
                                    {
                                        // The result list is shared by every worker, so the sign
                                        // flip and the Add happen under its lock.
                                        lock (_Entries)
                                        {
                                            // Formula cells flagged negative change sign only when
                                            // the budget does not use absolute values (UseABS is
                                            // 0); data cells are never flipped here.
                                            if (cell.IsNegative == 1 && cell.CellType == BudgetCellType.函数值 && budget.UseABS == 0)
                                            {
                                                entry.BudgetData *= -1;
                                            }
                                            _Entries.Add(entry);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }));
                th2.Start();
                thList.Push(th2);
            }
            // Joining every worker before returning ensures the list is complete; the order of
            // entries across threads is not fixed.
            while (thList.Count > 0)
            {
                thList.Pop().Join();
            }
            return _Entries;
        }

        /// <summary>
        /// Returns the first column with the given IID, or null when the column list is empty or
        /// nothing matches.
        /// </summary>
        private BudgetColumn FindBudgetColumnByColumnIID(BudgetInfo budget, Guid columnIID)
        {
            if (budget.Columns.Count > 0)
            {
                return budget.Columns.FirstOrDefault(col => col.IID.Equals(columnIID));
            }
            return null;
        }

        /// <summary>
        /// Returns the first cell with the given IID, or null when the cell list is empty or
        /// nothing matches.
        /// </summary>
        private BudgetCell FindBudgetCellByCellIID(BudgetInfo budget, Guid cellIID)
        {
            if (budget.Cells.Count > 0)
            {
                return budget.Cells.FirstOrDefault(cell => cell.IID.Equals(cellIID));
            }
            return null;
        }

        /// <summary>
        /// Builds the lookup key shared by both phases, for example department "D1", location "L2",
        /// column C and cell X give "D1|L2|C|X".
        /// </summary>
        private string GetDicKey(string depID, string locID, string columnID, string cellID)
        {
            return depID + "|" + locID + "|" + columnID + "|" + cellID;
        }

        /// <summary>
        /// 删除细表
        /// </summary>
        private void DeleteBudgetDataEntrys(Guid budgetIID)
        {
            // Removes every data-entry row stored for this budget; 120 is passed through to
            // ExecDataSQL unchanged.
            FRPTService.ExecDataSQL("delete from BudgetDataEntry where BudgetIID='" + budgetIID + "'", 120);
        }

        /// <summary>
        /// 部门地区YTD公式基础数据
        /// </summary>
        private static DataTable InitBudgetDepAndLocYTDConfig()
        {
            // Returns an empty table with typed columns for per-cell, per-column percentage
            // settings by department and location; callers add the rows.
            return new DataTable("BudgetDepAndLocYTDConfig")
            {
                Columns =
                {
                    {"IID",typeof(Guid)},
                    {"BudgetIID",typeof(Guid)},
                    {"BudgetCellIID",typeof(Guid)},
                    {"BudgetColumnIID",typeof(Guid)},
                    {"Percentages",typeof(String)},
                    {"DepartmentID",typeof(String)},
                    {"LocationID",typeof(String)},
                }
            };
        }

        /// <summary>
        /// 部门地区科目对应关系
        /// </summary>
        private static DataTable InitBudgetDepAndLocAccount()
        {
            // Returns an empty table that links a budget cell to full account, sub-account,
            // percentage, department, location and accounting month; callers add the rows.
            return new DataTable("BudgetDepAndLocAccount")
            {
                Columns =
                {
                    {"BudgetIID",typeof(Guid)},
                    {"BudgetCellIID",typeof(Guid)},
                    {"Account",typeof(String)},
                    {"SubAccount",typeof(String)},
                    {"FullAccount",typeof(String)},
                    {"Percentages",typeof(String)},
                    {"DepartmentID",typeof(String)},
                    {"LocationID",typeof(String)},
                    {"AYM",typeof(String)},
                }
            };
        }

        /// <summary>
        /// 地区表
        /// </summary>
        private static DataTable InitBudgetDepAndLocRegion()
        {
            // Unlike the other schemas here, budget and cell IDs are typed as strings, and a
            // ParentID column is included.
            return new DataTable("BudgetRegionConfig")
            {
                Columns =
                {
                    {"BudgetIID",typeof(String)},
                    {"BudgetCellIID",typeof(String)},
                    {"Percentages",typeof(String)},
                    {"DepartmentID",typeof(String)},
                    {"LocationID",typeof(String)},
                    {"ParentID",typeof(String)},
                    {"AYM",typeof(String)}
                }
            };
        }

        /// <summary>
        /// 预算细表
        /// </summary>
        private static DataTable InitBudgetDataEntry()
        {
            // Returns an empty table whose columns mirror the fields of a budget data entry, with
            // year and month as integers and the amount as decimal.
            return new DataTable("BudgetDataEntry")
            {
                Columns =
                {
                    {"IID",typeof(Guid)},
                    {"BudgetIID",typeof(Guid)},
                    {"BudgetCellIID",typeof(Guid)},
                    {"BudgetColumnIID",typeof(Guid)},
                    {"BudgetYear",typeof(int)},
                    {"BudgetMonth",typeof(int)},
                    {"BudgetData",typeof(decimal)},
                    {"BudgetLocation",typeof(String)},
                    {"BudgetDepartment",typeof(String)}
                }
            };
        }

        /// <summary>
        /// 创建取数sql
        /// </summary>
        private string CreateDataSql(CalcType calcType, int fyear, int year, int month, int fmonth, string accounts, string tableName, string departmentFilter, string locationFilter, BudgetColumn column)
        {
            // Builds a query that sums MTDAmount per department, location and full account; it
            // returns null when a static column's table is unusable, and an empty string when
            // calcType matches neither handled case.
            var sql = "";
            var aym = "";
            var aymList = "";
            // Static columns read from the table named by their own LedgerID (0 if it is not a
            // number) and choose months from the column type rather than calcType.
            if (column.IsStaticColumn)
            {
                var id = 0;
                int.TryParse(column.LedgerID, out id);
                tableName = GetDataSourceTableName(id);
                if (string.IsNullOrEmpty(tableName) || !CanUseData(tableName))
                {
                    return null;
                } 
                var aymlist = new List<string>();
                switch (column.ColumnType)
                {
                    case BudgetColumnType.月度:
                        aym = ToAYM(year, month);
                        aymlist.Add(aym);
                        break;
                    case BudgetColumnType.YTD:
                        // YTD sums months 1 through month of the given year, so month 4 covers
                        // four AYM values.
                        for (int i = 1; i <= month; i++)
                        {
                            aym = ToAYM(year, i);
                            aymlist.Add(aym);
                        }
                        break;
                    case BudgetColumnType.RYTD:
                        // RYTD covers the twelve months ending at (year, month): with month 3 it
                        // takes year/3, year/2, year/1, then (year-1)/12 back to (year-1)/4.
                        for (int i = 0; i < 12; i++)
                        {
                            var date = new DateTime(year, month, 1);
                            var newDate = date.AddMonths(-1 * i);
                            aym = ToAYM(newDate.Year, newDate.Month);
                            aymlist.Add(aym);
                        }
                        break;

                }
                aymList = GetListSQL(aymlist);
                sql = string.Format(@"select sum(MTDAmount) as MTD,DepartmentID, LocationID,FullAccount from [{2}] 
                                                where FullAccount in ({1}) and AYM in ({0}) {3} {4} group by DepartmentID, LocationID,FullAccount",
                                        aymList, accounts, tableName, departmentFilter, locationFilter);
                return sql;
            }
            var calFY = fyear;
            // A month after fmonth belongs to the previous fiscal year: with fmonth 6 and month 9,
            // calFY is fyear - 1, while month 4 keeps fyear.
            if (month > fmonth)
            {
                calFY = fyear - 1;
            }
            switch (calcType)
            {
                // The actual case reads the single month of calFY.
                case CalcType.实绩:
                    aym = ToAYM(calFY, month);
                    sql = string.Format(@"select sum(MTDAmount) as MTD,DepartmentID, LocationID,FullAccount from [{2}] 
                                                where FullAccount in ({1}) and AYM ='{0}' {3} {4} group by DepartmentID, LocationID,FullAccount",
                                        aym, accounts, tableName, departmentFilter, locationFilter);
                    break;
                // The average case sums the same month across calFY and the two years before it
                // and divides by 3, so a year with no rows still counts in the divisor.
                case CalcType.平均:
                    var aym1 = ToAYM(calFY, month);
                    var aym2 = ToAYM(calFY - 1, month);
                    var aym3 = ToAYM(calFY - 2, month);
                    aymList = string.Format("'{0}','{1}','{2}'", aym1, aym2, aym3);
                    sql = string.Format(@"select sum(MTDAmount) / 3 as MTD,DepartmentID, LocationID,FullAccount from [{2}] 
                                                where FullAccount in ({1}) and AYM in ({0}) {3} {4} group by DepartmentID, LocationID,FullAccount", 
                                        aymList, accounts, tableName, departmentFilter, locationFilter);
                    break;
            }
            return sql;
        }
    }
}
