/*
 * Declares the operations on a company's business partners: the partners themselves, their
 * contacts, followers and comments, and the assets (MachineInfo) assigned to them. Every member
 * but ValidateNumbers takes the company id first. Partners and contacts are keyed by int ids,
 * while assets use long ids.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Partner
{
    /// <summary>
    /// The remote service that BusinessPartnerProvider calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface IBusinessPartnerProvider
    {
        int AddContact(string companyid, int partnerid, ContactInfo contact);
        void AddFollowers(string companyid, int partnerid, FollowerInfo[] followers);
        int AddNewPartner(string companyid, BusinessPartnerInfo partner);
        void AssignMachines(string companyid, int partnerid, long[] assetids);
        /// <summary>
        /// Deleting a contact or a follower needs only its own id, not the partner id, unlike
        /// UpdateContact, which takes both.
        /// </summary>
        void DeleteContact(string companyid, int contactid);
        void DeleteFollower(string companyid, int followerid);
        void DeletePartner(string companyid, int partnerid);
        /// <summary>
        /// Takes a partner id and returns its assets, whereas GetAssignedPartnersByMachine goes the
        /// other way, from one long asset id to partners.
        /// </summary>
        MachineInfo[] GetAssignedMachines(string companyid, int partnerid);
        BusinessPartnerInfo[] GetAssignedPartnersByMachine(string companyid, long assetid);
        CommentInfo[] GetComments(string companyid, int partnerid);
        ContactInfo[] GetContacts(string companyid, int partnerid);
        FollowerInfo[] GetFollowers(string companyid, int partnerid);
        BusinessPartnerInfo GetPartner(string companyid, int partnerid);
        BusinessPartnerInfo[] GetPartners(string companyid, string searchtext);
        void RemoveAssignedMachines(string companyid, int partnerid, long[] assetids);
        void SubmitComment(string companyid, int partnerid, string comment, bool updatenextfollowuptime);
        void UpdateContact(string companyid, int partnerid, ContactInfo contact);
        void UpdatePartner(string companyid, BusinessPartnerInfo partner);
        string[] ValidateNumbers(string[] numbers);
    }
}
