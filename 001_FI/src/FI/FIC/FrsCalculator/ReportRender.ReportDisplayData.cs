/*
 * Fetches drill-down detail behind report cells and builds the display model of a whole report.
 * General-ledger transactions come from a ledger data provider as an object list, as HTML text or
 * as Excel bytes, and budget rows come from a SQL query; sign and value unit are applied to the
 * list and budget results. Each display build starts one worker thread per report row, limited by
 * a semaphore. The workers fill the shared fields _lstdisplayrows and _colhasnonzero, and the
 * build polls _threadcount until it reaches zero, then flattens the rows in report order, hides
 * blank or parent-hidden rows and all-zero columns, and stamps the refresh time. Because every
 * build resets these instance fields, builds on the same instance must not overlap.
 */
using System;
using FI.Fifrs.DataProviders;
using FI.Fifrs.DataProviders.Common;
using System.Xml.Linq;
using System.Xml.XPath;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.Models.FRPT;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using System.Threading;

namespace FI.FIC.FrsCalculator
{
    public abstract partial class ReportRender
    {
        /// <summary>
        /// Returns the ledger transactions behind one cell, already adjusted for display sign and
        /// value unit. The GlTran objects the provider returns are changed in place. If the
        /// column's ledger has no provider, the result is an empty list, never null.
        /// </summary>
        private List<GlTran> GetGLTransDetail(int year, int month, string acct, string subacct, string[] drillids, string drillby, int rowid, int colid, string adlids, string oriadlids)
        {
            List<string> crosscombine = new List<string>();
            // The drilled IDs become one of the two ID lists passed to the provider. Which
            // argument slot they fill depends on drillby.
            foreach (string id in drillids)
            {
                crosscombine.Add(id);
            }

            // The provider is chosen by the ledger of the column, so cells in different columns
            // can read different ledgers.
            FI.Fifrs.DataProviders.Common.IFifrsDataProvider provider = FDataProvider.GetProvider(Report.GetColumn(colid).LedgerID);
            if (provider == null)
            {
                return new List<GlTran>();
            }

            char sp = '_';

            List<GlTran> res = null;

            // For "D" the drilled IDs go in the first list slot and the IDs from oriadlids go in
            // the second. Splitting an empty oriadlids still gives one empty entry, and a null
            // oriadlids throws.
            if (drillby == "D")//D
            {
                string[] oridids = oriadlids.Split(sp);
                List<string> orilist = new List<string>();
                ConcatStringArray(orilist, oridids);

                res = provider.GetGLTrans(year, month, acct, subacct, crosscombine, orilist);

            }
            else if (drillby == "L")//L
            {
                string[] orilids = oriadlids.Split(sp);
                List<string> orilist = new List<string>();
                ConcatStringArray(orilist, orilids);

                res = provider.GetGLTrans(year, month, acct, subacct, orilist, crosscombine);
            }
            else
            {

                // For any other drillby value the drilled IDs are ignored, and both lists come
                // from the '_'-separated strings adlids and oriadlids.
                string[] dids = adlids.Split(sp);
                List<string> adllist = new List<string>();
                ConcatStringArray(adllist, dids);

                string[] oridids = oriadlids.Split(sp);
                List<string> orilist = new List<string>();
                ConcatStringArray(orilist, oridids);

                res = provider.GetGLTrans(year, month, acct, subacct, adllist, orilist);
            }

            // A null from the provider is normalised so the loops below and the callers can always
            // iterate the result.
            if (res == null)
            {
                res = new List<GlTran>();
            }
            int digits = Report.Digits;
            // Business-line reports take the sign from the cell. Other reports take it from the
            // row's Negative flag. In both cases a negative setting flips every amount, so 250
            // becomes -250.
            if (this.Report is BusinessLineReportInfo)//The above settings are invalid for 531, get value from the cell
            {
                ReportCell cell = ((BusinessLineReportInfo)this.Report).GetCell_(rowid, colid);
                digits = cell.Digits(this.Report);
                if (cell.IsNegative)
                {
                    foreach (GlTran tran in res)
                    {
                        tran.Amount = decimal.MinusOne * tran.Amount;
                    }
                }
            }
            else
            {
                ReportRow rptRow = Report.GetRow(rowid);
                digits = Report.GetColumn(colid).Digits(this.Report);
                if (rptRow.Negative)//If report row data is negative, reverse the transaction amount
                {
                    foreach (GlTran tran in res)
                    {
                        tran.Amount = decimal.MinusOne * tran.Amount;
                    }
                }
            }

            // The unit enum's integer value is used directly as the divisor. If that value were
            // 1000, an amount of 12500 would become 12.5. A value of 1 skips the loop.
            int tempUnit = (int)Report.ValueUnit;
            if (tempUnit != 1)
            {
                foreach (GlTran tran in res)
                {
                    tran.Amount /= tempUnit;
                }
            }

            return res;
        }

