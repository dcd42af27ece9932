/*
 * Renders budget report cells one at a time into HTML table rows and queues them on a shared
 * calculator. FillRowBegin is the entry point: it records the row index, updates the calculator's
 * account flag and level set, then dispatches by cell type to builders for blank, header, comment,
 * value/trend and formula rows. Each builder walks the budget's visible columns and, before the
 * first column that needs calculation, inserts a three-cell account block (label, account,
 * sub-account) or an empty placeholder of the same span. Values come from the budget's cached
 * number entries or from BudgetFormula, and GetFormattedValue turns them into aligned HTML with
 * currency, percent and parenthesised negatives.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Web;
using FI.FIC.Contracts.DataObjects.FRS;
using System.Web.UI.HtmlControls;

namespace FI.FIC.Models.FRPT.Budget
{
    internal class BudgetRender
    {
        /// <summary>
        /// Prefix put in a left-floating span by GetFormattedValue when a money symbol is wanted.
        /// </summary>
        public const string DOLLAR = "$ ";
        /// <summary>
        /// Pixel width of the empty placeholder cell that spans the three account columns in rows
        /// without real account data.
        /// </summary>
        public const int ACCOUNT_WIDTH = 194;
        /// <summary>
        /// Running sub-index given to each queued row; it only increases over the renderer's life,
        /// so rows sharing one RowIndex keep the order they were added in.
        /// </summary>
        int _currentSubRow;
        int _currentRow;
        /// <summary>
        /// One-based position of the column being filled, counted over all columns including hidden
        /// ones, and passed with _currentRow to BudgetFormula.CalcFormula.
        /// </summary>
        int _currentCol;
        BudgetCalculator _calc;
        BudgetInfo _budget;
        /// <summary>
        /// Per-row flag: true once the account block or its placeholder has been emitted, so each
        /// HTML row gets it at most once, before the first calculated column.
        /// </summary>
        bool _accountAdded;
        /// <summary>
        /// Per-cell flag: the account label cell is written only in the first sub-row of a value
        /// row and spans all its sub-rows.
        /// </summary>
        bool _accountLabelAdded;

        DLTreeNode _departmentTree;
        DLTreeNode _locationTree;
        int rowThreadCount;

        public BudgetRender(BudgetCalculator calc, BudgetInfo budget)
        {
            _calc = calc;
            _budget = budget;
            _currentSubRow = 0;
        }

        public BudgetRender(BudgetCalculator calc, BudgetInfo budget, DLTreeNode departmentTree, DLTreeNode locationTree)
        {
            _calc = calc;
            _budget = budget;
            _departmentTree = departmentTree;
            _locationTree = locationTree;
            _currentSubRow = 0;
        }

        /// <summary>
        /// Must be called once per cell in report order, because it sets _currentRow, which AddRow
        /// and formula lookups read. For value, column and criteria cells it switches the
        /// calculator's HasAccount on if any visible column needs calculation; once true it is not
        /// re-checked. It also records each distinct level and keeps MaxLevel as the highest seen,
        /// e.g. levels 1, 3, 2 give MaxLevel 3.
        /// </summary>
        public void FillRowBegin(int currentRow, BudgetCell r, BudgetCache cache)
        {
            _currentRow = currentRow;
            if (_calc.HasAccount == false)
            {
                if (r.CellType == BudgetCellType.Value
                    || r.CellType == BudgetCellType.Column
                    || r.CellType == BudgetCellType.Criteria)
                {
                    foreach (BudgetColumn b in _budget.Columns)
                    {
                        if (b.Visible == 1 && b.NeedCalcColumn)
                        {
                            _calc.HasAccount = true;
                            break;
                        }
                    }
                }
            }
            if (_calc.Levels.Contains(r.Level) == false)
            {
                if (r.Level > _calc.MaxLevel)
                {
                    _calc.MaxLevel = r.Level;
                }
                _calc.Levels.Add(r.Level);
            }
            // Reset so the first row built for this cell can emit the account block.
            _accountAdded = false;
            this.FillRow(r, cache);
        }

        private void FillRow(BudgetCell cell, BudgetCache cache)
        {

            // Header and value-type cells return early and skip the trailing AddIndentAndLevel
            // call; the other types fall through to it.
            switch (cell.CellType)
            {
                case BudgetCellType.Blank:
                    {
                        // A blank row is one cell spanning the full table width. Each visible
                        // column adds 1, and the first visible calculated column adds 3 more for
                        // the account block; e.g. 4 visible columns with one calculated gives a
                        // span of 7.
                        var newRow = new HtmlTableRow();
                        var td = new HtmlTableCell();
                        int colSpan = 0;
                        td.Attributes["class"] = "blankRow";
                        td.InnerHtml = "&nbsp;";
                        foreach (BudgetColumn bc in _budget.Columns)
                        {
                            if (bc.Visible == 1)
                            {
                                if (_accountAdded == false && bc.NeedCalcColumn == true)
                                {
                                    colSpan += 3;
                                    _accountAdded = true;
                                }
                                colSpan += 1;
                            }
                        }
                        td.ColSpan = colSpan;
                        SetUnderline(cell, td);
                        newRow.Cells.Add(td);
                        AddRow(newRow, cell, null, 1);
                        break;
                    }
                case BudgetCellType.Header:
                    FillHeader(cell);
                    return;
                case BudgetCellType.Comment:
                    FillComment(cell);
                    break;
                case BudgetCellType.Value:
                case BudgetCellType.Column:
                case BudgetCellType.Criteria:
                    FillValueRow(cell, cache);
                    return;
                // Formula rows are rendered only when the budget's UseABS is non-zero; otherwise
                // the cell produces no row.
                case BudgetCellType.Others:
                    {
                        if (_budget.UseABS != 0)
                        {
                            FillFormula(cell, cache);
                        }
                        break;
                    }
                // Trend cells share the value-row builder; FillColumn and GetBudgetValue branch on
                // CellType to sum all entries instead of one account's.
                case BudgetCellType.Trend:
                    FillValueRow(cell, cache);
                    break;
            }
            AddIndentAndLevel(cell, null, 1);
        }

        private void AddIndentAndLevel(BudgetCell cell, HtmlTableRow row, int rowSpan)
        {
        }

        /// <summary>
        /// Appends an underline class to whatever class the cell already has, so a blank row
        /// becomes "blankRow singleUnder"; no underline leaves the class untouched.
        /// </summary>
        private void SetUnderline(BudgetCell cell, HtmlTableCell td)
        {
            if (cell.UnderLine == UnderlineType.Single)
            {
                td.Attributes["class"] += " singleUnder";
            }
            else if (cell.UnderLine == UnderlineType.Double)
            {
                td.Attributes["class"] += " doubleUnder";
            }
        }

        /// <summary>
        /// A header cell becomes three HTML rows, one per title level; the flag is reset before
        /// each so every row gets its own account placeholder.
        /// </summary>
        private void FillHeader(BudgetCell cell)
        {
            _accountAdded = false;
            FillHeaderOnce(cell, 0);

            _accountAdded = false;
            FillHeaderOnce(cell, 1);

            _accountAdded = false;
            FillHeaderOnce(cell, 2);
        }

        /// <summary>
        /// Builds one header row from Title1, Title2 or Title3 chosen by index. Consecutive visible
        /// columns with equal titles merge into one cell whose ColSpan grows and whose fixed width
        /// is cleared; e.g. titles Q1, Q1, Q2 give a Q1 cell spanning 2 then a Q2 cell. A title
        /// starting with '^' has the caret stripped and always starts a new cell even if it matches
        /// the previous one.
        /// </summary>
        private void FillHeaderOnce(BudgetCell cell, int index)
        {
            var newRow = new HtmlTableRow();
            int colSpan = 1;
            string lastTitle = null;
            HtmlTableCell lastHeader = null;

            if (cell.Bold == 1)
            {
                newRow.Attributes["class"] = "boldRow";
            }
            foreach (BudgetColumn bc in _budget.Columns)
            {
                if (bc.Visible == 1)
                {
                    string title;
                    if (index == 0)
                    {
                        title = bc.Title1;
                    }
                    else if (index == 1)
                    {
                        title = bc.Title2;
                    }
                    else
                    {
                        title = bc.Title3;
                    }
                    if (!string.IsNullOrEmpty(title) && title.Length > 0 && title[0] == '^')
                    {
                        lastTitle = null;
                        title = title.Substring(1);
                    }
                    if (title == lastTitle && lastHeader != null)
                    {
                        colSpan++;
                        // When the merged run crosses the first calculated column, the merged cell
                        // also absorbs the 3 account columns instead of adding a placeholder.
                        if (this._accountAdded == false && bc.NeedCalcColumn == true)
                        {
                            this._accountAdded = true;
                            colSpan += 3;
                        }
                        lastHeader.ColSpan = colSpan;
                        lastHeader.Style["width"] = null;
                    }
                    else
                    {
                        // A new header cell before the first calculated column gets the empty
                        // 3-span account placeholder inserted ahead of it.
                        if (_accountAdded == false && bc.NeedCalcColumn == true)
                        {
                            this.FillAccountLabelEmpty(newRow, cell);
                        }
                        var th = new HtmlTableCell();
                        if (string.IsNullOrEmpty(title))
                        {
                            th.InnerHtml = "&nbsp;";
                        }
                        else
                        {
                            th.InnerText = title;
                        }
                        th.Align = "center";
                        th.Style["width"] = bc.Width.ToString() + "px";
                        SetUnderline(cell, th);
                        newRow.Cells.Add(th);
                        lastTitle = title;
                        lastHeader = th;
                        colSpan = 1;
                    }
                }
            }
            AddRow(newRow, cell, newRow, 1);
            AddIndentAndLevel(cell, newRow, 1);
        }

        /// <summary>
        /// Emits an empty cell of ACCOUNT_WIDTH spanning 3 columns, keeping rows without account
        /// data aligned with rows that show label, account and sub-account; guarded by
        /// _accountAdded so repeated calls within one row add it only once.
        /// </summary>
        private void FillAccountLabelEmpty(HtmlTableRow row, BudgetCell cell)
        {
            if (_accountAdded == false)
            {
                var th = new HtmlTableCell();
                th.InnerHtml = "&nbsp;";
                th.Style["width"] = ACCOUNT_WIDTH.ToString() + "px";
                th.ColSpan = 3;
                SetUnderline(cell, th);
                row.Cells.Add(th);
                _accountAdded = true;
            }
        }

        /// <summary>
        /// Comment rows show the cell description in Description columns and a blank in every other
        /// visible column, with the account placeholder before the first calculated column.
        /// </summary>
        private void FillComment(BudgetCell cell)
        {
            var newRow = new HtmlTableRow();
            if (cell.Bold == 1)
            {
                newRow.Attributes["class"] = "boldRow";
            }
            foreach (var col in _budget.Columns)
            {
                if (col.Visible == 1)
                {
                    if (col.NeedCalcColumn)
                    {
                        FillAccountLabelEmpty(newRow, cell);
                    }
                    HtmlTableCell td = new HtmlTableCell();
                    if (col.ColumnType == BudgetColumnType.Description)
                    {
                        td.InnerText = cell.Description;
                    }
                    else
                    {
                        td.InnerHtml = "&nbsp;";
                    }
                    td.Style["width"] = col.Width.ToString() + "px";
                    SetUnderline(cell, td);
                    newRow.Cells.Add(td);
                }
            }
            AddRow(newRow, cell, null, 1);
        }

        /// <summary>
        /// A value row expands into one HTML row per account (at least one). Description,
        /// EnterValue, Criteria and LP columns are filled only in the first sub-row and given a
        /// RowSpan covering all sub-rows; other columns repeat per account.
        /// </summary>
        private void FillValueRow(BudgetCell cell, BudgetCache cache)
        {
            int count;
            var accounts = this.GetAccounts(cell);
            if (accounts.Count == 0)
            {
                count = 1;
            }
            else
            {
                count = accounts.Count;
            }
            // Tracks, by column index, which columns were filled in an earlier sub-row, so
            // spanning columns are skipped in later ones.
            bool[] columnFilled = new bool[_budget.Columns.Count];

            _accountLabelAdded = false;
            for (int j = 1; j <= count; ++j)
            {
                _accountAdded = false;
                var newRow = new HtmlTableRow();
                if (cell.Bold == 1)
                {
                    newRow.Attributes["class"] = "boldRow";
                }
                _currentCol = 0;
                for (int i = 0; i < _budget.Columns.Count; ++i)
                {
                    var col = _budget.Columns[i];
                    // Incremented before the visibility check so the position matches the column's
                    // index in the full list plus one.
                    _currentCol++;
                    if (col.Visible == 1)
                    {
                        if (columnFilled[i] == true
                            && (col.ColumnType == BudgetColumnType.Description
                            || col.ColumnType == BudgetColumnType.EnterValue
                            || col.ColumnType == BudgetColumnType.Criteria
                            || col.ColumnType == BudgetColumnType.LP))
                        {
                            continue;
                        }

                        HtmlTableCell td;
                        // Without an account list every sub-row is filled with a null account,
                        // which makes calculated columns print blanks.
                        if (cell.Accounts == null)
                        {
                            td = FillColumn(cell, col, null, count, newRow, cache);
                        }
                        else
                        {
                            // The account is taken from the list built by GetAccounts while the
                            // index stays within cell.Accounts' count; otherwise a null account is
                            // used.
                            if (j - 1 < cell.Accounts.Count)
                            {
                                td = FillColumn(cell, col, accounts[j - 1], count, newRow, cache);
                            }
                            else
                            {
                                td = FillColumn(cell, col, null, count, newRow, cache);
                            }
                        }
                        if (td != null && (col.ColumnType == BudgetColumnType.Description
                            || col.ColumnType == BudgetColumnType.EnterValue
                            || col.ColumnType == BudgetColumnType.Criteria
                            || col.ColumnType == BudgetColumnType.LP))
                        {
                            td.RowSpan = count;
                        }
                        columnFilled[i] = true;
                    }
                }
                // Only the first sub-row carries the cell, a RenderRow and the full row span;
                // later sub-rows are queued with no cell and span 0 and are tagged with the cell's
                // level and related="1".
                if (j == 1)
                {
                    AddRow(newRow, cell, newRow, count);
                    AddIndentAndLevel(cell, newRow, count);
                }
                else
                {
                    AddRow(newRow, null, null, 0);// add this for multiple line, for later operation
                    newRow.Attributes["level"] = cell.Level.ToString();
                    newRow.Attributes["related"] = "1";
                }
            }
        }

        /// <summary>
        /// Builds the cell for one column of one sub-row and adds it to the row. It returns the new
        /// value cell so the caller can set its RowSpan; column types not handled here get no cell
        /// and return null.
        /// </summary>
        private HtmlTableCell FillColumn(BudgetCell cell, BudgetColumn column, BudgetAccount account, int rowSpan, HtmlTableRow row, BudgetCache cache)
        {
            HtmlTableCell td = null;
            switch (column.ColumnType)
            {
                case BudgetColumnType.Description:
                    td = new HtmlTableCell();
                    td.InnerText = cell.Description;
                    td.Style["width"] = column.Width.ToString() + "px";
                    td.RowSpan = rowSpan;
                    SetUnderline(cell, td);
                    row.Cells.Add(td);
                    return td;
                case BudgetColumnType.EnterValue:
                    td = new HtmlTableCell();
                    // Entered text is cut to 100 characters and HTML-encoded for display inside a
                    // fixed-width div, while the title attribute holds the full text for a
                    // tooltip.
                    string enterValue = cell.EnterText ?? string.Empty;
                    if (enterValue.Length > 100)
                    {
                        enterValue = enterValue.Substring(0, 100);
                    }
                    enterValue = HttpUtility.HtmlEncode(enterValue);
                    td.InnerHtml = string.Format("<div style='width:{0}px'>{1}</div>", column.Width, enterValue);

                    td.Attributes["title"] = cell.EnterText;
                    td.Attributes["class"] = "columntext";
                    td.Style["width"] = column.Width.ToString() + "px";
                    td.RowSpan = rowSpan;
                    SetUnderline(cell, td);
                    row.Cells.Add(td);
                    return td;
                case BudgetColumnType.Lines:
                case BudgetColumnType.Trend:
                case BudgetColumnType.LA:
                case BudgetColumnType.Budget:
                    {
                        // Before the first calculated column of each sub-row, writes the account
                        // block: a 100px label cell (only in the first sub-row, spanning all
                        // sub-rows, empty for trend cells) and then 40px account and sub-account
                        // cells, blank when there is no account.
                        if (_accountAdded == false)
                        {
                            if (_accountLabelAdded == false)
                            {
                                td = new HtmlTableCell();
                                td.InnerText = cell.CellType != BudgetCellType.Trend ? _calc.AccountLabel : "";
                                td.Style["width"] = "100px";
                                td.RowSpan = rowSpan;
                                row.Cells.Add(td);
                                this.SetUnderline(cell, td);
                                _accountLabelAdded = true;
                            }
                            td = new HtmlTableCell();
                            if (account == null)
                            {
                                td.InnerHtml = "&nbsp;";
                            }
                            else
                            {
                                td.InnerText = account.Account;
                            }
                            td.Style["width"] = "40px";
                            row.Cells.Add(td);
                            this.SetUnderline(cell, td);
                            td = new HtmlTableCell();
                            if (account == null)
                            {
                                td.InnerHtml = "&nbsp;";
                            }
                            else
                            {
                                td.InnerText = account.SubAccount;
                            }
                            td.Style["width"] = "40px";
                            row.Cells.Add(td);
                            this.SetUnderline(cell, td);
                            _accountAdded = true;
                        }
                        /// 写入业务数据的单元格START
                        td = new HtmlTableCell();
                        // A value is shown when there is an account, or for trend cells, which sum
                        // across all accounts; otherwise the cell is blank.
                        if (account != null || cell.CellType == BudgetCellType.Trend)
                        {
                            decimal val = 0;
                            // Criteria cells read the per-account cached entry through
                            // GetBudgetFixedValue; column and other cells use GetBudgetValue.
                            if (cell.CellType == BudgetCellType.Criteria)
                            {
                                val = GetBudgetFixedValue(cell, column, account);
                            }
                            else if (cell.CellType == BudgetCellType.Column)
                            {
                                val = GetBudgetValue(cell, column, account);
                            }
                            else
                            {
                                val = GetBudgetValue(cell, column, account);
                            }
                            td.InnerHtml = GetFormattedValue(val, cell, column);
                        }
                        else
                        {
                            td.InnerHtml = "&nbsp;";
                        }
                        /// 写入业务数据的单元格END
                        td.Style["width"] = column.Width.ToString() + "px";
                        SetUnderline(cell, td);
                        row.Cells.Add(td);
                        return td;
                    }
                case BudgetColumnType.LAP:
                    td = new HtmlTableCell();
                    if (account != null || cell.CellType == BudgetCellType.Trend)
                    {
                        // Evaluated with a fresh BudgetCache and a selector: trend cells take
                        // every data item, other cells only items whose BudgetDepartment equals
                        // the account's FullAccount, so the formula is filtered to this account.
                        decimal val = BudgetFormula.CalcFormula(_budget, _currentRow, _currentCol, 100, new BudgetCache(), dat =>
                        {
                            if (cell.CellType == BudgetCellType.Trend)
                            {
                                return dat.BudgetData;
                            }
                            if (account.FullAccount == dat.BudgetDepartment)
                            {
                                return dat.BudgetData;
                            }
                            return 0;
                        });
                        td = new HtmlTableCell();
                        td.InnerHtml = GetFormattedValue(val, cell, column);
                    }
                    else
                    {
                        td.InnerHtml = "&nbsp;";
                    }
                    td.Style["width"] = column.Width.ToString() + "px";
                    SetUnderline(cell, td);
                    row.Cells.Add(td);
                    return td;
                case BudgetColumnType.LP:
                case BudgetColumnType.Criteria:
                    td = new HtmlTableCell();
                    // These columns are computed once per cell from the shared cache. Criteria
                    // results are forced to percentage format and scaled by 100, e.g. 0.125
                    // becomes 12.5 and is shown with a % sign.
                    decimal result = BudgetFormula.CalcFormula(_budget, _currentRow, _currentCol, 100, cache);
                    if (column.ColumnType == BudgetColumnType.Criteria)
                    {
                        column.DisplayFormat = DigitalFormat.Percentage;
                        result = result * 100;
                    }
                    td.InnerHtml = GetFormattedValue(result, cell, column);
                    td.Style["width"] = column.Width.ToString() + "px";
                    td.RowSpan = rowSpan;
                    SetUnderline(cell, td);
                    row.Cells.Add(td);
                    return td;
            }
            return td;
        }

        /// <summary>
        /// Picks the accounts that define the sub-rows. Without department/location accounts it
        /// returns cell.Accounts or an empty list. With both lists, it returns cell.Accounts unless
        /// the first AYM group matches it exactly in count and in Account/SubAccount order.
        /// Otherwise it builds a list from all department/location entries, keeping the first entry
        /// for each Account and SubAccount pair; e.g. two AYM groups each holding A/1 and B/2 yield
        /// two accounts.
        /// </summary>
        private List<BudgetAccount> GetAccounts(BudgetCell cell)
        {
            if (cell.DepAndLocAccounts == null || cell.DepAndLocAccounts.Count == 0)
            {
                return cell.Accounts ?? new List<BudgetAccount>();
            }
            if (cell.Accounts != null)
            {
                var g = cell.DepAndLocAccounts.GroupBy(m => m.AYM).FirstOrDefault();
                if (g != null)
                {
                    var vals = g.ToList();
                    if (vals.Count != cell.Accounts.Count)
                    {
                        return cell.Accounts ?? new List<BudgetAccount>();
                    }
                    for (int i = 0; i < vals.Count; ++i)
                    {
                        var v1 = vals[i];
                        var v2 = cell.Accounts[i];
                        if (v1.Account != v2.Account || v1.SubAccount != v2.SubAccount)
                        {
                            return cell.Accounts ?? new List<BudgetAccount>();
                        }
                    }
                }
            }
            var accounts = new List<BudgetAccount>();
            foreach (var item in cell.DepAndLocAccounts)
            {
                if (!accounts.Any(m => m.Account == item.Account
                   && m.SubAccount == item.SubAccount))
                {
                    var va = new BudgetAccount();
                    va.BudgetIID = item.BudgetIID;
                    va.BudgetCellIID = item.BudgetCellIID;
                    va.Account = item.Account;
                    va.SubAccount = item.SubAccount;
                    va.FullAccount = item.FullAccount;
                    va.Percentages = item.Percentages;
                    accounts.Add(va);
                }
            }
            return accounts;
        }

        /// <summary>
        /// Builds a single row for a formula cell. Calculated, LAP and LP columns show
        /// BudgetFormula results (calculated columns preceded by the account placeholder), Criteria
        /// columns show a percentage scaled by 100, EnterValue columns show truncated encoded text,
        /// and other columns show a blank.
        /// </summary>
        private void FillFormula(BudgetCell cell, BudgetCache cache)
        {
            var newRow = new HtmlTableRow();
            if (cell.Bold == 1)
            {
                newRow.Attributes["class"] = "boldRow";
            }
            _currentCol = 0;
            foreach (BudgetColumn col in _budget.Columns)
            {
                _currentCol++;
                if (col.Visible == 1)
                {
                    HtmlTableCell td = new HtmlTableCell();
                    if (col.ColumnType == BudgetColumnType.Description)
                    {
                        td.InnerText = cell.Description;
                    }
                    else if (col.NeedCalcColumn || col.ColumnType == BudgetColumnType.LAP || col.ColumnType == BudgetColumnType.LP)
                    {
                        if (col.NeedCalcColumn == true)
                        {
                            this.FillAccountLabelEmpty(newRow, cell);
                        }
                        // Setting td to null stops the shared width/underline/add step below,
                        // because the value is placed in its own cell tc.
                        td = null;
                        HtmlTableCell tc = new HtmlTableCell();
                        decimal val = BudgetFormula.CalcFormula(_budget, _currentRow, _currentCol, 100, cache);
                        tc.Style["width"] = col.Width.ToString() + "px";

                        tc.InnerHtml = GetFormattedValue(val, cell, col);
                        SetUnderline(cell, tc);
                        newRow.Cells.Add(tc);
                    }
                    else if (col.ColumnType == BudgetColumnType.Criteria)
                    {
                        decimal val = BudgetFormula.CalcFormula(_budget, _currentRow, _currentCol, 100, cache);
                        col.DisplayFormat = DigitalFormat.Percentage;
                        val = val * 100;
                        td.InnerHtml = string.Format("<div style='width:{0}px'>{1}</div>", col.Width, GetFormattedValue(val, cell, col));
                    }
                    else if (col.ColumnType == BudgetColumnType.EnterValue)
                    {
                        string enterValue = cell.EnterText ?? string.Empty;
                        if (enterValue.Length > 100)
                        {
                            enterValue = enterValue.Substring(0, 100);
                        }
                        enterValue = HttpUtility.HtmlEncode(enterValue);
                        td.InnerHtml = string.Format("<div style='width:{0}px'>{1}</div>", col.Width, enterValue);

                        td.Attributes["title"] = cell.EnterText;
                        td.Attributes["class"] = "columntext";
                    }
                    else
                    {
                        td.InnerHtml = "&nbsp;";
                    }
                    if (td != null)
                    {
                        td.Style["width"] = col.Width.ToString() + "px";
                        SetUnderline(cell, td);
                        newRow.Cells.Add(td);
                    }
                }
            }
            AddRow(newRow, cell, null, 1);
        }

        /// <summary>
        /// Queues the row on the calculator's Added list, tagged with _currentRow and the next
        /// sub-index. The lock on the calculator's sync object serialises appends to that shared
        /// list.
        /// </summary>
        private void AddRow(HtmlTableRow row, BudgetCell cell, HtmlTableRow renderRow, int rowSpan)
        {
            lock (_calc._syncObject)
            {
                _calc.Added.Add(new BudgetRow { RowIndex = _currentRow, SubIndex = _currentSubRow++, Row = row, Cell = cell, RenderRow = renderRow, RowSpan = rowSpan });
            }
        }

        /// <summary>
        /// Looks up the cached entries for this cell and column by their hash key, then adds the
        /// entry keyed by the account's FullAccount. It returns 0 when the cache, the key or the
        /// account's entry is missing, or when FullAccount is null.
        /// </summary>
        private decimal GetBudgetFixedValue(BudgetCell cell, BudgetColumn column, BudgetAccount account)
        {
            decimal val = 0;
            if (_budget.CacheNumberDataEntrys != null)
            {
                var hashKey = BudgetFormula.GetHashKey(cell.IID, column.IID);
                Dictionary<string, decimal> cols;
                if (_budget.CacheNumberDataEntrys.TryGetValue(hashKey, out cols))
                {
                    string budgetDepartment = account.FullAccount;
                    if (budgetDepartment != null && cols.ContainsKey(budgetDepartment))
                    {
                        val += cols[budgetDepartment];
                    }
                }
            }
            return val;
        }

        /// <summary>
        /// Returns total times the trimmed percent text divided by 100, e.g. total 200 and " 15 "
        /// give 30. Empty or unparsable text gives 0. Parsing follows the current culture.
        /// </summary>
        private decimal GetPercentagedValue(decimal total, string percent)
        {
            if (string.IsNullOrEmpty(percent))
            {
                return 0;
            }
            percent = percent.Trim();
            decimal d;
            if (!decimal.TryParse(percent, out d))
            {
                return 0;
            }
            return total * d / 100;
        }

        /// <summary>
        /// Works like GetBudgetFixedValue, except that trend cells sum every account's entry for
        /// the cell and column. Other cells read only the entry for the account's FullAccount, and
        /// a missing entry gives 0.
        /// </summary>
        private decimal GetBudgetValue(BudgetCell cell, BudgetColumn column, BudgetAccount account)
        {
            decimal val = 0;
            if (_budget.CacheNumberDataEntrys != null)
            {
                var hashKey = BudgetFormula.GetHashKey(cell.IID, column.IID);
                Dictionary<string, decimal> cols;
                if (_budget.CacheNumberDataEntrys.TryGetValue(hashKey, out cols))
                {
                    if (cell.CellType == BudgetCellType.Trend)
                    {
                        foreach (KeyValuePair<string, decimal> kv in cols)
                        {
                            val += kv.Value;
                        }
                    }
                    else
                    {
                        string budgetDepartment = account.FullAccount;
                        if (cols.ContainsKey(budgetDepartment))
                        {
                            val += cols[budgetDepartment];
                        }
                    }
                }
            }
            return val;
        }

        /// <summary>
        /// Produces right-aligned HTML for a number. A "$ " span floats left when the cell shows a
        /// money symbol or the column is DollarAndPenny. Negatives are wrapped in visible
        /// parentheses and positives in hidden ones, so digits line up; e.g. -1234.5 with 2 digits
        /// under en-US shows (1,234.50).
        /// </summary>
        private string GetFormattedValue(decimal val, BudgetCell cell, BudgetColumn column)
        {
            string dollarFloat = "";
            if (cell.ShowMoneySymbol == 1 || column.DisplayFormat == DigitalFormat.DollarAndPenny)
            {
                dollarFloat = string.Format("<span style=\"float:left\">{0}</span>", DOLLAR);
            }
            // Percentage columns add a trailing % span. LP values are scaled by 100 here, while
            // Criteria values arrive already scaled by FillColumn or FillFormula.
            if (column.DisplayFormat == DigitalFormat.Percentage)
            {
                if (column.ColumnType == BudgetColumnType.LP)
                {
                    val = val * 100;
                }
                dollarFloat += "<span style=\"float:right\">%</span>";
            }
            // Builds a numeric format string: "n" plus the digit count, e.g. "n2". A negative
            // Digits leaves plain "n", which uses the culture's default decimals.
            string d = "n";
            if (column.Digits >= 0)
            {
                d += column.Digits.ToString();
            }
            string formattedValue = "";
            // A negative Digits with NoDigit uses the default decimal ToString, with no group
            // separators and the value's own scale.
            if (column.Digits < 0 && column.DisplayFormat == DigitalFormat.NoDigit)
            {
                if (val < 0)
                {
                    formattedValue = string.Format("<span>(</span>{0}<span>)</span>", (-val).ToString());
                }
                else
                {
                    formattedValue = string.Format("<span style=\"visibility:hidden\">(</span>{0}<span style=\"visibility:hidden\">)</span>", val.ToString());
                }
            }
            else if (val < 0)
            {
                formattedValue = string.Format("<span>(</span>{0}<span>)</span>", (-val).ToString(d));
            }
            else
            {
                formattedValue = string.Format("<span style=\"visibility:hidden\">(</span>{0}<span style=\"visibility:hidden\">)</span>", val.ToString(d));
            }
            dollarFloat += string.Format("<span style=\"float:right\">{0}</span>", formattedValue);
            return dollarFloat;
        }
    }
}
