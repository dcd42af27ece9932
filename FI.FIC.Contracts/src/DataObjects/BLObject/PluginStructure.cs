/*
 * Describes a plugin as a whole. Its scalar properties carry column attributes of the same name,
 * while its nested captions, import settings, lookup data and data table are separate objects
 * without such attributes.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class PluginStructure : FICDataTransferObject
    {
        /// <summary>
        /// PlugInCaptions, DataImport, LookDatas and DataTable have no column attribute and no
        /// initializer, so they stay null until assigned.
        /// </summary>
        public PlugInCaption[] PlugInCaptions { get; set; }
        public PluginDataImport DataImport { get; set; }
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        /// <summary>
        /// IsFlat and IsInnerDataSource are ints rather than bools.
        /// </summary>
        [FIDatatableColumnMapping("IsFlat")]
        public int IsFlat { get; set; }
        [FIDatatableColumnMapping("PluginName")]
        public string PluginName { get; set; }
        [FIDatatableColumnMapping("DSIDDataType")]
        public DBDataType DSIDDataType { get; set; }
        [FIDatatableColumnMapping("IsInnerDataSource")]
        public int IsInnerDataSource { get; set; }
        public LookupData[] LookDatas { get; set; }
        /// <summary>
        /// DataTableIID and the DataTable object beside it are independent properties, so setting
        /// one does not update the other, and the two can disagree.
        /// </summary>
        [FIDatatableColumnMapping("DataTableIID")]
        public string DataTableIID { get; set; }
        public PluginDataTable DataTable { get; set; }
        [FIDatatableColumnMapping("PluginCode")]
        public string PluginCode { get; set; }
        [FIDatatableColumnMapping("Description")]
        public string Description { get; set; }
        [FIDatatableColumnMapping("Creater")]
        public string Creater { get; set; }
        [FIDatatableColumnMapping("PKField")]
        public string PKField { get; set; }
        /// <summary>
        /// Flags, PublishType and SecretType are plain ints, and no enumeration in this type
        /// restricts their values.
        /// </summary>
        [FIDatatableColumnMapping("Flags")]
        public int Flags { get; set; }
        [FIDatatableColumnMapping("PublishType")]
        public int PublishType { get; set; }
        [FIDatatableColumnMapping("SecretType")]
        public int SecretType { get; set; }
    }
}
