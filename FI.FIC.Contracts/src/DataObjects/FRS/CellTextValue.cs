using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// Entered text of a budget cell.
    /// </summary>
    [Serializable]
    public class CellTextValue
    {
        public Guid CellIID { get; set; }
        public string EnterText { get; set; }
    }
}
