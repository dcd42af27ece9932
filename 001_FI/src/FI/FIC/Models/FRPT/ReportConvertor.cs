using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using FI.FIC.FrsCalculator;

namespace FI.FIC.Models.FRPT
{
    /// <summary>
    /// Report packages: reports exported into one encrypted, compressed package file.
    /// </summary>
    public static partial class ReportConvertor
    {
        /// <summary>
        /// Packs the reports like budgets are packed (BudgetConvertor.GetBudgetBinaryReportPackage):
        /// the package is serialized, compressed and encrypted.
        /// </summary>
        public static byte[] GetFRPTBinaryReportPackage(CExportReportParameter exportParameter, Guid[] rptinnerids)
        {
            ReportToPackageHelper helper = new ReportToPackageHelper();
            VALRITRA.FRPT.FRPTPackage package = helper.LoadPackage(rptinnerids, exportParameter);
            package.Password = exportParameter.PwdForUnpackage;
            package.Version = FRSParam.Version;
            package.CreateDate = DateTime.Now.ToUniversalTime();
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(ms, package);
                ms.Position = 0;
                return FRPTSecurity.EncryptPackage(CompressionHelper.Compress(ms.ToArray()));
            }
        }
    }
}
