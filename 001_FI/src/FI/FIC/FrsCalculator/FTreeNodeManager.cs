/*
 * Holds a list of root FTreeNode objects and answers lookups and descendant-ID queries over them.
 * The constructor creates Nodes and then calls the virtual LoadNodes, which does nothing here. A
 * subclass override fills Nodes during base construction, before the subclass's own constructor
 * body has run.
 */
using System.Collections.Generic;
using System.Linq;
using FI.FIC.Contracts.DataObjects.FRS;

namespace FI.FIC.FrsCalculator
{
    public class FTreeNodeManager
    {
        public List<FTreeNode> Nodes { get; private set; }

        public FTreeNodeManager()
        {
            Nodes = new List<FTreeNode>();
            LoadNodes();
        }

        protected virtual void LoadNodes()
        {

        }

        /// <summary>
        /// Depth-first search below node, comparing IDs without regard to case; the node itself is
        /// not checked.
        /// </summary>
        private FTreeNode FindChild(FTreeNode node, string id)
        {
            foreach (var tn in node.Children)
            {
                if (string.Compare(tn.ID, id, true) == 0)
                    return tn;
                else
                {
                    FTreeNode t = FindChild(tn, id);
                    if (t != null)
                        return t;
                }
            }
            return null;
        }

        /// <summary>
        /// Asks each root's FindNode in list order; the first match wins, and null means no root
        /// found it.
        /// </summary>
        public FTreeNode FindNode(string id)
        {
            foreach (FTreeNode fn in this.Nodes)
            {
                FTreeNode rn = fn.FindNode(id);
                if (rn != null) return rn;
            }
            return null;
        }

        /// <summary>
        /// Adds IDs in pre-order: each child comes before its own descendants, and the starting
        /// node's ID is not added.
        /// </summary>
        private void GetAllChildID(FTreeNode node, List<string> ls)
        {
            if (node == null) return;
            foreach (FTreeNode tn in node.Children)
            {
                ls.Add(tn.ID);
                GetAllChildID(tn, ls);
            }
        }

        public string[] GetAllChildID(string pid)
        {
            return GetAllChildID(pid, false);
        }

        /// <summary>
        /// An empty pid returns every root and all of its descendants. Otherwise the found node's
        /// descendants are returned, and with includeself the pid is appended last, even when no
        /// node with that ID was found.
        /// </summary>
        public string[] GetAllChildID(string pid, bool includeself)
        {
            List<string> ls = new List<string>();
            if (string.IsNullOrEmpty(pid))
            {
                foreach (FTreeNode fn in this.Nodes)
                {
                    ls.Add(fn.ID);
                    GetAllChildID(fn, ls);
                }
            }
            else
            {
                FTreeNode node = this.FindNode(pid);
                if (node != null)
                {
                    GetAllChildID(node, ls);
                }
                if (includeself) ls.Add(pid);
            }
            return ls.ToArray();
        }
    }
}
