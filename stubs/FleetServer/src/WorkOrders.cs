// Fleet server stand-in: the work order, dispatch, job site, customer and map methods whose answer is
// more than the generic store gives (FleetStore.cs): an invoice's payment, kept attachments' data in the
// form 011's client reads, surveys per contact and the templates in use, a deleted work order kept for its
// restore (and offered when a search names it), a work order's contacts as the last save gave them (new ones
// with ids of their own), widgets per user, followers of their work order, the work order
// numbers; requirements and dispatch requests by the date and flag asked, a requirement's history (a deleted one's too) by its days;
// active job sites; dispatches tied to their requirement and asset, with their completion time; the assets
// available and scheduled (their dispatches); job site users, auto-create items and unique names; a
// customer's assigned machines and salesperson's name; the map's assets (no positions: they come from
// devices) and a shape's notes. Everything else goes to the generic store. The job sites of the contractor
// database's company are written into its JOBSITES (ContractorDb), and a job site's selected assets are
// also those 018 wrote into its JOBSITEMACHINES.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Linq;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;
using Zenlanix.Fleet.Services.JobSite;
using Zenlanix.Fleet.Services.MapView;
using Zenlanix.Fleet.Services.Partner;
using ContactInfo = Zenlanix.Fleet.Services.AssetHealth.WorkOrder.ContactInfo;
using Zenlanix.Fleet.Services.User;
using Zenlanix.Standard;

