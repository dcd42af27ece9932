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
    public class TreeNode
    {
        readonly List<TreeNode> _Children = new List<TreeNode>();
        public string ID { get; set; }
        public string Name { get; set; }

        public TreeNode Parent { get; private set; }
        public List<TreeNode> Children { get { return _Children; } }

        public TreeNode() { }
        public TreeNode(string id, string name)
        {
            ID = id;
            Name = name;
        }

        public void AddChild(TreeNode node)
        {
            node.Parent = this;
            Children.Add(node);
        }

        public TreeNode NewChild(string id, string name)
        {
            var node = new TreeNode(id, name) { Parent = this };
            Children.Add(node);
            return node;
        }

        public bool IsLeafNode { get { return Children.Count == 0; } }

        public void Remove(TreeNode node)
        {
            if (Children.Contains(node))
            {
                node.Parent = null;
                Children.Remove(node);
            }
        }

        public void RemoveAll()
        {
            for (int i = Children.Count - 1; i >= 0; i--)
            {
                TreeNode node = Children[i];
                node.Parent = null;
                node.RemoveAll();
                Children.Remove(node);
            }
        }

        public List<TreeNode> GetChildren(int level)
        {
            var ret = new List<TreeNode>();
            if (level == 0)
            {
                foreach (TreeNode node in Children)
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
                    foreach (TreeNode node in Children)
                    {
                        if (node.Children.Count == 0)
                            ret.Add(node);
                        else
                        {
                            foreach (TreeNode node2 in node.GetChildren(-1))
                            {
                                ret.Add(node2);
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (TreeNode node in Children)
                {
                    foreach (TreeNode child in node.GetChildren(level - 1))
                    {
                        ret.Add(child);
                    }
                }
            }
            return ret;
        }

        public TreeNode FindChild(string childID)
        {
            TreeNode ret = null;
            foreach (TreeNode node in Children)
            {
                if (node.ID.Equals(childID))
                {
                    ret = node;
                    break;
                }
                else
                {
                    ret = node.FindChild(childID);
                    if (ret != null)
                        break;
                }
            }

            return ret;
        }

        #region load data

        public static TreeNode LoadFromDataTable(DataTable dt)
        {
            var nodes = new Dictionary<string, TreeNode>();
            foreach (DataRow row in dt.Rows)
            {
                string id = row["ID"].ToString();

                TreeNode node;
                if (nodes.TryGetValue(id, out node))
                {
                    node.Name = row.Table.Columns.Contains("Name") ?
                        row["Name"].ToString() : row["Description"].ToString();
                }
                else
                {
                    node = row.Table.Columns.Contains("Name") ?
                        new TreeNode(row["ID"].ToString(), row["Name"].ToString())
                        : new TreeNode(row["ID"].ToString(), row["Description"].ToString());
                    nodes.Add(node.ID, node);
                }

                id = row["PID"] == DBNull.Value ? "" : row["PID"].ToString();
                if (!string.IsNullOrEmpty(id))
                {
                    TreeNode parentNode;
                    if (!nodes.TryGetValue(id, out parentNode))
                    {
                        parentNode = new TreeNode { ID = id };
                        nodes.Add(id, parentNode);
                    }

                    parentNode.AddChild(node);
                }
            }

            TreeNode ret;
            if (nodes.Count != 0)
            {
                ret = new TreeNode();
                foreach (KeyValuePair<string, TreeNode> item in nodes)
                {
                    TreeNode node = item.Value;
                    if (node.Parent == null)
                    {
                        ret.AddChild(node);
                    }
                }
            }
            else
            {
                ret = null;
            }
            return ret;
        }

        #endregion
    }
}
