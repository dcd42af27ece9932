/*
 * Holds a pivot level's values as strings, keyed by IID, PivotType and an int level.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class LevelValue : FICDataTransferObject
    {
        public string IID { get; set; }
        public PivotType Type { get; set; }
        public int Level { get; set; }
        public List<string> PValue { get; set; }
    }
}
