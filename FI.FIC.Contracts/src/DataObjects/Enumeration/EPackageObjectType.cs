using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Kind of an object recorded in a package's constructor table (ObjectType).
    /// </summary>
    [Serializable]
    public enum EPackageObjectType
    {
        Workspace,
        Dashboard,
        GraphicalChart
    }
}
