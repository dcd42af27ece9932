/*
 * Holds a loaded DataTable with its refresh time (set at creation), cache flag, elapsed time and
 * error code.
 */
using System;
using System.Data;

namespace FI.FIC.DataProviders.DataTableProvider
{
    public class DataTableResult
    {
        public DataTable Data;
        public DateTime RefreshTime = DateTime.Now;
        public bool IsFromCache;
        public TimeSpan TimeSpent = new TimeSpan(0);
        public uint ErrorCode;
    }
}
