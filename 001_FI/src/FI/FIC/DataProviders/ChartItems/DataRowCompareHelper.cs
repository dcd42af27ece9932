/*
 * Orders DataRows for chart sorting by a list of sort fields. Compare walks the fields in order,
 * takes each field's type from FieldTypesDict, and lets Compare2 parse both cells by that type
 * into 1, -1 or 0. The direction of the field where the walk stops sets the final sign.
 */
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System.Data;
using FI.FIC.Contracts.DataObjects.BaseObject;
using System;

namespace FI.FIC.DataProviders.ChartItems {
    /// <summary>
    /// FieldTypesDict must be assigned before the first Compare call, because the constructor
    /// stores only the sort list.
    /// </summary>
    internal class DataRowCompareHelper : IComparer<DataRow> {
        private readonly List<ChartSort> _csList;
        public Dictionary<string, DBDataType> FieldTypesDict { get; set; }
        public DataRowCompareHelper(List<ChartSort> csList) {
            this._csList = csList;
        }
        public int Compare(DataRow x, DataRow y) {
            int comparison = 0;
            bool isSortDirectionAsc = true;
            DBDataType fType = DBDataType.STR;
            // An empty sort list returns 0. A field missing from FieldTypesDict keeps the previous
            // field's type, or STR for the first field.
            foreach(var cs in this._csList) {
                isSortDirectionAsc = this.IsSortAsc(cs.SortDirection);
                if(this.FieldTypesDict.ContainsKey(cs.SortField)) fType = this.FieldTypesDict[cs.SortField];

                comparison = this.Compare2(x[cs.SortField], y[cs.SortField], fType);
                if(isSortDirectionAsc == true) {
                    // For ascending fields, a tie moves on to the next field;
                    // any difference stops the loop.
                    if(comparison == 0) continue;
                    break;
                } else {
                    // For descending fields, any difference stops the loop; a tie
                    // moves on to the next field.
                    if(comparison != 0) break;
                }
            }
            // With sorts A asc and B desc, rows tied on A whose B values are 5 and 3 as INT get 1
            // from Compare2. That is flipped here to -1, so the row with 5 comes first.
            if(isSortDirectionAsc == false) comparison *= (-1);
            return comparison;
        }

        private bool IsSortAsc(string sortdirection) {
            // Only "desc" in any letter case is descending; null, empty or any other text is
            // ascending.
            return String.Equals(sortdirection, "desc", StringComparison.OrdinalIgnoreCase) == false;
        }

        /// <summary>
        /// Text that fails to parse takes the type's default. A DBNull cell gives empty text, so it
        /// fails too. A type outside these cases yields 0.
        /// </summary>
        private int Compare2(object val1, object val2, DBDataType typ) {
            int result = 0;
            switch(typ) {
                case DBDataType.BOOL:
                    bool v1; bool.TryParse(val1.ToString(), out v1);
                    bool v2; bool.TryParse(val2.ToString(), out v2);
                    if(v1 == true && v2 == false) result = 1;
                    else if(v1 == false && v2 == true) result = -1;
                    else result = 0;
                    break;
                case DBDataType.DTIME:
                    // TryParse always overwrites these DateTime.Now values, so unparsable text
                    // becomes DateTime.MinValue and sorts earliest.
                    DateTime v3 = DateTime.Now; DateTime v4 = DateTime.Now;
                    DateTime.TryParse(val1.ToString(), out v3); DateTime.TryParse(val2.ToString(), out v4);
                    if(v3 > v4) result = 1;
                    else if(v3 < v4) result = -1;
                    else result = 0;
                    break;
                case DBDataType.FLOAT:
                    decimal v5 = 0; decimal v6 = 0;
                    decimal.TryParse(val1.ToString(), out v5); decimal.TryParse(val2.ToString(), out v6);
                    if(v5 > v6) result = 1;
                    else if(v5 < v6) result = -1;
                    else result = 0;
                    break;
                case DBDataType.INT:
                    int v7 = 0; int v8 = 0;
                    int.TryParse(val1.ToString(), out v7); int.TryParse(val2.ToString(), out v8);
                    if(v7 > v8) result = 1;
                    else if(v7 < v8) result = -1;
                    else result = 0;
                    break;
                case DBDataType.STR:
                case DBDataType.UNKNOWN:
                    // Trailing spaces are dropped and case is ignored, so "abc  " equals "ABC".
                    string s1 = (val1?.ToString() ?? "").TrimEnd();
                    string s2 = (val2?.ToString() ?? "").TrimEnd();
                    result = string.Compare(s1, s2, true);
                    break;
            }
            return result;
        }
    }
}
