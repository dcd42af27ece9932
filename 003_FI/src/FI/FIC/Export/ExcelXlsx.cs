/*
 * Builds a one-sheet .xlsx workbook inside a caller's MemoryStream from a COpenXmlExcelSheet.
 * CreatePackage first converts the input rows into CExcelSheet cells. For each cell it picks
 * either a shared-string text cell or a typed number or string value. CreateParts then writes the
 * workbook, styles, worksheet and shared-string parts. While sheet data is generated, each cell's
 * font, fill, border and format are appended to the single Stylesheet only when an equal one has
 * not been seen before. The four instance caches map key strings to stylesheet indices, so the
 * stylesheet must already hold its defaults and preset counts before the first cell is generated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;



namespace FI.FIC.Export
{
    /// <summary>
    /// The style caches below live as long as the instance, and nothing in the class clears them.
    /// </summary>
    class ExcelXlsx
    {
        /// <summary>
        /// Maps a key from GetFontsHashString to the index the font got in Stylesheet.Fonts. Cells
        /// with the same name, size, color and bold flag therefore share one font entry.
        /// </summary>
        private Dictionary<string, UInt32Value> _fontIndexCache = new Dictionary<string, UInt32Value>();
        /// <summary>
        /// Maps a key from GetFillHashString, which holds only the fill color, to that fill's index
        /// in Stylesheet.Fills.
        /// </summary>
        private Dictionary<string, UInt32Value> _fillIndexCache = new Dictionary<string, UInt32Value>();
        /// <summary>
        /// Maps a key from GetBorderHashString, built from the XML of each border side, to that
        /// border's index in Stylesheet.Borders.
        /// </summary>
        private Dictionary<string, UInt32Value> _borderIndexCache = new Dictionary<string, UInt32Value>();
        /// <summary>
        /// Maps a key from GetFormatHashString to an index in Stylesheet.CellFormats. That index is
        /// what cells receive as their StyleIndex.
        /// </summary>
        private Dictionary<string, UInt32Value> _formatIndexCache = new Dictionary<string, UInt32Value>();
        public ExcelXlsx()
        {

        }


        #region 生成package
        /// <summary>
        /// 生成package
        /// </summary>
        /// <param name="ms">一个内存数据流</param>
        /// <param name="edata">Excel数据</param>
        public void CreatePackage(MemoryStream ms, COpenXmlExcelSheet edata)
        {
            // Disposing the document at the end of the using block saves the parts into ms, so ms
            // holds the finished package only after this method returns.
            using (SpreadsheetDocument speDoc = SpreadsheetDocument.Create(ms, SpreadsheetDocumentType.Workbook))
            {
                // The conversion runs before any part is created because CreateParts needs the
                // complete shared-string list and merge list to decide which parts to add.
                CExcelSheet excelSheetData = ConvertData(edata);
                CreateParts(speDoc,excelSheetData);
            }
        }

        /// <summary>
        /// 把COpenXmlExcelSheet数据转换成CExcelSheet数据
        /// </summary>
        /// <param name="openXmlData"></param>
        /// <returns></returns>
        private CExcelSheet ConvertData(COpenXmlExcelSheet openXmlData)
        {
            CExcelSheet excelSheet = new CExcelSheet();
            foreach (double columnWidth in openXmlData.WidthList)
            {
                excelSheet.WidthList.Add(columnWidth);
            }

            // Heights are copied with their keys unchanged. GenerateSheetData later matches these
            // keys against 1-based row numbers.
            foreach (KeyValuePair<int, double> rowHeight in openXmlData.RowHeightList)
            {
                excelSheet.RowHeightList.Add(rowHeight.Key, rowHeight.Value);
            }

            CExcelCellData cellData = null;

            //共享字符串的引用序号
            int allSharedCount = 0;
            // allSharedCount counts every cell sent to the shared-string table across all rows, so
            // it stays equal to SharedStrings.Count. Each such cell's Value is the index of its
            // own entry, and equal texts get separate entries.
            foreach (List<IOpenXmlExcelStyleAndData> openXmlDataRow in openXmlData.DataMatrix)
            {
                List<CExcelCellData> excelRow = new List<CExcelCellData>();
                foreach (IOpenXmlExcelStyleAndData openXmlCell in openXmlDataRow)
                {
                    // Each input cell yields exactly one output cell at the same position, so
                    // output rows have the same lengths as input rows.
                    cellData = new CExcelCellData();
                    excelRow.Add(cellData);

                    // Every cell gets ApplyNumberFormat true. The value is copied into its
                    // CellFormat and becomes part of the format key.
                    cellData.ApplyNumberFormat = new BooleanValue(true);
                    cellData.CAlignment = openXmlCell.CAlignment;
                    cellData.CBorder = openXmlCell.CBorder;
                    cellData.CFill = openXmlCell.CFill;
                    cellData.CFont = openXmlCell.CFont;
                    // For format types other than CSharp, the format code is kept exactly as
                    // given.
                    cellData.FormatCode = openXmlCell.FormatCode;
                    //获得cellData的格式化字符串
                    if (openXmlCell.FormatType == CellFormatType.CSharp)
                    {
                        bool isDateMonthYear = false;
                        // The month-year check is made on the original C# format string, because
                        // the next step replaces FormatCode with the converted Excel code.
                        if (openXmlCell.FormatCode != null && openXmlCell.FormatCode.Contains("{0:MMM-yyyy}"))
                        {
                            isDateMonthYear = true;
                        }
                        cellData.FormatCode = ConvertFormat.ConvertFormatFromCSharpToExcel(openXmlCell.FormatCode, openXmlCell.DataType);

                        if (openXmlCell.DataType == 0 || openXmlCell.DataType == CellDataType.Integer)
                        {
                            // With a month-year format on a type-0 or Integer value, a value whose
                            // text is not exactly six characters loses its format and falls into
                            // the shared-string branch below. For example, 201503 keeps the
                            // converted format, while 2015 is written as the text "2015".
                            if (isDateMonthYear && openXmlCell.Value != null && openXmlCell.Value.ToString().Length != 6)
                            {
                                cellData.FormatCode = "";
                            }
                        }
                    }

                    //处理cellData的单元格格式和值。因为在Excel中，数字不能存储符号，数字太长可能会自动转为科学计数（包括会计专用）
                    //要根据formatCode来进行值的转换，不带“¥”、“，”等符号的数字要变为数值型单元格，并且不能将formatCode设定为带符号的形式
                    //经Excel测试，在中文系统中和英文系统中所显示的不一样，中文显示中，会计专用格式采用的是yuan符号，即“￥”,而英文中采用的是“$”符号。
                    if (string.IsNullOrEmpty(cellData.FormatCode))
                    {
                        // With no format code the cell becomes a shared-string cell whose Value is
                        // its index in SharedStrings. For example, the third such cell in the
                        // sheet gets 2 and its text is stored at index 2. A null value becomes
                        // empty text.
                        cellData.Value = allSharedCount;
                        allSharedCount ++;
                        //处理SharedStrings
                        excelSheet.SharedStrings.Add(openXmlCell.Value == null ? "" : openXmlCell.Value.ToString());
                        cellData.DataType = CellValues.SharedString;
                        cellData.FormatCode = "";
                        // 49 is the SpreadsheetML built-in text number format. It is written into
                        // the cell's CellFormat and is part of the format key.
                        cellData.NumberFormatId = 49;
                    }
                    else
                    {
                        //Content此处应该有不同的格式化信息
                        switch (openXmlCell.DataType)
                        {
                            // A null value, "0" or "false" in any letter case gives 0; any other
                            // text such as "True" or "yes" gives 1. The catch swallows any
                            // exception, so statements after a throwing line do not run.
                            case CellDataType.Bool:
                                try
                                {
                                    int value = 0;
                                    if (openXmlCell.Value == null || openXmlCell.Value.ToString() == "0" || string.Equals(openXmlCell.Value.ToString(), "false", StringComparison.OrdinalIgnoreCase))
                                    {
                                        value = 0;
                                    }
                                    else
                                    {
                                        value = 1;
                                    }
                                    cellData.Value = value;
                                    cellData.DataType = CellValues.Number;
                                }
                                catch
                                {
                                }
                                break;

                            case CellDataType.Date:
                                try
                                {
                                    // The date is stored as its OLE Automation serial number text;
                                    // for example, 2000-01-01 becomes "36526". If
                                    // Convert.ToDateTime cannot read the value, the catch swallows
                                    // the exception and the cell gets neither a Value nor the
                                    // Number type from this case.
                                    cellData.Value = Convert.ToDateTime(openXmlCell.Value).ToOADate().ToString();
                                    cellData.DataType = CellValues.Number;
                                }
                                catch
                                {
                                }
                                break;

                            case CellDataType.Float:
                            case CellDataType.Integer:

                                // Numeric values are passed on as the same object and turned into
                                // text with ToString only when the cell is written.
                                cellData.Value = openXmlCell.Value;
                                cellData.DataType = CellValues.Number;
                                break;

                            default:
                                // Any other data type is written as String-typed text with the
                                // text format 49. The format code is dropped, so no custom
                                // numbering format is created for it.
                                cellData.Value = openXmlCell.Value == null ? "" : openXmlCell.Value.ToString();
                                cellData.DataType = CellValues.String;
                                cellData.FormatCode = "";
                                cellData.NumberFormatId = 49;
                                break;
                        }
                        
                    }

                    //合并单元格引用处理
                    if (!string.IsNullOrEmpty(openXmlCell.MergedCellsPosition))
                    {
                        // Merge ranges are collected in row-major order from whichever cells carry
                        // one. Duplicate references are kept.
                        excelSheet.MergeCellReferenceList.Add(openXmlCell.MergedCellsPosition);
                    }
                }
                // A row is added even when the input row is empty, so row numbering in
                // GenerateSheetData stays aligned with DataMatrix positions.
                excelSheet.DataMatrix.Add(excelRow);
            }
            return excelSheet;
        }


        /// <summary>
        /// 创建SpreadsheetDocument的各个部件
        /// </summary>
        /// <param name="document"></param>
        private void CreateParts(SpreadsheetDocument document,CExcelSheet excelSheetData)
        {
            //Workbook
            WorkbookPart workbookPart = document.AddWorkbookPart();
            // The workbook's single Sheet refers to relationship "rId1", so the worksheet part
            // below must be added with that same id.
            GenerateWorkbookPart1Content(workbookPart);

            //WorkbookStylesPart
            WorkbookStylesPart workbookStylesPart = workbookPart.AddNewPart<WorkbookStylesPart>("rId3");
            // The default styles must exist before any cell is generated, because
            // GenerateSheetData appends new fonts, fills, borders and formats to this Stylesheet
            // and reads their counts as the next indices.
            GenerateWorkbookStylesPart1Content(workbookStylesPart);

            //WorksheetPart
            WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>("rId1");            
            // The worksheet starts with sheetViews and sheetFormatPr, and the appends below add
            // cols, sheetData and mergeCells after them. This matches the element order the
            // worksheet schema requires.
            GenerateWorksheetPart1Content(worksheetPart);
            //列宽
            Columns columns = GenerateColumns(excelSheetData.WidthList);
            worksheetPart.Worksheet.Append(columns);
            //数据
            SheetData sheetData =  GenerateSheetData(workbookStylesPart.Stylesheet,excelSheetData);
            worksheetPart.Worksheet.Append(sheetData);
            //合并单元格
            if (excelSheetData.MergeCellReferenceList.Count > 0)
            {
                // The mergeCells element is written only when at least one range was collected.
                MergeCells mergeCells = GenerateMergeCell(excelSheetData.MergeCellReferenceList);
                worksheetPart.Worksheet.Append(mergeCells);
            }

            // The shared-string part is added only if some cell took the shared-string path. Those
            // cells' Values are indices into this table.
            if (excelSheetData.SharedStrings.Count > 0)
            {
                //SharedStringTablePart
                SharedStringTablePart sharedStringTablePart = workbookPart.AddNewPart<SharedStringTablePart>("rId4");

                GenerateSharedStringTablePart1Content(sharedStringTablePart,excelSheetData.SharedStrings);
            }
        }

        /// <summary>
        /// 生成Workbook部件
        /// </summary>
        /// <param name="workbookPart1"></param>
        private void GenerateWorkbookPart1Content(WorkbookPart workbookPart1)
        {
            // Builds a workbook with one sheet named "Sheet1", SheetId 1, whose relationship id
            // "rId1" must match the WorksheetPart added in CreateParts.
            DocumentFormat.OpenXml.Spreadsheet.Workbook workbook1 = new DocumentFormat.OpenXml.Spreadsheet.Workbook();
            workbook1.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
            FileVersion fileVersion1 = new FileVersion() { ApplicationName = "xl", LastEdited = "4", LowestEdited = "4", BuildVersion = "4505" };
            WorkbookProperties workbookProperties1 = new WorkbookProperties() { DefaultThemeVersion = (UInt32Value)124226U };

            BookViews bookViews1 = new BookViews();
            WorkbookView workbookView1 = new WorkbookView() { XWindow = 120, YWindow = 120, WindowWidth = (UInt32Value)21495U, WindowHeight = (UInt32Value)9570U };

            bookViews1.Append(workbookView1);

            Sheets sheets1 = new Sheets();
            // Changing this Id without changing the id passed to AddNewPart<WorksheetPart> leaves
            // the sheet without a matching worksheet part.
            Sheet sheet1 = new Sheet() { Name = "Sheet1", SheetId = (UInt32Value)1U, Id = "rId1" };

            sheets1.Append(sheet1);
            CalculationProperties calculationProperties1 = new CalculationProperties() { CalculationId = (UInt32Value)125725U };
            FileRecoveryProperties fileRecoveryProperties1 = new FileRecoveryProperties() { RepairLoad = true };

            workbook1.Append(fileVersion1);
            workbook1.Append(workbookProperties1);
            workbook1.Append(bookViews1);//卷影视图
            workbook1.Append(sheets1);
            workbook1.Append(calculationProperties1);//计算
            workbook1.Append(fileRecoveryProperties1);//恢复

            workbookPart1.Workbook = workbook1;
        }

        /// <summary>
        /// 生成Worksheet部件
        /// </summary>
        /// <param name="worksheetPart1"></param>
        private void GenerateWorksheetPart1Content(WorksheetPart worksheetPart1)
        {
            // Only the sheet view and the sheet format properties are set here. Columns, data and
            // merges are appended later by CreateParts.
            Worksheet worksheet1 = new Worksheet();
            worksheet1.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
            SheetViews sheetViews1 = new SheetViews();
            SheetView sheetView1 = new SheetView() { TabSelected = true, WorkbookViewId = (UInt32Value)0U };
            Selection selection1 = new Selection() { ActiveCell = "A1" };
            // selection1, selection2 and selection3 are one and the same object, so the sheet view
            // holds a single Selection with active cell A1 and reference list "A1".
            Selection selection2 = selection1;
            ListValue<StringValue> listValue1 = new ListValue<StringValue>();
            listValue1.InnerText = "A1";
            selection2.SequenceOfReferences = listValue1;
            Selection selection3 = selection1;

            sheetView1.Append(selection3);

            sheetViews1.Append(sheetView1);

            worksheet1.Append(sheetViews1);

            // Rows that have no entry in RowHeightList use this default height of 18.
            SheetFormatProperties sheetFormatProperties1 = new SheetFormatProperties() { DefaultRowHeight = 18D, CustomHeight = true };

            worksheet1.Append(sheetFormatProperties1);


            worksheetPart1.Worksheet = worksheet1;
        }

        /// <summary>
        /// 生成列宽
        /// </summary>
        /// <param name="columnProperties"></param>
        private Columns GenerateColumns(List<DoubleValue> columnProperties)
        {
            //Columns
            Columns columns = new Columns();
            Column column = null;

            // columnIndex starts at 0 and is incremented before use, so the first width describes
            // column 1. Each Column covers exactly one column (Min equals Max).
            UInt32Value columnIndex = 0;
            
            double widthRatio = 0.16933333333333334;

            foreach (DoubleValue columnWidth in columnProperties)
            {                
                columnIndex++;

                // Each input width is multiplied by widthRatio; for example, 100 becomes about
                // 16.93. Both CustomWidth and BestFit are set on every column.
                column = new Column() { Min = columnIndex, Max = columnIndex, Width = (double)(columnWidth * widthRatio), CustomWidth = true, BestFit = true };

                columns.Append(column);
            }
            return columns; 
        }

        /// <summary>
        /// 生成一行数据
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="cellsInRow"></param>
        /// <param name="styleIndex"></param>
        /// <returns></returns>
        private Row GenerateRow(int rowIndex, List<Cell> cellsInRow, int styleIndex)
        {
            // A negative row number yields null. GenerateSheetData always passes 1 or more.
            if (rowIndex < 0)
            {
                return null;
            }
            Row row = new Row() { RowIndex = (UInt32Value)(uint)rowIndex };
            //如果styleIndex的UInt32Value值大于0，则使用Row的StyleIndex
            //否则，如果使用row.StyleIndex = 同一行的单元格StyleIndex，则由于创建单元格样式时添加了Border，所以会照成水平方向上出现重复的边线的情况
            //对应Excel文档中的Row.StyleIndex，这里只能设定为UInt32Value的系统默认值0（如果不设定，因不得为空，SDK会自动创建一个值。如果不想被自动创建，只能设为负数）
            if (styleIndex >= 0)
            {
                // GenerateSheetData passes -1, so rows get no StyleIndex and only the cell styles
                // apply.
                row.StyleIndex = (UInt32Value)(uint)styleIndex;
            }
            //设定行数据范围
            if (cellsInRow.Count > 0)
            {
                // Spans assumes the cells start at column 1 and are contiguous; for example, 5
                // cells give "1:5". An empty row gets no Spans.
                row.Spans = new ListValue<StringValue> { InnerText = "1:" + cellsInRow.Count.ToString() };
            }
            //对一个Row数据，设置各个cell
            foreach (Cell cell in cellsInRow)
            {
                // No CellReference is set, so each cell's column follows its position in the list.
                row.Append(cell);
            }
            //返回结果
            return row;
        }

        /// <summary>
        /// 生成一个单元格
        /// </summary>
        /// <param name="styleSheet">excel中使用的样式表</param>
        /// <param name="cellData"></param>
        /// <returns></returns>
        private Cell GenerateCell(Stylesheet styleSheet, CExcelCellData cellData)
        {
            // Font, fill and border indices are resolved first because CreateCellFormat stores
            // them in the CellFormat and its cache key. The resulting CellFormats index becomes
            // the cell's StyleIndex.
            Cell cell = new Cell();

            CellValue value = new CellValue();
            // Without a stylesheet, the value is written as unstyled String-typed text, and the
            // shared-string and number types from ConvertData are ignored.
            if (styleSheet == null)
            {
                cell.DataType = CellValues.String;
                value.Text = cellData.Value == null ? "" : cellData.Value.ToString();
                cell.Append(value);
                return cell;
            }
            //处理字体
            UInt32Value fontIndex = CreateFonts(styleSheet, cellData.CFont);
            //处理Fill            
            UInt32Value fillIndex = CreateFills(styleSheet, cellData.CFill);
            //处理Border            
            UInt32Value borderIndex = CreateBorders(styleSheet, cellData.CBorder);
            //处理格式
            cell.StyleIndex = CreateCellFormat(styleSheet, fontIndex, fillIndex, borderIndex, cellData);
            // When CExcelCellData carries no data type, the cell's DataType stays unset, which
            // SpreadsheetML reads as a number.
            if (cellData.DataType != null && cellData.DataType.HasValue)
            {
                cell.DataType = cellData.DataType.Value;
            }
            // For shared-string cells, this text is the table index; for date cells it is the
            // serial number string.
            value.Text = cellData.Value == null ? "" : cellData.Value.ToString();
            cell.Append(value);

            return cell;
        }

        /// <summary>
        /// 使用字体的部分属性创建一个hash字符串来代表它，以便后面计数
        /// </summary>
        /// <param name="cellFont"></param>
        /// <returns></returns>
        private string GetFontsHashString(CellFont cellFont)
        {
            // The key is the name, size, color and bold flag joined by line breaks, for example
            // "Arial\n10\n#FF0000\nTrue\n". A missing name still adds an empty line, while the
            // other missing parts add nothing. The other properties CreateFonts writes are fixed
            // values, so these four fields are its only inputs.
            StringBuilder sb = new StringBuilder();

            if (cellFont != null)
            {
                sb.AppendLine(string.IsNullOrEmpty(cellFont.FontName) ? "" : cellFont.FontName);
                if (cellFont.FontSize != null && cellFont.FontSize.HasValue)
                {
                    sb.AppendLine(Convert.ToString(cellFont.FontSize.Value));
                }
                if (cellFont.ForeColor != null)
                {
                    sb.AppendLine(cellFont.ForeColor.ToString());
                }
                if (cellFont.IsBold != null && cellFont.IsBold.HasValue)
                {
                    sb.AppendLine(cellFont.IsBold.Value.ToString());
                }
            }

            return GetHashString(sb.ToString());
        }

        /// <summary>
        /// 使用填充的部分属性创建一个hash字符串来代表它，以便后面计数
        /// </summary>
        /// <param name="fill"></param>
        /// <returns></returns>
        private string GetFillHashString(CellFill fill)
        {
            // Only the fill color enters the key, so a fill with no color yields an empty key.
            StringBuilder sb = new StringBuilder();

            if (fill != null && fill.FillColor != null )
            {
                sb.AppendLine(fill.FillColor.ToString());
            }
            return GetHashString(sb.ToString());
        }

        /// <summary>
        /// 使用边框的部分属性创建一个hash字符串来代表它，以便后面计数
        /// </summary>
        /// <param name="border"></param>
        /// <returns></returns>
        private string GetBorderHashString(CellBorder border)
        {
            // Each present side contributes its side name followed by its OuterXml. Two borders
            // match only when they have the same sides with identical XML.
            StringBuilder sb = new StringBuilder();

            if (border != null)
            {
                if (border.LeftBorder != null)
                {
                    sb.AppendLine("left" + border.LeftBorder.OuterXml);
                }
                if (border.RightBorder != null)
                {
                    sb.AppendLine("right" + border.RightBorder.OuterXml);
                }
                if (border.TopBorder != null)
                {
                    sb.AppendLine("top" + border.TopBorder.OuterXml);
                }
                if (border.BottomBorder != null)
                {
                    sb.AppendLine("bottom" + border.BottomBorder.OuterXml);
                }
                if (border.DialogalBorder != null)
                {
                    sb.AppendLine("dialogal" + border.DialogalBorder.OuterXml);
                }

            }

            return GetHashString(sb.ToString());
        }

        /// <summary>
        /// 使用格式的部分属性创建一个hash字符串来代表它，以便后面计数
        /// </summary>
        /// <param name="cellFormat"></param>
        /// <returns></returns>
        private string GetFormatHashString(CellFormat cellFormat, string formateCode)
        {
            // The key is built from the assembled CellFormat before any custom numbering format is
            // applied. At that point NumberFormatId still holds cellData's value, so the format
            // code appended at the end is what separates different custom formats.
            StringBuilder sb = new StringBuilder();

            if (cellFormat != null)
            {
                if (cellFormat.FontId != null && cellFormat.FontId.HasValue)
                {
                    sb.AppendLine(Convert.ToString(cellFormat.FontId.Value));
                }
                if (cellFormat.ApplyFont != null && cellFormat.ApplyFont.HasValue)
                {
                    sb.AppendLine(Convert.ToString(cellFormat.ApplyFont.Value));
                }
                if (cellFormat.FillId != null && cellFormat.FillId.HasValue)
                {
                    sb.AppendLine(Convert.ToString(cellFormat.FillId.Value));
                }
                if (cellFormat.ApplyFill != null && cellFormat.ApplyFill.HasValue)
                {
                    sb.AppendLine(Convert.ToString(cellFormat.ApplyFill.Value));
                }
                if (cellFormat.BorderId != null && cellFormat.BorderId.HasValue)
                {
                    sb.AppendLine(Convert.ToString(cellFormat.BorderId.Value));
                }
                if (cellFormat.ApplyBorder != null && cellFormat.ApplyBorder.HasValue)
                {
                    sb.AppendLine(Convert.ToString(cellFormat.ApplyBorder.Value));
                }
                if (cellFormat.ApplyNumberFormat != null && cellFormat.ApplyNumberFormat.HasValue)
                {
                    sb.AppendLine(Convert.ToString(cellFormat.ApplyNumberFormat.Value));
                }
                if (cellFormat.NumberFormatId != null && cellFormat.NumberFormatId.HasValue)
                {
                    sb.AppendLine(Convert.ToString(cellFormat.NumberFormatId.Value));
                }

                if (cellFormat.Alignment != null)
                {
                    // Only the horizontal and vertical alignment and ApplyAlignment enter the key.
                    // Other alignment settings do not separate two formats.
                    if (cellFormat.Alignment.Horizontal != null && cellFormat.Alignment.Horizontal.HasValue)
                    {
                        sb.AppendLine(Convert.ToString(cellFormat.Alignment.Horizontal.Value));
                    }
                    if (cellFormat.Alignment.Vertical != null && cellFormat.Alignment.Vertical.HasValue)
                    {
                        sb.AppendLine(Convert.ToString(cellFormat.Alignment.Vertical.Value));
                    }
                    if (cellFormat.ApplyAlignment != null && cellFormat.ApplyAlignment.HasValue)
                    {
                        sb.AppendLine(Convert.ToString(cellFormat.ApplyAlignment.Value));
                    }
                }
            }
            // The format code is always the last line; a null code appends an empty line.
            sb.AppendLine(formateCode);

            return GetHashString(sb.ToString());
        }

        /// <summary>
        /// The input is returned unchanged, so the cache keys are the full concatenated strings.
        /// </summary>
        private string GetHashString(string str)
        {
            return str;
        }

        /// <summary>
        /// 生成工作表单数据
        /// </summary>
        /// <param name="styleSheet"></param>
        /// <param name="data"></param>
        private SheetData GenerateSheetData(Stylesheet styleSheet, CExcelSheet data)
        {
            SheetData sheetData = new SheetData();
            DocumentFormat.OpenXml.Spreadsheet.Row row = null;
            Cell cell = null;

            List<Cell> cellsInRow = null;

            // rowIndex is incremented before each row, so rows are numbered from 1.
            int rowIndex = 0;

            foreach (List<CExcelCellData> dataRow in data.DataMatrix)
            {
                rowIndex++;

                cellsInRow = new List<Cell>();
                foreach (CExcelCellData cellData in dataRow)
                {
                    cell = GenerateCell(styleSheet, cellData);
                    cellsInRow.Add(cell);
                }

                // Passing -1 leaves the row without a StyleIndex.
                row = GenerateRow(rowIndex, cellsInRow, -1);
                // A height applies only when its key equals the 1-based row number; for example,
                // key 1 sets the height of the first data row.
                if (data.RowHeightList.ContainsKey(rowIndex))
                {
                    row.CustomHeight = new BooleanValue(true);
                    row.Height = new DoubleValue(data.RowHeightList[rowIndex]);
                }
                sheetData.Append(row);
            }
            return sheetData;
        }




        #region 生成样式
        /// <summary>
        /// 创建字体。思想是为所有的字体创建哈希并对其使用计数器保存
        /// </summary>
        /// <param name="styleSheet"></param>
        /// <param name="cellFont"></param>
        /// <returns></returns>
        private UInt32Value CreateFonts(Stylesheet styleSheet, CellFont cellFont)
        {
            // A null font maps to index 0, the default 11-point font created in
            // GenerateWorkbookStylesPart1Content.
            if (styleSheet == null || cellFont == null)
            {
                return 0;
            }
            string fontHashValue = GetFontsHashString(cellFont);
            UInt32Value index = 0;
            // On a cache hit, the existing index is returned and nothing is appended to the
            // stylesheet.
            if (_fontIndexCache.TryGetValue(fontHashValue, out index))
            {
                return index;
            }
            //New Font
            DocumentFormat.OpenXml.Spreadsheet.Font newFont = new DocumentFormat.OpenXml.Spreadsheet.Font();

            //FontName
            if (!string.IsNullOrEmpty(cellFont.FontName))
            {
                FontName fontName = new FontName() { Val = cellFont.FontName };
                newFont.Append(fontName);
            }

            //FontSize
            if (cellFont.FontSize != null && cellFont.FontSize.HasValue)
            {
                FontSize fontSize = new FontSize() { Val = cellFont.FontSize.Value };
                newFont.Append(fontSize);
            }

            //Bold
            if (cellFont.IsBold != null && cellFont.IsBold.Value)
            {
                Bold bold = new Bold();
                newFont.Append(bold);
            }

            //Color
            if (cellFont.ForeColor != null)
            {
                // The leading '#' is removed, so "#FF0000" is stored as "FF0000".
                newFont.Color = new DocumentFormat.OpenXml.Spreadsheet.Color() { Rgb = new HexBinaryValue() { Value = cellFont.ForeColor.Replace("#", "") } };
            }

            //FontFamilyNumbering
            FontFamilyNumbering fontFamilyNumbering = new FontFamilyNumbering() { Val = 2 };
            // Family numbering, charset and scheme are always written with the same values as the
            // two default fonts.
            newFont.Append(fontFamilyNumbering);

            //FontCharSet
            FontCharSet fontCharSet = new FontCharSet() { Val = 134 };
            newFont.Append(fontCharSet);

            //FontScheme
            FontScheme fontScheme = new FontScheme() { Val = FontSchemeValues.Minor };
            newFont.Append(fontScheme);

            if (styleSheet.Fonts == null)
            {
                styleSheet.Fonts = new Fonts();
            }
            styleSheet.Fonts.Append(newFont);
            // return the object
            UInt32Value result = styleSheet.Fonts.Count;
            _fontIndexCache.Add(fontHashValue, result);

            styleSheet.Fonts.Count++;

            return result;
        }

        /// <summary>
        /// 要注意不能使用默认的填充颜色id（0和1是默认的id）
        /// </summary>
        /// <param name="styleSheet"></param>
        /// <param name="cellFill"></param>
        /// <returns></returns>
        private UInt32Value CreateFills(Stylesheet styleSheet, CellFill cellFill)
        {
            if (styleSheet == null || cellFill == null)
            {
                // A null fill maps to index 0, the default fill with no pattern.
                return 0;
            }
            string fillHashValue = GetFillHashString(cellFill);
            UInt32Value index = 0;
            if (_fillIndexCache.TryGetValue(fillHashValue, out index))
            {
                return index;
            }

            //创建Fill
            PatternFill patternFill = new PatternFill(); ;
            if (cellFill != null)
            {
                // Every cached-miss fill becomes a solid pattern whose foreground is the fill
                // color without '#'.
                patternFill.Append( new ForegroundColor() { Rgb = new HexBinaryValue() { Value = cellFill.FillColor.Replace("#", "") } });
                patternFill.PatternType = PatternValues.Solid;
            }
            else
            {
                patternFill.PatternType = PatternValues.None;
            }
            if (styleSheet.Fills == null)
            {
                styleSheet.Fills = new Fills();
            }
            styleSheet.Fills.Append(new Fill(patternFill));

            // Count starts at 2 for the None and Gray125 defaults, so the first added fill gets
            // index 2.
            UInt32Value result = styleSheet.Fills.Count;
            _fillIndexCache.Add(fillHashValue, result);

            styleSheet.Fills.Count++;

            return result;
        }

        /// <summary>
        /// 根据单元格的边框数据创建Border，
        /// 返回创建好的id
        /// </summary>
        /// <param name="styleSheet"></param>
        /// <param name="cellBorder"></param>
        /// <returns></returns>
        private UInt32Value CreateBorders(Stylesheet styleSheet, CellBorder cellBorder)
        {
            if (styleSheet == null || cellBorder == null)
            {
                // A null border maps to index 0, the default border with empty sides.
                return 0;
            }
            string borderHashValue = GetBorderHashString(cellBorder);
            UInt32Value index = 0;
            if (_borderIndexCache.TryGetValue(borderHashValue, out index))
            {
                return index;
            }
            Border border = new Border();
            
            if (cellBorder.LeftBorder != null)
            {
                // The side elements from cellBorder are appended as they are. They are placed in
                // left, right, top, bottom, diagonal order whatever order they were set in.
                border.Append(cellBorder.LeftBorder);
            }
            if (cellBorder.RightBorder != null)
            {
                border.Append(cellBorder.RightBorder);
            }
            if (cellBorder.TopBorder != null)
            {
                border.Append(cellBorder.TopBorder);
            }
            if (cellBorder.BottomBorder != null)
            {
                border.Append(cellBorder.BottomBorder);
            }
            if (cellBorder.DialogalBorder != null)
            {
                border.Append(cellBorder.DialogalBorder);
            }


            if (styleSheet.Borders == null)
            {
                styleSheet.Borders = new Borders();
            }
            styleSheet.Borders.Append(border);

            //return the result
            UInt32Value result = styleSheet.Borders.Count;
            _borderIndexCache.Add(borderHashValue, result);

            styleSheet.Borders.Count++;

            return result; 
        }

        /// <summary>
        /// 在22.9章里 StyleSheet对象必须要有相应的头文件来接收 字体、边框、填充等集合，否则会出现不能读取的情况，如果不使用这些样式，指定为0即可
        /// </summary>
        /// <param name="styleSheet"></param>
        /// <param name="fontIndex"></param>
        /// <param name="fillIndex"></param>
        /// <param name="borderIndex"></param>
        /// <returns></returns>
        private UInt32Value CreateCellFormat(Stylesheet styleSheet, UInt32Value fontIndex, UInt32Value fillIndex, UInt32Value borderIndex, CExcelCellData cellData)
        {
            if (styleSheet == null)
            {
                // Without a stylesheet there is nowhere to store a format, so index 0 is returned.
                return 0;
            }

            //创建单元格样式CellFormat
            CellFormat cellFormat = new CellFormat();
            //字体
            if (fontIndex == null)
            {
                // A missing index falls back to entry 0 of that collection. The same fallback
                // applies to fill and border below.
                fontIndex = 0;
            }
            cellFormat.FontId = fontIndex;
            cellFormat.ApplyFont = BooleanValue.FromBoolean(true);
            //填充
            if (fillIndex == null)
            {
                fillIndex = 0;
            }
            cellFormat.FillId = fillIndex;
            cellFormat.ApplyFill = BooleanValue.FromBoolean(true);
            //边框
            if (borderIndex == null)
            {
                borderIndex = 0;
            }
            cellFormat.BorderId = borderIndex;
            cellFormat.ApplyBorder = BooleanValue.FromBoolean(true);

            //应用格式
            cellFormat.ApplyNumberFormat = cellData.ApplyNumberFormat;
            // The number format id starts as cellData's value, for example 49 for text cells. It
            // is replaced below when the cell has a custom format code.
            cellFormat.NumberFormatId = cellData.NumberFormatId;

            //对齐
            if (cellData.CAlignment != null)
            {
                // The cell's alignment element is attached to the CellFormat directly, and
                // ApplyAlignment marks it as in effect.
                cellFormat.Append(cellData.CAlignment.Align);
                cellFormat.ApplyAlignment = BooleanValue.FromBoolean(true);
            }

            string formatHashValue = GetFormatHashString(cellFormat, cellData.FormatCode);
            UInt32Value formatResult = 0;
            // The cache is checked before NumberingFormats is touched, so a repeated style adds
            // nothing to the stylesheet.
            if (_formatIndexCache.TryGetValue(formatHashValue, out formatResult))
            {
                return formatResult;
            }

            //设定单元格的格式，这里是自定义的是需要添加单元格格式的
            if (!string.IsNullOrEmpty(cellData.FormatCode) && cellData.FormatCode.HasValue)
            {
                // NumberingFormats is non-null here because GenerateWorkbookStylesPart1Content
                // always creates it, even when empty.
                NumberingFormats formats = styleSheet.NumberingFormats;
                //查询是否存在相同的做法为添加一个filter过滤参数是优先考虑去已存在格式之中找缓存重用
                NumberingFormat currentFormat = formats.OfType<NumberingFormat>().FirstOrDefault(format => format.FormatCode == cellData.FormatCode);
                //创建自定义格式
                if (currentFormat == null)
                {
                    //表格样式ID ExcellXmlSchema可知为164（一般格式都是49）
                    currentFormat = new NumberingFormat() ;
                    // The new id is at least 164 and otherwise one above the highest id present.
                    // For example, an empty list gives 164, and a list holding 164 gives 165.
                    currentFormat.NumberFormatId = UInt32Value.FromUInt32(Math.Max(164u, GetMaxFormatId(formats) + 1));
                    currentFormat.FormatCode =StringValue.FromString(cellData.FormatCode);
                    formats.AppendChild( currentFormat );
                    // Count is reset to the actual number of children rather than incremented.
                    formats.Count = System.Convert.ToUInt32(formats.Count());
                    // Save writes the current stylesheet into its styles part.
                    styleSheet.Save();
                }
                // The CellFormat takes its number format id from CreateFormatId, which appends its
                // own NumberingFormat carrying this format code.
                cellFormat.NumberFormatId = CreateFormatId(cellData.FormatCode, styleSheet.NumberingFormats);
            }

            styleSheet.CellFormats.Append(cellFormat);

            // The default CellFormats Count is 1, so the first added format gets 1. That index is
            // used as the cell's StyleIndex.
            UInt32Value result = styleSheet.CellFormats.Count;
            _formatIndexCache.Add(formatHashValue, result);

            styleSheet.CellFormats.Count++;

            return result;
        }
        /// <summary>
        /// 根据格式创建格式ID
        /// </summary>
        /// <param name="formatCode"></param>
        /// <param name="numberingFormats"></param>
        /// <returns></returns>
        private UInt32Value CreateFormatId(string formatCode, NumberingFormats numberingFormats)
        {
            // Each call appends a new NumberingFormat and increments Count. Its id is computed
            // after the append, but because the new element has no id yet, GetMaxFormatId skips
            // it.
            NumberingFormat numberingFormat = numberingFormats.AppendChild<NumberingFormat>(new NumberingFormat());
            numberingFormats.Count++;
            numberingFormat.FormatCode = formatCode;
            numberingFormat.NumberFormatId = GetMaxFormatId(numberingFormats);
            // With no existing id the new format gets 176; otherwise it gets one above the
            // maximum, so an existing 165 leads to 166.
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
        private UInt32Value GetMaxFormatId(NumberingFormats numberingFormats)
        {
            // Returns 0 when no child has an id. The cast assumes every child of NumberingFormats
            // is a NumberingFormat.
            UInt32Value maxFormatId = 0;

            foreach (OpenXmlElement element in ((OpenXmlElement)numberingFormats).ChildElements)
            {
                NumberingFormat numberingFormat = (NumberingFormat)element;

                if (numberingFormat.NumberFormatId != null && numberingFormat.NumberFormatId.HasValue && numberingFormat.NumberFormatId > maxFormatId)
                {
                    maxFormatId = numberingFormat.NumberFormatId;
                }
            }

            return maxFormatId;
        }

        /// <summary>
        /// 生成stylePath
        /// </summary>
        /// <param name="workbookStylesPart1"></param>
        private void GenerateWorkbookStylesPart1Content(WorkbookStylesPart workbookStylesPart1)
        {
            // Builds the defaults that the Create* methods extend: two fonts, two fills, one
            // border, an empty numbering-format list and one cell format. The preset counts equal
            // these numbers, so new items are indexed directly after them.
            Stylesheet stylesheet1 = new Stylesheet();

            //字体
            //Excel中至少应该有一个默认字体，这里创建两个备着
            
            DocumentFormat.OpenXml.Spreadsheet.Font font1 = new DocumentFormat.OpenXml.Spreadsheet.Font();
            FontSize fontSize1 = new FontSize() { Val = 11D };
            DocumentFormat.OpenXml.Spreadsheet.Color color1 = new DocumentFormat.OpenXml.Spreadsheet.Color() { Theme = (UInt32Value)1U };
            FontName fontName1 = new FontName() { Val = "宋体" };
            FontFamilyNumbering fontFamilyNumbering1 = new FontFamilyNumbering() { Val = 2 };
            FontCharSet fontCharSet1 = new FontCharSet() { Val = 134 };
            FontScheme fontScheme1 = new FontScheme() { Val = FontSchemeValues.Minor };


            font1.Append(fontSize1);
            font1.Append(color1);
            font1.Append(fontName1);
            font1.Append(fontFamilyNumbering1);
            font1.Append(fontCharSet1);
            font1.Append(fontScheme1);

            if (stylesheet1.Fonts == null)
            {
                // Count is set to 2 before any font is appended, so that it already matches the
                // two fonts added in this method.
                stylesheet1.Fonts = new Fonts() { Count = (UInt32Value)2U };//必须要有创建数量，如果不指定创建数量，则之后必须创建Fonts元素
            }

            stylesheet1.Fonts.Append(font1);

            DocumentFormat.OpenXml.Spreadsheet.Font font2 = new DocumentFormat.OpenXml.Spreadsheet.Font();
            FontSize fontSize2 = new FontSize() { Val = 9D };
            FontName fontName2 = new FontName() { Val = "宋体" };
            FontFamilyNumbering fontFamilyNumbering2 = new FontFamilyNumbering() { Val = 2 };
            FontCharSet fontCharSet2 = new FontCharSet() { Val = 134 };
            FontScheme fontScheme2 = new FontScheme() { Val = FontSchemeValues.Minor };

            font2.Append(fontSize2);
            font2.Append(fontName2);
            font2.Append(fontFamilyNumbering2);
            font2.Append(fontCharSet2);
            font2.Append(fontScheme2);

            stylesheet1.Fonts.Append(font2);



            //然后是填充
            Fill fill1 = new Fill();
            // The fill with no pattern takes index 0 and the Gray125 fill takes index 1. Added
            // fills therefore start at 2.
            PatternFill patternFill1 = new PatternFill() { PatternType = PatternValues.None };

            fill1.Append(patternFill1);

            if (stylesheet1.Fills == null)
            {
                stylesheet1.Fills = new Fills() { Count = (UInt32Value)2U };
            }

            stylesheet1.Fills.Append(fill1);

            Fill fill2 = new Fill();
            PatternFill patternFill2 = new PatternFill() { PatternType = PatternValues.Gray125 };

            fill2.Append(patternFill2);

            stylesheet1.Fills.Append(fill2);

            //填充上后创建Border
            Border border = new Border();
            LeftBorder leftBorder = new LeftBorder();
            RightBorder rightBorder = new RightBorder();
            TopBorder topBorder = new TopBorder();
            BottomBorder bottomBorder = new BottomBorder();
            DiagonalBorder diagonalBorder = new DiagonalBorder();

            border.Append(leftBorder);
            border.Append(rightBorder);
            border.Append(topBorder);
            border.Append(bottomBorder);
            border.Append(diagonalBorder);

            if (stylesheet1.Borders == null)
            {
                // A single border whose five sides are all empty takes index 0.
                stylesheet1.Borders = new Borders() { Count = (UInt32Value)1U };
            }
            stylesheet1.Borders.Append(border);

            //然后创建默认的数字格式Stylesheet内部，这个是在Stylesheet中的元素
            //NumberingFormats
            stylesheet1.NumberingFormats = new NumberingFormats() { Count = (UInt32Value)0U };

            //然后CellFormat（单元格样式）是必须的，也必须有一个样式出现
            stylesheet1.CellFormats = new CellFormats() { Count = (UInt32Value)1U };
            // The default cell format at index 0 points at font 0, fill 0, border 0 and number
            // format 0.
            CellFormat cellFormat = new CellFormat();
            cellFormat.NumberFormatId = 0;
            cellFormat.FontId = 0;
            cellFormat.BorderId = 0;
            cellFormat.FillId = 0;
            stylesheet1.CellFormats.AppendChild(cellFormat);

            //最后赋值
            workbookStylesPart1.Stylesheet = stylesheet1;
        }

        #endregion

        /// <summary>
        /// 创建共享字符串表部分
        /// </summary>
        /// <param name="sharedStringTablePart1"></param>
        /// <param name="cellValues"></param>
        private void GenerateSharedStringTablePart1Content(SharedStringTablePart sharedStringTablePart1, List<string> cellValues)
        {
            // Count and UniqueCount are both the list length. The list can hold repeated texts,
            // because each shared-string cell adds its own entry.
            SharedStringTable sharedStringTable = new SharedStringTable() { Count = UInt32Value.FromUInt32((uint)cellValues.Count), UniqueCount = UInt32Value.FromUInt32((uint)cellValues.Count) };

            SharedStringItem sharedStringItem = null;
            Text text = null;
            foreach (string cellValue in cellValues)
            {
                sharedStringItem = new SharedStringItem();
                text = new Text();
                // Items are appended in list order, so item i is the text for cells whose Value is
                // i.
                text.Text = cellValue;
                sharedStringItem.Append(text);
                sharedStringTable.Append(sharedStringItem);
            }
            sharedStringTablePart1.SharedStringTable = sharedStringTable;
        }

        private MergeCells GenerateMergeCell(List<string> mergeCellReferenceList)
        {
            // Count equals the number of references, including any duplicates collected in
            // ConvertData.
            MergeCells mergeCells = new MergeCells() { Count = UInt32Value.FromUInt32((uint)mergeCellReferenceList.Count) };
            if (mergeCells == null || mergeCellReferenceList == null || mergeCellReferenceList.Count <= 0)
            {
                return mergeCells;
            }

            // Each reference string becomes a MergeCell as given, for example "A1:C1".
            foreach (MergeCell mergeCell in mergeCellReferenceList.Select(s => new MergeCell() { Reference = s }))
            {
                mergeCells.Append(mergeCell);
            }
            return mergeCells;

        }
        #endregion

    }
}
