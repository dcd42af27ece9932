/*
 * Records one object within a package: IID is marked as primary key, and PackageIID and ObjectIID
 * are string references. ObjectType is a plain integer rather than an enum.
 */
using Zenlanix.ServiceModel;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class PackageList : FICDataTransferObject
    {
        [FIDatatablePrimaryKey]
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("PackageIID")]
        public string PackageIID { get; set; }
        [FIDatatableColumnMapping("ObjectIID")]
        public string ObjectIID { get; set; }
        [FIDatatableColumnMapping("ObjectType")]
        public int ObjectType { get; set; }
    }
}
