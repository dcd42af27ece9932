/*
 * Builds a one-sheet .xlsx package into the caller's stream from a sheet description made of
 * column widths, row heights, a matrix of styled cell values and merge ranges. ConvertData first
 * turns each source cell into an output cell and decides how it is stored: as a shared string, a
 * number, a boolean written as 0 or 1, a date serial, or an inline string. CreateParts then writes
 * the workbook, styles, worksheet and, when needed, shared-string parts. While the sheet data is
 * generated, each cell's font, fill, border and combined format are appended to the stylesheet the
 * first time they are seen. Four per-instance caches, keyed by a text description, map later
 * repeats back to the index already written. Style indices are read from each collection's Count,
 * so the default stylesheet must exist before any cell is generated, and the caches are never
 * cleared.
 */
namespace WeltaVex.Contractor
{
    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Spreadsheet;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    internal class ExcelXlsx
    {
        /// <summary>
        /// Maps the key from GetFontsHashString to the zero-based position of a Font that this
        /// instance appended, so identical fonts are written once.
        /// </summary>
        private Dictionary<string, UInt32Value> _fontIndexCache = new Dictionary<string, UInt32Value>();
        /// <summary>
        /// Maps the fill-colour key from GetFillHashString to the zero-based position of an
        /// appended Fill.
        /// </summary>
        private Dictionary<string, UInt32Value> _fillIndexCache = new Dictionary<string, UInt32Value>();
        /// <summary>
        /// Maps the side-markup key from GetBorderHashString to the zero-based position of an
        /// appended Border.
        /// </summary>
        private Dictionary<string, UInt32Value> _borderIndexCache = new Dictionary<string, UInt32Value>();
        /// <summary>
        /// Maps the combined format key from GetFormatHashString to the zero-based position of an
        /// appended CellFormat, which is the value cells use as StyleIndex.
        /// </summary>
        private Dictionary<string, UInt32Value> _formatIndexCache = new Dictionary<string, UInt32Value>();

        /// <summary>
        /// Disposing the SpreadsheetDocument at the end of the using block is what writes the parts
        /// into ms, so the stream holds a complete package only after this method returns; ms
        /// itself is neither created nor closed here.
        /// </summary>
        public void CreatePackage(MemoryStream ms, COpenXmlExcelSheet edata)
        {
            using (SpreadsheetDocument document = SpreadsheetDocument.Create(ms, SpreadsheetDocumentType.Workbook))
            {
                CExcelSheet excelSheetData = ConvertData(edata);
                CreateParts(document, excelSheetData);
            }
        }

        /// <summary>
        /// Copies widths and row heights as they are, gives every source cell exactly one output
        /// cell with its style objects shared by reference, and collects merge ranges in cell
        /// order. Text values are appended to SharedStrings in the same order they are numbered, so
        /// a shared-string cell's Value is always its position in that list.
        /// </summary>
        private CExcelSheet ConvertData(COpenXmlExcelSheet openXmlData)
        {
            CExcelSheet excelSheetData = new CExcelSheet();

            foreach (var width in openXmlData.WidthList)
            {
                excelSheetData.WidthList.Add(width);
            }

            foreach (var height in openXmlData.RowHeightList)
            {
                excelSheetData.RowHeightList.Add(height.Key, height.Value);
            }

            CExcelCellData cellData = null;
            // Incremented only when a string is added to SharedStrings, which keeps it equal to
            // the list length; for example, the third text cell gets index 2.
            int sharedStringIndex = 0;
            foreach (var openXmlDataRow in openXmlData.DataMatrix)
            {
                List<CExcelCellData> dataRow = new List<CExcelCellData>();

                foreach (var openXmlCell in openXmlDataRow)
                {
                    cellData = new CExcelCellData();

                    // The cell joins the row before its fields are set, so a row keeps one cell
                    // per source cell even when a conversion below fails and is swallowed.
                    dataRow.Add(cellData);

                    // ApplyNumberFormat is set on every cell, while NumberFormatId stays unset
                    // unless one of the text branches below assigns it.
                    cellData.ApplyNumberFormat = true;
                    cellData.CAlignment = openXmlCell.CAlignment;
                    cellData.CBorder = openXmlCell.CBorder;
                    cellData.CFill = openXmlCell.CFill;
                    cellData.CFont = openXmlCell.CFont;

                    cellData.FormatCode = openXmlCell.FormatCode;

                    // 将C#的格式代码，转换成EXCEL能显示的格式代码
                    if (openXmlCell.FormatType == CellFormatType.CSharp)
                    {
                        bool isByMonth = false;

                        // The month pattern must be checked on the original C# code, because the
                        // next statement replaces FormatCode with the converted Excel code.
                        if (openXmlCell.FormatCode != null && openXmlCell.FormatCode.Contains("{0:MMM-yyyy}"))
                        {
                            isByMonth = true;
                        }

                        cellData.FormatCode = ConvertFormat.ConvertFormatFromCSharpToExcel(openXmlCell.FormatCode, openXmlCell.DataType);

                        // For string or integer cells with the month pattern, a non-null value
                        // whose text is not exactly six characters loses its format code and falls
                        // into the shared-string path. For example, 12345 becomes plain text,
                        // while a six-character value keeps the converted code.
                        if (openXmlCell.DataType == CellDataType.String || openXmlCell.DataType == CellDataType.Integer)
                        {
                            if (isByMonth)
                            {
                                if (openXmlCell.Value != null)
                                {
                                    if (openXmlCell.Value.ToString().Length != 6)
                                    {
                                        cellData.FormatCode = "";
                                    }
                                }
                            }
                        }
                    }

                    // 数据写入
                    if (String.IsNullOrEmpty(cellData.FormatCode))
                    {
                        // Cells without a format code, including those cleared above, become
                        // shared strings. Value is the position the text is about to take in
                        // SharedStrings, and a null source value is stored as an empty string.
                        cellData.Value = sharedStringIndex;

                        sharedStringIndex = sharedStringIndex + 1;

                        excelSheetData.SharedStrings.Add(openXmlCell.Value == null ? "" : openXmlCell.Value.ToString());

                        cellData.DataType = CellValues.SharedString;

                        cellData.FormatCode = "";

                        // Format id 49 is the built-in text format, so the content is displayed as
                        // text.
                        cellData.NumberFormatId = 49;
                    }
                    else
                    {
                        // With a format code present, the data type decides what is stored and how
                        // the cell is typed.
                        switch (openXmlCell.DataType)
                        {
                            case CellDataType.Bool:
                                // A null value, "0" or "false" in any letter case maps to 0, and
                                // anything else, such as "1" or "yes", maps to 1. The result is
                                // stored as a number so the format code decides how it is shown;
                                // if an exception occurs, Value and DataType stay unset.
                                try
                                {
                                    int intValue = 0;

                                    if (openXmlCell.Value == null || openXmlCell.Value.ToString() == "0" || String.Equals(openXmlCell.Value.ToString(), "false", StringComparison.OrdinalIgnoreCase))
                                    {
                                        intValue = 0;
                                    }
                                    else
                                    {
                                        intValue = 1;
                                    }

                                    cellData.Value = intValue;
                                    cellData.DataType = CellValues.Number;
                                }
                                catch
                                {
                                }

                                break;
                            // ToOADate turns the parsed date into the serial day number that
                            // spreadsheet dates are stored as, so noon on a day gives a fraction
                            // of .5. If the value cannot be converted, the exception is swallowed
                            // and the cell keeps no value and no DataType.
                            case CellDataType.Date:
                                try
                                {
                                    cellData.Value = Convert.ToDateTime(openXmlCell.Value).ToOADate();
                                    cellData.DataType = CellValues.Number;
                                }
                                catch
                                {
                                }

                                break;

                            // Integer and Float values pass through unchanged. The text that
                            // ToString gives in GenerateCell is written into a cell typed as a
                            // number.
                            case CellDataType.Integer:
                            case CellDataType.Float:
                                cellData.Value = openXmlCell.Value;
                                cellData.DataType = CellValues.Number;
                                break;

                            // Any other data type becomes an inline string with the text format,
                            // and its code is dropped so CreateCellFormat adds no numbering format
                            // for it.
                            default:
                                cellData.Value = openXmlCell.Value == null ? "" : openXmlCell.Value.ToString();
                                cellData.DataType = CellValues.String;
                                cellData.FormatCode = "";
                                cellData.NumberFormatId = 49;
                                break;
                        }
                    }

                    // Merge ranges are taken verbatim from any cell that carries one; if several
                    // cells repeat the same range, every copy is added.
                    if (!String.IsNullOrEmpty(openXmlCell.MergedCellsPosition))
                    {
                        excelSheetData.MergeCellReferenceList.Add(openXmlCell.MergedCellsPosition);
                    }
                }

                // Row order is kept; GenerateSheetData numbers rows from 1 in this order, which is
                // also how RowHeightList keys are matched.
                excelSheetData.DataMatrix.Add(dataRow);
            }

            return excelSheetData;
        }

        /// <summary>
        /// The worksheet part gets rId1 because the Sheet written by GenerateWorkbookPart1Content
        /// points to that id. The styles part is filled with defaults before GenerateSheetData,
        /// because cell generation appends to that stylesheet and reads its counts.
        /// </summary>
        private void CreateParts(SpreadsheetDocument document, CExcelSheet excelSheetData)
        {
            WorkbookPart workbookPart = document.AddWorkbookPart();
            GenerateWorkbookPart1Content(workbookPart);

            WorkbookStylesPart workbookStylesPart = workbookPart.AddNewPart<WorkbookStylesPart>("rId3");
            GenerateWorkbookStylesPart1Content(workbookStylesPart);

            WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>("rId1");
            GenerateWorksheetPart1Content(worksheetPart);

            // Columns must come after the sheet view and format properties already in the
            // worksheet and before SheetData and MergeCells, because the schema fixes this child
            // order; the Append calls must stay in this sequence.
            Columns columns = GenerateColumns(excelSheetData.WidthList);
            worksheetPart.Worksheet.Append(columns);

            SheetData sheetData = GenerateSheetData(workbookStylesPart.Stylesheet, excelSheetData);
            worksheetPart.Worksheet.Append(sheetData);

            if (excelSheetData.MergeCellReferenceList.Count > 0)
            {
                MergeCells mergeCells = GenerateMergeCell(excelSheetData.MergeCellReferenceList);
                worksheetPart.Worksheet.Append(mergeCells);
            }

            // The shared-string part is added only when some cell took the shared-string path;
            // otherwise no cell has the SharedString type.
            if (excelSheetData.SharedStrings.Count > 0)
            {
                SharedStringTablePart sharedStringTablePart = workbookPart.AddNewPart<SharedStringTablePart>("rId4");
                GenerateSharedStringTablePart1Content(sharedStringTablePart, excelSheetData.SharedStrings);
            }
        }

        /// <summary>
        /// 根据列宽的集合生成列
        /// </summary>
        /// <param name="columnProperties"></param>
        private Columns GenerateColumns(List<DoubleValue> columnProperties)
        {
            // Each width becomes one column that covers only its own 1-based position, scaled by
            // widthRate. For example, a width of 300 gives 300 × 0.169333… = 50.8, and an empty
            // list gives an empty Columns element.
            Columns cols = new Columns();
            Column col = null;
            UInt32Value index = (uint)0;
            double widthRate = 0.16933333333333334;

            foreach (var width in columnProperties)
            {
                index = index + 1;
                col = new Column()
                {
                    Min = index,
                    Max = index,
                    Width = width * widthRate,
                    CustomWidth = true,
                    BestFit = true
                };

                cols.Append(col);
            }

            return cols;
        }

        /// <summary>
        /// 生成单元格行
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="cellsInRow"></param>
        /// <param name="styleIndex"></param>
        /// <returns></returns>
        private Row GenerateRow(int rowIndex, List<Cell> cellsInRow, int styleIndex)
        {
            // Negative row numbers yield no row; GenerateSheetData passes numbers starting at 1,
            // so it always gets a row back.
            if (rowIndex < 0)
            {
                return null;
            }

            Row row = new Row()
            {
                RowIndex = (uint)rowIndex
            };

            // A negative styleIndex means the row gets no style of its own; GenerateSheetData
            // always passes -1.
            if (styleIndex >= 0)
            {
                row.StyleIndex = (uint)styleIndex;
            }

            // Spans declares columns 1 through the cell count, so five cells give "1:5". Cells
            // carry no reference here, so each cell's column is its order in the row.
            if (cellsInRow.Count > 0)
            {
                row.Spans = new ListValue<StringValue>()
                {
                    InnerText = "1:" + cellsInRow.Count.ToString()
                };
            }

            foreach (var cell in cellsInRow)
            {
                row.Append(cell);
            }

            return row;
        }

        /// <summary>
        /// Without a stylesheet, the cell is written as an unstyled inline string. Otherwise the
        /// font, fill and border indices are resolved first, because the cell format refers to
        /// them, and the returned format index becomes StyleIndex. The value text is ToString of
        /// the prepared value, so shared-string index 4 is written as "4".
        /// </summary>
        private Cell GenerateCell(Stylesheet styleSheet, CExcelCellData cellData)
        {
            Cell cell = new Cell();
            CellValue cellValue = new CellValue();

            if (styleSheet == null)
            {
                cell.DataType = CellValues.String;
                cellValue.Text = (cellData.Value == null ? "" : cellData.Value.ToString());

                cell.Append(cellValue);

                return cell;
            }

            UInt32Value fontIndex = CreateFonts(styleSheet, cellData.CFont);
            UInt32Value fillIndex = CreateFills(styleSheet, cellData.CFill);
            UInt32Value borderIndex = CreateBorders(styleSheet, cellData.CBorder);

            cell.StyleIndex = CreateCellFormat(styleSheet, fontIndex, fillIndex, borderIndex, cellData);

            // A cell whose bool or date conversion failed has no DataType, so it is written
            // without a type attribute and its empty value is read as a number.
            if (cellData.DataType != null && cellData.DataType.HasValue)
            {
                cell.DataType = cellData.DataType;
            }

            cellValue.Text = (cellData.Value == null ? "" : cellData.Value.ToString());

            cell.Append(cellValue);

            return cell;
        }

        /// <summary>
        /// The key has one line per property: the name (an empty line when unset), the size if set,
        /// the foreground colour as an ARGB integer, and the bold flag if set. Bold false and bold
        /// unset give different keys even though CreateFonts writes the same font for both.
        /// </summary>
        private string GetFontsHashString(CellFont cellFont)
        {
            StringBuilder valueBuilder = new StringBuilder();

            if (cellFont != null)
            {
                valueBuilder.AppendLine(String.IsNullOrEmpty(cellFont.FontName) ? "" : cellFont.FontName);

                if (cellFont.FontSize != null && cellFont.FontSize.HasValue)
                {
                    valueBuilder.AppendLine(cellFont.FontSize.Value.ToString());
                }

                var colorV = cellFont.ForeColor;
                valueBuilder.AppendLine(cellFont.ForeColor.ToArgb().ToString());

                if (cellFont.IsBold != null && cellFont.IsBold.HasValue)
                {
                    valueBuilder.AppendLine(cellFont.IsBold.Value.ToString());
                }
            }

            return GetHashString(valueBuilder.ToString());
        }

        /// <summary>
        /// Only the fill colour as an ARGB integer forms the key, so fills with the same colour
        /// share one stylesheet entry.
        /// </summary>
        private string GetFillHashString(CellFill fill)
        {
            StringBuilder valueBuilder = new StringBuilder();

            if (fill != null)
            {
                var colorV = fill.FillColor;
                valueBuilder.AppendLine(fill.FillColor.ToArgb().ToString());
            }

            return GetHashString(valueBuilder.ToString());
        }

        private string GetBorderHashString(CellBorder border)
        {
            StringBuilder valueBuilder = new StringBuilder();

            // Records each present side together with its full markup, including style and
            // color, so only borders with identical sides share one key and one stylesheet entry.
            if (border != null)
            {
                if (border.LeftBorder != null) valueBuilder.AppendLine("left" + border.LeftBorder.OuterXml);
                if (border.RightBorder != null) valueBuilder.AppendLine("right" + border.RightBorder.OuterXml);
                if (border.TopBorder != null) valueBuilder.AppendLine("top" + border.TopBorder.OuterXml);
                if (border.BottomBorder != null) valueBuilder.AppendLine("bottom" + border.BottomBorder.OuterXml);
                if (border.DialogalBorder != null) valueBuilder.AppendLine("dialogal" + border.DialogalBorder.OuterXml);
            }

            return GetHashString(valueBuilder.ToString());
        }

        /// <summary>
        /// The key lists each set attribute of the pending format in a fixed order (font, fill and
        /// border ids with their apply flags, number format, alignment), followed by the format
        /// code. Because the font, fill and border ids are already deduplicated indices, cells
        /// whose resolved styles, alignment and code match produce the same key.
        /// </summary>
        private string GetFormatHashString(CellFormat cellFormat, string formateCode)
        {
            StringBuilder valueBuilder = new StringBuilder();

            if (cellFormat != null)
            {
                if (cellFormat.FontId != null && cellFormat.FontId.HasValue) valueBuilder.AppendLine(cellFormat.FontId.Value.ToString());
                if (cellFormat.ApplyFont != null && cellFormat.ApplyFont.HasValue) valueBuilder.AppendLine(cellFormat.ApplyFont.Value.ToString());
                if (cellFormat.FillId != null && cellFormat.FillId.HasValue) valueBuilder.AppendLine(cellFormat.FillId.Value.ToString());
                if (cellFormat.ApplyFill != null && cellFormat.ApplyFill.HasValue) valueBuilder.AppendLine(cellFormat.ApplyFill.Value.ToString());
                if (cellFormat.BorderId != null && cellFormat.BorderId.HasValue) valueBuilder.AppendLine(cellFormat.BorderId.Value.ToString());
                if (cellFormat.ApplyBorder != null && cellFormat.ApplyBorder.HasValue) valueBuilder.AppendLine(cellFormat.ApplyBorder.Value.ToString());
                if (cellFormat.ApplyNumberFormat != null && cellFormat.ApplyNumberFormat.HasValue) valueBuilder.AppendLine(cellFormat.ApplyNumberFormat.Value.ToString());
                if (cellFormat.NumberFormatId != null && cellFormat.NumberFormatId.HasValue) valueBuilder.AppendLine(cellFormat.NumberFormatId.Value.ToString());
                if (cellFormat.Alignment != null)
                {
                    if (cellFormat.Alignment.Horizontal != null && cellFormat.Alignment.Horizontal.HasValue) valueBuilder.AppendLine(cellFormat.Alignment.Horizontal.Value.ToString());
                    if (cellFormat.Alignment.Vertical != null && cellFormat.Alignment.Vertical.HasValue) valueBuilder.AppendLine(cellFormat.Alignment.Vertical.Value.ToString());
                    if (cellFormat.ApplyAlignment != null && cellFormat.ApplyAlignment.HasValue) valueBuilder.AppendLine(cellFormat.ApplyAlignment.Value.ToString());
                }
            }

            valueBuilder.AppendLine(formateCode);

            return GetHashString(valueBuilder.ToString());
        }

        /// <summary>
        /// The input is returned unchanged, so every cache key is the full descriptive text rather
        /// than a digest.
        /// </summary>
        private string GetHashString(string str)
        {
            return str;
        }

        /// <summary>
        /// Converts the specified byte array to a string of hexadecimal characters.
        /// </summary>
        /// <param name="buffer">The byte array to convert.</param>
        /// <returns>The converted byte array.</returns>
        private static string ToHex(byte[] buffer)
        {
            // Check for null input.
            if (buffer == null) return string.Empty;

            // Create a new string builder.
            StringBuilder hex = new StringBuilder();

            // Convert each byte to the hexadecimal form "X2".
            foreach (byte num in buffer)
            {
                // Each byte gives two uppercase hex digits, so the bytes 0x0A and 0xFF give
                // "0AFF".
                hex.Append(string.Format("{0:X2}", num));
            }

            // Return the result.
            return hex.ToString();
        }

        /// <summary>
        /// Rows are numbered from 1 in DataMatrix order, and cells are generated left to right.
        /// Style entries are therefore appended to the stylesheet in order of first appearance,
        /// scanning top to bottom.
        /// </summary>
        private SheetData GenerateSheetData(Stylesheet styleSheet, CExcelSheet data)
        {
            SheetData sheetData = new SheetData();
            Row row = null;
            Cell cell = null;
            List<Cell> cellInRows = null;

            int rowIndex = 0;

            foreach (List<CExcelCellData> dataRow in data.DataMatrix)
            {
                rowIndex = rowIndex + 1;

                cellInRows = new List<Cell>();

                foreach (var data1 in dataRow)
                {
                    cell = GenerateCell(styleSheet, data1);
                    cellInRows.Add(cell);
                }

                row = GenerateRow(rowIndex, cellInRows, -1);

                // Heights are looked up by the 1-based row number; for example, a key of 1 sets
                // the first row's height and marks it as custom.
                if (data.RowHeightList.ContainsKey(rowIndex))
                {
                    row.CustomHeight = new BooleanValue(true);
                    row.Height = new DoubleValue(data.RowHeightList[rowIndex]);
                }

                sheetData.Append(row);
            }

            return sheetData;
        }

        /// <summary>
        /// A missing stylesheet or font gives index 0, the 11pt default font. On a cache hit the
        /// earlier index is returned; on a miss a new Font is built and appended once.
        /// </summary>
        private UInt32Value CreateFonts(Stylesheet styleSheet, CellFont cellFont)
        {
            if (styleSheet == null || cellFont == null)
            {
                return 0;
            }

            string fontHash = GetFontsHashString(cellFont);

            UInt32Value index = 0;

            if (_fontIndexCache.TryGetValue(fontHash, out index))
            {
                return index;
            }

            Font font = new Font();

            if (!String.IsNullOrEmpty(cellFont.FontName))
            {
                FontName fontName = new FontName()
                {
                    Val = cellFont.FontName
                };

                font.Append(fontName);
            }

            if (cellFont.FontSize != null && cellFont.FontSize.HasValue)
            {
                FontSize fontSize = new FontSize()
                {
                    Val = cellFont.FontSize.Value
                };

                font.Append(fontSize);
            }

            // Bold is added only when IsBold is true; false and unset both produce a font without
            // it.
            if (cellFont.IsBold != null && cellFont.IsBold.Value)
            {
                Bold bold = new Bold();
                font.Append(bold);
            }

            var colorV = cellFont.ForeColor;
            Color color = new Color();
            color.Rgb = new HexBinaryValue();
            // The colour is written as the text ColorTranslator.ToHtml returns, with '#' removed;
            // for example, red 255,0,0 gives FF0000.
            color.Rgb.Value = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(cellFont.ForeColor.A, cellFont.ForeColor.R, cellFont.ForeColor.G, cellFont.ForeColor.B)).Replace("#", "");
            font.Append(color);


            FontFamilyNumbering fontFamilyNumbering = new FontFamilyNumbering()
            {
                Val = 2
            };
            font.Append(fontFamilyNumbering);

            FontCharSet fontCharSet = new FontCharSet()
            {
                Val = 134
            };
            font.Append(fontCharSet);

            FontScheme fontSchme = new FontScheme()
            {
                Val = FontSchemeValues.Minor
            };
            font.Append(fontSchme);

            // set StyleSheet Fonts add fontWork
            if (styleSheet.Fonts == null)
            {
                styleSheet.Fonts = new Fonts();
            }

            styleSheet.Fonts.Append(font);

            // The new index is Count read before the increment, which relies on Count equalling
            // the number of fonts already present. The default stylesheet starts at 2, so the
            // first custom font gets index 2 and the next gets 3.
            index = styleSheet.Fonts.Count;

            _fontIndexCache.Add(fontHash, index);

            styleSheet.Fonts.Count++;

            return index;
        }

