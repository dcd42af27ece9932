using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Who may see a FIC object (stored as an int level, ascending with openness).
    /// </summary>
    [Serializable]
    public enum FICLevel
    {
        SecuritySeperate = 0,
        PublicToMyGroup = 1,
        PublicForAll = 2
    }
}
