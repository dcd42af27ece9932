/*
 * Serves as a base Web Forms page that authenticates and authorizes each request during Load
 * before the derived page runs. The handler reads the login context, sends anonymous users to the
 * login page, ends the response when the context has no user, and then loads the user record and
 * language ID into protected fields. A subclass supplies its permission key through GetPageText.
 * Keys starting with "Host#" or "FRS#" skip the permission check, and any other key must pass
 * ManagementTreeManager. The message helpers read LgId, so they depend on Load having run first.
 */
using System;
using System.Web.UI;
using FI.FIC.Contracts.DataObjects.BaseObject;

namespace FI.FIC.Models.Management
{
    public class FIManagementBasePage : Page
    {
        /// <summary>
        /// LgId, session and userItem stay null until the Load handler fills them.
        /// </summary>
        protected string LgId;
        protected LoginContext session;
        protected UserItem userItem;
        public virtual string GetPageText()
        {
            return "";
        }
        public FIManagementBasePage()
        {
            // Hooking Load in the constructor runs these checks for every derived page before its
            // own Load handlers attached later.
            this.Load += new EventHandler(FIManagementBasePage_Load);
        }

        private void FIManagementBasePage_Load(object sender, EventArgs e)
        {
            //获取用户信息
            session = FICHostEnvironment.GetCurrentLoginContext(this.Context);
            //用户未登录时，重定向到登陆页面
            if (session == null)
            {
                // Response.Redirect with a single argument ends the response by default, and the
                // return below stops any further checks.
                Response.Redirect(this.ResolveUrl("~/login.aspx"));
                return;
            }

            if (session.User == null)
            {
                // The session ID is passed in as the alert text shown before the browser is sent
                // to the login page.
                AlertMessageRedirectLogin(session.SessionID);
                Response.End();
                return;
            }
            string iid = session.User.IID;
            userItem = UserManager.GetUser(iid);
           
            LgId = session.LanguageID;

            //根据不同的组件类型判断权限
            string BaseTextPage = GetPageText();
            // An empty branch means pages with these prefixes pass without any check here.
            if (BaseTextPage != null && (BaseTextPage.StartsWith("Host#") || BaseTextPage.StartsWith("FRS#")))//frs的报表权限是动态配置的，不再通过基表判断,框架功能的权限不走基表
            {
                
            }
            else
            {
                // When the user lacks the right for this key, a localized error is written and the
                // response ends, so the page never renders.
                if (!ManagementTreeManager.UserHasTextPagePower(iid, BaseTextPage))
                {
                    Response.Write(ResManager.GetLanguage(LgId, "ERROR_VALRITRA_FIC_BLC_BLWORKSPACE_A0034"));
                    Response.End();
                }
            }
        }
        private void AlertMessageRedirectLogin(string Message)
        {
            Response.Write("<script>alert('" + Message.Replace("'", "''") + "');this.location='" + this.ResolveUrl("~/login.aspx") + "';</script>");
        }
        protected string GetLanguage(string key)
        {
            return ResManager.GetLanguage(LgId,key);
        }
        protected void showMessageByKey(string key)
        {
            string msg = GetLanguage(key);
            showMessage(msg);
        }
        protected void showMessage(string msg)
        {
            string str = "<script type='text/javascript'>$(document).ready(function(){$alertdialog.showError(DEFAULT_LANG.FICManagement, \"" + msg + "\",undefined,'info');} );</script>";
            // RegisterStartupScript keeps only the first script for a given type and key, so a
            // second call in the same request does not add another message.
            ClientScript.RegisterStartupScript(this.GetType(), "msgbox", str);
        }

        protected bool IsHostAdmin(string iid)
        {
            FICUserInfo info = FICHostEnvironment.GetUserByIID(iid);
            // Returns true only when the user is found and its type is host administrator.
            if (info != null && info.UserType == FI.FIC.Contracts.DataObjects.Enumeration.FICUserTypes.UserType_HostAdmin)
                return true;
            else
                return false;
        }
    }
}