        /// <summary>
        /// Same list selection as the list overload, but the provider renders the transactions to
        /// text itself. No sign flip or unit division is done here. The caller's digits value and
        /// the language code are passed through, with null as the extra argument.
        /// </summary>
        private string GetGLTransDetail(int year, int month, string acct, string subacct, string[] drillids, string drillby, int rowid, int colid, string adlids, string oriadlids, FI.Fifrs.DataProviders.Common.IFifrsDataProvider2 provider2, string languageCode, int digits)
        {
            List<string> crosscombine = new List<string>();
            foreach (string id in drillids)
            {
                crosscombine.Add(id);
            }
          
            char sp = '_';
            string jsonResult;
            if (drillby == "D")//D
            {
                string[] oridids = oriadlids.Split(sp);
                List<string> orilist = new List<string>();
                ConcatStringArray(orilist, oridids);

                jsonResult = provider2.GetGLTransHtmlText(languageCode, year, month, acct, subacct, crosscombine, orilist, digits, null);

            }
            else if (drillby == "L")//L
            {
                string[] orilids = oriadlids.Split(sp);
                List<string> orilist = new List<string>();
                ConcatStringArray(orilist, orilids);

                jsonResult = provider2.GetGLTransHtmlText(languageCode, year, month, acct, subacct, orilist, crosscombine, digits, null);
            }
            else
            {

                string[] dids = adlids.Split(sp);
                List<string> adllist = new List<string>();
                ConcatStringArray(adllist, dids);

                string[] oridids = oriadlids.Split(sp);
                List<string> orilist = new List<string>();
                ConcatStringArray(orilist, oridids);

                jsonResult = provider2.GetGLTransHtmlText(languageCode, year, month, acct, subacct, adllist, orilist, digits, null);
            }

            return jsonResult;
        }

        /// <summary>
        /// Same list selection again, but the provider returns an Excel workbook as bytes. The
        /// titles and subtitles reach the provider as name/value pairs.
        /// </summary>
        private byte[] GlTransToExcel(int year, int month, string acct, string subacct, string[] drillids, string drillby, int rowid, int colid, string adlids, string oriadlids, FI.Fifrs.DataProviders.Common.IFifrsDataProvider2 provider2, string languageCode, int digits,List<string> titles,List<string> subTitles)
        {
            List<string> crosscombine = new List<string>();
            foreach (string id in drillids)
            {
                crosscombine.Add(id);
            }

            char sp = '_';
            byte[] bytes;
            List<KeyValuePair<string, string>> pass = new List<KeyValuePair<string, string>>();
            // Titles are joined with '@', so ["A","B"] is sent as "A@B". The receiver has to split
            // on the same character, which means a title that contains '@' would be split apart.
            KeyValuePair<string,string> pair = new KeyValuePair<string, string>("Title",string.Join("@",titles));
            pass.Add(pair);
            pair = new KeyValuePair<string, string>("SubTitle", string.Join("@", subTitles));
            pass.Add(pair);

            if (drillby == "D")//D
            {
                string[] oridids = oriadlids.Split(sp);
                List<string> orilist = new List<string>();
                ConcatStringArray(orilist, oridids);

                bytes = provider2.GlTransToExcel(languageCode, year, month, acct, subacct, crosscombine, orilist, digits, pass);

            }
            else if (drillby == "L")//L
            {
                string[] orilids = oriadlids.Split(sp);
                List<string> orilist = new List<string>();
                ConcatStringArray(orilist, orilids);

                bytes = provider2.GlTransToExcel(languageCode, year, month, acct, subacct, orilist, crosscombine, digits, pass);
            }
            else
            {

                string[] dids = adlids.Split(sp);
                List<string> adllist = new List<string>();
                ConcatStringArray(adllist, dids);

                string[] oridids = oriadlids.Split(sp);
                List<string> orilist = new List<string>();
                ConcatStringArray(orilist, oridids);

                bytes = provider2.GlTransToExcel(languageCode, year, month, acct, subacct, adllist, orilist, digits, pass);
            }

            return bytes;
        }

        /// <summary>
        /// Appends every element of each given sequence to destlist in order. Duplicates are kept
        /// and nothing is trimmed.
        /// </summary>
        private void ConcatStringArray(List<string> destlist, params IEnumerable<string>[] list)
        {

            foreach (IEnumerable<string> ie in list)
            {
                foreach (string s in ie)
                {
                    destlist.Add(s);
                }
            }
        }

