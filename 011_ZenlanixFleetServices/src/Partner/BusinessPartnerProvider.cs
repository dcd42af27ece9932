/*
 * Forwards a company's business partner operations to the remote service, each method passing its
 * own name and arguments to Invoke_ and returning the typed result. A partner is created with
 * AddNewPartner, whose returned id is the partnerid that the contact, follower, comment and
 * machine calls then take. Contacts and followers are deleted by their own ids alone. Assets are
 * linked by their long ids and can be looked up in both directions.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Partner
{
    /// <summary>
    /// Client proxy for a company's business partners (its customers): the partners, their contacts,
    /// followers and comments, and the assets assigned to them.
    /// </summary>
    public class BusinessPartnerProvider : Zenlanix.Standard.RemoteClientBase, IBusinessPartnerProvider
    {
        private static readonly string CLASSNAME = typeof(IBusinessPartnerProvider).FullName;

        /// <summary>
        /// The calls move single records, as GetPartner and AddContact do, as well as arrays, so
        /// each type is listed in both forms.
        /// </summary>
        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(BusinessPartnerInfo), typeof(BusinessPartnerInfo[]),
            typeof(ContactInfo), typeof(ContactInfo[]),
            typeof(FollowerInfo), typeof(FollowerInfo[]),
            typeof(MachineInfo), typeof(MachineInfo[]),
            typeof(CommentInfo), typeof(CommentInfo[])
        };

        static BusinessPartnerProvider()
        {
            RegisterKnownTypes();
        }

        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        public BusinessPartnerProvider(string[] servers)
            : base(servers) { }

        public BusinessPartnerProvider(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        /// <summary>
        /// Returns the id of the new contact.
        /// </summary>
        public int AddContact(string companyid, int partnerid, ContactInfo contact)
        {
            // DeleteContact takes the returned id, while UpdateContact takes the partnerid
            // together with the contact object.
            return Invoke_<int>("AddContact", companyid, partnerid, contact);
        }

        public void AddFollowers(string companyid, int partnerid, FollowerInfo[] followers)
        {
            Invoke_("AddFollowers", companyid, partnerid, followers);
        }

        /// <summary>
        /// Returns the id of the new partner.
        /// </summary>
        public int AddNewPartner(string companyid, BusinessPartnerInfo partner)
        {
            return Invoke_<int>("AddNewPartner", companyid, partner);
        }

        /// <summary>
        /// Asset ids are longs while partner ids are ints; RemoveAssignedMachines undoes this call
        /// with the same arguments.
        /// </summary>
        public void AssignMachines(string companyid, int partnerid, long[] assetids)
        {
            Invoke_("AssignMachines", companyid, partnerid, assetids);
        }

        /// <summary>
        /// No partnerid is sent, so the contact id alone picks the contact within the company.
        /// </summary>
        public void DeleteContact(string companyid, int contactid)
        {
            Invoke_("DeleteContact", companyid, contactid);
        }

        public void DeleteFollower(string companyid, int followerid)
        {
            Invoke_("DeleteFollower", companyid, followerid);
        }

        public void DeletePartner(string companyid, int partnerid)
        {
            Invoke_("DeletePartner", companyid, partnerid);
        }

        public MachineInfo[] GetAssignedMachines(string companyid, int partnerid)
        {
            return Invoke_<MachineInfo[]>("GetAssignedMachines", companyid, partnerid);
        }

        /// <summary>
        /// This is the reverse of GetAssignedMachines: it goes from one asset to the partners that
        /// asset is assigned to.
        /// </summary>
        public BusinessPartnerInfo[] GetAssignedPartnersByMachine(string companyid, long assetid)
        {
            return Invoke_<BusinessPartnerInfo[]>("GetAssignedPartnersByMachine", companyid, assetid);
        }

        public CommentInfo[] GetComments(string companyid, int partnerid)
        {
            return Invoke_<CommentInfo[]>("GetComments", companyid, partnerid);
        }

        public ContactInfo[] GetContacts(string companyid, int partnerid)
        {
            return Invoke_<ContactInfo[]>("GetContacts", companyid, partnerid);
        }

        public FollowerInfo[] GetFollowers(string companyid, int partnerid)
        {
            return Invoke_<FollowerInfo[]>("GetFollowers", companyid, partnerid);
        }

        public BusinessPartnerInfo GetPartner(string companyid, int partnerid)
        {
            return Invoke_<BusinessPartnerInfo>("GetPartner", companyid, partnerid);
        }

        public BusinessPartnerInfo[] GetPartners(string companyid, string searchtext)
        {
            return Invoke_<BusinessPartnerInfo[]>("GetPartners", companyid, searchtext);
        }

        public void RemoveAssignedMachines(string companyid, int partnerid, long[] assetids)
        {
            Invoke_("RemoveAssignedMachines", companyid, partnerid, assetids);
        }

        /// <summary>
        /// updatenextfollowuptime is passed through as given, and the service decides whether the
        /// follow-up time moves.
        /// </summary>
        public void SubmitComment(string companyid, int partnerid, string comment, bool updatenextfollowuptime)
        {
            Invoke_("SubmitComment", companyid, partnerid, comment, updatenextfollowuptime);
        }

        public void UpdateContact(string companyid, int partnerid, ContactInfo contact)
        {
            Invoke_("UpdateContact", companyid, partnerid, contact);
        }

        /// <summary>
        /// No separate partnerid is passed, so the partner object has to carry what identifies the
        /// partner being updated.
        /// </summary>
        public void UpdatePartner(string companyid, BusinessPartnerInfo partner)
        {
            Invoke_("UpdatePartner", companyid, partner);
        }

        /// <summary>
        /// Returns those of the phone numbers that cannot take text messages.
        /// </summary>
        public string[] ValidateNumbers(string[] numbers)
        {
            // This is the only call without a companyid. The cast to object makes the array reach
            // Invoke_ as one argument. With a params object[] parameter, a string[] passed without
            // the cast would be taken as the argument list itself, sending one number per
            // argument.
            return Invoke_<string[]>("ValidateNumbers", (object)numbers);
        }
    }
}
