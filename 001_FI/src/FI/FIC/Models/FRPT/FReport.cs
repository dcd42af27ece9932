/*
 * Keeps a report's formulas in step when a row or a copied column is inserted, and answers
 * department and location lookups from per-row filters. After each insertion every non-blank
 * formula is rewritten through FormulaParser, so references at or after the insertion point move
 * up by one.
 */
using System;
using System.Linq;
namespace FI.FIC.Models.FRPT
{
    [Serializable]
    public class FReport : Report
    {
        public FReport()
            : base()
        { }
        public FReport(Guid innerid)
            : base(innerid)
        { }
        public FReport(Guid innerid, bool loaddata)
            : base(innerid, loaddata)
        { }

        /// <summary>
        /// Column formulas use letter references, so a column inserted at position 2 turns "A1+B1"
        /// into "A1+C1": the ByCol rewrite shifts every column index at or above 2. An index at or
        /// past the column count, or one of zero or below, leaves every formula unchanged.
        /// </summary>
        protected override void RefreshFormulaAfterColInserted(int insertedcolidx)
        {
            if (insertedcolidx >= this.Columns.Count)
                return;

            foreach (ReportColumn col in this.Columns)
            {
                if (col.Formula.Trim() != "")
                    col.Formula = FormulaParser.ReConstructColRormula(insertedcolidx, true, true, col.Formula);
            }
        }

        protected override ReportColumn InsertColumnCopy(int idx, ReportColumn srccol)
        {
            ReportColumn nc = base.InsertColumnCopy(idx, srccol);

            RefreshFormulaAfterColInserted(nc.OrderIndex);
            return nc;
        }
        /// <summary>
        /// Inserts a row at idx. When srcidx resolves to an existing row, the new row copies that
        /// row's display, filter, ratio and formula settings; otherwise it stays as InsertRow(idx)
        /// built it. Row formulas are rewritten in both cases.
        /// </summary>
        public void InsertRow(int idx, int srcidx)
        {
            ReportRow copyrow = GetRowByRowOrderIdx(srcidx);
            ReportRow nr = InsertRow(idx);
            if (copyrow != null)
            {
                nr.Bold = copyrow.Bold;
                nr.BranchFilter = copyrow.BranchFilter;
                nr.DepartmentFilter = copyrow.DepartmentFilter;
                nr.Description = copyrow.Description;
                nr.DisplayFormat = copyrow.DisplayFormat;
                nr.Formula = copyrow.Formula;
                nr.Indent = copyrow.Indent;
                nr.Level = copyrow.Level;
                nr.Negative = copyrow.Negative;
                nr.RowType = copyrow.RowType;
                nr.ShowMoneySymbol = copyrow.ShowMoneySymbol;
                nr.Underling = copyrow.Underling;
                nr.Visible = copyrow.Visible;
                nr.Resources = copyrow.Resources;
                nr.HidenParentRow = copyrow.HidenParentRow;

                foreach (AccountFilter f in copyrow.AccountFilters)
                {
                    nr.AddAccountFilter(f);
                }
                nr.Ratio = copyrow.Ratio;
                nr.ConstID = copyrow.ConstID;
            }
            RefreshFormulaAfterRowInserted(nr.OrderIndex);
        }

        /// <summary>
        /// Row formulas hold bare row numbers, so inserting at row 3 turns "1+3+5" into "1+4+6". A
        /// token that is not an integer is written back as "0".
        /// </summary>
        protected override void RefreshFormulaAfterRowInserted(int insertedrowidx)
        {
            if (insertedrowidx >= this.Rows.Count)
                return;

            foreach (ReportRow row in Rows)
            {
                if (row.Formula.Trim() != "")
                    row.Formula = FormulaParser.ReConstructRowRormula(insertedrowidx, true, row.Formula);
            }
        }


        /// <summary>
        /// colid is ignored. The department comes only from the row's DepartmentFilter, with "" for
        /// an unknown row or for SpecialNodeID.
        /// </summary>
        public override string GetDepartmentColumnDepartmentID(int rowid, int colid)
        {
            ReportRow row = GetRowByRowOrderIdx(rowid);
            if (row == null)
                return "";

            if (row.DepartmentFilter == SpecialNodeID)
                return "";

            return row.DepartmentFilter;
        }

        /// <summary>
        /// Same rule as the department lookup, applied to BranchFilter.
        /// </summary>
        public override string GetLocationColumnLocationID(int rowid, int colid)
        {
            ReportRow row = GetRowByRowOrderIdx(rowid);
            if (row == null)
                return "";

            if (row.BranchFilter == SpecialNodeID)
                return "";

            return row.BranchFilter;
        }


        /// <summary>
        /// Row formulas here carry no column letters, so the whole item is the row part and isradio
        /// has no effect.
        /// </summary>
        protected override void ExtractFormulaRowItem(string fmItem, out string colitem, out string rowitem, bool isradio)
        {
            colitem = "";
            rowitem = fmItem;
        }
    }
}
