/*
 * Describes one parameter of a data table: its name, caption, data type and default value, its
 * data source, and a link to a parent table and parameter. Each property carries a column
 * attribute of the same name.
 */
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class TableParams : FICDataTransferObject
    {
        /// <summary>
        /// ParaDefValue is a string whatever DataType says.
        /// </summary>
        [FIDatatableColumnMapping("ParaDefValue")]
        public string ParaDefValue { get; set; }
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("Name")]
        public string Name { get; set; }
        /// <summary>
        /// DataType uses DBDataType from Zenlanix.Data.
        /// </summary>
        [FIDatatableColumnMapping("DataType")]
        public DBDataType DataType { get; set; }
        /// <summary>
        /// ParentDTIID, ParentParamIID and ParamRelation are plain strings with no initializer, so
        /// each can be null when a parameter has no parent.
        /// </summary>
        [FIDatatableColumnMapping("ParentDTIID")]
        public string ParentDTIID { get; set; }
        [FIDatatableColumnMapping("ParentParamIID")]
        public string ParentParamIID { get; set; }
        [FIDatatableColumnMapping("ParamRelation")]
        public string ParamRelation { get; set; }
        [FIDatatableColumnMapping("DataSourceID")]
        public string DataSourceID { get; set; }
        [FIDatatableColumnMapping("DTIID")]
        public string DTIID { get; set; }
        [FIDatatableColumnMapping("Caption")]
        public string Caption { get; set; }
    }
}
