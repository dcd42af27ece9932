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
            typeof(MapViewLocationItem), typeof(MapViewLocationItem[])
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
        /// Returns an error message, empty when the request was sent.
        /// </summary>
        public string SendSmartWitnessVideoRequestWithTime(string companyid, string useriid, long assetid, bool islivevideo, DateTime time, int duration, long driverid, string username, string email, string phonenumber, string carrier)
        {
            return Invoke_<string>("SendSmartWitnessVideoRequestWithTime", companyid, useriid, assetid, islivevideo, time, duration, driverid, username, email, phonenumber, carrier);
        }
    }
}
