using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// What a pivot item shows: its value, its text or both.
    /// </summary>
    [Serializable]
    public enum DisplayFlag
    {
        Value,
        Text,
        ValueAndText
    }
}
