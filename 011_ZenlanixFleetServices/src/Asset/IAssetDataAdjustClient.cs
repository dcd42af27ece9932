/*
 * Declares the operations of the asset adjustment service: manual engine hour and odometer
 * entries, adjustments and their history, asset flag and primary data source changes, lookups by
 * VIN, make and model, attribute reads and writes, merges, deletes and user assignment. Every
 * method takes companyid first. Most writes end with useriid, but a few put it earlier, so check
 * the position of each string argument against the signature. The values passed and returned are
 * the data items of this namespace, plus UserInfo from the User namespace.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// The remote service that AssetDataAdjustClient calls; its full name is the service class name sent with each request.
    /// </summary>
    public interface IAssetDataAdjustClient
    {
        /// <summary>
        /// useriid comes third, before the value, while notes comes last; both are strings, so
        /// swapping them still compiles. No unit is passed for engine hours.
        /// </summary>
        void AddManuallyInputEngineHours(string companyid, long assetid, string useriid, double enginehours, DateTime asoftime, string notes);
        /// <summary>
        /// Same order as the engine hour entry, with uom added after the odometer value.
        /// </summary>
        void AddManuallyInputOdometer(string companyid, long assetid, string useriid, double odometer, string uom, DateTime asoftime, string notes);
        /// <summary>
        /// Takes the reading date twice, as enginehoursdate and utcenginehoursdate, and here notes
        /// comes before useriid, the reverse of the manual entry methods.
        /// </summary>
        void AdjustEngineHours(string companyid, long assetid, string datasource, DateTime enginehoursdate, DateTime utcenginehoursdate, double enginehours, string notes, string useriid);
        /// <summary>
        /// uom, notes and useriid are three strings in a row, so a misordered call compiles.
        /// </summary>
        void AdjustOdometer(string companyid, long assetid, string datasource, DateTime odometerdate, DateTime utcodometerdate, double odometer, string uom, string notes, string useriid);
        void AssignAssetsToUser(string companyid, string useriid, long[] assetids);
        /// <summary>
        /// The five Change...Property methods share one signature: a bool value, then notes and
        /// useriid.
        /// </summary>
        void ChangeAssetAttachmentProperty(string companyid, long assetid, bool value, string notes, string useriid);
        void ChangeAssetHideProperty(string companyid, long assetid, bool value, string notes, string useriid);
        void ChangeAssetOnRoadProperty(string companyid, long assetid, bool value, string notes, string useriid);
        void ChangeAssetPreloadedProperty(string companyid, long assetid, bool value, string notes, string useriid);
        void ChangeAssetTelematicsProperty(string companyid, long assetid, bool value, string notes, string useriid);
        /// <summary>
        /// The six Change...PrimaryDataSource methods share one signature, with datasource,
        /// subsource, notes and useriid as four strings in a row.
        /// </summary>
        void ChangeEngineHoursPrimaryDataSource(string companyid, long assetid, string datasource, string subsource, string notes, string useriid);
        void ChangeFuelRemainingPrimaryDataSource(string companyid, long assetid, string datasource, string subsource, string notes, string useriid);
        void ChangeFuelUsedPrimaryDataSource(string companyid, long assetid, string datasource, string subsource, string notes, string useriid);
        void ChangeIdlehoursPrimaryDataSource(string companyid, long assetid, string datasource, string subsource, string notes, string useriid);
        void ChangeLocationPrimaryDataSource(string companyid, long assetid, string datasource, string subsource, string notes, string useriid);
        void ChangeOdometerPrimaryDataSource(string companyid, long assetid, string datasource, string subsource, string notes, string useriid);
        void DeleteAsset(string companyid, long assetid, string useriid);
        void DeleteAssetGroup(string companyid, string groupid, string useriid);
        /// <summary>
        /// Returns a single id from VIN, make and model names, while FindAssetsByVIN returns an
        /// array of ids for a VIN alone.
        /// </summary>
        long FindAsset(string companyid, string vin, string makename, string modelname);
        long[] FindAssetsByVIN(string companyid, string vin);
        AttachmentAttributeInfo GetAssetAttachmentAttribute(string companyid, long assetid);
        Zenlanix.Fleet.Services.User.UserInfo[] GetAssetContacts(string companyid, long assetid);
        AssetFuelusedInfo[] GetAssetCurrentFuelRemaining(string companyid, long assetid, bool includeall);
        string[] GetAssetDatasources(string companyid, long assetid);
        AssetDetailInfo2 GetAssetDetailInfo2(string companyid, long assetid);
        /// <summary>
        /// The four as-of time queries take a datasource and subsource pair and return a plain
        /// DateTime, not a nullable one.
        /// </summary>
        DateTime GetAssetEngineHourMaximumAsofTime(string companyid, long assetid, string datasource, string subsource, bool includeall);
        DateTime GetAssetEngineHourMinimumAsofTime(string companyid, long assetid, string datasource, string subsource, bool includeall);
        DateTime GetAssetOdometerMaximumAsofTime(string companyid, long assetid, string datasource, string subsource, bool includeall);
        DateTime GetAssetOdometerMinimumAsofTime(string companyid, long assetid, string datasource, string subsource, bool includeall);
        int[] GetAssetTypesInUse(string companyid);
        AssetListItemInfo[] GetAssetsAssignedToUser(string companyid, string useriid);
        /// <summary>
        /// Each preview method takes a reading value, its uom and asoftime, and returns rows of
        /// that source's own history type.
        /// </summary>
        CalampOdoInfo[] GetCalampOdometerHistoryPreview(string companyid, long assetid, double odometer, string uom, DateTime asoftime);
        AssetEngineHoursAdjustInfo[] GetEngineHoursAdjustmentHistory(string companyid, long assetid, DateTime from, DateTime to);
        MachineAttributes GetMachineAttributes(string companyid, long assetid);
        MachineOtherInfo GetMachineOtherInfo(string companyid, long assetid);
        CalampHourInfo[] GetMostRecentCalampHourHistory(string companyid, long assetid);
        CalampOdoInfo[] GetMostRecentCalampOdometerHistory(string companyid, long assetid);
        OEMDD2HourInfo[] GetMostRecentOEMDD2HourHistory(string companyid, long assetid);
        PedigreeHourInfo[] GetMostRecentPedigreeHourHistory(string companyid, long assetid);
        PedigreeOdoInfo[] GetMostRecentPedigreeOdometerHistory(string companyid, long assetid);
        SmartWitnessOdoInfo[] GetMostRecentSmartWitnessOdometerHistory(string companyid, long assetid);
        OEMDD2HourInfo[] GetOEMDD2HourHistoryPreview(string companyid, long assetid, double enginehours, string uom, DateTime asoftime);
        AssetOdometerAdjustInfo[] GetOdometerAdjustmentHistory(string companyid, long assetid, DateTime from, DateTime to);
        PedigreeHourInfo[] GetPedigreeHourHistoryPreview(string companyid, long assetid, double enginehours, string uom, DateTime asoftime);
        PedigreeOdoInfo[] GetPedigreeOdometerHistoryPreview(string companyid, long assetid, double odometer, string uom, DateTime asoftime);
        SmartWitnessOdoInfo[] GetSmartWitnessOdometerHistoryPreview(string companyid, long assetid, double odometer, string uom, DateTime asoftime);
        /// <summary>
        /// fromassetid and toassetid are both long, so reversing them compiles without warning.
        /// </summary>
        void MergeAsset(string companyid, long fromassetid, long toassetid, string useriid);
        void RemoveAssignedAssetsFromUser(string companyid, string useriid, long[] assetids);
        void UpdataAssetGroup(string companyid, AssetGroupInfo group, string useriid);
        /// <summary>
        /// Unlike GetAssetAttachmentAttribute, this takes no assetid parameter; only companyid,
        /// info and useriid.
        /// </summary>
        void UpdateAssetAttachmentAttribute(string companyid, AttachmentAttributeInfo info, string useriid);
        /// <summary>
        /// Returns a long. contactids and groupids go as string arrays, whereas MachineOtherInfo
        /// holds the same kinds of ids as comma separated strings.
        /// </summary>
        long UpdateAssetInfo(string companyid, AssetDetailInfo2 asset, string[] contactids, string[] groupids, string useriid);
        /// <summary>
        /// Writes the shape that GetMachineAttributes returns: categories and tabs in one
        /// MachineAttributes object.
        /// </summary>
        void UpdateMachineAttributes(string companyid, long assetid, MachineAttributes attributes, string useriid);
    }
}
