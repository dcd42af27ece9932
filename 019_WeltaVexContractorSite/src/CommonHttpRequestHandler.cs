/*
 * Answers the site's AJAX calls, which are posted as a JSON body of a numeric method id plus one
 * ClientData string. ProcessRequest() reads and deserializes the body. It replies 204 for an empty
 * or null body and 400 for invalid JSON, then hands the object to the private overload, which
 * picks a handler from the id. Each handler writes at most one JSON value and ends the response.
 * Most wrap their work in a try with an empty catch, so bad client data or a service error yields
 * an empty body rather than an error status. Handlers that need a user check LoginSession first
 * and otherwise write nothing or send 401. The static logo helpers pass straight through to
 * SystemParams.
 */
using Zenlanix.Fleet.Services;
using Zenlanix.Fleet.Services.User;
using FI.FIC;
using WeltaVex.Contractor.Users;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using UserTypes = Zenlanix.Fleet.Services.User.UserTypes;

namespace WeltaVex.Contractor.Site
{
    public class CommonHttpRequestHandler : Web.WeltaVexHttpHandlerBase
    {
        public static byte[] GetCompanyLOGO(string companyid)
        {
            // A blank company id falls back to a fixed built-in company id rather than the site's
            // own.
            if (string.IsNullOrWhiteSpace(companyid))
            {
                return SystemParams.GetCompanyLOGO("Foresight");
            }
            return SystemParams.GetCompanyLOGO(companyid);
        }
        public static byte[] GetForesightLOGOInMainStyle()
        {
            return SystemParams.GetForesightLOGOInMainStyle();
        }
        public static byte[] GetCompanyLocationLOGO(string companyid)
        {
            return SystemParams.GetCompanyLocationLOGO(companyid);
        }
        public static byte[] GetLocationLOGO(string companyid)
        {
            return SystemParams.GetCompanyLocationLOGO(companyid);
        }
        public static byte[] GetCustomerLocationLOGO(int locationid)
        {
            // The provider is created for the site's own CompanyID, and the same id is passed to
            // the lookup.
            var provider = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.Customer.CustomerProvider>(SystemParams.CompanyID);
            return provider.GetLocationLOGO(SystemParams.CompanyID, locationid, true);
        }


        public CommonHttpRequestHandler(HttpContext context) : base(context)
        {
        }

        public override void ProcessRequest()
        {
            // The whole request body is read as text before anything is parsed, so handlers never
            // read the input stream themselves.
            var str = ReadTextFromStream(Context.Request.InputStream);

            if (string.IsNullOrWhiteSpace(str))
            {
                Context.Response.StatusCode = 204;
                Context.Response.Write(JsonConvert.SerializeObject(null));
                Context.Response.End();
                return;
            }

            CommonRequestObject req = null;

            try
            {
                req = JsonConvert.DeserializeObject<CommonRequestObject>(str);
            }
            catch
            {
                Context.Response.StatusCode = 400;
                Context.Response.Write(JsonConvert.SerializeObject(null));
                Context.Response.End();
                return;
            }

            // Deserializing the literal "null" gives a null object without throwing, so it is
            // treated like an empty body.
            if (req == null)
            {
                Context.Response.StatusCode = 204;
                Context.Response.Write(JsonConvert.SerializeObject(null));
                Context.Response.End();
                return;
            }

            ProcessRequest(req);
        }

