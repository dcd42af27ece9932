/*
 * Builds a one-sheet .xlsx workbook in memory from a BudgetInfo, using the Open XML SDK.
 * GetXmlExcelFile creates the package parts and attaches the department and location accounts to
 * each budget cell. It then writes the column widths, two merged title rows, and one or more sheet
 * rows per visible budget cell. Cells go column by column in the layout GenerateColumns declares:
 * three account-label columns before the first calculated column, a currency-symbol column before
 * each dollar column, then the value itself. Cell formats are appended to the stylesheet on demand
 * and cached by key in three dictionaries, so each combination is built once per instance.
 * Instance fields such as accountLabelAdded and descriptionStyle carry per-export and per-row
 * state between the helpers, so the helpers depend on being called inside GetXmlExcelFile in its
 * order.
 */
#region using

using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.FrsCalculator;
using FI.FIC.Models.FRPT.Budget;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Linq;

#endregion

namespace FI.FIC.Models.FRPT.Export
{
    /// <summary>
    /// 导出Excel，采用OpenXml
    /// </summary>
    public class ExportBudgetToExcelOpenXml
    {
        /// <summary>
        /// Used when the caller passes no sheet name.
        /// </summary>
        private const string DEFAULT_SHEETNAME = "Sheet One";
        /// <summary>
        /// Characters Excel does not allow in a worksheet name; GetXmlExcelFile replaces each one
        /// with an underscore.
        /// </summary>
        private const string FILTER_CHARS = "/?:[]\\*'";
        //样式
        private Dictionary<string, UInt32Value> _Styles = new Dictionary<string, UInt32Value>();
        /// <summary>
        /// _Styles caches header and account-label formats, this dictionary caches currency-symbol
        /// formats keyed by bold and underline, and _CellStyles caches value formats. Each maps a
        /// key to the zero-based CellFormats index written into the stylesheet. None of them is
        /// cleared by GetXmlExcelFile, so a stored index refers to the stylesheet of the export
        /// that created it.
        /// </summary>
        private Dictionary<string, UInt32Value> _CellDollarStyles = new Dictionary<string, UInt32Value>();
        private Dictionary<string, UInt32Value> _CellStyles = new Dictionary<string, UInt32Value>();

        /// <summary>
        /// 显示的行
        /// </summary>
        List<BudgetCell> displayRows;
        /// <summary>
        /// 显示的列
        /// </summary>
        List<BudgetColumn> displayCols;
        /// <summary>
        /// Copies of the depts, locs and lgid arguments of GetXmlExcelFile. languageCode selects
        /// the localized label and title strings written by the export.
        /// </summary>
        string[] departments;
        string[] locations;
        string languageCode;
        /// <summary>
        /// Per-row flag: once true, no more account-label cells are added to the current sheet row.
        /// GetXmlExcelFile resets it for each output row. GetXmlExcelMergeCell sets it when a
        /// merged span absorbs the label columns. GenerateColumns reuses it during its own column
        /// layout pass.
        /// </summary>
        bool accountLabelAdded;
        /// <summary>
        /// Style index of the current row's Description cell. GetXmlExcelCell records it and
        /// GetXmlExcelFile resets it to 0 for each output row. The label cells pick it up only when
        /// the Description column comes before the first calculated column.
        /// </summary>
        UInt32Value descriptionStyle;
        /// <summary>
        /// 导出的部分
        /// </summary>
        public List<string> RenderDepartments { get; set; }
        /// <summary>
        /// Filled by GetXmlExcelFile with the distinct department and location IDs found in the
        /// budget's accounts, narrowed to the requested filters; the caller can read them after the
        /// export.
        /// </summary>
        public List<string> RenderLocations { get; set; }

        #region Xml Excel 导出

