/*
 * Builds the drill-down view of one report cell as an HTML table and serves the general-ledger
 * transaction detail behind it. CreateDrillDownGLValueReport reads the drill type from
 * param.DrillBy: D is department, L is location and P is period. It gets summed values from
 * GetDrillDownGLValue, which builds SQL from the calculator's cell condition and folds the result
 * with GroupDirllDownGLValue. It then writes a block of account rows and a subtotal for each
 * group, followed by a grand total. Each detail cell carries the cell context as attributes and an
 * onclick calling ShowGLTran in the page. The two GetGLTranDetailTable overloads resolve the
 * account and dimension lists and return Excel bytes, a GlTran list or a provider result.
 */
using System;
using FI.Fifrs.DataProviders;
using FI.Fifrs.DataProviders.Common;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI.HtmlControls;

using FI.FIC.Models.FRPT;


namespace FI.FIC.FrsCalculator
{
    public abstract partial class ReportRender
    {
        #region Methods

        /// <summary>
        /// Returns an empty table when no calculator is attached. For D and L it expands
        /// param.DrillID into its direct children, falling back to DrillID itself when there are
        /// none. It runs one query per child and merges the results. For P it runs a single query
        /// over the whole cell. Group values are then collected in first-seen order, and each one
        /// becomes its own block of rows.
        /// </summary>
        public HtmlTable CreateDrillDownGLValueReport(FI.FIC.Contracts.DataObjects.FRS.CellParamData param)
        {
            HtmlTable rpttable = new HtmlTable();
            if (this._Calc == null)
            {
                return rpttable;
            }
            // depts holds the IDs to query one at a time; in period mode it stays empty and is not
            // read.
            List<string> depts = new List<string>();
            string groupbyfield = "OriDepartmentID";

            bool IsDrillDownByPeriod = param.DrillBy.ToUpper() == "P";

            if (param.DrillBy.ToUpper() == "D")
            {
                groupbyfield = "OriDepartmentID";
                // Each child ID becomes a separate query, filtered to that child's subtree inside
                // GetDrillDownGLValue.
                System.Data.DataTable deptable = FRPTService.GetDepartmentsByPid(param.DrillID);
                foreach (System.Data.DataRow dr in deptable.Rows)
                {
                    depts.Add(dr["ID"].ToString());
                }
                // A department with no children is queried by the drilled ID itself; the location
                // branch below does the same.
                if (depts.Count == 0)
                {
                    depts.Add(param.DrillID);
                }
            }
            else if (param.DrillBy.ToUpper() == "L")
            {
                groupbyfield = "OriLocationID";
                System.Data.DataTable loctable = FRPTService.GetLocationsByPid(param.DrillID);
                foreach (System.Data.DataRow dr in loctable.Rows)
                {
                    depts.Add(dr["ID"].ToString());
                }
                if (depts.Count == 0)
                {
                    depts.Add(param.DrillID);
                }
            }
            else
            {
                // Period drill groups by the AYM column that GetDrillDownGLValue adds in period
                // mode.
                groupbyfield = "AYM";
            }
            rpttable.Rows.Add(this.CreateDrillDownGLValueReportTitleRow(param.DrillBy));
            rpttable.Width = "300";
            decimal total = 0;
            // 日期下钻
            System.Data.DataTable valuetable = null;            
            if (IsDrillDownByPeriod)
            {
                // Period mode passes an empty drill ID, so no subtree filter is added; only the
                // cell condition and the extra department and location lists in param apply.
                valuetable =  this.GetDrillDownGLValue(param.DrillBy, "", param.RowID, param.ColID, param.AdlDepartments, param.AdlLocations);
            }
            else
            {
                // The first result becomes the target table and later results are appended with
                // CopyDataTable. This works because every call with the same DrillBy returns the
                // same column set from GroupDirllDownGLValue.
                for (int i = 0; i < depts.Count; i++)
                {
                    if (i == 0)
                    {
                        valuetable = this.GetDrillDownGLValue(param.DrillBy, depts[i], param.RowID, param.ColID,param.AdlDepartments,param.AdlLocations);
                    }
                    else
                    {
                        System.Data.DataTable valuetable1 =  this.GetDrillDownGLValue(param.DrillBy, depts[i], param.RowID, param.ColID, param.AdlDepartments, param.AdlLocations);
                        CopyDataTable(valuetable1, valuetable);
                    }
                }
            }            
            // Distinct group values, compared with CaseComparer, in the order they first occur in
            // the merged table.
            List<string> realdepts = new List<string>();
            foreach (DataRow dr in valuetable.Rows)
            {
                string deptid = RPTPubFun.GetFieldStringValue(dr[groupbyfield]);
                if (!realdepts.Contains(deptid, new CaseComparer()))
                {
                    realdepts.Add(deptid);
                }
            }
            // Decimal places come from the cell at RowID/ColID for a business-line report, or from
            // the column for other reports; the report-wide Digits is overwritten in both
            // branches.
            int digit = this.Report.Digits;
            if (this.Report is FI.FIC.Models.FRPT.BusinessLineReportInfo)
            {
                digit = ((this.Report as FI.FIC.Models.FRPT.BusinessLineReportInfo).GetCell_(param.RowID, param.ColID)).Digits(this.Report);
            }
            else
            {
                digit = this.Report.GetColumn(param.ColID).Digits(this.Report);
            }
            foreach (string deptid in realdepts)
            {
                // Filter for DataTable.Select, whose rows come back sorted by OriFullAccount. For
                // group field OriDepartmentID and ID 100 it is Value<>0 and OriDepartmentID='100'.
                // When the ReportDrillDownToZero license flag is set, the Value<>0 part is dropped
                // so zero rows are shown too.
                string deptvaluestr = "Value<>0 and " + groupbyfield + "='" + deptid + "'";
                if (FRSLicense.ReportDrillDownToZero)
                {
                    deptvaluestr = groupbyfield + "='" + deptid + "'";
                }
                System.Data.DataRow[] deptrows = valuetable.Select(deptvaluestr, "OriFullAccount");
                string deptname = "";
                // Display name is looked up for departments and locations; for period drill the
                // raw AYM value is shown.
                if (param.DrillBy == "D")
                {
                    deptname = FRPTService.GetDepartmentName(deptid);
                }
                else if (param.DrillBy == "L")
                {
                    deptname = FRPTService.GetLocationName(deptid);
                }
                else
                {
                    deptname = deptid;
                }
                // Appends the group's rows and subtotal and adds that subtotal into total; an
                // empty selection adds nothing.
                CreateDrillDownGLValueReport(param, rpttable, deptrows, deptid, deptname, digit,ref total);
            }
            // Grand total row: rowtype 2 makes it bold and gives it no link, and adddptcol false
            // means no group cell is emitted.
            rpttable.Rows.Add(this.CreateDrillDownGLValueReportRow(param, true, "", "", 1, "", this.LGId.GetResource("DD009"), "", total, this.Report.ValueUnit, digit, 2,false,"",""));
            return rpttable;
        }

