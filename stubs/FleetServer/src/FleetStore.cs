// Fleet server stand-in: the store. It keeps what the Fleet clients send as JSON records and runs a
// called method generically from its name and signature: Add/Save/Update/Create/Set/Upload... store,
// Get/Find/List/Search/Download... read back, Delete/Remove... remove. No canned answers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenlanix.Standard;

namespace FleetStub
{
    /// <summary>A refused call: the reply carries Code and Message (the client raises BusinessException).</summary>
    public class FleetError : Exception
    {
        public const int NotFound = 404, BadSession = 401, BadCall = 400;
        public int Code { get; }
        public FleetError(int code, string message) : base(message) { Code = code; }
    }

    /// <summary>
    /// One stored item. Kind is the full type name of a stored data object, or the noun of the method
    /// that stored plain values (e.g. "WorkOrderAttachment" for AddWorkOrderAttachment).
    /// </summary>
    sealed class Rec
    {
        public string Kind, Id;
        public Type Type;
        public JObject Data;
        public bool Created;
        /// <summary>When it was stored first: the time of its adding that a read gives where none was set (a comment's date).</summary>
        public DateTime Added = DateTime.UtcNow;
    }

    sealed class Arg
    {
        public string Name;
        public Type Type;
        public object Value;
        public bool IsData => FleetStore.IsData(Type.IsArray ? Type.GetElementType() : Type);
        public bool IsIdLike => Stem != null;
        // "assetid" -> "asset", "assetids" -> "asset", "useriid" -> "user", "id" -> "", "requirementid" -> "requirment" (JobSiteRequirmentInfo).
        public string Stem
        {
            get
            {
                var m = Regex.Match(Name, "^(.*?)(iids|iid|ids|id)$");
                if (!m.Success || Type == typeof(byte[]) || IsData) return null;
                var s = m.Groups[1].Value;
                return s == "wo" ? "workorder" : s == "msg" ? "message" : s == "company" ? "customer" : s == "requirement" ? "requirment" : s;
            }
        }
    }

    public sealed partial class FleetStore
    {
        static readonly string[] ReadVerbs = { "Get", "Find", "List", "Search", "Download", "Is", "Has", "Can", "Validate" };
        static readonly string[] DeleteVerbs = { "Delete", "Remove" };
        static readonly string[] CreateVerbs = { "Add", "Create", "Import", "Upload", "Submit", "Send", "Post", "Generate", "Copy" };
        static readonly string[] OtherVerbs = { "UpdateOrCreate", "AddOrRemove", "Update", "Updata", "Save", "Set", "Change", "Assign", "Pair", "Publish", "Mark", "Register", "Adjust", "Merge", "Restore", "Included", "Excluded", "Write", "Refresh", "Check", "Cancel", "Revoke", "UnPair", "UnShare", "Template", "Document" };
        // Arguments that say who did a change or why; they are no part of what is stored or looked up.
        static readonly HashSet<string> AuditNames = new HashSet<string> { "useriid", "senderiid", "updatedby", "addedby", "deletedby", "resetby", "copiedby", "notes" };
        static readonly HashSet<string> TextNames = new HashSet<string> { "searchtext", "searchtxt", "filter", "filtertext", "keyword" };

        internal static readonly JsonSerializer Json = JsonSerializer.Create(new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
            // A stored field that does not fit a property of the type read is left out.
            Error = (s, e) => e.ErrorContext.Handled = true
        });

        readonly List<Rec> recs = new List<Rec>();
        long nextId = 1000;
        readonly Dictionary<Type, PropertyInfo> idProps = new Dictionary<Type, PropertyInfo>();
        readonly Dictionary<(Type, Type), bool> related = new Dictionary<(Type, Type), bool>();
        // Memberships {owner stem, owner id, member stem, member id, company} that Assign/Add/Save/Set calls with an id list make.
        readonly List<string[]> links = new List<string[]>();

        internal static bool IsData(Type t) => typeof(ITextableObject).IsAssignableFrom(t) || typeof(DTO).IsAssignableFrom(t);

        /// <summary>Runs method m (a Fleet client interface method) with the arguments of a request.</summary>
        public object Call(MethodInfo m, object[] values)
        {
            var ps = m.GetParameters();
            var args = ps.Select((p, i) => new Arg { Name = Canon(p.Name), Type = p.ParameterType, Value = values[i] }).ToList();
            string verb = Verb(m.Name), noun = Noun(m.Name, verb);
            Type rt = m.ReturnType;
            lock (recs)
            {
                if (AssetCall(m, values, args, out var done)) return done;
                if (DeleteVerbs.Contains(verb)) { Delete(noun, args); return Default(rt); }
                if (verb == "UnShare") { Delete(noun + "Share", args); return Default(rt); }   // UnShareAsset: the asset's shares
                if (verb == "Pair" || verb == "UnPair") return Pair(verb == "Pair", noun, rt, args);
                if (verb == "Find" && rt.IsArray && !IsData(rt.GetElementType())) return Keys(noun, rt.GetElementType(), args);
                if ((verb == "Update" || verb == "Updata") && !Changes(m, args)) return Default(rt);
                if (verb == "Assign" && ReplacesAll(m)) verb = "Save";
                if (ReadVerbs.Contains(verb) || (!CreateVerbs.Contains(verb) && !OtherVerbs.Contains(verb) && rt != typeof(void)))
                    return Read(noun, rt, args);
                return Write(verb, noun, m.Name, rt, args);
            }
        }

        /// <summary>Stores a data object as a client's Save would (the users and companies of the settings).</summary>
        public void Put(object item)
        {
            lock (recs) Upsert(item, new List<Arg>());
        }

        /// <summary>The stored objects of type T that match (used by the sign-in part).</summary>
        public T[] Find<T>(Func<T, bool> match)
        {
            lock (recs) return Candidates(typeof(T), typeof(T).Name).Select(r => (T)Materialize(typeof(T), r)).Where(match).ToArray();
        }

        /// <summary>The ids that an id list joined to an item in a company (SaveUserGroups: the groups of a user).</summary>
        public string[] Members(string stem, string id, string memberStem, string company)
        {
            lock (recs) return links.Where(l => l[0] == stem && Eq(l[1], id) && l[2] == memberStem && Eq(l[4], company)).Select(l => l[3]).ToArray();
        }

        #region names
        static string Canon(string n)
        {
            n = n.ToLowerInvariant();
            return n == "custid" || n == "comapanyid" ? "companyid" : n;
        }

        static string Verb(string name)
        {
            name = name.TrimStart('_');
            foreach (var v in ReadVerbs.Concat(DeleteVerbs).Concat(CreateVerbs).Concat(OtherVerbs).OrderByDescending(v => v.Length))
                if (name.StartsWith(v, StringComparison.Ordinal) && (name.Length == v.Length || char.IsUpper(name[v.Length])))
                    return v;
            return Regex.Match(name, "^[A-Z][a-z]*").Value;
        }

