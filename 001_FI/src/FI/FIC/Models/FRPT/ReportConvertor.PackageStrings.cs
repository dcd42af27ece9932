using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Web;
using FI.FIC.FrsCalculator;

namespace FI.FIC.Models.FRPT
{
    /// <summary>
    /// Text forms of report parts and the cache of uploaded report packages. Language resources
    /// are written as BudgetConvertor writes the budget ones: one record per language (separated
    /// by character 191), fields separated by character 190, the whole as Base64 of its UTF-16
    /// bytes.
    /// </summary>
    public static partial class ReportConvertor
    {
        private const string PackageCachePrefix = "FRPTBinaryPackage_";

        /// <summary>
        /// An uploaded package kept in the application cache under its IID; null when there is
        /// none.
        /// </summary>
        public static byte[] GetFRPTBinaryCache(Guid cacheId)
        {
            return HttpRuntime.Cache[PackageCachePrefix + cacheId.ToString()] as byte[];
        }

        public static void DeleteFRPTBinaryPackageCache(Guid cacheId)
        {
            HttpRuntime.Cache.Remove(PackageCachePrefix + cacheId.ToString());
        }

        /// <summary>
        /// Column resources: LGID, Title, Title1, Title2, Title3, Description.
        /// </summary>
        public static string RptColResToString(ReportColumn col)
        {
            return ResToString(col.Resources == null ? null : col.Resources.Values.Select(m => new[] { m.LGID, m.Title, m.Title1, m.Title2, m.Title3, m.Description }));
        }

        /// <summary>
        /// Row resources: LGID, Description.
        /// </summary>
        public static string RptRowResToString(ReportRow row)
        {
            return ResToString(row.Resources == null ? null : row.Resources.Values.Select(m => new[] { m.LGID, m.Description }));
        }

        /// <summary>
        /// Report resources: LGID, TableName, Title, SubTitle, Comments, Footer.
        /// </summary>
        public static string RptResToString(Report rpt)
        {
            return ResToString(rpt.Resources == null ? null : rpt.Resources.Values.Select(m => new[] { m.LGID, m.TableName, m.Title, m.SubTitle, m.Comments, m.Footer }));
        }

        /// <summary>
        /// The report of the export, as packed into a report package: the serialized report
        /// (rows, columns and resources) as Base64, with the export's lock choice applied.
        /// Empty when the report is not found.
        /// </summary>
        public static string LoadFReportString2(CExportReportParameter exportParameter)
        {
            return ReportToPackageString(exportParameter);
        }

        /// <summary>
        /// As LoadFReportString2, for reports whose cells carry their own definitions; the cells go
        /// with the serialized report.
        /// </summary>
        public static string LoadFReportWithCellString2(CExportReportParameter exportParameter)
        {
            return ReportToPackageString(exportParameter);
        }

        private static string ReportToPackageString(CExportReportParameter exportParameter)
        {
            Report rpt = Report.GetReport(exportParameter.ReportIID);
            if (rpt == null)
            {
                RPTPubFun.WriteToLog("Warning", "ReportConvertor.ReportToPackageString", "could not get report(" + exportParameter.ReportIID + "), return is empty");
                return "";
            }
            switch (exportParameter.ELockFlag)
            {
                case EExportLockFlag.CancelAll:
                    rpt.Locked = false;
                    break;
                case EExportLockFlag.OneAll:
                    rpt.Locked = true;
                    break;
            }
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, rpt);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        private static string ResToString(IEnumerable<string[]> records)
        {
            if (records == null)
            {
                return "";
            }
            char rowpar = Convert.ToChar(191);
            char colpar = Convert.ToChar(190);
            string text = string.Join(rowpar.ToString(), records.Select(m => string.Join(colpar.ToString(), m.Select(f => f ?? "").ToArray())).ToArray());
            return text.Length == 0 ? "" : Convert.ToBase64String(Encoding.Unicode.GetBytes(text));
        }
    }
}
