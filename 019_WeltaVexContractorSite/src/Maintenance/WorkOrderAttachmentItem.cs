/*
 * Extends the service attachment record with client fields; AddedOnLocalStr renders the inherited
 * local add time in the current culture's default format.
 */
using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;

namespace WeltaVex.Contractor.Site.Maintenance
{
    public class WorkOrderAttachmentItem: WorkOrderAttachmentInfo
    {
        public string AddedOnLocalStr { get { return base.AddedOnLocal.ToString(); } }
        public bool AvailableToCustomer { get; set; }
        public string AttachmentIdStr { get; set; }
        public int AttachmentType { get; set; }
    }
}
