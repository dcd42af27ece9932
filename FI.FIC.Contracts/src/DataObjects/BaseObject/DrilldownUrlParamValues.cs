/*
 * Holds one named URL drilldown parameter, pairing ParamName with the ParamExpression for its
 * value. Each property is tied by its mapping attribute to a column of the same name.
 */
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class DrilldownUrlParamValues : FICDataTransferObject
    {
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("OrderIndex")]
        public int OrderIndex { get; set; }
        [FIDatatableColumnMapping("ParamExpression")]
        public string ParamExpression { get; set; }
        [FIDatatableColumnMapping("ParamName")]
        public string ParamName { get; set; }
    }
}
