/*
 * Reads licensing for one module from the host license once, in the static constructor, and
 * exposes it through static members. When the host has no license, or it holds none for this
 * module ID, LicInfo stays null and every member falls back to false, 0, DateTime.MinValue or an
 * empty string. Numeric limits and Yes/No feature flags come from named additional properties of
 * the license.
 */
using System;
using System.Web;
using System.Security.Cryptography;

using FI.FIC.Models;
using Zenlanix.Security.License;

namespace FI.FIC
{
    public class FRSLicense
    {
        public const string MODULE_ID="EFFD07E9-6800-419A-8066-9BEE81C48CCD";

        private const string PRE_CALCREPORTS = "Xcellerator";
        private const string CANUSE_BUDGET = "Budget";
        private const string MAX_LOGINS_KEY = "MaxLogins";
        private const string MAX_REPORTS_KEY = "MaxReports";
        private const string CAN_BATCHPRINT = "BatchPrint";
        private const string Budget_Region = "BudgetRegion";
        private const string Report_DrillDownToZero = "ReportDrillDownToZero";
        /// <summary>
        /// Assigned only in the static constructor, so later changes to the host license are not
        /// picked up by this class.
        /// </summary>
        private static readonly LicenseInfo LicInfo;

        static FRSLicense()
        {
            var lic = FICHostEnvironment.GetLicense();
            if (null != lic)
            {
                LicInfo = lic.GetLicense(new Guid(MODULE_ID));
            }
        }

        public static bool HasLicense()
        {
            return null != LicInfo;
        }

        public static bool HasValidLicense()
        {
            if (null == LicInfo)
            {
                return false;
            }
            // Valid means today lies between StartDate and Expiration with both ends inclusive; a
            // license expiring today still counts.
            return LicInfo.StartDate <= DateTime.Today && LicInfo.Expiration >= DateTime.Today;
        }

        public static DateTime ExpiredTime
        {
            get
            {
                if (null == LicInfo)
                {
                    return DateTime.MinValue;
                }
                return LicInfo.Expiration;
            }
        }

        public static int MaxReports
        {
            get
            {
                if (null == LicInfo)
                {
                    return 0;
                }
                int maxrpts = 0;
                // A missing or non-numeric property gives 0.
                if (false == Int32.TryParse(LicInfo.GetAddtionalProperty(MAX_REPORTS_KEY), out maxrpts))
                {
                    maxrpts = 0;
                }
                return maxrpts;
            }
        }

        public static int PreCalcReports
        {
            get
            {
                if (null == LicInfo)
                {
                    return 0;
                }
                int calcrpts = 0;
                if (false == Int32.TryParse(LicInfo.GetAddtionalProperty(PRE_CALCREPORTS), out calcrpts))
                {
                    calcrpts = 0;
                }
                return calcrpts;
            }
        }

        public static bool FRSAllowed
        {
            get
            {
                // Unlike HasValidLicense, this ignores StartDate and compares Expiration with the
                // current time of day, so an Expiration already passed by the clock returns false
                // even on a day HasValidLicense accepts.
                return null != LicInfo && LicInfo.Expiration > DateTime.Now;
            }
        }

        public static int MaxLogins
        {
            get
            {
                if (null == LicInfo)
                {
                    return 0;
                }
                string x = LicInfo.GetAddtionalProperty(MAX_LOGINS_KEY);
                try
                {
                    // Convert.ToInt32 returns 0 for a null string; a non-numeric or out-of-range
                    // value throws, is swallowed, and also gives 0.
                    return Convert.ToInt32(x);
                }
                catch
                {
                }
                return 0;
            }
        }

        public static bool CanBatchPrint
        {
            get
            {
                try
                {
                    // The comparison with "Yes" ignores case; when LicInfo is null the resulting
                    // NullReferenceException is caught, so the flag reads false, and the same
                    // holds for the other Yes flags below.
                    return string.Equals(LicInfo.GetAddtionalProperty(CAN_BATCHPRINT), "Yes", StringComparison.OrdinalIgnoreCase);
                }
                catch { }
                return false;
            }
        }

        public static bool CanUseBudget
        {
            get
            {
                try
                {
                    return string.Equals(LicInfo.GetAddtionalProperty(CANUSE_BUDGET), "Yes", StringComparison.OrdinalIgnoreCase);
                }
                catch { }
                return false;
            }
        }

        public static bool BudgetRegion
        {
            get
            {
                try
                {
                    return string.Equals(LicInfo.GetAddtionalProperty(Budget_Region), "Yes", StringComparison.OrdinalIgnoreCase);
                }
                catch { }
                return false;
            }
        }

        public static bool ReportDrillDownToZero
        {
            get
            {
                try
                {
                    return string.Equals(LicInfo.GetAddtionalProperty(Report_DrillDownToZero), "Yes", StringComparison.OrdinalIgnoreCase);
                }
                catch { }
                return false;
            }
        }


        public static string CompanyID
        {
            get
            {
                if (null == LicInfo)
                {
                    return "";
                }
                return LicInfo.CompanyID;
            }
        }
    }
}