        // What the method is about: its name without the verb and without a "By..." or "From/To..." tail.
        static string Noun(string name, string verb)
        {
            var n = name.TrimStart('_').Substring(verb.Length);
            n = Regex.Replace(n, "By[A-Z].*$", "");
            if (verb == "Delete" || verb == "Remove") n = Regex.Replace(n, "(From|To)[A-Z].*$", "");
            return n.Length == 0 ? name : n;
        }

        internal static string Norm(string s)
        {
            s = s.TrimStart('_').ToLowerInvariant();
            for (string before = null; before != s;)
            {
                before = s;
                s = Regex.Replace(s, "[0-9]+$", "");
                // "status" keeps its s ("statuses": "status").
                if (s.EndsWith("uses")) { s = s.Substring(0, s.Length - 2); continue; }
                foreach (var suf in new[] { "infos", "items", "info", "item", "list", "s" })
                    if (s.EndsWith(suf) && s.Length > suf.Length + 2 && !s.EndsWith("ss") && !s.EndsWith("us")) { s = s.Substring(0, s.Length - suf.Length); break; }
            }
            return s;
        }

        static string KindName(Rec r) => r.Type != null ? r.Type.Name : r.Kind;

        static bool StemRelates(string stem, Rec r) => stem != null && stem.Length >= 2 && Norm(KindName(r)).Contains(stem);

        bool IsAudit(Arg a, string noun) => AuditNames.Contains(a.Name) && !(a.Name.EndsWith("iid") && noun.IndexOf("user", StringComparison.OrdinalIgnoreCase) >= 0);
        #endregion

        #region values
        static string Str(object v)
        {
            if (v is JValue jv) v = jv.Value;
            return v == null ? null : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        static bool Empty(object v)
        {
            if (v == null) return true;
            if (v is string s) return string.IsNullOrWhiteSpace(s) || s == Guid.Empty.ToString();
            if (v is Array a) return a.Length == 0;
            if (v is JValue jv) return Empty(jv.Value);
            return v is IConvertible && !(v is bool) && !(v is DateTime) && !(v is Enum) && Convert.ToDecimal(v, CultureInfo.InvariantCulture) == 0;
        }

        // No filter: an empty value or a negative number (-1 is the usual "all": GetAssetModels(-1, ...)).
        static bool NoFilter(object v) => Empty(v) || (v is int || v is long || v is short) && Convert.ToInt64(v) < 0;

        // A long id of 0 (the key of one asset, device, rental, work order...; a page's reading of an id that is no number) names
        // no item, where 0 or -1 of an int id (a make, a type, a category) is the pages' "all"; so is 0 in a search by text or
        // dates (GetWorkOrderSurveyItems(companyid, woid, createdfrom, ..., filter, ...): every work order's).
        static bool NoItem(Arg a, List<Arg> args) => a.IsIdLike && a.Name != "companyid" && a.Value is long n && n == 0
            && !args.Any(x => TextNames.Contains(x.Name) || x.Type == typeof(DateTime) || x.Type == typeof(DateTime?));

        // The key of an item not saved yet: empty, or a number below 0 (the pages send -1 for a new item).
        static bool Unsaved(JToken v) => Empty(v) || v is JValue j && (j.Type == JTokenType.Integer || j.Type == JTokenType.Float) && Convert.ToDecimal(j.Value, CultureInfo.InvariantCulture) < 0;

        static bool Eq(object a, object b) => string.Equals(Str(a), Str(b), StringComparison.OrdinalIgnoreCase);

        // The stored token matches the value: equal, or one of them a list holding the other.
        static bool EqAny(JToken t, object v)
        {
            if (v is Array arr) return arr.Cast<object>().Any(x => EqAny(t, x));
            if (t is JArray ja) return ja.Any(x => Eq(x, v));
            return Eq(t, v);
        }

        static JToken Field(JObject o, string name) => o.GetValue(name, StringComparison.OrdinalIgnoreCase);

        static void SetField(JObject o, string name, object v)
        {
            var p = o.Properties().FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            var t = v == null ? JValue.CreateNull() : v as JToken ?? JToken.FromObject(v, Json);
            if (p != null) p.Value = t; else o[name] = t;
        }

        static object Default(Type t)
        {
            if (t == typeof(void) || t == typeof(string)) return null;
            if (t.IsArray && t != typeof(byte[])) return Array.CreateInstance(t.GetElementType(), 0);   // a missing buffer is null
            return t.IsValueType ? Activator.CreateInstance(t) : null;
        }

        static object To(JToken t, Type type)
        {
            try { return t == null || t.Type == JTokenType.Null ? Default(type) : t.ToObject(type, Json); }
            catch { return Default(type); }
        }

        static bool Fits(JToken t, Type type)
        {
            switch (t.Type)
            {
                case JTokenType.String: return type == typeof(string) || type == typeof(byte[]);
                case JTokenType.Bytes: return type == typeof(byte[]);
                case JTokenType.Integer: return type.IsPrimitive && type != typeof(bool) || type == typeof(decimal) || type.IsEnum;
                case JTokenType.Float: return type == typeof(double) || type == typeof(decimal) || type == typeof(float);
                case JTokenType.Boolean: return type == typeof(bool);
                case JTokenType.Date: return type == typeof(DateTime);
                case JTokenType.Array: return type.IsArray && type != typeof(byte[]);
                default: return false;
            }
        }

        string NewId(Type idType) => idType == typeof(string) ? Guid.NewGuid().ToString() : (++nextId).ToString(CultureInfo.InvariantCulture);

        static object IdAs(string id, Type t)
        {
            if (t == typeof(void)) return null;
            try { return t == typeof(string) ? id : Convert.ChangeType(id, Nullable.GetUnderlyingType(t) ?? t, CultureInfo.InvariantCulture); }
            catch { return Default(t); }
        }

        static JObject ToJ(object o) => o is JObject j ? j : JObject.FromObject(o, Json);
        #endregion

        #region types
        /// <summary>
        /// The key property of a data type: IID/UID (internal ids), else ID, else the id property whose
        /// stem names the type (RentalID of AssetRentalInfo), else the first id property; null when none.
        /// </summary>
        internal PropertyInfo IdProp(Type t)
        {
            PropertyInfo res;
            if (idProps.TryGetValue(t, out res)) return res;
            var ps = t.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite && p.GetIndexParameters().Length == 0).ToArray();
            res = new[] { "IID", "UID", "ID" }.Select(n => ps.FirstOrDefault(p => string.Equals(p.Name, n, StringComparison.OrdinalIgnoreCase))).FirstOrDefault(p => p != null);
            if (res == null)
            {
                var ids = ps.Where(p => p.Name.EndsWith("ID", StringComparison.OrdinalIgnoreCase)).ToArray();
                res = ids.Select(p => new { p, i = t.Name.LastIndexOf(Regex.Replace(p.Name, "I?I[Dd]$", ""), StringComparison.OrdinalIgnoreCase) })
                    .Where(x => x.i >= 0 && x.p.Name.Length > 3).OrderByDescending(x => x.i).Select(x => x.p).FirstOrDefault() ?? ids.FirstOrDefault();
            }
            return idProps[t] = res;
        }

