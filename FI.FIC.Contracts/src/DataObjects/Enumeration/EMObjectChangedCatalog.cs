using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Catalog of a change notification; catalogs from GCP_Ser upward are server messages that are not buffered.
    /// </summary>
    [Serializable]
    public enum EMObjectChangedCatalog
    {
        Object,
        GCP_Ser
    }
}
