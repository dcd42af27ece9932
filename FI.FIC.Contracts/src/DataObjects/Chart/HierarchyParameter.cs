using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// The chosen value and child level of a hierarchy axis.
    /// </summary>
    [Serializable]
    public class HierarchyParameter
    {
        public string SelectedValue { get; set; }
        public int ChildrenLeave { get; set; }
    }
}
