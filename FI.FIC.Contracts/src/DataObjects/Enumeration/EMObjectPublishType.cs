using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// How an object is published.
    /// </summary>
    [Serializable]
    public enum EMObjectPublishType
    {
        ObjPublish_Null
    }
}
