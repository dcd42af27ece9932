namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// How the scale of a gauge is computed.
    /// </summary>
    public enum GaugeScaleComputeType
    {
        Totally,
    }
}
