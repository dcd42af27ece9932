/*
 * Holds one filter condition of a chart: a column with its int ColumnType, an operation string and
 * a value, the FilterType, the data source by DataSourceIID and a UserIID. LeftChar, RightChar and
 * JoinChar are stored as strings beside the condition, and OrderIndex ranks the chart's
 * conditions.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class ChartFilter : FICDataTransferObject
    {
        /// <summary>
        /// FilterType is typed as the EMFilterType enum here, while ChartExtensionFilter and
        /// DrillDownFilter keep their FilterType as a plain int.
        /// </summary>
        [FIDatatableColumnMapping("FilterType")]
        public EMFilterType FilterType { get; set; }
        [FIDatatableColumnMapping("FilterValue")]
        public string FilterValue { get; set; }
        [FIDatatableColumnMapping("ChartIID")]
        public string ChartIID { get; set; }
        [FIDatatableColumnMapping("ColumnName")]
        public string ColumnName { get; set; }
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("OperationString")]
        public string OperationString { get; set; }
        [FIDatatableColumnMapping("OrderIndex")]
        public int OrderIndex { get; set; }
        [FIDatatableColumnMapping("LeftChar")]
        public string LeftChar { get; set; }
        [FIDatatableColumnMapping("RightChar")]
        public string RightChar { get; set; }
        [FIDatatableColumnMapping("JoinChar")]
        public string JoinChar { get; set; }
        [FIDatatableColumnMapping("ColumnType")]
        public int ColumnType { get; set; }
        [FIDatatableColumnMapping("DataSourceIID")]
        public string DataSourceIID { get; set; }
        [FIDatatableColumnMapping("UserIID")]
        public string UserIID { get; set; }
    }
}
