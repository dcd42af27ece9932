/*
 * Base page for the reporting web pages. On Load it resolves the login context, redirects to the
 * login page when there is none, and fills the session, userItem and LgId fields that the
 * language, style and message helpers read. Derived pages also get helpers to escape text for
 * inline script, format numbers for display and for Excel, and read nullable database values.
 * Further helpers register alert scripts and stream a DataTable to the browser as an .xlsx
 * download.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web.UI;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.FrsCalculator;
using System.Web;
using System.IO;
using FI.FIC.Models.FRPT.Export;

namespace FI.FIC
{
    public class FrsPage : System.Web.UI.Page
    {

        /// <summary>
        /// Language ID of the logged-in session, set in FrsPage_Load. The resource lookups pass it
        /// on, so they need to run after Load.
        /// </summary>
        protected string LgId;
        public LoginContext session = null;
        /// <summary>
        /// Decimal places used by GetExcelFormatString. It is not assigned in this class, so it
        /// stays 0 unless a derived page sets it.
        /// </summary>
        protected int Digits;

        //关于Html5严格模式，响应头中可以配置X-UA-Compatible属性，它支持两种方式：
        //1) 针对于最后一次出现的<meta http-equiv="X-UA-Compatible" content="IE=edge" />
        //2) 针对于某个IE版本配置<meta http-equiv="X-UA-Compatible" content="IE=8" />
        //                           <meta http-equiv="X-UA-Compatible" content="IE=9" />
        //                           <meta http-equiv="X-UA-Compatible" content="IE=10" />
        //                           <meta http-equiv="X-UA-Compatible" content="IE=11" />
        public virtual string xUACompatible
        {
            // Returns null here, and derived pages can override it.
            get
            {
                return null;
            }
        }

        public FI.FIC.Contracts.DataObjects.BaseObject.UserItem userItem;
        public FrsPage()
        {
            // Hooked in the constructor, so every derived page runs the login check on Load
            // without calling it.
            this.Load += new EventHandler(FrsPage_Load);
        }

        /// <summary>
        /// 获取当前语种的资源
        /// </summary>
        /// <param name="resid"></param>
        /// <returns></returns>
        public string GetLGResource(string resid)
        {
            return FRPTLanguage.GetResource(LgId, resid);
        }

        /// <summary>
        /// 过滤单引号
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public string FilterQuot(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }
            // Escapes single quotes with a backslash for use inside a single-quoted JavaScript
            // string, so "it's" becomes "it\'s". Null or empty input gives an empty string.
            return str.Replace("'", "\\'");
        }

        /// <summary>
        /// 获取主题样式类
        /// </summary>
        public string GetColorTheme
        {
            get
            {
                return "S_ColorTheme";
            }
        }

        /// <summary>
        /// 获取对话窗口 边框类
        /// </summary>
        /// <returns></returns>
        public string GetInfoWinBorderClass()
        {
            return "S_InfoBorder";
        }


        /// <summary>
        /// 获取对话窗口 标题栏 样式类
        /// </summary>
        /// <returns></returns>
        public string GetInfoWinTitleBarClass()
        {
            return "S_TitleBar";
        }

        void FrsPage_Load(object sender, EventArgs e)
        {
            // With no login context, the page redirects to the login page. A context without a
            // user writes an alert and redirects by script, which ends the response. Otherwise the
            // user record and language are loaded for the helpers below.
            session = FICHostEnvironment.GetCurrentLoginContext(this.Context);
            if (session == null)
            {
                Response.Redirect(this.ResolveUrl("~/login.aspx"));
                return;
            }
            if (session.User == null)
            {
                AlertMessageRedirectLogin(session.SessionID);
                return;
            }
            userItem = Models.UserManager.GetUserByUserIdFromFrs(session.User.ID);
            LgId = session.LanguageID;
        }

        private void AlertMessageRedirectLogin(string Message)
        {
            // Writes an inline script that shows Message in an alert and then sends the browser to
            // the login page. Response.End stops the rest of the page from running.
            Response.Write("<script>alert('" + Message.Replace("'", "''") + "');this.location='" + this.ResolveUrl("~/login.aspx") + "';</script>");
            Response.End();
        }


        /// <summary>
        /// 弹出错误信息
        /// </summary>
        /// <param name="msg"></param>
        protected void ShowMessage(string msg)
        {
            // The message is encoded with JavaScriptStringEncode and shown from a document-ready
            // handler. That handler needs jQuery and the $alertdialog and DEFAULT_LANG objects on
            // the client.
            string script = @"<script type='text/javascript'>$(document).ready(function(){$alertdialog.showMesage(400, DEFAULT_LANG.FIC, '" + HttpUtility.JavaScriptStringEncode(msg) + "');} );</script>";

            // Registered under the fixed key "msgbox", so only the first call per request takes
            // effect and later messages in the same request are dropped.
            ClientScript.RegisterStartupScript(this.GetType(), "msgbox", script);
        }


        /// <summary>
        /// 弹出错误信息
        /// </summary>
        /// <param name="key"></param>
        protected void ShowMessageByKey(string key)
        {
            string msg = FRPTLanguage.GetResourceByKey(LgId, key);
            ShowMessage(msg);
        }

        /// <summary>
        /// 根据语言包设置页面控件资源
        /// </summary>
        /// <param name="key"></param>
        public string GetLanguage(string key, bool replace = true)
        {
            // With replace true, the default, single quotes get a backslash as in FilterQuot, for
            // embedding in script.
            string text = FRPTLanguage.GetResource(LgId, key);
            if (!replace)
            {
                return text;
            }
            return text.Replace("'", "\\'");
        }

        /// <summary>
        /// 返回格式化字符串
        /// </summary>
        /// <param name="v">数值型</param>
        /// <param name="digits">取几位小数</param>
        /// <returns></returns>
        protected string FormatNumber(decimal v, int digits)
        {
            // Any digits value outside 0 to 4 falls back to two decimals. Math.Abs drops the sign,
            // and grouping follows the current culture: -1234.5 with digits 1 gives "1,234.5"
            // under a culture that groups with commas.
            string fmt = "{0:#,##0.00}";
            switch (digits)
            {
                case 0: fmt = "{0:#,##0}"; break;
                case 1: fmt = "{0:#,##0.0}"; break;
                case 2: fmt = "{0:#,##0.00}"; break;
                case 3: fmt = "{0:#,##0.000}"; break;
                case 4: fmt = "{0:#,##0.0000}"; break;
            }

            return string.Format(fmt, Math.Abs(v));
        }

        protected string ReadString(object obj)
        {
            // Null and DBNull map to null; anything else uses ToString.
            if (obj == null || Convert.IsDBNull(obj)) return null;

            return obj.ToString();
        }

        /// <summary>
        /// Null or DBNull give defaultValue. Any other value's text must be an integer: "12" gives
        /// 12, while "abc" or "3.5" throws FormatException.
        /// </summary>
        protected int ReadInt(object obj, int defaultValue = 0)
        {
            if (obj == null || Convert.IsDBNull(obj)) return defaultValue;

            return int.Parse(obj.ToString());
        }

        /// <summary>
        /// bool.Parse accepts only "True" or "False" in any case; "1" or "yes" throws
        /// FormatException.
        /// </summary>
        protected bool ReadBoolean(object obj, bool defaultValue = false)
        {
            if (obj == null || Convert.IsDBNull(obj)) return defaultValue;

            return bool.Parse(obj.ToString());
        }

        protected decimal ReadDecimal(object obj)
        {
            if (obj == null || Convert.IsDBNull(obj)) return decimal.Zero;

            // Parsing follows the current culture's decimal separator.
            return decimal.Parse(obj.ToString());
        }

        protected string GetFrsStyle(bool lowLevel = false)
        {
            // Reads session, so it needs FrsPage_Load to have found a login context.
            return FRPTStyle.GetStyle(session.FRSStyleKey, lowLevel);
        }

        protected string ColorTheme
        {
            get { return "S_ColorTheme"; }
        }

        protected string TitleTheme
        {
            get { return "S_TitleBar"; }
        }

        /// <summary>
        /// Reverses a two-step encoding. First each character of s is lowered by an offset taken
        /// from the key; then every four resulting characters are read as one hexadecimal UTF-16
        /// code unit. The key is k left-padded with '0' and cut to its last 12 characters. The
        /// offset at position i is the code of key[i % 12] modulo 5: '0' (48) gives 3, so '7' (55)
        /// there becomes '4'. The length of s must be a multiple of four, or Substring throws. A
        /// decoded "0041" becomes "A".
        /// </summary>
        protected string SimpleDecrypt(string s, string k)
        {
            string result = "", temp = "";
            string key = "0000" + "0000" + "0000" + k;
            key = key.Substring(key.Length - 12);
            if (key.Length > 0)
            {
                for (int i = 0; i < s.Length; i++)
                {
                    int offsetOfKey = ((int)key[i % key.Length]) % 5;
                    int codeValue = ((int)s[i]) - offsetOfKey;
                    temp += (char)codeValue;
                }
            }
            if (temp.Length > 0)
            {
                for (int i = 0; i < temp.Length; i += 4)
                {
                    result += (char)Convert.ToInt32(temp.Substring(i, 4), 16);
                }
            }
            return result;
        }

        protected string GetExcelFormatString()
        {
            // Excel number formats that pad positives by the width of ')' and show negatives in
            // parentheses. Digits 2, and any value other than 0, 1, 3 or 4, gets two decimals.
            switch (Digits)
            {
                case 0: return "#,##0_);\\(#,##0)";
                case 1: return "#,##0.0_);\\(#,##0.0\\)";
                case 3: return "#,##0.000_);\\(#,##0.000\\)";
                case 4: return "#,##0.0000_);\\(#,##0.0000\\)";
            }
            return "#,##0.00_);\\(#,##0.00\\)";
        }

        /// <summary>
        /// 导出Excel时调用此方法，传入DataTable即可
        /// </summary>
        /// <param name="dt"></param>
        protected void ExportDataTableToExcel(System.Data.DataTable dt, string fileName, List<string> TitleArray, List<string> SubTitleArray, List<string[]> PropertyArray = null, bool LandscapePrint = false, List<TotalRowInfo> Totals = null)
        {
            try
            {
                // Builds the .xlsx in memory first. Only a non-empty stream is sent, with the file
                // name URL-encoded in UTF-8 for the Content-disposition header. An empty result
                // writes nothing, and the page continues.
                using (MemoryStream memoryStream = FI.FIC.Models.FRPT.Export.ExportDataTableToExcel.ExportToExcelWithOpenXML(dt, TitleArray, SubTitleArray, PropertyArray, LandscapePrint, Totals))
                {
                    if (memoryStream.Length > 0)
                    {
                        Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                        Response.AddHeader("Content-disposition", "attachment; filename=" + HttpUtility.UrlEncode(fileName, Encoding.UTF8));
                        Response.BinaryWrite(memoryStream.ToArray());
                        Response.End();
                    }
                }
            }
            catch (Zenlanix.FIException ex)
            {
                Response.Write("<h2 align='center'>");
                Response.Write("<br><br>");
                Response.Write(ex.Message);
                Response.Write("<br><br>");
                Response.Write("Returning to the <a TARGET='_top'  href='" + this.ResolveUrl("~/Login.aspx") + "'>login page …</a><br>");
                Response.Write("</h2>");
                Response.End();
            }
        }
    }
}
