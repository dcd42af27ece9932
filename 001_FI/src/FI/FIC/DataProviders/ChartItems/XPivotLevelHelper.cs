/*
 * Builds a parent–child tree from a DataTable in which each row's parent field holds the
 * value-field value of its parent row, and returns the rows at a chosen depth below a node. The
 * constructor groups rows by parent value once. GetDirectChildren finds one node's children in
 * that grouping using CompareTwo's typed equality, and ComputeSpecialLevelChildren recurses
 * through it to reach a given level or the leaves. GetSpecialLevelChildren and
 * GetSpecialDetailChildren turn those rows into value-field values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.DataProviders.ChartItems {
    internal class XPivotLevelHelper {
        private readonly DataTable _source;
        private readonly string _valField;
        private readonly string _parentField;
        /// <summary>
        /// Rows keyed by the raw parent-field value. It is empty when the table has no parent
        /// column, which turns tree walking off.
        /// </summary>
        private readonly ILookup<object, DataRow> _group;

        public XPivotLevelHelper(DataTable source, string valField, string parentField) {
            this._source = source;
            this._valField = valField;
            this._parentField = parentField;
            this._group = this._source.Columns.Contains(this._parentField)
                ? this._source.AsEnumerable().ToLookup(dr => dr[this._parentField], dr => dr)
                : Enumerable.Empty<DataRow>().ToLookup(dr => (object)dr, dr => dr);
        }

        private List<DataRow> GetDirectChildren(object selectedNode, DBDataType dbTyp, bool isTree) {
            List<DataRow> lst = new List<DataRow>();
            // When no tree is in use, "@all" returns every row. Otherwise it stands for the root,
            // meaning the rows with a blank parent.
            if(selectedNode != null && String.Equals(selectedNode.ToString(), "@all", StringComparison.OrdinalIgnoreCase)) {
                if(isTree == false || this._source.Columns.Contains(this._parentField) == false) {
                    lst = this._source.AsEnumerable().ToList();
                    return lst;
                }
                selectedNode = "";
            }
            foreach(var group in this._group) {
                // A null or blank node selects the first group whose key is null or has empty
                // text, which includes DBNull, and the loop stops there.
                if(selectedNode == null || String.IsNullOrEmpty(selectedNode.ToString())) {
                    if(group.Key != null && String.IsNullOrEmpty(group.Key.ToString()) == false) continue;
                    lst = group.ToList();
                    break;
                } else {
                    // Matching uses typed comparison rather than key equality, so node "5" finds
                    // key 5 as INT. If several keys match, the last group replaces the earlier
                    // ones rather than adding to them.
                    if(this.CompareTwo(selectedNode, group.Key, dbTyp) == 0) lst = group.ToList();
                }
            }
            return lst;
        }

        /// <summary>
        /// Returns 1, -1 or 0. Text that fails to parse takes the type's default value, so "abc"
        /// and "0" compare equal as INT; empty text sorts below any INT value.
        /// </summary>
        private int CompareTwo(object val1, object val2, DBDataType typ) {
            if(typ != DBDataType.STR) {
                // For every type but STR, "@null" becomes DBNull, whose empty text lets it select
                // rows with a null parent.
                if(val1 != null && String.Equals(val1.ToString(), "@null", StringComparison.OrdinalIgnoreCase)) val1 = DBNull.Value;
                if(val2 != null && String.Equals(val2.ToString(), "@null", StringComparison.OrdinalIgnoreCase)) val2 = DBNull.Value;
            }
            if(val1 == null) val1 = "";
            if(val2 == null) val2 = "";
            int result;
            switch(typ) {
                case DBDataType.BOOL:
                    bool v1 = false; bool v2 = false;
                    bool.TryParse(val1.ToString(), out v1);
                    bool.TryParse(val2.ToString(), out v2);
                    if(v1 == true && v2 == false) result = 1;
                    else if(v1 == false && v2 == true) result = -1;
                    else result = 0;
                    break;
                case DBDataType.DTIME:
                    DateTime v3 = DateTime.MinValue; DateTime v4 = DateTime.MinValue;
                    DateTime.TryParse(val1.ToString(), out v3); DateTime.TryParse(val2.ToString(), out v4);
                    if(v3 > v4) result = 1;
                    else if(v3 < v4) result = -1;
                    else result = 0;
                    break;
                case DBDataType.FLOAT:
                    double v5 = double.MinValue; double v6 = double.MinValue;
                    double.TryParse(val1.ToString(), out v5); double.TryParse(val2.ToString(), out v6);
                    if(v5 > v6) result = 1;
                    else if(v5 < v6) result = -1;
                    else result = 0;
                    break;
                case DBDataType.INT:
                    long v7 = long.MinValue; long v8 = long.MinValue;
                    long.TryParse(val1.ToString(), out v7); long.TryParse(val2.ToString(), out v8);
                    if(String.IsNullOrEmpty(val1.ToString()) != String.IsNullOrEmpty(val2.ToString())) result = String.IsNullOrEmpty(val1.ToString()) ? -1 : 1;
                    else if(v7 > v8) result = 1;
                    else if(v7 < v8) result = -1;
                    else result = 0;
                    break;
                default:
                    // STR and UNKNOWN land here: a case-insensitive text compare with no trimming,
                    // in which "@null" stays literal text.
                    result = String.Compare(Convert.ToString(val1), Convert.ToString(val2), true);
                    break;
            }
            return result;
        }

        /// <summary>
        /// leaf picks the depth. A leaf of 0 returns direct children, k returns rows k+1 levels
        /// below, and -1 returns the leaves under the node. For example, leaf 2 takes the children,
        /// runs leaf 1 on each, then leaf 0 on each grandchild, which gives great-grandchildren.
        /// </summary>
        public List<DataRow> ComputeSpecialLevelChildren(object selectedNode, DBDataType dbTyp, int leaf, bool isTree) {
            List<DataRow> lst = new List<DataRow>();
            bool treeNotEnabled = this._source.Columns.Contains(this._parentField) == false;
            var directChildren = this.GetDirectChildren(selectedNode, dbTyp, isTree);
            // Without a tree, only the one-level lookup applies and leaf is ignored.
            if(isTree == false || treeNotEnabled == true) {
                lst = directChildren;
                return lst;
            }

            if(leaf == -1) {
                foreach(DataRow dr in directChildren) {
                    var child = this.GetDirectChildren(dr[this._valField], dbTyp, true);
                    // A child counts as a leaf when it has no children of its own or its value is
                    // null or blank. Otherwise its own leaves replace it in the result.
                    if(child == null || child.Count <= 0 || dr[this._valField] is DBNull || dr[this._valField] == null || String.IsNullOrEmpty(dr[this._valField].ToString().TrimEnd()) == true) {
                        lst.Add(dr);
                    } else {
                        child = this.ComputeSpecialLevelChildren(dr[this._valField], dbTyp, -1, true);
                        lst.AddRange(child);
                    }
                }
            } else {
                int leaf2 = leaf - 1;
                // A leaf of 0, or any value below -1, returns the direct children unchanged.
                if(leaf2 > -1) {
                    foreach(DataRow dr in directChildren) {
                        var child = this.ComputeSpecialLevelChildren(dr[this._valField], dbTyp, leaf2, true);
                        lst.AddRange(child);
                    }
                } else {
                    lst = directChildren;
                }
            }
            return lst;
        }

        /// <summary>
        /// Maps each node at the chosen level to the list of its leaf values. Dictionary.Add throws
        /// when two rows at that level share a value.
        /// </summary>
        public void GetSpecialLevelChildren(object selectedNode, DBDataType dtyp, int leaf, Dictionary<object, List<object>> nodes, bool isTree) {
            List<object> lst;
            foreach(var n in this.ComputeSpecialLevelChildren(selectedNode, dtyp, leaf, isTree).Select(dr => dr[this._valField]).ToList()) {
                lst = new List<object>();
                this.GetSpecialDetailChildren(n, dtyp, lst, isTree);
                nodes.Add(n, lst);
            }
        }

        /// <summary>
        /// Appends to the caller's list rather than replacing it. In a tree walk, a node with no
        /// children adds nothing.
        /// </summary>
        public void GetSpecialDetailChildren(object selectedNode, DBDataType dtyp, List<object> xvalues, bool isTree) {
            var keys =
                from dr in this.ComputeSpecialLevelChildren(selectedNode, dtyp, -1, isTree)
                select dr[this._valField];
            xvalues.AddRange(keys.ToList());
        }
    }
}
