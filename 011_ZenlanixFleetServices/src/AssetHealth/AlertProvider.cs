/*
 * Forwards IAlertProvider calls to the remote service through the base Invoke_, naming each
 * operation with a string equal to the method's name. It covers acknowledged alerts, the alert
 * grid, alert mappings with their items, and the sources offered in the mapping lists. The static
 * constructor registers the data types before first use, and ServiceTypeClassName returns the
 * interface's full name.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.AssetHealth
{
    /// <summary>
    /// Client proxy for asset alerts and the mapping of device codes to alert types and categories.
    /// </summary>
    public class AlertProvider : Zenlanix.Standard.RemoteClientBase, IAlertProvider
    {
        /// <summary>
        /// The interface's full name, returned by ServiceTypeClassName.
        /// </summary>
        private static readonly string CLASSNAME = typeof(IAlertProvider).FullName;

        /// <summary>
        /// Element and array forms of each data item type that this class's methods pass or return.
        /// </summary>
        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(AlertMappingSourceInfo), typeof(AlertMappingSourceInfo[]),
            typeof(AcknowledgedAlertItem), typeof(AcknowledgedAlertItem[]),
            typeof(AlertMappingInfo), typeof(AlertMappingInfo[]),
            typeof(AssetAlertGridViewItem), typeof(AssetAlertGridViewItem[]),
            typeof(AlertMappingItem), typeof(AlertMappingItem[])
        };

        /// <summary>
        /// Runs once, before the first instance or static member is used, so registration happens
        /// even if no caller invokes RegisterKnownTypes.
        /// </summary>
        static AlertProvider()
        {
            RegisterKnownTypes();
        }

        /// <summary>
        /// Public, so the types can also be registered on demand; it passes DataTypes to the base
        /// class overload.
        /// </summary>
        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        public AlertProvider(string[] servers)
            : base(servers) { }

        public AlertProvider(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        /// <summary>
        /// Returns the id of the new source.
        /// </summary>
        public int AddAlertMappingSource(string companyid, AlertMappingSourceInfo source)
        {
            return Invoke_<int>("AddAlertMappingSource", companyid, source);
        }

        /// <summary>
        /// Takes the id of a mapping, while DeleteAlertMappingItem takes the id of an item.
        /// </summary>
        public void DeleteAlertMapping(string companyid, long mappingid)
        {
            Invoke_("DeleteAlertMapping", companyid, mappingid);
        }

        public void DeleteAlertMappingItem(string companyid, long itemid)
        {
            Invoke_("DeleteAlertMappingItem", companyid, itemid);
        }

        /// <summary>
        /// Filters by a date range, by arrays of alert type and asset group strings, and by free
        /// search text.
        /// </summary>
        public AcknowledgedAlertItem[] GetAcknowledgedAlerts(string companyid, DateTime begindate, DateTime enddate, string[] alerttypes, string[] assetgroups, string searchtext)
        {
            return Invoke_<AcknowledgedAlertItem[]>("GetAcknowledgedAlerts", companyid, begindate, enddate, alerttypes, assetgroups, searchtext);
        }

        /// <summary>
        /// type -1 returns the sources of every type.
        /// </summary>
        public AlertMappingSourceInfo[] GetAlertMappingSource(string companyid, int type)
        {
            return Invoke_<AlertMappingSourceInfo[]>("GetAlertMappingSource", companyid, type);
        }

        public AlertMappingInfo[] GetAlertMappings(string companyid, string searchtext, bool includeitems)
        {
            return Invoke_<AlertMappingInfo[]>("GetAlertMappings", companyid, searchtext, includeitems);
        }

        public string[] GetAlertServiceDescriptions(string companyid, long[] alertids)
        {
            return Invoke_<string[]>("GetAlertServiceDescriptions", companyid, alertids);
        }

        /// <summary>
        /// Twelve arguments are forwarded in declaration order. assignstatus and wostatus are
        /// adjacent ints, and searchtext and useriid are adjacent strings, so a reordered call
        /// still compiles.
        /// </summary>
        public AssetAlertGridViewItem[] GetAssetAlertGridViewItems(string companyid, DateTime begindate, DateTime enddate, string[] alerttypes, string[] assetgroups, string[] jobsites, int assignstatus, int wostatus, string searchtext, string useriid, bool includeuncompleted, string[] categories)
        {
            return Invoke_<AssetAlertGridViewItem[]>("GetAssetAlertGridViewItems", companyid, begindate, enddate, alerttypes, assetgroups, jobsites, assignstatus, wostatus, searchtext, useriid, includeuncompleted, categories);
        }

        /// <summary>
        /// Returns the id of the saved mapping.
        /// </summary>
        public long SaveAlertMapping(string companyid, AlertMappingInfo mapping)
        {
            return Invoke_<long>("SaveAlertMapping", companyid, mapping);
        }

        /// <summary>
        /// Returns the id of the saved item.
        /// </summary>
        public long SaveAlertMappingItem(string companyid, AlertMappingItem item)
        {
            // AlertMappingItem carries MappingId, which has the same long type that
            // SaveAlertMapping returns.
            return Invoke_<long>("SaveAlertMappingItem", companyid, item);
        }
    }
}
