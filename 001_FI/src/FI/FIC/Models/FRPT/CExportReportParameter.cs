/*
 * Carries the lock mode, the two unlock passwords and the report ID used when exporting a report.
 * Copy returns a new instance holding the same four values. The package helper uses Copy so that
 * each report's worker gets its own parameter with its own ReportIID.
 */
using System;
using System.Web;

namespace FI.FIC.Models.FRPT
{
    public class CExportReportParameter
    {
        /// <summary>
        /// 导出锁报表模式
        /// </summary>
        public EExportLockFlag ELockFlag { get; set; }

        /// <summary>
        /// 报表解锁密码
        /// </summary>
        public string PwdForUnpackage { get; set; }

        /// <summary>
        /// 统一解锁密码
        /// </summary>
        public string PwdForOneAllLock { get; set; }

        /// <summary>
        /// 报表ID
        /// </summary>
        public Guid ReportIID { get; set; }

        /// <summary>
        /// Copies each member one by one. The strings are immutable and the Guid is a value type,
        /// so changing the copy never affects the source.
        /// </summary>
        public CExportReportParameter Copy()
        {
            var result = new CExportReportParameter();
            result.ELockFlag = this.ELockFlag;
            result.PwdForOneAllLock = this.PwdForOneAllLock;
            result.PwdForUnpackage = this.PwdForUnpackage;
            result.ReportIID = this.ReportIID;
            return result;
        }
    }
}
