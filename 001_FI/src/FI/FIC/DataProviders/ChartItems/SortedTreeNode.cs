#define UseEF6

using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;
using FI.FIC.Contracts.DataObjects.BLObject;
using Zenlanix.Data;

#if UseEF6
#endif

namespace FI.FIC.DataProviders.ChartItems
{
    /// <summary>
    /// RQC-1145
    /// Data row with Tree structure
    /// used for data rows loaded from basicaccount table, and others
    /// </summary>
    public class SortedTreeNode
    {
        readonly SortedDictionary<int, SortedTreeNode> _Children = new SortedDictionary<int, SortedTreeNode>();
        public string ID { get; set; }
        public string Name { get; set; }
        public int OrderIndex { get; set; }

        public SortedTreeNode Parent { get; private set; }
        public SortedDictionary<int, SortedTreeNode> Children { get { return _Children; } }

        public SortedTreeNode() { }
        public SortedTreeNode(string id, string name, int orderIndex)
        {
            ID = id;
            Name = name;
            OrderIndex = orderIndex;
        }

        public void AddChild(SortedTreeNode node)
        {
            node.Parent = this;
            Children.Add(node.OrderIndex, node);
        }

        public SortedTreeNode NewChild(string id, string name, int orderIndex)
        {
            var node = new SortedTreeNode(id, name, orderIndex) { Parent = this };
            Children.Add(node.OrderIndex, node);
            return node;
        }

        public bool IsLeafNode { get { return Children.Count == 0; } }

        public void Remove(SortedTreeNode node)
        {
            if (Children.ContainsKey(node.OrderIndex))
            {
                node.Parent = null;
                Children.Remove(node.OrderIndex);
            }
        }

        public void RemoveAll()
        {
            var childNodes = new List<SortedTreeNode>(Children.Values);
            for (int i = childNodes.Count - 1; i >= 0; i--)
            {
                SortedTreeNode node = childNodes[i];
                node.Parent = null;
                node.RemoveAll();
                Children.Remove(node.OrderIndex);
            }
        }

        public List<SortedTreeNode> GetChildren(int level)
        {
            var ret = new List<SortedTreeNode>();
            if (level == 0)
            {
                foreach (SortedTreeNode node in Children.Values)
                {
                    ret.Add(node);
                }
            }
            else if (level == -1)
            {
                if (Children.Count == 0)
                    ret.Add(this);
                else
                {
                    foreach (SortedTreeNode node in Children.Values)
                    {
                        if (node.Children.Count == 0)
                            ret.Add(node);
                        else
                        {
                            foreach (SortedTreeNode node2 in node.GetChildren(-1))
                            {
                                ret.Add(node2);
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (SortedTreeNode node in Children.Values)
                {
                    foreach (SortedTreeNode child in node.GetChildren(level - 1))
                    {
                        ret.Add(child);
                    }
                }
            }
            return ret;
        }

        public SortedDictionary<int, SortedTreeNode> GetOrderedChildren(int level)
        {
            var ret = new SortedDictionary<int, SortedTreeNode>();
            if (level == 0)
            {
                foreach (SortedTreeNode node in Children.Values)
                {
                    ret.Add(node.OrderIndex, node);
                }
            }
            else if (level == -1)
            {
                if (Children.Count == 0)
                    ret.Add(OrderIndex, this);
                else
                {
                    foreach (SortedTreeNode node in Children.Values)
                    {
                        if (node.Children.Count == 0)
                            ret.Add(node.OrderIndex, node);
                        else
                        {
                            foreach (SortedTreeNode node2 in node.GetChildren(-1))
                            {
                                ret.Add(node2.OrderIndex, node2);
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (SortedTreeNode node in Children.Values)
                {
                    foreach (SortedTreeNode child in node.GetChildren(level - 1))
                    {
                        ret.Add(child.OrderIndex, child);
                    }
                }
            }
            return ret;
        }

        #region load data

        public static SortedTreeNode LoadFromDataTable(DataTable dt)
        {
            var nodes = new Dictionary<string, SortedTreeNode>();
            foreach (DataRow row in dt.Rows)
            {
                string id = row["ID"].ToString();

                SortedTreeNode node;
                if (nodes.TryGetValue(id, out node))
                {
                    node.Name = row["Name"].ToString();
                    node.OrderIndex = (int)row["SortOrder"];
                }
                else
                {
                    int so = (int)row["SortOrder"];
                    node = new SortedTreeNode(row["ID"].ToString(), row["Name"].ToString(), so);
                    nodes.Add(node.ID, node);
                }

                id = row["PID"] == DBNull.Value ? "" : row["PID"].ToString();
                if (!string.IsNullOrEmpty(id))
                {
                    SortedTreeNode parentNode;
                    if (!nodes.TryGetValue(id, out parentNode))
                    {
                        parentNode = new SortedTreeNode { ID = id };
                        nodes.Add(id, parentNode);
                    }

                    parentNode.AddChild(node);
                }
            }

            SortedTreeNode ret = new SortedTreeNode();
            foreach (KeyValuePair<string, SortedTreeNode> item in nodes)
            {
                SortedTreeNode node = item.Value;
                if (node.Parent == null)
                {
                    ret.AddChild(node);
                }
            }
            return ret;
        }

        #endregion
    }
}
