/*
 * Fetches the detailed values behind one report cell, identified by report, row and column ids,
 * for a given user and a list of query parameters. Both public methods convert the caller's
 * ReportQueryParam items to ReportDataParam, load the report and user, and build a
 * ReportCalculator, calling InitFifrsDTACL before any detail query. Known exception messages are
 * turned into numeric error codes. GetReportDataNew returns the values as a DataTable inside
 * FRPTReportCellData, and GetReportDataNew1 returns them as a list of ReportCellValue in
 * ReportCellValueSet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace FI.FIC.FrsCalculator
{
    public class FifrsDTHelper
    {
        /// <summary>
        /// Converts the parameters, runs the private overload, and copies its error code and
        /// message through; the table is built only when the error code is 0.
        /// </summary>
        public FRPTReportCellData GetReportDataNew(Guid rptInnerID, Guid rowInnerID, Guid colInnerID, IEnumerable<ReportQueryParam> lstParams, string UserID)
        {
            List<FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable.ReportDataParam> list = new List<FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable.ReportDataParam>();
            foreach (var item in lstParams)
            {
                FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable.ReportDataParam rp = new FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable.ReportDataParam {
                    Department = item.Department, Location = item.Location,
                    FromYear = item.FromYear, FromMonth = item.FromMonth,
                    ToYear = item.ToYear, ToMonth = item.ToMonth,
                    Key = item.key, Year = item.CurYear, Month = item.CurMonth
                };
                list.Add(rp);
            }

            FRPTReportCellData rcSet = new FRPTReportCellData();
            var r = GetReportDataNew(rptInnerID, rowInnerID, colInnerID, list.ToArray(), UserID);
            rcSet.ErrorMessage = r.ErrorMessage;
            rcSet.ErrorCode = r.ErrorCode;
            if(r.ErrorCode == 0)
            {
                // Column names and types here are what callers of CellData read: Year, Month,
                // Department, Location, FVALUE and Key.
                DataTable dt = new DataTable();
                dt.Columns.Add("Year", typeof(int));
                dt.Columns.Add("Month", typeof(int));
                dt.Columns.Add("Department", typeof(string));
                dt.Columns.Add("Location", typeof(string));
                dt.Columns.Add("FVALUE", typeof(decimal));
                dt.Columns.Add("Key", typeof(Guid));

                foreach(var i in r.CellValues)
                {
                    DataRow dr = dt.NewRow();
                    dr["Year"] = i.Year;
                    dr["Month"] = i.Month;
                    dr["Department"] = i.DepartmentID;
                    dr["Location"] = i.LocationID;
                    dr["FVALUE"] = i.FValue;
                    dr["Key"] = i.Key;
                    dt.Rows.Add(dr);
                }
                rcSet.CellData = dt;
            }
            return rcSet;
        }

        /// <summary>
        /// Returns error code 5 when the report does not exist and 7 when the parameter array is
        /// null; otherwise the calculator result becomes CellValues.
        /// </summary>
        private FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable.EReportCellValueData GetReportDataNew(System.Guid rptInnerID, System.Guid rowInnerID, System.Guid colInnerID, FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable.ReportDataParam[] reportParam,string userid)
        {
            FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable.EReportCellValueData ervd = new FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable.EReportCellValueData();
            if (!FRPTService.ExistsReport(rptInnerID))
            {//检查Report是否存在
                ervd.ErrorCode = 5;
                ervd.ErrorMessage = "Report is null";
            }
            else
            {             
                if (reportParam == null)
                {
                    ervd.ErrorCode = 7;
                    ervd.ErrorMessage = "parameter is null";
                    return ervd;
                }
                try
                {
                    FICUserInfo uiData = FI.FIC.Models.UserManager.GetHostUserByID(userid);
                    var rinfo = FI.FIC.Models.FRPT.ReportLoader.Load(rptInnerID.ToString());

                    // InitFifrsDTACL is called between creating the calculator and querying it, so
                    // the detail query runs after it.
                    ReportCalculator rp = ReportCalculator.CreateInstance(rinfo, uiData, false);
                    rp.InitFifrsDTACL();                   
                    var dt = rp.GetCellValueDetail(rowInnerID, colInnerID, reportParam);

                    List<FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable.EReportCellValue> listcv = new List<FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable.EReportCellValue>();
                    // A null table from the calculator leaves CellValues as an empty array rather
                    // than null.
                    if (dt != null)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable.EReportCellValue ecv = new FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable.EReportCellValue();
                            ecv.DepartmentID = dr["DepartmentID"].ToString();
                            ecv.LocationID = dr["LocationID"].ToString();
                            // FVALUE, Year and Month go through the FIDbAccess helpers with 0 as
                            // the fallback value, while Key is cast directly and so must hold a
                            // Guid.
                            ecv.FValue = Zenlanix.Data.FIDbAccess.GetFieldDecimal(dr["FVALUE"], 0);
                            ecv.Year = Zenlanix.Data.FIDbAccess.GetFieldInt(dr["Year"], 0);
                            ecv.Month = Zenlanix.Data.FIDbAccess.GetFieldInt(dr["Month"], 0);
                            ecv.Key = (System.Guid)dr["Key"];
                            listcv.Add(ecv);
                        }
                    }
                    ervd.CellValues = listcv.ToArray();

                }
                catch (Exception ex)
                {
                    // Maps exception messages to codes: "1" gives 2 (no right), "2" gives 3
                    // (multiple departments), "3" gives 4 (multiple locations), "Report is null."
                    // gives 5, and anything else gives -1 with the raw message.
                    switch (ex.Message)
                    {
                        case "1":
                            ervd.ErrorCode = 2;
                            ervd.ErrorMessage = "have no right";
                            break;
                        case "2":
                            ervd.ErrorCode = 3;
                            ervd.ErrorMessage = "can't select multiple departments";
                            break;
                        case "3":
                            ervd.ErrorCode = 4;
                            ervd.ErrorMessage = "can't select multiple locations";
                            break;
                        case "Report is null.":
                            ervd.ErrorCode = 5;
                            ervd.ErrorMessage = "Report is null";
                            break;
                        default:
                            ervd.ErrorCode = -1;
                            ervd.ErrorMessage = ex.Message;
                            break;
                    }
                }
            }
            return ervd;
        }

        /// <summary>
        /// Unlike GetReportDataNew, it checks the report and the null parameter list before
        /// converting, and returns the values in a list instead of a DataTable.
        /// </summary>
        public ReportCellValueSet GetReportDataNew1(Guid rptInnerID, Guid rowInnerID, Guid colInnerID, IEnumerable<ReportQueryParam> reportParam, string userid)
        {
            ReportCellValueSet ervd = new ReportCellValueSet();
            if (!FRPTService.ExistsReport(rptInnerID))
            {//检查Report是否存在
                ervd.ErrorCode = 5;
                ervd.ErrorMessage = "Report is null";
                return ervd;
            }

            if (reportParam == null)
            {
                ervd.ErrorCode = 7;
                ervd.ErrorMessage = "parameter is null";
                return ervd;
            }

            List<FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable.ReportDataParam> list = new List<FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable.ReportDataParam>();
            foreach (var item in reportParam)
            {
                FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable.ReportDataParam rp = new FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable.ReportDataParam
                {
                    Department = item.Department, Location = item.Location,
                    FromYear = item.FromYear, FromMonth = item.FromMonth,
                    ToYear = item.ToYear, ToMonth = item.ToMonth,
                    Key = item.key, Year = item.CurYear, Month = item.CurMonth
                };
                list.Add(rp);
            }


            try
            {
                FICUserInfo uiData = FI.FIC.Models.UserManager.GetHostUserByID(userid);
                var rinfo = FI.FIC.Models.FRPT.ReportLoader.Load(rptInnerID.ToString());

                ReportCalculator rp = ReportCalculator.CreateInstance(rinfo, uiData, false);
                rp.InitFifrsDTACL();
                // The set's own CellValues list is handed to the calculator; that call is the only
                // step here that can put values into it, and ErrorCode keeps its default 0 on
                // success.
                rp.GetCellValueDetail_FifrsDT(rowInnerID, colInnerID, ervd.CellValues, list.ToArray());
                return ervd;
            }
            catch (Exception ex)
            {
                // Same message-to-code mapping as the private GetReportDataNew, so callers see
                // identical codes from both paths.
                switch (ex.Message)
                {
                    case "1":
                        ervd.ErrorCode = 2;
                        ervd.ErrorMessage = "have no right";
                        break;
                    case "2":
                        ervd.ErrorCode = 3;
                        ervd.ErrorMessage = "can't select multiple departments";
                        break;
                    case "3":
                        ervd.ErrorCode = 4;
                        ervd.ErrorMessage = "can't select multiple locations";
                        break;
                    case "Report is null.":
                        ervd.ErrorCode = 5;
                        ervd.ErrorMessage = "Report is null";
                        break;
                    default:
                        ervd.ErrorCode = -1;
                        ervd.ErrorMessage = ex.Message;
                        break;
                }
                return ervd;
            }
        }
    }


    /// <summary>
    /// Result of GetReportDataNew1; ErrorCode is 0 unless a failure path set it.
    /// </summary>
    public class ReportCellValueSet
    {
        /// <summary>
        /// The setter is private and the constructor creates the list, so CellValues is not null
        /// for consumers and is filled in place.
        /// </summary>
        public List<ReportCellValue> CellValues { get; private set; }

        public int ErrorCode;
        public string ErrorMessage;

        public ReportCellValueSet()
        {
            this.CellValues = new List<ReportCellValue>();
        }
    }

    /// <summary>
    /// One cell-detail value; the department and location ids start as empty strings, not null.
    /// </summary>
    public class ReportCellValue
    {
        public string DepartmentID = string.Empty;
        public string LocationID = string.Empty;
        public int Month;
        public int Year;
        public decimal FValue;
        public System.Guid Key;
    }
}
