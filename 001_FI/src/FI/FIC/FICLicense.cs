/*
 * Exposes the licence for one module as static flags and limits. A static constructor asks the
 * host for the company licence once and keeps this module's LicenseInfo in LicInfo. If that throws
 * or finds nothing, LicInfo stays null and most members answer as unlicensed, with false, 0 or an
 * empty string; ExpiredTime throws instead, and a few flags return true unconditionally. Feature
 * flags read additional properties by key and compare them with "yes" case-insensitively. Some
 * flags also require today to fall inside the licence's date window, while others only need
 * LicInfo to exist. The licenses property turns all additional properties into a typed dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlanix.Security.License;
using System.Web;

namespace FI.FIC
{
    /// <summary>
    /// 许可
    /// 这个库里，都会包含有对哪些哪些使用里许可控制
    /// </summary>
    public class FICLicense
    {
        /// <summary>
        /// Module GUID passed to the company licence in the static constructor to pick out this
        /// module's LicenseInfo.
        /// </summary>
        public const string MODULE_ID = "1C6DFE25-347D-4889-AB75-73ADE9190D27";
        /// <summary>
        /// Set only in the static constructor. Null means no licence for this module was found or
        /// loading threw.
        /// </summary>
        private static readonly LicenseInfo LicInfo;
        /// <summary>
        /// Keys into LicInfo's additional properties. The numeric limits go through
        /// GetLicenceValue, and the feature flags are compared with "yes".
        /// </summary>
        private const string MAX_LOGINS_KEY = "MaxLogins";
        private const string MAX_CHARTS_KEY = "MaxCharts";
        private const string MAX_DATATABLES_KEY = "MaxDataTables";
        private const string CAN_ADD_SCATTERCHART = "ScatterChart";
        private const string CAN_SNAPSHOT = "Snapshot";
        private const string EXPORT_CHART_TOXPS = "ExportChartToXPS";
        private const string PRINT_CHART = "PrintChart";
        private const string MAX_ADMIN_COUNT = "MaxAdminCount";
        private const string MAX_READONLY_USERS = "MaxReadOnlyUserCount";
        private const string MAX_NORMAL_USERS = "MaxNormalUerCount";
        private const string MAIN_STYLE = "MainStyle";

        private const string CAN_COL_LINE_COMB_CHART_KEY = "ColumnLineCombChart";
        private const string CAN_FREE_CHART_KEY = "FreeChart";
        private const string CAN_SQL_GENERATOR_KEY = "SQLGenerator";
        private const string Can_Show_DrillDown_Column = "DrilldownToURL";
        private const string Can_Auto_Disable_DataTable = "AutoDisableDataTable";
        private const string CAN_EMAIL_SUBSCRIBE_KEY = "EmailSubscribe";
        /// <summary>
        /// Fallback company ID, returned by CompanyID only while LicInfo is null and set through
        /// the CompanyID setter.
        /// </summary>
        private static string _companyID = "";

        /// <summary>
        /// Runs once, before the first use of any static member. Any exception from the host or the
        /// licence lookup is swallowed, so a broken licence leaves LicInfo null instead of making
        /// every use of this type throw TypeInitializationException.
        /// </summary>
        static FICLicense()
        {
            try
            {
                var companyLic = FICHostEnvironment.GetLicense();
                if (companyLic != null)
                    LicInfo = companyLic.GetLicense(new Guid(MODULE_ID));
            }
            catch
            {

            }
        }

        /// <summary>
        /// True whenever a licence was loaded, even one that has expired or not yet started;
        /// HasValidLicense adds the date check.
        /// </summary>
        public static bool HasLicense()
        {
            return LicInfo != null;
        }

        /// <summary>
        /// 是否有合法的授权文件（区分于 HasLicense 方法）
        /// </summary>
        /// <returns></returns>
        public static bool HasValidLicense()
        {
            if (LicInfo == null) return false;

            // Both bounds are inclusive against DateTime.Today. A licence whose Expiration is
            // today is still valid today.
            return LicInfo.StartDate <= DateTime.Today
                && LicInfo.Expiration >= DateTime.Today;
        }

        /// <summary>
        /// （合法授权文件）集合文件导出功能
        /// </summary>
        /// <returns></returns>
        public static bool HasValidSnapshotLicense()
        {
            bool canUse = false;

            // Needs a date-valid licence plus a Snapshot property equal to "yes" in any case, such
            // as "YES". A missing or different value gives false.
            if (HasValidLicense()
                && string.Equals(LicInfo.GetAddtionalProperty(CAN_SNAPSHOT), "yes", StringComparison.OrdinalIgnoreCase)
                )
            {
                canUse = true;
            }

            return canUse;
        }

        public static string ProductVersion
        {
            // Empty string when no licence is loaded.
            get { return LicInfo == null ? "" : LicInfo.Version; }
        }

        /// <summary>
        /// 风格类型，值为 CustomerPortal 时返回 true
        /// </summary>
        public static bool MainStyle
        {
            get
            {
                // Unlike the date-checked flags, this one only needs a loaded licence, so it stays
                // true after the licence expires.
                if (LicInfo == null) return false;
                var ms = LicInfo.GetAddtionalProperty(MAIN_STYLE);
                // If the property comes back null, Equals throws NullReferenceException, and the
                // catch turns that into false.
                try
                {
                    return ms.Equals("CustomerPortal",
                        StringComparison.OrdinalIgnoreCase);
                }
                catch
                {
                    return false;
                }
            }
        }

        public static int MaxLogins
        {
            get { return GetLicenceValue(MAX_LOGINS_KEY); }
        }

        public static int MaxAdminUser
        {
            get { return GetLicenceValue(MAX_ADMIN_COUNT); }
        }

        public static int MaxReadOnlyUser
        {
            get { return GetLicenceValue(MAX_READONLY_USERS); }
        }

        public static int MaxNormalUser
        {
            get { return GetLicenceValue(MAX_NORMAL_USERS); }
        }

        public static int MaxCharts
        {
            get { return GetLicenceValue(MAX_CHARTS_KEY); }
        }

        public static int MaxDatatables
        {
            get { return GetLicenceValue(MAX_DATATABLES_KEY); }
        }


        /// <summary>
        /// Returns the parsed integer for key. It returns 0 when there is no licence or the value
        /// is missing or not an integer, because TryParse leaves 0 on failure, and -1 for any
        /// negative value. For example, "25" gives 25, "-7" gives -1 and "abc" gives 0. The licence
        /// dates are not checked.
        /// </summary>
        private static int GetLicenceValue(string key)
        {
            int adminNum = 0;
            if (LicInfo != null
                && int.TryParse(LicInfo.GetAddtionalProperty(key), out adminNum)
                && adminNum < 0)
            {
                adminNum = -1;
            }
            return adminNum;
        }

        public static string CompanyName
        {
            get { return LicInfo == null ? "" : LicInfo.CompanyName; }
        }

        public static string CompanyID
        {
            // With a licence loaded, the licence's CompanyID wins and the stored value is ignored.
            // The setter only matters while LicInfo is null.
            get { return LicInfo == null ? _companyID : LicInfo.CompanyID; }
            set
            {
                _companyID = value;
            }
        }

        /// <summary>
        /// 授权许可文件 到期时间
        /// </summary>
        public static DateTime ExpiredTime
        {
            // Throws NullReferenceException when no licence is loaded, so check HasLicense first.
            get { return LicInfo.Expiration; }
        }

        /// <summary>
        /// 散点图许可授权，始终可用
        /// </summary>
        public static bool ScatterChart
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// 是否能够将图表导出为XPS格式
        /// </summary>
        public static bool ExportChartToXPS
        {
            get
            {
                bool result = false;

                // Date-checked like HasValidSnapshotLicense: an expired licence disables XPS
                // export even if the property says "yes".
                if (HasValidLicense()
                    && string.Equals(LicInfo.GetAddtionalProperty(EXPORT_CHART_TOXPS), "yes",
                    StringComparison.OrdinalIgnoreCase)
                    )
                {
                    result = true;
                }

                return result;
            }
        }

        /// <summary>
        /// 是否能够打印图表
        /// </summary>
        public static bool PrintingCharts
        {
            get
            {
                bool result = false;
                // Same rule as ExportChartToXPS, applied to the PrintChart property.
                if (HasValidLicense()
                    && string.Equals(LicInfo.GetAddtionalProperty(PRINT_CHART), "yes",
                    StringComparison.OrdinalIgnoreCase)
                    )
                    result = true;

                return result;
            }
        }

        /// <summary>
        /// 柱线组合图，始终可用
        /// </summary>
        public static bool ColumnLineCombinationChart
        {
            get
            {
                return true;
            }
        }


        /// <summary>
        ///  自由图，无需许可即具有使用权
        /// </summary>
        public static bool FreeChart
        {
            get
            {
                return true;//20150803,Document中指定无需许可证
            }
        }

        public static bool SQlGenerator
        {
            get
            {
                // Needs only a loaded licence, not a date-valid one. A null property value is
                // caught below as false.
                if (LicInfo == null) return false;
                var sqlgen = LicInfo.GetAddtionalProperty(CAN_SQL_GENERATOR_KEY);
                try
                {
                    return sqlgen.Equals("yes",
                        StringComparison.OrdinalIgnoreCase);
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 能否使用邮件订阅
        /// </summary>
        /// <returns></returns>
        public static bool EmailSubscribe
        {
            get
            {
                // Same pattern as SQlGenerator: there is no date check, and "yes" in any case
                // enables it.
                if (LicInfo == null) return false;
                var RightKeyDrill = LicInfo.GetAddtionalProperty(CAN_EMAIL_SUBSCRIBE_KEY);
                try
                {
                    return RightKeyDrill.Equals("yes", StringComparison.OrdinalIgnoreCase);
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        ///  能否打开数据表是自动禁用其他数据表
        /// </summary>
        public static bool AutoDisableDataTable
        {
            get
            {
                bool result = false;

                // Date-checked: needs HasValidLicense and the AutoDisableDataTable property equal
                // to "yes" in any case.
                if (HasValidLicense()
                    && string.Equals(LicInfo.GetAddtionalProperty(Can_Auto_Disable_DataTable), "yes", StringComparison.OrdinalIgnoreCase)
                  )
                    result = true;

                return result;
            }
        }

        /// <summary>
        /// 能否显示可右键添加跳转列的图标菜单
        /// </summary>
        public static bool DrillDownColumn
        {
            get
            {
                // No date check; the DrilldownToURL property must be "yes" in any case.
                if (LicInfo == null) return false;
                var RightKeyDrill = LicInfo.GetAddtionalProperty(Can_Show_DrillDown_Column);
                try
                {
                    return RightKeyDrill.Equals("yes", StringComparison.OrdinalIgnoreCase);
                }
                catch
                {
                    return false;
                }
            }

        }
        /// <summary>
        /// Lower-cased so that licenses can match property keys case-insensitively by lower-casing
        /// each key before the lookup. IntKeys is tested before defaultZero, so a key listed in
        /// both is handled by the IntKeys branch.
        /// </summary>
        static readonly string[] IntKeys = { MAX_ADMIN_COUNT.ToLower(), MAX_NORMAL_USERS.ToLower(), MAX_DATATABLES_KEY.ToLower(), MAX_READONLY_USERS.ToLower(), MAX_DATATABLES_KEY.ToLower() };
        static readonly string[] defaultZero = { MAX_CHARTS_KEY.ToLower(), MAX_DATATABLES_KEY.ToLower(), MAX_LOGINS_KEY.ToLower() };

        /// <summary>
        /// 许可属性集合
        /// </summary>
        public static Dictionary<string, object> licenses
        {
            get
            {
                // Builds a new dictionary on every read. With no licence loaded it is empty, and
                // licence dates are not checked here.
                var result = new Dictionary<string, object>();
                if (LicInfo != null)
                {
                    // Added before the additional properties, so a property with either of these
                    // exact keys would make Add throw ArgumentException.
                    result.Add("CompanyName", LicInfo.CompanyName);
                    result.Add("CompanyID", LicInfo.CompanyID);
                    if (LicInfo.AddtionalPropertes != null)
                    {
                        foreach (var addP in LicInfo.AddtionalPropertes)
                        {
                            if (IntKeys.Contains(addP.Key.ToLower()))
                            {
                                // TryParse sets num to 0 when the value is not an integer, so
                                // unparsable values come out as 0 here, as in the branch below;
                                // "40" gives 40. Negative numbers are kept as they are, unlike
                                // GetLicenceValue, which maps them to -1.
                                var num = -1;
                                int.TryParse(addP.Value, out num);
                                result.Add(addP.Key, num);
                            }
                            else if (defaultZero.Contains(addP.Key.ToLower()))
                            {
                                var num = 0;
                                int.TryParse(addP.Value, out num);
                                result.Add(addP.Key, num);
                            }
                            else
                            {
                                // Every other key becomes a bool, matched case-insensitively.
                                // MainStyle is true only for "CustomerPortal", and other keys are
                                // true for "yes".
                                var boolValue = false;
                                if (addP.Key.ToLower().Equals(MAIN_STYLE.ToLower()))
                                {
                                    if (addP.Value.Equals("CustomerPortal", StringComparison.OrdinalIgnoreCase))
                                    {
                                        boolValue = true;
                                    }
                                }
                                else
                                {
                                    if (addP.Value.Equals("yes", StringComparison.OrdinalIgnoreCase))
                                    {
                                        boolValue = true;
                                    }
                                    // Snapshot is reported as true whatever its value, so "no"
                                    // still gives true.
                                    if (addP.Key.ToLower().Equals(CAN_SNAPSHOT.ToLower()))
                                    {
                                        boolValue = true;
                                    }
                                }

                                result.Add(addP.Key, boolValue);
                            }
                        }
                    }
                }
                return result;
            }

        }
    }
}
