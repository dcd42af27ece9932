/*
 * Declares the remote contract for jobsites, the assets on them, user access, jobsite limits and
 * auto-create rules; JobSiteProvider forwards each member under its own name. Jobsite ids are long
 * in most members but strings in AddAssetToJobSites and SaveUserJobsites, so callers convert
 * between the two forms.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.JobSite
{
    /// <summary>
    /// The remote service that JobSiteProvider calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface IJobSiteProvider
    {
        void AddAssetToJobSites(string companyid, string[] jobsiteids, long assetid, string vin);
        void AddAssetsToJobSite(string companyid, long jobsiteid, long[] assetids, bool onsite, string useriid);
        /// <summary>
        /// Changes one asset's on-site flag, where AddAssetsToJobSite sets it for a whole batch.
        /// </summary>
        void ChangeAssetOnSiteState(string companyid, long jobsiteid, long assetid, bool onsite, string useriid);
        void CheckOverUnderTruckingAlert(string companyid, long jobsiteid);
        void DeleteJobSite(string companyid, long jobsiteid, string notes, string useriid);
        void DeleteJobSiteLimit(string companyid, long limitid, string notes, string useriid);
        /// <summary>
        /// Takes the same interval and id array as SaveJobsiteAutoCreateItems.
        /// </summary>
        void DeleteJobsiteAutoCreateItems(string companyid, int intervalinminutes, long[] ids);
        JobSiteAssetItem[] GetAssetsCurrentInJobSite(string companyid, long jobsiteid);
        JobSiteAssetItem[] GetAssetsNotInJobSite(string companyid, long jobsiteid, string searchtext, string useriid);
        BindingMachineItem[] GetBindingMachines(string companyid);
        JobSiteItem GetJobSiteItem(string companyid, long jobsiteid);
        JobSiteItem[] GetJobSiteItems(string companyid, string searchtext, bool activeonly);
        /// <summary>
        /// Adds a types filter placed between searchtext and activeonly.
        /// </summary>
        JobSiteItem[] GetJobSiteItems(string companyid, string searchtext, string[] types, bool activeonly);
        JobSiteLimitItem[] GetJobSiteLimitItems(string companyid, string searchtext);
        User.UserNameInfo[] GetJobisteUserNamesList(string companyid, long jobsiteid);
        JobsiteAutoCreateItem[] GetJobsiteAutoCreateItems(string companyid);
        string[] GetJobsiteTypes(string companyid);
        JobSiteItem[] GetUserJobsites(string companyid, string useriid);
        void RefreshAllJobSites(string companyid, long jobsiteid);
        void RemoveAssetFromJobSite(string companyid, long jobsiteid, long assetid, string useriid);
        /// <summary>
        /// Returns the jobsite id that the per-jobsite asset and limit calls then take.
        /// </summary>
        long SaveJobSite(string companyid, JobSiteItem jobsite, string useriid);
        long SaveJobSiteLimit(string companyid, JobSiteLimitItem limit, string useriid);
        void SaveJobsiteAutoCreateItems(string companyid, int intervalinminutes, long[] ids);
        void SaveUserJobsites(string companyid, string useriid, string[] jobsiteids);
    }
}
