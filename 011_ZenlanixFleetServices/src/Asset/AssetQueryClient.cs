/*
 * Forwards each asset query to a remote service through the base class's Invoke_, naming the
 * remote method by a string literal and passing the arguments in the order given. The full name of
 * IAssetQueryClient is returned as ServiceTypeClassName. The DataTypes list is handed to
 * RegisterKnownTypes when the type is first used. The class keeps no state beyond these statics
 * and the servers and channel given to the base constructor, and each method makes one call and
 * returns whatever Invoke_ gives back.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// Client proxy for the asset queries: basic and detail records, current meter readings, rentals,
    /// asset groups and the users that may see an asset.
    /// </summary>
    public class AssetQueryClient : Zenlanix.Standard.RemoteClientBase, IAssetQueryClient
    {
        /// <summary>
        /// FullName includes the namespace, so this value changes if IAssetQueryClient is renamed
        /// or moved; it is computed once, during type initialization.
        /// </summary>
        private static readonly string CLASSNAME = typeof(IAssetQueryClient).FullName;

        /// <summary>
        /// Every class that a method below returns or takes is listed here together with its array
        /// type, so a new one belongs here in both forms.
        /// </summary>
        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(AssetBasicInfo), typeof(AssetBasicInfo[]),
            typeof(AssetEngineHoursInfo), typeof(AssetEngineHoursInfo[]),
            typeof(AssetFuelusedInfo), typeof(AssetFuelusedInfo[]),
            typeof(AssetIdlehoursInfo), typeof(AssetIdlehoursInfo[]),
            typeof(AssetLocationInfo), typeof(AssetLocationInfo[]),
            typeof(AssetOdometerInfo), typeof(AssetOdometerInfo[]),
            typeof(AssetRentalSimpleInfo), typeof(AssetRentalSimpleInfo[]),
            typeof(AssetDetailInfo), typeof(AssetDetailInfo[]),
            typeof(AssetExtInfo), typeof(AssetExtInfo[]),
            typeof(AssetGroupInfo), typeof(AssetGroupInfo[]),
            typeof(AssetHistoryInfo), typeof(AssetHistoryInfo[]),
            typeof(AssetListItem2Info), typeof(AssetListItem2Info[]),
            typeof(AssetListItemInfo), typeof(AssetListItemInfo[]),
            typeof(AssetRentalInfo), typeof(AssetRentalInfo[]),
            typeof(AssetSummaryInfo), typeof(AssetSummaryInfo[]),
            typeof(CalampHourInfo), typeof(CalampHourInfo[]),
            typeof(Zenlanix.Fleet.Services.User.UserInfo), typeof(Zenlanix.Fleet.Services.User.UserInfo[])
        };

        /// <summary>
        /// Runs before the first instance is created or any other static member is used; static
        /// field initializers run first, so DataTypes is already filled when this runs.
        /// </summary>
        static AssetQueryClient()
        {
            RegisterKnownTypes();
        }

        /// <summary>
        /// Public so callers can register the types without creating a client; each call passes the
        /// same array to the RegisterKnownTypes overload that takes a Type array.
        /// </summary>
        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        /// <summary>
        /// Passes the server list to the base class; the next constructor also passes a transfer
        /// channel.
        /// </summary>
        public AssetQueryClient(string[] servers)
            : base(servers) { }

        public AssetQueryClient(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        /// <summary>
        /// Gives the base class the interface's full name, not this client's, as the service type
        /// name.
        /// </summary>
        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        /// <summary>
        /// Void remote calls use the non-generic Invoke_, so no result is read;
        /// SaveUserAssetGroups, SaveUserAssetTypes and SaveUserAssets work the same way.
        /// </summary>
        public void DeleteAssetRental(string companyid, long rentalid, string useriid)
        {
            Invoke_("DeleteAssetRental", companyid, rentalid, useriid);
        }

        /// <summary>
        /// The remote method name is a string literal, so renaming this C# method leaves the call
        /// unchanged. This overload sends only companyid; the others add assetids and filterstatus,
        /// and searchtxt before them.
        /// </summary>
        public AssetBasicInfo[] GetAssetBasicInfo(string companyid)
        {
            return Invoke_<AssetBasicInfo[]>("GetAssetBasicInfo", companyid);
        }

        /// <summary>
        /// Same remote method as the other overloads; the server tells them apart by the argument count.
        /// </summary>
        public AssetBasicInfo[] GetAssetBasicInfo(string companyid, long[] assetids, int filterstatus)
        {
            return Invoke_<AssetBasicInfo[]>("GetAssetBasicInfo", companyid, assetids, filterstatus);
        }

        public AssetBasicInfo[] GetAssetBasicInfo(string companyid, string searchtxt, long[] assetids, int filterstatus)
        {
            return Invoke_<AssetBasicInfo[]>("GetAssetBasicInfo", companyid, searchtxt, assetids, filterstatus);
        }

        public AssetBasicInfo GetAssetBasicInfoByID(string companyid, long assetid)
        {
            return Invoke_<AssetBasicInfo>("GetAssetBasicInfoByID", companyid, assetid);
        }

        /// <summary>
        /// The default for filterstatus is filled in at the call site, so
        /// GetAssetBasicInfoByUser(c, "x", u) sends (c, "x", u, 0).
        /// </summary>
        public AssetBasicInfo[] GetAssetBasicInfoByUser(string companyid, string searchtxt, string useriid, int filterstatus = 0)
        {
            return Invoke_<AssetBasicInfo[]>("GetAssetBasicInfoByUser", companyid, searchtxt, useriid, filterstatus);
        }

        /// <summary>
        /// This and the current-reading calls after it take one asset and return an array rather
        /// than a single reading; each item carries its own DataSource, SubSource and IsPrimary
        /// flag.
        /// </summary>
        public AssetEngineHoursInfo[] GetAssetCurrentEngineHours(string companyid, long assetid)
        {
            return Invoke_<AssetEngineHoursInfo[]>("GetAssetCurrentEngineHours", companyid, assetid);
        }

        public AssetFuelusedInfo[] GetAssetCurrentFuelUsed(string companyid, long assetid)
        {
            return Invoke_<AssetFuelusedInfo[]>("GetAssetCurrentFuelUsed", companyid, assetid);
        }

        public AssetIdlehoursInfo[] GetAssetCurrentIdleHours(string companyid, long assetid)
        {
            return Invoke_<AssetIdlehoursInfo[]>("GetAssetCurrentIdleHours", companyid, assetid);
        }

        public AssetLocationInfo[] GetAssetCurrentLocation(string companyid, long assetid)
        {
            return Invoke_<AssetLocationInfo[]>("GetAssetCurrentLocation", companyid, assetid);
        }

        public AssetOdometerInfo[] GetAssetCurrentOdometer(string companyid, long assetid)
        {
            return Invoke_<AssetOdometerInfo[]>("GetAssetCurrentOdometer", companyid, assetid);
        }

        public AssetRentalSimpleInfo GetAssetCurrentRentalSimpleInfo(string companyid, long assetid)
        {
            return Invoke_<AssetRentalSimpleInfo>("GetAssetCurrentRentalSimpleInfo", companyid, assetid);
        }

        public AssetDetailInfo GetAssetDetailInfo(string companyid, long assetid)
        {
            return Invoke_<AssetDetailInfo>("GetAssetDetailInfo", companyid, assetid);
        }

        /// <summary>
        /// provider is sent unchanged as the third argument; nothing here checks it.
        /// </summary>
        public AssetExtInfo GetAssetExtInfo(string companyid, long assetid, string provider)
        {
            return Invoke_<AssetExtInfo>("GetAssetExtInfo", companyid, assetid, provider);
        }

        /// <summary>
        /// searchtext comes before useriid here, as in GetAssetRentals and GetAssetBasicInfoByUser.
        /// </summary>
        public AssetGroupInfo[] GetAssetGroups(string companyid, string searchtext, string useriid)
        {
            return Invoke_<AssetGroupInfo[]>("GetAssetGroups", companyid, searchtext, useriid);
        }

        public AssetHistoryInfo[] GetAssetHistorys(string companyid, long assetid, DateTime from, DateTime to, string filter)
        {
            return Invoke_<AssetHistoryInfo[]>("GetAssetHistorys", companyid, assetid, from, to, filter);
        }

        /// <summary>
        /// vin and filterstatus follow searchtext and useriid; GetAssetListItemsByUser takes
        /// useriid first instead.
        /// </summary>
        public AssetListItem2Info[] GetAssetListItem2ByUser(string companyid, string searchtext, string useriid, bool vin, int filterstatus)
        {
            return Invoke_<AssetListItem2Info[]>("GetAssetListItem2ByUser", companyid, searchtext, useriid, vin, filterstatus);
        }

        /// <summary>
        /// Unlike the other by-user searches, this takes useriid before searchtext, and since both
        /// are strings a swapped call still compiles. machineids and makeids are string arrays
        /// while jobsiteids is a long array; all are sent as given.
        /// </summary>
        public AssetListItemInfo[] GetAssetListItemsByUser(string companyid, string useriid, string searchtext, bool vin, int filterstatus, bool aow, string[] machineids, long[] jobsiteids, string[] makeids)
        {
            return Invoke_<AssetListItemInfo[]>("GetAssetListItemsByUser", companyid, useriid, searchtext, vin, filterstatus, aow, machineids, jobsiteids, makeids);
        }

        /// <summary>
        /// Returns plain strings rather than typed items, as GetAssetPMScheduleNames does.
        /// </summary>
        public string[] GetAssetPMAlertMessagess(string companyid, long assetid)
        {
            return Invoke_<string[]>("GetAssetPMAlertMessagess", companyid, assetid);
        }

        public string[] GetAssetPMScheduleNames(string companyid, long assetid)
        {
            return Invoke_<string[]>("GetAssetPMScheduleNames", companyid, assetid);
        }

        /// <summary>
        /// Returns an array of rental records for one rentalid, while GetAssetRentalInfo returns a
        /// single one.
        /// </summary>
        public AssetRentalInfo[] GetAssetRentalChangeHistory(string companyid, long rentalid)
        {
            return Invoke_<AssetRentalInfo[]>("GetAssetRentalChangeHistory", companyid, rentalid);
        }

        public AssetRentalInfo GetAssetRentalInfo(string companyid, long rentalid)
        {
            return Invoke_<AssetRentalInfo>("GetAssetRentalInfo", companyid, rentalid);
        }

        public AssetRentalInfo[] GetAssetRentals(string companyid, string searchtext, string useriid)
        {
            return Invoke_<AssetRentalInfo[]>("GetAssetRentals", companyid, searchtext, useriid);
        }

        public AssetSummaryInfo GetAssetSummaryInfo(string companyid, long assetid)
        {
            return Invoke_<AssetSummaryInfo>("GetAssetSummaryInfo", companyid, assetid);
        }

        /// <summary>
        /// groupid is a string, matching the string Id of AssetGroupInfo.
        /// </summary>
        public AssetBasicInfo[] GetAssetsByAssetGroup(string companyid, string groupid)
        {
            return Invoke_<AssetBasicInfo[]>("GetAssetsByAssetGroup", companyid, groupid);
        }

        /// <summary>
        /// Takes many asset ids at once, unlike GetAssetCurrentOdometer, which takes one.
        /// </summary>
        public AssetOdometerInfo[] GetAssetsCurrentPrimaryOdometer(string companyid, long[] assetids)
        {
            return Invoke_<AssetOdometerInfo[]>("GetAssetsCurrentPrimaryOdometer", companyid, assetids);
        }

        /// <summary>
        /// Returns a long array, not asset records.
        /// </summary>
        public long[] GetAvailableAssetsForUsers(string companyid, string useriid)
        {
            return Invoke_<long[]>("GetAvailableAssetsForUsers", companyid, useriid);
        }

        /// <summary>
        /// Sends the hours value, its uom and asoftime along with the asset, and returns
        /// CalampHourInfo rows.
        /// </summary>
        public CalampHourInfo[] GetCalampHourHistoryPreview(string companyid, long assetid, double enginehours, string uom, DateTime asoftime)
        {
            return Invoke_<CalampHourInfo[]>("GetCalampHourHistoryPreview", companyid, assetid, enginehours, uom, asoftime);
        }

        /// <summary>
        /// The three variants below take one asset, many assets or one jobsite, and each returns
        /// UserInfo records from the User namespace.
        /// </summary>
        public Zenlanix.Fleet.Services.User.UserInfo[] GetUsersAvailableForAsset(string companyid, long assetid)
        {
            return Invoke_<Zenlanix.Fleet.Services.User.UserInfo[]>("GetUsersAvailableForAsset", companyid, assetid);
        }

        public Zenlanix.Fleet.Services.User.UserInfo[] GetUsersAvailableForAssets(string companyid, long[] assetids)
        {
            return Invoke_<Zenlanix.Fleet.Services.User.UserInfo[]>("GetUsersAvailableForAssets", companyid, assetids);
        }

        public Zenlanix.Fleet.Services.User.UserInfo[] GetUsersAvailableForJobsite(string companyid, long jobsiteid)
        {
            return Invoke_<Zenlanix.Fleet.Services.User.UserInfo[]>("GetUsersAvailableForJobsite", companyid, jobsiteid);
        }

        public bool IsCalampPrimaryLocation(string companyid, long assetid)
        {
            return Invoke_<bool>("IsCalampPrimaryLocation", companyid, assetid);
        }

        /// <summary>
        /// Sends the whole AssetRentalInfo object with the user and returns the long that the
        /// service gives back.
        /// </summary>
        public long SaveAssetRental(string companyid, AssetRentalInfo rental, string useriid)
        {
            return Invoke_<long>("SaveAssetRental", companyid, rental, useriid);
        }

        /// <summary>
        /// Groups and types are sent as string id arrays, assets as a long array.
        /// </summary>
        public void SaveUserAssetGroups(string companyid, string useriid, string[] groupids)
        {
            Invoke_("SaveUserAssetGroups", companyid, useriid, groupids);
        }

        public void SaveUserAssetTypes(string companyid, string useriid, string[] typeids)
        {
            Invoke_("SaveUserAssetTypes", companyid, useriid, typeids);
        }

        public void SaveUserAssets(string companyid, string useriid, long[] assetids)
        {
            Invoke_("SaveUserAssets", companyid, useriid, assetids);
        }

        /// <summary>
        /// assetid comes before useriid here.
        /// </summary>
        public AssetRentalInfo[] SearchRentalsByAsset(string companyid, long assetid, string useriid)
        {
            return Invoke_<AssetRentalInfo[]>("SearchRentalsByAsset", companyid, assetid, useriid);
        }
    }
}
