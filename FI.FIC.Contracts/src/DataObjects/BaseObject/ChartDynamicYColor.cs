/*
 * Holds one colour band for a chart's Y values: a range from MinValue to MaxValue with a fore and
 * a back colour, tied to the record named by ProportionIID and ranked by OrderIndex.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class ChartDynamicYColor : FICDataTransferObject
    {
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("ForeColor")]
        public string ForeColor { get; set; }
        /// <summary>
        /// No rule here ties MinValue to MaxValue, so any ordering or overlap between bands is left
        /// to the code that reads them.
        /// </summary>
        [FIDatatableColumnMapping("MinValue")]
        public decimal MinValue { get; set; }
        [FIDatatableColumnMapping("ProportionIID")]
        public string ProportionIID { get; set; }
        [FIDatatableColumnMapping("OrderIndex")]
        public int OrderIndex { get; set; }
        [FIDatatableColumnMapping("MaxValue")]
        public decimal MaxValue { get; set; }
        [FIDatatableColumnMapping("BackColor")]
        public string BackColor { get; set; }
    }
}