        private void ProcessRequest(CommonRequestObject req)
        {
            // Method is MethodID cast to the enum, so any integer gets here. Ids that match no
            // case fall to default and get 204.
            switch (req.Method)
            {
                case CommonRequestMethods.IamAlive:
                    IamAlive();
                    break;
                case CommonRequestMethods.GetAppModules:
                    GetAppModules();
                    break;
                case CommonRequestMethods.GetCurrentLoginName:
                    GetCurrentLoginName();
                    break;
                case CommonRequestMethods.AddLog:
                    AddLog(req.ClientData);
                    break;
                case CommonRequestMethods.GetLanguageResVersion:
                    GetLanguageResVersion(req.ClientData);
                    break;
                case CommonRequestMethods.GetGridLayout:
                    GetGridLayout(req.ClientData);
                    break;
                case CommonRequestMethods.SetGridLayout:
                    SetGridLayout(req.ClientData);
                    break;
                case CommonRequestMethods.DeleteGridLayout:
                    DeleteGridLayout(req.ClientData);
                    break;
                case CommonRequestMethods.GetUserMessages:
                    GetUserMessages(req.ClientData);
                    break;
                case CommonRequestMethods.ReadUserMessages:
                    ReadUserMessages(req.ClientData);
                    break;
                case CommonRequestMethods.DeleteUserMessages:
                    DeleteUserMessages(req.ClientData);
                    break;
                case CommonRequestMethods.GetUnreadCount:
                    GetUnreadCount(req.ClientData);
                    break;
                case CommonRequestMethods.GetCurrentDate:
                    GetCurrentDate();
                    break;
                case CommonRequestMethods.GetGridLayouts:
                    GetGridLayouts(req.ClientData);
                    break;
                default:
                    Context.Response.StatusCode = 204;
                    Context.Response.Write(JsonConvert.SerializeObject(null));
                    Context.Response.End();
                    break;
            }
        }

        private void IamAlive()
        {
            // This is a session heartbeat: 401 tells the client its login is gone, and "OK" with
            // 200 tells it the session is still valid.
            if (LoginSession == null)
            {
                Context.Response.Write(JsonConvert.SerializeObject(null));
                Context.Response.StatusCode = 401;
            }
            else
            {
                Context.Response.Write("\"OK\"");
                Context.Response.StatusCode = 200;
            }
            Context.Response.End();
        }

        private void GetCurrentDate()
        {
            string datetime = string.Empty;
            if (LoginSession!= null)
            {
                // The time is converted from UTC into the user's time zone through SystemParams.
                // It is formatted as month/day/four-digit year with a 12-hour clock and AM/PM.
                // Without a session the reply is a JSON empty string.
                datetime = SystemParams.ConvertToUserTimeFromUtc(LoginSession.User, DateTime.UtcNow).ToString("M/d/yyyy h:mm tt");
            }
            
            Context.Response.Write(JsonConvert.SerializeObject(datetime));
            Context.Response.End();
        }

        private void GetAppModules()
        {
            if (LoginSession == null)
            {
                Context.Response.StatusCode = 401;
                Context.Response.Write(JsonConvert.SerializeObject(null));
                Context.Response.End();
                return;
            }

            // Modules are filtered by the user's UID. The list is serialized as-is for the client
            // to build its menu.
            var modules = Acl.GetAvailableAppModuleInfos(LoginSession.User.UID);
            var res = JsonConvert.SerializeObject(modules);
            Context.Response.Write(res);
            Context.Response.End();
        }

        private void GetCurrentLoginName()
        {
            // Anonymous callers get a JSON empty string rather than an error.
            var res = LoginSession == null ? string.Empty : LoginSession.User.Name;
            Context.Response.Write(JsonConvert.SerializeObject(res));
            Context.Response.End();
        }

        private void AddLog(string clientdata)
        {
            // The status is set to 200 up front, so even a failed log write looks successful; only
            // the missing "OK" text shows the failure.
            Context.Response.StatusCode = 200;
            try
            {
                var username = "";
                if (LoginSession != null)
                {
                    username = LoginSession.SessionID;
                    if (LoginSession.User != null)
                        username = username + "/" + LoginSession.User.ID;
                }
                // ClientData needs at least four 'ª'-separated parts, passed in order to
                // WriteLog_Ext. Fewer parts throw, the catch swallows it, and no "OK" is written.
                var data = clientdata.Split('ª');
                SystemParams.WriteLog_Ext(data[0], data[1], data[2], data[3], username);
                Context.Response.Write("\"OK\"");
            }
            catch
            {
            }
            Context.Response.End();
        }