        /// <summary>
        /// Returns the budget rows behind one cell, with YTD, MTD and QTD amounts sign-adjusted,
        /// scaled and rounded. It returns null when no calculator is attached. The WHERE clause is
        /// built in four layers: the row/column condition, then the drill filter, then all
        /// department filters, then all location filters.
        /// </summary>
        public DataTable GetBudgetDetailTable(string drillBy, string drillid, int rowid, int colid, string adldepts, string adllocs)
        {
            if (_Calc == null)
            {
                return null;
            }

            ReportRow rptRow = _Report.GetRow(rowid);
            ReportColumn rptCol = _Report.GetColumn(colid);

            string condition = _Calc.GetQueryCondition(rptRow, rptCol, "");

            string drillcondition = "";
            // A blank drillid adds no drill filter. Only "D" (in any case) filters by department
            // subtree; every other drillBy value filters by location subtree.
            if (drillid.Trim() != "")
            {
                if (drillBy.ToUpper() == "D")
                {
                    // Single quotes are doubled so the ID stays inside the SQL string literal:
                    // O'Neil becomes O''Neil.
                    drillcondition = string.Format(" ({0} in (select ID from dbo.GetDepartmentWithAllChild('{1}')))", "DepartmentID", drillid.Replace("'", "''"));
                }
                else
                {
                    drillcondition = string.Format(" ({0} in (select ID from dbo.GetLocationWithAllChild('{1}')))", "LocationID", drillid.Replace("'", "''"));
                }
            }

            condition = CalculatorHelper.ConcatSQLCondition(condition, drillcondition);

            // adldepts and adllocs use the character with code 200 as their separator, not a
            // comma.
            char charSep = System.Convert.ToChar(200);

            if (!string.IsNullOrEmpty(adldepts))
            {
                string deptcondition = string.Empty;
                // Repeated departments are removed before conversion, so each filter is added
                // once. Every department is converted to its own condition, and the combined
                // result is appended as one block.
                foreach (string dept in adldepts.Split(charSep).Distinct().ToArray<string>())
                {
                    string tempdc = _Calc.ConvertDepartmentToSQLCondition(dept);
                    deptcondition = CalculatorHelper.ConcatSQLCondition(deptcondition, tempdc);
                }

                condition = CalculatorHelper.ConcatSQLCondition(condition, deptcondition);
            }

            if (!string.IsNullOrEmpty(adllocs))
            {
                string loccondition = string.Empty;
                foreach (string loc in adllocs.Split(charSep).Distinct().ToArray<string>())
                {
                    string templc = _Calc.ConvertLocationFilterToSQLCondition(loc);
                    loccondition = CalculatorHelper.ConcatSQLCondition(loccondition, templc);
                }

                condition = CalculatorHelper.ConcatSQLCondition(condition, loccondition);
            }

            // The source table depends on the column's ledger. The original department, location
            // and account columns are aliased to the plain names the caller reads.
            string sql = "select OriDepartmentID as DepartmentID,OriLocationID as LocationID,AYM,OriAccount as Account,OriSubAccount as SubAccount,AYear,AMonth,YTDAmount,MTDAmount,QTDAmount"
                        + " from " + _Calc.GetDataTableName(rptCol.LedgerID);

            if (condition.Trim() != "")
            {
                sql += " where " + condition;
            }
            // Rows come newest period first, then by full account.
            sql += " order by AYM desc,OriFullAccount";
            DataTable dt = FRPTService.GetDataTableBySQL(sql);

            // Sign and digits default to the row and column. Business-line reports override both
            // from the cell, as in the transaction list overload.
            int unit = (int)Report.ValueUnit;
            bool isReverse = rptRow.Negative;
            int digits = rptCol.Digits(this.Report);
            if (this.Report is BusinessLineReportInfo)//The above settings are invalid for 531, get value from the cell
            {
                ReportCell cell = ((BusinessLineReportInfo)this.Report).GetCell_(rowid, colid);
                digits = cell.Digits(this.Report);
                isReverse = cell.IsNegative;
            }

            // Each of the three amounts is negated if needed, divided by the unit's integer value,
            // and rounded to digits. For example, with reversal on, 500 becomes -500 before the
            // division.
            foreach (DataRow row in dt.Rows)
            {
                decimal ytdamount = row["YTDAmount"].GetFieldDecimalValue();
                if (isReverse)
                {
                    ytdamount *= decimal.MinusOne;
                }
                row["YTDAmount"] = (ytdamount / unit).GetRoundValue(digits);

                decimal mtdamount = row["MTDAmount"].GetFieldDecimalValue();
                if (isReverse)
                {
                    mtdamount *= decimal.MinusOne;
                }
                row["MTDAmount"] = (mtdamount / unit).GetRoundValue(digits);

                decimal qtdamount = row["QTDAmount"].GetFieldDecimalValue();
                if (isReverse)
                {
                    qtdamount *= decimal.MinusOne;
                }
                row["QTDAmount"] = (qtdamount / unit).GetRoundValue(digits);
            }
            return dt;
        }

