/*
 * Turns rows of an uploaded Excel sheet into device or asset records, and serves device pairing
 * logs, signatures and attachments for the current login session. A column mapping of
 * StringKeyValue pairs links each logical field name (Key) to a sheet column (Value), and the two
 * Convert methods walk that mapping for every row. ImportMachines loads the sheet and either
 * previews the converted assets or creates new ones, skipping rows that are unchecked, incomplete
 * or already present. Make, model, type and acquisition-type lookups are cached in instance fields
 * on first use and reused for later rows, and makes or models created during import are added to
 * those caches. The pairing methods read a ClientData parameter, call DeviceProvider for the
 * chosen company and copy or pass on what it returns.
 */
using System;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Web;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.Device;
using WeltaVex.Contractor.ExportExcel;
using Newtonsoft.Json;
using Zenlanix.ServiceModel;
using Zenlanix.Fleet.Services.User;
using Zenlanix.Fleet.Services.JobSite;
using WeltaVex.Contractor.Machines;
using Zenlanix.Fleet.Services;
using System.Xml.Xsl;
using System.IO.Compression;

namespace WeltaVex.Contractor.Site
{
    public partial class MachineDeviceBasePage: ContractorBasePage
    {
        /// <summary>
        /// Device sources keyed by source key with their display name, loaded on the first "Source"
        /// cell and kept for the rest of this page instance with the DigitalMatter entry filtered
        /// out.
        /// </summary>
        KeyValuePair<string, string>[] source = null;
        /// <summary>
        /// Builds one DeviceItem from a row by visiting each mapping in order, comparing field
        /// names case-insensitively. ESN, DeviceType, TamperAlerts and Utilization read item.Source
        /// (and TamperAlerts and Utilization also read item.DeviceType) as already set, so they
        /// only see the real source if the Source mapping comes earlier in kvs. Otherwise they take
        /// their non-source defaults. Fields with no mapping keep their default values.
        /// </summary>
        private DeviceItem ConvertToDeviceItem(DataRow dr, StringKeyValue[] kvs,
            AssetDataAdjustClient client,
            string contractorID,
            bool isSuperAdmin)
        {
            // Source and DeviceType start as empty strings so the ToLower and ToUpper calls in the
            // source-dependent branches work even when no Source column has been read yet.
            DeviceItem item = new DeviceItem();
            item.Source = "";
            item.SourceName = "";
            item.DeviceType = "";

            foreach (var kv in kvs)
            {
                // Mappings without a field name or without a column name are ignored.
                if (string.IsNullOrEmpty(kv.Key) || string.IsNullOrEmpty(kv.Value))
                    continue;
                // An empty cell leaves the field at its default. The DataRow string indexer throws
                // ArgumentException when the mapped column is not in the sheet, and nothing here
                // catches it.
                if (dr[kv.Value] == DBNull.Value || dr[kv.Value] == null)
                    continue;

                if (string.Compare(kv.Key, "SN", true) == 0)
                {
                    string sn = dr[kv.Value].ToString().Trim();
                    item.SerialNumber = sn;
                    continue;
                }

                if (string.Compare(kv.Key, "ESN", true) == 0)
                {
                    // The alternative serial number is kept only for the calamp source, compared
                    // in lower case. Any other source stores an empty string.
                    switch (item.Source.ToLower())
                    {
                        case "calamp":
                            item.AlternativeSerialNumber = dr[kv.Value].ToString().Trim();
                            break;
                        default:
                            item.AlternativeSerialNumber = "";
                            break;
                    }
                    continue;
                }

                if (string.Compare(kv.Key, "DeviceType", true) == 0)
                {
                    switch (item.Source.ToLower())
                    {
                        // For nimbelink only five ATU-RB models are accepted, compared in upper
                        // case but stored as typed. For example "atu-rb-5" is kept as "atu-rb-5",
                        // while "ATU-RB-7" becomes "" and later makes Tamper and Utilization fall
                        // to their defaults.
                        case "nimbelink":
                            string stype = dr[kv.Value].ToString().Trim();
                            switch(stype.ToUpper())
                            {
                                case "ATU-RB-1":
                                case "ATU-RB-5":
                                case "ATU-RB-6":
                                case "ATU-RB-8":
                                case "ATU-RB-10":
                                    item.DeviceType = stype;
                                    break;
                                default:
                                    item.DeviceType = "";
                                    break;
                            }
                            break;
                        default:
                            item.DeviceType = dr[kv.Value].ToString().Trim();
                            break;
                    }
                    continue;
                }

                if (string.Compare(kv.Key, "Source", true) == 0)
                {
                    if(source == null)
                    {
                        // The filter is applied once, when the cache is first filled.
                        source = DeviceInfo.DEVICESES;
                        source = source.Where(t => t.Key != "DigitalMatter").ToArray();
                    }
                    string value = dr[kv.Value].ToString().Trim();
                    item.Source = "";
                    item.SourceName = "";
                    // The cell text is matched case-insensitively against each source's display
                    // name, and the matching key becomes Source. For example, a cell holding a
                    // display name in any letter case sets Source to that entry's key. A cell that
                    // matches nothing leaves both Source and SourceName empty.
                    foreach (var kp in source)
                    {
                        {

                            if (kp.Value.Equals(value, StringComparison.OrdinalIgnoreCase))
                            {
                                item.Source = kp.Key;
                                item.SourceName = kp.Value;
                                break;
                            }
                        }
                    }
                    continue;
                }

                // Status becomes 1 for "Active", 0 for "Inactive" or an empty value, and otherwise
                // follows Helper.IsTrue on the text.
                if (string.Compare(kv.Key, "Status", true) == 0)
                {
                    string sn = dr[kv.Value].ToString().Trim();
                    if (string.IsNullOrEmpty(sn))
                    {
                        item.Status = 0;
                        continue;
                    }

                    if (sn.Equals("Active", StringComparison.OrdinalIgnoreCase))
                    {
                        item.Status = 1;
                    }
                    else if (sn.Equals("Inactive", StringComparison.OrdinalIgnoreCase))
                    {
                        item.Status = 0;
                    }
                    else
                    {
                        if (Helper.IsTrue(sn))
                        {
                            item.Status = 1;
                        }
                        else
                        {
                            item.Status = 0;
                        }
                    }
                    continue;
                }

                if (string.Compare(kv.Key, "InvoiceDate", true) == 0)
                {
                    string sn = dr[kv.Value].ToString().Trim();
                    if (!string.IsNullOrEmpty(sn))
                    {
                        // Convert.ToDateTime parses with the current culture, so text that cannot
                        // be read as a date throws FormatException out of this method.
                        item.InvoiceDate = Convert.ToDateTime(sn);
                    }
                    continue;
                }

                if (string.Compare(kv.Key, "ServiceStartDate", true) == 0)
                {
                    string sn = dr[kv.Value].ToString().Trim();
                    if (!string.IsNullOrEmpty(sn))
                    {
                        item.ServiceStartDate = Convert.ToDateTime(sn);
                    }
                    continue;
                }

                if (string.Compare(kv.Key, "InvoiceNumber", true) == 0)
                {
                    item.InvoiceNumber = dr[kv.Value].ToString().Trim();
                    continue;
                }

                if (string.Compare(kv.Key, "TamperAlerts", true) == 0)
                {
                    switch (item.Source.ToLower())
                    {
                        case "nimbelink":
                            // Nimbelink ATU-RB-8 devices never get the tamper flag, other
                            // nimbelink types take it from Helper.IsTrue, and every other source
                            // is set to false.
                            if (item.DeviceType.ToUpper() == "ATU-RB-8")
                            {
                                item.Tamper = false;
                            }
                            else
                            {
                                string sn1 = dr[kv.Value].ToString().Trim();
                                item.Tamper = Helper.IsTrue(sn1);
                            }
                            break;
                        default:
                            item.Tamper = false;
                            break;
                    }
                    continue;
                }
                if (string.Compare(kv.Key, "Notes", true) == 0)
                {
                    item.Notes = dr[kv.Value].ToString().Trim();
                    continue;
                }

                // A non-empty VIN/SN is looked up through the adjust client within contractorID.
                // When several assets match, the first returned id is paired, and with no match
                // PairedAsset stays unset.
                if (string.Compare(kv.Key, "VIN/SN", true) == 0)
                {
                    string spv = dr[kv.Value].ToString().Trim();
                    if(!string.IsNullOrEmpty(spv))
                    {
                        long[] ids = client.FindAssetsByVIN(contractorID, spv);
                        if (ids != null && ids.Length > 0)
                        {
                            item.PairedAsset = new PairedAssetItem()
                            {
                                Id = ids[0],
                                VIN = spv
                            };
                        }
                    }
                }

                if (string.Compare(kv.Key, "Utilization", true) == 0)
                {
                    // Utilization can only be true for nimbelink ATU-RB-5 or ATU-RB-6 devices.
                    // Every other source or type gets false.
                    switch(item.Source.ToLower())
                    {
                        case "nimbelink":
                            string sn = dr[kv.Value].ToString().Trim();
                            switch(item.DeviceType.ToUpper())
                            {
                                case "ATU-RB-5":
                                case "ATU-RB-6":
                                    item.Utilization = Helper.IsTrue(sn);
                                    break;
                                default:
                                    item.Utilization = false;
                                    break;
                            }
                            break;
                        default:
                            item.Utilization = false;
                            break;
                    }
                    
                }
                if (string.Compare(kv.Key, "FIInstallation", true) == 0)
                {
                    // FIInstallation, Installer and SalesOrderNumber are read only for a super
                    // admin, and the cells are ignored for other users.
                    if(isSuperAdmin)
                        item.FIInstalltion = Helper.IsTrue(dr[kv.Value].ToString().Trim());
                }
                if (string.Compare(kv.Key, "Installer", true) == 0)
                {
                    if (isSuperAdmin)
                        item.Installer = dr[kv.Value].ToString().Trim();
                }
                if (string.Compare(kv.Key, "SalesOrderNumber", true) == 0)
                {
                    if (isSuperAdmin)
                        item.SalesOrderNumber = dr[kv.Value].ToString().Trim();
                }
            }
            return item;
        }

