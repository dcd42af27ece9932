/*
 * Holds one filter condition of a drilldown, keyed by DrillDownIID: a column, an operation string,
 * a value or an expression, an int FilterType and an order.
 */
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class DrillDownFilter : FICDataTransferObject
    {
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("DrillDownIID")]
        public string DrillDownIID { get; set; }
        [FIDatatableColumnMapping("ColumnName")]
        public string ColumnName { get; set; }
        [FIDatatableColumnMapping("OperationString")]
        public string OperationString { get; set; }
        [FIDatatableColumnMapping("FilterValue")]
        public string FilterValue { get; set; }
        [FIDatatableColumnMapping("OrderIndex")]
        public int OrderIndex { get; set; }
        /// <summary>
        /// Expresion keeps the spelling of its column tag, and FilterType is an int as in
        /// ChartExtensionFilter, while ChartFilter types it as EMFilterType.
        /// </summary>
        [FIDatatableColumnMapping("Expresion")]
        public string Expresion { get; set; }
        [FIDatatableColumnMapping("FilterType")]
        public int FilterType { get; set; }
    }
}
