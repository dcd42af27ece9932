/*
 * Holds one value of a gauge's dynamic data. It has the same fields as ChartDynamicYData, except
 * that it adds YIID and keeps a row index but no column index.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class ChartGaugeDynamicData
    {
        public string YIID { get; set; }
        public string ChartIID { get; set; }
        public string IID { get; set; }
        public string XValue { get; set; }
        public string YField { get; set; }
        public decimal YValue { get; set; }
        public int RowIndex { get; set; }
    }
}
