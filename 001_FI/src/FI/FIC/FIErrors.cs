namespace FI.FIC
{
    /// <summary>
    /// Named error codes of the FIFRS report charts. The number is also the key of the code's
    /// message resource ("VALRITRA_Exception_E0X" and the code in hexadecimal).
    /// </summary>
    public enum FIErrors : uint
    {
        /// <summary>An error with no code of its own.</summary>
        Unidentified = 0u,

        /// <summary>The chart names no FIFRS report.</summary>
        FIFRSReportIIDIsEmptyInReportDataService = 0x651FFFF8u,

        /// <summary>The report data may not be read: no access to its data source (report error 1).</summary>
        notHaveAccess2DataSourceForReport = 0x6502638Cu,

        /// <summary>The report data may not be read: no access to its data source (report error 2).</summary>
        notHaveAccess2DataSourceForReport2 = 0x6502638Bu,

        /// <summary>The report data holds an ID that is not valid (report error 8).</summary>
        notValidIDInReportData = 0x6502638Au
    }
}
