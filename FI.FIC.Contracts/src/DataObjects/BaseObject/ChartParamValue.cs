/*
 * Holds one parameter value of a chart: the value as a string in ParaValue, an int DataType code
 * and HasDataSource, keyed by IID and ChartIID.
 */
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class ChartParamValue : FICDataTransferObject
    {
        [FIDatatableColumnMapping("ParaValue")]
        public string ParaValue { get; set; }
        [FIDatatableColumnMapping("DataType")]
        public int DataType { get; set; }
        [FIDatatableColumnMapping("HasDataSource")]
        public bool HasDataSource { get; set; }
        [FIDatatableColumnMapping("ChartIID")]
        public string ChartIID { get; set; }
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
    }
}
