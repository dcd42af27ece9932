/*
 * Declares the alert operations served remotely: alert mappings with their sources and items,
 * acknowledged alerts, service descriptions for alert ids, and the asset alert grid. Every method
 * takes companyid first, so each call is scoped to one company.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth
{
    /// <summary>
    /// The remote service that AlertProvider calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface IAlertProvider
    {
        int AddAlertMappingSource(string companyid, AlertMappingSourceInfo source);
        void DeleteAlertMapping(string companyid, long mappingid);
        void DeleteAlertMappingItem(string companyid, long itemid);
        AcknowledgedAlertItem[] GetAcknowledgedAlerts(string companyid, DateTime begindate, DateTime enddate, string[] alerttypes, string[] assetgroups, string searchtext);
        AlertMappingSourceInfo[] GetAlertMappingSource(string companyid, int type);
        AlertMappingInfo[] GetAlertMappings(string companyid, string searchtext, bool includeitems);
        string[] GetAlertServiceDescriptions(string companyid, long[] alertids);
        /// <summary>
        /// The widest query here: a date range plus alert type, asset group, jobsite and category
        /// filters, two integer status codes, search text and the requesting user.
        /// </summary>
        AssetAlertGridViewItem[] GetAssetAlertGridViewItems(string companyid, DateTime begindate, DateTime enddate, string[] alerttypes, string[] assetgroups, string[] jobsites, int assignstatus, int wostatus, string searchtext, string useriid, bool includeuncompleted, string[] categories);
        long SaveAlertMapping(string companyid, AlertMappingInfo mapping);
        long SaveAlertMappingItem(string companyid, AlertMappingItem item);
    }
}
