/*
 * Holds one package header as mapped columns, with IID marked as primary key. ExportPackageInfo
 * derives from this class, writes these same fields to XML and adds a logo.
 */
using Zenlanix.ServiceModel;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;
using Zenlanix.Data;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    /// <summary>
    /// An imported or exported package as listed in the PackageInfo table.
    /// </summary>
    public class PackageInfo : FICDataTransferObject
    {
        [FIDatatablePrimaryKey]
        [FIDatatableColumnMapping("IID")]
        public string IID { get; set; }
        [FIDatatableColumnMapping("PackageID")]
        public string PackageID { get; set; }
        /// <summary>
        /// CreateTime and ImportTime are non-nullable, so unset values read as DateTime.MinValue.
        /// </summary>
        [FIDatatableColumnMapping("CreateTime")]
        public DateTime CreateTime { get; set; }
        [FIDatatableColumnMapping("ImportTime")]
        public DateTime ImportTime { get; set; }
        [FIDatatableColumnMapping("PassWord")]
        public string PassWord { get; set; }
        [FIDatatableColumnMapping("Contructor")]
        public string Contructor { get; set; }
        [FIDatatableColumnMapping("SystemVersion")]
        public string SystemVersion { get; set; }
        [FIDatatableColumnMapping("PackageName")]
        public string PackageName { get; set; }
        /// <summary>
        /// ExportPackageInfo writes PackageDirection and PackageType as integers and casts them
        /// back on reading. Changing an enum member's numeric value therefore changes how exported
        /// files read back.
        /// </summary>
        [FIDatatableColumnMapping("PackageDirection")]
        public EMPackageDirection PackageDirection { get; set; }
        [FIDatatableColumnMapping("PackageType")]
        public EMPackageType PackageType { get; set; }
    }
}