        /// <summary>
        /// 根据预算Budget,以及当前部门和地点的选择，导出指定的文件
        /// </summary>
        /// <param name="budget">预算Budget</param>
        /// <param name="depts">部门类别，无值或ALL为全部</param>
        /// <param name="locs">地点类别，无值或ALL为全部</param>
        /// <param name="sheetName">Excel的工作表的标题</param>
        /// <param name="lgid">语言代码</param>
        /// <returns></returns>
        public MemoryStream GetXmlExcelFile(BudgetInfo budget, string[] depts, string[] locs, string sheetName, string lgid)
        {
            // The stream outlives the using block below. Disposing the SpreadsheetDocument writes
            // the finished package into it before it is returned.
            MemoryStream memoryStream = new MemoryStream();
            using (SpreadsheetDocument document = SpreadsheetDocument.Create(memoryStream, SpreadsheetDocumentType.Workbook))
            {
                if (string.IsNullOrEmpty(sheetName))
                {
                    sheetName = DEFAULT_SHEETNAME;
                }
                // Forbidden characters are replaced before any truncation, so the length limit
                // applies to the final name. Example: "Q1/Q2 Budget" becomes "Q1_Q2 Budget".
                foreach (var item in FILTER_CHARS)
                {
                    sheetName = sheetName.Replace(item, '_');
                }
                if (sheetName.Length <= 0)
                {
                    sheetName = DEFAULT_SHEETNAME;
                }

                // Excel rejects sheet names longer than 31 characters, so a longer name keeps only
                // its first 31.
                if (sheetName.Length > 31)
                {
                    sheetName = sheetName.Substring(0, 31);
                }

                // Creates the workbook, styles and worksheet parts. The two lookups below assume
                // those parts exist and that there is exactly the one worksheet.
                CreateParts(document, sheetName);

                Worksheet worksheet = document.WorkbookPart.WorksheetParts.First().Worksheet;
                Stylesheet style = document.WorkbookPart.WorkbookStylesPart.Stylesheet;

                // Kept in fields because the helpers read them without receiving them as
                // arguments.
                this.departments = depts;
                this.locations = locs;
                this.languageCode = lgid;

                // Must run before GenerateColumns and the title rows, which read displayRows and
                // displayCols.
                InitDisplayCellAndColumns(budget);
                // Indices into budget.Columns, hidden columns included, of the columns that get a
                // separate currency-symbol cell in front of their value.
                var dollarCols = GetDollarColumns(budget); //金额列序列

                // mergeCellAcross holds GetXmlExcelMergeCell's answer for the current column.
                // formulaOrNoneCell decides whether the title rows also span the three
                // account-label columns.
                int mergeCellAcross = -1;
                bool formulaOrNoneCell = false;
                // Becomes true when some account-type cell exists and some column needs
                // calculation. The break leaves only the column loop, so the outer loop still
                // visits every cell, but nothing sets the flag back to false.
                foreach (BudgetCell cell in budget.Cells)
                {
                    if (cell.CellType == BudgetCellType.FixedAccounts
                        || cell.CellType == BudgetCellType.Accounts
                        || cell.CellType == BudgetCellType.AccountSum)
                    {
                        foreach (BudgetColumn column in budget.Columns)
                        {
                            if (column.NeedCalcColumn)
                            {
                                formulaOrNoneCell = true;
                                break;
                            }
                        }
                    }
                }

                // All department and location accounts of the budget, grouped by the budget cell
                // they belong to.
                var accounts = BudgetManager.GetDepAndLocAccounts(budget.IID);

                var lstAccounts = from m in accounts
                                  group m by m.BudgetCellIID
                                      into g
                                      select g;


                // Each cell receives its grouped accounts sorted by Account then SubAccount, and
                // its own Accounts are re-sorted the same way, so GetAccounts hands them out in
                // sheet order. ToArray runs before Clear because the query reads the list that
                // Clear empties.
                foreach (var tempcell in budget.Cells)
                {
                    var cels = lstAccounts.FirstOrDefault(m => m.Key.Equals(tempcell.IID));
                    if (cels != null)
                    {
                        tempcell.DepAndLocAccounts.AddRange((from m in cels orderby m.Account, m.SubAccount select m));
                    }

                    if (tempcell.Accounts != null)
                    {
                        var ac = (from m in tempcell.Accounts orderby m.Account, m.SubAccount select m).ToArray();

                        tempcell.Accounts.Clear();
                        tempcell.Accounts.AddRange(ac);
                    }
                }

                // Distinct IDs taken from all accounts. A null filter, or one containing ALL in
                // any case, keeps them all; otherwise only IDs also in the filter remain, compared
                // case-insensitively. Example: accounts with D1, D2 and D3 and depts {"d2"} leave
                // [D2].
                RenderDepartments = (from m in accounts select m.DepartmentID).Distinct().ToList();
                RenderLocations = (from m in accounts select m.LocationID).Distinct().ToList();

                if (depts != null && !depts.Contains("ALL", StringComparer.OrdinalIgnoreCase))
                {
                    RenderDepartments = RenderDepartments.Intersect(depts, StringComparer.OrdinalIgnoreCase).ToList();
                }

                if (locs != null && !locs.Contains("ALL", StringComparer.OrdinalIgnoreCase))
                {
                    RenderLocations = RenderLocations.Intersect(locs, StringComparer.OrdinalIgnoreCase).ToList();
                }

                // Declares one Column per sheet column. Its count becomes the span written on
                // every body row.
                var columns = GenerateColumns(budget, dollarCols); //生成Column格式
                worksheet.Append(columns);
                int colNum = columns.Count();

                SheetData sheetData = new SheetData();
                // Only the title rows add entries here; body rows reserve merged space with blank
                // padding cells instead.
                var mergeCells = new MergeCells();
                mergeCells.Count = 0;


                // The two merged title rows are written only when the budget has a name: first the
                // name, then a localized label followed by the version. Their width is the visible
                // columns plus one symbol column per dollar column, plus three label columns when
                // formulaOrNoneCell is set. Example: 5 visible columns, 2 dollar columns and
                // account rows give 5 + 2 + 3 = 10.
                if (!string.IsNullOrEmpty(budget.BudgetName))
                {
                    int colNumber = displayCols.Count + dollarCols.Count;
                    if (formulaOrNoneCell)
                    {
                        colNumber += 3;
                    }
                    UInt32Value headerStyle = GetXmlExcelBudgetHeaderStyle(style, "Center");
                    // Row indices come from the number of rows already in sheetData, so they stay
                    // 1-based and consecutive.
                    Row nrow = GetXmlExcelReportHeader(budget.BudgetName, (uint)(sheetData.ChildElements.Count + 1), colNumber, headerStyle, mergeCells);
                    sheetData.Append(nrow);
                    Row nrow2 = GetXmlExcelReportHeader(string.Format("{0} {1}", FRPTLanguage.GetResource(languageCode, "BLRD0055"), budget.BudgetVersion), (uint)(sheetData.ChildElements.Count + 1), colNumber, headerStyle, mergeCells);
                    sheetData.Append(nrow2);
                }

                // Shared by every Formula and PercentOfPayroll evaluation in this export. Sum
                // columns create a fresh cache for each call instead.
                BudgetCache cache = new BudgetCache();
                for (int i = 0; i < budget.Cells.Count; i++)
                {
                    BudgetCell cell = budget.Cells[i];
                    // The accounts decide how many sheet rows an account-type cell expands into,
                    // and which account each of those rows shows.
                    List<BudgetAccount> accs = GetAccounts(cell);
                    if (cell.Visible == 1)
                    {
                        // Output rows per budget cell: three for a merge area (one each for
                        // Title1, Title2 and Title3), one per account for account types, and one
                        // otherwise. Account types with no accounts produce no rows at all.
                        // Example: an Accounts cell with 4 accounts gives 4 sheet rows.
                        int rowNum = 1;
                        if (cell.CellType == BudgetCellType.MergeArea)
                        {
                            rowNum = 3;
                        }
                        else if (cell.CellType == BudgetCellType.FixedAccounts || cell.CellType == BudgetCellType.Accounts || cell.CellType == BudgetCellType.AccountSum)
                        {
                            if (accs.Count == 0)
                            {
                                continue;
                            }
                            rowNum = accs.Count;
                        }
                        for (int n = 0; n < rowNum; n++)
                        {
                            bool firstRow = n == 0;
                            // Reset for every sheet row, so that each row gets its own three label
                            // cells and its own Description style.
                            this.accountLabelAdded = false;
                            this.descriptionStyle = 0;

                            // The index is taken from the rows already written. A row dropped
                            // further down leaves no gap, because the next row reuses its index.
                            Row row = new Row { RowIndex = (UInt32Value)(uint)(sheetData.ChildElements.Count + 1), Spans = new ListValue<StringValue> { InnerText = "1:" + colNum.ToString() } };
                            bool isFormula = false;
                            // Hidden columns produce no cells. For each visible column the cells
                            // follow the order GenerateColumns declared: account labels, currency
                            // symbol, value, then merge padding.
                            for (int j = 0; j < budget.Columns.Count; j++)
                            {
                                if (budget.Columns[j].Visible == 1)
                                {
                                    BudgetCell c = budget.Cells[i];
                                    BudgetColumn column = budget.Columns[j];
                                    // The result is -1 for an ordinary cell and -999 for a
                                    // merge-area column already covered by an earlier span, in
                                    // which case nothing is written. Any other value is the number
                                    // of blank cells to pad after this one.
                                    mergeCellAcross = GetXmlExcelMergeCell(budget, i, j, n, dollarCols);
                                    if (mergeCellAcross != -999)
                                    {
                                        //增加账户号列行
                                        if (!this.accountLabelAdded && column.NeedCalcColumn)
                                        {
                                            // The first calculated column gets three cells in
                                            // front of it. Account-type rows write the localized
                                            // label on their first row (a blank on later rows),
                                            // then the account and sub-account, right aligned with
                                            // the row's underline; other rows write three blanks.
                                            // The flag is set only after all three AddLabel calls,
                                            // because AddLabel does nothing once it is true.
                                            switch (c.CellType)
                                            {
                                                case BudgetCellType.FixedAccounts:
                                                case BudgetCellType.Accounts:
                                                case BudgetCellType.AccountSum:
                                                    // Indexed by the output row n in the accounts from
                                                    // GetAccounts, whose count sets rowNum.
                                                    BudgetAccount account = accs[n];
                                                    if (!this.accountLabelAdded)
                                                    {
                                                        if (n == 0)
                                                        {
                                                            AddLabel(row, FRPTLanguage.GetResource(this.languageCode, "DCET003"), this.descriptionStyle);
                                                        }
                                                        else
                                                        {
                                                            AddLabel(row, null, 0);
                                                        }
                                                        UInt32Value accountStyle = GetAccountStyle(style, c.UnderLine, "Right");
                                                        AddLabel(row, account.Account, accountStyle);
                                                        AddLabel(row, account.SubAccount, accountStyle);
                                                        this.accountLabelAdded = true;
                                                    }
                                                    break;
                                                default:
                                                    AddEmptyAccountLabel(row, this.descriptionStyle);
                                                    break;
                                            }
                                        }

                                        //获取货币符号
                                        if (this.IsDollarColumn(j, dollarCols))
                                        {
                                            // A symbol cell precedes each dollar column's value.
                                            // It holds "$" only for numeric-type rows outside
                                            // Description columns, when the row shows a money
                                            // symbol or the column is formatted as Currency.
                                            // Otherwise a single space keeps the column in place.
                                            string symbol = " ";
                                            if (column.ColumnType != BudgetColumnType.Description)
                                            {
                                                if (c.CellType == BudgetCellType.FixedAccounts || c.CellType == BudgetCellType.Accounts || c.CellType == BudgetCellType.AccountSum ||
                                                    c.CellType == BudgetCellType.Formula || c.CellType == BudgetCellType.FixedFomula)
                                                {
                                                    if (c.ShowMoneySymbol == 1 || column.DisplayFormat == DigitalFormat.Currency)
                                                    {
                                                        symbol = "$";
                                                    }
                                                }
                                            }
                                            // Styled by the row's bold and underline, so the
                                            // symbol cell's bottom border lines up with the value
                                            // cell's.
                                            UInt32Value DOLLAR_STYLE = GetXmlExcelDollarStyle(style, budget, i, j);
                                            row.Append(CreateCell(symbol, DOLLAR_STYLE));
                                        }

                                        // Number format, alignment, bold and underline of this
                                        // cell; cells with the same combination share one
                                        // CellFormat.
                                        UInt32Value CELL_STYLE = GetXmlExcelCellStyle(style, budget, i, j, mergeCellAcross);

                                        // Outside merge areas, these columns show their value only
                                        // on the first sheet row of a budget cell. Later rows of
                                        // the same cell get one blank cell with the same style,
                                        // and continue skips the general path below.
                                        if (column.ColumnType == BudgetColumnType.InputText || column.ColumnType == BudgetColumnType.PercentOfPayroll || column.ColumnType == BudgetColumnType.Formula)
                                        {
                                            //非合并区域行，仅首行显示文字，其余保留位置
                                            if (c.CellType != BudgetCellType.MergeArea)
                                            {
                                                if (firstRow)
                                                {
                                                    Cell acell = GetXmlExcelCell(budget, i, j, CELL_STYLE, null, n, ref isFormula, cache);
                                                    row.Append(acell);
                                                    if (mergeCellAcross >= 1)
                                                    {
                                                        for (int gg = 0; gg < mergeCellAcross; gg++)
                                                        {
                                                            row.Append(CreateCell("", CELL_STYLE));
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    row.Append(CreateCell("", CELL_STYLE));
                                                }
                                                continue;
                                            }
                                        }
                                        // The account for this sheet row, or null when the cell
                                        // has fewer accounts than rows, as single-row cell types
                                        // do.
                                        BudgetAccount temp = null;
                                        if (accs.Count > n)
                                        {
                                            temp = accs[n];
                                        }
                                        Cell xmlExcelCell = GetXmlExcelCell(budget, i, j, CELL_STYLE, temp, n, ref isFormula, cache);
                                        row.Append(xmlExcelCell);
                                        //合并单元格
                                        if (mergeCellAcross >= 1)
                                        {
                                            // Blank cells stand in for the columns absorbed by a
                                            // merged title, so the following columns keep their
                                            // sheet positions.
                                            for (int gg = 0; gg < mergeCellAcross; gg++)
                                            {
                                                row.Append(CreateCell("", CELL_STYLE));
                                            }
                                        }
                                    }
                                }
                            }
                            // isFormula is set when a Formula-type cell was visited with UseABS
                            // equal to 0. Such rows are left out of the sheet entirely.
                            if (budget.UseABS == 0 && isFormula)
                            {
                                //不显示正负值时，公式非数字类型直接跳过不显示;
                            }
                            else
                            {
                                sheetData.Append(row);
                            }
                        }
                    }
                }
                // The SpreadsheetML schema fixes the order of worksheet children: sheet views and
                // format properties first (from GenerateWorksheetPart1Content), then columns,
                // sheet data, and merge cells last. The appends here keep that order.
                worksheet.Append(sheetData);
                worksheet.Append(mergeCells);
            }
            return memoryStream;
        }

        /// <summary>
        /// 初始Cell,Columns
        /// </summary>
        /// <param name="budget">预算Budget</param>
        private void InitDisplayCellAndColumns(BudgetInfo budget)
        {
            // Visible means Visible == 1; any other value hides the row or column.
            displayRows = new List<BudgetCell>();
            displayCols = new List<BudgetColumn>();
            foreach (BudgetCell row in budget.Cells)
            {
                if (row.Visible == 1)
                {
                    displayRows.Add(row);
                }
            }
            foreach (BudgetColumn col in budget.Columns)
            {
                if (col.Visible == 1)
                {
                    displayCols.Add(col);
                }
            }
        }

        /// <summary>
        /// 获取金额列序列
        /// </summary>                
        /// <param name="budget">预算Budget</param>
        private List<int> GetDollarColumns(BudgetInfo budget)
        {
            // The first visible cell with ShowMoneySymbol set decides the result: every visible
            // DataEntry, Formula or Sum column becomes a dollar column. Example: columns
            // [Description, DataEntry, Sum (hidden), Formula] with such a cell give [1, 3].
            List<int> cols = new List<int>();
            for (int i = 0; i < budget.Cells.Count; i++)
            {
                if (budget.Cells[i].Visible == 1)
                {
                    if (budget.Cells[i].ShowMoneySymbol == 1)
                    {
                        for (int j = 0; j < budget.Columns.Count; j++)
                        {
                            if (budget.Columns[j].Visible == 1)
                            {
                                BudgetColumnType columnType = budget.Columns[j].ColumnType;

                                if (columnType == BudgetColumnType.DataEntry || columnType == BudgetColumnType.Formula || columnType == BudgetColumnType.Sum)
                                {
                                    cols.Add(j);
                                }
                            }
                        }
                        // Only the first cell that shows a money symbol is used; later cells are
                        // not examined.
                        break;
                    }
                }
            }
            // Also reached when such a cell exists but no visible column has one of the three
            // types. In that case visible non-Description columns formatted as Currency are used.
            if (cols.Count == 0)
            {
                for (int j = 0; j < budget.Columns.Count; j++)
                {
                    if (budget.Columns[j].Visible == 1)
                    {
                        if (budget.Columns[j].ColumnType != BudgetColumnType.Description)
                        {
                            if (budget.Columns[j].DisplayFormat == DigitalFormat.Currency)
                            {
                                cols.Add(j);
                            }
                        }
                    }
                }
            }
            return cols;
        }

        /// <summary>
        /// 是否为金额列
        /// </summary>
        /// <param name="j">第几列</param>        
        /// <param name="dollarCols">金额列序数</param>
        /// <returns></returns>
        private bool IsDollarColumn(int j, List<int> dollarCols)
        {
            // j is a budget.Columns index, not a sheet column position.
            return dollarCols.Contains(j);
        }

        /// <summary>
        /// 获取预算科目
        /// </summary>
        /// <param name="cell">B单元格</param>
        /// <returns></returns>
        private List<BudgetAccount> GetAccounts(BudgetCell cell)
        {
            // Without department or location accounts, the cell's own Accounts list is returned as
            // is, or a new empty list when it is null.
            if (cell.DepAndLocAccounts == null || cell.DepAndLocAccounts.Count == 0)
            {
                return cell.Accounts ?? new List<BudgetAccount>();
            }
            // The department and location entries may repeat an Account and SubAccount pair. Only
            // the first of each pair is kept, in the sorted order GetXmlExcelFile gave them.
            // Example: (100,01,D1), (100,01,D2), (200,00,D1) give 100-01 and 200-00, each carrying
            // the first entry's FullAccount and Percentages.
            var list = new List<BudgetAccount>();
            foreach (var item in cell.DepAndLocAccounts)
            {
                if (!list.Any(m => m.Account.Equals(item.Account) && m.SubAccount.Equals(item.SubAccount)))
                {
                    // New BudgetAccount objects are built, so the returned list holds its own
                    // entries rather than the items of DepAndLocAccounts.
                    list.Add(new BudgetAccount()
                    {
                        BudgetIID = item.BudgetIID,
                        BudgetCellIID = item.BudgetCellIID,
                        Account =item.Account,
                        SubAccount = item.SubAccount,
                        FullAccount = item.FullAccount,
                        Percentages = item.Percentages
                    });
                }
            }
            return list;
        }
        /// <summary>
        /// 需要融合的单元格的个数
        /// </summary>
        /// <param name="budget">预算Budget</param>
        /// <param name="row">几行</param>
        /// <param name="col">几列</param>
        /// <param name="index">第几个标题行</param>
        /// <param name="dollarCols">金额列序数</param>
        private int GetXmlExcelMergeCell(BudgetInfo budget, int row, int col, int index, List<int> dollarCols)
        {
            // Only merge-area rows are merged; every other row gets -1. index picks the title
            // line: 1 is Title2, 2 is Title3, anything else Title1.
            int mergeCellAcross = -1;
            if (budget.Cells[row].CellType == BudgetCellType.MergeArea)
            {
                BudgetColumn colInfo = budget.Columns[col];
                BudgetColumn prevCol = null;
                string header = "";
                if (index == 1)
                {
                    header = colInfo.Title2;
                }
                else if (index == 2)
                {
                    header = colInfo.Title3;
                }
                else
                {
                    header = colInfo.Title1;
                }
                string headerprev = "";
                // Walks left to the nearest visible column. That column's title, without a leading
                // '^', is compared with this column's title.
                int tcol = col - 1;
                while (tcol >= 0)
                {
                    prevCol = budget.Columns[tcol];
                    tcol--;
                    if (prevCol.Visible == 1)
                    {
                        break;
                    }
                }
                if (prevCol != null)
                {
                    if (index == 1)
                    {
                        headerprev = prevCol.Title2;
                    }
                    else if (index == 2)
                    {
                        headerprev = prevCol.Title3;
                    }
                    else
                    {
                        headerprev = prevCol.Title1;
                    }

                    // A leading '^' marks where a new merged group begins. Only the neighbour's
                    // title is stripped, so a column whose own title starts with '^' normally
                    // fails the comparison below and starts its own span.
                    if (headerprev != null && headerprev.StartsWith("^"))
                    {
                        headerprev = headerprev.Substring(1);
                    }
                }

                GetIfHasAccounts(budget, col - 1, col);

                //设置合并行的起始列
                if ((col == 0) || !string.Equals(header, headerprev, StringComparison.OrdinalIgnoreCase))
                {
                    // Scans right from the next column. Hidden columns are counted so they are not
                    // padded, and a '^' title or a different title ends the span. The first
                    // visible DataEntry column met while the row's labels are still missing claims
                    // the three account-label columns for this span and marks them added, so the
                    // caller writes no separate labels.
                    int hideCount = 0;
                    int lastCol = -1;
                    bool hasAccount = false;
                    lastCol = col + 1;
                    for (; lastCol < budget.Columns.Count; lastCol++)
                    {
                        if (budget.Columns[lastCol].Visible != 1)
                        {
                            hideCount++;
                        }
                        else
                        {
                            if (!this.accountLabelAdded && budget.Columns[lastCol].ColumnType == BudgetColumnType.DataEntry)
                            {
                                hasAccount = true;
                                this.accountLabelAdded = true;
                            }
                            string temphead;
                            if (index == 1)
                            {
                                temphead = budget.Columns[lastCol].Title2;
                            }
                            else if (index == 2)
                            {
                                temphead = budget.Columns[lastCol].Title3;
                            }
                            else
                            {
                                temphead = budget.Columns[lastCol].Title1;
                            }

                            if (temphead != null && temphead.StartsWith("^"))
                            {
                                break;
                            }

                            if (!string.Equals(header, temphead, StringComparison.OrdinalIgnoreCase))
                            {
                                if (!hasAccount)
                                {
                                    break;
                                }
                                else
                                {
                                    mergeCellAcross = 3;
                                    break;
                                }
                            }
                        }
                    }

                    // This applies when at least one more visible column shares the title. Padding
                    // is the columns between col and lastCol, minus hidden ones, plus dollar
                    // columns in that range, plus 3 for claimed labels. Example: col 2, columns 3
                    // and 4 visible with the same title, column 5 different, column 4 a dollar
                    // column: 5 - 2 - 1 + 1 - 0 = 3. When no other visible column joins, the
                    // earlier -1 or 3 stays.
                    if (lastCol - hideCount != col + 1)
                    {
                        int dollarColNumberBetween2Cols = this.GetDollarColNumberBetween2Cols(col + 1, lastCol, dollarCols);
                        mergeCellAcross = lastCol - col - 1 + dollarColNumberBetween2Cols - hideCount;
                        if (hasAccount)
                        {
                            mergeCellAcross += 3;
                        }
                    }
                }
                else
                {
                    mergeCellAcross = -999;  //为了判断是否显示，不然一个没有显示出来
                }
            }
            return mergeCellAcross;
        }

        /// <summary>
        /// Returns true when the first column that needs calculation lies after startCol and at or
        /// before lastCol. Only that first such column is tested. It returns false when startCol is
        /// negative or when no column needs calculation.
        /// </summary>
        private bool GetIfHasAccounts(BudgetInfo budget, int startCol, int lastCol)
        {
            bool hasAccounts = false;
            if (startCol >= 0)
            {
                for (int i = 0; i < budget.Columns.Count; i++)
                {
                    if (!hasAccounts && budget.Columns[i].NeedCalcColumn)
                    {
                        hasAccounts = i > startCol && i <= lastCol;
                        break;
                    }
                }
            }
            return hasAccounts;
        }

        /// <summary>
        /// 两列之间有几个金额列
        /// </summary>
        /// <param name="startCol">开始列</param>
        /// <param name="lastCol">结束列</param>
        /// <param name="dollarCols">金额列序数</param>
        /// <returns></returns>
        private int GetDollarColNumberBetween2Cols(int startCol, int lastCol, List<int> dollarCols)
        {
            // Counts dollar column indices in the half-open range [startCol, lastCol). Example:
            // startCol 3, lastCol 6 and dollarCols [1, 3, 5, 6] give 2.
            int cnt = 0;
            for (int i = 0; i < dollarCols.Count; i++)
            {
                if (dollarCols[i] >= startCol && dollarCols[i] < lastCol)
                {
                    cnt++;
                }
            }
            return cnt;
        }

        /// <summary>
        /// 账户号行为空
        /// </summary>
        /// <param name="row">Excel的行</param>
        /// <param name="styleIndex">样式</param>
        private void AddEmptyAccountLabel(Row row, UInt32Value styleIndex)
        {
            // Appends three blank cells in the row's Description style, at most once per row. The
            // flag is set afterwards in every case, so later calls for the same row add nothing.
            if (!this.accountLabelAdded)
            {
                for (int i = 0; i < 3; i++)
                {
                    row.Append(CreateCell("", styleIndex));
                }
            }
            this.accountLabelAdded = true;
        }

        /// <summary>
        /// 添加账户号
        /// </summary>
        /// <param name="row">Excel的行</param>
        /// <param name="val">账户名</param>
        /// <param name="styleIndex">样式</param>
        private void AddLabel(Row row, string val, UInt32Value styleIndex)
        {
            // Does nothing once the labels are marked added, which is why the caller sets the flag
            // only after its three calls. Null or empty text gets style 0 instead of the given
            // style.
            if (!this.accountLabelAdded)
            {
                if (string.IsNullOrEmpty(val))
                {
                    row.Append(CreateCell("", 0));
                }
                else
                {
                    row.Append(CreateCell(val, styleIndex));
                }
            }
        }

        private string GetXmlExcelCellFormat(BudgetInfo budget, int row, int col)
        {
            // Builds a two-section Excel number format. The positive part ends in '_)' to leave a
            // space as wide as ')', and the negative part is wrapped in parentheses. Percent
            // columns add '%'. Formats other than those tested return empty, which means no number
            // format is applied. Example: Digits 2 and Percentage give #,##0.00%_);\(#,##0.00%\);
            // Digits 0 and Whole give #,##0_);\(#,##0\).
            string xmlParam = "";
            BudgetCell cell = budget.Cells[row];
            BudgetColumn column = budget.Columns[col];
            int digits = column.Digits;
            // PercentOfPayroll columns use the percent format whatever their DisplayFormat says.
            // Percentage is tested before Simple, Whole and Currency.
            if (column.ColumnType == BudgetColumnType.PercentOfPayroll
                || column.DisplayFormat == DigitalFormat.Percentage) //边界情况
            {
                // A digit count of zero or less gives no decimal point and no decimal places.
                xmlParam = "#,##0" + ((digits > 0) ? "." : "");
                for (int i = 0; i < digits; i++)
                {
                    xmlParam += "0";
                }
                xmlParam += "%";
                xmlParam = xmlParam + "_);\\(" + xmlParam + "\\)";
            }
            else if (column.DisplayFormat == DigitalFormat.Simple
                || column.DisplayFormat == DigitalFormat.Whole
                || column.DisplayFormat == DigitalFormat.Currency) //边界情况
            {
                xmlParam = "#,##0" + ((digits > 0) ? "." : "");
                for (int i = 0; i < digits; i++)
                {
                    xmlParam += "0";
                }
                xmlParam = xmlParam + "_);\\(" + xmlParam + "\\)";
            }
            return xmlParam;
        }
        private Cell GetXmlExcelCell(BudgetInfo budget, int row, int col, UInt32Value styleIndex, BudgetAccount acc, int index, ref bool isFormula, BudgetCache cache)
        {
            // Picks the text of one cell from the row's cell type and the column type.
            // GenerateCell then adds indentation and chooses the Excel data type.
            BudgetCell cell = budget.Cells[row];
            BudgetColumn column = budget.Columns[col];
            string cellValue = "";
            // Records this row's Description style so that account labels written later in the
            // same row can reuse it.
            if (descriptionStyle != null)
            {
                if (column.ColumnType == BudgetColumnType.Description)
                {
                    descriptionStyle = styleIndex;
                }
            }
            switch (cell.CellType)
            {
                case BudgetCellType.FixedAccounts:
                case BudgetCellType.Accounts:
                case BudgetCellType.AccountSum:
                case BudgetCellType.FixedFomula:
                    switch (column.ColumnType)
                    {
                        case BudgetColumnType.Description:
                            // Multi-row account cells show the description on their first sheet
                            // row only.
                            if (index == 0)
                            {
                                cellValue = cell.Description;
                            }
                            break;
                        case BudgetColumnType.DataEntry:
                        case BudgetColumnType.SubAccount:
                        case BudgetColumnType.LocationID:
                        case BudgetColumnType.DepartmentID:
                            // Reads the stored data entries. FixedAccounts rows look up only this
                            // row's account. Other types look it up too, except FixedFomula, which
                            // adds up every entry of the cell and column.
                            decimal total;
                            total = 0;
                            if (cell.CellType == BudgetCellType.FixedAccounts)
                            {
                                total = GetBudgetFixedValue(budget, cell, column, acc);
                            }
                            else
                            {
                                total = GetBudgetValue(budget, cell, column, acc);
                            }
                            if (column.DisplayFormat == DigitalFormat.Percentage)
                            {
                                // The stored value is a percent number, as summed by the Sum
                                // column; the percentage number format scales it back, so 25 is
                                // written as 0.25 and shows as 25%.
                                cellValue = (total / 100).ToString();
                            }
                            else
                            {
                                cellValue = total.ToString();
                            }
                            break;
                        case BudgetColumnType.Sum:
                            // Row and column are passed 1-based. The selector keeps every data
                            // item for FixedFomula rows; for other rows it keeps only items whose
                            // BudgetDepartment equals this account's FullAccount.
                            decimal res = FI.FIC.Models.FRPT.Budget.BudgetFormula.CalcFormula(budget, row + 1, col + 1, 100, new BudgetCache(), dat =>
                            {
                                if (cell.CellType == BudgetCellType.FixedFomula)
                                {
                                    return dat.BudgetData;
                                }
                                else
                                {
                                    return acc.FullAccount == dat.BudgetDepartment ? dat.BudgetData : 0;
                                }
                            });
                            // A Sum result in a percentage column is divided by 100. Changing
                            // this alters the displayed percentages.
                            if (column.DisplayFormat == DigitalFormat.Percentage)
                            {
                                cellValue = (res / 100).ToString();
                            }
                            else
                            {
                                cellValue = res.ToString();
                            }
                            break;
                        case BudgetColumnType.Formula:
                        case BudgetColumnType.PercentOfPayroll:
                            // Shares the export-wide cache with every other Formula and
                            // PercentOfPayroll cell, unlike the Sum branch.
                            decimal a = FI.FIC.Models.FRPT.Budget.BudgetFormula.CalcFormula(budget, row + 1, col + 1, 100, cache);
                            if (column.ColumnType == BudgetColumnType.PercentOfPayroll)
                            {
                                cellValue = a.ToString();
                            }
                            else
                            {
                                cellValue = a.ToString();
                            }
                            break;
                        case BudgetColumnType.InputText:
                            cellValue = cell.EnterText;
                            break;
                        default:
                            break;
                    }
                    break;
                case BudgetCellType.Formula:
                    // Formula rows carry no value here. With UseABS equal to 0 they flag the whole
                    // sheet row to be dropped by the caller.
                    if (budget.UseABS == 0)
                    {
                        isFormula = true;
                    }
                    break;
                case BudgetCellType.Description:
                    if (column.ColumnType == BudgetColumnType.Description)
                    {
                        cellValue = cell.Description;
                    }
                    break;
                case BudgetCellType.MergeArea:
                    // index picks the title line as in GetXmlExcelMergeCell, and the leading '^'
                    // group marker is removed before display.
                    if (index == 1)
                    {
                        cellValue = column.Title2;
                    }
                    else if (index == 2)
                    {
                        cellValue = column.Title3;
                    }
                    else
                    {
                        cellValue = column.Title1;
                    }

                    if (!string.IsNullOrEmpty(cellValue) && cellValue.StartsWith("^"))
                    {
                        cellValue = cellValue.Substring(1);
                    }
                    break;
                default:
                    break;
            }
            return GenerateCell(styleIndex, cell, column, ref cellValue);
        }

        private Cell GenerateCell(UInt32Value styleIndex, BudgetCell r, BudgetColumn c, ref string cellValue)
        {
            // Description text is indented by one space per two Indent units, rounding up. Indent
            // 3 runs the loop at 0 and 2 and gives two spaces; Indent 0 gives none.
            if (c.ColumnType == BudgetColumnType.Description)
            {
                string preFix = "";
                for (int i = 0; i < r.Indent; i += 2)
                {
                    preFix += " ";
                }
                cellValue = preFix + cellValue;
            }
            // Numeric row types are typed Number, except in Description and InputText columns;
            // everything else stays String. Example: an Accounts row's DataEntry cell is Number, a
            // Description row's cells are String.
            var type = CellValues.String;
            if (r.CellType == BudgetCellType.FixedAccounts
                || r.CellType == BudgetCellType.Accounts
                || r.CellType == BudgetCellType.AccountSum
                || r.CellType == BudgetCellType.Formula
                || r.CellType == BudgetCellType.FixedFomula
                )
            {
                if (c.ColumnType != BudgetColumnType.Description && c.ColumnType != BudgetColumnType.InputText)
                {
                    type = CellValues.Number;
                }
            }
            return CreateCell(cellValue, styleIndex, type);
        }

        /// <summary>
        /// 获取固定金额的数据
        /// </summary>
        private decimal GetBudgetFixedValue(BudgetInfo budget, BudgetCell cell, BudgetColumn column, BudgetAccount account)
        {
            // CacheNumberDataEntrys maps a key built from the cell and column IIDs to values by
            // FullAccount. A null cache or a missing key gives 0.
            decimal total = 0;
            if (budget.CacheNumberDataEntrys != null)
            {
                long key = BudgetFormula.GetHashKey(cell.IID, column.IID);
                Dictionary<string, decimal> cacheValue;
                if (budget.CacheNumberDataEntrys.TryGetValue(key, out cacheValue))
                {
                    string fa = account.FullAccount;
                    // A FullAccount missing from the cached values yields 0, as in GetBudgetValue.
                    if (cacheValue.ContainsKey(fa))
                    {
                        total += cacheValue[fa];
                    }
                }
            }
            return total;
        }

        /// <summary>
        /// 获取账户或部门的金额
        /// </summary>
        /// <param name="cell">行</param>
        /// <param name="column">列</param>
        /// <param name="account">科目号</param>
        /// <returns></returns>
        private decimal GetBudgetValue(BudgetInfo budget, BudgetCell cell, BudgetColumn column, BudgetAccount account)
        {
            // Same lookup as GetBudgetFixedValue, except that FixedFomula rows add up all values
            // of the cell and column. Example: entries {A: 10, B: 5} give 15 for a FixedFomula
            // row, and 10 for an Accounts row whose FullAccount is A.
            decimal total = 0;
            if (budget.CacheNumberDataEntrys != null)
            {
                long key = BudgetFormula.GetHashKey(cell.IID, column.IID);
                Dictionary<string, decimal> cacheValue;
                if (budget.CacheNumberDataEntrys.TryGetValue(key, out cacheValue))
                {
                    if (cell.CellType == BudgetCellType.FixedFomula)
                    {
                        foreach (KeyValuePair<string, decimal> kv in cacheValue)
                        {
                            total += kv.Value;
                        }
                    }
                    else
                    {
                        string fa = account.FullAccount;
                        if (cacheValue.ContainsKey(fa))
                        {
                            total += cacheValue[fa];
                        }
                    }
                }
            }
            return total;
        }

        /// <summary>
        /// 按科目设置的百分比计算值
        /// </summary>
        /// <param name="val">计算值</param>
        /// <param name="percent">科目设置的百分比</param>
        /// <returns></returns>
        private decimal GetPercentagedValue(decimal val, string percent)
        {
            // Scales val by a percent held as text: 200 with "25" gives 200 * 25 / 100 = 50. Null
            // or unparsable text gives 0, and parsing follows the current culture.
            if (percent == null)
            {
                return 0;
            }
            decimal per;
            if (!decimal.TryParse(percent, out per))
            {
                return 0;
            }
            return val * per / 100;
        }

        /// <summary>
        /// 账户号样式
        /// </summary>
        /// <param name="styleSheet">分格</param>
        /// <param name="underline">下划线</param>
        /// <param name="align">方式</param>
        /// <returns></returns>
        private UInt32Value GetAccountStyle(Stylesheet styleSheet, UnderlineType underline, string align)
        {
            // Without a stylesheet, style 0 is returned and nothing is cached.
            if (styleSheet == null)
            {
                return 0;
            }
            UInt32Value index = 0;
            // The key holds only the underline type. align shapes only the format built on the
            // first request for that underline.
            string key = "CellStyle_Accounts_" + underline.ToString();
            if (_Styles.ContainsKey(key))
            {
                index = _Styles[key];
            }
            else
            {
                CellFormat cellFormat = new CellFormat();

                HorizontalAlignmentValues horizontalAlignmentValues = HorizontalAlignmentValues.Left;
                align = align.ToUpper();
                if (align == "LEFT")
                {
                    horizontalAlignmentValues = HorizontalAlignmentValues.Left;
                }
                if (align == "CENTER")
                {
                    horizontalAlignmentValues = HorizontalAlignmentValues.Center;
                }
                if (align == "RIGHT")
                {
                    horizontalAlignmentValues = HorizontalAlignmentValues.Right;
                }
                cellFormat.Append(new Alignment() { WrapText = BooleanValue.FromBoolean(true), Vertical = VerticalAlignmentValues.Center, Horizontal = horizontalAlignmentValues });
                cellFormat.ApplyAlignment = BooleanValue.FromBoolean(true);

                Font font = new Font();
                FontName fontName = new FontName() { Val = "Arial" };
                FontSize fontSize = new FontSize() { Val = 12 };
                FontFamilyNumbering fontFamilyNumbering = new FontFamilyNumbering() { Val = 2 };
                font.Append(fontSize);
                font.Append(fontName);
                font.Append(fontFamilyNumbering);
                if (styleSheet.Fonts == null)
                {
                    styleSheet.Fonts = new Fonts();
                }
                styleSheet.Fonts.Append(font);
                // New fonts, borders and formats are appended and referenced by the collection's
                // Count read before incrementing it. That value is the zero-based position of the
                // new element only while Count equals the number of children, which
                // GenerateWorkbookStylesPart1Content sets up and every append here keeps.
                UInt32Value fontIndex = styleSheet.Fonts.Count;
                cellFormat.FontId = fontIndex;
                styleSheet.Fonts.Count++;
                cellFormat.ApplyFont = BooleanValue.FromBoolean(true);

                Border border = new Border();

                // A double underline becomes a double bottom border and a single one a thin
                // border; any other value leaves the border empty.
                if (underline == UnderlineType.Double)
                {
                    BottomBorder bottomBorder = new BottomBorder { Style = BorderStyleValues.Double };
                    border.Append(bottomBorder);
                }
                if (underline == UnderlineType.Single)
                {
                    BottomBorder bottomBorder = new BottomBorder { Style = BorderStyleValues.Thin };
                    border.Append(bottomBorder);
                }

                if (styleSheet.Borders == null)
                {
                    styleSheet.Borders = new Borders();
                }
                styleSheet.Borders.Append(border);
                UInt32Value borderIndex = styleSheet.Borders.Count;
                cellFormat.BorderId = borderIndex;
                styleSheet.Borders.Count++;
                cellFormat.ApplyBorder = BooleanValue.FromBoolean(true);
                cellFormat.ApplyProtection = BooleanValue.FromBoolean(false);

                styleSheet.CellFormats.Append(cellFormat);
                // The same Count-as-index rule gives the CellFormat index that cells reference
                // through StyleIndex.
                UInt32Value cellFormatsIndex = styleSheet.CellFormats.Count;
                _Styles.Add(key, cellFormatsIndex);
                styleSheet.CellFormats.Count++;
                index = cellFormatsIndex;
            }
            return index;
        }

        /// <summary>
        /// 预算报表表头的样式
        /// </summary>
        /// <param name="styleSheet">格式</param>
        /// <param name="align">对齐方式</param>
        /// <returns></returns>
        private UInt32Value GetXmlExcelBudgetHeaderStyle(Stylesheet styleSheet, string align)
        {
            if (styleSheet == null)
            {
                return 0;
            }
            // Cached by alignment alone. The format has no border and no bold, with Arial 12 like
            // the body cells.
            UInt32Value index = 0;
            string key = "HeaderStyle_" + align;//设置唯一标识
            if (_Styles.ContainsKey(key))
            {
                index = _Styles[key];
            }
            else
            {//一次生成，其实到最后_Styles列表的格式会越来越多，造成读写速度变慢（读写缓存区中的信息）
                CellFormat cellFormat = new CellFormat();
                HorizontalAlignmentValues horizontalAlignmentValues = HorizontalAlignmentValues.Left;
                align = align.ToUpper();
                if (align == "LEFT")
                {
                    horizontalAlignmentValues = HorizontalAlignmentValues.Left;
                }
                if (align == "CENTER")
                {
                    horizontalAlignmentValues = HorizontalAlignmentValues.Center;
                }
                if (align == "RIGHT")
                {
                    horizontalAlignmentValues = HorizontalAlignmentValues.Right;
                }
                Alignment alignment = new Alignment() { WrapText = BooleanValue.FromBoolean(true), Vertical = VerticalAlignmentValues.Center, Horizontal = horizontalAlignmentValues };
                cellFormat.Append(alignment);
                cellFormat.ApplyAlignment = BooleanValue.FromBoolean(true);
                Font font = new Font();
                FontName fontName = new FontName() { Val = "Arial" };
                FontSize fontSize = new FontSize() { Val = 12 };
                FontFamilyNumbering fontFamilyNumbering = new FontFamilyNumbering() { Val = 2 };
                font.Append(fontSize);
                font.Append(fontName);
                font.Append(fontFamilyNumbering);
                if (styleSheet.Fonts == null)
                {
                    styleSheet.Fonts = new Fonts();
                }
                styleSheet.Fonts.Append(font);
                UInt32Value fontIndex = styleSheet.Fonts.Count;
                cellFormat.FontId = fontIndex;
                styleSheet.Fonts.Count++;
                cellFormat.ApplyFont = BooleanValue.FromBoolean(true);
                styleSheet.CellFormats.Append(cellFormat);
                UInt32Value cellFormatsIndex = styleSheet.CellFormats.Count;
                _Styles.Add(key, cellFormatsIndex);
                styleSheet.CellFormats.Count++;
                index = cellFormatsIndex;
            }
            return index;
        }

        /// <summary>
        /// 货币符号的格式
        /// </summary>
        /// <param name="styleSheet"></param>
        /// <param name="budget"></param>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <returns></returns>
        private UInt32Value GetXmlExcelDollarStyle(Stylesheet styleSheet, BudgetInfo budget, int row, int col)
        {
            BudgetCell cell = budget.Cells[row];

            // Keyed by the row's bold and underline; the symbol is always centered, whatever the
            // value cell's alignment. The cache is checked before the stylesheet, so a cached
            // index is returned even when the stylesheet is null.
            string key = cell.Bold.ToString() + "," + cell.UnderLine.ToString();
            UInt32Value index;
            if (_CellDollarStyles.ContainsKey(key))
            {
                if (_CellDollarStyles.TryGetValue(key, out index))
                {
                    return index;
                }
            }

            if (styleSheet == null)
            {
                return 0;
            }
            CellFormat cellFormat = new CellFormat();

            Alignment alignment = new Alignment { Horizontal = HorizontalAlignmentValues.Center, Vertical = VerticalAlignmentValues.Center, WrapText = true };
            cellFormat.Append(alignment);
            cellFormat.ApplyAlignment = BooleanValue.FromBoolean(true);

            Font font = new Font();
            Bold bold = new Bold();
            FontSize fontSize = new FontSize { Val = 12 };
            FontName fontName = new FontName() { Val = "Arial" };
            FontFamilyNumbering fontFamilyNumbering = new FontFamilyNumbering { Val = 2 };
            // Bold == 1 adds a bold element; any other value leaves the font regular.
            if (cell.Bold == 1)
            {
                font.Append(bold);
            }
            font.Append(fontSize);
            font.Append(fontName);
            font.Append(fontFamilyNumbering);
            if (styleSheet.Fonts == null)
            {
                styleSheet.Fonts = new Fonts();
            }
            styleSheet.Fonts.Append(font);
            UInt32Value fontIndex = styleSheet.Fonts.Count;
            cellFormat.FontId = fontIndex;
            styleSheet.Fonts.Count++;
            cellFormat.ApplyFont = BooleanValue.FromBoolean(true);

            Border border = new Border();

            if (cell.UnderLine == UnderlineType.Double)
            {
                BottomBorder bottomBorder = new BottomBorder { Style = BorderStyleValues.Double };
                border.Append(bottomBorder);
            }
            else if (cell.UnderLine == UnderlineType.Single)
            {
                BottomBorder bottomBorder = new BottomBorder { Style = BorderStyleValues.Thin };
                border.Append(bottomBorder);
            }

            if (styleSheet.Borders == null)
            {
                styleSheet.Borders = new Borders();
            }
            styleSheet.Borders.Append(border);
            UInt32Value borderIndex = styleSheet.Borders.Count;
            cellFormat.BorderId = borderIndex;
            styleSheet.Borders.Count++;
            cellFormat.ApplyBorder = BooleanValue.FromBoolean(true);
            cellFormat.ApplyProtection = BooleanValue.FromBoolean(false);

            styleSheet.CellFormats.Append(cellFormat);
            UInt32Value cellFormatsIndex = styleSheet.CellFormats.Count;
            _CellDollarStyles.Add(key, cellFormatsIndex);
            styleSheet.CellFormats.Count++;
            return cellFormatsIndex;
        }

        private UInt32Value GetXmlExcelCellStyle(Stylesheet styleSheet, BudgetInfo budget, int row, int col, int mergeAcross)
        {
            BudgetCell cell = budget.Cells[row];
            BudgetColumn column = budget.Columns[col];
            // The key combines the number format code, an alignment word, bold and underline. The
            // alignment written into the format itself is Left for merge-area rows and Description
            // columns, and Right otherwise.
            string xmlParam = this.GetXmlExcelCellFormat(budget, row, col);
            string alignValue;
            if (cell.CellType == BudgetCellType.MergeArea)
            {
                alignValue = "Center";
            }
            else
            {
                alignValue = column.ColumnType == BudgetColumnType.Description || column.ColumnType == BudgetColumnType.InputText
                    ? "Left" : "Right";
            }
            string key = xmlParam + "," + alignValue + "," + cell.Bold.ToString()
                + "," + cell.UnderLine.ToString();
            UInt32Value index;
            if (_CellStyles.ContainsKey(key) && _CellStyles.TryGetValue(key, out index))
            {
                return index;
            }

            if (styleSheet == null)
            {
                return 0;
            }
            CellFormat cellFormat = new CellFormat();
            // An empty format code leaves the default number format. Otherwise a new custom
            // numbering format entry is appended for this style.
            if (!string.IsNullOrEmpty(xmlParam))
            {
                cellFormat.NumberFormatId = this.CreateFormatId(xmlParam, styleSheet.NumberingFormats);
                cellFormat.ApplyNumberFormat = BooleanValue.FromBoolean(true);
            }
            HorizontalAlignmentValues horizontalAlignmentValues = HorizontalAlignmentValues.Left;
            if (cell.CellType == BudgetCellType.MergeArea)
            {
                horizontalAlignmentValues = HorizontalAlignmentValues.Left;
            }
            else if (column.ColumnType == BudgetColumnType.Description)
            {
                horizontalAlignmentValues = HorizontalAlignmentValues.Left;
            }
            else
            {
                horizontalAlignmentValues = HorizontalAlignmentValues.Right;
            }
            Alignment alignment = new Alignment() { WrapText = BooleanValue.FromBoolean(true), Vertical = VerticalAlignmentValues.Center, Horizontal = horizontalAlignmentValues };
            cellFormat.Append(alignment);
            cellFormat.ApplyAlignment = BooleanValue.FromBoolean(true);
            Font font = new Font();
            Bold bold = new Bold();
            FontName fontName = new FontName() { Val = "Arial" };
            FontSize fontSize = new FontSize() { Val = 12 };
            FontFamilyNumbering fontFamilyNumbering = new FontFamilyNumbering() { Val = 2 };
            if (cell.Bold == 1)
            {
                font.Append(bold);
            }
            font.Append(fontSize);
            font.Append(fontName);
            font.Append(fontFamilyNumbering);
            if (styleSheet.Fonts == null)
            {
                styleSheet.Fonts = new Fonts();
            }
            styleSheet.Fonts.Append(font);
            UInt32Value fontIndex = styleSheet.Fonts.Count;
            cellFormat.FontId = fontIndex;
            styleSheet.Fonts.Count++;
            cellFormat.ApplyFont = BooleanValue.FromBoolean(true);

            Border border = new Border();

            if (cell.UnderLine == UnderlineType.Double)
            {
                BottomBorder bottomBorder = new BottomBorder { Style = BorderStyleValues.Double };
                border.Append(bottomBorder);
            }
            else if (cell.UnderLine == UnderlineType.Single)
            {
                BottomBorder bottomBorder = new BottomBorder { Style = BorderStyleValues.Thin };
                border.Append(bottomBorder);
            }
            if (styleSheet.Borders == null)
            {
                styleSheet.Borders = new Borders();
            }
            styleSheet.Borders.Append(border);
            UInt32Value borderIndex = styleSheet.Borders.Count;
            cellFormat.BorderId = borderIndex;
            styleSheet.Borders.Count++;
            cellFormat.ApplyBorder = BooleanValue.FromBoolean(true);
            cellFormat.ApplyProtection = BooleanValue.FromBoolean(false);

            styleSheet.CellFormats.Append(cellFormat);
            UInt32Value cellFormatsIndex = styleSheet.CellFormats.Count;
            this._CellStyles.Add(key, cellFormatsIndex);
            styleSheet.CellFormats.Count++;
            return cellFormatsIndex;
        }

        /// <summary>
        /// 创建格式
        /// </summary>
        /// <param name="formatCode">格式字符串</param>
        /// <param name="numberingFormats">自定义格式集合</param>
        /// <returns></returns>
        private UInt32Value CreateFormatId(string formatCode, NumberingFormats numberingFormats)
        {
            // The new entry is appended before it has an id, so GetMaxFormatId skips it and
            // returns the highest existing id. The first call gives 176 and each later one the
            // maximum plus one (177, 178, ...), clear of the built-in format ids below 164.
            NumberingFormat numberingFormat = numberingFormats.AppendChild(new NumberingFormat());
            // Kept equal to the number of custom formats in the collection.
            numberingFormats.Count++;

            numberingFormat.FormatCode = formatCode;
            numberingFormat.NumberFormatId = this.GetMaxFormatId(numberingFormats);//先获取最大的
            if (numberingFormat.NumberFormatId == 0)
            {
                numberingFormat.NumberFormatId = 176;
            }
            else
            {
                numberingFormat.NumberFormatId++;
            }
            return numberingFormat.NumberFormatId;
        }

        /// <summary>
        /// 从集合中获取格式号
        /// </summary>
        /// <param name="numberingFormats"></param>
        /// <returns></returns>
        private UInt32Value GetMaxFormatId(NumberingFormats numberingFormats)
        {
            // Returns 0 when no entry has an id yet.
            UInt32Value loc = 0;
            foreach (OpenXmlElement item in numberingFormats.ChildElements)
            {
                NumberingFormat numberingFormat = (NumberingFormat)item;
                if (numberingFormat.NumberFormatId != null && numberingFormat.NumberFormatId.HasValue && numberingFormat.NumberFormatId > loc)
                    loc = numberingFormat.NumberFormatId;
            }
            return loc;
        }

        /// <summary>
        /// 创建格式集合
        /// </summary>
        /// <param name="document"></param>
        /// <param name="sheetName"></param>
        private void CreateParts(SpreadsheetDocument document, string sheetName)
        {
            // The worksheet part must get relationship id rId1, because the Sheet entry written
            // into the workbook refers to it by that id. The styles part's rId3 is not referenced
            // anywhere else in this code.
            WorkbookPart workbookPart1 = document.AddWorkbookPart();
            GenerateWorkbookPart1Content(workbookPart1, sheetName);

            WorkbookStylesPart workbookStylesPart1 = workbookPart1.AddNewPart<WorkbookStylesPart>("rId3");
            GenerateWorkbookStylesPart1Content(workbookStylesPart1);

            WorksheetPart worksheetPart1 = workbookPart1.AddNewPart<WorksheetPart>("rId1");
            GenerateWorksheetPart1Content(worksheetPart1);

            // Author and last-modified-by are fixed strings; both timestamps use the local clock
            // at export time.
            SetPackageProperties(document, "DORBERIA", "DORBERIA");
        }

        /// <summary>
        /// xml格式
        /// </summary>
        /// <param name="workbookPart1"></param>
        /// <param name="sheetName">工作表名称</param>
        private void GenerateWorkbookPart1Content(WorkbookPart workbookPart1, string sheetName)
        {
            // One sheet with SheetId 1, linked to the worksheet part through rId1; the version,
            // window and calculation values are fixed.
            Workbook workbook1 = new Workbook();
            workbook1.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
            FileVersion fileVersion1 = new FileVersion() { ApplicationName = "xl", LastEdited = "4", LowestEdited = "4", BuildVersion = "4505" };
            WorkbookProperties workbookProperties1 = new WorkbookProperties() { DefaultThemeVersion = (UInt32Value)124226U };

            BookViews bookViews1 = new BookViews();
            WorkbookView workbookView1 = new WorkbookView() { XWindow = 120, YWindow = 120, WindowWidth = (UInt32Value)21495U, WindowHeight = (UInt32Value)9570U };

            bookViews1.Append(workbookView1);

            Sheets sheets1 = new Sheets();
            Sheet sheet1 = new Sheet() { Name = sheetName, SheetId = (UInt32Value)1U, Id = "rId1" };

            sheets1.Append(sheet1);
            CalculationProperties calculationProperties1 = new CalculationProperties() { CalculationId = (UInt32Value)125725U };
            FileRecoveryProperties fileRecoveryProperties1 = new FileRecoveryProperties() { RepairLoad = true };

            workbook1.Append(fileVersion1);
            workbook1.Append(workbookProperties1);
            workbook1.Append(bookViews1);
            workbook1.Append(sheets1);
            workbook1.Append(calculationProperties1);
            workbook1.Append(fileRecoveryProperties1);

            workbookPart1.Workbook = workbook1;
        }

        /// <summary>
        /// styles.xml 解决中文在老版本中的兼容性问题
        /// </summary>
        /// <param name="workbookStylesPart1">单元格格式</param>
        private void GenerateWorkbookStylesPart1Content(WorkbookStylesPart workbookStylesPart1)
        {
            // Builds the base stylesheet whose counts the style helpers rely on. Fonts 0 to 3:
            // Arial 10, Arial 12, bold black Arial 10, Arial 10. Fills 0 to 2: none, gray125,
            // solid gray. Borders 0 and 1: none and thin on all sides. Formats 0 to 3: default,
            // Arial 12 centered, Arial 10 centered, and bold with gray fill and thin border,
            // centered.
            Stylesheet stylesheet1 = new Stylesheet();

            Font font11 = new Font();         //字体，基础
            FontSize fontSize11 = new FontSize() { Val = 10D };
            FontName fontName11 = new FontName() { Val = "Arial" };//经典字体
            FontFamilyNumbering fontFamilyNumbering11 = new FontFamilyNumbering() { Val = 2 };

            font11.Append(fontSize11);
            font11.Append(fontName11);
            font11.Append(fontFamilyNumbering11);

            if (stylesheet1.Fonts == null)   //在Excel格式中的作用
            {
                // Set to 4 up front to match the four fonts appended below, so the first font
                // added later gets index 4.
                stylesheet1.Fonts = new Fonts() { Count = (UInt32Value)4U };
            }

            stylesheet1.Fonts.Append(font11); //在Excel格式中的作用

            //字体定义
            Font font12 = new Font();
            FontSize fontSize12 = new FontSize() { Val = 12D };
            FontName fontName12 = new FontName() { Val = "Arial" };
            FontFamilyNumbering fontFamilyNumbering12 = new FontFamilyNumbering() { Val = 2 };

            font12.Append(fontSize12);
            font12.Append(fontName12);
            font12.Append(fontFamilyNumbering12);

            stylesheet1.Fonts.Append(font12);

            //字体定义
            Font font13 = new Font();
            Bold bold = new Bold();
            Color color13 = new Color() { Rgb = new HexBinaryValue() { Value = "FF000000" } };//颜色黑色
            FontSize fontSize13 = new FontSize() { Val = 10D };
            FontName fontName13 = new FontName() { Val = "Arial" };
            FontFamilyNumbering fontFamilyNumbering13 = new FontFamilyNumbering() { Val = 2 };

            font13.Append(bold);
            font13.Append(fontSize13);
            font13.Append(color13);
            font13.Append(fontName13);
            font13.Append(fontFamilyNumbering13);

            stylesheet1.Fonts.Append(font13);

            //字体定义
            Font font14 = new Font();
            FontSize fontSize14 = new FontSize() { Val = 10D };
            FontName fontName14 = new FontName() { Val = "Arial" };
            FontFamilyNumbering fontFamilyNumbering14 = new FontFamilyNumbering() { Val = 2 };

            font14.Append(fontSize14);
            font14.Append(fontName14);
            font14.Append(fontFamilyNumbering14);

            stylesheet1.Fonts.Append(font14);

            Fill fill11 = new Fill();  //填充

            PatternFill patternFill11 = new PatternFill() { PatternType = PatternValues.None };

            fill11.Append(patternFill11);

            // Count 3 matches the three fills below. The first two are the none and gray125
            // patterns that spreadsheet readers expect at positions 0 and 1.
            stylesheet1.Fills = new Fills() { Count = (UInt32Value)3U };
            stylesheet1.Fills.Append(fill11); //填充 在Excel格式中的作用

            Fill fill12 = new Fill();

            PatternFill patternFill12 = new PatternFill() { PatternType = PatternValues.Gray125 };

            fill12.Append(patternFill12);

            stylesheet1.Fills.Append(fill12);

            Fill fill13 = new Fill();

            PatternFill patternFill13 = new PatternFill() { PatternType = PatternValues.Solid };
            ForegroundColor foregroundColor13 = new ForegroundColor() { Rgb = new HexBinaryValue() { Value = "FF808080" } };//颜色灰色

            patternFill13.Append(foregroundColor13);

            fill13.Append(patternFill13);

            stylesheet1.Fills.Append(fill13);

            Border border11 = new Border();
            LeftBorder leftBorder11 = new LeftBorder();
            RightBorder rightBorder11 = new RightBorder();
            TopBorder topBorder11 = new TopBorder();
            BottomBorder bottomBorder11 = new BottomBorder();
            DiagonalBorder diagonalBorder11 = new DiagonalBorder();

            border11.Append(leftBorder11);
            border11.Append(rightBorder11);
            border11.Append(topBorder11);
            border11.Append(bottomBorder11);
            border11.Append(diagonalBorder11);

            if (stylesheet1.Borders == null)
            {
                // Count 2 matches the empty border and the thin all-sides border appended here.
                stylesheet1.Borders = new Borders() { Count = (UInt32Value)2U };  //边界 在Excel格式中的作用
            }

            stylesheet1.Borders.Append(border11); //边界 在Excel格式中的作用

            Border border12 = new Border();

            LeftBorder leftBorder12 = new LeftBorder() { Style = BorderStyleValues.Thin };
            RightBorder rightBorder12 = new RightBorder() { Style = BorderStyleValues.Thin };
            TopBorder topBorder12 = new TopBorder() { Style = BorderStyleValues.Thin };
            BottomBorder bottomBorder12 = new BottomBorder() { Style = BorderStyleValues.Thin };
            DiagonalBorder diagonalBorder12 = new DiagonalBorder();

            border12.Append(leftBorder12);
            border12.Append(rightBorder12);
            border12.Append(topBorder12);
            border12.Append(bottomBorder12);
            border12.Append(diagonalBorder12);

            stylesheet1.Borders.Append(border12);

            //在下面区域添加自定义格式和单元格索引
            stylesheet1.NumberingFormats = new NumberingFormats() { Count = (UInt32Value)0U };//自定义格式 在Excel格式中的作用

            // Starts empty; CreateFormatId adds custom formats as styles are requested. The cell
            // format Count of 4 matches the four formats below.
            stylesheet1.CellFormats = new CellFormats() { Count = (UInt32Value)4U };  //单元格索引 在Excel格式中的作用

            // Format 0 is the default style, used by every cell whose StyleIndex is 0, such as
            // empty label cells.
            CellFormat cellFormat11 = new CellFormat() { NumberFormatId = (UInt32Value)0U, FontId = (UInt32Value)0U, FillId = (UInt32Value)0U, BorderId = (UInt32Value)0U, ApplyNumberFormat = false, ApplyFont = false, ApplyFill = false, ApplyBorder = false, ApplyAlignment = false };//设置样式和边界

            stylesheet1.CellFormats.Append(cellFormat11); //单元格索引 在Excel格式中的作用

            CellFormat cellFormat12 = new CellFormat() { NumberFormatId = (UInt32Value)0U, FontId = (UInt32Value)1U, FillId = (UInt32Value)0U, BorderId = (UInt32Value)0U, ApplyNumberFormat = false, ApplyFont = true, ApplyFill = false, ApplyBorder = false, ApplyAlignment = true };//设置文本格式

            Alignment alignment12 = new Alignment() { Horizontal = HorizontalAlignmentValues.Center, Vertical = VerticalAlignmentValues.Center, WrapText = true };//设置垂直 水平方向 换行
            cellFormat12.Append(alignment12);
            stylesheet1.CellFormats.Append(cellFormat12);

            CellFormat cellFormat13 = new CellFormat() { NumberFormatId = (UInt32Value)0U, FontId = (UInt32Value)3U, FillId = (UInt32Value)0U, BorderId = (UInt32Value)0U, ApplyNumberFormat = false, ApplyFont = true, ApplyFill = false, ApplyBorder = false, ApplyAlignment = true };
            Alignment alignment13 = new Alignment() { Horizontal = HorizontalAlignmentValues.Center, Vertical = VerticalAlignmentValues.Center, WrapText = true };
            cellFormat13.Append(alignment13);
            stylesheet1.CellFormats.Append(cellFormat13);

            CellFormat cellFormat14 = new CellFormat() { NumberFormatId = (UInt32Value)0U, FontId = (UInt32Value)2U, FillId = (UInt32Value)2U, BorderId = (UInt32Value)1U, ApplyNumberFormat = false, ApplyFont = true, ApplyFill = true, ApplyBorder = true, ApplyAlignment = true };
            Alignment alignment14 = new Alignment() { Horizontal = HorizontalAlignmentValues.Center, Vertical = VerticalAlignmentValues.Center, WrapText = true };
            cellFormat14.Append(alignment14);
            stylesheet1.CellFormats.Append(cellFormat14);

            workbookStylesPart1.Stylesheet = stylesheet1;
        }

        /// <summary>
        /// sheet1.xml
        /// </summary>
        /// <param name="worksheetPart1"></param>
        private void GenerateWorksheetPart1Content(WorksheetPart worksheetPart1)
        {
            // Gridlines are hidden, A1 is selected and the default row height is 15. These
            // elements come first, so the columns and sheet data appended later follow them in
            // schema order.
            Worksheet worksheet1 = new Worksheet();
            worksheet1.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");

            SheetViews sheetViews1 = new SheetViews();
            SheetView sheetView1 = new SheetView() { ShowGridLines = false, TabSelected = true, WorkbookViewId = (UInt32Value)0U };
            Selection selection1 = new Selection() { ActiveCell = "A1", SequenceOfReferences = new ListValue<StringValue>() { InnerText = "A1" } };

            sheetView1.Append(selection1);

            sheetViews1.Append(sheetView1);

            SheetFormatProperties sheetFormatProperties1 = new SheetFormatProperties() { DefaultRowHeight = 15D, CustomHeight = false };

            worksheet1.Append(sheetViews1);
            worksheet1.Append(sheetFormatProperties1);

            worksheetPart1.Worksheet = worksheet1;
        }

        /// <summary>
        /// 设置Excle信息
        /// </summary>
        /// <param name="document"></param>
        /// <param name="author">作者</param>
        /// <param name="lastAuthor">最后修改人</param>
        private void SetPackageProperties(OpenXmlPackage document, string author, string lastAuthor)
        {
            document.PackageProperties.Creator = author;
            document.PackageProperties.Created = DateTime.Now;
            document.PackageProperties.Modified = DateTime.Now;
            document.PackageProperties.LastModifiedBy = lastAuthor;
        }

        /// <summary>
        /// 生成Columns格式
        /// </summary>
        /// <param name="budget">预算Budget</param>
        /// <param name="dollarCols">金额列序数</param>
        /// <returns></returns>
        private Columns GenerateColumns(BudgetInfo budget, List<int> dollarCols)
        {
            // True when any visible row is account-based; only then are the three label columns
            // declared.
            bool formulaOrNoneCell = false;
            foreach (BudgetCell cell in displayRows)
            {
                if (cell.CellType == BudgetCellType.FixedAccounts
                    || cell.CellType == BudgetCellType.Accounts
                    || cell.CellType == BudgetCellType.AccountSum)
                {
                    formulaOrNoneCell = true;
                }
            }

            Columns columns = new Columns();
            Column column2 = null;
            uint key = 0;
            // Width scale factor. A budget width is multiplied by 0.8 and this factor, so a width
            // of 100 becomes 15.234375. Label columns get 70, 40 and 40 times the factor (about
            // 13.3, 7.6 and 7.6), and symbol columns 30 times (about 5.7).
            double minWidth = 0.1904296875;
            // Reused here as a flag so the label columns are declared only once, before the first
            // visible column that needs calculation. GetXmlExcelFile resets it for each body row
            // afterwards.
            this.accountLabelAdded = false;
            for (int i = 0; i < budget.Columns.Count; i++)
            {
                if (budget.Columns[i].Visible == 1)
                {
                    if (formulaOrNoneCell && !this.accountLabelAdded && budget.Columns[i].NeedCalcColumn)
                    {
                        // key is the 1-based sheet column, and each Column covers exactly one
                        // column. The order here (labels, then symbol, then value) must match the
                        // order in which GetXmlExcelFile appends cells.
                        key++;
                        column2 = new Column { Min = key, Max = key, Width = 70 * minWidth, CustomWidth = true, BestFit = true };
                        columns.Append(column2);
                        key++;
                        column2 = new Column { Min = key, Max = key, Width = 40 * minWidth, CustomWidth = true, BestFit = true };
                        columns.Append(column2);
                        key++;
                        column2 = new Column { Min = key, Max = key, Width = 40 * minWidth, CustomWidth = true, BestFit = true };
                        columns.Append(column2);
                        this.accountLabelAdded = true;
                    }

                    //修改导出报表时哪些单元格要打上美元符号$
                    if (this.IsDollarColumn(i, dollarCols))
                    {
                        key++;
                        column2 = new Column { Min = key, Max = key, Width = 30 * minWidth, CustomWidth = true, BestFit = true };
                        columns.Append(column2);
                    }

                    key++;
                    column2 = new Column { Min = key, Max = key, Width = budget.Columns[i].Width * 0.8 * minWidth, CustomWidth = true, BestFit = true };
                    columns.Append(column2);
                }
            }

            return columns;
        }

        /// <param name="value">报表名</param>
        /// <param name="rowIndex">第几行</param>
        /// <param name="colNumber">总列数</param>
        /// <param name="styleIndex">样式</param>
        /// <param name="mergeCells">需要融合的单元格</param>
        private Row GetXmlExcelReportHeader(string value, uint rowIndex, int colNumber, UInt32Value styleIndex, MergeCells mergeCells)
        {
            // Writes the text in the first cell and colNumber - 1 blank cells in the same style,
            // then registers a merge over all of them. Example: row 1 and colNumber 5 give A1:E1.
            Row row = new Row { RowIndex = (UInt32Value)rowIndex, Spans = new ListValue<StringValue> { InnerText = "1:" + colNumber.ToString() }, Height = 15D, CustomHeight = true };
            row.Append(CreateCell(value, styleIndex));
            for (int i = 0; i < colNumber - 1; i++)
            {
                row.Append(CreateCell("", styleIndex));
            }

            MergeCell mergecell = new MergeCell();
            mergecell.Reference = string.Format("A{0}:{1}{0}", row.RowIndex.Value, ConvertColNumber(colNumber), row.RowIndex.Value);
            mergeCells.Append(mergecell);
            mergeCells.Count++;
            return row;
        }

        /// <summary>
        /// 创建Cell的内容
        /// </summary>
        /// <param name="cellValue">单元格内容</param>
        /// <param name="styleIndex">单元格格式</param>
        /// <param name="dataType">默认为String类型</param>
        /// <returns></returns>
        private Cell CreateCell(string cellValue, UInt32Value styleIndex, CellValues dataType = CellValues.String)
        {
            // Preserving spaces keeps the leading spaces of indented descriptions and the
            // single-space symbol cells.
            Cell cell = new Cell();
            cell.StyleIndex = styleIndex;
            cell.DataType = dataType;

            CellValue cv = new CellValue();
            cv.Space = SpaceProcessingModeValues.Preserve;
            cv.Text = cellValue;

            cell.Append(cv);

            return cell;
        }

        /// <summary>
        /// 把数字序列转换成列的序列，如1-->A,27-->AA
        /// </summary>
        /// <param name="colnum"></param>
        /// <returns></returns>
        public string ConvertColNumber(int colnum)
        {
            // Counts up from A one step per iteration. A trailing run of Z turns into A's and
            // bumps the letter before it, or adds an A when the text is all Z's, so ZZ is followed
            // by AAA. Traced: 26 gives Z, 27 gives AA, 52 gives AZ and 53 gives BA; 0 or less
            // gives an empty string.
            Regex strRegex = new Regex("Z+");
            string result = "";
            MatchCollection sourceSeries = null;
            for (int i = 0; i < colnum; i++)
            {
                sourceSeries = strRegex.Matches(result);
                if (sourceSeries.Count > 0)
                {
                    string tempch = result.Substring(0, sourceSeries[0].Index);
                    if (string.IsNullOrEmpty(tempch))
                    {
                        result = result.Replace("Z", "A") + "A";
                    }
                    else
                    {
                        char prefixch = tempch[tempch.Length - 1];
                        prefixch = Convert.ToChar(prefixch + 1);
                        result = prefixch + result.Substring(sourceSeries[0].Index).Replace("Z", "A");
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(result))
                    {
                        result = "A";
                    }
                    else
                    {
                        char lastch = result[result.Length - 1];
                        lastch = Convert.ToChar(lastch + 1);
                        result = result.Substring(0, result.Length - 1) + lastch;
                    }
                }
            }
            return result;
        }
        #endregion
    }
}
