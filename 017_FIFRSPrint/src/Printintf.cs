/*
 * Plain data carriers for report printing: a report holds a list of rows, each row holds a list of
 * cells, and the report also carries its column widths and text fields. An implementer of the
 * print interface takes an array of these reports and returns one string. The fields are public
 * and unchecked, and the list and array fields start null, so the producer must fill them before
 * printing.
 */
using System;
using System.Collections.Generic;
namespace FI.FRS.Print
{

    /// <summary>
    /// 报表单元格打印数据类(与flex的类对应)
    /// </summary>
    public sealed class CellPrintData
    {
        /// <summary>
        /// Value is typed object, so nothing ties its runtime type to DisplayType.
        /// </summary>
        public CellPrintType DisplayType;
        public object Value;
        public string Currency = "";
        /// <summary>
        /// Digits starts at 2 and Thousands at true, so a cell whose producer sets only Value still
        /// carries these settings.
        /// </summary>
        public int Digits = 2;
        public bool Thousands = true;
        public CellAlignment Alignment;
        public CellUnderLine UnderLine;
        public bool Bold;
        public int Indent;

        /// <summary>
        /// The COL_ and ROW_ groups hold the same five string fields each, and all of them start
        /// empty rather than null.
        /// </summary>
        public string COL_ADL_DepartmentType = "";
        public string COL_ADL_Department = "";
        public string COL_ADL_DepartmentName = "";
        public string COL_ADL_Location = "";
        public string COL_ADL_LocationName = "";

        public string ROW_ADL_DepartmentType = "";
        public string ROW_ADL_Department = "";
        public string ROW_ADL_DepartmentName = "";
        public string ROW_ADL_Location = "";
        public string ROW_ADL_LocationName = "";
    }

    /// <summary>
    /// 报表行打印数据类(与flex的类对应)
    /// </summary>
    public sealed class RowPrintData
    {
        /// <summary>
        /// DisplayCells stays null until assigned, so a consumer must allow for a row with no list.
        /// </summary>
        public List<CellPrintData> DisplayCells = null;
        public bool Combination;
    }

    /// <summary>
    /// 报表打印数据(与flex的类对应)
    /// </summary>
    public sealed class ReportPrintData
    {
        public string Name = "";
        public string Title = "";
        public string DateText = "";
        public string UnitText = "";
        public string ErrorMessage = "";
        /// <summary>
        /// DateTime.Now is read when the object is constructed, so this holds the local creation
        /// time unless it is overwritten.
        /// </summary>
        public DateTime LastRefreshDataDatetime = DateTime.Now;
        public string BottomText = "";
        public List<RowPrintData> DisplayRows = null;
        /// <summary>
        /// Nothing checks that the length of ColWidths matches the number of cells in any row.
        /// </summary>
        public int[] ColWidths = null;
        public string Footer = string.Empty;
    }

    /// <summary>
    /// 打印单元格的类型
    /// </summary>
    public enum CellPrintType
    {
        Description = 0,
        Number = 1,
        Percent = 2
    }

    /// <summary>
    /// 打印单元格文本对齐方式
    /// </summary>
    public enum CellAlignment
    {
        /// <summary>
        /// Left has the value 0, so a new CellPrintData is left-aligned by default.
        /// </summary>
        Left,
        Center,
        Right
    }

    /// <summary>
    /// 打印单元格下划线
    /// </summary>
    public enum CellUnderLine
    {
        /// <summary>
        /// None is 0, so a new cell has no underline until one is set.
        /// </summary>
        None = 0,
        Single = 1,
        Double = 2
    }

    /// <summary>
    /// 自定义报表打印服务接口
    /// </summary>
    public interface ICustomizedReportPrint
    {
        /// <summary>
        /// 自定义打印服务版本
        /// </summary>
        string Version
        {
            get;
        }

        /// <summary>
        /// 自定义打印服务说明
        /// </summary>
        string Description
        {
            get;
        }

        /// <summary>
        /// 自定义打印服务作者
        /// </summary>
        string Author
        {
            get;
        }

        /// <summary>
        /// 打印服务函数
        /// </summary>
        /// <param name="rptdata">打印数据</param>
        /// <returns>HTML</returns>
        string Print(ReportPrintData[] rptdata);
    }
}
