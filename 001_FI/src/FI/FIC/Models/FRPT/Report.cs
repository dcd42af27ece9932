using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.FrsCalculator;

namespace FI.FIC.Models.FRPT
{
    /// <summary>
    /// A report definition (table TABLES) with its rows and columns. Rows and columns are found by
    /// their OrderIndex, which starts at 1 and follows the list order. RegularReportInfo (rows
    /// drive the cells) and BusinessLineReportInfo (each cell has its own definition) are the two
    /// kinds.
    /// </summary>
    [Serializable]
    public abstract class Report
    {
        /// <summary>
        /// Department or location filter value that means "no particular one".
        /// </summary>
        public const string SpecialNodeID = CalculatorHelper.SpecialNodeID;

        private List<ReportRow> _Rows = new List<ReportRow>();
        private List<ReportColumn> _Columns = new List<ReportColumn>();
        private Dictionary<string, ReportRes> _Resources = new Dictionary<string, ReportRes>();
        private List<CExtensionObj> _ExtObjList = new List<CExtensionObj>();

        #region Constructors

        protected Report()
        {
            InnerID = Guid.NewGuid();
            ValueUnit = RPTCellValueUnit.Unit;
        }

        protected Report(Guid innerid)
            : this(innerid, true)
        {
        }

        /// <summary>
        /// With loaddata the stored definition of innerid is read (see ReportLoader.Load).
        /// </summary>
        protected Report(Guid innerid, bool loaddata)
            : this()
        {
            InnerID = innerid;
            if (loaddata && innerid != Guid.Empty)
            {
                Report src = ReportLoader.Load(innerid.ToString());
                if (src != null)
                {
                    CopyFieldsFrom(src);
                }
            }
        }

        /// <summary>
        /// Takes over the loaded definition: the fields of every class this report shares with
        /// src (at least those of Report).
        /// </summary>
        private void CopyFieldsFrom(Report src)
        {
            for (Type t = GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (!t.IsInstanceOfType(src))
                    continue;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    f.SetValue(this, f.GetValue(src));
                }
            }
        }

        /// <summary>
        /// The stored report with this id, or null when there is none.
        /// </summary>
        public static Report GetReport(Guid rptinnerid)
        {
            return GetReport(rptinnerid.ToString());
        }

        /// <summary>
        /// The stored report with this id, or null when there is none.
        /// </summary>
        public static Report GetReport(string rptinnerid)
        {
            Guid id;
            if (string.IsNullOrEmpty(rptinnerid) || !Guid.TryParse(rptinnerid, out id))
                return null;
            if (FRPTService.GetRC1Int("select count(*) from TABLES where InnerID={0}", id.ToString()) == 0)
                return null;
            return ReportLoader.Load(id.ToString());
        }

        #endregion

        #region Properties

        public Guid InnerID { get; set; }
        public int ID { get; set; }
        public string Name { get; set; } = "";
        public string Title { get; set; } = "";
        public string SubTitle { get; set; } = "";
        public string Footer { get; set; } = "";
        public string Comments { get; set; } = "";
        public string GroupID { get; set; } = "";

        /// <summary>
        /// Scale of the shown values (1, 1000, ...); values are divided by it for display.
        /// </summary>
        public RPTCellValueUnit ValueUnit { get; set; }

        public bool ByDateRange { get; set; }
        public bool DisplayReportingPeriod { get; set; }

        /// <summary>
        /// Decimal places of columns that do not set their own.
        /// </summary>
        public int Digits { get; set; }

        public int FixedCols { get; set; }
        public int FixedRows { get; set; }

        public bool ShowAsOfDateTime { get; set; }
        public bool HideZeroLineItems { get; set; }
        public bool HideZeroColumnItems { get; set; }
        public bool LeaveZeroCellBlank { get; set; }
        public bool Locked { get; set; }
        public bool DisplayName { get; set; }
        public bool DisplayTitle { get; set; }
        public bool CanBeDataSource { get; set; }
        public bool CanSelectMutipleDepartments { get; set; }
        public bool CanSelectMutipleLocations { get; set; }
        public bool CanSelectDepartments { get; set; }
        public bool CanSelectLocations { get; set; }
        public bool CanUsePreformation { get; set; }
        public bool UseTreeView { get; set; }
        public bool HeaderBold1 { get; set; }
        public bool HeaderBold2 { get; set; }
        public bool HeaderBold3 { get; set; }
        public DateTime LastUpdateTimeUtc { get; set; }

        public List<ReportRow> Rows
        {
            get { return _Rows; }
        }

        public List<ReportColumn> Columns
        {
            get { return _Columns; }
        }

        /// <summary>
        /// Name, titles, comments and footer by language code.
        /// </summary>
        public Dictionary<string, ReportRes> Resources
        {
            get { return _Resources; }
        }

