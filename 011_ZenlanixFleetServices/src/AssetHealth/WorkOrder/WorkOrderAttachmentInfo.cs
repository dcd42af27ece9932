using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth.WorkOrder
{
    /// <summary>
    /// An attachment of a work order, an estimate or an invoice.
    /// </summary>
    public class WorkOrderAttachmentInfo : FleetDataItem
    {
        public long AttachmentId { get; set; }
        public string FileName { get; set; }
        public string FileType { get; set; }
        public string Url { get; set; }
        public string ThumbnailUrl { get; set; }
        public DateTime AddedOnLocal { get; set; }
        public List<Zenlanix.Fleet.Services.AttachmentExtensionInfo> Extensions { get; set; } = new List<Zenlanix.Fleet.Services.AttachmentExtensionInfo>();
    }
}