        private void GetLanguageResVersion(string clientdata)
        {
            try
            {
                // The value is a culture name such as "en-us", which maps to Languages/en-us.json
                // under the application root.
                if (string.IsNullOrEmpty(clientdata)) clientdata = "en-us";

                var file = clientdata + ".json";
                var folder = Path.GetFullPath(Path.Combine(HttpContext.Current.Request.PhysicalApplicationPath, "Languages"));
                var path = Path.GetFullPath(Path.Combine(folder, file));
                // Both paths are made absolute first. The file is only read if its path still lies
                // inside the Languages folder, so input like "../web" resolves outside it and gets
                // an empty reply.
                var prefix = folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                if (path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    // The version is the file's last-write time in UTC ticks. The client can
                    // compare this number to decide whether to reload the language file.
                    var ver = File.GetLastWriteTimeUtc(path).Ticks;

                    var str = JsonConvert.SerializeObject(ver);
                    Context.Response.Write(str);
                }
            }
            catch
            {
            }
            Context.Response.End();
        }

        private void GetGridLayout(string clientdata)
        {
            try
            {
                var menu = clientdata;
                // ClientData is the grid's menu key. Layouts are looked up per company, per user
                // UID and per key.
                if (!string.IsNullOrEmpty(menu) && LoginSession != null)
                {
                    var provider = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.User.UserProfileProvider>(LoginSession.SessionID);
                    var layout = provider.GetGridLayout(SystemParams.CompanyID, LoginSession.User.UID, menu);
                    Context.Response.Write(JsonConvert.SerializeObject(layout));
                }
            }
            catch
            {
            }
            Context.Response.End();
        }
        private void GetGridLayouts(string clientdata)
        {
            try
            {
                var menu = clientdata;
                if (!string.IsNullOrEmpty(menu) && LoginSession != null)
                {
                    var provider = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.User.UserProfileProvider>(LoginSession.SessionID);
                    var layouts = provider.GetGridLayouts(SystemParams.CompanyID, LoginSession.User.UID, menu);
                    Context.Response.Write(JsonConvert.SerializeObject(layouts));
                }
            }
            catch
            {
            }
            Context.Response.End();
        }

        private void SetGridLayout(string clientdata)
        {
            try
            {
                if (LoginSession != null)
                {
                    // ClientData is a JSON array of strings. Element 0 is the layout object as
                    // JSON, and element 1 is "1" to save the layout as global.
                    var arr = JsonConvert.DeserializeObject<string[]>(clientdata);
                    var layout = JsonConvert.DeserializeObject<UserGridLayoutInfo>(arr[0]);
                    // Only users whose type ranks at Admin or higher may save a public layout.
                    // Anyone else gets "-1" and nothing is stored.
                    if ( layout.IsPublic && LoginSession.User.UserType < UserTypes.Admin )
                    {
                        Context.Response.Write("\"-1\"");
                        Context.Response.End();
                        return;
                    }
                    // The owner is always taken from the session, whatever UserIID the client
                    // sent.
                    layout.UserIID = LoginSession.User.UID;
                    var isGlobal = arr[1] == "1";
                    var provider = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.User.UserProfileProvider>(LoginSession.SessionID);
                    var result = provider.SetGridLayout(SystemParams.CompanyID, layout, isGlobal);
                    Context.Response.Write(JsonConvert.SerializeObject(result));
                }
            }
            catch
            {
            }
            Context.Response.End();
        }

        private void DeleteGridLayout(string clientdata)
        {
            try
            {
                var iid = clientdata;
                if (!string.IsNullOrEmpty(iid) && LoginSession != null)
                {
                    var provider = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.User.UserProfileProvider>(LoginSession.SessionID);
                    // ClientData must be the layout's integer id. A non-numeric value throws in
                    // int.Parse, the catch swallows it, and no "OK" is written.
                    provider.DeleteGridLayout(SystemParams.CompanyID, int.Parse(iid));
                    Context.Response.Write("\"OK\"");
                }
            }
            catch
            {
            }
            Context.Response.End();
        }

