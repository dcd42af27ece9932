using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// A node of a department or location tree.
    /// </summary>
    [Serializable]
    public class FTreeNode
    {
        public FTreeNode()
        {
        }

        /// <summary>
        /// A node under the given parent (null for a root node); the caller adds it to the parent's Children.
        /// </summary>
        public FTreeNode(FTreeNode parent, string id, string description)
        {
            Parent = parent;
            ID = id;
            Description = description;
        }

        /// <summary>The parent node (null for a root); not serialized, so a tree serializes without cycles.</summary>
        [System.Xml.Serialization.XmlIgnore]
        [System.Runtime.Serialization.IgnoreDataMember]
        public FTreeNode Parent { get; set; }
        public string ID { get; set; }
        public string Description { get; set; }
        public List<FTreeNode> Children { get; set; } = new List<FTreeNode>();

        /// <summary>
        /// Finds the node with the given ID in this node and its descendants (depth first); null when none.
        /// </summary>
        public FTreeNode FindNode(string id)
        {
        if (string.Equals(ID, id, StringComparison.OrdinalIgnoreCase))
        return this;
        if (Children != null)
        {
        foreach (FTreeNode child in Children)
        {
        FTreeNode found = child.FindNode(id);
        if (found != null)
        return found;
        }
        }
        return null;
        }
    }
}
