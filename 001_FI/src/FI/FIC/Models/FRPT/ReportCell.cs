/*
 * A ReportCell links one row and one column of a Report and holds the cell's formula, filters,
 * description, display settings and its descriptions in each language. InitObjData fills the main
 * fields from a Cells row, and DoOtherDataLoad fills the language dictionary from
 * TableCells_LGRes. To save, tables come from CreateCellDatatable and CreateCellResDatatable, and
 * FillSaveTable and FillSaveResTable add rows to them. IsAccountCell, IsFormulaCell and
 * IsConstCell classify the cell from the row type, the column type and DataType, and
 * GetFormulaForCalc picks the formula string to calculate. BeforeSave writes Description into the
 * language dictionary, so it must run before FillSaveResTable if the current text is to be stored.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FI.FIC;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.FrsCalculator;

namespace FI.FIC.Models.FRPT
{
    [Serializable]
    public class ReportCell : ReportElement
    {
        private ReportColumn _Column = null;
        private ReportRow _Row = null;

        public int RowIndex = 0;
        public int ColumnIndex = 0;
        /// <summary>
        /// Starts as Description, so a cell built without stored data reports SelfIsDescriptionCell
        /// as true.
        /// </summary>
        private RPTCellType _DataType = RPTCellType.Description;
        protected override DataTable GetMainDataTable()
        {
            // Reads the stored row for this cell, keyed by the owning report's InnerID and the
            // cell's own InnerID.
            return FRPTService.GetDataTableBySQL(string.Format("select * from Cells where RptInnerID='{0}' and InnerID='{1}'", _Owner.InnerID, InnerID.ToString()));
        }

        /// <summary>
        /// The setter assigns only while _IsNew is true and otherwise ignores the value without any
        /// error.
        /// </summary>
        public ReportColumn Column
        {
            get { return _Column; }
            set
            {
                if (_IsNew)
                    _Column = value;
            }
        }
        /// <summary>
        /// Needs Row to be set; a null Row makes this getter throw a NullReferenceException, and
        /// ColumnInnerID behaves the same way with Column.
        /// </summary>
        public string RowInnerID { get { return Row.InnerID.ToString(); } }
        public string ColumnInnerID { get { return Column.InnerID.ToString(); } }
       
        public ReportRow Row
        {
            get { return _Row; }
            set { if (_IsNew) _Row = value; }
        }

        /// <summary>
        /// -1 means not set: IsNegative then falls back to the row's Negative flag.
        /// </summary>
        private int _Negative = -1;
        public int Negative
        {
            get { return _Negative; }
            set { _Negative = value; }
        }

        /// <summary>
        /// Starts at -1, like Negative; InitObjData replaces it with the stored Digits value.
        /// </summary>
        private int _DecimalPoints = -1;
        public int DecimalPoints
        {
            get { return _DecimalPoints; }
            set { _DecimalPoints = value; }
        }

        private int _LeaveZeroBlank = -1;
        public int LeaveZeroBlank
        {
            get { return _LeaveZeroBlank; }
            set { _LeaveZeroBlank = value; }
        }

        public int Percentages { get; set; }
       
        public int Bold { get; set; }
       
        public int UnderLine { get; set; }

        public int DisplayAsRed { get; set; }

        /// <summary>
        /// Keyed by language id (LGID); each entry holds the cell's description in that language.
        /// </summary>
        private Dictionary<string, ReportCellRes> _Resources = new Dictionary<string, ReportCellRes>();
        public Dictionary<string, ReportCellRes> Resources
        {
            get
            {
                return _Resources;
            }
            set { _Resources = value; }
        }
        private string _ConstID = "";

        /// <summary>
        /// Leaves Row and Column null, so DoOtherDataLoad loads nothing for such a cell.
        /// </summary>
        protected internal ReportCell()
        {

        }
        /// <summary>
        /// Row and Column are assigned before DoOtherDataLoad because its query needs both
        /// InnerIDs.
        /// </summary>
        protected internal ReportCell(ReportRow row, ReportColumn col, Guid innerid)
            : base(row.Owner, innerid)
        {
            _Column = col;
            _Row = row;
            DoOtherDataLoad();
        }
        /// <summary>
        /// _IsNew stays true only while this constructor runs, so the guarded Column and Row
        /// setters accept values here. celltype and dispfmt are cast to their enums unchecked, so
        /// any int is kept as it is.
        /// </summary>
        protected internal ReportCell(ReportRow row, ReportColumn col, Guid innerid, int celltype, string formula, string department, string branch, string description, int dispfmt, string constid)
            : base(row.Owner)
        {
            _IsNew = true;
            _Column = col;
            _Row = row;
            this.InnerID = innerid;
            this.Formula = formula;
            this.DepartmentFilter = department;
            this.BranchFilter = branch;
            this.Description = description;
            this.DisplayFormat = (RPTDigitalFormat)dispfmt;
            this.DataType = (RPTCellType)celltype;
            this.LoadAccountFilters();
            this.ConstID = constid;
            _IsNew = false;
        }
        protected internal ReportCell(Report owner)
            : base(owner)
        {
        }
        /// <summary>
        /// Throws if Row is null; GetColInnerID below depends on Column in the same way.
        /// </summary>
        protected  override Guid GetRowInnerID()
        {
            return this.Row.InnerID;   
        }

        protected override Guid GetColInnerID()
        {
            return this.Column.InnerID;        
        }

        public RPTCellType DataType
        {
            get
            {
                return _DataType;
            }
            set
            {
                _DataType = value;
            }
        }

        /// <summary>
        /// Some column names differ from the property names: DeptFilter feeds DepartmentFilter,
        /// Digits feeds DecimalPoints and LeaveZeroCellBlank feeds LeaveZeroBlank. FillSaveTable
        /// writes the same names back.
        /// </summary>
        protected override void InitObjData(DataRow dr)
        {
            this.Formula = RPTPubFun.GetFieldStringValue(dr["Formula"]);
            this.BranchFilter = RPTPubFun.GetFieldStringValue(dr["BranchFilter"]);
            this.DepartmentFilter = RPTPubFun.GetFieldStringValue(dr["DeptFilter"]);
            this.Description = RPTPubFun.GetFieldStringValue(dr["Description"]);
            this.DisplayFormat = (RPTDigitalFormat)RPTPubFun.GetFieldIntValue(dr["DisplayFormat"]);
            this.DataType = (RPTCellType)RPTPubFun.GetFieldIntValue(dr["CellType"]);
            this.ConstID = RPTPubFun.GetFieldStringValue(dr["ConstID"]);
            this._Negative = RPTPubFun.GetFieldIntValue(dr["Negative"]);
            this._DecimalPoints = RPTPubFun.GetFieldIntValue(dr["Digits"]);
            this._LeaveZeroBlank = RPTPubFun.GetFieldIntValue(dr["LeaveZeroCellBlank"]);
            this.Percentages = RPTPubFun.GetFieldIntValue(dr["Percentages"]);
            this.Bold = RPTPubFun.GetFieldIntValue(dr["Bold"]);
            this.UnderLine = RPTPubFun.GetFieldIntValue(dr["UnderLine"]);
            this.DisplayAsRed = RPTPubFun.GetFieldIntValue(dr["DisplayAsRed"]);
        }
        /// <summary>
        /// If Row or Column is null, _Resources is left as it was. Otherwise it is replaced, and
        /// becomes empty when the query returns null. Two rows with the same LGID make
        /// Dictionary.Add throw an ArgumentException.
        /// </summary>
        protected override void DoOtherDataLoad()
        {
            if (Row != null && Column != null)
            {
                DataTable dt = FRPTService.GetDataTableBySQL(string.Format("select * from TableCells_LGRes where RptInnerID='{0}' and RowInnerID='{1}' and ColInnerID='{2}'", _Owner.InnerID, Row.InnerID, Column.InnerID));
                _Resources = new Dictionary<string, ReportCellRes>();
                if (dt != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        ReportCellRes cr = new ReportCellRes();
                        cr.LGID = RPTPubFun.GetFieldStringValue(dr["LGID"]);
                        cr.Description = RPTPubFun.GetFieldStringValue(dr["Description"]);
                        _Resources.Add(cr.LGID, cr);
                    }
                }
            }
        }
        /// <summary>
        /// The column names match the ones InitObjData reads and FillSaveTable writes; the id
        /// columns are typed Guid.
        /// </summary>
        internal static DataTable CreateCellDatatable()
        {
            DataTable dest = new DataTable("Cells");
            dest.Columns.Add("InnerID", typeof(Guid));
            dest.Columns.Add("RptInnerID", typeof(Guid));
            dest.Columns.Add("RowInnerID", typeof(Guid));
            dest.Columns.Add("ColInnerID", typeof(Guid));
            dest.Columns.Add("CellType", typeof(int));
            dest.Columns.Add("Description", typeof(string));
            dest.Columns.Add("Formula",typeof(string));
            dest.Columns.Add("BranchFilter", typeof(string));
            dest.Columns.Add("DeptFilter", typeof(string));
            dest.Columns.Add("DisplayFormat", typeof(int));
            dest.Columns.Add("ConstID", typeof(string));
            dest.Columns.Add("Negative", typeof(int));
            dest.Columns.Add("Digits", typeof(int));
            dest.Columns.Add("LeaveZeroCellBlank", typeof(int));
            dest.Columns.Add("Percentages",typeof(int));
            dest.Columns.Add("Bold",typeof(int));
            dest.Columns.Add("UnderLine",typeof(int));
            dest.Columns.Add("DisplayAsRed", typeof(int));
            return dest;
        }

        
        /// <summary>
        /// Writes every field, the display flags Percentages, Bold, UnderLine and DisplayAsRed
        /// included; InitObjData reads them back.
        /// </summary>
        internal protected override void FillSaveTable(DataTable dest)
        {
            DataRow dr = dest.NewRow();
            dr["InnerID"] = InnerID.ToString();
            dr["RptInnerID"] =_Owner.InnerID.ToString();
            dr["RowInnerID"] = Row.InnerID.ToString();
            dr["ColInnerID"] = Column.InnerID.ToString();
            dr["CellType"] = (int)DataType;
            dr["Description"] = Description;
            dr["Formula"] = this.Formula;
            dr["BranchFilter"] = this.BranchFilter;
            dr["DeptFilter"] = this.DepartmentFilter;
            dr["DisplayFormat"] = (int)this.DisplayFormat;
            dr["ConstID"]=this.ConstID;
            dr["Negative"] = this.Negative;
            dr["Digits"] = this.DecimalPoints;
            dr["LeaveZeroCellBlank"] = this.LeaveZeroBlank;
            dr["Percentages"] = this.Percentages;
            dr["Bold"] = this.Bold;
            dr["UnderLine"]=this.UnderLine;
            dr["DisplayAsRed"] = this.DisplayAsRed;
            dest.Rows.Add(dr);
        }

        /// <summary>
        /// Unlike the Cells table, this table stores the ids as strings, and a row is found by
        /// report, row and column rather than by the cell's InnerID.
        /// </summary>
        internal static DataTable CreateCellResDatatable()
        {
            DataTable dest = new DataTable("TableCells_LGRes");
            dest.Columns.Add("RptInnerID", typeof(string));
            dest.Columns.Add("RowInnerID", typeof(string));
            dest.Columns.Add("ColInnerID", typeof(string));
            dest.Columns.Add("LGID", typeof(string));
            dest.Columns.Add("Description", typeof(string));
            return dest;
        }

        /// <summary>
        /// Adds one row per language entry. A null dictionary adds nothing.
        /// </summary>
        internal void FillSaveResTable(DataTable dest)
        {
            if (_Resources != null)
            {

                foreach (string k in _Resources.Keys)
                {
                    ReportCellRes rcr;
                    if (_Resources.TryGetValue(k, out rcr))
                    {
                        DataRow dr = dest.NewRow();
                        dr["RptInnerID"] = this._Owner.InnerID.ToString();
                        dr["RowInnerID"] = this.Row.InnerID.ToString();
                        dr["ColInnerID"] = this.Column.InnerID.ToString();
                        dr["LGID"] = rcr.LGID;
                        dr["Description"] = rcr.Description;
                        dest.Rows.Add(dr);
                    }
                }

            }
        }

        /// <summary>
        /// The new cell gets a fresh InnerID. Column and Row go through the _IsNew-guarded setters,
        /// so the copy only gets them if _IsNew is true after the ReportCell(Report) constructor.
        /// Account filters are added one at a time with AddAccountFilter.
        /// </summary>
        public ReportCell CopyToOtherReport(Report rpt,ReportRow row,ReportColumn col)
        {
            ReportCell rcell = new ReportCell(rpt);
            rcell.InnerID = Guid.NewGuid();
            rcell.Column = col;
            rcell.Row = row;
            rcell.DataType = DataType;
            rcell.DisplayFormat = DisplayFormat;
            rcell.DepartmentFilter = DepartmentFilter;
            rcell.BranchFilter = BranchFilter;
            rcell.Description = Description;
            rcell.Formula = Formula;
            foreach (var p in AccountFilters)
            {
                rcell.AddAccountFilter(p);
            }
            rcell.ConstID = ConstID;
            rcell.Negative = Negative;
            rcell.DecimalPoints = DecimalPoints;
            rcell.LeaveZeroBlank = LeaveZeroBlank;
            rcell.Percentages = Percentages;
            rcell.Bold=Bold;
            rcell.UnderLine=UnderLine;
            rcell.DisplayAsRed=DisplayAsRed;
            // The language texts are copied, so a text edited on the copy leaves the source cell's unchanged.
            rcell.Resources = this.Resources?.ToDictionary(m => m.Key, m => new ReportCellRes { LGID = m.Value.LGID, Description = m.Value.Description });
            return rcell;
        }

        /// <summary>
        /// Builds a formula from the row's ratio text by putting the column's ratio-column letter
        /// before every operand. For example, if SplitFormula yields 3, / and 5 and the letter is
        /// B, the result is B3/B5. An empty ratio, a parse exception, or an index of 0 or below all
        /// give "".
        /// </summary>
        private string GetRationFormula(string ratio)
        {
            if (ratio == "")
                return "";
            int idx;
            try
            {
                idx = FormulaParser.GetRatioColIndex(this.Column.Formula);
            }
            catch (Exception)
            {
                idx = 0;
            }
            if (idx <= 0)
            {
                return "";
            }
            string column = FormulaParser.IndexToLetter(idx);
            string[] arr = FormulaParser.SplitFormula(ratio);
            string result = "";
            for (int i = 0; i < arr.Length; i++)
            {
                if (!FormulaParser.IsOperaterSign(arr[i]))
                    result += column + arr[i];
                else
                    result += arr[i];
            }
            return result;
        }

        /// <summary>
        /// A non-empty Ratio on the row takes priority; otherwise the column's own formula is used
        /// as it is.
        /// </summary>
        private string GetRatioFormula()
        {
            if (Row.Ratio != "")
                return GetRationFormula(Row.Ratio);
            return Column.Formula;
        }

        /// <summary>
        /// All three conditions must hold: a balance-type column (Account, OpeningBalance or
        /// EndingBalance), a Subject or Account row, and DataType Account.
        /// </summary>
        private bool isAccountCell()
        {
            if (Column.ColumnType == RPTColumnType.Account || Column.ColumnType == RPTColumnType.OpeningBalance || Column.ColumnType == RPTColumnType.EndingBalance)
            {
                if (Row.RowType == RPTRowType.Subject || Row.RowType == RPTRowType.Account)
                {
                    if (DataType == RPTCellType.Account)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool SelfIsDescriptionCell
        {
            get
            {
                return DataType == RPTCellType.Description;
            }
        }

        public bool IsAccountCell
        {
            get
            {
                return isAccountCell();
            }
        }


        /// <summary>
        /// True only for a Subject row whose DataType is Account, in a DeleteDescription or
        /// LoccalDescription column.
        /// </summary>
        public bool IsDelOrLocDescriptionCell
        {
            get
            {
                if (Column.ColumnType==RPTColumnType.DeleteDescription || Column.ColumnType == RPTColumnType.LoccalDescription)
                {
                    if (Row.RowType==RPTRowType.Subject && DataType==RPTCellType.Account)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Only Account and Subject rows can hold formulas. Ratio, Rating and Formula columns make
        /// every such cell a formula cell whatever its DataType. Balance-type columns do so only
        /// when DataType is RatioFormula.
        /// </summary>
        private bool isFormulaCell()
        {
            if (Row.RowType != RPTRowType.Account && Row.RowType != RPTRowType.Subject )
                return false;
            if (Column.ColumnType == RPTColumnType.Ratio || Column.ColumnType == RPTColumnType.Rating || Column.ColumnType == RPTColumnType.Formula)
            {
                return true;
            }
            if (Column.ColumnType == RPTColumnType.Account || Column.ColumnType == RPTColumnType.OpeningBalance || Column.ColumnType == RPTColumnType.EndingBalance)
            {
                if (DataType == RPTCellType.RatioFormula)
                {
                    return true;
                }
            }
            return false;
        }


        public bool IsFormulaCell
        {
            get
            {
                return isFormulaCell();
            }
        }

        /// <summary>
        /// The column-type exclusions are checked first, so a cell in a Formula or description
        /// column is never a constant cell, even if its DataType is ConstValue.
        /// </summary>
        private bool isConstCell()
        {
            if (Column.ColumnType==RPTColumnType.ColDescription || Column.ColumnType == RPTColumnType.CreditBalance || Column.ColumnType == RPTColumnType.DebitBalance || Column.ColumnType == RPTColumnType.CreditCredit || Column.ColumnType == RPTColumnType.DebitCredit || Column.ColumnType == RPTColumnType.DebitDebit || Column.ColumnType == RPTColumnType.DeleteDescription || Column.ColumnType == RPTColumnType.LoccalDescription || Column.ColumnType == RPTColumnType.Formula)
                return false;
            if (Row.RowType != RPTRowType.Account && Row.RowType != RPTRowType.Subject)
                return false;
            return DataType == RPTCellType.ConstValue;

        }

        public bool IsConstCell
        {
            get
            {
                return isConstCell();
            }
        }

        /// <summary>
        /// Covers the same row and column cases as isFormulaCell. Ratio columns use
        /// GetRatioFormula, Rating and Formula columns return the column's formula, and
        /// balance-type columns return the cell's own Formula. Every other case gives "".
        /// </summary>
        public string GetFormulaForCalc()
        {
            if (Row.RowType != RPTRowType.Account && Row.RowType != RPTRowType.Subject)
                return "";
            if (Column.ColumnType == RPTColumnType.Ratio)
                return this.GetRatioFormula();
            else if (Column.ColumnType == RPTColumnType.Rating || Column.ColumnType == RPTColumnType.Formula)
                return Column.Formula;
            else if (Column.ColumnType == RPTColumnType.Account || Column.ColumnType == RPTColumnType.OpeningBalance || Column.ColumnType == RPTColumnType.EndingBalance)
            {
                if (DataType == RPTCellType.RatioFormula)
                {
                    return Formula;
                }
            }
            return "";
        }
      
        public string ConstID
        {
            get
            {
                return _ConstID;
            }
            set
            {
                _ConstID = value;
            }
        }

        /// <summary>
        /// Negative decides: 0 means false and 1 or more means true. Any negative value, such as
        /// the default -1, defers to Row.Negative.
        /// </summary>
        public bool IsNegative
        {
            get
            {
                if (Negative >= 0) return Negative > 0;
                return Row.Negative;

            }
        }
      
        

        /// <summary>
        /// Replaces Description with the stored text for lgid. An unknown lgid or a null dictionary
        /// leaves Description unchanged.
        /// </summary>
        public void SetLGID(string lgid)
        {
            if (_Resources != null)
            {
                if (_Resources.ContainsKey(lgid))
                {
                    ReportCellRes rcr;
                    if (_Resources.TryGetValue(lgid, out rcr))
                    {
                        Description = rcr.Description;
                    }

                }
            }
        }

        /// <summary>
        /// Saves the current Description under lgid and creates the entry if it is missing. Then,
        /// for any language other than en-us that has an en-us entry, Description is reset to the
        /// English text. For example, after editing under zh-cn, the zh-cn entry keeps the edit and
        /// Description becomes the en-us text, which is what FillSaveTable then writes to the Cells
        /// table.
        /// </summary>
        public void BeforeSave(string lgid)
        {
            if (_Resources == null)
                _Resources = new Dictionary<string, ReportCellRes>();
            ReportCellRes cr;
            if (_Resources.ContainsKey(lgid))
            {
                _Resources.TryGetValue(lgid, out cr);
            }
            else
            {
                cr = new ReportCellRes();
                cr.LGID = lgid;
                _Resources.Add(lgid, cr);
            }
            if (cr != null)
            {
                cr.Description = Description;
            }

            if (lgid != "en-us")
            {
                if (_Resources.ContainsKey("en-us"))
                {
                    _Resources.TryGetValue("en-us", out cr);
                    Description = cr.Description;
                }
            }
            
        }

        
    }
}