        /// <summary>
        /// Header row with four cells lined up with a data row that has a group cell: group, two
        /// account parts and value. Only the first caption depends on the drill type.
        /// </summary>
        private HtmlTableRow CreateDrillDownGLValueReportTitleRow(string drillby)
        {
            HtmlTableRow titlerow = new HtmlTableRow();
            HtmlTableCell cell = new HtmlTableCell();
            if (drillby.ToUpper() == "D")
            {
                cell.InnerText = this.LGId.GetResource("DD011");
            }
            else if (drillby.ToUpper() == "L")
            {
                cell.InnerText = this.LGId.GetResource("DD003");
            }
            else
            {
                cell.InnerText = LGId.GetResource("DD018");
            }
            cell.HorizontalAlign(ALIGN_CENTER);
            cell.Width = "60";
            cell.CssClass("titleRowCell");
            titlerow.Cells.Add(cell);
            cell = new HtmlTableCell();
            cell.InnerText = this.LGId.GetResource("DD005");
            cell.Width = "70";
            cell.CssClass("titleRowCell");
            cell.HorizontalAlign(ALIGN_CENTER);
            titlerow.Cells.Add(cell);
            cell = new HtmlTableCell();
            cell.InnerText = this.LGId.GetResource("DD006");
            cell.Width = "40";
            cell.CssClass("titleRowCell");
            cell.HorizontalAlign(ALIGN_CENTER);
            titlerow.Cells.Add(cell);
            cell = new HtmlTableCell();
            cell.InnerText = this.LGId.GetResource("DD007");
            cell.Width = "130";
            cell.CssClass("titleRowCell");
            cell.HorizontalAlign(ALIGN_CENTER);
            titlerow.Cells.Add(cell);
            return titlerow;
        }
        /// <summary>
        /// Writes one group's block: a detail row per DataRow, then a subtotal row, and adds the
        /// subtotal to total. Only the first detail row gets the group cell, with a row span of
        /// datarows.Length + 1 so it also covers the subtotal; three accounts give a span of 4. An
        /// empty array returns at once and leaves total unchanged.
        /// </summary>
        private void CreateDrillDownGLValueReport(FI.FIC.Contracts.DataObjects.FRS.CellParamData param, HtmlTable rptTable, System.Data.DataRow[] datarows, string id, string dptname, int digits,ref decimal total)
        {
            if(datarows.Length==0)
            {
                return;
            }
            // Pairs of original and mapped column names. A row is highlighted when its mapped
            // value differs from the original one, or when FullAccount differs from
            // OriFullAccount.
            string groupbyfield = "OriDepartmentID";
            string groupbyfield2 = "DepartmentID";
           
            bool IsDrillDownByPeriod = param.DrillBy.ToUpper() == "P";

            if (param.DrillBy.ToUpper() == "L")
            {
                groupbyfield = "OriLocationID";
                groupbyfield2 = "LocationID";
            }
            else if (IsDrillDownByPeriod)
            {
                groupbyfield = "AYM";
                groupbyfield2 = "AYM";
            }

            decimal deptrowtotal = 0;
            deptrowtotal = 0;
            // isfirst is false only before the first row, so !isfirst selects the row that
            // receives the group cell.
            bool isfirst = false;
            foreach (DataRow deptrow in datarows)
            {
                decimal valuedec = 0;
                valuedec = 0;
                // A DBNull Value counts as zero in both the subtotal and the displayed amount.
                if (!Convert.IsDBNull(deptrow["Value"]))
                {
                    valuedec = Convert.ToDecimal(deptrow["Value"]);
                }
                deptrowtotal = deptrowtotal + valuedec;

                string acct = "";
                string subacct = "";
                SplitAccount(deptrow["OriFullAccount"].ToString(), out acct, out subacct);
                bool isspical = false;
                // Both comparisons ignore case, so a difference in letter case alone does not
                // highlight the row.
                if (string.Compare(deptrow["OriFullAccount"].ToString(), deptrow["FullAccount"].ToString(), true) != 0||string.Compare(deptrow[groupbyfield2].ToString(), deptrow[groupbyfield].ToString(), true) != 0)
                {
                    isspical = true;
                }

                string description = this.GetAccountDescription(deptrow["OriFullAccount"].ToString());
                if (IsDrillDownByPeriod)
                {
                    // Period mode writes this row's original department and location lists into
                    // param before building the row. SetDrillDownGLValueCellLink reads them from
                    // there, so the link carries this row's lists. The same two lists are also
                    // passed as adlids and oriadlids.
                    param.AdlDepartments = RPTPubFun.GetFieldStringValue(deptrow["ORIADLDEPIDS"]);
                    param.AdlLocations = RPTPubFun.GetFieldStringValue(deptrow["ORIADLLOCIDS"]);
                    rptTable.Rows.Add(this.CreateDrillDownGLValueReportRow(param, !isfirst, dptname, id, datarows.Length + 1, deptrow["OriFullAccount"].ToString(), acct, subacct, valuedec, Report.ValueUnit, digits, 0, isspical, RPTPubFun.GetFieldStringValue(deptrow["ORIADLDEPIDS"]), RPTPubFun.GetFieldStringValue(deptrow["ORIADLLOCIDS"]), description));
                }
                else
                {
                    // Other modes pass the mapped and original IDs of the other dimension,
                    // gathered by GroupDirllDownGLValue.
                    rptTable.Rows.Add(this.CreateDrillDownGLValueReportRow(param, !isfirst, dptname, id, datarows.Length + 1, deptrow["OriFullAccount"].ToString(), acct, subacct, valuedec, Report.ValueUnit, digits, 0, isspical, RPTPubFun.GetFieldStringValue(deptrow["ADLIDS"]), RPTPubFun.GetFieldStringValue(deptrow["ORIADLIDS"]), description));
                }
                isfirst = true;
            }
            // Subtotal row: rowtype 1 is bold with no link. The rowspan argument has no effect
            // because no group cell is added.
            rptTable.Rows.Add(this.CreateDrillDownGLValueReportRow(param, false, "", "", 1, "", this.LGId.GetResource("DD008"), "", deptrowtotal, Report.ValueUnit, digits, 1, false,"",""));
            total = total + deptrowtotal;            
        }

