using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Values of a pivot's UseDataSource (an int column): whether the pivot takes its items from a data
    /// source. Constants, as callers compare them with the int directly.
    /// </summary>
    public static class DataSourceFieldPivot
    {
        public const int NO = 0;
        public const int YES = 1;
    }
}
