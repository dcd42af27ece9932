using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Unit of a scatter plot axis value.
    /// </summary>
    [Serializable]
    public enum ECoordinateUnit
    {
        Default,
        KB,
        MB,
        GB
    }
}
