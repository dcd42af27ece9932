/*
 * Holds the full definition of a data table on top of the provider's FDataTable fields: its
 * connection, local caching, type, parameters, fields, Excel or package source, and publish
 * settings. ShadowClone copies these properties onto another instance through reflection, so a
 * property added here is copied with no change to it.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class DataTableStructure : FDataTable
    {
        public FDataConnection DataConnection { get; set; }
        public bool UseLocalCache { get; set; }
        public string CacheDataTableName { get; set; }
        public EMDataTableType Type { get; set; }
        public TransformationTable TransformationTable { get; set; }
        public bool TwoPhasesExecute { get; set; }
        public bool IsAdvancedSql { get; set; }
        public decimal RefreshTimeSpan { get; set; }
        public string DataTableIndexes { get; set; }
        /// <summary>
        /// TableParams starts as an empty list, so callers can add to it at once; Fields has no
        /// initializer and stays null until it is set.
        /// </summary>
        public List<TableParams> TableParams { get; set; } = new List<TableParams>();
        public string AsOfSource { get; set; }
        public bool IsActive { get; set; }
        public EmbedExtendedDataTable EmbedDataTable { get; set; }
        public List<TableField> Fields { get; set; }
        public bool IsFifrsDT { get; set; }
        public string ConnectionIID { get; set; }
        public string DTTypeIID { get; set; }
        public string ExcelSheetName { get; set; }
        public string ExcelFileName { get; set; }
        public bool IsPackage { get; set; }
        public string Description { get; set; }
        public string TableTypeID { get; set; }
        public string TableNotes { get; set; }
        public string PackageID { get; set; }
        public int PublishType { get; set; }
        public int SecretType { get; set; }

        /// <summary>
        /// Copies every property of this structure into target (a shallow copy: lists and other
        /// objects are shared, not copied).
        /// </summary>
        public void ShadowClone(DataTableStructure target)
        {
            // GetProperties on this type also returns the public properties inherited from
            // FDataTable (IID, DataTableName, DataTableSQL, QueryTimeout), so they are copied too.
            foreach (System.Reflection.PropertyInfo pi in typeof(DataTableStructure).GetProperties())
            {
                // This skips get-only or set-only properties and indexers, because GetValue or
                // SetValue with no index arguments would throw on them.
                if (pi.CanRead && pi.CanWrite && pi.GetIndexParameters().Length == 0)
                    pi.SetValue(target, pi.GetValue(this, null), null);
            }
        }
    }
}
