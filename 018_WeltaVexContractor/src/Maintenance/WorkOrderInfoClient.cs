/*
 * Adds client-facing fields to a work order and its contacts: asset identity text, follower and
 * contact arrays, and string forms of five nullable dates. Each date string is empty when its date
 * is null and otherwise uses the current culture's short date format, so consumers can bind to it
 * without null checks.
 */
namespace WeltaVex.Contractor.Maintenance
{
    public class WorkOrderInfoClient : Zenlanix.Fleet.Services.AssetHealth.WorkOrder.WorkOrderInfo
    {
        public string AssetName { get; set; }
        public string VIN { get; set; }
        public string MakeName { get; set; }
        public string ModelName { get; set; }
        public string TypeName { get; set; }
        public string DueDateStr
        {
            get { return !DueDate.HasValue ? "" : DueDate.Value.ToShortDateString(); }
        }
        public string CompleteDateStr
        {
            get { return !CompleteDate.HasValue ? "" : CompleteDate.Value.ToShortDateString(); }
        }
        public string NextFollowUpDateStr
        {
            get { return !NextFollowUpDate.HasValue ? "" : NextFollowUpDate.Value.ToShortDateString(); }
        }

        public string PartsExpectedDateStr
        {
            get { return !PartsExpectedDate.HasValue ? "" : PartsExpectedDate.Value.ToShortDateString(); }
        }
        public string LastLaborDateStr
        {
            get { return !LastLaborDate.HasValue ? "" : LastLaborDate.Value.ToShortDateString(); }
        }

        public ContactInfoClient[] ContactsClient { get; set; }

        public Zenlanix.Fleet.Services.AssetHealth.WorkOrder.WorkOrderFollowerInfo[] Followers { get; set; }
    }

    /// <summary>
    /// A contact that also carries a display string for its contact preference and an integer
    /// SaveToCustomer value alongside the base contact data.
    /// </summary>
    public class ContactInfoClient : Zenlanix.Fleet.Services.AssetHealth.WorkOrder.ContactInfo
    {
        public string ContactPreferenceStr { get; set; }
        public int SaveToCustomer { get; set; }
    }
}
