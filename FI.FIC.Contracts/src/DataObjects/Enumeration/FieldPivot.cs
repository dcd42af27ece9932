using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Values of a pivot's IsFieldPivot (an int column): whether the pivot is a field of the data table
    /// or a pivot of its own. Constants, as callers compare them with the int directly.
    /// </summary>
    public static class FieldPivot
    {
        public const int False = 0;
        public const int True = 1;
    }
}
