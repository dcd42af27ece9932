/*
 * Extends FDataConnection with a connection's full definition. This adds the embedded-extension
 * IID and object, detail properties, extended info, description, and creator and modification
 * data.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class DataConnectionStructure : FDataConnection
    {
        [FIDatatableColumnMapping("EmbedExtendedIID")]
        public string EmbedExtendedIID { get; set; }
        /// <summary>
        /// The EmbedExtendedIID string above is mapped but this object is not. The two are
        /// therefore set separately and can disagree.
        /// </summary>
        public EmbedExtendedDataConnection EmbedExtended { get; set; }
        public DataConnectionProperty DetailProperties { get; set; }
        public ExtendedDataConnection ExtendedInfo { get; set; }
        [FIDatatableColumnMapping("Description")]
        public string Description { get; set; }
        [FIDatatableColumnMapping("Creater")]
        public string Creater { get; set; }
        [FIDatatableColumnMapping("ModifyTime")]
        public DateTime ModifyTime { get; set; }
        [FIDatatableColumnMapping("ModifyUser")]
        public string ModifyUser { get; set; }
    }
}
