using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FI.FIC.Contracts.DataObjects.BaseObject;
using Zenlanix.Data;

namespace FI.FIC.Models
{
    /// <summary>
    /// The management menu (table ManagementTree: IID, PID, Text, Url, OrderIndex) as the user may
    /// see it.
    /// </summary>
    public partial class ManagementTreeManager
    {
        /// <summary>
        /// The menu under a root node: the pages the user may open, in order, with their
        /// children; a folder whose pages are all hidden is left out.
        /// </summary>
        public static ManagementTree GetManagementTree(string userIID)
        {
            DataTable dt = FICDbAccess.GetDataTableBySQL("select IID,PID,[Text],Url from ManagementTree order by OrderIndex");
            var rows = dt.Rows.Cast<DataRow>().Select(r => new
            {
                Node = new ManagementTree
                {
                    IID = FIDbAccess.GetFieldString(r["IID"]),
                    Text = FIDbAccess.GetFieldString(r["Text"]),
                    Url = FIDbAccess.GetFieldString(r["Url"]),
                },
                PID = FIDbAccess.GetFieldString(r["PID"]),
            }).ToList();
            var root = new ManagementTree();
            var byIID = rows.ToDictionary(r => r.Node.IID, r => r.Node, StringComparer.OrdinalIgnoreCase);
            foreach (var row in rows)
            {
                ManagementTree parent;
                (byIID.TryGetValue(row.PID ?? string.Empty, out parent) ? parent : root).Children.Add(row.Node);
            }
            Prune(root, userIID);
            return root;
        }

        /// <summary>
        /// Keeps the pages the user may open and the folders that still hold some.
        /// </summary>
        private static bool Prune(ManagementTree node, string userIID)
        {
            node.Children.RemoveAll(c => !Prune(c, userIID));
            if (node.Children.Count > 0)
            {
                return true;
            }
            return !string.IsNullOrEmpty(node.Url) && UserHasTextPagePower(userIID, node.Text);
        }
    }
}
