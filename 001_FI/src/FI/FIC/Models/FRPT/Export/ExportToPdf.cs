/*
 * Builds a report as PDF bytes. The static GetPdfFile copies its arguments into a new instance.
 * The instance GetPdfFile then has the FRPT service build the report display data for the
 * calculation, adds the user's allowed departments and locations when the parameters ask for them,
 * and passes the data with the type code to a WeltaRelor converter.
 */
using System.Collections.Generic;
using System.IO;
using FI.FIC.FrsCalculator;
using FI.FIC;
using FI.FIC.Contracts;
using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.Export;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace FI.FIC.Models.FRPT.Export
{
    public class ExportToPdf
    {
        /// <summary>
        /// The out argument of the report call in GetPdfFile replaces this dictionary, so the empty
        /// one made here does not last past an export.
        /// </summary>
        private Dictionary<ECellDisplayData, object> originVals = new Dictionary<ECellDisplayData, object>();
        private Dictionary<string, UInt32Value> _CellDollarStyles = new Dictionary<string, UInt32Value>();
        private Dictionary<string, UInt32Value> _CellStyles = new Dictionary<string, UInt32Value>();

        /// <summary>
        /// A private constructor means instances come only from the static GetPdfFile, which sets
        /// every property before the export runs.
        /// </summary>
        private ExportToPdf() { }

        public CellParamData Param { get; set; }
        public string LgID { get; set; }
        public int TimeZoneOffset { get; set; }
        public string SheetName { get; set; }
        public string NodeList { get; set; }
        public string AsOf { get; set; }
        public string[] RowIIDS { get; set; }

        public byte[] GetPdfFile(int type)
        {
            MemoryStream returnValue = new MemoryStream();

            string outNodeList;
            EReportDisplayData rptData = null;
            string errMsg;
            // The errMsg set here is passed on to both permission lookups below.
            rptData = FrsCalculator.FRPTService.CreateReportExcelDisplay(this.Param.CalcID, this.LgID, this.TimeZoneOffset, this.NodeList, out outNodeList, out originVals, this.RowIIDS, out errMsg);
            // If this flag is off, the report data keeps whatever permission values the service
            // set.
            if (this.Param.IsDisplayPermissions)
            {
                string userCanUseDepts = FrsCalculator.FRPTService.GetUserCanUseDepartments(this.LgID, this.Param.UserID, errMsg);
                string userCanUseLocs = FrsCalculator.FRPTService.GetUserCanUseLocations(this.LgID, this.Param.UserID, errMsg);
                rptData.UserPermissionDept = userCanUseDepts;
                rptData.UserPermissionLoc = userCanUseLocs;
            }
            // The type value is passed through unchanged, and ConvertReportToPdf decides what it
            // means.
            return new WeltaRelor().ConvertReportToPdf(rptData, type);
        }

        public static byte[] GetPdfFile(CellParamData param, string lgid, int timeZoneOffset, string sheetName, string nodeList, string asof, string[] rowIIDS, int type)
        {
            ExportToPdf export = new ExportToPdf()
            {
                Param = param,
                LgID = lgid,
                TimeZoneOffset = timeZoneOffset,
                SheetName = sheetName,
                NodeList = nodeList,
                AsOf = asof,
                RowIIDS = rowIIDS
            };

            return export.GetPdfFile(type);
        }
    }
}
