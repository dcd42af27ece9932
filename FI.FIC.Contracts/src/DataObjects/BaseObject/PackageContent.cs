/*
 * Holds the binary content of a package row, with IID marked as primary key and PackageIID linking
 * it to a package. Content and PackageBack are byte arrays that stay null until set.
 */
using Zenlanix.ServiceModel;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class PackageContent : FICDataTransferObject
    {
        [FIDatatableColumnMapping("PackageBack")]
        public byte[] PackageBack { get; set; }
        [FIDatatablePrimaryKey]
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("PackageIID")]
        public string PackageIID { get; set; }
        [FIDatatableColumnMapping("Content")]
        public byte[] Content { get; set; }
    }
}
