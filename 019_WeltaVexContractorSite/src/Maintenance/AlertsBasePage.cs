/*
 * Answers the alert maintenance pages' AJAX requests. A single dispatcher reads the MethodName
 * request parameter, runs the matching private handler and writes that handler's return value to
 * the response as JSON. Handlers check the login session, read their input from the ClientData
 * form field (JSON, a bare id, or parts split by a separator character) and call service clients
 * for the company in SystemParams.CompanyID. They catch their own exceptions and return the
 * message text as the result. Alert lists are flattened into delimited strings built from
 * AlertInfo.ToString, asset alerts are bucketed by category, and alert mapping import reads an
 * uploaded Excel sheet to either preview rows or update matching existing mapping items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Newtonsoft.Json;
using System.Text;
using Zenlanix.Standard;
using Zenlanix.Fleet.Services.AssetHealth;
using Zenlanix.Fleet.Services.AssetHealth.WorkOrder;
using System.Data;
using Zenlanix.ServiceModel;
using WeltaVex.Contractor.ExportExcel;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.JobSite;
using WeltaVex.Contractor.Maintenance;
using Zenlanix.Fleet.Services;
using Zenlanix.Fleet.Services.Customer;
using StringKeyValue = Zenlanix.ServiceModel.StringKeyValue;

namespace WeltaVex.Contractor.Site.Maintenance
{
    /// <summary>
    /// Base class for pages that call ProcessRequest. It has no instance fields, so every handler
    /// works only from the current Request, the login session and SystemParams, and handlers do not
    /// depend on one another or on call order.
    /// </summary>
    public class AlertsBasePage : ContractorBasePage
    {
        /// <summary>
        /// Routing depends on the MethodName request parameter, upper-cased before the switch, so
        /// "getAlerts" and "GETALERTS" both reach GetAlerts. A missing or unrecognised name leaves
        /// outObj null, and the response body is then the JSON literal null.
        /// </summary>
        protected void ProcessRequest(string method)
        {
            object outObj = null;
            try
            {
                var methodName = this.Request.Params["MethodName"];
                if (methodName != null)
                {
                    switch (methodName.ToUpper())
                    {
                        case "GETALERTS": outObj = GetAlerts(); break;
                        case "GETMACHINEALERTS": outObj = GetMachineAlerts(); break;
                        case "GETASSETALERTS": outObj = GetAssetAlerts(); break;
                        case "GETWORKORDERALERTS": outObj = GetWorkOrderAlerts(); break;
                        case "GETACKNOWLEDGEDALERTS": outObj = GetAcknowledgedAlerts(); break;
                        case "GETALERTCATEGORY": outObj = GetAlertCategory(); break;
                        case "GETALERTTYPES": outObj = GetAlertTypes(); break;
                        case "GETJOBSITES": outObj = GetJobsites(); break;
                        case "GETASSETGROUPS": outObj = GetAssetGroups(); break;
                        case "GETASSIGNTOS": outObj = GetAssignTos(); break;
                        case "ASSIGNEDALERTSTOWORKORDER": outObj = AssignedAlertsToWorkOrder(); break;
                        case "GETALERTSLISENCE": outObj = GetAlertsLisence(); break;
                        case "GETAUTOACKNOWLEDGEALERTTYPES": outObj = GetAutoAcknowledgeAlertTypes(); break;
                        case "GETAUTOACKNOWLEDGEALERTTYPESHISTORY": outObj = GetAutoAcknowledgeAlertTypesHistory(); break;

                        case "SAVEACKNOWLEDGEALERT": outObj = SaveAcknowledgeAlert(); break;
                        case "SAVEAUTOACKNOWLEDGEALERTTYPES": outObj = SaveAutoAcknowledgeAlertTypes(); break;
                        case "GETPMALERTSERVICEDESCRIPTIONS": outObj = GetPMAlertServiceDescriptions(); break;

                        case "GETWORKORDERGENERATORS": outObj = GetWorkOrderGenerators(); break;
                        case "SAVEWORKORDERGENERATOR": outObj = SaveWorkOrderGenerator(); break;
                        case "DELETEWORKORDERGENERATOR": outObj = DeleteWorkOrderGenerator(); break;

                        case "GETALERTMAPPINGS": outObj = GetAlertMappings(); break;
                        case "SAVEALERTMAPPING": outObj = SaveAlertMapping(); break;
                        case "DELETEALERTMAPPING": outObj = DeleteAlertMapping(); break;
                        case "SAVEALERTMAPPINGITEM": outObj = SaveAlertMappingItem(); break;
                        case "DELETEALERTMAPPINGITEM": outObj = DeleteAlertMappingItem(); break;
                        case "ADDALERTMAPPINGSOURCE": outObj = AddAlertMappingSource(); break;
                        case "GETALERTMAPPINGDEFAULTCATEGORY": outObj = GetAlertMappingDefaultCategory(); break;
                        case "SETALERTMAPPINGDEFAULTCATEGORY": outObj = SetAlertMappingDefaultCategory(); break;
                        case "GETALLALERTMAPPINGDATASOURCE": outObj = GetAllAlertMappingDataSource(); break;
                        case "GETIMPORTALERTMAPPINGSCOLUMNS": outObj = GetImportAlertMappingsColumns(); break;
                        case "IMPORTALERTMAPPINGS": outObj = ImportAlertMappings(); break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Handlers catch their own exceptions, so this path mostly sees failures outside
                // them. The error is logged and rethrown, which means no JSON body is written for
                // that request.
                SystemParams.WriteLog("error", "AlertsBasePage", ex.Message, ex.ToString());

                throw ex;
            }

            // Serialising outside the try means only a completed handler's result reaches the
            // client. A string result, such as the delimited alert lists or an error message, is
            // sent as a quoted JSON string literal.
            var json_out = JsonConvert.SerializeObject(outObj);
            this.Response.Write(json_out);
            // Ending the response here stops any further page rendering from appending markup
            // after the JSON.
            this.Response.End();
        }

        /// <summary>
        /// Returns the company's alert mappings, filtered by the JSON criteria in ClientData.
        /// Without a session it returns an empty array, and on failure it returns the exception
        /// message instead of an array.
        /// </summary>
        private object GetAlertMappings()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session == null) return new AlertMappingInfo[0];

                string value = this.Request.Form["ClientData"];
                // The posted value may carry HTML entities, so it is decoded before being passed
                // on unchanged as the filter JSON string.
                string json = HttpUtility.HtmlDecode(value);

                var client = CreateClient<AlertProvider>();
                var mappings = client.GetAlertMappings(SystemParams.CompanyID, json, true);

                // A null or empty result becomes an empty array, so a successful call always gives
                // the client an array to iterate.
                if (mappings == null || mappings.Length == 0) return new AlertMappingInfo[0];
                return mappings;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Deserialises an AlertMappingInfo from ClientData and returns whatever SaveAlertMapping
        /// returns. A BusinessException is reported as the number -1, distinct from the message
        /// string returned for any other failure.
        /// </summary>
        private object SaveAlertMapping()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session == null) return "Failed";

                string str_obj = HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                AlertMappingInfo item = JsonConvert.DeserializeObject<AlertMappingInfo>(str_obj);
                var client = CreateClient<AlertProvider>();
                return client.SaveAlertMapping(SystemParams.CompanyID, item);
            }
            catch (BusinessException) { return -1; }
            catch (Exception ex) { return ex.Message; }
        }

        /// <summary>
        /// ClientData holds only the numeric mapping id. Non-numeric text makes Convert.ToInt64
        /// throw, and that message is returned. An empty string signals success, while "Failed"
        /// means there was no session.
        /// </summary>
        private string DeleteAlertMapping()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session == null) return "Failed";

                string str_obj = HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                var client = CreateClient<AlertProvider>();
                client.DeleteAlertMapping(SystemParams.CompanyID, Convert.ToInt64(str_obj));
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Same contract as SaveAlertMapping, but for a single mapping item: the item is
        /// deserialised from ClientData, the save result is returned, and a BusinessException
        /// yields -1.
        /// </summary>
        private object SaveAlertMappingItem()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session == null) return "Failed";

                string str_obj = HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                AlertMappingItem item = JsonConvert.DeserializeObject<AlertMappingItem>(str_obj);
                var client = CreateClient<AlertProvider>();
                return client.SaveAlertMappingItem(SystemParams.CompanyID, item);
            }
            catch (BusinessException) { return -1; }
            catch (Exception ex) { return ex.Message; }
        }

        /// <summary>
        /// Deletes one mapping item by the Int64 id in ClientData. An empty string means success;
        /// otherwise the exception message is returned.
        /// </summary>
        private string DeleteAlertMappingItem()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session == null) return "Failed";

                string str_obj = HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                var client = CreateClient<AlertProvider>();
                client.DeleteAlertMappingItem(SystemParams.CompanyID, Convert.ToInt64(str_obj));
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Adds a new mapping source or category record and returns the value AddAlertMappingSource
        /// returns. Unlike the save handlers, a BusinessException here comes back as its message
        /// rather than -1.
        /// </summary>
        private object AddAlertMappingSource()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session == null) return "Failed";

                string str_obj = HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                AlertMappingSourceInfo item = JsonConvert.DeserializeObject<AlertMappingSourceInfo>(str_obj);
                var client = CreateClient<AlertProvider>();
                return client.AddAlertMappingSource(SystemParams.CompanyID, item);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }            
        }

        /// <summary>
        /// Reads the company-wide default category, stored as the AlertMappingDefaultCategory
        /// system string parameter. Without a session it returns an empty string.
        /// </summary>
        private object GetAlertMappingDefaultCategory()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session == null) return "";

                return SystemParams.GetStringParam("AlertMappingDefaultCategory");
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

        }

        private object SetAlertMappingDefaultCategory()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session == null) return "Failed";

                string str_obj = this.Request.Form["ClientData"];
                str_obj = HttpUtility.HtmlDecode(str_obj);
                // The decoded ClientData text is stored verbatim as the new default category. An
                // empty string is returned on success.
                SystemParams.SetStringParam("AlertMappingDefaultCategory", str_obj);
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Builds the lookup lists for the mapping editor as four delimited strings: makes, models,
        /// sources (Type 1) and categories (Type 2). Records are separated by ´ and fields by ¯.
        /// Without a session it returns null, which is serialised as null.
        /// </summary>
        private object GetAllAlertMappingDataSource()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session == null) return null;

                var client = CreateClient<AssetClassProvider>();
                var makes = client.GetAssetMakes("");
                var models = client.GetAssetModels(-1, "");

                StringBuilder makeStr = new StringBuilder();
                // For example, makes (3,"A") and (5,"B") append "´3¯A´5¯B". Removing the first
                // character then gives "3¯A´5¯B". An empty list stays empty because of the length
                // check.
                foreach (var make in makes) { makeStr.Append("´" + make.ID.ToString() + "¯" + make.Name); }
                if (makeStr.Length > 0) makeStr = makeStr.Remove(0, 1);

                StringBuilder modelStr = new StringBuilder();
                // Model records add MakeId as a third field, so the client can filter models by
                // the chosen make.
                foreach (var model in models) { modelStr.Append("´" + model.ID.ToString() + "¯" + model.Name + "¯" + model.MakeId.ToString()); }
                if (modelStr.Length > 0) modelStr = modelStr.Remove(0, 1);

                var client2 = CreateClient<AlertProvider>();
                // Passing -1 fetches every source type in one call. Type 1 records become the
                // Source list and Type 2 records the Category list, each sorted by Value.
                var source = client2.GetAlertMappingSource(SystemParams.CompanyID, -1);
                var sources0 = source.Where(d => d.Type == 1).OrderBy(d => d.Value).ToArray();
                var sources1 = source.Where(d => d.Type == 2).OrderBy(c => c.Value).ToArray();

                StringBuilder sourceStr = new StringBuilder();
                // Each source contributes its own ToString text, so the field layout inside a
                // record is defined by AlertMappingSourceInfo.
                foreach (var dr in sources0) { sourceStr.Append("´" + dr.ToString()); }
                if (sourceStr.Length > 0) sourceStr = sourceStr.Remove(0, 1);

                StringBuilder categoryStr = new StringBuilder();
                foreach (var dr in sources1) { categoryStr.Append("´" + dr.ToString()); }
                if (categoryStr.Length > 0) categoryStr = categoryStr.Remove(0, 1);

                return new { Make = makeStr.ToString(), Model = modelStr.ToString(), Source = sourceStr.ToString(), Category = categoryStr.ToString() };
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns the header cells of the first uploaded Excel file, so the client can map columns
        /// to mapping fields. With no file, or an empty header, it returns an empty string array.
        /// </summary>
        private object GetImportAlertMappingsColumns()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session == null) return new string[0];

                string str_obj = HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                HttpPostedFile attachment = null;
                byte[] source = null;
                // Only the first uploaded file is read; any further files are ignored.
                if (Request.Files.Count > 0)
                {
                    attachment = Request.Files[0];
                    source = ConvertFile2bytes(attachment);
                }

                if (source != null)
                {
                    var header = new ImportFromExcel().LoadExcelColumnHead(source, 1);
                    if (header != null && header.Length > 0) return header;
                }                

                return new string[0];

            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Processes an uploaded alert mapping sheet. The Get flag selects preview or apply: with
        /// Get true, every converted row is returned in Datas and nothing is saved. With Get false,
        /// rows that match an existing mapping and item update that item's AlertType and Category,
        /// and unmatched rows are returned in Datas. The result is returned as JSON text, which
        /// ProcessRequest then serialises again as a string literal.
        /// </summary>
        private object ImportAlertMappings()
        {
            try
            {
                int successCount = 0;  

                var session = GetCurrentLoginSession();
                // Count keeps its default of -1 unless an apply run finishes, which lets the
                // client tell a preview apart from an apply result.
                var result = new ImportResult();

                if (session != null)
                {
                    string str_obj = HttpUtility.HtmlDecode(Request.Form["ClientData"]);
                    // A missing Get field decodes to null, and Convert.ToBoolean(null string)
                    // gives false, so the default is the apply path.
                    bool get = Convert.ToBoolean(HttpUtility.HtmlDecode(Request.Form["Get"]));
                    // SelectedData is a comma list of per-row flags in sheet order. Only rows
                    // whose entry is exactly "false" are skipped.
                    string selected = HttpUtility.HtmlDecode(Request.Form["SelectedData"]);
                    // Each pair maps a mapping field name (Key) to the sheet column header that
                    // supplies it (Value).
                    var kvs = JsonConvert.DeserializeObject<StringKeyValue[]>(str_obj);                    

                    HttpPostedFile attachment2 = null;
                    byte[] source = null;
                    if (Request.Files.Count > 0)
                    {
                        attachment2 = Request.Files[0];
                        source = ConvertFile2bytes(attachment2);
                    }

                    if (source != null)
                    {
                        // The right check runs only when a file was uploaded. Failing it returns
                        // the number 0 rather than an ImportResult JSON string.
                        if(!CheckRight(SystemParams.CompanyID, 200, Zenlanix.Fleet.Services.User.Permissions.Update)) return 0;

                        var table = new ImportFromExcel().LoadExcelData(source, 1);
                        if (table != null && table.Rows.Count > 0)
                        {
                            List<string> selects = new List<string>();
                            if (!string.IsNullOrEmpty(selected))
                            {
                                var parts = selected.Split(',');
                                selects = parts.ToList();
                            }

                            
                            int count = 0;
                            var client = CreateClient<AlertProvider>();
                            // The AlertType cells accepted for an update. An empty cell is
                            // allowed; the comparison is case-sensitive, so "red" is rejected.
                            var allowAlertTypes = new string[] { "", "Red", "Yellow", "Info" };

                            var client2 = CreateClient<AssetClassProvider>();
                            var makes = client2.GetAssetMakes("");
                            var makelist = new List<AssetMake>();
                            // The make and model lists get an "(All)" entry with id -1, the same
                            // id ConvertToImportAlertMappingInfo assigns to an "(All)" cell.
                            makelist.Add(new AssetMake { ID = -1, Name = "(All)" });
                            makelist.AddRange(makes);
                            makes = makelist.ToArray();

                            var models = client2.GetAssetModels(-1, "");
                            var modellist = new List<AssetModel>();
                            modellist.Add(new AssetModel { ID = -1, Name = "(All)", MakeId =-1 });
                            modellist.AddRange(models);
                            models = modellist.ToArray();

                            // All mappings and sources are loaded once before the loop, so each
                            // row is matched in memory rather than by a service call per row.
                            var all_mappings = client.GetAlertMappings(SystemParams.CompanyID, string.Empty, true);
                            var sources = client.GetAlertMappingSource(SystemParams.CompanyID, -1);
                            var all_source = new List<AlertMappingSourceInfo>();
                            // This mutable copy lets AddAlertMappingItem append categories it
                            // creates, so later rows with the same new category reuse that id
                            // instead of creating it again.
                            all_source.AddRange(sources);

                            foreach (DataRow dr in table.Rows)
                            {
                                // count is the zero-based row index. For example, with selected
                                // "true,false,true" the second row is skipped on apply. Rows past
                                // the end of the list are processed, and on preview (Get true) the
                                // selection is ignored.
                                if (!get && selects.Count > 0 && selects.Count >= count + 1 && selects[count] == "false")
                                {
                                    count++;
                                    continue;
                                }
                                count++;

                                AlertMappingClient mappinginfo = null;
                                try
                                {
                                    mappinginfo = ConvertToImportAlertMappingInfo(dr, kvs, makes, models);
                                    if (!get)
                                    {
                                        // On apply, a row with nothing to compare against, or
                                        // without Source or Description, cannot match and is
                                        // returned to the client unchanged.
                                        if (all_mappings == null || all_mappings.Length == 0) { result.Datas.Add(mappinginfo); continue; }
                                        if (string.IsNullOrEmpty(mappinginfo.Source) || string.IsNullOrEmpty(mappinginfo.Description)) { result.Datas.Add(mappinginfo); continue; }
                                        // Matching needs at least one resolved model id. Model
                                        // names that were not found for the row's make were
                                        // dropped during conversion.
                                        if (mappinginfo.Make >= -1 && mappinginfo.Models != null && mappinginfo.Models.Length > 0)
                                        {
                                            if (!allowAlertTypes.Contains(mappinginfo.AlertType)) { result.Datas.Add(mappinginfo); continue; }

                                            // The key is Source, SPN, FMI and Description,
                                            // compared case-insensitively, with carriage returns
                                            // and line feeds stripped from both descriptions. Only
                                            // the first matching mapping is used.
                                            var exitmapping = all_mappings.FirstOrDefault(m => string.Compare(m.Source, mappinginfo.Source, true) == 0 && 
                                                    string.Compare(m.SPN, mappinginfo.SPN, true) == 0 && string.Compare(m.FMI, mappinginfo.FMI, true) == 0 && 
                                                    string.Compare(m.Description.Replace("\r", "").Replace("\n", ""), mappinginfo.Description.Replace("\r", "").Replace("\n", ""), true) == 0 );
                                            if (exitmapping == null) { result.Datas.Add(mappinginfo); continue; }
                                            if (exitmapping.Items == null || exitmapping.Items.Count == 0) { result.Datas.Add(mappinginfo); continue; }

                                            // Model sets are compared as sorted, comma-joined ids,
                                            // so [7,3] and [3,7] both become "3,7" and match
                                            // regardless of order in the cell.
                                            var models_query = string.Join(",", mappinginfo.Models.OrderBy(m => m));
                                            var samelistitems = exitmapping.Items.Where(m => m.Make == mappinginfo.Make).ToArray();
                                            var changeitem = (AlertMappingItem)null;
                                            foreach (var item in samelistitems) {
                                                var exist_models = string.Join(",", item.Models.OrderBy(m => m));
                                                if (string.Compare(models_query, exist_models, true) == 0) { changeitem = item; break; }
                                            }
                                            if (changeitem == null) { result.Datas.Add(mappinginfo); continue; }

                                            // Only AlertType and Category are overwritten; every
                                            // other field of the existing item is saved back as it
                                            // was loaded.
                                            changeitem.AlertType = mappinginfo.AlertType;
                                            changeitem.Category = mappinginfo.Category;
                                            AddAlertMappingItem(client, all_source, changeitem);
                                            successCount++;
                                        }
                                        else { result.Datas.Add(mappinginfo); }
                                    }
                                    else { result.Datas.Add(mappinginfo); }
                                }
                                catch (Exception)
                                {
                                    // A failing row is reported back only if conversion had
                                    // already produced its object. A row whose conversion threw,
                                    // for example because a mapped column is missing, is dropped
                                    // without a trace.
                                    if (mappinginfo != null) { result.Datas.Add(mappinginfo); }
                                }
                            }

                            
                        }
                    }

                    if (!get) {
                        // On apply, Count reports the number of items actually saved. Rows
                        // returned in Datas are the ones that were not applied.
                        result.Count = successCount;
                    }

                }
                
                return JsonConvert.SerializeObject(result);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Resolves the item's Category text to a category id, then saves the item and stores the
        /// returned id on it. An existing Type 2 source is matched by case-insensitive value. A new
        /// category is created and cached in all_source, and a blank category becomes -1.
        /// </summary>
        private void AddAlertMappingItem(AlertProvider client, List<AlertMappingSourceInfo> all_source, AlertMappingItem item)
        {
            if (!string.IsNullOrWhiteSpace(item.Category))
            {
                var exitCategory = all_source.FirstOrDefault(m => m.Type == 2 && string.Compare(m.Value, item.Category, true) == 0);
                if (exitCategory == null)
                {
                    var addsource = new AlertMappingSourceInfo();
                    addsource.Type = 2;
                    addsource.Value = item.Category;
                    addsource.Id = client.AddAlertMappingSource(SystemParams.CompanyID, addsource);
                    // Adding the new category to the shared list makes the next row with the same
                    // text find it, rather than creating a duplicate.
                    all_source.Add(addsource);

                    item.CategoryId = addsource.Id;
                }
                else item.CategoryId = exitCategory.Id;
            }
            else
            {
                item.CategoryId = -1;
            }
            item.Id = client.SaveAlertMappingItem(SystemParams.CompanyID, item);
        }

        /// <summary>
        /// Fills an AlertMappingClient from one sheet row, using kvs to find the column for each
        /// field. Field names are matched case-insensitively, and every text value is trimmed.
        /// Fields without a mapping or with an empty cell keep their defaults.
        /// </summary>
        private AlertMappingClient ConvertToImportAlertMappingInfo(DataRow dr, StringKeyValue[] kvs, AssetMake[] makes, AssetModel[] models)
        {
            AlertMappingClient mapping = new AlertMappingClient();

            foreach (var kv in kvs)
            {
                if (string.IsNullOrEmpty(kv.Key) || string.IsNullOrEmpty(kv.Value)) continue;
                // Indexing the row by a header that is not in the sheet throws. The caller catches
                // this per row and drops the row.
                if (dr[kv.Value] == DBNull.Value || dr[kv.Value] == null) continue;

                if (string.Compare(kv.Key, "Source", true) == 0)
                {
                    var v = dr[kv.Value].ToString().Trim();
                    mapping.Source = v;
                }
                else if (string.Compare(kv.Key, "SPN", true) == 0)
                {
                    var v = dr[kv.Value].ToString().Trim();
                    mapping.SPN = v;
                }
                else if (string.Compare(kv.Key, "FMI", true) == 0)
                {
                    var v = dr[kv.Value].ToString().Trim();
                    mapping.FMI = v;
                }
                else if (string.Compare(kv.Key, "Description", true) == 0)
                {
                    mapping.Description = dr[kv.Value].ToString().Trim();
                }
                else if (string.Compare(kv.Key, "Make", true) == 0)
                {
                    var v = dr[kv.Value].ToString().Trim();
                    mapping.MakeName = v;
                    if (!string.IsNullOrWhiteSpace(v))
                    {
                        // The literal "(All)" (any case) means every make and maps to -1. A name
                        // matching no make leaves Make at its previous value.
                        if (string.Compare("(All)", v, true) == 0) mapping.Make = -1;
                        else {
                            var make = makes.FirstOrDefault(m => string.Compare(m.Name, v, true) == 0);
                            if(make != null) mapping.Make = make.ID;
                        }
                    }                    
                }
                else if (string.Compare(kv.Key, "Models", true) == 0)
                {
                    // Model names are looked up only among models of mapping.Make. The Make pair
                    // must therefore come before Models in kvs; otherwise Make is not yet resolved
                    // when the lookup runs.
                    var v = dr[kv.Value].ToString().Trim();
                    if (!string.IsNullOrWhiteSpace(v))
                    {
                        mapping.ModelNames = v;
                        var names = v.Split(',');
                        if (names != null && names.Length > 0)
                        {
                            var ids = new List<int>();
                            foreach (var name in names)
                            {
                                if (!string.IsNullOrWhiteSpace(name))
                                {
                                    if (string.Compare("(All)", name, true) == 0) ids.Add(-1);
                                    else
                                    {
                                        var item = models.FirstOrDefault(m => mapping.Make == m.MakeId && string.Compare(m.Name, name, true) == 0);
                                        if (item != null) ids.Add(item.ID);
                                    }
                                }
                            }
                            // For example, "(All), M1, X" under a make that owns M1 gives [-1, id
                            // of M1]. The unknown "X" is dropped, and a blank segment between
                            // commas is ignored.
                            mapping.Models = ids.ToArray();
                        }
                    }
                }
                else if (string.Compare(kv.Key, "AlertType", true) == 0)
                {
                    mapping.AlertType = dr[kv.Value].ToString().Trim();
                }
                else if (string.Compare(kv.Key, "Category", true) == 0)
                {
                    mapping.Category = dr[kv.Value].ToString().Trim();
                }
            }

            return mapping;
        }

        /// <summary>
        /// Returns the filtered alert grid as one string of AlertInfo.ToString records joined by ´.
        /// It returns an empty string when there is no session or no alerts, and a one-element
        /// array holding the message on error.
        /// </summary>
        private object GetAlerts()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (GetCurrentLoginSession() != null)
                {
                    string str_obj = this.Context.Request.Params["ClientData"];
                    var alertparam = JsonConvert.DeserializeObject<AlertQueryParams>(str_obj);

                    DateTime startDate = Helper.DBMinDateTime, endDate = DateTime.MaxValue;
                    // TryParse sets the out value to DateTime.MinValue on failure, so each bound
                    // is reset explicitly. An unparsable start becomes Helper.DBMinDateTime and an
                    // unparsable end becomes DateTime.MaxValue, leaving that side unbounded.
                    if (!DateTime.TryParse(alertparam.BeginDate, out startDate)) startDate = Helper.DBMinDateTime;
                    if (!DateTime.TryParse(alertparam.EndDate, out endDate)) endDate = DateTime.MaxValue;

                    // -1 means no filter. filterOpen 0 or 1 selects unassigned or assigned alerts,
                    // and filterComplete 0 or 1 selects uncompleted or completed alerts.
                    int filterOpen = -1;
                    int filterComplete = -1;

                    if (alertparam.AlertStatus != null && alertparam.AlertStatus.Length > 0)
                    {
                        // A filter applies only when exactly one of each pair is checked. For
                        // example, ["Assigned","Uncompleted"] gives filterOpen 1 and
                        // filterComplete 0, while checking both Assigned and Unassigned leaves
                        // filterOpen at -1.
                        if (alertparam.AlertStatus.Contains("Unassigned") && !alertparam.AlertStatus.Contains("Assigned")) filterOpen = 0;
                        if (!alertparam.AlertStatus.Contains("Unassigned") && alertparam.AlertStatus.Contains("Assigned")) filterOpen = 1;

                        if (alertparam.AlertStatus.Contains("Completed") && !alertparam.AlertStatus.Contains("Uncompleted")) filterComplete = 1;
                        if (!alertparam.AlertStatus.Contains("Completed") && alertparam.AlertStatus.Contains("Uncompleted")) filterComplete = 0;
                    }

                    alertparam.SearchText = HttpUtility.HtmlDecode(alertparam.SearchText);

                    AssetAlertGridViewItem[] assetalerts = null;
                    // With a specific asset the WorkOrderProvider query is used, and asset groups
                    // and the user id are not passed. Otherwise the company-wide AlertProvider
                    // query also scopes by asset groups and the current user.
                    if (alertparam.AssetID > 0)
                        assetalerts = CreateClient<WorkOrderProvider>().GetAssetAlertGridViewItemsByAsset(SystemParams.CompanyID, alertparam.AssetID,
                            startDate, endDate, alertparam.AlertTypes,
                            alertparam.JobSites,
                            filterOpen, filterComplete, alertparam.SearchText, alertparam.IncludeunCompleted, alertparam.Category);
                    else
                        assetalerts = CreateClient<AlertProvider>().GetAssetAlertGridViewItems(SystemParams.CompanyID, startDate, endDate, alertparam.AlertTypes, alertparam.AssetGroups,
                            alertparam.JobSites, filterOpen, filterComplete, alertparam.SearchText, session.User.UID, alertparam.IncludeunCompleted, alertparam.Category);

                    if (assetalerts == null || assetalerts.Length == 0)
                        return string.Empty;

                    StringBuilder sb = new StringBuilder();
                    foreach (var item in assetalerts)
                    {
                        var alert = ConvertAlertObj(item);
                        sb.Append("´" + alert.ToString());
                    }
                    if (sb.Length > 0)
                    {
                        // Every record was prefixed with the separator, so dropping the first
                        // character yields records joined by ´ with no leading separator.
                        return sb.ToString().Substring(1);
                    }
                    return string.Empty;
                }
                return string.Empty;
            }
            catch (Exception exception)
            {
                this.AddLog("ERROR", "AlertsBasePage.GetAlerts", exception.Message, exception.ToString());
                return new string[] { exception.Message };
            }
        }

        /// <summary>
        /// Uses the same query and filters as GetAlerts, but groups alerts per machine. It counts
        /// PM, inspection and other (DTC) alerts, tracks the latest alert time, and returns the
        /// machines' ToString records joined by ·.
        /// </summary>
        private object GetMachineAlerts()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (GetCurrentLoginSession() != null)
                {
                    string str_obj = this.Context.Request.Params["ClientData"];
                    var alertparam = JsonConvert.DeserializeObject<AlertQueryParams>(str_obj);

                    DateTime startDate = Helper.DBMinDateTime, endDate = DateTime.MaxValue;
                    if (!DateTime.TryParse(alertparam.BeginDate, out startDate)) startDate = Helper.DBMinDateTime;
                    if (!DateTime.TryParse(alertparam.EndDate, out endDate)) endDate = DateTime.MaxValue;

                    int filterOpen = -1;
                    int filterComplete = -1;

                    if (alertparam.AlertStatus != null && alertparam.AlertStatus.Length > 0)
                    {
                        if (alertparam.AlertStatus.Contains("Unassigned") && !alertparam.AlertStatus.Contains("Assigned")) filterOpen = 0;
                        if (!alertparam.AlertStatus.Contains("Unassigned") && alertparam.AlertStatus.Contains("Assigned")) filterOpen = 1;

                        if (alertparam.AlertStatus.Contains("Completed") && !alertparam.AlertStatus.Contains("Uncompleted")) filterComplete = 1;
                        if (!alertparam.AlertStatus.Contains("Completed") && alertparam.AlertStatus.Contains("Uncompleted")) filterComplete = 0;
                    }

                    alertparam.SearchText = HttpUtility.HtmlDecode(alertparam.SearchText);

                    AssetAlertGridViewItem[] assetalerts = null;
                    if (alertparam.AssetID > 0)
                        assetalerts = CreateClient<WorkOrderProvider>().GetAssetAlertGridViewItemsByAsset(SystemParams.CompanyID, alertparam.AssetID,
                            startDate, endDate, alertparam.AlertTypes,
                            alertparam.JobSites,
                            filterOpen, filterComplete, alertparam.SearchText, alertparam.IncludeunCompleted, alertparam.Category);
                    else
                        assetalerts = CreateClient<AlertProvider>().GetAssetAlertGridViewItems(SystemParams.CompanyID, startDate, endDate, alertparam.AlertTypes, 
                            alertparam.AssetGroups, alertparam.JobSites, 
                            filterOpen, filterComplete, alertparam.SearchText, session.User.UID, alertparam.IncludeunCompleted, alertparam.Category);

                    if (assetalerts == null || assetalerts.Length == 0)
                        return string.Empty;

                    var list = new List<MachineInfoForAlert>();
                    foreach (var item in assetalerts)
                    {
                        var alert = ConvertAlertObj(item);
                        // Machine details are taken from the first alert seen for that machine;
                        // later alerts only add to its lists and counts.
                        var machine = list.FirstOrDefault(i => i.MachineID == alert.MachineID);
                        if (machine == null)
                        {
                            machine = new MachineInfoForAlert();
                            machine.MachineID = alert.MachineID;
                            machine.MachineName = alert.MachineName;
                            machine.VIN = alert.VIN;
                            machine.Make = alert.Make;
                            machine.Model = alert.Model;
                            // The machine's EngineHours shows the asset's current hours, not the
                            // hours recorded when the alert was raised.
                            machine.EngineHours = alert.CurrentHours;
                            machine.OpenWorkOrders = alert.OpenWorkOrderCount;
                            list.Add(machine);
                        }
                        machine.Alerts.Add(alert);

                        // Repeats count too: an alert with two repeated alerts adds 3 to its
                        // category total.
                        var alertcount = alert.RepeatedAlerts.Count + 1;
                        // This PM check lists more type names than PMALERTS. Inspection types
                        // match case-insensitively through INSPECT, and anything else counts as
                        // DTC.
                        if (alert.AlertType == "Preventative Maintenance" || alert.AlertType == "PM_ALERT" || alert.AlertType == "TBM_ALERT" || alert.AlertType == "HM_ALERT" 
                            || alert.AlertType == "RDM_ALERT" || alert.AlertType == "ADM_ALERT") machine.PMAlertCount += alertcount;
                        else if (INSPECT.Contains(alert.AlertType, StringComparer.OrdinalIgnoreCase)) machine.InspectAlertCount += alertcount;
                        else machine.DTCAlertCount += alertcount;
                        
                        if (alert.AlertLocalTime > machine.LatestAlertDateTime) machine.LatestAlertDateTime = alert.AlertLocalTime;
                    }

                    StringBuilder sb = new StringBuilder();
                    foreach (var item in list)
                    {
                        sb.Append("·" + item.ToString());
                    }
                    if (sb.Length > 0)
                    {
                        return sb.ToString().Substring(1);
                    }
                    return string.Empty;
                }
                return string.Empty;
            }
            catch (Exception exception)
            {
                this.AddLog("ERROR", "AlertsBasePage.GetAlerts", exception.Message, exception.ToString());
                return new string[] { exception.Message };
            }
        }

        /// <summary>
        /// Returns service descriptions for the alert ids posted as a JSON long array. Without a
        /// session it returns null.
        /// </summary>
        private object GetPMAlertServiceDescriptions()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (GetCurrentLoginSession() != null)
                {
                    string str_obj = this.Context.Request.Params["ClientData"];
                    var alertids = JsonConvert.DeserializeObject<long[]>(str_obj);
                    return CreateClient<AlertProvider>().GetAlertServiceDescriptions(SystemParams.CompanyID, alertids);
                }
                return null;
            }
            catch (Exception exception)
            {
                this.AddLog("ERROR", "AlertsBasePage.GetPMAlertServiceDescriptions", exception.Message, exception.ToString());
                return exception.Message;
            }
        }

        /// <summary>
        /// Maps an AssetAlertItem for GetAssetAlerts. It carries schedule, interval, recurring,
        /// priority and expected cost, which that method needs for grouping by schedule and
        /// totalling cost.
        /// </summary>
        private AlertInfo ConvertAlertObj1(AssetAlertItem item)
        {
            AlertInfo alert = new AlertInfo();
            alert.AlertID = item.ID;
            alert.AlertType = item.AlertType;
            alert.AlertLocalTime = item.AlertLocalTime;
            alert.Completed = item.Completed;
            alert.MachineID = item.AssetID;
            alert.Model = item.ModelName;
            alert.Make = item.MakeName;
            alert.VIN = item.VIN;
            alert.MachineName = item.AssetName;
            alert.EngineHours = item.EngineHours;
            alert.Description = item.Description;
            // The raw description is replaced by AlertInfo's formatted version, so clients never
            // receive the unformatted text.
            alert.Description = alert.FormatDescription(alert.Description);
            alert.ServiceDescription = item.ServiceDescription;

            alert.RepeatedAlerts = item.RepeatedAlerts;
            // AlertCount includes the alert itself: with no repeats it is 1, and with four repeats
            // it is 5.
            alert.AlertCount = item.RepeatedAlerts.Count + 1;
            alert.ScheduleID = item.ScheduleID;
            alert.IntervalID = item.IntervalID;
            alert.Recurring = item.Recurring;
            alert.Priority = item.Priority;
            alert.ExpectedCost = item.ExpectedCost;

            return alert;
        }

        /// <summary>
        /// Maps a grid row for GetAlerts and GetMachineAlerts, adding work order id and status, the
        /// UTC alert time and the asset's current engine hours.
        /// </summary>
        private AlertInfo ConvertAlertObj(AssetAlertGridViewItem item)
        {
            AlertInfo alert = new AlertInfo();
            alert.AlertID = item.ID;
            alert.WorkOrderID = item.WorkOrderId;
            alert.WorkOrderStatus = item.WorkOrderStatus;
            alert.AlertType = item.AlertType;
            alert.AlertTime_UTC = item.LastAlertTime;
            alert.AlertLocalTime = item.AlertLocalTime;
            alert.Completed = item.Completed;
            alert.MachineID = item.AssetID;
            alert.Model = item.ModelName;
            alert.Make = item.MakeName;
            alert.VIN = item.VIN;
            alert.MachineName = item.AssetName;
            alert.EngineHours = item.EngineHours;
            alert.CurrentHours = item.CurrentEngineHours;
            alert.Description = item.Description;
            alert.Description = alert.FormatDescription(alert.Description);

            alert.RepeatedAlerts = item.RepeatedAlerts;
            alert.AlertCount = item.RepeatedAlerts.Count + 1;
            alert.OpenWorkOrderCount = item.OpenWorkOrderCount;

            return alert;
        }

        /// <summary>
        /// Maps an acknowledged alert, adding who acknowledged it, when (UTC and local) and the
        /// comment.
        /// </summary>
        private AlertInfo ConvertAlertObj2(AcknowledgedAlertItem item)
        {
            AlertInfo alert = new AlertInfo();
            alert.AlertID = item.ID;
            alert.WorkOrderID = item.WorkOrderId;
            alert.AlertType = item.AlertType;
            alert.AlertTime_UTC = item.LastAlertTime;
            alert.AlertLocalTime = item.AlertLocalTime;
            alert.MachineID = item.AssetID;
            alert.Model = item.ModelName;
            alert.Make = item.MakeName;
            alert.VIN = item.VIN;
            alert.MachineName = item.AssetName;
            alert.EngineHours = item.EngineHours;
            alert.Description = item.Description;
            alert.Description = alert.FormatDescription(alert.Description);

            alert.RepeatedAlerts = item.RepeatedAlerts;
            alert.AlertCount = item.RepeatedAlerts.Count + 1;
            alert.OpenWorkOrderCount = item.OpenWorkOrderCount;

            alert.AcknowledgedByName = item.AcknowledgedBy;
            alert.AcknowledgedTime_UTC = item.AcknowledgedTime;
            alert.AcknowledgedTime_Local = item.AcknowledgedLocalTime;
            alert.AcknowledgedComment = item.AcknowledgedComment;

            return alert;
        }

        /// <summary>
        /// Lists acknowledged alerts as ´-joined records. Job sites and status flags do not take
        /// part in this query.
        /// </summary>
        private object GetAcknowledgedAlerts()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (GetCurrentLoginSession() != null)
                {
                    string str_obj = this.Context.Request.Params["ClientData"];
                    var alertparam = JsonConvert.DeserializeObject<AlertQueryParams>(str_obj);                    

                    DateTime startDate = Helper.DBMinDateTime, endDate = DateTime.MaxValue;
                    if (!DateTime.TryParse(alertparam.BeginDate, out startDate)) startDate = Helper.DBMinDateTime;
                    if (!DateTime.TryParse(alertparam.EndDate, out endDate)) endDate = DateTime.MaxValue;

                    
                    alertparam.SearchText = HttpUtility.HtmlDecode(alertparam.SearchText);
                    // Status filters are discarded for this query; the cleared value is not used
                    // afterwards.
                    alertparam.AlertStatus = new string[] { };
                    var alerts = CreateClient<AlertProvider>().GetAcknowledgedAlerts(SystemParams.CompanyID,
                        startDate, endDate, alertparam.AlertTypes, alertparam.AssetGroups, alertparam.SearchText);

                    if (alerts == null || alerts.Length == 0)
                        return string.Empty;

                    // The asset filter runs in memory after the company-wide fetch, so the empty
                    // check is repeated when no alert belongs to that asset.
                    if (alertparam.AssetID > 0)
                        alerts = alerts.Where(m => m.AssetID == alertparam.AssetID).ToArray();

                    if (alerts == null || alerts.Length == 0)
                        return string.Empty;

                    StringBuilder sb = new StringBuilder();
                    foreach (var item in alerts)
                    {
                        var alert = ConvertAlertObj2(item);
                        sb.Append("´" + alert.ToString());
                    }
                    if (sb.Length > 0)
                    {
                        return sb.ToString().Substring(1);
                    }
                    return string.Empty;
                }
                return string.Empty;
            }
            catch (Exception exception)
            {
                this.AddLog("ERROR", "AlertsBasePage.GetAcknowledgedAlerts", exception.Message, exception.ToString());
                return new string[] { exception.Message };
            }
        }

        /// <summary>
        /// Reports which alert features are on: WorkOrder comes from a license item with key
        /// "WorkOrder", and AcknowledgingAlerts from a system parameter. Without a session both
        /// stay at their defaults.
        /// </summary>
        private object GetAlertsLisence()
        {
            try
            {
                var result = new AlertsLisenceItem();

                if(GetCurrentLoginSession() != null)
                {
                    var lic = SystemParams.GetLicense();
                    if(lic != null && lic.Items.Count> 0)
                    {
                        var wolic = lic.Items.FirstOrDefault(m => m.Key == "WorkOrder");
                        if (wolic != null && Helper.IsTrue(wolic.Value)) result.WorkOrder = true;
                    }
                    result.AcknowledgingAlerts = Helper.IsTrue(SystemParams.GetStringParam("AcknowledgingAlerts"));
                }

                return result;
            }
            catch (Exception exception)
            {
                this.AddLog("ERROR", "AlertsBasePage.GetAlertsLisence", exception.Message, exception.ToString());
                return exception.Message;
            }
        }

        private string SaveAcknowledgeAlert()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string str_obj = Request.Form["ClientData"];
                    // ClientData is "ids JSON ª comment". A value with no separator makes strs[1]
                    // throw, and that message is returned. Only the first two parts are read.
                    var strs = str_obj.Split('ª');                    

                    string json_ids = HttpUtility.HtmlDecode(strs[0]);
                    string comment = HttpUtility.HtmlDecode(strs[1]);
                    long[] ids = JsonConvert.DeserializeObject<long[]>(json_ids);

                    // Acknowledgement goes through AlertManager on the data database, recording
                    // the current user's UID with the comment.
                    var alertmanager = new AlertManager(SystemParams.DataDbConnectionString);
                    alertmanager.AcknowledgeAlert(session.User.UID, ids, comment);
                    return "OK";
                }

                return "Failed";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Makes the work order's alert set equal to the posted id list. ClientData is "work order
        /// number ª ids JSON"; a null id list counts as empty, which removes every alert currently
        /// on the work order.
        /// </summary>
        private string AssignedAlertsToWorkOrder()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string str_obj = Request.Form["ClientData"];
                    var strs = str_obj.Split('ª');

                    string json_wono = HttpUtility.HtmlDecode(strs[0]);
                    string json_ids = HttpUtility.HtmlDecode(strs[1]);
                    long wono = Convert.ToInt64(json_wono);
                    var ids = JsonConvert.DeserializeObject<long[]>(json_ids);
                    if (ids == null) ids = new long[0];

                    var client = CreateClient<WorkOrderProvider>();
                    // For example, current {1,2} and posted {2,3} give addids {3} and removeids
                    // {1}. Alert 2 is untouched, and no call is made for an empty side.
                    var woalerts = client.GetWorkOrderAlerts(SystemParams.CompanyID, wono).Select(a => a.ID);
                    var addids = ids.Except(woalerts).ToArray();
                    var removeids = woalerts.Except(ids).ToArray();
                    if (addids.Length > 0) client.AddOrRemoveAlertsFromWorkOrder(SystemParams.CompanyID, wono, addids, true);
                    if (removeids.Length > 0) client.AddOrRemoveAlertsFromWorkOrder(SystemParams.CompanyID, wono, removeids, false);

                    return "OK";
                }

                return "Failed";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private object GetWorkOrderAlerts()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string str_obj = Request.Form["ClientData"];
                    long woid = 0;
                    // A non-numeric value leaves woid at 0 and queries with that id.
                    long.TryParse(str_obj, out woid);

                    var alerts = WorkOrderManager.GetWorkOrderAlerts(woid, session.SessionID);
                    // When no alerts are found, a bare AlertItems is returned, not the { WOID,
                    // Alerts } wrapper used on success.
                    if (alerts == null) return new AlertItems();

                    return new { WOID = woid, Alerts = alerts };
                }
                return new { WOID = -1, Alerts = new AlertItems() };
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "AlertsBasePage.GetWorkOrderAlerts", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns an asset's alerts that are not on any work order, split into DTC, PM, inspection
        /// and oil lists, plus a total expected cost for the PM alerts. ClientData is "asset id ª
        /// optional JSON id filter".
        /// </summary>
        private object GetAssetAlerts()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string str_obj = Request.Form["ClientData"];
                    var strs = str_obj.Split('ª');
                    string strwonum = HttpUtility.HtmlDecode(strs[0]);
                    string strids = HttpUtility.HtmlDecode(strs[1]);
                    long aid = 0;
                    long.TryParse(strwonum, out aid);
                    var ids = JsonConvert.DeserializeObject<long[]>(strids);                    

                    var client = CreateClient<WorkOrderProvider>();
                    var alerts = client.GetNoneAssignedAlerts(SystemParams.CompanyID, aid);
                    var result = new AlertItems();

                    if (alerts != null)
                    {
                        var alerts1 = new List<AlertInfo>();
                        var alerts2 = new List<AlertInfo>(); //PM
                        var alerts3 = new List<AlertInfo>(); //INSPECT
                        var alerts4 = new List<AlertInfo>(); //Oil
                        var schalertsdic = new Dictionary<string, List<AlertInfo>>();

                        // Alerts are processed newest first, so each category list comes back in
                        // descending alert time.
                        foreach (var item in alerts.OrderByDescending(ai => ai.AlertTime))
                        {
                            // A non-empty id list restricts the result to those alerts; a null or
                            // empty list keeps all of them.
                            if (ids != null && ids.Length > 0 && !ids.Contains(item.ID)) continue;

                            List<AlertInfo> target = null;
                            var cat = DetermineAlertCategory(item.AlertType);
                            if (cat == AssetAlertCategory.PM) target = alerts2;
                            else if (cat == AssetAlertCategory.Inspect) target = alerts3;
                            else if(cat == AssetAlertCategory.Oil) target = alerts4;
                            else  target = alerts1;

                            var alert = ConvertAlertObj1(item);
                            alert.RepeatedAlerts = item.RepeatedAlerts;
                            alert.AlertCount = item.RepeatedAlerts.Count + 1;
                            target.Add(alert);

                            if (cat == AssetAlertCategory.PM)
                            {
                                // PM alerts are grouped by ScheduleID so that costs can be
                                // totalled per schedule below.
                                if (!schalertsdic.ContainsKey(alert.ScheduleID)) schalertsdic[alert.ScheduleID] = new List<AlertInfo>();
                                schalertsdic[alert.ScheduleID].Add(alert);
                            }
                        }

                        result.DTCAlerts = alerts1.ToArray();
                        result.PMAlerts = alerts2.ToArray();
                        result.InspectAlerts = alerts3.ToArray();
                        result.OilAlerts = alerts4.ToArray();
                        
                        result.AllExpectedCost = 0;
                        
                        foreach(var kv in schalertsdic)
                        {
                            // Per schedule, non-recurring costs are added, plus recurring costs
                            // with a positive value at the schedule's lowest Priority. For
                            // example, non-recurring 100, recurring priority 1 cost 50 and
                            // recurring priority 2 cost 80 give 150. If the lowest priority
                            // belongs only to non-recurring alerts, no recurring cost is added.
                            result.AllExpectedCost += kv.Value.Where(m => !m.Recurring).Sum(m => m.ExpectedCost);
                            var minPriority = kv.Value.Select(m => m.Priority).Min();
                            var recurrings = kv.Value.Where(m => m.Priority == minPriority && m.Recurring && m.ExpectedCost > 0);
                            if (recurrings != null && recurrings.Count() > 0) result.AllExpectedCost += recurrings.Sum(m => m.ExpectedCost);
                        }
                    }

                    return new { WOID = aid, Alerts = result };
                }
                return new { WOID = -1, Alerts = new AlertInfo[0] };
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "AlertsBasePage.GetAssetAlerts", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Type name lists used by DetermineAlertCategory; INSPECT is also used by
        /// GetMachineAlerts. All comparisons against them ignore case.
        /// </summary>
        private static readonly string[] PMALERTS = new string[] { "Preventative Maintenance" };
        private static readonly string[] INSPECT = new string[]{ "Red-Inspect", "Yellow-Inspect", "Green-Inspect", "Info-Inspect" };
        private static readonly string[] OILSAMPLE = new string[] { "Oil Sample Result" };
        /// <summary>
        /// Saves the posted JSON string array as the current user's auto-acknowledge alert types
        /// and returns "OK". The value is deserialised without HTML decoding.
        /// </summary>
        private string SaveAutoAcknowledgeAlertTypes()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string str_obj = Request.Form["ClientData"];
                    string[] alerttypes = JsonConvert.DeserializeObject<string[]>(str_obj);

                    var client = CreateClient<WorkOrderProvider>();
                    client.SaveAutoAcknowledgeAlertTypes(SystemParams.CompanyID, alerttypes, session.User.UID);

                    return "OK";
                }

                return "Failed";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns the current user's auto-acknowledge alert types, or an empty array without a
        /// session.
        /// </summary>
        private object GetAutoAcknowledgeAlertTypes()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    var client = CreateClient<WorkOrderProvider>();
                    return client.GetAutoAcknowledgeAlertTypes(SystemParams.CompanyID, session.User.UID);
                }

                return new string[0];
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "AlertsBasePage.GetAutoAcknowledgeAlertTypes", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns the current user's auto-acknowledge change history, oldest local update first.
        /// </summary>
        private object GetAutoAcknowledgeAlertTypesHistory()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    var client = CreateClient<WorkOrderProvider>();
                    var alerttypes = client.GetAutoAcknowledgeAlertTypesHistory(SystemParams.CompanyID, session.User.UID);
                    if (alerttypes == null || alerttypes.Length == 0) return new AutoAcknowledgeInfo[0];

                    var list = new List<AutoAcknowledgeInfo>();
                    foreach (var item in alerttypes)
                    {
                        var info = new AutoAcknowledgeInfo();
                        // CloneProperty copies the matching properties from the service item.
                        // LocalUpdatedOn is then filled from UpdatedOnLocal, and the list is
                        // sorted on that value.
                        Helper.CloneProperty(info, item);
                        info.LocalUpdatedOn = info.UpdatedOnLocal;
                        list.Add(info);
                    }
                    return list.OrderBy(m => m.LocalUpdatedOn).ToArray();
                }

                return new AutoAcknowledgeInfo[0];
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "AlertsBasePage.GetAutoAcknowledgeAlertTypesHistory", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Picks a bucket by type name, checking PM first, then inspection, then oil sample, and
        /// treating everything else as a general alert. For example, "red-inspect" gives Inspect.
        /// </summary>
        private static AssetAlertCategory DetermineAlertCategory(string alerttype)
        {
            if (PMALERTS.Contains(alerttype, StringComparer.OrdinalIgnoreCase)) return AssetAlertCategory.PM;
            else if (INSPECT.Contains(alerttype, StringComparer.OrdinalIgnoreCase)) return AssetAlertCategory.Inspect;
            else if (OILSAMPLE.Contains(alerttype, StringComparer.OrdinalIgnoreCase)) return AssetAlertCategory.Oil;
            else return AssetAlertCategory.Alert;
        }

        /// <summary>
        /// Lists the current user's machine groups as id/name pairs, sorted by name.
        /// </summary>
        private object GetAssetGroups()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    var groups = WeltaVex.Contractor.Machines.MachineManagement.GetMachineGroupsByUser(session.User.UID);
                    var keyvalues = new List<StringKeyValue>();
                    foreach (var group in groups)
                    {
                        var item = new StringKeyValue();
                        item.Key = group.GroupID;
                        item.Value = group.GroupName;
                        keyvalues.Add(item);
                    }

                    return keyvalues.OrderBy(m => m.Value).ToArray();
                }
                return new StringKeyValue[0];
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "AlertsBasePage.GetAssetGroups", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Lists active users as id/display-name pairs sorted by name. The two fixed choices with
        /// keys "1" and "2" are inserted at the front after sorting, so they stay first.
        /// </summary>
        private object GetAssignTos()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    var userinfos = WeltaVex.Contractor.Users.UserManagement.GetActiveUsers(session.SessionID, SystemParams.CompanyID);
                    var keyvalues = new List<StringKeyValue>();
                    foreach (var item in userinfos)
                    {
                        var kv = new StringKeyValue();
                        kv.Key = item.IID;
                        kv.Value = item.DisplayName;
                        keyvalues.Add(kv);
                    }
                    keyvalues = keyvalues.OrderBy(m=>m.Value).ToList();
                    keyvalues.Insert(0, new StringKeyValue() { Key = "1", Value = "Alert Creator" });
                    keyvalues.Insert(1, new StringKeyValue() { Key = "2", Value = "First Assigned Contact in Managed Assets" });
                    return keyvalues.ToArray();
                }
                return new StringKeyValue[0];
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "AlertsBasePage.GetAssignTos", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Lists the company's job sites as id/name pairs sorted by name.
        /// </summary>
        private object GetJobsites()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    var client = CreateClient<JobSiteProvider>();
                    var jobsites = client.GetJobSiteItems(SystemParams.CompanyID, string.Empty, false);

                    var keyvalues = new List<StringKeyValue>();
                    foreach (var item in jobsites)
                    {
                        var kv = new StringKeyValue();
                        kv.Key = item.ID.ToString();
                        kv.Value = item.Name;
                        keyvalues.Add(kv);
                    }

                    return keyvalues.OrderBy(m => m.Value).ToArray();
                }
                return new StringKeyValue[0];
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "AlertsBasePage.GetAssetGroups", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Lists alert categories, which are the mapping sources of type 2, as id/value pairs
        /// sorted by value.
        /// </summary>
        private object GetAlertCategory()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    var client = CreateClient<AlertProvider>();
                    var sources = client.GetAlertMappingSource(SystemParams.CompanyID, 2);

                    var keyvalues = new List<StringKeyValue>();
                    foreach (var item in sources)
                    {
                        var kv = new StringKeyValue();
                        kv.Key = item.Id.ToString();
                        kv.Value = item.Value;
                        keyvalues.Add(kv);
                    }

                    return keyvalues.OrderBy(m => m.Value).ToArray();
                }
                return new StringKeyValue[0];
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "AlertsBasePage.GetAlertCategory", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns the alert type list from AlertManager, or an empty key/value array without a
        /// session.
        /// </summary>
        private object GetAlertTypes()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    var alertmanager = new AlertManager(SystemParams.DataDbConnectionString);
                    return alertmanager.GetAlertTypes();
                }
                return new StringKeyValue[0];
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "AlertsBasePage.GetAlertTypes", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns the company's work order generators. A null result becomes an empty array.
        /// </summary>
        private object GetWorkOrderGenerators()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (GetCurrentLoginSession() != null)
                {
                    var generators = CreateClient<WorkOrderProvider>().GetWorkOrderGenerators(SystemParams.CompanyID);
                    if (generators == null) return new WorkOrderGeneratorInfo[0];
                    return generators;
                }
                return new WorkOrderGeneratorInfo[0];
            }
            catch (Exception exception)
            {
                AddLog("ERROR", "AlertsBasePage.GetWorkOrderGenerators", exception.Message, exception.ToString());
                return exception.Message;
            }
        }

        private object SaveWorkOrderGenerator()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string str_obj = this.Request.Form["ClientData"];                   
                    WorkOrderGeneratorInfo genrator = JsonConvert.DeserializeObject<WorkOrderGeneratorInfo>(str_obj);
                    // A positive Id updates the existing generator; zero or a negative Id adds a
                    // new one and takes the id the service assigns.
                    if (genrator.Id > 0)
                    {
                        CreateClient<WorkOrderProvider>().UpdateWorkOrderGenerator(SystemParams.CompanyID, genrator);
                    }
                    else
                    {
                        genrator.Id = CreateClient<WorkOrderProvider>().AddNewWorkOrderGenerator(SystemParams.CompanyID, genrator);
                    }                    
                    // The client receives [id, ""], with the id of the saved or new generator
                    // first.
                    return new string[] { genrator.Id .ToString() , "" };                    
                }
                return "Failed";
            }
            catch (Exception exception)
            {
                return exception.Message;
            }
        }

        /// <summary>
        /// Deletes the generator whose Int32 id is in ClientData and returns an empty array on
        /// success, or a message string on failure.
        /// </summary>
        private object DeleteWorkOrderGenerator()
        {
            try
            {
                var session = GetCurrentLoginSession();
                if (session != null)
                {
                    string str_obj = HttpUtility.HtmlDecode(this.Request.Form["ClientData"]);
                    CreateClient<WorkOrderProvider>().DeleteWorkOrderGenerator(SystemParams.CompanyID, Convert.ToInt32(str_obj));
                    return new string[0];
                }
                return "Failed";
            }
            catch (Exception exception)
            {
                return exception.Message;
            }
        }

        #region Import AlertMapping

        /// <summary>
        /// Result of ImportAlertMappings, serialised to JSON for the client.
        /// </summary>
        public class ImportResult
        {
            /// <summary>
            /// -1 for a preview, or when there is no session; after an apply it is the number of
            /// items saved.
            /// </summary>
            public int Count = -1;
            /// <summary>
            /// Rows returned to the client: every converted row on preview, and on apply the rows
            /// that were not matched or failed.
            /// </summary>
            public List<AlertMappingClient> Datas = new List<AlertMappingClient>();
        }

        #endregion

    }
}
