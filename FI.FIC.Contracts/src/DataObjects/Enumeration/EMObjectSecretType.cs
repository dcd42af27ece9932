using System;

namespace FI.FIC.Contracts.DataObjects.Enumeration
{
    /// <summary>
    /// Whether an object is confidential.
    /// </summary>
    [Serializable]
    public enum EMObjectSecretType
    {
        ObjIsNotConfidential
    }
}