        /// <summary>
        /// Builds one AssetDetailInfo2 from a row. With getData true it only resolves names against
        /// existing makes and models. With getData false it creates any missing make or model in
        /// the name of uid. Model lookup uses item.MakeID and model creation passes item.TypeID, so
        /// Make and Asset Type need to come before Model in kvs to be used. After the loop, import
        /// mode fills any unresolved make or model with the one whose name is empty, when it
        /// exists.
        /// </summary>
        private AssetDetailInfo2 ConvertToAssetItem(DataRow dr, StringKeyValue[] kvs, string uid, bool getData,bool isSuperAdmin)
        {
            AssetDetailInfo2 item = new AssetDetailInfo2();
            // -1 marks an unresolved make, model or year. ImportMachines refuses to create an
            // asset while MakeID or ModelID is still -1.
            item.MakeID = -1;
            item.ModelID = -1;
            item.MakeYear = -1;

            foreach (var kv in kvs)
            {
                if (string.IsNullOrEmpty(kv.Key) || string.IsNullOrEmpty(kv.Value))
                    continue;
                if (dr[kv.Value] == DBNull.Value || dr[kv.Value] == null)
                    continue;

                if (string.Compare(kv.Key, "VIN/SN", true) == 0)
                {
                    item.VIN = dr[kv.Value].ToString().Trim();
                    continue;
                }

                if (string.Compare(kv.Key, "Asset Name", true) == 0)
                {
                    item.Name = dr[kv.Value].ToString().Trim();
                    continue;
                }
                if (string.Compare(kv.Key, "Asset Name(Custom)", true) == 0)
                {
                    item.Name2 = dr[kv.Value].ToString().Trim();
                    continue;
                }
                if (string.Compare(kv.Key, "Year", true) == 0)
                {
                    // Text that Helper.ConvertToInt32 cannot read falls back to -1, the same as an
                    // empty cell.
                    string year = dr[kv.Value].ToString().Trim();
                    if (string.IsNullOrEmpty(year))
                        item.MakeYear = -1;
                    else
                        item.MakeYear = Helper.ConvertToInt32(year, -1);

                    continue;
                }
                if (string.Compare(kv.Key, "Make", true) == 0)
                {
                    string sn = dr[kv.Value].ToString().Trim();
                    // All makes are loaded once and keyed by lower-case name, so matching is
                    // case-insensitive. When names differ only in case, the last one loaded wins.
                    if (makeDic == null)
                    {
                        AssetMake[] makes = CreateClient<AssetClassProvider>().GetAssetMakes("");
                        makeDic = new Dictionary<string, int>();
                        if (makes != null && makes.Length > 0)
                        {
                            foreach (var ma in makes)
                            {
                                if (makeDic.ContainsKey(ma.Name.ToLower()))
                                    makeDic[ma.Name.ToLower()] = ma.ID;
                                else
                                    makeDic.Add(ma.Name.ToLower(), ma.ID);
                            }
                        }
                    }

                    if (makeDic.ContainsKey(sn.ToLower()))
                    {
                        item.MakeID = makeDic[sn.ToLower()];
                        item.MakeName = sn;
                    }
                    else
                    {
                        // In import mode an unknown make is created and cached under its
                        // lower-case name so later rows reuse it. In preview only the name is kept
                        // and MakeID stays -1.
                        if (!getData)
                        {
                            var ma = CreateClient<AssetClassProvider>().UpdateOrCreateMake(0, sn, uid);
                            makeDic.Add(sn.ToLower(), ma.ID);
                            item.MakeID = ma.ID;
                            item.MakeName = sn;
                        }
                        else
                            item.MakeName = sn;
                    }

                    continue;
                }

                if (string.Compare(kv.Key, "Model", true) == 0)
                {
                    string sn = dr[kv.Value].ToString().Trim();
                    if (modelDic == null)
                    {
                        modelDic = new Dictionary<int, Dictionary<string, int>>();
                    }

                    // Models are fetched and cached per make id. If the make is unresolved, -1 is
                    // used as both the cache key and the make id passed to GetAssetModels.
                    if (!modelDic.ContainsKey(item.MakeID))
                    {
                        AssetModel[] models = CreateClient<AssetClassProvider>().GetAssetModels(item.MakeID,"");
                        Dictionary<string, int> dic = new Dictionary<string, int>();
                        if (models != null && models.Length > 0)
                        {
                            foreach (var ma in models)
                            {
                                if (dic.ContainsKey(ma.Name.ToLower()))
                                    dic[ma.Name.ToLower()] = ma.ID;
                                else
                                    dic.Add(ma.Name.ToLower(), ma.ID);
                            }
                        }

                        modelDic.Add(item.MakeID, dic);
                    }

                    if (modelDic.ContainsKey(item.MakeID) && modelDic[item.MakeID].ContainsKey(sn.ToLower()))
                    {
                        item.ModelID = modelDic[item.MakeID][sn.ToLower()];
                        item.ModelName = sn;
                    }
                    else
                    {
                        if (!getData)
                        {
                            // Creates the model under the current make with the type read so far,
                            // then caches its id for later rows of the same make.
                            var ma = CreateClient<AssetClassProvider>().UpdateOrCreateModel(item.MakeID, 0, sn, item.TypeID, uid);
                            modelDic[item.MakeID].Add(sn.ToLower(), ma.ID);
                            item.ModelID = ma.ID;
                            item.ModelName = sn;
                        }
                        else
                            item.ModelName = sn;
                    }
                    continue;
                }

                if (string.Compare(kv.Key, "Eq.Class", true) == 0)
                {
                    item.EQClass = dr[kv.Value].ToString().Trim();
                    continue;
                }
                if (string.Compare(kv.Key, "Hide/Hidden", true) == 0)
                {
                    item.Hidden = Helper.IsTrue(dr[kv.Value].ToString().Trim());
                    continue;
                }
                if (string.Compare(kv.Key, "On-Road", true) == 0)
                {
                    item.OnRoad = Helper.IsTrue(dr[kv.Value].ToString().Trim());
                    continue;
                }
                if (string.Compare(kv.Key, "Telematics Enabled", true) == 0)
                {
                    item.TelematicsEnabled = Helper.IsTrue(dr[kv.Value].ToString().Trim());
                    continue;
                }
                if (string.Compare(kv.Key, "Attachment", true) == 0)
                {
                    item.Attachment = Helper.IsTrue(dr[kv.Value].ToString());
                    continue;
                }
                if (string.Compare(kv.Key, "Preloaded", true) == 0)
                {
                    // Preloaded is read only for a super admin, but the column is consumed either
                    // way.
                    if(isSuperAdmin)
                        item.Preloaded = Helper.IsTrue(dr[kv.Value].ToString());
                    continue;
                }
                // Asset types are looked up in the system company's list and are never created. An
                // unknown or empty name gives TypeID -1, and an unknown name also clears TypeName.
                if (string.Compare(kv.Key, "Asset Type", true) == 0)
                {
                    string sn = dr[kv.Value].ToString().Trim();
                    if (string.IsNullOrEmpty(sn))
                        item.TypeID = -1;
                    else
                    {
                        if (typeDic == null)
                        {
                            AssetType[] types = CreateClient<AssetClassProvider>().GetAssetTypes(SystemParams.CompanyID);
                            typeDic = new Dictionary<string, int>();
                            if (types != null && types.Length > 0)
                            {
                                foreach (var ty in types)
                                {
                                    if (typeDic.ContainsKey(ty.Name.ToLower()))
                                        typeDic[ty.Name.ToLower()] = ty.ID;
                                    else
                                        typeDic.Add(ty.Name.ToLower(), ty.ID);
                                }
                            }
                        }

                        if (typeDic.ContainsKey(sn.ToLower()))
                        {
                            item.TypeID = typeDic[sn.ToLower()];
                            item.TypeName = sn;
                        }
                        else
                        {
                            item.TypeID = -1;
                            item.TypeName = "";
                        }
                    }
                    continue;
                }
                if (string.Compare(kv.Key, "Description", true) == 0)
                {
                    item.Description = dr[kv.Value].ToString().Trim();
                    continue;
                }
                if (string.Compare(kv.Key, "Odometer", true) == 0)
                {
                    string num = dr[kv.Value].ToString().Trim();
                    // An empty cell or the exact text "0" clears the odometer and its units. Any
                    // other text is parsed, with null when unreadable, so "0.0" is stored as 0.
                    if (string.IsNullOrEmpty(num) || num == "0")
                    {
                        item.Odometer = null;
                        item.OdometerUnits = "";
                    }
                    else
                    {
                        item.Odometer = Helper.ConvertToDouble(num, null);
                    }
                    continue;
                }
                if (string.Compare(kv.Key, "Acquisition Type", true) == 0)
                {
                    string acquisitionType = dr[kv.Value].ToString().Trim();
                    // Only six fixed acquisition types are accepted. The cell is matched
                    // case-insensitively and stored in its canonical spelling, so "owned - lease"
                    // becomes "Owned - Lease". Unknown text leaves AquisitionType unset.
                    if(atDic == null)
                    {
                        atDic = new Dictionary<string, string>();
                        atDic.Add("Rental".ToLower(), "Rental");
                        atDic.Add("Rerent".ToLower(), "Rerent");
                        atDic.Add("RPO".ToLower(), "RPO");
                        atDic.Add("Leased".ToLower(), "Leased");
                        atDic.Add("Owned - Purchase".ToLower(), "Owned - Purchase");
                        atDic.Add("Owned - Lease".ToLower(), "Owned - Lease");

                    }
                    if(atDic.ContainsKey(acquisitionType.ToLower()))
                         item.AquisitionType = atDic[acquisitionType.ToLower()];
                    
                    continue;
                }
                if(string.Compare(kv.Key, "Cost Center", true) == 0)
                {
                    item.CostCenter = dr[kv.Value].ToString().Trim();
                    continue;
                }

            }

            // In import mode an unresolved make falls back to the make whose name is empty,
            // loading the make cache here if no Make column was read.
            if (item.MakeID == -1)
            {
                if (!getData)
                {
                    if (makeDic == null)
                    {
                        AssetMake[] makes = CreateClient<AssetClassProvider>().GetAssetMakes("");
                        makeDic = new Dictionary<string, int>();
                        if (makes != null && makes.Length > 0)
                        {
                            foreach (var ma in makes)
                            {
                                if (makeDic.ContainsKey(ma.Name.ToLower()))
                                    makeDic[ma.Name.ToLower()] = ma.ID;
                                else
                                    makeDic.Add(ma.Name.ToLower(), ma.ID);
                            }
                        }
                    }

                    if (makeDic.ContainsKey(string.Empty))
                    {
                        item.MakeID = makeDic[string.Empty];
                        item.MakeName = "";
                    }
                }
            }

            // Likewise, an unresolved model in import mode falls back to the empty-named model of
            // the current make, which may be that fallback make or -1.
            if (item.ModelID == -1)
            {
                if (!getData)
                {
                    if (modelDic == null)
                    {
                        modelDic = new Dictionary<int, Dictionary<string, int>>();
                    }

                    if (!modelDic.ContainsKey(item.MakeID))
                    {
                        AssetModel[] models = CreateClient<AssetClassProvider>().GetAssetModels(item.MakeID,"");
                        Dictionary<string, int> dic = new Dictionary<string, int>();
                        if (models != null && models.Length > 0)
                        {
                            foreach (var ma in models)
                            {
                                if (dic.ContainsKey(ma.Name.ToLower()))
                                    dic[ma.Name.ToLower()] = ma.ID;
                                else
                                    dic.Add(ma.Name.ToLower(), ma.ID);
                            }
                        }

                        modelDic.Add(item.MakeID, dic);
                    }

                    if (modelDic.ContainsKey(item.MakeID) && modelDic[item.MakeID].ContainsKey(string.Empty))
                    {
                        item.ModelID = modelDic[item.MakeID][string.Empty];
                        item.ModelName = "";
                    }

                }
            }

            return item;
        }

