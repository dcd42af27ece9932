using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Content kind of a package.
    /// </summary>
    [Serializable]
    public enum EMPackageType
    {
        Business,
        Data,
        OutputByVirtualDC
    }
}