        /// <summary>
        /// Two views of one thing (AssetDetailInfo2 and AssetBasicInfo, FormTemplateInfo and FormTemplateItem):
        /// one derives from the other, or both have the same key in one namespace and either one name
        /// (Info/Item) or an own ID and most properties in common.
        /// </summary>
        bool Related(Type s, Type t)
        {
            bool res;
            if (s == null || t == null || s == t) return false;
            if (related.TryGetValue((s, t), out res)) return res;
            if (t.IsAssignableFrom(s) || s.IsAssignableFrom(t)) return related[(s, t)] = true;
            if (PartOf(s, t)) return related[(s, t)] = false;
            PropertyInfo si = IdProp(s), ti = IdProp(t);
            res = false;
            if (s.Namespace == t.Namespace && si != null && ti != null && string.Equals(si.Name, ti.Name, StringComparison.OrdinalIgnoreCase) && si.PropertyType == ti.PropertyType)
            {
                Func<Type, string[]> names = x => x.GetProperties().Select(p => p.Name.ToLowerInvariant()).ToArray();
                string[] sn = names(s), tn = names(t);
                int common = sn.Intersect(tn).Count();
                // Most in common: five or more, or all but one of the smaller one's (TeamInspectItem, four of five of InspectReportInfo's).
                res = Norm(s.Name) == Norm(t.Name) || si.Name.ToUpperInvariant() == "ID" && (common >= 5 || common == 4 && Math.Min(sn.Length, tn.Length) <= 5) && common * 2 >= Math.Min(sn.Length, tn.Length);
            }
            return related[(s, t)] = res;
        }

        // An item's parts are no view of it, nor items of its kind (AlertMappingItem, AlertMappingInfo's Items).
        bool PartOf(Type s, Type t) => s != null && (Parts(s).Any(p => p.Item2 == t) || Parts(t).Any(p => p.Item2 == s));

        readonly Dictionary<Type, Tuple<PropertyInfo, Type, PropertyInfo>[]> parts = new Dictionary<Type, Tuple<PropertyInfo, Type, PropertyInfo>[]>();

        /// <summary>
        /// The list properties of t whose items are kept on their own and name their owner by its key:
        /// (list, item type, the item's owner key), e.g. PMScheduleItem.Intervals, PMIntervalItem.ScheduleId.
        /// </summary>
        Tuple<PropertyInfo, Type, PropertyInfo>[] Parts(Type t)
        {
            if (parts.TryGetValue(t, out var res)) return res;
            var key = IdProp(t);
            string name = Norm(t.Name);
            res = key == null ? new Tuple<PropertyInfo, Type, PropertyInfo>[0] : t.GetProperties().Select(p =>
            {
                var pt = p.PropertyType;
                var et = pt.IsArray ? pt.GetElementType() : pt.IsGenericType && pt.GetGenericTypeDefinition() == typeof(List<>) ? pt.GetGenericArguments()[0] : null;
                if (et == null || et == t || !IsData(et) || IdProp(et) == null) return null;
                var owner = et.GetProperties().FirstOrDefault(q => q.PropertyType == key.PropertyType && q.CanWrite && Regex.IsMatch(q.Name, "^[A-Za-z]{4,}I[Dd]$")
                    && name.EndsWith(q.Name.Substring(0, q.Name.Length - 2).ToLowerInvariant()));
                return owner == null ? null : Tuple.Create(p, et, owner);
            }).Where(x => x != null).ToArray();
            return parts[t] = res;
        }

        // A time of adding that a read fills in where the item has none: SubmitLocalDate, CreatedTime, AddedOn, AddedOnLocal, a message's Time.
        static bool IsAddedTime(PropertyInfo p) => p.PropertyType == typeof(DateTime) && Regex.IsMatch(p.Name, "^(Time|(Submit|Create|Added|Post|Sent)\\w*(Time|Date|On)(Local)?)$");

        object Materialize(Type t, Rec r)
        {
            var d = (JObject)r.Data.DeepClone();
            if (t == typeof(StringKeyValue) && r.Type != t)
            {
                // A stored value read as a key/value pair: the id (or the name it was stored under) and its value.
                var key = Field(d, "key") ?? (r.Created ? null : d.Properties().FirstOrDefault(p => p.Name.EndsWith("name"))?.Value);
                return new StringKeyValue { Key = Str(key) ?? r.Id, Value = Str(Field(d, "value") ?? Field(d, "name") ?? Field(d, "description")) };
            }
            var idp = IdProp(t);
            if (idp != null && Empty(Field(d, idp.Name))) SetField(d, idp.Name, IdAs(r.Id, idp.PropertyType));
            object blank = null;
            foreach (var p in t.GetProperties().Where(p => p.CanWrite))
            {
                var f = Field(d, p.Name);
                bool unset = f == null || f.Type == JTokenType.Null || f.Type == JTokenType.Date && (DateTime)f == DateTime.MinValue;
                if (unset && IsAddedTime(p)) SetField(d, p.Name, r.Added);
                // A list that the type starts with stays where the item was saved with none (a work order's Contacts, listed).
                if (f != null && f.Type == JTokenType.Null && p.PropertyType != typeof(string) && typeof(IEnumerable).IsAssignableFrom(p.PropertyType)
                    && p.GetValue(blank ?? (blank = Activator.CreateInstance(t))) != null) f.Parent.Remove();
                // The text of an item made of plain values, read as the property named as the item: a Comment's, SubmitComment's message.
                if (unset && r.Type == null && p.PropertyType == typeof(string) && Norm(p.Name) == Norm(r.Kind) && Field(d, "message") is JToken text) SetField(d, p.Name, text.DeepClone());
                // XName of the item that XId names (a model's MakeName, a customer's CustomerName)
                var m = Regex.Match(p.Name, "^([A-Za-z]{2,})Name$");
                if (unset && p.PropertyType == typeof(string) && m.Success)
                {
                    string stem = m.Groups[1].Value.ToLowerInvariant(), of = Str(new[] { "Id", "IID" }.Select(k => Field(d, stem + k)).FirstOrDefault(v => !Empty(v)));
                    var named = of == null ? null : recs.Where(x => Eq(x.Id, of) && StemRelates(stem, x)).OrderBy(x => Norm(KindName(x)).EndsWith(stem) ? 0 : 1).FirstOrDefault();
                    if (named != null && Field(named.Data, "Name") is JToken n) SetField(d, p.Name, n.DeepClone());
                }
            }
            foreach (var part in Parts(t))
                SetField(d, part.Item1.Name, new JArray(recs.Where(x => x.Type == part.Item2 && Eq(Field(x.Data, part.Item3.Name), r.Id)).Select(x => ToJ(Materialize(part.Item2, x)))));
            Fill(t, r, d);
            return d.ToObject(t, Json);
        }
        #endregion

