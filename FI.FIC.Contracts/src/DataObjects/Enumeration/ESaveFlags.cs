using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// What a save covers: the shared (default) definition, the user's personal one, or both.
    /// </summary>
    [Serializable]
    [Flags]
    public enum ESaveFlags
    {
        None = 0,
        Default = 1,
        Personal = 2,
        All = Default | Personal
    }
}
