using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Where a user account comes from.
    /// </summary>
    [Serializable]
    public enum EMUserCatalog
    {
        FIC,
        Host
    }
}