        #region write
        object Write(string verb, string noun, string name, Type rt, List<Arg> args)
        {
            var ctx = args.Where(a => !a.IsData && !IsAudit(a, noun) && (a.Value is string || a.Value is IConvertible && !(a.Value is DateTime))).ToList();
            var objs = args.Where(a => a.IsData && a.Value != null).SelectMany(a => a.Value is Array arr ? arr.Cast<object>() : new[] { a.Value }).Where(o => o != null).ToList();
            if (objs.Count > 0 && Place(noun, args, objs, ctx)) return Default(rt);
            if (objs.Count == 0 && args.Any(a => a.IsData && !a.Type.IsArray)) return Default(rt);   // the item sent is null: nothing to save
            if (objs.Count > 0)
            {
                int known = recs.Count;
                var saved = objs.Select(o => Upsert(o, ctx)).ToList();
                if (saved.Count == 1) Join(verb, noun, args, saved[0]);
                KeepHistory(noun, saved, known, Str(args.FirstOrDefault(a => a.Name == "companyid")?.Value));
                if (rt.IsArray && IsData(rt.GetElementType())) return ToArray(rt.GetElementType(), saved.Select(r => Materialize(rt.GetElementType(), r)));
                if (IsData(rt)) return Materialize(rt, saved[0]);
                if (rt.IsArray) return ToArray(rt.GetElementType(), saved.Select(r => IdAs(r.Id, rt.GetElementType())));
                return rt == typeof(bool) ? (object)true : IdAs(saved[0].Id, rt);
            }

            if (new[] { "Assign", "Add", "Save", "Set" }.Contains(verb) && Join(verb, noun, args, null)) return Default(rt);
            bool copy = verb == "Copy" || name.EndsWith("SaveAs");
            var target = Target(copy ? name : noun, args);
            if (copy)
            {
                // A copy of the item named by the id argument, with the other arguments set on it.
                if (target == null) throw new FleetError(FleetError.NotFound, "No item to copy for " + name + ".");
                var c = new Rec { Kind = target.Item1.Kind, Type = target.Item1.Type, Data = (JObject)target.Item1.Data.DeepClone(), Created = true };
                var idp = c.Type == null ? null : IdProp(c.Type);
                c.Id = NewId(idp?.PropertyType ?? rt);
                if (idp != null) SetField(c.Data, idp.Name, IdAs(c.Id, idp.PropertyType));
                foreach (var a in ValueArgs(args, target.Item2, noun)) SetField(c.Data, a.Name, a.Value);
                recs.Add(c);
                return IdAs(c.Id, rt);
            }
            if (IsData(rt))
            {
                // UpdateOrCreateX(...) returning the item: change the one named by the id argument, or make one.
                var r = target?.Item1;
                if (r == null || r.Type != rt)
                {
                    r = new Rec { Kind = rt.FullName, Type = rt, Data = new JObject(), Created = true, Id = NewId(IdProp(rt)?.PropertyType ?? typeof(long)) };
                    recs.Add(r);
                }
                foreach (var a in args.Where(a => a != target?.Item2 && a.Name != "companyid" && !a.IsData))
                {
                    var p = PropOf(rt, a);
                    if (p != null || !IsAudit(a, noun)) SetField(r.Data, p ?? a.Name, a.Value);
                }
                return Materialize(rt, r);
            }
            if (CreateVerbs.Contains(verb) && (rt == typeof(void) || rt == typeof(string) || rt == typeof(long) || rt == typeof(int)))
            {
                // A new item made of the call's arguments, e.g. AddWorkOrderAttachment(companyid, woid, filename, ...).
                var r = new Rec { Kind = noun, Created = true, Id = NewId(rt), Data = new JObject() };
                foreach (var a in args) SetField(r.Data, a.Name, a.Value);
                recs.Add(r);
                return IdAs(r.Id, rt);
            }
            // A named value (SetUserParam's paramname and value) is no change of the item: it is kept below.
            bool named = args.Any(a => a.Name == "value") && args.Any(a => a.Name != "value" && a.Name.EndsWith("name"));
            if (target != null && !named)
            {
                // A change of one thing of an item: UpdateUserTimeZone(useriid, timezone) sets TimeZone of the user; a value named as
                // a property of the item sets that one (UpdateWOStatusType(companyid, statusid, statustype): StatusType).
                var vals = ValueArgs(args, target.Item2, noun).ToList();
                string derived = Derived(noun, target.Item3);
                foreach (var a in vals) SetField(target.Item1.Data, target.Item1.Type?.GetProperty(a.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)?.Name ?? (vals.Count == 1 && derived != null ? derived : a.Name), a.Value);
                return Default(rt);
            }
            // A value kept under its key arguments: SetUserParam(companyid, useriid, paramname, value).
            var keys = args.Where((a, i) => !a.IsData && !IsAudit(a, noun) && !(a.Value is Array) && (i == 0 || a.IsIdLike || a.Name.EndsWith("name") || a.Name == "key")).ToList();
            var rec = recs.FirstOrDefault(x => x.Type == null && !x.Created && Norm(x.Kind) == Norm(noun) && keys.All(k => Eq(Field(x.Data, k.Name), k.Value)));
            if (rec == null) recs.Add(rec = new Rec { Kind = noun, Id = NewId(typeof(long)), Data = new JObject() });
            foreach (var a in args.Where(a => !IsAudit(a, noun))) SetField(rec.Data, a.Name, a.Value);
            return Default(rt);
        }

        IEnumerable<Arg> ValueArgs(List<Arg> args, Arg target, string noun) =>
            args.Where(a => a != target && a.Name != "companyid" && !a.IsData && !IsAudit(a, noun));

        // The part of the noun after the item named: "UserTimeZone" for a user -> "TimeZone".
        static string Derived(string noun, string stem)
        {
            int i = noun.IndexOf(stem, StringComparison.OrdinalIgnoreCase);
            if (i < 0) return null;
            var rest = Regex.Replace(noun.Substring(i + stem.Length), "Property$", "");
            return rest.Length == 0 ? null : rest;
        }

        // The property of t an argument fills: its name, its stem's ID (senderiid -> SenderID), else the one ending with it (message -> TextMessage).
        static string PropOf(Type t, Arg a)
        {
            var ps = t.GetProperties().Where(p => p.CanWrite).Select(p => p.Name).ToList();
            var ends = ps.Where(p => p.EndsWith(a.Name, StringComparison.OrdinalIgnoreCase)).ToList();
            return ps.FirstOrDefault(p => string.Equals(p, a.Name, StringComparison.OrdinalIgnoreCase) || a.Stem?.Length >= 2 && string.Equals(p, a.Stem + "id", StringComparison.OrdinalIgnoreCase))
                ?? (ends.Count == 1 ? ends[0] : null);
        }

