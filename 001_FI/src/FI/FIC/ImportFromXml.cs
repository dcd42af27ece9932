/*
 * Turns an Excel 2003 XML Spreadsheet document into string-typed DataTables, one per worksheet
 * that has a Table element with at least one Row. The first Row supplies the column names, widened
 * to the table's ExpandedColumnCount when that is larger, and each later Row becomes a data row.
 * ss:Index attributes on cells move values to the right column, and data rows wider than the
 * header add unnamed columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;

namespace FI.FIC
{
    public class ImportFromXml
    {
        /// <summary>
        /// 从文件中加载数据表
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static DataTable[] LoadFromXml(XDocument doc)
        {
            List<DataTable> results = new List<DataTable>();
            // Element and attribute names, including Index and ExpandedColumnCount, are all looked
            // up in this namespace.
            XNamespace ns = "urn:schemas-microsoft-com:office:spreadsheet";
            foreach (var ws in doc.Descendants(ns + "Worksheet"))
            {
                XElement tableElement = ws.Element(ns + "Table");
                if (tableElement != null)
                {
                    DataTable dtbl = null;
                    foreach (var row in tableElement.Descendants(ns + "Row"))
                    {
                        // Reset for every row, so each row is placed starting from column 0.
                        int columnIndex = 0;
                        if (dtbl == null)
                        {
                            //如果是第一行，读取表头
                            var cells = row.Descendants(ns + "Data");
                            // Counts only cells that hold a Data element. A Cell with no Data adds
                            // no column unless a later ss:Index or the ExpandedColumnCount covers
                            // it.
                            int columnCount = cells.Count();
                            XAttribute columCountAttr = tableElement.Attribute(ns + "ExpandedColumnCount");
                            if (columCountAttr != null && !string.IsNullOrEmpty(columCountAttr.Value))
                            {
                                // int.Parse throws on a non-integer count, and the exception
                                // leaves this method. For example, 2 header cells with
                                // ExpandedColumnCount="5" give 2 named columns and 3 unnamed ones.
                                columnCount = Math.Max(columnCount, int.Parse(columCountAttr.Value));
                            }
                            dtbl = new DataTable();
                            foreach (var header in cells)
                            {
                                // A header Cell's ss:Index skips blank columns, as in data rows.
                                XAttribute headerIndexAttr = header.Parent.Attribute(ns + "Index");
                                int headerIndex;
                                if (headerIndexAttr != null && int.TryParse(headerIndexAttr.Value, out headerIndex))
                                    while (columnIndex < headerIndex - 1) {
                                        dtbl.Columns.Add("", typeof(string));
                                        columnIndex++;
                                    }
                                // Duplicate header texts make Add throw DuplicateNameException,
                                // which is not caught here.
                                dtbl.Columns.Add(header.Value, typeof(string));
                                columnIndex++;
                            }
                            while (columnIndex < columnCount)
                            {
                                dtbl.Columns.Add("", typeof(string));
                                columnIndex++;
                            }
                        }
                        else
                        {
                            //数据行
                            var dtRow = dtbl.NewRow();
                            // Data cells are placed by order, and a Cell's ss:Index moves the position.
                            // Extra cells add new columns, so no data row is ever rejected for
                            // width.
                            foreach (var cell in row.Descendants(ns + "Data"))
                            {
                                XAttribute indexAttr = cell.Parent.Attribute(ns + "Index");
                                int cellIndex;
                                if (indexAttr != null && int.TryParse(indexAttr.Value, out cellIndex) && cellIndex > 0)
                                    columnIndex = cellIndex - 1;
                                while (columnIndex >= dtbl.Columns.Count) {
                                    dtbl.Columns.Add("", typeof(string));
                                }
                                dtRow[columnIndex] = cell.Value;
                                columnIndex++;
                            }
                            dtbl.Rows.Add(dtRow);
                        }
                    }

                    if (dtbl != null)
                    {
                        if (results == null)
                            results = new List<DataTable>();
                        results.Add(dtbl);
                    }
                                        
                }
            }

            return results.ToArray(); ;
        }
    }
}
