/*
 * Answers settings requests from the browser: ProcessRequest matches an upper-cased method name to
 * one private handler, serializes whatever that handler returns with Json.NET and writes it as the
 * whole response. The save handlers read their input from the "ClientData" request value, either
 * as JSON or as plain text. Every handler checks for a login session and works through service
 * clients from CreateClient, with SystemParams holding company settings as strings. Every handler
 * catches its own exceptions and returns the message text, so failures reach the client as a JSON
 * string rather than as an HTTP error. SaveUserOptions and SaveAssetAlertFilter write filter
 * templates, which GetFilterTemplates and GetFilterTemplateItem read back, trimmed to what the
 * user may see.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Zenlanix.ServiceModel;
using Zenlanix.Fleet.Services;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.JobSite;
using Zenlanix.Fleet.Services.Styles;
using Zenlanix.Fleet.Services.Customer;
using Zenlanix.Fleet.Services.User;

using FI.FIC.Contracts.DataObjects.BaseObject;
using WeltaVex.Contractor.Machines;
using WeltaVex.Contractor.Users;

using Newtonsoft.Json;
using UserInfo = WeltaVex.Contractor.Users.UserInfo;
using UserTypes = WeltaVex.Contractor.Users.UserTypes;

namespace WeltaVex.Contractor.Site.SystemSettings
{
    /// <summary>
    /// Base page for the system settings screens; ProcessRequest is protected, so only derived
    /// pages can use it as their request entry point.
    /// </summary>
    public class SystemSettingsBasePage: ContractorBasePage
    {
        /// <summary>
        /// Hides the base IsDev with `new`. It is true only when a session exists and the user's ID
        /// is in Helper.DevAccounts, compared without regard to case, so "Abc" matches "ABC". It
        /// uses User.ID, whereas the handlers below key users by User.UID.
        /// </summary>
        protected new bool IsDev {
            get {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null) {
                    if (Helper.DevAccounts.Contains(ls.User.ID, StringComparer.OrdinalIgnoreCase)) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// A null or unknown method name leaves result null, which Json.NET writes as the text
        /// null. Upper-casing first makes the match case-insensitive: "getTimeZones" reaches the
        /// GETTIMEZONES case.
        /// </summary>
        protected void ProcessRequest(string methodName)
        {
            object result = null;

            try {
                if (methodName != null) {
                    switch (methodName.ToUpper()) {
                        case "GETCOMPANYUISTYLES":
                            result = GetCompanyUIStyles();
                            break;
                        case "SETCOMPANYUISTYLE":
                            result = SetCompanyUIStyle();
                            break;
                        case "DELETECOMPANYUISTYLE":
                            result = DeleteCompanyUIStyle();
                            break;
                        case "GETUSEROPTIONS":
                            result = GetUserOptions();
                            break;
                        case "SAVEUSEROPTIONS":
                            result = SaveUserOptions();
                            break;
                        case "SAVEASSETALERTFILTER":
                            result = SaveAssetAlertFilter();
                            break;
                        case "GETTIMEZONES":
                            result = GetTimeZones();
                            break;
                        case "GETSYSTEMUNITOFODOMETER":
                            result = GetSystemUnitOfOdometer();
                            break;
                        case "GETLANGUAGES":
                            result = GetLanguages();
                            break;
                        case "GETSYSTEMOPTIONS":
                            result = GetSystemOptions();
                            break;
                        case "SAVESYSTEMOPTIONS":
                            result = SaveSystemOptions();
                            break;
                        case "GETFILTERTEMPLATES":
                            result = GetFilterTemplates();
                            break;
                        case "GETFILTERTEMPLATEITEM":
                            result = GetFilterTemplateItem();
                            break;
                        case "GETASSETGROUPLIST":
                            result = GetAssetGroupList();
                            break;
                        case "GETJOBSITELIST":
                            result = GetJobsiteList();
                            break;
                        case "GETASSETTYPES":
                            result = GetAssetTypes();
                            break;
                        case "GETUSERASSIGNEDASSETGROUPS":
                            result = GetUserAssignedAssetGroups();
                            break;
                        case "GETUSERASSIGNEDASSETTYPES":
                            result = GetUserAssignedAssetTypes();
                            break;
                        case "GETUSERASSIGNEDJOBSITES":
                            result = GetUserAssignedJobsites();
                            break;
                    }
                }
            } catch (Exception ex) {
                // Errors that escape a handler are also sent back as their message string, in the
                // same form the handlers use for their own failures.
                result = ex.Message;
                SystemParams.WriteLog("Error", "Settingcolor.ProcessRequest", ex.Message, ex.ToString());
            }

            // Strings are serialized too, so a handler's "OK" reaches the client as the quoted
            // JSON string "OK", not as bare text.
            string responseText = JsonConvert.SerializeObject(result);
            Response.Write(responseText);
            // Ending the response stops the page so that nothing is written after the JSON. This
            // sits outside the try block, so ASP.NET's abort on End is not caught and logged as an
            // error.
            Response.End();
        }

        /// <summary>
        /// Maps each style from StyleProvider into a CustUIStyleItem, the private class whose
        /// properties set the JSON shape the client sees. With no session, the client gets the
        /// string "not login." instead of an array.
        /// </summary>
        private object GetCompanyUIStyles()
        {
            try {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null) {
                    StyleProvider client = CreateClient<StyleProvider>();
                    CustUIStyleList customStyles = client.GetCompanyUIStyles(SystemParams.CompanyID);

                    List<object> result = new List<object>();
                    foreach (CustUIStyle cs in customStyles) {
                        CustUIStyleItem csItem = new CustUIStyleItem();
                        Helper.CloneProperty(csItem, cs);
                        result.Add(csItem);
                    }

                    // Both branches give an array, so an empty style list is serialized as [] and
                    // never as null.
                    if (result.Count() > 0) return result.ToArray();
                    else return new object[] { };
                } else {
                    throw new Exception("not login.");
                }
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        /// <summary>
        /// Takes a whole style as JSON in ClientData. Only UIStyleName is HTML-decoded, after
        /// deserializing, so "A &amp;amp; B" is stored as "A &amp; B". Unlike its neighbours, it
        /// returns the not-logged-in message directly instead of throwing it.
        /// </summary>
        private string SetCompanyUIStyle()
        {
            try {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null) {
                    // Request.Params merges the query string, form, cookies and server variables,
                    // so ClientData may arrive by GET or POST.
                    string Params = Request.Params["ClientData"];

                    CustUIStyleItem item = JsonConvert.DeserializeObject<CustUIStyleItem>(Params);
                    item.UIStyleName = HttpUtility.HtmlDecode(item.UIStyleName);

                    CustUIStyle custStyle = new CustUIStyle();
                    Helper.CloneProperty(custStyle, item);

                    StyleProvider client = CreateClient<StyleProvider>();

                    client.SetCompanyUIStyle(SystemParams.CompanyID, custStyle);

                    return "OK";
                }
                return "User being not logged in.";
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        /// <summary>
        /// ClientData here is the style ID as plain text, HTML-decoded before it is parsed.
        /// </summary>
        private string DeleteCompanyUIStyle()
        {
            try {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null) {
                    string Params = HttpUtility.HtmlDecode(Request.Params["ClientData"]);

                    int UIStyleID = -1;
                    // TryParse sets the out value to 0 when it fails, so the -1 start value is
                    // overwritten and text such as "x" is passed on as ID 0.
                    int.TryParse(Params, out UIStyleID);

                    StyleProvider client = CreateClient<StyleProvider>();
                    client.DeleteCompanyUIStyle(SystemParams.CompanyID, UIStyleID);

                    return "OK";
                } else {
                    throw new Exception("not login.");
                }
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns the stored user parameters for the session's user, looked up by both the session
        /// ID and the user's UID.
        /// </summary>
        private object GetUserOptions()
        {
            try {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null) {
                    return WeltaVex.Contractor.Users.UserParams.GetUserParams(ls.SessionID, ls.User.UID);
                }else {
                    throw new Exception("not login.");
                }
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        /// <summary>
        /// Steps run in a fixed order: user parameters, then language and time zone through
        /// UserQueryClient, then the optional email subscription, then saving filter templates,
        /// then deleting them. An exception stops the rest, while earlier steps stay applied, and
        /// only the message is returned.
        /// </summary>
        private object SaveUserOptions()
        {
            try {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null) {
                    string Params = HttpUtility.HtmlDecode(Request.Params["ClientData"]);

                    // The whole payload is HTML-decoded before parsing, so JSON sent with
                    // entity-encoded characters is turned back into plain JSON text first.
                    UserOptionObject uop = JsonConvert.DeserializeObject<UserOptionObject>(Params);
                    string uid = ls.User.UID;
                    // The payload must carry UserParam. Without it, param.PreferredLanguage throws
                    // a NullReferenceException after nothing has been saved, and that message is
                    // returned.
                    Contractor.Users.UserParamInfo param = uop.UserParam;

                    WeltaVex.Contractor.Users.UserParams.SetUserParams(uid, param);

                    UserQueryClient client = CreateClient<UserQueryClient>();
                    client.UpdateUserPreferredLanguage(uid, param.PreferredLanguage);
                    client.UpdateUserTimeZone(uid, param.TimeZone);

                    // The subscription is optional. Its UserIID is overwritten with the session's
                    // UID, so it is always saved for the caller whatever the payload names.
                    if (uop.Subscribe != null) {
                        uop.Subscribe.UserIID = uid;
                        List<UserAlertFilter> userAlertFilters = null;
                        // UserAlertFilter is JSON text nested inside the JSON payload, hence this
                        // second deserialize. An empty or null string passes null filters on to
                        // the save.
                        if (!string.IsNullOrEmpty(uop.UserAlertFilter)) {
                            userAlertFilters = JsonConvert.DeserializeObject<List<UserAlertFilter>>(uop.UserAlertFilter);
                        }
                        FI.FIC.Models.WorkspaceManager.SaveSubscribeMessageByEmail(uop.Subscribe, userAlertFilters, uid);
                    }

                    // Filter Template proccess
                    UserFilterProvider ufClient = CreateClient<UserFilterProvider>();
                    // Each template is saved in turn, and its asset, group, type and jobsite
                    // criteria are replaced one after another.
                    if (uop.FilterTemplates != null && uop.FilterTemplates.Length > 0) {
                        foreach (UserFilterTemplateItem filter in uop.FilterTemplates) {
                            // Make sure saving before getting Id.
                            if (filter.Id < 0) {
                                // A negative Id marks a template the client has not saved yet. The
                                // ID returned by AddFilterTemplate is written back into filter.Id,
                                // so the four Set calls below target the new record and not the
                                // negative placeholder.
                                filter.Id = ufClient.AddFilterTemplate(SystemParams.CompanyID, uid, filter.Name);
                            } else {
                                // For an existing template only the name is updated here; its
                                // criteria are set again below whether or not they changed.
                                ufClient.ChangeFilterName(SystemParams.CompanyID, filter.Id, filter.Name);
                            }
                            
                            // Each criteria list is reduced to IDs, or to null when missing or
                            // empty. For example, Assets [{Id:5},{Id:9}] becomes [5, 9]. Assets
                            // key on Id, groups on GroupID, and types and jobsites on ID.
                            var assets = filter.Assets != null && filter.Assets.Length > 0 ? filter.Assets.Select(m => m.Id).ToArray() : null;
                            ufClient.SetAssetFilter(SystemParams.CompanyID, filter.Id, assets);

                            var assetGrps = filter.AssetGroups != null && filter.AssetGroups.Length > 0 ? filter.AssetGroups.Select(m => m.GroupID).ToArray() : null;
                            ufClient.SetAssetGroupFilter(SystemParams.CompanyID, filter.Id, assetGrps);

                            var assetTypes = filter.AssetTypes != null && filter.AssetTypes.Length > 0 ? filter.AssetTypes.Select(m => m.ID).ToArray() : null;
                            ufClient.SetAssetTypeFilter(SystemParams.CompanyID, filter.Id, assetTypes);

                            var jobsites = filter.Jobsites != null && filter.Jobsites.Length > 0 ? filter.Jobsites.Select(m => m.ID).ToArray() : null;
                            ufClient.SetJobSiteFilter(SystemParams.CompanyID, filter.Id, jobsites);
                        }
                    }

                    // Deletions run after the saves, so an ID listed in both FilterTemplates and
                    // DeleteFilterTemplates is saved first and then deleted.
                    if (uop.DeleteFilterTemplates != null && uop.DeleteFilterTemplates.Length > 0) {
                        foreach (int filterID in uop.DeleteFilterTemplates) {
                            ufClient.DeleteFilterTemplate(SystemParams.CompanyID, filterID);
                        }
                    }

                    return "OK";
                } else {
                    throw new Exception("not login.");
                }
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        /// <summary>
        /// Repeats SaveUserOptions' filter-template steps on the same UserOptionObject payload,
        /// reading only FilterTemplates and DeleteFilterTemplates. User parameters, language, time
        /// zone and subscription are left untouched. The two loops are copies, so a change to how
        /// templates are saved has to be made in both.
        /// </summary>
        private object SaveAssetAlertFilter()
        {
            try {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null) {
                    string Params = HttpUtility.HtmlDecode(Request.Params["ClientData"]);
                    UserOptionObject uop = JsonConvert.DeserializeObject<UserOptionObject>(Params);
                    string uid = ls.User.UID;

                    // Filter Template proccess
                    UserFilterProvider ufClient = CreateClient<UserFilterProvider>();
                    if (uop.FilterTemplates != null && uop.FilterTemplates.Length > 0) {
                        foreach (UserFilterTemplateItem filter in uop.FilterTemplates) {
                            // Make sure saving before getting Id.
                            if (filter.Id < 0) {
                                // A negative Id means a new template; the returned ID replaces it
                                // before the criteria calls below.
                                filter.Id = ufClient.AddFilterTemplate(SystemParams.CompanyID, uid, filter.Name);
                            } else {
                                ufClient.ChangeFilterName(SystemParams.CompanyID, filter.Id, filter.Name);
                            }

                            var assets = filter.Assets != null && filter.Assets.Length > 0 ? filter.Assets.Select(m => m.Id).ToArray() : null;
                            ufClient.SetAssetFilter(SystemParams.CompanyID, filter.Id, assets);

                            var assetGrps = filter.AssetGroups != null && filter.AssetGroups.Length > 0 ? filter.AssetGroups.Select(m => m.GroupID).ToArray() : null;
                            ufClient.SetAssetGroupFilter(SystemParams.CompanyID, filter.Id, assetGrps);

                            var assetTypes = filter.AssetTypes != null && filter.AssetTypes.Length > 0 ? filter.AssetTypes.Select(m => m.ID).ToArray() : null;
                            ufClient.SetAssetTypeFilter(SystemParams.CompanyID, filter.Id, assetTypes);

                            var jobsites = filter.Jobsites != null && filter.Jobsites.Length > 0 ? filter.Jobsites.Select(m => m.ID).ToArray() : null;
                            ufClient.SetJobSiteFilter(SystemParams.CompanyID, filter.Id, jobsites);
                        }
                    }

                    // Runs after the saves, as in SaveUserOptions, so a template both saved and
                    // listed here ends up deleted.
                    if (uop.DeleteFilterTemplates != null && uop.DeleteFilterTemplates.Length > 0) {
                        foreach (int filterID in uop.DeleteFilterTemplates) {
                            ufClient.DeleteFilterTemplate(SystemParams.CompanyID, filterID);
                        }
                    }

                    return "OK";
                } else {
                    throw new Exception("not login.");
                }
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        /// <summary>
        /// Needs only a session; the list itself comes straight from SystemParams.
        /// </summary>
        private object GetTimeZones()
        {
            try {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null) {
                    return SystemParams.GetTimeZones();
                } else {
                    throw new Exception("not login.");
                }
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        private object GetSystemUnitOfOdometer()
        {
            try {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null) {
                    // Returns the raw company setting string without parsing it.
                    return SystemParams.GetStringParam("UnitOfOdometer");
                } else {
                    throw new Exception("not login.");
                }
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        private object GetLanguages()
        {
            try {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null) {
                    // The language list is the same for every company; the session check only
                    // gates access to it.
                    return CountryAndRegionCode.SupportedLanguages;
                } else {
                    throw new Exception("not login.");
                }
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        /// <summary>
        /// Company settings are stored as strings and parsed here. A missing or unparsable number
        /// falls back to 0 through TryParse: AccuracyFilter "abc" gives 0.0 and AreaUnits "" gives
        /// 0.
        /// </summary>
        private object GetSystemOptions()
        {
            try {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null) {
                    var str = SystemParams.GetStringParam("AccuracyFilter");
                    double accuracyFilter = 0;
                    double.TryParse(str, out accuracyFilter);
                    str = SystemParams.GetStringParam("AreaUnits");
                    int areaUnits = 0;
                    int.TryParse(str, out areaUnits);
                    // The key is "VolumnUnits", the same string SaveSystemOptions writes, so the
                    // two must change together or saved volume units will read back as 0.
                    str = SystemParams.GetStringParam("VolumnUnits");
                    int volumeUnits = 0;
                    int.TryParse(str, out volumeUnits);
                    str = SystemParams.GetStringParam("WeightUnits");
                    int weightUnits = 0;
                    int.TryParse(str, out weightUnits);

                    string MFARememberMeDays = SystemParams.GetStringParam("MFARememberMeDays");
                    int rememberMeDays = 0;
                    // Unlike the other numbers, MFARememberMeDays defaults to 30 when it is
                    // missing or not an integer: "" gives 30, while "7" gives 7.
                    if (!int.TryParse(MFARememberMeDays, out rememberMeDays))
                        rememberMeDays = 30;

                    // Offset is not filled here, so it is serialized as 0 even though
                    // SaveSystemOptions stores it under CustomerTimeZoneOffset.
                    SystemOptionInfo info = new SystemOptionInfo();
                    // The time zone lives in the customer service, not in SystemParams, and
                    // SaveSystemOptions writes it back to the same place.
                    info.TimeZone = CreateClient<CustomerProvider>().GetCustomerTimeZone(SystemParams.CompanyID);
                    info.AccuracyFilter = accuracyFilter;
                    info.UnitOfOdometer = SystemParams.GetStringParam("UnitOfOdometer");
                    info.AcknowledgingAlerts = SystemParams.GetStringParam("AcknowledgingAlerts");
                    info.LoginVerifyType = SystemParams.GetStringParam("LoginVerifyType");
                    info.AreaUnits = areaUnits;
                    info.VolumeUnits = volumeUnits;
                    info.WeightUnits = weightUnits;
                    info.MFARememberMeDays = rememberMeDays;

                    // Connectors are kept as one XML string setting, and ConnectorHelper.FromXML
                    // turns it into the key/value array the client edits.
                    var connectorXml = SystemParams.GetStringParam("Connector");
                    info.Connectors = ConnectorHelper.FromXML(connectorXml);
                   
                    return info;
                } else {
                    throw new Exception("not login.");
                }

            } catch (Exception ex) {
                return ex.Message;
            }
        }

        /// <summary>
        /// The company time zone is saved first, then each setting in turn. A failure partway
        /// leaves the earlier values written and returns only the exception message.
        /// </summary>
        private object SaveSystemOptions()
        {
            try {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null) {
                    string Params = HttpUtility.HtmlDecode(Request.Params["ClientData"]);
                    // The payload has the shape of SystemOptionInfo, the same object
                    // GetSystemOptions returns, so the client can send back what it loaded.
                    SystemOptionInfo info = JsonConvert.DeserializeObject<SystemOptionInfo>(Params);

                    var client = CreateClient<CustomerProvider>();
                    client.SaveCustomerTimeZone(SystemParams.CompanyID, info.TimeZone);

                    // The client supplies the offset, and it is stored as text next to the time
                    // zone name; nothing here derives it from TimeZone.
                    SystemParams.SetStringParam("CustomerTimeZoneOffset", info.Offset.ToString());

                    SystemParams.SetStringParam("AccuracyFilter", info.AccuracyFilter.ToString());
                    SystemParams.SetStringParam("UnitOfOdometer", info.UnitOfOdometer);
                    SystemParams.SetStringParam("AcknowledgingAlerts", info.AcknowledgingAlerts);
                    SystemParams.SetStringParam("AreaUnits", info.AreaUnits.ToString());
                    SystemParams.SetStringParam("VolumnUnits", info.VolumeUnits.ToString());
                    SystemParams.SetStringParam("WeightUnits", info.WeightUnits.ToString());
                    SystemParams.SetStringParam("LoginVerifyType", info.LoginVerifyType);
                    // Whatever integer the client sends is stored; the default of 30 applies only
                    // when reading a missing or unparsable value.
                    SystemParams.SetStringParam("MFARememberMeDays", info.MFARememberMeDays.ToString());

                    // ToXml builds an XML node, and its InnerXml text is the string
                    // GetSystemOptions later passes to FromXML.
                    var connectorXml = ConnectorHelper.ToXml(info.Connectors);
                    SystemParams.SetStringParam("Connector", connectorXml.InnerXml);
                   
                    return "OK";
                } else {
                    throw new Exception("not login.");
                }
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        /// <summary>
        /// The JSON shape for company UI styles, used both for the list returned to the client and
        /// for the style it posts back.
        /// </summary>
        private class CustUIStyleItem
        {
            public int UIStyleID { get; set; }
            public string UIStyleName { get; set; }
            public bool IsDefault { get; set; }
            public string TitleBarColor { get; set; }
            public string MenuBackgroundColor { get; set; }
            public string ChartTitleBackgroundColor { get; set; }
            public string ChartBorderColor { get; set; }
        }

        /// <summary>
        /// The settings object shared by GetSystemOptions and SaveSystemOptions. The unit fields
        /// are integers here, even though they are stored as strings in SystemParams.
        /// </summary>
        private class SystemOptionInfo
        {
            public string TimeZone { get; set; }
            public int Offset { get; set; }
            public double AccuracyFilter { get; set; }
            public string UnitOfOdometer { get; set; }
            public string AcknowledgingAlerts { get; set; }
            public int AreaUnits { get; set; }
            public int VolumeUnits { get; set; }
            public int WeightUnits { get; set; }

            public string LoginVerifyType { get; set; }
            /// <summary>
            /// Connector entries as key/value pairs, turned to and from the XML kept in the
            /// "Connector" setting.
            /// </summary>
            public StringKeyValue[] Connectors { get; set; }
            public int MFARememberMeDays { get; set; }
        }

        /// <summary>
        /// The payload for SaveUserOptions and SaveAssetAlertFilter; the second handler reads only
        /// the two template members.
        /// </summary>
        private class UserOptionObject
        {
            public UserParamInfo UserParam { get; set; }
            public SubscribeMessageByEmail Subscribe { get; set; }
            /// <summary>
            /// This holds JSON text rather than objects and is parsed a second time in
            /// SaveUserOptions.
            /// </summary>
            public string UserAlertFilter { get; set; }
            public UserFilterTemplateItem[] FilterTemplates { get; set; }
            /// <summary>
            /// IDs of saved filter templates to delete, processed after FilterTemplates.
            /// </summary>
            public int[] DeleteFilterTemplates { get; set; }
        }


        // Filter
        private object GetFilterTemplates()
        {
            // Templates are looked up by company and the session user's UID. A null or empty
            // result, or no session, gives an empty array, which is serialized as [].
            try {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null) {
                    UserFilterProvider client = CreateClient<UserFilterProvider>();
                    var temps = client.GetFilterTemplates(SystemParams.CompanyID, ls.User.UID);
                    if (temps == null || temps.Length == 0) return new KeyValuePair<int, string>[] { };

                    return temps;
                }
                return new KeyValuePair<int, string>[] { };
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        /// <summary>
        /// ClientData here comes only from the posted form and holds a template ID. Convert.ToInt32
        /// gives 0 for null and throws on non-numeric text, and it runs before the session check,
        /// so bad input returns an error message even without a login.
        /// </summary>
        private object GetFilterTemplateItem()
        {
            try {
                string Params = Request.Form["ClientData"];
                string clientData = HttpUtility.HtmlDecode(Params);
                int templateID = Convert.ToInt32(clientData);
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null) {
                    UserFilterProvider client = CreateClient<UserFilterProvider>();
                    string uid = ls.User.UID;
                    // A user of type CompanyAdmin or higher, by the Zenlanix user constants, sees
                    // everything. Otherwise the user's AccessAllAssets attribute decides, and a
                    // missing attribute leaves access limited.
                    bool allAccess = ls.User.UserType >= Zenlanix.Fleet.Services.User.UserInfo.UserTypeConstants.CompanyAdmin;
                    if (!allAccess) {
                        UserQueryClient accountClient = CreateClient<UserQueryClient>(SystemParams.CompanyID);
                        UserAdditionalAttribute additionalAttribute = accountClient.GetUserAdditionalAttribute(uid);
                        if (additionalAttribute != null)
                            allAccess = additionalAttribute.AccessAllAssets;
                    }

                    var ret = new UserFilterTemplateItem();
                    var assetList = new List<AssetListItemInfo>();

                    // Each of the four sections reads the template's saved criteria and, only if
                    // there are some, fetches the user's own assignments once. An entry is kept
                    // when allAccess is set or its ID is among them. For example, with template
                    // assets 3 and 7 and only 7 assigned, a limited user gets just 7.
                    var assets = client.GetAssetFilter(SystemParams.CompanyID, templateID);
                    if (assets != null && assets.Length > 0) {
                        var userAssets = CreateClient<AssetDataAdjustClient>(SystemParams.CompanyID).GetAssetsAssignedToUser(SystemParams.CompanyID, uid);
                        foreach (var asset in assets) {
                            AssetListItemInfo item = new AssetListItemInfo();
                            item.Id = asset.Id;
                            item.Name = asset.Name;
                            item.VIN = asset.VIN;
                            item.MakeName = asset.MakeName;
                            item.ModelName = asset.ModelName;
                            item.TypeName = asset.TypeName;

                            if (allAccess) assetList.Add(item);
                            else {
                                if (userAssets != null && userAssets.Length > 0 && userAssets.Select(m => m.Id).Contains(asset.Id)) assetList.Add(item);
                            }
                        }
                    }
                    // The result is an empty array, never null, when nothing is kept.
                    ret.Assets = assetList.ToArray();

                    var assetGroups = new List<MachineGroup>();

                    // Group criteria come back as pairs whose Key is the group ID and whose Value
                    // is the name.
                    var assetGrps = client.GetAssetGroupFilter(SystemParams.CompanyID, templateID);
                    if (assetGrps != null && assetGrps.Length > 0) {
                        var userAssetGrps = MachineManagement.GetMachineGroupByUser(uid).OrderBy(m => m.GroupName).ToArray();
                        foreach (var mg in assetGrps) {
                            MachineGroup group = new MachineGroup();
                            group.GroupID = mg.Key;
                            group.GroupName = mg.Value;
                            if (allAccess) assetGroups.Add(group);
                            else {
                                if (userAssetGrps != null && userAssetGrps.Length > 0 && userAssetGrps.Select(m => m.GroupID).Contains(mg.Key)) assetGroups.Add(group);
                            }
                        }
                    }
                    ret.AssetGroups = assetGroups.ToArray();

                    var assetTypes = new List<AssetType>();
                    var assetType = client.GetAssetTypeFilter(SystemParams.CompanyID, templateID);
                    if (assetType != null && assetType.Length > 0) {
                        // The user's types are compared by ID against each filter entry's Key.
                        var userAssetTypes = MachineManagement.GetMachineTypesByUser(uid);
                        foreach (var at in assetType) {
                            AssetType aType = new AssetType();
                            aType.ID = at.Key;
                            aType.Name = at.Value;
                            if (allAccess) assetTypes.Add(aType);
                            else {
                                if (userAssetTypes != null && userAssetTypes.Length > 0 && userAssetTypes.Select(m => m.ID).Contains(at.Key)) assetTypes.Add(aType);
                            }
                        }
                    }
                    ret.AssetTypes = assetTypes.ToArray();

                    var jobsites = new List<JobSiteItem>();
                    var jobsiteFilters = client.GetJobsiteFilter(SystemParams.CompanyID, templateID);
                    if (jobsiteFilters != null && jobsiteFilters.Length > 0) {
                        JobSiteProvider jobSiteClient = CreateClient<JobSiteProvider>();
                        // Jobsites assigned to this user are fetched only when the template has
                        // jobsite criteria.
                        JobSiteItem[] userJobsites = jobSiteClient.GetUserJobsites(SystemParams.CompanyID, uid);
                        foreach (var js in jobsiteFilters) {
                            JobSiteItem jobsite = new JobSiteItem();
                            jobsite.ID = js.Key;
                            jobsite.Name = js.Value;
                            if (allAccess) jobsites.Add(jobsite);
                            else {
                                if (userJobsites != null && userJobsites.Length > 0 && userJobsites.Select(m => m.ID).Contains(js.Key)) jobsites.Add(jobsite);
                            }
                        }
                    }
                    ret.Jobsites = jobsites.ToArray();

                    return ret;
                } else {
                    // With no session this returns null, serialized as null, whereas the other
                    // getters return an empty array.
                    return null;
                }
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns every asset group from MachineManagement.GetMachineGroups, called with an empty
        /// string and sorted by name. The assigned-group handler below reuses it for users with
        /// full access.
        /// </summary>
        private object GetAssetGroupList()
        {
            try {
                MachineGroup[] groups = null;
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null) {
                    groups = MachineManagement.GetMachineGroups("").OrderBy(m => m.GroupName).ToArray();
                } else {
                    groups = new MachineGroup[] { };
                }
                return groups;
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns the company's jobsites from GetJobSiteItems, called with "" and false, or an
        /// empty array without a session. GetUserAssignedJobsites reuses it for users with full
        /// access.
        /// </summary>
        private object GetJobsiteList()
        {
            try {
                JobSiteItem[] jobsites = null;
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null) {
                    string Params = Request.Form["ClientData"];
                    Params = HttpUtility.HtmlDecode(Params);

                    jobsites = CreateClient<JobSiteProvider>().GetJobSiteItems(SystemParams.CompanyID, "", false);
                } else {
                    jobsites = new JobSiteItem[] { };
                }
                return jobsites;
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        /// <summary>
        /// Sorts the company's asset types by name. A null from the service would make OrderBy
        /// throw, and its message would be returned.
        /// </summary>
        private object GetAssetTypes()
        {
            try {
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null) {
                    AssetType[] assetTypes = CreateClient<AssetClassProvider>().GetAssetTypes(SystemParams.CompanyID);
                    return assetTypes.OrderBy(t => t.Name).ToArray();
                } else return new AssetType[] { };
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        /// <summary>
        /// ClientData names the user to look up by IID, not the session user. CompanyAdmin or
        /// higher by the WeltaVex user types, or AccessAllAssets, gets the full list from
        /// GetAssetGroupList. Anyone else gets only assigned groups, sorted by name.
        /// </summary>
        private object GetUserAssignedAssetGroups()
        {
            try {
                string Params = Request.Form["ClientData"];
                string clientData = HttpUtility.HtmlDecode(Params);
                string uid = clientData;

                MachineGroup[] groups = null;
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null) {
                    // If no user matches the IID, reading UserType throws, and the exception
                    // message is returned.
                    UserInfo user = WeltaVex.Contractor.Users.UserManagement.GetUserByIID(uid);
                    if (user.UserType < UserTypes.CompanyAdmin) {
                        bool allAccess = GetAccessAllAssets(uid);
                        if (allAccess) return GetAssetGroupList();
                        groups = MachineManagement.GetMachineGroupByUser(uid).OrderBy(m => m.GroupName).ToArray();
                    } else
                        return GetAssetGroupList();
                    
                } else {
                    groups = new MachineGroup[] { };
                }
                return groups;
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        /// <summary>
        /// Follows the same rule as the asset-group handler. The limited list is returned unsorted,
        /// while the full list from GetAssetTypes is sorted by name.
        /// </summary>
        private object GetUserAssignedAssetTypes()
        {
            try {
                string Params = Request.Form["ClientData"];
                string clientData = HttpUtility.HtmlDecode(Params);
                string uid = clientData;

                AssetType[] assetTypes = null;
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null) {
                    UserInfo user = WeltaVex.Contractor.Users.UserManagement.GetUserByIID(uid);
                    if (user.UserType < UserTypes.CompanyAdmin) {
                        bool allAccess = GetAccessAllAssets(uid);
                        if (allAccess) return GetAssetTypes();
                        assetTypes = MachineManagement.GetMachineTypesByUser(uid);
                    } else
                        return GetAssetTypes();
                } else {
                    assetTypes = new AssetType[] { };
                }
                return assetTypes;
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        /// <summary>
        /// Here ClientData, the target user's IID, is read only after the session check.
        /// Full-access users get every company jobsite; the others get the jobsites JobSiteProvider
        /// assigns to them.
        /// </summary>
        private object GetUserAssignedJobsites()
        {
            try {
                JobSiteItem[] jobsites = null;
                LoginSession ls = GetCurrentLoginSession();
                if (ls != null) {
                    string Params = Request.Form["ClientData"];
                    Params = HttpUtility.HtmlDecode(Params);
                    string uid = Params;

                    UserInfo user = WeltaVex.Contractor.Users.UserManagement.GetUserByIID(uid);
                    if (user.UserType < UserTypes.CompanyAdmin) {
                        bool allAccess = GetAccessAllAssets(uid);
                        if (allAccess) return GetJobsiteList();
                        var jobsiteClient = CreateClient<JobSiteProvider>();
                        jobsites = jobsiteClient.GetUserJobsites(SystemParams.CompanyID, uid);
                    } else
                        return GetJobsiteList();
                } else {
                    jobsites = new JobSiteItem[] { };
                }
                return jobsites;
            } catch (Exception ex) {
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns the target user's AccessAllAssets attribute, or false when there is none. It
        /// does not look at user type; the callers check CompanyAdmin first.
        /// </summary>
        private bool GetAccessAllAssets(string uid)
        {
            bool allAccess = false;
            UserQueryClient accountClient = CreateClient<UserQueryClient>(SystemParams.CompanyID);
            UserAdditionalAttribute additionalAttribute = accountClient.GetUserAdditionalAttribute(uid);
            if (additionalAttribute != null)
                allAccess = additionalAttribute.AccessAllAssets;
            return allAccess;
        }
    }
}