        /// <summary>
        /// Count stays -1 unless an import sets it. Datas carries the converted rows.
        /// </summary>
        public class ImportResult
        {
            public int Count = -1;
            public List<DeviceItem> Datas = new List<DeviceItem>();
        }
        /// <summary>
        /// Result of ImportMachines: in preview Datas holds every converted row, and in import mode
        /// it holds the rows that were not created.
        /// </summary>
        public class ImportAssertResult
        {
            public int Count = -1;
            public List<AssetDetailInfo2> Datas = new List<AssetDetailInfo2>();
        }

        private class MachineGroupInfoItem
        {
            public MachineItem[] AllMachines { get; set; }
            public MachineItem[] Machines { get; set; }
        }

        /// <summary>
        /// Lookup caches shared by all rows converted by this page instance. Nothing here clears
        /// them, so their entries, including makes and models created during import, persist for
        /// the object's lifetime.
        /// </summary>
        Dictionary<string, int> makeDic = null;
        Dictionary<string, int> typeDic = null;
        Dictionary<int, Dictionary<string, int>> modelDic = null;
        Dictionary<string, string> atDic = null;

        /// <summary>
        /// Handles an asset import post and returns JSON. It reads the field mapping, contractor
        /// id, preview flag and row selection from the form, loads the first uploaded file as a
        /// sheet and converts each row. In preview (Get true) every converted row is returned.
        /// Otherwise new assets are created and counted. Any error outside the per-row handling is
        /// returned as the exception message instead of JSON.
        /// </summary>
        private object ImportMachines()
        {
            try
            {
                int newxnum = 0;
                var loginSession = GetCurrentLoginSession();
                ImportAssertResult result = new ImportAssertResult();
                if (loginSession != null)
                {
                    string data = HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                    string cid = HttpUtility.HtmlDecode(Request.Form["ContractorID"]);
                    // Convert.ToBoolean throws when Get is missing or not a boolean word, which
                    // ends in the outer catch.
                    bool get = System.Convert.ToBoolean(HttpUtility.HtmlDecode(Request.Form["Get"]));
                    string checkedList = HttpUtility.HtmlDecode(Request.Form["SelectedData"]);

                    StringKeyValue[] kvs = JsonConvert.DeserializeObject<StringKeyValue[]>(data);
                    HttpPostedFile file = null;
                    byte[] fileData = null;
                    if (Request.Files.Count > 0)
                    {
                        file = Request.Files[0];
                        fileData = ConvertFile2bytes(file);
                    }

                    if (fileData != null)
                    {
                        // A dealer must name the target contractor; without one the method returns
                        // the number 0 instead of JSON.
                        if (SystemParams.IsDealer && string.IsNullOrWhiteSpace(cid)) return 0;

                        string cnnstr = string.Empty;
                        string cmpCode = string.Empty;
                        if (SystemParams.IsDealer)
                        {
                            // A dealer works against the contractor's database and company code,
                            // and any other site uses its own.
                            cnnstr = SystemParams.GetDbStringByCompany(cid);
                            cmpCode = cid;
                        }
                        else
                        {
                            cnnstr = SystemParams.DataDbConnectionString;
                            cmpCode = SystemParams.CompanyID;
                        }
                        var dt = new ImportFromExcel().LoadExcelData(fileData, 1);
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            List<string> checkedDeviceList = new List<string>();
                            if (!string.IsNullOrEmpty(checkedList))
                            {
                                string[] list = checkedList.Split(',');
                                checkedDeviceList = list.ToList();
                            }
                            int index = 0;
                            foreach (DataRow dr in dt.Rows)
                            {
                                if (!get)
                                {
                                    // SelectedData is a comma list aligned with sheet row order,
                                    // and only an entry exactly "false" skips its row. Rows beyond
                                    // the list are processed. For example "true,false" with three
                                    // rows imports rows 0 and 2. Preview ignores the selection.
                                    if (checkedDeviceList.Count > 0 && checkedDeviceList.Count >= index + 1)
                                    {
                                        if (checkedDeviceList[index] == "false")
                                        {
                                            index++;
                                            continue;
                                        }
                                    }
                                }

                                // The index advances before conversion, so it stays aligned with
                                // the selection even when a row is later rejected or throws.
                                index++;
                                AssetDetailInfo2 item = null;
                                try
                                {
                                    // The preview flag is passed as getData, so a preview never
                                    // creates makes or models.
                                    item = this.ConvertToAssetItem(dr, kvs, loginSession.User.UID, get,loginSession.User.UserType == UserTypes.SuperAdmin);
                                    if (!get)
                                    {
                                        var client = CreateClient<AssetDataAdjustClient>(cmpCode);
                                        //check asset before import
                                        if (string.IsNullOrEmpty(item.VIN))
                                        {
                                            // Rows without a VIN are not imported and are reported
                                            // back in Datas.
                                            result.Datas.Add(item);
                                            continue;
                                        }

                                        if (item.MakeID == -1 || item.ModelID == -1)
                                        {
                                            result.Datas.Add(item);
                                            continue;
                                        }

                                        // A positive id means an asset with this VIN, make and
                                        // model already exists, so the row is reported and not
                                        // duplicated.
                                        var assetID = client.FindAsset(cmpCode, item.VIN, item.MakeName, item.ModelName);
                                        if (assetID > 0)
                                        {
                                            result.Datas.Add(item);
                                            continue;
                                        }

                                        // The new asset id returned by UpdateAssetInfo is stored
                                        // on the item before it is added to job sites under the
                                        // same company code.
                                        item.ID = client.UpdateAssetInfo(cmpCode, item, null, null, loginSession.User.UID);
                                        CreateClient<JobSiteProvider>(cmpCode).AddAssetToJobSites(cmpCode, null, item.ID, item.VIN);

                                        newxnum++;
                                    }
                                    else
                                    {
                                        result.Datas.Add(item);
                                    }
                                }
                                catch (Exception)
                                {
                                    // A failed row is reported only when conversion finished. If
                                    // ConvertToAssetItem itself threw, item is still null and the
                                    // row is dropped without a trace.
                                    if (item != null)
                                    {
                                        result.Datas.Add(item);
                                    }
                                    continue;
                                }

                            }
                        }

                    }
                    // Only import mode sets Count, so a preview result keeps -1.
                    if (!get)
                        result.Count = newxnum;
                }
                return JsonConvert.SerializeObject(result);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// ClientData is a JSON string array: [company id, device id, token], with an empty company
        /// id meaning the site's own company. A shorter array or a non-numeric id throws and is
        /// returned as the message. Each log returned by the provider is copied property by
        /// property into a DevicePairingLogItem. A missing session or a null result gives an empty
        /// array.
        /// </summary>
        private object GetDevicePairingLogsByDevice()
        {
            try
            {
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    string s = Request.Params["ClientData"];
                    string[] para = JsonConvert.DeserializeObject<string[]>(s);
                    string cid = para[0];
                    if(string.IsNullOrEmpty(cid))
                        cid = SystemParams.CompanyID;
                    long id = Convert.ToInt64(para[1]);
                    string token = para[2];
                    var result = CreateClient<DeviceProvider>(cid).GetDevicePairingLogsByDevice(cid,id, token);
                    if (result == null)
                        return new DevicePairingLogItem[0];
                    var address = new List<DevicePairingLogItem>();
                    foreach (var comm in result)
                    {
                        DevicePairingLogItem comment = new DevicePairingLogItem();
                        Helper.CloneProperty(comment, comm);

                        address.Add(comment);
                    }
                    return address.ToArray();
                }
                else
                {
                    return new DevicePairingLogItem[0];
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

        }

