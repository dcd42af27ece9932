// Fleet server stand-in: the asset, device and inspection methods that the store's generic rules can't answer.
// Engine hours and odometer readings entered by hand or adjusted are an asset's current readings (value, time,
// source) in every read of it, with the primary data source chosen; pairing and un-pairing leave a log; a
// device moves to another company; saves of a rental, a fuel record and the auto-acknowledged alert types
// leave a history of who saved what when, a correction one of its own; a hidden asset is shared only when asked; an
// inspection links to a work order; a picture uploaded is kept.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.AssetHealth;
using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;
using Zenlanix.Fleet.Services.Customer;
using Zenlanix.Fleet.Services.Device;
using Zenlanix.Fleet.Services.Inspection;
using Zenlanix.Fleet.Services.JobSite;

namespace FleetStub
{
    public sealed partial class FleetStore
    {
        // One reading entered by hand or adjusted: Kind "hours" or "odometer".
        sealed class Reading { public string Kind, Co, Asset, Source, SubSource, Uom; public double Value; public DateTime Time; }

        readonly List<Reading> readings = new List<Reading>();
        // "<kind>|<company>|<asset>" -> {data source, sub source}: the primary data source chosen (ChangeOdometerPrimaryDataSource).
        readonly Dictionary<string, string[]> primaries = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        // The saves of an item whose kind keeps a change history: "<kind>|<company>|<id>" -> each save, oldest first.
        readonly Dictionary<string, List<JObject>> changes = new Dictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);
        // Where a hand-entered reading comes from, as its data source.
        const string Manual = "Manual";
        bool inner;

        /// <summary>The site's contractor database (a connection string), where the site's own SQL keeps an asset's icon file (MACHINES.ICONFILENAME); null for none.</summary>
        public string IconDb { get; set; }

        // The icon file name the site's own SQL gave the asset; none (or no database to ask): null.
        string IconFileName(string id)
        {
            if (IconDb == null || !long.TryParse(id, out var n)) return null;
            try
            {
                using (var conn = new SqlConnection(IconDb))
                using (var cmd = new SqlCommand("select ICONFILENAME from MACHINES where MACHINEID=@p0", conn) { CommandTimeout = 10 })
                {
                    cmd.Parameters.AddWithValue("@p0", n);
                    conn.Open();
                    return cmd.ExecuteScalar() as string;
                }
            }
            catch (Exception) { return null; }
        }

