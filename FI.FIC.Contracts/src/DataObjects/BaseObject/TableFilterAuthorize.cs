/*
 * Holds the same filter name, condition, types, plugin ID, value and IID as GlobalFilterAuthorize,
 * plus a FieldName. No property carries a column mapping.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class TableFilterAuthorize : FICDataTransferObject
    {
        public string FieldName { get; set; }
        public string FilterName { get; set; }
        public string FilterCondition { get; set; }
        public DBDataType FilterDataType { get; set; }
        public FilterType FilterType { get; set; }
        public string PluginID { get; set; }
        public string FilterValue { get; set; }
        public string IID { get; set; }
    }
}
