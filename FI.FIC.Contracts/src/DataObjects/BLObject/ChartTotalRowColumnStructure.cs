/*
 * Middle level of a chart's total row: one total column with its caption, order, owning row IID
 * and ChartTotalType. It holds its ChartTotalRowColumnObject items in TotalStructure.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class ChartTotalRowColumnStructure : FICDataTransferObject
    {
        [FIDatatableColumnMapping("ChartIID")]
        public string ChartIID { get; set; }
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        /// <summary>
        /// This list is unmapped, so it stays null after construction until code fills it.
        /// </summary>
        public List<ChartTotalRowColumnObject> TotalStructure { get; set; }
        [FIDatatableColumnMapping("GridCaption")]
        public string GridCaption { get; set; }
        [FIDatatableColumnMapping("OrderIndex")]
        public int OrderIndex { get; set; }
        [FIDatatableColumnMapping("RowIID")]
        public string RowIID { get; set; }
        [FIDatatableColumnMapping("TotalType")]
        public ChartTotalType TotalType { get; set; }
    }
}