        private void GetUserMessages(string clientdata)
        {
            try
            {

                int latestMinutes = 0;
                int.TryParse(clientdata, out latestMinutes);
                // ClientData is a whole number of minutes passed to GetMessages as the time
                // window. Non-numeric text or a missing session writes nothing.
                if (int.TryParse(clientdata, out latestMinutes) && LoginSession != null)
                {
                    var provider = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.MessageProvider>(LoginSession.SessionID);
                    var messages = provider.GetMessages(SystemParams.CompanyID, latestMinutes);
                    var messageClient = new List<MessageInfoClient>();
                    // Each message is handed with a new MessageInfoClient to Helper.CloneProperty.
                    // The JSON therefore carries MessageInfoClient's extra CreatedTimeStr.
                    foreach (var item in messages)
                    {
                        var item2 = new MessageInfoClient();
                        Helper.CloneProperty(item2, item);
                        messageClient.Add(item2);
                    }
                    var result = JsonConvert.SerializeObject(messageClient);
                    Context.Response.Write(result);
                }
            }
            catch
            {
            }
            Context.Response.End();
        }
        private void ReadUserMessages(string clientdata)
        {
            try
            {
                // ClientData is a JSON array of message ids such as [12,15]. An empty array writes
                // nothing. Invalid JSON is swallowed by the catch.
                var msgids = JsonConvert.DeserializeObject<long[]>(clientdata);
                if (msgids.Length > 0 && LoginSession != null)
                {
                    var provider = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.MessageProvider>(LoginSession.SessionID);
                    provider.MarkReaded(SystemParams.CompanyID, msgids);
                    Context.Response.Write("\"OK\"");
                }
            }
            catch
            {
            }
            Context.Response.End();
        }
        private void DeleteUserMessages(string clientdata)
        {
            try
            {
                // Same id-array format as ReadUserMessages. Here the ids are deleted rather than
                // marked as read.
                var msgids = JsonConvert.DeserializeObject<long[]>(clientdata);
                if (msgids.Length > 0 && LoginSession != null)
                {
                    var provider = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.MessageProvider>(LoginSession.SessionID);
                    provider.DeleteMessage(SystemParams.CompanyID, msgids);
                    Context.Response.Write("\"OK\"");
                }
            }
            catch
            {
            }
            Context.Response.End();
        }
        private void GetUnreadCount(string clientdata)
        {
            try
            {
                // The count comes from the message service for the site's company. The session's
                // id is passed when the provider is created.
                if (LoginSession != null)
                {
                    var provider = FleetServiceClientHelper.CreateClient<Zenlanix.Fleet.Services.MessageProvider>(LoginSession.SessionID);
                    var result = provider.GetNewMessageNumber(SystemParams.CompanyID);
                    Context.Response.Write(JsonConvert.SerializeObject(result));
                }
            }
            catch
            {
            }
            Context.Response.End();
        }
    }

    /// <summary>
    /// Shape of the posted JSON body. MethodID is cast unchecked to CommonRequestMethods, so an
    /// unknown id yields an enum value that no case matches.
    /// </summary>
    sealed class CommonRequestObject
    {
        public int MethodID { get; set; }
        public string ClientData { get; set; }

        public CommonRequestMethods Method
        {
            get { return (CommonRequestMethods)MethodID; }
        }
    }
    public class MessageInfoClient : Zenlanix.Fleet.Services.MessageInfo
    {
        public string CreatedTimeStr
        {
            get
            {
                // Times earlier than the cutoff, such as an unset DateTime.MinValue, become an
                // empty string. Others are formatted in the server's current culture.
                return base.CreatedTime < new DateTime(2000, 1, 1) ? "" : base.CreatedTime.ToString();
            }
        }
    }
}