namespace FleetStub
{
    public sealed partial class FleetStore
    {
        // Deleted work orders (with what was deleted with them), by id, until restored.
        readonly Dictionary<string, List<Rec>> deletedWorkOrders = new Dictionary<string, List<Rec>>(StringComparer.OrdinalIgnoreCase);
        // A company's job site auto-create items: the ids saved (of assets, named as the kept item of that id), in the order saved.
        readonly Dictionary<string, List<long>> autoCreate = new Dictionary<string, List<long>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Runs the methods named above; false for every other one (the generic store runs it). db: the contractor database, or null.</summary>
        public bool TryWorkOrderCall(MethodInfo m, object[] a, ContractorDb db, out object result)
        {
            result = null;
            string co = a.Length > 0 ? a[0] as string ?? "" : "";
            // GetRequirmentItems and GetAssetDispatchItems(companyid, latestbegindate, jobsiteids, regions, unscheduledonly): those that begin on or after the date (or were
            // sent with none: it is open, as a requirement's end in GetRequirmentHistory); unscheduled only: those not yet scheduled.
            bool Listed(DateTime? begin, bool unscheduled) => ((begin ?? default) == default || begin >= (DateTime)a[1]) && (!(bool)a[4] || unscheduled);
            lock (recs)
            {
                switch (m.DeclaringType.Name + "." + m.Name)
                {
                    case "IWorkOrderProvider.MarkAsPaid":
                        {
                            // Only the paid fields are sent: they are set on the kept invoice, and its payment is kept.
                            var sent = (WorkOrderInvoiceInfo)a[1];
                            var invoice = sent == null ? null : recs.FirstOrDefault(r => r.Type == typeof(WorkOrderInvoiceInfo) && Eq(r.Id, sent.Id));
                            if (invoice == null) return true;
                            var now = DateTime.Now;
                            SetField(invoice.Data, "Status", (int)sent.Status);
                            SetField(invoice.Data, "PaymentMethod", sent.PaymentMethod);
                            SetField(invoice.Data, "CheckNumber", sent.CheckNumber);
                            SetField(invoice.Data, "PaymentEnteredOnLocal", now);
                            recs.RemoveAll(r => r.Type == typeof(PaymentInfo) && Eq(Field(r.Data, "invoiceid"), invoice.Id));
                            recs.Add(new Rec { Kind = typeof(PaymentInfo).FullName, Type = typeof(PaymentInfo), Id = NewId(typeof(long)),
                                Data = new JObject { ["invoiceid"] = invoice.Id, ["PaymentType"] = sent.PaymentMethod, ["CreatedLocal"] = now } });
                            return true;
                        }
                    case "IWorkOrderProvider.GetWorkOrderInvoicePayment":
                        {
                            var p = recs.FirstOrDefault(r => r.Type == typeof(PaymentInfo) && Eq(Field(r.Data, "invoiceid"), a[1]));
                            result = p == null ? null : Materialize(typeof(PaymentInfo), p);
                            return true;
                        }
                    case "IWorkOrderProvider.CancelPayment":
                        {
                            recs.RemoveAll(r => r.Type == typeof(PaymentInfo) && Eq(Field(r.Data, "invoiceid"), a[1]));
                            var invoice = recs.FirstOrDefault(r => r.Type == typeof(WorkOrderInvoiceInfo) && Eq(r.Id, a[1]));
                            if (invoice != null)
                                foreach (var f in new[] { "PaymentMethod", "CheckNumber", "PaymentEnteredOnLocal" }) SetField(invoice.Data, f, null);
                            return true;
                        }
                    case "IWorkOrderProvider._GetWorkOrderAttachmentData":
                    case "IWorkOrderProvider._GetWorkOrderEstimateAttachmentData":
                    case "IWorkOrderProvider._GetAssetAttachmentData":
                        {
                            // As 011's client reads it: the file name (a length-prefixed UTF-8 string), an Int32 byte count, the bytes.
                            var att = recs.FirstOrDefault(r => Eq(r.Id, a[1]) && KindName(r).IndexOf("Attachment", StringComparison.OrdinalIgnoreCase) >= 0);
                            var data = att?.Data.Properties().Select(p => p.Value).FirstOrDefault(v => v.Type == JTokenType.Bytes);
                            if (data == null) return true;
                            var bytes = (byte[])data;
                            using (var ms = new MemoryStream())
                            {
                                using (var w = new BinaryWriter(ms, Encoding.UTF8, true))
                                {
                                    w.Write(Str(Field(att.Data, "filename")) ?? "");
                                    w.Write(bytes.Length);
                                    w.Write(bytes);
                                }
                                result = ms.ToArray();
                            }
                            return true;
                        }
                    case "IWorkOrderSurveyProvider.CreateWorkOrderSurveys":
                        // A survey to each contact of each work order (those SaveWorkOrderContact kept).
                        foreach (var wo in (long[])a[1] ?? new long[0])
                            AddSurveys(co, wo, a[2], recs.Where(r => r.Type == typeof(ContactInfo) && Eq(Field(r.Data, "woid"), wo)).Select(r => (ContactInfo)Materialize(typeof(ContactInfo), r)).ToList());
                        return true;
                    case "IWorkOrderSurveyProvider.CreateWorkOrderSurveysByContacts":
                        AddSurveys(co, (long)a[1], a[2], ((ContactInfo[])a[3] ?? new ContactInfo[0]).Where(c => c != null).ToList());
                        return true;
                    case "IWorkOrderSurveyProvider.GetWorkOrderSurveyTemplates":
                        // The templates in use: those the company's surveys were made from.
                        result = recs.Where(r => r.Type == typeof(WorkOrderSurveyItem) && Eq(Field(r.Data, "companyid"), co) && Field(r.Data, "templateid") != null)
                            .Select(r => Convert.ToInt32(Str(Field(r.Data, "templateid")), CultureInfo.InvariantCulture)).Distinct().ToArray();
                        return true;
                    case "IWorkOrderSurveyProvider.GetWorkOrderSurveyResult":
                        {
                            var s = recs.FirstOrDefault(r => r.Type == typeof(WorkOrderSurveyItem) && Eq(r.Id, a[1]));
                            if (s == null) throw new FleetError(FleetError.NotFound, "No survey " + a[1] + ".");
                            result = new WorkOrderSurveyResult { Question = (WorkOrderSurveyItem)Materialize(typeof(WorkOrderSurveyItem), s) };
                            return true;
                        }
                    case "IWorkOrderProvider.DeleteWorkOrder":
                        {
                            // What the delete takes away is kept for RestoreDeleteWorkOrder.
                            var before = recs.ToList();
                            result = Call(m, a);
                            var gone = before.Where(r => !recs.Contains(r)).ToList();
                            if (gone.Count > 0) deletedWorkOrders[Str(a[1])] = gone;
                            return true;
                        }
                    case "IWorkOrderProvider.RestoreDeleteWorkOrder":
                        {
                            if (!deletedWorkOrders.TryGetValue(Str(a[1]), out var gone)) return true;
                            deletedWorkOrders.Remove(Str(a[1]));
                            recs.AddRange(gone);
                            // Its history tells of the restore, as a change of the work order.
                            recs.Add(new Rec { Kind = typeof(WorkOrderHistoryInfo).FullName, Type = typeof(WorkOrderHistoryInfo), Id = NewId(typeof(long)),
                                Data = new JObject { ["workorderid"] = Str(a[1]), ["companyid"] = co, ["DateTime"] = DateTime.UtcNow, ["UpdateStatus"] = (int)WorkOrderUpdateStatus.Modified, ["Detail"] = "Restored" } });
                            return true;
                        }
                    case "IWorkOrderProvider.GetDeleteAndRestoreWorkOrder":
                        {
                            // The company's deleted work order whose number (else id) is the search text: its id and number; none when none is.
                            string text = (a[1] as string)?.Trim();
                            var wo = string.IsNullOrEmpty(text) ? null : deletedWorkOrders.SelectMany(x => x.Value)
                                .FirstOrDefault(r => r.Type == typeof(WorkOrderInfo) && Eq(Field(r.Data, "companyid"), co) && Eq(Str(Field(r.Data, "WorkOrderNumber")) ?? r.Id, text));
                            result = wo == null ? null : new StringKeyValue { Key = wo.Id, Value = Str(Field(wo.Data, "WorkOrderNumber")) ?? wo.Id };
                            return true;
                        }
                    case "IWorkOrderProvider.SaveWorkOrderContact":
                        {
                            // The contacts sent are the work order's contacts: one left out goes. Each is kept for its work order,
                            // a new one (not saved to the customer: the page's -1) with an id of its own.
                            recs.RemoveAll(r => r.Type == typeof(ContactInfo) && Eq(Field(r.Data, "woid"), a[1]) && Eq(Field(r.Data, "companyid"), co));
                            foreach (var c in ((ContactInfo[])a[3] ?? new ContactInfo[0]).Where(c => c != null))
                            {
                                string id = NewId(typeof(long));
                                if (c.Id <= 0) c.Id = int.Parse(id, CultureInfo.InvariantCulture);
                                var d = ToJ(c);
                                d["companyid"] = co; d["woid"] = Str(a[1]); d["customerid"] = Str(a[2]);
                                recs.Add(new Rec { Kind = typeof(ContactInfo).FullName, Type = typeof(ContactInfo), Id = id, Data = d });
                            }
                            return true;
                        }
                    case "IWorkOrderProvider.AddWorkOrderFollower":
                        foreach (var f in (WorkOrderFollowerInfo[])a[2] ?? new WorkOrderFollowerInfo[0])
                            if (f != null) f.WorkOrderId = (long)a[1];
                        return false;
                    case "IWorkOrderProvider.GetWorkOrderNumbers":
                        result = recs.Where(r => r.Type == typeof(WorkOrderInfo) && Eq(Field(r.Data, "companyid"), co))
                            .Select(r => Str(Field(r.Data, "WorkOrderNumber")) ?? r.Id).ToArray();
                        return true;
                    case "IWorkOrderProvider.SendTextMessage":
                        // The message kept, its participants the numbers it was sent to.
                        result = Call(m, a);
                        SetField(recs.Last().Data, "Participator", new JArray(((string[])a[3] ?? new string[0]).Select(n => new JObject { ["Id"] = NewId(typeof(long)), ["CustomerNumber"] = n })));
                        return true;
                    case "IUserProfileProvider.SaveWidgets":
                    case "IUserProfileProvider.SaveWidgetLayout":
                        {
                            // A widget is a user's, in a category: SaveWidgets gives the whole set of each user and category sent.
                            var ws = (a[1] as UserWidgetInfo[] ?? new[] { a[1] as UserWidgetInfo }).Where(w => w != null).ToList();
                            bool Same(Rec r, UserWidgetInfo w, bool widget) => r.Type == typeof(UserWidgetInfo) && Eq(Field(r.Data, "companyid"), co)
                                && Eq(Field(r.Data, "UserIID"), w.UserIID) && Eq(Field(r.Data, "Category"), w.Category) && (!widget || Eq(Field(r.Data, "WidgetId"), w.WidgetId));
                            if (m.Name == "SaveWidgets") foreach (var w in ws) recs.RemoveAll(r => Same(r, w, false));
                            foreach (var w in ws)
                            {
                                recs.RemoveAll(r => Same(r, w, true));
                                var d = ToJ(w);
                                d["companyid"] = co;
                                recs.Add(new Rec { Kind = typeof(UserWidgetInfo).FullName, Type = typeof(UserWidgetInfo), Id = NewId(typeof(long)), Data = d });
                            }
                            return true;
                        }

                    case "IJobSiteDispatchProvider.CreateNewRequirments":
                        {
                            // The requirement is kept without its assets; each asset sent gets a dispatch of the requirement.
                            var req = (JobSiteRequirmentInfo)a[1];
                            var assets = req.Assets ?? new List<JobSiteAssetDispatchInfo>();
                            req.Assets = new List<JobSiteAssetDispatchInfo>();
                            var saved = Upsert(req, new List<Arg> { new Arg { Name = "companyid", Type = typeof(string), Value = co } });
                            foreach (var d in assets.Where(d => d != null))
                            {
                                d.BeginDate = d.BeginDate ?? req.BeginDate;
                                d.EndDate = d.EndDate ?? req.EndDate;
                                d.RequiredJobSiteName = d.RequiredJobSiteName ?? req.JobSiteName;
                                AddDispatch(co, saved.Id, d);
                            }
                            result = WithDispatches((JobSiteRequirmentInfo)Materialize(typeof(JobSiteRequirmentInfo), saved));
                            return true;
                        }
                    case "IJobSiteDispatchProvider.AddDispatch":
                        {
                            // (companyid, requirementid, dispatchs, assets): a dispatch of the requirement for each asset sent
                            // (the dispatch of the same place, else the first, with its asset), or each dispatch as sent.
                            var ds = ((JobSiteAssetDispatchInfo[])a[2] ?? new JobSiteAssetDispatchInfo[0]).Where(d => d != null).ToList();
                            var assets = ((DispatchAssetInfo[])a[3] ?? new DispatchAssetInfo[0]).Where(x => x != null).ToList();
                            var made = assets.Count == 0 ? ds : assets.Select((x, i) =>
                            {
                                var d = ToJ(ds.Count > i ? ds[i] : ds.FirstOrDefault() ?? new JobSiteAssetDispatchInfo()).ToObject<JobSiteAssetDispatchInfo>(Json);
                                d.AssetId = x.AssetId;
                                d.AssetName = x.AssetName;
                                return d;
                            }).ToList();
                            result = made.Select(d => AddDispatch(co, Str(a[1]), d)).ToArray();
                            return true;
                        }
                    case "IJobSiteDispatchProvider.AssignDispatch":
                        foreach (var r in recs.Where(r => r.Type == typeof(JobSiteAssetDispatchInfo) && ((long[])a[1] ?? new long[0]).Any(id => Eq(r.Id, id))))
                        {
                            SetField(r.Data, "AssetId", a[2]);
                            SetField(r.Data, "AssetName", AssetName(a[2]));
                        }
                        return true;
                    case "IJobSiteDispatchProvider.UpdateDispatchCompleted":
                        {
                            var r = recs.FirstOrDefault(x => x.Type == typeof(JobSiteAssetDispatchInfo) && Eq(x.Id, a[1]));
                            if (r == null) return true;
                            SetField(r.Data, "Completed", a[2]);
                            SetField(r.Data, "CompletedTime", (bool)a[2] ? (object)DateTime.UtcNow : null);
                            return true;
                        }
                    case "IJobSiteDispatchProvider.GetAssetDispatchHistoryByRequirementID":
                        result = Dispatches(r => Eq(Field(r.Data, "RequirementId"), a[1])).ToArray();
                        return true;
                    case "IJobSiteDispatchProvider.GetAssetDispatchHistoryByID":
                        {
                            // The dispatches of the asset the dispatch is for.
                            var d = Dispatches(r => Eq(r.Id, a[1])).FirstOrDefault();
                            result = d == null ? new JobSiteAssetDispatchInfo[0] : Dispatches(r => Eq(Field(r.Data, "AssetId"), d.AssetId) && Eq(Field(r.Data, "companyid"), co)).ToArray();
                            return true;
                        }
                    case "IJobSiteDispatchProvider.DeleteRequirment":
                        {
                            // The requirement deleted keeps its history: its last entry is the requirement as stored, with its delete date.
                            var req = recs.FirstOrDefault(r => r.Type == typeof(JobSiteRequirmentInfo) && Eq(r.Id, a[1]));
                            result = Call(m, a);
                            if (req != null && !recs.Contains(req)) { SetField(req.Data, "DeletedOn", DateTime.UtcNow); deletedRequirements.Add(req); }
                            return true;
                        }
                    case "IJobSiteDispatchProvider.GetRequirementInfo":
                    case "IJobSiteDispatchProvider.GetRequirmentItems":
                    case "IJobSiteDispatchProvider.GetRequirmentHistory":
                        {
                            // (companyid, begindate, enddate, requirementids): the deleted ones asked follow the kept ones; those whose days meet the range (an end sent as none is open, as a dispatch's in Scheduled),
                            // not only those that begin in it (the store's rule for a list's range).
                            result = Call(m, m.Name == "GetRequirmentHistory" ? new[] { a[0], DateTime.MinValue, DateTime.MaxValue, a[3] } : a);
                            if (m.Name == "GetRequirmentHistory")
                                result = ((JobSiteRequirmentInfo[])result).Concat(deletedRequirements.Where(r => Eq(Field(r.Data, "companyid"), co) && ((long[])a[3] ?? new long[0]).Any(id => Eq(r.Id, id)))
                                    .Select(r => (JobSiteRequirmentInfo)Materialize(typeof(JobSiteRequirmentInfo), r))).Where(r => r.BeginDate <= (DateTime)a[2] && (r.EndDate == default ? DateTime.MaxValue : r.EndDate) >= (DateTime)a[1]).ToArray();
                            foreach (var req in result as JobSiteRequirmentInfo[] ?? new[] { result as JobSiteRequirmentInfo }) if (req != null) WithDispatches(req);
                            // Not yet scheduled: fewer dispatched assets than its quantity.
                            if (m.Name == "GetRequirmentItems") result = ((JobSiteRequirmentInfo[])result).Where(r => Listed(r.BeginDate, r.Assets.Count(d => d.AssetId > 0) < r.Quantity)).ToArray();
                            return true;
                        }
                    case "IJobSiteDispatchProvider.GetAssetDispatchItems":
                        // Not yet scheduled: no asset given.
                        result = ((JobSiteAssetDispatchInfo[])Call(m, a)).Where(d => Listed(d.BeginDate, d.AssetId <= 0)).ToArray();
                        return true;
                    case "IJobSiteDispatchProvider.GetAvailableAssets":
                        // (companyid, assettype, jobsiteid, begindate, enddate): the company's assets of the type (all for none), with their
                        // dispatches then as schedules (the page orders them by the days in conflict).
                        result = Assets(co).Where(x => (int)a[1] <= 0 || x.TypeID == (int)a[1]).Select(x => Scheduled(co, x, (DateTime)a[3], (DateTime)a[4])).ToArray();
                        return true;
                    case "IJobSiteDispatchProvider.GetAvailableAssetsByRequirement":
                        {
                            // (companyid, requirementid): as GetAvailableAssets, of the requirement's asset type (all for none) in its dates.
                            var req = recs.FirstOrDefault(r => r.Type == typeof(JobSiteRequirmentInfo) && Eq(r.Id, a[1]));
                            var info = req == null ? null : (JobSiteRequirmentInfo)Materialize(typeof(JobSiteRequirmentInfo), req);
                            result = info == null ? new DispatchAssetInfo[0] : Assets(co).Where(x => string.IsNullOrEmpty(info.AssetTypeName) || Eq(x.TypeName, info.AssetTypeName))
                                .Select(x => Scheduled(co, x, info.BeginDate, info.EndDate)).ToArray();
                            return true;
                        }
                    case "IJobSiteDispatchProvider.GetAssetSchedulers":
                        {
                            // (companyid, assetids, jobsites, regions, assettypes, begindate, enddate, schedules, reference): the assets asked
                            // (all for none) of the types asked (all for none), with their dispatches in the range.
                            long[] ids = (long[])a[1] ?? new long[0];
                            int[] types = (int[])a[4] ?? new int[0];
                            result = Assets(co).Where(x => (ids.Length == 0 || ids.Contains(x.ID)) && (types.Length == 0 || types.Contains(x.TypeID)))
                                .Select(x => Scheduled(co, x, (DateTime)a[5], (DateTime)a[6])).ToArray();
                            return true;
                        }
                    case "IJobSiteProvider.GetBindingMachines":
                        result = Assets(co).Select(x => new BindingMachineItem { ID = x.ID, DisplayName = Display(x) }).ToArray();
                        return true;
                    case "IJobSiteProvider.GetAssetsCurrentInJobSite":
                        {
                            // The assets joined to the job site here and those 018 saved for it (JOBSITEMACHINES), with their names.
                            var items = ((JobSiteAssetItem[])Call(m, a)).ToList();
                            foreach (var row in db?.JobSiteMachines(co, (long)a[1]) ?? new List<object[]>())
                                if (!items.Any(i => i.AssetId == Convert.ToInt64(row[0])))
                                    items.Add(new JobSiteAssetItem { AssetId = Convert.ToInt64(row[0]), VIN = row[1] as string, OnSite = Convert.ToInt32(row[2]) == 1 });
                            foreach (var i in items)
                            {
                                var x = Assets(co).FirstOrDefault(s => s.ID == i.AssetId);
                                if (x == null) continue;
                                i.AssetName = x.Name; i.AssetName2 = x.Name2; i.VIN = x.VIN; i.MakeName = x.MakeName; i.ModelName = x.ModelName; i.TypeName = x.TypeName;
                            }
                            result = items.ToArray();
                            return true;
                        }
                    case "IJobSiteProvider.GetJobisteUserNamesList":
                        // The users given the job site (SaveUserJobsites): IID, login ID and name.
                        result = links.Where(l => l[0] == "user" && l[2] == "jobsite" && Eq(l[3], a[1]) && Eq(l[4], co))
                            .Select(l => Find<UserInfo>(u => Eq(u.UID, l[1])).FirstOrDefault() is UserInfo u ? new UserNameInfo { IID = u.UID, ID = u.ID, Name = u.Name } : null)
                            .Where(u => u != null).ToArray();
                        return true;
                    case "IJobSiteProvider.SaveJobsiteAutoCreateItems":
                    case "IJobSiteProvider.DeleteJobsiteAutoCreateItems":
                        {
                            if (!autoCreate.TryGetValue(co, out var kept)) autoCreate[co] = kept = new List<long>();
                            var ids = (long[])a[2] ?? new long[0];
                            kept.RemoveAll(ids.Contains);
                            if (m.Name.StartsWith("Save")) kept.AddRange(ids.Distinct());
                            return true;
                        }
                    case "IJobSiteProvider.GetJobsiteAutoCreateItems":
                        result = (autoCreate.TryGetValue(co, out var auto) ? auto : new List<long>())
                            .Select(id => new JobsiteAutoCreateItem { ID = id, Name = AssetName(id) ?? Str(recs.FirstOrDefault(r => Eq(r.Id, id) && Field(r.Data, "Name") != null) is Rec n ? Field(n.Data, "Name") : null) }).ToArray();
                        return true;
                    case "IJobSiteProvider.GetJobSiteItems":
                        // (companyid, searchtext, [types,] activeonly): a site whose end date has passed is not active.
                        result = ((JobSiteItem[])Call(m, a)).Where(x => !(bool)a[a.Length - 1] || !(x.EndDate < DateTime.Today)).ToArray();
                        return true;
                    case "IJobSiteProvider.SaveJobSite":
                        {
                            // A name is one job site's of the company: another one of that name (as the import compares them) is refused (the client raises
                            // BusinessException; the import then updates the site of that name).
                            var js = (JobSiteItem)a[1];
                            if (js != null && recs.Any(r => r.Type == typeof(JobSiteItem) && !Eq(r.Id, js.ID) && Eq(Field(r.Data, "companyid"), co) && Str(Field(r.Data, "Name")) == js.Name))
                                throw new FleetError(FleetError.BadCall, "The job site name " + js.Name + " is in use.");
                            return false;
                        }
                    case "IBusinessPartnerProvider.GetAssignedMachines":
                        // The assets AssignMachines gave the customer (RemoveAssignedMachines takes them off).
                        result = Members("partner", Str(a[1]), "asset", co).Select(id => Assets(co).FirstOrDefault(x => Eq(x.ID, id))).Where(x => x != null)
                            .Select(x => new MachineInfo { Id = x.ID, Name = Display(x), VIN = x.VIN, MakeName = x.MakeName, ModelName = x.ModelName, TypeName = x.TypeName }).ToArray();
                        return true;
                    case "IBusinessPartnerProvider.GetPartner":
                    case "IBusinessPartnerProvider.GetPartners":
                    case "IBusinessPartnerProvider.GetAssignedPartnersByMachine":
                        {
                            // The salesperson's name: of the user whose IID, login ID or FOB (the code the customer page offers) is the SalespersonCode; none for a code that names none.
                            result = Call(m, a);
                            foreach (var p in result as BusinessPartnerInfo[] ?? new[] { result as BusinessPartnerInfo })
                                if (p != null && !string.IsNullOrEmpty(p.SalespersonCode))
                                    p.SalespersonName = Find<UserInfo>(u => Eq(u.UID, p.SalespersonCode) || Eq(u.ID, p.SalespersonCode) || Eq(u.FOB, p.SalespersonCode)).FirstOrDefault()?.Name;
                            return true;
                        }
                    case "IMapViewQueryClient.GetAssets":
                        {
                            // (companyid, useriid, searchtext, onroad, param, includenolocation, attachment): a pin of each of the company's
                            // assets that hold the search text. No asset has a position here (it comes from a device): with no
                            // location left out, none.
                            string text = a[2] as string;
                            result = !(bool)a[5] ? new AssetMapViewPinItem[0] : Assets(co)
                                .Where(x => string.IsNullOrWhiteSpace(text) || new[] { x.Name, x.Name2, x.VIN, x.MakeName, x.ModelName, x.TypeName }.Any(v => v?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0))
                                .Select(x => new AssetMapViewPinItem()).ToArray();
                            return true;
                        }
                    case "IShapeFileProvider.UpdateShapeName":
                        {
                            var shape = recs.FirstOrDefault(r => Eq(r.Id, a[1]) && KindName(r).IndexOf("Shape", StringComparison.OrdinalIgnoreCase) >= 0);
                            if (shape == null) return true;
                            SetField(shape.Data, "name", a[2]);
                            SetField(shape.Data, "notes", a[3]);
                            return true;
                        }
                }
            }
            return false;
        }

