/*
 * Holds how an extension column maps a Y value: a destination Y caption, a Map string and
 * IsFixedString, keyed by ChartExtensionIID and ChartIID.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class ChartExtensionY : FICDataTransferObject
    {
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("IsFixedString")]
        public bool IsFixedString { get; set; }
        [FIDatatableColumnMapping("DestYCaption")]
        public string DestYCaption { get; set; }
        /// <summary>
        /// DrillDownY has these same columns plus an untagged Maps list; this type has no such
        /// list, so only the Map string is held.
        /// </summary>
        [FIDatatableColumnMapping("Map")]
        public string Map { get; set; }
        [FIDatatableColumnMapping("ChartExtensionIID")]
        public string ChartExtensionIID { get; set; }
        [FIDatatableColumnMapping("ChartIID")]
        public string ChartIID { get; set; }
    }
}
