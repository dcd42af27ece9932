/*
 * Holds one value an extension column passes on: the target named by Des, the value in
 * DrilldownValue under an int DrilldownValueMode, and the pivot it concerns by PivotIID and
 * PivotCaption.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class ChartExtensionDetail : FICDataTransferObject
    {
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("Des")]
        public EDrilldownDes Des { get; set; }
        [FIDatatableColumnMapping("DrilldownValueMode")]
        public int DrilldownValueMode { get; set; }
        [FIDatatableColumnMapping("DrilldownValue")]
        public string DrilldownValue { get; set; }
        [FIDatatableColumnMapping("OrderIndex")]
        public int OrderIndex { get; set; }
        [FIDatatableColumnMapping("PivotCaption")]
        public string PivotCaption { get; set; }
        [FIDatatableColumnMapping("PivotIID")]
        public string PivotIID { get; set; }
        /// <summary>
        /// ChartExtensionIID and ChartIID are this row's keys; its other columns match those of
        /// DrillDownPivot, except that this type has no Src.
        /// </summary>
        [FIDatatableColumnMapping("ChartExtensionIID")]
        public string ChartExtensionIID { get; set; }
        [FIDatatableColumnMapping("ChartIID")]
        public string ChartIID { get; set; }
    }
}
