/*
 * Plain data holders for package handling. PackageDetailModel carries one DataTable per object
 * kind, and PackageItemModel groups IIDs under one BusinessObjectType. PackageSelectedModel holds
 * per-object publish and overwrite settings, and PackageInfoItem holds a package's descriptive
 * fields and logo bytes. None of them holds logic; they only carry values between callers.
 */
using FI.FIC.Contracts.DataObjects.Enumeration;
using System;
using System.Data;

namespace FI.FIC.Models
{
    public class PackageDetailModel
    {
        public DataTable Workspace { get; set; }

        public DataTable Board { get; set; }

        public DataTable Chart { get; set; }

        public DataTable Message { get; set; }

        public DataTable DataTable { get; set; }

        public DataTable DataConnection { get; set; }

        public DataTable Plugin { get; set; }

        public DataTable GlobalFilter { get; set; }

        public DataTable DataTableCache { get; set; }

        public DataTable Snapshot { get; set; }

        public DataTable ColorScheme { get; set; }

    }

    public class PackageItemModel
    {

        public BusinessObjectType Type { get; set; }

        /// <summary>
        /// Several object IIDs, all of the one Type above.
        /// </summary>
        public string[] IIDs { get; set; }

    }

    public class PackageSelectedModel
    {
        public BusinessObjectType Type { get; set; }

        public string IID { get; set; }

        public string Name { get; set; }

        public int PublishType { get; set; }

        public int SecretType { get; set; }

        /// <summary>
        /// These flag-like settings are typed as strings rather than bool.
        /// </summary>
        public string IsVirtualDisplay { get; set; }

        public string IsUserCanPublish { get; set; }

        public string IsProtect { get; set; }


        public string IsCoverRefreshTime { get; set; }

        public string IsCoverTargetData { get; set; }

        public string IsCoverMaxRecCount { get; set; }

        /// <summary>
        /// 移动端列表发布时，表筛选条件是否覆盖原来的
        /// </summary>
        public string IsOverwriteTableFilter { get; set; }

        public string CategoryID { get; set; }

    }

    public class PackageInfoItem
    {
        public string IID { get; set; }

        public string PackageID { get; set; }

        public string PackageName { get; set; }

        public string Contructor { get; set; }

        public string PublisherName { get; set; }

        public int PublishType { get; set; }

        public string Version { get; set; }

        public string Description { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Logo kept as raw bytes.
        /// </summary>
        public byte[] LogoImage { get; set; }
    }
}