        /// <summary>
        /// Joins the item one id argument names (or the saved data object) to the items an id list names:
        /// AssignAssetsToCurfew, AddAssetsToJobSite, SaveUserAssetGroups, UpdateAssetInfo's groupids.
        /// Assign/Add add to the item's members of that kind; Save/Set/Update replace them. True for a
        /// Set with a flag, which is all the call does.
        /// </summary>
        bool Join(string verb, string noun, List<Arg> args, Rec saved)
        {
            var ids = args.Where(a => a.IsIdLike && a.Name != "companyid" && !IsAudit(a, noun) && (a.Value is Array || !Empty(a.Value))).ToList();
            var one = ids.Where(a => !(a.Value is Array)).ToList();
            // Set...(companyid, ids, flag): the company's own members, added (true) or taken away (false): SetSharableCustomers.
            var flag = verb == "Set" && saved == null && one.Count == 0 ? args.FirstOrDefault(a => a.Value is bool) : null;
            if (flag != null) one = args.Where(a => a.Name == "companyid" && !Empty(a.Value)).ToList();
            string stem = saved != null ? Norm(Regex.Replace(noun, "^New", "")) : one.Count == 1 ? one[0].Stem : null;
            string id = saved != null ? saved.Id : one.Count == 1 ? Str(one[0].Value) : null;
            string co = Str(args.FirstOrDefault(a => a.Name == "companyid")?.Value) ?? "";
            if (stem == null || stem.Length < 2) return false;
            foreach (var l in ids.Where(a => a.Value is Array && a.Stem.Length >= 2))
            {
                if (flag != null && !(bool)flag.Value)
                {
                    links.RemoveAll(x => x[0] == stem && Eq(x[1], id) && x[2] == l.Stem && ((Array)l.Value).Cast<object>().Any(v => Eq(x[3], v)) && Eq(x[4], co));
                    continue;
                }
                if (verb != "Assign" && verb != "Add" && flag == null) links.RemoveAll(x => x[0] == stem && Eq(x[1], id) && x[2] == l.Stem && Eq(x[4], co));
                foreach (var m in ((Array)l.Value).Cast<object>().Select(Str).Where(m => !links.Any(x => x[0] == stem && Eq(x[1], id) && x[2] == l.Stem && Eq(x[3], m) && Eq(x[4], co))))
                    links.Add(new[] { stem, id, l.Stem, m, co });
            }
            return flag != null && ids.Any(a => a.Value is Array);
        }

        Rec Upsert(object o, List<Arg> ctx)
        {
            var type = o.GetType();
            var data = ToJ(o);
            var idp = IdProp(type);
            string id = idp == null ? null : Str(Field(data, idp.Name));
            Rec r = null;
            if (idp != null)
            {
                if (Unsaved(Field(data, idp.Name)))
                {
                    SetField(data, idp.Name, IdAs(id = NewId(idp.PropertyType), idp.PropertyType));
                    // A new item's own number, where it has one, is its id (a new work order's WorkOrderNumber, as the page answers it).
                    var number = type.GetProperty(Norm(type.Name) + "Number", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (number?.PropertyType == typeof(string)) SetField(data, number.Name, id);
                }
                else r = recs.FirstOrDefault(x => x.Type == type && Eq(x.Id, id));
            }
            else
                r = recs.FirstOrDefault(x => x.Type == type && ctx.All(c => Eq(Field(x.Data, c.Name), c.Value)));
            foreach (var c in ctx)
                if (Field(data, c.Name) == null) SetField(data, c.Name, c.Value);
            if (r == null)
                recs.Add(r = new Rec { Kind = type.FullName, Type = type, Id = id ?? NewId(typeof(long)), Data = data });
            else
                r.Data.Merge(data, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace, MergeNullValueHandling = MergeNullValueHandling.Merge });
            // The other stored views of the same item take the changed values they share.
            foreach (var x in recs.Where(x => x != r && Eq(x.Id, r.Id) && Related(x.Type, type)))
                foreach (var p in data.Properties().Where(p => Field(x.Data, p.Name) != null))
                    SetField(x.Data, p.Name, p.Value.DeepClone());
            // Its parts are kept as items of their own (a schedule's intervals): the list given replaces them.
            foreach (var part in Parts(type))
            {
                if (!(Field(data, part.Item1.Name) is JArray given)) continue;
                var kept = given.OfType<JObject>().Select(j => { SetField(j, part.Item3.Name, IdAs(r.Id, part.Item3.PropertyType)); return Upsert(j.ToObject(part.Item2, Json), ctx); }).ToList();
                recs.RemoveAll(x => x.Type == part.Item2 && Eq(Field(x.Data, part.Item3.Name), r.Id) && !kept.Contains(x));
            }
            return r;
        }

        // Data objects placed in an owner that an id argument names: keyed by another item's id, with a property for the
        // owner (UpdatePMScheduleAsset(s)(companyid, scheduleid, asset(s), useriid): PMAssetInfo.AssetId in PMScheduleId).
        // Each is kept once per owner (an asset in two schedules is two items); a list replaces the owner's items.
        readonly Dictionary<Type, PropertyInfo> placed = new Dictionary<Type, PropertyInfo>();

        bool Place(string noun, List<Arg> args, List<object> objs, List<Arg> ctx)
        {
            var owner = args.Where(a => a.IsIdLike && !(a.Value is Array) && a.Name != "companyid" && !IsAudit(a, noun)).ToList();
            Type type = objs[0].GetType();
            var key = IdProp(type);
            if (owner.Count != 1 || Empty(owner[0].Value) || owner[0].Stem.Length < 2 || key == null || new[] { "ID", "IID", "UID" }.Contains(key.Name.ToUpperInvariant())) return false;
            var prop = type.GetProperties().FirstOrDefault(p => p != key && p.CanWrite && p.Name.EndsWith(owner[0].Stem + "id", StringComparison.OrdinalIgnoreCase));
            if (prop == null) return false;
            placed[type] = prop;
            string id = Str(owner[0].Value);
            var kept = objs.Select(o =>
            {
                var data = ToJ(o);
                SetField(data, prop.Name, IdAs(id, prop.PropertyType));
                foreach (var c in ctx) if (Field(data, c.Name) == null) SetField(data, c.Name, c.Value);
                var r = recs.FirstOrDefault(x => x.Type == type && Eq(Field(x.Data, prop.Name), id) && Eq(Field(x.Data, key.Name), Field(data, key.Name)));
                if (r == null) recs.Add(r = new Rec { Kind = type.FullName, Type = type, Id = NewId(typeof(long)) });
                r.Data = data;
                return r;
            }).ToList();
            if (args.Any(a => a.IsData && a.Value is Array)) recs.RemoveAll(x => x.Type == type && Eq(Field(x.Data, prop.Name), id) && !kept.Contains(x));
            return true;
        }

        // The history that saves of an item leave where its kind has one (AssetHistoryInfo of UpdateAssetInfo, WorkOrderHistoryInfo
        // of AddNewWorkOrder and UpdateWorkOrder): the time of each save, and whether it made the item.
        readonly Dictionary<string, Type> histories = new Dictionary<string, Type>();

        void KeepHistory(string noun, List<Rec> saved, int known, string co)
        {
            string stem = Norm(Regex.Replace(noun, "^New", ""));
            foreach (var r in saved.Where(r => stem.Length >= 2 && Norm(r.Type.Name).StartsWith(stem)))
            {
                if (!histories.TryGetValue(stem, out var ht))
                    histories[stem] = ht = r.Type.Assembly.GetTypes().FirstOrDefault(t => Norm(t.Name) == stem + "history" && IsData(t));
                if (ht == null) return;
                var d = new JObject { [stem + "id"] = r.Id, ["companyid"] = co, ["DateTime"] = DateTime.UtcNow };
                var status = ht.GetProperty("UpdateStatus")?.PropertyType;
                if (status != null && status.IsEnum) d["UpdateStatus"] = Convert.ToInt32(Enum.Parse(status, recs.IndexOf(r) >= known ? "Created" : "Modified"));
                recs.Add(new Rec { Kind = ht.FullName, Type = ht, Id = NewId(typeof(long)), Data = d });
            }
        }

