using System;
using System.Collections.Generic;
using Zenlanix.Fleet.Services.Asset;

namespace Zenlanix.Fleet.Services.MapView
{
    /// <summary>
    /// Client proxy for the map view: locations, jobsites and asset documents shown on the map, and
    /// video requests.
    /// </summary>
    public class MapViewQueryClient : Zenlanix.Standard.RemoteClientBase, IMapViewQueryClient
    {
        private static readonly string CLASSNAME = typeof(IMapViewQueryClient).FullName;

        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(AssetDocumentInfo), typeof(AssetDocumentInfo[]),
            typeof(MapViewJobSiteItem), typeof(MapViewJobSiteItem[]),
            typeof(MapViewLocationItem), typeof(MapViewLocationItem[]),
            typeof(AssetMapViewPinItem), typeof(AssetMapViewPinItem[]),
            typeof(MapViewAssetItem), typeof(MapViewAssetItem[]),
            typeof(MachineAlertViewQueryParameter),
            typeof(MapAlertViewDefinition), typeof(MapAlertViewDefinition[])
        };

        static MapViewQueryClient()
        {
            RegisterKnownTypes();
        }

        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        public MapViewQueryClient(string[] servers)
            : base(servers) { }

        public MapViewQueryClient(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        public AssetDocumentInfo[] GetAssetDocumentsOnMap(string companyid, long assetid)
        {
            return Invoke_<AssetDocumentInfo[]>("GetAssetDocumentsOnMap", companyid, assetid);
        }

        public MapViewJobSiteItem[] GetAvailableJobSites(string companyid, string useriid, string searchtext, bool includeall)
        {
            return Invoke_<MapViewJobSiteItem[]>("GetAvailableJobSites", companyid, useriid, searchtext, includeall);
        }

        public MapViewLocationItem[] GetContractorAndDealerLocations(string companyid)
        {
            return Invoke_<MapViewLocationItem[]>("GetContractorAndDealerLocations", companyid);
        }

        /// <summary>
        /// The user's assets as map pins: onroad -1 all, 0 off-road, 1 on-road; param, when given,
        /// the alert view whose layers pick the assets; attachment 0 assets, 1 attachments.
        /// </summary>
        public AssetMapViewPinItem[] GetAssets(string companyid, string useriid, string searchtext, int onroad, MachineAlertViewQueryParameter param, bool includenolocation, int attachment)
        {
            return Invoke_<AssetMapViewPinItem[]>("GetAssets", companyid, useriid, searchtext, onroad, param, includenolocation, attachment);
        }

        /// <summary>
        /// The user's assets as the map lists them; null assetids means all of them.
        /// </summary>
        public MapViewAssetItem[] GetAssetBasicInfos(string companyid, string useriid, long[] assetids)
        {
            return Invoke_<MapViewAssetItem[]>("GetAssetBasicInfos", companyid, useriid, assetids);
        }

        public MapAlertViewDefinition[] GetMapAlertViews(string companyid, string viewtype)
        {
            return Invoke_<MapAlertViewDefinition[]>("GetMapAlertViews", companyid, viewtype);
        }

        /// <summary>
        /// Returns an error message, empty when the request was sent.
        /// </summary>
        public string SendSmartWitnessVideoRequestWithTime(string companyid, string useriid, long assetid, bool islivevideo, DateTime time, int duration, long driverid, string username, string email, string phonenumber, string carrier)
        {
            return Invoke_<string>("SendSmartWitnessVideoRequestWithTime", companyid, useriid, assetid, islivevideo, time, duration, driverid, username, email, phonenumber, carrier);
        }
    }
}