        /// <summary>
        /// Builds the full display model for the report. Department and location filters come
        /// either from comma-separated strings (fromFIC) or from the renderer's own Departments and
        /// Locations. Worker threads produce each row's display data, and the rows are then
        /// flattened and filtered.
        /// </summary>
        internal EReportDisplayData CreateReportDisplayData(string selectedDept, string selectedLoc, bool fromFIC)
        {
            DateTime fromdt = DateTime.Now;
            EReportDisplayData rpt = new EReportDisplayData();

            bool iscalced = false;
            var fromDate = RptDateConvert.ConvertYMString(FromYear, FromMonth);
            var toDate = RptDateConvert.ConvertYMString(ToYear, ToMonth);

            rpt.Title = GetTitle(DisplayTitle);

            rpt.FixedCols = Report.FixedCols;
            rpt.FixedRows = Report.FixedRows;

            rpt.Name = Report.Name;

            if (Report.DisplayReportingPeriod)
            {
                rpt.DateText = DateTitle;
            }

            if (Report.ValueUnit != RPTCellValueUnit.One)
            {
                rpt.UnitText = this.UnitToString();

            }

            rpt.ColWidths = new int[0] { };

            // Only visible columns get a width. Row cells and the hide-zero-column flags below are
            // matched to these widths by position.
            foreach (ReportColumn col in Report.VisibleColumns())
            {
                if (!col.Visible)
                {
                    continue;
                }
                Array.Resize(ref rpt.ColWidths, rpt.ColWidths.Length + 1);
                rpt.ColWidths[rpt.ColWidths.Length - 1] = col.Width;
            }

            // On a calculation error, the header fields and widths are still returned, but there
            // are no rows. Formula errors show a localized message; other errors show the
            // calculator's last error text. ErrorCode 4 marks this case.
            if (_Calc != null && _Calc.ErrorType != ReportCalcErrorTypes.None)
            {
                string err = "";
                if (_Calc.ErrorType == ReportCalcErrorTypes.Formula)
                {
                    err = FRPTLanguage.GetResource(LGId, "VP014");
                }
                else
                {
                    err = _Calc.LastError;
                }
                rpt.ErrorMessage = err;
                rpt.ErrorCode = 4;
                return rpt;
            }

            List<string> depttypeList = new List<string>();
            List<DataTable> deptchildren = new List<DataTable>();
            List<DataTable> locchildren = new List<DataTable>();
            List<string> deptlist = new List<string>();
            List<string> loclist;
            // Entries that are blank after trimming are dropped, and the rest are kept untrimmed,
            // so "A, B" yields "A" and " B". A null selection is replaced with "" so the workers
            // always receive a string.
            if (fromFIC)
            {
                deptlist = new List<string>();
                if (!string.IsNullOrEmpty(selectedDept))
                {
                    var tmpArray = selectedDept.Split(',');
                    for(var i=0;i<tmpArray.Length;i++)
                    {
                        if(tmpArray[i].Trim() != "")
                        {
                            deptlist.Add(tmpArray[i]);
                        }
                    }
                }
                else
                {
                    selectedDept = "";
                }
                
                loclist = new List<string>();
                if (!string.IsNullOrEmpty(selectedLoc))
                {
                    var tmpArray = selectedLoc.Split(',');
                    for(var i = 0; i<tmpArray.Length;i++)
                    {
                        if (tmpArray[i].Trim() != "")
                        {
                            loclist.Add(tmpArray[i]);
                        }
                    }
                }
                else
                {
                    selectedLoc = "";
                }
            }
            else
            {
                deptlist = this.Departments;
                loclist = Locations;
            }

            // depttypeList and deptchildren are filled in the same order as deptlist, so the same
            // index refers to the same department in both.
            foreach (string dept in deptlist)
            {
                depttypeList.Add(FRPTService.GetDepartmentName(FRPTService.GetDeptTypeIDByDept(dept)));
                deptchildren.Add(FRPTService.GetDepartmentsTreeDataWithAllChild(dept));

            }

            foreach (string loc in loclist)
            {
                locchildren.Add(FRPTService.GetLocationsTreeDataWithAllChild(loc));
            }


            // Workers write into these shared fields. The column flags cover all columns, hidden
            // ones included, and rows are keyed by their report row index.
            _colhasnonzero = new bool[Report.Columns.Count];
            _lstdisplayrows = new Dictionary<int, List<ERowDisplayData>>();
            _threadcount = 0;

            int pool = ThreadPoolSize;
            // The semaphore allows at most ThreadPoolSize workers to run at once.
            _pool = new Semaphore(pool, pool);

            for (int i = 0; i < Report.Rows.Count; i++)
            {
                CreateDisplayRowParam p = new CreateDisplayRowParam();
                p.index = i;
                p.rptrow = Report.Rows[i];
                p.showInvisibleRow = false;
                p.depttypeList = depttypeList;
                p.deptchildren = deptchildren;
                p.locchildren = locchildren;
                p.selectedDept = selectedDept;
                p.selectedLoc = selectedLoc;
                p.fromFIC = fromFIC;
                Thread t = new Thread(new ParameterizedThreadStart(CreateOneRowDisplayData));
                // This blocks until a slot is free. Each worker must release the semaphore when
                // done, or this loop stalls.
                _pool.WaitOne();
                // The count goes up before Start, so the wait below cannot see zero while a
                // started worker is still uncounted. Each worker must decrement it under _lock.
                lock (_lock)
                {
                    _threadcount++;
                }
                t.Start(p);
            }

            // Polls every 30 ms until every worker has finished.
            while (_threadcount > 0)
            {
                Thread.Sleep(30);
            }

            bool[] coldispalylist = _colhasnonzero;
            List<ERowDisplayData> l = new List<ERowDisplayData>();
            List<HideRow> displayHideRows = new List<HideRow>();
            List<bool> rowdisplaylist = new List<bool>();
            // Rows are collected in report order. A report row can yield several display rows, and
            // a row with no entry or an empty list yields none.
            for (int i = 0; i < Report.Rows.Count; i++)
            {
                List<ERowDisplayData> drlist;
                if (_lstdisplayrows.TryGetValue(i, out drlist))
                {
                    if (drlist.Count > 0)
                    {
                        ReportRow row = Report.Rows[i];
                        foreach (var dr in drlist)
                        {
                            // Index is the position in l and rowdisplaylist. RowIndex is the
                            // 1-based report row, which all display rows of the same report row
                            // share.
                            displayHideRows.Add(new HideRow()
                            {
                                Index = l.Count,
                                RowIndex = i + 1,
                                RowParent = row.HidenParentRow,
                                Visible = row.Visible,
                                Type=row.RowType
                            });
                            rowdisplaylist.Add(row.Visible);
                            l.Add(dr);
                        }
                    }
                }
            }

            //hide zero comment
            if (l.Count > 0)
            {
                //need remove rows
                List<ERowDisplayData> removeErowList = new List<ERowDisplayData>();
                // prerowishide records whether the last kept row was blank. A removed row does not
                // reset it, so in a run of blank rows only the first stays.
                bool prerowishide = false;
                for (int i = 0; i < l.Count; i++)
                {
                    ERowDisplayData edata = l[i];
                    bool iscomment = false;
                    bool allzero = true;
                    if (edata.DisplayCells != null)
                    {
                        foreach (ECellDisplayData c in edata.DisplayCells)
                        {
                            if (c.UnderLine != ECellUnderLine.None)
                            {
                                iscomment = true;
                            }
                            // A row counts as blank only if all its cells are Text and each one is
                            // either null or the blank-row marker. A row with no cells also counts
                            // as blank. Marker cells are emptied for display either way.
                            if (c.DisplayType != ECellDisplayType.Text || (c.DisplayType == ECellDisplayType.Text && c.Value != null && c.Value.ToString() != "%^&* blank row %^&*"))
                            {
                                allzero = false;
                            }
                            else if (c.DisplayType == ECellDisplayType.Text && c.Value != null && c.Value.ToString() == "%^&* blank row %^&*")
                            {
                                c.Value = "";
                            }
                        }
                    }

                    // With HideZeroLineItems set, blank, blank, blank, data keeps the first blank
                    // row and the data row, and removes the other two.
                    if (Report.HideZeroLineItems && (prerowishide) && allzero)
                    {
                        removeErowList.Add(edata);
                        rowdisplaylist[i] = false;
                    }
                    else
                    {
                        prerowishide = allzero;
                    }

                }

                // This runs before anything is removed from l, because HideRow.Index still refers
                // to positions in the unreduced list. It can add a row that is already in
                // removeErowList.
                HideCommentWithZeroLine(removeErowList, l, displayHideRows, rowdisplaylist);

                // Rows are removed by reference. A row listed twice is removed once; the second
                // Remove finds nothing and changes nothing.
                foreach (ERowDisplayData removedRow in removeErowList)
                {
                    l.Remove(removedRow);
                }
                rpt.DisplayRows = l;
            }

            // The flags are taken only for visible columns, in Columns order. They line up with
            // ColWidths only if VisibleColumns yields the visible columns in that same order.
            if (Report.HideZeroColumnItems)
            {
                List<bool> showcoldata = new List<bool>();
                for (int i = 0; i < Report.Columns.Count; i++)
                {
                    if (Report.Columns[i].Visible)
                    {
                        showcoldata.Add(coldispalylist[i]);
                    }
                }

                DoColumnDisplay(showcoldata, ref rpt);
            }
            // The refresh time is sent as UTC ticks. The footer text uses a copy shifted by the
            // client's offset.
            DateTime dateTime = FRPTService.GetLastRefreshDataDatetime();
            dateTime = dateTime.ToUniversalTime();
            rpt.LastRefreshDataDatetime = dateTime.Ticks;
            //show last refresh date
            if (Report.ShowAsOfDateTime)
            {
                // TimeZoneOffset is in minutes and subtracted, so 300 moves the time five hours
                // earlier. The time is printed on a 12-hour clock, so 14:05:09 shows as 02:05:09
                // PM.
                dateTime = dateTime.AddMinutes(-1 * TimeZoneOffset);
                string txtdate = dateTime.ToString("MM") + "/" + dateTime.ToString("dd") + "/" + dateTime.ToString("yyyy");
                txtdate += " " + dateTime.ToString("hh:mm:ss tt");
                rpt.BottomText = FRPTLanguage.GetResource(LGId, "VP021") + "  " + txtdate;
            }
            
            return rpt;
        }