        /// <summary>
        /// Splits a full account into the main account and a sub-account. The main account is all
        /// but the last five characters. The sub-account is those five characters parsed as an
        /// integer and written with at least two digits. Example: 4000100003 gives 40001 and 03,
        /// and 4000100123 gives 40001 and 123. A non-numeric tail leaves subacct empty, and an
        /// empty account yields two empty strings. Any other input shorter than five characters
        /// makes Substring throw before the try block.
        /// </summary>
        private static void SplitAccount(string account,out string acct,out string subacct)
        {
            if(account=="")
            {
                acct = "";
                subacct = "";
                return;
            }
            acct = account.Substring(0, account.Length - 5);
            try
            {
                int intsubacct = Convert.ToInt32(account.Substring(account.Length - 5));
                subacct = intsubacct.ToString("d2");
            }
            catch (System.Exception)
            {
                subacct = "";
            }
        }
        /// <summary>
        /// Looks up the description of an exact account in the Accounts table, doubling single
        /// quotes for the SQL literal. Each matching row is added with AppendLine, so the text ends
        /// in a newline. No match returns an empty string, and the caller then adds no tooltip.
        /// </summary>
        private string GetAccountDescription(string account)
        {
            string result = string.Empty;
            DataTable table = FRPTService.GetDataTableBySQL(
                string.Format("select [Description] from [Accounts] where [Account]='{0}'", account.Replace("'", "''")));
            if (table.Rows.Count > 0)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                foreach (DataRow dr in table.Rows)
                {
                    sb.AppendLine(dr[0].ToString());
                }
                result = sb.ToString();
            }
            return result;
        }

