/*
 * Declares two plain structs of memory counters with fixed field order. C# structs default to
 * sequential layout, so field order and widths set their layout whenever they are marshalled to
 * native code.
 */
namespace FI.FIC.DataProviders
{
    internal struct MEMORY_INFO
    {
        public uint dwLength;
        public uint dwMemoryLoad;
        public uint dwTotalPhys;
        public uint dwAvailPhys;
        public uint dwTotalPageFile;
        public uint dwAvailPageFile;
        public uint dwTotalVirtual;
        public uint dwAvailVirtual;
    }

    internal struct PROCESS_MEMORY_COUNTERS
    {
        public int cb;
        public int PageFaultCount;
        public uint PeakWorkingSetSize;
        public uint WorkingSetSize;
        public uint QuotaPeakPagedPoolUsage;
        public uint QuotaPagedPoolUsage;
        public uint QuotaPeakNonPagedPoolUsage;
        public uint QuotaNonPagedPoolUsage;
        public uint PagefileUsage;
        public uint PeakPagefileUsage;
    }
}