        void AddSurveys(string co, long wo, object template, List<ContactInfo> contacts)
        {
            foreach (var c in contacts)
            {
                var d = ToJ(new WorkOrderSurveyItem { WorkOrderId = wo, ContactNumber = string.IsNullOrEmpty(c.MobilePhone) ? c.Email : c.MobilePhone, Contacts = new List<ContactInfo> { c } });
                d["companyid"] = co; d["templateid"] = Str(template);
                recs.Add(new Rec { Kind = typeof(WorkOrderSurveyItem).FullName, Type = typeof(WorkOrderSurveyItem), Id = NewId(typeof(long)), Data = d });
            }
        }

        /// <summary>The job sites kept for a company (ContractorDb writes them into JOBSITES).</summary>
        public JobSiteItem[] JobSites(string co)
        {
            lock (recs) return recs.Where(r => r.Type == typeof(JobSiteItem) && Eq(Field(r.Data, "companyid"), co)).Select(r => (JobSiteItem)Materialize(typeof(JobSiteItem), r)).Where(x => x.ID > 0).ToArray();
        }

        // A dispatch of a requirement (its id in RequirementId), its asset's name, its time of adding; its id.
        long AddDispatch(string co, string requirementid, JobSiteAssetDispatchInfo d)
        {
            d.DispatchId = ++nextId;
            d.AddedOn = d.AddedOn ?? DateTime.UtcNow;
            if (string.IsNullOrEmpty(d.AssetName) && d.AssetId > 0) d.AssetName = AssetName(d.AssetId);
            // A dispatch is to its requirement's job site.
            var req = recs.FirstOrDefault(r => r.Type == typeof(JobSiteRequirmentInfo) && Eq(r.Id, requirementid));
            if (req != null) d.RequiredJobSiteName = d.RequiredJobSiteName ?? Str(Field(req.Data, "JobSiteName"));
            var data = ToJ(d);
            data["RequirementId"] = requirementid; data["companyid"] = co;
            recs.Add(new Rec { Kind = typeof(JobSiteAssetDispatchInfo).FullName, Type = typeof(JobSiteAssetDispatchInfo), Id = d.DispatchId.ToString(), Data = data });
            return d.DispatchId;
        }

