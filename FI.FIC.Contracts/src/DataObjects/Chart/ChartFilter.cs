/*
 * Describes one filter of a chart query by its column, column type, operation and value, with text
 * kept around it and an order index. Each property is a DataMember and the class is Serializable,
 * so it travels by either serializer. ChartQueryParam.Filters, UserAlertFilter.Filters and
 * ChartUserSelfInfoIntf.UserChartFilter all carry these.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Runtime.Serialization;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// A filter of a chart query.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ChartFilter : FICDataTransferObject
    {
        [DataMember]
        public string IID { get; set; }
        [DataMember]
        public string ChartIID { get; set; }
        [DataMember]
        public string DataSourceIID { get; set; }
        /// <summary>
        /// With DataSourceIID, names the column the filter applies to; ColumnType is an int code
        /// for that column.
        /// </summary>
        [DataMember]
        public string ColumnName { get; set; }
        [DataMember]
        public int ColumnType { get; set; }
        [DataMember]
        public string OperationString { get; set; }
        [DataMember]
        public string FilterValue { get; set; }
        /// <summary>
        /// LeftChar, RightChar and JoinChar are free strings kept with each filter. With OrderIndex
        /// below, they fix how several filters of one chart line up.
        /// </summary>
        [DataMember]
        public string LeftChar { get; set; }
        [DataMember]
        public string RightChar { get; set; }
        [DataMember]
        public string JoinChar { get; set; }
        /// <summary>An EMFilterType value.</summary>
        [DataMember]
        public int FilterType { get; set; }
        [DataMember]
        public int OrderIndex { get; set; }
    }
}