        /// <summary>The stored item that an id argument names, when the method's noun speaks of it.</summary>
        Tuple<Rec, Arg, string> Target(string noun, List<Arg> args)
        {
            foreach (var a in args.Where(a => a.IsIdLike && !(a.Value is Array) && !Empty(a.Value)))
            {
                string stem = a.Stem;
                if (stem.Length < 2 || noun.IndexOf(stem, StringComparison.OrdinalIgnoreCase) < 0) continue;
                var r = recs.Where(x => StemRelates(stem, x) && Eq(x.Id, a.Value)).OrderBy(x => Norm(KindName(x)) == stem ? 0 : 1).FirstOrDefault();
                if (r != null) return Tuple.Create(r, a, stem);
            }
            return null;
        }
        #endregion

        #region read and delete
        object Read(string noun, Type rt, List<Arg> args)
        {
            var et = rt.IsArray ? rt.GetElementType() : rt;
            if (IsData(et))
            {
                var co = Str(args.FirstOrDefault(a => a.Name == "companyid")?.Value) ?? "";
                var joins = args.ToDictionary(a => a, a => Joined(a, et, co));
                var found = Candidates(et, noun).Concat(recs.Where(r => joins.Values.Any(j => j?.Invoke(r) == true)))
                    .GroupBy(r => r.Id.ToLowerInvariant()).Select(g => g.First()).Where(r => Matches(r, args, joins, rt.IsArray)).ToList();
                // An id of 0 (a page's reading of an id that is no number) names no item of its kind, nor a long one any item: none (GetAssetDetailInfo(companyid, 0), GetAssetRentalInfo(companyid, 0)).
                if (!rt.IsArray && args.Any(a => a.IsIdLike && a.Stem.Length >= 2 && a.Name != "companyid" && !(a.Value is string) && !(a.Value is Array) && Empty(a.Value) && (Norm(et.Name).StartsWith(a.Stem) || NoItem(a, args)))) return null;
                // A list's items in each range asked by two times, both ends counted (a null end: none), by the item's time that the
                // range's name begins (GetWorkOrderSurveyItems' sentfrom: SentTime), else its first (GetAssetHistorys(companyid, assetid,
                // from, to, filter): DateTime; GetInspectItems: CommitTime; GetFuelRecords: TransactionDate); none set or none (createdfrom): when stored.
                var times = args.Where(a => a.Type == typeof(DateTime) || a.Type == typeof(DateTime?)).ToList();
                for (int i = 0; rt.IsArray && i + 1 < times.Count; i += 2)
                {
                    string stem = Regex.Replace(times[i].Name, "(from|begin|start)(date)?$", "");
                    var p = et.GetProperties().FirstOrDefault(x => (x.PropertyType == typeof(DateTime) || x.PropertyType == typeof(DateTime?)) && x.Name.StartsWith(stem, StringComparison.OrdinalIgnoreCase));
                    DateTime from = times[i].Value as DateTime? ?? DateTime.MinValue, to = times[i + 1].Value as DateTime? ?? DateTime.MaxValue;
                    found = found.Where(r => (p != null && Field(r.Data, p.Name) is JToken t && t.Type == JTokenType.Date && (DateTime)t != DateTime.MinValue ? (DateTime)t : r.Added) is DateTime d && d >= from && d <= to).ToList();
                }
                // An item's places read from its side, as a type with the same key and the owner's property (GetPMAssetAlertItems(companyid, assetid)).
                var place = placed.FirstOrDefault(x => x.Key != et && IdProp(x.Key).Name == IdProp(et)?.Name && et.GetProperty(x.Value.Name) != null).Key;
                if (place != null) found.AddRange(recs.Where(r => r.Type == place && args.All(a => NoFilter(a.Value) && !NoItem(a, args) || Match(r, a, true) != false)));
                if (rt.IsArray) return ToArray(et, found.Select(r => Materialize(et, r)));
                if (noun.StartsWith("Default"))
                {
                    // GetDefaultUIStyle(companyid, -1): the one marked IsDefault, else the first; none kept: a plain one.
                    found = found.OrderBy(r => Eq(Field(r.Data, "IsDefault"), true) ? 0 : 1).ToList();
                    if (found.Count == 0) return Activator.CreateInstance(et);
                }
                if (found.Count > 0) return Materialize(et, found[0]);
                if (noun.Contains("Current")) return CurrentRental(et, args);
                if (IdProp(et) == null) return Activator.CreateInstance(et);   // settings never set: their defaults
                // keyed by another stored item (UserAdditionalAttribute by its user's IID) and never set: its defaults
                var owner = args.FirstOrDefault(a => a.Name != "companyid" && !Empty(a.Value) && recs.Any(r => r.Type != et && string.Equals(r.Id, Str(a.Value), StringComparison.OrdinalIgnoreCase)));
                if (owner != null && IdProp(et).PropertyType == typeof(string))
                {
                    var d = Activator.CreateInstance(et);
                    IdProp(et).SetValue(d, Str(owner.Value));
                    return d;
                }
                var given = string.Join(", ", args.Where(a => !Empty(a.Value)).Select(a => a.Name + "=" + Str(a.Value)));
                throw new FleetError(FleetError.NotFound, "No " + et.Name + " found (" + given + ").");
            }
            // The names of the owners that an item is placed in (GetAssetPMScheduleNames(companyid, assetid)).
            if (rt == typeof(string[]) && noun.EndsWith("Names"))
            {
                var of = placed.SelectMany(x => recs.Where(r => r.Type == x.Key && args.Any(a => a.IsIdLike && a.Name != "companyid" && Match(r, a) == true)).Select(r => Field(r.Data, x.Value.Name))).ToList();
                if (of.Count > 0) return recs.Where(r => r.Type != null && of.Any(o => Eq(o, r.Id)) && Field(r.Data, "Name") != null).Select(r => Str(Field(r.Data, "Name"))).ToArray();
            }
            // The ids an id list joined to the item an id argument names: GetLocationIdByUser -> SaveUserLocations' locationids.
            if (rt.IsArray && rt != typeof(byte[]) && Linked(noun, args) is string[] linked) return ToArray(et, linked.Select(i => IdAs(i, et)));
            // A value of a stored item (GetUserTimeZoneByIID -> the user's TimeZone), else a kept value.
            var target = Target(noun, args);
            if (target != null)
            {
                var f = Derived(noun, target.Item3) is string d ? Field(target.Item1.Data, d) : null;
                if (f == null && rt == typeof(byte[])) f = target.Item1.Data.Properties().Select(p => p.Value).FirstOrDefault(v => v.Type == JTokenType.Bytes);
                if (f != null && Fits(f, rt)) return To(f, rt);
            }
            var names = new HashSet<string>(args.Select(a => a.Name));
            foreach (var r in recs.Where(x => x.Type == null && Norm(x.Kind) == Norm(noun)))
            {
                if (!args.All(a => NoFilter(a.Value) && !NoItem(a, args) || Field(r.Data, a.Name) == null || EqAny(Field(r.Data, a.Name), a.Value))) continue;
                var f = r.Data.Properties().FirstOrDefault(p => !names.Contains(p.Name) && !AuditNames.Contains(p.Name) && Fits(p.Value, rt));
                if (f != null) return To(f.Value, rt);
            }
            return Default(rt);
        }