        IEnumerable<JobSiteAssetDispatchInfo> Dispatches(Func<Rec, bool> match) =>
            recs.Where(r => r.Type == typeof(JobSiteAssetDispatchInfo) && match(r)).Select(r => (JobSiteAssetDispatchInfo)Materialize(typeof(JobSiteAssetDispatchInfo), r));

        // Deleted requirements, each as stored with its delete date: the last entry of its history.
        readonly List<Rec> deletedRequirements = new List<Rec>();

        JobSiteRequirmentInfo WithDispatches(JobSiteRequirmentInfo req)
        {
            req.Assets = Dispatches(r => Eq(Field(r.Data, "RequirementId"), req.Id)).ToList();
            return req;
        }

        // The company's kept assets (with the company they were saved for).
        List<ContractorDb.Row> Assets(string co) =>
            Candidates(typeof(ContractorDb.Row), typeof(ContractorDb.Row).Name).Select(r => (ContractorDb.Row)Materialize(typeof(ContractorDb.Row), r))
                .Where(x => x.ID > 0 && (string.IsNullOrEmpty(x.CompanyID) || Eq(x.CompanyID, co))).GroupBy(x => x.ID).Select(g => g.First()).ToList();

        // An asset's name as the pages show it: its second name, else its name, else its VIN.
        static string Display(AssetDetailInfo2 x) => !string.IsNullOrEmpty(x.Name2) ? x.Name2 : !string.IsNullOrEmpty(x.Name) ? x.Name : x.VIN;

