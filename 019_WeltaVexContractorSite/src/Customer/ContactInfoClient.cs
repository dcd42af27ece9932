/*
 * A service contact record with an added display label for its contact preference.
 */
using Zenlanix.Fleet.Services.Partner;

namespace WeltaVex.Contractor.Site.Customer
{
    public class ContactInfoClient : ContactInfo
    {
        public string ContactPreferenceStr { get; set; }
    }
}
