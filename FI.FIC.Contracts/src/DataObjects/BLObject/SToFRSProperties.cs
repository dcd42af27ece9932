using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    /// <summary>
    /// A mapping of an amount (YTD or MTD), which may also be calculated from the other one.
    /// </summary>
    public class SToFRSProperties : ToFRSProperties
    {
        public bool AutoCalc { get; set; }
    }
}