        /// <summary>
        /// Overload without a description, used for the subtotal and total rows, which get no
        /// tooltip.
        /// </summary>
        private HtmlTableRow CreateDrillDownGLValueReportRow(FI.FIC.Contracts.DataObjects.FRS.CellParamData param, bool adddptcol, string dpt, string dptid, int rowspan, string account, string acct, string subacct, decimal value, FI.FIC.Contracts.DataObjects.FRS.RPTCellValueUnit unit, int digits, int rowtype, bool spicalBackcolor, string adlids, string oriadlids)
        {
           return this.CreateDrillDownGLValueReportRow(param, adddptcol, dpt, dptid, rowspan, account, acct, subacct, value, unit, digits, rowtype, spicalBackcolor, adlids, oriadlids, "");
        }
        /// <summary>
        /// Builds one row: an optional group cell, then account, sub-account and value cells.
        /// rowtype 0 is a detail row whose cells get the click attributes, plus the tooltip on the
        /// two account cells. Rowtypes 1 and 2 are bold summary rows with no link. spicalBackcolor
        /// paints the three data cells orange, never the group cell.
        /// </summary>
        private HtmlTableRow CreateDrillDownGLValueReportRow(FI.FIC.Contracts.DataObjects.FRS.CellParamData param, bool adddptcol, string dpt, string dptid, int rowspan, string account, string acct,string subacct, decimal value, FI.FIC.Contracts.DataObjects.FRS.RPTCellValueUnit unit, int digits, int rowtype, bool spicalBackcolor, string adlids, string oriadlids, string description)
        {
            HtmlTableRow rptTableRow = new HtmlTableRow();
            HtmlTableCell cell;
            if(adddptcol)
            {
                cell= new HtmlTableCell();
                // The group name is HTML-encoded here, and RowSpan lets this one cell cover the
                // rest of the block.
                cell.InnerText = HttpUtility.HtmlEncode(dpt);
                cell.RowSpan = rowspan;
                rptTableRow.Cells.Add(cell);
            }
            cell= new HtmlTableCell();
            cell.InnerText = acct;
            if (spicalBackcolor )
            {
                cell.Style.Add("background-color", "#FF9900");
            }
            if (rowtype > 0)
            {
                cell.Style["font-weight"] = "bold";
            }
            if (rowtype == 0)
            {
                if (!string.IsNullOrEmpty(description))
                {
                    cell.Attributes.Add("title", description);
                }
                this.SetDrillDownGLValueCellLink(param, cell, dptid, account,adlids,oriadlids);
            }
            rptTableRow.Cells.Add(cell);

            cell = new HtmlTableCell();
            cell.InnerText = subacct;
            if (spicalBackcolor)
            {
                cell.Style.Add("background-color", "#FF9900");
            }
            if (rowtype > 0)
            {
                cell.Style["font-weight"] = "bold";
            }
            if (rowtype == 0)
            {
                if (!string.IsNullOrEmpty(description))
                {
                    cell.Attributes.Add("title", description);
                }
                this.SetDrillDownGLValueCellLink(param, cell, dptid, account, adlids, oriadlids);
            }
            rptTableRow.Cells.Add(cell);

            cell = new HtmlTableCell();
            // The amount is formatted with the report's value unit and the cell's digits and set
            // as inner HTML.
            cell.InnerHtml = ReportCalculator.FormatNumber(value, (FI.FIC.Contracts.DataObjects.FRS.RPTDigitalFormat)1, unit, digits,false);

            if (spicalBackcolor)
            {
                cell.Style.Add("background-color", "#FF9900");
            }
            cell.HorizontalAlign(ALIGN_RIGHT);
            if (rowtype > 0)
            {
                cell.Style["font-weight"] = "bold";
            }
            if (rowtype == 0)
            {
                this.SetDrillDownGLValueCellLink(param, cell, dptid, account, adlids, oriadlids);
            }
            rptTableRow.Cells.Add(cell);
            return rptTableRow;
        }

        /// <summary>
        /// Makes a cell clickable and stores the cell context as attributes for the page's
        /// ShowGLTran script. These are report, row, column, period range, drill type and ID, full
        /// account, calc and value type, plus the extra ID lists. In the department and location
        /// lists the separator character with code 0xC8 is replaced by underscores, the same joiner
        /// used for ADLIDS.
        /// </summary>
        private void SetDrillDownGLValueCellLink(FI.FIC.Contracts.DataObjects.FRS.CellParamData param, HtmlTableCell cell, string dptid, string account,string adlids,string oriadlids)
        {
            cell.Style["cursor"] = "pointer";
            cell.Attributes.Add("RptID", param.RptID.ToString());
            cell.Attributes.Add("RowID", param.RowID.ToString());
            cell.Attributes.Add("ColID", param.ColID.ToString());
            cell.Attributes.Add("CellFromYM", param.CellFromYM);
            cell.Attributes.Add("CellToYM", param.CellToYM);
            cell.Attributes.Add("DrillBy", param.DrillBy); 
            cell.Attributes.Add("DrillID", dptid);
            cell.Attributes.Add("Account", account);
            cell.Attributes.Add("CalcID", param.CalcID.ToString());
            cell.Attributes.Add("ValueType", param.ValueType.ToString());
            char spliter = Convert.ToChar(0xc8);
            cell.Attributes.Add("ADLDEPT", param.AdlDepartments.Replace(spliter, '_'));
            cell.Attributes.Add("ADLLOC", param.AdlLocations.Replace(spliter, '_'));
            cell.Attributes.Add("ADLIDS", adlids);
            cell.Attributes.Add("ORIADLIDS", oriadlids);
            cell.Attributes.Add("onclick", "ShowGLTran(this);");
        }

