/*
 * Declares the preventive maintenance operations that PMClient forwards one for one: reading and
 * updating schedules, their intervals and assets, removing any of these, and raising PM alerts
 * manually or for a missed interval. Schedules and intervals are addressed by string ids and
 * assets by long ids. Of the changing calls, all but GenerateMissedPMAlert carry the acting user's
 * useriid.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth
{
    /// <summary>
    /// The remote service that PMClient calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface IPMClient
    {
        void DeleteAssetsFromSchedule(string companyid, string scheduleid, long[] assetids, string useriid);
        void DeletePMIntervals(string companyid, string[] intervalids, string useriid);
        void DeletePMSchedule(string companyid, string scheduleid, string useriid);
        string GenerateManualPMAlerts(string companyid, long assetid, long pmid, string[] intervalids, string useriid);
        void GenerateMissedPMAlert(string companyid, string intervalid, long assetid);
        PMAssetAlertItem[] GetPMAssetAlertItems(string companyid, long assetid);
        PMAssetInfo[] GetPMAssets(string companyid, string scheduleid);
        PMIntervalItem[] GetPMIntervals(string companyid, string scheduleid);
        /// <summary>
        /// The loadintervals flag travels with the request; PMScheduleItem starts with an empty
        /// Intervals list, so an empty list alone does not show whether intervals were skipped.
        /// </summary>
        PMScheduleItem GetPMScheduleItem(string companyid, string scheduleid, bool loadintervals);
        PMScheduleItem[] GetPMScheduleItems(string companyid, string scheduletype, string filtertext, bool loadintervals);
        PMScheduleItem[] GetPMScheduleItemsByAssetID(string companyid, long assetid, string scheduletype, string filtertext, bool loadintervals);
        void UpdatePMInterval(string companyid, PMIntervalItem interval, string useriid);
        void UpdatePMSchedule(string companyid, PMScheduleItem schedule, string useriid);
        void UpdatePMScheduleAsset(string companyid, string scheduleid, PMAssetInfo asset, string useriid);
        void UpdatePMScheduleAssets(string companyid, string scheduleid, PMAssetInfo[] assets, string useriid);
    }
}