        /// <summary>
        /// Row and column extensions (TableExtensions) of the report.
        /// </summary>
        public List<CExtensionObj> ExtObjList
        {
            get { return _ExtObjList; }
        }

        /// <summary>
        /// Extension state of a business-line report (see FRPTExtensions.Extend); null until the
        /// report is extended.
        /// </summary>
        public ExtendParameter Extends { get; set; }

        /// <summary>
        /// All account filters of the report at once, when loaded; elements then read their own
        /// filters from it instead of querying one by one.
        /// </summary>
        public DataTable AccountsFilterTable { get; set; }

        /// <summary>
        /// Number of visible columns, i.e. the number of cells a shown row has.
        /// </summary>
        public int ActualDisplayColumnCount
        {
            get
            {
                int n = 0;
                foreach (ReportColumn col in _Columns)
                {
                    if (col.Visible) n++;
                }
                return n;
            }
        }

        #endregion

        #region Rows and columns

        public ReportRow GetRow(int orderidx)
        {
            foreach (ReportRow row in _Rows)
            {
                if (row.OrderIndex == orderidx) return row;
            }
            return null;
        }

        public ReportRow GetRowByRowOrderIdx(int orderidx)
        {
            return GetRow(orderidx);
        }

        public ReportColumn GetColumn(int orderidx)
        {
            foreach (ReportColumn col in _Columns)
            {
                if (col.OrderIndex == orderidx) return col;
            }
            return null;
        }

        public ReportRow GetRowByRowInnerID(Guid rowinnerid)
        {
            foreach (ReportRow row in _Rows)
            {
                if (row.InnerID == rowinnerid) return row;
            }
            return null;
        }

        public ReportColumn GetColByColInnerID(Guid colinnerid)
        {
            foreach (ReportColumn col in _Columns)
            {
                if (col.InnerID == colinnerid) return col;
            }
            return null;
        }

        /// <summary>
        /// True when no visible column has a title at header level headeridx (0 to 2), so that
        /// header row is not shown.
        /// </summary>
        public bool ColumnHeaderIsEmpty(int headeridx)
        {
            foreach (ReportColumn col in _Columns)
            {
                if (!col.Visible) continue;
                if (headeridx < 0 || headeridx >= col.Titles.Length) continue;
                string t = col.Titles[headeridx];
                if (!string.IsNullOrEmpty(t) && t.Trim() != "") return false;
            }
            return true;
        }

        /// <summary>
        /// Appends a new row after the last one.
        /// </summary>
        public ReportRow AddRow()
        {
            return InsertRow(_Rows.Count + 1);
        }

        /// <summary>
        /// Appends a new column after the last one.
        /// </summary>
        public ReportColumn AddColumn()
        {
            ReportColumn col = new ReportColumn(this);
            col.OrderIndex = _Columns.Count + 1;
            col.Width = 100;
            _Columns.Add(col);
            return col;
        }

        /// <summary>
        /// Inserts a new row at order index idx (1-based); the rows from idx on move one down.
        /// </summary>
        public ReportRow InsertRow(int idx)
        {
            if (idx < 1) idx = 1;
            if (idx > _Rows.Count + 1) idx = _Rows.Count + 1;
            ReportRow row = new ReportRow(this);
            _Rows.Insert(idx - 1, row);
            ReorderRows();
            return row;
        }

        /// <summary>
        /// Inserts at order index idx a new column with the settings of srccol.
        /// </summary>
        protected virtual ReportColumn InsertColumnCopy(int idx, ReportColumn srccol)
        {
            if (idx < 1) idx = 1;
            if (idx > _Columns.Count + 1) idx = _Columns.Count + 1;
            ReportColumn col = new ReportColumn(this);
            if (srccol != null)
            {
                col.ColumnType = srccol.ColumnType;
                col.Title = srccol.Title;
                col.Title1 = srccol.Title1;
                col.Title2 = srccol.Title2;
                col.Title3 = srccol.Title3;
                col.Description = srccol.Description;
                col.Width = srccol.Width;
                col.Visible = srccol.Visible;
                col.Formula = srccol.Formula;
                col.BranchFilter = srccol.BranchFilter;
                col.DepartmentFilter = srccol.DepartmentFilter;
                col.LedgerID = srccol.LedgerID;
                col.BaseMonths = srccol.BaseMonths;
                col.BaseMonthsTo = srccol.BaseMonthsTo;
                col.DisplayFormat = srccol.DisplayFormat;
                col.DecimalPoints = srccol.DecimalPoints;
                col.Alignment = srccol.Alignment;
                col.Bold = srccol.Bold;
                col.UnderLine = srccol.UnderLine;
                col.FontColor = srccol.FontColor;
                col.HeaderProperties1 = srccol.HeaderProperties1;
                col.HeaderProperties2 = srccol.HeaderProperties2;
                col.HeaderProperties3 = srccol.HeaderProperties3;
                foreach (AccountFilter af in srccol.AccountFilters)
                {
                    col.AddAccountFilter(af);
                }
            }
            _Columns.Insert(idx - 1, col);
            ReorderColumns();
            return col;
        }

