/*
 * Describes one column's schema: its name, .NET type, size, numeric precision and scale, and
 * whether nulls are allowed.
 */
using System;

namespace FI.FIC.DataProviders.DataTableProvider
{
    public class FICDataColumn
    {
        public string ColumnName { get; set; }
        public Type DataType { get; set; }
        public int ColumnSize { get; set; }
        public int NumericPrecision { get; set; }
        public int NumericScale { get; set; }
        public bool AllowDBNull { get; set; }
    }
}
