/*
 * Holds one department or location node as flat strings, with no child list or object links,
 * unlike FTreeNode.
 */
using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// A department or location node.
    /// </summary>
    [Serializable]
    public class ENodeData
    {
        public string ID { get; set; }
        public string PID { get; set; }
        public string Description { get; set; }
        public bool IsLinkedID { get; set; }
    }
}
