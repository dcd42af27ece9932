/*
 * Describes one field of a plugin, giving its name, caption and data type; each property carries a
 * FIDatatableColumnMapping attribute whose column name equals the property name.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class PlugInCaption : FICDataTransferObject
    {
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("PluginIID")]
        public string PluginIID { get; set; }
        [FIDatatableColumnMapping("FieldName")]
        public string FieldName { get; set; }
        [FIDatatableColumnMapping("FieldCaption")]
        public string FieldCaption { get; set; }
        /// <summary>
        /// FieldDataType uses the DBDataType type from Zenlanix.Data rather than a string.
        /// </summary>
        [FIDatatableColumnMapping("FieldDataType")]
        public DBDataType FieldDataType { get; set; }
    }
}
