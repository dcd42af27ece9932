/*
 * Declares the asset query service: basic and detailed asset info, current readings, groups, list
 * items by user, rentals and their history, users available for assets or jobsites, and saves of a
 * user's asset, group and type selections. companyid is always the first parameter.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// The remote service that AssetQueryClient calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface IAssetQueryClient
    {
        void DeleteAssetRental(string companyid, long rentalid, string useriid);
        /// <summary>
        /// Three overloads share the name: all assets, a set of ids with filterstatus, and the same
        /// with searchtext added.
        /// </summary>
        AssetBasicInfo[] GetAssetBasicInfo(string companyid);
        AssetBasicInfo[] GetAssetBasicInfo(string companyid, long[] assetids, int filterstatus);
        AssetBasicInfo[] GetAssetBasicInfo(string companyid, string searchtxt, long[] assetids, int filterstatus);
        AssetBasicInfo GetAssetBasicInfoByID(string companyid, long assetid);
        /// <summary>
        /// The default filterstatus of 0 is compiled into calls made through the interface type; a
        /// call through the implementing class uses that class's own default.
        /// </summary>
        AssetBasicInfo[] GetAssetBasicInfoByUser(string companyid, string searchtxt, string useriid, int filterstatus = 0);
        AssetEngineHoursInfo[] GetAssetCurrentEngineHours(string companyid, long assetid);
        AssetFuelusedInfo[] GetAssetCurrentFuelUsed(string companyid, long assetid);
        AssetIdlehoursInfo[] GetAssetCurrentIdleHours(string companyid, long assetid);
        AssetLocationInfo[] GetAssetCurrentLocation(string companyid, long assetid);
        AssetOdometerInfo[] GetAssetCurrentOdometer(string companyid, long assetid);
        AssetRentalSimpleInfo GetAssetCurrentRentalSimpleInfo(string companyid, long assetid);
        AssetDetailInfo GetAssetDetailInfo(string companyid, long assetid);
        AssetExtInfo GetAssetExtInfo(string companyid, long assetid, string provider);
        AssetGroupInfo[] GetAssetGroups(string companyid, string searchtext, string useriid);
        AssetHistoryInfo[] GetAssetHistorys(string companyid, long assetid, DateTime from, DateTime to, string filter);
        /// <summary>
        /// Takes searchtext before useriid, while GetAssetListItemsByUser takes useriid before
        /// searchtext; both are strings, so a swap compiles.
        /// </summary>
        AssetListItem2Info[] GetAssetListItem2ByUser(string companyid, string searchtext, string useriid, bool vin, int filterstatus);
        /// <summary>
        /// Also takes the machineids, jobsiteids and makeids arrays, plus the vin and aow bools.
        /// </summary>
        AssetListItemInfo[] GetAssetListItemsByUser(string companyid, string useriid, string searchtext, bool vin, int filterstatus, bool aow, string[] machineids, long[] jobsiteids, string[] makeids);
        string[] GetAssetPMAlertMessagess(string companyid, long assetid);
        string[] GetAssetPMScheduleNames(string companyid, long assetid);
        AssetRentalInfo[] GetAssetRentalChangeHistory(string companyid, long rentalid);
        AssetRentalInfo GetAssetRentalInfo(string companyid, long rentalid);
        AssetRentalInfo[] GetAssetRentals(string companyid, string searchtext, string useriid);
        AssetSummaryInfo GetAssetSummaryInfo(string companyid, long assetid);
        AssetBasicInfo[] GetAssetsByAssetGroup(string companyid, string groupid);
        /// <summary>
        /// Takes an array of asset ids, unlike GetAssetCurrentOdometer, which takes one id.
        /// </summary>
        AssetOdometerInfo[] GetAssetsCurrentPrimaryOdometer(string companyid, long[] assetids);
        long[] GetAvailableAssetsForUsers(string companyid, string useriid);
        CalampHourInfo[] GetCalampHourHistoryPreview(string companyid, long assetid, double enginehours, string uom, DateTime asoftime);
        /// <summary>
        /// Three lookups of UserInfo: for one asset, for an array of assets and for a jobsite.
        /// </summary>
        Zenlanix.Fleet.Services.User.UserInfo[] GetUsersAvailableForAsset(string companyid, long assetid);
        Zenlanix.Fleet.Services.User.UserInfo[] GetUsersAvailableForAssets(string companyid, long[] assetids);
        Zenlanix.Fleet.Services.User.UserInfo[] GetUsersAvailableForJobsite(string companyid, long jobsiteid);
        bool IsCalampPrimaryLocation(string companyid, long assetid);
        /// <summary>
        /// Returns a long; DeleteAssetRental and GetAssetRentalInfo take a rentalid of that type.
        /// </summary>
        long SaveAssetRental(string companyid, AssetRentalInfo rental, string useriid);
        void SaveUserAssetGroups(string companyid, string useriid, string[] groupids);
        void SaveUserAssetTypes(string companyid, string useriid, string[] typeids);
        /// <summary>
        /// These three saves take useriid before the id array.
        /// </summary>
        void SaveUserAssets(string companyid, string useriid, long[] assetids);
        AssetRentalInfo[] SearchRentalsByAsset(string companyid, long assetid, string useriid);
    }
}
