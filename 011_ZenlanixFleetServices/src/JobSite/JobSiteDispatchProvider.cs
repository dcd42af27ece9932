/*
 * Forwards each jobsite requirement and dispatch operation to the remote service. Every method
 * passes Invoke_ its own name and its parameters in declared order, typed by the generic argument
 * when a value comes back. ServiceTypeClassName hands the base class the interface's full name,
 * and the static constructor registers DataTypes before first use. No instance fields are declared
 * here; call order comes from ids: CreateNewRequirments yields the requirement id that AddDispatch
 * takes, and AddDispatch yields the dispatch ids the later dispatch calls take.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.JobSite
{
    /// <summary>
    /// Client proxy for jobsite requirements (assets a jobsite needs for a time), the dispatches of
    /// assets that fill them, and the asset schedules.
    /// </summary>
    public class JobSiteDispatchProvider : Zenlanix.Standard.RemoteClientBase, IJobSiteDispatchProvider
    {
        /// <summary>
        /// Cached interface name; renaming or moving IJobSiteDispatchProvider changes what
        /// ServiceTypeClassName returns.
        /// </summary>
        private static readonly string CLASSNAME = typeof(IJobSiteDispatchProvider).FullName;

        /// <summary>
        /// Lists four data types, each with its array form; AssetScheduleInfo is in no signature
        /// but travels inside DispatchAssetInfo.Schedules.
        /// </summary>
        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(JobSiteRequirmentInfo), typeof(JobSiteRequirmentInfo[]),
            typeof(JobSiteAssetDispatchInfo), typeof(JobSiteAssetDispatchInfo[]),
            typeof(DispatchAssetInfo), typeof(DispatchAssetInfo[]),
            typeof(AssetScheduleInfo), typeof(AssetScheduleInfo[])
        };

        /// <summary>
        /// Static field initializers run first, so DataTypes is set when this registers it once,
        /// before the class is first used.
        /// </summary>
        static JobSiteDispatchProvider()
        {
            RegisterKnownTypes();
        }

        /// <summary>
        /// A first explicit call also triggers the static constructor, so in that case the list is
        /// registered twice.
        /// </summary>
        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        public JobSiteDispatchProvider(string[] servers)
            : base(servers) { }

        /// <summary>
        /// Same as the constructor above, but with a transfer channel the caller chooses.
        /// </summary>
        public JobSiteDispatchProvider(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        /// <summary>
        /// Dispatches the assets to the requirement; returns the ids of the new dispatches.
        /// </summary>
        public long[] AddDispatch(string companyid, long requirementid, JobSiteAssetDispatchInfo[] dispatchs, DispatchAssetInfo[] assets)
        {
            // dispatchs and assets travel as two separate arrays; nothing here pairs them up or
            // compares their lengths.
            return Invoke_<long[]>("AddDispatch", companyid, requirementid, dispatchs, assets);
        }

        public void AssignDispatch(string companyid, long[] dispatchids, long assetid)
        {
            // Assigns the single asset to every dispatch id in the array.
            Invoke_("AssignDispatch", companyid, dispatchids, assetid);
        }

        /// <summary>
        /// Returns the requirement as saved, with its id and its dispatches.
        /// </summary>
        public JobSiteRequirmentInfo CreateNewRequirments(string companyid, JobSiteRequirmentInfo requirement)
        {
            return Invoke_<JobSiteRequirmentInfo>("CreateNewRequirments", companyid, requirement);
        }

        public void DeleteDispatch(string companyid, long[] dispatchids, string notes)
        {
            Invoke_("DeleteDispatch", companyid, dispatchids, notes);
        }

        public void DeleteRequirment(string companyid, long requirementid, string notes)
        {
            // The name string is spelled exactly like the method, Requirment included, so renaming
            // the C# method alone leaves the remote call unchanged.
            Invoke_("DeleteRequirment", companyid, requirementid, notes);
        }

        public JobSiteAssetDispatchInfo[] GetAssetDispatchHistoryByID(string companyid, long dispatchid)
        {
            return Invoke_<JobSiteAssetDispatchInfo[]>("GetAssetDispatchHistoryByID", companyid, dispatchid);
        }

        public JobSiteAssetDispatchInfo[] GetAssetDispatchHistoryByRequirementID(string companyid, long requirementid)
        {
            return Invoke_<JobSiteAssetDispatchInfo[]>("GetAssetDispatchHistoryByRequirementID", companyid, requirementid);
        }

        /// <summary>
        /// latestbegindate, jobsiteids, regions and unscheduledonly mirror GetRequirmentItems, so
        /// the dispatch and requirement lists can share one filter.
        /// </summary>
        public JobSiteAssetDispatchInfo[] GetAssetDispatchItems(string companyid, DateTime latestbegindate, long[] jobsiteids, string[] regions, bool unscheduledonly)
        {
            return Invoke_<JobSiteAssetDispatchInfo[]>("GetAssetDispatchItems", companyid, latestbegindate, jobsiteids, regions, unscheduledonly);
        }

        public JobSiteAssetDispatchInfo[] GetAssetDispatchsByIds(string companyid, long[] dispatchids)
        {
            return Invoke_<JobSiteAssetDispatchInfo[]>("GetAssetDispatchsByIds", companyid, dispatchids);
        }

        public JobSiteAssetDispatchInfo[] GetAssetDispatchsByRequirementIds(string companyid, long[] requirementids)
        {
            return Invoke_<JobSiteAssetDispatchInfo[]>("GetAssetDispatchsByRequirementIds", companyid, requirementids);
        }

        public DispatchAssetInfo[] GetAssetSchedulers(string companyid, long[] assetids, string[] jobsites, string[] regions, int[] assettypes, DateTime begindate, DateTime enddate, int schedules, string reference)
        {
            // Nine arguments go out by position; jobsites and regions are both string[] and the
            // two dates are both DateTime, so swapping either pair compiles and sends each value
            // in the other's place.
            return Invoke_<DispatchAssetInfo[]>("GetAssetSchedulers", companyid, assetids, jobsites, regions, assettypes, begindate, enddate, schedules, reference);
        }

        public DispatchAssetInfo[] GetAvailableAssets(string companyid, int assettype, long jobsiteid, DateTime begindate, DateTime enddate)
        {
            // Finds assets by type, jobsite and date range, while GetAvailableAssetsByRequirement
            // takes only a requirement id.
            return Invoke_<DispatchAssetInfo[]>("GetAvailableAssets", companyid, assettype, jobsiteid, begindate, enddate);
        }

        public DispatchAssetInfo[] GetAvailableAssetsByRequirement(string companyid, long requirementid)
        {
            return Invoke_<DispatchAssetInfo[]>("GetAvailableAssetsByRequirement", companyid, requirementid);
        }

        public JobSiteRequirmentInfo GetRequirementInfo(string companyid, long requirementid)
        {
            return Invoke_<JobSiteRequirmentInfo>("GetRequirementInfo", companyid, requirementid);
        }

        public JobSiteRequirmentInfo[] GetRequirmentHistory(string companyid, DateTime begindate, DateTime enddate, long[] requirementids)
        {
            return Invoke_<JobSiteRequirmentInfo[]>("GetRequirmentHistory", companyid, begindate, enddate, requirementids);
        }

        public JobSiteRequirmentInfo[] GetRequirmentItems(string companyid, DateTime latestbegindate, long[] jobsiteids, string[] regions, bool unscheduledonly)
        {
            return Invoke_<JobSiteRequirmentInfo[]>("GetRequirmentItems", companyid, latestbegindate, jobsiteids, regions, unscheduledonly);
        }

        public void UpdateDispatch(string companyid, JobSiteAssetDispatchInfo dispatch)
        {
            Invoke_("UpdateDispatch", companyid, dispatch);
        }

        public void UpdateDispatchCompleted(string companyid, long dispatchid, bool completed, string useriid)
        {
            // completed is sent as given, so the same call sets or clears the flag.
            Invoke_("UpdateDispatchCompleted", companyid, dispatchid, completed, useriid);
        }
    }
}
