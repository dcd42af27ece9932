using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Kind of the original object a package object maps to (ObjectType).
    /// </summary>
    [Serializable]
    public enum OriginalObjectType
    {
        DataConnection
    }
}
