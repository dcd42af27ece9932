/*
 * Stores and serves navigation logo links kept in the LogoUrlInfo table, each with an optional
 * uploaded image and per-language link and tooltip text. SaveNavigation builds a LogoUrlInfo from
 * the posted form and file, checks the image's first two bytes, and hands the object to
 * SaveLogoInfo. Reads go through ConvertToLogoUrl, which fills the stored columns and then swaps
 * in the text for the requested language. GetLogoUrls filters rows by the caller's user type, and
 * SortLogoUrl rewrites OrderIndex from a posted sequence of IIDs.
 */
using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.BaseObject;
using Zenlanix.Data;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web;

namespace FI.FIC.Models
{
    public class LogoUrlManager : ManagerBase
    {
        public void SaveNavigation(HttpRequest request)
        {
            LogoUrlInfo logo = new LogoUrlInfo();
            HttpPostedFile uploadedFile = request.Files["LogoUrlFile"];
            if (uploadedFile != null)
            {
                string fileName = uploadedFile.FileName;
                byte[] fileData = new BinaryReader(uploadedFile.InputStream).ReadBytes((Int32)uploadedFile.InputStream.Length);
                // A file whose header fails the check ends the request here, so nothing is saved
                // at all.
                if (CheckUploadImage(fileData))
                    logo.File = fileData;
                else
                    return;
            }
            logo.IID = request.Form["LogoUrlIID"];
            if (string.IsNullOrWhiteSpace(logo.IID))
            {
                logo.IID = Guid.NewGuid().ToString().ToUpper();
            }
            else
            {
                // For an existing record the stored text and OrderIndex are put on the object
                // before the per-language save calls below, and the stored OrderIndex goes back
                // out unchanged in the update.
                var linkNameAndTooltipText = GetLogoLinkNameAndTooltipText(logo.IID);
                if (linkNameAndTooltipText != null)
                {
                    logo.LinkName = linkNameAndTooltipText.Item1;
                    logo.TooltipText = linkNameAndTooltipText.Item2;
                    logo.OrderIndex = linkNameAndTooltipText.Item3;
                }
            }
            var languageCode = request.Form["languageid"];
            if (string.IsNullOrEmpty(languageCode))
                languageCode = FICUtility.DefaultLanguageCode;
            var linkName = request.Form["linkname"];
            logo.SaveLinkNameTextLanguageMap(languageCode, linkName);
            logo.Url = request.Form["urladds"];
            var tooltipText = request.Form["tooltiptext"];
            logo.SaveTooltipTextLanguageMap(languageCode, tooltipText);
            // Int32.Parse throws when either field is missing or not numeric, so both must always
            // be posted.
            logo.IsSingletion = Int32.Parse(request.Form["issingletion"]);
            logo.Permissions = Int32.Parse(request.Form["permission"]);

            // With no uploaded file, File stays null and SaveLogoInfo only updates an existing
            // row, so a new IID is stored only when an image accompanies it.
            SaveLogoInfo(logo);
        }

        /// <summary>
        /// Joins the decimal values of the first two bytes and compares the result with two
        /// accepted strings; for example, bytes 1 and 23 give "123", which is rejected.
        /// </summary>
        private static bool CheckUploadImage(byte[] bytes)
        {
            //读取文件的前两个字节 
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            try
            {
                byte ss = bytes[0];
                builder.Append(ss.ToString());
                ss = bytes[1];
                builder.Append(ss.ToString());
            }
            catch
            { }
            string fileClass = builder.ToString().ToUpper();
            if (fileClass.Equals("255216") || fileClass.Equals("13780"))
                return true;
            return false;
        }

        private Tuple<string, string, int> GetLogoLinkNameAndTooltipText(string iid)
        {
            // Returns null when no row matches, which leaves the new object's fields at their
            // defaults.
            var table = FICDbAccess.GetDataTableBySQL("select LinkName,TooltipText,OrderIndex from LogoUrlInfo where IID={0}", iid);
            Tuple<string, string, int> result = null;
            if (table != null && table.Rows.Count > 0)
            {
                var dr = table.Rows[0];
                string linkName = dr["LinkName"].GetFieldString(string.Empty);
                string tooltipText = dr["TooltipText"].GetFieldString(string.Empty);
                int orderIndex = dr["OrderIndex"].GetFieldInt(0);
                result = new Tuple<string, string, int>(linkName, tooltipText, orderIndex);
            }
            return result;
        }

        public LogoUrlInfo[] GetLogoUrls(string LanguageID, string userIID)
        {
            UserItem userItem = UserManager.GetUser(userIID);
            var table = FICDbAccess.GetDataTableBySQL("select LinkName,TooltipText,Url,IsSingletion,WindowName,OrderIndex,IID,Permissions from LogoUrlInfo order by OrderIndex");
            List<LogoUrlInfo> logos = new List<LogoUrlInfo>();

            foreach (DataRow dr in table.Rows)
            {
                LogoUrlInfo logo = ConvertToLogoUrl(dr, LanguageID);
                // Viewers get rows with Permissions 0 or 2, ReportDesigner and DataMaintane users
                // get every row, and all other types get only rows with Permissions 2.
                if (userItem.UserType == Contracts.DataObjects.Enumeration.FICUserTypes.Viewer)
                {
                    if (logo.Permissions == 0 || logo.Permissions == 2)
                        logos.Add(logo);
                }
                else if (userItem.UserType == Contracts.DataObjects.Enumeration.FICUserTypes.ReportDesigner)
                {
                    logos.Add(logo);
                }
                else if (userItem.UserType == Contracts.DataObjects.Enumeration.FICUserTypes.DataMaintane)
                {
                    logos.Add(logo);
                }
                else
                {
                    if (logo.Permissions == 2)
                        logos.Add(logo);
                }
            }
            return logos.ToArray();
        }

