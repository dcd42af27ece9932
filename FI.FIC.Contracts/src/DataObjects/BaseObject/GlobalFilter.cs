/*
 * Holds one global filter definition as mapped columns: its IID, creator, name, description,
 * filter type, data type and plugin ID.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class GlobalFilter : FICDataTransferObject
    {
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("Creater")]
        public string Creater { get; set; }
        [FIDatatableColumnMapping("FilterName")]
        public string FilterName { get; set; }
        [FIDatatableColumnMapping("Description")]
        public string Description { get; set; }
        /// <summary>
        /// FilterType and FilterDataType are enums, so a new instance holds the zero value of each
        /// until a row or caller sets them.
        /// </summary>
        [FIDatatableColumnMapping("FilterType")]
        public FilterType FilterType { get; set; }
        [FIDatatableColumnMapping("FilterDataType")]
        public DBDataType FilterDataType { get; set; }
        [FIDatatableColumnMapping("PluginID")]
        public string PluginID { get; set; }
    }
}
