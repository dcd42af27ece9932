/*
 * Describes a chart row with its name, int level, category, creator, chart class and data table,
 * together with the assembly and class names of its client UI and client DM parts.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class ChartItem : FICDataTransferObject
    {
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("Level")]
        public int Level { get; set; }
        [FIDatatableColumnMapping("Creater")]
        public string Creater { get; set; }
        [FIDatatableColumnMapping("ChartName")]
        public string ChartName { get; set; }
        [FIDatatableColumnMapping("CategoryID")]
        public string CategoryID { get; set; }
        [FIDatatableColumnMapping("ChartClassIID")]
        public string ChartClassIID { get; set; }
        /// <summary>
        /// The assembly and class names come in pairs, one for the UI part and one for the DM part;
        /// they are plain strings, and nothing here loads or checks them.
        /// </summary>
        [FIDatatableColumnMapping("ClientUIAssemblyName")]
        public string ClientUIAssemblyName { get; set; }
        [FIDatatableColumnMapping("ClientUIClassName")]
        public string ClientUIClassName { get; set; }
        [FIDatatableColumnMapping("ClientDMAssemblyName")]
        public string ClientDMAssemblyName { get; set; }
        [FIDatatableColumnMapping("ClientDMClassName")]
        public string ClientDMClassName { get; set; }
        [FIDatatableColumnMapping("ChartClassName")]
        public string ChartClassName { get; set; }
        [FIDatatableColumnMapping("DataTableIID")]
        public string DataTableIID { get; set; }
    }
}
