/*
 * Innermost level of a chart's total row: one item inside a total column. It holds an Expression
 * string, a FixValue string, the column it refers to and its position.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class ChartTotalRowColumnObject : FICDataTransferObject
    {
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("Expression")]
        public string Expression { get; set; }
        [FIDatatableColumnMapping("FixValue")]
        public string FixValue { get; set; }
        [FIDatatableColumnMapping("ChartIID")]
        public string ChartIID { get; set; }
        [FIDatatableColumnMapping("ColumnIID")]
        public string ColumnIID { get; set; }
        [FIDatatableColumnMapping("OrderIndex")]
        public int OrderIndex { get; set; }
    }
}
