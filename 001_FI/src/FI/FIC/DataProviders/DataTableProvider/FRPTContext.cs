/*
 * Plain data holders with no behavior: two pair a report result, as a DataTable or a
 * ReportCellValue list, with its ReportQueryParam list; the rest carry year-month ranges,
 * department and location filters and a user ID.
 */
using FI.FIC.FrsCalculator;
using System.Collections.Generic;
using System.Data;

namespace FI.FIC.DataProviders.DataTableProvider
{
    public class FRPTYearMonthParam
    {
        public DataTable FRPTDT { get; set; }
        public List<ReportQueryParam> QueryParam { get; set; }
    }
    public class FRPTYearMonthParam_New
    {
        public List<ReportCellValue> FRPTDT { get; set; }
        public List<ReportQueryParam> QueryParam { get; set; }
    }
    public class FRPTQueryParam
    {
        /// <summary>
        /// Months are plain ints, and nothing here checks their range or that From comes before To.
        /// </summary>
        public int FromYear;
        public int FromMonth;
        public int ToYear;
        public int ToMonth;
        public List<string> Department;
        public List<string> Location;
        public string UserID;
    }
    public class FRPTDeptLoca
    {
        public string Department;
        public string Location;
    }
    public class FRPTYearMonth
    {
        public int FromYear;
        public int FromMonth;
        public int ToYear;
        public int ToMonth;
        public int CurrentYear;
        public int CurrentMonth;
    }
}
