using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.FRS
{
    /// <summary>
    /// A report with its precalculation (cache) settings, as the cache manager edits them.
    /// </summary>
    [Serializable]
    public class ReportXcelleratorConfigManager
    {
        public Guid ReportID { get; set; }
        public Guid OldReportID { get; set; }
        public bool IsEnablePreformation { get; set; }
        public bool OldIsEnablePreformation { get; set; }
        public RPTPresentCacheConfig[] Configs { get; set; } = new RPTPresentCacheConfig[0];
    }
}
