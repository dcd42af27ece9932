/*
 * Forwards every IPMClient call to the remote service by handing the method name and the
 * arguments, in parameter order, to the inherited Invoke_, and returns the typed result that comes
 * back. A static constructor registers the PM item types and their arrays before the class is
 * first used, and ServiceTypeClassName reports the interface's full name. Instances hold only the
 * server list and optional channel given to the base constructor; none of the methods keep state
 * of their own.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth
{
    /// <summary>
    /// Client proxy for preventive maintenance: schedules, their intervals and assets, and PM alerts.
    /// </summary>
    public class PMClient : Zenlanix.Standard.RemoteClientBase, IPMClient
    {
        /// <summary>
        /// Computed once from the interface type, so renaming or moving IPMClient changes the name
        /// this client reports.
        /// </summary>
        private static readonly string CLASSNAME = typeof(IPMClient).FullName;

        /// <summary>
        /// Each item type is listed with its array form because the calls return arrays as well as
        /// single items; a PM type added to the calls is registered only if it is added here.
        /// </summary>
        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(PMAssetAlertItem), typeof(PMAssetAlertItem[]),
            typeof(PMAssetInfo), typeof(PMAssetInfo[]),
            typeof(PMIntervalItem), typeof(PMIntervalItem[]),
            typeof(PMScheduleItem), typeof(PMScheduleItem[])
        };

        /// <summary>
        /// Runs once, before the first instance is created or a static member is used, so the types
        /// are registered before any call.
        /// </summary>
        static PMClient()
        {
            RegisterKnownTypes();
        }

        /// <summary>
        /// Public so callers can register the types explicitly; calling it first triggers the
        /// static constructor, so registration can run twice.
        /// </summary>
        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        public PMClient(string[] servers)
            : base(servers) { }

        public PMClient(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        /// <summary>
        /// Each string passed to Invoke_ matches its method's name, so a renamed method needs its
        /// string changed with it.
        /// </summary>
        public void DeleteAssetsFromSchedule(string companyid, string scheduleid, long[] assetids, string useriid)
        {
            Invoke_("DeleteAssetsFromSchedule", companyid, scheduleid, assetids, useriid);
        }

        public void DeletePMIntervals(string companyid, string[] intervalids, string useriid)
        {
            Invoke_("DeletePMIntervals", companyid, intervalids, useriid);
        }

        public void DeletePMSchedule(string companyid, string scheduleid, string useriid)
        {
            Invoke_("DeletePMSchedule", companyid, scheduleid, useriid);
        }

        public string GenerateManualPMAlerts(string companyid, long assetid, long pmid, string[] intervalids, string useriid)
        {
            return Invoke_<string>("GenerateManualPMAlerts", companyid, assetid, pmid, intervalids, useriid);
        }

        public void GenerateMissedPMAlert(string companyid, string intervalid, long assetid)
        {
            Invoke_("GenerateMissedPMAlert", companyid, intervalid, assetid);
        }

        public PMAssetAlertItem[] GetPMAssetAlertItems(string companyid, long assetid)
        {
            return Invoke_<PMAssetAlertItem[]>("GetPMAssetAlertItems", companyid, assetid);
        }

        public PMAssetInfo[] GetPMAssets(string companyid, string scheduleid)
        {
            return Invoke_<PMAssetInfo[]>("GetPMAssets", companyid, scheduleid);
        }

        public PMIntervalItem[] GetPMIntervals(string companyid, string scheduleid)
        {
            return Invoke_<PMIntervalItem[]>("GetPMIntervals", companyid, scheduleid);
        }

        /// <summary>
        /// Fetches one schedule by id, with the same loadintervals flag the list calls take.
        /// </summary>
        public PMScheduleItem GetPMScheduleItem(string companyid, string scheduleid, bool loadintervals)
        {
            return Invoke_<PMScheduleItem>("GetPMScheduleItem", companyid, scheduleid, loadintervals);
        }

        public PMScheduleItem[] GetPMScheduleItems(string companyid, string scheduletype, string filtertext, bool loadintervals)
        {
            return Invoke_<PMScheduleItem[]>("GetPMScheduleItems", companyid, scheduletype, filtertext, loadintervals);
        }

        public PMScheduleItem[] GetPMScheduleItemsByAssetID(string companyid, long assetid, string scheduletype, string filtertext, bool loadintervals)
        {
            return Invoke_<PMScheduleItem[]>("GetPMScheduleItemsByAssetID", companyid, assetid, scheduletype, filtertext, loadintervals);
        }

        public void UpdatePMInterval(string companyid, PMIntervalItem interval, string useriid)
        {
            Invoke_("UpdatePMInterval", companyid, interval, useriid);
        }

        public void UpdatePMSchedule(string companyid, PMScheduleItem schedule, string useriid)
        {
            Invoke_("UpdatePMSchedule", companyid, schedule, useriid);
        }

        public void UpdatePMScheduleAsset(string companyid, string scheduleid, PMAssetInfo asset, string useriid)
        {
            Invoke_("UpdatePMScheduleAsset", companyid, scheduleid, asset, useriid);
        }

        /// <summary>
        /// Sends the whole array in one call, while UpdatePMScheduleAsset sends a single asset.
        /// </summary>
        public void UpdatePMScheduleAssets(string companyid, string scheduleid, PMAssetInfo[] assets, string useriid)
        {
            Invoke_("UpdatePMScheduleAssets", companyid, scheduleid, assets, useriid);
        }
    }
}
