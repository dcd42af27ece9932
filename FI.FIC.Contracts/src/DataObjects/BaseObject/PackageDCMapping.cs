/*
 * Records one pairing of a SrcDCIID with a DestDCIID under a PackageIID, together with the time it
 * was made. IID is the property marked as primary key.
 */
using Zenlanix.Data;
using Zenlanix.ServiceModel;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class PackageDCMapping : FICDataTransferObject
    {
        [FIDatatablePrimaryKey]
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("SrcDCIID")]
        public string SrcDCIID { get; set; }
        [FIDatatableColumnMapping("DestDCIID")]
        public string DestDCIID { get; set; }
        /// <summary>
        /// MappedDateTime is a non-nullable DateTime, so an unset value reads as DateTime.MinValue.
        /// </summary>
        [FIDatatableColumnMapping("MappedDateTime")]
        public DateTime MappedDateTime { get; set; }
        [FIDatatableColumnMapping("PackageIID")]
        public string PackageIID { get; set; }
    }
}
