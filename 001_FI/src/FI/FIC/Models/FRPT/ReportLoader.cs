/*
 * Builds a complete in-memory report from the FRS SQL Server database, given the report's GUID as
 * a string. Load first reads the TABLES record to choose between a regular and a business-line
 * report. It then fills rows and columns, and afterwards attaches account filters, cells, language
 * resources and extensions by looking up the rows, columns and cells already loaded. Each step
 * opens its own short-lived connection through CreateDbConnection, runs one parameterised query
 * and copies fields through the Read helpers, which turn NULL into a default such as 0, false or
 * an empty string. Later steps look up objects that earlier steps created, so the call order
 * inside Load decides whether those attachments find their targets.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using FI.FIC.Contracts.DataObjects.FRS;
using Oracle.DataAccess.Client;

namespace FI.FIC.Models.FRPT
{
    /// <summary>
    /// Has only static members and keeps no fields, so the report object handed from step to step
    /// is the only state the steps share.
    /// </summary>
    public class ReportLoader
    {
        #region save the funcs which translated from vb comp

        /// <summary>
        /// Returns a new, unopened connection on every call, and each caller opens and disposes it
        /// in its own using block. With default ADO.NET pooling, unless the connection string turns
        /// it off, the sequential opens during one Load reuse pooled physical connections.
        /// </summary>
        private static SqlConnection CreateDbConnection()
        {
            return new SqlConnection(FICHostEnvironment.FrsDbConnectionString);
        }

        /// <summary>
        /// Treats any non-NULL value as a number and returns true only when it is positive: 1 gives
        /// true, while 0, -1 and NULL all give false. Convert.ToInt32 also accepts bit values and
        /// numeric strings, so BIT, INT and numeric-text columns are handled alike.
        /// </summary>
        private static bool ReadBool(SqlDataReader reader, int idx)
        {
            if (!reader.IsDBNull(idx))
            {
                return Convert.ToInt32(reader.GetValue(idx)) > 0;
            }

            return false;
        }

        /// <summary>
        /// Follows the same rule as the positional overload but resolves the column by name first.
        /// GetOrdinal throws IndexOutOfRangeException when the name is not in the result set, so a
        /// missing column fails with an exception rather than quietly reading false.
        /// </summary>
        private static bool ReadBool(SqlDataReader reader, string fieldname)
        {
            int idx = reader.GetOrdinal(fieldname);

            if (!reader.IsDBNull(idx))
            {
                return Convert.ToInt32(reader.GetValue(idx)) > 0;
            }

            return false;
        }

        /// <summary>
        /// Converts any non-NULL value with ToString, so numeric and uniqueidentifier columns also
        /// come back as text. NULL becomes string.Empty, never null, which lets callers use the
        /// result without a null check.
        /// </summary>
        private static string ReadString(SqlDataReader reader, int idx)
        {
            if (!reader.IsDBNull(idx))
            {
                return reader.GetValue(idx).ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// LoadMainData selects *, so it reads every field through these by-name overloads rather
        /// than by position.
        /// </summary>
        private static string ReadString(SqlDataReader reader, string fieldname)
        {
            int idx = reader.GetOrdinal(fieldname);

            if (!reader.IsDBNull(idx))
            {
                return reader.GetValue(idx).ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// NULL reads as 0, so a missing enum code is cast to the enum member whose value is 0.
        /// GetInt32 performs no conversion: the column must already be a 32-bit integer, or an
        /// InvalidCastException is thrown.
        /// </summary>
        private static int ReadInteger(SqlDataReader reader, int idx)
        {
            if (!reader.IsDBNull(idx))
            {
                return reader.GetInt32(idx);
            }

            return 0;
        }

        private static int ReadInteger(SqlDataReader reader, string fieldname)
        {
            int idx = reader.GetOrdinal(fieldname);

            if (!reader.IsDBNull(idx))
            {
                return reader.GetInt32(idx);
            }

            return 0;
        }

        /// <summary>
        /// The caller decides what NULL means by passing the fallback value; LoadMainData passes
        /// DateTime.MinValue.
        /// </summary>
        private static DateTime ReadDateTime(SqlDataReader reader, int idx, DateTime defaulttime)
        {
            if (!reader.IsDBNull(idx))
            {
                return reader.GetDateTime(idx);
            }

            return defaulttime;
        }

        private static DateTime ReadDateTime(SqlDataReader reader, string fieldname, DateTime defaulttime)
        {
            int idx = reader.GetOrdinal(fieldname);

            if (!reader.IsDBNull(idx))
            {
                return reader.GetDateTime(idx);
            }

            return defaulttime;
        }

        /// <summary>
        /// NULL reads as decimal.Zero. GetDecimal requires a decimal-typed column and does not
        /// convert other numeric types.
        /// </summary>
        private static decimal ReadDecimal(SqlDataReader reader, int idx)
        {
            if (!reader.IsDBNull(idx))
            {
                return reader.GetDecimal(idx);
            }

            return decimal.Zero;
        }

        private static decimal ReadDecimal(SqlDataReader reader, string fieldname)
        {
            int idx = reader.GetOrdinal(fieldname);

            if (!reader.IsDBNull(idx))
            {
                return reader.GetDecimal(idx);
            }

            return decimal.Zero;
        }

		
		/// <summary>
		/// NULL reads as 0. GetDouble requires a double-precision float column and does not convert
		/// other numeric types.
		/// </summary>
		private static double ReadDouble(SqlDataReader reader, int idx)
		{
			if (!reader.IsDBNull(idx))
			{
				return reader.GetDouble(idx);
			}

			return 0;
		}

		
		private static double ReadDouble(SqlDataReader reader, string fieldname)
		{
			int idx = reader.GetOrdinal(fieldname);

			if (!reader.IsDBNull(idx))
			{
				return reader.GetDouble(idx);
			}

			return 0;
		} 
        #endregion
        
        #region Interface

        /// <summary>
        /// Loads the report whose INNERID equals rptiid. The string must be in GUID format because
        /// LoadMainData passes it to the Guid constructor. Rows and columns are loaded first
        /// because filters, cells and resources find their targets through GetRow, GetColumn and
        /// GetCell. A regular report opens 9 connections in total: main data, rows, columns,
        /// account filters and five shared steps. A business-line report opens 11, because cells,
        /// cell filters and cell resources replace the single filter step.
        /// </summary>
        public static Report Load(string rptiid)
        {
            var rpt = LoadMainData(rptiid);
            LoadRows(rpt);
            LoadColumns(rpt);   
            // LoadMainData creates only RegularReportInfo or BusinessLineReportInfo, so the cast
            // in the else branch holds.
            if (rpt is RegularReportInfo)
            {
                LoadAccountFilter((RegularReportInfo)rpt);
            }
            else
            {
                var br = (BusinessLineReportInfo)rpt;
                // Cells must exist before LoadCellResources runs, because cell resources are
                // attached through GetCell and skipped when it returns null. LoadCells also loads
                // the per-cell account filters itself.
                LoadCells(br);
                LoadCellResources(br);
            }

            // These five steps run for both report kinds and only add entries to the report, its
            // rows and its columns.
            LoadTableLGResource(rpt);
            LoadRowResources(rpt);
            LoadColumnResources(rpt);
			LoadReportExtensions(rpt);
			// LoadRowColExtensions only records extension IIDs on rows and columns and does not
			// read the ExtObjList filled by the line above.
			LoadRowColExtensions(rpt);

            return rpt;
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Reads the report's TABLES record and builds the concrete report object from it. The
        /// query filters on the raw rptiid string. InnerID is set only after the record has been
        /// read, by parsing that same string, so a string not in GUID format throws FormatException
        /// at that point.
        /// </summary>
        private static Report LoadMainData(string rptiid)
        {
            using (SqlConnection connection = CreateDbConnection())
            {
                connection.Open();
                const string sql = "select * from TABLES where INNERID =@p";
                using (SqlCommand com = new SqlCommand(sql, connection))
                {


                    com.Parameters.Add("@p", SqlDbType.NVarChar).Value = rptiid;

                    // With CommandBehavior.CloseConnection, closing or disposing the reader also
                    // closes the connection. The same pattern is used by every loader below.
                    using (SqlDataReader reader = com.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        // Only the first returned record is used.
                        reader.Read();

                        // RptType 0 yields a regular report, and so does NULL, since it reads as
                        // 0. Any other value, for example 1 or 2, yields a business-line report.
                        int rpttype = ReadInteger(reader, "RptType");
                        Report rpt = null;

                        if (rpttype == 0)
                        {
                            rpt = new RegularReportInfo();
                        }
                        else
                        {
                            rpt = new BusinessLineReportInfo();
                        }

                        rpt.InnerID = new Guid(rptiid);
                        rpt.ID = ReadInteger(reader, "ID");
                        rpt.Name = ReadString(reader, "TableName");
                        rpt.Title = ReadString(reader, "Title");
                        rpt.Footer = ReadString(reader, "Footer");
                        rpt.SubTitle = ReadString(reader, "SubTitle");
                        rpt.ValueUnit = (RPTCellValueUnit)ReadInteger(reader, "ValueUnit");
                        rpt.ByDateRange = ReadBool(reader, "ByRange");
                        rpt.DisplayReportingPeriod = ReadBool(reader, "DispReportingPeriod");
                        rpt.Digits = ReadInteger(reader, "Digits");
                        rpt.GroupID = ReadString(reader, "GroupID");
                        rpt.Comments = ReadString(reader, "Comments");

                        rpt.FixedCols = ReadInteger(reader, "FixedCols");
                        rpt.FixedRows = ReadInteger(reader, "FixedRows");

                        rpt.ShowAsOfDateTime = ReadBool(reader, "ShowAsOfDateTime");
                        rpt.HideZeroLineItems = ReadBool(reader, "HideZeroLineItems");
                        rpt.HideZeroColumnItems = ReadBool(reader, "HideZeroColumnItems");
                        rpt.LeaveZeroCellBlank = ReadBool(reader, "LeaveZeroCellBlank");
                        rpt.Locked = ReadBool(reader, "Locked");
                        rpt.DisplayName = ReadBool(reader, "DisplayName");
                        rpt.DisplayTitle = ReadBool(reader, "DisplayTitle");
                        rpt.CanBeDataSource = ReadBool(reader, "CanBeDataSource");
                        rpt.CanSelectMutipleDepartments = ReadBool(reader, "CanSelectMutipleDepts");
                        rpt.CanSelectMutipleLocations = ReadBool(reader, "CanSelectMutipleLocs");
                        rpt.CanSelectDepartments = ReadBool(reader, "CanSelectDepts");
                        rpt.CanSelectLocations = ReadBool(reader, "CanSelectLocs");
                        rpt.CanUsePreformation = ReadBool(reader, "CanUsePreformation");
                        rpt.UseTreeView = ReadBool(reader, "UseTreeView");
                        rpt.HeaderBold1 = ReadBool(reader, "HeaderBold1");
                        rpt.HeaderBold2 = ReadBool(reader, "HeaderBold2");
                        rpt.HeaderBold3 = ReadBool(reader, "HeaderBold3");
                        // SqlDataReader returns DateTime values with Unspecified kind, and
                        // ToUniversalTime treats those as local time before converting. A NULL
                        // column gives DateTime.MinValue, which the conversion keeps at or just
                        // above the minimum.
                        rpt.LastUpdateTimeUtc = ReadDateTime(reader, "LastUpdateTime", DateTime.MinValue).ToUniversalTime();
                        reader.Close();
                        connection.Close();
                        return rpt;
                    }

                }
            }
        }//LoadMainData

        /// <summary>
        /// Appends one ReportRow for each TABLEROWS record of the report, in ascending ORDERINDEX,
        /// so Rows follows that order. Fields are read by position, so each index in the loop must
        /// match the field's place in the SELECT list. Adding or reordering a selected field means
        /// renumbering every later Read call.
        /// </summary>
        private static void LoadRows(Report rpt)
        {
            using (SqlConnection connection = CreateDbConnection())
            {
                connection.Open();
                const string sql = "select INNERID,ORDERINDEX,ROWTYPE,ISNEGATIVE,DESCRIPTION,FORMULA,INDENT,UNDERLINE,BOLD,VISIBLE,BRANCHFILTER,DEPTFILTER,DISPLAYFORMAT,SHOWMONEYSYMBOL,RATIO,CONSTID,VIEWFILTER_DEPT,VIEWFILTER_DEPTNAME,VIEWFILTER_DEPTTYPE,VIEWFILTER_LOC,VIEWFILTER_LOCNAME,LEVEL,HIDENPARENTROW from TABLEROWS where RPTINNERID=@p order by ORDERINDEX asc";
                using (SqlCommand com = new SqlCommand(sql, connection))
                {

                    com.Parameters.Add("@p", SqlDbType.NVarChar).Value = rpt.InnerID.ToString();

                    using (SqlDataReader reader = com.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (reader.Read())
                        {
                            ReportRow row = new ReportRow(rpt);
                            // INNERID is read as text and parsed, so a NULL INNERID cannot be
                            // parsed and throws FormatException, which stops the whole load.
                            row.InnerID = new Guid(ReadString(reader, 0));
                            row.OrderIndex = ReadInteger(reader, 1);
                            row.RowType = (RPTRowType)ReadInteger(reader, 2);
                            row.Negative = ReadBool(reader, 3);
                            row.Description = ReadString(reader, 4);
                            row.Formula = ReadString(reader, 5);
                            row.Indent = ReadInteger(reader, 6);
                            row.Underling = (RPTUnderlineType)ReadInteger(reader, 7);
                            row.Bold = ReadBool(reader, 8);
                            row.Visible = ReadBool(reader, 9);
                            row.BranchFilter = ReadString(reader, 10);
                            row.DepartmentFilter = ReadString(reader, 11);
                            row.DisplayFormat = (RPTDigitalFormat)ReadInteger(reader, 12);
                            row.ShowMoneySymbol = ReadBool(reader, 13);
                            row.Ratio = ReadString(reader, 14);
                            row.ConstID = ReadString(reader, 15);
                            row.ViewFilter_Department = ReadString(reader, 16);
                            row.ViewFilter_DepartmentName = ReadString(reader, 17);
                            row.ViewFilter_DepartmentType = ReadString(reader, 18);
                            row.ViewFilter_Location = ReadString(reader, 19);
                            row.ViewFilter_LocationName = ReadString(reader, 20);

                            row.Level = ReadInteger(reader, 21);
                            row.HidenParentRow = ReadString(reader, 22);

                            // Rows are added in query order, so ORDERINDEX ascending is also the
                            // order of rpt.Rows.
                            rpt.Rows.Add(row);
                        }
                        reader.Close();
                    }
                }
                connection.Close();

            }
        }//LoadRows

        /// <summary>
        /// Appends one ReportColumn for each TABLECOLS record in ascending ORDERINDEX, reading
        /// fields by position in the same way as LoadRows. Several formatting fields that read like
        /// flags, such as Bold and UnderLine, are kept as integers, and the DIGITS field is stored
        /// in DecimalPoints.
        /// </summary>
        private static void LoadColumns(Report rpt)
        {
            using (SqlConnection connection = CreateDbConnection())
            {
                connection.Open();
                const string sql = "select INNERID,ORDERINDEX,COLTYPE,TITLE,DESCRIPTION,WIDTH,VISIBLE,FORMULA,BRANCHFILTER,DEPTFILTER,LEDGERID,BASEMONTH,BASEMONTHTO,TITLE1,TITLE2,TITLE3,DISPLAYFORMAT,DIGITS,VIEWFILTER_DEPT,VIEWFILTER_DEPTNAME,VIEWFILTER_DEPTTYPE,VIEWFILTER_LOC,VIEWFILTER_LOCNAME,Alignment,Bold,UnderLine,FontColor,HeaderProperties1,HeaderProperties2,HeaderProperties3 from TABLECOLS where RPTINNERID=@p order by ORDERINDEX asc";
                using (SqlCommand com = new SqlCommand(sql, connection))
                {

                    com.Parameters.Add("@p", SqlDbType.NVarChar).Value = rpt.InnerID.ToString();

                    using (SqlDataReader reader = com.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (reader.Read())
                        {
                            ReportColumn col = new ReportColumn(rpt);
                            col.InnerID = new Guid(ReadString(reader, 0));
                            col.OrderIndex = ReadInteger(reader, 1);
                            col.ColumnType = (RPTColumnType)ReadInteger(reader, 2);
                            col.Title = ReadString(reader, 3);
                            col.Description = ReadString(reader, 4);
                            col.Width = ReadInteger(reader, 5);
                            col.Visible = ReadBool(reader, 6);
                            col.Formula = ReadString(reader, 7);
                            col.BranchFilter = ReadString(reader, 8);
                            col.DepartmentFilter = ReadString(reader, 9);
                            // LEDGERID, BASEMONTH and BASEMONTHTO read as 0 when NULL, so a column
                            // without them looks the same as one stored as 0.
                            col.LedgerID = ReadInteger(reader, 10);
                            col.BaseMonths = ReadInteger(reader, 11);
                            col.BaseMonthsTo = ReadInteger(reader, 12);
                            col.Title1 = ReadString(reader, 13);
                            col.Title2 = ReadString(reader, 14);
                            col.Title3 = ReadString(reader, 15);
                            col.DisplayFormat = (RPTDigitalFormat)ReadInteger(reader, 16);
                            col.DecimalPoints = ReadInteger(reader, 17);
                            col.ViewFilter_Department = ReadString(reader, 18);
                            col.ViewFilter_DepartmentName = ReadString(reader, 19);
                            col.ViewFilter_DepartmentType = ReadString(reader, 20);
                            col.ViewFilter_Location = ReadString(reader, 21);
                            col.ViewFilter_LocationName = ReadString(reader, 22);
                            col.Alignment = ReadInteger(reader, 23);
                            col.Bold = ReadInteger(reader, 24);
                            col.UnderLine = ReadInteger(reader, 25);
                            col.FontColor = ReadString(reader, 26);
                            col.HeaderProperties1 = ReadString(reader, 27);
                            col.HeaderProperties2 = ReadString(reader, 28);
                            col.HeaderProperties3 = ReadString(reader, 29);

                            rpt.Columns.Add(col);
                        }
                        reader.Close();
                    }
                }

                connection.Close();
            }
        }//LoadCols

        /// <summary>
        /// Attaches account ranges to the rows of a regular report. The join to TABLEROWS turns
        /// each filter's ROWINNERID into that row's ORDERINDEX, which is then passed to GetRow.
        /// Results are ordered by ORDERINDEX, and within one row the filters are appended in
        /// whatever order the database returns them. A filter whose lookup returns null is skipped
        /// without error.
        /// </summary>
        private static void LoadAccountFilter(RegularReportInfo rpt)
        {
            using (SqlConnection connection = CreateDbConnection())
            {
                connection.Open();

                const string sql = "select b.ORDERINDEX as ROWIDX,FROMACCOUNT,FROMSUBACCOUNT,TOACCOUNT,TOSUBACCOUNT from ACCOUNTSFILTER a,TABLEROWS b " + 
							" where a.RPTINNERID = b.RPTINNERID and a.ROWINNERID = b.INNERID and a.RPTINNERID =@p order by "+
							" b.ORDERINDEX";

                using (SqlCommand com = new SqlCommand(sql, connection))
                {


                    com.Parameters.Add("@p", SqlDbType.NVarChar).Value = rpt.InnerID.ToString();

                    using (SqlDataReader reader = com.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (reader.Read())
                        {
                            AccountFilter filter = new AccountFilter();

                            // idx holds the row's ORDERINDEX from TABLEROWS, read as 0 if NULL.
                            int idx = ReadInteger(reader, 0);
                            filter.FromAccount = ReadString(reader, 1);
                            filter.FromSubAccount = ReadString(reader, 2);
                            filter.ToAccount = ReadString(reader, 3);
                            filter.ToSubAccount = ReadString(reader, 4);

                            ReportRow row = rpt.GetRow(idx);
                            if (row != null)
                            {
                                row.AccountFilters.Add(filter);
                            }
                        }
                        reader.Close();
                    }
                }

                connection.Close();
            }
        }//LoadAccountFilter

        /// <summary>
        /// Attaches account ranges to the cells of a business-line report. Each filter is matched
        /// to both its row and its column, and their ORDERINDEX values are passed to GetCell.
        /// Results are ordered by row, column, FULLFROM and FULLTO, so within one cell the filters
        /// are appended in that range order. This runs at the end of LoadCells, because GetCell can
        /// only find cells that SetCell has already stored; filters for cells it cannot find are
        /// skipped.
        /// </summary>
        private static void LoadAccountFilter(BusinessLineReportInfo rpt)
        {
            using (SqlConnection connection = CreateDbConnection())
            {
                connection.Open();

                const string sql = "select R.ORDERINDEX AS ROWIDX,C.ORDERINDEX AS COLIDX,A.FROMACCOUNT,A.FROMSUBACCOUNT,A.TOACCOUNT,A.TOSUBACCOUNT from "+
				  "ACCOUNTSFILTER A,TABLEROWS R, TABLECOLS C where A.RPTINNERID = R.RPTINNERID and A.ROWINNERID = R.INNERID and "+
				  "A.RPTINNERID = C.RPTINNERID and A.COLINNERID = C.INNERID and " + 
				  "A.RPTINNERID = @p order by R.ORDERINDEX,C.ORDERINDEX,A.FULLFROM,a.FULLTO"; 
                
				using (SqlCommand com = new SqlCommand (sql,connection))
                {


                    com.Parameters.Add("@p", SqlDbType.NVarChar).Value = rpt.InnerID.ToString();

                    using (SqlDataReader reader = com.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (reader.Read())
                        {
                            AccountFilter filter = new AccountFilter();
                            int rowidx = ReadInteger(reader, 0);
                            int colidx = ReadInteger(reader, 1);
                            filter.FromAccount = ReadString(reader, 2);
                            filter.FromSubAccount = ReadString(reader, 3);
                            filter.ToAccount = ReadString(reader, 4);
                            filter.ToSubAccount = ReadString(reader, 5);
                            ReportCell cell = rpt.GetCell(rowidx, colidx);
                            if (cell != null)
                            {
                                cell.AccountFilters.Add(filter);
                            }
                        }
                        reader.Close();
                    }
                }

                connection.Close();


            }
        }//LoadAccountFilter

        /// <summary>
        /// Reads every cell of a business-line report from V_CELLS, sorted by row and then column,
        /// and stores each one with SetCell. ROWINDEX and COLINDEX are passed to GetRow and
        /// GetColumn to link each cell to its row and column, so LoadRows and LoadColumns must run
        /// first.
        /// </summary>
        private static void LoadCells(BusinessLineReportInfo rpt)
        { 
            using (SqlConnection connection = CreateDbConnection())
            {
                connection.Open();


                const string sql = "select ROWINDEX,COLINDEX,BRANCHFILTER,DEPTFILTER,DESCRIPTION,FORMULA,DISPLAYFORMAT,CELLTYPE,CONSTID,NEGATIVE,LEAVEZEROCELLBLANK,DIGITS,InnerID,Percentages,Bold,UnderLine,DisplayAsRed from V_CELLS where RPTINNERID=@p order by  ROWINDEX,COLINDEX";
                using (SqlCommand com = new SqlCommand(sql, connection))
                {
                    // Raises the timeout to 300 seconds (5 × 60) from the 30-second SqlCommand
                    // default, for this single query that reads the whole cell set.
                    com.CommandTimeout = 5 * 60;
                    com.Parameters.Add("@p", SqlDbType.NVarChar).Value = rpt.InnerID.ToString();
                    using (SqlDataReader reader = com.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (reader.Read())
                        {
                            ReportCell cell = new ReportCell();
                            int rowidx = ReadInteger(reader, 0);
                            int colidx = ReadInteger(reader, 1);
                            cell.BranchFilter = ReadString(reader, 2);
                            cell.DepartmentFilter = ReadString(reader, 3);
                            cell.Description = ReadString(reader, 4);
                            cell.Formula = ReadString(reader, 5);
                            cell.DisplayFormat = (RPTDigitalFormat)ReadInteger(reader, 6);
                            cell.DataType = (RPTCellType)ReadInteger(reader, 7);
                            cell.ConstID = ReadString(reader, 8);
                            // NEGATIVE, LEAVEZEROCELLBLANK, Percentages, Bold, UnderLine and
                            // DisplayAsRed are kept as raw integers, unlike the report-level
                            // flags, which go through ReadBool.
                            cell.Negative=ReadInteger(reader, 9);
                            cell.LeaveZeroBlank=ReadInteger(reader, 10);
                            cell.DecimalPoints=ReadInteger(reader, 11);
                            // A NULL InnerID in the view cannot be parsed and throws
                            // FormatException, which stops the load.
                            cell.InnerID=new Guid (ReadString(reader, 12));
                            cell.Percentages=ReadInteger(reader, 13);
                            cell.Bold=ReadInteger(reader, 14);
                            cell.UnderLine=ReadInteger(reader, 15);
                            cell.DisplayAsRed=ReadInteger(reader, 16);

                            cell.RowIndex = rowidx;
                            cell.ColumnIndex = colidx;
                            cell.Row = rpt.GetRow(rowidx);
                            cell.Column = rpt.GetColumn(colidx);
                            // The cell also keeps its own RowIndex and ColumnIndex, so it still
                            // carries its position even if a row or column lookup finds nothing.
                            rpt.SetCell(cell);
                        }
                        reader.Close();
                    }
                }

                connection.Close();
            }

            // Called only after the loop, once every cell is stored, so the filter lookups by row
            // and column index can find their cells.
            LoadAccountFilter(rpt);
        }//LoadCells

        /// <summary>
        /// Loads the report-level texts for each language from TABLES_LGRES into rpt.Resources,
        /// keyed by LGID. It uses the same 300-second timeout as LoadCells. Records are added in
        /// database order because the query has no ORDER BY.
        /// </summary>
        private static void LoadTableLGResource(Report rpt)
        {

            using (SqlConnection connection = CreateDbConnection())
            {
                connection.Open();
                const string sql = "select LGID,TABLENAME,TITLE,SUBTITLE,COMMENTS,FOOTER from TABLES_LGRES where RPTINNERID=@p";
                using (SqlCommand com = new SqlCommand(sql, connection))
                {
                    com.CommandTimeout = 5 * 60;
                    com.Parameters.Add("@p", SqlDbType.NVarChar).Value = rpt.InnerID.ToString();
                    using (SqlDataReader reader = com.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (reader.Read())
                        {
                            ReportRes res = new ReportRes();
                            res.LGID = ReadString(reader, 0);
                            res.TableName = ReadString(reader, 1);
                            res.Title = ReadString(reader, 2);
                            res.SubTitle = ReadString(reader, 3);
                            res.Comments = ReadString(reader, 4);
                            res.Footer = ReadString(reader, 5);

                            rpt.Resources.Add(res.LGID, res);
                        }

                        reader.Close();
                    }
                }
                connection.Close();
            }
        }//LoadTableResources

        /// <summary>
        /// Loads row descriptions for each language. The join to TABLEROWS turns ROWINNERID into
        /// the row's ORDERINDEX for GetRow. Results come back in ORDERINDEX order. Entries whose
        /// row lookup returns null are dropped, and each row's Resources is keyed by LGID.
        /// </summary>
        private static void LoadRowResources(Report rpt)
        {
            using (SqlConnection connection = CreateDbConnection())
            {
                connection.Open();

                const string sql = "select b.ORDERINDEX as ROWIDX,LGID,a.DESCRIPTION from "+ 
					"TABLEROWS_LGRES a,TABLEROWS b "+ 
					" where a.RPTINNERID = b.RPTINNERID and a.ROWINNERID = b.INNERID and a.RPTINNERID =@p order by "+
					"b.ORDERINDEX";
                using (SqlCommand com = new SqlCommand(sql, connection))
                {
                    com.Parameters.Add("@p", SqlDbType.NVarChar).Value = rpt.InnerID.ToString();
                    using (SqlDataReader reader = com.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (reader.Read())
                        {
                            ReportRowRes res = new ReportRowRes();
                            int rowidx = ReadInteger(reader, 0);
                            res.LGID = ReadString(reader, 1);
                            res.Description = ReadString(reader, 2);

                            ReportRow row = rpt.GetRow(rowidx);
                            if (row != null)
                            {
                                row.Resources.Add(res.LGID, res);
                            }
                        }
                        reader.Close();
                    }
                }

                connection.Close();
            }
        }//LoadRowResources

        /// <summary>
        /// Loads column titles and descriptions for each language. The join to TABLECOLS turns
        /// COLINNERID into the column's ORDERINDEX for GetColumn. Entries whose column lookup
        /// returns null are dropped, and each column's Resources is keyed by LGID.
        /// </summary>
        private static void LoadColumnResources(Report rpt)
        {
            using (SqlConnection connection = CreateDbConnection())
            {
                connection.Open();
                
                const string sql = "select b.ORDERINDEX as COLIDX,LGID,a.TITLE,a.TITLE1,a.TITLE2,a.TITLE3,a.DESCRIPTION from "+
					"TABLECOLS_LGRES a,TABLECOLS b "+ 
					" where a.RPTINNERID = b.RPTINNERID and a.COLINNERID = b.INNERID and a.RPTINNERID =@p order by "+
					"b.ORDERINDEX";
                using (SqlCommand com = new SqlCommand(sql, connection))
                {
                    com.Parameters.Add("@p", SqlDbType.NVarChar).Value = rpt.InnerID.ToString();
                    using (SqlDataReader reader = com.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (reader.Read())
                        {
                            ReportColumnRes res = new ReportColumnRes();

                            int colidx = ReadInteger(reader, 0);
                            res.LGID = ReadString(reader, 1);
                            res.Title = ReadString(reader, 2);
                            res.Title1 = ReadString(reader, 3);
                            res.Title2 = ReadString(reader, 4);
                            res.Title3 = ReadString(reader, 5);
                            res.Description = ReadString(reader, 6);

                            ReportColumn col = rpt.GetColumn(colidx);
                            if (col != null)
                            {
                                col.Resources.Add(res.LGID, res);
                            }
                        }
                        reader.Close();
                    }
                }

                connection.Close();
            }
        }//LoadColumnResources

        /// <summary>
        /// Joins to both TABLEROWS and TABLECOLS to get a row and column ORDERINDEX pair for
        /// GetCell. It must run after LoadCells and is called only for business-line reports.
        /// Resources for cells that GetCell cannot find are skipped.
        /// </summary>
        private static void LoadCellResources(BusinessLineReportInfo rpt)
        {
            using (SqlConnection connection = CreateDbConnection())
            {
                connection.Open();

                const string sql = "select b.ORDERINDEX as ROWIDX,c.ORDERINDEX as COLIDX,LGID,a.DESCRIPTION from "+
					"TABLECELLS_LGRES a,TABLEROWS b,TABLECOLS c "+
					" where a.RPTINNERID=@p and a.RPTINNERID = b.RPTINNERID and a.ROWINNERID = b.INNERID and a.RPTINNERID = c.RPTINNERID and a.COLINNERID = c.INNERID order by "+
					"b.ORDERINDEX,c.ORDERINDEX";
                using (SqlCommand com = new SqlCommand(sql, connection))
                {
                    com.Parameters.Add("@p", SqlDbType.NVarChar).Value = rpt.InnerID.ToString();
                    using (SqlDataReader reader = com.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (reader.Read())
                        {
                            ReportCellRes res = new ReportCellRes();
                            int rowidx = ReadInteger(reader, 0);
                            int colidx = ReadInteger(reader, 1);
                            res.LGID = ReadString(reader, 2);
                            res.Description = ReadString(reader, 3);

                            ReportCell cell = rpt.GetCell(rowidx, colidx);
                            if (cell != null)
                            {
                                cell.Resources.Add(res.LGID, res);
                            }
                        }
                        reader.Close();
                    }
                }

                connection.Close();
            }
        }//LoadCellResources

        /// <summary>
        /// Reads every TABLEEXTENSIONS record of the report into rpt.ExtObjList. The query has no
        /// ORDER BY, so the list order is whatever the database returns.
        /// </summary>
        private static void LoadReportExtensions(Report rpt)
        {
            using (SqlConnection connection = CreateDbConnection())
            {
                connection.Open();

                const string sql = @"select INNERID,EXTNAME,EXTMODE,EXTTYPE,EXTITEM,EXTLEVEL,EXTSORT,SHOWTOTAL,TOTAL,TOTALLOC,ADDITIONAL,EXCLUDEITEM from TABLEEXTENSIONS where RPTINNERID=@p";
                using (SqlCommand com = new SqlCommand(sql, connection))
                {
                    com.Parameters.Add("@p", SqlDbType.NVarChar).Value = rpt.InnerID.ToString();
                    using (SqlDataReader reader = com.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (reader.Read())
                        {
                            CExtensionObj extObj = new CExtensionObj();
                            extObj.IID = new Guid(ReadString(reader, 0));
                            extObj.ExtName = ReadString(reader, 1);
                            extObj.ExtMode = ReadInteger(reader, 2);
                            extObj.ExtType = ReadInteger(reader, 3);
                            extObj.ExtItem = ReadString(reader, 4);
                            extObj.ExtLevel = ReadInteger(reader, 5);
                            extObj.ExtSort = ReadInteger(reader, 6);
                            extObj.ShowTotal = ReadBool(reader, 7);
                            extObj.Total = ReadString(reader, 8);
                            extObj.TotalLoc = ReadString(reader, 9);
                            extObj.Additional = ReadBool(reader, 10);

							//load exclude items
                            string excludeStr = ReadString(reader, 11);
                            // EXCLUDEITEM is split on commas without trimming and without removing
                            // empty parts: "A,B" gives ["A","B"], "A, B" gives ["A"," B"], and
                            // "A,,B" keeps an empty middle entry. NULL or empty text leaves
                            // Exclude at whatever value the new CExtensionObj already holds.
                            if(!string.IsNullOrEmpty(excludeStr))
								extObj.Exclude = excludeStr.Split(',');
                                
                            rpt.ExtObjList.Add(extObj);
                        }
                        reader.Close();
                    }
                }
                connection.Close();
            }
        }//LoadReportExtensions

        private static void LoadRowColExtensions(Report rpt)
        {
            using (SqlConnection connection = CreateDbConnection())
            {
                connection.Open();

                const string sql = "select RowColInnerID,ExtInnerID from TableRowColExt "+ 
					" where RptInnerID=@p and ExtInnerID in (select InnerID from TableExtensions where RptInnerID=@p) order by OrderIndex";
                using (SqlCommand com = new SqlCommand(sql, connection))
                {
                    com.Parameters.Add("@p", SqlDbType.NVarChar).Value = rpt.InnerID.ToString();
                    using (SqlDataReader reader = com.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (reader.Read())
                        {
                            // Both IDs are parsed from text, so a NULL in either field cannot be
                            // parsed and throws FormatException.
                            Guid objIID = new Guid(ReadString(reader, 0));
                            Guid extIID = new Guid(ReadString(reader, 1));

                            ReportRow row = rpt.GetRowByRowInnerID(objIID);
                            if (row != null)
                            {
                                row.RowExtensionIIDList.Add(extIID);
                            }
                            else
                            {
                                ReportColumn col = rpt.GetColByColInnerID(objIID);
                                if (col != null)
                                {
                                    col.ColExtensionIIDList.Add(extIID);
                                }
                            }
                        }
                        reader.Close();
                    }
                }
                connection.Close();
            }
        }//LoadRowColExtensions
        #endregion
    }
}
