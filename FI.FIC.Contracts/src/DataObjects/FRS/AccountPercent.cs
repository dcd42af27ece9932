using System;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// How copied budget amounts are spread over the accounts of a line: not at all, evenly, or by the historical shares.
    /// </summary>
    [Serializable]
    public enum AccountPercent
    {
        None,
        Even,
        Historical
    }
}