        /// <summary>
        /// Builds the display model for a visibility string. Each '1' or '0' in nodeList is read in
        /// a fixed order by GetRowVisible: title, an unread slot for the date when it is shown,
        /// name, an unread slot for the unit when it is shown, then one flag per display row. Rows
        /// whose InnerID is in rowIIDS are left out. No zero-line hiding is done here.
        /// </summary>
        internal EReportDisplayData CreateReportDisplayData(string nodeList, string[] rowIIDS)
        {
            EReportDisplayData rpt = new EReportDisplayData();
            var fromDate = RptDateConvert.ConvertYMString(FromYear, FromMonth);
            var toDate = RptDateConvert.ConvertYMString(ToYear, ToMonth);

            int index = 0;
            // The title's flag is always the first character. For example, with nodeList "1011",
            // the reporting period shown and the unit One, the title reads index 0, index 1 is
            // skipped for the date, the name reads index 2, and the first display row reads index
            // 3.
            if (GetRowVisible(nodeList, ref index))
            {
                rpt.Title = GetTitle(DisplayTitle);
            }
            else
            {
                rpt.Title = "";
            }

            // The date text is always shown when the report has it, but it still takes one flag
            // position, which is never read.
            if (Report.DisplayReportingPeriod)
            {
                rpt.DateText = DateTitle;
                index++;
            }

            if (GetRowVisible(nodeList, ref index))
            {
                rpt.Name = Report.Name;
            }
            else
            {
                rpt.Name = "";
            }

            // The unit text also takes one flag position without reading it, and only when it is
            // shown.
            if (Report.ValueUnit != RPTCellValueUnit.One)
            {
                rpt.UnitText = this.UnitToString();
                index++;
            }

            rpt.ColWidths = new int[0] { };

            foreach (ReportColumn col in Report.VisibleColumns())
            {
                if (!col.Visible)
                {
                    continue;
                }
                Array.Resize(ref rpt.ColWidths, rpt.ColWidths.Length + 1);
                rpt.ColWidths[rpt.ColWidths.Length - 1] = col.Width;
            }

            if (_Calc != null && _Calc.ErrorType != ReportCalcErrorTypes.None)
            {
                string err = "";
                if (_Calc.ErrorType == ReportCalcErrorTypes.Formula)
                {
                    err = FRPTLanguage.GetResource(LGId, "VP014");
                }
                else
                {
                    err = _Calc.LastError;
                }
                rpt.ErrorMessage = err;
                rpt.ErrorCode = 4;
                return rpt;
            }


            List<string> depttypeList = new List<string>();
            List<DataTable> deptchildren = new List<DataTable>();
            List<DataTable> locchildren = new List<DataTable>();

            List<string> deptlist = Departments;
            var loclist = Locations;

            foreach (string dept in deptlist)
            {
                depttypeList.Add(FRPTService.GetDepartmentName(FRPTService.GetDeptTypeIDByDept(dept)));
                deptchildren.Add(FRPTService.GetDepartmentsTreeDataWithAllChild(dept));

            }

            foreach (string loc in loclist)
            {
                locchildren.Add(FRPTService.GetLocationsTreeDataWithAllChild(loc));
            }


            _colhasnonzero = new bool[_Report.Columns.Count];
            _lstdisplayrows = new Dictionary<int, List<ERowDisplayData>>();
            _threadcount = 0;

            // The worker limit comes from FRSParam here, instead of ThreadPoolSize.
            int pool = FRSParam.FrsThreadPoolSize;
            _pool = new Semaphore(pool, pool);

            for (int i = 0; i < Report.Rows.Count; i++)
            {
                CreateDisplayRowParam p = new CreateDisplayRowParam();
                p.rowIID = Report.Rows[i].InnerID;
                p.index = i;
                p.rptrow = Report.Rows[i];
                p.showInvisibleRow = false;
                p.depttypeList = depttypeList;
                p.deptchildren = deptchildren;
                p.locchildren = locchildren;
                p.selectedDept = "";
                p.selectedLoc = "";
                p.fromFIC = false;
                Thread t = new Thread(new ParameterizedThreadStart(CreateOneRowDisplayData));
                _pool.WaitOne();
                lock (_lock)
                {
                    _threadcount++;
                }
                t.Start(p);
            }

            while (_threadcount > 0)
            {
                Thread.Sleep(30);
            }

            bool[] coldispalylist = _colhasnonzero;
            List<ERowDisplayData> l = new List<ERowDisplayData>();
            for (int i = 0; i < Report.Rows.Count; ++i)
            {
                string innerId = Report.Rows[i].InnerID.ToString();
                int level = Report.Rows[i].Level;
                List<ERowDisplayData> drlist;
                if (_lstdisplayrows.TryGetValue(i, out drlist))
                {
                    // A report row with an empty list still uses up one flag. A row with no entry
                    // in the dictionary uses up none.
                    if (drlist.Count == 0)
                    {
                        ++index;
                        continue;
                    }

                    foreach (var tempedata in drlist)
                    {
                        // Every display row uses up one flag, even when it is left out because its
                        // InnerID is in rowIIDS.
                        if (GetRowVisible(nodeList, ref index))
                        {
                            string rowId = innerId;
                            // InnerID is compared as a string against rowIIDS. A match excludes
                            // every display row of that report row.
                            if (rowIIDS.Contains(rowId) == false)
                            {
                                if (tempedata.DisplayCells != null)
                                {
                                    foreach (ECellDisplayData c in tempedata.DisplayCells)
                                    {
                                        if ((c.DisplayType == ECellDisplayType.Text && c.Value != null && c.Value.ToString() == "%^&* blank row %^&*"))
                                        {
                                            c.Value = "";
                                        }
                                    }
                                }
                                l.Add(tempedata);
                            }
                        }
                    }
                }
            }

            if (l.Count > 0) 
            {
                rpt.DisplayRows = l;
            }
           

            

            if (_Report.HideZeroColumnItems)
            {
                List<bool> showcoldata = new List<bool>();
                for (int i = 0; i < _Report.Columns.Count; i++)
                {
                    if (_Report.Columns[i].Visible)
                    {
                        showcoldata.Add(coldispalylist[i]);
                    }
                }

                DoColumnDisplay(showcoldata, ref rpt);
            }

            DateTime dateTime = FRPTService.GetLastRefreshDataDatetime();
            dateTime = dateTime.ToUniversalTime();
            rpt.LastRefreshDataDatetime = dateTime.Ticks;
            //show last refresh date
            if (Report.ShowAsOfDateTime)
            {
                dateTime = dateTime.AddMinutes(-1 * TimeZoneOffset);
                string txtdate = dateTime.ToString("MM") + "/" + dateTime.ToString("dd") + "/" + dateTime.ToString("yyyy");
                txtdate += " " + dateTime.ToString("hh:mm:ss tt");
                rpt.BottomText = FRPTLanguage.GetResource(LGId, "VP021") + "  " + txtdate;
            }

            return rpt;
        }

