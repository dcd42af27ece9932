/*
 * Answers the customer record page's AJAX calls. ProcessRequest reads MethodName, sends the
 * request to one private handler and writes that handler's return value to the response as JSON.
 * Each handler first checks for a current login session or user. It then reads its arguments from
 * the ClientData form field, which holds a bare id, a JSON object or a JSON array of strings, and
 * calls BusinessPartnerProvider or UserManagement. It returns data, an id, "OK", "Failed" or an
 * exception message, and for users below FIAdmin the machine handlers narrow ids to the assets the
 * user can see.
 */
using Zenlanix.Fleet.Services;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.Partner;
using Zenlanix.Fleet.Services.User;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using WeltaVex.Contractor.Users;
using UserInfo = WeltaVex.Contractor.Users.UserInfo;

namespace WeltaVex.Contractor.Site.Customer
{
    /// <summary>
    /// Holds no fields, so every request's state lives only in Request and in what the base page's
    /// session helpers return.
    /// </summary>
    public class CustomerRecordBasePage : ContractorBasePage
    {
        /// <summary>
        /// Every handler catches its own exceptions and returns the message as a string, so success
        /// and failure both reach the client as JSON and must be told apart by type: a number,
        /// object or array versus a string such as "Failed".
        /// </summary>
        protected void ProcessRequest()
        {
            object result = null;

            try
            {
                // Request.Params searches the query string, form, cookies and server variables, so
                // MethodName may arrive by GET or POST.
                string action = Request.Params["MethodName"];

                // A missing or unrecognised MethodName leaves result null, which JsonConvert
                // writes as the text null.
                if (action != null)
                {
                    switch (action)
                    {
                        case "GetPartners":
                            result = GetPartners();
                            break;

                        case "GetCustomerRecordInfo":
                            result = GetPartner();
                            break;

                        case "GetAssignedPartnersByMachine":
                            result = GetAssignedPartnersByMachine();
                            break;

                        case "SaveCustomerRecord":
                            result = SavePartner();
                            break;

                        case "DeletePartner":
                            result = DeletePartner();
                            break;

                        case "GetContacts":
                            result = GetContacts();
                            break;

                        case "SaveContact":
                            result = SaveContact();
                            break;

                        case "DeleteContact":
                            result = DeleteContact();
                            break;

                        case "GetAllFollowers":
                            result = GetAllFollowers();
                            break;

                        case "GetFollowers":
                            result = GetFollowers();
                            break;

                        case "AddFollowers":
                            result = AddFollowers();
                            break;

                        case "DeleteFollower":
                            result = DeleteFollower();
                            break;

                        case "GetCustomerComments":
                            result = GetComments();
                            break;

                        case "SubmitComment":
                            result = SubmitComment();
                            break;

                        case "GetAssignedMachines":
                            result = GetAssignedMachines();
                            break;

                        case "AssignMachines":
                            result = AssignMachines();
                            break;

                        case "RemoveAssignedMachines":
                            result = RemoveAssignedMachines();
                            break;

                        case "GetSalespersons":
                            result = GetSalespersons();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only failures outside the handlers reach this point, since each handler catches
                // its own; the exception is rethrown, so nothing below runs and no JSON is
                // written.
                SystemParams.WriteLog("error", "CustomerRecordBasePage", ex.Message, ex.ToString());
                throw ex;
            }

            string json = JsonConvert.SerializeObject(result);

            Response.Write(json);
            // Ending the response here keeps any page markup from following the JSON.
            Response.End();
        }

        /// <summary>
        /// ClientData is HTML-decoded and handed on as a raw string, whose format is left to
        /// BusinessPartnerProvider.GetPartners; without a session the empty array serializes as [].
        /// </summary>
        private object GetPartners()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();

                if (session != null)
                {
                    string sClientData = Request.Form["ClientData"];

                    sClientData = HttpUtility.HtmlDecode(sClientData);

                    return CreateClient<BusinessPartnerProvider>().GetPartners(SystemParams.CompanyID, sClientData);
                }
                else
                {
                    return new BusinessPartnerInfo[0];
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }


        private object GetPartner()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();

                if (session != null)
                {

                    string sClientData = Request.Form["ClientData"];

                    string data = HttpUtility.HtmlDecode(sClientData);

                    // Convert.ToInt32 turns a null ClientData into 0 and throws on non-numeric
                    // text, and the catch returns that message.
                    BusinessPartnerInfo partner = CreateClient<BusinessPartnerProvider>().GetPartner(SystemParams.CompanyID, Convert.ToInt32(data));

                    // A missing partner becomes an empty BusinessPartnerInfo so the client always
                    // receives an object rather than null.
                    if (partner == null)
                        return new BusinessPartnerInfo();
                    else
                        return partner;
                }
                else
                {
                    return new BusinessPartnerInfo();
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private object GetAssignedPartnersByMachine()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();

                if (session != null)
                {

                    string sClientData = Request.Form["ClientData"];

                    string data = HttpUtility.HtmlDecode(sClientData);

                    // Machine ids are 64-bit, unlike the partner ids used elsewhere, hence
                    // Convert.ToInt64.
                    return CreateClient<BusinessPartnerProvider>().GetAssignedPartnersByMachine(SystemParams.CompanyID, Convert.ToInt64(data));
                }
                else
                {
                    return new BusinessPartnerInfo[0];
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }


        /// <summary>
        /// Write handlers check GetCurrentUser, while read handlers check the login session.
        /// </summary>
        private object SavePartner()
        {
            try
            {
                UserInfo u = GetCurrentUser();

                if (u != null)
                {
                    string sClientData = Request.Form["ClientData"];
                    string data = HttpUtility.HtmlDecode(sClientData);
                    // A missing ClientData makes deserialization throw, and the catch returns the
                    // error text instead of an id.
                    BusinessPartnerInfo item = JsonConvert.DeserializeObject<BusinessPartnerInfo>(data);

                    // An Id above 0 marks an existing partner to update, and 0 or less marks a new
                    // one whose id from AddNewPartner is written back. For example, {"Id":0,...}
                    // adds a partner and answers with its new id, say 57, while {"Id":57,...}
                    // updates it and echoes 57.
                    if (item.Id > 0)
                        CreateClient<BusinessPartnerProvider>().UpdatePartner(SystemParams.CompanyID,  item);
                    else
                        item.Id = CreateClient<BusinessPartnerProvider>().AddNewPartner(SystemParams.CompanyID, item);

                    return item.Id;
                }
                else
                {
                    return "Failed";
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Answers "OK", "Failed" or an exception message.
        /// </summary>
        private string DeletePartner()
        {
            try
            {
                UserInfo u = GetCurrentUser();

                if (u != null)
                {
                    string sClientData = Request.Form["ClientData"];
                    string id = HttpUtility.HtmlDecode(sClientData);

                    CreateClient<BusinessPartnerProvider>().DeletePartner(SystemParams.CompanyID,Convert.ToInt32(id));
                    return "OK";
                }
                else
                {
                    return "Failed";
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }



        private object GetContacts()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();

                if (session != null)
                {
                    string sClientData = Request.Form["ClientData"];

                    sClientData = HttpUtility.HtmlDecode(sClientData);

                    // int.Parse throws on a null or non-numeric ClientData, which ends up as the
                    // returned message.
                    ContactInfo[] items = CreateClient<BusinessPartnerProvider>().GetContacts(SystemParams.CompanyID, int.Parse(sClientData));


                    if (items == null || items.Length == 0)
                        return new ContactInfo[0];

                    // The language cookie selects the translation of each preference label, looked
                    // up by key with an English text given as the third argument.
                    string lang = GetLanguageCookie();
                    System.Collections.Generic.List<ContactInfoClient> list = new System.Collections.Generic.List<ContactInfoClient>();
                    foreach (var contact in items)
                    {
                        ContactInfoClient client = new ContactInfoClient();

                        // The service contact's values are taken over into a ContactInfoClient
                        // through Helper.CloneProperty, and ContactPreference is then read from
                        // that copy.
                        Helper.CloneProperty(client, contact);

                        // Only Text, Email and Phone get a label, so any other preference leaves
                        // ContactPreferenceStr null in the JSON.
                        if (client.ContactPreference == ContactPreferences.Text)
                            client.ContactPreferenceStr = SystemParams.GetTextByKey(lang, "P_CR_TEXT", "Text");
                        else if (client.ContactPreference == ContactPreferences.Email)
                            client.ContactPreferenceStr = SystemParams.GetTextByKey(lang, "P_CR_EMAIL", "Email");
                        else if (client.ContactPreference == ContactPreferences.Phone)
                            client.ContactPreferenceStr = SystemParams.GetTextByKey(lang, "P_CR_PHONE", "Phone");

                        list.Add(client);
                    }

                    return list.ToArray();
                }
                else
                {
                    return new ContactInfoClient[0];
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private object SaveContact()
        {
            try
            {
                UserInfo u = GetCurrentUser();

                if (u != null)
                {
                    string sClientData = Request.Form["ClientData"];
                    // ClientData is a JSON array of two strings, the partner id and the contact as
                    // JSON. For example, ["12","{\"Id\":0,...}"] adds a contact to partner 12 and
                    // answers with its new id. Only the second element is HTML-decoded, and only
                    // after the array is parsed.
                    string[] data = JsonConvert.DeserializeObject<string[]>(sClientData);
                    int PartnerId = int.Parse(data[0]);
                    string content = HttpUtility.HtmlDecode(data[1]);
                    ContactInfo item = JsonConvert.DeserializeObject<ContactInfo>(content);

                    // The same Id rule as SavePartner: above 0 updates, otherwise AddContact
                    // supplies the id that is returned.
                    if (item.Id > 0)
                        CreateClient<BusinessPartnerProvider>().UpdateContact(SystemParams.CompanyID, PartnerId, item);
                    else
                        item.Id = CreateClient<BusinessPartnerProvider>().AddContact(SystemParams.CompanyID, PartnerId, item);

                    return item.Id;
                }
                else
                {
                    return "Failed";
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private string DeleteContact()
        {
            try
            {
                UserInfo u = GetCurrentUser();

                if (u != null)
                {
                    string sClientData = Request.Form["ClientData"];
                    string id = HttpUtility.HtmlDecode(sClientData);

                    // The contact is deleted by its own id alone; no partner id is sent.
                    CreateClient<BusinessPartnerProvider>().DeleteContact(SystemParams.CompanyID, Convert.ToInt32(id));
                    return "OK";
                }
                else
                {
                    return "Failed";
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Unlike the partner handlers, this queries UserManagement with the session id and null as
        /// the second argument. It is also the only handler here that logs its error with AddLog
        /// before returning the message.
        /// </summary>
        private object GetAllFollowers()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();

                if (session != null)
                {
                    return UserManagement.GetAllFollowers(session.SessionID, null);
                }
                else
                {
                    return new UserInfo[0];
                }
            }
            catch (Exception ex)
            {
                AddLog("ERROR", "CustomerRecordBasePage.GetAllFollowers", ex.Message, ex.ToString());
                return ex.Message;
            }
        }

        private object GetFollowers()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();

                if (session != null)
                {

                    string sClientData = Request.Form["ClientData"];

                    sClientData = HttpUtility.HtmlDecode(sClientData);

                    FollowerInfo[] items = CreateClient<BusinessPartnerProvider>().GetFollowers(SystemParams.CompanyID, int.Parse(sClientData));

                    // A null from the service becomes an empty array, so the client gets [] rather
                    // than null.
                    if (items == null || items.Length == 0)
                        return new FollowerInfo[0];
                    return items;
                }
                else
                {
                    return new FollowerInfo[0];
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private object AddFollowers()
        {
            try
            {
                UserInfo u = GetCurrentUser();

                if (u != null)
                {
                    string sClientData = Request.Form["ClientData"];
                    // ClientData is ["partnerId","<JSON array of followers>"]. For example,
                    // ["12","[{...},{...}]"] adds two followers to partner 12. An array with fewer
                    // than two elements makes data[1] throw, and the message is returned.
                    string[] data = JsonConvert.DeserializeObject<string[]>(sClientData);
                    int PartnerId = int.Parse(data[0]);

                    string content = HttpUtility.HtmlDecode(data[1]);
                    FollowerInfo[] items = JsonConvert.DeserializeObject<FollowerInfo[]>(content);

                    CreateClient<BusinessPartnerProvider>().AddFollowers(SystemParams.CompanyID, PartnerId, items);

                    return "OK";
                }
                else
                {
                    return "Failed";
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private string DeleteFollower()
        {
            try
            {
                UserInfo u = GetCurrentUser();

                if (u != null)
                {
                    string sClientData = Request.Form["ClientData"];
                    string id = HttpUtility.HtmlDecode(sClientData);

                    // The follower is removed by its own id, without a partner id.
                    CreateClient<BusinessPartnerProvider>().DeleteFollower(SystemParams.CompanyID, Convert.ToInt32(id));
                    return "OK";
                }
                else
                {
                    return "Failed";
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private object GetComments()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();

                if (session != null)
                {
                    string sClientData = Request.Form["ClientData"];
                    string data = HttpUtility.HtmlDecode(sClientData);

                    CommentInfo[] comments = CreateClient<BusinessPartnerProvider>().GetComments(SystemParams.CompanyID, Convert.ToInt32(data));


                    if (comments == null || comments.Length == 0)
                        return new CommentItem[0];

                    List<CommentItem> list = new List<CommentItem>();
                    foreach (var c in comments)
                    {
                        CommentItem client = new CommentItem();
                        // CommentItem adds a formatted date to the comment's fields, so each
                        // service comment is copied into one before serialization.
                        Helper.CloneProperty(client, c);
                        list.Add(client);
                    }

                    // Comments come out oldest first by SubmitLocalDate, whatever order the
                    // service returns them in.
                    return list.OrderBy(r => r.SubmitLocalDate).ToArray();
                }
                else
                {
                    return new CommentItem[0];
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private string SubmitComment()
        {
            try
            {
                UserInfo u = GetCurrentUser();

                if (u != null)
                {
                    string sClientData = Request.Form["ClientData"];
                    // Here the whole ClientData is HTML-decoded before parsing, unlike SaveContact
                    // and AddFollowers, which decode only the inner element. The expected shape is
                    // [partnerId, flag, comment text], such as ["12","true","Called back"].
                    string sData = HttpUtility.HtmlDecode(sClientData);
                    string[] data = JsonConvert.DeserializeObject<string[]>(sData);
                    int PartnerId = Convert.ToInt32(data[0]);

                    // Helper.IsTrue interprets data[1], and the result is passed as the request to
                    // update the next follow-up time.
                    bool UpdateNextFollowupTime = Helper.IsTrue(data[1]);

                    CreateClient<BusinessPartnerProvider>().SubmitComment(SystemParams.CompanyID, PartnerId, data[2], UpdateNextFollowupTime);
                    // Success is an empty string here rather than the "OK" that the other write
                    // handlers return, so callers must check for "".
                    return "";
                }
                else
                {
                    return "Failed";
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private object GetAssignedMachines()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();

                if (session != null)
                {

                    string sClientData = Request.Form["ClientData"];

                    string data = HttpUtility.HtmlDecode(sClientData);

                    MachineInfo[] machines = CreateClient<BusinessPartnerProvider>().GetAssignedMachines(SystemParams.CompanyID, Convert.ToInt32(data));

                    // Users whose type ranks below FIAdmin see only those assigned machines that
                    // are also in their own asset list. For example, assigned ids 5, 7 and 9 with
                    // user assets 5 and 9 leave 5 and 9.
                    if (session.User.UserType < Zenlanix.Fleet.Services.User.UserTypes.FIAdmin)
                    {
                        // The user's asset list is fetched with an empty string and 0 as the
                        // remaining arguments, and only its IDs are kept for the membership test.
                        var allmachines = CreateClient<AssetQueryClient>(SystemParams.CompanyID).GetAssetBasicInfoByUser(SystemParams.CompanyID, "", session.User.UID, 0);
                        var allassetids = allmachines.Select(a => a.ID).ToList();
                        machines = machines.Where(a => allassetids.Contains(a.Id)).ToArray();
                    }


                    // The anonymous projection limits what reaches the browser to these six
                    // fields, ordered by VIN.
                    return machines.OrderBy(m => m.VIN).Select(m => new { m.Id, m.Name, m.VIN, m.MakeName, m.ModelName, m.TypeName }).ToArray();
                }
                else
                {
                    return new BusinessPartnerInfo[0];
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private object AssignMachines()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {

                    string sClientData = Request.Form["ClientData"];
                    string sData = HttpUtility.HtmlDecode(sClientData);
                    // ClientData is ["partnerId","<JSON array of machine ids>"], and the inner
                    // array is parsed separately as long values, as in ["12","[3,4]"].
                    string[] data = JsonConvert.DeserializeObject<string[]>(sData);
                    int PartnerId = Convert.ToInt32(data[0]);
                    long[] MachineIds = JsonConvert.DeserializeObject<long[]>(data[1]);


                    // For users below FIAdmin, ids outside their asset list are dropped without
                    // notice. For example, ["12","[3,4]"] with only asset 3 visible assigns 3 and
                    // still answers "OK".
                    if (session.User.UserType < Zenlanix.Fleet.Services.User.UserTypes.FIAdmin)
                    {
                        var allmachines = CreateClient<AssetQueryClient>(SystemParams.CompanyID).GetAssetBasicInfoByUser(SystemParams.CompanyID, "", session.User.UID, 0);
                        var allassetids = allmachines.Select(a => a.ID).ToList();
                        MachineIds = MachineIds.Where(id => allassetids.Contains(id)).ToArray();
                    }
                    CreateClient<BusinessPartnerProvider>().AssignMachines(SystemParams.CompanyID, PartnerId, MachineIds);
                    return "OK";
                }
                else
                {
                    return "Failed";
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private object RemoveAssignedMachines()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();
                if (session != null)
                {

                    string sClientData = Request.Form["ClientData"];
                    string sData = HttpUtility.HtmlDecode(sClientData);
                    // This takes the same two-string shape as AssignMachines: the partner id, then
                    // a JSON array of machine ids.
                    string[] data = JsonConvert.DeserializeObject<string[]>(sData);
                    int PartnerId = Convert.ToInt32(data[0]);
                    long[] MachineIds = JsonConvert.DeserializeObject<long[]>(data[1]);


                    // The same visibility filter applies, so a user below FIAdmin cannot remove
                    // machines outside their asset list; those ids are skipped while "OK" is still
                    // returned.
                    if (session.User.UserType < Zenlanix.Fleet.Services.User.UserTypes.FIAdmin)
                    {
                        var allmachines = CreateClient<AssetQueryClient>(SystemParams.CompanyID).GetAssetBasicInfoByUser(SystemParams.CompanyID, "", session.User.UID, 0);
                        var allassetids = allmachines.Select(a => a.ID).ToList();
                        MachineIds = MachineIds.Where(id => allassetids.Contains(id)).ToArray();
                    }
                    CreateClient<BusinessPartnerProvider>().RemoveAssignedMachines(SystemParams.CompanyID, PartnerId, MachineIds);
                    return "OK";
                }
                else
                {
                    return "Failed";
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }


        private object GetSalespersons()
        {
            try
            {
                LoginSession session = GetCurrentLoginSession();

                if (session != null)
                {
                    string sClientData = Request.Form["ClientData"];
                    string data = HttpUtility.HtmlDecode(sClientData);

                    // The decoded ClientData goes unchanged to UserManagement as the third
                    // argument, after the session id and company id.
                    UserInfo[] users = UserManagement.GetSalespersons(session.SessionID, SystemParams.CompanyID, data);
                    // Salespersons without a FOB value are dropped, and the rest are ordered by
                    // FOB.
                    users = users.Where(m => !string.IsNullOrWhiteSpace(m.FOB)).OrderBy(m => m.FOB).ToArray();
                    return users;
                }
                else
                {
                    return new UserInfo[0];
                }

            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }



    /// <summary>
    /// Used only to shape comments for JSON. The get-only SubmitLocalDateStr is serialized with the
    /// inherited fields, so the browser gets a preformatted date next to the raw value.
    /// </summary>
    class CommentItem : CommentInfo
    {
        public string SubmitLocalDateStr
        {
            get
            {
                // Month, day and hour have no leading zeros, and tt adds the AM/PM designator. No
                // culture is passed, so the date separator and designator follow the current
                // thread culture.
                return this.SubmitLocalDate.ToString("M/d/yyyy h:mm:ss tt");
            }
        }
    }

}
