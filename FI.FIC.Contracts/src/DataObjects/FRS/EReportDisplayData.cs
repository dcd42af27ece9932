using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Runtime.Serialization;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// A displayed financial report: title texts, column widths, rows and the error of its calculation.
    /// </summary>
    [Serializable]
    [DataContract]
    public class EReportDisplayData : FICDataTransferObject
    {
        [DataMember]
        public string Name = "";
        [DataMember]
        public string Title = "";
        [DataMember]
        public string DateText = "";
        [DataMember]
        public string UnitText = "";
        [DataMember]
        public string BottomText = "";
        /// <summary>One width per column (a field, as the renderer resizes it in place).</summary>
        [DataMember]
        public int[] ColWidths;
        [DataMember]
        public List<ERowDisplayData> DisplayRows;
        [DataMember]
        public int FixedCols;
        [DataMember]
        public int FixedRows;
        [DataMember]
        public int ErrorCode;
        [DataMember]
        public string ErrorMessage = "";
        /// <summary>Ticks of the time the report data were last refreshed.</summary>
        [DataMember]
        public long LastRefreshDataDatetime = DateTime.Now.Ticks;
        /// <summary>Comma separated departments the user may see in this report.</summary>
        [DataMember]
        public string UserPermissionDept = "";
        /// <summary>Comma separated locations the user may see in this report.</summary>
        [DataMember]
        public string UserPermissionLoc = "";
    }
}
