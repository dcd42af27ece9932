/*
 * Forwards each jobsite operation to the remote service. Every method passes Invoke_ a name
 * matching its own and its parameters in declared order, typed by the generic argument when a
 * result comes back. ServiceTypeClassName supplies the interface's full name, and the static
 * constructor registers DataTypes before first use. SaveJobSite and SaveJobSiteLimit return the
 * ids that the asset, limit and delete calls take afterwards.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.JobSite
{
    /// <summary>
    /// Client proxy for the jobsites of a company: the sites themselves, the assets on them, the
    /// jobsites a user may see, the jobsite limits and the rules that create jobsites automatically.
    /// </summary>
    public class JobSiteProvider : Zenlanix.Standard.RemoteClientBase, IJobSiteProvider
    {
        /// <summary>
        /// Computed once; it follows the interface's name and namespace.
        /// </summary>
        private static readonly string CLASSNAME = typeof(IJobSiteProvider).FullName;

        /// <summary>
        /// Seven data types, each paired with its array form; User.UserNameInfo is here for
        /// GetJobisteUserNamesList.
        /// </summary>
        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(JobSiteItem), typeof(JobSiteItem[]),
            typeof(JobSiteAssetItem), typeof(JobSiteAssetItem[]),
            typeof(JobSiteLimitItem), typeof(JobSiteLimitItem[]),
            typeof(BindingMachineItem), typeof(BindingMachineItem[]),
            typeof(JobsiteAutoCreateItem), typeof(JobsiteAutoCreateItem[]),
            typeof(User.UserNameInfo), typeof(User.UserNameInfo[]),
            typeof(Zenlanix.Standard.StringKeyValue), typeof(Zenlanix.Standard.StringKeyValue[])
        };

        /// <summary>
        /// Registers DataTypes once, after the static fields are set and before the class is first
        /// used.
        /// </summary>
        static JobSiteProvider()
        {
            RegisterKnownTypes();
        }

        /// <summary>
        /// Calling it first also triggers the static constructor, so in that case the types are
        /// registered twice.
        /// </summary>
        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        public JobSiteProvider(string[] servers)
            : base(servers) { }

        /// <summary>
        /// Variant that takes the TransferChannelBase the calls travel over.
        /// </summary>
        public JobSiteProvider(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        /// <summary>
        /// Puts the asset on the jobsites (ids as text); null leaves it where it is and lets the service place it.
        /// </summary>
        public void AddAssetToJobSites(string companyid, string[] jobsiteids, long assetid, string vin)
        {
            // jobsiteids are strings here, unlike the long id in AddAssetsToJobSite; vin is passed
            // unchanged alongside assetid.
            Invoke_("AddAssetToJobSites", companyid, jobsiteids, assetid, vin);
        }

        public void AddAssetsToJobSite(string companyid, long jobsiteid, long[] assetids, bool onsite, string useriid)
        {
            // The single onsite value applies to every asset in the batch.
            Invoke_("AddAssetsToJobSite", companyid, jobsiteid, assetids, onsite, useriid);
        }

        public void ChangeAssetOnSiteState(string companyid, long jobsiteid, long assetid, bool onsite, string useriid)
        {
            Invoke_("ChangeAssetOnSiteState", companyid, jobsiteid, assetid, onsite, useriid);
        }

        public void CheckOverUnderTruckingAlert(string companyid, long jobsiteid)
        {
            Invoke_("CheckOverUnderTruckingAlert", companyid, jobsiteid);
        }

        public void DeleteJobSite(string companyid, long jobsiteid, string notes, string useriid)
        {
            Invoke_("DeleteJobSite", companyid, jobsiteid, notes, useriid);
        }

        public void DeleteJobSiteLimit(string companyid, long limitid, string notes, string useriid)
        {
            Invoke_("DeleteJobSiteLimit", companyid, limitid, notes, useriid);
        }

        public void DeleteJobsiteAutoCreateItems(string companyid, int intervalinminutes, long[] ids)
        {
            // Takes the same interval and id array as SaveJobsiteAutoCreateItems.
            Invoke_("DeleteJobsiteAutoCreateItems", companyid, intervalinminutes, ids);
        }

        public JobSiteAssetItem[] GetAssetsCurrentInJobSite(string companyid, long jobsiteid)
        {
            return Invoke_<JobSiteAssetItem[]>("GetAssetsCurrentInJobSite", companyid, jobsiteid);
        }

        public JobSiteAssetItem[] GetAssetsNotInJobSite(string companyid, long jobsiteid, string searchtext, string useriid)
        {
            // Unlike GetAssetsCurrentInJobSite, this also takes searchtext and useriid.
            return Invoke_<JobSiteAssetItem[]>("GetAssetsNotInJobSite", companyid, jobsiteid, searchtext, useriid);
        }

        /// <summary>
        /// The assets a jobsite can follow (BaseonMachineID).
        /// </summary>
        public BindingMachineItem[] GetBindingMachines(string companyid)
        {
            return Invoke_<BindingMachineItem[]>("GetBindingMachines", companyid);
        }

        public JobSiteItem GetJobSiteItem(string companyid, long jobsiteid)
        {
            return Invoke_<JobSiteItem>("GetJobSiteItem", companyid, jobsiteid);
        }

        public JobSiteItem[] GetJobSiteItems(string companyid, string searchtext, bool activeonly)
        {
            return Invoke_<JobSiteItem[]>("GetJobSiteItems", companyid, searchtext, activeonly);
        }

        /// <summary>
        /// Same remote method as the other overload; types filters on the jobsite types.
        /// </summary>
        public JobSiteItem[] GetJobSiteItems(string companyid, string searchtext, string[] types, bool activeonly)
        {
            // types sits between searchtext and activeonly, so this overload sends four arguments
            // where the other sends three.
            return Invoke_<JobSiteItem[]>("GetJobSiteItems", companyid, searchtext, types, activeonly);
        }

        public JobSiteLimitItem[] GetJobSiteLimitItems(string companyid, string searchtext)
        {
            return Invoke_<JobSiteLimitItem[]>("GetJobSiteLimitItems", companyid, searchtext);
        }

        public User.UserNameInfo[] GetJobisteUserNamesList(string companyid, long jobsiteid)
        {
            return Invoke_<User.UserNameInfo[]>("GetJobisteUserNamesList", companyid, jobsiteid);
        }

        public JobsiteAutoCreateItem[] GetJobsiteAutoCreateItems(string companyid)
        {
            return Invoke_<JobsiteAutoCreateItem[]>("GetJobsiteAutoCreateItems", companyid);
        }

        public string[] GetJobsiteTypes(string companyid)
        {
            return Invoke_<string[]>("GetJobsiteTypes", companyid);
        }

        public JobSiteItem[] GetUserJobsites(string companyid, string useriid)
        {
            return Invoke_<JobSiteItem[]>("GetUserJobsites", companyid, useriid);
        }

        public void RefreshAllJobSites(string companyid, long jobsiteid)
        {
            Invoke_("RefreshAllJobSites", companyid, jobsiteid);
        }

        public void RemoveAssetFromJobSite(string companyid, long jobsiteid, long assetid, string useriid)
        {
            Invoke_("RemoveAssetFromJobSite", companyid, jobsiteid, assetid, useriid);
        }

        /// <summary>
        /// Adds (ID 0 or less) or updates the jobsite; returns its id.
        /// </summary>
        public long SaveJobSite(string companyid, JobSiteItem jobsite, string useriid)
        {
            // The returned id is what GetJobSiteItem, AddAssetsToJobSite and the other per-jobsite
            // calls take.
            return Invoke_<long>("SaveJobSite", companyid, jobsite, useriid);
        }

        /// <summary>
        /// Returns the id of the limit.
        /// </summary>
        public long SaveJobSiteLimit(string companyid, JobSiteLimitItem limit, string useriid)
        {
            // A new jobsite's id comes from SaveJobSite, so that call comes before saving a limit
            // whose JobSiteID refers to it.
            return Invoke_<long>("SaveJobSiteLimit", companyid, limit, useriid);
        }

        public void SaveJobsiteAutoCreateItems(string companyid, int intervalinminutes, long[] ids)
        {
            Invoke_("SaveJobsiteAutoCreateItems", companyid, intervalinminutes, ids);
        }

        public void SaveUserJobsites(string companyid, string useriid, string[] jobsiteids)
        {
            // jobsiteids are strings here, though SaveJobSite returns long ids, so callers convert
            // them.
            Invoke_("SaveUserJobsites", companyid, useriid, jobsiteids);
        }
    }
}
