/*
 * Describes one report entry within a package; the constructor sets every property to an empty
 * default (empty Guid, empty strings, zero type, new list).
 */
using System;
using System.Collections.Generic;
 
namespace VALRITRA.FRPT
{
    [Serializable]
    public class FRPTReportPackageValue
    {
        public FRPTReportPackageValue()
        {
            this.InnerID = Guid.Empty;
            this.ReportName = "";
            this.ReportType = 0;
            this.DataString = "";
            this.GroupName = "";
            this.Reserved = new List<string>();
        }

        public Guid InnerID { get; set; }
        public string ReportName { get; set; }
        public int ReportType { get; set; }
        public string DataString { get; set; }
        public string GroupName { get; set; }
        /// <summary>
        /// Only the constructor assigns this list, so callers add items to it rather than replace
        /// it.
        /// </summary>
        public List<string> Reserved { get; private set; }
    }
}
