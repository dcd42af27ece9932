/*
 * Reads named settings from the sysParams table of the database in
 * FICHostEnvironment.FrsDbConnectionString and turns their text into typed values, with a default
 * when the text is missing or won't parse. Every getter except FrsDataDbConnectionString queries
 * the table again on each read, so a changed row takes effect on the next access. Setters hand
 * writes to FrsSettingManager.SetFRPTParameter, and the typed setters write text that the matching
 * getter parses back. The class also builds a data-database connection string by swapping the
 * catalog of the main one, and reads the file version of the running assembly.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;

using Zenlanix;
using Zenlanix.Data;

namespace FI.FIC
{
    //將原來放在web.cs中的自定參數被移到了sysParams表中,這麼做的目的是為了讓自定參數 在web服務和datajob任務中都可以被訪問到
    public class FRSParam
    {
        /// <summary>
        /// 生成字符串型的自定參數
        /// </summary>
        /// <param name="paramname">參數名稱</param>
        /// <returns></returns>
        private static string GetFrsStringParameter(string paramname)
        {
            // With no connection string configured, no query runs and every property gets an empty
            // string, so the typed properties fall back to their defaults.
            if (!String.IsNullOrEmpty(FICHostEnvironment.FrsDbConnectionString))
            {
                FISqlConnection conn = new FISqlConnection(FICHostEnvironment.FrsDbConnectionString);
                // A null result is taken to mean there is no row for this name.
                object oTmp = conn.GetRC1BySQL("select Value from sysParams where Parameter={0}", paramname);
                if (oTmp == null)
                {
                    const string strInsertSQL = "insert into sysParams(Parameter,Value) values({0},{1})";
                    // Only PreCalcTimeout is seeded when missing. Its first read inserts 5400 and
                    // returns "5400", and later reads find that row. Any other missing name stays
                    // null and comes back as an empty string.
                    if (paramname == "PreCalcTimeout")
                    {
                        conn.ExecSQL(strInsertSQL, paramname, 5400);
                        oTmp = 5400;
                    }
                }

                // Converts the raw column value to text, passing string.Empty as the fallback.
                return FIDbAccess.GetFieldString(oTmp, string.Empty);
            }

            return string.Empty;
        }

        /// <summary>
        /// 将字符串型布尔值数据转化成布尔值
        /// </summary>
        /// <param name="value">字符串型布尔值</param>
        /// <param name="defaultValue">默认值</param>
        /// <returns></returns>
        private static bool GetBooleanValue(string value, bool defaultValue = false)
        {
            // These two literals are matched case-sensitively, so "yes" is not caught here.
            // Boolean.TryParse below accepts "true" or "false" in any case, while "0", "No" or an
            // empty string fail both checks and give defaultValue.
            if (value.Equals("Yes") || value.Equals("1")) return true;

            bool b;
            if (Boolean.TryParse(value, out b))
                return b;

            return defaultValue;
        }

        /// <summary>
        /// 将字符串型整型数据转化成整型数据
        /// </summary>
        /// <param name="value">字符串型整型数据</param>
        /// <param name="defaultValue">默认值</param>
        /// <returns></returns>
        private static int GetIntValue(string value, int defaultValue = 0)
        {
            int i;
            // Empty text, decimals such as "1.5" and numbers outside the int range all fail
            // TryParse and yield defaultValue.
            if (int.TryParse(value, out i))
                return i;

            return defaultValue;
        }

        /// <summary>
        /// 预计算超时时间(秒数)
        /// </summary>
        public static int PreCalcTimeout
        {
            // A missing row is seeded with 5400 by GetFrsStringParameter, so this reads 5400
            // rather than 0 the first time.
            get { return GetIntValue(GetFrsStringParameter("PreCalcTimeout")); }
        }

        /// <summary>
        /// 数据导入延迟时间(小时数)
        /// </summary>
        public static int DataImportDelayTime
        {
            get { return GetIntValue(GetFrsStringParameter("DataImportDelayTime")); }
        }

        /// <summary>
        /// 是否在数据导入中使用SITE
        /// </summary>
        public static bool UseSiteInDataImport
        {
            get { return GetBooleanValue(GetFrsStringParameter("UseSiteInDataImport")); }
        }

        /// <summary>
        /// 是否启用分佈式緩攢
        /// </summary>
        public static bool UseRedis
        {
            get
            {
                var additionalParameter = FICHostEnvironment.GetAdditionalParameter();
                // This value comes from the host's additional parameters, not sysParams. An absent
                // key gives false, and a present entry must convert to Boolean, such as true or
                // "True", for Convert.ToBoolean to succeed.
                return additionalParameter.ContainsKey("RedisEnabled") && Convert.ToBoolean(additionalParameter["RedisEnabled"]);
            }
        }

        /// <summary>
        /// G5数据源
        /// </summary>
        public static string FrsSourceDataProvider
        {
            get { return GetFrsStringParameter("SourceDataProvider_G5"); }
        }

        /// <summary>
        /// 合法科目代码的取得方法(只允许名称为DFAValidAcctType的自定义脚本)
        /// </summary>
        public static string FrsDFAValidAcctTypeName
        {
            get { return GetFrsStringParameter("DFAValidAcctTypeName"); }
        }

        /// <summary>
        /// 周期调整值
        /// </summary>
        public static int FrsPeriodOffset
        {
            get { return GetIntValue(GetFrsStringParameter("PeriodOffset")); }
        }

        /// <summary>
        /// 标记是否打印到Pdf
        /// </summary>
        public static bool FrptPrintPdf
        {
            // Here the default is true, so only "false" in any case turns it off. A missing row,
            // "0" or "No" all return true.
            get { return GetBooleanValue(GetFrsStringParameter("FrptPrintPdf"), true); }
        }

        /// <summary>
        /// 最大可打印副本数量
        /// </summary>
        public static int FrsMaxPrintCopies
        {
            get { return GetIntValue(GetFrsStringParameter("MaxPrintCopies")); }
        }

        /// <summary>
        /// 不允许使用FIX和Levels的报表的Max Row值
        /// </summary>
        public static int FrsMaxRowCanNotUseFixedAndLevels
        {
            get
            {
                int maxRow = GetIntValue(GetFrsStringParameter("MaxFixAndLevelRow"), 1000);
                // The check covers values that parse but are not usable. For example, "-5" parses
                // to -5 and becomes 1000, "abc" falls to the default 1000, and "250" stays 250.
                return maxRow <= 0 ? 1000 : maxRow;
            }
        }

        /// <summary>
        /// G5线程池大小
        /// </summary>
        public static int FrsThreadPoolSize
        {
            // The default 10 applies only to text that won't parse. An explicit "0" returns 0,
            // unlike FrsMaxRowCanNotUseFixedAndLevels.
            get { return GetIntValue(GetFrsStringParameter("FRPTThreadPoolSize"), 10); }
        }

        /// <summary>
        /// G5数据库名称
        /// </summary>
        public static string FrsDataDBName
        {
            get { return GetFrsStringParameter("DataDBName"); }
        }

        /// <summary>
        /// 当前年份往前推计算个数
        /// </summary>
        public static int FrsYearsToCalcBeforeCurrentYear
        {
            // Missing or unparsable text gives 6.
            get { return GetIntValue(GetFrsStringParameter("YearsToCalcBeforeCurrentYear"), 6); }
        }

        /// <summary>
        /// 是否记录报表性能日志
        /// </summary>
        public static bool FrsRecordPerformanceLog
        {
            get
            {

                String strValue = GetFrsStringParameter("RecordPerformanceLog");
                // Only "Yes" in any case counts as true here, so "true" or "1" read as false,
                // unlike the properties that use GetBooleanValue.
                return ("Yes".Equals(strValue, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// 默认风格自定义参数
        /// </summary>
        public static string FrsDefaultStyle
        {
            get { return GetFrsStringParameter("DefaultStyle"); }
        }


        /// <summary>
        /// 拉取数据年限
        /// </summary>
        public static string FrsPullDataYears
        {
            get { return GetFrsStringParameter("PullDataYears"); }
        }

        /// <summary>
        /// 发送邮件密送账号
        /// </summary>
        public static string FrsMailBCCAddress
        {
            get { return GetFrsStringParameter("MailBCCAddress"); }
        }

        /// <summary>
        /// 发送邮件抄送账号
        /// </summary>
        public static string FrsMailCCAddress
        {
            get { return GetFrsStringParameter("MailCCAddress"); }
        }

        /// <summary>
        /// 发送邮件账号
        /// </summary>
        public static string FrsMailToAddress
        {
            get { return GetFrsStringParameter("MailToAddress"); }
        }

        /// <summary>
        /// 发件人账号
        /// </summary>
        public static string FrsMailFromAddress
        {
            get { return GetFrsStringParameter("MailFromAddress"); }
        }

        /// <summary>
        /// 是否EXCEL导入失败通知
        /// </summary>
        public static bool FrsMailWhenImportExcelFailed
        {
            // "YES" in any case counts as true, as do the values MailWhenImportExcelFailed
            // accepts, such as "1" and "true".
            get
            {
                string s = GetFrsStringParameter("MailWhenImportExcelFailed");
                return s.Equals("YES", StringComparison.OrdinalIgnoreCase) || GetBooleanValue(s);
            }
        }

        /// <summary>
        /// 公司代码或名称
        /// </summary>
        public static string FrsCompanyDisplayName
        {
            get { return GetFrsStringParameter("CompanyDisplayName"); }
        }

        /// <summary>
        /// 用于设置数据导入时间的间隔
        /// </summary>
        public static decimal FrsIntervalForImportData
        {
            get
            {
                decimal v = default(decimal);
                // decimal.TryParse uses the current culture, so whether "1.5" or "1,5" parses
                // depends on the process locale. v is zero after a failed parse, so the two exits
                // agree.
                if (decimal.TryParse(GetFrsStringParameter("IntervalForImportData"), out v))
                    return v;

                return decimal.Zero;
            }
        }

        /// <summary>
        /// 执行数据倒入任务开始的时间,格式:hh:mm,比如下午四点打开应该设置为16:00
        /// </summary>
        public static string FrsStartTimeForImportData
        {
            get { return GetFrsStringParameter("StartTimeForImportData"); }
        }

        /// <summary>
        /// 执行数据倒入任务停止的时间,格式:hh:mm,比如下午四点打开应该设置为16:00
        /// </summary>
        public static string FrsStopTimeForImportData
        {
            get { return GetFrsStringParameter("StopTimeForImportData"); }
        }

        /// <summary>
        /// 执行数据导入任务的日期列表(以逗号分隔的整数)
        /// </summary>
        public static IEnumerable<int> FrsDaysForImportData
        {
            get
            {
                List<int> ret = new List<int>();
                string s = GetFrsStringParameter("DaysForImportData");
                // An empty value or the word "Empty" in any case means no days, and the result is
                // an empty list rather than null.
                if (!String.IsNullOrEmpty(s) && !s.Equals("Empty", StringComparison.OrdinalIgnoreCase))
                {
                    // Entries that don't parse are skipped. No range check or de-duplication is
                    // done. For example, "1,15,x, 28,1" gives [1, 15, 28, 1], because int.TryParse
                    // accepts the surrounding spaces in " 28".
                    String[] iLst = s.Split(',');
                    foreach (string t in iLst)
                    {
                        int d;
                        if (int.TryParse(t, out d))
                        {
                            ret.Add(d);
                        }
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// 拉取数据触发时间间隔. 如果RandomizeStartTime不为0, 则ImportData在拉取数据前会随机sleep一段时间, 随机sleep时间不超过RandomizeStartTime.
        /// </summary>
        public static int FrsRandomizeStartTime
        {
            get { return GetIntValue(GetFrsStringParameter("RandomizeStartTime")); }
        }

        /// <summary>
        /// 數據庫連接字符串
        /// </summary>
        public static string FrsDataDbConnectionString
        {
            get
            {
                // Once a non-blank string has been built, it is reused for the life of the
                // AppDomain. Later changes to DataDBName, including through its setter, are not
                // seen by this property.
                if (String.IsNullOrWhiteSpace(_FrsDataDbConnectionString))
                {
                    _FrsDataDbConnectionString = GetConnectionString(DataDBName);
                }

                return _FrsDataDbConnectionString;
            }
        }

        /// <summary>
        /// 數據資料庫連接字符串
        /// </summary>
        public static string FrsDbConnectionString
        {
            get
            {
                return FICHostEnvironment.FrsDbConnectionString;
            }
        }
        /// <summary>
        /// Shared by every caller of FrsDataDbConnectionString without locking. Two first reads
        /// running at once may both build the string, but from the same inputs.
        /// </summary>
        private static string _FrsDataDbConnectionString = string.Empty;

        /// <summary>
        /// 考虑不同网站支持连接设为不同数据库名称
        /// </summary>
        /// <returns></returns>
        private static string GetConnectionString(string DBName)
        {
            // Keeps the server, credentials and other options of the main connection string and
            // replaces only the database name.
            SqlConnectionStringBuilder sqlBuilder = new SqlConnectionStringBuilder(FICHostEnvironment.FrsDbConnectionString);
            sqlBuilder.InitialCatalog = DBName;
            return sqlBuilder.ConnectionString;
        }

        /// <summary>
        /// 数据库设置的数据按名称
        /// </summary>
        /// <returns></returns>
        public static string DataDBName
        {
            // Reads the same sysParams row as FrsDataDbName.
            get { return GetFrsStringParameter("DataDBName"); }
            set
            {
                // The write goes through FrsSettingManager and does not reset
                // _FrsDataDbConnectionString.
                FI.FIC.Models.FRPT.FrsSettingManager.SetFRPTParameter("DataDBName", value);
            }
        }

        /// <summary>
        /// FRS报表远程访问URL
        /// </summary>
        public static string FRSReportServiceURL { get; set; }

        /// <summary>
        /// ExcelAgentIID
        /// </summary>
        public static string ExcelAgentIID
        {
            // The agent identifiers and tokens here and below follow one pattern: the getter reads
            // the named row and the setter stores the value through SetFRPTParameter.
            get { return GetFrsStringParameter("ExcelAgentIID");}
            set
            {
                FI.FIC.Models.FRPT.FrsSettingManager.SetFRPTParameter("ExcelAgentIID", value);
            }
        }

        /// <summary>
        /// ExcelAgentDBIID
        /// </summary>
        public static string ExcelAgentDBIID {
            get {
                return GetFrsStringParameter("ExcelAgentDBIID");
            }
            set {
                FI.FIC.Models.FRPT.FrsSettingManager.SetFRPTParameter("ExcelAgentDBIID", value);
            }
        }

        /// <summary>
        /// ExcelAgentToken
        /// </summary>
        public static string ExcelAgentToken {
            get { return GetFrsStringParameter("ExcelAgentToken"); }
            set {
                FI.FIC.Models.FRPT.FrsSettingManager.SetFRPTParameter("ExcelAgentToken", value);
            }
        }

        /// <summary>
        /// DataProviderAgentToken
        /// </summary>
        public static string DataProviderAgentToken {
            get {
                return GetFrsStringParameter("DataProviderAgentToken");
            }
            set {
                FI.FIC.Models.FRPT.FrsSettingManager.SetFRPTParameter("DataProviderAgentToken", value);
            }
        }


        /// <summary>
        /// DataProviderAgentDBIID
        /// </summary>
        public static string DataProviderAgentDBIID {
            get {
                return GetFrsStringParameter("DataProviderAgentDBIID");

            }
            set {
                FI.FIC.Models.FRPT.FrsSettingManager.SetFRPTParameter("DataProviderAgentDBIID", value);
            }
        }

        /// <summary>
        /// DataProviderAgentIID
        /// </summary>
        public static string DataProviderAgentIID {
            get { return GetFrsStringParameter("DataProviderAgentIID"); }
            set {
                FI.FIC.Models.FRPT.FrsSettingManager.SetFRPTParameter("DataProviderAgentIID", value);
            }
        }

        public static bool TurnOffPrompt {
            get { return GetBooleanValue(GetFrsStringParameter("TurnOffPrompt"), false); }
            set {
                // bool.ToString writes "True" or "False", which Boolean.TryParse reads back, so a
                // value set here is returned unchanged by the getter.
                FI.FIC.Models.FRPT.FrsSettingManager.SetFRPTParameter("TurnOffPrompt", value.ToString());
            }
        }

        /// <summary>
        /// 是否使用FRS接口
        /// </summary>
        public static bool UseExcelConnector {
            get { return GetBooleanValue(GetFrsStringParameter("UseExcelConnector"), false); }
            set {
                FI.FIC.Models.FRPT.FrsSettingManager.SetFRPTParameter("UseExcelConnector", value.ToString());
            }
        }

        /// <summary>
        /// 最多导入失败次数
        /// </summary>
        public static int AutoImportExcelFailedCount {
            get { return GetIntValue(GetFrsStringParameter("AutoImportExcelFailedCount"), 0); }
            set {
                // int.ToString output parses back with int.TryParse, so set and get round-trip.
                FI.FIC.Models.FRPT.FrsSettingManager.SetFRPTParameter("AutoImportExcelFailedCount", value.ToString());
            }
        }

        /// <summary>
        /// EXCEL导入失败次数
        /// </summary>
        public static int CountToSendMailWhenImportExcelFailed {
            get { return GetIntValue(GetFrsStringParameter("CountToSendMailWhenImportExcelFailed"), 0); }
            set {
                FI.FIC.Models.FRPT.FrsSettingManager.SetFRPTParameter("CountToSendMailWhenImportExcelFailed", value.ToString());
            }
        }

        /// <summary>
        /// EXCEL导入失败是否发送邮件
        /// </summary>
        public static bool MailWhenImportExcelFailed {
            // This getter accepts "1", "Yes" and true/false text. Unlike
            // FrsMailWhenImportExcelFailed, it does not accept "YES" in capitals.
            get { return GetBooleanValue(GetFrsStringParameter("MailWhenImportExcelFailed"), false); }
            set {
                FI.FIC.Models.FRPT.FrsSettingManager.SetFRPTParameter("MailWhenImportExcelFailed", value.ToString());
            }
        }

        /// <summary>
        /// 是否显示数据更新日期时间
        /// </summary>
        public static bool ShowAsOfDateTime
        {
            get { return GetBooleanValue(GetFrsStringParameter("ShowAsOfDateTime"), false); }
        }

        /// <summary>
        /// 是否将空白行次隐藏
        /// </summary>
        public static bool HideZeroLineItems
        {
            get { return GetBooleanValue(GetFrsStringParameter("HideZeroLineItems"), false); }
        }

        /// <summary>
        /// 是否将空白栏次隐藏
        /// </summary>
        public static bool HideZeroColumnItems
        {
            get { return GetBooleanValue(GetFrsStringParameter("HideZeroColumnItems"), false); }
        }

        /// <summary>
        /// 是否将零值单元格留空
        /// </summary>
        public static bool LeaveZeroCellBlank
        {
            get { return GetBooleanValue(GetFrsStringParameter("LeaveZeroCellBlank"), false); }
        }

        /// <summary>
        /// 是否开用法人主體指標
        /// </summary>
        public static bool UseDepartmentType
        {
            get { return GetBooleanValue(GetFrsStringParameter("UseDepartmentType"), false); }
        }

        public static string Version
        {
            get
            {
                try
                {
                    // The file name is built from the executing assembly's simple name plus
                    // ".dll", so it assumes the assembly file carries that name.
                    string asmName = Assembly.GetExecutingAssembly().GetName().Name + ".dll";
                    // The bin subfolder of the base directory is tried first. If the file isn't
                    // there, the base directory itself is used.
                    string asmFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin\\" + asmName);
                    if (!File.Exists(asmFile))
                    {
                        asmFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, asmName);
                    }

                    // If neither path exists, GetVersionInfo throws and the catch returns an empty
                    // string. A file without a version resource can give a null FileVersion.
                    FileVersionInfo info = FileVersionInfo.GetVersionInfo((asmFile));
                    return info.FileVersion;
                }
                catch
                {
                    // Any failure while locating or reading the file yields an empty string
                    // instead of an exception.
                    return string.Empty;
                }
            }
        }

    }
}
