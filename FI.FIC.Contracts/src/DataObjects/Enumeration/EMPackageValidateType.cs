using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// How a package is checked on import.
    /// </summary>
    [Serializable]
    public enum EMPackageValidateType
    {
        Normal
    }
}
