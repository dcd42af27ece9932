/*
 * Holds one filter condition of an extension column: a column name, an operation string, a value
 * or an expression, an int FilterType and an order.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class ChartExtensionFilter : FICDataTransferObject
    {
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("ColumnName")]
        public string ColumnName { get; set; }
        [FIDatatableColumnMapping("OperationString")]
        public string OperationString { get; set; }
        [FIDatatableColumnMapping("FilterValue")]
        public string FilterValue { get; set; }
        [FIDatatableColumnMapping("OrderIndex")]
        public int OrderIndex { get; set; }
        /// <summary>
        /// Apart from ChartExtensionIID and ChartIID, where DrillDownFilter has DrillDownIID, these
        /// columns are the same as DrillDownFilter's, including the spelling Expresion in both
        /// property and tag.
        /// </summary>
        [FIDatatableColumnMapping("Expresion")]
        public string Expresion { get; set; }
        [FIDatatableColumnMapping("FilterType")]
        public int FilterType { get; set; }
        [FIDatatableColumnMapping("ChartExtensionIID")]
        public string ChartExtensionIID { get; set; }
        [FIDatatableColumnMapping("ChartIID")]
        public string ChartIID { get; set; }
    }
}
