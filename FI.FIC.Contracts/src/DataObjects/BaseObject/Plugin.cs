/*
 * Holds a plugin's IID and name with two mapped bool columns, IsPackaged and Ref, which are false
 * on a new instance. All four properties carry column mappings.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class Plugin : FICDataTransferObject
    {
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("PluginName")]
        public string PluginName { get; set; }
        [FIDatatableColumnMapping("IsPackaged")]
        public bool IsPackaged { get; set; }
        [FIDatatableColumnMapping("Ref")]
        public bool Ref { get; set; }
    }
}