        /// <summary>
        /// Works like CreateFonts: a null stylesheet or fill gives 0. Otherwise a solid fill in the
        /// cell's colour is added once per distinct colour.
        /// </summary>
        private UInt32Value CreateFills(Stylesheet styleSheet, CellFill cellFill)
        {
            if (styleSheet == null || cellFill == null)
            {
                return 0;
            }

            string fillHash = GetFillHashString(cellFill);

            UInt32Value index = 0;

            if (_fillIndexCache.TryGetValue(fillHash, out index))
            {
                return index;
            }

            PatternFill patternFill = new PatternFill();

            if (cellFill != null)
            {
                var colorV = cellFill.FillColor;
                patternFill.Append(new ForegroundColor() { Rgb = new HexBinaryValue() { Value = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(cellFill.FillColor.A, cellFill.FillColor.R, cellFill.FillColor.G, cellFill.FillColor.B)).Replace("#", "") } });
                patternFill.PatternType = PatternValues.Solid;
            }
            else
            {
                patternFill.PatternType = PatternValues.None;
            }

            // set StyleSheet Fills add fontWork
            if (styleSheet.Fills == null)
            {
                styleSheet.Fills = new Fills();
            }

            styleSheet.Fills.Append(new Fill(patternFill));

            // The defaults hold the none and gray125 fills at positions 0 and 1 with Count 2, so
            // the first custom fill gets index 2.
            index = styleSheet.Fills.Count;