        /// <summary>
        /// Same as GetDevicePairingLogsByDevice, but the second element of ClientData is an asset
        /// id and the logs come from GetDevicePairingLogsByAsset.
        /// </summary>
        private object GetDevicePairingLogsByAsset()
        {
            try
            {
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    string s = Request.Params["ClientData"];
                    string[] para = JsonConvert.DeserializeObject<string[]>(s);
                    string cid = para[0];
                    if (string.IsNullOrEmpty(cid))
                        cid = SystemParams.CompanyID;
                    long id = Convert.ToInt64(para[1]);
                    string token = para[2];
                    var result = CreateClient<DeviceProvider>(cid).GetDevicePairingLogsByAsset(cid, id, token);
                    if (result == null)
                        return new DevicePairingLogItem[0];
                    var address = new List<DevicePairingLogItem>();
                    foreach (var comm in result)
                    {
                        DevicePairingLogItem comment = new DevicePairingLogItem();
                        Helper.CloneProperty(comment, comm);

                        address.Add(comment);
                    }
                    return address.ToArray();
                }
                else
                {
                    return new DevicePairingLogItem[0];
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

        }

        /// <summary>
        /// ClientData here is a single HTML-encoded numeric id, not a JSON array, and the lookup
        /// always uses the site's own company. Without a session the result is null.
        /// </summary>
        private object GetPairingSignature()
        {
            try
            {
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    var s = Request.Params["ClientData"];
                    var id = Convert.ToInt64(HttpUtility.HtmlDecode(s));
                    return CreateClient<DeviceProvider>(SystemParams.CompanyID).GetPairingSignature(id);
                }
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

        }