        public LogoUrlInfo GetLogoUrlInfoByID(string LanguageID, string IID)
        {
            var table = FICDbAccess.GetDataTableBySQL("select LinkName,TooltipText,Url,IsSingletion,WindowName,OrderIndex,IID,Permissions from LogoUrlInfo where IID={0}", IID);
            // Throws when no row matches the IID, because Rows[0] does not exist.
            return ConvertToLogoUrl(table.Rows[0], LanguageID);
        }

        public void SaveLogoInfo(LogoUrlInfo logo)
        {
            if (logo.File != null)
            {
                // The insert ignores parameter {7} and sets OrderIndex to one past the current
                // maximum; if the largest index is 4, the new row gets 5, and an empty table gives
                // 1.
                FICDbAccess.ExecSQL(@"if exists(select 1 from LogoUrlInfo where IID={0}) update LogoUrlInfo set LogoFile={1},LinkName={2},TooltipText={3},Url={4},
                IsSingletion ={5},WindowName ={6},OrderIndex ={7},Permissions ={8} where IID = {0} else insert into LogoUrlInfo(IID, LogoFile, LinkName,
                TooltipText, Url, IsSingletion, WindowName, OrderIndex, Permissions,LogoUrl) values({0},{1},{2},{3},{4},{5},{6},(select isnull(max(OrderIndex),0)+1 from LogoUrlInfo),{8},'')"
                , logo.IID, logo.File, logo.LinkName, logo.TooltipText, logo.Url, logo.IsSingletion, logo.WindowName,
                logo.OrderIndex, logo.Permissions);
            }
            else
            {
                // Placeholder numbers differ from the branch above: here {1} is Permissions, so
                // the argument order must follow this string.
                FICDbAccess.ExecSQL("update LogoUrlInfo set LinkName={2},TooltipText={3},Url={4},IsSingletion ={5},WindowName ={6},OrderIndex ={7},Permissions ={1} where IID ={0}"
                , logo.IID, logo.Permissions, logo.LinkName, logo.TooltipText, logo.Url, logo.IsSingletion, logo.WindowName,
                logo.OrderIndex);
            }
        }

        public void DeleteLogInfo(string IID)
        {
            FICDbAccess.ExecSQL("delete from LogoUrlInfo where IID={0}", IID);
        }

        private LogoUrlInfo ConvertToLogoUrl(DataRow dr, string LanguageID)
        {
            // Null columns fall back to IsSingletion 1, OrderIndex -1 and Permissions 0.
            LogoUrlInfo logo = new LogoUrlInfo()
            {
                IID = dr["IID"].GetFieldString(string.Empty),
                IsSingletion = dr["IsSingletion"].GetFieldInt(1),
                LinkName = dr["LinkName"].GetFieldString(string.Empty),
                OrderIndex = dr["OrderIndex"].GetFieldInt(-1),
                Permissions = dr["Permissions"].GetFieldInt(0),
                TooltipText = dr["TooltipText"].GetFieldString(string.Empty),
                Url = dr["Url"].GetFieldString(string.Empty),
                WindowName = dr["WindowName"].GetFieldString(string.Empty)
            };
            // LinkName and TooltipText are first loaded raw, and only then replaced with the text
            // for LanguageID, so the language lookups read the stored values.
            var linkName = logo.GetLinkNameByLanguageCode(LanguageID);
            logo.LinkName = linkName;
            var tooltip = logo.GetTooltipByLanguageCode(LanguageID);
            logo.TooltipText = tooltip;
            return logo;
        }

        public byte[] GetLogoUrlIcon(string logoUrlID)
        {
            // Yields null when the row is missing or LogoFile does not hold a byte array, because
            // of the as cast.
            return FICDbAccess.GetRC1BySQL("select LogoFile from LogoUrlInfo where IID={0}", logoUrlID) as byte[];
        }

        public void SortLogoUrl(string[] logoUrlInfoIIDS)
        {
            if (logoUrlInfoIIDS != null && logoUrlInfoIIDS.Length > 0)
            {
                using (var trans = BeginFICDbTransaction())
                {
                    for (int i = 0; i < logoUrlInfoIIDS.Length; i++)
                    {
                        // Positions are 1-based in array order; for example, ["B","A"] sets B to 1
                        // and A to 2, and IIDs that are not listed keep their old index.
                        trans.ExecSQL("update LogoUrlInfo set OrderIndex={1} where IID={0}", logoUrlInfoIIDS[i], i + 1);
                    }
                    // Commit comes only after every update has run without throwing.
                    trans.Commit();
                }
            }
        }
    }
}
