/*
 * Builds location region maps from the Location table's ID/PID pairs, where a location with others
 * pointing at it through PID is a region. GetChildren turns the rows into a parent-to-children
 * map, which GetLocationRegion walks depth-first to collect every descendant of each parent.
 * GetLocationRegionParent reads the table again on its own and follows each location's parent link
 * upward instead. Both use case-insensitive keys and stop on ids they have already collected, so
 * cyclic PID data still ends.
 */
using System;
using System.Collections.Generic;
using System.Data;
using FI.FIC.FrsCalculator;

namespace FI.FIC.Models.FRPT.Budget
{
    /// <summary>
    /// Location regions for budgets: a location with locations under it (Location.PID) is a
    /// region.
    /// </summary>
    public static class DepartmentAndLocationManager
    {
        /// <summary>
        /// Each region with every location under it, at any depth.
        /// </summary>
        public static Dictionary<string, List<string>> GetLocationRegion()
        {
            Dictionary<string, List<string>> children = GetChildren();
            var result = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (string region in children.Keys)
            {
                var all = new List<string>();
                // The stack starts with the direct children. Because pops take the last pushed
                // first, the descendants come out depth-first and not in OrderID order.
                var pending = new Stack<string>(children[region]);
                while (pending.Count > 0)
                {
                    string id = pending.Pop();
                    // A location reached twice is kept once and not expanded again, which ends the
                    // walk on a PID cycle. With A→B and B→A, region A ends as B, A, which includes
                    // A itself.
                    if (all.Contains(id))
                    {
                        continue;
                    }
                    all.Add(id);
                    List<string> more;
                    if (children.TryGetValue(id, out more))
                    {
                        foreach (string child in more)
                        {
                            pending.Push(child);
                        }
                    }
                }
                // Keys of children are already unique under the same case-insensitive comparer, so
                // Add cannot meet a duplicate here.
                result.Add(region, all);
            }
            return result;
        }

        /// <summary>
        /// Each location under a region with the regions above it, nearest first.
        /// </summary>
        public static Dictionary<string, List<string>> GetLocationRegionParent()
        {
            var parents = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow row in FRPTService.GetDatatable("select ID,PID from Location").Rows)
            {
                string id = Convert.ToString(row["ID"]);
                string pid = Convert.ToString(row["PID"]);
                // Rows with no parent or with themselves as parent are not linked. For a repeated
                // ID the indexer keeps the last row's PID.
                if (!string.IsNullOrEmpty(pid) && !string.Equals(pid, id, StringComparison.OrdinalIgnoreCase))
                {
                    parents[id] = pid;
                }
            }
            var result = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (string id in parents.Keys)
            {
                var chain = new List<string>();
                string current = id;
                string parent;
                // Stops at a root or when a parent repeats. With C→B→A, C gets B, A. With A→B→A, A
                // gets B, A and then stops because B is already in the chain.
                while (parents.TryGetValue(current, out parent) && !chain.Contains(parent))
                {
                    chain.Add(parent);
                    current = parent;
                }
                result.Add(id, chain);
            }
            return result;
        }

        private static Dictionary<string, List<string>> GetChildren()
        {
            var children = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            // The OrderID sort fixes the order of each parent's child list.
            foreach (DataRow row in FRPTService.GetDatatable("select ID,PID from Location order by OrderID").Rows)
            {
                string id = Convert.ToString(row["ID"]);
                string pid = Convert.ToString(row["PID"]);
                if (string.IsNullOrEmpty(pid) || string.Equals(pid, id, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                List<string> list;
                if (!children.TryGetValue(pid, out list))
                {
                    list = new List<string>();
                    children.Add(pid, list);
                }
                list.Add(id);
            }
            return children;
        }
    }
}
