/*
 * Computes every cell of a regular report and builds drill-down detail for single cells.
 * DoCalculate runs in a fixed order because each stage reads cells the earlier ones wrote. First,
 * account and constant cells are filled on worker threads gated by Pool, and the method waits
 * until ThreadCount is back to zero. Then come formula rows, then formula, ratio and chain-ratio
 * columns, and last the ratio columns recomputed from each row's Ratio. Workers report failures
 * through the shared ErrorType and LastError, which DoCalculate checks between cells and stages.
 * Drill-down comes either as per-location and per-department DataTables (GetOneCellValueDetail) or
 * as one SQL text of UNION ALL sub-queries (GetOneCellValueDetailSQLForFICOnly).
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using Zenlanix.Data;
using FI.FIC.Models.FRPT;
using FI.FIC.Contracts.DataObjects.FRS;

namespace FI.FIC.FrsCalculator
{
    /// <summary>
    /// Adds to ReportCalculator the threaded pass over account and constant cells, the recursive
    /// evaluation of row and column formulas, and the text formatting of every stored cell.
    /// </summary>
    class RegularCalculator : ReportCalculator
    {
        // 当前使用的线程数
        private int ThreadCount;

        /// <summary>
        /// Passes the report and user straight to the base calculator; ThreadCount is only set when
        /// DoCalculate starts.
        /// </summary>
        public RegularCalculator(Report rpt, FICUserInfo user)
            : base(rpt, user)
        { }

        /// <summary>
        /// A row with no account filters yields FALSE_CONDITION instead of an empty condition, so
        /// callers such as GetQueryCondition can recognise the no-account case; otherwise all of
        /// the row's filters become one SQL condition. The column argument is not used.
        /// </summary>
        protected override string GetAccountFilter(ReportRow row, ReportColumn col)
        {
            if (row.AccountFilters.Count == 0)
                return FALSE_CONDITION;

            return ConvertAccountFiltersToSQLCondition(row.AccountFilters.ToArray());
        }

        public override string GetQueryCondition(ReportRow row, ReportColumn col, string addtionalFilter)
        {
            String retCondition = base.GetQueryCondition(row, col, addtionalFilter);

            // The comparison ignores case; on a match the marker is returned unchanged, so it
            // reaches the caller intact instead of being joined with row and column filters.
            if (String.Compare(retCondition, FALSE_CONDITION, true) == 0)
                return retCondition;

            return GetRowColQueryCondition(row, col, retCondition);
        }

        /// <summary>
        /// Turns a numeric value into display text and stores both through the base overload keyed
        /// by row and column OrderIndex. Ratio, chain-ratio and percent-format columns show
        /// percentages; all others go through FormatNumber. With LeaveZeroCellBlank set, a value
        /// that is zero or rounds to zero at display precision is stored with empty text and no
        /// department or location lists.
        /// </summary>
        protected override void SetCellData(ReportRow row, ReportColumn col, decimal val, String depts, String locs)
        {
            // An exact zero is caught before any rounding or division is done.
            if ((val == 0) && _Report.LeaveZeroCellBlank)
            {
                SetCellData(row.OrderIndex, col.OrderIndex, val, "", "", "");
                return;
            }

            String txtVal = "";
            // 百分比
            if ((col.ColumnType == RPTColumnType.ChainRatioColumn) || 
                (col.ColumnType == RPTColumnType.RatioColumn) || 
                (col.DisplayFormat == RPTDigitalFormat.Percent))
            {
                // Percent text starts from the value times 100, rounded to the column's digits;
                // e.g. 0.1234 with 2 digits gives 12.34, so a raw value of 1 means 100%.
                decimal roundval = CalculatorHelper.GetRoundValue(val * 100, col.Digits(Report));
                // A small ratio such as 0.00004 with 2 digits becomes 0.004 and rounds to 0, so it
                // is blanked; in this branch the stored value is 0 rather than val.
                if ((roundval == 0) && _Report.LeaveZeroCellBlank)
                {
                    SetCellData(row.OrderIndex, col.OrderIndex, (decimal)0, "", "", "");
                    return;
                }

                String strformat = ReportCalculator.GetDigitsFormatString(col.Digits(Report));

                // Non-negative values get a hidden closing parenthesis after the percent sign. It
                // takes the width of the ')' that negative values show, so positive and negative
                // figures line up in HTML output.
                if (roundval >= 0)
                {
                    txtVal = "{0:" + strformat + "}%";
                    txtVal = String.Format(txtVal, roundval)
                        + "<span style='visibility:hidden;'>)</span>";
                }
                else
                {
                    // Negatives use accounting style: the sign is dropped and the figure is
                    // wrapped in parentheses. For example, a roundval of -5.5 becomes '(5.5%)'
                    // when the format shows one digit.
                    txtVal = "({0:" + strformat + "}%)";
                    txtVal = String.Format(txtVal, -1 * roundval);
                }
            }
            else
            {
                // For ordinary numbers the blank test works in display units: val is divided by
                // the report's ValueUnit (cast to int) before rounding, so a value that is
                // non-zero in base units but rounds to zero after scaling is blanked too. Here the
                // original val is still stored.
                if (CalculatorHelper.GetRoundValue(val / (int)_Report.ValueUnit, col.Digits(Report)) == 0 && _Report.LeaveZeroCellBlank)
                {
                    SetCellData(row.OrderIndex, col.OrderIndex, val, "", "", "");
                    return;
                }

                // FormatNumber gets the column's display format, the unit scaling, the digit count
                // and, if the row asks for it, the money symbol.
                txtVal = ReportCalculator.FormatNumber(val, col.DisplayFormat, 
                    _Report.ValueUnit, col.Digits(Report), row.ShowMoneySymbol);
            }

            SetCellData(row.OrderIndex, col.OrderIndex, val, txtVal, depts, locs);
        }

        protected override void DoCalculate()
        {
            // Reset so that the wait loop below counts only workers started in this run.
            ThreadCount = 0;

            // The mutex from OpenCalcMutex covers only the threaded cell pass. It is closed right
            // after the workers finish, before the error check and before the formula stages.
            string cmutexname = OpenCalcMutex(15);
            DateTime t1 = DateTime.Now;

            // Only account rows and difference rows get per-cell work here; formula rows are
            // filled later.
            foreach (ReportRow row in _Report.Rows)
            {
                if (ErrorType != ReportCalcErrorTypes.None)
                    break;

                // 处理数据行、负债所有者权益行、差值行
                if (row.RowType == RPTRowType.AccountRow || row.RowType == RPTRowType.DiffRow)
                {
                    foreach (ReportColumn col in _Report.Columns)
                    {
                        if (ErrorType != ReportCalcErrorTypes.None)
                            break;

                        // Account cells and department or location description cells both take the
                        // database path; constant cells go to GetConstValue. Any other cell is
                        // skipped in this pass.
                        if (_Report.IsAccountCell(row.OrderIndex, col.OrderIndex) ||
                            _Report.IsDelOrLocDescriptionCell(row.OrderIndex, col.OrderIndex))
                        {
                            // WaitOne blocks until a slot is free, and each worker calls
                            // Pool.Release when it ends, so this caps how many cell threads run at
                            // once. The slot is taken on this thread before the worker exists, so
                            // the worker owns the matching release.
                            Pool.WaitOne();
                            // 开始线程
                            CalcAccountCell(row, col);
                        }
                        else if (_Report.IsConstCell(row.OrderIndex, col.OrderIndex))
                        {
                            Pool.WaitOne();
                            CalcConstCell(row, col);
                        }
                    }
                }
            }

            // Polls every 50 ms until every worker has decremented ThreadCount; formula stages
            // read the cells these workers write, so they must not start earlier. A worker that
            // ends without decrementing keeps this loop running forever.
            while (ThreadCount > 0)
            {
                Thread.Sleep(50);
            }

            AddPerformanceLog("RegularCalculator - calc Account & Const cells", String.Empty, t1, DateTime.Now);

            CloseCalcMutex(cmutexname);
            // Worker errors are examined only after all workers finish: a failing cell stops new
            // cells from being started, not the ones already running.
            if (ErrorType != ReportCalcErrorTypes.None)
            {
                AddPerformanceLog("RegularCalculator - calc Account failed", LastError, t1, DateTime.Now);
                return;
            }

            // 处理公式行
            DateTime t2 = DateTime.Now;
            // Rows are taken top to bottom. A formula row that refers to a formula row without a
            // value yet computes that row first by recursion, so list order does not decide
            // correctness.
            foreach (ReportRow row in _Report.Rows)
            {
                if (row.RowType == RPTRowType.FormulaRow)
                    CalcFormulaRow(row);

                if (ErrorType != ReportCalcErrorTypes.None)
                    return;
            }

            AddPerformanceLog("RegularCalculator -CalcFormulaRow", String.Empty, t2, DateTime.Now);

            // 处理公式列
            DateTime t3 = DateTime.Now;
            // Formula columns run after all formula rows, so a column formula can read formula-row
            // cells. Ratio and chain-ratio columns are also evaluated here by their column
            // formulas.
            foreach (ReportColumn col in _Report.Columns)
            {
                if ((col.ColumnType == RPTColumnType.FormulaColumn) ||
                    (col.ColumnType == RPTColumnType.RatioColumn) ||
                    (col.ColumnType == RPTColumnType.ChainRatioColumn))
                    CalcFormulaCol(col);

                if (ErrorType != ReportCalcErrorTypes.None)
                    return;
            }

            AddPerformanceLog("RegularCalculator -CalcFormulaCol", String.Empty, t3, DateTime.Now);

            // 处理比率列
            DateTime t4 = DateTime.Now;
            // Ratio columns are then recomputed from each row's Ratio formula, overwriting
            // RatioColumn cells written above. Any exception is discarded, so a failure leaves the
            // cells already written and does not set ErrorType.
            try
            {
                CalcRatioCols();
            }
            catch (Exception) { }

            AddPerformanceLog("RegularCalculator -CalcRatioCols", String.Empty, t4, DateTime.Now);
        }

        /// <summary>
        /// Packs the cell into an RptCalcParam and runs the worker on a new thread with an empty
        /// extra filter. ThreadCount is incremented before Start so DoCalculate's wait loop cannot
        /// see zero in the gap before the thread runs.
        /// </summary>
        private void CalcAccountCell(
            ReportRow row, ReportColumn col)
        {
            RptCalcParam p = new RptCalcParam();
            p.Row = row;
            p.Col = col;
            p.AddtionalFilter = "";

            Thread thAccountCell = new Thread(CalcAccountCell);
            Interlocked.Increment(ref ThreadCount);
            thAccountCell.Start(p);
        }

        /// <summary>
        /// Thread body for one account or description cell. It reads the value from the database,
        /// flips the sign for Negative rows, then formats and stores the cell. SetCellData failures
        /// are logged and recorded in ErrorType and LastError, which DoCalculate checks between
        /// cells.
        /// </summary>
        private void CalcAccountCell(object obj)
        {
            RptCalcParam p = (RptCalcParam)obj;

            String dept = "", loc = "";
            decimal val = GetAccountCellValueFromDB(p.Row, p.Col, p.AddtionalFilter, out dept, out loc);

            // The flip happens before formatting, so a ledger total of 250 on a Negative row is
            // stored and shown as -250.
            if (p.Row.Negative)
                val *= (-1);
            try
            {
                SetCellData(p.Row, p.Col, val, dept, loc);
            }
            catch (Exception ex)
            {
                RPTPubFun.WriteToLog("CalcValueError", "RegularCalculator.CalcAccountCell", ex.ToString());
                ErrorType = ReportCalcErrorTypes.Other;
                LastError = ex.Message;
            }

            // Release and decrement come after the try, so they run whether or not storing the
            // cell failed; DoCalculate's WaitOne and wait loop depend on both.
            Pool.Release();
            Interlocked.Decrement(ref ThreadCount);
        }

        /// <summary>
        /// Builds the department and branch parts of the constant lookup. For the department, the
        /// row filter wins, then the column filter, then the sole selected department when exactly
        /// one is selected; otherwise the part stays empty.
        /// </summary>
        private void CalcConstCell(ReportRow row, ReportColumn col)
        {
            RptCalcParam p = new RptCalcParam();
            p.Row = row;
            p.Col = col;
            p.AddtionalFilter = "";

            if (!String.IsNullOrEmpty(row.DepartmentFilter))
                p.AddtionalFilter = row.DepartmentFilter;
            else if (!String.IsNullOrEmpty(col.DepartmentFilter))
                p.AddtionalFilter = col.DepartmentFilter;
            else if (Departments != null && Departments.Count == 1)
                p.AddtionalFilter = Departments[0];

            // The character made from 170 separates the department part from the branch part in
            // one string, which the worker splits again.
            char splitchar = Convert.ToChar(170);
            // The branch part follows the same precedence as the department part: row, then
            // column, then a single selected location.
            if (!String.IsNullOrEmpty(row.BranchFilter))
                p.AddtionalFilter = p.AddtionalFilter +  splitchar.ToString() + row.BranchFilter;
            else if (!String.IsNullOrEmpty(col.BranchFilter))
                p.AddtionalFilter = p.AddtionalFilter + splitchar.ToString() + col.BranchFilter;
            else if (Locations != null && Locations.Count == 1)
                p.AddtionalFilter = p.AddtionalFilter + splitchar.ToString() + Locations[0];
            else
                p.AddtionalFilter = p.AddtionalFilter + splitchar;

            // Same start protocol as CalcAccountCell: count first, then start.
            Thread thConstCell = new Thread(CalcConstCell);
            Interlocked.Increment(ref ThreadCount);
            thConstCell.Start(p);
        }

        /// <summary>
        /// Thread body for one constant cell. It splits the packed filter back into department and
        /// branch, reads the constant through GetConstValue and negates it for Negative rows. The
        /// cell is stored without department or location lists.
        /// </summary>
        private void CalcConstCell(object obj)
        {
            RptCalcParam p = (RptCalcParam)obj;

            Decimal val = 0;

            try
            {
                char splitchar = Convert.ToChar(170);
                String[] filter = p.AddtionalFilter.Split(splitchar);
                String dept = filter[0];
                // This element exists because CalcConstCell always appends the separator.
                String branch = filter[1];

                val = GetConstValue(p.Row.ConstID, dept, branch);
            }
            catch (Exception ex)
            {
                RPTPubFun.WriteToLog("CalcValueError", "RegularCalculator.GetConstValue", ex.ToString());
                ErrorType = ReportCalcErrorTypes.Other;
                LastError = ex.Message;
                // This early return must release the slot and decrement ThreadCount itself,
                // because the release at the end is skipped; without it DoCalculate would wait
                // forever.
                Pool.Release();
                Interlocked.Decrement(ref ThreadCount);
                return;
            }

            if (p.Row.Negative)
                val *= (-1);

            try
            {
                SetCellData(p.Row, p.Col, val, "", "");
            }
            catch (Exception ex)
            {
                RPTPubFun.WriteToLog("CalcValueError", "RegularCalculator.SetCellData", ex.ToString());
                ErrorType = ReportCalcErrorTypes.Other;
                LastError = ex.Message;
            }

            Pool.Release();
            Interlocked.Decrement(ref ThreadCount);
        }


        /// <summary>
        /// Entry for one formula row. It starts a fresh call counter plus per-column department and
        /// location lists sized to the column count. The lists are indexed by column OrderIndex
        /// minus one, so OrderIndex is taken to start at 1.
        /// </summary>
        private void CalcFormulaRow(ReportRow row)
        {
            int callstack = 0;
            String[] ldept = new String[Report.Columns.Count];
            String[] lloc = new String[Report.Columns.Count];
            CalcFormulaRow(row, ref callstack, ref ldept, ref lloc);
        }

        ///<summary>
        ///  计算公式行计算内容
        /// </summary>
        private void CalcFormulaRow(ReportRow row, ref int callstack, ref String[] ldept, ref String[]lloc)
        {
            // Null and non-formula rows return at once, which lets the recursion below pass any
            // row a formula names.
            if (row == null)
                return;

            if (row.RowType != RPTRowType.FormulaRow)
                return;

            // callstack is passed by reference and only ever incremented, so it counts every
            // nested call made while evaluating one top-level row, not just the current depth.
            // Going past FORMULA_CALLSTACK_SIZE is reported as a formula error for the row
            // reached.
            if (callstack > FORMULA_CALLSTACK_SIZE)
            {
                string msg = String.Format(FormulaAtRowIsIncorrect, row.OrderIndex);//公式行第{0}行公式不正确
                LastError = msg;
                ErrorType = ReportCalcErrorTypes.Formula;
                RPTPubFun.WriteToLog("Formula Error", "RegularCalculator.CalcFormulaRow", "Formula Error("
                    + _Report.InnerID + "), -- " + msg);
                return;
            }

            callstack++;

            String[] scols = FormulaParser.SplitFormula(row.Formula.Trim());

            // An empty formula writes 0 into every value column; subject, text, department,
            // description and branch columns are left alone.
            if (scols.Length == 0)
            {
                foreach (ReportColumn col in _Report.Columns)
                {
                    if ((col.ColumnType != RPTColumnType.SubjectColumn) &&
                        (col.ColumnType != RPTColumnType.TextColumn) &&
                        (col.ColumnType != RPTColumnType.DepartmentColumn) &&
                        (col.ColumnType != RPTColumnType.DescriptionColumn) &&
                        (col.ColumnType != RPTColumnType.BranchColumn))
                    {
                        SetCellData(row, col, 0, "", "");
                    }
                }
            }
            else
            {
                foreach (ReportColumn col in _Report.Columns)
                {
                    if ((col.ColumnType != RPTColumnType.SubjectColumn) &&
                        (col.ColumnType != RPTColumnType.TextColumn) &&
                        (col.ColumnType != RPTColumnType.DepartmentColumn) &&
                        (col.ColumnType != RPTColumnType.DescriptionColumn) &&
                        (col.ColumnType != RPTColumnType.BranchColumn))
                    {
                        // The formula is split again for each column because the loop below
                        // overwrites operands in scols with this column's values.
                        scols = FormulaParser.SplitFormula(row.Formula.Trim());

                        // 取得对齐换算值
                        for (int i = 0; i < scols.Length; i++)
                        {
                            if (!FormulaParser.IsOperaterSign(scols[i]))
                            {
                                // Each operand names a row; for example, a formula over rows 3 and
                                // 5 evaluated in column 4 reads cells (3,4) and (5,4).
                                int r = FormulaParser.ConvertRowFomulaRowIdxToInt(scols[i]);
                                // A missing value means the referenced row has not been computed
                                // yet. If that row is the current one, the formula refers to
                                // itself and is rejected; otherwise the referenced row is
                                // calculated first, sharing the counter and lists.
                                if (!ExistCellValue(r, col.OrderIndex))
                                {
                                    if (r == row.OrderIndex)
                                    {
                                        LastError = String.Format(FormulaAtColRowIsIncorrect, col.OrderIndex, row.OrderIndex);
                                        ErrorType = ReportCalcErrorTypes.Formula;
                                        RPTPubFun.WriteToLog("Formula Error", "RegularCalculator.CalcFormulaRow", "Formula Error("
                                            + _Report.InnerID + "), -- " + row.Formula);
                                        return;
                                    }

                                    CalcFormulaRow(_Report.GetRow(r), ref callstack, ref ldept, ref lloc);
                                }

                                String dept = "", loc = "";
                                // The value is wrapped in parentheses so a negative operand stays
                                // one term when the pieces are evaluated; e.g. 3 - (-2) rather
                                // than 3 - -2.
                                scols[i] = "(" + GetCellValue(r, col.OrderIndex, out dept, out loc).ToString() + ")";

                                // Every operand's departments and locations are merged into this
                                // column's slot, so the result cell lists all sources. Nested rows
                                // computed through the recursion write into the same slot.
                                foreach (String s in dept.Split(new Char[] { ',' }))
                                {
                                    ldept[col.OrderIndex - 1] = CalculatorHelper.AddToDeptsOrLocs(ldept[col.OrderIndex - 1], s);
                                }

                                foreach (String s in loc.Split(new Char[] { ',' }))
                                {
                                    lloc[col.OrderIndex - 1] = CalculatorHelper.AddToDeptsOrLocs(lloc[col.OrderIndex - 1], s);
                                }
                            }
                        }
                        // The operator signs and parenthesised values are evaluated together as
                        // one expression.
                        decimal val = FormulaParser.GetFormulaValue(scols);

                        SetCellData(row, col, val, ldept[col.OrderIndex - 1], lloc[col.OrderIndex - 1]);
                    }
                }
            }
        }

        ///<summary>
        ///  计算公式列计算内容
        /// </summary>
        private void CalcFormulaCol(ReportColumn col)
        {
            // Fresh counter and per-row lists, indexed by row OrderIndex minus one.
            int callstack = 0;
            String[] ldept = new String[Report.Rows.Count];
            String[] lloc = new String[Report.Rows.Count];
            CalcFormulaCol(col, ref callstack, ref ldept, ref lloc);
        }

        /// <summary>
        /// Evaluates one formula, ratio or chain-ratio column for every account, formula and
        /// difference row, recursing into referenced formula columns that lack a value. The counter
        /// and lists are shared across that recursion, as in CalcFormulaRow.
        /// </summary>
        private void CalcFormulaCol(ReportColumn col, ref int callstack, ref String[] ldept, ref String[] lloc)
        {
            if (col == null)
                return;

            // Other column types return here, so recursion on a referenced data column does
            // nothing and its stored value is read as is.
            if ((col.ColumnType != RPTColumnType.FormulaColumn) &&
                (col.ColumnType != RPTColumnType.RatioColumn) &&
                (col.ColumnType != RPTColumnType.ChainRatioColumn))
                return;

            if (callstack > FORMULA_CALLSTACK_SIZE)
            {
                string msg = String.Format(FormulaAtColumnIsIncorrect, col.OrderIndex);//公式列第{0}列公式不正确
                LastError = msg;
                ErrorType = ReportCalcErrorTypes.Formula;
                RPTPubFun.WriteToLog("Formula Error", "RegularCalculator.CalcFormulaCols", "Formula Error("
                    + _Report.InnerID + "), " + msg);
                return;
            }

            callstack++;

            String[] scols = FormulaParser.SplitFormula(col.Formula.Trim());

            // An empty formula writes 0 for account, formula and difference rows and stops.
            if (scols.Length == 0)
            {
                foreach (ReportRow row in Report.Rows)
                {
                    if ((row.RowType == RPTRowType.AccountRow) || (row.RowType == RPTRowType.FormulaRow) || (row.RowType == RPTRowType.DiffRow))
                    {
                        SetCellData(row, col, 0, "", "");
                    }
                }
                return;
            }

            foreach (ReportRow row in _Report.Rows)
            {
                decimal val = 0;

                if (row.RowType == RPTRowType.AccountRow || (row.RowType == RPTRowType.FormulaRow) || row.RowType == RPTRowType.DiffRow)
                {
                    // Re-split for each row because operands are replaced with this row's values
                    // below.
                    scols = FormulaParser.SplitFormula(col.Formula.Trim());

                    for (int i = 0; i < scols.Length; i++)
                    {
                        if (!FormulaParser.IsOperaterSign(scols[i]))
                        {
                            Int32 r = -1;
                            Int32 c = -1;
                            // ExtractColFormulaParam gives a column c, a row r and a literal val
                            // for one operand. c <= 0 marks a plain number, and r <= 0 a reference
                            // to the current row.
                            FormulaParser.ExtractColFormulaParam(scols[i], out c, out r, out val);

                            // Literal operands are copied in, with negative ones parenthesised,
                            // e.g. -2 becomes '(-2)'. val is reused and later overwritten by the
                            // result.
                            if (c <= 0)
                            {
                                if (val < 0)
                                    scols[i] = "(" + val.ToString() + ")";
                                else
                                    scols[i] = val.ToString();
                            }
                            else
                            {
                                // A column-only operand reads the same row; e.g. an operand for
                                // column 3 evaluated in row 7 reads cell (7,3).
                                if (r <= 0)
                                    r = row.OrderIndex;

                                // If the referenced cell has no value yet, a reference to the cell
                                // being computed is rejected as a self-reference. Any other
                                // reference has its whole column evaluated first.
                                if (!ExistCellValue(r, c))
                                {
                                    if (r == row.OrderIndex && c == col.OrderIndex)
                                    {
                                        LastError = String.Format(FormulaAtColRowIsIncorrect, col.OrderIndex, row.OrderIndex);
                                        ErrorType = ReportCalcErrorTypes.Formula;
                                        RPTPubFun.WriteToLog("Formula Error", "RegularCalculator.CalcFormulaCols", "Formula Error("
                                            + _Report.InnerID + "), " + col.Formula);
                                        return;
                                    }
                                    else
                                    {
                                        CalcFormulaCol(_Report.GetColumn(c), ref callstack , ref ldept, ref lloc);
                                    }
                                }

                                String dept = "", loc = "";
                                // Parenthesised for the same reason as in CalcFormulaRow.
                                scols[i] = "(" + GetCellValue(r, c, out dept, out loc).ToString() + ")";

                                // Sources are merged into this row's slot.
                                foreach (String s in dept.Split(new Char[] { ',' }))
                                {
                                    ldept[row.OrderIndex - 1] = CalculatorHelper.AddToDeptsOrLocs(ldept[row.OrderIndex - 1], s);
                                }

                                foreach (String s in loc.Split(new Char[] { ',' }))
                                {
                                    lloc[row.OrderIndex - 1] = CalculatorHelper.AddToDeptsOrLocs(lloc[row.OrderIndex - 1], s);
                                }
                            }
                        }
                    }

                    val = FormulaParser.GetFormulaValue(scols);
                    SetCellData(row, col, val, ldept[row.OrderIndex - 1], lloc[row.OrderIndex - 1]);
                }
            }
        }

        /// <summary>
        /// 计算所有比率列
        /// </summary>
        private void CalcRatioCols()
        {
            // Only RatioColumn columns are handled. GetRatioColIndex gives the source column, and
            // a parse error or a non-positive index skips the column.
            foreach (ReportColumn col in _Report.Columns)
            {
                if (col.ColumnType == RPTColumnType.RatioColumn)
                {
                    int fromCol = 0;
                    try
                    {
                        fromCol = FormulaParser.GetRatioColIndex(col.Formula);
                    }
                    catch (Exception)
                    {
                        fromCol = 0;
                    }
                    if (fromCol <= 0)
                        continue;

                    foreach (ReportRow row in _Report.Rows)
                    {
                        // Only account and formula rows with a non-blank Ratio are recomputed; all
                        // others keep what CalcFormulaCol wrote.
                        if (row.RowType != RPTRowType.AccountRow && row.RowType != RPTRowType.FormulaRow)
                            continue;
                        if (row.Ratio.Trim() == "")
                            continue;

                        String dept = "", loc = "";
                        // Ratio operands are row numbers read from the source column; e.g. a ratio
                        // of rows 2 and 9 with source column 3 divides cell (2,3) by cell (9,3).
                        string[] scols = FormulaParser.SplitFormula(row.Ratio);
                        for (int i = 0; i < scols.Length; i++)
                        {
                            if (!FormulaParser.IsOperaterSign(scols[i]))
                            {
                                int r;
                                try
                                {
                                    // An operand that is not an integer becomes row -1, and
                                    // GetCellValue is asked for that row.
                                    r = Convert.ToInt32(scols[i]);
                                }
                                catch (Exception)
                                {
                                    r = -1;
                                }

                                String cellDept, cellLoc;
                                scols[i] = "(" + GetCellValue(r, fromCol, out cellDept, out cellLoc).ToString() + ")";

                                // Sources of all operands are merged into one list for the ratio
                                // cell.
                                foreach (String s in cellDept.Split(new Char[] { ',' }))
                                {
                                    dept = CalculatorHelper.AddToDeptsOrLocs(dept, s);
                                }

                                foreach (String s in cellLoc.Split(new Char[] { ',' }))
                                {
                                    loc = CalculatorHelper.AddToDeptsOrLocs(loc, s);
                                }
                            }
                        }

                        // The result replaces the cell written by CalcFormulaCol; SetCellData
                        // shows it as a percentage because the column is a ratio column.
                        decimal val = FormulaParser.GetFormulaValue(scols);
                        SetCellData(row, col, val, dept, loc);
                    }
                }
            }
        }

        /// <summary>
        /// Joins the global department and location filters into one condition and starts the
        /// recursive detail expansion with multiplier 1 and a fresh counter; the period is passed
        /// through for the date condition of data columns.
        /// </summary>
        protected override DataTable GetOneCellValueDetail(Guid rowinnerid, Guid colinnerid, int fromYear, int fromMonth, int toYear, int toMonth, string globalDeptFilter, string globalLocFilter)
        {
            string sqlFilter = "";
            sqlFilter = CalculatorHelper.ConcatSQLCondition(sqlFilter, globalDeptFilter);
            sqlFilter = CalculatorHelper.ConcatSQLCondition(sqlFilter, globalLocFilter);

            int callstack = 0;
            return GetOneCellValueDetail__(rowinnerid.ToString(), colinnerid.ToString(), fromYear, fromMonth, toYear, toMonth, sqlFilter, 1, ref callstack);
        }

        /// <summary>
        /// Returns the LocationID, DepartmentID and FValue rows behind one cell, already scaled by
        /// mutipleConst. Data cells come straight from the database. Formula columns and formula
        /// rows are expanded term by term into child tables, which SumOneCellValueDetailTable adds
        /// up. Invalid ids, row or column types and formulas throw.
        /// </summary>
        private DataTable GetOneCellValueDetail__(
            string rowinnerid, string colinnerid,
            int fromYear, int fromMonth, int toYear, int toMonth, 
            string addtionalFilter, decimal mutipleConst, ref int callStack)
        {
            // callStack counts every nested call of the whole request, since it is incremented by
            // reference and never decreased; going past FORMULA_CALLSTACK_SIZE throws, which also
            // ends cyclic formulas.
            callStack++;
            if (callStack > FORMULA_CALLSTACK_SIZE)
                throw new Exception("Invalid formula");

            ReportRow row = _Report.GetRowByRowInnerID(rowinnerid);
            if (row == null)
                throw new Exception("Invalid row id");

            if ((row.RowType != RPTRowType.AccountRow) && (row.RowType != RPTRowType.FormulaRow))
                throw new Exception("Invalid row type");

            ReportColumn col = _Report.GetColByColInnerID(colinnerid);
            if (col == null)
                throw new Exception("Invalid column id");

            if ((col.ColumnType != RPTColumnType.AccountMoneyColumn) &&
                (col.ColumnType != RPTColumnType.RemarkColumn) &&
                (col.ColumnType != RPTColumnType.ExcelImportColumn) &&
                (col.ColumnType != RPTColumnType.FormulaColumn)
                )
                throw new Exception("Invalid column type");

            // 数据行数据由当前行对应的账目、列对应的数据项构成
            if (row.RowType == RPTRowType.AccountRow)
            {
                if ((col.ColumnType == RPTColumnType.AccountMoneyColumn) ||
                    (col.ColumnType == RPTColumnType.RemarkColumn) ||
                    (col.ColumnType == RPTColumnType.ExcelImportColumn))
                {
                    // The column's period gives the date condition; the global filters are added
                    // to it before the grouped query runs.
                    string sqlcond = ConvertDateFilterToSQLConditionForFIC(col, fromYear, fromMonth, toYear, toMonth);

                    sqlcond = CalculatorHelper.ConcatSQLCondition(sqlcond, addtionalFilter);

                    DataTable dt = GetCellValueFromDBBySql(row, col, sqlcond);

                    // Scaling is skipped for the usual multiplier 1; otherwise every FValue is
                    // multiplied, with 0 as GetFieldDecimal's default.
                    if (mutipleConst != 1)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            dr["FValue"] = FIDbAccess.GetFieldDecimal(dr["FValue"], 0) * mutipleConst;
                        }
                    }
                    return dt;
                }
                else
                {
                    // Every term of a column formula must be a cell reference; a literal term
                    // throws, so a formula column holding a constant cannot be drilled into.
                    List<FormulaParamInfo_1> cols = FormulaParser.ConvertFormula(col.Formula);

                    if (cols.Count == 0)
                        throw new Exception("Invalid column formula: " + col.Formula);

                    foreach (FormulaParamInfo_1 f in cols)
                    {
                        if (!f.IsFormula)
                            throw new Exception("Invalid column formula: " + col.Formula);
                    }

                    List<DataTable> calDtList = new List<DataTable>();
                    foreach (FormulaParamInfo_1 f in cols)
                    {
                        ReportColumn tmpCol = _Report.GetColumn(f.ColumnIndex);
                        ReportRow tmpRow = null;
                        // A term without a row reads the current row.
                        if (f.RowIndex <= 0)
                            tmpRow = row;
                        else
                            tmpRow = _Report.GetRow(f.RowIndex);

                        if (tmpRow == null)
                            throw new Exception("Invalid column formula: " + col.Formula);

                        // Only multiplication or division by a constant changes the multiplier: a
                        // term times 2 gets 2, a term divided by 4 gets 0.25, and a divisor of 0
                        // throws DivideByZeroException.
                        decimal mutiple = 1;
                        if (f.Opr == OprType.Multiple)
                            mutiple = f.Value;
                        else if (f.Opr == OprType.Divide)
                            mutiple /= f.Value;

                        // The term's multiplier is applied inside the child call and this call's
                        // mutipleConst afterwards, so the factors compose; e.g. a term times 2
                        // under a parent called with -1 ends up scaled by -2.
                        DataTable dt = GetOneCellValueDetail__(tmpRow.InnerID.ToString(), tmpCol.InnerID.ToString(),
                            fromYear, fromMonth, toYear, toMonth, addtionalFilter, mutiple, ref callStack);

                        decimal tmpMutilConst = mutipleConst;
                        if (tmpMutilConst != 1)
                        {
                            foreach (DataRow dr in dt.Rows)
                            {
                                dr["FValue"] = FIDbAccess.GetFieldDecimal(dr["FValue"], 0) * tmpMutilConst;
                            }
                        }

                        calDtList.Add(dt);
                    }

                    return SumOneCellValueDetailTable(calDtList);
                }
            }
            else // 公式行公式请只做加减运算
            {
                if ((col.ColumnType == RPTColumnType.AccountMoneyColumn) ||
                    (col.ColumnType == RPTColumnType.RemarkColumn) ||
                    (col.ColumnType == RPTColumnType.ExcelImportColumn))
                {
                    if (String.IsNullOrEmpty(row.Formula))
                        throw new Exception("Invalid cell formula");

                    // Formula rows may only add and subtract, because each term is mapped to a
                    // whole row with multiplier +1 or -1.
                    if ((row.Formula.IndexOf('*') >= 0) || (row.Formula.IndexOf("/") >= 0))
                        throw new Exception("Invalid row formula: " + row.Formula);

                    // After conversion, each term's Value holds a row number whose sign is its
                    // operator; adding row 4 and subtracting row 6 gives row 4 with multiplier 1
                    // and row 6 with -1.
                    List<FormulaParamInfo_1> rows = FormulaParser.ConvertFormula(FormulaParser.ConvertAddDecFormula(row.Formula));
                    if (rows.Count == 0)
                        throw new Exception("Invalid row formula: " + row.Formula);

                    List<DataTable> calDtList = new List<DataTable>();
                    foreach (FormulaParamInfo_1 f in rows)
                    {
                        ReportRow tmpRow = _Report.GetRow(Convert.ToInt32(Math.Abs(f.Value)));

                        // Terms that name no existing row are skipped without error.
                        if (tmpRow != null)
                        {
                            // A direct self-reference throws here; longer cycles end when the
                            // counter passes its limit.
                            if (tmpRow.OrderIndex == row.OrderIndex)
                                throw new Exception("Invalid row formula: " + row.Formula);

                            DataTable dt = GetOneCellValueDetail__(tmpRow.InnerID.ToString(), col.InnerID.ToString(),
                                fromYear, fromMonth, toYear, toMonth, addtionalFilter, f.Value < 0 ? -1 : 1, ref callStack);

                            decimal tmpMutilConst = mutipleConst;
                            if (tmpMutilConst != 1)
                            {
                                foreach (DataRow dr in dt.Rows)
                                {
                                    dr["FValue"] = FIDbAccess.GetFieldDecimal(dr["FValue"], 0) * tmpMutilConst;
                                }
                            }

                            calDtList.Add(dt);
                        }
                    }

                    return SumOneCellValueDetailTable(calDtList);
                }
                else
                {
                    // A formula row in a formula column is expanded by the column formula, as for
                    // account rows.
                    List<FormulaParamInfo_1> cols = FormulaParser.ConvertFormula(col.Formula);

                    if (cols.Count == 0)
                        throw new Exception("Invalid column formula: " + col.Formula);

                    foreach (FormulaParamInfo_1 f in cols)
                    {
                        if (!f.IsFormula)
                            throw new Exception("Invalid column formula: " + col.Formula);
                    }

                    {
                        List<DataTable> calDtList = new List<DataTable>();
                        foreach (FormulaParamInfo_1 f in cols)
                        {
                            ReportColumn tmpCol = _Report.GetColumn(f.ColumnIndex);
                            ReportRow tmpRow = null;
                            if (f.RowIndex <= 0)
                                tmpRow = row;
                            else
                                tmpRow = _Report.GetRow(f.RowIndex);

                            if (tmpRow == null)
                                throw new Exception("Invalid column formula: " + col.Formula);

                            decimal mutiple = 1;
                            if (f.Opr == OprType.Multiple)
                                mutiple = f.Value;
                            else if(f.Opr == OprType.Divide)
                                mutiple /= f.Value;

                            DataTable dt = GetOneCellValueDetail__(tmpRow.InnerID.ToString(), tmpCol.InnerID.ToString(),
                                fromYear, fromMonth, toYear, toMonth, addtionalFilter, mutiple, ref callStack);

                            decimal tmpMutilConst = mutipleConst;
                            if (tmpMutilConst != 1)
                            {
                                foreach (DataRow dr in dt.Rows)
                                {
                                    dr["FValue"] = FIDbAccess.GetFieldDecimal(dr["FValue"], 0) * tmpMutilConst;
                                }
                            }

                            calDtList.Add(dt);
                        }

                        return SumOneCellValueDetailTable(calDtList);
                    }
                }
            }
        }

        protected DataTable GetCellValueFromDBBySql(ReportRow row, ReportColumn col, string additionalFilter)
        {
            // Runs the grouped detail query for one data cell and returns its table.
            return GetDataTableBySQLDirected(GetQueryCellValueDetailSQL(row, col, additionalFilter));
        }
        /// <summary>
        /// Sums the column's data field per location and department from the table picked by the
        /// column's LedgerID, negating in SQL for Negative rows. WITH(NOLOCK) reads without shared
        /// locks on SQL Server, so rows of uncommitted transactions can be included.
        /// </summary>
        private string GetQueryCellValueDetailSQL(ReportRow row, ReportColumn col, string additionalFilter)
        {
            string query_sql = "";
            if (!row.Negative)
                query_sql = String.Format(
                    "select LocationID,DepartmentID,sum({0}) as FVALUE from {1} with(NOLOCK)",
                    CalculatorHelper.GetDataFieldNameForFIC(col.ColumnType),
                    GetDataTableName(col.LedgerID)
                );
            else
                query_sql = String.Format(
                    "select LocationID,DepartmentID,-1*sum({0}) as FVALUE from {1} with(NOLOCK)",
                    CalculatorHelper.GetDataFieldNameForFIC(col.ColumnType),
                    GetDataTableName(col.LedgerID)
                );

            String qrycond = GetQueryCondition1(row, col, additionalFilter);
            // An empty condition leaves out the WHERE clause; the GROUP BY is added in every case.
            if (qrycond != "")
                query_sql = query_sql + " where " + qrycond;
            query_sql += " group by LocationID,DepartmentID ";

            return query_sql;
        }

        /// <summary>
        /// Same shape as GetQueryCondition but starts from GetQueryConditionForFIC; a
        /// FALSE_CONDITION result is returned unchanged.
        /// </summary>
        private string GetQueryCondition1(ReportRow row, ReportColumn col, string addtionalFilter)
        {
            String retCondition = GetQueryConditionForFIC(row, col, addtionalFilter);

            if (String.Compare(retCondition, FALSE_CONDITION, true) == 0)
                return retCondition;

            return GetRowColQueryCondition(row, col, retCondition);
        }

        /// <summary>
        /// Joins, with ConcatSQLCondition, the row filters, then the column department and branch
        /// filters, then the condition passed in. That last parameter carries the whole condition
        /// built so far, not only an extra filter.
        /// </summary>
        private string GetRowColQueryCondition(ReportRow row, ReportColumn col, string addtionalFilter)
        {
            String retCondition = "";

            String condition = "";
            // Formula rows skip their own department and branch filters.
            if (row.RowType != RPTRowType.FormulaRow)
            {
                condition = ConvertDepartmentToSQLCondition(row.DepartmentFilter);
                retCondition = CalculatorHelper.ConcatSQLCondition(retCondition, condition);

                condition = ConvertLocationFilterToSQLCondition(row.BranchFilter);
                retCondition = CalculatorHelper.ConcatSQLCondition(retCondition, condition);
            }

            condition = ConvertDepartmentToSQLCondition(col.DepartmentFilter);
            retCondition = CalculatorHelper.ConcatSQLCondition(retCondition, condition);

            condition = ConvertLocationFilterToSQLCondition(col.BranchFilter);
            retCondition = CalculatorHelper.ConcatSQLCondition(retCondition, condition);

            if (!String.IsNullOrEmpty(addtionalFilter))
                retCondition = CalculatorHelper.ConcatSQLCondition(retCondition, addtionalFilter);

            return retCondition;
        }

        /// <summary>
        /// Returns the detail SQL for one cell, or an empty string when the row or column is
        /// missing or of a type without detail. Account rows use the formula-column expansion or
        /// the direct account SQL. Formula rows take the formula-row expansion whatever the column
        /// type.
        /// </summary>
        protected override String GetOneCellValueDetailSQLForFICOnly(Guid rowinnerid, Guid colinnerid, int fromYear, int toYear)
        {
            ReportRow row = _Report.GetRowByRowInnerID(rowinnerid);
            if (row == null)
                return "";

            if (row.RowType != RPTRowType.AccountRow && row.RowType != RPTRowType.FormulaRow)
                return "";

            ReportColumn col = _Report.GetColByColInnerID(colinnerid);
            if (col == null)
                return "";

            if (col.ColumnType != RPTColumnType.AccountMoneyColumn &&
                col.ColumnType != RPTColumnType.RemarkColumn &&
                col.ColumnType != RPTColumnType.ExcelImportColumn &&
                col.ColumnType != RPTColumnType.FormulaColumn)
                return "";

            int callstack = 0;
            if (row.RowType == RPTRowType.AccountRow)
            {
                if (col.ColumnType == RPTColumnType.FormulaColumn)
                {
                    // The top-level call passes 0 and OprType.None, so no factor is folded into
                    // the formula.
                    return CalcFormulaColsDetailOnlyForFIC(row, col, fromYear, toYear, "", "", ref callstack, 0, OprType.None);
                }
                else
                    return GetAccountCellValueSQLOnlyForFIC(row, col, fromYear, toYear, "", "","","");
            }
            else if (row.RowType == RPTRowType.FormulaRow)
            {
                if (String.IsNullOrEmpty(row.Formula) || row.Formula.Trim() == "")
                    return "";

                return CalcFormulaRowsDetailOnlyForFIC(row, col, fromYear, toYear, "", "", ref callstack, 0, OprType.None);
            }
            return "";
        }

        /// <summary>
        /// Expands a formula column into one SQL text. Each term becomes a sub-query, the
        /// sub-queries are joined with UNION ALL, and the outer query sums FVALUE per year, month,
        /// location and department. A factor from the parent term is folded into the formula text
        /// before parsing.
        /// </summary>
        private string CalcFormulaColsDetailOnlyForFIC(
            ReportRow row, ReportColumn fmcol, int fromYear, int toYear, string department, string location, ref int callstack,
            decimal value, OprType opr)
        {
            callstack++;
            if (callstack > FORMULA_CALLSTACK_SIZE)
                return EmptySQLForFIC;

            if (fmcol == null)
                return EmptySQLForFIC;

            string fomula = fmcol.Formula;
            if (fomula.Trim() == "")
                return EmptySQLForFIC;
            fomula = fomula.Replace(" ", "");
            // Wraps the formula so the parent's factor covers all of it: value 2 with Multiple
            // turns X+Y into (2)*(X+Y), and with Divide into (2)/(X+Y).
            switch (opr)
            {
                case OprType.Multiple:
                    fomula = "(" + value.ToString() + ")*(" + fomula + ")";
                    break;
                case OprType.Divide:
                    fomula = "(" + value.ToString() + ")/(" + fomula + ")";
                    break;
            }
            List<FormulaParamInfo_1> cols = FormulaParser.ConvertFormula(fomula);
            if (cols.Count == 0)
                return EmptySQLForFIC;

            StringBuilder sb = new StringBuilder();
            foreach (FormulaParamInfo_1 c in cols)
            {
                // A term that is not a cell reference makes the whole column yield EmptySQLForFIC.
                if (c.ColumnIndex <= 0)
                    return EmptySQLForFIC;

                if (sb.Length != 0)
                    sb.AppendLine(" union all ");

                int ccol = c.ColumnIndex;
                int crow = c.RowIndex;
                // A term naming this formula column itself throws.
                if (ccol == fmcol.OrderIndex)
                    throw new Exception("Invalid Formula(" + fmcol.Formula + ")");

                ReportColumn col1 = Report.GetColumn(ccol);
                if (col1 == null)
                    return EmptySQLForFIC;

                // A term without a row reads the current row.
                if (crow <= 0)
                    crow = row.OrderIndex;

                ReportRow row1 = Report.GetRow(crow);
                if (row1 == null)
                    return EmptySQLForFIC;

                if ((row1.RowType != RPTRowType.AccountRow) && (row1.RowType != RPTRowType.FormulaRow))
                    return EmptySQLForFIC;

                // 检查列类型
                if ((col1.ColumnType != RPTColumnType.AccountMoneyColumn) &&
                    (col1.ColumnType != RPTColumnType.RemarkColumn) &&
                    (col1.ColumnType != RPTColumnType.ExcelImportColumn) &&
                    (col1.ColumnType != RPTColumnType.FormulaColumn))
                    return "";

                // 数据行数据由当前行对应的账目、列对应的数据项构成
                int callstack1 = callstack;
                // Each term recurses with its own copy of the counter, so here the limit bounds
                // nesting depth, not the total number of terms.
                if (row1.RowType == RPTRowType.AccountRow)
                {
                    if (col1.ColumnType == RPTColumnType.FormulaColumn)
                    {
                        // The term's Value and Opr go to the sub-query builder, so its factor
                        // applies only to that part.
                        sb.AppendLine(CalcFormulaColsDetailOnlyForFIC(row1, col1, fromYear, toYear, "", "", ref callstack1, c.Value, c.Opr));
                    }
                    else
                        sb.AppendLine(GetAccountCellValueSQLOnlyForFIC(row1, col1, fromYear, toYear, "", "", "", "", c.Value, c.Opr));
                }
                else if (row1.RowType == RPTRowType.FormulaRow)
                {
                    sb.AppendLine(CalcFormulaRowsDetailOnlyForFIC(row1, col1, fromYear, toYear, "", "", ref callstack1, c.Value, c.Opr));
                }
            }

            // The outer query merges all parts per year, month, location and department.
            return "select AYear,AMonth,LocationID,DepartmentID,sum(FVALUE) as FVALUE from (" + sb.ToString() + ") tb " +
                " group by AYear,AMonth,LocationID,DepartmentID";
        }

        /// <summary>
        /// Expands a formula row into SQL. Each row operand becomes a sub-query, with subtraction
        /// carried by negating that sub-query. Every operator sign becomes UNION ALL, so the outer
        /// sum adds the signed parts.
        /// </summary>
        private string CalcFormulaRowsDetailOnlyForFIC(
            ReportRow fmrow, ReportColumn col, int fromYear, int toYear, string department, string location, ref int callstack,
            decimal value, OprType opr)
        {
            callstack++;
            if (callstack > FORMULA_CALLSTACK_SIZE)
                return EmptySQLForFIC;

            // A row formula with multiplication or division after its first character gives
            // EmptySQLForFIC.
            if ((fmrow.Formula.IndexOf("/") > 0) || (fmrow.Formula.IndexOf("*") > 0))
                return EmptySQLForFIC;

            string addstr = FormulaParser.ConvertAddDecFormula(fmrow.Formula);
            // A formula that converts to nothing throws.
            if (addstr == "")
                throw new Exception("Invalid Formula(" + fmrow.Formula + ")");

            addstr = addstr.Replace(" ", "");
            string[] scols = FormulaParser.SplitFormula(addstr);

            for (int i = 0; i < scols.Length; i++)
            {
                if (!FormulaParser.IsOperaterSign(scols[i]))
                {
                    // Rows that do not exist contribute EmptySQLForFIC in place of their
                    // sub-query.
                    int crow = FormulaParser.ConvertRowFomulaRowIdxToInt(scols[i]);
                    ReportRow row1 = Report.GetRow(crow);
                    if (row1 == null)
                    {
                        scols[i] = EmptySQLForFIC;
                        continue;
                    }

                    if (row1.OrderIndex == fmrow.OrderIndex)
                        throw new Exception("Invalid Formula(" + addstr + ")");

                    // 数据行数据相加
                    if (row1.RowType == RPTRowType.AccountRow)
                    {
                        // A minus sign before an account row negates the factor passed for it; for
                        // example, in rows 1 minus 2, row 2 is built with -1*value and row 1 with
                        // value.
                        if (i > 0 && scols[i - 1] == "-") // 前面是一个减号
                            scols[i] = GetAccountCellValueSQLOnlyForFIC(row1, col, fromYear, toYear, department, location, "", "", -1 * value, opr);
                        else
                            scols[i] = GetAccountCellValueSQLOnlyForFIC(row1, col, fromYear, toYear, department, location, "", "", value, opr);
                    }
                    else if (row1.RowType == RPTRowType.FormulaRow)
                    {
                        if (String.IsNullOrEmpty(row1.Formula) || row1.Formula.Trim() == "")
                        {
                            scols[i] = EmptySQLForFIC;
                            continue;
                        }

                        // Nested formula rows share the counter by reference, so the limit bounds
                        // their total number; a minus before them wraps the summed sub-query in
                        // -1*sum instead.
                        string sqlstr = CalcFormulaRowsDetailOnlyForFIC(row1, col, fromYear, toYear, department, location, ref callstack, value, opr);
                        if (i > 0 && scols[i - 1] == "-") // 前面是一个减号
                            scols[i] = "select AYear,AMonth,LocationID,DepartmentID,-1*sum(FVALUE) as FVALUE from (" + sqlstr + ") tb " +
                                "group by AYear,AMonth,LocationID,DepartmentID";
                        else
                            scols[i] = "select AYear,AMonth,LocationID,DepartmentID,sum(FVALUE) as FVALUE from (" + sqlstr + ") tb " +
                                "group by AYear,AMonth,LocationID,DepartmentID";
                    }
                    else
                        scols[i] = EmptySQLForFIC;
                }
            }

            // Operator tokens become UNION ALL and operand tokens their sub-queries, in formula
            // order; [sql1, '-', sql2] becomes sql1 UNION ALL sql2, with the subtraction already
            // inside sql2.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < scols.Length; i++)
            {
                if (FormulaParser.IsOperaterSign(scols[i]))
                    sb.AppendLine(" union all ");
                else
                    sb.AppendLine(scols[i]);
            }

            // The final grouping adds the signed parts per year, month, location and department.
            return "select AYear,AMonth,LocationID,DepartmentID,sum(FVALUE) as FVALUE from (" + sb.ToString() + ") tb " +
               " group by AYear,AMonth,LocationID,DepartmentID";
        }

        /// <summary>
        /// Returns constant detail for a row found by inner id, or null for an unknown row; the
        /// column id is not used. Negative rows have every FVALUE negated, matching the sign used
        /// when the cell was calculated.
        /// </summary>
        protected override DataTable GetConstCellDetailForFIC(Guid rowinnerid, Guid colinnerid)
        {
            ReportRow row = _Report.GetRowByRowInnerID(rowinnerid);

            if (row == null)
                return null;

            DataTable dt = GetConstCellDetailForFIC(row.ConstID);

            if ((row.Negative))
            {
                foreach (DataRow dr in dt.Rows)
                {
                    dr["FVALUE"] = -1 * FIDbAccess.GetFieldDecimal(dr["FVALUE"], 0);
                }
            }

            return dt;
        }
    }
}
