/*
 * Turns the rows of a DataTable with ID, PID, Description and IsLinkedID columns into an in-memory
 * tree, then answers lookups on that tree. LoadFromDataTable creates one node per ID and links
 * each node to its parent. Every node left without a parent goes under a new root that has no ID,
 * and that root's ListLinked gathers the IDs of linked nodes. Callers then query the root.
 * FindChild finds a node by ID, and FindChildLinkedNodes collects linked IDs, stopping at the
 * first linked node on each branch. AddChild, NewChild, Remove and RemoveAll keep Parent and
 * Children in step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace FI.FIC.Models.FRPT.Budget
{
    public class DLTreeNode
    {
        /// <summary>
        /// ID
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 是否已关联
        /// </summary>
        public int IsLinked { get; set; }
        /// <summary>
        /// 父节点
        /// </summary>
        public DLTreeNode Parent { get; private set; }
        /// <summary>
        /// 子节点
        /// </summary>
        public List<DLTreeNode> Children
        {
            get { return _Children; }
        }
        /// <summary>
        /// The list is created with the node and never replaced, so Children is never null.
        /// </summary>
        private List<DLTreeNode> _Children = new List<DLTreeNode>();
        /// <summary>
        /// 存储已有关联 D层级ID
        /// </summary>
        public List<string> ListLinked = new List<string>();

        public DLTreeNode()
        {

        }
        public DLTreeNode(string id, string name)
        {
            this.ID = id;
            this.Name = name;
        }

        /// <summary>
        /// 添加子节点对象
        /// </summary>
        /// <param name="node"></param>
        public void AddChild(DLTreeNode node)
        {
            // Parent is overwritten, but the node is not taken out of a previous parent's
            // Children, so pass a node that has no parent to keep the links consistent.
            node.Parent = this;
            Children.Add(node);
        }
        /// <summary>
        /// 创建子节点对象
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public DLTreeNode NewChild(string id, string name)
        {
            DLTreeNode result = new DLTreeNode(id, name);
            result.Parent = this;
            Children.Add(result);
            return result;
        }

        /// <summary>
        /// 判断是否为叶子节点
        /// </summary>
        public bool IsLeafNode
        {
            get
            {
                return this.Children.Count == 0;
            }
        }
        /// <summary>
        /// 移除子节点
        /// </summary>
        public void Remove(DLTreeNode node)
        {
            // Contains uses reference equality because Equals is not overridden, so a node that is
            // not a direct child is ignored.
            if (Children.Contains(node))
            {
                node.Parent = null;
                Children.Remove(node);
            }
        }
        /// <summary>
        /// 移除所有子节点
        /// </summary>
        public void RemoveAll()
        {
            // Walking backwards keeps the indexes of the remaining children valid while they are
            // removed; the recursive call detaches the whole subtree.
            for (int i = (Children.Count - 1); i >= 0; i--)
            {
                DLTreeNode node = Children[i];
                node.Parent = null;
                node.RemoveAll();
                Children.Remove(node);
            }
        }
        #region  查找子节点

        /// <summary>
        /// 查找子节点，根据ID
        /// </summary>
        /// <param name="id"></param>
        /// <param name="currendNode"></param>
        /// <returns></returns>
        public DLTreeNode FindChildNode(string id, DLTreeNode currendNode)
        {
            // The search includes currendNode itself and compares IDs case-sensitively with ==,
            // whereas FindChild skips this node and ignores case.
            if (currendNode == null)
            {
                return null;
            }
            //如果有匹配项，则返回
            if (currendNode.ID == id)
            {
                return currendNode;
            }
            //如果没有匹配项，则执行子节点匹配判断
            if (currendNode.Children != null)
            {
                foreach (var item in currendNode.Children)
                {
                    DLTreeNode returultNode = FindChildNode(id, item);
                    if (returultNode != null)
                    {
                        return returultNode;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// 通过节点类查找其所有下级节点已关联的树顶点ID
        /// </summary>
        /// <param name="node"></param>
        /// <param name="listChild"></param>
        public void FindChildLinkedNodes(DLTreeNode node, ref List<string> listChild)
        {
            // The search descends only through unlinked nodes. Example: A (unlinked) → B (linked)
            // → C (linked) adds just B when called on A. The starting node itself is never added.
            if (node.Children != null)
            {
                foreach (var item in node.Children)
                {
                    if (item.IsLinked == 1)
                    {
                        listChild.Add(item.ID);
                    }
                    else
                    {
                        FindChildLinkedNodes(item, ref listChild);
                    }
                }
            }
        }
        /// <summary>
        /// 通过节点ID 查找其所有下级节点已关联的树顶点ID
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="listChild"></param>
        public void FindChildLinkedNodes(List<string> ids, ref List<string> listChild)
        {
            foreach (string item in ids)
            {
                // Assigning a new list throws away any IDs collected for earlier entries and
                // leaves the caller's original list object untouched; entries after "ALL" append
                // to the new copy.
                if (item.Equals("ALL", StringComparison.OrdinalIgnoreCase))
                {
                    // Hands back a copy of the root's ListLinked, so IDs added to listChild
                    // afterwards do not change it. Only the root built
                    // by LoadFromDataTable has this list filled.
                    listChild = new List<string>(this.ListLinked);
                }
                else
                {
                    // If one requested ID is an ancestor of another, the same IDs can be added
                    // twice.
                    var tempNode = this.FindChild(item);
                    if (tempNode != null)
                    {
                        // Unlike the node overload, the found node itself is added when it is
                        // linked, and its descendants are then collected with the stop-at-linked
                        // rule.
                        if (tempNode.IsLinked == 1)
                        {
                            listChild.Add(tempNode.ID);
                        }
                        FindChildLinkedNodes(tempNode, ref listChild);
                    }

                }


            }
        }
        /// <summary>
        /// A depth-first, pre-order, case-insensitive search that returns the first match among the
        /// descendants, or null if none matches.
        /// </summary>
        public DLTreeNode FindChild(string childID)
        {
            DLTreeNode found = null;
            foreach (DLTreeNode node in this.Children)
            {
                if (node.ID.Equals(childID, StringComparison.OrdinalIgnoreCase))
                {
                    found = node;
                    break;
                }
                else
                {
                    found = node.FindChild(childID);
                    if (found != null)
                    {
                        break;
                    }
                }


            }
            return found;
        }

        #endregion

        /// <summary>
        /// 将DataTable 转换为树类DLTreeNode
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static DLTreeNode LoadFromDataTable(DataTable dt)
        {
            // The dictionary uses the default comparer, so IDs differing only in case become
            // separate nodes here even though FindChild treats them as equal.
            Dictionary<string, DLTreeNode> dic = new Dictionary<string, DLTreeNode>();
            string id, pid;
            DLTreeNode node, nodeParent, result;
            List<string> _listLinked = new List<string>();
            foreach (DataRow row in dt.Rows)
            {
                id = row["ID"].ToString();// 注：表格必须包括ID列,这里已设置为 顶点层级ID
                if (dic.TryGetValue(id, out node))
                {
                    node.Name = row["Description"].ToString();
                    // Convert.ToInt32 throws on an empty or non-numeric value. An ID already added
                    // to _listLinked stays there even if a later row sets IsLinked to 0.
                    node.IsLinked = Convert.ToInt32(row["IsLinkedID"].ToString());
                    if (node.IsLinked == 1 && !_listLinked.Contains(node.ID))
                    {
                        _listLinked.Add(node.ID);
                    }
                }
                else
                {
                    node = new DLTreeNode(row["ID"].ToString(), row["Description"].ToString());
                    node.IsLinked = Convert.ToInt32(row["IsLinkedID"].ToString());
                    if (node.IsLinked == 1)
                    {
                        _listLinked.Add(node.ID);
                    }
                    dic.Add(node.ID, node);//注：表格必须包括IsLinkedID列
                }

                // A DBNull or empty PID leaves the node without a parent, so it becomes a child of
                // the root.
                pid = row["PID"] == DBNull.Value ? "" : row["PID"].ToString();//注：表格必须包括PId 列
                if (!string.IsNullOrEmpty(pid))
                {
                    // The parent's row may come later in the table, so a placeholder node is
                    // created now. If that row never arrives, the placeholder keeps a null Name
                    // and IsLinked 0 and still ends up under the root.
                    if (!dic.TryGetValue(pid, out nodeParent))
                    {
                        nodeParent = new DLTreeNode();
                        nodeParent.ID = pid;
                        dic.Add(pid, nodeParent);
                    }
                    // This prevents a repeated row with the same PID from adding the child twice.
                    // A repeated ID with a different PID is added to the second parent as well,
                    // and Parent then points to that second parent.
                    if (!nodeParent.Children.Contains(node))
                    {
                        nodeParent.AddChild(node);
                    }
                }
            }
            // A table with no rows produces null instead of an empty root.
            if (dic.Count > 0)
            {
                result = new DLTreeNode();
                result.ListLinked = _listLinked;
                foreach (var item in dic)
                {
                    node = item.Value;
                    // Only nodes without a parent are attached to the root, so nodes whose PIDs
                    // form a cycle are not reachable from it.
                    if (node.Parent == null)
                    {
                        result.AddChild(node);
                    }
                }
            }
            else
            {
                result = null;
            }

            return result;
        }


    }//end class

}