        // The members of the noun's kind (LocationId: location) joined in the company to the item an id argument names; null when none are.
        string[] Linked(string noun, List<Arg> args)
        {
            string kind = Norm(Regex.Replace(noun, "I?I[Dd]s?$", "")), co = Str(args.FirstOrDefault(a => a.Name == "companyid")?.Value) ?? "";
            var ids = args.Where(a => a.IsIdLike && a.Name != "companyid" && !(a.Value is Array) && !Empty(a.Value))
                .SelectMany(a => links.Where(l => l[0] == a.Stem && Eq(l[1], a.Value) && l[2] == kind && Eq(l[4], co)).Select(l => l[3])).ToArray();
            return ids.Length > 0 ? ids : null;
        }

        /// <summary>Stored items that can be read as type t: t itself, other views of it, and items kept by nouns naming it.</summary>
        IEnumerable<Rec> Candidates(Type t, string noun)
        {
            string nt = Norm(t.Name), nn = Norm(noun);
            return recs.Where(r => r.Type == t || Related(r.Type, t) || Norm(KindName(r)) == nn
                    || r.Type == null && Norm(r.Kind) is string nk && nk.Length >= 4 && (nt == nk || nt.StartsWith(nk) || nt.EndsWith(nk)))
                .Where(r => !PartOf(r.Type, t))
                .OrderBy(r => r.Type == t ? 0 : 1).GroupBy(r => r.Id.ToLowerInvariant()).Select(g => g.First());
        }

        /// <summary>
        /// The members joined (in the company asked about) to the item an id argument names (by an id list, or as the owners
        /// it is placed in), as a test of a stored item read as t; null when none of t's kind are joined to it. t's kind: the
        /// stem of its key (AssetId of JobSiteAssetItem), else a stem that ends its name (AssetGroupInfo: group, not asset) or
        /// whose joined items are views of t.
        /// </summary>
        Func<Rec, bool> Joined(Arg a, Type t, string co)
        {
            if (!a.IsIdLike || a.Value is Array || Empty(a.Value)) return null;
            var ends = links.Where(l => Eq(l[4], co)).Select(l => l[0] == a.Stem && Eq(l[1], a.Value) ? new[] { l[2], l[3] } : l[2] == a.Stem && Eq(l[3], a.Value) ? new[] { l[0], l[1] } : null).Where(e => e != null).ToList();
            // An item placed in owners is joined to each (PMAssetInfo's AssetId in its PMScheduleId: GetPMScheduleItemsByAssetID).
            foreach (var x in placed.Where(x => Regex.Replace(IdProp(x.Key).Name, "I?I[Dd]$", "").ToLowerInvariant() == a.Stem))
                ends.AddRange(recs.Where(r => r.Type == x.Key && Eq(Field(r.Data, IdProp(x.Key).Name), a.Value) && Eq(Str(Field(r.Data, "companyid")) ?? "", co))
                    .Select(r => new[] { Regex.Replace(x.Value.Name, "I?I[Dd]$", "").ToLowerInvariant(), Str(Field(r.Data, x.Value.Name)) }));
            string key = IdProp(t) is PropertyInfo k ? Regex.Replace(k.Name, "I?I[Dd]$", "").ToLowerInvariant() : "", nt = Norm(t.Name);
            var head = ends.Select(e => e[0]).FirstOrDefault(s => key.Length >= 2 ? s == key : nt.EndsWith(s)
                || recs.Any(x => (x.Type == t || Related(x.Type, t)) && StemRelates(s, x) && ends.Any(e => e[0] == s && Eq(e[1], x.Id))));
            if (head == null) return null;
            var members = new HashSet<string>(ends.Where(e => e[0] == head).Select(e => e[1]), StringComparer.OrdinalIgnoreCase);
            return r => StemRelates(head, r) && members.Contains(r.Id);
        }

        // In a list read the company argument names the owner of the items, never one of them: it is not
        // compared with their key (GetSharableCustomers(companyid): CustomerId is the customer listed).
        bool? Match(Rec r, Arg a, bool list = false)
        {
            bool owner = list && a.Name == "companyid";
            var key = owner && r.Type != null ? IdProp(r.Type)?.Name : null;
            var single = Regex.Replace(a.Name, "s$", "");
            var alias = a.Stem != null ? a.Stem + "id" : null;
            // An asset's id is its MachineID to some items; their text AssetID (a rental's) is the owner's own asset number.
            bool asset = a.Stem == "asset";
            foreach (var n in new[] { a.Name, single, alias, asset ? "machineid" : null }.Where(n => n != null && !string.Equals(n, key, StringComparison.OrdinalIgnoreCase)).Distinct())
            {
                if (asset && !(a.Value is string) && r.Type?.GetProperty(n, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)?.PropertyType == typeof(string)) continue;
                var f = Field(r.Data, n);
                if (f != null) return EqAny(f, a.Value);
            }
            if (!owner && StemRelates(a.Stem, r)) return EqAny(r.Id, a.Value);
            return null;
        }

        // Every argument that says which items (an id, a company, a search text) must fit the item.
        bool Matches(Rec r, List<Arg> args, Dictionary<Arg, Func<Rec, bool>> joins, bool list)
        {
            foreach (var a in args)
            {
                // An id of 0 that the item holds (as its key or as its owner's) fits none of them; one it does not hold (startid) is no filter.
                if (NoItem(a, args) && Match(r, a, list) != null) return false;
                if (a.IsData || NoFilter(a.Value) || a.Value is bool || a.Value is DateTime || a.Type == typeof(byte[])) continue;
                if (TextNames.Contains(a.Name))
                {
                    if (!r.Data.Descendants().OfType<JValue>().Any(v => v.Type == JTokenType.String && ((string)v).IndexOf(Str(a.Value), StringComparison.OrdinalIgnoreCase) >= 0)) return false;
                    continue;
                }
                var m = Match(r, a, list) ?? joins[a]?.Invoke(r);
                if (m == false || m == null && a.IsIdLike && a.Name != "companyid" && !a.Name.EndsWith("iid") && !a.Name.EndsWith("iids")) return false;
            }
            return true;
        }

