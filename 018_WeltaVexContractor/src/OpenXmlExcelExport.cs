/*
 * Declares, without implementing it, a contract for one cell to be written to a spreadsheet: its
 * value, a CellDataType, font, a format code paired with a CellFormatType of CSharp or Excel,
 * border, alignment, fill and a merged-cells position held as text. The enums give border styles,
 * the value kinds a cell may hold and the two format-code kinds, each with fixed numbers starting
 * at 0.
 */
using System;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using A = DocumentFormat.OpenXml.Drawing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;


using DocumentFormat.OpenXml.Spreadsheet;

namespace WeltaVex.Contractor
{
    public interface IOpenXmlExcelStyleAndData
    {
        object Value { get; set; }
        CellDataType DataType { get; set; }
        CellFont CFont { get; set; }

        CellFormatType FormatType { get; set; }

        string FormatCode { get; set; }

        CellBorder CBorder { get; set; }

        CellAlignment CAlignment { get; set; }

        CellFill CFill { get; set; }

        string MergedCellsPosition { get; set; }
    }

    /// <summary>
    /// Cell border
    /// </summary>
    public enum EBorder
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,
        /// <summary>
        /// Single
        /// </summary>
        Single = 1,
        /// <summary>
        /// Double 
        /// </summary>
        Double = 2
    }


    public enum CellDataType
    {
        String = 0,
        Bool = 1,
        Date = 2,
        Guid = 3,
        Float = 4,
        Integer = 5,

    }

    public enum CellFormatType
    {
        CSharp = 0,
        Excel = 1,

    }
}
