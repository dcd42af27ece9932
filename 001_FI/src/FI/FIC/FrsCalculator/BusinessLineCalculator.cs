/*
 * Computes a business-line report in two phases. DoCalculate first starts one worker thread per
 * account, description and constant cell, each after taking a pool slot, and waits until
 * _ThreadCount falls to zero; the workers store values through SetCellData. Formula cells are then
 * evaluated on the calling thread by CalcCellFormula, which walks references through
 * GetFormulaCellValue and GetCellValueForFormula, carrying a depth and a stack of the cells being
 * calculated. ErrorType is shared by all these steps, and an error stops further cells from
 * starting. The detail methods rebuild one cell's department and location breakdown from the
 * ledger along the same references.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading;
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.Models.FRPT;

namespace FI.FIC.FrsCalculator
{
    /// <summary>
    /// Calculator of business-line reports, where every cell carries its own definition: account
    /// cells read the ledger with the cell's account, department and location filters, constant
    /// cells read their constant, and formula cells combine other cells by references such as
    /// "C3" (column letter, row number; a bare "C" is the same row). A formula cell's own
    /// department or location filter is applied to the account cells it reads, which are then
    /// read again from the ledger with that filter.
    /// </summary>
    class BusinessLineCalculator : ReportCalculator
    {
        /// <summary>
        /// Cell worker threads still running.
        /// </summary>
        protected int _ThreadCount;

        public BusinessLineCalculator(Report rpt, FICUserInfo user)
            : base(rpt, user)
        {
        }

        /// <summary>
        /// Hides the base Report with the same report cast to BusinessLineReportInfo, so a report
        /// of another type throws InvalidCastException on first use.
        /// </summary>
        public new BusinessLineReportInfo Report
        {
            get { return (BusinessLineReportInfo)_Report; }
        }

        #region Conditions

        protected override string GetAccountFilter(ReportRow row, ReportColumn col)
        {
            ReportCell cell = Report.GetCell_(row.OrderIndex, col.OrderIndex);
            // A cell with no account range matches no ledger rows.
            if (cell == null || cell.AccountFilters.Count == 0)
                return FALSE_CONDITION;
            return ConvertAccountFiltersToSQLCondition(cell.AccountFilters.ToArray());
        }

        public override string GetQueryCondition(ReportRow row, ReportColumn col, string addtionalFilter)
        {
            string cond = base.GetQueryCondition(row, col, addtionalFilter);
            // A condition that matches nothing cannot be widened by department or location terms,
            // so it is returned as it is; the comparison ignores case.
            if (string.Compare(cond, FALSE_CONDITION, true) == 0)
                return cond;
            return CalculatorHelper.ConcatSQLCondition(cond, GetCellDeptAndLocCondition(row, col));
        }

        /// <summary>
        /// The cell's own department and location, or else those set by the filter column the
        /// cell belongs to.
        /// </summary>
        private string GetCellDeptAndLocCondition(ReportRow row, ReportColumn col)
        {
            ReportCell cell = Report.GetCell_(row.OrderIndex, col.OrderIndex);
            string dept = cell == null ? "" : cell.DepartmentFilter;
            string loc = cell == null ? "" : cell.BranchFilter;
            // An empty department or the special node ID means the cell sets none, so the
            // department of the column the cell falls under is used; location follows the same
            // rule.
            if (string.IsNullOrEmpty(dept) || dept == CalculatorHelper.SpecialNodeID)
                dept = Report.GetDepartmentColumnDepartmentID(row.OrderIndex, col.OrderIndex);
            if (string.IsNullOrEmpty(loc) || loc == CalculatorHelper.SpecialNodeID)
                loc = Report.GetLocationColumnLocationID(row.OrderIndex, col.OrderIndex);
            return GetDeptAndLocCondition(dept, loc);
        }

        private string GetDeptAndLocCondition(string dept, string loc)
        {
            // A null department or location is treated as empty before conversion, and the two
            // conditions are joined by ConcatSQLCondition.
            string cond = ConvertDepartmentToSQLCondition(dept ?? "");
            return CalculatorHelper.ConcatSQLCondition(cond, ConvertLocationFilterToSQLCondition(loc ?? ""));
        }

        #endregion

        #region Calculation

        protected override void DoCalculate()
        {
            _ThreadCount = 0;
            List<ReportCell> formulacells = new List<ReportCell>();
            // The mutex is held only while the account and constant workers run, and it is closed
            // before the formula phase even when a worker has failed.
            string mutex = OpenCalcMutex(20);
            DateTime dt1 = DateTime.Now;
            foreach (ReportCell cell in Report.Cells.Values)
            {
                // Cells not placed on both a row and a column are skipped and get no value here.
                if (cell.Row == null || cell.Column == null)
                    continue;
                if (cell.IsAccountCell || cell.IsDelOrLocDescriptionCell)
                {
                    // Taking the slot before the worker starts blocks this loop while every slot
                    // is busy, which caps how many cells are read at once; the worker gives the
                    // slot back.
                    Pool.WaitOne();
                    CalcAccountCell(cell.Row, cell.Column);
                }
                else if (cell.IsConstCell)
                {
                    Pool.WaitOne();
                    CalcConstCell(cell.Row, cell.Column);
                }
                else if (cell.IsFormulaCell)
                {
                    formulacells.Add(cell);
                }
                // An error set by a finished worker stops new workers from starting; workers
                // already running still finish in the wait below.
                if (ErrorType != ReportCalcErrorTypes.None)
                    break;
            }
            // Formula cells read the stored values of these cells, so every worker must have
            // lowered the count before the formula phase begins.
            while (_ThreadCount > 0)
            {
                Thread.Sleep(30);
            }
            AddPerformanceLog("BusinessLineCalculator - calc Account & Const cells", string.Empty, dt1, DateTime.Now);
            CloseCalcMutex(mutex);
            if (ErrorType != ReportCalcErrorTypes.None)
                return;

            // Formula cells read the cells above, so they come last.
            DateTime dt2 = DateTime.Now;
            // Each formula starts with an empty stack and zero depth; one that an earlier formula
            // already calculated as an operand is skipped inside CalcCellFormula.
            foreach (ReportCell cell in formulacells)
            {
                int depth = 0;
                string prestack = "";
                string lastrow = "";
                CalcCellFormula(cell, ref depth, ref prestack, ref lastrow);
                if (ErrorType != ReportCalcErrorTypes.None)
                    break;
            }
            AddPerformanceLog("BusinessLineCalculator - CalcCellFormula", string.Empty, dt2, DateTime.Now);
        }

        /// <summary>
        /// Starts a worker that reads one account cell; the caller has taken a pool slot.
        /// </summary>
        protected void CalcAccountCell(ReportRow row, ReportColumn col)
        {
            RptCalcParam p = new RptCalcParam();
            p.Row = row;
            p.Col = col;
            // The worker reads the cell with only its own row, column and cell conditions, with no
            // extra formula filter.
            p.AddtionalFilter = "";
            // The count is raised here, before the thread starts, so the wait in DoCalculate
            // cannot see zero while a started worker has not yet run.
            lock (SycObj)
            {
                _ThreadCount++;
            }
            Thread th = new Thread(CalcAccountCell);
            th.Start(p);
        }

        /// <summary>
        /// Worker of one account cell. It always gives back the pool slot and lowers the thread
        /// count, also after an error.
        /// </summary>
        protected virtual void CalcAccountCell(object obj)
        {
            RptCalcParam p = (RptCalcParam)obj;
            try
            {
                string depts, locs;
                decimal val = GetAccountCellValueFromDB(p.Row, p.Col, p.AddtionalFilter, out depts, out locs);
                ReportCell cell = Report.GetCell_(p.Row.OrderIndex, p.Col.OrderIndex);
                // A negative cell stores the ledger sum with its sign flipped, e.g. 500 becomes
                // -500.
                if (cell != null && cell.IsNegative)
                    val = -val;
                SetCellData(p.Row, p.Col, val, depts, locs);
            }
            catch (Exception ex)
            {
                RPTPubFun.WriteToLog("CalcValueError", "BusinessLineCalculator.CalcAccountCell", ex.ToString());
                // Setting ErrorType makes DoCalculate stop starting cells and skip the formula
                // phase.
                ErrorType = ReportCalcErrorTypes.Other;
                LastError = ex.Message;
            }
            // The slot release and the count decrease come after the try and catch, so they run
            // whether the read worked or failed.
            Pool.Release();
            lock (SycObj)
            {
                _ThreadCount--;
            }
        }

        protected void CalcConstCell(ReportRow row, ReportColumn col)
        {
            RptCalcParam p = new RptCalcParam();
            p.Row = row;
            p.Col = col;
            // Raised before the thread starts, for the same reason as for account cells.
            lock (SycObj)
            {
                _ThreadCount++;
            }
            Thread th = new Thread(CalcConstCell);
            th.Start(p);
        }

        private void CalcConstCell(object obj)
        {
            RptCalcParam p = (RptCalcParam)obj;
            try
            {
                ReportCell cell = Report.GetCell_(p.Row.OrderIndex, p.Col.OrderIndex);
                string dept = cell.DepartmentFilter;
                string loc = cell.BranchFilter;
                // A cell with no department of its own takes the report's department only when the
                // report has exactly one; with none or several the constant is read with an empty
                // department. Location follows the same rule.
                if (string.IsNullOrEmpty(dept) && Departments != null && Departments.Count == 1)
                    dept = Departments[0];
                if (string.IsNullOrEmpty(loc) && Locations != null && Locations.Count == 1)
                    loc = Locations[0];
                decimal val = GetConstValue(cell.ConstID, dept ?? "", loc ?? "");
                if (cell.IsNegative)
                    val = -val;
                SetCellData(p.Row, p.Col, val, "", "");
            }
            catch (Exception ex)
            {
                RPTPubFun.WriteToLog("CalcValueError", "BusinessLineCalculator.CalcConstCell", ex.ToString());
                ErrorType = ReportCalcErrorTypes.Other;
                LastError = ex.Message;
            }
            Pool.Release();
            lock (SycObj)
            {
                _ThreadCount--;
            }
        }

        /// <summary>
        /// Calculates a formula cell and stores its value; cells it refers to that have no value
        /// yet are calculated first. depth counts the nested calls, prestack holds the cells being
        /// calculated ("row,col;") so a cell that refers back to itself is a formula error, and
        /// lastrow is the row of the last cell calculated.
        /// </summary>
        protected void CalcCellFormula(ReportCell cell, ref int depth, ref string prestack, ref string lastrow)
        {
            // A formula cell already stored, for instance as the operand of an earlier formula, is
            // not calculated again.
            if (ExistCellValue(cell.Row.OrderIndex, cell.Column.OrderIndex))
                return;
            string depts, locs;
            decimal val = GetFormulaCellValue(cell, "", ref depth, ref prestack, ref lastrow, out depts, out locs);
            // On a formula error no value is stored, and DoCalculate stops at this cell.
            if (ErrorType != ReportCalcErrorTypes.None)
                return;
            SetCellData(cell.Row, cell.Column, val, depts, locs);
        }

        private void SetFormulaError(ReportCell cell)
        {
            // The message gets the column index first and the row index second.
            LastError = string.Format(FormulaAtColRowIsIncorrect, cell.Column.OrderIndex, cell.Row.OrderIndex);
            ErrorType = ReportCalcErrorTypes.Formula;
            RPTPubFun.WriteToLog("Formula Error", "BusinessLineCalculator.CalcCellFormula", "Formula Error("
                + _Report.InnerID + "), -- " + cell.Formula);
        }

        /// <summary>
        /// Value of a cell as a formula operand. Without a filter the stored values are used (and
        /// formula cells are calculated and stored on the way); with a filter the account cells
        /// are read again from the ledger with it.
        /// </summary>
        private decimal GetCellValueForFormula(ReportCell cell, string filter, ref int depth, ref string prestack, ref string lastrow, out string depts, out string locs)
        {
            depts = "";
            locs = "";
            int r = cell.Row.OrderIndex;
            int c = cell.Column.OrderIndex;
            // Stored values were calculated without any formula filter, so they are reused only
            // when no filter is in force.
            if (filter == "" && ExistCellValue(r, c))
                return GetCellValue(r, c, out depts, out locs);
            if (cell.IsFormulaCell)
            {
                decimal v = GetFormulaCellValue(cell, filter, ref depth, ref prestack, ref lastrow, out depts, out locs);
                // Only unfiltered results are stored; a filtered result belongs to the referring
                // formula and does not stand for the cell itself.
                if (filter == "" && ErrorType == ReportCalcErrorTypes.None)
                    SetCellData(cell.Row, cell.Column, v, depts, locs);
                return v;
            }
            if (cell.IsAccountCell && filter != "")
            {
                // Under a filter an account cell is read from the ledger again, with the same sign
                // rule as its worker.
                decimal v = GetAccountCellValueFromDB(cell.Row, cell.Column, filter, out depts, out locs);
                return cell.IsNegative ? -v : v;
            }
            // Cells that are neither formula cells nor account cells under a filter fall back to
            // the stored value, so constant cells ignore the formula's filter.
            return GetCellValue(r, c, out depts, out locs);
        }

        private decimal GetFormulaCellValue(ReportCell cell, string filter, ref int depth, ref string prestack, ref string lastrow, out string depts, out string locs)
        {
            depts = "";
            locs = "";
            // A key such as "3,2;" names row 3, column 2.
            string key = cell.Row.OrderIndex + "," + cell.Column.OrderIndex + ";";
            depth++;
            // Prefixing ";" to both sides makes the match whole: for the stack "13,2;" and the key
            // "3,2;", ";13,2;" does not contain ";3,2;". depth is raised on every call and never
            // lowered, so FORMULA_CALLSTACK_SIZE bounds all formula evaluations under one
            // top-level cell, not only the nesting.
            if (depth > FORMULA_CALLSTACK_SIZE || (";" + prestack).Contains(";" + key))
            {
                SetFormulaError(cell);
                return 0;
            }
            // The caller's stack is put back on every return, so a cell referred to twice in one
            // formula, as in "A1+A1", is not taken for a cycle.
            string oldstack = prestack;
            prestack = prestack + key;
            lastrow = cell.Row.OrderIndex.ToString();

            // The cell's own department and location narrow every account cell it reads.
            string ownfilter = GetDeptAndLocCondition(cell.DepartmentFilter, cell.BranchFilter);
            // The filter of an outer formula is kept and this cell's own one is added, so filters
            // pile up through nested formulas.
            string subfilter = CalculatorHelper.ConcatSQLCondition(filter, ownfilter);

            string[] items = FormulaParser.SplitFormula(cell.GetFormulaForCalc().Trim());
            for (int i = 0; i < items.Length; i++)
            {
                if (FormulaParser.IsOperaterSign(items[i]))
                    continue;
                int c, r;
                decimal v;
                FormulaParser.ExtractColFormulaParam(items[i], out c, out r, out v);
                // A column of zero or less marks a plain number; a negative one is written in
                // parentheses, e.g. "(-2)", so it cannot merge with the operator before it.
                if (c <= 0)
                {
                    items[i] = v < 0 ? "(" + v.ToString() + ")" : v.ToString();
                    continue;
                }
                // A reference with no row, such as a bare "C", means the formula's own row.
                if (r <= 0)
                    r = cell.Row.OrderIndex;
                ReportCell refcell = Report.GetCell_(r, c);
                decimal refval = 0;
                // A missing cell, or one with no row or column, counts as 0.
                if (refcell != null && refcell.Row != null && refcell.Column != null)
                {
                    string d, l;
                    refval = GetCellValueForFormula(refcell, subfilter, ref depth, ref prestack, ref lastrow, out d, out l);
                    if (ErrorType != ReportCalcErrorTypes.None)
                    {
                        // The stack is restored before leaving on an error, so the caller sees its
                        // own stack again.
                        prestack = oldstack;
                        return 0;
                    }
                    // The comma-separated department and location lists of each operand are merged
                    // into this cell's lists by AddToDeptsOrLocs.
                    foreach (string s in d.Split(','))
                        depts = CalculatorHelper.AddToDeptsOrLocs(depts, s);
                    foreach (string s in l.Split(','))
                        locs = CalculatorHelper.AddToDeptsOrLocs(locs, s);
                }
                // Each value is wrapped in parentheses, so a negative operand such as -5 reads as
                // "(-5)" in the rebuilt formula.
                items[i] = "(" + refval.ToString() + ")";
            }
            prestack = oldstack;
            return FormulaParser.GetFormulaValue(items);
        }

        /// <summary>
        /// Stores the value with its display text, formatted by the cell's own settings.
        /// </summary>
        protected override void SetCellData(ReportRow row, ReportColumn col, decimal val, string depts, string locs)
        {
            ReportCell cell = Report.GetCell_(row.OrderIndex, col.OrderIndex);
            // Without a cell, the report's and the column's settings are used instead.
            bool leaveblank = cell != null ? cell.LeaveZeroCellBlank(_Report) : _Report.LeaveZeroCellBlank;
            int digits = cell != null ? cell.Digits(_Report) : col.Digits(_Report);
            // A zero that should stay blank is stored with empty display text and no departments
            // or locations.
            if (val == 0 && leaveblank)
            {
                SetCellData(row.OrderIndex, col.OrderIndex, val, "", "", "");
                return;
            }
            string txt;
            // A cell shows a percentage when it has Percentages above zero, or when its display
            // format (the column's when there is no cell) is Percent.
            bool percent = (cell != null && cell.Percentages > 0) || (cell != null ? cell.DisplayFormat : col.DisplayFormat) == RPTDigitalFormat.Percent;
            if (percent)
            {
                // The value is scaled to percent before rounding: 0.1234 with 2 digits gives
                // 12.34.
                decimal roundval = CalculatorHelper.GetRoundValue(val * 100, digits);
                // A small value such as 0.00001 rounds to 0 at 2 digits and is blanked like a true
                // zero.
                if (roundval == 0 && leaveblank)
                {
                    SetCellData(row.OrderIndex, col.OrderIndex, 0m, "", "", "");
                    return;
                }
                string fmt = GetDigitsFormatString(digits);
                // A positive percentage gets a hidden ")" so it lines up with negative ones, which
                // show their absolute value inside parentheses.
                if (roundval >= 0)
                    txt = string.Format("{0:" + fmt + "}%", roundval) + "<span style='visibility:hidden;'>)</span>";
                else
                    txt = string.Format("({0:" + fmt + "}%)", -roundval);
            }
            else
            {
                txt = FormatNumber(val, cell != null ? cell.DisplayFormat : col.DisplayFormat, _Report.ValueUnit, digits, row.ShowMoneySymbol);
            }
            SetCellData(row.OrderIndex, col.OrderIndex, val, txt, depts, locs);
        }

        #endregion

        #region Cell detail

        protected override string GetOneCellValueDetailSQLForFICOnly(Guid rowinnerid, Guid colinnerid, int fromYear, int toYear)
        {
            ReportCell cell = Report.GetCell_(rowinnerid, colinnerid);
            // Only account cells read the ledger, so every other cell gives EmptySQLForFIC.
            if (cell == null || !cell.IsAccountCell)
                return EmptySQLForFIC;
            return GetAccountCellValueSQLOnlyForFIC(cell.Row, cell.Column, fromYear, toYear, "", "", "", "");
        }

        protected override DataTable GetConstCellDetailForFIC(Guid rowinnerid, Guid colinnerid)
        {
            ReportCell cell = Report.GetCell_(rowinnerid, colinnerid);
            if (cell == null)
                return null;
            DataTable dt = GetConstCellDetailForFIC(cell.ConstID);
            // The detail rows of a negative cell are negated to match the sign its value was
            // stored with.
            if (cell.IsNegative)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    dr["FVALUE"] = -1 * FIDbAccess.GetFieldDecimal(dr["FVALUE"], 0);
                }
            }
            return dt;
        }

        /// <summary>
        /// Department/location breakdown of one cell: account cells read the ledger, formula
        /// cells add up the breakdowns of the cells they refer to, each multiplied by its factor
        /// (formulas that cannot be broken down that way are rejected).
        /// </summary>
        protected override DataTable GetOneCellValueDetail(Guid rowinnerid, Guid colinnerid, int fromYear, int fromMonth, int toYear, int toMonth, string globalDeptFilter, string globalLocFilter)
        {
            // The global department and location filters are joined into one filter; the top cell
            // gets factor 1 and the call counter starts at zero.
            string filter = CalculatorHelper.ConcatSQLCondition(globalDeptFilter, globalLocFilter);
            int callstack = 0;
            return GetOneCellValueDetail(Report.GetCell_(rowinnerid, colinnerid), fromYear, fromMonth, toYear, toMonth, filter, 1, ref callstack);
        }

        private DataTable GetOneCellValueDetail(ReportCell cell, int fromYear, int fromMonth, int toYear, int toMonth,
            string filter, decimal factor, ref int callstack)
        {
            // callstack counts every visited cell and is never lowered, so deep or circular
            // references end in an exception after FORMULA_CALLSTACK_SIZE visits.
            callstack++;
            if (callstack > FORMULA_CALLSTACK_SIZE)
                throw new Exception("Invalid formula");
            if (cell == null || cell.Row == null || cell.Column == null)
                throw new Exception("Invalid cell");

            DataTable dt;
            if (cell.IsAccountCell)
            {
                string cond = CalculatorHelper.ConcatSQLCondition(
                    ConvertDateFilterToSQLConditionForFIC(cell.Column, fromYear, fromMonth, toYear, toMonth), filter);
                // The query gives one row per location and department with the summed field of the
                // column's type; the "-1*" prefix negates the sum for a negative cell.
                string sql = string.Format("select LocationID,DepartmentID,{0}sum({1}) as FVALUE from {2} with(NOLOCK)",
                    cell.IsNegative ? "-1*" : "",
                    CalculatorHelper.GetDataFieldNameForFIC(cell.Column.ColumnType),
                    GetDataTableName(cell.Column.LedgerID));
                string qrycond = GetQueryConditionForFIC(cell.Row, cell.Column, cond);
                // The cell's department and location terms are added only when the condition does
                // not already match nothing.
                if (string.Compare(qrycond, FALSE_CONDITION, true) != 0)
                    qrycond = CalculatorHelper.ConcatSQLCondition(qrycond, GetCellDeptAndLocCondition(cell.Row, cell.Column));
                // An empty condition leaves the query without a where clause, so all rows of the
                // table are summed.
                if (qrycond != "")
                    sql = sql + " where " + qrycond;
                sql += " group by LocationID,DepartmentID ";
                dt = GetDataTableBySQLDirected(sql);
            }
            else if (cell.IsFormulaCell)
            {
                List<FormulaParamInfo_1> items = FormulaParser.ConvertFormula(cell.GetFormulaForCalc());
                if (items.Count == 0)
                    throw new Exception("Invalid cell formula: " + cell.Formula);
                string subfilter = CalculatorHelper.ConcatSQLCondition(filter, GetDeptAndLocCondition(cell.DepartmentFilter, cell.BranchFilter));
                List<DataTable> parts = new List<DataTable>();
                foreach (FormulaParamInfo_1 f in items)
                {
                    // A plain number term is rejected; every term must name a column.
                    if (!f.IsFormula || f.ColumnIndex <= 0)
                        throw new Exception("Invalid cell formula: " + cell.Formula);
                    int r = f.RowIndex <= 0 ? cell.Row.OrderIndex : f.RowIndex;
                    // A direct reference to the cell itself is rejected here; longer cycles end at
                    // the call limit.
                    if (r == cell.Row.OrderIndex && f.ColumnIndex == cell.Column.OrderIndex)
                        throw new Exception("Invalid cell formula: " + cell.Formula);
                    // A Multiple term scales by its Value and a Divide term by its inverse, so a
                    // Value of 4 gives 0.25; any other operator keeps 1.
                    decimal multiple = 1;
                    if (f.Opr == OprType.Multiple)
                        multiple = f.Value;
                    else if (f.Opr == OprType.Divide)
                        multiple /= f.Value;
                    // The referenced cell's breakdown comes back already scaled by this term's
                    // factor and filtered by the formula's own department and location.
                    parts.Add(GetOneCellValueDetail(Report.GetCell_(r, f.ColumnIndex), fromYear, fromMonth, toYear, toMonth,
                        subfilter, multiple, ref callstack));
                }
                dt = SumOneCellValueDetailTable(parts);
            }
            else
            {
                // Constant and other cells have no ledger breakdown and give an empty table.
                dt = CalculatorHelper.CreateEmptyCellValueDetailTable();
            }
            // Each level scales its own table, so factors multiply down nested formulas: 0.25
            // under a parent factor of 2 turns 400 into 200.
            if (factor != 1)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    dr["FVALUE"] = FIDbAccess.GetFieldDecimal(dr["FVALUE"], 0) * factor;
                }
            }
            return dt;
        }

        #endregion
    }
}
