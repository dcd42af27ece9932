/*
 * Rebuilds cached cell value detail for reports that have EXTREFCELL rows, either for every such
 * report or only for those with columns on a given ledger. The batch entry points load the
 * CellValueDetailTemp column names into the shared Columns field, create a fresh semaphore in
 * ThreadPool, and start one thread per report. Each thread waits on that semaphore, so at most
 * PoolSize reports compute at once, and the batch call returns without waiting for them. Per
 * report, a new process id tags every row written to CellValueDetailTemp. Rows are written either
 * by in-process queries plus bulk copy or by stored procedures run through FICCacheDBThread, and a
 * final stored procedure call receives that id and the report id.
 */
using Zenlanix.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading;

namespace FI.FIC.FrsCalculator
{
    public class FICCache
    {
        /// <summary>
        /// Returns true when at least one EXTREFCELL row carries the report id; the id is inlined
        /// into the SQL text in its string form.
        /// </summary>
        public static bool ReportByReferenced(Guid rptInnerId)
        {
            return Convert.ToInt32(FRPTService.GetDataTableBySQL("select count(*) from EXTREFCELL where RptInnerID='" + rptInnerId.ToString() + "'").Rows[0][0]) > 0;
        }
        /// <summary>
        /// Clears the cached results of each report that has EXTREFCELL rows and a TableCols column
        /// on ledger glId, then starts one recalculation thread for that report. The deletes and
        /// the CanUsed reset run synchronously before the thread starts, so the old cache is gone
        /// before recalculation begins. The method returns while threads may still be running.
        /// </summary>
        public void CalcFICCache(int glId)
        {
            if (FRSParam.FrsRecordPerformanceLog)
            {
                RPTPubFun.WriteToLog("Performance", "FICCache.CalcFICCache(int glId)", "start calculating.");
            }
            DataTable dtLocal = FRPTService.GetDataTableBySQL(string.Format("select distinct RptInnerID from EXTREFCELL \r\nwhere RptInnerID in (select RptInnerID from TableCols where ledgerID={0} group by RptInnerID)", glId));
            // A new semaphore per batch replaces the one from any earlier batch; threads already
            // waiting keep the one they captured.
            ThreadPool = new Semaphore(PoolSize, PoolSize);
            // A zero-row select yields only the schema. These names are used by
            // CalcRegularCellDetail to fix the letter case of query columns before bulk copy.
            Columns = FRPTService.FRSDataDB.GetDataTableBySQL("select top 0 * from CellValueDetailTemp").Columns.OfType<DataColumn>().Select(c => { return c.ColumnName; }).ToArray();

            foreach (DataRow drLocal in dtLocal.Rows)
            {
                string rptID = RPTPubFun.GetFieldStringValue(drLocal[0]);

                StringBuilder sb = new StringBuilder();
                sb.AppendLine(string.Format("delete from {0}.dbo.FICCACHE2 where RptInnerID='{1}' ", FRSParam.DataDBName, rptID));
                sb.AppendLine(string.Format("update RPTCALCREC set CanUsed=0 where RptInnerID='{0}' ", rptID));
                sb.AppendLine(string.Format("delete from {0}.dbo.FICCACHE where RptInnerID='{1}' ", FRSParam.DataDBName, rptID));
                sb.AppendLine(string.Format("delete from CellValueDetail where RptInnerID='{0}' ", rptID));
                // All four statements go as one batch with a 120-second timeout.
                FRPTService.ExecSQL(sb.ToString(), 120);
                Thread t = new Thread(new ParameterizedThreadStart(CalcFICCache_));
                t.Start(new Guid(rptID));
            }
        }
        /// <summary>
        /// Works like the ledger overload but covers every report in EXTREFCELL and does not clear
        /// cached results first.
        /// </summary>
        public void CalcFICCache()
        {
            if (FRSParam.FrsRecordPerformanceLog)
            {
                RPTPubFun.WriteToLog("Performance", "FICCache.CalcFICCache()", "start calculating.");
            }
            DataTable dtLocal = FRPTService.GetDataTableBySQL("select distinct RptInnerID from EXTREFCELL");
            ThreadPool = new Semaphore(PoolSize, PoolSize);
            Columns = FRPTService.FRSDataDB.GetDataTableBySQL("select top 0 * from CellValueDetailTemp").Columns.OfType<DataColumn>().Select(c => { return c.ColumnName; }).ToArray();

            foreach (DataRow drLocal in dtLocal.Rows)
            {
                string rptID = RPTPubFun.GetFieldStringValue(drLocal[0]);
                Thread t = new Thread(new ParameterizedThreadStart(CalcFICCache_));
                t.Start(new Guid(rptID));
            }
        }

