/*
 * Maps a virtual DC row. It pairs a virtual DC IID with an actual DC IID and a data connection
 * IID, and adds a name and a description. It derives from FICDataTransferObject like the other
 * data objects here.
 */
using Zenlanix.Data;
using Zenlanix.ServiceModel;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class VirtualDC : FICDataTransferObject
    {
        /// <summary>
        /// IID is the only property marked as the primary key. VirtualDCIID, ActualDCIID and
        /// DataConntionIID are plain mapped columns beside it.
        /// </summary>
        [FIDatatablePrimaryKey]
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("VirtualDCName")]
        public string VirtualDCName { get; set; }
        [FIDatatableColumnMapping("Description")]
        public string Description { get; set; }
        [FIDatatableColumnMapping("VirtualDCIID")]
        public string VirtualDCIID { get; set; }
        [FIDatatableColumnMapping("ActualDCIID")]
        public string ActualDCIID { get; set; }
        [FIDatatableColumnMapping("DataConntionIID")]
        public string DataConntionIID { get; set; }
    }
}
