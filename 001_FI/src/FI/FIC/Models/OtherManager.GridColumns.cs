/*
 * Builds the grid parts of a chart result. It reorders grid columns by a user's saved width, sort
 * and order settings, and resolves DataTable columns by caption or name. It also computes per-row
 * total cells and total-row strings from aggregate expressions, and turns each DataRow into
 * formatted, unit-converted, colored display cells. InitUserChartColumnsWidth keeps the Columns,
 * formats and keyValueIndexs lists aligned by position, and initGridValues later reads Formats and
 * keyValueIndexs by that same position. GetTotalDisPlayValue evaluates expressions through
 * GetExpressValue and stores Z-column totals in a caller-supplied dictionary, which a later
 * cross-total call on the same dictionary reads back.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Contracts.DataObjects.Enumeration;
using Zenlanix;
using Zenlanix.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace FI.FIC.Models
{
    public partial class OtherManager : ManagerBase
    {


        #region 取得圖表欄位寬度設定檔內容 呼叫原始GetChartPersonal 和 增加ChartGridWidth部分

        /// <summary>
        /// Applies the per-user settings returned by GetChartPersonal to the chart's grid columns
        /// and extension columns. It returns true only when the deserialized settings contain at
        /// least one GridWidths entry; otherwise the three ref lists are left as they were.
        /// Columns, formats and keyValueIndexs are parallel lists, so all three are rebuilt in the
        /// same order. For example, Columns [A,B,C] with saved keys [C,A] becomes [C,A,B], and
        /// formats and keyValueIndexs move with them. Saved columns come first in saved order, and
        /// unsaved columns keep their original relative order at the end.
        /// </summary>
        internal static bool InitUserChartColumnsWidth(FI.FIC.Contracts.DataObjects.Chart.ChartResultBase chartbase,
                                       string userIID, ref List<ChartGridColumn> Columns,
                                        ref List<string> formats,
                                       ref List<KeyValuePair<int, int>> keyValueIndexs, bool IsAlert = false, bool IsStock = false)
        {
            bool status = false;
            //已被排除的欄位
            List<ChartGridColumn> colTmps = Columns.ToList();
            List<ChartGridColumn> col = new List<ChartGridColumn>();
            List<string> newFormats = new List<string>();
            List<KeyValuePair<int, int>> newKeyValueIndexs = new List<KeyValuePair<int, int>>();
            string chartId = chartbase.IID;

            //先清空所有sc的順序
            if (chartbase.EColumns != null && chartbase.EColumns.Length > 0)
            {
                foreach (var row in chartbase.EColumns)
                {
                    if (row == null)
                        continue;
                    // Reset every extension column's order to -1 so that only extension columns
                    // named in the saved settings get an order index below.
                    row.OrderIndex = -1;
                }
            }

            string chartPersonalXml = GetChartPersonal(userIID, chartId);

            if (string.IsNullOrEmpty(chartPersonalXml))
            {
                // No saved settings: status is still false here, and the ref lists are untouched,
                // but the extension columns have already had their OrderIndex reset above.
                return status;
            }

            #region Newtonsoft.Json解析：json字符串轉實體類ChartPersonal對象

            /*JsonConvert類提供了將.Net類型序列化為JSON字符串（JsonConvert.SerializeObject()）和
             * 從JSON字符串來反序列化.Net類型(JsonConvert.DeserializeObject())。
             * 這倆個方法被大量地重載用來和流（stream），TextReader和TextWriter一起使用。*/
            var chartPersonalBase = JsonConvert.DeserializeObject<FI.FIC.Contracts.DataObjects.BaseObject.ChartPersonal>(chartPersonalXml);

            #endregion

            // A settings object without GridWidths changes nothing in the grid lists and returns
            // false.
            if (chartPersonalBase.GridWidths != null && chartPersonalBase.GridWidths.Length > 0)
            {
                status = true;
                decimal filedColLen;
                int filedSortLen;
                int filedOrderIndexLen;
                foreach (FI.FIC.Contracts.DataObjects.BaseObject.ChartGridWidth row in chartPersonalBase.GridWidths)
                {
                    FI.FIC.Contracts.DataObjects.Chart.ChartGridColumn cgcTmp;

                    // The primary match is on Caption equal to the saved key; the alert and stock
                    // fallbacks are tried only when this fails.
                    cgcTmp = (from m in colTmps
                              where m.Caption == row.ColumnKey
                              select m).FirstOrDefault();

                    if (cgcTmp == null)
                    {
                        //alert 處理
                        if (IsAlert)
                        {
                            // For alert charts, the saved key is retried with every space removed,
                            // so a saved "Total Qty" can match a caption "TotalQty".
                            cgcTmp = (from m in colTmps
                                      where m.Caption == row.ColumnKey.Replace(" ", "")
                                      select m).FirstOrDefault();
                        }
                        else if (IsStock)
                        {
                            //為了相容舊資料做對應處理stock
                            cgcTmp = (from m in colTmps
                                      where m.FieldName == row.ColumnKey
                                      select m).FirstOrDefault();
                        }
                    }

                    // The saved Width, Sort and OrderIndex are converted once per entry, because
                    // the same values also feed the matching extension column below.
                    filedColLen = Zenlanix.Data.FIDbAccess.GetFieldDecimal(row.Width, 0);
                    filedSortLen = Zenlanix.Data.FIDbAccess.GetFieldInt(row.Sort, 0);
                    filedOrderIndexLen = Zenlanix.Data.FIDbAccess.GetFieldInt(row.OrderIndex, 0);

                    if (cgcTmp != null)
                    {
                        cgcTmp.Width = filedColLen;
                        cgcTmp.Sort = filedSortLen;
                        cgcTmp.OrderIndex = filedOrderIndexLen;
                        col.Add(cgcTmp);
                        colTmps.Remove(cgcTmp);

                        //因爲側欄欄位的index >= ygridcolumns.count
                        //只要是有被保存起來的表格欄位順序正確，之後追加的欄位順序沒被記錄下來的放後面
                        int index = Columns.IndexOf(cgcTmp);
                        newFormats.Add(formats[index]);
                        newKeyValueIndexs.Add(keyValueIndexs[index]);
                    }
                    
                    // Extension columns are matched on ColumnHeader independently of the grid
                    // match, so one saved entry can update both a grid column and an extension
                    // column.
                    if (chartbase.EColumns != null && chartbase.EColumns.Length > 0)
                    {
                        FI.FIC.Contracts.DataObjects.Chart.ExtensionColumn ecTmp = (from m in chartbase.EColumns
                                                                                    where m.ColumnHeader == row.ColumnKey
                                                                                    select m).FirstOrDefault();
                        if (ecTmp != null)
                        {
                            ecTmp.Width = filedColLen;

                            ecTmp.OrderIndex = filedOrderIndexLen;
                        }
                    }
                }

                //還有排除的欄位添加到新創建的ygridcols最後
                if (colTmps.Count > 0)
                {
                    foreach (FI.FIC.Contracts.DataObjects.Chart.ChartGridColumn row in colTmps)
                    {
                        col.Add(row);
                        int index = Columns.IndexOf(row);
                        newFormats.Add(formats[index]);
                        newKeyValueIndexs.Add(keyValueIndexs[index]);
                    }
                }

                // The ref parameters are replaced with new lists rather than modified in place, so
                // callers holding the old list objects still see the old order.
                Columns = col;
                formats = newFormats;
                keyValueIndexs = newKeyValueIndexs;
            }
            return status;
        }

        /// <summary>
        /// A non-empty field name is returned unchanged. Otherwise the method returns the
        /// ColumnName of the first table column whose Caption equals the caption, or an empty
        /// string if none matches or the table is null.
        /// </summary>
        private static string GetColumnNameByCaption(DataTable table, string field, string caption)
        {
            if (!string.IsNullOrEmpty(field))
                return field;
            string columnName = string.Empty;
            if (table != null)
            {
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    if (table.Columns[i].Caption == caption)
                    {
                        columnName = table.Columns[i].ColumnName;
                        break;
                    }
                }
            }
            return columnName;
        }
        /// <summary>
        /// Returns the Unit of the first Y entry whose Caption equals p, and 1 when YS is null or
        /// nothing matches.
        /// </summary>
        private static int GetUnitByCaption(BaseChartStructure chartStructrue, string p)
        {
            if (chartStructrue.YS != null)
            {
                var target = chartStructrue.YS.FirstOrDefault(m => m.Caption.Equals(p));
                if (target != null)
                    return target.Unit;
            }
            return 1;
        }

        /// <summary>
        /// Creates a new column carrying only the listed properties. Width, Sort, OrderIndex,
        /// TotalColumn, KeyCaption and ClockFormat are not set here, so the copy keeps their
        /// defaults.
        /// </summary>
        private static ChartGridColumn columnCopy(ChartGridColumn column)
        {
            ChartGridColumn c1 = new ChartGridColumn()
            {
                IID = column.IID,
                Caption = column.Caption,
                FieldName = column.FieldName,
                ExpressionFieldName = column.ExpressionFieldName,
                Type = column.Type,
                IsURL = column.IsURL,
                HyperlinkDisplayText = column.HyperlinkDisplayText,
                Visible = column.Visible,
                Alignment = column.Alignment,
                Format = column.Format,
            };

            return c1;
        }

        /// <summary>
        /// Returns the position of the first column whose Caption matches. A missing match or a
        /// null table yields 0, the same value as a match on the first column.
        /// </summary>
        private static int GetColumnIndexByCaption(DataTable table, string caption)
        {
            int columnIndex = 0;
            if (table != null)
            {
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    if (table.Columns[i].Caption == caption)
                    {
                        columnIndex = i;
                        break;
                    }
                }
            }
            return columnIndex;
        }

        /// <summary>
        /// Tries an exact ColumnName match first and falls back to a caption match. Because of that
        /// fallback, a name found nowhere resolves to 0 rather than -1.
        /// </summary>
        private static int GetColumnIndexByColumnName(DataTable table, string columnName)
        {
            int columnIndex = -1;
            if (table != null)
            {
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    if (table.Columns[i].ColumnName == columnName)
                    {
                        columnIndex = i;
                        break;
                    }
                }
            }
            if (columnIndex == -1)
            {
                columnIndex = GetColumnIndexByCaption(table, columnName);
            }
            return columnIndex;
        }

        /// <summary>
        /// Returns the position of the first grid column with the given caption, and 0 when Columns
        /// is null or no caption matches.
        /// </summary>
        private static int GetIDIndex(List<ChartGridColumn> Columns, string caption)
        {
            int columnIndex = 0;
            if (Columns != null)
            {
                for (int i = 0; i < Columns.Count; i++)
                {
                    if (Columns[i].Caption == caption)
                    {
                        columnIndex = i;
                        break;
                    }
                }
            }
            return columnIndex;
        }

        /// <summary>
        /// Appends one extra cell to every row holding an aggregate over that row's Z-type columns.
        /// The aggregate is chosen by Expression with its outer parentheses stripped and
        /// lowercased, so "Sum()" selects "sum". For example, Z cells 3, "x" and 5 give sum 8,
        /// because unparsable values are skipped, while countdistinct gives 3. Any unrecognised
        /// expression stores the number of Z columns.
        /// </summary>
        private static void SetTotalColumn(List<ChartGridRow> Rows, string Expression, string SelectYFormat, List<ChartGridColumn> Columns, string languageCode)
        {
            int[] zColumns;
            foreach (ChartGridRow row in Rows)
            {
                // Z column positions come from the full Columns list, so they index straight into
                // row.Values.
                zColumns = Columns.Where(m => m.Type == ChartXYZFlag.Z).Select(m => Columns.IndexOf(m)).ToArray();
                List<DisplayData> rowValues = row.Values.ToList();
                DisplayData disObj = new DisplayData { Value = null };
                switch (Expression.Trim(new char[] { '(', ')' }).ToLower())
                {
                    case "sum":
                        List<Decimal> totalSum = GetTotalColumnValue(row, zColumns);
                        // When no Z cell parses as a decimal, Value stays null and the appended
                        // cell shows an empty string.
                        if (totalSum.Count > 0)
                            disObj.Value = totalSum.Sum();
                        break;
                    case "max":
                        List<Decimal> totalMax = GetTotalColumnValue(row, zColumns);
                        if (totalMax.Count > 0)
                            disObj.Value = totalMax.Max();
                        break;
                    case "min":
                        List<Decimal> totalMin = GetTotalColumnValue(row, zColumns);
                        if (totalMin.Count > 0)
                            disObj.Value = totalMin.Min();
                        break;
                    case "avg":
                        List<Decimal> totalAvg = GetTotalColumnValue(row, zColumns);
                        if (totalAvg.Count > 0)
                            disObj.Value = totalAvg.Average();
                        break;
                    case "countdistinct":
                        int distinctCountValue = GetTotalColumnCount(row, zColumns);
                        disObj.Value = distinctCountValue;
                        // Counts are shown with "{0}" so that a numeric Y format is not applied to
                        // them. Since SelectYFormat is a parameter, the change also holds for the
                        // remaining rows.
                        SelectYFormat = "{0}";
                        break;
                    default:
                        disObj.Value = zColumns.Length;
                        SelectYFormat = "{0}";
                        break;
                }
                disObj.DisplayValue = disObj.Value != null && !string.IsNullOrEmpty(disObj.Value.ToString()) ? DataFormat.FormatSingleValue(SelectYFormat, disObj.Value, languageCode) : string.Empty;
                rowValues.Add(disObj);
                row.Values = rowValues.ToArray();
            }
        }

        /// <summary>
        /// Counts the distinct raw Value objects among the row's Z cells, using dictionary keys as
        /// the set. Positions past the end of row.Values are skipped.
        /// </summary>
        private static int GetTotalColumnCount(ChartGridRow row, int[] ZColumns)
        {
            Dictionary<object, object> dicTotalCount = new Dictionary<object, object>();
            for (int j = 0; j < ZColumns.Length; j++)
            {
                int tmp = ZColumns[j];
                if (row.Values != null && row.Values.Length > tmp)
                {
                    object value = row.Values[tmp].Value;
                    if (!dicTotalCount.ContainsKey(value))
                    {
                        dicTotalCount.Add(value, value);
                    }
                }
            }
            return dicTotalCount.Keys.Count;
        }

        /// <summary>
        /// Collects the Z cells whose Value text parses as a decimal. Non-numeric cells and
        /// positions past the end of the row are left out, so the list can be shorter than
        /// ZColumns, or empty.
        /// </summary>
        private static List<Decimal> GetTotalColumnValue(ChartGridRow row, int[] ZColumns)
        {
            List<Decimal> total = new List<Decimal>();
            for (int j = 0; j < ZColumns.Length; j++)
            {
                int tmp = ZColumns[j];
                if (row.Values != null && row.Values.Length > tmp)
                {
                    Decimal num = new Decimal();
                    if (Decimal.TryParse(row.Values[tmp].Value.ToString(), out num))
                    {
                        total.Add(num);
                    }
                }
            }
            return total;
        }
        /// <summary>
        /// Produces the total-row cell for one grid column as a pair of raw value and display text.
        /// Cross-total columns read either rowTotal or the already-built rows. Other columns
        /// evaluate each entry of a matching Expression total, one line per entry, with lines
        /// joined by &lt;br/&gt;. While doing so, Z columns add each line's raw value to rowTotal
        /// under its line number and FixValue. The cross-total branch with GridCaption "0"
        /// therefore sees only what earlier calls put into the same dictionary.
        /// </summary>
        private static KeyValuePair<object, string> GetTotalDisPlayValue(ChartGridColumn col, Dictionary<int, Dictionary<string, List<object>>> rowTotal, int columnIndex, List<ChartGridRow> Rows, List<ChartGridColumn> Columns, ChartTotalRowStructure totalRow, DataTable table, string SelectYCaption, string languageCode)
        {
            if (col.TotalColumn)
            {
                ChartTotalRowColumnStructure totalColumn = totalRow.TotalColumns.FirstOrDefault(m => m.TotalType == ChartTotalType.CrossTotal);
                if (totalColumn != null && totalColumn.TotalStructure != null && !string.IsNullOrEmpty(totalColumn.TotalStructure[0].Expression))
                {
                    if (totalColumn.GridCaption == "0")
                    {
                        StringBuilder total = new StringBuilder();
                        foreach (var key in rowTotal.Keys)
                        {
                            Decimal num = new Decimal();
                            string strTotal = "";
                            var dicFixValue = rowTotal[key];
                            foreach (var fixValue in dicFixValue.Keys)
                            {
                                foreach (var value in dicFixValue[fixValue])
                                {
                                    var tmpValue = FICUtility.ConvertToDecimal(value, Decimal.Zero);
                                    num = num + tmpValue;
                                }
                                strTotal = string.Format("{0}{1}", fixValue, DataFormat.FormatSingleValue(col.Format, num, languageCode));
                            }
                            if (total.Length > 0)
                            {
                                total.Append("<br/>");
                            }
                            total.Append(strTotal);
                        }
                        return new KeyValuePair<object, string>(0, total.ToString());
                    }
                    else
                    {
                        Decimal total = 0;
                        foreach (var item in Rows)
                        {
                            Decimal decTmp = 0;
                            // Otherwise the column's already formatted DisplayValue in each row is
                            // parsed and summed. Text that does not parse, such as a value with a
                            // currency sign, adds 0.
                            Decimal.TryParse(item.Values[columnIndex].DisplayValue, out decTmp);
                            total = total + decTmp;
                        }
                        string value = string.Format("{0}{1}", totalColumn.TotalStructure[0].FixValue, DataFormat.FormatSingleValue(col.Format, total, languageCode));
                        return new KeyValuePair<object, string>(total, value);
                    }
                }
                else
                {
                    return new KeyValuePair<object, string>(null, string.Empty);
                }
            }
            StringBuilder totalExpression = new StringBuilder();
            // The expression total is looked up first by the column's Caption, then by its
            // KeyCaption, and finally by the selected Y caption.
            ChartTotalRowColumnStructure totalExpressionColumn = totalRow.TotalColumns.FirstOrDefault(m => m.GridCaption == col.Caption && m.TotalType == ChartTotalType.Expression);
            if (totalExpressionColumn == null && !string.IsNullOrEmpty(col.KeyCaption))
            {
                totalExpressionColumn = totalRow.TotalColumns.FirstOrDefault(m => m.GridCaption == col.KeyCaption && m.TotalType == ChartTotalType.Expression);
            }
            if (totalExpressionColumn == null && !string.IsNullOrEmpty(SelectYCaption))
            {
                totalExpressionColumn = totalRow.TotalColumns.FirstOrDefault(m => m.GridCaption == SelectYCaption && m.TotalType == ChartTotalType.Expression);
            }
            object totalExpressionValue = null;
            if (totalExpressionColumn != null && totalExpressionColumn.TotalStructure != null)
            {
                int tmpCount = 0;
                foreach (ChartTotalRowColumnObject fixValue in totalExpressionColumn.TotalStructure)
                {
                    // A positive ClockFormat replaces the normal format with an "@CLOCK@" marker
                    // followed by its number. GetExpressValue may also replace the format, for
                    // example with "{0}" for a count.
                    string format = col.ClockFormat > 0 ? "@CLOCK@" + col.ClockFormat.ToString() : col.Format;
                    totalExpressionValue = null;
                    object value = GetExpressValue(col.ExpressionFieldName, format, Columns, fixValue.Expression, table, out format);
                    // A null result shows as an empty string. A "NaN" result from a failed
                    // evaluation is shown as is, and totalExpressionValue stays null for that
                    // line.
                    if (value == null)
                    {
                        value = string.Empty;
                    }
                    else if (!(value as string == "NaN"))
                    {
                        totalExpressionValue = value;
                        value = DataFormat.FormatSingleValue(format, value, languageCode);
                    }
                    // tmpCount is the line number within this total: 0 for the first entry and one
                    // more for each following entry. The cross-total branch groups values by this
                    // number.
                    if (totalExpression.Length > 0)
                    {
                        tmpCount++;
                        if (col.Type == ChartXYZFlag.Z)
                        {
                            if (rowTotal.ContainsKey(tmpCount))
                            {
                                if (rowTotal[tmpCount].ContainsKey(fixValue.FixValue))
                                {
                                    rowTotal[tmpCount][fixValue.FixValue].Add(totalExpressionValue);
                                }
                                else
                                {
                                    rowTotal[tmpCount].Add(fixValue.FixValue, new List<object> { totalExpressionValue });
                                }
                            }
                            else
                            {
                                Dictionary<string, List<object>> childDic = new Dictionary<string, List<object>>();
                                childDic.Add(fixValue.FixValue, new List<object> { totalExpressionValue });
                                rowTotal.Add(tmpCount, childDic);
                            }
                        }
                        totalExpression.Append("<br/>");
                    }
                    else
                    {
                        if (col.Type == ChartXYZFlag.Z)
                        {
                            if (rowTotal.ContainsKey(tmpCount))
                            {
                                if (rowTotal[tmpCount].ContainsKey(fixValue.FixValue))
                                {
                                    rowTotal[tmpCount][fixValue.FixValue].Add(totalExpressionValue);
                                }
                                else
                                {
                                    rowTotal[tmpCount].Add(fixValue.FixValue, new List<object> { totalExpressionValue });
                                }
                            }
                            else
                            {
                                Dictionary<string, List<object>> childDic = new Dictionary<string, List<object>>();
                                childDic.Add(fixValue.FixValue, new List<object> { totalExpressionValue });
                                rowTotal.Add(tmpCount, childDic);
                            }
                        }
                    }
                    // Each line is the entry's FixValue prefix followed by its formatted value.
                    totalExpression.Append(string.Format("{0}{1}", fixValue.FixValue, value));

                }
            }

            string totalExpressionTemp = totalExpression.ToString();
            // A total consisting of nothing but "NaN" is blanked. A "NaN" line inside a multi-line
            // total, or after a FixValue prefix, is kept.
            if (totalExpressionTemp.Trim() == "NaN")
            {
                totalExpressionTemp = string.Empty;
            }
            // The raw value returned is the one from the last TotalStructure entry only.
            return new KeyValuePair<object, string>(totalExpressionValue, totalExpressionTemp);

        }
        /// <summary>
        /// Evaluates a total expression against the DataTable, with oformat starting as the given
        /// format. Empty expressions give null. "count()" gives the row count, "countdistinct()"
        /// gives the number of distinct values of field, and any other "x()" becomes "x([field])"
        /// for DataTable.Compute, for example "sum()" becomes "sum([f])". Other expressions have
        /// bracketed captions rewritten to field names before evaluation. Any exception yields the
        /// string "NaN", which GetTotalDisPlayValue checks for.
        /// </summary>
        private static object GetExpressValue(string filed, string format, List<ChartGridColumn> Columns, string expression, DataTable table, out string oformat)
        {
            oformat = format;
            object value;
            try
            {
                if (string.IsNullOrEmpty(expression))
                {
                    return null;
                }
                // The expression is lowercased, so captions are compared in lowercase, while field
                // names are inserted in their own case.
                expression = expression.ToLower();
                if (expression.Contains("count()"))
                {
                    return table.Rows.Count;
                }
                else if (expression.Contains("countdistinct()"))
                {
                    return table.DefaultView.ToTable(true, filed).Rows.Count;
                }
                else if (expression.Contains("()"))
                {
                    expression = string.Format("{0}([{1}])", expression.Replace("()", ""), filed);
                    value = table.Compute(expression, string.Empty);
                    return value == null || value == DBNull.Value ? null : value;
                }
                // For each grid column, every [caption] in the expression is rewritten to
                // [ExpressionFieldName]. Captions are compared after trimming ASCII and full-width
                // spaces. For example, "[sales]/[qty]" with caption "Sales" and field "F1" becomes
                // "[F1]/[qty]".
                foreach (ChartGridColumn col in Columns)
                {
                    string caption = col.Caption.ToLower();
                    Regex re = new Regex(@"(?<=\[).*?(?=\])", RegexOptions.IgnoreCase);
                    Match m = re.Match(expression);
                    while (m != null && m.Success)
                    {
                        int index = m.Index;
                        string value1 = m.Value;
                        value1 = value1.Trim(new char[] { ' ', '　' });
                        if (value1 == caption)
                        {
                            expression = expression.Replace(string.Format("[{0}]", m.Value), string.Format("[{0}]", col.ExpressionFieldName));
                            // m.Index points just past the opening bracket, so after the
                            // replacement the next search starts after the inserted field name.
                            // This keeps the new text from being matched again.
                            index = m.Index + col.ExpressionFieldName.Length;
                        }
                        else
                        {
                            // On a non-matching name, the search skips past the name and its
                            // closing bracket.
                            index = m.Index + m.Value.Length + 1;
                        }
                        if (index >= expression.Length)
                        {
                            m = null;
                        }
                        else
                        {
                            m = re.Match(expression, index);
                        }
                    }

                    string countValue = string.Format("count([{0}])", col.ExpressionFieldName);
                    if (expression == countValue)
                    {
                        // When the whole expression is a single count of this column, the result
                        // is a plain count, so the format becomes "{0}".
                        oformat = "{0}";
                    }
                    // count([field]) is replaced by the literal row count, because Compute would
                    // count the column's non-null values instead.
                    int j = expression.IndexOf(countValue);
                    while (j >= 0)
                    {
                        expression = expression.Remove(j, countValue.Length);
                        expression = expression.Insert(j, table.Rows.Count.ToString());
                        j = expression.IndexOf(countValue);
                    }
                }
                if (expression.Contains("countdistinct("))
                {
                    // The wrapper is stripped to leave just the field name. This assumes the whole
                    // expression is a single countdistinct([field]).
                    string distinctCountFileldName = expression.Replace("countdistinct([", "").Replace("])", "");
                    return table.DefaultView.ToTable(true, distinctCountFileldName).Rows.Count;
                }
                else
                {
                    value = table.Compute(expression, string.Empty);

                    // A null or DBNull result from Compute becomes 0 here, unlike the "x()"
                    // shortcut above, which returns null.
                    value = value == null || value == DBNull.Value ? 0 : value;
                    return value;
                }
            }
            catch (Exception)
            {
                value = "NaN";
            }
            return value;
        }

        /// <summary>
        /// Builds one display cell per keyValueIndexs entry. Key is the column read for the raw
        /// value and unit conversion. Value is the column formatted for display when it differs
        /// from Key. Formats and TimeZones are read by entry position i, so they must have at least
        /// as many items as keyValueIndexs, in the same order.
        /// </summary>
        private static DisplayData[] initGridValues(DataRow dataRow, List<string> Formats, List<string> TimeZones, List<KeyValuePair<int, int>> keyValueIndexs, List<Tuple<int, int, int, int, List<ChartDynamicYColor>>> TargetColors, bool isList, List<Tuple<int, ChartY, DBDataType>> yIndexs, Dictionary<Zenlanix.Standard.Units.MeasureCategory, int> sysUnits, string languageCode)
        {
            List<DisplayData> gridValues = new List<DisplayData>();
            string color = string.Empty;
            if (isList)
            {
                // In list mode a single color is worked out for the whole row and given to every
                // cell.
                color = GetListTargetColor(dataRow, TargetColors);
            }
            int i = 0;
            foreach (var index in keyValueIndexs)
            {
                DisplayData disObj = new DisplayData { Value = dataRow.ItemArray[index.Key] };
                // Only columns that appear in yIndexs go through unit conversion and can get
                // per-column color settings.
                var yIndex = yIndexs.FirstOrDefault(yi => yi.Item1 == index.Key);
                //檢查是否有對應ysss = null的情況 
                if (yIndex != null)
                    disObj.Value = ConvertUnit(disObj.Value, yIndex.Item3, sysUnits, yIndex.Item2.MeasureCategory, yIndex.Item2.OriginalUnit, yIndex.Item2.DestinationUnit);

                // The converted value is formatted only when the cell shows its own column. A
                // non-empty time zone makes the formatter treat the value as DateTime.
                disObj.DisplayValue = DataFormat.FormartGridCellObject(Formats[i], index.Key == index.Value ? disObj.Value : dataRow.ItemArray[index.Value], languageCode, TimeZones[i],
                                                               string.IsNullOrEmpty(TimeZones[i]) ? DBDataType.String : DBDataType.DateTime);
                if (isList)
                {
                    disObj.Color = color;
                }
                else
                {
                    disObj.Color = GetGridTargetColor(index.Key, dataRow, TargetColors);
                }

                // Column color settings are a fallback used only when no target color applies.
                if (string.IsNullOrEmpty(disObj.Color) && yIndex != null)
                {
                    disObj.Color = GetListGridColumnColor(index.Key, dataRow, yIndex.Item1, yIndex.Item2.Unit, yIndex.Item2.ColorSettings);
                }
                gridValues.Add(disObj);
                i++;
            }
            return gridValues.ToArray();
        }

        /// <summary>
        /// Uses only the first target tuple. Item1 and Item2 are the DataRow positions of the
        /// compared value and the display value, and Item5, Item3 and Item4 are passed through to
        /// GetTargetColor. An empty list gives no color.
        /// </summary>
        private static string GetListTargetColor(DataRow dataRow, List<Tuple<int, int, int, int, List<ChartDynamicYColor>>> TargetColors)
        {
            if (TargetColors != null && TargetColors.Count > 0)
            {
                var target = TargetColors[0];//only one, for list
                if (target != null)
                {
                    var fixValue = dataRow.ItemArray[target.Item1].ToString();
                    var displayValue = dataRow.ItemArray[target.Item2].ToString();
                    return GetTargetColor(fixValue, displayValue, target.Item5, target.Item3, target.Item4);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Uses the target tuple whose Item1 equals this cell's column position, so each grid
        /// column can have its own target. Without one, the color is empty.
        /// </summary>
        private static string GetGridTargetColor(int key, DataRow dataRow, List<Tuple<int, int, int, int, List<ChartDynamicYColor>>> TargetColors)
        {
            if (TargetColors != null)
            {
                var target = TargetColors.FirstOrDefault(m => m.Item1 == key);
                if (target != null)
                {
                    var fixValue = dataRow.ItemArray[target.Item1].ToString();
                    var displayValue = dataRow.ItemArray[target.Item2].ToString();
                    return GetTargetColor(fixValue, displayValue, target.Item5, target.Item3, target.Item4);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The color is chosen from the value in the Y column at yIndex, using that Y's unit and
        /// color settings. Null settings give no color.
        /// </summary>
        private static string GetListGridColumnColor(int key, DataRow dataRow, int yIndex, int yUnit, List<ColumnColorSetting> ColumnColors)
        {
            if (ColumnColors != null)
            {
                var fixValue = dataRow.ItemArray[yIndex].ToString();
                return GetColumnColor(fixValue, ColumnColors, yUnit);
            }
            return string.Empty;
        }

        #endregion
    }
}
