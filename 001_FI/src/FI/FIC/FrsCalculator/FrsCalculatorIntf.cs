/*
 * Shared constants and small types for report calculation: error codes, error categories, message
 * texts, an operator choice, a row shape for the intermediate table, a comparison mode and an
 * equality delegate.
 */
using System;

namespace FI.FIC.FrsCalculator
{
    /// <summary>
    /// Const, functions , define for Report calculation
    /// </summary>
    public static class FRPTErrorCode
    {
        /// <summary>
        /// The codes share the upper word 0x6503 and number the lower word from 1 to 7.
        /// </summary>
        public const uint InvalidYear = 0x65030001;
        public const uint InvalidMonth = 0x65030002;
        public const uint InvalidAccount = 0x65030003;
        public const uint InvalidConstName = 0x65030004;
        public const uint InvalidAuthCode = 0x65030005;
        public const uint DBAccessError = 0x65030006;
        public const uint AccessFIServiceError = 0x65030007;
    }

    /// <summary>
    /// Definition for report calculate errors, {Formula Error, Database Error, Other Error, None}
    /// </summary>
    public enum ReportCalcErrorTypes
    {
        /// <summary>
        /// None is first, so a default or uninitialised value means no error.
        /// </summary>
        None,
        Formula,
        DB,
        Other
    }

    internal static class MessageConst
    {
        public const string Warning = "Warning";
        public const string Information = "Information";
        public const string Error = "Error";

        public const string ClearAllDataSuccess = "Successful Clear All Data";
        public const string ManualImportExcelFileError = "Manually import excel file error";
        public const string AutoImportExcelConnectionError = "Auto import excel error while connection to excel service: ";
        public const string AutoImportExcelFailed = "Failed to import from Excel file(s) automatically";
        public const string AutoImportGLError = "Auto Import GL Data Error: ";
        public const string AutoImportDataError = "Auto import data error";
        public const string AutoImportAfterError = "After auto import data error";
        public const string LoadTablesFromExcelFailed = "Load tables from excel file failed";
        public const string ConvertBytesToDatatableFailed = "failed to convert byte array to datatable";
        public const string GetConstValueError = "Faild to get const value while calc report";

        /// <summary>
        /// For string.Format, {0} takes the column or row and {1} the line; for example, column 3
        /// gives "The formula entered at Column 3 is incorrect.".
        /// </summary>
        public const string FormulaAtColumnIsIncorrect = "The formula entered at Column {0} is incorrect.";
        public const string FormulaAtRowIsIncorrect = "The formula entered at Row {0} is incorrect.";
        public const string FormulaAtColRowIsIncorrect = "The formula entered at Column {0} Line {1} is incorrect.";
    }

    // A public enumeration
    public enum OprType
    {
        Multiple,
        Divide,
        /// <summary>
        /// None is last, with value 2, so default(OprType) is Multiple, not None.
        /// </summary>
        None,
    }

    /// <summary>
    /// Definition of middle temporary table's columns
    /// </summary>
    public struct SPData
    {
        /// <summary>
        /// SPData is a value type, so assigning or passing it copies all twelve fields.
        /// </summary>
        public Int32 Year;
        public Int32 Month;
        public string LocationID;
        public string LocationName;
        public string DepartmentID;
        public string DepartmentName;
        public string Account;
        public string Description;
        public string SubAccount;
        public Int32 DataType;
        public decimal YTDAmount;
        public string Datasets;
    }

    public enum CompareMethod
    {
        Binary,
        Text
    }

    /// <summary>
    /// The in modifier makes the delegate contravariant, so an EqualsComparer&lt;object&gt; can be
    /// used where an EqualsComparer&lt;string&gt; is expected.
    /// </summary>
    public delegate bool EqualsComparer<in T>(T x, T y);  // Defintion of equals comparer delegate
}