        /// <summary>
        /// 钻取报表下级数据
        /// </summary>
        private DataTable GetDrillDownGLValue(string drillBy, string drillid, int rowid, int colid, string adldepts, string adllocs)
        {
            // Builds and runs the grouped SQL for one drill target; the base WHERE comes from the
            // calculator's condition for this row and column.
            ReportRow row = this._Report.GetRow(rowid);
            ReportColumn column = this._Report.GetColumn(colid);
            bool IsDrillDownByPeriod = drillBy.ToUpper() == "P";

            // The drill mode is set on the shared calculator before GetQueryCondition runs, and it
            // stays set after this method returns.
            this._Calc.IsDrillDownByPeriod = IsDrillDownByPeriod;

            string condition = _Calc.GetQueryCondition(row, column, "");
            string thiscondition = "";
            // A blank drillid adds no subtree filter, and period mode always passes one. For D or
            // L the filter keeps rows whose mapped ID lies in the subtree returned by the database
            // function, with quotes doubled.
            if (drillid.Trim() != "")
            {
                if (drillBy.ToUpper() == "D")
                {
                    thiscondition = string.Format(" ({0} in (select ID from dbo.GetDepartmentWithAllChild('{1}')))", "DepartmentID", drillid.Replace("'", "''"));
                }
                else if (drillBy.ToUpper() == "L")
                {
                    thiscondition = string.Format(" ({0} in (select ID from dbo.GetLocationWithAllChild('{1}')))", "LocationID", drillid.Replace("'", "''"));
                }
            }
            condition = CalculatorHelper.ConcatSQLCondition(condition, thiscondition);
            // The extra department and location lists are separated by the character with code
            // 0xC8. Each non-blank entry is converted by the calculator and joined to the
            // condition.
            char spliter=Convert.ToChar(0xc8);//&#200;
            foreach (string dep in adldepts.Split(new char[] { spliter }))
            {
                if (dep.Trim() != "")
                {
                    thiscondition = this._Calc.ConvertDepartmentToSQLCondition(dep.Trim());
                    condition = CalculatorHelper.ConcatSQLCondition(condition, thiscondition);
                }
            }
            foreach (string loc in adllocs.Split(new char[] { spliter }))
            {
                if (loc.Trim() != "")
                {
                    thiscondition = this._Calc.ConvertLocationFilterToSQLCondition(loc.Trim());
                    condition = CalculatorHelper.ConcatSQLCondition(condition, thiscondition);
                }
            }
            // Columns both selected and grouped by; period mode adds AYM. groupfield only sets the
            // first sort key.
            string displayfield = "DepartmentID,OriDepartmentID,LocationID,OriLocationID,OriFullAccount,FullAccount";

            string groupfield = "OriDepartmentID";

            if (drillBy.ToUpper() == "L")
            {
                groupfield = "OriLocationID";
            }
            else if (IsDrillDownByPeriod)
            {
                groupfield = "AYM";
                displayfield = "DepartmentID,OriDepartmentID,LocationID,OriLocationID,OriFullAccount,FullAccount,AYM";
            }
            // Example for D with a negative row and data field F: select <fields>,-1*sum(F) as
            // Value from <ledger table>, then the optional where, group by <fields> and order by
            // OriDepartmentID,OriFullAccount.
            string sql = string.Format("select {3},{0}sum({1}) as Value from {2}", 
                row.Negative? "-1*":"", 
                column.ColumnType.GetDataFieldName(IsDrillDownByPeriod), 
                _Calc.GetDataTableName(column.LedgerID), displayfield);
            //For businesslinereport
            if (this.Report is FI.FIC.Models.FRPT.BusinessLineReportInfo)
            {
                // Business-line reports take the sign from the cell's IsNegative instead of the
                // row's Negative.
                ReportCell cell = ((this.Report as FI.FIC.Models.FRPT.BusinessLineReportInfo).GetCell_(rowid, colid));
                sql = string.Format("select {3},{0}sum({1}) as Value from {2}", 
                    cell.IsNegative ? "-1*" : "", 
                    column.ColumnType.GetDataFieldName(IsDrillDownByPeriod), 
                    _Calc.GetDataTableName(column.LedgerID), displayfield);
            }

            if (condition.Trim() != "")
            {
                sql += " where " + condition;
            }
            sql += string.Format(" group by {0}  order by {1},OriFullAccount", displayfield, groupfield);
            DataTable src = FRPTService.GetDataTableBySQL(sql);
            // Rows that differ only in columns outside the drill key are folded together by
            // GroupDirllDownGLValue.
            return GroupDirllDownGLValue(src,drillBy);
        }

