/*
 * Handles a change-password request for the logged-in user and always answers with a JSON string.
 * ProcessRequest routes on the MethodName parameter. ChangePassword checks the login session,
 * splits ClientData into the old and new password, and passes both to the user service with that
 * session's id. Each path ends the response itself.
 */
using Zenlanix.Fleet.Services.User;
using WeltaVex.Contractor;
using WeltaVex.Contractor.Users;
using Newtonsoft.Json;
using System;
using System.Web;

namespace WeltaVex.Contractor.Site
{
    public class ChangePasswordBasePage : ContractorBasePage
    {
        protected string UserID;
        protected void ProcessRequest()
        {
            string methodName = Request.Params["MethodName"];
            // The method name is upper-cased, so "changePassword" also matches. A missing name or
            // any other value writes nothing.
            switch(methodName?.ToUpper())
            {
                case "CHANGEPASSWORD":
                    ChangePassword();
                    break;
            }
        }

        private void ChangePassword()
        {
            var loginSession = GetCurrentLoginSession();

            if (loginSession == null)
            {
                Response.Write("\"Please login.\"");
                Response.End();
                return;
            }

            // ClientData must hold at least two 'ª'-separated parts: the HTML-encoded old
            // password, then the new one.
            var data = Request.Form["ClientData"].Split('ª');
            var oldpassword = HttpUtility.HtmlDecode(data[0]);
            var newpassword = HttpUtility.HtmlDecode(data[1]);

            try
            {
                var client = CreateClient<Zenlanix.Fleet.Services.User.UserQueryClient>();
                client.SessionID = loginSession.SessionID;
                client.ClientHost = Request.UserHostName;
                client.ChangePassword(loginSession.User.UID, oldpassword, newpassword, loginSession.SessionID);
                // A JSON empty string means success. Any service exception is sent back as its
                // message, serialized as a JSON string.
                Response.Write("\"\"");
            }
            catch (Exception ex)
            {
                Response.Write(JsonConvert.SerializeObject(ex.Message));
            }

            Response.End();
        }
    }
}
