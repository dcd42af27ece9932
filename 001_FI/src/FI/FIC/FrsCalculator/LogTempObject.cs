/*
 * Plain holder for a log entry's type, source, message and detail, each starting empty.
 */
namespace FI.FIC.FrsCalculator
{
    class LogTempObject
    {
        public string LogType = "";
        public string Source = "";
        public string Message = "";
        public string Detail = "";
    }
}
