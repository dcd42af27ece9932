/*
 * Holds one sort rule of a chart: the field, a direction kept as a string, and a SortType, ranked
 * by OrderIndex, with ObjectIID as a key besides ChartIID.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class ChartSort : FICDataTransferObject
    {
        /// <summary>
        /// SortDirection is free text, not an enum, so nothing in this type limits the values it
        /// takes.
        /// </summary>
        [FIDatatableColumnMapping("SortDirection")]
        public string SortDirection { get; set; }
        [FIDatatableColumnMapping("SortField")]
        public string SortField { get; set; }
        [FIDatatableColumnMapping("SortType")]
        public SortType SortType { get; set; }
        [FIDatatableColumnMapping("ChartIID")]
        public string ChartIID { get; set; }
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("OrderIndex")]
        public int OrderIndex { get; set; }
        [FIDatatableColumnMapping("ObjectIID")]
        public string ObjectIID { get; set; }
    }
}