        /// <summary>
        /// Thread body: at most PoolSize threads get past WaitOne at once, and the rest block until
        /// a running one releases.
        /// </summary>
        private void CalcFICCache_(object obj)
        {
            // Copied to a local so the release goes to the same semaphore that was waited on, even
            // if a later batch call replaces ThreadPool in the meantime.
            Semaphore pool = ThreadPool;
            pool.WaitOne();
            try
            {
                Guid p = (Guid)obj;
                CalcFICCache(p);
            }
            catch (Exception)
            { }
            // Reached after success or after a swallowed exception, so the slot is freed either
            // way.
            pool.Release();
        }
        /// <summary>
        /// Computes one report under a new process id. If the year lookup or the calculation
        /// throws, the error is logged and the dump step is skipped. Otherwise
        /// DumpCellValueDetailByReport receives the process id and report id with a 300-second
        /// timeout, and a failure there is only logged.
        /// </summary>
        public void CalcFICCache(Guid rptid)
        {
            int fromyear, toyear;
            Guid processId = System.Guid.NewGuid();
            if (FRSParam.FrsRecordPerformanceLog)
            {
                RPTPubFun.WriteToLog("Performance", "FICCache.CalcFICCache(Guid rptid)", "calculating, report: " + rptid.ToString() + ", processId: " + processId.ToString());
            }
            try
            {
                FRPTService.GetMaxAndMinYear(out fromyear, out toyear, rptid.ToString());
                // Columns is null when this overload is called directly rather than from a batch
                // method, so it is loaded here before CalcRegularCellDetail needs it.
                if (Columns == null)
                {
                    lock (LockObject)
                    {
                        Columns = FRPTService.FRSDataDB.GetDataTableBySQL("select top 0 * from CellValueDetailTemp").Columns.OfType<DataColumn>().Select(c => { return c.ColumnName; }).ToArray();
                    }
                }
                CalcFICCacheByYearRange(rptid, processId, fromyear, toyear);
            }
            catch (Exception ex)
            {
                RPTPubFun.WriteToLog("Error", "FICCache.CalcFICCache(Guid rptid)", ex.ToString());
                return;
            }
            try
            {
                FRPTService.ExecSQL(string.Format("exec {0}.dbo.DumpCellValueDetailByReport '{1}','{2}'", FRSParam.FrsDataDBName, processId.ToString(), rptid.ToString()), 300);
                if (FRSParam.FrsRecordPerformanceLog)
                {
                    RPTPubFun.WriteToLog("Performance", "FICCache.CalcFICCache(Guid rptid)", "calculated, report: " + rptid.ToString() + ", processId: " + processId.ToString());
                }
            }
            catch (Exception ex)
            {
                RPTPubFun.WriteToLog("Error", "FICCache.CalcFICCache(Guid rptid) DumpCellValueDetail", ex.ToString());
            }
        }
        /// <summary>
        /// Expands each distinct row/column pair with CalcCache=1 into cell ids through
        /// GetAllAccountsCell, drops duplicates, and computes every cell for the year range. It
        /// returns with nothing written when there are no such pairs or the render cannot be
        /// created.
        /// </summary>
        private void CalcFICCacheByYearRange(Guid rptInnerID, Guid processId, int fromyear, int toyear)
        {
            DataTable counts = FRPTService.GetDataTableBySQL("select distinct RowInnerID,ColInnerID from EXTREFCELL where CalcCache=1 and RptInnerID='" + rptInnerID.ToString() + "'");
            if (counts.Rows.Count == 0)
            {
                return;
            }
            // The render is created under a fixed administrator identity and the en-us culture.
            FICUserInfo usr = new FICUserInfo() { ID = "admin", UserType = FI.FIC.Contracts.DataObjects.Enumeration.FICUserTypes.Administrator };
            ReportRender rpt = ReportRender.CreateInstance(rptInnerID.ToString(), usr, "en-us", false);
            if (rpt == null)
            {
                return;
            }
            List<CellInnerIDInfo> allCells = new List<CellInnerIDInfo>();
            foreach (DataRow row in counts.Rows)
            {
                string rowinnerid = RPTPubFun.GetFieldStringValue(row["RowInnerID"]);
                string colinnerid = RPTPubFun.GetFieldStringValue(row["ColInnerID"]);

                CellInnerIDInfo[] rowcolcellinfos = rpt.GetAllAccountsCell(new Guid(rowinnerid), new Guid(colinnerid));
                foreach (CellInnerIDInfo rowcolcellinfo in rowcolcellinfos)
                {
                    AddCellInnerIDInfo(allCells, rowcolcellinfo);
                }
            }

            // When UseSiteInDataImport is set, each cell is computed in this process by
            // CalcRegularCellDetail; otherwise each cell becomes a stored procedure call chosen by
            // the render type.
            if (FRSParam.UseSiteInDataImport)
            {
                bool isRegular = rpt is RegularRender;

                LastError = string.Empty;
                Semaphore PoolCalc = new Semaphore(PoolSize, PoolSize);
                foreach (CellInnerIDInfo cellId in allCells)
                {
                    // The loop and the calls run on this thread, so cells are processed one after
                    // another.
                    PoolCalc.WaitOne();
                    CalcRegularCellDetail(new CalcParameter() { RptInnerID = cellId.RptInnerID, RowInnerID = cellId.RowInnerID, ColInnerID = cellId.ColInnerID, FromYear = fromyear, ToYear = toyear, ProcessID = processId }, isRegular);
                    PoolCalc.Release();
                }
            }
            else
            {
                string p;
                if (rpt is RegularRender)
                {
                    p = "exec CalcRegularCellDetail ";
                }
                else
                {
                    p = "exec CalcBLCellDetail ";
                }
                FICCacheDBThread calcThread = new FICCacheDBThread();
                foreach (CellInnerIDInfo cellId in allCells)
                {
                    // Produces a statement such as exec CalcRegularCellDetail
                    // 'process','report','row','col',2022,2023, with the four ids quoted and the
                    // years left bare.
                    string sp = string.Format("{0} '{1}','{2}','{3}','{4}',{5},{6}", p, processId.ToString(), cellId.RptInnerID.ToString(), cellId.RowInnerID.ToString(), cellId.ColInnerID.ToString(), fromyear, toyear);
                    calcThread.SQLList.Add(sp);
                }

                calcThread.Execute();

                // An error from the batch is rethrown so that CalcFICCache(Guid) logs it and skips
                // the dump.
                if (!string.IsNullOrEmpty(calcThread.LastError))
                {
                    throw new Exception(calcThread.LastError);
                }
            }
        }