        private void ReorderRows()
        {
            for (int i = 0; i < _Rows.Count; i++) _Rows[i].OrderIndex = i + 1;
        }

        private void ReorderColumns()
        {
            for (int i = 0; i < _Columns.Count; i++) _Columns[i].OrderIndex = i + 1;
        }

        /// <summary>
        /// Called after a column was inserted at insertedcolidx so formulas can follow the shift.
        /// </summary>
        protected virtual void RefreshFormulaAfterColInserted(int insertedcolidx)
        {
        }

        /// <summary>
        /// Called after a row was inserted at insertedrowidx so formulas can follow the shift.
        /// </summary>
        protected virtual void RefreshFormulaAfterRowInserted(int insertedrowidx)
        {
        }

        /// <summary>
        /// Splits one formula item into its column part and row part (Excel style by default,
        /// "C12" gives "C" and "12").
        /// </summary>
        protected virtual void ExtractFormulaRowItem(string fmItem, out string colitem, out string rowitem, bool isradio)
        {
            FormulaParser.ExtractFormulaItemColAndRowItem(fmItem, out colitem, out rowitem);
        }

        #endregion

        #region Cells

        /// <summary>
        /// Department set by the filter column to which the cell belongs ("" for none).
        /// </summary>
        public abstract string GetDepartmentColumnDepartmentID(int rowid, int colid);

        public abstract string GetLocationColumnLocationID(int rowid, int colid);

        /// <summary>
        /// Columns whose cells read ledger amounts for account rows.
        /// </summary>
        protected static bool IsAccountColumn(ReportColumn col)
        {
            return col != null && (col.ColumnType == RPTColumnType.AccountMoneyColumn
                || col.ColumnType == RPTColumnType.RemarkColumn
                || col.ColumnType == RPTColumnType.ExcelImportColumn);
        }

        /// <summary>
        /// The cell takes its value from the ledger: an account (or difference) row without a
        /// constant, in a column that reads amounts.
        /// </summary>
        public virtual bool IsAccountCell(int rowid, int colid)
        {
            ReportRow row = GetRow(rowid);
            if (row == null) return false;
            if (row.RowType != RPTRowType.AccountRow && row.RowType != RPTRowType.DiffRow) return false;
            if (!string.IsNullOrEmpty(row.ConstID)) return false;
            return IsAccountColumn(GetColumn(colid));
        }

        /// <summary>
        /// The cell is computed from other cells: a formula row, or a formula, ratio or chain
        /// ratio column.
        /// </summary>
        public virtual bool IsFormulaCell(int rowid, int colid)
        {
            ReportRow row = GetRow(rowid);
            ReportColumn col = GetColumn(colid);
            if (row == null || col == null) return false;
            if (row.RowType == RPTRowType.FormulaRow) return true;
            return col.ColumnType == RPTColumnType.FormulaColumn
                || col.ColumnType == RPTColumnType.RatioColumn
                || col.ColumnType == RPTColumnType.ChainRatioColumn;
        }

        /// <summary>
        /// The cell holds the value of a constant (row ConstID) instead of ledger amounts.
        /// </summary>
        public virtual bool IsConstCell(int rowid, int colid)
        {
            ReportRow row = GetRow(rowid);
            if (row == null || row.RowType != RPTRowType.AccountRow) return false;
            if (string.IsNullOrEmpty(row.ConstID)) return false;
            return IsAccountColumn(GetColumn(colid));
        }

        public bool IsConstCell(Guid rowinnerid, Guid colinnerid)
        {
            ReportRow row = GetRowByRowInnerID(rowinnerid);
            ReportColumn col = GetColByColInnerID(colinnerid);
            if (row == null || col == null) return false;
            return IsConstCell(row.OrderIndex, col.OrderIndex);
        }

        /// <summary>
        /// Department or location description cell of a business-line report; regular reports
        /// have none.
        /// </summary>
        public virtual bool IsDelOrLocDescriptionCell(int rowid, int colid)
        {
            return false;
        }

        #endregion

        /// <summary>
        /// Shows the texts of the given language on the report, its rows and its columns.
        /// </summary>
        public virtual void SetLGID(string lgid)
        {
            ReportRes res;
            if (lgid != null && _Resources.TryGetValue(lgid, out res))
            {
                if (!string.IsNullOrEmpty(res.TableName)) Name = res.TableName;
                Title = res.Title ?? "";
                SubTitle = res.SubTitle ?? "";
                Comments = res.Comments ?? "";
                Footer = res.Footer ?? "";
            }
            foreach (ReportRow row in _Rows) row.SetLGID(lgid);
            foreach (ReportColumn col in _Columns) col.SetLGID(lgid);
        }
    }
}
