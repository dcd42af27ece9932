using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Kind of a database object: table or view.
    /// </summary>
    [Serializable]
    public enum DBTableType
    {
        Table,
        View
    }
}