        /// <summary>
        /// Runs one aggregation query for a single cell and bulk copies the result into
        /// CellValueDetailTemp, tagged with the process id. Column settings come from TableCols;
        /// row-side filters and the sign come from TableRows for regular reports and from Cells
        /// otherwise. Nothing is written when the column or row definition is missing, when the
        /// base month exceeds 100000, or when the column type is not 1, 2 or 3.
        /// </summary>
        private void CalcRegularCellDetail(CalcParameter p, bool isRegular)
        {
            string sql = "select ColType,DeptFilter,BranchFilter,BaseMonth,LedgerID from TableCols where RptInnerID={0} and InnerID={1}";


            DataTable dt2 = FRPTService.FRSDB.GetDataTableBySQL(sql, p.RptInnerID, p.ColInnerID);
            if (dt2 == null || dt2.Rows.Count <= 0)
            {
                return;
            }
            DataRow dr2 = dt2.Rows[0];

            int colType = FIDbAccess.GetFieldInt(dr2["ColType"], 0);
            string deptFilter = FIDbAccess.GetFieldString(dr2["DeptFilter"]);
            string locFilter = FIDbAccess.GetFieldString(dr2["BranchFilter"]);
            int baseMonth = FIDbAccess.GetFieldInt(dr2["BaseMonth"], 0);
            int ledgerId = FIDbAccess.GetFieldInt(dr2["LedgerID"], 0);


            if (baseMonth > 100000)
            {
                return;
            }
            if (colType != 1 && colType != 2 && colType != 3)
            {
                return;
            }

            string deptFilter1;
            string locFilter1;
            int isNegative;
            if (isRegular)
            {
                sql = "select DeptFilter,BranchFilter,IsNegative from TableRows where RptInnerID={0} and InnerID={1}";

                dt2 = FRPTService.FRSDB.GetDataTableBySQL(sql, p.RptInnerID, p.RowInnerID);
                if (dt2 == null || dt2.Rows.Count <= 0)
                {
                    return;
                }
                dr2 = dt2.Rows[0];
                deptFilter1 = FIDbAccess.GetFieldString(dr2["DeptFilter"]);
                locFilter1 = FIDbAccess.GetFieldString(dr2["BranchFilter"]);
                isNegative = FIDbAccess.GetFieldInt(dr2["IsNegative"], 0);
            }
            else
            {
                sql = "select DeptFilter,BranchFilter,Negative from Cells where RptInnerID={0} and RowInnerID={1} and ColInnerID={2}";

                dt2 = FRPTService.FRSDB.GetDataTableBySQL(sql, p.RptInnerID, p.RowInnerID, p.ColInnerID);
                if (dt2 == null || dt2.Rows.Count <= 0)
                {
                    return;
                }
                dr2 = dt2.Rows[0];
                deptFilter1 = FIDbAccess.GetFieldString(dr2["DeptFilter"]);
                locFilter1 = FIDbAccess.GetFieldString(dr2["BranchFilter"]);

                // A default of -1 marks a missing Negative value, which then falls back to the
                // row's IsNegative.
                isNegative = FIDbAccess.GetFieldInt(dr2["Negative"], -1);
                if (isNegative < 0)
                {
                    sql = "select IsNegative from TableRows where RptInnerID={0} and InnerID={1}";

                    isNegative = FIDbAccess.GetFieldInt(FRPTService.FRSDB.GetRC1BySQL(sql, p.RptInnerID, p.RowInnerID), 0);
                }
            }


            // "NullForAuto" is treated the same as no filter.
            if (deptFilter == "NullForAuto")
            {
                deptFilter = "";
            }

            if (deptFilter1 == "NullForAuto")
            {
                deptFilter1 = "";
            }

            if (locFilter == "NullForAuto")
            {
                locFilter = "";
            }

            if (locFilter1 == "NullForAuto")
            {
                locFilter1 = "";
            }



            // Reads the source table of the column's ledger and qualifies it with the data
            // database name; MonthlyData is used when the DataSource row has no table name.
            sql = "select ltrim(rtrim(isnull(TableName,'MonthlyData'))) from DataSource where ID={0}";
            string tableName = FRSParam.FrsDataDBName + ".dbo." + FIDbAccess.GetFieldString(FRPTService.FRSDB.GetRC1BySQL(sql, ledgerId), "MonthlyData");


            string valueColumn;
            // Column types 1, 2 and 3 select the year-to-date, month-to-date and quarter-to-date
            // amounts.
            if (colType == 1)
            {
                valueColumn = "YTDAmount";
            }
            else if (colType == 2)
            {
                valueColumn = "MTDAmount";
            }
            else //q
            {
                valueColumn = "QTDAmount";
            }

            if (isNegative >= 1)
            {

                valueColumn = "-1*" + valueColumn;
            }

            // Months are shifted back by the base month. With baseMonth 3, each AYM is moved 3
            // months earlier, so data for 2023-04 is stored under 2023-01.
            int m = -1 * baseMonth;

            // Accounts are matched against AccountsFilter ranges. Regular reports look up filter
            // rows with an empty column id, so all columns of a row share the row's ranges; other
            // reports use the cell's own column id. The column id is inlined into the text, while
            // the other values go through numbered placeholders.
            sql = "select LocationID,DepartmentID,dbo.YMAddMonths(AYM," + m.ToString() + ") as AYM,SUM(" + valueColumn + ") as FVALUE from " + tableName +
                                   " a where exists(select 1 from AccountsFilter b where RptInnerID={0} and RowInnerID={1} and ColInnerID='" + (isRegular ? Guid.Empty : p.ColInnerID) + "' and a.FullAccount>= b.FullFrom and a.FullAccount<=b.FullTo) and AYear>={2} and AYear<={3}";

            List<object> args = new List<object>() { p.RptInnerID, p.RowInnerID, p.FromYear, p.ToYear };

            // Each optional filter takes the next placeholder number from args.Count before its
            // value is appended, which keeps numbers and arguments aligned; for example, with only
            // a location filter set, that filter becomes {4}.
            if (!string.IsNullOrEmpty(deptFilter))
            {
                sql += " and exists(select 1 from dbo.GetSimpleDeptWithAllChild({" + args.Count + "}) c where a.DepartmentID=c.ID)";
                args.Add(deptFilter);
            }

            if (!string.IsNullOrEmpty(locFilter))
            {
                sql += " and exists(select 1 from dbo.GetSimpleLocWithAllChild({" + args.Count + "}) d where a.LocationID=d.ID)";
                args.Add(locFilter);
            }

            if (!string.IsNullOrEmpty(deptFilter1))
            {
                sql += " and exists(select 1 from dbo.GetSimpleDeptWithAllChild({" + args.Count + "}) e where a.DepartmentID=e.ID)";
                args.Add(deptFilter1);
            }
            if (!string.IsNullOrEmpty(locFilter1))
            {
                sql += " and exists(select 1 from dbo.GetSimpleLocWithAllChild({" + args.Count + "}) f where a.LocationID=f.ID)";
                args.Add(locFilter1);
            }


            sql += " group by LocationID,DepartmentID,AYM ";


            // The delete covers the same shifted range that the query writes: FromYear 2023,
            // ToYear 2023 and baseMonth 3 give 202210 to 202309.
            string fromym = YMAddMonths(p.FromYear.ToString() + "01", m);
            string toym = YMAddMonths(p.ToYear.ToString() + "12", m);
            string sql2 = "delete CellValueDetailTemp where (RptInnerID={0} and RowInnerID={1} and ColInnerID={2} and AYM>={3} and AYM<={4} and ProcessID={5})";
            FRPTService.FRSDataDB.ExecSQL(sql2, p.RptInnerID, p.RowInnerID, p.ColInnerID, fromym, toym, p.ProcessID);

            // Wraps the grouped query to add the process, report, row and column ids as constants
            // and to split AYM into year, month and a six-character yyyymm string.
            sql = "select convert(uniqueidentifier,'" + p.ProcessID.ToString() + "') as ProcessID,convert(uniqueidentifier,'" + p.RptInnerID.ToString() + "') as RptInnerID,convert(uniqueidentifier,'" + p.RowInnerID.ToString() + "') as RowInnerID,convert(uniqueidentifier,'" + p.ColInnerID.ToString() + "') as ColInnerID" +
                ",LocationID,DepartmentID,Year(AYM) as AYear,Month(AYM) as AMonth,FVALUE,CONVERT(varchar(6),AYM,112) as AYM from (" + sql + ") as tb";

            DataTable dtTemp = FRPTService.FRSDB.GetDataTableBySQL(sql, args.ToArray());


            // Renames any result column that differs from a CellValueDetailTemp column only by
            // letter case to that column's exact name.
            foreach (DataColumn c in dtTemp.Columns)
            {
                for (int i = 0; i < Columns.Length; i++)
                {
                    if (Columns[i] != c.ColumnName && string.Equals(c.ColumnName, Columns[i], StringComparison.OrdinalIgnoreCase))
                    {
                        c.ColumnName = Columns[i];
                        break;
                    }
                }
            }

            FRPTService.FRSDataDB.BulkCopy(dtTemp, "CellValueDetailTemp");
        }
        /// <summary>
        /// Adds period months to a yyyymm string and returns yyyymm; "202301" with -3 gives
        /// "202210". The input must start with a four-digit year followed by a two-digit month.
        /// </summary>
        private string YMAddMonths(string date, int period)
        {

            DateTime dt = new DateTime(int.Parse(date.Substring(0, 4)), int.Parse(date.Substring(4, 2)), 1);

            dt = dt.AddMonths(period);

            return dt.Year.ToString() + dt.Month.ToString().PadLeft(2, '0');
        }
        /// <summary>
        /// Appends c unless an equal cell, with the same report, row and column ids, is already
        /// listed; each check scans the whole list.
        /// </summary>
        private static void AddCellInnerIDInfo(List<CellInnerIDInfo> ls, CellInnerIDInfo c)
        {
            foreach (CellInnerIDInfo item in ls)
            {
                if (item.Equals(c))
                {
                    return;
                }
            }

            ls.Add(c);
        }

