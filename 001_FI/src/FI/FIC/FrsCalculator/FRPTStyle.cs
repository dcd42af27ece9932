/*
 * Reads report style records from the FRPTStyle table and turns them into either CSS text or a map
 * of localized style names. GetStyle builds three CSS rules from one style row. When the requested
 * id has no row, it uses the first style sorted by Description instead. LoadStyles reads every
 * style and parses its LanguageMap JSON into FRPTStyleLanguage entries. FindDefaultText then picks
 * a name for the requested language, else the default language, else the first entry's
 * LastEditName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using FI.FIC.Models;
using Zenlanix.Data;
using Newtonsoft.Json;
using System.Web;





namespace FI.FIC.FrsCalculator
{
    /// <summary>
    /// One element of the JSON array stored in a style's LanguageMap column.
    /// </summary>
    public class FRPTStyleLanguage
    {
        /// <summary>
        /// 语言代码
        /// </summary>
        public string LanguageCode { get; set; }

        /// <summary>
        /// 表样名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 表样描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 最后编辑名称
        /// </summary>
        public string LastEditName { get; set; }
    }

    public class FRPTStyle
    {
        /// <summary>
        /// lowLevel sets how far the image URLs in TitleBar climb: url(img/x.png) becomes
        /// url(../../img/x.png) when true and url(../img/x.png) otherwise. A database error yields
        /// an empty string rather than an exception.
        /// </summary>
        public static string GetStyle(string sid,bool lowLevel=false)
        {
            #region theme
            StringBuilder sb = new StringBuilder();

            DataTable dt;

            try
            {
                // Doubling single quotes keeps sid inside the N'...' literal, so a'b is sent as
                // a''b.
                dt = FRPTService.GetDatatable(string.Format("select * from FRPTStyle where StyleID=N'{0}'", sid.Replace("'", "''")));
                if (dt.Rows.Count == 0)
                {
                    // An unknown id falls back to the first style by Description, so a theme is
                    // still produced.
                    dt = FRPTService.GetDataTableBySQL("select top 1 * from FRPTStyle order by Description");
                }
            }
            catch (Exception)
            {
                return "";
            }

            if (dt.Rows.Count > 0)
            {
                // The stored columns hold only declarations; the selector and braces are added
                // here, and a DBNull column gives an empty rule body such as .S_InfoBorder{ }.
                sb.Append(@".S_ColorTheme,.S_ColorTheme:visited");
                sb.AppendLine("{");
                sb.AppendLine(RPTPubFun.GetFieldStringValue(dt.Rows[0]["ColorTheme"]));
                sb.AppendLine("}");

                sb.Append(string.Format(".{0}_InfoBorder", "S"));
                sb.AppendLine("{");
                sb.AppendLine(RPTPubFun.GetFieldStringValue(dt.Rows[0]["InfoBorder"]));
                sb.AppendLine("}");

                sb.Append(string.Format(".{0}_TitleBar", "S"));
                sb.AppendLine("{");
                if (lowLevel)
                    sb.AppendLine(RPTPubFun.GetFieldStringValue(dt.Rows[0]["TitleBar"]).Replace("url(img/", "url(../../img/"));
                else
                    sb.AppendLine(RPTPubFun.GetFieldStringValue(dt.Rows[0]["TitleBar"]).Replace("url(img/", "url(../img/"));
                sb.AppendLine("}");

                return sb.ToString();
            }

            return "";
            #endregion
        }

        /// <summary>
        /// 加载表样时，根据语言代码，对应显示表样名称
        /// </summary>
        /// <returns>表样集合，key:表样id，value:表样名称</returns>
        public static Dictionary<string, string> LoadStyles(string languageCode)
        {
            Dictionary<string, string> localStyles = new Dictionary<string, string>();
            try
            {
                DataTable dt = FRPTService.GetDataTableBySQL("select StyleID,Description,LanguageMap from FRPTStyle order by Description");

                foreach (DataRow dr in dt.Rows)
                {
                    string languageMap = dr["LanguageMap"].ToString();
                    string StyleID = dr["StyleID"].ToString();

                    List<FRPTStyleLanguage> list = ConvertToListFRPTStyleLanguageByString(languageMap);
                    string name = FindDefaultText(list, languageCode, FICUtility.DefaultLanguageCode);
                    // Dictionary.Add throws on a repeated StyleID; like a malformed LanguageMap,
                    // that ends the loop in the catch below, and the styles added so far are still
                    // returned.
                    localStyles.Add(StyleID, name);
                }
            }
            catch (Exception ex)
            {
                RPTPubFun.WriteToLog("Error", "FRPTStyle.LoadStyles", ex.ToString());
            }
            return localStyles;
        }

        /// <summary>
        /// 根据 languageMap 的 json格式字符串， 转化成 List<FRPTStyleLanguage> 列表
        /// </summary>
        /// <param name="languageMap"></param>
        /// <returns></returns>
        private static List<FRPTStyleLanguage> ConvertToListFRPTStyleLanguageByString(string languageMap)
        {
            // An empty LanguageMap, which is what a DBNull column gives via ToString, deserializes
            // to null, and FindDefaultText then falls through to an empty name.
            return JsonConvert.DeserializeObject<List<FRPTStyleLanguage>>(languageMap);
        }

        /// <summary>
        /// 获取表样列表中相应语言代码的表样名称
        /// </summary>
        public static string FindDefaultText(List<FRPTStyleLanguage> list, string code, string defaultCode)
        {
            // Scans in order: an entry for defaultCode is remembered, and the first entry for code
            // wins and stops the scan. With entries zh:"A" and en:"B", code fr and defaultCode en
            // give "B", while code zh gives "A". An entry matching code but with an empty Name
            // counts as not found.
            string foundText = string.Empty;
            string defaultText = string.Empty;
            if (list != null)
            {
                foreach (FRPTStyleLanguage map in list)
                {
                    if (map.LanguageCode.Equals(defaultCode) && string.IsNullOrEmpty(foundText))
                    {
                        defaultText = map.Name;
                    }
                    if (map.LanguageCode.Equals(code))
                    {
                        foundText = map.Name;
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(foundText))
            {
                if (string.IsNullOrEmpty(defaultText))
                {
                    // With neither language present, the first entry's LastEditName is used; a
                    // null or empty list gives an empty string.
                    defaultText = list!=null && list.Count>0 ? list[0].LastEditName : "";
                }
                foundText = defaultText;
            }
            return foundText;
        }
    }
}