        /// <summary>Runs the methods this part answers (see the file's head); false for the others, which the generic rules run.</summary>
        bool AssetCall(MethodInfo m, object[] values, List<Arg> args, out object result)
        {
            result = null;
            if (inner) return false;
            Func<string, object> v = n => args.FirstOrDefault(a => a.Name == n)?.Value;
            string co = Str(v("companyid")) ?? "", asset = Str(v("assetid")), user = Str(v("useriid"));
            Func<object> generic = () => { inner = true; try { return Call(m, values); } finally { inner = false; } };
            switch (m.Name)
            {
                case "AddManuallyInputEngineHours":
                case "AdjustEngineHours":
                    readings.Add(new Reading { Kind = "hours", Co = co, Asset = asset, Source = Str(v("datasource")) ?? Manual, Uom = "Hour", Value = (double)v("enginehours"), Time = (DateTime)(v("asoftime") ?? v("utcenginehoursdate")) });
                    if (m.Name == "AdjustEngineHours") Correction("EngineHours", co, asset, user, v);
                    return true;
                case "AddManuallyInputOdometer":
                case "AdjustOdometer":
                    readings.Add(new Reading { Kind = "odometer", Co = co, Asset = asset, Source = Str(v("datasource")) ?? Manual, Uom = Str(v("uom")), Value = (double)v("odometer"), Time = (DateTime)(v("asoftime") ?? v("utcodometerdate")) });
                    if (m.Name == "AdjustOdometer") Correction("Odometer", co, asset, user, v);
                    return true;
                case "GetEngineHoursAdjustmentHistory":
                case "GetOdometerAdjustmentHistory":
                    // The asset's corrections whose as-of time (the user's, as the page's range is) is within from..to, both ends counted.
                    var et = m.ReturnType.GetElementType();
                    string k = m.Name.Substring(3).Replace("AdjustmentHistory", "");
                    result = ToArray(et, History(k, co, asset).Where(e => (DateTime)e[k + "LocalTime"] >= (DateTime)v("from") && (DateTime)e[k + "LocalTime"] <= (DateTime)v("to")).Select(e => e.ToObject(et, Json)));
                    return true;
                case "GetShareAssetList":
                    // An asset hidden (Hidden or Hide saved on it) only when includehidden is asked.
                    result = ((ShareAssetItem[])generic()).Where(x => (bool)v("includehidden") || !recs.Any(r => OfKind(r, "asset") && Eq(r.Id, x.Id) && (Eq(Field(r.Data, "Hidden"), true) || Eq(Field(r.Data, "Hide"), true)))).ToArray();
                    return true;
                case "GetAssetCurrentEngineHours":
                    result = Current("hours", co, asset).Select(Hours).ToArray();
                    return true;
                case "GetAssetCurrentOdometer":
                case "GetAssetsCurrentPrimaryOdometer":
                    // An asset's current odometers; of several assets, each one's primary odometer, else the one saved on its form.
                    bool many = m.Name == "GetAssetsCurrentPrimaryOdometer";
                    result = (many ? ((long[])v("assetids") ?? new long[0]).Select(x => Str(x)) : new[] { asset }).SelectMany(id => Current("odometer", co, id).Where(r => !many || IsPrimary("odometer", r))
                        .Select(Odometer).Concat(new[] { many ? Saved("odometer", co, id)?.ToObject<AssetOdometerInfo>(Json) : null }.Where(o => o != null))).ToArray();
                    return true;
                case "GetAssetsNotInJobSite":
                    // The company's assets that are not at the job site (AddAssetsToJobSite, AddAssetToJobSites), that hold the search text.
                    var site = Str(v("jobsiteid"));
                    result = ToArray(typeof(JobSiteAssetItem), recs.Where(r => r.Type == typeof(AssetDetailInfo2) && Eq(Field(r.Data, "companyid"), co) && !AtSite(co, site, r.Id)
                            && (Empty(v("searchtext")) || r.Data.Descendants().OfType<JValue>().Any(x => x.Type == JTokenType.String && ((string)x).IndexOf(Str(v("searchtext")), StringComparison.OrdinalIgnoreCase) >= 0)))
                        .Select(r => { var d = (JObject)r.Data.DeepClone(); d["AssetId"] = r.Id; d["AssetName"] = Field(r.Data, "Name"); d["AssetName2"] = Field(r.Data, "Name2"); return Materialize(typeof(JobSiteAssetItem), new Rec { Id = r.Id, Data = d, Kind = r.Kind }); }));
                    return true;
                case "GetAssetListItemsByUser":
                    // The job sites asked for keep the assets that are at one of them.
                    var sites = (long[])v("jobsiteids");
                    if (sites == null || sites.Length == 0) return false;
                    var all = (object[])values.Clone();
                    all[Array.FindIndex(m.GetParameters(), p => p.Name.ToLowerInvariant() == "jobsiteids")] = new long[0];
                    inner = true;
                    try { result = ((AssetListItemInfo[])Call(m, all)).Where(x => sites.Any(j => AtSite(co, Str(j), Str(x.Id)))).ToArray(); }
                    finally { inner = false; }
                    return true;
                case "GetAssetDocumentsOnMap":
                    // Only the documents marked visible on the map.
                    result = ((AssetDocumentInfo[])generic()).Where(x => x.VisibleOnMap).ToArray();
                    return true;
                case "IsCalampPrimaryLocation":
                case "_GetLocationPrimaryDataSource":
                    // The primary location source chosen ({data source, sub source}; none: none), and whether it is Calamp.
                    primaries.TryGetValue("location|" + co + "|" + asset, out var loc);
                    result = m.ReturnType == typeof(bool) ? (object)(loc != null && string.Equals(loc[0], "Calamp", StringComparison.OrdinalIgnoreCase)) : loc ?? new string[0];
                    return true;
                case "PairAsset":
                case "UnPairAsset":
                    // Each pairing and un-pairing is logged for the device and the asset (for an un-pairing, the one the
                    // device's last log paired: the page saves the device without it first).
                    var device = recs.FirstOrDefault(r => r.Type == typeof(DeviceInfo) && Eq(r.Id, v("deviceid")));
                    var last = device == null ? null : recs.LastOrDefault(r => r.Type == typeof(DevicePairingLog) && Eq(Field(r.Data, "deviceid"), device.Id));
                    result = generic();
                    bool on = m.Name == "PairAsset";
                    if (device != null && (on ? !Empty(result) : last != null && (bool)Field(last.Data, "paired")))
                        recs.Add(new Rec { Kind = typeof(DevicePairingLog).FullName, Type = typeof(DevicePairingLog), Id = NewId(typeof(long)),
                            Data = new JObject { ["companyid"] = co, ["deviceid"] = device.Id, ["assetid"] = on ? asset : Str(Field(last.Data, "assetid")), ["paired"] = on, ["InstallTime_Local"] = Local(co, DateTime.UtcNow) } });
                    return true;
                case "ChangeDeviceContractor":
                    // ChangeDeviceContractor(deviceid, sn, contractor): the device (by its id, else its serial number) is the
                    // company's that the contractor names (its id or its name).
                    var to = Find<CustomerDetail>(c => Eq(c.ID, v("contractor")) || Eq(c.Name, v("contractor"))).FirstOrDefault();
                    var moved = recs.Where(r => r.Type == typeof(DeviceInfo) && (NoFilter(v("deviceid")) ? Eq(Field(r.Data, "SerialNumber"), v("sn")) : Eq(r.Id, v("deviceid")))).ToList();
                    if (to == null || moved.Count == 0) throw new FleetError(FleetError.NotFound, "No device or contractor " + Str(v("deviceid")) + "/" + Str(v("contractor")) + ".");
                    foreach (var r in moved) { SetField(r.Data, "ContractorID", to.ID); SetField(r.Data, "companyid", to.ID); }
                    return true;
                case "SendFuelTruckFuelReport":
                case "ImportPackage":
                    // An e-mail sent keeps nothing; a package's content is not read, so its import adds nothing.
                    return true;
                case "PublishTemplate":
                    // Publishing a template that is not kept changes nothing.
                    return !recs.Any(r => r.Type == typeof(FormTemplateInfo) && Eq(r.Id, v("templateid")));
                case "AddOrRemoveAlertsFromWorkOrder":
                    // The alerts joined to the work order or taken off it (GetWorkOrderAlerts reads them), nothing written onto it.
                    foreach (var id in ((long[])v("alertids") ?? new long[0]).Select(x => Str(x)))
                    {
                        links.RemoveAll(l => l[0] == "workorder" && Eq(l[1], v("woid")) && l[2] == "alert" && Eq(l[3], id) && Eq(l[4], co));
                        if ((bool)v("add")) links.Add(new[] { "workorder", Str(v("woid")), "alert", id, co });
                    }
                    return true;
                case "UpdateInspectionWorkOrder":
                    // The inspection kept is linked to the work order: its WorkOrderId (and WorkOrderNumber, where the work order is kept).
                    var wo = recs.FirstOrDefault(r => r.Type != null && OfKind(r, "workorder") && Eq(r.Id, v("woid")));
                    foreach (var r in recs.Where(r => r.Type != null && r.Type.Namespace == typeof(AssetInspectItem).Namespace && Eq(r.Id, v("inspectionid"))))
                    {
                        SetField(r.Data, "WorkOrderId", v("woid"));
                        if (wo != null) SetField(r.Data, "WorkOrderNumber", Field(wo.Data, "WorkOrderNumber")?.DeepClone());
                    }
                    return true;
                case "GetInspection":
                case "GetInspectItem":
                case "GetReportLayoutInfo":
                    // The inspection, or the layout, that the id names (the layout page sends a layout's id as templateid); none: null.
                    var key = args.First(a => a.Name == "inspectionid" || a.Name == "templateid");
                    var item = Candidates(m.ReturnType, m.ReturnType.Name).FirstOrDefault(r => Eq(r.Id, key.Value) && (co == "" || Match(r, args[0], true) != false));
                    result = item == null ? null : Materialize(m.ReturnType, item);
                    return true;
                case "SaveAssetRental":
                case "AddNewFuelRecord":
                case "UpdateFuelRecord":
                    // Each save of a rental or a fuel record is an entry of its change history: the item as saved, by whom, when.
                    bool fuel = m.Name != "SaveAssetRental";
                    var answer = result = generic();
                    var saved = args.First(a => a.IsData).Value;
                    if (saved == null) return true;
                    var idp = IdProp(saved.GetType());
                    var rec = recs.FirstOrDefault(r => r.Type == saved.GetType() && Eq(r.Id, fuel && answer != null ? idp.GetValue(answer) : m.ReturnType == typeof(void) ? idp.GetValue(saved) : answer));
                    if (rec == null) return true;
                    var entry = (JObject)rec.Data.DeepClone();
                    string name = UserName(user);
                    DateTime now = DateTime.UtcNow;
                    if (fuel)
                    {
                        var first = History("fuel", co, rec.Id).FirstOrDefault();
                        entry["LogID"] = NewId(typeof(long)); entry["LogTime"] = now; entry["LasetUpdatedBy"] = user; entry["LasetUpdatedByName"] = name;
                        entry["LastUpdatedOn"] = now; entry["LastUpdatedOn_Local"] = Local(co, now);
                        entry["AddedBy"] = first?["AddedBy"] ?? user; entry["AddedByName"] = first?["AddedByName"] ?? name;
                        entry["AddedOn"] = first?["AddedOn"] ?? now; entry["AddedOn_Local"] = first?["AddedOn_Local"] ?? Local(co, now);
                    }
                    else { entry["LastUpdatedBy"] = user; entry["LastUpdateUserName"] = name; entry["LastUpdateDate"] = now; }
                    History(fuel ? "fuel" : "rental", co, rec.Id).Add(entry);
                    return true;
                case "GetAssetRentalChangeHistory":
                    result = History("rental", co, Str(v("rentalid"))).Select(e => e.ToObject<AssetRentalInfo>(Json)).ToArray();
                    return true;
                case "GetFuelRecordAuditItems":
                    result = History("fuel", co, Str(v("fuelid"))).Select(e => e.ToObject<FuelRecordAuditInfo>(Json)).ToArray();
                    return true;
                case "SaveAutoAcknowledgeAlertTypes":
                    // Each alert type turned on (1) or off (0) by a save is an entry of the history, by whom, when.
                    var before = (string[])Call(typeof(IWorkOrderProvider).GetMethod("GetAutoAcknowledgeAlertTypes"), new object[] { co, user }) ?? new string[0];
                    result = generic();
                    var after = (string[])v("alerttypes") ?? new string[0];
                    var when = DateTime.UtcNow;
                    foreach (var t in after.Except(before, StringComparer.OrdinalIgnoreCase).Select(t => new { t, on = 1 }).Concat(before.Except(after, StringComparer.OrdinalIgnoreCase).Select(t => new { t, on = 0 })))
                        History("autoacknowledge", co, "").Add(JObject.FromObject(new AutoAcknowledgeItem { AlertType = t.t, AutoAcknowledge = t.on, UpdatedBy = user, UpdatedByName = UserName(user), UpdatedOn = when, UpdatedOnLocal = Local(co, when) }, Json));
                    return true;
                case "GetAutoAcknowledgeAlertTypesHistory":
                    result = History("autoacknowledge", co, "").Select(e => e.ToObject<AutoAcknowledgeItem>(Json)).ToArray();
                    return true;
                case "DownloadAssets":
                    // DownloadAssets(companyid, useriid, startid, size): the company's assets after startid, by id, at most size of them.
                    result = ToArray(typeof(AssetItem), recs.Where(r => (r.Type == typeof(AssetDetailInfo2) || Related(r.Type, typeof(AssetDetailInfo2))) && Eq(Field(r.Data, "companyid"), co)
                            && long.TryParse(r.Id, out var n) && n > (long)v("startid")).GroupBy(r => long.Parse(r.Id)).OrderBy(g => g.Key)
                        .Take((int)v("size")).Select(g => Materialize(typeof(AssetItem), g.First())));
                    return true;
                case "_UploadStaticPicture":
                    // A picture kept with its type and content; the answer is its id.
                    var pic = new Rec { Kind = "StaticPicture", Created = true, Id = NewId(typeof(long)), Data = new JObject() };
                    foreach (var a in args) SetField(pic.Data, a.Name, a.Value);
                    recs.Add(pic);
                    result = new[] { pic.Id };
                    return true;
                case "GetStaticPictureContent":
                    // The picture's content, in base64.
                    var kept = recs.FirstOrDefault(r => r.Kind == "StaticPicture" && Eq(r.Id, v("pictureid")) && Eq(Field(r.Data, "companyid"), co));
                    result = kept == null ? null : Convert.ToBase64String((byte[])To(Field(kept.Data, "filedata"), typeof(byte[])) ?? new byte[0]);
                    return true;
            }
            // Change<X>PrimaryDataSource(companyid, assetid, datasource, subsource, notes, useriid): the source X reads first.
            var primary = System.Text.RegularExpressions.Regex.Match(m.Name, "^Change(\\w+)PrimaryDataSource$");
            if (primary.Success)
            {
                string kind = primary.Groups[1].Value.ToLowerInvariant();
                primaries[(kind == "enginehours" ? "hours" : kind) + "|" + co + "|" + asset] = new[] { Str(v("datasource")), Str(v("subsource")) };
                return true;
            }
            // Get(AssetEngineHour|AssetOdometer)(Minimum|Maximum)AsofTime(companyid, assetid, datasource, subsource, includeall):
            // the earliest and the latest time of the source's readings.
            var range = System.Text.RegularExpressions.Regex.Match(m.Name, "^GetAsset(EngineHour|Odometer)(Minimum|Maximum)AsofTime$");
            if (range.Success)
            {
                var times = readings.Where(r => r.Kind == (range.Groups[1].Value == "Odometer" ? "odometer" : "hours") && Eq(r.Co, co) && Eq(r.Asset, asset) && Eq(r.Source, v("datasource"))).Select(r => r.Time).ToList();
                result = times.Count == 0 ? default(DateTime) : range.Groups[2].Value == "Minimum" ? times.Min() : times.Max();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fills an asset read (its details, basic info, list item, or a device's paired asset) with what this part keeps: its
        /// current primary readings (with none, those saved on its form), its paired device's serial number, its display name
        /// and acquisition type; and a device's paired asset with the kept asset's own fields.
        /// </summary>
        void Fill(Type t, Rec r, JObject d)
        {
            if (t.GetProperty("PairedAsset")?.PropertyType == typeof(PairedAssetInfo) && Field(d, "PairedAsset") is JObject paired)
            {
                var kept = recs.Where(x => OfKind(x, "asset") && Eq(x.Id, Field(paired, "Id"))).OrderByDescending(x => x.Data.Count).FirstOrDefault();
                if (kept != null) SetField(d, "PairedAsset", ToJ(Materialize(typeof(PairedAssetInfo), kept)));
            }
            if (!new[] { typeof(AssetDetailInfo2), typeof(AssetBasicInfo), typeof(AssetListItemInfo), typeof(PairedAssetInfo), typeof(AssetDetailInfo) }.Contains(t) || !OfKind(r, "asset")) return;
            Action<string, object> set = (n, x) => { if (t.GetProperty(n) != null && x != null) SetField(d, n, x); };
            Func<string, bool> unset = n => Empty(Field(d, n));
            string co = Str(Field(r.Data, "companyid")) ?? "";
            var hours = Current("hours", co, r.Id).FirstOrDefault(x => IsPrimary("hours", x));
            if (hours != null)
            {
                set("CurrentHours", ToJ(Hours(hours))); set("EngineHours", hours.Value); set("EngineHoursDate", hours.Time); set("EngineHoursLocalTime", Local(co, hours.Time)); set("EngineHoursLocalDate", Local(co, hours.Time));
            }
            else set("CurrentHours", Saved("hours", co, r.Id));
            var odo = Current("odometer", co, r.Id).FirstOrDefault(x => IsPrimary("odometer", x));
            if (odo != null)
            {
                set("CurrentOdometer", ToJ(Odometer(odo))); set("Odometer", odo.Value); set("OdometerDate", odo.Time); set("OdometerLocalTime", Local(co, odo.Time)); set("OdometerUnits", odo.Uom); set("OdometerUOM", odo.Uom);
            }
            else if (Saved("odometer", co, r.Id) is JObject saved)
            {
                set("CurrentOdometer", saved); if (unset("OdometerUOM")) set("OdometerUOM", saved["UOM"]?.DeepClone());
            }
            var device = recs.FirstOrDefault(x => x.Type == typeof(DeviceInfo) && Field(x.Data, "PairedAsset") is JObject p && Eq(Field(p, "Id"), r.Id));
            // The serial number of the device paired now (none: null), whatever a save of the asset sent.
            if (t.GetProperty("PairedDeviceSN") != null) SetField(d, "PairedDeviceSN", device == null ? null : Field(device.Data, "SerialNumber")?.DeepClone());
            if (unset("DisplayName")) set("DisplayName", (unset("Name2") ? Field(d, "Name") : Field(d, "Name2"))?.DeepClone());
            if (unset("AcquisitionType")) set("AcquisitionType", Field(d, "AquisitionType")?.DeepClone());
            if (unset("Year")) set("Year", Field(d, "MakeYear")?.DeepClone());
            if (t == typeof(AssetDetailInfo2) && unset("IconFileName")) set("IconFileName", IconFileName(r.Id));
        }

        // A correction (AdjustEngineHours, AdjustOdometer; kind EngineHours or Odometer) kept in the asset's corrections' history
        // (Get<kind>AdjustmentHistory): the value, its as-of time (UTC and the user's), when it was made, the notes, who made it.
        void Correction(string kind, string co, string asset, string user, Func<string, object> v)
        {
            string n = kind.ToLowerInvariant();
            var now = DateTime.UtcNow;
            History(kind, co, asset).Add(new JObject { ["LogId"] = NewId(typeof(long)), ["AssetId"] = long.Parse(asset), ["AdjustmentTime"] = now, ["AdjustmentLocalTime"] = Local(co, now),
                [kind + "Time"] = (DateTime)v("utc" + n + "date"), [kind + "LocalTime"] = (DateTime)v(n + "date"), [kind] = (double)v(n), ["UOM"] = Str(v("uom")), ["Notes"] = Str(v("notes")), ["UserName"] = UserName(user) });
        }

        List<JObject> History(string kind, string co, string id)
        {
            if (!changes.TryGetValue(kind + "|" + co + "|" + id, out var list)) changes[kind + "|" + co + "|" + id] = list = new List<JObject>();
            return list;
        }

        string UserName(string iid) => iid == null ? null : Find<Zenlanix.Fleet.Services.User.UserInfo>(u => Eq(u.UID, iid)).FirstOrDefault()?.Name;

        AssetEngineHoursInfo Hours(Reading r) => new AssetEngineHoursInfo { AssetID = long.Parse(r.Asset), DataSource = r.Source, SubSource = r.SubSource, DataSourceName = r.Source,
            AsofTime = r.Time, AsofTimeLocal = Local(r.Co, r.Time), IsPrimary = IsPrimary("hours", r), Hours = r.Value, Corrected = r.Value, UOM = r.Uom };

        AssetOdometerInfo Odometer(Reading r) => new AssetOdometerInfo { AssetID = long.Parse(r.Asset), DataSource = r.Source, SubSource = r.SubSource, DataSourceName = r.Source,
            AsofTime = r.Time, AsofTimeLocal = Local(r.Co, r.Time), IsPrimary = IsPrimary("odometer", r), Odometer = r.Value, Corrected = r.Value, UOM = r.Uom };

        // An asset is at a job site where either was joined to the other (AddAssetsToJobSite, AddAssetToJobSites).
        bool AtSite(string co, string site, string asset) => links.Any(l => Eq(l[4], co) && (l[0] == "jobsite" && Eq(l[1], site) && l[2] == "asset" && Eq(l[3], asset)
            || l[0] == "asset" && Eq(l[1], asset) && l[2] == "jobsite" && Eq(l[3], site)));

        // The hours or odometer saved on the asset form (the kept asset's EngineHours or Odometer, at the local time saved with
        // it), read as its current one while it has no reading of the kind; none saved: null.
        JObject Saved(string kind, string co, string id)
        {
            bool h = kind == "hours";
            var a = recs.FirstOrDefault(x => x.Type == typeof(AssetDetailInfo2) && Eq(x.Id, id) && Eq(Field(x.Data, "companyid"), co));
            var value = a == null ? null : Field(a.Data, h ? "EngineHours" : "Odometer");
            if (Empty(value) || Current(kind, co, id).Any()) return null;
            return new JObject { ["AssetID"] = long.Parse(id), [h ? "Hours" : "Odometer"] = value.DeepClone(), ["Corrected"] = value.DeepClone(), ["IsPrimary"] = true,
                ["UOM"] = h ? "Hour" : Field(a.Data, "OdometerUnits")?.DeepClone(), ["AsofTimeLocal"] = (DateTime?)Field(a.Data, h ? "EngineHoursLocalTime" : "OdometerLocalTime") ?? default(DateTime) };
        }

        // The readings of an asset that are its current ones: the latest of each data source.
        IEnumerable<Reading> Current(string kind, string co, string asset) =>
            readings.Where(r => r.Kind == kind && Eq(r.Co, co) && Eq(r.Asset, asset)).GroupBy(r => r.Source.ToLowerInvariant())
                .Select(g => g.OrderBy(r => r.Time).Last());

        // The primary source: the one chosen, else that of the latest reading.
        bool IsPrimary(string kind, Reading r)
        {
            if (primaries.TryGetValue(kind + "|" + r.Co + "|" + r.Asset, out var p)) return Eq(p[0], r.Source);
            return Current(kind, r.Co, r.Asset).OrderBy(x => x.Time).Last() == r;
        }

        // A company's local time (its detail's time zone; UTC where it has none).
        DateTime Local(string co, DateTime utc)
        {
            var zone = Find<CustomerDetail>(c => Eq(c.ID, co)).FirstOrDefault()?.TimeZone;
            return zone == null ? utc : TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Unspecified), zone);
        }
    }
}
