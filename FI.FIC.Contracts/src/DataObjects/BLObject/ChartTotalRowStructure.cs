/*
 * Top level of a chart's total row: a Visible flag and a description, plus the
 * ChartTotalRowColumnStructure columns. Each of those columns holds its own
 * ChartTotalRowColumnObject items.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class ChartTotalRowStructure : FICDataTransferObject
    {
        [FIDatatableColumnMapping("Visible")]
        public bool Visible { get; set; }
        /// <summary>
        /// An unmapped list that, like the lower levels, starts null rather than empty.
        /// </summary>
        public List<ChartTotalRowColumnStructure> TotalColumns { get; set; }
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("ChartIID")]
        public string ChartIID { get; set; }
        [FIDatatableColumnMapping("Description")]
        public string Description { get; set; }
    }
}