        string AssetName(object id)
        {
            var r = recs.FirstOrDefault(x => Eq(x.Id, id) && x.Type != null && (typeof(AssetDetailInfo2).IsAssignableFrom(x.Type) || Related(x.Type, typeof(AssetDetailInfo2))));
            return r == null ? null : Display((AssetDetailInfo2)Materialize(typeof(AssetDetailInfo2), r));
        }

        // An asset with its dispatches that overlap the range (their dates, job site and its colour: none where it has none).
        DispatchAssetInfo Scheduled(string co, ContractorDb.Row x, DateTime from, DateTime to)
        {
            var res = new DispatchAssetInfo { AssetId = x.ID, AssetName = Display(x) };
            res.Schedules.AddRange(Dispatches(r => Eq(Field(r.Data, "AssetId"), x.ID) && Eq(Field(r.Data, "companyid"), co))
                .Where(d => (d.BeginDate ?? DateTime.MinValue) <= to && (d.EndDate ?? DateTime.MaxValue) >= from)
                .Select(d => new AssetScheduleInfo { BeginDate = d.BeginDate ?? from, EndDate = d.EndDate ?? to, JobSiteName = d.RequiredJobSiteName,
                    Color = recs.Where(r => OfKind(r, "jobsite") && Eq(Field(r.Data, "Name"), d.RequiredJobSiteName)).Select(r => Str(Field(r.Data, "Color"))).FirstOrDefault() ?? "" }));
            return res;
        }
    }

