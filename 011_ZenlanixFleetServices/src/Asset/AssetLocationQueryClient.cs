using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// Client proxy for asset locations: trips, on/off timelines and the primary location source.
    /// </summary>
    public class AssetLocationQueryClient : Zenlanix.Standard.RemoteClientBase, IAssetLocationQueryClient
    {
        private static readonly string CLASSNAME = typeof(IAssetLocationQueryClient).FullName;

        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(OnOffEventItem), typeof(OnOffEventItem[]),
            typeof(AssetTripInfo), typeof(AssetTripInfo[]),
            typeof(AssetsOnOffEvent), typeof(AssetsOnOffEvent[]),
            typeof(AssetLocationInfo), typeof(AssetLocationInfo[])
        };

        static AssetLocationQueryClient()
        {
            RegisterKnownTypes();
        }

        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        public AssetLocationQueryClient(string[] servers)
            : base(servers) { }

        public AssetLocationQueryClient(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        public OnOffEventItem[] GetAssetOnOffTimeline(string companyid, long assetid, DateTime date)
        {
            return Invoke_<OnOffEventItem[]>("GetAssetOnOffTimeline", companyid, assetid, date);
        }

        public AssetTripInfo[] GetAssetTripLins(string companyid, long assetid, DateTime from, DateTime to)
        {
            return Invoke_<AssetTripInfo[]>("GetAssetTripLins", companyid, assetid, from, to);
        }

        /// <summary>
        /// Where the asset was from "from" to "to": only the points of its trips when onlytrips; from
        /// one data source, or the primary ones when datasource is empty.
        /// </summary>
        public AssetLocationInfo[] GetAssetLocationHistory(string companyid, long assetid, DateTime from, DateTime to, bool onlytrips, string datasource)
        {
            return Invoke_<AssetLocationInfo[]>("GetAssetLocationHistory", companyid, assetid, from, to, onlytrips, datasource);
        }

        public AssetsOnOffEvent[] GetAssetsOnOffTimeline(string companyid, long[] assetids, DateTime date)
        {
            return Invoke_<AssetsOnOffEvent[]>("GetAssetsOnOffTimeline", companyid, assetids, date);
        }

        /// <summary>
        /// The primary location source of the asset as { datasource, subsource }.
        /// </summary>
        public string[] _GetLocationPrimaryDataSource(string companyid, long assetid)
        {
            return Invoke_<string[]>("_GetLocationPrimaryDataSource", companyid, assetid);
        }

        /// <summary>
        /// Item1 is the data source and Item2 the sub source; null when the service returns none.
        /// </summary>
        public Tuple<string, string> GetLocationPrimaryDataSource(string companyid, long assetid)
        {
            var ss = _GetLocationPrimaryDataSource(companyid, assetid);
            if (ss == null || ss.Length == 0)
                return null;
            return new Tuple<string, string>(ss[0], ss.Length > 1 ? ss[1] : null);
        }
    }
}
