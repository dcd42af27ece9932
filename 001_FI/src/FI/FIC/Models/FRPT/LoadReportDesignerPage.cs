/*
 * Builds the server-side HTML controls for a report designer page from one report object. Column
 * settings go into ColTable, where each column adds one cell to each of twenty existing rows.
 * Report rows go into RowTable, with one new table row per report row. The constructors resolve or
 * create the report and load the department, location, usage and constant tables once, and every
 * dropdown built later reuses them. LoadReport walks the columns and rows through the virtual
 * AddColumnDefine and AddRow, which call the small cell factories. Cells carry GUID and RES
 * attributes and client onclick handler names, and items whose id is in the usage table get the
 * FICLinked styling and CanDelete set to 0.
 */
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.FrsCalculator;
using FI.FIC.FrsCalculator.Service;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace FI.FIC.Models.FRPT
{/// <summary>
    /// load designer page data and generate controls to design page
    /// </summary>
    [Serializable]
    public class LoadReportDesignerPage
    {
        /// <summary>
        /// 设置显示何种语言的界面元素
        /// </summary>
        protected string lgid;

        /// <summary>
        /// 列设定 表格
        /// </summary>
        protected HtmlTable ColTable;
        /// <summary>
        /// 行设定 表格
        /// </summary>
        protected HtmlTable RowTable;
        /// <summary>
        /// 报表对象
        /// </summary>
        protected Report _Report;
        /// <summary>
        /// 部门数据
        /// </summary>
        protected DataTable DptTable;
        /// <summary>
        /// 机构数据
        /// </summary>
        protected DataTable LocTable;
        /// <summary>
        /// 报表行列的引用数据
        /// </summary>
        protected DataTable FICUseTable;
        /// <summary>
        /// Lookup of constants with ID and Name columns, read only by CreateConstantObj to fill the
        /// constant dropdown of each row; when it is null that dropdown holds just the blank
        /// option.
        /// </summary>
        protected DataTable ConstTable;

        /// <summary>
        /// 报表界面语言
        /// </summary>
        public string LGId
        {
            // Every FRPTLanguage.GetResource call in the builders reads lgid at the moment a
            // control is built, so this must be set before LoadReport, otherwise labels and
            // options use the previous value; the property has no getter.
            set { lgid = value;

            // The language is also passed on to the report object so its own text follows the same
            // setting as the designer controls.
            if (_Report != null)
            {
                _Report.SetLGID(lgid);
            }
            }
        }

        /// <summary>
        /// One-based position of the highlighted column, compared with each column's OrderIndex in
        /// AddColumnDefine; the default of 1 highlights the first column when the parameterless
        /// LoadReport is used directly.
        /// </summary>
        protected int _SelectedColIndex = 1;
        /// <summary>
        /// One-based position of the highlighted row, compared with each row's OrderIndex in
        /// AddRow; it defaults to 1 in the same way as the column selection.
        /// </summary>
        protected int _SelectedRowIndex = 1;

        /// <summary>
        /// GLDataSources
        /// </summary>
        private FI.FIC.Contracts.DataObjects.FRS.GLDataSource[] GLDataSources = DataSourceManager.LoadDataSource();

        /// <summary>
        /// constractor
        /// </summary>
        public LoadReportDesignerPage(HtmlTable coltb, HtmlTable rowtb, Guid rptid)
        {
            // ColTable must already hold at least twenty rows, because AddColumnDefine writes to
            // Rows[0] through Rows[19]; RowTable only needs to exist, since rows are appended to
            // it.
            ColTable = coltb;
            RowTable = rowtb;

            // When no report is returned for the id, a new empty report is built below instead.
            _Report = Report.GetReport(rptid);

            //ADD INIT Row and Col
            if (_Report == null)
            {
                // A new report gets one row and one column so the designer always has at least one
                // editable row and column, and the clamping in LoadReport(int, int) settles at 1
                // instead of 0.
                _Report = new FReport();
                _Report.AddRow();
                _Report.AddColumn();
            }

            // The empty string argument is passed as given to each tree query; the department and
            // location tables must expose ID, Description and Level columns for the dropdown
            // builders.
            DptTable = FRPTService.GetDepartmentsTreeData("");
            LocTable = FRPTService.GetLocationsTreeData("");
            // Usage data is fetched for the requested id even when a new report was created in its
            // place; IsFICUsed later filters this table on ColInnerID and RowInnerID.
            FICUseTable = FRPTService.GetRptFICUseData(rptid);
            ConstTable = CustomizeConstManager.GetConstTable();
        }
        /// <summary>
        /// constractor
        /// </summary>
        public LoadReportDesignerPage(HtmlTable coltb, HtmlTable rowtb, Report rpt)
        {
            ColTable = coltb;
            RowTable = rowtb;

            // The report passed in is used as is; only a null report is replaced by a new one with
            // a single row and column.
            _Report = rpt;

            //ADD INIT Row and Col
            if (_Report == null)
            {
                _Report = new FReport();
                _Report.AddRow();
                _Report.AddColumn();
            }

            DptTable = FRPTService.GetDepartmentsTreeData("");
            LocTable = FRPTService.GetLocationsTreeData("");
            // Unlike the Guid constructor, usage data here is keyed by the report's own InnerID,
            // which for a newly created report is the new object's id.
            FICUseTable = FRPTService.GetRptFICUseData(_Report.InnerID);
            ConstTable = CustomizeConstManager.GetConstTable();
        }


        /// <summary>
        /// 显示数据的报表对象
        /// </summary>
        public Report Report
        {
            // Exposes the same report instance the controls are built from; LoadColumn and LoadRow
            // enumerate its Columns and Rows.
            get { return _Report; }
        }
        /// <summary>
        /// Load Report
        /// </summary>
        public void LoadReport()
        {
            // Each call appends cells to ColTable and rows to RowTable without clearing them, so
            // calling it twice on the same tables produces duplicate columns and rows.
            LoadColumn();
            LoadRow();
        }
        /// <summary>
        /// 按选中的行和列加载报表
        /// </summary>
        public void LoadReport(int selectedrowidx, int selectedcolidx)
        {
            // The requested indexes are stored first and then forced into the range 1 to the
            // current count; with three columns, 0 becomes 1 and 7 becomes 3.
            _SelectedRowIndex = selectedrowidx;
            _SelectedColIndex = selectedcolidx;

            // Lower bound is checked before the upper bound, so a report with zero columns ends
            // with an index of 0.
            if (_SelectedColIndex <= 0)
            {
                _SelectedColIndex = 1;
            }
            // Upper bound comes from the live column count, which the constructors keep at one or
            // more for a new report.
            if (_SelectedColIndex > _Report.Columns.Count)
            {
                _SelectedColIndex = _Report.Columns.Count;
            }
            // The same two-step clamp is applied to the row index against Rows.Count.
            if (_SelectedRowIndex <= 0)
            {
                _SelectedRowIndex = 1;
            }
            if (_SelectedRowIndex > _Report.Rows.Count)
            {
                _SelectedRowIndex = _Report.Rows.Count;
            }

            // Column definitions and rows are both drawn here. The clamped row index is used by AddRow
            // when rows are built.
            LoadReport();
        }

        /// <summary>
        /// Builds a DataTable.Select expression comparing ColInnerID or RowInnerID to the Guid in
        /// its default hyphenated text form and returns whether any usage row matches; the answer
        /// decides the FICLinked styling and the CanDelete flag.
        /// </summary>
        protected bool IsFICUsed(Guid InnerID, bool IsColumn)
        {
            string filter = "";
            if (IsColumn)
            {
                filter = "ColInnerID='" + InnerID.ToString() + "'";
            }
            else
            {
                filter = "RowInnerID='" + InnerID.ToString() + "'";
            }

            // Select returns an array even when nothing matches, so the result is true only when
            // at least one usage row references the id.
            DataRow[] rows = FICUseTable.Select(filter);

            return rows != null && rows.Length > 0;
        }

        /// <summary>
        /// 加载列头定义表格中的数据
        /// </summary>
        protected virtual void LoadColumn()
        {
            // Columns are drawn in collection order, and since every call adds one cell to each of
            // the twenty rows, the n-th cell of every row belongs to the same report column.
            foreach (ReportColumn rptcol in this.Report.Columns)
            {
                this.AddColumnDefine(rptcol);
            }
        }
        /// <summary>
        /// Adds one table row per report row to RowTable in collection order; being virtual, a
        /// derived page can replace how rows are drawn while keeping the loop.
        /// </summary>
        protected virtual void LoadRow()
        {
            foreach (ReportRow rptrow in this.Report.Rows)
            {
                this.AddRow(rptrow);
            }
        }

        /// <summary>
        /// Convenience form that draws the row number without the selected styling.
        /// </summary>
        protected HtmlTableCell CreateRowIndexCell(int idx)
        {
            return CreateRowIndexCell(idx, false);
        }
        /// <summary>
        /// Draws the leading row-number cell; the selected row gets its own CSS class, and the
        /// onclick handler names a client script function the page must provide.
        /// </summary>
        protected HtmlTableCell CreateRowIndexCell(int idx, bool selected)
        {
            HtmlTableCell td = new HtmlTableCell();
            td.InnerText = idx.ToString();
            if (selected == true)
            {
                td.Attributes.Add("class", "selectedRowTitleCell");
            }
            else
            {
                td.Attributes.Add("class", "rowTitleCell");
            }
            td.Attributes.Add("onclick", "OnRowHeaderCellClick(this)");
            return td;
        }
        /// <summary>
        /// Both value and visible text are HTML-encoded, so a value of A&amp;B is written as
        /// A&amp;amp;B; the SELECTED attribute makes the option the initial choice of its list.
        /// </summary>
        protected string CreateOption(string value, string text, bool selected)
        {
            if (selected)
            {
                return string.Format(@"<option value=""{0}"" SELECTED>{1}</option>", HttpUtility.HtmlEncode(value), HttpUtility.HtmlEncode(text));
            }
            else
            {
                return string.Format(@"<option value=""{0}"">{1}</option>", HttpUtility.HtmlEncode(value), HttpUtility.HtmlEncode(text));
            }
        }
        /// <summary>
        /// 生成的展示串中已经对text进行过编码处理
        /// </summary>
        protected string CreateOption1(string value, string text, bool selected)
        {
            // Only the value is encoded here and the text is inserted as given, so it can carry
            // markup such as &nbsp; padding; callers must encode the name part themselves, as the
            // department and location dropdowns do.
            if (selected)
            {
                return string.Format(@"<option value=""{0}"" SELECTED>{1}</option>", HttpUtility.HtmlEncode(value), text);
            }
            else
            {
                return string.Format(@"<option value=""{0}"">{1}</option>", HttpUtility.HtmlEncode(value), text);
            }
        }
        /// <summary>
        /// Numeric values are written with ToString, so an option for 7 posts the text 7.
        /// </summary>
        protected string CreateOption(int value, string text, bool selected)
        {
            return CreateOption(value.ToString(), text, selected);
        }
        /// <summary>
        /// Writes a text input with an HTML-encoded value and the isCheckFormula marker; width and
        /// clickevent are inserted without encoding, so they must not contain quote characters, and
        /// every caller here passes constants.
        /// </summary>
        protected LiteralControl CreateFormulaObj(string v, string width, string clickevent, bool visible, bool ficlinked)
        {
            // The FICLinked class variant is the only visual difference for items referenced in
            // the usage table.
            string cls = "noneBorderTextBox";
            if (ficlinked)
            {
                cls = "noneBorderTextBoxFICLinked";
            }

            string dvc = string.Format(@"<input type='text' value=""{0}"" style='width:{1}' class='{2}' onclick='{3}' isCheckFormula='1'/>", HttpUtility.HtmlEncode(v), width, cls, clickevent);
            // A hidden input still renders in the page with display:none, so the element exists in
            // the markup for every row type.
            if (visible == false)
            {
                dvc = string.Format(@"<input type='text' value=""{0}"" style='width:{1}; display:none' class='{2}' onclick='{3}' isCheckFormula='1'/>", HttpUtility.HtmlEncode(v), width, cls, clickevent);
            }

            return new LiteralControl(dvc);
        }
        /// <summary>
        /// Overload without FICLinked styling.
        /// </summary>
        protected LiteralControl CreateRowAcctFormula(string v, bool visible)
        {
            return CreateRowAcctFormula(v, visible, false);
        }
        /// <summary>
        /// The 340px width matches the width of the shared editor cell set in AddRow.
        /// </summary>
        protected LiteralControl CreateRowAcctFormula(string v, bool visible, bool ficlinked)
        {
            return CreateFormulaObj(v, "340px", "OnRowHeaderChildNodeClick(this)", visible, ficlinked);
        }

        /// <summary>
        /// Builds a select of constants: a blank option selected when v is empty, then one option
        /// per ConstTable row, selected where its ID equals v; if v matches no ID nothing is marked
        /// and the browser shows the first, blank option.
        /// </summary>
        protected LiteralControl CreateConstantObj(string v, string width, string clickevent, bool visible, bool ficlinked)
        {
            string cls = "noneBorderTextBox";
            if (ficlinked)
            {
                cls = "noneBorderTextBoxFICLinked";
            }

            string dvc = string.Format(@"<select style='width:{0}' class='{1}' onclick='{2}'>", width, cls, clickevent);
            if (visible == false)
            {
                dvc = string.Format(@"<select style='width:{0}; display:none' class='{1}' onclick='{2}'>", width, cls, clickevent);
            }
            // The blank option lets a row carry no constant.
            dvc += CreateOption("", "", v == "");
            if (ConstTable != null)
            {
                foreach (DataRow r in ConstTable.Rows)
                {
                    string id = RPTPubFun.GetFieldStringValue(r["ID"]);
                    string name = RPTPubFun.GetFieldStringValue(r["Name"]);
                    dvc += CreateOption(id, name, id == v);
                }
            }
            // The select is closed after the loop, so the returned literal is a complete element
            // even when ConstTable is null.
            dvc += "</select>";

            return new LiteralControl(dvc);
        }
        /// <summary>
        /// Overload without FICLinked styling.
        /// </summary>
        protected LiteralControl CreateRowConst(string v, bool visible)
        {
            return CreateRowConst(v, visible, false);
        }
        /// <summary>
        /// The constant select uses the same 340px width and row click handler as the row formula
        /// input.
        /// </summary>
        protected LiteralControl CreateRowConst(string v, bool visible, bool ficlinked)
        {
            return CreateConstantObj(v, "340px", "OnRowHeaderChildNodeClick(this)", visible, ficlinked);
        }
        /// <summary>
        /// Row type dropdown without an onchange handler; option values are posted codes listed in
        /// display order 0, 1, 2, 7, 3, 4, 6, and value 5 is not offered, so at most one option is
        /// selected when tp is one of the seven listed types.
        /// </summary>
        protected HtmlTableCell CreateRowDataTypeCell(RPTRowType tp)
        {
            System.Text.StringBuilder v = new System.Text.StringBuilder();
            v.AppendLine(@"<select name='sel_rowtype' style='width:85px' onclick='OnRowHeaderChildNodeClick(this)'>");
            v.AppendLine(CreateOption(0, FRPTLanguage.GetResource(lgid, "DRT001"), tp == RPTRowType.Header));
            v.AppendLine(CreateOption(1, FRPTLanguage.GetResource(lgid, "DRT002"), tp == RPTRowType.Account));
            v.AppendLine(CreateOption(2, FRPTLanguage.GetResource(lgid, "DRT003"), tp == RPTRowType.Formula));
            v.AppendLine(CreateOption(7, FRPTLanguage.GetResource(lgid, "DRT007"), tp == RPTRowType.Const));
            v.AppendLine(CreateOption(3, FRPTLanguage.GetResource(lgid, "DRT004"), tp == RPTRowType.Line));
            v.AppendLine(CreateOption(4, FRPTLanguage.GetResource(lgid, "DRT005"), tp == RPTRowType.Empty));
            v.AppendLine(CreateOption(6, FRPTLanguage.GetResource(lgid, "DRT006"), tp == RPTRowType.AccountClass));
            v.AppendLine(@"</select>");

            LiteralControl ltl = new LiteralControl(v.ToString());

            HtmlTableCell c = new HtmlTableCell();
            c.Controls.Add(ltl);
            c.Attributes.Add("class", "cell1");
            return c;
        }
        /// <summary>
        /// Same options as CreateRowDataTypeCell, plus the OnRowTypeChange handler and FICLinked
        /// class; AddRow uses this form.
        /// </summary>
        protected HtmlTableCell CreateRowDataTypeCellWithRowTypeChange(RPTRowType tp, bool ficlinked)
        {
            System.Text.StringBuilder v = new System.Text.StringBuilder();
            if (ficlinked)
            {
                v.AppendLine(@"<select name='sel_rowtype' style='width:85px' class='dropdownFICLinked' onclick='OnRowHeaderChildNodeClick(this)' onchange='OnRowTypeChange(this)' >");
            }
            else
            {
                v.AppendLine(@"<select name='sel_rowtype' style='width:85px' onclick='OnRowHeaderChildNodeClick(this)' onchange='OnRowTypeChange(this)' >");
            }
            v.AppendLine(CreateOption(0, FRPTLanguage.GetResource(lgid, "DRT001"), tp == RPTRowType.Header));
            v.AppendLine(CreateOption(1, FRPTLanguage.GetResource(lgid, "DRT002"), tp == RPTRowType.Account));
            v.AppendLine(CreateOption(2, FRPTLanguage.GetResource(lgid, "DRT003"), tp == RPTRowType.Formula));
            v.AppendLine(CreateOption(7, FRPTLanguage.GetResource(lgid, "DRT007"), tp == RPTRowType.Const));
            v.AppendLine(CreateOption(3, FRPTLanguage.GetResource(lgid, "DRT004"), tp == RPTRowType.Line));
            v.AppendLine(CreateOption(4, FRPTLanguage.GetResource(lgid, "DRT005"), tp == RPTRowType.Empty));
            v.AppendLine(CreateOption(6, FRPTLanguage.GetResource(lgid, "DRT006"), tp == RPTRowType.AccountClass));
            v.AppendLine(@"</select>");

            LiteralControl ltl = new LiteralControl(v.ToString());

            HtmlTableCell c = new HtmlTableCell();
            c.Controls.Add(ltl);
            c.Attributes.Add("class", "cell1");
            return c;
        }

        /// <summary>
        /// Checkbox cell for row flags; the checked attribute is written only when v is true, and
        /// no FICLinked styling is applied.
        /// </summary>
        protected HtmlTableCell CreateRowCheckBoxCell(bool v)
        {
            string chk = @"<input type='checkbox' onclick='OnRowHeaderChildNodeClick(this)' />";
            if (v == true)
            {
                chk = @"<input type='checkbox' checked='checked' onclick='OnRowHeaderChildNodeClick(this)' />";
            }
            LiteralControl ltl = new LiteralControl(chk);
            HtmlTableCell c = new HtmlTableCell();
            c.Controls.Add(ltl);
            c.Align = "center";
            c.Attributes.Add("class", "cell1");
            return c;
        }

        /// <summary>
        /// Underline dropdown with posted values 0, 1 and 2 for None, Double and Single in that
        /// order.
        /// </summary>
        protected HtmlTableCell CreateRowUnderLineCell(RPTUnderlineType v, bool ficlinked)
        {
            System.Text.StringBuilder dvc = new System.Text.StringBuilder();
            if (ficlinked)
            {
                dvc.AppendLine(@"<select name='sel_rowtype' style='width:60px' class='dropdownFICLinked' onclick='OnRowHeaderChildNodeClick(this)'>");
            }
            else
            {
                dvc.AppendLine(@"<select name='sel_rowtype' style='width:60px' onclick='OnRowHeaderChildNodeClick(this)'>");
            }
            dvc.AppendLine(CreateOption(0, FRPTLanguage.GetResource(lgid, "DRU001"), v == RPTUnderlineType.None));
            dvc.AppendLine(CreateOption(1, FRPTLanguage.GetResource(lgid, "DRU002"), v == RPTUnderlineType.Double));
            dvc.AppendLine(CreateOption(2, FRPTLanguage.GetResource(lgid, "DRU003"), v == RPTUnderlineType.Single));
            dvc.AppendLine(@"</select>");

            LiteralControl ltl = new LiteralControl(dvc.ToString());

            HtmlTableCell c = new HtmlTableCell();
            c.Controls.Add(ltl);
            c.Attributes.Add("class", "cell1");
            return c;
        }
        /// <summary>
        /// A 250px text input with the encoded value; AddRow uses it for both Description and
        /// HidenParentRow.
        /// </summary>
        protected HtmlTableCell CreateRowDescriptionCell(string v, bool ficlinked)
        {
            string cls = "noneBorderTextBox";
            if (ficlinked)
            {
                cls = "noneBorderTextBoxFICLinked";
            }
            LiteralControl ltl = new LiteralControl(string.Format(@"<input type='text' value=""{0}"" style='width:250px' onclick='OnRowHeaderChildNodeClick(this)' class='{1}' />", HttpUtility.HtmlEncode(v), cls));
            HtmlTableCell c = new HtmlTableCell();
            c.Controls.Add(ltl);
            c.Attributes.Add("class", "cell1");
            return c;
        }
        /// <summary>
        /// A 200px filter input; AddRow hides every cell built here with display:none.
        /// </summary>
        protected HtmlTableCell CreateRowViewFilterCell(string v, bool ficlinked)
        {
            string cls = "noneBorderTextBox";
            if (ficlinked)
            {
                cls = "noneBorderTextBoxFICLinked";
            }
            LiteralControl ltl = new LiteralControl(string.Format(@"<input type='text' value=""{0}"" style='width:200px' onclick='OnRowHeaderChildNodeClick(this)' class='{1}' />", HttpUtility.HtmlEncode(v), cls));
            HtmlTableCell c = new HtmlTableCell();
            c.Controls.Add(ltl);
            c.Attributes.Add("class", "cell1");
            return c;
        }
        /// <summary>
        /// The integer is written directly because it contains no characters that need encoding;
        /// isPositive='1' is an attribute read by client script.
        /// </summary>
        protected HtmlTableCell CreateRowIndentCell(int v, bool ficlinked)
        {
            string cls = "noneBorderNumericTextBox";
            if (ficlinked)
            {
                cls = "noneBorderNumericTextBoxFICLinked";
            }
            LiteralControl ltl = new LiteralControl(string.Format(@"<input type='text' value='{0}' isPositive='1' style='width:50px' onclick='OnRowHeaderChildNodeClick(this)'  class='{1}' />", v, cls));
            HtmlTableCell c = new HtmlTableCell();
            c.Controls.Add(ltl);
            c.Attributes.Add("class", "cell1");
            return c;
        }
        /// <summary>
        /// Built the same way as the indent cell, with the same numeric class and isPositive
        /// marker.
        /// </summary>
        protected HtmlTableCell CreateRowLevelCell(int v, bool ficlinked)
        {
            string cls = "noneBorderNumericTextBox";
            if (ficlinked)
            {
                cls = "noneBorderNumericTextBoxFICLinked";
            }
            LiteralControl ltl = new LiteralControl(string.Format(@"<input type='text' value='{0}'  isPositive='1' style='width:50px' onclick='OnRowHeaderChildNodeClick(this)'  class='{1}' />", v, cls));
            HtmlTableCell c = new HtmlTableCell();
            c.Controls.Add(ltl);
            c.Attributes.Add("class", "cell1");
            return c;
        }
        /// <summary>
        /// The ratio input carries the isCheckFormula marker like formula inputs, and it is never
        /// hidden.
        /// </summary>
        protected HtmlTableCell CreateRowRatioCell(string v, bool ficlinked)
        {
            string cls = "noneBorderTextBox";
            if (ficlinked)
            {
                cls = "noneBorderTextBoxFICLinked";
            }
            LiteralControl ltl = new LiteralControl(string.Format(@"<input type='text' value=""{0}"" style='width:80px' onclick='OnRowHeaderChildNodeClick(this)' isCheckFormula='1'  class='{1}' />", HttpUtility.HtmlEncode(v), cls));
            HtmlTableCell c = new HtmlTableCell();
            c.Controls.Add(ltl);
            c.Attributes.Add("class", "cell1");
            return c;
        }
        /// <summary>
        /// Text and handler are inserted without encoding; callers here pass resource strings and
        /// fixed handler names, and the anchor has no href.
        /// </summary>
        protected LiteralControl CreateLinkButton(string text, string clickevent)
        {
            return new LiteralControl(string.Format(@"<a class='lightRedLinkButton' onclick='{1}'>{0}</a>", text, clickevent));
        }
        /// <summary>
        /// The delete link sits in its own cell, while the CanDelete flag for a row is set by
        /// AddRow on the table row, not on this cell.
        /// </summary>
        protected HtmlTableCell CreateRowDeleteCell()
        {
            LiteralControl ltl = CreateLinkButton(FRPTLanguage.GetResource(lgid, "RD027"), "OnDeleteRowClick(this)");
            HtmlTableCell c = new HtmlTableCell();
            c.Controls.Add(ltl);
            c.Attributes.Add("class", "cell1");
            return c;
        }
        /// <summary>
        /// The "..." button, shown only on the first filter row; CreateAccountEmbedTableRow passes
        /// the opposite flag to the delete image.
        /// </summary>
        private LiteralControl CreateAcctShowButton(bool visible)
        {
            string b = string.Format(@"<input type='button' value='{0}' onclick='OnShowEmbedAcctFilter(this)' />", "...");
            if (!visible)
            {
                b = string.Format(@"<input type='button' value='{0}' onclick='OnShowEmbedAcctFilter(this)' style='display:none' />", "...");
            }
            return new LiteralControl(b);
        }
        /// <summary>
        /// Delete image for additional filter rows, hidden on the first row.
        /// </summary>
        private LiteralControl CreateAcctDelButton(bool visible)
        {
            string b = @"<img src='img/delete.gif' style='cursor:pointer' onclick='OnEmbedAcctFilterDeleteClick(this)' />";
            if (!visible)
            {
                b = @"<img src='img/delete.gif' style='cursor:pointer;display:none' onclick='OnEmbedAcctFilterDeleteClick(this)' />";
            }
            return new LiteralControl(b);
        }
        /// <summary>
        /// Account boxes allow 10 characters and sub-account boxes 5; the value is HTML-encoded and
        /// FICLinked only changes the class.
        /// </summary>
        private LiteralControl CreateAcctTextBox(string v, string width, bool ficlinked, bool issubacct)
        {
            int maxlength = 10;
            if (issubacct)
            {
                maxlength = 5;
            }

            string cls = string.Format(@"<input type='text' value=""{0}"" style='width:{1}' maxlength='{2}'  />", HttpUtility.HtmlEncode(v), width, maxlength);
            if (ficlinked)
            {
                cls = string.Format(@"<input type='text' value=""{0}"" style='width:{1}' maxlength='{2}' class='textboxFICLinked'  />", HttpUtility.HtmlEncode(v), width, maxlength);
            }
            return new LiteralControl(cls);
        }
        /// <summary>
        /// Builds one filter row with seven cells: label, from account, from sub-account, separator
        /// label, to account, to sub-account, and a cell holding the show button and delete image.
        /// </summary>
        private HtmlTableRow CreateAccountEmbedTableRow(string from, string fromsub, string toacct, string tosub, bool showelp, bool ficlinked)
        {
            HtmlTableRow tr = new HtmlTableRow();

            HtmlTableCell td = new HtmlTableCell();
            td.InnerText = FRPTLanguage.GetResource(lgid, "RD036");
            if (ficlinked)
            {
                td.Attributes.Add("class", "cell1FICLinked");
            }
            td.Width = "100px";
            tr.Cells.Add(td);

            LiteralControl ltlAcct = CreateAcctTextBox(from, "43px", ficlinked, false);
            td = new HtmlTableCell();
            td.Controls.Add(ltlAcct);
            tr.Cells.Add(td);

            ltlAcct = CreateAcctTextBox(fromsub, "43px", ficlinked, true);
            td = new HtmlTableCell();
            td.Controls.Add(ltlAcct);
            tr.Cells.Add(td);

            td = new HtmlTableCell();
            td.InnerText = FRPTLanguage.GetResource(lgid, "RD037");
            if (ficlinked)
            {
                td.Attributes.Add("class", "cell1FICLinked");
            }
            td.Width = "10px";
            tr.Cells.Add(td);

            ltlAcct = CreateAcctTextBox(toacct, "43px", ficlinked, false);
            td = new HtmlTableCell();
            td.Controls.Add(ltlAcct);
            tr.Cells.Add(td);

            ltlAcct = CreateAcctTextBox(tosub, "43px", ficlinked, true);
            td = new HtmlTableCell();
            td.Controls.Add(ltlAcct);
            tr.Cells.Add(td);

            ltlAcct = CreateAcctShowButton(showelp);
            td = new HtmlTableCell();
            td.Controls.Add(ltlAcct);

            // The flag is inverted so exactly one of the two controls is displayed in each row.
            ltlAcct = CreateAcctDelButton(!showelp);
            td.Controls.Add(ltlAcct);

            tr.Cells.Add(td);

            return tr;
        }
        /// <summary>
        /// One filter row per AccountFilter: the first is visible with the "..." button, later ones
        /// are hidden and show delete images; a null list throws on Count.
        /// </summary>
        protected HtmlTable CreateAccountEmbedTable(List<AccountFilter> accts, bool visible, bool ficlinked)
        {
            HtmlTable tbl = new HtmlTable();
            tbl.Width = "340px";
            for (int i = 0; i < accts.Count; i++)
            {
                HtmlTableRow tr = CreateAccountEmbedTableRow(accts[i].FromAccount, accts[i].FromSubAccount,
                    accts[i].ToAccount, accts[i].ToSubAccount, i == 0, ficlinked);
                if (i > 0)
                {
                    tr.Style["display"] = "none";
                }
                tbl.Rows.Add(tr);
            }
            // An empty list still gets one blank row, so an Account row always has a visible input
            // row.
            if (accts.Count == 0)
            {
                tbl.Rows.Add(CreateAccountEmbedTableRow("", "", "", "", true, ficlinked));
            }

            //操作栏
            HtmlTableRow lastTR = new HtmlTableRow();

            LiteralControl ltlAdd = CreateLinkButton(FRPTLanguage.GetResource(lgid, "C0015"), "OnEmbedAcctFilterAddClick(this)");
            HtmlTableCell td = new HtmlTableCell();
            td.Controls.Add(ltlAdd);
            lastTR.Cells.Add(td);

            LiteralControl ltlClose = CreateLinkButton(FRPTLanguage.GetResource(lgid, "C0021"), "OnCloseEmbedAcctFilter(this)");
            td = new HtmlTableCell();
            td.Controls.Add(ltlClose);
            // A span of 6 plus the add cell gives seven columns, matching the seven cells of each
            // filter row.
            td.ColSpan = 6;
            lastTR.Cells.Add(td);

            // The action row starts hidden.
            lastTR.Style["display"] = "none";
            tbl.Rows.Add(lastTR);

            if (visible == false)
            {
                // For rows whose type is not Account, the whole table is rendered but hidden.
                tbl.Style["display"] = "none";
            }

            return tbl;
        }
        /// <summary>
        /// Concatenates n copies of str; n of zero or less returns an empty string, and
        /// ("&amp;nbsp;", 4) gives four copies.
        /// </summary>
        private string ReplicateStr(string str, int n)
        {
            string s = "";
            for (int i = 0; i < n; i++)
            {
                s = s + str;
            }

            return s;
        }
        /// <summary>
        /// Overload that leaves the dropdown displayed with display:block.
        /// </summary>
        protected HtmlTableCell CreateDepartmentDropDown(string v, string width, string clickevent
            , bool ficlinked)
        {
            return CreateDepartmentDropDown(v, width, clickevent, "block", ficlinked);
        }
        /// <summary>
        /// Department select: a blank option selected for an empty v, then one option per DptTable
        /// row, with the encoded description padded by two &amp;nbsp; per Level; display is written
        /// into the style, so "none" hides the dropdown.
        /// </summary>
        protected HtmlTableCell CreateDepartmentDropDown(string v, string width, string clickevent
            , string display, bool ficlinked)
        {
            System.Text.StringBuilder dvc = new System.Text.StringBuilder();
            if (ficlinked)
            {
                dvc.AppendLine(string.Format(@"<select name='sel_dpt' style='width:{0}; display:{1} ' class='dropdownFICLinked' onclick='{2}'>", width, display, clickevent));
            }
            else
            {
                dvc.AppendLine(string.Format(@"<select name='sel_dpt' style='width:{0}; display:{1} ' onclick='{2}'>", width, display, clickevent));
            }
            dvc.AppendLine(CreateOption("", "", v == ""));
            foreach (DataRow r in DptTable.Rows)
            {
                string id = RPTPubFun.GetFieldStringValue(r["ID"]);
                string name = RPTPubFun.GetFieldStringValue(r["Description"]);
                int lvl = RPTPubFun.GetFieldIntValue(r["Level"]);

                //Format display
                name = ReplicateStr("&nbsp;", 2 * lvl) + HttpUtility.HtmlEncode(name);
                // The option is selected when its ID equals v; when none matches, the browser
                // shows the blank first option.
                dvc.AppendLine(CreateOption1(id, name, id == v));
            }
            dvc.AppendLine(@"</select>");

            LiteralControl ltl = new LiteralControl(dvc.ToString());

            HtmlTableCell c = new HtmlTableCell();
            c.Controls.Add(ltl);
            return c;
        }

        /// <summary>
        /// Overload that leaves the dropdown displayed with display:block.
        /// </summary>
        protected HtmlTableCell CreateLocationDropDown(string v, string width, string clickevent
            , bool ficlinked)
        {
            return CreateLocationDropDown(v, width, clickevent, "block", ficlinked);
        }
        /// <summary>
        /// Built like the department dropdown, but read from LocTable with the same ID, Description
        /// and Level columns and the same Level-based padding.
        /// </summary>
        protected HtmlTableCell CreateLocationDropDown(string v, string width, string clickevent
            , string display, bool ficlinked)
        {
            System.Text.StringBuilder dvc = new System.Text.StringBuilder();
            if (ficlinked)
            {
                dvc.AppendLine(string.Format(@"<select name='sel_dpt' style='width:{0}; display:{1}' class='dropdownFICLinked' onclick='{2}'>", width, display, clickevent));
            }
            else
            {
                dvc.AppendLine(string.Format(@"<select name='sel_dpt' style='width:{0}; display:{1}' onclick='{2}'>", width, display, clickevent));
            }
            dvc.AppendLine(CreateOption("", "", v == ""));
            foreach (DataRow r in LocTable.Rows)
            {
                string id = RPTPubFun.GetFieldStringValue(r["ID"]);
                string name = RPTPubFun.GetFieldStringValue(r["Description"]);
                int lvl = RPTPubFun.GetFieldIntValue(r["Level"]);

                //Format display
                name = ReplicateStr("&nbsp;", 2 * lvl) + HttpUtility.HtmlEncode(name);
                dvc.AppendLine(CreateOption1(id, name, id == v));
            }
            dvc.AppendLine(@"</select>");

            LiteralControl ltl = new LiteralControl(dvc.ToString());
            HtmlTableCell c = new HtmlTableCell();
            c.Controls.Add(ltl);
            return c;
        }

        /// <summary>
        /// Column checkbox with no class; AddColumnDefine sets the class on the cell.
        /// </summary>
        protected HtmlTableCell CreateColCheckBoxCell(bool v)
        {
            string chk = @"<input type='checkbox' onclick='OnHeaderDefineColCellChildNodeClick(this)' />";
            if (v == true)
            {
                chk = @"<input type='checkbox' checked='checked' onclick='OnHeaderDefineColCellChildNodeClick(this)' />";
            }
            LiteralControl ltl = new LiteralControl(chk);
            HtmlTableCell c = new HtmlTableCell();
            c.Controls.Add(ltl);
            c.Align = "center";
            return c;
        }
        /// <summary>
        /// Overload without FICLinked styling.
        /// </summary>
        protected HtmlTableCell CreateColHeaderCell(string v)
        {
            return CreateColHeaderCell(v, false);
        }
        /// <summary>
        /// A 130px title input with an encoded value; the td gets no class, so the caller sets one.
        /// </summary>
        protected HtmlTableCell CreateColHeaderCell(string v, bool ficlinked)
        {
            string cls = "noneBorderTextBox";
            if (ficlinked)
            {
                cls = "noneBorderTextBoxFICLinked";
            }
            LiteralControl ltl = new LiteralControl(string.Format(@"<input type='text' value=""{0}"" style='width:130px' onclick='OnHeaderDefineColCellChildNodeClick(this)' class='{1}' />", HttpUtility.HtmlEncode(v), cls));
            HtmlTableCell c = new HtmlTableCell();
            c.Controls.Add(ltl);
            return c;
        }
        /// <summary>
        /// A title-style input that always uses the plain class, with no FICLinked variant.
        /// </summary>
        protected HtmlTableCell CreateColScrollGroupCell(string v)
        {
            LiteralControl ltl = new LiteralControl(string.Format(@"<input type='text' value=""{0}"" style='width:130px' onclick='OnHeaderDefineColCellChildNodeClick(this)' class='noneBorderTextBox' />", HttpUtility.HtmlEncode(v)));
            HtmlTableCell c = new HtmlTableCell();
            c.Controls.Add(ltl);
            return c;
        }
        /// <summary>
        /// Encoded base period text in a numeric-styled 130px input.
        /// </summary>
        protected HtmlTableCell CreateColBasePeriodCell(string v, bool ficlinked)
        {
            string cls = "noneBorderNumericTextBox";
            if (ficlinked)
            {
                cls = "noneBorderNumericTextBoxFICLinked";
            }
            LiteralControl ltl = new LiteralControl(string.Format(@"<input type='text' value='{0}' style='width:130px' onclick='OnHeaderDefineColCellChildNodeClick(this)' class='{1}' />", HttpUtility.HtmlEncode(v), cls));
            HtmlTableCell c = new HtmlTableCell();
            c.Controls.Add(ltl);
            return c;
        }
        /// <summary>
        /// A 130px, full-height filter input; AddColumnDefine uses it for the five view-filter rows
        /// of each column.
        /// </summary>
        protected HtmlTableCell CreateFilterByDepartmentCell(string v, bool ficlinked)
        {
            string cls = "noneBorderTextBox";
            if (ficlinked)
            {
                cls = "noneBorderTextBoxFICLinked";
            }

            LiteralControl ltl = new LiteralControl(string.Format(@"<input type='text' value=""{0}"" style='width:130px;height:100%;' onclick='OnHeaderDefineColCellChildNodeClick(this)' class='{1}' />", HttpUtility.HtmlEncode(v), cls));
            HtmlTableCell c = new HtmlTableCell();
            c.Controls.Add(ltl);
            return c;
        }
        /// <summary>
        /// Overload without FICLinked styling.
        /// </summary>
        protected HtmlTableCell CreateColBasePeriodCell(string v)
        {
            return CreateColBasePeriodCell(v, false);
        }
        /// <summary>
        /// Column type select with posted values 0 to 6, then 10, 7 and 11 for the modified
        /// variants and 8 for notes; 12 and 13 are added only when FRSParam.UseDepartmentType is
        /// true, and otherwise a column of those types has no selected option.
        /// </summary>
        protected HtmlTableCell CreateColTypeCell(RPTColumnType v, bool ficlinked)
        {

            System.Text.StringBuilder dvc = new System.Text.StringBuilder();
            if (ficlinked)
            {
                dvc.AppendLine(@"<select name='sel_coltype' style='width:130px' class='dropdownFICLinked' onclick='OnHeaderDefineColCellChildNodeClick(this)' onchange='OnColTypeChange(this)'>");
            }
            else
            {
                dvc.AppendLine(@"<select name='sel_coltype' style='width:130px' onclick='OnHeaderDefineColCellChildNodeClick(this)' onchange='OnColTypeChange(this)'>");
            }

            dvc.AppendLine(CreateOption(0, FRPTLanguage.GetResource(lgid, "DCT001"), v == RPTColumnType.Current));
            dvc.AppendLine(CreateOption(1, FRPTLanguage.GetResource(lgid, "DCT002"), v == RPTColumnType.OpeningBalance));
            dvc.AppendLine(CreateOption(2, FRPTLanguage.GetResource(lgid, "DCT003"), v == RPTColumnType.BalanceDifference));
            dvc.AppendLine(CreateOption(3, FRPTLanguage.GetResource(lgid, "DCT004"), v == RPTColumnType.PercentDifference));
            dvc.AppendLine(CreateOption(4, FRPTLanguage.GetResource(lgid, "DCT005"), v == RPTColumnType.Description));
            dvc.AppendLine(CreateOption(5, FRPTLanguage.GetResource(lgid, "DCT006"), v == RPTColumnType.Comment));
            dvc.AppendLine(CreateOption(6, FRPTLanguage.GetResource(lgid, "DCT007"), v == RPTColumnType.Verify));

            dvc.AppendLine(CreateOption(10, FRPTLanguage.GetResource(lgid, "DCT008"), v == RPTColumnType.CurrentModified));
            dvc.AppendLine(CreateOption(7, FRPTLanguage.GetResource(lgid, "DCT009"), v == RPTColumnType.OpeningBalanceModified));
            dvc.AppendLine(CreateOption(11, FRPTLanguage.GetResource(lgid, "DCT010"), v == RPTColumnType.BalanceDifferenceModified));

            dvc.AppendLine(CreateOption(8, FRPTLanguage.GetResource(lgid, "DCT011"), v == RPTColumnType.Notes));
            if (FRSParam.UseDepartmentType)
            {
                dvc.AppendLine(CreateOption(12, FRPTLanguage.GetResource(lgid, "DCT013"), v == RPTColumnType.DepBalanceDifferrence));
                dvc.AppendLine(CreateOption(13, FRPTLanguage.GetResource(lgid, "DCT014"), v == RPTColumnType.DepPercentDifferrence));
            }
            dvc.AppendLine(@"</select>");

            LiteralControl ltl = new LiteralControl(dvc.ToString());

            HtmlTableCell c = new HtmlTableCell();
            c.Controls.Add(ltl);
            return c;
        }
        protected HtmlTableCell CreateColLedgerIDCell(int v, bool ficlinked)
        {
            return CreateColLedgerIDCell(v, "block", ficlinked);
        }
        /// <summary>
        /// Ledger select with one option per entry of GLDataSources, loaded by
        /// DataSourceManager.LoadDataSource when the instance is created; there is no blank option,
        /// so an unmatched LedgerID shows the first source.
        /// </summary>
        protected HtmlTableCell CreateColLedgerIDCell(int v, string display, bool ficlinked)
        {

            System.Text.StringBuilder dvc = new System.Text.StringBuilder();
            if (ficlinked)
            {
                dvc.AppendLine(string.Format(@"<select name='sel_ledgerid' style='width:130px; display:{0}' class='dropdownFICLinked' onclick='OnHeaderDefineColCellChildNodeClick(this)'>", display));
            }
            else
            {
                dvc.AppendLine(string.Format(@"<select name='sel_ledgerid' style='width:130px; display:{0}' onclick='OnHeaderDefineColCellChildNodeClick(this)'>", display));
            }
            foreach (FI.FIC.Contracts.DataObjects.FRS.GLDataSource gl in GLDataSources)
            {
                dvc.AppendLine(CreateOption(gl.ID, gl.Name, v == gl.ID));
            }
            dvc.AppendLine(@"</select>");

            LiteralControl ltl = new LiteralControl(dvc.ToString());

            HtmlTableCell c = new HtmlTableCell();
            c.Controls.Add(ltl);
            return c;
        }
        /// <summary>
        /// Display format select with posted values 0 to 3.
        /// </summary>
        protected HtmlTableCell CreateColDisplayFormatCell(RPTDigitalFormat v, bool ficlinked)
        {
            System.Text.StringBuilder dvc = new System.Text.StringBuilder();
            if (ficlinked)
            {
                dvc.AppendLine(@"<select name='sel_displayformat' style='width:130px' class='dropdownFICLinked' onclick='OnHeaderDefineColCellChildNodeClick(this)'>");
            }
            else
            {
                dvc.AppendLine(@"<select name='sel_displayformat' style='width:130px' onclick='OnHeaderDefineColCellChildNodeClick(this)'>");
            }
            dvc.AppendLine(CreateOption(0, FRPTLanguage.GetResource(lgid, "DCF001"), v == RPTDigitalFormat.Normal));
            dvc.AppendLine(CreateOption(1, FRPTLanguage.GetResource(lgid, "DCF002"), v == RPTDigitalFormat.Positive_In_Brackets));
            dvc.AppendLine(CreateOption(2, FRPTLanguage.GetResource(lgid, "DCF003"), v == RPTDigitalFormat.Zero_In_Brackets));
            dvc.AppendLine(CreateOption(3, FRPTLanguage.GetResource(lgid, "DCF004"), v == RPTDigitalFormat.Negative_In_Brackets));
            dvc.AppendLine(@"</select>");

            LiteralControl ltl = new LiteralControl(dvc.ToString());

            HtmlTableCell c = new HtmlTableCell();
            c.Controls.Add(ltl);
            return c;
        }
        /// <summary>
        /// Decimal select: -1 is a blank choice, and 0 to 4 are shown as sample patterns, so v of 2
        /// selects "0.00"; an empty display writes an empty display declaration, which leaves the
        /// default visibility.
        /// </summary>
        protected HtmlTableCell CreateColDigitsCell(int v, string display, bool ficlinked)
        {

            System.Text.StringBuilder dvc = new System.Text.StringBuilder();
            if (ficlinked)
            {
                dvc.AppendLine(string.Format(@"<select name='sel_digits' style='width:130px; display:{0}' class='dropdownFICLinked' onclick='OnHeaderDefineColCellChildNodeClick(this)'>", display));
            }
            else
            {
                dvc.AppendLine(string.Format(@"<select name='sel_digits' style='width:130px; display:{0}' onclick='OnHeaderDefineColCellChildNodeClick(this)'>", display));
            }
            dvc.AppendLine(CreateOption(-1, "", v == -1));
            dvc.AppendLine(CreateOption(0, "0", v == 0));
            dvc.AppendLine(CreateOption(1, "0.0", v == 1));
            dvc.AppendLine(CreateOption(2, "0.00", v == 2));
            dvc.AppendLine(CreateOption(3, "0.000", v == 3));
            dvc.AppendLine(CreateOption(4, "0.0000", v == 4));
            dvc.AppendLine(@"</select>");

            LiteralControl ltl = new LiteralControl(dvc.ToString());

            HtmlTableCell c = new HtmlTableCell();
            c.Controls.Add(ltl);
            return c;
        }
        /// <summary>
        /// Scroll type select whose labels are fixed English words, not language resources.
        /// </summary>
        protected HtmlTableCell CreateColScrollTypeCell(RptColumnScrollType v)
        {
            System.Text.StringBuilder dvc = new System.Text.StringBuilder();
            dvc.AppendLine(@"<select name='sel_scrolltype' style='width:130px' onclick='OnHeaderDefineColCellChildNodeClick(this)'>");
            dvc.AppendLine(CreateOption(0, "None", v == RptColumnScrollType.None));
            dvc.AppendLine(CreateOption(1, "Department", v == RptColumnScrollType.Department));
            dvc.AppendLine(CreateOption(2, "Location", v == RptColumnScrollType.Location));
            dvc.AppendLine(@"</select>");

            LiteralControl ltl = new LiteralControl(dvc.ToString());

            HtmlTableCell c = new HtmlTableCell();
            c.Controls.Add(ltl);
            return c;
        }
        /// <summary>
        /// A 130px numeric width input with the isPositive marker; the integer is written without
        /// encoding.
        /// </summary>
        protected HtmlTableCell CreateColWidthCell(int v, bool ficlinked)
        {
            string cls = "noneBorderNumericTextBox";
            if (ficlinked)
            {
                cls = "noneBorderNumericTextBoxFICLinked";
            }
            LiteralControl ltl = new LiteralControl(string.Format(@"<input type='text' value='{0}' isPositive='1' style='width:130px' onclick='OnHeaderDefineColCellChildNodeClick(this)' class='{1}' />", v, cls));
            HtmlTableCell c = new HtmlTableCell();
            c.Controls.Add(ltl);
            return c;
        }
        /// <summary>
        /// Overload without FICLinked styling.
        /// </summary>
        protected HtmlTableCell CreateColWidthCell(int v)
        {
            return CreateColWidthCell(v, false);
        }
        /// <summary>
        /// The column formula input is always visible and uses the column click handler, unlike the
        /// row formula, which is hidden for non-formula rows.
        /// </summary>
        protected HtmlTableCell CreateColFormulaCell(string v, bool ficlinked)
        {
            LiteralControl ltl = CreateFormulaObj(v, "130px", "OnHeaderDefineColCellChildNodeClick(this)", true, ficlinked);
            HtmlTableCell c = new HtmlTableCell();
            c.Controls.Add(ltl);
            return c;
        }

        #region 创建列数据
        /// <summary>
        /// 将单个列头定义信息显示到界面上
        /// </summary>
        /// <param name="col"></param>
        protected virtual void AddColumnDefine(ReportColumn col)
        {
            // Computed once and applied to every cell of this column, and also used to decide the
            // CanDelete flag in the last row.
            bool ficused = IsFICUsed(col.InnerID, true);
            string tdclass = "cell1";

            #region 第一行。列的Index和操作选项

            HtmlTableCell c = new HtmlTableCell();
            // The header shows the label from FormulaParser.IndexToLetter for the column's
            // OrderIndex.
            c.InnerText = FormulaParser.IndexToLetter(col.OrderIndex);
            // Only the column whose OrderIndex equals the clamped selection gets the selected
            // class.
            if (_SelectedColIndex == col.OrderIndex)
            {
                c.Attributes.Add("class", "selectedTitleCell");
            }
            else
            {
                c.Attributes.Add("class", "titleCell");
            }
            c.Attributes.Add("onclick", "OnHeaderDefineColCellClick(this)");
            // GUID ties every cell to its column; RES carries the string from
            // ReportConvertor.RptColResToString, kept only on this header cell.
            c.Attributes.Add("GUID", col.InnerID.ToString());
            c.Attributes.Add("RES", ReportConvertor.RptColResToString(col));
            // Rows[0] through Rows[19] must already exist in ColTable, and each call adds exactly
            // one cell to each of them.
            ColTable.Rows[0].Cells.Add(c);

            #endregion

            #region 第二行，Title1

            c = CreateColHeaderCell(col.Title1, ficused);
            // The factory leaves the td without a class, so the shared cell1 class is assigned
            // here and on every following row.
            c.Attributes["class"] = tdclass;
            c.Attributes.Add("GUID", col.InnerID.ToString());
            ColTable.Rows[1].Cells.Add(c);

            #endregion

            #region 第三行，Title2

            c = CreateColHeaderCell(col.Title2, ficused);
            c.Attributes.Add("class", tdclass);
            c.Attributes.Add("GUID", col.InnerID.ToString());
            ColTable.Rows[2].Cells.Add(c);

            #endregion

            #region 第四行，Title3

            c = CreateColHeaderCell(col.Title3, ficused);
            c.Attributes.Add("class", tdclass);
            c.Attributes.Add("GUID", col.InnerID.ToString());
            ColTable.Rows[3].Cells.Add(c);

            #endregion

            #region 第五行。BasePeriod

            c = CreateColBasePeriodCell(col.BasePeriodString, ficused);
            c.Attributes.Add("class", tdclass);
            c.Attributes.Add("GUID", col.InnerID.ToString());
            ColTable.Rows[4].Cells.Add(c);

            #endregion

            #region 第六行。列类型类

            c = CreateColTypeCell(col.ColumnType, ficused);
            c.Attributes.Add("class", tdclass);
            c.Attributes.Add("GUID", col.InnerID.ToString());
            ColTable.Rows[5].Cells.Add(c);

            #endregion

            #region 第七行。列宽度

            c = CreateColWidthCell(col.Width, ficused);
            c.Attributes.Add("class", tdclass);
            c.Attributes.Add("GUID", col.InnerID.ToString());
            ColTable.Rows[6].Cells.Add(c);

            #endregion

            #region 第八行。列公式

            c = CreateColFormulaCell(col.Formula, ficused);
            c.Attributes.Add("class", tdclass);
            c.Attributes.Add("GUID", col.InnerID.ToString());
            ColTable.Rows[7].Cells.Add(c);

            #endregion

            #region 第九行。账簿

            // Ledger, department and location choices are shown only for BalanceDifference,
            // OpeningBalance and PercentDifference columns; for other types the cell is still
            // built, hidden, so every column adds a cell to every row and the grid stays aligned.
            if (col.ColumnType == RPTColumnType.BalanceDifference || col.ColumnType == RPTColumnType.OpeningBalance
                || col.ColumnType == RPTColumnType.PercentDifference)
            {
                c = CreateColLedgerIDCell(col.LedgerID, ficused);
            }
            else
            {
                c = CreateColLedgerIDCell(col.LedgerID, "none", ficused);
            }
            c.Attributes.Add("class", tdclass);
            c.Attributes.Add("GUID", col.InnerID.ToString());
            ColTable.Rows[8].Cells.Add(c);

            #endregion

            #region 第十行。部门

            // Same three column types as the ledger row decide whether the department dropdown is
            // displayed.
            if (col.ColumnType == RPTColumnType.BalanceDifference || col.ColumnType == RPTColumnType.OpeningBalance
                || col.ColumnType == RPTColumnType.PercentDifference)
            {
                c = CreateDepartmentDropDown(col.DepartmentFilter
                    , "130px", "OnHeaderDefineColCellChildNodeClick(this)", ficused);
            }
            else
            {
                c = CreateDepartmentDropDown(col.DepartmentFilter
                    , "130px", "OnHeaderDefineColCellChildNodeClick(this)", "none", ficused);
            }
            c.Attributes.Add("class", tdclass);
            c.Attributes.Add("GUID", col.InnerID.ToString());
            ColTable.Rows[9].Cells.Add(c);

            #endregion

            #region 第十一行。机构

           
            // Same visibility rule for the location dropdown, reading BranchFilter.
            if (col.ColumnType == RPTColumnType.BalanceDifference || col.ColumnType == RPTColumnType.OpeningBalance
                || col.ColumnType == RPTColumnType.PercentDifference)
            {
                c = CreateLocationDropDown(col.BranchFilter,
                    "130px", "OnHeaderDefineColCellChildNodeClick(this)", ficused);
            }
            else
            {
                c = CreateLocationDropDown(col.BranchFilter,
                    "130px", "OnHeaderDefineColCellChildNodeClick(this)", "none", ficused);
            }
            c.Attributes.Add("class", tdclass);
            c.Attributes.Add("GUID", col.InnerID.ToString());
            ColTable.Rows[10].Cells.Add(c);

            #endregion

            #region 第十二行 。是否显示

            // The visible flag checkbox has no FICLinked styling.
            c = CreateColCheckBoxCell(col.Visible);
            c.Attributes.Add("class", tdclass);
            c.Attributes.Add("GUID", col.InnerID.ToString());
            ColTable.Rows[11].Cells.Add(c);

            #endregion

            #region 第十三行。数据显示选项类

            c = CreateColDisplayFormatCell(col.DisplayFormat, ficused);
            c.Attributes.Add("class", tdclass);
            c.Attributes.Add("GUID", col.InnerID.ToString());
            ColTable.Rows[12].Cells.Add(c);

            #endregion

            #region 第十四行 。小数点

            // Decimals are shown for the three balance types plus Verify, Comment and Description;
            // passing an empty display leaves the select visible.
            if (col.ColumnType == RPTColumnType.BalanceDifference ||
                       col.ColumnType == RPTColumnType.OpeningBalance ||
                       col.ColumnType == RPTColumnType.PercentDifference ||
                        col.ColumnType == RPTColumnType.Verify ||
                        col.ColumnType == RPTColumnType.Comment ||
                         col.ColumnType == RPTColumnType.Description)
            {
                c = CreateColDigitsCell(col.DecimalPoints, "", ficused);
            }
            else
            {
                c = CreateColDigitsCell(col.DecimalPoints, "none", ficused);
            }
            c.Attributes.Add("class", tdclass);
            c.Attributes.Add("GUID", col.InnerID.ToString());
            ColTable.Rows[13].Cells.Add(c);

            #endregion

            #region 第十五行。部门类型过滤

            // Rows 14 to 18 hold the five view filters of the column, all built with the same
            // 130px input.
            c = CreateFilterByDepartmentCell(col.ViewFilter_DepartmentType, ficused);
            c.Attributes.Add("class", tdclass);
            c.Attributes.Add("GUID", col.InnerID.ToString());
            ColTable.Rows[14].Cells.Add(c);

            #endregion

            #region 第十六行。部门过滤

            c = CreateFilterByDepartmentCell(col.ViewFilter_Department, ficused);
            c.Attributes.Add("class", tdclass);
            c.Attributes.Add("GUID", col.InnerID.ToString());
            ColTable.Rows[15].Cells.Add(c);

            #endregion

            #region 第十七行。部门名称过滤

            c = CreateFilterByDepartmentCell(col.ViewFilter_DepartmentName, ficused);
            c.Attributes.Add("class", tdclass);
            c.Attributes.Add("GUID", col.InnerID.ToString());
            ColTable.Rows[16].Cells.Add(c);

            #endregion

            #region 第十八行。机构过滤

            c = CreateFilterByDepartmentCell(col.ViewFilter_Location, ficused);
            c.Attributes.Add("class", tdclass);
            c.Attributes.Add("GUID", col.InnerID.ToString());
            ColTable.Rows[17].Cells.Add(c);

            #endregion

            #region 第十九行。机构名称过滤

            c = CreateFilterByDepartmentCell(col.ViewFilter_LocationName, ficused);
            c.Attributes.Add("class", tdclass);
            c.Attributes.Add("GUID", col.InnerID.ToString());
            ColTable.Rows[18].Cells.Add(c);

            #endregion

            #region 第二十行是删除项

            // A column referenced in the usage table is marked CanDelete 0; the delete link itself
            // is rendered either way.
            c = new HtmlTableCell();
            LiteralControl LinkBtn = CreateLinkButton(FRPTLanguage.GetResource(lgid, "RD021"), "OnDeleteColClick(this)");
            c.Controls.Add(LinkBtn);
            c.Attributes.Add("class", "cell1");
            if (ficused)
            {
                c.Attributes.Add("CanDelete", "0");
            }
            else
            {
                c.Attributes.Add("CanDelete", "1");
            }
            c.Attributes.Add("GUID", col.InnerID.ToString());
            // Row 19 is the last of the twenty rows that ColTable must provide.
            ColTable.Rows[19].Cells.Add(c);

            #endregion
        }

        #endregion



        #region 创建行数据
        /// <summary>
        /// 将行数据添加到界面上
        /// </summary>
        /// <param name="row"></param>
        protected virtual void AddRow(ReportRow row)
        {
            // Computed once per row and applied to its type, underline, text, number, editor,
            // department, location and ratio cells, and to the row's CanDelete flag.
            bool ficused = IsFICUsed(row.InnerID, false);

            HtmlTableRow tr = new HtmlTableRow();
            // GUID and the RptRowResToString text sit on the table row itself, unlike columns,
            // where they are placed per cell.
            tr.Attributes.Add("GUID", row.InnerID.ToString());
            tr.Attributes.Add("RES", ReportConvertor.RptRowResToString(row));

            HtmlTableCell c;
            // Only the row whose OrderIndex equals the clamped selection gets the selected number
            // cell.
            if (_SelectedRowIndex == row.OrderIndex)
            {
                c = CreateRowIndexCell(row.OrderIndex, true);
            }
            else
            {
                c = CreateRowIndexCell(row.OrderIndex, false);
            }
            tr.Cells.Add(c);

            // Cells follow a fixed order: number, type, negative, underline, bold, money symbol,
            // visible, description, HidenParentRow, indent, level, five hidden filters, the shared
            // editor, department, location, ratio and delete, 21 cells in total.
            c = CreateRowDataTypeCellWithRowTypeChange(row.RowType, ficused);
            tr.Cells.Add(c);

            // The four flag checkboxes never use FICLinked styling.
            c = CreateRowCheckBoxCell(row.Negative);
            tr.Cells.Add(c);

            c = CreateRowUnderLineCell(row.Underling, ficused);
            tr.Cells.Add(c);

            c = CreateRowCheckBoxCell(row.Bold);
            tr.Cells.Add(c);

            c = CreateRowCheckBoxCell(row.ShowMoneySymbol);
            tr.Cells.Add(c);

            c = CreateRowCheckBoxCell(row.Visible);
            tr.Cells.Add(c);

            c = CreateRowDescriptionCell(row.Description, ficused);
            tr.Cells.Add(c);

            c = CreateRowDescriptionCell(row.HidenParentRow, ficused);
            tr.Cells.Add(c);

            c = CreateRowIndentCell(row.Indent, ficused);
            tr.Cells.Add(c);

            c = CreateRowLevelCell(row.Level, ficused);
            tr.Cells.Add(c);


            #region 用作分析报表的数据过滤
            // The view filter cells are hidden but still built, so the cells after them keep the
            // same positions in every row.
            c = CreateRowViewFilterCell(row.ViewFilter_DepartmentType, ficused);
            c.Style.Add("display", "none");
            tr.Cells.Add(c);

            c = CreateRowViewFilterCell(row.ViewFilter_Department, ficused);
            c.Style.Add("display", "none");
            tr.Cells.Add(c);

            c = CreateRowViewFilterCell(row.ViewFilter_DepartmentName, ficused);
            c.Style.Add("display", "none");
            tr.Cells.Add(c);

            c = CreateRowViewFilterCell(row.ViewFilter_Location, ficused);
            c.Style.Add("display", "none");
            tr.Cells.Add(c);

            c = CreateRowViewFilterCell(row.ViewFilter_LocationName, ficused);
            c.Style.Add("display", "none");
            tr.Cells.Add(c);

            #endregion

            // One cell holds three editors, and only the one matching the row type is displayed:
            // the formula input for Formula, the filter table for Account and the constant select
            // for Const; other row types show none of them.
            c = new HtmlTableCell();
            c.Controls.Add(CreateRowAcctFormula(row.Formula, row.RowType == RPTRowType.Formula, ficused));
            c.Controls.Add(CreateAccountEmbedTable(row.AccountFilters,
                row.RowType == RPTRowType.Account, ficused));
            c.Controls.Add(CreateRowConst(row.ConstID, row.RowType == RPTRowType.Const, ficused));
            c.Width = "340px";
            c.Attributes.Add("class", "cell1");
            tr.Cells.Add(c);

            // Department and location dropdowns are displayed only for Account and Const rows and
            // are otherwise built hidden.
            if (row.RowType == RPTRowType.Account || row.RowType == RPTRowType.Const)
            {
                c = CreateDepartmentDropDown(row.DepartmentFilter,
                    "150px", "OnRowHeaderChildNodeClick(this)", ficused);
            }
            else
            {
                c = CreateDepartmentDropDown(row.DepartmentFilter,
                    "150px", "OnRowHeaderChildNodeClick(this)", "none", ficused);
            }
            c.Attributes.Add("class", "cell1");
            tr.Cells.Add(c);

            if (row.RowType == RPTRowType.Account || row.RowType == RPTRowType.Const)
            {
                c = CreateLocationDropDown(row.BranchFilter,
                    "150px", "OnRowHeaderChildNodeClick(this)", ficused);
            }
            else
            {
                c = CreateLocationDropDown(row.BranchFilter, "150px", "OnRowHeaderChildNodeClick(this)", "none", ficused);
            }
            c.Attributes.Add("class", "cell1");
            tr.Cells.Add(c);

            c = CreateRowRatioCell(row.Ratio, ficused);
            tr.Cells.Add(c);

            // For rows, CanDelete goes on the table row, while the delete cell only carries the
            // link.
            c = CreateRowDeleteCell();
            if (ficused)
            {
                tr.Attributes.Add("CanDelete", "0");
            }
            else
            {
                tr.Attributes.Add("CanDelete", "1");
            }
            c.Width = "50px";
            tr.Cells.Add(c);

            // Rows are appended in the order LoadRow passes them, after any rows already in
            // RowTable.
            RowTable.Rows.Add(tr);
        }

        #endregion
    
    }
}
