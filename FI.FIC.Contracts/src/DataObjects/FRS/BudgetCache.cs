using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// Cached values of a budget while it is calculated.
    /// </summary>
    [Serializable]
    public class BudgetCache
    {
    }
}
