using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// How the items of a pivot list are searched: all loaded at once, or searched as the user types (instant).
    /// </summary>
    [Serializable]
    public enum PivotSearchMode
    {
        Normal = 0,
        Instant = 1
    }
}
