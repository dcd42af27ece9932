/*
 * Reduces a tree-shaped DataTable, linked through its ID and PID columns, to the subtrees rooted
 * at selected IDs. GetSourceData takes up to two root lists under keys 0 and 1 and expands each
 * into its subtrees. It returns one expanded set, or, when both lists are given, only the rows
 * present in both. GetList parses a delimited filter string into such a list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace FI.FIC.DataProviders.HelpClass
{
    public class PivotDataSourceHelper
    {
        public DataTable GetSourceData(DataTable dt, Dictionary<int, List<string>> list)
        {
            // A null dictionary means no filtering. Otherwise keys 0 and 1 must both exist, since
            // the indexer throws KeyNotFoundException for a missing key.
            if (list == null)
                return dt;
            var clone = dt.Clone();
            if (list[0] == null && list[1] == null)
            {
                return clone;
            }
            ///优化分支判断
            //只传输第二块的结果集
            if (list[1] == null && list[0] != null && list[0].Count >= 0)
            {
                clone = DataTableHelper.Distinct(GetSourceDataWithGlobalFilterValue(dt, list[0]), "ID");
                return clone;
            }
            //只传输第一块的结果集
            if (list[0] == null && list[1] != null && list[1].Count >= 0)
            {
                return DataTableHelper.Distinct(GetSourceDataWithGlobalFilterValue(dt, list[1]), "ID");
            }
            ///第一筛选结果集
            if (list[0] != null && list[0].Count == 0 || list[1] != null && list[1].Count == 0)
            {
                return clone;
            }

            // Each subtree set is de-duplicated on its own before concatenation, so an ID repeats
            // only if it is in both. GetRepeatRows keeps those repeats: subtrees {1,2,3} and
            // {2,3,4} yield 2 and 3.
            clone = DataTableHelper.Distinct(GetSourceDataWithGlobalFilterValue(dt, list[0]), "ID");
            foreach (DataRow row in DataTableHelper.Distinct(GetSourceDataWithGlobalFilterValue(dt, list[1]), "ID").Rows)
            {
                clone.ImportRow(row);
            }
            return DataTableHelper.Distinct(DataTableHelper.GetRepeatRows(clone, "ID"), "ID");
        }

        private DataTable GetSourceDataWithGlobalFilterValue(DataTable dt, List<string> filterValues)
        {
            DataTable result = dt.Clone();
            if (filterValues != null && filterValues.Count > 0)
            {
                List<string> parentIdQueue = new List<string>();
                foreach (string strID in filterValues)
                {
                    DataRow[] ens = dt.Select(string.Format("{0}='{1}'", "ID", DataTableHelper.Replace(strID)));
                    if (ens.Length == 0) continue;
                    // Only the first row with this ID becomes the root, and unknown IDs are
                    // skipped.
                    result.ImportRow(ens[0]);
                    parentIdQueue.Add(strID);
                    // Breadth-first walk: each step removes the queue head and appends its PID
                    // children, so all descendants are imported. Overlapping subtrees can import a
                    // row twice, which the callers' Distinct on ID removes.
                    while (parentIdQueue.Count > 0)
                    {
                        var parentId = parentIdQueue[0];
                        var cns = FindCurrentChildrenNode(dt, parentId);
                        parentIdQueue.Remove(parentId);
                        foreach (var row in cns)
                        {
                            result.ImportRow(row);
                            parentIdQueue.Add(row["ID"].ToString());
                        }
                    }
                }
            }
            return result;
        }

        private IEnumerable<DataRow> FindCurrentChildrenNode(DataTable dt, string id)
        {
            return dt.Select(string.Format("{0}='{1}'", "PID", DataTableHelper.Replace(id)));
        }

        private bool IsInList(string str, List<string> targetStr)
        {
            return targetStr.Exists(t => t.Equals(str, StringComparison.OrdinalIgnoreCase));
        }

        public List<string> GetList(string filterValue)
        {
            if (string.IsNullOrEmpty(filterValue))
            {
                return new List<string>();
            }
            // The first and last characters are dropped as delimiters, so input needs at least two
            // characters. "('a','b')" yields a and b, and entries left empty after quote removal,
            // such as '', are dropped.
            var list = filterValue.Substring(1, filterValue.Length - 2).Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList();
            for (var i = 0; i < list.Count; i++)
            {
                var item = list[i];
                item = item.Replace("'", "");
                if (string.IsNullOrEmpty(item))
                {
                    list.RemoveAt(i);
                    i--;
                    continue;
                }

                list[i] = item;
            }
            return list.ToList();
        }
    }
}