        /// <summary>
        /// True when v equals one of the '_'-separated parts of s, compared exactly. For s A_B, v B
        /// gives true and v AB gives false.
        /// </summary>
        private bool IsInString(string s, string v)
        {
            List<string> al = s.Split(new char[] { '_' }).ToList();
            if (al.Contains(v))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Folds the query rows into one row per combination of group field, mapped group field,
        /// OriFullAccount and FullAccount, compared case-insensitively, and adds their Values. For
        /// D the other dimension is location and for L it is department; its mapped and original
        /// IDs go into ADLIDS and ORIADLIDS. Period mode keys on AYM and gathers four lists: mapped
        /// and original departments and locations. Each source row scans every row built so far, so
        /// the work grows with the square of the row count.
        /// </summary>
        private DataTable GroupDirllDownGLValue(DataTable src,string drillBy)
        {
            string groupbyfield = "OriDepartmentID";
            string groupbyfield1 = "DepartmentID";
            string adlgroupbyfield = "OriLocationID";
            string adlgroupbyfield1 = "LocationID";

            bool IsDrillDownByPeriod = drillBy.ToUpper() == "P";
            if (drillBy.ToUpper() == "L")
            {
                groupbyfield = "OriLocationID";
                groupbyfield1 = "LocationID";
                adlgroupbyfield = "OriDepartmentID";
                adlgroupbyfield1 = "DepartmentID";
            }
            else if (IsDrillDownByPeriod)
            {
                groupbyfield = "AYM";
                groupbyfield1 = "AYM";
            }
            // The output schema is fixed per drill mode, and the callers read Value,
            // OriFullAccount, FullAccount and the ID-list columns by these names.
            DataTable dt = new DataTable();
            dt.Columns.Add(groupbyfield, typeof(string));
            dt.Columns.Add("OriFullAccount", typeof(string));
            dt.Columns.Add("FullAccount", typeof(string));
            dt.Columns.Add("Value", typeof(decimal));
            if (IsDrillDownByPeriod)
            {
                dt.Columns.Add("ADLDEPIDS", typeof(string));
                dt.Columns.Add("ORIADLDEPIDS", typeof(string));
                dt.Columns.Add("ADLLOCIDS", typeof(string));
                dt.Columns.Add("ORIADLLOCIDS", typeof(string));
            }
            else
            {
                dt.Columns.Add(groupbyfield1, typeof(string));
                dt.Columns.Add("ADLIDS", typeof(string));
                dt.Columns.Add("ORIADLIDS", typeof(string));
            }
            foreach (DataRow dr in src.Rows)
            {
                string mdeptid = RPTPubFun.GetFieldStringValue(dr[groupbyfield]);
                //部门大概账视图调整的部门对应的不是部门维度的
                string mdeptid1 ;
                // In period mode both key fields are AYM, so the second key repeats the first.
                if(IsDrillDownByPeriod)
                {
                    mdeptid1=mdeptid;
                }
                else
                {
                    mdeptid1 = RPTPubFun.GetFieldStringValue(dr[groupbyfield1]);
                }
                string morgaccount = RPTPubFun.GetFieldStringValue(dr["OriFullAccount"]);
                string maccount = RPTPubFun.GetFieldStringValue(dr["FullAccount"]);
                bool add = false;
                foreach (DataRow dr1 in dt.Rows)
                {
                    string deptid = RPTPubFun.GetFieldStringValue(dr1[groupbyfield]);
                    string deptid1;
                    if (IsDrillDownByPeriod)
                    {
                        deptid1 = deptid;
                    }
                    else
                    {
                        deptid1 = RPTPubFun.GetFieldStringValue(dr1[groupbyfield1]);
                    }
                    string orgaccount = RPTPubFun.GetFieldStringValue(dr1["OriFullAccount"]);
                    string account = RPTPubFun.GetFieldStringValue(dr1["FullAccount"]);
                    if (string.Compare(mdeptid, deptid, true) == 0 && string.Compare(mdeptid1, deptid1, true) == 0 && string.Compare(morgaccount, orgaccount, true) == 0 && string.Compare(maccount, account, true) == 0)
                    {
                        // Values are summed, and the ID lists below record which other-dimension
                        // IDs were merged into this row.
                        dr1["Value"] = RPTPubFun.GetFieldDecimalValue(dr1["Value"]) + RPTPubFun.GetFieldDecimalValue(dr["Value"]);

                        if (IsDrillDownByPeriod)
                        {
                            // Period mode skips IDs already listed, using IsInString, and an empty
                            // list is simply replaced by the new ID. Example: ADLDEPIDS 10 plus
                            // DepartmentID 20 gives 10_20, and a later row with 10 leaves it at
                            // 10_20.
                            string newid = RPTPubFun.GetFieldStringValue(dr1["ADLDEPIDS"]);
                            string newid1, newid2, newid3, newid4;
                            if (newid == "")
                            {
                                newid = RPTPubFun.GetFieldStringValue(dr["DepartmentID"]);
                            }
                            else
                            {
                                newid1 = RPTPubFun.GetFieldStringValue(dr["DepartmentID"]);
                                if (!IsInString(newid, newid1))
                                {
                                    newid = newid + "_" + newid1;
                                }
                            }
                            dr1["ADLDEPIDS"] = newid;
                            newid = RPTPubFun.GetFieldStringValue(dr1["ORIADLDEPIDS"]);
                            if (newid == "")
                            {
                                newid = RPTPubFun.GetFieldStringValue(dr["OriDepartmentID"]);
                            }
                            else
                            {
                                newid2 = RPTPubFun.GetFieldStringValue(dr["OriDepartmentID"]);
                                if (!IsInString(newid, newid2))
                                {
                                    newid = newid + "_" + newid2;
                                }
                            }
                            dr1["ORIADLDEPIDS"] = newid;

                            newid = RPTPubFun.GetFieldStringValue(dr1["ADLLOCIDS"]);
                            if (newid == "")
                            {
                                newid = RPTPubFun.GetFieldStringValue(dr["LocationID"]);
                            }
                            else
                            {
                                newid3 = RPTPubFun.GetFieldStringValue(dr["LocationID"]);
                                if (!IsInString(newid, newid3))
                                {
                                    newid = newid + "_" + newid3;
                                }
                            }
                            dr1["ADLLOCIDS"] = newid;
                            newid = RPTPubFun.GetFieldStringValue(dr1["ORIADLLOCIDS"]);
                            if (newid == "")
                            {
                                newid = RPTPubFun.GetFieldStringValue(dr["OriLocationID"]);
                            }
                            else
                            {
                                newid4 = RPTPubFun.GetFieldStringValue(dr["OriLocationID"]);
                                if (!IsInString(newid, newid4))
                                {
                                    newid = newid + "_" + newid4;
                                }
                            }
                            dr1["ORIADLLOCIDS"] = newid;
                        }
                        else
                        {
                            // Non-period lists append each new ID after '_' with no IsInString
                            // check; LocationID L1 followed by L2 gives L1_L2.
                            string newid = RPTPubFun.GetFieldStringValue(dr1["ADLIDS"]);
                            if (newid == "")
                            {
                                newid = RPTPubFun.GetFieldStringValue(dr[adlgroupbyfield1]);
                            }
                            else
                            {
                                newid = newid + "_" + RPTPubFun.GetFieldStringValue(dr[adlgroupbyfield1]);
                            }
                            dr1["ADLIDS"] = newid;

                            newid = RPTPubFun.GetFieldStringValue(dr1["ORIADLIDS"]);
                            if (newid == "")
                            {
                                newid = RPTPubFun.GetFieldStringValue(dr[adlgroupbyfield]);
                            }
                            else
                            {
                                newid = newid + "_" + RPTPubFun.GetFieldStringValue(dr[adlgroupbyfield]);
                            }
                            dr1["ORIADLIDS"] = newid;
                        }
                        add = true;
                        // Keys are unique within dt, so the scan stops at the first match.
                        break;
                    }
                }
                if (!add)
                {
                    // No match: a new row is started from this source row, and its ID lists are
                    // seeded with the row's own IDs.
                    DataRow dr2 = dt.NewRow();
                    dr2["OriFullAccount"] = morgaccount;
                    dr2["FullAccount"] = maccount;
                    dr2["Value"] = dr["Value"];
                    if (IsDrillDownByPeriod)
                    {
                        dr2["ADLDEPIDS"] = dr["DepartmentID"];
                        dr2["ORIADLDEPIDS"] = dr["OriDepartmentID"];
                        dr2["ADLLOCIDS"] =dr["LocationID"];
                        dr2["ORIADLLOCIDS"] = dr["OriLocationID"];
                        // In period mode AYM is the group field, so the key is set here instead of
                        // in the branch below.
                        dr2["AYM"] = dr["AYM"];
                    }
                    else
                    {
                        dr2[groupbyfield] = mdeptid;
                        dr2[groupbyfield1] = mdeptid1;
                        dr2["ADLIDS"] = dr[adlgroupbyfield1];
                        dr2["ORIADLIDS"] = dr[adlgroupbyfield];
                    }
                    
                    dt.Rows.Add(dr2);
                }
            }
            return dt;
        }
        /// <summary>
        /// Appends copies of the src rows into dest with ImportRow, so values carry over only into
        /// columns whose names match.
        /// </summary>
        private void CopyDataTable(DataTable src,DataTable dest)
        {
            foreach (DataRow dr in src.Rows)
            {
                dest.ImportRow(dr);
            }
        }
       
        /// <summary>
        /// 生成账务凭证到MemoryOject中
        /// </summary>
        public object GetGLTranDetailTable(
            string drillBy, string drillid, string account, 
            int year, int month, int rowid, int colid, 
            string adldepts, string adllocs, string adlids, 
            string oriadlids, string languageCode,
            System.Collections.Generic.List<string> titles,
            System.Collections.Generic.List<string> subTitles)
        {
            // Returns Excel bytes or a List<GlTran>, so callers must check the runtime type. With
            // no calculator it returns an empty list.
            if (this._Calc == null)
            {
                return new System.Collections.Generic.List<GlTran>();
            }
            // Digits are chosen as in CreateDrillDownGLValueReport and are passed on to the Excel
            // export.
            int digits = this.Report.Digits;
            if (this.Report is FI.FIC.Models.FRPT.BusinessLineReportInfo)
            {
                FI.FIC.Models.FRPT.BusinessLineReportInfo blrpt = (FI.FIC.Models.FRPT.BusinessLineReportInfo)(this.Report);
                digits = ((blrpt.GetCell_(rowid, colid)).Digits(this.Report)); 
            }
            else
            {
                digits = ((this.Report.GetColumn(colid)).Digits(this.Report)); 
            }
            string[] depts = new string[] { };
            // For D and L the drill ID is expanded with its descendants through the calculator's
            // ACL, scoped by the report's InnerID. For period drill depts stays empty, and the
            // department and location lists from the link replace adlids and oriadlids.
            if (drillBy == "D")
            {
                depts = this._Calc.ACL.GetDepartmentsWithChild(drillid,this.Report.InnerID.ToString());
            }
            else if (drillBy == "L")
            {
                depts = this._Calc.ACL.GetLocationsWithChild(drillid, this.Report.InnerID.ToString());
            }
            else
            {
                adlids = adldepts;
                oriadlids = adllocs;
            }

            // The account is split as in SplitAccount, but the sub-account gets no padding:
            // 4000100003 gives 40001 and 3. These lines sit outside the try, so a short or
            // non-numeric account throws to the caller instead of being logged.
            string acct = account.Substring(0, account.Length - 5);
            string subacct = account.Substring(account.Length - 5);
            int a = System.Convert.ToInt32(subacct);
            subacct = a.ToString();

            try
            {

                // When an IFifrsDataProvider2 exists for the column's ledger, the Excel export is
                // tried first, with titles and subTitles as headings. A null result falls back to
                // the GlTran list.
                FI.Fifrs.DataProviders.Common.IFifrsDataProvider2 provider2 = FDataProvider.GetProvider2(this.Report.GetColumn(colid).LedgerID);
                if (provider2 != null)
                {
                    byte[] transBytes = GlTransToExcel(year, month, acct, subacct, depts, drillBy, 
                        rowid, colid, adlids, oriadlids, 
                        provider2, languageCode,digits,
                        titles,subTitles);
                    if (transBytes == null)
                    {
	                    // A null list is turned into an empty one so the caller never receives
	                    // null.
	                    List<GlTran> list = GetGLTransDetail(year, month, acct, subacct, depts, drillBy, rowid, colid, adlids, oriadlids);
                        if (list == null)
                        {
                            list = new List<GlTran>();
                        }
                        return list;
	                }
	                else
	                {
	                    return transBytes;
	                }
               }
               else
               {
                   List<GlTran> list1 = GetGLTransDetail(year, month, acct, subacct, depts, drillBy, rowid, colid, adlids, oriadlids);
                   if (list1 == null)
                   {
                       list1 = new List<GlTran>();
                   }
                   return list1;
               }
            }catch(Exception ex)
            {
               // Any failure in the provider lookup, export or query is logged as a warning and
               // yields an empty list.
               RPTPubFun.WriteToLog("Warning","GetGLTranDetailTable","Get gltran detail failed: " + ex.ToString());
               return new System.Collections.Generic.List<GlTran>();
            }
        }

        /// <summary>
        /// 取得账务明细数据
        /// </summary>
        /// <returns></returns>
        public object GetGLTranDetailTable(string drillBy, string drillid, string account, int year, int month, int rowid, int colid, string adldepts, string adllocs, string adlids, string oriadlids, string languageCode,out int digits)
        {
            // digits is set before the calculator check, so the caller receives it even when the
            // result is an empty list.
            digits = this.Report.Digits;
            if (this.Report is FI.FIC.Models.FRPT.BusinessLineReportInfo)
            {
                FI.FIC.Models.FRPT.BusinessLineReportInfo blrpt = (FI.FIC.Models.FRPT.BusinessLineReportInfo)(this.Report);
                digits = ((blrpt.GetCell_(rowid, colid)).Digits(this.Report)); ;
            }
            else
            {
                digits = ((this.Report.GetColumn(colid)).Digits(this.Report)); ;
            }
            if (this._Calc == null)
            {
                return new System.Collections.Generic.List<GlTran>();
            }
            string[] depts = new string[] { };
            if (drillBy == "D")
            {
                depts = this._Calc.ACL.GetDepartmentsWithChild(drillid, this.Report.InnerID.ToString());
            }
            else if (drillBy == "L")
            {
                depts = this._Calc.ACL.GetLocationsWithChild(drillid, this.Report.InnerID.ToString());
            }
            else
            {
                adlids = adldepts;
                oriadlids = adllocs;
            }

            string acct = account.Substring(0, account.Length - 5);
            string subacct = account.Substring(account.Length - 5);
            int a = System.Convert.ToInt32(subacct);
            subacct = a.ToString();

            try
            {
                // With a provider2, that provider's GetGLTransDetail result is returned unchanged.
                // Without one, the list form is used and null is turned into an empty list.
                FI.Fifrs.DataProviders.Common.IFifrsDataProvider2 provider2 = FDataProvider.GetProvider2(this.Report.GetColumn(colid).LedgerID);
                if (provider2 != null)
                {
                    return GetGLTransDetail(year, month, acct, subacct, depts, drillBy, rowid, colid, adlids, oriadlids, provider2, languageCode,digits);
                }
                else
                {
                    List<GlTran> list1 = GetGLTransDetail(year, month, acct, subacct, depts, drillBy, rowid, colid, adlids, oriadlids);
                    if (list1 == null)
                    {
                        list1 = new List<GlTran>();
                    }
                    return list1;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged as a warning and answered with an empty list, as in the
                // other overload.
                RPTPubFun.WriteToLog("Warning", "GetGLTranDetailTable", "Get gltran detail failed: " + ex.ToString());
                return new System.Collections.Generic.List<GlTran>();
            }
        }

        #endregion Methods
    }
}