        /// <summary>
        /// Returns true only when the character at index is '1'. Positions past the end of nodeList
        /// count as hidden. index always moves forward by one, so each call uses up exactly one
        /// position.
        /// </summary>
        private bool GetRowVisible(string nodeList, ref int index)
        {
            bool visible = false;
            if (index < nodeList.Length)
            {
                visible = (nodeList[index] == '1');
            }
            index++;
            return visible;
        }

        /// <summary>
        /// Removes columns flagged false from every row's cells and from ColWidths. The flag list
        /// must have at least as many entries as ColWidths, and each row's cells must have one
        /// entry per width.
        /// </summary>
        private void DoColumnDisplay(List<bool> coldispalylist, ref EReportDisplayData rpt)
        {
            List<int> l = new List<int>();
            // Going from the last column to the first means RemoveAt never shifts a cell that has
            // not been visited yet. For example, flags [true,false,true] with widths [80,60,100]
            // remove cell 1 from each row and leave the widths as [80,100].
            for (int i = rpt.ColWidths.Length - 1; i >= 0; i--)
            {
                if (!coldispalylist[i] && rpt.DisplayRows != null)
                {
                    foreach (ERowDisplayData dr in rpt.DisplayRows)
                    {
                        if (dr.DisplayCells != null)
                        {
                            dr.DisplayCells.RemoveAt(i);
                        }

                    }
                }
                if (coldispalylist[i])
                {
                    l.Insert(0, rpt.ColWidths[i]);
                }
            }
            rpt.ColWidths = l.ToArray();
        }
        

