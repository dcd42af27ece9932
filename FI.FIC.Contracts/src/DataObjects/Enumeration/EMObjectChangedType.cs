using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// What happened to the object of a change notification.
    /// </summary>
    [Serializable]
    public enum EMObjectChangedType
    {
        Added,
        Modified,
        Deleted
    }
}
