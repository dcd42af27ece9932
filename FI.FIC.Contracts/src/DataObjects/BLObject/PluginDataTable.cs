/*
 * Pairs a data table's IID with its SQL text and the IID of its connection, each tagged with a
 * column attribute of the same name.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class PluginDataTable : FICDataTransferObject
    {
        /// <summary>
        /// DataTableSQL holds query text as a plain string, and this type does not validate it.
        /// </summary>
        [FIDatatableColumnMapping("DataTableSQL")]
        public string DataTableSQL { get; set; }
        [FIDatatableColumnMapping("ConnectionIID")]
        public string ConnectionIID { get; set; }
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
    }
}
