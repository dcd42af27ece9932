/*
 * Names, for a chart class, the assembly and class behind it, the assembly and class for its
 * client UI and client DM sides, and its display name. Each property carries a column attribute of
 * the same name, and the type does not derive from FICDataTransferObject.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class ChartClass
    {
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("AssemblyName")]
        public string AssemblyName { get; set; }
        [FIDatatableColumnMapping("FullClassName")]
        public string FullClassName { get; set; }
        [FIDatatableColumnMapping("ClientUIAssemblyName")]
        public string ClientUIAssemblyName { get; set; }
        [FIDatatableColumnMapping("ClientUIClassName")]
        public string ClientUIClassName { get; set; }
        [FIDatatableColumnMapping("ClientDMAssemblyName")]
        public string ClientDMAssemblyName { get; set; }
        [FIDatatableColumnMapping("ClientDMClassName")]
        public string ClientDMClassName { get; set; }
        /// <summary>
        /// ChartClassName is the display name, kept apart from FullClassName.
        /// </summary>
        [FIDatatableColumnMapping("ChartClassName")]
        public string ChartClassName { get; set; }
    }
}