        /// <summary>
        /// ClientData is a JSON array of [company id, asset id] with no token. An empty company id
        /// falls back to the site's own. A null provider result becomes an empty array.
        /// </summary>
        private object GetPairingAttachments()
        {
            try
            {
                var loginSession = GetCurrentLoginSession();
                if (loginSession != null)
                {
                    string s = Request.Params["ClientData"];
                    string[] para = JsonConvert.DeserializeObject<string[]>(s);
                    string cid = para[0];
                    if (string.IsNullOrEmpty(cid))
                        cid = SystemParams.CompanyID;
                    long asseid = Convert.ToInt64(HttpUtility.HtmlDecode(para[1]));
                    var result = CreateClient<DeviceProvider>(cid).GetPairingAttachments(asseid);
                    if (result == null)
                        return new DevicePairingAttachmentItem[0];
                    return result;
                }
                return new DevicePairingAttachmentItem[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

        }

        /// <summary>
        /// Adds display strings and staleness flags to AssetSummaryInfo for odometer, engine hours
        /// and location readings.
        /// </summary>
        public class AssetSummaryItem : AssetSummaryInfo
        {
            public string TimeZoneAbbreviation {  get; set; }
            public string OdometerAsofTimeLocalStr
            {
                get
                {
                    // A missing reading or one dated DateTime.MinValue counts as no reading and
                    // yields "". Otherwise the local time is shown as month/day/year with a
                    // 12-hour clock and AM/PM.
                    if (Odometer != null ? Odometer.AsofTimeLocal != DateTime.MinValue : false)
                        return Odometer.AsofTimeLocal.ToString(@"M/d/yyyy h:mm:ss tt");
                
                    return "";
                }
            }

            public bool IsOdometerRed
            {
                get
                {
                    bool bRed = false;
                    if (Odometer != null ? Odometer.AsofTimeLocal != DateTime.MinValue : false)
                    {
                        // Marks the reading stale when it is more than three days older than the
                        // server's current local time. For example, a reading 73 hours old is red
                        // and one 71 hours old is not.
                        if (Odometer.AsofTimeLocal < DateTime.Now.AddDays(-3))
                            bRed = true;
                    }
                    return bRed;
                }
            }

            public string EngineHoursAsofTimeLocalStr
            {
                get
                {
                    // Same formatting rule as the odometer time, applied to engine hours.
                    if (EngineHours != null ? EngineHours.AsofTimeLocal != DateTime.MinValue : false)
                        return EngineHours.AsofTimeLocal.ToString(@"M/d/yyyy h:mm:ss tt");
                    return "";
                }
            }
            public bool IsEngineHoursRed
            {
                get
                {
                    bool bRed = false;
                    if (EngineHours != null ? EngineHours.AsofTimeLocal != DateTime.MinValue : false)
                    {
                        // Engine hours use the same three-day staleness rule as the odometer.
                        if (EngineHours.AsofTimeLocal < DateTime.Now.AddDays(-3))
                            bRed = true;
                    }
                    return bRed;
                }
            }
            public string LocationAsofTimeLocalStr
            {
                get
                {
                    // Same formatting rule, applied to the location reading.
                    if (Location != null ? Location.AsofTimeLocal != DateTime.MinValue : false)
                        return Location.AsofTimeLocal.ToString(@"M/d/yyyy h:mm:ss tt");
                    return "";
                }
            }

            public bool IsLocationRed
            {
                get
                {
                    bool bRed = false;
                    if (Location != null ? Location.AsofTimeLocal != DateTime.MinValue : false)
                    {
                        // Location uses the same three-day staleness rule.
                        if (Location.AsofTimeLocal < DateTime.Now.AddDays(-3))
                            bRed = true;
                    }
                    return bRed;
                }
            }

            public string LocationAddress
            {
                get
                {
                    // Null when the summary has no location.
                    return Location?.Address;
                }
            }
        }


        public partial class AssetExtItem : AssetExtInfo
        {
            /// <summary>
            /// Alerts attached to the extended asset record.
            /// </summary>
            public AssetAlertItem[] AlertItems { get; set; }
        }


    }
}
