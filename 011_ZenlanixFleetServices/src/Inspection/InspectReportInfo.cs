using System;
using System.Collections.Generic;
using Newtonsoft.Json;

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
        // Filled, not replaced: the page's copy of a report (Helper.CloneProperty) adds these lists' items to its own.
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Reuse)]
        public List<InspectResultItem> Answers { get; } = new List<InspectResultItem>();
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Reuse)]
        public List<MediaInfo> Medias { get; } = new List<MediaInfo>();
        public DateTime CommitTime { get; set; }
        public DateTime CommitTimeLocal { get; set; }
        public DateTime LastUpdatedTime { get; set; }
    }
}
