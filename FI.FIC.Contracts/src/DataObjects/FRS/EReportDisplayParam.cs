using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// Which report and which period range (fromYear/fromMonth to toYear/toMonth) to display, for which departments and locations.
    /// </summary>
    [Serializable]
    public class EReportDisplayParam
    {
        /// <summary>Guid.Empty means no report has been chosen.</summary>
        public Guid rptInnerID = Guid.Empty;
        public string departmentID = "";
        public string locationID = "";
        public int fromYear = 1900;
        public int toYear = 1900;
        public int fromMonth = 1;
        public int toMonth = 1;
    }
}
