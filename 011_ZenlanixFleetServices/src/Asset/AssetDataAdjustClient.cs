/*
 * Client proxy for reading and changing asset data on a remote service. Every method is one round
 * trip: it passes an operation name string and its arguments, in order, to the inherited Invoke_,
 * and typed reads name their result type there. Every call takes companyid first; where a user
 * acts, useriid is passed too, and many writes carry a notes string. The static constructor
 * registers DataTypes with the base class before first use, and ServiceTypeClassName gives the
 * base the interface's full name. Reads and writes come in pairs, such as GetMachineAttributes
 * with UpdateMachineAttributes, or GetAssetDetailInfo2 with UpdateAssetInfo.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    /// <summary>
    /// Client proxy for changing asset data: manual meter readings and their adjustments, primary data
    /// sources, asset properties, groups, attachments, attributes and user assignments.
    /// </summary>
    public class AssetDataAdjustClient : Zenlanix.Standard.RemoteClientBase, IAssetDataAdjustClient
    {
        /// <summary>
        /// Interface full name handed to the base class through ServiceTypeClassName.
        /// </summary>
        private static readonly string CLASSNAME = typeof(IAssetDataAdjustClient).FullName;

        /// <summary>
        /// Each payload type sits beside its array type, and UserInfo from the User namespace is
        /// listed for GetAssetContacts.
        /// </summary>
        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(AttachmentAttributeInfo), typeof(AttachmentAttributeInfo[]),
            typeof(AssetFuelusedInfo), typeof(AssetFuelusedInfo[]),
            typeof(AssetDetailInfo2), typeof(AssetDetailInfo2[]),
            typeof(AssetListItemInfo), typeof(AssetListItemInfo[]),
            typeof(CalampOdoInfo), typeof(CalampOdoInfo[]),
            typeof(AssetEngineHoursAdjustInfo), typeof(AssetEngineHoursAdjustInfo[]),
            typeof(MachineAttributes), typeof(MachineAttributes[]),
            typeof(MachineOtherInfo), typeof(MachineOtherInfo[]),
            typeof(CalampHourInfo), typeof(CalampHourInfo[]),
            typeof(OEMDD2HourInfo), typeof(OEMDD2HourInfo[]),
            typeof(PedigreeHourInfo), typeof(PedigreeHourInfo[]),
            typeof(PedigreeOdoInfo), typeof(PedigreeOdoInfo[]),
            typeof(SmartWitnessOdoInfo), typeof(SmartWitnessOdoInfo[]),
            typeof(AssetOdometerAdjustInfo), typeof(AssetOdometerAdjustInfo[]),
            typeof(AssetGroupInfo), typeof(AssetGroupInfo[]),
            typeof(Zenlanix.Fleet.Services.User.UserInfo), typeof(Zenlanix.Fleet.Services.User.UserInfo[])
        };

        /// <summary>
        /// Static field initializers run first, so DataTypes is filled before this registers it;
        /// the body runs once, before the first instance or static member access.
        /// </summary>
        static AssetDataAdjustClient()
        {
            RegisterKnownTypes();
        }

        /// <summary>
        /// Public so the types can be registered without building a proxy.
        /// </summary>
        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        /// <summary>
        /// The server list, and in the second constructor a transfer channel, go straight to the
        /// base class.
        /// </summary>
        public AssetDataAdjustClient(string[] servers)
            : base(servers) { }

        public AssetDataAdjustClient(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        /// <summary>
        /// Unlike the odometer version, engine hours carry no unit argument, and useriid sits
        /// third, before the reading.
        /// </summary>
        public void AddManuallyInputEngineHours(string companyid, long assetid, string useriid, double enginehours, DateTime asoftime, string notes)
        {
            Invoke_("AddManuallyInputEngineHours", companyid, assetid, useriid, enginehours, asoftime, notes);
        }

        /// <summary>
        /// The reading, its unit and its as-of time are sent as given; no conversion happens in
        /// this client.
        /// </summary>
        public void AddManuallyInputOdometer(string companyid, long assetid, string useriid, double odometer, string uom, DateTime asoftime, string notes)
        {
            Invoke_("AddManuallyInputOdometer", companyid, assetid, useriid, odometer, uom, asoftime, notes);
        }

        /// <summary>
        /// The caller supplies both the local and the UTC time of the reading; this client does not
        /// derive one from the other.
        /// </summary>
        public void AdjustEngineHours(string companyid, long assetid, string datasource, DateTime enginehoursdate, DateTime utcenginehoursdate, double enginehours, string notes, string useriid)
        {
            Invoke_("AdjustEngineHours", companyid, assetid, datasource, enginehoursdate, utcenginehoursdate, enginehours, notes, useriid);
        }

        /// <summary>
        /// Same shape as AdjustEngineHours, with uom added after the reading.
        /// </summary>
        public void AdjustOdometer(string companyid, long assetid, string datasource, DateTime odometerdate, DateTime utcodometerdate, double odometer, string uom, string notes, string useriid)
        {
            Invoke_("AdjustOdometer", companyid, assetid, datasource, odometerdate, utcodometerdate, odometer, uom, notes, useriid);
        }

        /// <summary>
        /// The id array goes to Invoke_ unchanged; nothing here removes duplicates or checks for an
        /// empty array.
        /// </summary>
        public void AssignAssetsToUser(string companyid, string useriid, long[] assetids)
        {
            Invoke_("AssignAssetsToUser", companyid, useriid, assetids);
        }

        /// <summary>
        /// The five Change...Property methods share one shape and differ only in the operation name
        /// sent.
        /// </summary>
        public void ChangeAssetAttachmentProperty(string companyid, long assetid, bool value, string notes, string useriid)
        {
            Invoke_("ChangeAssetAttachmentProperty", companyid, assetid, value, notes, useriid);
        }

        public void ChangeAssetHideProperty(string companyid, long assetid, bool value, string notes, string useriid)
        {
            Invoke_("ChangeAssetHideProperty", companyid, assetid, value, notes, useriid);
        }

        public void ChangeAssetOnRoadProperty(string companyid, long assetid, bool value, string notes, string useriid)
        {
            Invoke_("ChangeAssetOnRoadProperty", companyid, assetid, value, notes, useriid);
        }

        public void ChangeAssetPreloadedProperty(string companyid, long assetid, bool value, string notes, string useriid)
        {
            Invoke_("ChangeAssetPreloadedProperty", companyid, assetid, value, notes, useriid);
        }

        public void ChangeAssetTelematicsProperty(string companyid, long assetid, bool value, string notes, string useriid)
        {
            Invoke_("ChangeAssetTelematicsProperty", companyid, assetid, value, notes, useriid);
        }

        /// <summary>
        /// The six primary data source changes share one shape and differ only in the operation
        /// name; datasource and subsource are always passed side by side.
        /// </summary>
        public void ChangeEngineHoursPrimaryDataSource(string companyid, long assetid, string datasource, string subsource, string notes, string useriid)
        {
            Invoke_("ChangeEngineHoursPrimaryDataSource", companyid, assetid, datasource, subsource, notes, useriid);
        }

        public void ChangeFuelRemainingPrimaryDataSource(string companyid, long assetid, string datasource, string subsource, string notes, string useriid)
        {
            Invoke_("ChangeFuelRemainingPrimaryDataSource", companyid, assetid, datasource, subsource, notes, useriid);
        }

        public void ChangeFuelUsedPrimaryDataSource(string companyid, long assetid, string datasource, string subsource, string notes, string useriid)
        {
            Invoke_("ChangeFuelUsedPrimaryDataSource", companyid, assetid, datasource, subsource, notes, useriid);
        }

        public void ChangeIdlehoursPrimaryDataSource(string companyid, long assetid, string datasource, string subsource, string notes, string useriid)
        {
            Invoke_("ChangeIdlehoursPrimaryDataSource", companyid, assetid, datasource, subsource, notes, useriid);
        }

        public void ChangeLocationPrimaryDataSource(string companyid, long assetid, string datasource, string subsource, string notes, string useriid)
        {
            Invoke_("ChangeLocationPrimaryDataSource", companyid, assetid, datasource, subsource, notes, useriid);
        }

        public void ChangeOdometerPrimaryDataSource(string companyid, long assetid, string datasource, string subsource, string notes, string useriid)
        {
            Invoke_("ChangeOdometerPrimaryDataSource", companyid, assetid, datasource, subsource, notes, useriid);
        }

        /// <summary>
        /// Takes the asset id as a long, while DeleteAssetGroup below takes the group id as a
        /// string.
        /// </summary>
        public void DeleteAsset(string companyid, long assetid, string useriid)
        {
            Invoke_("DeleteAsset", companyid, assetid, useriid);
        }

        public void DeleteAssetGroup(string companyid, string groupid, string useriid)
        {
            Invoke_("DeleteAssetGroup", companyid, groupid, useriid);
        }

        /// <summary>
        /// Returns the id of the asset that matches, 0 or less when none does.
        /// </summary>
        public long FindAsset(string companyid, string vin, string makename, string modelname)
        {
            // Test for a value above zero rather than comparing with zero alone, since the result
            // may be negative.
            return Invoke_<long>("FindAsset", companyid, vin, makename, modelname);
        }

        /// <summary>
        /// Needs only the VIN and returns an array of ids, where FindAsset also takes make and
        /// model names and returns a single id.
        /// </summary>
        public long[] FindAssetsByVIN(string companyid, string vin)
        {
            return Invoke_<long[]>("FindAssetsByVIN", companyid, vin);
        }

        /// <summary>
        /// Pairs with UpdateAssetAttachmentAttribute, which sends the same type back.
        /// </summary>
        public AttachmentAttributeInfo GetAssetAttachmentAttribute(string companyid, long assetid)
        {
            return Invoke_<AttachmentAttributeInfo>("GetAssetAttachmentAttribute", companyid, assetid);
        }

        /// <summary>
        /// The contacts (users that are not sign-in users) of the asset.
        /// </summary>
        public Zenlanix.Fleet.Services.User.UserInfo[] GetAssetContacts(string companyid, long assetid)
        {
            return Invoke_<Zenlanix.Fleet.Services.User.UserInfo[]>("GetAssetContacts", companyid, assetid);
        }

        /// <summary>
        /// includeall is sent as a flag; this client does no filtering of its own.
        /// </summary>
        public AssetFuelusedInfo[] GetAssetCurrentFuelRemaining(string companyid, long assetid, bool includeall)
        {
            return Invoke_<AssetFuelusedInfo[]>("GetAssetCurrentFuelRemaining", companyid, assetid, includeall);
        }

        public string[] GetAssetDatasources(string companyid, long assetid)
        {
            return Invoke_<string[]>("GetAssetDatasources", companyid, assetid);
        }

        /// <summary>
        /// Loads the same AssetDetailInfo2 type that UpdateAssetInfo saves.
        /// </summary>
        public AssetDetailInfo2 GetAssetDetailInfo2(string companyid, long assetid)
        {
            return Invoke_<AssetDetailInfo2>("GetAssetDetailInfo2", companyid, assetid);
        }

        /// <summary>
        /// The four as-of time reads share one shape: datasource and subsource pick the source,
        /// includeall is passed through, and a DateTime comes back by value.
        /// </summary>
        public DateTime GetAssetEngineHourMaximumAsofTime(string companyid, long assetid, string datasource, string subsource, bool includeall)
        {
            return Invoke_<DateTime>("GetAssetEngineHourMaximumAsofTime", companyid, assetid, datasource, subsource, includeall);
        }

        public DateTime GetAssetEngineHourMinimumAsofTime(string companyid, long assetid, string datasource, string subsource, bool includeall)
        {
            return Invoke_<DateTime>("GetAssetEngineHourMinimumAsofTime", companyid, assetid, datasource, subsource, includeall);
        }

        public DateTime GetAssetOdometerMaximumAsofTime(string companyid, long assetid, string datasource, string subsource, bool includeall)
        {
            return Invoke_<DateTime>("GetAssetOdometerMaximumAsofTime", companyid, assetid, datasource, subsource, includeall);
        }

        public DateTime GetAssetOdometerMinimumAsofTime(string companyid, long assetid, string datasource, string subsource, bool includeall)
        {
            return Invoke_<DateTime>("GetAssetOdometerMinimumAsofTime", companyid, assetid, datasource, subsource, includeall);
        }

        /// <summary>
        /// Returns bare int ids rather than AssetType records.
        /// </summary>
        public int[] GetAssetTypesInUse(string companyid)
        {
            return Invoke_<int[]>("GetAssetTypesInUse", companyid);
        }

        /// <summary>
        /// Reads what AssignAssetsToUser and RemoveAssignedAssetsFromUser change.
        /// </summary>
        public AssetListItemInfo[] GetAssetsAssignedToUser(string companyid, string useriid)
        {
            return Invoke_<AssetListItemInfo[]>("GetAssetsAssignedToUser", companyid, useriid);
        }

        /// <summary>
        /// Preview reads take a candidate reading, its unit and an as-of time besides the asset,
        /// unlike the GetMostRecent reads, which take only the asset.
        /// </summary>
        public CalampOdoInfo[] GetCalampOdometerHistoryPreview(string companyid, long assetid, double odometer, string uom, DateTime asoftime)
        {
            return Invoke_<CalampOdoInfo[]>("GetCalampOdometerHistoryPreview", companyid, assetid, odometer, uom, asoftime);
        }

        /// <summary>
        /// from and to are passed as given; this client sets no default range.
        /// </summary>
        public AssetEngineHoursAdjustInfo[] GetEngineHoursAdjustmentHistory(string companyid, long assetid, DateTime from, DateTime to)
        {
            return Invoke_<AssetEngineHoursAdjustInfo[]>("GetEngineHoursAdjustmentHistory", companyid, assetid, from, to);
        }

        /// <summary>
        /// Pairs with UpdateMachineAttributes, which takes the asset id and this type back.
        /// </summary>
        public MachineAttributes GetMachineAttributes(string companyid, long assetid)
        {
            return Invoke_<MachineAttributes>("GetMachineAttributes", companyid, assetid);
        }

        public MachineOtherInfo GetMachineOtherInfo(string companyid, long assetid)
        {
            return Invoke_<MachineOtherInfo>("GetMachineOtherInfo", companyid, assetid);
        }

        /// <summary>
        /// The GetMostRecent reads each need only the company and asset id and differ only in
        /// operation name and result type.
        /// </summary>
        public CalampHourInfo[] GetMostRecentCalampHourHistory(string companyid, long assetid)
        {
            return Invoke_<CalampHourInfo[]>("GetMostRecentCalampHourHistory", companyid, assetid);
        }

        public CalampOdoInfo[] GetMostRecentCalampOdometerHistory(string companyid, long assetid)
        {
            return Invoke_<CalampOdoInfo[]>("GetMostRecentCalampOdometerHistory", companyid, assetid);
        }

        public OEMDD2HourInfo[] GetMostRecentOEMDD2HourHistory(string companyid, long assetid)
        {
            return Invoke_<OEMDD2HourInfo[]>("GetMostRecentOEMDD2HourHistory", companyid, assetid);
        }

        public PedigreeHourInfo[] GetMostRecentPedigreeHourHistory(string companyid, long assetid)
        {
            return Invoke_<PedigreeHourInfo[]>("GetMostRecentPedigreeHourHistory", companyid, assetid);
        }

        public PedigreeOdoInfo[] GetMostRecentPedigreeOdometerHistory(string companyid, long assetid)
        {
            return Invoke_<PedigreeOdoInfo[]>("GetMostRecentPedigreeOdometerHistory", companyid, assetid);
        }

        public SmartWitnessOdoInfo[] GetMostRecentSmartWitnessOdometerHistory(string companyid, long assetid)
        {
            return Invoke_<SmartWitnessOdoInfo[]>("GetMostRecentSmartWitnessOdometerHistory", companyid, assetid);
        }

        /// <summary>
        /// Same shape as the odometer previews, with engine hours and their unit in place of an
        /// odometer reading.
        /// </summary>
        public OEMDD2HourInfo[] GetOEMDD2HourHistoryPreview(string companyid, long assetid, double enginehours, string uom, DateTime asoftime)
        {
            return Invoke_<OEMDD2HourInfo[]>("GetOEMDD2HourHistoryPreview", companyid, assetid, enginehours, uom, asoftime);
        }

        /// <summary>
        /// Odometer counterpart of GetEngineHoursAdjustmentHistory, with the same from and to
        /// range.
        /// </summary>
        public AssetOdometerAdjustInfo[] GetOdometerAdjustmentHistory(string companyid, long assetid, DateTime from, DateTime to)
        {
            return Invoke_<AssetOdometerAdjustInfo[]>("GetOdometerAdjustmentHistory", companyid, assetid, from, to);
        }

        public PedigreeHourInfo[] GetPedigreeHourHistoryPreview(string companyid, long assetid, double enginehours, string uom, DateTime asoftime)
        {
            return Invoke_<PedigreeHourInfo[]>("GetPedigreeHourHistoryPreview", companyid, assetid, enginehours, uom, asoftime);
        }

        public PedigreeOdoInfo[] GetPedigreeOdometerHistoryPreview(string companyid, long assetid, double odometer, string uom, DateTime asoftime)
        {
            return Invoke_<PedigreeOdoInfo[]>("GetPedigreeOdometerHistoryPreview", companyid, assetid, odometer, uom, asoftime);
        }

        public SmartWitnessOdoInfo[] GetSmartWitnessOdometerHistoryPreview(string companyid, long assetid, double odometer, string uom, DateTime asoftime)
        {
            return Invoke_<SmartWitnessOdoInfo[]>("GetSmartWitnessOdometerHistoryPreview", companyid, assetid, odometer, uom, asoftime);
        }

        /// <summary>
        /// Argument order sets the direction: fromassetid comes before toassetid, so swapping them
        /// swaps the two assets' roles.
        /// </summary>
        public void MergeAsset(string companyid, long fromassetid, long toassetid, string useriid)
        {
            Invoke_("MergeAsset", companyid, fromassetid, toassetid, useriid);
        }

        /// <summary>
        /// Mirror of AssignAssetsToUser with the same argument order.
        /// </summary>
        public void RemoveAssignedAssetsFromUser(string companyid, string useriid, long[] assetids)
        {
            Invoke_("RemoveAssignedAssetsFromUser", companyid, useriid, assetids);
        }

        /// <summary>
        /// Sends the whole AssetGroupInfo object rather than separate fields.
        /// </summary>
        public void UpdataAssetGroup(string companyid, AssetGroupInfo group, string useriid)
        {
            Invoke_("UpdataAssetGroup", companyid, group, useriid);
        }

        public void UpdateAssetAttachmentAttribute(string companyid, AttachmentAttributeInfo info, string useriid)
        {
            Invoke_("UpdateAssetAttachmentAttribute", companyid, info, useriid);
        }

        /// <summary>
        /// Saves the asset and returns its id (a new id when the asset was added).
        /// </summary>
        public long UpdateAssetInfo(string companyid, AssetDetailInfo2 asset, string[] contactids, string[] groupids, string useriid)
        {
            // The contact and group id arrays travel in the same call as the asset itself.
            return Invoke_<long>("UpdateAssetInfo", companyid, asset, contactids, groupids, useriid);
        }

        public void UpdateMachineAttributes(string companyid, long assetid, MachineAttributes attributes, string useriid)
        {
            Invoke_("UpdateMachineAttributes", companyid, assetid, attributes, useriid);
        }
    }
}
