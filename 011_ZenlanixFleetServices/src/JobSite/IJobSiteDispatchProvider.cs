/*
 * Declares the remote contract for jobsite requirements and the dispatches that fill them;
 * JobSiteDispatchProvider forwards each member under the same name. The requirement
 * CreateNewRequirments returns supplies the id taken by AddDispatch,
 * GetAvailableAssetsByRequirement and the by-requirement history and dispatch queries. The
 * dispatch ids AddDispatch returns then drive AssignDispatch, DeleteDispatch and the lookup and
 * history calls.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.JobSite
{
    /// <summary>
    /// The remote service that JobSiteDispatchProvider calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface IJobSiteDispatchProvider
    {
        long[] AddDispatch(string companyid, long requirementid, JobSiteAssetDispatchInfo[] dispatchs, DispatchAssetInfo[] assets);
        void AssignDispatch(string companyid, long[] dispatchids, long assetid);
        JobSiteRequirmentInfo CreateNewRequirments(string companyid, JobSiteRequirmentInfo requirement);
        /// <summary>
        /// Deletes a batch of dispatches under one shared notes string.
        /// </summary>
        void DeleteDispatch(string companyid, long[] dispatchids, string notes);
        void DeleteRequirment(string companyid, long requirementid, string notes);
        JobSiteAssetDispatchInfo[] GetAssetDispatchHistoryByID(string companyid, long dispatchid);
        JobSiteAssetDispatchInfo[] GetAssetDispatchHistoryByRequirementID(string companyid, long requirementid);
        /// <summary>
        /// Shares its filter parameters with GetRequirmentItems, so one filter set can feed both
        /// lists.
        /// </summary>
        JobSiteAssetDispatchInfo[] GetAssetDispatchItems(string companyid, DateTime latestbegindate, long[] jobsiteids, string[] regions, bool unscheduledonly);
        JobSiteAssetDispatchInfo[] GetAssetDispatchsByIds(string companyid, long[] dispatchids);
        JobSiteAssetDispatchInfo[] GetAssetDispatchsByRequirementIds(string companyid, long[] requirementids);
        /// <summary>
        /// Nine positional parameters, several of the same type, so their order has to agree in the
        /// implementation and in every caller.
        /// </summary>
        DispatchAssetInfo[] GetAssetSchedulers(string companyid, long[] assetids, string[] jobsites, string[] regions, int[] assettypes, DateTime begindate, DateTime enddate, int schedules, string reference);
        DispatchAssetInfo[] GetAvailableAssets(string companyid, int assettype, long jobsiteid, DateTime begindate, DateTime enddate);
        DispatchAssetInfo[] GetAvailableAssetsByRequirement(string companyid, long requirementid);
        JobSiteRequirmentInfo GetRequirementInfo(string companyid, long requirementid);
        JobSiteRequirmentInfo[] GetRequirmentHistory(string companyid, DateTime begindate, DateTime enddate, long[] requirementids);
        JobSiteRequirmentInfo[] GetRequirmentItems(string companyid, DateTime latestbegindate, long[] jobsiteids, string[] regions, bool unscheduledonly);
        void UpdateDispatch(string companyid, JobSiteAssetDispatchInfo dispatch);
        void UpdateDispatchCompleted(string companyid, long dispatchid, bool completed, string useriid);
    }
}
