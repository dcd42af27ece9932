/*
 * Builds in-memory trees of FTreeNode objects from parent-linked database rows and answers lookups
 * over them. The base constructor calls the virtual LoadNodes, so a subclass has filled Nodes by
 * the time it is constructed. The location and department managers read ID, Description and PID
 * and link the rows recursively by PID. Lookups and ID collection walk the roots and their
 * Children lists depth first.
 */
using System.Collections.Generic;
using System.Data;
using Zenlanix;
using Zenlanix.Data;
using FI.FIC.Contracts;
using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.FRS;


namespace FI.FIC.Models.FRPT
{
    public class FTreeNodeManager : FrsManagerBase
    {
        /// <summary>
        /// Holds only the roots; deeper nodes hang off each node's Children list.
        /// </summary>
        public List<FTreeNode> Nodes
        {
            get;
            private set;
        }

        /// <summary>
        /// The list must exist before LoadNodes runs, because overrides add roots to it during
        /// construction.
        /// </summary>
        public FTreeNodeManager()
        {
            Nodes = new List<FTreeNode>();
            LoadNodes();
        }

        protected virtual void LoadNodes()
        { 
        }

        /// <summary>
        /// Searches below node depth first in pre-order, comparing IDs without regard to case; each
        /// child is tested before its own subtree, and node itself is never compared. Returns null
        /// when nothing matches.
        /// </summary>
        private FTreeNode FindChild(FTreeNode node, string id)
        {
            foreach (FTreeNode n in node.Children)
            {
                if (string.Compare(n.ID, id, true) == 0)
                {
                    return n;
                }
                FTreeNode temp = FindChild(n, id);
                if (temp != null)
                {
                    return temp;
                }
            }
            return null;
        }

        /// <summary>
        /// Asks each root in turn to search itself and returns the first non-null result, or null
        /// if no root finds the ID.
        /// </summary>
        public FTreeNode FindNode(string id)
        {
            foreach (FTreeNode n in Nodes)
            {
                FTreeNode temp = n.FindNode(id);
                if (temp != null)
                {
                    return temp;
                }

            }
            return null;
        }

        /// <summary>
        /// Appends the IDs of all descendants of node in pre-order to the shared list, leaving out
        /// node's own ID.
        /// </summary>
        private void GetAllChildID(FTreeNode node, List<string> ls)
        {
            if (node == null)
            {
                return;
            }
            foreach (FTreeNode n in node.Children)
            {
                ls.Add(n.ID);
                GetAllChildID(n, ls);
            }
        }

        public string[] GetAllChildID(string pid)
        {
            return GetAllChildID(pid, false);
        }

        /// <summary>
        /// A null or empty pid lists every root followed by its descendants, and includeself has no
        /// effect. Otherwise only the descendants of the matched node are listed, and pid is
        /// appended last when includeself is true. Example: root A has children B (with child C)
        /// and D. A pid of "" gives A,B,C,D, and pid "A" with includeself gives B,C,D,A.
        /// </summary>
        public string[] GetAllChildID(string pid, bool includeself)
        {
            List<string> ls = new List<string>();
            if (string.IsNullOrEmpty(pid))
            {
                foreach (FTreeNode n in Nodes)
                {
                    ls.Add(n.ID);
                    GetAllChildID(n, ls);
                }
            }
            else
            {
                FTreeNode node = FindNode(pid);
                if (node != null)
                {
                    GetAllChildID(node, ls);
                }
                if (includeself)
                {
                    ls.Add(pid);
                }
            }
            return ls.ToArray();
        }
    }

    /// <summary>
    /// 地点列表管理类
    /// </summary>
    public class LocationManager : FTreeNodeManager
    {

        private DataTable _Data;
        /// <summary>
        /// 返回当前的Location列表DataTable
        /// </summary>
        public DataTable Data { get { return _Data; } }

        protected override void LoadNodes()
        {
            base.LoadNodes();
            // The table is read once; LoadLocation only filters this copy, so building the tree
            // needs no further queries.
            _Data = ManagerBase.FRSDbAccess.GetDataTableBySQL("select ID,Description,PID from Location order by OrderID");
            LoadLocation(null);
        }

        /// <summary>
        /// Adds each row whose PID equals aparent's ID under aparent, or as a root when aparent is
        /// null, then recurses into the new node. Roots are rows with an empty PID. Under DataTable
        /// filter rules a null PID matches neither filter, so such rows stay out of the tree.
        /// </summary>
        private void LoadLocation(FTreeNode aparent)
        {
            string spid = "";
            if (aparent == null)
            {
                spid = "PID=''";
            }
            else
            {
                spid = "PID='" + aparent.ID + "'";
            }

            foreach (DataRow row in _Data.Select(spid))
            {
                string id = FIDbAccess.GetFieldString(row["ID"], string.Empty);
                string text = FIDbAccess.GetFieldString(row["Description"], string.Empty);
                FTreeNode node = new FTreeNode(aparent, id, text);
                if (aparent != null)
                {
                    aparent.Children.Add(node);
                }
                else
                {
                    Nodes.Add(node);
                }
                LoadLocation(node);
            }

        }
    }

    /// <summary>
    /// 部门列表管理类
    /// </summary>
    public class DepartmentManager : FTreeNodeManager
    {
        private DataTable _Data;
        /// <summary>
        /// 返回当前的Department列表DataTable
        /// </summary>
        public DataTable Data { get { return _Data; } }

        protected override void LoadNodes()
        {
            base.LoadNodes();
            // Same single read as in LocationManager, taken from the department table.
            _Data = ManagerBase.FRSDbAccess.GetDataTableBySQL("select ID,Description,PID from department order by OrderID");
            LoadDepartment(null);
        }

        /// <summary>
        /// Links department rows by PID exactly as LoadLocation links location rows.
        /// </summary>
        private void LoadDepartment(FTreeNode aparent)
        {
            string spid = "";
            if (aparent == null)
            {
                spid = "PID=''";
            }
            else
            {
                spid = "PID='" + aparent.ID + "'";
            }

            foreach (DataRow row in _Data.Select(spid))
            {
                string id = FIDbAccess.GetFieldString(row["ID"], string.Empty);
                string text = FIDbAccess.GetFieldString(row["Description"], string.Empty);
                FTreeNode node = new FTreeNode(aparent, id, text);
                if (aparent != null)
                {
                    aparent.Children.Add(node);
                }
                else
                {
                    Nodes.Add(node);
                }
                LoadDepartment(node);
            }

        }
    }

   
}
