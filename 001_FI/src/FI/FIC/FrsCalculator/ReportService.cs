/*
 * Answers report queries by passing them to FRPTService, ReportManager, ReportGroupManager, FrsACL
 * and the data connection managers, then reshaping what comes back into contract objects or
 * DataTables. Most public methods return E-prefixed contract types and report failure through
 * ErrorCode and ErrorMessage instead of throwing. The internal methods wrap those public ones,
 * turn their results into DataTables with fixed column names, and add steps such as department and
 * location filtering. Cells are addressed by report, row and column Guids, and int row and column
 * IDs are first translated to those Guids through FRPTService. The only instance state is the
 * reports cache, which only GetCellContent reads and fills.
 */
namespace FI.FIC.FrsCalculator
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using FI.FIC.Contracts.DataObjects.BaseObject;
    using FI.FIC.Contracts.DataObjects.BLObject;
    using FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable;
    using FI.FIC.Contracts.DataObjects.FRS;
    using FI.FIC.DataProviders.DataTableProvider;
    using FI.FIC.Models;
    using FI.FIC.Models.FRPT;
    using Zenlanix.Data;
    public class ReportService
    {
        /// <summary>
        /// Cache of Report objects keyed by the report Guid's string form. GetCellContent fills it
        /// on a miss and nothing removes entries. A null result from ReportManager is stored too,
        /// so a report missing on its first lookup keeps giving an empty description for the life
        /// of this instance. Other methods call ReportManager directly and do not use this cache.
        /// </summary>
        public Dictionary<string, Report> reports = new Dictionary<string, Report>();

        #region 修改Year,Month为数字,只修改了FRPTPeriodDataTable.cs中的
        #region Get FRPT

        public EReportData[] GetFRPTReportList(string lgid = "en-us")
        {
            // lgid is handed to FRPTService unchanged, and the default "en-us" applies when the
            // caller gives no language.
            IEnumerable<FReportValueObjectClient> ReportList = FRPTService.GetReportValueObjects(lgid);
            List<EReportData> reportTableData = new List<EReportData>();
            foreach (FReportValueObjectClient report in ReportList)
            {
                // Each report value object becomes one EReportData carrying its ID, group, name,
                // type and the department, location and data-source flags. The array keeps the
                // source order and is empty when the service returns no reports.
                EReportData fdata = new EReportData()
                {
                    InnerID = report.InnerID,
                    GroupID = report.GroupID,
                    ReportName = report.Name,
                    ReportType = report.RptType,
                    CanSelectMutilDepartment = report.CanSelectMutilDepartment,
                    CanSelectMutilLocation = report.CanSelectMutilLocation,
                    CanBeDataSource = report.CanBeDataSource
                };
                reportTableData.Add(fdata);
            }
            return reportTableData.ToArray();
        }

        public ReportGroupSummary[] GetFRPTGroup()
        {
            // Whatever sequence Groups returns is copied into an array, so callers get a fixed
            // snapshot.
            return ReportGroupManager.Groups().ToArray();
        }

        public byte[] GetDataProviderData(string asm)
        {
            // A null assembly name becomes an empty string so Replace does not throw. Single
            // quotes are doubled, which is how a quote is written inside a SQL string literal; for
            // example a'b.dll is written into the query as a''b.dll.
            return FRPTService.GetRC1Bytes(String.Format("select Content from DataProvider_G5 where Assembly='{0}'", (asm ?? string.Empty).Replace("'", "''")));
        }

        public DataTable GetFRPTDataTableWithSql(string sql)
        {
            return FRPTService.GetDatatable(sql);
        }

        private void WriteLog(string logType, string source, string message)
        {
        }


        #endregion

        #region GetCellData

        /// <summary>
        /// A cell counts as numeric when the report marks its position as an account cell or a
        /// formula cell. A missing report, an auto-extend cell, an unknown row or column, or any
        /// exception all give false. Callers therefore cannot tell "not numeric" apart from "lookup
        /// failed".
        /// </summary>
        public bool IsNumericValueCell(Guid rptInnerID, Guid rowInnerID, Guid colInnerID)
        {
            Report rpt = ReportManager.GetReport(rptInnerID.ToString());
            if (rpt == null)
            {
                return false;
            }
            try
            {
                // Auto-extend cells are tested before the row and column lookups, so they give
                // false even when their position would otherwise be an account or formula cell.
                if (FRPTService.IsAutoExtendCell(rptInnerID, rowInnerID, colInnerID))
                {
                    return false;
                }
                ReportRow row = rpt.GetRowByRowInnerID(rowInnerID.ToString());
                ReportColumn col = rpt.GetColByColInnerID(colInnerID.ToString());
                if ((row == null) || (col == null))
                {
                    return false;
                }
                // The report's cell tests take row and column order indexes rather than Guids,
                // which is why the row and column objects are fetched first.
                return (rpt.IsAccountCell(row.OrderIndex, col.OrderIndex) || rpt.IsFormulaCell(row.OrderIndex, col.OrderIndex));
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a readable cell description from the row description and the column's three title
        /// lines. Column titles that are non-blank after trimming are joined with " - ", and the
        /// row part and column part are joined with "; ". For example, row "Sales" with titles
        /// "Q1", "" and "Actual" gives "Sales; Q1 - Actual", and a blank row description gives just
        /// "Q1 - Actual". A missing report, row or column, or any exception, gives an empty string.
        /// </summary>
        public string GetCellContent(Guid rptInnerID, Guid rowInnerID, Guid colInnerID, string languageID)
        {
            Report rpt;
            string RptKey = rptInnerID.ToString();
            // Checks the instance cache first and asks ReportManager only on a miss. Whatever
            // comes back, null included, is stored under the key.
            if (reports.ContainsKey(RptKey))
            {
                rpt = reports[RptKey];
            }
            else
            {
                rpt = ReportManager.GetReport(RptKey);
                reports.Add(RptKey, rpt);
            }
            if (rpt == null)
            {
                return "";
            }
            try
            {
                if (String.IsNullOrEmpty(languageID))
                {
                    // A null or empty language falls back to "en-us" before it is applied to the
                    // report.
                    languageID = "en-us";
                }

                // SetLGID is called on the cached Report object, which every later GetCellContent
                // call for the same report shares. Each call sets its own language before the row
                // and column are read.
                rpt.SetLGID(languageID);
                ReportRow row = rpt.GetRowByRowInnerID(rowInnerID.ToString());
                ReportColumn col = rpt.GetColByColInnerID(colInnerID.ToString());
                if ((row == null) || (col == null))
                {
                    return "";
                }

                string rContext = row.Description.Trim();
                String cContext = col.Title1.Trim();

                // Title2 is added only when it is non-blank. The " - " separator is written only
                // when text already comes before it, so the result never starts with a separator.
                if (col.Title2.Trim() != "")
                {
                    if (cContext != "")
                    {
                        cContext = cContext + " - " + col.Title2.Trim();
                    }
                    else
                    {
                        cContext = col.Title2.Trim();
                    }
                }


                // Title3 follows the same rule. For example, blank Title1 and Title2 with Title3
                // "Budget" give just "Budget".
                if (col.Title3.Trim() != "")
                {
                    if (cContext != "")
                    {
                        cContext = cContext + " - " + col.Title3.Trim();
                    }
                    else
                    {
                        cContext = col.Title3.Trim();
                    }
                }


                // When both parts are present they are joined; otherwise whichever part is
                // non-empty is returned on its own.
                if (rContext != "" && cContext != "")
                {
                    return rContext + "; " + cContext;
                }
                else if (rContext == "" && cContext == "")
                {
                    return "";
                }
                else
                {
                    return rContext != "" ? rContext : cContext;
                }

            }
            catch (Exception)
            {
                return "";
            }

        }
        public void RemoveRefrence(Guid innerID)
        {
            // Deletes one cell reference by its InnerID. SetCellReference makes the same call for
            // each removed cell.
            FRPTService.RemoveRefrence(innerID);
        }
        /// <summary>
        /// Reads the stored values of one cell and maps each row of the detail table to an
        /// EReportCellValue holding department, location, year, month and FVALUE. Only the report,
        /// row and column Guids and fromYear and toYear are passed to FRPTService. The internal
        /// GetReportData overload filters by department and location after this method returns.
        /// </summary>
        public EReportCellValueData GetReportData(Guid rptInnerID, Guid rowInnerID,
            Guid colInnerID, int fromYear, int fromMonth, int toYear, int toMonth,
            string department, string location, string userid)
        {
            EReportCellValueData data = new EReportCellValueData();
            if (!FRPTService.ExistsReport(rptInnerID))
            {
                data.ErrorCode = 5;
                data.ErrorMessage = "Report is null";
            }
            try
            {
                DataTable dt = FRPTService.GetReportCellDataDetail(rptInnerID, rowInnerID, colInnerID, fromYear, toYear);
                List<EReportCellValue> TempArray = new List<EReportCellValue>();
                // A null detail table is treated as no data and gives an empty CellValues array,
                // not an error.
                if (dt != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        EReportCellValue cell = new EReportCellValue();

                        cell.DepartmentID = dr["DepartmentID"].ToString();
                        cell.LocationID = dr["LocationID"].ToString();
                        // Year and Month go through Convert.ToInt32, which throws on DBNull, so a
                        // null period ends up in the catch below with code -1.
                        cell.Year = Convert.ToInt32(dr["Year"]);
                        cell.Month = Convert.ToInt32(dr["Month"]);
                        // FVALUE is read through GetFieldDecimal with 0 as the fallback value.
                        cell.FValue = FIDbAccess.GetFieldDecimal(dr["FVALUE"], 0);
                        TempArray.Add(cell);
                    }
                }
                data.CellValues = TempArray.ToArray();
            }
            catch (Exception e)
            {
                // Only a message of exactly "Report is null." (with the final period) maps to code
                // 5. Any other message is passed through unchanged with code -1.
                if (e.Message == "Report is null.")
                {
                    data.ErrorCode = 5;
                    data.ErrorMessage = "Report is null";
                    return data;
                }
                data.ErrorCode = -1;
                data.ErrorMessage = e.Message;
            }
            return data;
        }

        /// <summary>
        /// Works like GetReportData but takes one ReportDataParam per requested slice plus the user
        /// ID, and also reads each row's Key Guid. It returns code 5 for a missing report and 7 for
        /// a null parameter array. Exceptions whose message is "1", "2" or "3" become 2 (no right),
        /// 3 (multiple departments not allowed) and 4 (multiple locations not allowed). Any other
        /// exception gives -1 with its message. The internal overload treats ErrorCode 0 as
        /// success.
        /// </summary>
        public EReportCellValueData GetReportDataNew(Guid rptInnerID, Guid rowInnerID,
           Guid colInnerID, ReportDataParam[] reportParam, string userid)
        {
            EReportCellValueData data = new EReportCellValueData();
            // The existence check runs first, so a missing report is reported as 5 even when the
            // parameter array is also null.
            if (!FRPTService.ExistsReport(rptInnerID))
            {
                data.ErrorCode = 5;
                data.ErrorMessage = "Report is null";
            }
            else if (reportParam == null)
            {
                data.ErrorCode = 7;
                data.ErrorMessage = "parameter is null";
                return data;
            }
            else
            {
                try
                {
                    DataTable dt = FRPTService.GetReportCellDataDetailNew(rptInnerID, rowInnerID, colInnerID, reportParam, userid);
                    List<EReportCellValue> TempArray = new List<EReportCellValue>();
                    if (dt != null)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            EReportCellValue cell = new EReportCellValue();

                            cell.DepartmentID = dr["DepartmentID"].ToString();
                            cell.LocationID = dr["LocationID"].ToString();
                            cell.FValue = FIDbAccess.GetFieldDecimal(dr["FVALUE"], 0);
                            // Year and Month here go through GetFieldInt with 0 as the fallback,
                            // so a null period reads as 0 instead of failing the way it does in
                            // GetReportData.
                            cell.Year = FIDbAccess.GetFieldInt(dr["Year"], 0);
                            cell.Month = FIDbAccess.GetFieldInt(dr["Month"], 0);
                            // Key is cast directly to Guid, so the detail table must supply a Guid
                            // column named Key. A DBNull or any other type throws and ends in the
                            // default -1 branch.
                            cell.Key = ((Guid)dr["Key"]);
                            TempArray.Add(cell);
                        }
                    }
                    data.CellValues = TempArray.ToArray();
                }
                catch (Exception e)
                {
                    // The service reports permission and selection problems as exceptions whose
                    // message is a digit code. Those codes are remapped here to the contract's own
                    // error codes.
                    switch (e.Message)
                    {
                        case "1":
                            data.ErrorCode = 2;
                            data.ErrorMessage = "have no right";
                            return data;
                        case "2":
                            data.ErrorCode = 3;
                            data.ErrorMessage = "can't select multiple departments";
                            return data;
                        case "3":
                            data.ErrorCode = 4;
                            data.ErrorMessage = "can't select multiple locations";
                            return data;
                        case "Report is null.":
                            data.ErrorCode = 5;
                            data.ErrorMessage = "Report is null";
                            return data;
                        default:
                            data.ErrorCode = -1;
                            data.ErrorMessage = e.Message;
                            break;
                    }
                }
            }
            return data;
        }

        public DataTable GetDepartments()
        {

            return null;
        }

        public KeyValuePair<string, string>[] GetLocations()
        {
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            // Returns an empty array.
            return list.ToArray();
        }

        /// <summary>
        /// Uses the same lookup as IsNumericValueCell but tests only for an account cell. A missing
        /// report throws "Invalid Report!" instead of returning false; that throw sits outside the
        /// try, so it reaches the caller.
        /// </summary>
        public bool IsAccountCell(Guid rptInnerID, Guid rowInnerID, Guid colInnerID)
        {
            Report rpt = ReportManager.GetReport(rptInnerID.ToString());
            if (rpt == null)
            {
                throw new Exception("Invalid Report!");
            }
            try
            {
                if (FRPTService.IsAutoExtendCell(rptInnerID, rowInnerID, colInnerID))
                {
                    return false;
                }
                ReportRow row = rpt.GetRowByRowInnerID(rowInnerID.ToString());
                ReportColumn col = rpt.GetColByColInnerID(colInnerID.ToString());
                if ((row == null) || (col == null))
                {
                    return false;
                }
                return rpt.IsAccountCell(row.OrderIndex, col.OrderIndex);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool IsNegative(Guid rptInnerID, Guid rowInnerID, Guid colInnerID)
        {
            Report rpt = ReportManager.GetReport(rptInnerID.ToString());
            if (rpt == null)
            {
                throw new Exception("Invalid Report!");
            }
            return false;
        }

        /// <summary>
        /// Builds an ECellData for one cell holding its Guids, order indexes, numeric and account
        /// flags, and the same row-and-title description as GetCellContent, without the cache or a
        /// language setting. It returns null for a missing report or an auto-extend cell. An
        /// unknown row or column makes the OrderIndex access throw, and the public overload turns
        /// that into a null entry.
        /// </summary>
        private ECellData GetCellData(Guid rptinnerid, Guid rowInnerID, Guid colInnerID)
        {
            Report rpt = ReportManager.GetReport(rptinnerid.ToString());
            if (rpt == null)
            {
                return null;
            }
            if (FRPTService.IsAutoExtendCell(rptinnerid, rowInnerID, colInnerID))
            {
                return null;
            }
            ECellData cellData = new ECellData();
            cellData.ColInnerID = colInnerID;
            cellData.RowInnerID = rowInnerID;
            ReportRow row = rpt.GetRowByRowInnerID(rowInnerID.ToString());
            ReportColumn col = rpt.GetColByColInnerID(colInnerID.ToString());
            cellData.RowOrderID = row.OrderIndex;
            cellData.ColOrderID = col.OrderIndex;
            // A cell is numeric when it is either an account or a formula cell. The account test
            // runs again below to fill its own flag.
            cellData.IsNumericValueCell = rpt.IsAccountCell(row.OrderIndex, col.OrderIndex) || rpt.IsFormulaCell(row.OrderIndex, col.OrderIndex);
            cellData.IsAccountCell = rpt.IsAccountCell(row.OrderIndex, col.OrderIndex);
            string rContext = row.Description.Trim();
            String cContext = col.Title1.Trim();

            if (col.Title2.Trim() != "")
            {
                if (cContext != "")
                {
                    cContext = cContext + " - " + col.Title2.Trim();
                }
                else
                {
                    cContext = col.Title2.Trim();
                }
            }


            if (col.Title3.Trim() != "")
            {
                if (cContext != "")
                {
                    cContext = cContext + " - " + col.Title3.Trim();
                }
                else
                {
                    cContext = col.Title3.Trim();
                }
            }

            // For example, a blank row description with column titles "A" and "B" gives "A - B";
            // blank row and column text both give "".
            if (rContext != "" && cContext != "")
            {
                cellData.Description = rContext + "; " + cContext;
            }
            else if (rContext == "" && cContext == "")
            {
                cellData.Description = "";
            }
            else if (rContext != "")
            {
                cellData.Description = rContext;
            }
            else
            {
                cellData.Description = cContext;
            }
            return cellData;
        }

        /// <summary>
        /// Returns one entry per requested cell in input order, so result[i] always describes
        /// cells[i]. A missing, auto-extended or failing cell puts null at its position instead of
        /// stopping the batch. A null cells array throws at the foreach.
        /// </summary>
        public ECellData[] GetCellData(EQueryCellParam[] cells)
        {
            List<ECellData> list = new List<ECellData>();
            foreach (EQueryCellParam p in cells)
            {
                try
                {
                    ECellData cellData = GetCellData(p.ReportInnerID, p.RowInnerID, p.ColInnerID);
                    list.Add(cellData);
                }
                catch (Exception)
                {
                    list.Add(null);
                }
            }
            return list.ToArray();
        }

        public string GetMinAndMaxYear()
        {
            try
            {
                int year0;
                int year1;
                // The two years come from FRPTService and are written as "first,second".
                // GetUserYears reads the first value as the lower bound.
                FRPTService.GetMaxAndMinYear(out year0, out year1);
                return String.Format("{0},{1}", year0, year1);
            }
            catch (Exception ex)
            {
                // The log source puts the exception's full type name after '#', so entries from
                // different kinds of failure can be told apart.
                WriteExceptionLog("Error", "ReportService.GetMinAndMaxYear#" + ex.GetType().FullName, ex);
                // Fallback when the service call throws: from the current year minus
                // FRSParam.FrsPeriodOffset up to the current year plus 2. With an offset of 3 that
                // covers six years, from three years back to two years ahead.
                return String.Format("{0},{1}", DateTime.Today.Year - FRSParam.FrsPeriodOffset, DateTime.Today.Year + 2);
            }


        }

        private void WriteExceptionLog(string logtype, string source, Exception e)
        {
            WriteLog(logtype, source, GetExceptionDetail(e));
        }

        /// <summary>
        /// Flattens an exception chain into text: the message, a newline and the stack trace, then,
        /// for each inner exception, a row of '=' followed by the same block. Recursion stops when
        /// InnerException is null.
        /// </summary>
        private string GetExceptionDetail(Exception e)
        {
            string message = e.Message + "\n" + e.StackTrace;
            if (e.InnerException != null)
            {
                message += "================\n" + GetExceptionDetail(e.InnerException);
            }
            return message;
        }

        /// <summary>
        /// Applies reference changes in two phases. Each cell in delCells is removed one at a time,
        /// then all of addCells go out in one AddRefrence call as five parallel arrays, where index
        /// i of every array belongs to addCells[i]. Because removal runs first, an InnerID that
        /// appears in both arrays is removed before it is added again. Either array being null
        /// throws; an empty addCells still calls AddRefrence, with empty arrays.
        /// </summary>
        public void SetCellReference(EReferencedCellData[] delCells, EReferencedCellData[] addCells)
        {
            foreach (EReferencedCellData c in delCells)
            {
                FRPTService.RemoveRefrence(c.InnerID);

            }

            Guid[] InnerIDs = new Guid[addCells.Length];
            Guid[] ReportInnerIDs = new Guid[addCells.Length];
            Guid[] RowInnerIDs = new Guid[addCells.Length];
            Guid[] ColInnerIDs = new Guid[addCells.Length];
            bool[] CalcCaches = new bool[addCells.Length];
            for (int i = 0; i < addCells.Length; i++)
            {
                InnerIDs[i] = addCells[i].InnerID;
                ReportInnerIDs[i] = addCells[i].ReportInnerID;
                RowInnerIDs[i] = addCells[i].RowInnerID;
                ColInnerIDs[i] = addCells[i].ColInnerID;
                CalcCaches[i] = addCells[i].CalcCache;
            }
            FRPTService.AddRefrence(InnerIDs, ReportInnerIDs, RowInnerIDs, ColInnerIDs, CalcCaches);
        }
        #endregion


        public KeyValuePair<string, string>[] GetReportGroups()
        {
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            // Each group summary becomes a GroupID to GroupName pair, in the order Groups returns
            // them.
            foreach (ReportGroupSummary info in ReportGroupManager.Groups())
            {
                KeyValuePair<string, string> item = new KeyValuePair<string, string>(info.GroupID, info.GroupName);
                list.Add(item);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Returns the department tree nodes the user may pick for a report, read through an FrsACL
        /// built for that user and report. A null, empty or whitespace user ID is logged as a
        /// warning and rejected with "Invalid User!". Failures inside FrsACL are logged with the
        /// full exception text and rethrown unchanged. Each row becomes an ENodeData through
        /// initENodeData.
        /// </summary>
        public ENodeData[] GetUserDepartments(string userid, string reportIID)
        {
            string baseUser = "";
            try
            {
                baseUser = userid;
            }
            catch
            {
            }

            if (string.IsNullOrEmpty(baseUser) || baseUser.Trim() == "")
            {
                WriteLog("Warning", "ReportService.GetUserDepartments", "Invalid user");
                throw new Exception("Invalid User!");
            }
            List<ENodeData> list = new List<ENodeData>();
            try
            {
                FrsACL acl = new FrsACL(baseUser, reportIID);
                DataTable dt = acl.GetDepartmentsTreeData("", reportIID);
                foreach (DataRow dr in dt.Rows)
                {
                    ENodeData info = initENodeData(dr);
                    list.Add(info);
                }
            }
            catch (Exception e)
            {
                WriteLog("Error", "ReportService.GetUserDepartments", e.ToString());
                throw;
            }

            return list.ToArray();
        }

        /// <summary>
        /// Maps one tree row. ID, Description and PID fall back to empty strings. IsLinkedID is
        /// read with 0 as the fallback and is true only when the value is above 0, so null and 0
        /// both mean false.
        /// </summary>
        private static ENodeData initENodeData(DataRow dr)
        {
            ENodeData info = new ENodeData();
            info.ID = FIDbAccess.GetFieldString(dr["ID"], string.Empty);
            info.Description = FIDbAccess.GetFieldString(dr["Description"], string.Empty);
            info.PID = FIDbAccess.GetFieldString(dr["PID"], string.Empty);
            info.IsLinkedID = FIDbAccess.GetFieldInt(dr["IsLinkedID"], 0) > 0; ;
            return info;
        }

        /// <summary>
        /// Same flow as GetUserDepartments, but reads the location tree through
        /// GetLocationsTreeData and logs under its own source name.
        /// </summary>
        public ENodeData[] GetUserLocations(string userid, string reportIID)
        {
            string baseUser = "";
            try
            {
                baseUser = userid;

            }
            catch (Exception)
            {
            }

            if (string.IsNullOrEmpty(baseUser) || baseUser.Trim() == "")
            {
                WriteLog("Warning", "ReportService.GetUserLocations", "Invalid user");
                throw new Exception("Invalid User!");
            }
            List<ENodeData> list = new List<ENodeData>();
            try
            {
                FrsACL acl = new FrsACL(baseUser, reportIID);
                DataTable dt = acl.GetLocationsTreeData("", reportIID);
                foreach (DataRow dr in dt.Rows)
                {
                    ENodeData info = initENodeData(dr);
                    list.Add(info);
                }
            }
            catch (Exception e)
            {
                WriteLog("Error", "ReportService.GetUserLocations", e.ToString());
                throw;
            }

            return list.ToArray();
        }


        /// <summary>
        /// Uses the DateTime constructor as the check: it throws for a month outside 1 to 12 or a
        /// year outside 1 to 9999. So month 13 or year 0 gives false, while any year in range with
        /// a month from 1 to 12 gives true, since day 1 exists in every such month.
        /// </summary>
        private static bool IsValidYearMonth(int year, int month)
        {
            try
            {
                new DateTime(year, month, 1);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks inputs in a fixed order and returns an EReportDisplayData carrying the first
        /// failure. A blank user gives code 1 (resource RS002), a null param code 6 (RS003), an
        /// invalid from or to year and month code 7 (RS004), and a missing report code 8. Code 5
        /// covers CreateReportDisplay returning null (RS005) or throwing. The from and to periods
        /// are each checked on their own, not against each other. Only when every check passes does
        /// FRPTService build the display.
        /// </summary>
        public EReportDisplayData GetReportDisplayData(string userID, EReportDisplayParam param, int timeZoneOffset, string languageID, string selectedDept, string selectedLoc)
        {
            string baseUser = userID;
            try
            {
                baseUser = userID;
                if (string.IsNullOrEmpty(baseUser) || baseUser.Trim() == "")
                {
                    return new EReportDisplayData()
                        {
                            ErrorMessage = FRPTLanguage.GetResource(languageID, "RS002"),
                            ErrorCode = 1
                        };
                }
            }
            catch (Exception e)
            {
                return new EReportDisplayData() { ErrorMessage = e.Message, ErrorCode = 1 };
            }
            if (param == null)
            {
                return new EReportDisplayData()
                    {
                        ErrorMessage = FRPTLanguage.GetResource(languageID, "RS003"),
                        ErrorCode = 6
                    };
            }
            // fromYear/fromMonth and toYear/toMonth are tested as separate pairs, so a from period
            // later than the to period still passes this check.
            if (!IsValidYearMonth(param.fromYear, param.fromMonth) ||
                    !IsValidYearMonth(param.toYear, param.toMonth))
            {
                return new EReportDisplayData()
                    {
                        ErrorMessage = FRPTLanguage.GetResource(languageID, "RS004"),
                        ErrorCode = 7
                    };
            }
            if (!FRPTService.ExistsReport(param.rptInnerID))
            {
                return new EReportDisplayData()
                    {
                        ErrorMessage = "Report is not existance",
                        ErrorCode = 8
                    };
            }
            try
            {
                // The validated user and the language, time zone offset and selected department
                // and location strings are passed to FRPTService as given.
                EReportDisplayData ret = FRPTService.CreateReportDisplay(param, baseUser,
                        languageID, timeZoneOffset, selectedDept, selectedLoc);
                if (ret == null)
                {
                    ret = new EReportDisplayData { ErrorMessage = FRPTLanguage.GetResource(languageID, "RS005"), ErrorCode = 5 };
                }
                return ret;
            }
            catch (Exception e)
            {
                return new EReportDisplayData() { ErrorMessage = e.Message, ErrorCode = 5 };
            }
        }

        public DateTime GetAsOfDatetime()
        {
            DateTime asOfDateTime = FRPTService.GetLastRefreshDataDatetime();
            // DateTime.ToUniversalTime leaves a Utc-kind value unchanged and treats an Unspecified
            // value as local time before converting it.
            asOfDateTime = asOfDateTime.ToUniversalTime();
            return asOfDateTime;
        }

        public int GetFiscalPeriodOffset()
        {
            try
            {
                return FRSParam.FrsPeriodOffset;
            }
            catch (Exception ex)
            {
                // A failure reading the configured offset is logged with the exception type name
                // and then rethrown, so callers still see it.
                WriteExceptionLog("Error", "ReportService.GetFiscalPeriodOffset#" + ex.GetType().FullName, ex);
                throw;
            }
        }

        /// <summary>
        /// Encodes the report's multi-select flags as "department,location", with 1 for allowed and
        /// 0 for not allowed. For example, departments allowed and locations not allowed gives
        /// "1,0". The report list is fetched in "en-us" and scanned for a matching InnerID. An
        /// unknown report ID gives an empty string.
        /// </summary>
        public string GetReportMutilSelectOption(Guid rptInnerID)
        {
            //返回  是否支持多部门多地点选择  1,0
            var reports = FRPTService.GetReportValueObjects("en-us"); //获取报表列表
            foreach (FReportValueObjectClient objReport in reports)
            {
                if (objReport.InnerID.Equals(rptInnerID))
                {
                    var mutilSelDept = objReport.CanSelectMutilDepartment ? "1" : "0";
                    var mutilSelLoc = objReport.CanSelectMutilLocation ? "1" : "0";
                    return mutilSelDept + "," + mutilSelLoc;

                }
            }

            return "";

        }

        /// <summary>
        /// Data-source version of GetUserDepartments: it reads FrsACL's data-source department
        /// tree. It rejects a blank user with the same message but without logging, and FrsACL
        /// exceptions pass through without being logged.
        /// </summary>
        public ENodeData[] GetUserDepartments_Datasource(string userid, string reportIID)
        {
            string baseUser = "";
            try
            {
                baseUser = userid;
            }
            catch
            {
            }

            if (string.IsNullOrEmpty(baseUser) || baseUser.Trim() == "")
            {
                throw new Exception("Invalid User!");
            }
            List<ENodeData> list = new List<ENodeData>();

            FrsACL acl = new FrsACL(baseUser, reportIID);
            DataTable dt = acl.GetDepartmentsTreeData_Datasource("", reportIID);
            foreach (DataRow dr in dt.Rows)
            {
                ENodeData info = initENodeData(dr);
                list.Add(info);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Data-source version of GetUserLocations, with the same blank-user rule and no logging.
        /// </summary>
        public ENodeData[] GetUserLocations_Datasource(string userid, string reportIID)
        {
            string baseUser = "";
            try
            {
                baseUser = userid;

            }
            catch
            {
            }

            if (string.IsNullOrEmpty(baseUser) || baseUser.Trim() == "")
            {
                throw new Exception("Invalid User!");
            }
            List<ENodeData> list = new List<ENodeData>();

            FrsACL acl = new FrsACL(baseUser, reportIID);
            DataTable dt = acl.GetLocationsTreeData_Datasource("", reportIID);
            foreach (DataRow dr in dt.Rows)
            {
                ENodeData info = initENodeData(dr);
                list.Add(info);
            }

            return list.ToArray();
        }
        #endregion
        #region 修改 为使用Report插件进行包装
        /// <summary>
        /// 是否数据单元格
        /// </summary>
        /// <param name="rptInnerID"></param>
        /// <param name="rowID"></param>
        /// <param name="colID"></param>
        /// <returns></returns>
        internal bool IsNumericValueCell(Guid rptInnerID, int rowID, int colID)
        {
            // Translates the int row and column IDs to their Guids through FRPTService and then
            // calls the Guid overload, so all of that overload's false cases apply.
            Guid rowInnerID = GetReportRowInnerID(rptInnerID, rowID);
            Guid colInnerID = GetReportColInnerID(rptInnerID, colID);
            return IsNumericValueCell(rptInnerID, rowInnerID, colInnerID);
        }
        /// <summary>
        /// 查询数据
        /// </summary>
        /// <param name="rptInnerID"></param>
        /// <param name="rowInnerID"></param>
        /// <param name="colInnerID"></param>
        /// <param name="lstParams"></param>
        /// <param name="UserID"></param>
        /// <returns></returns>
        internal FRPTReportCellData GetReportDataNew(Guid rptInnerID, Guid rowInnerID, Guid colInnerID,
            IEnumerable<ReportQueryParam> lstParams, string UserID)
        {
            // Copies each query parameter into the contract's ReportDataParam. CurYear and
            // CurMonth become Year and Month and key becomes Key; the from and to periods,
            // department and location copy across by name. A null lstParams throws here, before
            // any service call.
            List<FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable.ReportDataParam> lstParam =
                new List<FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable.ReportDataParam>();
            foreach (var param in lstParams)
            {
                FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable.ReportDataParam p = new  FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable.ReportDataParam();
                p.Department = param.Department;
                p.Location = param.Location;
                p.FromYear = param.FromYear;
                p.FromMonth = param.FromMonth;
                p.ToYear = param.ToYear;
                p.ToMonth = param.ToMonth;
                p.Key = param.key;
                p.Year = param.CurYear;
                p.Month = param.CurMonth;
                lstParam.Add(p);
            }
            FRPTReportCellData ret = new FRPTReportCellData();
            // Calls the public GetReportDataNew, so its error codes and messages are passed
            // through unchanged.
            EReportCellValueData retData = this.GetReportDataNew(rptInnerID, rowInnerID, colInnerID, lstParam.ToArray(), UserID);
            ret.ErrorMessage = retData.ErrorMessage;
            ret.ErrorCode = retData.ErrorCode;
            // Only ErrorCode 0 builds CellData; on any other code CellData is not assigned here,
            // so callers must check ErrorCode first.
            if (retData.ErrorCode == 0)
            {
                // Column names and types match those built by the internal GetReportData, so
                // consumers can read either result the same way. Department and Location hold IDs.
                DataTable dtData = new DataTable();
                dtData.Columns.Add("Year", typeof(int));
                dtData.Columns.Add("Month", typeof(int));
                dtData.Columns.Add("Department", typeof(String));
                dtData.Columns.Add("Location", typeof(String));
                dtData.Columns.Add("FVALUE", typeof(decimal));
                dtData.Columns.Add("Key", typeof(Guid));

                foreach (EReportCellValue data in retData.CellValues)
                {
                    DataRow dr = dtData.NewRow();
                    dr["Year"] = data.Year;
                    dr["Month"] = data.Month;
                    dr["Department"] = data.DepartmentID;
                    dr["Location"] = data.LocationID;
                    dr["FVALUE"] = data.FValue;
                    dr["Key"] = data.Key;
                    dtData.Rows.Add(dr);
                }
                ret.CellData = dtData;
            }

            return ret;
        }
        /// <summary>
        /// 获取可选的地点
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="isHidden"></param>
        /// <param name="reportIID"></param>
        /// <returns></returns>
        internal DataTable GetUserLocations(string userid, int isHidden, string reportIID)
        {
            // isHidden picks the source: 0 uses the regular location tree and 1 the data-source
            // tree. Any other value, including 2 and -1 from IsHiddenReport, merges both trees.
            ENodeData[] locations = null;
            if (isHidden == 0)
            {
                locations = this.GetUserLocations(userid, reportIID);
            }
            else if (isHidden == 1)
            {
                locations = this.GetUserLocations_Datasource(userid, reportIID);
            }
            else
            {
                ENodeData[] locations0 = this.GetUserLocations(userid, reportIID);
                ENodeData[] locations1 = this.GetUserLocations_Datasource(userid, reportIID);
                List<ENodeData> newLocations = new List<ENodeData>(locations0);
                newLocations.AddRange(locations1);
                // The merged list goes through Distinct with a comparer built from an ID equality
                // test. LINQ's Distinct keeps the first item it sees, so a regular-tree node wins
                // over a data-source node with the same ID.
                locations = newLocations.Distinct(new Compare<ENodeData>(new EqualsComparer<ENodeData>((x, y) => { return x.ID == y.ID; }))).ToList().ToArray();
            }

            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("ID", typeof(string));
            dataTable.Columns.Add("Description", typeof(string)).Caption = "Name";
            dataTable.Columns.Add("PID", typeof(string));
            dataTable.Columns.Add("OrderIndex", typeof(int));
            // ID is the primary key, so Rows.Add throws a ConstraintException if two nodes share
            // an ID. OrderIndex records each node's position in the source order, starting at 0.
            dataTable.PrimaryKey = new DataColumn[] { dataTable.Columns[0] };
            int orderIndex = 0;
            foreach (ENodeData location in locations)
            {
                DataRow dataRow = dataTable.NewRow();
                dataRow["ID"] = location.ID;
                dataRow["Description"] = location.Description;
                dataRow["PID"] = location.PID;
                dataRow["OrderIndex"] = orderIndex;
                dataTable.Rows.Add(dataRow);
                orderIndex++;
            }
            return dataTable;
        }

        internal DataTable GetUserDepartments(string userid, int isHidden, string reportIID)
        {
            // Uses the same isHidden selection and merge as the location version. The table also
            // carries an IsLinkedID column.
            ENodeData[] departments = null;
            if (isHidden == 0)
            {
                departments = this.GetUserDepartments(userid, reportIID);
            }
            else if (isHidden == 1)
            {
                departments = this.GetUserDepartments_Datasource(userid, reportIID);
            }
            else
            {
                ENodeData[] departments0 = this.GetUserDepartments(userid, reportIID);
                ENodeData[] departments1 = this.GetUserDepartments_Datasource(userid, reportIID);
                List<ENodeData> newDepartments = new List<ENodeData>(departments0);
                newDepartments.AddRange(departments1);
                departments = newDepartments.Distinct(new Compare<ENodeData>(new EqualsComparer<ENodeData>((x, y) => { return x.ID == y.ID; }))).ToList().ToArray();
            }

            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("ID", typeof(string));
            dataTable.Columns.Add("Description", typeof(string)).Caption = "Name";
            dataTable.Columns.Add("PID", typeof(string));
            dataTable.Columns.Add("OrderIndex", typeof(int));
            dataTable.Columns.Add("IsLinkedID", typeof(bool));
            dataTable.PrimaryKey = new DataColumn[] { dataTable.Columns[0] };
            int orderIndex = 0;
            foreach (ENodeData department in departments)
            {
                DataRow dataRow = dataTable.NewRow();
                dataRow["ID"] = department.ID;
                dataRow["Description"] = department.Description;
                dataRow["PID"] = department.PID;
                dataRow["OrderIndex"] = orderIndex;
                dataRow["IsLinkedID"] = department.IsLinkedID;
                dataTable.Rows.Add(dataRow);
                orderIndex++;
            }
            return dataTable;
        }

        /// <summary>
        /// Parses the "department,location" text from the public overload into two booleans. Both
        /// outputs start false. The method returns true only when at least two comma-separated
        /// parts are found and both parse. An unknown report gives "", which splits into one part
        /// and so returns false. A parse failure is swallowed and also returns false, though the
        /// department flag may already have been set by then.
        /// </summary>
        internal bool GetReportMutilSelectOption(Guid rptInnerID, out bool bDepMutilSelect, out bool bLocMutilSelect)
        {
            bool bResult;
            bLocMutilSelect = bResult = false;
            bDepMutilSelect = bResult;
            try
            {
                string MutilSelValue = this.GetReportMutilSelectOption(rptInnerID);
                string[] settings = MutilSelValue.Split(new char[] { ',' });
                if (settings.Length > 1)
                {
                    bDepMutilSelect = (Convert.ToInt32(settings[0]) != 0);
                    bLocMutilSelect = (Convert.ToInt32(settings[1]) != 0);
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        internal FRPTReportData GetReportDisplayData(ReportDisplayParam param)
        {
            // Copies the display parameters into an EReportDisplayParam and calls the public
            // GetReportDisplayData, so validation errors come back inside FRTPData rather than as
            // exceptions.
            EReportDisplayParam reportParam = new EReportDisplayParam()
            {
                departmentID = param.departmentID,
                fromMonth = param.fromMonth,
                fromYear = param.fromYear,
                locationID = param.locationID,
                rptInnerID = param.rptInnerID,
                toMonth = param.toMonth,
                toYear = param.toYear
            };
            EReportDisplayData retData = this.GetReportDisplayData(param.userID, reportParam, param.timeZoneOffset, param.languageID,
                    param.selectedDept, param.selectedLoc);
            // FRPTTime uses the DateTime(long, DateTimeKind) constructor, so
            // LastRefreshDataDatetime is read as a tick count and marked as UTC.
            FRPTReportData ret = new FRPTReportData()
            {
                FRTPData = retData,
                FRPTTime = new DateTime(retData.LastRefreshDataDatetime, DateTimeKind.Utc)
            };
            return ret;
        }

        /// <summary>
        /// Classifies a set of reports by their CanBeDataSource flag. The result is -1 when the
        /// list is null or none of its IDs are found, 0 when every found report is a regular
        /// report, and 1 when every found report can be a data source. It returns 2 as soon as both
        /// kinds appear. IDs missing from the report list for languageCode are skipped. For
        /// example, a regular report followed by a data-source report moves from -1 to 0 and then
        /// returns 2 at the second one.
        /// </summary>
        internal int IsHiddenReport(List<Guid> listReports, string languageCode)
        {
            EReportData[] reportList = this.GetFRPTReportList(languageCode);
            int hiddenTag = -1;
            if (listReports != null)
            {
                foreach (Guid reportId in listReports)
                {
                    // The full report list is searched linearly once for each requested ID.
                    EReportData data = reportList.FirstOrDefault(c => c.InnerID == reportId);
                    if (data == null)
                    {
                        continue;
                    }
                    if (data.CanBeDataSource)
                    {
                        switch (hiddenTag)
                        {
                            case 0:
                                return 2;
                            case -1:
                            case 1:
                                hiddenTag = 1;
                                break;
                        }
                    }
                    else
                    {
                        switch (hiddenTag)
                        {
                            case 0:
                            case -1:
                                hiddenTag = 0;
                                break;
                            case 1:
                                return 2;
                        }
                    }
                }
            }
            return hiddenTag;
        }


        internal DataTable GetUserYears()
        {
            string strMinMaxYear = this.GetMinAndMaxYear();
            // Splits the "first,second" text at its first comma. The part before the comma is the
            // first year and the part after it is the last year, both included.
            int MinYear = int.Parse(strMinMaxYear.Substring(0, strMinMaxYear.IndexOf(",")));
            int MaxYear = int.Parse(strMinMaxYear.Substring(strMinMaxYear.IndexOf(",") + 1));
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("ID", typeof(string));
            dataTable.PrimaryKey = new DataColumn[] { dataTable.Columns[0] };
            // Gives last minus first plus one rows. If the first year is greater than the last,
            // the loop never runs and the table is empty.
            for (int i = MinYear; i <= MaxYear; i++)
            {
                DataRow dataRow = dataTable.NewRow();
                // ID is a string column, so each int year is stored as its decimal text.
                dataRow["ID"] = i;
                dataTable.Rows.Add(dataRow);
            }
            return dataTable;
        }

        /// <summary>
        /// Twelve rows with IDs "1" through "12", stored as strings, with the same shape and
        /// primary key as GetUserYears.
        /// </summary>
        internal DataTable GetUserMonths()
        {
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("ID", typeof(string));
            dataTable.PrimaryKey = new DataColumn[] { dataTable.Columns[0] };
            for (int i = 1; i <= 12; i++)
            {
                DataRow dataRow = dataTable.NewRow();
                dataRow["ID"] = i;
                dataTable.Rows.Add(dataRow);
            }
            return dataTable;
        }

        /// <summary>
        /// Runs the period-based GetReportData and keeps only rows whose department and location
        /// appear in the comma-separated Params.Department and Params.Location. A blank Department
        /// or Location turns that filter off. On a nonzero ErrorCode no table is built.
        /// </summary>
        internal FRPTReportCellData GetReportData(Guid rptInnerID, Guid rowInnerID, Guid colInnerID,
            ReportQueryParam Params)
        {
            FRPTReportCellData ret = new FRPTReportCellData();
            EReportCellValueData data = GetReportData(rptInnerID, rowInnerID, colInnerID, Params.FromYear,
                Params.FromMonth, Params.ToYear, Params.ToMonth, Params.Department, Params.Location, Params.UserID);
            ret.ErrorCode = data.ErrorCode;
            ret.ErrorMessage = data.ErrorMessage;
            if (data.ErrorCode == 0)
            {
                DataTable dtData = new DataTable();
                dtData.Columns.Add("Year", typeof(int));
                dtData.Columns.Add("Month", typeof(int));
                dtData.Columns.Add("Department", typeof(String));
                dtData.Columns.Add("Location", typeof(String));
                dtData.Columns.Add("FVALUE", typeof(decimal));
                dtData.Columns.Add("Key", typeof(Guid));
                // Split keeps empty items and does not trim. "D1,D2" matches a row with "d2", but
                // "D1, D2" compares against " D2", and "D1,,D2" adds an empty item that matches an
                // empty ID.
                string[] strDeps = Params.Department.Split(new char[] { ',' });
                string[] strLocs = Params.Location.Split(new char[] { ',' });

                foreach (EReportCellValue a in data.CellValues)
                {
                    //过滤掉传递过来的部门或者地点之外的数据
                    if (string.IsNullOrEmpty(Params.Department.Trim()) || TheDepOrLocIsInDepsOrLocs(a.DepartmentID, strDeps))
                    {
                        if (string.IsNullOrEmpty(Params.Location.Trim()) || TheDepOrLocIsInDepsOrLocs(a.LocationID, strLocs))
                        {
                            DataRow dr = dtData.NewRow();
                            dr["Year"] = a.Year;
                            dr["Month"] = a.Month;
                            dr["Department"] = a.DepartmentID;
                            dr["Location"] = a.LocationID;
                            dr["FVALUE"] = a.FValue;
                            // Key is copied from each value as returned. The period-based
                            // GetReportData does not assign Key on the values it builds.
                            dr["Key"] = a.Key;
                            dtData.Rows.Add(dr);
                        }
                    }
                }
                ret.CellData = dtData;
            }

            return ret;
        }

        /// <summary>
        /// Compares the ID against each item with ordinal, case-insensitive equality. An empty
        /// array gives false.
        /// </summary>
        private bool TheDepOrLocIsInDepsOrLocs(string dep, string[] deps)
        {
            foreach (string item in deps)
            {
                if (string.Equals(item, dep, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public int GetReportColID(Guid rptInnerID, Guid colInnerID)
        {
            // Looks up a column's int ID from its Guid through FRPTService. The methods below
            // cover the row case and the reverse direction that the int overloads in this class
            // rely on.
            return FRPTService.GetReportColID(rptInnerID, colInnerID);
        }

        public int GetReportRowID(Guid rptInnerID, Guid rowInnerID)
        {
            return FRPTService.GetReportRowID(rptInnerID, rowInnerID);
        }

        public Guid GetReportColInnerID(Guid rptInnerID, int colID)
        {
            return FRPTService.GetReportColInnerID(rptInnerID, colID);
        }

        public Guid GetReportRowInnerID(Guid rptInnerID, int rowID)
        {
            return FRPTService.GetReportRowInnerID(rptInnerID, rowID);
        }

        internal String[] GetCellAccounts(Guid rptInnerID, Guid rowInnerID, Guid colInnerID)
        {
            return FRPTService.GetCellAccounts(rptInnerID, rowInnerID, colInnerID);
        }

        /// <summary>
        /// Builds an ID/Description table from every row of LocationManager.Data, in that order,
        /// with ID as the primary key. Unlike GetUserLocations it does no per-user filtering and
        /// has no PID or OrderIndex column.
        /// </summary>
        internal DataTable GetLocationss()
        {
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            LocationManager lm = new LocationManager();
            foreach (DataRow r in lm.Data.Rows)
            {
                KeyValuePair<string, string> item = new KeyValuePair<string, string>(r["ID"].ToString(), r["Description"].ToString());
                list.Add(item);
            }

            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("ID", typeof(string));
            dataTable.Columns.Add("Description", typeof(string)).Caption = "Name";
            dataTable.PrimaryKey = new DataColumn[] { dataTable.Columns[0] };
            foreach (KeyValuePair<string, string> i in list)
            {
                DataRow dataRow = dataTable.NewRow();
                dataRow["ID"] = i.Key;
                dataRow["Description"] = i.Value;
                dataTable.Rows.Add(dataRow);
            }
            return dataTable;
        }

        /// <summary>
        /// A missing report throws "Invalid Report!". Regular reports read the negative flag from
        /// the row, business-line reports from the specific cell, and any other report type gives
        /// false.
        /// </summary>
        internal bool IsNegativeCell(Guid rptInnerID, Guid rowInnerID, Guid colInnerID)
        {
            Report rpt = ReportManager.GetReport(rptInnerID.ToString());
            if (rpt == null)
            {
                throw new Exception("Invalid Report!");
            }
            if (rpt is RegularReportInfo)
            {
                ReportRow row = rpt.GetRowByRowInnerID(rowInnerID.ToString());
                return row.Negative;
            }
            BusinessLineReportInfo vMatrixRpt = rpt as BusinessLineReportInfo;
            return vMatrixRpt != null && vMatrixRpt.GetCell_(rowInnerID, colInnerID).IsNegative;
        }
        /// <summary>
        /// 根据DataConnectionIID查询数据
        /// </summary>
        /// <param name="dataConnectionIID"></param>
        /// <returns></returns>
        public DataTable GetDataByInnerDataConnection(Guid dataConnectionIID, string sqlText, int timeOut)
        {
            DataTable ret;
            #region 使用DataConnectionIID生成数据Provider
            // Looks up the connection by its IID. If it is found, a temporary FDataTableProvider
            // is built with a fresh random IID and the given SQL marked as advanced SQL, and the
            // data is loaded once with the given timeout.
            FDataConnection dcn = DataConnectionManager.GetDataConnection(dataConnectionIID.ToString(), null);
            if (dcn != null)
            {
                using (FDataTableProvider dp = FDataTableProvider.Create(new DataTableStructure
                {
                    IID = Guid.NewGuid().ToString(),
                    DataConnection = dcn,
                    DataTableSQL = sqlText,
                    IsAdvancedSql = true
                }, Guid.Empty))
                {
                    DataTableResult queryResult = dp.LoadData(true, timeOut, false);
                    // The DataTable copy is taken inside the using block, before the provider is
                    // disposed, so the returned table does not depend on the provider. A null
                    // LoadData result gives null.
                    ret = queryResult == null ? null : queryResult.Data.Copy();
                }
            }
            else
            {
                // An unknown connection IID throws a NullReferenceException naming
                // "DataConnection" instead of returning null.
                throw new NullReferenceException("DataConnection");
            }
            return ret;
            #endregion //使用DataConnectionIID生成数据Provider
        }
        #endregion
    }
}
