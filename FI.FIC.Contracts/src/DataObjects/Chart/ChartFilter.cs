using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// A filter of a chart query.
    /// </summary>
    [Serializable]
    public class ChartFilter
    {
        public string IID { get; set; }
        public string ChartIID { get; set; }
        public string DataSourceIID { get; set; }
        public string ColumnName { get; set; }
        public int ColumnType { get; set; }
        public string OperationString { get; set; }
        public string FilterValue { get; set; }
        public string LeftChar { get; set; }
        public string RightChar { get; set; }
        public string JoinChar { get; set; }
        /// <summary>An EMFilterType value.</summary>
        public int FilterType { get; set; }
        public int OrderIndex { get; set; }
    }
}
