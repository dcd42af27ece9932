/*
 * Answers the credential page's script calls: ProcessRequest picks a handler by method name, and
 * each handler reads its input from the "ClientData" form field. Each handler calls the
 * CredentialProvider or JDAPICredentialProvider service for SystemParams.CompanyID and writes the
 * result to the response as JSON. Lists become JSON arrays, auth and organization links become
 * JSON strings, and updates or deletes answer with the JSON string "OK" or, in the two update
 * handlers, the exception message. Entry is limited to users whose type is at least Administrator.
 * The nested classes shape what is sent, and some add dates already converted to the user's time
 * zone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Zenlanix.Fleet.Services.Credentials;
using Newtonsoft.Json;
using Zenlanix.Fleet.Services.Credentials.JDAPI;
using WeltaVex.Contractor.Users;
using Zenlanix.Service.Credential.Common;
using Zenlanix.Service.Credential.JDAPI;

namespace WeltaVex.Contractor.Site.Credentials
{
    public class CredentialEntryBasePage : ContractorBasePage
    {
        public class CredentialObj
        {
            public string ID { get; set; }
            public string CredentialType { get; set; }
            public string Manufacture { get; set; }
            public string UrlKey { get; set; }
            public string UserName { get; set; }
            public string Password { get; set; }
            public bool Enabled { get; set; }
            public string OrgnizationID { get; set; }
            public string Notes { get; set; }
        }

        public class AEMPSourceItem
        {
            public string ManufactureID { get; set; }
            public string ManufactureName { get; set; }
            public string FleetUrl { get; set; }
            public string AutoServiceClass { get; set; }
        }

        public class JDCredentialObj
        {
            public string ID { get; set; }
            public string UserName { get; set; }
            public string ConsumerKey { get; set; }
            public string AuthorityUrl { get; set; }
            public DateTime ExpirationDateUtc { get; set; }
            /// <summary>
            /// DateTime.MinValue is treated as "no date", so the client gets an empty string
            /// instead of a formatted minimum date.
            /// </summary>
            public string ExpirationDateUtcStr => ExpirationDateUtc == DateTime.MinValue ? "" : ExpirationDateUtc.ToShortDateString();
        }

        public class JDNotifySubItem
        {
            public string ID { get; set; }
            public string UserName { get; set; }
            public string DisplayName { get; set; }
            public DateTime ExpireDate { get; set; }
            public string ExpireDateStr => ExpireDate == DateTime.MinValue ? "" : ExpireDate.ToShortDateString();
        }

        /// <summary>
        /// A token item plus its request time converted from RequestTimeUtc to the viewing user's
        /// local time by the token list handlers.
        /// </summary>
        public class AuthTokenInfo : AuthTokenItem
        {
            public DateTime RequestTime { get; set; }

            /// <summary>
            /// Formats with the full date and time, unlike the short-date strings above; MinValue
            /// still gives an empty string.
            /// </summary>
            public string RequestTimeStr => RequestTime == DateTime.MinValue ? "" : RequestTime.ToString();
        }

        /// <summary>
        /// A subscription plus CreateTime, filled from CreateTimeUtc converted to the viewing
        /// user's local time.
        /// </summary>
        public class SubscriptionInfo : SubscriptionItem
        {
            public DateTime CreateTime { get; set; }

            public string CreateTimeStr => CreateTime == DateTime.MinValue ? "" : CreateTime.ToString();
        }

        const string AEMP = "AEMPFLEET";
        const string JDAPI = "JDAPI";

        /// <summary>
        /// Matches the names with nameof, so renaming a handler changes the name the client must
        /// send. An unknown name runs no handler and ends with an empty body. Handlers that call
        /// Response.End themselves stop the request there; the others rely on the Response.End at
        /// the bottom.
        /// </summary>
        protected void ProcessRequest(string methodName)
        {
            switch (methodName)
            {
                case nameof(GetAPIDictionaries):
                    GetAPIDictionaries();
                    break;
                case nameof(GetAEMPCredentials):
                    GetAEMPCredentials();
                    break;
                case nameof(UpdateAEMPCredential):
                    UpdateAEMPCredential();
                    break;
                case nameof(DeleteAEMPCredential):
                    DeleteAEMPCredential();
                    break;
                case nameof(GetJDLinkTokenItems):
                    GetJDLinkTokenItems();
                    break;
                case nameof(CreateJDLinkAuthUrl):
                    CreateJDLinkAuthUrl();
                    break;
                case nameof(DeleteToken):
                    DeleteToken();
                    break;
                case nameof(GetMyJDAPITokenItems):
                    GetMyJDAPITokenItems();
                    break;
                case nameof(CreateMyJDAPIAuthUrl):
                    CreateMyJDAPIAuthUrl();
                    break;
                case nameof(GetNotificationSubscriptions):
                    GetNotificationSubscriptions();
                    break;
                case nameof(CreateJDSubPubAuthUrl):
                    CreateJDSubPubAuthUrl();
                    break;
                case nameof(DeleteNotificationSubscription):
                    DeleteNotificationSubscription();
                    break;
                case nameof(GetAPICredentialDefs):
                    GetAPICredentialDefs();
                    break;
                case nameof(UpdateApiCredentialDefs):
                    UpdateApiCredentialDefs();
                    break;
                case nameof(DeleteApiCredential):
                    DeleteApiCredential();
                    break;
                case nameof(GetOrganizations):
                    GetOrganizations();
                    break;
                case nameof(GetJDOrganizationUrl):
                    GetJDOrganizationUrl();
                    break;
            }

            Response.End();
        }

        /// <summary>
        /// The base check runs first; after it, the session and its user must exist and the stored
        /// user, looked up by UID, must have a UserType ranked at or above Administrator. Any null
        /// along the way refuses entry.
        /// </summary>
        protected override bool AllowCurrentLoginSessionEnter(Zenlanix.Fleet.Services.User.LoginSession loginsession)
        {
            bool r = base.AllowCurrentLoginSessionEnter(loginsession);
            if (!r)
                return false;

            var session = GetCurrentLoginSession();
            if (session == null || session.User == null)
                return false;

            var user = UserManagement.GetUserByIID(session.User.UID);

            if (user == null || user.UserType < UserTypes.Administrator)
                return false;

            return true;
        }

        void GetAEMPCredentials()
        {
            var client = FleetServiceClientHelper.CreateClient<CredentialProvider>();
            var items = client.GetAEMPCredentials(SystemParams.CompanyID);
            // A null service result becomes an empty array, so the client always gets a JSON array
            // ("[]" when there are none), sorted by UserName.
            items = items?.OrderBy(c => c.UserName).ToArray() ?? new AEMPInfo[0];
            var resp = JsonConvert.SerializeObject(items);
            Response.Write(resp);
            Response.End();
        }

        void UpdateAEMPCredential()
        {
            var obj = Request.Form["ClientData"];
            // The posted JSON is HTML-decoded before parsing, so entity-escaped quotes such as
            // &quot; become real quotes.
            obj = HttpUtility.HtmlDecode(obj);

            var item = JsonConvert.DeserializeObject<AEMPInfo>(obj);
            try
            {
                // An item without an ID is given a new GUID, so the same update call both adds new
                // credentials and saves existing ones.
                if (string.IsNullOrEmpty(item.ID))
                    item.ID = Guid.NewGuid().ToString();
                var client = FleetServiceClientHelper.CreateClient<CredentialProvider>();
                client.UpdateAEMPCredential(SystemParams.CompanyID, item);
            }
            catch (Exception exp)
            {
                // The error goes back as a JSON string, which the client can tell apart from the
                // "OK" string.
                Response.Write(JsonConvert.SerializeObject(exp.Message));
                return;
            }

            Response.Write("\"OK\"");
        }

        void DeleteAEMPCredential()
        {
            string id = Request.Form["ClientData"];
            // Only GUID-shaped IDs reach the service; anything else, including a missing field,
            // throws ArgumentException and writes no "OK".
            if (!Guid.TryParse(id, out _))
            {
                throw new ArgumentException("Credential IID is not valid.");
            }

            var client = FleetServiceClientHelper.CreateClient<CredentialProvider>();
            client.DeleteAEMPCredential(SystemParams.CompanyID, id);
            Response.Write("\"OK\"");
        }

        void GetJDLinkTokenItems()
        {
            var user = GetCurrentLoginSession().User;
            var client = FleetServiceClientHelper.CreateClient<JDAPICredentialProvider>();
            var items = client.GetJDLinkTokenItems(SystemParams.CompanyID);
            var uitems = new List<AuthTokenInfo>();
            // Each token is copied property by property into an AuthTokenInfo so the added local
            // RequestTime travels with the copied fields; no tokens gives "[]".
            if (items != null && items.Length > 0)
            {
                foreach (var item in items)
                {
                    var ui = new AuthTokenInfo();
                    Helper.CloneProperty(ui, item);
                    ui.RequestTime = SystemParams.ConvertToUserTimeFromUtc(user, item.RequestTimeUtc);
                    uitems.Add(ui);
                }
            }

            var resp = JsonConvert.SerializeObject(uitems);
            Response.Write(resp);
            Response.End();
        }

        void CreateJDLinkAuthUrl()
        {
            string p = Request.Url.AbsoluteUri;
            // Keeps everything before the last '/', so a request to .../app/Entry.aspx gives
            // .../app and the redirect becomes .../app/Credentials.aspx?isjdlink=true.
            string d = p.Substring(0, p.LastIndexOf('/'));
            string redirectUri = d + "/Credentials.aspx?isjdlink=true";
            var client = FleetServiceClientHelper.CreateClient<JDAPICredentialProvider>();
            var uri = client.CreateJDLinkAuthUrl(SystemParams.CompanyID, redirectUri);
            var resp = JsonConvert.SerializeObject(uri);
            Response.Write(resp);
            Response.End();
        }

        void DeleteToken()
        {
            string id = Request.Form["ClientData"];
            var client = FleetServiceClientHelper.CreateClient<JDAPICredentialProvider>();
            // The current user's IID is passed along with the token ID; the last argument is
            // always an empty string here.
            client.DeleteToken(SystemParams.CompanyID, id, GetCurrentUser().IID, string.Empty);
            Response.Write("\"OK\"");
        }

        void GetMyJDAPITokenItems()
        {
            var user = GetCurrentLoginSession().User;
            var client = FleetServiceClientHelper.CreateClient<JDAPICredentialProvider>();
            var items = client.GetMyJDAPITokenItems(SystemParams.CompanyID);
            var uitems = new List<AuthTokenInfo>();
            if (items != null && items.Length > 0)
            {
                foreach (var item in items)
                {
                    var ui = new AuthTokenInfo();
                    Helper.CloneProperty(ui, item);
                    // Same conversion as the JD Link list, but over the MyJDAPI tokens.
                    ui.RequestTime = SystemParams.ConvertToUserTimeFromUtc(user, item.RequestTimeUtc);
                    uitems.Add(ui);
                }
            }

            var resp = JsonConvert.SerializeObject(uitems);
            Response.Write(resp);
            Response.End();
        }

        void CreateMyJDAPIAuthUrl()
        {
            string p = Request.Url.AbsoluteUri;
            string d = p.Substring(0, p.LastIndexOf('/'));
            // The ismyjd flag, unlike isjdlink and isjdsub, marks the callback as coming from the
            // MyJDAPI sign-in.
            string redirectUri = d + "/Credentials.aspx?ismyjd=true";
            var client = FleetServiceClientHelper.CreateClient<JDAPICredentialProvider>();
            var uri = client.CreateMyJDAPIAuthUrl(SystemParams.CompanyID, redirectUri);
            var resp = JsonConvert.SerializeObject(uri);
            Response.Write(resp);
            Response.End();
        }

        void GetNotificationSubscriptions()
        {
            var user = GetCurrentLoginSession().User;
            var client = FleetServiceClientHelper.CreateClient<JDAPICredentialProvider>();
            var items = client.GetNotificationSubscriptions(SystemParams.CompanyID);
            var uitems = new List<SubscriptionInfo>();
            if (items != null && items.Length > 0)
            {
                foreach (var item in items)
                {
                    var ui = new SubscriptionInfo();
                    Helper.CloneProperty(ui, item);
                    // CreateTimeUtc is shifted into the current user's time zone for display; no
                    // subscriptions gives "[]".
                    ui.CreateTime = SystemParams.ConvertToUserTimeFromUtc(user, item.CreateTimeUtc);
                    uitems.Add(ui);
                }
            }
            var resp = JsonConvert.SerializeObject(uitems);
            Response.Write(resp);
            Response.End();
        }

        void CreateJDSubPubAuthUrl()
        {
            // The posted value is handed to the service as the credential for the subscription's
            // authorization link.
            string creditial = Request.Form["ClientData"];
            string p = Request.Url.AbsoluteUri;
            string d = p.Substring(0, p.LastIndexOf('/'));
            string redirectUri = d + "/Credentials.aspx?isjdsub=true";
            var client = FleetServiceClientHelper.CreateClient<JDAPICredentialProvider>();
            var uri = client.CreateJDSubPubAuthUrl(SystemParams.CompanyID, redirectUri, creditial);
            var resp = JsonConvert.SerializeObject(uri);
            Response.Write(resp);
            Response.End();
        }

        void DeleteNotificationSubscription()
        {
            string id = Request.Form["ClientData"];
            var client = FleetServiceClientHelper.CreateClient<JDAPICredentialProvider>();
            client.DeleteNotificationSubscription(SystemParams.CompanyID, id);
            Response.Write("\"OK\"");
        }

        void GetAPIDictionaries()
        {
            var client = FleetServiceClientHelper.CreateClient<CredentialProvider>();
            var dicList = client.GetAPIDictionaries(SystemParams.CompanyID);
            // Only dictionaries with IsEnabled set are sent to the client.
            dicList = dicList.Where(m => m.IsEnabled).ToArray();
            var resp = JsonConvert.SerializeObject(dicList);
            Response.Write(resp);
            Response.End();
        }

        void GetAPICredentialDefs()
        {
            var client = FleetServiceClientHelper.CreateClient<CredentialProvider>();
            var items = client.GetAPICredentialDefs(SystemParams.CompanyID);
            var resp = JsonConvert.SerializeObject(items);
            Response.Write(resp);
            Response.End();
        }

        void UpdateApiCredentialDefs()
        {
            var obj = Request.Form["ClientData"];
            obj = HttpUtility.HtmlDecode(obj);

            // Deserialized as APICredentialDef after the same HTML decoding used for AEMP items;
            // the current user's IID goes with the update.
            var def = JsonConvert.DeserializeObject<APICredentialDef>(obj);
            try
            {
                var client = FleetServiceClientHelper.CreateClient<CredentialProvider>();
                client.UpdateApiCredentialDefs(SystemParams.CompanyID, def, GetCurrentUser().IID);
            }
            catch (Exception exp)
            {
                Response.Write(JsonConvert.SerializeObject(exp.Message));
                return;
            }

            Response.Write("\"OK\"");
        }

        void DeleteApiCredential()
        {
            var id = Request.Form["ClientData"];
            var client = FleetServiceClientHelper.CreateClient<CredentialProvider>();
            // Convert.ToInt32 gives 0 for a missing field and throws FormatException for
            // non-numeric text.
            client.DeleteApiCredential(SystemParams.CompanyID, Convert.ToInt32(id), GetCurrentUser().IID);
            Response.Write("\"OK\"");
        }

        void GetOrganizations()
        {
            var id = Request.Form["ClientData"];
            var client = FleetServiceClientHelper.CreateClient<JDAPICredentialProvider>();
            var orgs = client.GetOrganizations(SystemParams.CompanyID, id);
            // A null result becomes an empty array, so the client always receives a JSON array.
            orgs = orgs ?? new JDOrganizationInfo[0];
            var resp = JsonConvert.SerializeObject(orgs);
            Response.Write(resp);
            Response.End();
        }

        void GetJDOrganizationUrl()
        {
            // The posted value is the organization ID, and the service returns the link that is
            // written back as a JSON string.
            var orgId = Request.Form["ClientData"];
            var client = FleetServiceClientHelper.CreateClient<JDAPICredentialProvider>();
            var url = client.GetJDOrganizationUrl(SystemParams.CompanyID, orgId);
            var resp = JsonConvert.SerializeObject(url);
            Response.Write(resp);
            Response.End();
        }
    }
}
