/*
 * Builds SQL WHERE fragments from value lists and account ranges, maps report column types to
 * amount field names, and formats numbers and HTML snippets. It also saves and reloads calculation
 * results in the FRS data database. Two cache paths share the RPTCALCREC table, where one record
 * is keyed by report, user, year-month range and an ACLFilter string. That record points by CalcID
 * either at per-cell department/location detail rows in FICCACHE2 or at whole-report cell rows in
 * TableDataCatch. A load finds the CalcID first and then reads the rows for it, so the ACLFilter
 * string a load builds must match the one its save wrote. The save and load methods log any
 * exception and swallow it: loaders return null and savers return normally.
 */
using FI.FIC.Models.FRPT;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace FI.FIC.FrsCalculator
{
    /// <summary>
    /// Static helpers with no instance state; every database method opens its own connection from
    /// FRSParam.FrsDataDbConnectionString and disposes it before returning.
    /// </summary>
    internal static class CalculatorHelper
    {
        public const string SpecialNodeID = "NullForAuto";

        /// <summary>
        /// Hidden span: visibility:hidden keeps the layout width of a closing parenthesis without
        /// showing it.
        /// </summary>
        public const string BracketStr = "<span style='visibility:hidden;'>)</span>";

        /// <summary>
        /// Default for the rptid and calcid out parameters of the loaders, so callers get a
        /// well-formed GUID string even when nothing is found.
        /// </summary>
        public static readonly string GuidEmpty = Guid.Empty.ToString();

        /// <summary>
        /// Composite format string whose single {0} slot takes the formatted amount. The dollar
        /// sign sits in a fixed 16-wide left cell and the amount is right-aligned in the rest of
        /// the row.
        /// </summary>
        public const string MoneySymbol = "<table width='100%' cellpadding='0' cellspacing='0' border='0'><tr class=''><td align='left' width='16'>&nbsp;&nbsp;$</td> <td align='right'>{0}</td></tr></table>";

        /// <summary>
        /// Packs a row and column index into one int by offsetting each, e.g. row 3, column 5 gives
        /// (2000+3)*10000 + (1000+5) = 20031005. Keys stay distinct only while colidx is from -1000
        /// to 8999, so that the column part fits in four digits. They stay within int only while
        /// rowidx is below about 212748.
        /// </summary>
        public static int RowColIndexToKey(int rowidx, int colidx)
        {
            int r = 2000 + rowidx;
            int c = 1000 + colidx;
            return r * 10000 + c;
        }

        public static decimal GetRoundValue(this decimal value, int digits)
        {
            // The format pattern is built so that ToString does the rounding and Convert.ToDecimal
            // parses the result back. Both calls use the current culture, so the decimal separator
            // round-trips.
            string strfmt;
            if (digits > 0)
            {
                // "#0." has three characters, so padding to 3+digits appends exactly digits zeros:
                // 2 gives "#0.00" and 1.2345 becomes 1.23.
                strfmt = "#0.".PadRight(3 + digits, '0');
            }
            else
            {
                // Zero or negative digits round to a whole number.
                strfmt = "#0";
            }
            string str = value.ToString(strfmt);
            return System.Convert.ToDecimal(str);
        }

        /// <summary>
        /// ORs one equality test per value, e.g. field Dept with values A and B'C gives ((Dept='A')
        /// or (Dept='B''C')). Single quotes are doubled to stay inside the literal. An empty array
        /// yields (1=1), a condition that matches everything.
        /// </summary>
        public static string ConvertStringArraySQLCondition(string fieldname, string[] values)
        {
            string condition = "";
            foreach (string v in values)
            {
                string cond = string.Format("({0}='{1}')", fieldname, v.Replace("'", "''"));
                if (condition == "")
                {
                    condition = cond;
                }
                else
                {
                    condition = condition + " or " + cond;
                }
            }
            if (condition == "")
            {
                condition = "(1=1)";
            }
            else
            {
                condition = "(" + condition + ")";
            }
            return condition;
        }

        /// <summary>
        /// Joins two fragments with AND and drops whichever one is blank. A lone surviving fragment
        /// is trimmed; two joined fragments are not. Null arguments throw on Trim.
        /// </summary>
        public static string ConcatSQLCondition(string condition, string addcondition)
        {
            if (condition.Trim() != "" && addcondition.Trim() != "")
            {
                return condition + " and " + addcondition;
            }
            else if (condition.Trim() == "" && addcondition.Trim() == "")
            {
                return "";
            }
            else if (condition.Trim() != "")
            {
                return condition.Trim();
            }
            else
            {
                return addcondition.Trim();
            }
        }

        /// <summary>
        /// Turns one From/To account range into an inclusive string comparison. From 1000 and To
        /// 1999 on field Acct give ((Acct&gt;='1000') and (Acct&lt;='1999')); a missing bound
        /// leaves a one-sided test.
        /// </summary>
        private static string ConvertAccountFilterToSQLCondition(string AccountFieldName, AccountFilter af)
        {
            // An empty filter contributes nothing, so the caller skips it when OR-ing.
            if (af.IsEmpty)
            {
                return "";
            }
            string fmvall = af.From;
            // The copies keep the raw bound for the emptiness test while the original variable is
            // overwritten with the SQL fragment.
            string fmvall2 = fmvall;
            if (fmvall2 != "")
            {
                fmvall = string.Format("({0}>='{1}')", AccountFieldName, fmvall.Replace("'", "''"));
            }
            string oper = af.To;
            string oper2 = oper;
            if (oper2 != "")
            {
                oper = string.Format("({0}<='{1}')", AccountFieldName, oper.Replace("'", "''"));
            }
            if (fmvall != "" && oper != "")
            {
                return "(" + fmvall + " and " + oper + ")";
            }
            else if (fmvall == "" && oper == "")
            {
                return "";
            }
            else if (fmvall != "")
            {
                return fmvall;
            }
            else
            {
                return oper;
            }
        }

        /// <summary>
        /// ORs every non-empty account range and wraps the result in parentheses. Unlike
        /// ConvertStringArraySQLCondition, no usable ranges return an empty string rather than
        /// (1=1), which ConcatSQLCondition then drops.
        /// </summary>
        public static string ConvertAccountFiltersToSQLCondition(string AccountFieldName, AccountFilter[] afs)
        {
            string condition = "";
            string z2;
            for (int i = 0; i < afs.Length; i++)
            {
                var accountFilter = afs[i];
                z2 = ConvertAccountFilterToSQLCondition(AccountFieldName, accountFilter);
                if (!(z2 == ""))
                {
                    if (condition == "")
                    {
                        condition = z2;
                    }
                    else
                    {
                        condition = condition + " or " + z2;
                    }
                }
            }
            if (condition != "")
            {
                condition = "(" + condition + ")";
            }
            return condition;
        }

        /// <summary>
        /// 获取行列交叉点的原始数据按小计到详细中的数据字段名
        /// </summary>
        /// <param name="coltype"></param>
        /// <returns></returns>
        public static string GetDataFieldName(this FI.FIC.Contracts.DataObjects.FRS.RPTColumnType coltype, bool isDrillDownByPeriod = false)
        {
            // Only YTD without period drill-down reads the year-to-date field. Drill-down by
            // period reads monthly amounts, and QTD also falls back to MTDAmount here.
            switch (coltype)
            {
                case FI.FIC.Contracts.DataObjects.FRS.RPTColumnType.YTD:
                    if (isDrillDownByPeriod)
                    {
                        return "MTDAmount";
                    }
                    else
                    {
                        return "YTDAmount";
                    }
                case FI.FIC.Contracts.DataObjects.FRS.RPTColumnType.MTD:
                    return "MTDAmount";
                case FI.FIC.Contracts.DataObjects.FRS.RPTColumnType.QTD:
                    return "MTDAmount";
            }
            return "MTDAmount";
        }

        /// <summary>
        /// Same mapping as GetDataFieldName except that QTD gets its own QTDAmount field and there
        /// is no drill-down case; any other type falls back to MTDAmount.
        /// </summary>
        public static string GetDataFieldNameForFIC(FI.FIC.Contracts.DataObjects.FRS.RPTColumnType coltype)
        {
            switch (coltype)
            {
                case FI.FIC.Contracts.DataObjects.FRS.RPTColumnType.YTD:
                    return "YTDAmount";
                case FI.FIC.Contracts.DataObjects.FRS.RPTColumnType.MTD:
                    return "MTDAmount";
                case FI.FIC.Contracts.DataObjects.FRS.RPTColumnType.QTD:
                    return "QTDAmount";
            }
            return "MTDAmount";
        }

        /// <summary>
        /// The three columns match the FICCACHE2 columns that SaveOneCellValueDetailToFICCache
        /// bulk-copies and LoadCellValueDetailCache selects.
        /// </summary>
        public static DataTable CreateEmptyCellValueDetailTable()
        {
            var dt = new DataTable()
            {
                Columns = {
                    { "DepartmentID", typeof(string) },
                    { "LocationID", typeof(string) },
                    { "FVALUE", typeof(decimal) }
                }
            };
            return dt;
        }

        /// <summary>
        /// Appends to dest without clearing it; a null or empty str adds nothing. For example, "a,
        /// ,b" split on ',' with removeEmptyString and trim adds a and b. Whitespace-only pieces
        /// count as empty.
        /// </summary>
        public static void StringToList(List<string> dest, string str, char splitChar, bool removeEmptyString, bool trim)
        {
            if (string.IsNullOrEmpty(str))
            {
                return;
            }
            string[] strs = str.Split(splitChar);
            foreach (string s in strs)
            {
                if (removeEmptyString && (string.IsNullOrEmpty(s) || s.Trim() == ""))
                {
                    continue;
                }
                if (trim)
                {
                    dest.Add(s.Trim());
                }
                else
                {
                    dest.Add(s);
                }
            }
        }

        /// <summary>
        /// Caches the department/location breakdown behind one report cell. The detail rows are
        /// bulk-copied into FICCACHE2 first, and then an RPTCALCREC record is inserted that
        /// LoadCellValueDetailCache can find.
        /// </summary>
        public static void SaveOneCellValueDetailToFICCache(string calcid, string userid, string rptid, string rowinnerid, string colinnerid, int fromYear, int fromMonth, int toYear, int toMonth, string globalDeptFilter, string globalLocFilter, DataTable data)
        {
            try
            {
                // Works on a copy so the two key columns added below do not change the caller's
                // table.
                DataTable copytable = data.Copy();
                copytable.Columns.Add("RptInnerID", typeof(Guid));
                copytable.Columns.Add("CalcID", typeof(Guid));
                // Every detail row carries the same CalcID and report ID so that the later lookup
                // by CalcID returns the whole set.
                foreach (DataRow r in copytable.Rows)
                {
                    r["CalcID"] = calcid;
                    r["RptInnerID"] = rptid;
                }
                using (SqlConnection db = new SqlConnection(FRSParam.FrsDataDbConnectionString))
                {
                    db.Open();
                    System.Data.SqlClient.SqlBulkCopy bulkcopy = new SqlBulkCopy(db)
                    {
                        DestinationTableName = "FICCACHE2",
                        ColumnMappings = {
                            {"RptInnerID","RptInnerID"},
                            {"CalcID","CalcID"},
                            {"DepartmentID","DepartmentID"},
                            {"LocationID","LocationID"},
                            {"FVALUE","FVALUE"}
                        }
                    };
                    // If the bulk copy throws, control jumps to the catch before the record
                    // insert, so no RPTCALCREC record is written for rows that were not stored.
                    bulkcopy.WriteToServer(copytable);
                    bulkcopy.Close();
                    // 保存一条FICCACHE2的申请记录

                    string fym = RptDateConvert.ConvertYMString(fromYear, fromMonth);
                    string tym = RptDateConvert.ConvertYMString(toYear, toMonth);
                    // Lookup key for this cell: row and column inner IDs plus the global
                    // department and location filters joined by underscores.
                    // LoadCellValueDetailCache rebuilds it the same way.
                    string aclfilters = string.Format("{0}_{1}_{2}_{3}", rowinnerid, colinnerid, globalDeptFilter, globalLocFilter);
                    using (SqlCommand cmd = new SqlCommand("insert into RPTCALCREC(CalcID,RptInnerID,UserID,FromYM,ToYM,Department,Location,ACLFilter,CanUsed) values(@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,1)", db))
                    {
                        cmd.Parameters.Add("@p1", SqlDbType.VarChar).Value = calcid;
                        cmd.Parameters.Add("@p2", SqlDbType.VarChar).Value = rptid;
                        cmd.Parameters.Add("@p3", SqlDbType.VarChar).Value = userid;
                        cmd.Parameters.Add("@p4", SqlDbType.VarChar).Value = fym;
                        cmd.Parameters.Add("@p5", SqlDbType.VarChar).Value = tym;
                        // The cell cache record leaves Department and Location empty; the scope is
                        // carried in the ACLFilter key instead.
                        cmd.Parameters.Add("@p6", SqlDbType.VarChar).Value = "";
                        cmd.Parameters.Add("@p7", SqlDbType.VarChar).Value = "";
                        cmd.Parameters.Add("@p8", SqlDbType.VarChar).Value = aclfilters;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exp)
            {
                RPTPubFun.WriteToLog("Warning", "SaveOneCellValueDetailToFICCache", exp.ToString());
            }
        }

        /// <summary>
        /// Returns the cached department/location detail for one cell. It returns null when no
        /// usable record matches or any error occurs. The returned table has the columns of
        /// CreateEmptyCellValueDetailTable.
        /// </summary>
        public static DataTable LoadCellValueDetailCache(string rptid, string rowinnerid, string colinnerid, string userid, int fromYear, int fromMonth, int toYear, int toMonth, string globalDeptFilter, string globalLocFilter)
        {
            try
            {
                string fym = RptDateConvert.ConvertYMString(fromYear, fromMonth);
                string tym = RptDateConvert.ConvertYMString(toYear, toMonth);
                string aclfilters = string.Format("{0}_{1}_{2}_{3}", rowinnerid, colinnerid, globalDeptFilter, globalLocFilter);
                string strcmd = "select CalcID from RPTCALCREC with(NOLOCK) where CanUsed=1 and RptInnerID=@p1 and UserID=@p2 and FromYM=@p3 and ToYM=@p4 and ACLFilter=@p5";
                using (SqlConnection db = new SqlConnection(FRSParam.FrsDataDbConnectionString))
                {
                    db.Open();
                    System.Data.SqlClient.SqlCommand cmd = new SqlCommand(strcmd, db);
                    cmd.Parameters.Add("@p1", System.Data.SqlDbType.VarChar).Value = rptid;
                    cmd.Parameters.Add("@p2", System.Data.SqlDbType.VarChar).Value = userid;
                    cmd.Parameters.Add("@p3", System.Data.SqlDbType.VarChar).Value = fym;
                    cmd.Parameters.Add("@p4", System.Data.SqlDbType.VarChar).Value = tym;
                    cmd.Parameters.Add("@p5", System.Data.SqlDbType.VarChar).Value = aclfilters;
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    DataTable dt1 = new DataTable();
                    da.Fill(dt1);
                    // The query has no ordering, so with several matching records any one of them
                    // may supply the CalcID.
                    if (dt1 == null || dt1.Rows.Count <= 0) return null;
                    string calcid = dt1.Rows[0][0].ToString();
                    // 取出数据
                    strcmd = "select DepartmentID,LocationID,FVALUE from FICCACHE2 with(NOLOCK) where CalcID=@p1";
                    // The adapter's SelectCommand is this same cmd object, so rewriting its text
                    // and parameters makes the second Fill run the FICCACHE2 query.
                    cmd.Parameters.Clear();
                    cmd.CommandText = strcmd;
                    cmd.Parameters.Add("@p1", SqlDbType.VarChar).Value = calcid;
                    dt1 = new DataTable();
                    da.Fill(dt1);
                    return dt1;
                }
            }
            catch (Exception exp)
            {
                RPTPubFun.WriteToLog("Warning", "LoadCellValueDetailCache", exp.ToString());
                return null;
            }
        }

        /// <summary>
        /// Stores a whole report calculation: first the RPTCALCREC record, then the cell rows into
        /// TableDataCatch on the same connection. data must contain columns with the eight mapped
        /// names.
        /// </summary>
        public static void SaveReportCalculateResult(string calcid, string rptid, int fromYear, int fromMonth, int toYear, int toMonth, string userid, string depts, string locs, string globalDeptFilter, string globalLocFilter, DataTable data)
        {
            try
            {
                using (SqlConnection db = new SqlConnection(FRSParam.FrsDataDbConnectionString))
                {
                    db.Open();
                    string fym = RptDateConvert.ConvertYMString(fromYear, fromMonth);
                    string tym = RptDateConvert.ConvertYMString(toYear, toMonth);
                    // The report-level key holds only the department and location filters, without
                    // row and column IDs. It must match the key built in
                    // LoadCachedCalculateResult.
                    string aclfilters = string.Format("{0}_{1}", globalDeptFilter, globalLocFilter);
                    using (SqlCommand cmd = new SqlCommand("insert into RPTCALCREC(CalcID,RptInnerID,UserID,FromYM,ToYM,Department,Location,ACLFilter,CanUsed) values(@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,1)", db))
                    {
                        cmd.Parameters.Add("@p1", SqlDbType.VarChar).Value = calcid;
                        cmd.Parameters.Add("@p2", SqlDbType.VarChar).Value = rptid;
                        cmd.Parameters.Add("@p3", SqlDbType.VarChar).Value = userid;
                        cmd.Parameters.Add("@p4", SqlDbType.VarChar).Value = fym;
                        cmd.Parameters.Add("@p5", SqlDbType.VarChar).Value = tym;
                        cmd.Parameters.Add("@p6", SqlDbType.VarChar).Value = depts;
                        cmd.Parameters.Add("@p7", SqlDbType.VarChar).Value = locs;
                        cmd.Parameters.Add("@p8", SqlDbType.VarChar).Value = aclfilters;
                        cmd.ExecuteNonQuery();

                        System.Data.SqlClient.SqlBulkCopy bulkcopy = new SqlBulkCopy(db)
                        {
                            BulkCopyTimeout = 180,
                            DestinationTableName = "TableDataCatch",
                            ColumnMappings = {
                                {"CalcID","CalcID"},
                                {"RptInnerID","RptInnerID"},
                                {"RowID","RowID"},
                                {"ColID","ColID"},
                                {"Value","Value"},
                                {"FValue","FValue"},
                                {"Depts","Depts"},
                                {"Locs","Locs"}
                            }
                        };
                        bulkcopy.WriteToServer(data);
                        bulkcopy.Close();
                    }
                }
            }
            catch (Exception exp)
            {
                RPTPubFun.WriteToLog("Warning", "SaveReportCalculateResult", exp.ToString());
            }
        }

        /// <summary>
        /// Reloads a saved calculation by its CalcID and returns the record's parameters through
        /// the out arguments. It returns null when the record is missing, no cell rows load, or an
        /// error occurs.
        /// </summary>
        public static ReportCalculationResult LoadCalculateResult(string calcid, out string rptid, out int fromYear, out int fromMonth, out int toYear, out int toMonth, out string userid, out List<string> depts, out List<string> locs)
        {
            // Defaults are assigned up front because out parameters must be set on every path,
            // including the null returns. Callers then see the current month and the empty GUID.
            rptid = GuidEmpty;
            fromYear = DateTime.Now.Year;
            fromMonth = DateTime.Now.Month;
            toYear = DateTime.Now.Year;
            toMonth = DateTime.Now.Month;
            userid = "";
            depts = new List<string>();
            locs = new List<string>();

            try
            {
                string strcmd = "select * from RPTCALCREC with(NOLOCK) where CalcID=@p1";
                using (SqlConnection db = new SqlConnection(FRSParam.FrsDataDbConnectionString))
                {
                    db.Open();
                    System.Data.SqlClient.SqlCommand cmd = new SqlCommand(strcmd, db);
                    cmd.Parameters.Add("@p1", System.Data.SqlDbType.VarChar).Value = calcid;
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    DataTable tr = new DataTable();
                    da.Fill(tr);
                    if (tr == null || tr.Rows.Count <= 0)
                    {
                        return null;
                    }
                    rptid = tr.Rows[0]["RptInnerID"].ToString();
                    userid = tr.Rows[0]["UserID"].ToString();
                    string fym = tr.Rows[0]["FromYM"].ToString();
                    // Expects FromYM and ToYM to hold a four-digit year followed by the month
                    // digits; any other layout throws, and the catch then returns null.
                    fromYear = System.Convert.ToInt32(fym.Substring(0, 4));
                    fromMonth = System.Convert.ToInt32(fym.Substring(4));
                    string tym = tr.Rows[0]["ToYM"].ToString();
                    toYear = System.Convert.ToInt32(tym.Substring(0, 4));
                    toMonth = System.Convert.ToInt32(tym.Substring(4));
                    string s = tr.Rows[0]["Department"].ToString();
                    // Split always yields at least one element, so an empty Department column
                    // produces a list containing one empty string.
                    string[] arr = s.Split(',');
                    foreach (string d in arr)
                    {
                        depts.Add(d);
                    }

                    s = tr.Rows[0]["Location"].ToString();
                    arr = s.Split(',');
                    foreach (string d in arr)
                    {
                        locs.Add(d);
                    }

                    ReportCalculationResult calcrst = new ReportCalculationResult(rptid, calcid);
                    // Fills the result from TableDataCatch over the already open connection before
                    // it is disposed.
                    LoadTableDataCatch(db, calcrst);

                    if (calcrst.Any)
                        return calcrst;
                    else
                        return null;
                }
            }
            catch (Exception exp)
            {
                RPTPubFun.WriteToLog("Warning", "LoadCalculateResult", exp.ToString());
                return null;
            }
        }

        /// <summary>
        /// Streams every TableDataCatch row of the result's CalcID into the result object. Null
        /// columns become 0 or an empty string. Non-integer ROWID or COLID values throw, and the
        /// calling method's catch handles them.
        /// </summary>
        private static void LoadTableDataCatch(SqlConnection db, ReportCalculationResult rst)
        {
            SqlCommand cmd2 = new SqlCommand("select ROWID,COLID,VALUE,FVALUE,DEPTS,LOCS from TableDataCatch with(NOLOCK) where CALCID=@p1", db);
            cmd2.Parameters.Add("@p1", SqlDbType.NVarChar).Value = rst.CalcuationID;
            using (var sr = cmd2.ExecuteReader(CommandBehavior.Default))
            {
                while (sr.Read())
                {
                    int rowidx = sr.GetInt32(0);
                    int colidx = sr.GetInt32(1);
                    decimal mvalue = sr.IsDBNull(2) ? 0 : sr.GetDecimal(2);
                    string dvalue = sr.IsDBNull(3) ? string.Empty : sr.GetString(3);
                    string depts = sr.IsDBNull(4) ? string.Empty : sr.GetString(4);
                    string locs = sr.IsDBNull(5) ? string.Empty : sr.GetString(5);

                    rst.SetCellData_Syc(rowidx, colidx, mvalue, dvalue, depts, locs);
                }
            }
        }

        /// <summary>
        /// Finds the newest usable report calculation for this report, user, period and global
        /// filters. It loads its cells and then overwrites that record's Department and Location
        /// with the given lists.
        /// </summary>
        public static ReportCalculationResult LoadCachedCalculateResult(string rptid, int fromYear, int fromMonth, int toYear, int toMonth, string userid, string depts, string locs, string globalDeptFilter, string globalLocFilter, out string calcid)
        {
            calcid = GuidEmpty;
            try
            {
                string fym = RptDateConvert.ConvertYMString(fromYear, fromMonth);
                string tym = RptDateConvert.ConvertYMString(toYear, toMonth);
                string aclfilters = string.Format("{0}_{1}", globalDeptFilter, globalLocFilter);
                // Ordering by CalcDateTime descending makes the first row the most recent matching
                // calculation.
                string strcmd = "select CalcID from RPTCALCREC with(NOLOCK) where CanUsed=1 and RptInnerID=@p1 and UserID=@p2 and FromYM=@p3 and ToYM=@p4 and ACLFilter=@p5 order by CalcDateTime desc";

                using (SqlConnection db = new SqlConnection(FRSParam.FrsDataDbConnectionString))
                {
                    db.Open();
                    System.Data.SqlClient.SqlCommand cmd = new SqlCommand(strcmd, db);
                    cmd.Parameters.Add("@p1", System.Data.SqlDbType.VarChar).Value = rptid;
                    cmd.Parameters.Add("@p2", System.Data.SqlDbType.VarChar).Value = userid;
                    cmd.Parameters.Add("@p3", System.Data.SqlDbType.VarChar).Value = fym;
                    cmd.Parameters.Add("@p4", System.Data.SqlDbType.VarChar).Value = tym;
                    cmd.Parameters.Add("@p5", System.Data.SqlDbType.VarChar).Value = aclfilters;
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    DataTable tr = new DataTable();
                    da.Fill(tr);
                    if (tr == null || tr.Rows.Count <= 0)
                    {
                        return null;
                    }
                    string cid = tr.Rows[0][0].ToString();

                    ReportCalculationResult calcrst = new ReportCalculationResult(rptid, cid);
                    LoadTableDataCatch(db, calcrst);
                    // calcid is set before the update runs, so if the update throws, the caller
                    // gets a null result but a non-empty calcid.
                    calcid = cid;
                    cmd.Parameters.Clear();
                    // The Department and Location update runs even when no cells were loaded and
                    // null is returned.
                    cmd.CommandText = "update RPTCALCREC set Department=@p2,Location=@p3 where CalcID=@p1";
                    cmd.Parameters.Add("@p1", System.Data.SqlDbType.VarChar).Value = cid;
                    cmd.Parameters.Add("@p2", System.Data.SqlDbType.VarChar).Value = depts;
                    cmd.Parameters.Add("@p3", System.Data.SqlDbType.VarChar).Value = locs;
                    cmd.ExecuteNonQuery();
                    if (calcrst.Any)
                        return calcrst;
                    else
                        return null;
                }
            }
            catch (Exception exp)
            {
                RPTPubFun.WriteToLog("Warning", "LoadCachedCalculateResult", exp.ToString());
                return null;
            }
        }

        /// <summary>
        /// 将一个计算结果同步
        /// </summary>
        public static void SyncCacheByXcellerator(string calcID, string depts, string locs)
        {
            string d = "update RPTCALCREC set Department={0},Location={1} where CalcID={2}";
            try
            {
                FRPTService.ExecDataSQL(d, depts, locs, calcID);
            }
            catch (SqlException ex)
            {
                RPTPubFun.WriteToLog("Error", "SyncCacheByXcellerator", ex.ToString());
            }
        }

        /// <summary>
        /// Treats old as a comma-separated set. Starting from D1,D2, adding D2 leaves it unchanged
        /// and adding D3 gives D1,D2,D3. A null or empty add returns old as it is.
        /// </summary>
        public static string AddToDeptsOrLocs(string old, string add)
        {
            string s = old;
            if (!string.IsNullOrEmpty(add))
            {
                if (string.IsNullOrEmpty(s))
                {
                    s = add;
                }
                else
                {
                    // Wrapping both sides in commas makes the match whole-item, so D1 is not taken
                    // as present in D10. An add value that contains commas is checked as one unit.
                    if (!("," + s + ",").Contains("," + add + ","))
                    {
                        s = s + "," + add;
                    }
                }
            }
            return s;
        }
    }
}
