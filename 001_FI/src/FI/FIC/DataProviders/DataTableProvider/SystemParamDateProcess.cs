/*
 * Detects system-parameter tokens such as "@CM", "@CY" or "@TODAY" inside filter text and replaces
 * the whole text with the value computed by the matching date analyzer. IsSysparamFormula finds
 * the first token in a fixed order of checks. ProcessSysparamFormula then passes the full formula
 * to AnalyzeDateFactory and formats the result for that parameter. Text without any known token is
 * returned unchanged.
 */
using FI.FIC.Models;
using System;

namespace FI.FIC.DataProviders.DataTableProvider
{

    /// <summary>
    /// 系统时间参数，可以采用系统自带的时间做参数
    /// </summary>
    public class SystemParamDateProcess
    {
        /// <summary>
        /// 判断传入的值是否有系统日期的参数存在
        /// </summary>
        /// <param name="formula"></param>
        /// <param name="sysParam"></param>
        /// <returns></returns>
        public static bool IsSysparamFormula(string formula, ref SysParam sysParam)
        {
            bool result = true;
            // Checks run in this fixed order and the first match wins. For example, a formula
            // containing both "@CM" and "@CY" is treated as CM. All matching ignores case.
            if (formula.IndexOf(string.Format("{0}CM", "@"), StringComparison.OrdinalIgnoreCase) >= 0)
            {
                sysParam = SysParam.CM;
            }
            else if (formula.IndexOf(string.Format("{0}CY", "@"), StringComparison.OrdinalIgnoreCase) >= 0)  //本年
            {
                sysParam = SysParam.CY;
            }
            else if (formula.IndexOf(string.Format("{0}CQ", "@"), StringComparison.OrdinalIgnoreCase) >= 0) //本季
            {
                sysParam = SysParam.CQ;
            }
            else if (formula.IndexOf(string.Format("{0}CP", "@"), StringComparison.OrdinalIgnoreCase) >= 0)
            {
                sysParam = SysParam.CP;
            }
            else if (formula.IndexOf(string.Format("{0}CD", "@"), StringComparison.OrdinalIgnoreCase) >= 0)
            {
                sysParam = SysParam.CD;
            }
            //自定义财务期间（年月）
            else if (formula.IndexOf(string.Format("{0}CFY", "@"), StringComparison.OrdinalIgnoreCase) >= 0)
            {
                sysParam = SysParam.CFY;
            }
            else if (formula.IndexOf(string.Format("{0}CFP", "@"), StringComparison.OrdinalIgnoreCase) >= 0)
            {
                sysParam = SysParam.CFP;
            }
            else if (formula.IndexOf(string.Format("{0}TODAY", "@"), StringComparison.OrdinalIgnoreCase) >= 0)
            {
                sysParam = SysParam.TODAY;
            }
            else if (formula.IndexOf(string.Format("{0}MONTHSTART", "@"), StringComparison.OrdinalIgnoreCase) >= 0)
            {
                sysParam = SysParam.MonthStart;
            }
            else if (formula.IndexOf(string.Format("{0}USERTODAY", "@"), StringComparison.OrdinalIgnoreCase) >= 0)
            {
                sysParam = SysParam.USERTODAY;
            }
            else if (formula.IndexOf(string.Format("{0}USERMONTHSTART", "@"), StringComparison.OrdinalIgnoreCase) >= 0)
            {
                sysParam = SysParam.UserMonthStart;
            }
            else if (formula.IndexOf(string.Format("{0}OFFSET", "@"), StringComparison.OrdinalIgnoreCase) >= 0
                 && formula.IndexOf(string.Format("{0}{0}OFFSET", "@"), StringComparison.OrdinalIgnoreCase) < 0)
            {
                sysParam = SysParam.OFFSET;
            }
            else if (formula.IndexOf(string.Format("{0}CUserIID", "@"), StringComparison.OrdinalIgnoreCase) >= 0)
            {
                sysParam = SysParam.CUserIID;
            }
            else if (formula.IndexOf(string.Format("{0}CUserID", "@"), StringComparison.OrdinalIgnoreCase) >= 0)
            {
                sysParam = SysParam.CUserID;
            }
            else if (formula.IndexOf(string.Format("{0}CUserName", "@"), StringComparison.OrdinalIgnoreCase) >= 0)
            {
                sysParam = SysParam.CUserName;
            }
            else
            {
                // When nothing matches, sysParam is left as the caller passed it.
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 判断传入的值是否有系统日期的参数存在
        /// </summary>
        /// <param name="expression"> true:系统日期参数；false:非系统日期参数</param>
        /// <returns></returns>
        public static bool IsSysparamFormula(string expression)
        {
            // The starting value only satisfies the ref parameter; only the boolean result is
            // used.
            SysParam sp = SysParam.CY;
            return IsSysparamFormula(expression, ref sp);
        }


        /// <summary>
        /// 处理公式
        /// </summary>
        /// <param name="formula">分析传入的值中存在的日期参数做的具体处理</param>
        /// <param name="timezone">时区</param>
        /// <returns></returns>
        public static string ProcessSysparamFormula(string formula, string timezone = "")
        {
            string result = formula;
            SysParam sysParam = SysParam.CM;
            // Only the first-matched parameter decides which analyzer runs, but the analyzer
            // receives the whole formula, including any offset arithmetic.
            if (IsSysparamFormula(formula, ref sysParam))
            {
                result = AnalyzeDateFactory.Create(sysParam).DO(formula, timezone).GetValue(sysParam);
            }
            return result;
        }
    }
}
