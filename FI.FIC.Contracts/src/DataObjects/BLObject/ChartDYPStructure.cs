/*
 * Holds caption, id, visibility and order fields, most of them tagged with column mapping
 * attributes named after the properties themselves.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class ChartDYPStructure : FICDataTransferObject
    {
        [FIDatatableColumnMapping("TargetYCaption")]
        public string TargetYCaption { get; set; }
        [FIDatatableColumnMapping("ChartIID")]
        public string ChartIID { get; set; }
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        /// <summary>
        /// The only property here without a column mapping attribute. As an auto-property it starts
        /// as null.
        /// </summary>
        public List<ChartDynamicYColor> ProportionColors { get; set; }
        [FIDatatableColumnMapping("Visible")]
        public bool Visible { get; set; }
        [FIDatatableColumnMapping("SourceYCaption")]
        public string SourceYCaption { get; set; }
        [FIDatatableColumnMapping("OrderIndex")]
        public int OrderIndex { get; set; }
    }
}
