/*
 * Reads, writes and deletes budget definitions and their department/location account and region
 * rows through FRPTService. Reading a budget starts with its Budget row and then attaches columns
 * and cells, plus languages and accounts unless only the structure is wanted, matching child rows
 * to parents in memory by IID. Account and region writes share one pattern: in one transaction,
 * delete the existing rows for the budget or cell, bulk-insert the replacement table, and commit;
 * on failure, roll back and rethrow, and always close the connection. Some helpers only build SQL
 * text or numbered placeholder lists and leave running it to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.FrsCalculator;
using Zenlanix.Data;
using System.Web.UI.WebControls;

namespace FI.FIC.Models.FRPT.Budget
{
    public partial class BudgetManager
    {
        public BudgetInfo GetBudgetByIID(string iid)
        {
            // Loads the full budget (columns, cells, languages, accounts) without decrypting the
            // lock password.
            return GetBudgetByIID(iid, false, false);
        }

        public BudgetInfo GetBudgetStructureByIID(string iid)
        {
            // Passes onlyInfo=true, so only the Budget row, its columns and its cells come back;
            // languages and accounts are not loaded.
            return GetBudgetByIID(iid, false, true);
        }

        public BudgetInfo GetBudgetByIIDOnlyInfo(string iid, bool hasPwd = true)
        {
            // Reads only the Budget row; no columns, cells or languages are attached. A missing
            // IID returns null rather than throwing.
            DataTable dt = FRPTService.GetDatatable(@"select top 1 * from Budget where IID={0}", iid);
            if (dt == null || dt.Rows == null || dt.Rows.Count <= 0) return null;
            BudgetInfo entity = DataEntityHelper.ToEntity<BudgetInfo>(dt.Rows[0]);

            // Decryption runs only when hasPwd is true, which is the default. Passing false leaves
            // LockPassword as it is stored.
            if (hasPwd)
                DecryptBudgetLockPassword(entity);
            return entity;
        }

        public void SaveBudgetLockInfo(BudgetInfo budget)
        {
            if (budget == null)
                throw new ArgumentNullException("budget");

            using (FIDbTransaction tran = FRPTService.BeginDbTransaction())
            {
                // Must run before the update, because SaveBudgetLockInfoIntoDB writes
                // budget.LockPassword as it stands at that moment.
                EncryptBudgetLockPassword(budget);
                SaveBudgetLockInfoIntoDB(budget, tran);
                tran.Commit();
            }
        }

        private void SaveBudgetLockInfoIntoDB(BudgetInfo budget, FIDbTransaction tran)
        {
            // Only the four lock columns change; the rest of the budget row is untouched. An IID
            // with no matching row updates nothing and raises no error here.
            FRPTService.ExecSQL(@"UPDATE Budget SET Locked={0},LockPassword={1},LockTime={2},LockUser={3} WHERE IID={4}",tran
                                ,budget.Locked,budget.LockPassword,budget.LockTime,budget.LockUser,budget.IID);
        }

        public BudgetInfo GetBudgetByIID(string iid, bool preload,bool onlyInfo=false)
        {
            
            // A missing budget returns null before any child table is queried.
            DataTable dt = FRPTService.GetDatatable(@"select top 1 * from Budget where IID={0}", iid);
            if (dt == null || dt.Rows == null || dt.Rows.Count <= 0) return null;
            BudgetInfo entity = DataEntityHelper.ToEntity<BudgetInfo>(dt.Rows[0]);

            // Here preload only controls decrypting the lock password. In the loop below it also
            // gates adding DepAndLocYTD items.
            if (preload)
                DecryptBudgetLockPassword(entity);

            // Columns and cells are attached on every call, including structure-only loads.
            DataTable dataTable = FRPTService.GetDatatable(@"select * from BudgetColumn where BudgetIID={0}", iid);
            var columns = DataEntityHelper.ToEntityList<BudgetColumn>(dataTable);
            entity.Columns.AddRange(columns);

            dt = FRPTService.GetDatatable(@"select * from BudgetCell where BudgetIID={0}", iid);
            var cells = DataEntityHelper.ToEntityList<BudgetCell>(dt);
            entity.Cells.AddRange(cells);
            // Everything in this block is skipped when onlyInfo is true, so cells and columns then
            // carry no languages or accounts.
            if (!onlyInfo)
            {
                dt = FRPTService.GetDatatable(@"select * from BudgetLanguage where BudgetIID={0}", iid);
                var languages = DataEntityHelper.ToEntityList<BudgetLanguage>(dt);
                entity.Languages.AddRange(languages);

                dt = FRPTService.GetDatatable(@"select * from BudgetColumnLanguage where BudgetIID={0}", iid);
                var columnlags = DataEntityHelper.ToEntityList<BudgetColumnLanguage>(dt);
                bool isloccolumn = false;
                // Any single LocationColumn sets isloccolumn. The same loop attaches each column's
                // languages by matching BudgetColumnIID against column.IID.
                if (entity.Columns != null && entity.Columns.Count > 0)
                {
                    foreach (var column in entity.Columns)
                    {
                        if (column.ColumnType == BudgetColumnType.LocationColumn)
                        {
                            isloccolumn = true;
                        }
                        column.Languages.AddRange(columnlags.Where(m => m.BudgetColumnIID == column.IID));
                    }
                }

                List<BudgetDepAndLocYTDConfig> list = new List<BudgetDepAndLocYTDConfig>();
                // Accounts come back ordered by Account then SubAccount. Where keeps that order,
                // so each cell's Accounts list stays sorted the same way.
                List<BudgetAccount> budgetaccountlist = DataEntityHelper.ToEntityList<BudgetAccount>(FRPTService.GetDatatable(@"select * from BudgetAccount where BudgetIID={0} order by Account,SubAccount", iid));
                List<BudgetCellLanguage> celllags = DataEntityHelper.ToEntityList<BudgetCellLanguage>(FRPTService.GetDatatable(@"select * from BudgetCellLanguage where BudgetIID={0}", iid));
                if (entity.Cells != null && entity.Cells.Count > 0)
                {
                    foreach (var cell in entity.Cells)
                    {
                        cell.Languages.AddRange(celllags.Where(m => m.BudgetCellIID == cell.IID));
                        // Only data entry, factor and rate cells receive accounts. Rows belonging
                        // to other cell types are loaded but attached to no cell.
                        if (CellHasAccount(cell))
                        {
                            cell.Accounts.AddRange(budgetaccountlist.Where(m => m.BudgetCellIID == cell.IID));
                        }
                        if (isloccolumn && !preload)
                        {
                            cell.DepAndLocYTD.AddRange(list.Where(m => m.BudgetCellIID == cell.IID));
                        }
                    }
                }
            }
            return entity;
        }

        public bool CellHasAccount(BudgetCell cell)
        {
            // Returns true for exactly three cell types: DataEntryCell, FactorCell and RateCell.
            // Every other type returns false.
            if (cell.CellType == BudgetCellType.DataEntryCell || cell.CellType == BudgetCellType.FactorCell || cell.CellType == BudgetCellType.RateCell)
            {
                return true;
            }
            else return false;
        }

        private string GetModifyBudgetSQLs(Guid budgetIID)
        {
            // Builds a multi-line script that deletes the budget row and every child table keyed
            // by BudgetIID. It only returns the text; running it is up to the caller.
            var sb = new StringBuilder();
            sb.AppendLine(string.Format("delete from Budget where IID='{0}'  ", budgetIID));
            sb.AppendLine(string.Format("delete from BudgetCell where BudgetIID='{0}' ", budgetIID));
            sb.AppendLine(string.Format("delete from BudgetColumn where BudgetIID='{0}' ", budgetIID));
            sb.AppendLine(string.Format("delete from BudgetLanguage where BudgetIID='{0}' ", budgetIID));
            sb.AppendLine(string.Format("delete from BudgetCellLanguage where BudgetIID='{0}' ", budgetIID));
            sb.AppendLine(string.Format("delete from BudgetColumnLanguage where BudgetIID='{0}' ", budgetIID));
            sb.AppendLine(string.Format("delete from BudgetAccount where BudgetIID='{0}'  ", budgetIID));
            return sb.ToString();
        }

        public DataTable GetBudgetDataEntrys(Guid budgetIID)
        {
            // Returns every data entry of the budget, with no department or location filter.
            return FRPTService.GetDatatableFromData(string.Format("SELECT * FROM BudgetDataEntry WHERE BUDGETIID='{0}'", budgetIID));
        }

        public DataTable GetBudgetDataEntrys(Guid budgetIID, string dep, List<string> loc)
        {
            // budgetIID takes {0} and dep takes {1}. GetListParameters therefore numbers the
            // locations from {2}; for loc ["L1","L2"] it returns "{2},{3}". A null dep is matched
            // as an empty string.
            var args = new List<object> { budgetIID, dep ?? "" };
            string strloc = GetListParameters(loc, args);
            // An empty location list becomes "in (NULL)". In SQL that comparison is never true, so
            // no rows are returned instead of a syntax error. loc itself must not be null, because
            // GetListParameters enumerates it.
            if (strloc.Length == 0)
                strloc = "NULL";
            return FRPTService.GetDatatableFromData("SELECT * FROM BudgetDataEntry WHERE BUDGETIID={0} AND BudgetDepartment={1} AND BudgetLocation in (" + strloc + ")", args.ToArray());
        }

        public DataTable GetBudgetDataEntrys(Guid budgetIID,string dep,string loc)
        {
            // Null department or location is treated as an empty string, so it matches rows stored
            // with blank values.
            return FRPTService.GetDatatableFromData("SELECT * FROM BudgetDataEntry WHERE BUDGETIID={0} AND BudgetDepartment={1} AND BudgetLocation={2}", budgetIID, dep ?? "", loc ?? "");
        }

        private string GetModifyBudgetDepAndLocAccountSQL(BudgetInfo budget)
        {
            // Without a cell filter this deletes every BudgetDepAndLocAccount row of the budget.
            var sql = string.Format("delete from BudgetDepAndLocAccount where BudgetIID='{0}'", budget.IID);
            if (budget.Cells != null && budget.Cells.Count > 0)
            {
                // Rows of data entry and factor cells are kept; rate cells are not in this list,
                // so their rows are deleted. For cells A (DataEntry) and B (Rate), the result is
                // "... and BudgetCellIID not in ('A')".
                var neededRetainCellIIDs = string.Join(",", budget.Cells.Where(m => m.CellType == BudgetCellType.DataEntryCell || m.CellType == BudgetCellType.FactorCell).Select(m => string.Format("'{0}'", m.IID)).ToArray());
                if (!string.IsNullOrEmpty(neededRetainCellIIDs))
                {
                    sql += string.Format("  and BudgetCellIID not in ({0})", neededRetainCellIIDs);
                }
            }
            return sql;
        }

        private string GetModifyBudgetDepAndLocYTDConfigSQL(BudgetInfo budget)
        {
            // sql stays the unfiltered base statement so it can be reused for the second statement
            // below. sql2 accumulates the result.
            string sql = string.Format("delete from BudgetDepAndLocYTDConfig where BudgetIID='{0}'", budget.IID);
            var sql2 = sql;
            bool isloccolumn = false;
            if (budget.Columns != null && budget.Columns.Count > 0)
            {
                // Without a location column, both filters are skipped and the plain delete of
                // every YTD config row of the budget is returned.
                isloccolumn = budget.Columns.FirstOrDefault(m => m.ColumnType == BudgetColumnType.LocationColumn) != null;
                if (isloccolumn)
                {
                    // The first statement keeps rows whose column is a level journal column. If
                    // there are none, it stays unfiltered and removes every row of the budget.
                    var neededRetainCellIIDs = string.Join(",", budget.Columns.Where(m => m.ColumnType == BudgetColumnType.LevelJournalColumn).Select(m => string.Format("'{0}'", m.IID)).ToArray());
                    if (!string.IsNullOrEmpty(neededRetainCellIIDs))
                    {
                        sql2 += string.Format("  and BudgetColumnIID not in ({0})", neededRetainCellIIDs);
                    }

                }
            }
            if (isloccolumn)
            {
                if (budget.Cells != null && budget.Cells.Count > 0)
                {
                    var neededRetainCellIIDs = string.Join(",", budget.Cells.Where(m => m.CellType == BudgetCellType.DataEntryCell).Select(m => string.Format("'{0}'", m.IID)).ToArray());
                    if (!string.IsNullOrEmpty(neededRetainCellIIDs))
                    {
                        // Appends a second delete, separated by ";", that removes rows whose cell
                        // is not a data entry cell. The two run in sequence, so a row survives
                        // only if its column is a level journal column and its cell is a data
                        // entry cell. For column C and cell D the result is "...BudgetColumnIID
                        // not in ('C');...BudgetCellIID not in ('D')".
                        sql2 = sql2 + ";" + sql + string.Format("  and BudgetCellIID not in ({0})", neededRetainCellIIDs);
                    }
                }
            }
            return sql2;
        }

        public DataTable GetBudgetAllDataEntrys(Guid budgetIID,List<string> depts, List<string> locs)
        {
            string sql = "";
            string locsql = "";
            var args = new List<object> { budgetIID };
            // With no departments given, only rows with an empty department match, not every
            // department.
            if (depts == null || depts.Count ==0)
            {
                sql=" and budgetDepartment=''";
            }
            else
            {
                // Department placeholders are numbered right after {0}. The location placeholders
                // that follow continue from there. For depts ["D1","D2"] and locs ["L1"], the
                // filter becomes "in ({1},{2})" and "in ({3})", matching the order of args.
                sql = string.Format(" and budgetDepartment in ({0})", GetListParameters(depts, args));
            }
            // As with departments, a null or empty location list matches only rows with an empty
            // location.
            if (locs == null || locs.Count == 0)
            {
                locsql = " and budgetLocation=''";
            }
            else
            {
                locsql = string.Format(" and budgetLocation in ({0})", GetListParameters(locs, args));
            }
            return FRPTService.GetDatatableFromData("SELECT * FROM BudgetDataEntry WHERE BUDGETIID={0}"+sql+locsql, args.ToArray());
        }

        private string GetListParameters(List<string> list, List<object> args)
        {
            var placeholders = new List<string>();
            foreach (string item in list)
            {
                // Each placeholder index equals the item's position in args at the moment it is
                // appended. That lets several calls share one args list and keep numbers and
                // values aligned.
                placeholders.Add("{" + args.Count + "}");
                args.Add(item);
            }
            return string.Join(",", placeholders.ToArray());
        }

        public string GetListSQL(List<string> list)
        {
            string strlist = "";
            if (list.Count > 0)
            {
                foreach (string item in list)
                {
                    // Each item is wrapped in single quotes and followed by a comma. The trailing
                    // comma is cut below, so ["a","b"] yields "'a','b'". An empty list yields "".
                    // A null list throws on Count.
                    strlist += string.Format("'{0}',", item);
                }
                return strlist.Substring(0, strlist.Length - 1);
            }
            else
            {
                return strlist;
            }
        }

        public static List<BudgetDepAndLocAccount> GetDepAndLocAccounts(Guid budgetIID,Guid budgetCellIID)
        {
            // Returns one cell's rows ordered by Account then SubAccount.
            return FRPTService.ExecuteEntitysByAssembly<BudgetDepAndLocAccount>(@"select * from BudgetDepAndLocAccount where BudgetIID={0} and BudgetCellIID={1} order by Account,SubAccount", budgetIID, budgetCellIID);
        }

        public static BudgetRegionConfig[] GetDepAndLocRegions(string budgetIID, string budgetCellIID)
        {
            // Region rows are read through FRSDataDB, ordered by LocationID. They are saved
            // through BeginDataDbTransaction, while account rows use BeginDbTransaction.
            return FRPTService.FRSDataDB.GetObjectsBySQL<BudgetRegionConfig>(@"select * from BudgetRegionConfig where BudgetIID={0} and BudgetCellIID={1} order by LocationID", budgetIID, budgetCellIID);
            
        }

        public BudgetRegionConfig[] GetDepAndLocRegions(string budgetIID, string dep,string parentloc)
        {
            // Filters by department and parent location instead of by cell. It returns the child
            // regions under parentloc for one department.
            return FRPTService.FRSDataDB.GetObjectsBySQL<BudgetRegionConfig>(@"select * from BudgetRegionConfig where BudgetIID={0} and DepartmentID={1} and ParentID={2} order by LocationID", budgetIID, dep, parentloc);

        }

        public static List<BudgetDepAndLocAccount> GetDepAndLocAccounts(Guid budgetIID)
        {
            return FRPTService.ExecuteEntitysByAssembly<BudgetDepAndLocAccount>(@"select * from BudgetDepAndLocAccount where BudgetIID={0} order by Account,SubAccount", budgetIID);
        }

        public static void CopyCellDepAndLocAccounts(Guid budgetIID, Guid sourceIID, Guid destIID)
        {
            // Only rows of the source cell are read. The source cell's stored rows are left
            // untouched.
            var list= FRPTService.ExecuteEntitysByAssembly<BudgetDepAndLocAccount>(@"select * from BudgetDepAndLocAccount where BudgetIID={0} and BudgetCellIID={1} order by Account,SubAccount", budgetIID, sourceIID);
            foreach(var item in list)
            {
                // Only the cell IID is rewritten; BudgetIID and the account fields are copied as
                // read.
                item.BudgetCellIID = destIID;
            }
            // The destination's existing rows are deleted first. If the source has no rows, the
            // destination ends up empty.
            SaveDepAndLocAccounts(budgetIID, destIID, list);
        }

        public static void SaveDepAndLocAccounts(Guid budgetIID, Guid budgetCellIID, List<BudgetDepAndLocAccount> deplocaccount)
        {
            using (var tran = FRPTService.BeginDbTransaction())
            {
                try
                {
                    // The delete and the bulk insert share one transaction, so a failed insert
                    // rolls back the delete as well.
                    FRPTService.ExecSQL(@"delete from BudgetDepAndLocAccount where BudgetIID={0} and BudgetCellIID={1}", tran, budgetIID, budgetCellIID);

                    DataTable dt = new DataTable("BudgetDepAndLocAccount");
                    dt.Columns.Add("BudgetIID", typeof(Guid));
                    dt.Columns.Add("BudgetCellIID", typeof(Guid));
                    dt.Columns.Add("DepartmentID", typeof(string));
                    dt.Columns.Add("LocationID", typeof(string));
                    dt.Columns.Add("Account", typeof(string));
                    dt.Columns.Add("SubAccount", typeof(string));
                    dt.Columns.Add("FullAccount", typeof(string));
                    dt.Columns.Add("Percentages", typeof(string));
                    dt.Columns.Add("AYM", typeof(string));
                  
                    foreach (var al in deplocaccount)
                    {
                        // BudgetIID and BudgetCellIID come from each item, not from the
                        // parameters. Only rows matching the parameters were deleted, so items
                        // carrying other IIDs are added alongside existing rows.
                        dt.Rows.Add(al.BudgetIID, al.BudgetCellIID, al.DepartmentID, al.LocationID, al.Account, al.SubAccount, al.FullAccount, al.Percentages, al.AYM);
                    }
                    tran.CommandTimeout = 300;//传入大量的数据实例，超时时间是300
                    tran.BulkCopy(dt, "BudgetDepAndLocAccount");

                    tran.Commit();
                }
                catch (Exception ex)
                {
                    // 回滚
                    tran.Rollback();
                    throw ex;
                }
                finally
                {
                    // Runs on success and failure alike, after Commit or Rollback, so the
                    // connection is always closed.
                    tran.Connection.Close();
                }
            }
        }

        public static void SaveDepAndLocRegions(string budgetIID, System.Data.DataTable deplocregion)
        {
            using (var tran = FRPTService.BeginDataDbTransaction())
            {
                try
                {
                    // Clears the region rows of every cell in the budget, not just one. The
                    // caller's table is then bulk-copied as is, so its columns must fit
                    // BudgetRegionConfig.
                    FRPTService.ExecSQL(@"delete from BudgetRegionConfig where BudgetIID={0}", tran, budgetIID);

                    tran.CommandTimeout = 300;//传入大量的数据实例，超时时间是300
                    tran.BulkCopy(deplocregion, "BudgetRegionConfig");

                    tran.Commit();
                }
                catch (Exception ex)
                {
                    // 回滚
                    tran.Rollback();
                    throw ex;
                }
                finally
                {
                    tran.Connection.Close();
                }
            }
        }
        public static void SaveDepAndLocRegions(string budgetIID, string budgetCellIID, List<BudgetRegionConfig> deplocregion)
        {
            using (var tran = FRPTService.BeginDataDbTransaction())
            {
                try
                {
                    // Only the given cell's regions are replaced; other cells of the budget keep
                    // theirs.
                    FRPTService.ExecSQL(@"delete from BudgetRegionConfig where BudgetIID={0} and BudgetCellIID={1}", tran, budgetIID,budgetCellIID);

                    DataTable dt = new DataTable("BudgetRegionConfig");
                    dt.Columns.Add("BudgetIID", typeof(string));
                    dt.Columns.Add("BudgetCellIID", typeof(string));
                    dt.Columns.Add("DepartmentID", typeof(string));
                    dt.Columns.Add("LocationID", typeof(string));
                    dt.Columns.Add("ParentID", typeof(string));
                    dt.Columns.Add("Percentages", typeof(string));
                    dt.Columns.Add("AYM", typeof(string));

                    foreach (var al in deplocregion)
                    {
                        // Entries without a LocationID are dropped rather than stored with a null
                        // location.
                        if (al.LocationID != null)
                        {
                            dt.Rows.Add(al.BudgetIID, al.BudgetCellIID, al.DepartmentID, al.LocationID, al.ParentID, al.Percentages, al.AYM);
                        }
                    }
                    tran.CommandTimeout = 300;//传入大量的数据实例，超时时间是300
                    tran.BulkCopy(dt, "BudgetRegionConfig");

                    tran.Commit();
                }
                catch (Exception ex)
                {
                    // 回滚
                    tran.Rollback();
                    throw ex;
                }
                finally
                {
                    tran.Connection.Close();
                }
            }
        }

        public static void SaveDepAndLocAccounts(Guid budgetIID, List<BudgetDepAndLocAccount> deplocaccount)
        {
            using (var tran = FRPTService.BeginDbTransaction())
            {
                try
                {
                    // Replaces the account rows of every cell in the budget with the given list.
                    // An empty list leaves the budget with no rows.
                    FRPTService.ExecSQL(@"delete from BudgetDepAndLocAccount where BudgetIID={0}", tran, budgetIID);

                    DataTable dt = new DataTable("BudgetDepAndLocAccount");
                    dt.Columns.Add("BudgetIID", typeof(Guid));
                    dt.Columns.Add("BudgetCellIID", typeof(Guid));
                    dt.Columns.Add("DepartmentID", typeof(string));
                    dt.Columns.Add("LocationID", typeof(string));
                    dt.Columns.Add("Account", typeof(string));
                    dt.Columns.Add("SubAccount", typeof(string));
                    dt.Columns.Add("FullAccount", typeof(string));
                    dt.Columns.Add("Percentages", typeof(string));
                    dt.Columns.Add("AYM", typeof(string));

                    foreach (var al in deplocaccount)
                    {
                        dt.Rows.Add(al.BudgetIID, al.BudgetCellIID, al.DepartmentID, al.LocationID, al.Account, al.SubAccount, al.FullAccount, al.Percentages, al.AYM);
                    }
                    tran.CommandTimeout = 300;//传入大量的数据实例，超时时间是300
                    tran.BulkCopy(dt, "BudgetDepAndLocAccount");

                    tran.Commit();
                }
                catch (Exception ex)
                {
                    // 回滚
                    tran.Rollback();
                    throw ex;
                }
                finally
                {
                    tran.Connection.Close();
                }
            }
        }

        public static void DeleteDepAndLocAccounts(Guid budgetIID, Guid budgetCellIID)
        {
            // Runs without a transaction, so the delete stands on its own and is not grouped with
            // other changes.
            FRPTService.ExecSQL(@"delete from BudgetDepAndLocAccount where BudgetIID={0} and BudgetCellIID={1}",budgetIID,budgetCellIID);
        }

        /// <summary>
        /// 添加预算
        /// </summary>
        /// <param name="budget"></param>
        public string AddBudget(BudgetInfo budget)
        {
            if (budget == null)
                throw new ArgumentNullException("budget");

            string message = "";
            using (FIDbTransaction tran = FRPTService.BeginDbTransaction())
            {
                try
                {
                    // An empty message means the budget may be added. Otherwise nothing is saved
                    // and the message is returned to the caller.
                    message = CanAddBudgetInDB(budget, tran);
                    if(string.IsNullOrEmpty(message))
                        SaveBudgetIntoDB(budget, tran);
                    // Commit runs even when the check refused the budget; in that case nothing was
                    // written.
                    tran.Commit();
                }
                catch
                {
                    tran.Rollback();
                    // The original exception is rethrown with its stack trace after the rollback.
                    throw;
                }
                finally
                {
                    tran.Connection.Close();
                }
            }
            return message;
        }
    }
}
