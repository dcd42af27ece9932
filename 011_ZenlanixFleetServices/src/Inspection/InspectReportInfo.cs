using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection
{
    /// <summary>
    /// An inspection with its form template, the answers and the media taken.
    /// </summary>
    public class InspectReportInfo : FleetDataItem
    {
        public string Id { get; set; }
        public long AssetId { get; set; }
        public TemplateTargets Target { get; set; }
        public FormTemplateInfo Template { get; set; }
        public List<InspectResultItem> Answers { get; set; } = new List<InspectResultItem>();
        public List<MediaInfo> Medias { get; set; } = new List<MediaInfo>();
        public DateTime CommitTime { get; set; }
        public DateTime CommitTimeLocal { get; set; }
        public DateTime LastUpdatedTime { get; set; }
    }
}
