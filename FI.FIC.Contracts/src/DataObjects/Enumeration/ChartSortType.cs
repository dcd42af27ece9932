namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// How a chart orders its rows: normal, by one field, by several fields, by a Y value, by the Z axis, a custom order or the advanced sort settings.
    /// </summary>
    public enum ChartSortType
    {
        Normal,
        FieldSort,
        MultiField,
        ByYSort,
        Z,
        Custom,
        Advanced,
    }
}
