/*
 * Calculates a report in two phases. DoCalculate walks every cell and sends account cells, and
 * those flagged IsDelOrLocDescriptionCell, to CalcAccountCell(row, col) and constant cells to
 * CalcConstCell, each after taking a Pool slot. Formula cells are only collected in this pass. It
 * polls _ThreadCount until zero, closes the calculation mutex, and then evaluates the collected
 * formulas one at a time. The CalcAccountCell override records failures in ErrorType and LastError
 * and gives back its slot and count. StringExtend is a separate culture-aware replace helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FI.FIC.Models;
using System.Data;
using System.Threading;
using Zenlanix.Data;
using FI.FIC.FrsCalculator;

namespace FI.FIC.FrsCalculator
{
    class SimpleBusinessLineCalculator : BusinessLineCalculator
    {
        public SimpleBusinessLineCalculator(FI.FIC.Models.FRPT.Report rpt, FICUserInfo user)
            : base(rpt, user)
        {

        }

        protected override void DoCalculate()
        {
            // Reset before any work starts; the wait loops below depend on it returning to zero.
            _ThreadCount = 0;
            List<FI.FIC.Models.FRPT.ReportCell> cells = new List<FI.FIC.Models.FRPT.ReportCell>();
            string mutex = OpenCalcMutex(20);
            DateTime dt1 = DateTime.Now;
            foreach (FI.FIC.Models.FRPT.ReportCell cell in this.Report.Cells.Values)
            {
                if (cell.IsAccountCell || cell.IsDelOrLocDescriptionCell)
                {
                    // Blocks until Pool has a free slot; the CalcAccountCell override below
                    // releases it when its work ends, which caps how many account cells are in
                    // progress.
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
                    cells.Add(cell);
                }

                // Checked after each cell so the first recorded error stops new work; work already
                // started still finishes in the wait loop.
                if (ErrorType != ReportCalcErrorTypes.None)
                    break;
            }
            // Polls in 30 ms steps until every started cell has decremented _ThreadCount.
            while (_ThreadCount > 0)
            {
                Thread.Sleep(30);
            }
            AddPerformanceLog("SimpleBusinessLineCalculator - calc Account & Const cells", string.Empty, dt1, DateTime.Now);
            //关闭计算互斥
            CloseCalcMutex(mutex);
            //最后统一计算公式值
            if (ErrorType != ReportCalcErrorTypes.None)
            {
                // Returning here skips the formulas; the mutex was closed above either way.
                AddPerformanceLog("SimpleBusinessLineCalculator - calc Account & Const cells failed", LastError, dt1, DateTime.Now);
                return;
            }
            DateTime dt2 = DateTime.Now;
            foreach (FI.FIC.Models.FRPT.ReportCell cell in cells)
            {
                // Each formula starts with fresh recursion state, which CalcCellFormula receives
                // by ref.
                int depth = 0;
                string prestack = "";
                string lastrow = "";
                depth = 0;

                CalcCellFormula(cell, ref depth, ref prestack, ref lastrow);
                if (ErrorType != ReportCalcErrorTypes.None)
                    break;
            }
            // Waits again for any work counted in _ThreadCount during formula evaluation.
            while (_ThreadCount > 0)
            {
                Thread.Sleep(30);
            }
            AddPerformanceLog("SimpleBusinessLineCalculator - CalcCellFormula", string.Empty, dt2, DateTime.Now);
        }

        protected override void CalcAccountCell(object obj)
        {
            // obj carries the row, column and extra filter of one cell.
            RptCalcParam o = (RptCalcParam)obj;

            #region 计算账户格

            try
            {
                DataTable dt = ReportCalculator.GetDataTableBySQLDirected(GetQuerySQL(o.Row, o.Col, o.AddtionalFilter));
                string depts;
                string locs;
                // The query result is reduced to one decimal plus depts and locs text, and
                // SetCellData stores all three on the cell.
                decimal value = ReportData.GetValueAndDeptsAndLocs(dt, out depts, out locs);
                SetCellData(o.Row, o.Col, value, depts, locs);
            }
            catch (Exception ex)
            {
                RPTPubFun.WriteToLog("CalcValueError", "SimpleBusinessLineCalculator.CalcAccountCell", ex.ToString());
                // Recording the error instead of rethrowing lets DoCalculate see it and stop
                // issuing cells.
                this.ErrorType = ReportCalcErrorTypes.DB;
                this.LastError = ex.Message;
            }
            #endregion

            // Runs on success and failure alike because the catch does not rethrow; without it
            // DoCalculate would block in Pool.WaitOne.
            Pool.Release();

            //释放线程池资源
            lock (SycObj)
            {
                // The lock keeps concurrent decrements from losing updates; DoCalculate's wait
                // loops end only when this count reaches zero.
                _ThreadCount--;
            }
        }
    }

    public class StringExtend
    {
        /// <summary>
        /// Replaces every match from the start with text comparison, so Replace("aXbxc", "x", "-")
        /// gives "a-b-c".
        /// </summary>
        public static string Replace(string Expression, string Find, string Replacement)
        {
            return Replace(Expression, Find, Replacement, 1, -1, CompareMethod.Text);
        }

        public static string Replace(string Expression, string Find, string Replacement, int Start, int Count, CompareMethod Compare)
        {
            // Start is 1-based; a null input or a start past the end gives null.
            if (Expression == null || Start > Expression.Length)
                return null;

            // Text before Start is dropped from the result: Start 3 on "abcd" works on and returns
            // only "cd".
            if (Start != 1)
                Expression = Expression.Substring(Start - 1);

            // Nothing to find or zero replacements returns the input, already cut at Start.
            if (string.IsNullOrEmpty(Find) || Count == 0)
                return Expression;     // short circuit return

            // -1 means no limit; the length is enough because each match consumes at least one
            // character.
            if (Count == -1)
                Count = Expression.Length;

            return ReplaceInternal(Expression, Find, Replacement, Count, Compare);
        }

        private static string ReplaceInternal(
            string Expression, string Find, string Replacement, int Count, CompareMethod Compare)
        {
            System.Globalization.CompareOptions compopts;
            System.Globalization.CompareInfo comp;
            int n = 0;
            int Index = 0;
            int Start = 0;
            int LenTarget = Expression.Length;
            int LenSub = Find.Length;
            System.Text.StringBuilder sb = new System.Text.StringBuilder(LenTarget);

            // Text compares with the current culture, ignoring case, kana type and width; any
            // other method compares ordinally, so "X" no longer matches "x".
            if (Compare == CompareMethod.Text)
            {
                comp = System.Threading.Thread.CurrentThread.CurrentCulture.CompareInfo;
                compopts = System.Globalization.CompareOptions.IgnoreCase |
                           System.Globalization.CompareOptions.IgnoreKanaType |
                           System.Globalization.CompareOptions.IgnoreWidth;
            }
            else
            {
                comp = System.Globalization.CultureInfo.InvariantCulture.CompareInfo;
                compopts = System.Globalization.CompareOptions.Ordinal;
            }

            while (Start < LenTarget)
            {
                // After Count replacements, the rest is copied unchanged.
                if (n == Count)
                {
                    sb.Append(Expression.Substring(Start));
                    break;
                }
                Index = comp.IndexOf(Expression, Find, Start, compopts);
                if (Index < 0)
                {
                    sb.Append(Expression.Substring(Start));
                    break;
                }
                sb.Append(Expression.Substring(Start, Index - Start));
                // A null Replacement deletes each match.
                if (Replacement != null)
                    sb.Append(Replacement);

                n += 1;
                // Scanning resumes after the match, so matches never overlap: "aaa" with find "aa"
                // is replaced only once.
                Start = Index + LenSub;
            }

            return sb.ToString();
        }
    }
}