        void Delete(string noun, List<Arg> args)
        {
            var keys = args.Where(a => !a.IsData && !IsAudit(a, noun) && !Empty(a.Value)).ToList();
            // An id of 0 (what a page sends for one it can't read) or an empty list names nothing: no "all".
            if (keys.Count == 0 || args.Any(a => a.IsIdLike && a.Name != "companyid" && !IsAudit(a, noun) && Empty(a.Value))) return;
            links.RemoveAll(l => Names(keys, l[0], l[1]) && Names(keys, l[2], l[3]));
            string nn = Norm(noun);
            recs.RemoveAll(r =>
            {
                var nk = Norm(KindName(r));
                if (!(nk.Contains(nn) || nn.Contains(nk))) return false;
                // An id whose stem is the noun's last word, which Norm drops (DeleteAlertMappingItem's itemid), names an item of that kind by its key.
                return keys.All(a => Match(r, a) is bool m ? m : a.Name == "companyid"
                    || a.Stem?.Length >= 2 && noun.EndsWith(a.Stem, StringComparison.OrdinalIgnoreCase) && string.Equals(KindName(r), noun, StringComparison.OrdinalIgnoreCase) && EqAny(r.Id, a.Value));
            });
        }

        static bool Names(List<Arg> args, string stem, string id) =>
            args.Any(a => a.Stem == stem && (a.Value is Array arr ? arr.Cast<object>() : new[] { a.Value }).Any(v => Eq(v, id)));

        // An item of the kind a stem names: its type's name begins with it and its key is ID or <kind>ID (an asset, not an asset's rental).
        bool OfKind(Rec r, string stem) => r.Type != null && Norm(r.Type.Name).StartsWith(stem)
            && IdProp(r.Type) is PropertyInfo k && Regex.Replace(k.Name, "I?I[Dd]$", "").ToLowerInvariant() is string ks && (ks.Length == 0 || ks == stem);

        /// <summary>Find...By... answering keys (FindAssetsByVIN): the keys of the company's kept items of the noun's kind that hold every value given; none given: none.</summary>
        object Keys(string noun, Type et, List<Arg> args)
        {
            var co = args.FirstOrDefault(a => a.Name == "companyid");
            var given = args.Where(a => a != co && !IsAudit(a, noun) && !NoFilter(a.Value)).ToList();
            var found = recs.Where(r => given.Count > 0 && OfKind(r, Norm(noun)) && given.All(a => Field(r.Data, a.Name) is JToken f && EqAny(f, a.Value)) && (co == null || Match(r, co, true) != false));
            return ToArray(et, found.Select(r => r.Id).Distinct(StringComparer.OrdinalIgnoreCase).Select(id => IdAs(id, et)));
        }

        /// <summary>
        /// PairAsset(companyid, deviceid, assetid, pairing): the kept item the first id names shows the kept asset as its
        /// PairedAsset (in that property's view); the answer is the asset's id. UnPairAsset(companyid, deviceid, notes) takes it
        /// away. An id of 0 or one that names no kept item changes nothing (the answer 0).
        /// </summary>
        object Pair(bool on, string noun, Type rt, List<Arg> args)
        {
            string stem = Norm(noun), field = "Paired" + noun;
            var ids = args.Where(a => a.IsIdLike && a.Name != "companyid" && !(a.Value is Array) && !Empty(a.Value)).ToList();
            var of = ids.FirstOrDefault(a => a.Stem != stem);
            var owner = of == null ? null : recs.FirstOrDefault(r => r.Type?.GetProperty(field) != null && Eq(r.Id, of.Value));
            if (owner == null) return Default(rt);
            if (!on)
            {
                SetField(owner.Data, field, null);
                return Default(rt);
            }
            var view = owner.Type.GetProperty(field).PropertyType;
            var with = ids.FirstOrDefault(a => a.Stem == stem);
            var item = with == null ? null : recs.Where(r => OfKind(r, stem) && Eq(r.Id, with.Value))
                .OrderByDescending(r => view.GetProperties().Count(p => Field(r.Data, p.Name) != null)).FirstOrDefault();
            if (item == null) return Default(rt);
            SetField(owner.Data, field, ToJ(Materialize(view, item)));
            return IdAs(item.Id, rt);
        }

        /// <summary>
        /// GetAssetCurrentRentalSimpleInfo(companyid, assetid): the asset's kept rental (AssetRentalInfo, by its MachineID) that runs
        /// today, from its RentalDate to its ReturnDate, else its ProjectReturnDate, else on; in the short view, which names the
        /// rental's key, ProjectReturnDate and RentalRate ID, PrjReturnDate and Rate. None: null.
        /// </summary>
        object CurrentRental(Type et, List<Arg> args)
        {
            var t = typeof(Zenlanix.Fleet.Services.Asset.AssetRentalInfo);
            var now = DateTime.Now;
            var rental = Candidates(t, t.Name).Where(r => Matches(r, args, args.ToDictionary(a => a, a => (Func<Rec, bool>)null), true))
                .Select(r => (Zenlanix.Fleet.Services.Asset.AssetRentalInfo)Materialize(t, r))
                .FirstOrDefault(x => x.RentalDate <= now && now.Date <= (x.ReturnDate ?? x.ProjectReturnDate ?? DateTime.MaxValue));
            if (rental == null) return null;
            var d = JObject.FromObject(rental, Json);
            d["ID"] = rental.RentalID;
            d["PrjReturnDate"] = rental.ProjectReturnDate;
            d["Rate"] = rental.RentalRate;
            return d.ToObject(et, Json);
        }

        /// <summary>
        /// False for an Update of an item that the service adds by a method of its own (UpdateFuelRecord beside AddNewFuelRecord):
        /// it changes a kept item only, and one whose key is 0 or names no kept item is no change.
        /// </summary>
        bool Changes(MethodInfo m, List<Arg> args)
        {
            foreach (var a in args.Where(a => a.IsData && !a.Type.IsArray))
            {
                var key = IdProp(a.Type);
                if (key == null || !m.DeclaringType.GetMethods().Any(o => CreateVerbs.Contains(Verb(o.Name)) && o.GetParameters().Any(p => p.ParameterType == a.Type))) continue;
                var id = a.Value == null ? null : key.GetValue(a.Value);
                if (Empty(id) || !recs.Any(r => (r.Type == a.Type || Related(r.Type, a.Type)) && Eq(r.Id, id))) return false;
            }
            return true;
        }

        /// <summary>
        /// Assign{Members}To{Owner} adds to the owner's members where the service can take some off (RemoveAssetsFromCurfew); where
        /// nothing can (AssignJobSitesToCurfew), the page sends the whole selection, which replaces them.
        /// </summary>
        static bool ReplacesAll(MethodInfo m)
        {
            var n = Regex.Match(m.Name, "^Assign([A-Z]\\w*)To([A-Z]\\w*)$");
            return n.Success && !m.DeclaringType.GetMethods().Any(o => DeleteVerbs.Contains(Verb(o.Name)) && o.Name.Contains(n.Groups[1].Value) && o.Name.EndsWith("From" + n.Groups[2].Value));
        }

        static Array ToArray(Type et, IEnumerable<object> items)
        {
            var list = items.ToList();
            var res = Array.CreateInstance(et, list.Count);
            for (int i = 0; i < list.Count; i++) res.SetValue(list[i], i);
            return res;
        }
        #endregion
    }
}