            _fillIndexCache.Add(fillHash, index);

            styleSheet.Fills.Count++;

            return index;
        }

        /// <summary>
        /// A null stylesheet or border gives 0, the empty default border. Otherwise a Border
        /// holding the given sides is added once per distinct side markup.
        /// </summary>
        private UInt32Value CreateBorders(Stylesheet styleSheet, CellBorder cellBorder)
        {
            if (styleSheet == null || cellBorder == null)
            {
                return 0;
            }

            string borderHash = GetBorderHashString(cellBorder);
            UInt32Value index = 0;

            if (_borderIndexCache.TryGetValue(borderHash, out index))
            {
                return index;
            }

            Border border = new Border();

            if (cellBorder == null) return 0;
            // The side elements are appended themselves, not copies, so they move under the new
            // Border. The cache's early return is what keeps a second cell with the same sides
            // from appending them again.
            if (cellBorder.LeftBorder != null) border.Append(cellBorder.LeftBorder);
            if (cellBorder.RightBorder != null) border.Append(cellBorder.RightBorder);
            if (cellBorder.TopBorder != null) border.Append(cellBorder.TopBorder);
            if (cellBorder.BottomBorder != null) border.Append(cellBorder.BottomBorder);
            if (cellBorder.DialogalBorder != null) border.Append(cellBorder.DialogalBorder);

            // set StyleSheet Borders add borderWork
            if (styleSheet.Borders == null)
            {
                styleSheet.Borders = new Borders();
            }

            styleSheet.Borders.Append(border);

            // The default stylesheet holds one empty border with Count 1, so the first custom
            // border gets index 1.
            index = styleSheet.Borders.Count;

            _borderIndexCache.Add(borderHash, index);

            styleSheet.Borders.Count++;

            return index;
        }

        /// <summary>
        /// Builds a format with font, fill and border applied, even when their index is 0, along
        /// with the cell's number settings and any alignment, then deduplicates it by key. The key
        /// is computed before the numbering format id is assigned, so it uses the cell's own
        /// NumberFormatId (49 or unset) plus the format code text.
        /// </summary>
        private UInt32Value CreateCellFormat(Stylesheet styleSheet, UInt32Value fontIndex, UInt32Value fillIndex, UInt32Value borderIndex, CExcelCellData cellData)
        {
            if (styleSheet == null)
            {
                return 0;
            }

            CellFormat cellFormat = new CellFormat();

            if (fontIndex == null) fontIndex = 0;
            cellFormat.FontId = fontIndex;
            cellFormat.ApplyFont = BooleanValue.FromBoolean(true);

            if (fillIndex == null) fillIndex = 0;
            cellFormat.FillId = fillIndex;
            cellFormat.ApplyFill = BooleanValue.FromBoolean(true);

            if (borderIndex == null) borderIndex = 0;
            cellFormat.BorderId = borderIndex;
            cellFormat.ApplyBorder = BooleanValue.FromBoolean(true);

            cellFormat.ApplyNumberFormat = cellData.ApplyNumberFormat;
            cellFormat.NumberFormatId = cellData.NumberFormatId;

            if (cellData.CAlignment != null)
            {
                // The cell's Align element itself is placed under this new format.
                cellFormat.Append(cellData.CAlignment.Align);
                cellFormat.ApplyAlignment = BooleanValue.FromBoolean(true);
            }

            string formatHash = GetFormatHashString(cellFormat, cellData.FormatCode);

            UInt32Value index = 0;

            if (_formatIndexCache.TryGetValue(formatHash, out index))
            {
                return index;
            }

            // 数据格式格式化
            if (!String.IsNullOrEmpty(cellData.FormatCode) && cellData.FormatCode.HasValue)
            {
                // On a cache miss with a non-empty code, a new numbering format is created and its
                // id replaces the NumberFormatId used in the key.
                cellFormat.NumberFormatId = CreateFormatId(cellData.FormatCode, styleSheet.NumberingFormats);
            }

            // set StyleSheet CellFormat add cellFormatWork
            styleSheet.CellFormats.Append(cellFormat);

            // The default stylesheet holds one cell format with Count 1, so the first custom
            // format gets index 1.
            index = styleSheet.CellFormats.Count;

            _formatIndexCache.Add(formatHash, index);

            styleSheet.CellFormats.Count++;

            return index;
        }

        /// <summary>
        /// A blank NumberingFormat is appended before the id search, so the search skips it because
        /// it has no id yet. With no custom formats the new id is 176; otherwise it is the largest
        /// existing id plus one, so 176 and 177 present gives 178.
        /// </summary>
        private UInt32Value CreateFormatId(string formatCode, NumberingFormats numberingFormats)
        {
            NumberingFormat numberingFormat = numberingFormats.AppendChild<NumberingFormat>(new NumberingFormat());
            numberingFormats.Count++;

            numberingFormat.FormatCode = formatCode;
            numberingFormat.NumberFormatId = GetMaxFormatId(numberingFormats);

            if (numberingFormat.NumberFormatId == 0)
            {
                numberingFormat.NumberFormatId = 176;
            }
            else
            {
                numberingFormat.NumberFormatId = numberingFormat.NumberFormatId + 1;
            }

            return numberingFormat.NumberFormatId;
        }

        /// <summary>
        /// Every child is cast to NumberingFormat, which holds because only NumberingFormat
        /// elements are added to this collection.
        /// </summary>
        private UInt32Value GetMaxFormatId(NumberingFormats numberingFormats)
        {
            UInt32Value maxFormatId = 0;
            NumberingFormat numberingFormat;

            foreach (var element in numberingFormats.ChildElements)
            {
                numberingFormat = (NumberingFormat)element;

                if (numberingFormat.NumberFormatId != null && numberingFormat.NumberFormatId.HasValue && numberingFormat.NumberFormatId > maxFormatId)
                    maxFormatId = numberingFormat.NumberFormatId;
            }

            return maxFormatId;
        }

        // Generates content of workbookPart1.
        private void GenerateWorkbookPart1Content(WorkbookPart workbookPart1)
        {
            // push xml data
            var workBook = new Workbook();
            // Declares one sheet, Sheet1, linked through rId1, with fixed version, view window and
            // calculation values.
            workBook.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");

            FileVersion fileVersion = new FileVersion()
            {
                ApplicationName = "xl",
                LastEdited = "4",
                LowestEdited = "4",
                BuildVersion = "4505"
            };

            WorkbookProperties workbookProperties1 = new WorkbookProperties()
            {
                DefaultThemeVersion = (UInt32Value)124226U
            };

            BookViews bookViews = new BookViews();
            WorkbookView workbookView = new WorkbookView()
            {
                XWindow = 120,
                YWindow = 120,
                WindowWidth = (UInt32Value)21495U,
                WindowHeight = (UInt32Value)9570U
            };

            bookViews.Append(workbookView);

            Sheets sheets1 = new Sheets();
            // Id must equal the relationship id CreateParts gives the worksheet part, or the sheet
            // cannot be located.
            Sheet sheet1 = new Sheet()
            {
                Name = "Sheet1",
                SheetId = (UInt32Value)1U,
                Id = "rId1"
            };

            sheets1.Append(sheet1);

            CalculationProperties calculationProperties1 = new CalculationProperties()
            {
                CalculationId = (UInt32Value)125725U
            };

            FileRecoveryProperties fileRecoveryProperties1 = new FileRecoveryProperties()
            {
                RepairLoad = true
            };

            workBook.Append(fileVersion);
            workBook.Append(workbookProperties1);
            workBook.Append(bookViews);
            workBook.Append(sheets1);
            workBook.Append(calculationProperties1);
            workBook.Append(fileRecoveryProperties1);

            workbookPart1.Workbook = workBook;
        }

        // Generates content of worksheetPart1.
        private void GenerateWorksheetPart1Content(WorksheetPart worksheetPart1)
        {

            // Creates one selected view with A1 active and a custom default row height of 18;
            // CreateParts later appends Columns, SheetData and MergeCells after these elements.
            Worksheet worksheet1 = new Worksheet();
            worksheet1.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");

            SheetViews sheetViews1 = new SheetViews();

            SheetView sheetView1 = new SheetView()
            {
                TabSelected = true,
                WorkbookViewId = (UInt32Value)0U
            };

            Selection selection1 = new Selection()
            {
                ActiveCell = "A1",
                SequenceOfReferences = new ListValue<StringValue>()
                {
                    InnerText = "A1"
                }
            };

            sheetView1.Append(selection1);
            sheetViews1.Append(sheetView1);
            worksheet1.Append(sheetViews1);

            SheetFormatProperties sheetFormatProperties1 = new SheetFormatProperties()
            {
                DefaultRowHeight = 18D,
                CustomHeight = true
            };


            worksheet1.Append(sheetFormatProperties1);

            worksheetPart1.Worksheet = worksheet1;
        }

        // Generates content of workbookStylesPart1.
        private void GenerateWorkbookStylesPart1Content(WorkbookStylesPart workbookStylesPart1)
        {
            // Sets up the base entries: two fonts (index 0 at 11pt with a theme colour, index 1 at
            // 9pt), the none and gray125 fills, one border with empty sides, no numbering formats,
            // and one default cell format that points at index 0 everywhere. Each Count is set to
            // match its children, because the Create methods derive new indices from these counts.
            Stylesheet stylesheet1 = new Stylesheet();

            Fonts fonts = new Fonts()
            {
                Count = 2
            };

            Font font1 = new Font();

            FontSize fontSize1 = new FontSize()
            {
                Val = 11D
            };

            Color color1 = new Color()
            {
                Theme = (UInt32Value)1U
            };

            FontName fontName1 = new FontName()
            {
                Val = "宋体"
            };
            FontFamilyNumbering fontFamilyNumbering1 = new FontFamilyNumbering()
            {
                Val = 2
            };
            FontCharSet fontCharSet1 = new FontCharSet()
            {
                Val = 134
            };
            FontScheme fontScheme1 = new FontScheme()
            {
                Val = FontSchemeValues.Minor
            };


            font1.Append(fontSize1);
            font1.Append(color1);
            font1.Append(fontName1);
            font1.Append(fontFamilyNumbering1);
            font1.Append(fontCharSet1);
            font1.Append(fontScheme1);

            Font font2 = new Font();
            FontSize fontSize2 = new FontSize()
            {
                Val = 9D
            };
            FontName fontName2 = new FontName()
            {
                Val = "宋体"
            };
            FontFamilyNumbering fontFamilyNumbering2 = new FontFamilyNumbering()
            {
                Val = 2
            };
            FontCharSet fontCharSet2 = new FontCharSet()
            {
                Val = 134
            };
            FontScheme fontScheme2 = new FontScheme()
            {
                Val = FontSchemeValues.Minor
            };

            font2.Append(fontSize2);
            font2.Append(fontName2);
            font2.Append(fontFamilyNumbering2);
            font2.Append(fontCharSet2);
            font2.Append(fontScheme2);

            fonts.Append(font1);
            fonts.Append(font2);

            Fills fills = new Fills()
            {
                Count = 2
            };

            Fill fill1 = new Fill();
            PatternFill patternFill1 = new PatternFill()
            {
                PatternType = PatternValues.None
            };

            fill1.Append(patternFill1);

            Fill fill2 = new Fill();
            PatternFill patternFill2 = new PatternFill()
            {
                PatternType = PatternValues.Gray125
            };

            fill2.Append(patternFill2);

            fills.Append(fill1);
            fills.Append(fill2);

            Borders borders = new Borders()
            {
                Count = 1
            };


            Border border1 = new Border();
            LeftBorder leftBorder1 = new LeftBorder();
            RightBorder rightBorder1 = new RightBorder();
            TopBorder topBorder1 = new TopBorder();
            BottomBorder bottomBorder1 = new BottomBorder();
            DiagonalBorder diagonalBorder1 = new DiagonalBorder();

            border1.Append(leftBorder1);
            border1.Append(rightBorder1);
            border1.Append(topBorder1);
            border1.Append(bottomBorder1);
            border1.Append(diagonalBorder1);

            borders.Append(border1);

            NumberingFormats numberingFormats1 = new NumberingFormats()
            {
                Count = 0
            };

            CellFormats cellFormats1 = new CellFormats()
            {
                Count = 1
            };

            CellFormat cellFormat1 = cellFormats1.AppendChild<CellFormat>(new CellFormat());
            cellFormat1.NumberFormatId = 0;
            cellFormat1.FontId = 0;
            cellFormat1.BorderId = 0;
            cellFormat1.FillId = 0;

            stylesheet1.Fonts = fonts;
            stylesheet1.Fills = fills;
            stylesheet1.Borders = borders;
            stylesheet1.NumberingFormats = numberingFormats1;
            stylesheet1.CellFormats = cellFormats1;

            workbookStylesPart1.Stylesheet = stylesheet1;
        }

        // Generates content of sharedStringTablePart1.
        private void GenerateSharedStringTablePart1Content(SharedStringTablePart sharedStringTablePart1, List<string> cellValues)
        {
            // Count and UniqueCount are both the list length, and entries are not merged, so
            // repeated text appears once per cell and every index from ConvertData stays valid.
            SharedStringTable sharedStringTable = new SharedStringTable()
            {
                Count = UInt32Value.FromUInt32((uint)cellValues.Count),
                UniqueCount = UInt32Value.FromUInt32((uint)cellValues.Count)
            };

            SharedStringItem sharedStringItem = null;
            Text text = null;

            foreach (var value in cellValues)
            {
                sharedStringItem = new SharedStringItem();
                text = new Text();
                text.Text = value;

                sharedStringItem.Append(text);
                sharedStringTable.Append(sharedStringItem);
            }

            sharedStringTablePart1.SharedStringTable = sharedStringTable;
        }

        /// <summary>
        /// Count is the list length, and each reference string becomes one MergeCell unchanged, so
        /// "A1:C1" merges those three cells.
        /// </summary>
        private MergeCells GenerateMergeCell(List<string> mergeCellReferenceList)
        {
            MergeCells mergedCells = new MergeCells() { Count = UInt32Value.FromUInt32((uint)mergeCellReferenceList.Count) };

            if (mergedCells != null && mergeCellReferenceList != null && mergeCellReferenceList.Count > 0)
            {
                IEnumerable<MergeCell> mergeCells = mergeCellReferenceList.Select(s => new MergeCell() { Reference = new StringValue(s) });

                foreach (MergeCell mc in mergeCells)
                {
                    mergedCells.Append(mc);
                }
            }

            return mergedCells;
        }
    }
}
