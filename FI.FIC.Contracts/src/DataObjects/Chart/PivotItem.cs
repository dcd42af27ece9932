using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// An item of a pivot list, with its children in a tree.
    /// </summary>
    [Serializable]
    public class PivotItem
    {
        public string Value { get; set; }
        public string Text { get; set; }
        public string PID { get; set; }
        public bool HasData { get; set; }
        public bool Visible { get; set; } = true;
        public PivotItem[] Children { get; set; }
    }
}
