using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Whether a package was imported or exported.
    /// </summary>
    [Serializable]
    public enum EMPackageDirection
    {
        Import = 0,
        Input = Import,
        Output = 1
    }
}
