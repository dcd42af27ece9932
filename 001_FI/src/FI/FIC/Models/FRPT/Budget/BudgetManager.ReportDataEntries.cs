/*
 * Builds default budget data entries for a budget's account cells from actual balances in a
 * per-ledger balance table, and works out the percentage splits that go with them. For every
 * account cell and every Total column, it intersects the column and cell department and location
 * filters. It then queries month-to-date amounts by department, location and account for the
 * column's month (or a three-year average) and creates one weighted entry per department/location
 * pair. The amounts gathered along the way are turned into three splits, each rounded so it adds
 * up to 100: per-account shares, per-location shares inside a region (when region mode is
 * licensed), and per-column shares for each department/location pair. Smaller helpers look up the
 * balance table name, list accounts by range, probe a table, expand filters to leaf IDs and format
 * account lists and year-month strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FI.FIC.Contracts.DataObjects.FRS;

namespace FI.FIC.Models.FRPT.Budget
{
    /// <summary>
    /// 预算管理
    /// </summary>
    public partial class BudgetManager
    {
        /// <summary>
        /// 预算报表计算
        /// </summary>
        /// <param name="budget">预算信息对象</param>
        /// <param name="dicAccount">科目缓存</param>
        /// <param name="budgetIID">预算表IID</param>
        /// <param name="weightedValue">权重换算值</param>
        private List<BudgetDataEntry> GetDataEntrysByReport(BudgetInfo budget, 
            Dictionary<Guid,List<string>> dicAccount, 
            CalcType calcType, 
            Guid budgetIID, 
            decimal weightedValue,
            int ledgerID,int fyear,int fmonth, AccountPercent accountPercent)
        {
            // Collects one entry per department/location pair for every queried Total column of
            // every account cell; this list is the method's result.
            List<BudgetDataEntry> defaultdatas = new List<BudgetDataEntry>();
            // Column-split rows gathered over all cells; they are saved together once at the end,
            // and only if there is at least one.
            List<BudgetDepAndLocYTDConfig> depAndLocs = new List<BudgetDepAndLocYTDConfig>();
            // The department and location trees are loaded once per call and reused for every cell
            // and column filter expansion below.
            var tree = DLTreeNode.LoadFromDataTable(FI.FIC.FrsCalculator.FRPTService.GetAllDepartment());
            var treeLocation = DLTreeNode.LoadFromDataTable(FI.FIC.FrsCalculator.FRPTService.GetAllLocation());
            foreach (var cell in budget.Cells)
            {
                // Only account cells produce entries or percentages; cells of any other type are
                // passed over.
                if (cell.CellType == BudgetCellType.Account)
                {
                    Guid cid = cell.IID;
                    // These lists stay empty when the cell has no filter, and in that form they
                    // are passed to GetFilterByColumnAndCell with each column's list.
                    List<string> departmentList = new List<string>();
                    List<string> locationList = new List<string>();
                    if (!string.IsNullOrEmpty(cell.DepartmentFilter))
                    {
                        //列过滤 需要转成ID 暂时兼容判断
                        departmentList = BudgetCalculator.GetLeafNodeDepartmentIDs(new List<string>() { cell.DepartmentFilter }, tree);
                    }

                    if (!string.IsNullOrEmpty(cell.BranchFilter))
                    {
                        //列过滤 需要转成ID 暂时兼容判断
                        locationList = BudgetCalculator.GetLeafNodeLocationIDs(new List<string>() { cell.BranchFilter }, treeLocation);
                    }

                    // Sum of MTD per full account across all Total columns of this cell; it feeds
                    // the per-account shares.
                    Dictionary<string, decimal> dicTotalMTD = new Dictionary<string, decimal>();
                    // Keyed by "department|location", then by column IID, holding summed Total
                    // amounts; it feeds the per-column split of each pair.
                    Dictionary<string, Dictionary<Guid, decimal>> dicColumn = new Dictionary<string, Dictionary<Guid, decimal>>();
                    //column sql

                    var totalBudgetColumns = budget.Columns.Where(m => m.ColumnType == BudgetColumnType.Total).ToList();
                    // Adds the pair total once for each department/location pair seen in each
                    // column query; it is the denominator of the per-account shares.
                    decimal totalValue = 0m;
                    var isBudgetRegion = FRSLicense.BudgetRegion;
                    Dictionary<string, List<string>> RegionItems = null;
                    if (isBudgetRegion)
                    {
                        //毛织使用 其他单位用不到
                        RegionItems = DepartmentAndLocationManager.GetLocationRegion();
                    }
                    // The region loop further down splits this key on '|' into department, region,
                    // column IID and cell IID, in that order, so GetDicKey's output must keep that
                    // shape.
                    Dictionary<string, Dictionary<string, decimal>> dictLocationRegion = new Dictionary<string, Dictionary<string, decimal>>();//key为部门+外层区域+BudgetColumn用于汇总
                    #region 根据更改预算计算
                    foreach (var column in budget.Columns)
                    {
                        // Only Total columns are queried; other column types add nothing to the
                        // sums or entries.
                        if (column.ColumnType == BudgetColumnType.Total)
                        {
                            Guid colid = column.IID;
                            List<string> columnDepartment = new List<string>();
                            List<string> columnBranch = new List<string>();
                            if (!string.IsNullOrEmpty(column.DepartmentFilter))
                            {
                                //列过滤 需要转成ID 暂时兼容判断
                                columnDepartment = BudgetCalculator.GetLeafNodeDepartmentIDs(new List<string>() { column.DepartmentFilter }, tree);
                            }

                            if (!string.IsNullOrEmpty(column.BranchFilter))
                            {
                                //列过滤 需要转成ID 暂时兼容判断
                                columnBranch = BudgetCalculator.GetLeafNodeLocationIDs(new List<string>() { column.BranchFilter }, treeLocation);
                            }
                            // The table name depends only on ledgerID but is looked up for each
                            // column; an empty name (no matching DATASOURCE row) skips the column.
                            string dataTableName = GetDataSourceTableName(ledgerID);
                            if (!string.IsNullOrEmpty(dataTableName))
                            {
                                // An empty intersection of column and cell departments means
                                // nothing can match, so the column is skipped; "ALL" means no
                                // department restriction.
                                string columnDepartmentFilter = GetFilterByColumnAndCell(columnDepartment, departmentList);
                                if (string.IsNullOrEmpty(columnDepartmentFilter))
                                {
                                    continue;
                                }

                                string columnbranchFilter = GetFilterByColumnAndCell(columnBranch, locationList);
                                if (string.IsNullOrEmpty(columnbranchFilter))
                                {
                                    continue;
                                }

                                string tmpColumnDepartmentFilter = string.Empty;
                                string tmpColumnBranchFilter = string.Empty;
                                // "ALL" becomes no SQL condition at all. Otherwise two variants
                                // are built: an unqualified one for the inner subquery and a
                                // "b."-qualified one for the outer query, where both sides have
                                // DepartmentID.
                                if (columnDepartmentFilter.Equals("ALL", StringComparison.OrdinalIgnoreCase))
                                {
                                    columnDepartmentFilter = "";//多维度实际情况下可能存在数据权限获取不到个体计算情况
                                    tmpColumnDepartmentFilter = "";
                                }
                                else
                                {
                                    string depCenter = columnDepartmentFilter;
                                    columnDepartmentFilter = string.Format(" AND DepartmentID IN ({0})", depCenter);//多维度实际情况下可能存在数据权限获取不到个体计算情况
                                    tmpColumnDepartmentFilter = string.Format(" AND b.DepartmentID IN ({0})", depCenter);//多维度实际情况下可能存在数据权限获取不到个体计算情况
                                }
                                if (columnbranchFilter.Equals("ALL", StringComparison.OrdinalIgnoreCase))
                                {
                                    columnbranchFilter = "";//多维度实际情况下可能存在数据权限获取不到个体计算情况
                                    tmpColumnBranchFilter = "";
                                }
                                else
                                {
                                    string locCenter = columnbranchFilter;
                                    columnbranchFilter = string.Format(" AND LocationID IN ({0})", locCenter);//多维度实际情况下可能存在数据权限获取不到个体计算情况
                                    tmpColumnBranchFilter = string.Format(" AND b.LocationID IN ({0})", locCenter);//多维度实际情况下可能存在数据权限获取不到个体计算情况
                                }
                                // The column's BaseMonth supplies the month to query and the year
                                // stamped on each entry; the year used in the query comes from
                                // fyear instead.
                                int iyear, imonth;
                                BudgetCalculator.GetColumnDate(column.BaseMonth, out iyear, out imonth);

                                List<string> Accounts;
                                // The accounts are cached by cell IID; a missing or empty list
                                // skips this column.
                                dicAccount.TryGetValue(cell.IID, out Accounts);
                                if (Accounts != null && Accounts.Count > 0)
                                {
                                    string accountCondi = GetListSQL(Accounts);

                                    int monthCount = 1;
                                    int tmpYear = fyear;
                                    // A column month later than the fiscal month belongs to the
                                    // previous year: with fmonth 3 and imonth 11, tmpYear becomes
                                    // fyear - 1.
                                    if (imonth > fmonth)
                                    {
                                        tmpYear = fyear - 1;
                                    }
                                    string aymCondi;
                                    //需要从大类判断 到小类 可能存在仅考虑当月的情况
                                    switch (calcType)
                                    {
                                        // The year-month key is the four-digit year plus a
                                        // two-digit month, so month 7 gives "...07". TimeLine and
                                        // the default case put a single unquoted value into the IN
                                        // list.
                                        case CalcType.TimeLine:
                                            aymCondi = tmpYear.ToString() + (imonth < 10 ? "0" + imonth : imonth.ToString());
                                            break;
                                        // MovingAve takes the same month in three consecutive
                                        // years, ending at tmpYear, each quoted. monthCount 3 then
                                        // divides every sum in the query, which turns the totals
                                        // into three-year averages.
                                        case CalcType.MovingAve:
                                            string ym = tmpYear.ToString() + (imonth < 10 ? "0" + imonth : imonth.ToString());
                                            int tmp = tmpYear - 1;
                                            string ym1 = tmp.ToString() + (imonth < 10 ? "0" + imonth : imonth.ToString());
                                            tmp = tmpYear - 2;
                                            string ym2 = tmp.ToString() + (imonth < 10 ? "0" + imonth : imonth.ToString());
                                            aymCondi = string.Format("'{0}','{1}','{2}'", ym, ym1, ym2);
                                            monthCount = 3;
                                            break;
                                        default:
                                            aymCondi = tmpYear.ToString() + (imonth < 10 ? "0" + imonth : imonth.ToString());
                                            break;
                                    }

                                    //部门+地区+科目
                                    string strSQL = string.Format(@"select sum(b.MTDAmount) / {5} as MTD,b.DepartmentID, b.LocationID, b.FullAccount,t.MTD as Total from [{2}] as b
inner join (select sum(MTDAmount) / {5} as MTD,DepartmentID, LocationID from [{2}]
where FullAccount in ({1}) and AYM in ({0}) {3} {4} group by DepartmentID, LocationID) as t on t.DepartmentID = b.DepartmentID and t.LocationID = b.LocationID
where FullAccount in ({1}) and AYM in ({0}) {6} {7} group by b.DepartmentID, b.LocationID,FullAccount,t.MTD
", aymCondi, accountCondi, dataTableName, columnDepartmentFilter, columnbranchFilter,monthCount, tmpColumnDepartmentFilter, tmpColumnBranchFilter);
                                    // The inner query totals MTD per department/location over all
                                    // the cell's accounts, and the outer query totals MTD per
                                    // department/location/account. The join gives every account
                                    // row its pair's total in the Total column, and both figures
                                    // are divided by monthCount.
                                    DataTable dt = FI.FIC.FrsCalculator.FRPTService.GetDatatableFromData(strSQL);
                                    if (dt != null && dt.Rows.Count > 0)
                                    {
                                        // cellCount stays 1, so BudgetData is the pair total times
                                        // weightedValue, rounded to 4 places.
                                        int cellCount = 1;
                                        // This is recreated for each column query. The query
                                        // returns one row per account of a pair, all carrying the
                                        // same Total, so this set lets only the first row create
                                        // an entry and add to totalValue.
                                        Dictionary<string, decimal> departAndLocs = new Dictionary<string, decimal>();
                                        foreach (DataRow row in dt.Rows)
                                        {
                                            string cacheKey = row["DepartmentID"].ToString() + "|" + row["LocationID"].ToString();
                                            decimal total = Convert.ToDecimal(row["Total"]);
                                            decimal actual = Convert.ToDecimal(row["MTD"]);
                                            string fullaccount = row["FullAccount"].ToString();
                                            // The per-account MTD is summed over every row and
                                            // every Total column of this cell.
                                            if (dicTotalMTD.ContainsKey(fullaccount))
                                            {
                                                dicTotalMTD[fullaccount] += actual;
                                            }
                                            else
                                            {
                                                dicTotalMTD.Add(fullaccount, actual);
                                            }

                                            string depid = row["DepartmentID"].ToString();
                                            string locid = row["LocationID"].ToString();
                                            //区域细分
                                            if (isBudgetRegion && RegionItems != null)
                                            {
                                                // A location listed in several regions adds its
                                                // amount under each of those regions' keys.
                                                foreach (var item in RegionItems)
                                                {
                                                    if (item.Value.Contains(locid))
                                                    {
                                                        string dicRegionKey = GetDicKey(depid, item.Key, column.IID.ToString(), cell.IID.ToString());
                                                        if (!dictLocationRegion.ContainsKey(dicRegionKey))
                                                        {
                                                            Dictionary<string, decimal> dicRegion = new Dictionary<string, decimal>();
                                                            dicRegion.Add(locid, actual);
                                                            dictLocationRegion.Add(dicRegionKey, dicRegion);
                                                        }
                                                        else if (dictLocationRegion[dicRegionKey].ContainsKey(locid))
                                                        {
                                                            dictLocationRegion[dicRegionKey][locid] += actual;
                                                        }
                                                        else
                                                        {
                                                            dictLocationRegion[dicRegionKey].Add(locid, actual);
                                                        }
                                                    }
                                                }
                                            }

                                            // Only the first account row of a department/location
                                            // pair in this column creates an entry; later rows of
                                            // the same pair only update the sums.
                                            if (!departAndLocs.ContainsKey(cacheKey))
                                            {
                                                departAndLocs.Add(cacheKey, total);
                                                totalValue += total;

                                                //计算权重值 default YTD数值
                                                BudgetDataEntry entry = new BudgetDataEntry()
                                                {
                                                    BudgetIID = budgetIID,
                                                    BudgetCellIID = cid,
                                                    BudgetColumnIID = colid,
                                                    BudgetDepartment = depid,
                                                    BudgetLocation = locid,
                                                    BudgetMonth = imonth,
                                                    BudgetYear = iyear,
                                                    BudgetData = MathExt.Round(total * weightedValue * cellCount, 4),
                                                    IID = Guid.NewGuid(),
                                                    CanSave = true,
                                                };
                                                defaultdatas.Add(entry);
                                            }

                                            cacheKey = depid + "|" + locid;
                                            // This runs for every account row, not just the first,
                                            // so each row adds the pair total again: a pair with
                                            // two account rows and a Total of 50 records 100 for
                                            // that column.
                                            if (dicColumn.ContainsKey(cacheKey))
                                            {
                                                if (dicColumn[cacheKey].ContainsKey(column.IID))
                                                {
                                                    dicColumn[cacheKey][column.IID] += total;
                                                }
                                                else
                                                {
                                                    dicColumn[cacheKey].Add(column.IID, total);
                                                }

                                            }
                                            else
                                            {
                                                Dictionary<Guid, decimal> dicFormula = new Dictionary<Guid, decimal>();
                                                dicFormula.Add(column.IID, total);
                                                dicColumn.Add(cacheKey, dicFormula);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    //计算占比
                    DataTable emptyDt = InitBudgetDepAndLocRegion();

                    //比例计算
                    if (accountPercent == AccountPercent.None)
                    {
                        // The cell's accounts are taken in FullAccount order; each gets its share
                        // of totalValue written back into its Percentages as a string.
                        var cellAccounts = cell.Accounts.Where(a => a.BudgetCellIID == cell.IID).OrderBy(t => t.FullAccount).ToList();
                        decimal tmpTatal = 0m;
                        int tatalIndex = -1;
                        for (int i = 0; i < cellAccounts.Count; i++)
                        {
                            string fullaccount = cellAccounts[i].FullAccount;
                            decimal mtd;
                            if (!dicTotalMTD.TryGetValue(fullaccount, out mtd))
                            {
                                mtd = 0m;
                            }
                            // Each account's share in percent is rounded to 4 places; for example,
                            // mtd 30 against totalValue 120 gives 25. When totalValue is zero,
                            // every share is zero.
                            decimal calPercent = totalValue == decimal.Zero ? decimal.Zero : MathExt.Round(mtd / totalValue * 100, 4);
                            if (calPercent != decimal.Zero)
                            {
                                // Remembers the last account with a non-zero share, which is the
                                // one that absorbs the rounding remainder.
                                tatalIndex = i;
                            }
                            tmpTatal += calPercent;
                            cellAccounts[i].Percentages = calPercent.ToString();
                            // At the last account the remainder 100 minus the running sum goes to
                            // the last non-zero account, or to the last account if all shares were
                            // zero. Three shares of 33.3333 leave 0.0001, which is added to the
                            // third; with totalValue zero the last account gets 100.
                            if (i == cellAccounts.Count - 1)
                            {
                                if (tatalIndex < 0)
                                {
                                    tatalIndex = i;
                                }
                                calPercent = MathExt.Round(100 - tmpTatal, 4);
                                if (calPercent != decimal.Zero)
                                {
                                    decimal alterPercentages = Convert.ToDecimal(cellAccounts[tatalIndex].Percentages);
                                    cellAccounts[tatalIndex].Percentages = (alterPercentages + calPercent).ToString();
                                }
                            }
                        }

                        #region 毛织专用区域细化计算
                        // Region splits are computed only when the license flag is set and region
                        // data exists; the rows are built per cell and saved per cell.
                        if (FRSLicense.BudgetRegion)
                        {
                            //毛织使用 其他单位用不到 引用加载放切换区域模式之内避免极端无区域维护数据时误判
                            if (RegionItems != null && RegionItems.Keys.Count > 0)
                            {
                                foreach (var item in dictLocationRegion)
                                {
                                    // The key parts are department, region, column IID and cell
                                    // IID.
                                    string[] itemKey = item.Key.Split('|');
                                    string dep = itemKey[0];
                                    string region = itemKey[1];
                                    string columnIID = itemKey[2];
                                    string cellIID = itemKey[3];
                                    // The running sum is reset for each region key, reusing the
                                    // variable from the account shares.
                                    tmpTatal = 0m;

                                    foreach (var item2 in RegionItems)
                                    {
                                        // Only the region named in the key is expanded; the break
                                        // stops scanning once it has been handled.
                                        if (item2.Key.Equals(region))
                                        {
                                            decimal tatalActual = item.Value.Sum(m => m.Value);
                                            for (int i = 0; i < item2.Value.Count; i++)
                                            {
                                                string tmpItem2 = item2.Value[i];
                                                decimal calPercent;
                                                // The last location listed for the region gets 100
                                                // minus the earlier shares unless its own share is
                                                // exactly 100. Locations A, B and C with equal
                                                // actuals get 33.3333, 33.3333 and 33.3334.
                                                if (i == item2.Value.Count - 1)
                                                {
                                                    decimal tmpActual = 0m;
                                                    if (item.Value.ContainsKey(tmpItem2))
                                                    {
                                                        tmpActual = item.Value[tmpItem2];
                                                    }
                                                    calPercent = tatalActual == decimal.Zero ? decimal.Zero : MathExt.Round(tmpActual / tatalActual * 100, 4);
                                                    //不足一百的部分 用末尾数据补足
                                                    if (calPercent != 100)
                                                    {
                                                        calPercent = MathExt.Round(100 - tmpTatal, 4);
                                                    }
                                                }
                                                else if (item.Value.ContainsKey(tmpItem2))
                                                {

                                                    calPercent = tatalActual == decimal.Zero ? decimal.Zero : MathExt.Round(item.Value[tmpItem2] / tatalActual * 100, 4);
                                                    tmpTatal += calPercent;
                                                }
                                                else
                                                {
                                                    // A listed location with no recorded actual gets 0
                                                    // and does not add to the running sum, yet it still
                                                    // receives a row.
                                                    calPercent = 0m;
                                                }
                                                // The key's column IID was taken from a Total column
                                                // of this budget, so the lookup finds it; its
                                                // BaseMonth is stored as the row's AYM.
                                                var column = budget.Columns.Where(m => m.ColumnType == BudgetColumnType.Total && m.IID.ToString() == columnIID).First();
                                                DataRow newRow = emptyDt.NewRow();
                                                newRow["BudgetIID"] = budget.IID.ToString();
                                                newRow["BudgetCellIID"] = cellIID;
                                                newRow["DepartmentID"] = dep;
                                                newRow["LocationID"] = tmpItem2;
                                                newRow["Percentages"] = calPercent.ToString();
                                                newRow["AYM"] = column.BaseMonth;
                                                newRow["ParentID"] = item2.Key;
                                                emptyDt.Rows.Add(newRow);
                                            }
                                            break;
                                        }
                                    }
                                }
                                // Rows exist only if some region key was found in the region list;
                                // the whole table for this cell is saved in one call.
                                if (emptyDt.Rows.Count > 0)
                                {
                                    SaveDepAndLocRegions(budget.IID.ToString(), emptyDt);
                                }
                            }
                        }
                        #endregion

                        //计算占比
                        //department and list and column 
                        foreach (var dic in dicColumn)
                        {
                            // Each dicColumn key is "department|location" and is split back into
                            // its two IDs.
                            string[] dicKey = dic.Key.Split('|');
                            string dep = dicKey[0];
                            string loc = dicKey[1];
                            decimal tatalActual = 0m;
                            decimal columnTatal = 0m;
                            // The sum across all Total columns for this pair is the denominator
                            // for its column shares.
                            tatalActual = dic.Value.Sum(m => m.Value);

                            foreach (var column in totalBudgetColumns)
                            {
                                decimal percentages = 0m;
                                // The last Total column takes 100 minus the earlier shares unless
                                // its own share is exactly 100. Sums of 1 and 2 give 33.3333 and
                                // then 66.6667. When every sum is zero, the remainder would be 100
                                // and is set to 0 instead.
                                if (totalBudgetColumns.IndexOf(column) == totalBudgetColumns.Count - 1)
                                {
                                    decimal tmpActual = 0m;
                                    if (dic.Value.ContainsKey(column.IID))
                                    {
                                        tmpActual = dic.Value[column.IID];
                                    }
                                    percentages = tatalActual == decimal.Zero ? decimal.Zero : MathExt.Round(tmpActual / tatalActual * 100, 4);
                                    //不足一百的部分 用末尾数据补足
                                    if (percentages != 100)
                                    {
                                        percentages = MathExt.Round(100 - columnTatal, 4);
                                        if (percentages == 100)
                                        {
                                            percentages = 0m;
                                        }
                                    }
                                }
                                else if (dic.Value.ContainsKey(column.IID))
                                {

                                    percentages = tatalActual == decimal.Zero ? decimal.Zero : MathExt.Round(dic.Value[column.IID] / tatalActual * 100, 4);
                                    columnTatal += percentages;
                                }
                                // One row is written per pair for every Total column, including
                                // columns where the pair had no data, which get 0.
                                BudgetDepAndLocYTDConfig depAndLoc = new BudgetDepAndLocYTDConfig();
                                depAndLoc.IID = Guid.NewGuid();
                                depAndLoc.BudgetIID = budget.IID;
                                depAndLoc.BudgetCellIID = cell.IID;
                                depAndLoc.BudgetColumnIID = column.IID;
                                depAndLoc.Percentages = percentages.ToString();
                                depAndLoc.DepartmentID = dep;
                                depAndLoc.LocationID = loc;
                                depAndLocs.Add(depAndLoc);
                            }
                        }
                    }
                }
            }
            //将部门地点对应的比例做保存
            if (depAndLocs.Count > 0)
            {
                // All the column-split rows for every cell of the budget are saved in a single
                // call.
                SaveDepAndLocYTDConfigs(budget.IID, depAndLocs);
            }
            return defaultdatas;
        }

        /// <summary>
        /// Collects the distinct accounts found in the ledger's balance table for each From-To
        /// range of FullAccount. It returns the empty three-column table when the list is empty or
        /// no table name is found.
        /// </summary>
        private DataTable GetAllCellAccount(ICollection<AccountFilter> list, int dataSource)
        {
            DataTable result = new DataTable();
            result.Columns.Add("Account", typeof(string));
            result.Columns.Add("SubAccount", typeof(string));
            result.Columns.Add("FullAccount", typeof(string));

            if (list != null && list.Count > 0)
            {
                //切割后tableName需要拼接
                string dataTableName = GetDataSourceTableName(dataSource);

                if (!string.IsNullOrEmpty(dataTableName))
                {
                    foreach (var af in list)
                    {
                        // One query runs per range; From and To are placed into the comparison as
                        // given, and the rows come back grouped and ordered by FullAccount.
                        DataTable dt = FI.FIC.FrsCalculator.FRPTService.GetDatatableFromData(
                            string.Format(@"select Account,SubAccount,FullAccount from [{0}]", dataTableName)
                            + @" where FullAccount >= {0} AND FullAccount <= {1} 
                                group by Account,SubAccount,FullAccount order by FullAccount", af.From, af.To);
                        foreach (DataRow row in dt.Rows)
                        {
                            result.ImportRow(row);
                        }
                    }
                }
            }
            // Overlapping ranges can return the same account twice, so the rows are made unique by
            // FullAccount.
            result = DataTableHelper.Distinct(result, "FullAccount");
            return result;
        }

        /// <summary>
        /// 根据数据源ID获取余额表名
        /// </summary>
        /// <param name="dataSourceID"></param>
        private string GetDataSourceTableName(int dataSourceID)
        {
            // Reads the TableName of the DATASOURCE row with this ID; if there is no row, the
            // result stays empty and callers treat that as unusable.
            DataTable dt = FI.FIC.FrsCalculator.FRPTService.GetDatatable("SELECT * FROM DATASOURCE WHERE ID={0}", dataSourceID);
            string dataTableName = "";
            if (dt.Rows.Count > 0)
            {
                dataTableName = dt.Rows[0]["TableName"].ToString();
            }
            return dataTableName;
        }

        /// <summary>
        /// 判断对应余额表可用性
        /// </summary>
        /// <param name="tableName"></param>
        private bool CanUseData(string tableName)
        {
            // Any exception from reading one row turns into false, so the result only says whether
            // the table can be read at all.
            string sql = String.Format(@"select top 1 * from [{0}]", tableName);
            try
            {
                FI.FIC.FrsCalculator.FRPTService.ExecDataSQL(sql, 120);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Calculates the department and location filter.
        /// </summary>
        /// <param name="departmentFilter">The department filter.</param>
        /// <param name="branchFilter">The branch filter.</param>
        /// <param name="department">The department.</param>
        /// <param name="location">The location.</param>
        private static void CalcDepartmentAndLocationFilter(string departmentFilter, string branchFilter,
            out List<string> department, out List<string> location, DLTreeNode departmentTree, DLTreeNode locationTree)
        {
            // A blank filter is treated as "ALL" before being expanded to leaf IDs through the
            // matching tree.
            department = new List<string>();
            location = new List<string>();

            if (string.IsNullOrWhiteSpace(departmentFilter))
                departmentFilter = "ALL";
            department = BudgetCalculator.GetLeafNodeDepartmentIDs(new List<string>() { departmentFilter }, departmentTree);

            if (string.IsNullOrWhiteSpace(branchFilter))
                branchFilter = "ALL";
            location = BudgetCalculator.GetLeafNodeLocationIDs(new List<string>() { branchFilter }, locationTree);
        }

        /// <summary>
        /// 获取预算对应的会计科目
        /// </summary>
        /// <param name="list">预算的会计科目</param>
        private string GetCellAccountSQL(List<BudgetAccount> list)
        {
            // Each FullAccount has its single quotes doubled and is wrapped in quotes, and the
            // trailing comma is removed: A'1 and B give "'A''1','B'". A null FullAccount gives
            // "''", and an empty or null list gives "".
            string result = "";
            if (list != null && list.Count > 0)
            {
                foreach (var v in list)
                {
                    result += String.Format("'{0}',", v.FullAccount == null ? null : v.FullAccount.Replace("'", "''"));
                }
                if (result.Length > 0)
                    return result.Substring(0, result.Length - 1);
                else
                    return result;
            }
            return result;
        }

        /// <summary>
        /// 合并年月
        /// </summary>
        /// <param name="tmpYear"></param>
        /// <param name="month"></param>
        private static string ToAYM(int tmpYear, int month)
        {
            // Builds the same year-month format used inline above: month 7 appends "07" and month
            // 12 appends "12".
            return tmpYear.ToString() + (month < 10 ? "0" + month : month.ToString());
        }
    }
}