        /// <summary>
        /// Builds the parenthesised unit label. Thousand and Million have their own resource
        /// strings, and every other unit falls back to the same default.
        /// </summary>
        public string UnitToString()
        {
            switch (this.Report.ValueUnit)
            {
                case RPTCellValueUnit.Thousand:
                    return string.Format("({0})", FRPTLanguage.GetResource(LGId, "VP011"));

                case RPTCellValueUnit.Million:
                    return string.Format("({0})", FRPTLanguage.GetResource(LGId, "VP012"));

                default:
                    return string.Format("({0})", FRPTLanguage.GetResource(LGId, "VP010"));
            }
        }

        /// <summary>
        /// Decides whether a row should be hidden because its parent rows are hidden. RowParent is
        /// either a "start~end" range or a comma list of 1-based report row numbers. Results for
        /// rows with their own parents are memoised in hideRowCache2, and oldRow holds the rows
        /// already visited in this top-level call so that cycles end.
        /// </summary>
        private bool GetRowIsHideByHideRow(HideRow hideRow, List<HideRow> hideRowList, List<bool> rowdisplaylist, List<int> oldRow)
        {
            bool res = true;
            string[] rowParent = new string[] { };
            // The range form uses the half-open interval from start to end, so "3~6" means rows 3,
            // 4 and 5. If a bound does not parse, or start is not below end, the range is empty.
            if (hideRow.RowParent.Contains('~'))
            {
                List<string> repeatHiding = new List<string>();
                string[] repeatHides = hideRow.RowParent.Split('~');
                if (repeatHides.Length == 2)
                {
                    int startRow = -1;
                    if (!int.TryParse(repeatHides[0], out startRow))
                    {
                        startRow = -1;
                    }

                    int endRow = -1;
                    if (!int.TryParse(repeatHides[1], out endRow))
                    {
                        endRow = -1;
                    }

                    if (startRow < endRow)
                    {
                        for (int r = startRow; r < endRow; r++)
                        {
                            repeatHiding.Add(r.ToString());
                        }
                    }
                }
                rowParent = repeatHiding.ToArray();
            }
            else
            {
                rowParent = hideRow.RowParent.Split(',');
            }

            // An empty range means the row has no parents to follow, so it is not hidden.
            if (rowParent.Length == 0)
            {
                return false;
            }

            foreach (string p in rowParent)
            {
                int temp = -1;
                // Entries that are not numbers are skipped. A number of zero or below clears the
                // result.
                if (int.TryParse(p, out temp))
                {
                    if (temp <= 0)
                    {
                        res = false;
                    }

                    // The first display row of the parent stands for that parent. Parents with no
                    // display row are ignored.
                    var q = hideRowList.FirstOrDefault(h => h.RowIndex == temp);
                    if (q == null)
                    {
                        continue;
                    }
                    bool ishiden = false;
                    // A parent already hidden by the zero-line pass leaves the result unchanged.
                    ishiden = !rowdisplaylist[q.Index];
                    if (ishiden)
                    {
                        res &= ishiden;
                    }
                    else
                    {
                        // A parent that is shown but marked invisible counts as hidden, and the
                        // result is set back to true.
                        if (!q.Visible)
                        {
                            res = true;
                            hideRowCache.Add(q.RowIndex, true);
                        }
                        else
                        {
                            // A parent that is visible, shown and has no parent of its own keeps
                            // the child shown, so the result becomes false.
                            if (string.IsNullOrEmpty(q.RowParent))
                            {
                                res &= ishiden;
                            }
                            else
                            {
                                // A parent that has its own parents is resolved recursively, once
                                // per RowIndex, and the cached answer is reused afterwards.
                                if (hideRowCache2.ContainsKey(q.RowIndex))
                                {
                                    res = res && hideRowCache2[q.RowIndex];
                                }
                                else
                                {
                                    if (q.RowIndex != hideRow.RowIndex)
                                    {
                                        // Reaching a row that was already visited means a cycle,
                                        // and that parent is treated as not hidden.
                                        if (!oldRow.Contains(q.RowIndex))
                                        {
                                            oldRow.Add(q.RowIndex);
                                            bool displaytemp = GetRowIsHideByHideRow(q, hideRowList, rowdisplaylist, oldRow);
                                            hideRowCache2[q.RowIndex] = displaytemp;
                                            res &= displaytemp;
                                        }
                                        else
                                        {
                                            res = false;
                                            hideRowCache2.Add(q.RowIndex, false);
                                        }
                                    }
                                }
                            }
                        }

                    }
                }

                // Once the result is false no later parent can hide the row, so the scan stops.
                if (res == false)
                {
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// Adds to removeRows the invisible rows and the rows whose parents all count as hidden.
        /// Note rows are never added by this method. Only rows removed by the zero-line pass appear
        /// as hidden in rowdisplaylist; rows added here do not.
        /// </summary>
        private void HideCommentWithZeroLine(List<ERowDisplayData> removeRows,
                                            List<ERowDisplayData> Rows,
                                            List<HideRow> hideRowList,
                                            List<bool> rowdisplaylist)
        {
            // The memo is cleared so that results from an earlier build, which used a different
            // row list, are not reused.
            hideRowCache2.Clear();
            for (int i = 0; i < hideRowList.Count; i++)
            {
                HideRow row = hideRowList[i];
                // Invisible rows are removed unless they are Notes. They are still checked against
                // their parents below, so they may be added twice.
                if (!row.Visible)
                {
                    if (row.Type != RPTRowType.Note)
                    {
                        removeRows.Add(Rows[row.Index]);
                    }
                }

                if (string.IsNullOrEmpty(row.RowParent))
                {
                    continue;
                }

                if (row.Type == RPTRowType.Note)
                {
                    continue;
                }

                // The row itself starts the visited list, so a parent chain that leads back to
                // this row counts as not hidden.
                List<int> oldRow = new List<int>() { row.RowIndex };
                if (GetRowIsHideByHideRow(row, hideRowList, rowdisplaylist, oldRow))
                {
                    removeRows.Add(Rows[row.Index]);
                }
            }
        }
    }
}
