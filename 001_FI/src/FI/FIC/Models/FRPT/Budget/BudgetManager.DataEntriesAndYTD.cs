/*
 * Saves budget data entries and manages the per-department and per-location factor settings of a
 * budget. In the region save, each amount entered in an Adjust column is split across locations,
 * by region percentages or evenly for text cells. Ten worker threads then recompute every
 * department|location pair through BudgetCalculator, and the old rows are replaced by a bulk
 * insert in one data transaction. The direct save deletes the current rows, prunes group-formula
 * rows outside fixed filters, rewrites the cell texts in a separate transaction and saves the
 * entries. The remaining static helpers read, copy, replace and delete BudgetDepAndLocYTDConfig
 * rows, and look up versions, names and region counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Collections;
using Zenlanix.Data;
using FI.FIC;
using FI.FIC.Models.FRPT;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.FrsCalculator;
using System.Threading;

namespace FI.FIC.Models.FRPT.Budget
{
    public partial class BudgetManager
    {
        /// <summary>
        /// 保存预算草稿数据
        /// </summary>
        /// <param name="dataEntries"></param>
        public void SaveBudgetRegionDataEntrys(List<BudgetDataEntry> dataEntries, Guid budgetIID)
        {
            // Any failure in the whole region save is logged under "SaveBudgetRegionEntry" and
            // then thrown again to the caller.
            try
            {
                // The department and location are taken from the first saveable entry. Every
                // region lookup, dictionary key and delete below uses this single pair, so the
                // batch is treated as belonging to one department and location.
                string depId = "";
                string locId = "";
                if (dataEntries != null && dataEntries.Count > 0)
                {
                    var t = dataEntries.First(m => m.CanSave);
                    if (t != null)
                    {
                        depId = t.BudgetDepartment;
                        locId = t.BudgetLocation;
                    }
                }
                // These are the region configurations for this budget and department under this
                // location; they hold the percentages used to split Adjust amounts below.
                var regions = GetDepAndLocRegions(budgetIID.ToString(), depId, locId);
                var budgetStructure = GetBudgetStructureByIID(budgetIID.ToString());
                // These are all locations linked under locId. They are the targets when a text
                // cell has no region configuration and is split evenly.
                DataTable dtTmp = FRPTService.GetLocationsAllLinkedChild(locId);
                List<string> locList = new List<string>();
                foreach (DataRow row in dtTmp.Rows)
                {
                    locList.Add(row["ID"].ToString());
                }

                // With no linked locations the method returns before anything is deleted or
                // written.
                if (locList.Count == 0) return;
                List<string> depAndLocList = new List<string>();
                // dic maps the key from GetDicKey(department, location, column, cell) to the
                // amount given to that location; amounts add up when several entries hit the same
                // key.
                Dictionary<string, decimal> dic = new Dictionary<string, decimal>();
                Dictionary<Guid, BudgetColumn> dicColumn = new Dictionary<Guid, BudgetColumn>();
                Dictionary<Guid, BudgetCell> dicCell = new Dictionary<Guid, BudgetCell>();
                // These lookups by IID are used on both the calling thread and the workers.
                // Dictionary.Add throws if the structure holds two columns or cells with the same
                // IID.
                foreach (var column in budgetStructure.Columns)
                    dicColumn.Add(column.IID, column);
                foreach (var cell in budgetStructure.Cells)
                    dicCell.Add(cell.IID, cell);

                foreach (var data in dataEntries)
                {
                    if (data.CanSave)
                    {
                        // The indexers throw KeyNotFoundException when an entry refers to a column
                        // or cell that is not in the budget structure.
                        BudgetColumn column = dicColumn[data.BudgetColumnIID];
                        BudgetCell cell = dicCell[data.BudgetCellIID];
                        var budgetData = data.BudgetData;
                        // Only Number and BudgetText cells in Adjust columns are distributed here;
                        // all other entries get their values later from the calculator.
                        if (cell.CellType == BudgetCellType.Number || cell.CellType == BudgetCellType.BudgetText)
                        {
                            if (column.ColumnType == BudgetColumnType.Adjust)
                            {
                                // Regions are matched on the column's BaseMonth, compared as a
                                // string with AYM, and on the department, the parent location and
                                // the cell.
                                List<BudgetRegionConfig> lstRegions = regions.Where(t => t.AYM == column.BaseMonth.ToString()
                                   && t.DepartmentID == depId
                                   && t.ParentID == locId
                                   && t.BudgetCellIID == data.BudgetCellIID.ToString()).ToList();
                                decimal amountTmp = 0;
                                // Without a region configuration, text cells are split evenly over
                                // locList. Number cells fall through to the continue and add
                                // nothing, not even a department|location pair.
                                if (lstRegions == null
                                    || lstRegions.Count == 0)
                                {
                                    if (cell.CellType == BudgetCellType.BudgetText)
                                    {
                                        for (int i = 0; i < locList.Count; i++)
                                        {
                                            decimal monAmount = 0;
                                            if (i != locList.Count - 1)
                                            {
                                                // Each location except the last gets the rounded
                                                // share, and the last gets the remainder, so the
                                                // parts sum exactly. For 100 over 3 locations:
                                                // 33.33, then 33.33 (running total 66.66), then 100
                                                // - 66.66 = 33.34.
                                                monAmount = MathExt.Round(budgetData / locList.Count, 2);
                                                amountTmp += monAmount;
                                            }
                                            else
                                            {
                                                monAmount = budgetData - amountTmp;

                                            }
                                            string key = GetDicKey(depId, locList[i], data.BudgetColumnIID.ToString(), data.BudgetCellIID.ToString());
                                            if (!dic.ContainsKey(key))
                                                dic.Add(key, monAmount);
                                            else
                                                dic[key] += monAmount;
                                            // depAndLocList keeps each department|location pair
                                            // once. It drives both the recalculation and the
                                            // deletion of old rows.
                                            string str = depId + "|" + locList[i];
                                            if (!depAndLocList.Contains(str))
                                                depAndLocList.Add(str);
                                        }
                                    }

                                    continue;
                                }

                                // For a percentage split, each region but the last gets budgetData
                                // * Percentages / 100 rounded to two places, and the last takes
                                // whatever is left. With 1000 and 30/30/40 this gives 300, 300,
                                // 400; with 30/30/30 the last still gets 400, because it ignores
                                // its own percentage.
                                for (int i = 0; i < lstRegions.Count; i++)
                                {
                                    BudgetRegionConfig region = lstRegions[i];
                                    decimal monAmount = 0;
                                    if (i != lstRegions.Count - 1)
                                    {
                                        // Percentages is stored as a string and converted here; a
                                        // non-numeric value throws and ends the whole save.
                                        monAmount = MathExt.Round((budgetData * Convert.ToDecimal(region.Percentages) / 100), 2);
                                        amountTmp += monAmount;
                                    }
                                    else
                                    {
                                        monAmount = budgetData - amountTmp;
                                    }

                                    string key = GetDicKey(depId, region.LocationID, data.BudgetColumnIID.ToString(), data.BudgetCellIID.ToString());
                                    if (!dic.ContainsKey(key))
                                        dic.Add(key, monAmount);
                                    else
                                        dic[key] += monAmount;
                                    string locKey = depId + "|" + region.LocationID;
                                    if (!depAndLocList.Contains(locKey))
                                        depAndLocList.Add(locKey);
                                }

                            }

                        }
                    }
                }


                // The department and location trees are loaded once and shared by the calculators
                // of all worker threads.
                DLTreeNode department = DLTreeNode.LoadFromDataTable(FRPTService.GetAllDepartment());
                DLTreeNode location = DLTreeNode.LoadFromDataTable(FRPTService.GetAllLocation());
                // dt has the BudgetDataEntry row shape. It is filled only after all threads
                // finish, and its TableName is the bulk copy target.
                DataTable dt = InitBudgetDataEntry();
                //创建线程池
                Stack<Thread> threadPool = new Stack<Thread>();
                // The work queue holds the department|location pairs; workers pop them, so they
                // are processed in reverse order of depAndLocList.
                Stack<string> _DepAndLocList = new Stack<string>(depAndLocList);
                // _Entries collects the finished rows from all workers; every access is guarded by
                // lock(_Entries).
                List<object[]> _Entries = new List<object[]>();
                // _Entries keeps only the first exception from any worker; it is thrown after all
                // threads are joined.
                Exception _threadError = null;
                // The budget structure is loaded once more and passed to every calculator as the
                // template to fill for a pair.
                BudgetInfo _TMPBUDGET = GetBudgetStructureByIID(budgetIID.ToString());
                //启动10个线程执行线程任务
                for (int i = 0; i < 10; i++)
                {
                    // Each of the ten threads keeps popping pairs until the queue is empty.
                    Thread thread = new Thread(new ThreadStart(() =>
                    {
                        try
                        {
                        while (_DepAndLocList.Count > 0)
                        {
                            string item = null;
                            // Count is checked again under the lock because another thread may
                            // take the last item after the outer check. If that happens, item
                            // stays null and the loop ends on its next check.
                            lock (_DepAndLocList)
                            {
                                if (_DepAndLocList.Count > 0)
                                {
                                    item = _DepAndLocList.Pop();
                                }
                            }
                            if (!string.IsNullOrEmpty(item))
                            {
                                // Each pair gets a new BudgetCache, so formula caching is never
                                // shared across pairs or threads.
                                BudgetCache budgetcache = new BudgetCache();
                                string[] depAndLocArrays = item.Split('|');

                                // The calculator is built for the current year and month, the
                                // pair's department and location, and "en-us", and fills the
                                // template with that pair's entries.
                                BudgetCalculator budgetCalculator = new BudgetCalculator(DateTime.Now.Year, DateTime.Now.Month
                                    , depAndLocArrays[0], depAndLocArrays[1], "en-us");
                                budgetCalculator.DepartmentTree = department;
                                budgetCalculator.LocationTree = location;
                                BudgetInfo tmpBudget = budgetCalculator.GetBudgetByBudgetIID(_TMPBUDGET);


                                // Only non-null saveable entries are processed. They are sorted by
                                // the CellType enum value of their cell, which decides which
                                // values are already updated in tmpBudget when formulas read it; a
                                // missing cell sorts as a default BudgetCell.
                                List<BudgetDataEntry> dataEntriesList = tmpBudget.DataEntries.Where(m => m != null && m.CanSave).ToList();
                                if (_TMPBUDGET.Cells != null && _TMPBUDGET.Cells.Count > 0)
                                    dataEntriesList = dataEntriesList.OrderBy(
                                     m => (tmpBudget.Cells.FirstOrDefault(c => c.IID.Equals(m.BudgetCellIID)) ?? new BudgetCell()).CellType).ToList();
                                foreach (BudgetDataEntry entry in dataEntriesList)
                                {
                                    BudgetCell cell = dicCell[entry.BudgetCellIID];
                                    BudgetColumn column = dicColumn[entry.BudgetColumnIID];

                                    // Number and text cells in non-static columns take the
                                    // distributed amount when dic has their key; otherwise they
                                    // keep the calculator's value. Formula cells in non-static
                                    // columns are recomputed from tmpBudget by row and column
                                    // order index.
                                    if (cell.CellType == BudgetCellType.Number || cell.CellType == BudgetCellType.BudgetText)
                                    {
                                        if (column.IsStaticColumn == false)
                                        {
                                            string key = GetDicKey(entry.BudgetDepartment, entry.BudgetLocation,
                                                entry.BudgetColumnIID.ToString(), entry.BudgetCellIID.ToString());
                                            decimal amount = 0;
                                            if (dic.TryGetValue(key, out amount))
                                                entry.BudgetData = amount;
                                        }
                                    }
                                    else if (cell.CellType == BudgetCellType.Formula && column.IsStaticColumn == false)
                                        entry.BudgetData = BudgetFormula.CalcFormula(tmpBudget, cell.OrderIndex, column.OrderIndex, budgetcache);

                                    // A negative formula cell has its sign flipped unless the
                                    // budget uses absolute values (UseABS not 0). Static columns
                                    // are never flipped.
                                    if (cell.CellType == BudgetCellType.Formula && cell.IsNegative == 1 && !column.IsStaticColumn && _TMPBUDGET.UseABS == 0)
                                        entry.BudgetData *= -1;

                                    // List is not thread-safe, so each worker adds its rows under
                                    // this lock.
                                    lock (_Entries)
                                    {
                                        // The order of this array must match the column mapping
                                        // when rows are built after the join.
                                        _Entries.Add(new object[]{entry.IID,
                                                                entry.BudgetIID,
                                                                entry.BudgetCellIID,
                                                                entry.BudgetColumnIID,
                                                                entry.BudgetYear,
                                                                entry.BudgetMonth,
                                                                entry.BudgetData,
                                                                entry.BudgetLocation,
                                                                entry.BudgetDepartment});

                                    }

                                }
                            }

                        }
                        }
                        catch (Exception threadEx)
                        {
                            // The queue lock also guards _threadError, and only the first error is
                            // kept. This thread stops, and the others go on draining the queue.
                            lock (_DepAndLocList)
                            {
                                if (_threadError == null) _threadError = threadEx;
                            }
                        }
                    }));
                    // Threads are named calcEntry0 to calcEntry9.
                    thread.Name = "calcEntry" + i.ToString();
                    thread.Start();
                    threadPool.Push(thread);
                }

                //等待线程执行完成
                while (threadPool.Count > 0)
                {
                    // Joining every thread guarantees _Entries is complete and no worker is still
                    // writing.
                    threadPool.Pop().Join();
                }
                // A worker error is thrown here, before the transaction, so no rows are deleted or
                // inserted.
                if (_threadError != null) throw _threadError;
                // Deleting the old rows and bulk-inserting the new ones share one data
                // transaction, so they commit together.
                using (FIDbTransaction tran = FRPTService.BeginDataDbTransaction())
                {
                    foreach (string str in depAndLocList)
                    {
                        string[] arrays = str.Split('|');
                        //删除相关部门课程下已经存在的数据 BudgetDataEntry 表中数据
                        FRPTService.ExecSQL("delete from BudgetDataEntry where BudgetDepartment={0} and BudgetLocation={1} and BudgetIID={2}", tran, depId, arrays[1], budgetIID);
                    }
                    // Each collected array becomes one row, with columns assigned in the order the
                    // workers filled it.
                    foreach (object[] values in _Entries)
                    {
                        DataRow row = dt.NewRow();
                        row["IID"] = values[0];
                        row["BudgetIID"] = values[1];
                        row["BudgetCellIID"] = values[2];
                        row["BudgetColumnIID"] = values[3];
                        row["BudgetYear"] = values[4];
                        row["BudgetMonth"] = values[5];
                        row["BudgetData"] = values[6];
                        row["BudgetLocation"] = values[7];
                        row["BudgetDepartment"] = values[8];
                        dt.Rows.Add(row);
                    }
                    // The longer command timeout applies to the bulk copy that follows.
                    tran.CommandTimeout = 300;
                    tran.BulkCopy(dt, dt.TableName);

                    tran.Commit();
                }

            }
            catch (Exception ex)
            {
                RPTPubFun.WriteToLog("ERROR", "FRPT", "SaveBudgetRegionEntry", ex.ToString());
                throw ex;
            }
        }
        /// <summary>
        /// 保存预算数据
        /// </summary>
        /// <param name="dataEntries">数据集</param>
        /// <param name="budgetIID">预算标识</param>
        /// <param name="deleteAll">是否删除全部数据 经理人通过直接输入方式保存时 会使用到</param>
        /// <param name="languageCode">语言编码只有保存部门经理人填报的值时有用</param>
        /// <param name="cellTexts">预算项目文本内容信息集合</param>
        public void SaveBudgetDataEntrys(List<BudgetDataEntry> dataEntries, Guid budgetIID, bool deleteAll, string languageCode, List<CellTextValue> cellTexts)
        {
            // Both deletes and SaveBudgetData use tran. SaveBudgetTextColumn opens and commits its
            // own transaction, so its text changes are not rolled back if a later step fails.
            using (FIDbTransaction tran = FRPTService.BeginDataDbTransaction())
            {
                try
                {
                    string depId = "";
                    string locId = "";
                    // When deleteAll is true, depId and locId stay empty and are passed that way
                    // to the delete.
                    if (!deleteAll && dataEntries != null && dataEntries.Count > 0)
                    {
                        var t = dataEntries.First(m => m.CanSave);
                        if (t != null)
                        {
                            depId = t.BudgetDepartment;
                            locId = t.BudgetLocation;
                        }
                    }
                    //删除预算当前版本的明细数据
                    DeleteBudgetDataEntrys(budgetIID, tran, deleteAll, depId, locId);
                    //删除预算固定设置的部门为无权限
                    if (!deleteAll)
                        DeleteFixedBudgetDataEntrys(budgetIID, tran);
                    //保存预算预览界面文本项数据
                    SaveBudgetTextColumn(cellTexts, budgetIID, languageCode);
                    SaveBudgetData(dataEntries, tran);
                    tran.Commit();
                }
                catch
                {
                    // On any failure the deletes and inserts made through tran are rolled back and
                    // the exception is thrown again unchanged.
                    tran.Rollback();
                    throw;
                }
                finally
                {
                    // The connection is closed whether the transaction committed or rolled back.
                    tran.Connection.Close();
                }
            }
        }

        //保存预算预览界面文本项数据
        private void SaveBudgetTextColumn(List<CellTextValue> cellTexts, Guid budgetIID, string languageCode)
        {
            // Nothing is written when no texts are given, so existing cell texts stay untouched.
            if (cellTexts == null || cellTexts.Count == 0)
                return;
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (var cellText in cellTexts)
            {
                // Keys are lowercased GUID strings so they match the lowercased row IIDs below
                // whatever the case. A duplicate CellIID makes Add throw.
                dic.Add(cellText.CellIID.ToString().ToLower(), cellText.EnterText);
            }
            using (FIDbTransaction trans = FRPTService.BeginDbTransaction())
            {
                try
                {
                    // All cells of the budget and its language rows for languageCode are loaded,
                    // changed in memory and written back whole.
                    DataTable dtTmp = trans.GetDataTableBySQL(string.Format("SELECT * FROM BudgetCell WHERE BudgetIID='{0}' order by IID", budgetIID));
                    DataTable dtLang = trans.GetDataTableBySQL("select * from BudgetCellLanguage where BudgetIID={0} and LanguageCode={1} order by BudgetCellIID", budgetIID, languageCode);
                    for (int row = 0; row < dtTmp.Rows.Count; row++)
                    {
                        DataRow r = dtTmp.Rows[row];
                        string key = r["IID"].ToString().ToLower();
                        // Only cells with a supplied text are changed: EnterText is set on the
                        // cell row, and the matching language row is updated or created.
                        if (dic.ContainsKey(key))
                        {
                            string txt = dic[key];
                            r["EnterText"] = txt;
                            DataRow l = null;
                            // This is a linear search for the language row of this cell, comparing
                            // the boxed IID values with Equals.
                            foreach (DataRow e in dtLang.Rows)
                            {
                                if (e["BudgetCellIID"].Equals(r["IID"]))
                                {
                                    l = e;
                                    break;
                                }
                            }
                            if (l != null)
                            {
                                l["EnterText"] = txt;
                            }
                            else
                            {
                                // A new language row copies the cell's Description, so the
                                // language table has a full row for this cell.
                                DataRow newRow = dtLang.NewRow();
                                newRow["BudgetIID"] = budgetIID;
                                newRow["BudgetCellIID"] = r["IID"];
                                newRow["LanguageCode"] = languageCode;
                                newRow["Description"] = r["Description"];
                                newRow["EnterText"] = txt;
                                dtLang.Rows.Add(newRow);
                            }
                        }
                    }
                    // The rows are replaced by deleting all cells of the budget and the language
                    // rows for this language, then bulk-copying the in-memory tables back.
                    // Unchanged rows are rewritten too, in one transaction.
                    FRPTService.ExecSQL(string.Format("Delete FROM BudgetCell WHERE BudgetIID='{0}'", budgetIID), trans);
                    FRPTService.ExecSQL("Delete FROM BudgetCellLanguage WHERE BudgetIID={0} and LanguageCode={1}", trans, budgetIID, languageCode);
                    trans.CommandTimeout = 300;
                    trans.BulkCopy(dtTmp, "BudgetCell");
                    trans.BulkCopy(dtLang, "BudgetCellLanguage");
                    trans.Commit();

                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
                finally
                {
                    trans.Connection.Close();
                }
            }

        }


        //删除预算中固定部门不符合的数据
        private void DeleteFixedBudgetDataEntrys(Guid budgetIID, FIDbTransaction tran)
        {
            // The budget is loaded to inspect its cells; only GroupFormula cells carry the filters
            // used here.
            BudgetInfo budgetInfo = GetBudgetByIID(budgetIID.ToString());
            StringBuilder sb = new StringBuilder();
            foreach (BudgetCell cell in budgetInfo.Cells)
            {
                if (cell.CellType == BudgetCellType.GroupFormula)
                {
                    string dep = string.Empty;
                    string loc = string.Empty;
                    // A fixed filter is a "department|location" string; otherwise the cell's
                    // department and branch filters apply.
                    if (cell.CellIsFixedDepAndLoc())
                    {
                        string[] arrays = cell.FixedFilter.Split('|');
                        dep = arrays[0];
                        loc = arrays[1];
                    }
                    else
                    {
                        dep = cell.DepartmentFilter;
                        loc = cell.BranchFilter;
                    }
                    if (!string.IsNullOrEmpty(dep) || !string.IsNullOrEmpty(loc))
                    {
                        // The statement starts with "(1=2" so that each optional clause can begin
                        // with "or". For a department filter "A,B" it becomes "... and (1=2 or
                        // BudgetDepartment not in('A','B') );", which deletes the cell's rows
                        // outside the listed departments.
                        sb.AppendFormat("delete from BudgetDataEntry where BudgetCellIID='{0}' and (1=2 ", cell.IID);
                        if (!string.IsNullOrEmpty(dep))
                        {
                            // Each comma-separated value is quoted, with single quotes doubled
                            // inside it.
                            dep = string.Join(",", dep.Split(',').Select(m => string.Format("'{0}'", m.Replace("'", "''"))).ToArray());
                            sb.AppendFormat(" or BudgetDepartment not in({0}) ", dep);
                        }
                        if (!string.IsNullOrEmpty(loc))
                        {
                            loc = string.Join(",", loc.Split(',').Select(m => string.Format("'{0}'", m.Replace("'", "''"))).ToArray());
                            sb.AppendFormat(" or BudgetLocation not in({0}) ", loc);
                        }
                        sb.AppendLine(");");
                    }

                }
            }
            // All per-cell delete statements run as one batch inside the caller's transaction;
            // with no filtered cells nothing runs.
            if (sb.Length > 0)
            {
                FRPTService.ExecSQL(sb.ToString(), tran);
            }




        }

        /// <summary>
        /// 获取预算最大的版本号
        /// </summary>
        /// <param name="budgetName"></param>
        /// <returns></returns>
        public static string GetMaxBudgetVersion(string budgetName)
        {
            // If the budget name has no version yet, the max query yields nothing and "1" is
            // returned; otherwise the highest version is returned as text.
            string version = FRPTService.GetRC1String("select max(BudgetVersion) from [Budget] where [BudgetName]={0}", budgetName);
            if (string.IsNullOrEmpty(version))
                return "1";
            return version;
        }

        #region 处理指定部门因子 在成本中心设置存在指定SAP部门
        /// <summary>
        /// 获取指定预算和项目的指定部门因子
        /// </summary>
        /// <param name="budgetIID"></param>
        /// <param name="budgetCellIID"></param>
        /// <returns></returns>
        public static List<BudgetDepAndLocYTDConfig> GetDepAndLocYTDConfigs(string budgetIID, string budgetCellIID)
        {
            // This returns the factor settings of one budget cell, ordered by department and then
            // location.
            return FRPTService.ExecuteEntitysByAssembly<BudgetDepAndLocYTDConfig>("select * from BudgetDepAndLocYTDConfig where BudgetIID={0} and BudgetCellIID={1} order by DepartmentID,LocationID", budgetIID, budgetCellIID);
        }

        /// <summary>
        /// 获取指定预算的部门因子
        /// </summary>
        /// <param name="budgetIID"></param>
        /// <returns></returns>
        public static List<BudgetDepAndLocYTDConfig> GetDepAndLocYTDConfigs(Guid budgetIID)
        {
            // This returns the factor settings of every cell in the budget, ordered by department
            // and then location.
            return FRPTService.ExecuteEntitysByAssembly<BudgetDepAndLocYTDConfig>("select * from BudgetDepAndLocYTDConfig where BudgetIID={0} order by DepartmentID,LocationID", budgetIID);
        }

        /// <summary>
        /// 返回当前预算指定部门的数据因子
        /// </summary>
        /// <param name="budgetIID"></param>
        /// <param name="departmentID"></param>
        /// <param name="locationID"></param>
        /// <returns></returns>
        public static List<BudgetDepAndLocYTDConfig> GetDepAndLocYTDConfigs(string budgetIID, string departmentID, string locationID)
        {
            // This returns the factor settings of one department and location pair in the budget,
            // across all cells.
            return FRPTService.ExecuteEntitysByAssembly<BudgetDepAndLocYTDConfig>("select * from BudgetDepAndLocYTDConfig where BudgetIID={0} and DepartmentID={1} and LocationID={2}", budgetIID, departmentID, locationID);
        }

        /// <summary>
        /// 实现复制项目的部门因子设置 从IlID的设置复制给DIID
        /// </summary>
        /// <param name="budgetIID"></param>
        /// <param name="sourceIID"></param>
        /// <param name="destIID"></param>
        public static void CopyCellDepAndLocYTDConfigs(Guid budgetIID, Guid sourceIID, Guid destIID)
        {
            // The source cell's settings are loaded and pointed at destIID. Saving them replaces
            // all of the destination's settings, and new row IIDs are generated, so the source
            // rows stay as they are.
            var deplocYTD = FRPTService.ExecuteEntitysByAssembly<BudgetDepAndLocYTDConfig>("select * from BudgetDepAndLocYTDConfig where BudgetIID={0} and BudgetCellIID={1}", budgetIID, sourceIID);
            foreach (BudgetDepAndLocYTDConfig config in deplocYTD)
            {
                config.BudgetCellIID = destIID;
            }
            SaveDepAndLocYTDConfigs(budgetIID, destIID, deplocYTD);
        }
        /// <summary>
        /// 保存指定项目的部门因子
        /// </summary>
        /// <param name="budgetIID"></param>
        /// <param name="budgetCellIID"></param>
        /// <param name="deplocYTD"></param>
        public static void SaveDepAndLocYTDConfigs(Guid budgetIID, Guid budgetCellIID, List<BudgetDepAndLocYTDConfig> deplocYTD)
        {
            // This runs in its own transaction: the cell's existing rows are deleted, then the
            // given list is inserted in their place.
            using (FIDbTransaction tran = FRPTService.BeginDbTransaction())
            {
                try
                {
                    FRPTService.ExecSQL("delete from BudgetDepAndLocYTDConfig where BudgetIID={0} and BudgetCellIID={1}", tran, budgetIID, budgetCellIID);
                    DataTable dt = new DataTable("BudgetDepAndLocYTDConfig");
                    dt.Columns.Add("IID", typeof(System.Guid));
                    dt.Columns.Add("BudgetIID", typeof(System.Guid));
                    dt.Columns.Add("BudgetCellIID", typeof(System.Guid));
                    dt.Columns.Add("BudgetColumnIID", typeof(System.Guid));
                    dt.Columns.Add("Percentages", typeof(System.String));
                    dt.Columns.Add("DepartmentID", typeof(System.String));
                    dt.Columns.Add("LocationID", typeof(System.String));

                    foreach (BudgetDepAndLocYTDConfig item in deplocYTD)
                    {
                        // Each row gets a new IID, while its budget, cell and column IIDs come
                        // from the item itself; the delete above uses the method parameters.
                        dt.Rows.Add(Guid.NewGuid(), item.BudgetIID, item.BudgetCellIID, item.BudgetColumnIID, item.Percentages, item.DepartmentID, item.LocationID);
                    }
                    tran.CommandTimeout = 300;
                    tran.BulkCopy(dt, dt.TableName);
                    tran.Commit();
                }
                catch (Exception e)
                {
                    tran.Rollback();
                    throw e;
                }
                finally
                {
                    tran.Connection.Close();
                }
            }
        }

        /// <summary>
        /// 保存整个预算下所有项目的部门因子
        /// </summary>
        /// <param name="budgetIID"></param>
        /// <param name="deplocaccount"></param>
        public static void SaveDepAndLocYTDConfigs(Guid budgetIID, List<BudgetDepAndLocYTDConfig> deplocaccount)
        {
            using (FIDbTransaction tran = FRPTService.BeginDbTransaction())
            {
                try
                {
                    // All settings of the budget are replaced, for every cell, in one transaction.
                    FRPTService.ExecSQL("delete from BudgetDepAndLocYTDConfig where BudgetIID={0}", tran, budgetIID);
                    DataTable dt = new DataTable("BudgetDepAndLocYTDConfig");
                    dt.Columns.Add("IID", typeof(System.Guid));
                    dt.Columns.Add("BudgetIID", typeof(System.Guid));
                    dt.Columns.Add("BudgetCellIID", typeof(System.Guid));
                    dt.Columns.Add("BudgetColumnIID", typeof(System.Guid));
                    dt.Columns.Add("Percentages", typeof(System.String));
                    dt.Columns.Add("DepartmentID", typeof(System.String));
                    dt.Columns.Add("LocationID", typeof(System.String));
                    foreach (BudgetDepAndLocYTDConfig item in deplocaccount)
                    {
                        dt.Rows.Add(Guid.NewGuid(), item.BudgetIID, item.BudgetCellIID, item.BudgetColumnIID, item.Percentages, item.DepartmentID, item.LocationID);
                    }
                    // This whole-budget replace uses a shorter timeout than the per-cell save.
                    tran.CommandTimeout = 180;
                    tran.BulkCopy(dt, dt.TableName);
                    tran.Commit();
                }
                catch (Exception e)
                {
                    tran.Rollback();
                    throw e;
                }
            }
        }

        /// <summary>
        /// 删除指定预算指定项目的指定部门因子
        /// </summary>
        /// <param name="budgetIID"></param>
        /// <param name="budgetCellIID"></param>
        public static void DeleteDepAndLocYTDConfigs(Guid budgetIID, Guid budgetCellIID)
        {
            // This delete runs on its own, outside any transaction.
            FRPTService.ExecSQL("delete from BudgetDepAndLocYTDConfig where BudgetIID={0} and BudgetCellIID={1}", budgetIID, budgetCellIID);
        }


        #endregion

        /// <summary>
        /// This returns each budget's IID with a display name of the form "Name v Version", sorted
        /// by name and then version.
        /// </summary>
        public static List<ObjectBaseInfo> GetBudgetIDAndNameList()
        {
            List<ObjectBaseInfo> list = new List<ObjectBaseInfo>();
            var dt = FRPTService.GetDataTableBySQL("select IID,BudgetName + ' v ' + cast(BudgetVersion as varchar(200)) from budget order by BudgetName,BudgetVersion");
            foreach (DataRow row in dt.Rows)
            {
                list.Add(new ObjectBaseInfo { IID = row[0].ToString(), Name = row[1].ToString() });
            }
            return list;
        }

        /// <summary>
        /// In design mode both center and secondary budget admins count as admins; otherwise only
        /// center admins do.
        /// </summary>
        private static bool IsBudgetAdmin(UserItem user, bool isdesign)
        {
            if (isdesign)
                return user.BudgetLevel == BudgetLevel.BudgetCenterAdmin || user.BudgetLevel == BudgetLevel.BudgetSecAdmin;
            else
                return user.BudgetLevel == BudgetLevel.BudgetCenterAdmin;
        }

        public static int GetBudgetRegionCount(string budgetIID)
        {
            // The scalar count is cast straight to int.
            return (int)FRPTService.FRSDataDB.GetRC1BySQL("select count(1) from BudgetRegionConfig where BudgetIID={0}", budgetIID);
        }

        public static int GetBudgetRegionCount(string budgetIID, string dep, string loc)
        {
            // The location is compared with ParentID, matching how the region save filters region
            // configurations by parent location.
            return (int)FRPTService.FRSDataDB.GetRC1BySQL("select count(1) from BudgetRegionConfig where BudgetIID={0} and DepartmentID={1} and ParentID={2}", budgetIID, dep, loc);
        }

    }
}