    public sealed partial class ContractorDb
    {
        static readonly string[] JobSiteColumns = { "JOBSITEID", "JOBSITENAME", "LATITUDE", "LONGITUDE", "RADIUS", "RADUIS_UOM", "CONTRACTORID", "COLOR", "NOTES", "STARTDATE", "ENDDATE", "POLYGON", "BASEONMACHINEID", "ISDELETED" };
        readonly Dictionary<string, object[]> jobsites = new Dictionary<string, object[]>(StringComparer.OrdinalIgnoreCase);

        // The company's job sites as JOBSITES rows (the polygon as "lat,lng;..."), which 018's SQL joins (a contact's job sites).
        void WriteJobSites(SqlConnection conn)
        {
            var now = store.JobSites(company).ToDictionary(x => x.ID.ToString(), x => new object[] { x.ID, x.Name, x.Latitude, x.Longitude, x.Radius, x.RadiusUOM, company, x.Color, x.Notes, x.StartDate, x.EndDate,
                    x.Polygon == null ? null : string.Join(";", x.Polygon.Select(p => string.Format(CultureInfo.InvariantCulture, "{0},{1}", p.Latitude, p.Longtitude))), x.BaseonMachineID, 0 });
            Write(conn, "JOBSITES", JobSiteColumns, jobsites, now, "update JOBSITES set ISDELETED=1 where JOBSITEID=@p0");
        }

        /// <summary>A job site's JOBSITEMACHINES rows (MACHINEID, VIN, ONSITE) for the database's company; none for another.</summary>
        public List<object[]> JobSiteMachines(string companyid, long jobsiteid)
        {
            var rows = new List<object[]>();
            lock (users)
                using (var conn = new SqlConnection(connectionString))
                {
                    if (!string.Equals(Company(conn), companyid, StringComparison.OrdinalIgnoreCase)) return rows;
                    if (conn.State != System.Data.ConnectionState.Open) conn.Open();
                    using (var r = Command(conn, "select MACHINEID,VIN,ONSITE from JOBSITEMACHINES where JOBSITEID=@p0", jobsiteid).ExecuteReader())
                        while (r.Read()) rows.Add(new[] { r[0], r[1] is DBNull ? null : r[1], r[2] is DBNull ? 0 : r[2] });
                }
            return rows;
        }
    }
}
