/*
 * Turns report filter definitions into SQL-style condition strings and prepares the department,
 * location and period tables those filters are resolved against. GetFilterSQL is the entry point:
 * it adds pivot selections as "in" filters to the common filters, has GetFilterStr build one
 * condition per filter, then ORs the per-table filters inside each FilterType group and ANDs the
 * groups onto the common result. Department and location values are resolved through a
 * parent/child hierarchy held in DataTables with ID, PID, Description and PDescription columns, so
 * a value names a node and is expanded to leaf rows before it is written into the condition. Every
 * fragment uses the placeholder @F@, which is replaced by a real column name once the target table
 * is known. GetDepartMentDT and GetLocationDT add the PDescription and OrderIndex columns that
 * department-type-name filters read, so they must run on a table before such a filter is resolved
 * against it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Concurrent;
using System.Linq;
using FI.FIC.DataProviders.DataTableProvider.Extended;

namespace FI.FIC.DataProviders.DataTableProvider
{
    /// <summary>
    /// Holds no per-instance state; the only shared member is the static lock used by the methods
    /// that add columns to caller-owned tables.
    /// </summary>
    public class FRPTExtendedCommon
    {
        /// <summary>
        /// PID is the name of the parent column (PID or PDescription), and the matching child
        /// column is derived from it. The method returns every leaf under val, or val itself when
        /// no row names it as a parent. Example rows: A (no parent), B and D with parent A, C with
        /// parent B. "A" selects B and D; B has children, so the recursion adds C; D has none, so D
        /// is added directly; the result is [C, D]. A null val gives an empty list.
        /// </summary>
        List<string> GetAllLeafChildren(string PID, string val, DataTable deptOrLocDT)
        {
            List<string> result = new List<string>();
            if (val == null)
            {
                return result;
            }
            string idOrDescription = GetMetaDataChildFieldByParentField(PID);
            // Single quotes in the value are doubled so it stays inside the quoted literal of the
            // DataTable filter expression; O'K becomes 'O''K'.
            DataRow[] drs = deptOrLocDT.Select(string.Format("{1}='{0}'", val.Replace("'", "''"), PID));
            // No row lists val as its parent, so val is a leaf (or is not in the table) and is
            // returned as it is.
            if (drs.Length == 0)
            {
                result.Add(val);
                return result;
            }
            foreach (DataRow dr in drs)
            {
                if (dr[idOrDescription] != null)
                {
                    // A child that is itself nobody's parent is a leaf and is added directly;
                    // otherwise its own subtree is expanded recursively.
                    if (deptOrLocDT.Select(string.Format("{1}='{0}'", dr[idOrDescription].ToString().Replace("'", "''"), PID)).Length == 0)
                    {
                        result.Add(dr[idOrDescription].ToString());
                    }
                    else
                    {
                        var tempResult = GetAllLeafChildren(PID, dr[idOrDescription].ToString(), deptOrLocDT);
                        foreach (var r in tempResult)
                        {
                            result.Add(r);
                        }
                    }

                }
            }
            return result;
        }
        /// <summary>
        /// Static, so it serializes GetDepartMentDT, GetLocationDT and ProcessEndLevel across all
        /// instances and all tables, not only calls that touch the same table.
        /// </summary>
        static readonly object lockObj = new object();
        /// <summary>
        /// Mirror of GetAllLeafChildren that keeps only inner nodes: val and every descendant that
        /// has children of its own. Leaves are skipped. A val with no children gives an empty list.
        /// With the tree A, B(A), C(B), D(A), the value "A" gives [A, B].
        /// </summary>
        List<string> GetAllNonLeafChildren(string PID, string val, DataTable deptOrLocDT)
        {
            List<string> result = new List<string>();
            if (val == null)
            {
                return result;
            }
            string idOrDescription = GetMetaDataChildFieldByParentField(PID);
            DataRow[] drs = deptOrLocDT.Select(string.Format("{1}='{0}'", val.Replace("'", "''"), PID));
            if (drs.Length == 0)
            {
                return result;
            }
            // val is added only after the select above proves it has at least one child.
            result.Add(val);

            foreach (DataRow dr in drs)
            {
                if (dr[idOrDescription] == null)
                {
                    continue;
                }
                if (deptOrLocDT.Select(string.Format("{1}='{0}'", dr[idOrDescription].ToString().Replace("'", "''"), PID)).Length == 0)
                {
                    continue;
                }
                var tempResult = GetAllNonLeafChildren(PID, dr[idOrDescription].ToString(), deptOrLocDT);
                foreach (var r in tempResult)
                {
                    result.Add(r);
                }
            }
            return result;
        }
        /// <summary>
        /// Builds an SQL list predicate from the values, doubling embedded quotes. ["X","O'K"] with
        /// isIn true gives in('X','O''K'), and with isIn false gives not in('X','O''K').
        /// </summary>
        string ConstructDepSql(List<string> depOrLocs, bool isIn)
        {
            string depOrLocStr = "";
            if (depOrLocs.Count > 0)
            {
                depOrLocStr = "'" + string.Join("','", depOrLocs.Select(s => s.Replace("'", "''")).ToArray()) + "'";
            }
            // An empty list is replaced by a single freshly generated GUID literal. The list is
            // then never empty: "in" matches nothing that differs from that GUID, and "not in"
            // excludes only that value.
            if (string.IsNullOrEmpty(depOrLocStr))
            {
                depOrLocStr = "'" + Guid.NewGuid().ToString() + "'";
            }
            if (isIn)
            {
                depOrLocStr = "in(" + depOrLocStr + ")";
            }
            else
            {
                depOrLocStr = "not in(" + depOrLocStr + ")";
            }
            return depOrLocStr;
        }
        string ConstructNonDepSql(string v1, string operatorstring)
        {
            string nonDepOrLocStr = "";


            // Matching uses the lowercased, trimmed operator, but the comparison and null cases
            // write operatorstring in its original form.
            switch (operatorstring.ToLower().Trim())
            {
                case ">":
                case "<":
                case ">=":
                case "<=":
                case "=":
                case "<>":
                    if (string.IsNullOrEmpty(v1))
                        break;
                    nonDepOrLocStr = "(@F@ " + operatorstring + " " + v1 + ")";
                    break;
                case "in":
                    if (string.IsNullOrEmpty(v1))
                        break;
                    // The comma-separated parts are joined back into one list string.
                    string[] ss = v1.Split(',');
                    nonDepOrLocStr = "";
                    for (int i = 0; i < ss.Length; i++)
                    {
                        if (i == 0)
                        {
                            nonDepOrLocStr = ss[i];
                        }
                        else
                        {
                            nonDepOrLocStr = nonDepOrLocStr + "," + ss[i];
                        }

                    }
                    // Parentheses are added only when missing, so both "1,2" and "(1,2)" end up as
                    // "(@F@  in(1,2))".
                    if (!nonDepOrLocStr.Trim().StartsWith("("))
                        nonDepOrLocStr = "(" + nonDepOrLocStr;
                    if (!nonDepOrLocStr.Trim().EndsWith(")"))
                        nonDepOrLocStr += ")";
                    nonDepOrLocStr = "(@F@  in" + nonDepOrLocStr + ")";
                    break;
                case "between":
                    // Appending ",," guarantees at least two elements even when the value has no
                    // comma; "2019,2021" gives "(@F@>=2019 and @F@<=2021)".
                    string[] ss2 = (v1 + ",,").Split(',');
                    nonDepOrLocStr = "(@F@>=" + ss2[0] + " and @F@<=" + ss2[1] + ")";
                    break;
                case "is not null":
                case "is null":
                    nonDepOrLocStr = "(@F@ " + operatorstring + ")";
                    break;
            }
            return nonDepOrLocStr;
        }
        /// <summary>
        /// v1 is a value list as written in a where clause, such as "'A','O''K'". Doubled quotes
        /// are first swapped for a GUID placeholder, the remaining quotes are stripped, and the
        /// placeholder is turned back into a single quote, giving "A,O'K" and then the values [A,
        /// O'K]. Each value is expanded to its leaves, and the combined list is deduplicated.
        /// </summary>
        List<string> GetChildren(string parentField, string v1 /* v1:where 条件中值*/, DataTable depOrLocs)
        {
            string strval = Guid.NewGuid().ToString();
            string[] vs = v1.Replace("''", strval).Replace("'", "").Replace(strval, "'").Split(',');
            List<string> result = new List<string>();
            List<string> temp;
            foreach (string v in vs)
            {
                temp = GetAllLeafChildren(parentField, v, depOrLocs);
                result.AddRange(temp);
            }
            Distinct(result);
            return result;
        }
        /// <summary>
        /// Removes case-insensitive duplicates in place and keeps the first occurrence. [a, B, A,
        /// b]: at i=3, b matches B, so it is removed; at i=2, A matches a, so it is removed; the
        /// result is [a, B]. Walking backwards means RemoveAt never shifts an index that has not
        /// been visited yet.
        /// </summary>
        void Distinct(List<string> result)
        {
            for (int i = result.Count - 1; i > 0; i--)
            {
                bool exists = false;
                for (int j = i - 1; j >= 0; j--)
                {
                    if (string.Equals(result[i], result[j], StringComparison.OrdinalIgnoreCase))
                    {
                        exists = true;
                        break;
                    }
                }

                if (exists)
                    result.RemoveAt(i);
            }

        }
        /// <summary>
        /// Returns the rows whose field value is one of children, compared case-insensitively. A
        /// row is taken only once per ID even when the table holds the same ID twice.
        /// </summary>
        List<DataRow> GetFilteredDataRow(string field, List<string> children, DataTable depOrLocs)
        {
            List<DataRow> trueDrs = new List<DataRow>();
            foreach (DataRow dr in depOrLocs.Rows)
            {
                if (IsContains(children, dr[field].ToString()) && !IsContains(trueDrs, dr))
                {
                    trueDrs.Add(dr);
                }
            }
            return trueDrs;
        }
        /// <summary>
        /// Rows are matched by the text of their ID column, ignoring case, not by reference.
        /// </summary>
        bool IsContains(List<DataRow> list, DataRow dr)
        {
            foreach (DataRow d in list)
            {
                if (string.Equals(d["ID"].ToString(), dr["ID"].ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
        bool IsContains(List<string> children, string val)
        {
            foreach (string v in children)
            {
                if (string.Equals(v, val, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Says whether val occurs in the parent column. This uses object equality, so the match is
        /// exact and case-sensitive, and a string only equals string-typed cells. A table without
        /// that column is treated as having no parents.
        /// </summary>
        bool IsNonLeaf(object val, string parentField, DataTable sourceDT)
        {
            if (!sourceDT.Columns.Contains(parentField))
            {
                return false;
            }
            if (sourceDT.AsEnumerable().Select(dr => dr[parentField]).Contains(val))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Case-insensitive string ordering. An operator other than the four listed always yields
        /// true.
        /// </summary>
        bool Compare(string str1, string str2, string oper)
        {
            bool result = true;
            switch (oper)
            {
                case "<":
                    result = string.Compare(str1, str2, true) < 0;
                    break;
                case "<=":
                    result = string.Compare(str1, str2, true) <= 0;
                    break;
                case ">":
                    result = string.Compare(str1, str2, true) > 0;
                    break;
                case ">=":
                    result = string.Compare(str1, str2, true) >= 0;
                    break;
            }
            return result;
        }
        /// <summary>
        /// Returns the leaf rows whose ID makes Compare false against every ID in tdrList. Callers
        /// pass the negated operator: "&lt;=" passes "&gt;", so a leaf is kept when its ID is
        /// greater than none of the reference IDs. With leaves D1, D2, D3, tdrList [D2] and "&gt;",
        /// D1 and D2 are kept and D3 is dropped. An empty tdrList keeps all leaves. The ordering
        /// always uses the ID column, whatever field was filtered.
        /// </summary>
        List<DataRow> GetSatisifiedRow(DataTable source, List<DataRow> tdrList, string oper)
        {
            List<DataRow> result = new List<DataRow>();
            string val = "";
            string val2 = "";
            foreach (DataRow dr in source.Rows)
            {
                val = dr["ID"] == null ? "" : dr["ID"].ToString();
                bool exist = true;
                foreach (DataRow currDr in tdrList)
                {
                    val2 = currDr["ID"] == null ? "" : currDr["ID"].ToString();
                    if (Compare(val, val2, oper))
                    {
                        exist = false;
                        break;
                    }
                }
                if (exist && !IsNonLeaf(val, "PID", source) && !IsContains(result, dr))
                {
                    result.Add(dr);
                }
            }
            return result;
        }
        /// <summary>
        /// Used for department-type fields, where field is the parent column (PID or PDescription).
        /// It selects the rows whose parent value matches v1 under the operator,
        /// case-insensitively. "&lt;&gt;" selects the same rows as "=", because GetFilterStr
        /// applies the negation later through ConstructDepSql. An unknown operator, or "in" with a
        /// null value, returns null.
        /// </summary>
        DataRow[] GetDepartmentTypeByOperatorString(string v1, string v2, string field, string operatorstring, DataTable depOrLocs)
        {
            DataRow[] trueDrs = null;
            List<DataRow> tdrs = new List<DataRow>();
            string strval = Guid.NewGuid().ToString();

            // Same quote unescaping as GetChildren: doubled quotes survive as single quotes and
            // all other quotes are removed.
            if (v1 != null)
            {
                v1 = v1.Replace("''", strval);
                v1 = v1.Replace("'", "");
                v1 = v1.Replace(strval, "'");
            }

            switch (operatorstring.ToLower().Trim())
            {
                case "<>":
                case "=":
                    foreach (DataRow dr in depOrLocs.Rows)
                    {
                        if (string.Equals(dr[field] == null ? "" : dr[field].ToString(), v1, StringComparison.OrdinalIgnoreCase))
                        {
                            tdrs.Add(dr);
                        }
                    }
                    trueDrs = tdrs.ToArray();
                    break;
                case "<=":
                    foreach (DataRow dr in depOrLocs.Rows)
                    {
                        if (string.Compare(dr[field] == null ? "" : dr[field].ToString(), v1, true) <= 0)
                        {
                            tdrs.Add(dr);
                        }
                    }
                    trueDrs = tdrs.ToArray();
                    break;
                case "<":
                    foreach (DataRow dr in depOrLocs.Rows)
                    {
                        if (string.Compare(dr[field] == null ? "" : dr[field].ToString(), v1, true) < 0)
                        {
                            tdrs.Add(dr);
                        }
                    }
                    trueDrs = tdrs.ToArray();
                    break;
                case ">=":
                    foreach (DataRow dr in depOrLocs.Rows)
                    {
                        if (string.Compare(dr[field] == null ? "" : dr[field].ToString(), v1, true) >= 0)
                        {
                            tdrs.Add(dr);
                        }
                    }
                    trueDrs = tdrs.ToArray();
                    break;
                case ">":
                    foreach (DataRow dr in depOrLocs.Rows)
                    {
                        if (string.Compare(dr[field] == null ? "" : dr[field].ToString(), v1, true) > 0)
                        {
                            tdrs.Add(dr);
                        }
                    }
                    trueDrs = tdrs.ToArray();
                    break;
                case "in":
                    if (v1 == null)
                        return trueDrs;
                    // Each listed value is compared separately, so a row can be added once per
                    // matching value; duplicates are removed when the caller collects distinct
                    // values.
                    string[] vs = v1.Split(',');
                    foreach (string v in vs)
                    {
                        foreach (DataRow dr in depOrLocs.Rows)
                        {
                            if (string.Compare(dr[field] == null ? "" : dr[field].ToString(), v, true) == 0)
                            {
                                tdrs.Add(dr);
                            }
                        }
                    }
                    trueDrs = tdrs.ToArray();
                    break;
                // Rows at or above v1 and rows at or below v2 are collected separately and then
                // intersected. The caller has already put the bounds in order.
                case "between":
                    List<DataRow> tdrlist2 = new List<DataRow>();
                    if (v2 != null)
                    {
                        v2 = v2.Replace("''", strval);
                        v2 = v2.Replace("'", "");
                        v2 = v2.Replace(strval, "'");
                    }
                    foreach (DataRow dr in depOrLocs.Rows)
                    {
                        var val = dr[field] == null ? "" : dr[field].ToString();
                        if (string.Compare(val, v1, true) >= 0)
                        {
                            tdrs.Add(dr);
                        }
                        if (string.Compare(val, v2, true) <= 0)
                        {
                            tdrlist2.Add(dr);
                        }
                    }
                    tdrs.RemoveAll(dr => !tdrlist2.Contains(dr));
                    break;
                default:
                    return trueDrs;
            }
            trueDrs = tdrs.ToArray();
            return trueDrs;
        }
        /// <summary>
        /// Resolves one filter into the list of hierarchy values to write into an in or not in
        /// list. For type fields it keeps only leaf departments whose type matches and returns
        /// their ID or Description. It also appends to deptypeResult, which the caller clears
        /// beforehand, the parent chain above each match. For other fields, v1 is expanded to leaf
        /// values, those rows are located, and range operators are answered by GetSatisifiedRow
        /// with the negated operator. Any operator not handled gives an empty list.
        /// </summary>
        List<string> GetDepartmentByOperatorString(string v1, string v2 /* v1:where 条件中值*/, string field, string operatorstring, DataTable depOrLocs, bool isDepType, List<string> deptypeResult)
        {
            DataRow[] trueDrs = null;
            List<DataRow> tdrs = null;

            string val = "";

            if (isDepType)
            {
                trueDrs = GetDepartmentTypeByOperatorString(v1, v2, field, operatorstring, depOrLocs);
            }
            else
            {
                #region 如果不是 departmenttypeid or departmenttypename
                // For field ID the parent column is PID, and for Description it is PDescription,
                // so the named nodes are expanded to the leaf values beneath them.
                List<string> children = GetChildren(GetMetaDataParentFieldByChildField(field)/* parentField:是非叶节点时，取 pid or pdescription*/, v1, depOrLocs);
                switch (operatorstring.ToLower().Trim())
                {
                    case "<>":
                    case "=":
                        tdrs = GetFilteredDataRow(field, children, depOrLocs);
                        trueDrs = tdrs.ToArray();
                        break;
                    case "<=":
                        tdrs = GetFilteredDataRow(field, children, depOrLocs);
                        trueDrs = GetSatisifiedRow(depOrLocs, tdrs, ">").ToArray();
                        break;
                    case "<":
                        tdrs = GetFilteredDataRow(field, children, depOrLocs);
                        trueDrs = GetSatisifiedRow(depOrLocs, tdrs, ">=").ToArray();
                        break;
                    case ">=":
                        tdrs = GetFilteredDataRow(field, children, depOrLocs);
                        trueDrs = GetSatisifiedRow(depOrLocs, tdrs, "<").ToArray();
                        break;
                    case ">":
                        tdrs = GetFilteredDataRow(field, children, depOrLocs);
                        trueDrs = GetSatisifiedRow(depOrLocs, tdrs, "<=").ToArray();
                        break;
                    case "in":
                        tdrs = GetFilteredDataRow(field, children, depOrLocs);
                        trueDrs = tdrs.ToArray();
                        break;
                    // Leaves at or above every row matched by v1 are intersected with leaves at or
                    // below every row matched by v2, comparing IDs. With leaves D1 to D5, v1 = D2
                    // and v2 = D4, the two sets are D2–D5 and D1–D4, leaving D2, D3 and D4.
                    // Contains works on references, which match because both lists come from the
                    // same table.
                    case "between":
                        tdrs = GetFilteredDataRow(field, children, depOrLocs);
                        var drsForv1 = GetSatisifiedRow(depOrLocs, tdrs, "<");

                        List<string> children2 = GetChildren(GetMetaDataParentFieldByChildField(field), v2, depOrLocs);
                        List<DataRow> filteredDrs2 = GetFilteredDataRow(field, children2, depOrLocs);
                        List<DataRow> drsForv2 = GetSatisifiedRow(depOrLocs, filteredDrs2, ">");
                        drsForv1.RemoveAll(dr => !drsForv2.Contains(dr));
                        trueDrs = drsForv1.ToArray();
                        break;
                }
                #endregion
            }
            List<string> result = new List<string>();
            List<string> typeId = new List<string>();
            if (trueDrs == null)
            {
                return result;
            }
            val = "";
            if (isDepType)
            {
                // Only departments that are not the parent of any row are kept, so the type
                // resolves to leaf departments.
                trueDrs = (from dr2 in trueDrs
                           where IsTheNodeLeaf(dr2["ID"].ToString(), depOrLocs)
                           select dr2
                            ).ToArray();
                // The type column maps to the matching child column: PID gives ID and PDescription
                // gives Description.
                string idOrDescription = GetMetaDataChildFieldByParentField(field);
                result = trueDrs.Select(dr2 => dr2[idOrDescription].ToString()).Distinct().ToList();
                typeId = trueDrs.Select(dr2 => dr2["ID"].ToString()).Distinct().ToList();
            }
            else
            {
                // Keeps the first occurrence of each value, ignoring case.
                foreach (DataRow dr in trueDrs)
                {
                    val = dr[field].ToString();
                    if (!ContainsFieldKey(val, result))
                    {
                        result.Add(val);
                    }
                }
            }
            if (isDepType)
            {
                // Maps each trimmed ID to its trimmed PID. IDs must be unique after trimming, or
                // ToDictionary throws.
                Dictionary<string, string> depTypeId = (from dr in depOrLocs.AsEnumerable() select new { id = dr["ID"].ToString().Trim(), pid = (dr["PID"] == null ? "" : dr["PID"].ToString().Trim()) }).ToDictionary(k => k.id, v => v.pid);
                string tempId = Guid.NewGuid().ToString();
                // Starting from the PID of each matched department, the chain is climbed upward
                // and every parent value not yet listed is added. With D7 under T2 and T2 under
                // T1, whose PID is empty, the list gains T2, T1 and then the empty PID. The walk
                // stops at an empty value or at an ID that is not in the map.
                foreach (var typeID in typeId)
                {
                    if (!depTypeId.TryGetValue(typeID.Trim(), out tempId))
                    {
                        continue;
                    }
                    if (!deptypeResult.Contains(tempId))
                    {
                        deptypeResult.Add(tempId);
                    }
                    while (!string.IsNullOrEmpty(tempId))
                    {
                        if (!depTypeId.TryGetValue(tempId.Trim(), out tempId))
                        {
                            break;
                        }
                        if (!deptypeResult.Contains(tempId))
                        {
                            deptypeResult.Add(tempId);
                        }
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// A node is a leaf when no row carries its ID in PID, ignoring case. It scans the whole
        /// table on each call.
        /// </summary>
        private bool IsTheNodeLeaf(string id, DataTable dt)
        {
            bool isLeaf = true;
            foreach(DataRow dr in dt.Rows)
            {
                if (string.Equals(id, dr["PID"].ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    isLeaf = false;
                    break;
                }    
            }
            return isLeaf;
        }
        private bool ContainsFieldKey(string id, List<string> deps)
        {
            return (from e in deps select e into s where string.Equals(s, id, StringComparison.OrdinalIgnoreCase)  select s).Any();
        }

        /// <summary>
        /// Any name containing "department" matches, which includes department-type names. Callers
        /// separate the two with IsDepartmentTypeField.
        /// </summary>
        bool IsDepartmentField(string colField)
        {
            return colField.ToLower().Contains("department");
        }
        bool IsDepartmentTypeField(string colField)
        {
            return colField.ToLower().Contains("departmenttype");
        }
        bool IsLocationField(string colField)
        {
            return colField.ToLower().Contains("location");
        }
        /// <summary>
        /// Maps a report column name to its column in the hierarchy table. Type columns map to the
        /// parent columns PID and PDescription, and unlisted names are returned unchanged.
        /// </summary>
        string GetMetaDataFieldName(string colField)
        {
            string result = colField;
            switch (colField.ToLower().Trim())
            {
                case "department":
                    result = "ID";
                    break;
                case "departmentname":
                    result = "Description";
                    break;
                case "departmenttypeid":
                    result = "PID";
                    break;
                case "departmenttypename":
                    result = "PDescription";
                    break;
                case "location":
                    result = "ID";
                    break;
                case "locationname":
                    result = "Description";
                    break;
            }
            return result;
        }
        /// <summary>
        /// Maps a parent column to the child column holding the same kind of value; other names
        /// pass through unchanged.
        /// </summary>
        string GetMetaDataChildFieldByParentField(string field)
        {
            string result = field;
            switch (field.ToLower().Trim())
            {
                case "pid":
                    result = "ID";
                    break;
                case "pdescription":
                    result = "Description";
                    break;
            }
            return result;
        }
        /// <summary>
        /// Maps a child column to its parent column; parent names map to themselves and other names
        /// pass through unchanged.
        /// </summary>
        string GetMetaDataParentFieldByChildField(string field)
        {
            string result = field;
            switch (field.ToLower().Trim())
            {
                case "id":
                    result = "PID";
                    break;
                case "description":
                    result = "PDescription";
                    break;
                case "pid":
                    result = "PID";
                    break;
                case "pdescription":
                    result = "PDescription";
                    break;
            }
            return result;
        }
        /// <summary>
        /// Removes every row whose ID appears as some row's PID, leaving only leaves. The lookup is
        /// built before any removal, so parent status is judged on the original table. It mutates
        /// dt, and callers pass a copy.
        /// </summary>
        void DeleteNonLeafNodes(DataTable dt)
        {
            if (dt == null || dt.Rows.Count <= 0)
            {
                return;
            }
            // The lookup uses default string equality, so parent matching here is case-sensitive.
            var parentCols = dt.AsEnumerable().ToLookup(dr => dr["PID"] == null ? "" : dr["PID"].ToString());
            string id = "";
            // Iterating backwards keeps RemoveAt from skipping the row that moves into the freed
            // index.
            for (int i = dt.Rows.Count - 1; i >= 0; i--)
            {
                id = dt.Rows[i]["ID"] == null ? "" : dt.Rows[i]["ID"].ToString();
                if (parentCols.Contains(id))
                {
                    dt.Rows.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// Returns the lowercased IDs of root rows (empty PID) and of rows whose IsLinkedID is
        /// false. IsLinkedID is read only for rows with a non-empty PID, and it must convert to a
        /// bool there. A table without ID or PID yields an empty list.
        /// </summary>
        List<string> GetDepartmentType(DataTable depDT)
        {
            List<string> typeIDs = new List<string>();
            if (depDT == null || !depDT.Columns.Contains("ID") || !depDT.Columns.Contains("PID"))
            {
                return typeIDs;
            }

            typeIDs = depDT.AsEnumerable().Select(dr => (dr["PID"] == null || string.IsNullOrEmpty(dr["PID"].ToString().Trim()) || !Convert.ToBoolean(dr["IsLinkedID"])) ? dr["ID"].ToString().ToLower() : null).Where(it => it != null).ToList();
            return typeIDs;
        }

        /// <summary>
        /// Builds, for each filter, a fragment of the form " and (...)" and appends it to the
        /// combined "Filter" string and to one per-table string: year/period, dept or loca, chosen
        /// by column name. The leading " and " is then cut off each string. A single filter Year
        /// &gt;= 2020 gives "((Year &gt;= 2020))" under both "year" and "Filter". All four keys are
        /// always returned, possibly empty.
        /// </summary>
        Dictionary<string, string> GetFilterStr(IEnumerable<ExtendFilter> filters, DataTable DeptDT2, DataTable LocDT2)
        {
            Dictionary<string, string> res = new Dictionary<string, string>();
            string resY = "";
            string resD = "";
            string resL = "";
            string resC = "";
            List<string> depOrLocs = null;
            List<string> deptypeResult = new List<string>();
            ExtendFilter[] filterPara = filters as ExtendFilter[] ?? filters.ToArray();
            if (filterPara.Any())
            {

                foreach (ExtendFilter f in filterPara)
                {
                    string resMetaY = f.FilterValue;
                    string resMetaD = "";
                    string resMetaC = "";
                    // Only the exact operator "<>" turns the resolved list into a not in clause.
                    bool isPositive = !string.Equals(f.OperatorString, "<>");

                    string field = GetMetaDataFieldName(f.ColumnName.ToLower());
                    bool isDepField = IsDepartmentField(f.ColumnName.ToLower());
                    bool isDepType = IsDepartmentTypeField(f.ColumnName.ToLower());
                    bool isLocation = IsLocationField(f.ColumnName);
                    // Sorted so that the BinarySearch calls below work; Sort and BinarySearch both
                    // use the default string comparer.
                    List<string> departmentTypes = GetDepartmentType(DeptDT2);
                    departmentTypes.Sort();
                    DataTable temp = null, temploc = null;
                    // Plain department filters without a data source are resolved against a
                    // leaf-only copy. DeptDT2 itself stays intact for later filters, and type
                    // filters keep the full table because they walk parent chains.
                    if (isDepField && f.DataSourceIID == Guid.Empty && !isDepType)
                    {
                        temp = DeptDT2.Copy();
                        DeleteNonLeafNodes(temp);
                    }
                    else
                    {
                        temp = DeptDT2;
                    }
                    if (isLocation && f.DataSourceIID == Guid.Empty)
                    {
                        temploc = LocDT2.Copy();
                        DeleteNonLeafNodes(temploc);
                    }
                    else
                    {
                        temploc = LocDT2;
                    }
                    if (isDepField || isLocation)
                    {
                        // The value "low,high" is split. The bounds are swapped when the
                        // comparison yields 1, so "D9,D2" becomes D2 and D9.
                        if (f.OperatorString.ToLower().Trim() == "between")
                        {
                            string[] fvalues = (resMetaY + ",,").Split(',');
                            resMetaY = fvalues[0];
                            string fvalue2 = fvalues[1];
                            if (string.Compare(resMetaY, fvalue2, true) == 1)
                            {
                                string tempValue = resMetaY;
                                resMetaY = fvalue2;
                                fvalue2 = tempValue;
                            }
                            // Cleared on each filter because the resolver appends to this list.
                            deptypeResult.Clear();
                            depOrLocs = GetDepartmentByOperatorString(resMetaY, fvalue2, field, f.OperatorString, isDepField ? temp : temploc, isDepType, deptypeResult);

                            resMetaD = ConstructDepSql(depOrLocs, isPositive);
                            resMetaD = " and (@F@ " + resMetaD + ")";

                            // Keeps only the ancestors that are type IDs as defined by
                            // GetDepartmentType, comparing in lower case. The resulting clause is
                            // used only when this is a type filter.
                            deptypeResult.RemoveAll(it => departmentTypes.BinarySearch(it.ToLower()) < 0);
                            resMetaC = ConstructDepSql(deptypeResult, isPositive);
                            resMetaC = " and (@F@ " + resMetaC + ")";
                        }
                        else if (f.OperatorString.ToLower().Trim() == "is not null" || f.OperatorString.ToLower().Trim() == "is null")
                        {

                            // Null tests are written directly against the column with no hierarchy
                            // lookup.
                            resMetaD = " and (@F@ " + f.OperatorString + " )";
                            resMetaC = " and (@F@ " + f.OperatorString + " )";
                        }
                        else
                        {
                            deptypeResult.Clear();
                            depOrLocs = GetDepartmentByOperatorString(resMetaY, "", field, f.OperatorString, isDepField ? temp : temploc, isDepType, deptypeResult);
                            resMetaD = ConstructDepSql(depOrLocs, isPositive);

                            resMetaD = " and (@F@ " + resMetaD + ")";

                            deptypeResult.RemoveAll(it => departmentTypes.BinarySearch(it.ToLower()) < 0);
                            resMetaC = ConstructDepSql(deptypeResult, isPositive);
                            resMetaC = " and (@F@ " + resMetaC + ")";
                        }
                    }
                    else
                    {
                        // Other columns, including branch, are written from the raw value and
                        // operator. An empty fragment adds nothing.
                        string nonDepSql = ConstructNonDepSql(f.FilterValue, f.OperatorString);
                        resMetaD = string.IsNullOrEmpty(nonDepSql) ? "" : " and (" + nonDepSql + ")";
                    }
                    string tempStr = "";
                    // In the combined string, a type filter tests departmenttypeid against the
                    // ancestor type IDs. Every other filter tests its own column name against the
                    // resolved values.
                    if (isDepType)
                    {
                        tempStr = resMetaC;
                        resC += tempStr.Replace("@F@", "departmenttypeid");
                    }
                    else
                    {
                        tempStr = resMetaD;
                        resC += tempStr.Replace("@F@", f.ColumnName);
                    }

                    // Each per-table string gets the column name of that table. A type filter on
                    // the dept table tests ID or Description, because its resolved values are leaf
                    // department IDs or descriptions. Unlisted column names reach only the
                    // combined string.
                    switch (f.ColumnName.ToLower())
                    {
                        case "year":
                            resMetaD = resMetaD.Replace("@F@", "Year");
                            resY += resMetaD;
                            break;
                        case "month":
                            resMetaD = resMetaD.Replace("@F@", "Month");
                            resY += resMetaD;
                            break;
                        case "department":
                            resMetaD = resMetaD.Replace("@F@", "ID");
                            resD += resMetaD;
                            break;
                        case "departmentname":
                            resMetaD = resMetaD.Replace("@F@", "Description");
                            resD += resMetaD;
                            break;
                        case "departmenttypeid":
                            resMetaD = resMetaD.Replace("@F@", "ID");
                            resD += resMetaD;
                            break;
                        case "departmenttypename":
                            resMetaD = resMetaD.Replace("@F@", "Description");
                            resD += resMetaD;
                            break;
                        case "location":
                            resMetaD = resMetaD.Replace("@F@", "ID");
                            resL += resMetaD;
                            break;
                        case "locationname":
                            resMetaD = resMetaD.Replace("@F@", "Description");
                            resL += resMetaD;
                            break;
                        case "fiscalyear":
                            resMetaD = resMetaD.Replace("@F@", "FiscalYear");
                            resY += resMetaD;
                            break;
                        case "fiscalmonth":
                            resMetaD = resMetaD.Replace("@F@", "FiscalMonth");
                            resY += resMetaD;
                            break;
                        case "period":
                            resMetaD = resMetaD.Replace("@F@", "Period");
                            resY += resMetaD;
                            break;
                        case "fiscalperiod":
                            resMetaD = resMetaD.Replace("@F@", "FiscalPeriod");
                            resY += resMetaD;
                            break;
                        case "branch":
                            resMetaD = resMetaD.Replace("@F@", "ID");
                            resL += resMetaD;
                            break;
                        default:
                            break;
                    }
                }

            }

            // Five characters is the length of the leading " and " on the first fragment.
            if (!string.IsNullOrEmpty(resY))
            {
                resY = resY.Substring(5);
            }
            if (!string.IsNullOrEmpty(resD))
            {
                resD = resD.Substring(5);
            }
            if (!string.IsNullOrEmpty(resL))
            {
                resL = resL.Substring(5);
            }
            if (!string.IsNullOrEmpty(resC))
            {
                resC = resC.Substring(5);
            }
            res.Add("year", resY);
            res.Add("dept", resD);
            res.Add("loca", resL);
            res.Add("Filter", resC);
            return res;
        }


        //获取连续的年期数据
        public System.Data.DataTable GetALLYearMonthData(string strMaxMinYear, int Offset)
        {
            // strMaxMinYear must be "first,last" with integer years. The table gets 12 rows per
            // year, and a first year after the last gives an empty table. Each Fiscal column holds
            // the loop date. Each calendar column is that date moved back by Offset months, so a
            // negative Offset moves it forward.
            DataTable YdtPerioddata = new DataTable();
            YdtPerioddata.Columns.Add("FiscalYear", Type.GetType("System.Int32"));
            YdtPerioddata.Columns.Add("FiscalMonth", Type.GetType("System.Int32"));
            YdtPerioddata.Columns.Add("FiscalPeriod", Type.GetType("System.String"));
            YdtPerioddata.Columns.Add("Year", Type.GetType("System.Int32"));
            YdtPerioddata.Columns.Add("Month", Type.GetType("System.Int32"));
            YdtPerioddata.Columns.Add("Period", Type.GetType("System.String"));

            int intFistYear = int.Parse(strMaxMinYear.Substring(0, strMaxMinYear.IndexOf(",")));
            int intLastYear = int.Parse(strMaxMinYear.Substring(strMaxMinYear.IndexOf(",") + 1));


            for (int iyear = intFistYear; iyear <= intLastYear; iyear++)
            {
                for (int imonth = 1; imonth <= 12; imonth++)
                {
                    DataRow newDr = YdtPerioddata.NewRow();
                    newDr["FiscalYear"] = iyear;
                    newDr["FiscalMonth"] = imonth;
                    // "00".Substring(length) supplies one zero for one-digit months and none for
                    // two-digit ones: 2021 and 3 give "202103", 2021 and 11 give "202111".
                    newDr["FiscalPeriod"] = iyear.ToString() + "00".Substring(imonth.ToString().Length) + imonth.ToString();

                    if (Offset != 0)
                    {
                        // With Offset 3, fiscal 2021-01 becomes calendar 2020-10, so Period is
                        // "202010". The year must be within the range DateTime accepts.
                        DateTime Dt = new DateTime(iyear, imonth, 1);
                        Dt = Dt.AddMonths(-Offset);

                        newDr["Year"] = Dt.Year;
                        newDr["Month"] = Dt.Month;
                        newDr["Period"] = Dt.Year.ToString() + "00".Substring(Dt.Month.ToString().Length) + Dt.Month.ToString();
                    }
                    else   // ==0 
                    {
                        newDr["Year"] = iyear;
                        newDr["Month"] = imonth;
                        newDr["Period"] = newDr["FiscalPeriod"];
                    }
                    YdtPerioddata.Rows.Add(newDr);
                }
            }
            // Marks the generated rows as unchanged, so the table reports no pending additions.
            YdtPerioddata.AcceptChanges();

            return YdtPerioddata;

        }


        //处理Department 数据表
        public void GetDepartMentDT(DataTable DepartDT)
        {
            // Fills each row's PDescription with the Description of the row its PID points to, and
            // numbers OrderIndex by row position. The table is changed in place under the shared
            // lock. Rows are keyed by their first column, which must be unique or ToDictionary
            // throws, and lookups match case-sensitively.
            lock (lockObj)
            {
                Dictionary<string, DataRow> deptIdRow = DepartDT.Rows.Cast<DataRow>().ToDictionary(r => r[0].ToString());
                //添加OrderIndex列
                if (!DepartDT.Columns.Contains("OrderIndex"))
                {
                    DepartDT.Columns.Add("OrderIndex", typeof(int));
                }
                //增加PDescription列
                if (!DepartDT.Columns.Contains("PDescription"))
                {
                    DepartDT.Columns.Add(new DataColumn("PDescription", typeof(string)) { DefaultValue = "" });
                }

                int n = 0;
                foreach (DataRow dr in DepartDT.Rows)
                {
                    //获取pid 对应的Name
                    DataRow drDep;
                    // Rows with an empty PID, or a PID not present in the first column, keep their
                    // existing PDescription value.
                    if ((dr["PID"] != null && dr["PID"].ToString() != "") && deptIdRow.TryGetValue(dr["PID"].ToString(), out drDep))
                    {
                        dr["PDescription"] = drDep["Description"];
                    }
                    //对Department 重索引
                    dr["OrderIndex"] = n;
                    n++;
                }
            }
        }

        //处理Location数据表
        public void GetLocationDT(DataTable LocaDT)
        {
            // Same processing as GetDepartMentDT, applied to the location table.
            lock (lockObj)
            {
                Dictionary<string, DataRow> deptIdRow = LocaDT.Rows.Cast<DataRow>().ToDictionary(r => r[0].ToString());
                //添加OrderIndex列
                if (!LocaDT.Columns.Contains("OrderIndex"))
                {
                    LocaDT.Columns.Add("OrderIndex", typeof(int));
                }
                //增加PDescription列
                if (!LocaDT.Columns.Contains("PDescription"))
                {
                    LocaDT.Columns.Add(new DataColumn("PDescription", typeof(string)) { DefaultValue = "" });
                }
                int n = 0;
                foreach (DataRow dr in LocaDT.Rows)
                {
                    //获取pid 对应的Name
                    DataRow drDep;
                    if ((dr["PID"] != null && dr["PID"].ToString() != "") && deptIdRow.TryGetValue(dr["PID"].ToString(), out drDep))
                    {
                        dr["PDescription"] = drDep["Description"];
                    }
                    //对Location 重索引
                    dr["OrderIndex"] = n;
                    n++;
                }
            }
        }

        //插入IsEnd列，用于标识是末节点
        public void ProcessEndLevel(DataTable allData)
        {
            // Sets IsEnd to false for rows whose ID equals some non-empty PID value, and to true
            // for all other rows. The ID comparison is exact and case-sensitive. When PID has to
            // be added, it is empty everywhere and every row becomes an end row.
            lock (lockObj)
            {
                if (!allData.Columns.Contains("PID"))
                {
                    allData.Columns.Add("PID", typeof(string));
                }
                if (!allData.Columns.Contains("IsEnd"))
                {
                    allData.Columns.Add("IsEnd", typeof(bool));
                }

                bool IsEnd;
                // The distinct PID values are taken through DefaultView, so a RowFilter set on
                // that view limits which parents are counted.
                DataTable pidTable = allData.DefaultView.ToTable(true, "PID");
                foreach (DataRow drAll in allData.Rows)
                {
                    IsEnd = true;
                    foreach (DataRow drPID in pidTable.Rows)
                    {
                        if (drPID["PID"] != null && drPID["PID"].ToString() != "" && drPID["PID"].ToString() == drAll["ID"].ToString())
                        {
                            IsEnd = false;
                            break;//当存在有下一级数据的时候 是 不为末级的。
                        }
                    }
                    drAll["IsEnd"] = IsEnd;
                }
            }
        }

        /// <summary>
        /// Merges two filter dictionaries key by key with the same connective. A key missing from
        /// either side counts as an empty condition.
        /// </summary>
        private Dictionary<string, string> GetUnionList(Dictionary<string, string> oldlst, Dictionary<string, string> newlst, string ConnType)
        {
            Dictionary<string, string> resTemp = new Dictionary<string, string>();
            string resY = GetConStr(GetDictionValue(oldlst, "year"), GetDictionValue(newlst, "year"), ConnType);
            string resD = GetConStr(GetDictionValue(oldlst, "dept"), GetDictionValue(newlst, "dept"), ConnType);
            string resL = GetConStr(GetDictionValue(oldlst, "loca"), GetDictionValue(newlst, "loca"), ConnType);
            string resG = GetConStr(GetDictionValue(oldlst, "Filter"), GetDictionValue(newlst, "Filter"), ConnType);
            resTemp.Add("year", resY);
            resTemp.Add("dept", resD);
            resTemp.Add("loca", resL);
            resTemp.Add("Filter", resG);
            return resTemp;

        }
        private string GetDictionValue(Dictionary<string, string> dic, string key)
        {
            string value = "";
            if (dic.TryGetValue(key, out value))
            {
                return value;
            }
            return "";
        }

        /// <summary>
        /// Two non-empty conditions are wrapped and joined: "A", "B" and "or" give "(A) or (B)".
        /// Any ConnType other than "and" joins with "or". When one side is empty, the other is
        /// returned unwrapped; when both are empty, the result is "".
        /// </summary>
        private string GetConStr(string strA, string strB, string ConnType)
        {
            string conStr = "";
            if (!string.IsNullOrEmpty(strA) && !string.IsNullOrEmpty(strB))
            {
                if (ConnType.ToLower().Trim() == "and")
                {
                    conStr = "(" + strA + ") and (" + strB + ")";
                }
                else
                {
                    conStr = "(" + strA + ") or (" + strB + ")";
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(strA))
                {
                    return strA;
                }
                if (!string.IsNullOrEmpty(strB))
                {
                    return strB;
                }
            }
            return conStr;
        }
        /// <summary>
        /// Common filters and pivot selections are ANDed together by one GetFilterStr call.
        /// DTFilter entries are grouped by FilterType; each entry in a group is built alone and
        /// ORed with the others, the groups are ANDed together, and the result is ANDed onto the
        /// common one. Two Year filters, = 2020 and = 2021, in one group give "(((Year = 2020))) or
        /// (((Year = 2021)))" under "year".
        /// </summary>
        public Dictionary<string, string> GetFilterSQL(ExtendFilter[] CFilter, ExtendFilter[] DTFilter, List<ExtentPiovt> Pivots, DataTable DeptDT, DataTable LocDT)
        {
            Dictionary<string, string> resDic = new Dictionary<string, string>();

            List<ExtendFilter> TempFilter = new List<ExtendFilter>();
            if (CFilter != null && CFilter.Length != 0)
            {
                TempFilter.AddRange(CFilter.ToList());
            }
            if (Pivots != null)
            {
                if (Pivots.Count > 0)
                {
                    foreach (ExtentPiovt tPivot in Pivots)
                    {
                        if (tPivot.PivotValue != null)
                        {
                            if (tPivot.PivotValue.Count > 0)
                            {
                                ExtendFilter ef = new ExtendFilter();
                                ef.ColumnName = tPivot.PivotName;
                                ef.DataSourceIID = tPivot.DataSourceIID;
                                ef.OperatorString = "in";
                                ef.DataType = typeof(string);
                                // Quotes are doubled here and undone again by the hierarchy
                                // resolvers, so a pivot value such as O'K survives as one item.
                                List<string> subStrlst = tPivot.PivotValue.Select(s => s.Replace("'", "''")).ToList();
                                ef.FilterValue = "'" + string.Join("','", subStrlst.ToArray()) + "'";
                                TempFilter.Add(ef);
                            }
                        }
                    }
                }
            }
            resDic = GetFilterStr(TempFilter, DeptDT, LocDT);
            if (DTFilter != null && DTFilter.Length != 0)
            {
                // Groups keep the order in which their FilterType first appears.
                IEnumerable<IGrouping<int, ExtendFilter>> dtToALL = DTFilter.GroupBy(f => f.FilterType);
                Dictionary<string, string> resTemp = null;
                foreach (IGrouping<int, ExtendFilter> items in dtToALL)
                {
                    Dictionary<string, string> resTempOR = null;
                    foreach (ExtendFilter f in items)
                    {
                        List<ExtendFilter> TempFilter2 = new List<ExtendFilter>() { f };
                        Dictionary<string, string> tdic = GetFilterStr(TempFilter2, DeptDT, LocDT);

                        resTempOR = resTempOR == null ? tdic : GetUnionList(resTempOR, tdic, "or");

                    }
                    if (resTempOR != null && resTempOR.Count > 0)
                    {
                        resTemp = resTemp == null ? resTempOR : GetUnionList(resTemp, resTempOR, "and");
                    }
                }
                // resTemp is never null here, because each group holds at least one filter and so
                // sets resTempOR.
                resDic = GetUnionList(resTemp, resDic, "and");
            }
            return resDic;
        }
    }
}
