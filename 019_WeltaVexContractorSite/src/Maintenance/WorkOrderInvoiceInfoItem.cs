/*
 * Extends the service invoice and payment records with attachments and display strings.
 * WorkOrderInvoiceInfoItem links its attachments and a PaymentItem, which renders the payment's
 * card details. Each time property turns a nullable value into default culture text, or into an
 * empty string when it is unset. Each card property returns an empty string when no Card is
 * present.
 */
using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;
using Zenlanix.Standard;

namespace WeltaVex.Contractor.Site.Maintenance
{
    public class WorkOrderInvoiceInfoItem: WorkOrderInvoiceInfo
    {
        public WorkOrderAttachmentItem[] Attachments { get; set; }
        public PaymentItem PaymentItem {get; set;}
        
        public string LastUpdatedOnStr
        {
            get
            {
                if (LastUpdatedOn.HasValue) return LastUpdatedOn.Value.ToString();
                return "";
            }
        }

    }


    public class PaymentItem: PaymentInfo
    {
        public string CreatedLocalStr
        {
            get
            {
                if (CreatedLocal.HasValue) return CreatedLocal.Value.ToString();
                return "";
            }
        }
        /// <summary>
        /// Only the last four digits are shown, behind a fixed mask and a space.
        /// </summary>
        public string CardNumber => Card == null ? string.Empty : "**** " + Card.Last4Number;

        /// <summary>
        /// The format strings zero-pad, so month 3 becomes 03, and the year is padded to at least
        /// four digits before the two are joined with " / ".
        /// </summary>
        public string CardExpiration => Card == null ? string.Empty : Card.ExpMonth.ToString("00") + " / " + Card.ExpYear.ToString("0000");

        public string CardType => Card == null ? string.Empty : Card.Brand + " " + Card.Funding;

        public string CardIssuer => Card?.Issuer ?? string.Empty;
        public string CheckNumber { get; set; }
        public string PaymentEnteredByName { get; set; }
    }
}
