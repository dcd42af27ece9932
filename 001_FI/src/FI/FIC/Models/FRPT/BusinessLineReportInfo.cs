/*
 * Stores a report's cells in a dictionary keyed by a single integer built from the row and column
 * index, layered over the rows and columns that the Report base class provides. GetCell looks a
 * cell up and, when it is absent, adds an empty one for an existing row and column; GetCell_ and
 * ExistCell only look. The cell-type checks go through GetCell, so querying an empty position for
 * a known row and column leaves a new cell behind. The department and location lookups read the
 * first filter-type column to the right of a given column.
 */
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.FRS;
using System;

namespace FI.FIC.Models.FRPT
{
    /// <summary>
    /// 业务报表信息表
    /// </summary>
    public class BusinessLineReportInfo : Report
    {

        /// <summary>
        /// Every add and set path writes here under a GetKey key, so a later write for the same row
        /// and column replaces the earlier cell.
        /// </summary>
        private Dictionary<int, ReportCell> _Cells = new Dictionary<int, ReportCell>();


        /// <summary>
        /// 行列合并获取标志
        /// </summary>
        private static int GetKey(int rowidx, int colidx)
        {
            // Example: row 3, column 5 gives 10003 * 100000 + 10005 = 1000310005. Keys stay
            // distinct while 10000 + colidx lies between 0 and 99999.
            return (10000 + rowidx) * 100000 + (10000 + colidx);
        }
        public Dictionary<int, ReportCell> Cells
        {
            get
            {
                return _Cells;
            }
        }
        public int CellCount
        {
            get
            {
                return _Cells.Count;
            }
        }

        public void SetCell(ReportCell cell)
        {
            // The key comes from the cell's own RowIndex and ColumnIndex, and any cell already at
            // that position is replaced.
            int key = GetKey(cell.RowIndex, cell.ColumnIndex);
            _Cells[key] = cell;
        }

        public ReportCell GetCell(ReportRow row, ReportColumn col)
        {
            // The row and column are located by their OrderIndex, so this goes through the
            // creating overload below.
            return GetCell(row.OrderIndex, col.OrderIndex);
        }

        /// <summary>
        /// Unlike GetCell_, this creates and stores a cell when none exists. It returns null when
        /// the row or column index matches no row or column.
        /// </summary>
        public ReportCell GetCell(int rowidx, int colidx)
        {
            int key = GetKey(rowidx, colidx);
            ReportCell cell = null;
            this._Cells.TryGetValue(key, out cell);
            if (cell != null)
            {
                return cell;
            }
            else
            {
                // Creates the cell only if the base report has a row and a column at these
                // indexes; otherwise AddCell returns null.
                return this.AddCell(rowidx, colidx);
            }
        }
        public ReportCell AddCell(int rowindex, int colindex)
        {
            // A fresh InnerID is generated for each cell made this way.
            return this.AddCell(rowindex, colindex, Guid.NewGuid());
        }
        /// <summary>
        /// Returns null when either the row or the column is not found.
        /// </summary>
        public ReportCell AddCell(int rowindex, int colindex, Guid cellinnerid)
        {
            // Both lookups run before the check, and a cell is built only when both succeed.
            ReportRow row = GetRow(rowindex);
            ReportColumn col = GetColumn(colindex);
            if (col != null && row != null)
            {
                return this.AddCell(row, col, cellinnerid);
            }
            return null;
        }
        public ReportCell AddCell(ReportRow row, ReportColumn col, Guid cellinnerid)
        {
            ReportCell cell = new ReportCell();
            cell.Row = row;
            cell.Column = col;
            cell.InnerID = cellinnerid;
            // The cell is keyed on the row's and column's OrderIndex and overwrites whatever was
            // stored at that position.
            this.Cells[GetKey(row.OrderIndex, col.OrderIndex)] = cell;
            return cell;
        }

        public void AddCellRange(List<ReportCell> cells)
        {
            foreach (ReportCell cell in cells)
            {
                // Later cells in the list overwrite earlier ones that share a row and column
                // index.
                this.Cells[GetKey(cell.RowIndex, cell.ColumnIndex)] = cell;
            }
        }

        public ReportCell GetCell_(Guid rowinnerid, Guid colinnerid)
        {
            ReportColumn col = GetColByColInnerID(colinnerid);
            ReportRow row = GetRowByRowInnerID(rowinnerid);
            // Resolves both inner IDs to order indexes, then does a read-only lookup that returns
            // null when no cell is stored.
            return GetCell_(row.OrderIndex, col.OrderIndex);
        }

