/*
 * A data-contract record for one contact: ten plain auto-properties, each tagged [DataMember] so
 * all of them travel in the serialized form. No property carries logic or validation, so any
 * value, null included, is stored as given.
 */
using System.Runtime.Serialization;

namespace WeltaVex.Contractor.Contact
{
    [DataContract]
    public class ContactInfo
    {
        [DataMember]
        public string ContactID { get; set; }
        [DataMember]
        public string ContactName { get; set; }
        [DataMember]
        public string UserIID { get; set; }
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public string ContactType { get; set; }
        [DataMember]
        public string EmailAddress { get; set; }
        [DataMember]
        public string TextAddress { get; set; }
        [DataMember]
        public string Notes { get; set; }
        [DataMember]
        public bool Text { get; set; }
        [DataMember]
        public bool Email { get; set; }
    }
}