        /// <summary>
        /// Concurrency limit for report threads, also used for the semaphore in
        /// CalcFICCacheByYearRange.
        /// </summary>
        private int PoolSize = 4;
        private string LastError = string.Empty;
        private object LockObject = new object();

        /// <summary>
        /// Shared by all report threads of a batch and replaced by each batch entry point.
        /// </summary>
        private Semaphore ThreadPool;

        private string[] Columns;



    }





    /// <summary>
    /// Identifies one cell and its year range for CalcRegularCellDetail, along with the process id
    /// that tags its output rows.
    /// </summary>
    public class CalcParameter
    {
        public Guid ProcessID { get; set; }
        public Guid RptInnerID { get; set; }
        public Guid RowInnerID { get; set; }
        public Guid ColInnerID { get; set; }
        public int FromYear { get; set; }
        public int ToYear { get; set; }


    }



    /// <summary>
    /// Cell identity used for deduplication: two instances are equal through IEquatable when all
    /// three ids match.
    /// </summary>
    public class CellInnerIDInfo : IEquatable<CellInnerIDInfo>
    {
        public Guid RptInnerID { get; set; }
        public Guid RowInnerID { get; set; }
        public Guid ColInnerID { get; set; }

        public bool Equals(CellInnerIDInfo other)
        {
            if (other == null)
            {
                return false;
            }

            if (RptInnerID.Equals(other.RptInnerID))
            {
                if (RowInnerID.Equals(other.RowInnerID))
                {
                    if (ColInnerID.Equals(other.ColInnerID))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public CellInnerIDInfo(Guid rptid, Guid rowid, Guid colid)
        {
            this.RptInnerID = rptid;
            this.ColInnerID = colid;
            this.RowInnerID = rowid;
        }

        public CellInnerIDInfo()
        {
        }
    }

}
