/*
 * Holds one URL drilldown target as a data transfer object. Its scalar properties carry
 * column-mapping attributes. UrlParams, a list of DrilldownUrlParamValues, carries none and is
 * null until something assigns it.
 */
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class DrilldownForUrl : FICDataTransferObject
    {
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("UrlGeneratorID")]
        public string UrlGeneratorID { get; set; }
        [FIDatatableColumnMapping("BaseAddress")]
        public string BaseAddress { get; set; }
        [FIDatatableColumnMapping("DrilldownIID")]
        public string DrilldownIID { get; set; }
        [FIDatatableColumnMapping("OrderIndex")]
        public int OrderIndex { get; set; }
        [FIDatatableColumnMapping("Type")]
        public EMDrilldownForUrl Type { get; set; }
        /// <summary>
        /// Each parameter carries its own OrderIndex, and nothing here sorts the list by it.
        /// </summary>
        public List<DrilldownUrlParamValues> UrlParams { get; set; }
    }
}
