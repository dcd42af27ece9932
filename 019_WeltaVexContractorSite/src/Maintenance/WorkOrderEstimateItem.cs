/*
 * Extends the service estimate record with attached files and display strings. Each time property
 * turns a nullable time into its default culture text, or into an empty string when it is unset.
 * ResponsePhoneStr shows the response contact unchanged when Helper.IsEmail accepts it and
 * otherwise passes it through PhoneNumber.FormatPhoneNumber.
 */
using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;
using Zenlanix.Standard;

namespace WeltaVex.Contractor.Site.Maintenance
{
    public class WorkOrderEstimateItem: WorkOrderEstimateInfo
    {
        public WorkOrderAttachmentItem[] Attachments { get; set; }
        public string PublishTimeStr
        {
            get
            {
                if (PublishTime.HasValue) return PublishTime.Value.ToString();
                return "";
            }
        }

        public string CustomerResponseTimeStr
        {
            get
            {
                if (CustomerResponseTime.HasValue) return CustomerResponseTime.Value.ToString();
                return "";
            }
        }

        public string ResponsePhoneStr
        {
            get
            {
                string result = "";
                if (Helper.IsEmail(ResponsePhone)) result = ResponsePhone;
                else result = PhoneNumber.FormatPhoneNumber(ResponsePhone);
                return result;
            }
        }
    }
}
