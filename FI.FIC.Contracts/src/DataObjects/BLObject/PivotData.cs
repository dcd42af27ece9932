/*
 * Describes one pivot field of a chart: where its values come from, its default, column, range,
 * format and database type.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class PivotData : FICDataTransferObject
    {
        public int FieldType { get; set; }
        public bool UseDataSource { get; set; }
        public string IDOrName { get; set; }
        public string Default { get; set; }
        public string Column { get; set; }
        public int PivotType { get; set; }
        /// <summary>
        /// MaxPivotValue and MinPivotValue are kept as strings whatever DBType says, and nothing
        /// here checks that the minimum is below the maximum.
        /// </summary>
        public string MaxPivotValue { get; set; }
        public string MinPivotValue { get; set; }
        public string FieldFormat { get; set; }
        public int DBType { get; set; }
    }
}
