using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// Text of a report cell in one language.
    /// </summary>
    [Serializable]
    public class ReportCellRes
    {
        public string LGID { get; set; }
        public string Description { get; set; }
    }
}
