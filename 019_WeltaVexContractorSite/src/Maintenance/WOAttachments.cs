/*
 * Holds three separate attachment arrays for one work order: asset, work order and inspection
 * attachments.
 */
using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;

namespace WeltaVex.Contractor.Site.Maintenance
{
    class WOAttachments
    {
        public WorkOrderAttachmentItem[] AssetAttachments { get; set; }
        public WorkOrderAttachmentItem[] WorkOrderAttachments { get; set; }
        public WorkOrderAttachmentItem[] InspectionAttachments { get; set; }
    }
}
