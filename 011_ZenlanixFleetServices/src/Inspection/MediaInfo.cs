using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Inspection
{
    /// <summary>
    /// A photo or other media taken with an inspection.
    /// </summary>
    public class MediaInfo : FleetDataItem
    {
        public string Id { get; set; }
        public string AnswerId { get; set; }
        public string FileName { get; set; }
        public string FileType { get; set; }
        public string Url { get; set; }
        public string ThumbnailUrl { get; set; }
    }
}
