/*
 * Describes how a plugin imports its data: the value, display and parent fields, the first node
 * condition and a sort string. PluginIID holds the IID of the owning plugin, and every property is
 * a string tagged with a column attribute of the same name.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class PluginDataImport : FICDataTransferObject
    {
        [FIDatatableColumnMapping("ValueField")]
        public string ValueField { get; set; }
        [FIDatatableColumnMapping("DisplayField")]
        public string DisplayField { get; set; }
        [FIDatatableColumnMapping("ParentField")]
        public string ParentField { get; set; }
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("PluginIID")]
        public string PluginIID { get; set; }
        [FIDatatableColumnMapping("FirstNodeCondition")]
        public string FirstNodeCondition { get; set; }
        /// <summary>
        /// SortStr is stored as raw text, and nothing in this type checks its form.
        /// </summary>
        [FIDatatableColumnMapping("SortStr")]
        public string SortStr { get; set; }
    }
}
