namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Where a drilldown leads: to another pivot value, down to the X axis or down to the Z axis.
    /// </summary>
    public enum EDrilldownDes
    {
        Pivot,
        DowntoX,
        DowntoZ,
    }
}
