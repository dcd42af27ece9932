/*
 * Holds how a drilldown maps a Y value: a destination Y caption, a Map string and IsFixedString,
 * keyed by DrillDownIID.
 */
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class DrillDownY : FICDataTransferObject
    {
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("DrillDownIID")]
        public string DrillDownIID { get; set; }
        [FIDatatableColumnMapping("IsFixedString")]
        public bool IsFixedString { get; set; }
        [FIDatatableColumnMapping("DestYCaption")]
        public string DestYCaption { get; set; }
        [FIDatatableColumnMapping("Map")]
        public string Map { get; set; }
        /// <summary>
        /// Maps is the only untagged property, a list of DictionaryEntry pairs kept beside the Map
        /// string; nothing here builds one from the other.
        /// </summary>
        public List<System.Collections.DictionaryEntry> Maps { get; set; }
    }
}