        public ReportCell GetCell_(int rowindex, int colindex)
        {
            int key = GetKey(rowindex, colindex);
            ReportCell cell = null;
            this.Cells.TryGetValue(key, out cell);
            // TryGetValue leaves cell null when the key is missing, so nothing is added here.
            return cell;

        }
        /// <summary>
        /// 判断指定的单元格是否存在
        /// </summary>
        public bool ExistCell(int rowidx, int colidx)
        {
            int key = GetKey(rowidx, colidx);
            return this._Cells.ContainsKey(key);
        }

        /// <summary>
        /// 设置报表属性Lgid，并把各单元格设置成指定的语言版本
        /// </summary>
        /// <param name="lgid"></param>
        public override void SetLGID(string lgid)
        {
            // The report-level language is set first; each stored cell is then switched to the
            // same language.
            base.SetLGID(lgid);

            if (_Cells == null)
            {
                return;
            }
            foreach (ReportCell cell in this._Cells.Values)
            {
                cell.SetLGID(lgid);
            }
        }

        /// <summary>
        /// 当前单元格是否为业务账户
        /// </summary>
        public override bool IsAccountCell(int rowid, int colid)
        {
            // Goes through GetCell, so for an existing row and column with no cell, an empty cell
            // is stored and its flag is returned.
            ReportCell cell = GetCell(rowid, colid);
            return cell != null && cell.IsAccountCell;
        }
        /// <summary>
        /// 是否为公式单元格
        /// </summary>
        public override bool IsFormulaCell(int rowid, int colid)
        {
            ReportCell cell = GetCell(rowid, colid);
            return cell != null && cell.IsFormulaCell;
        }
        /// <summary>
        /// 是否为常量单元格
        /// </summary>
        public override bool IsConstCell(int rowid, int colid)
        {
            ReportCell cell = GetCell(rowid, colid);
            return cell != null && cell.IsConstCell;
        }
        /// <summary>
        /// 获取指定单元格的部门筛选类型列所设置的部门值
        /// </summary>
        public override string GetDepartmentColumnDepartmentID(int rowid, int colid)
        {
            // An unknown row yields an empty string before any column is scanned.
            if (this.GetRow(rowid) == null)
            {
                return "";
            }
            // Columns are scanned in their stored order, and only the first filter-type column
            // whose OrderIndex is greater than colid is consulted. Example: with colid 2 and
            // filter columns at 4 and 6, only column 4's cell is read.
            foreach (ReportColumn col in this.Columns)
            {
                if (col.OrderIndex > colid)
                {
                    if (col.ColumnType == RPTColumnType.DepartmentFilterColumn || col.ColumnType == RPTColumnType.LocationFilterColumn || col.ColumnType == RPTColumnType.AgencyFilterColumn)
                    {
                        ReportCell cell = this.GetCell_(rowid, col.OrderIndex);
                        if (cell == null)
                        {
                            return "";
                        }
                        // SpecialNodeID counts as no department set and maps to an empty string.
                        if (cell.DepartmentFilter == SpecialNodeID)
                        {
                            return "";
                        }
                        return cell.DepartmentFilter;


                    }
                }
            }
            return "";
        }
        /// <summary>
        /// 获取指定单元格的机构筛选类型列所设置的机构值
        /// </summary>
        public override string GetLocationColumnLocationID(int rowid, int colid)
        {
            if (this.GetRow(rowid) == null)
            {
                return "";
            }
            foreach (ReportColumn col in this.Columns)
            {
                if (col.OrderIndex > colid)
                {
                    // Uses the same column search as the department lookup but returns the cell's
                    // BranchFilter instead.
                    if (col.ColumnType == RPTColumnType.DepartmentFilterColumn || col.ColumnType == RPTColumnType.LocationFilterColumn || col.ColumnType == RPTColumnType.AgencyFilterColumn)
                    {
                        ReportCell cell = this.GetCell_(rowid, col.OrderIndex);
                        if (cell == null)
                        {
                            return "";
                        }
                        // SpecialNodeID counts as no location set and maps to an empty string.
                        if (cell.BranchFilter == SpecialNodeID)
                        {
                            return "";
                        }
                        return cell.BranchFilter;
                    }
                }
            }
            return "";
        }


    }
}
