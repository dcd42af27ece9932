/*
 * Describes one table field with its name, its PluginIID and a DBDataType. Each property is mapped
 * to a column of the same name.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class TableField : FICDataTransferObject
    {
        [FIDatatableColumnMapping("FieldName")]
        public string FieldName { get; set; }
        [FIDatatableColumnMapping("PluginIID")]
        public string PluginIID { get; set; }
        [FIDatatableColumnMapping("FieldDataType")]
        public DBDataType FieldDataType { get; set; }
    }
}
