/*
 * Evaluates date and user system-parameter formulas into CustomerDate results that other code
 * reads back by parameter. Callers first fill the live PendingAnalsis and MultiplePendingAnalsis
 * dictionaries through their getters, then call Execute(timezone), then read values with GetValue.
 * Inside Execute the year result anchors the month, and year plus month anchor the day. The fiscal
 * period is derived from the current month plus PeriodOffset, and the fiscal year from how far
 * that period's year lies from the current year.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using System;
using System.Collections.Generic;

namespace FI.FIC.DataProviders.DataTableProvider
{
    /// <summary>
    /// 分析传入的参数
    /// </summary>
    public class AnalyzeDateOrder
    {
        /// <summary>
        /// 待分析列表
        /// 取值舍弃之后，就不需要重新分析然后创建新的分析结果与之对应。
        /// </summary>
        private readonly Dictionary<SysParam, string> _PendingAnalsis;

        /// <summary>
        /// 分析出来的结果集合
        /// 存储解析后的结果
        /// </summary>
        private Dictionary<SysParam, CustomerDate> _Result;

        /// <summary>
        /// 多动态的待分析的结果列表
        /// 取值舍弃之后，就不需要重新分析然后创建新的分析结果与之对应。
        /// </summary>
        private readonly Dictionary<SysParam, Dictionary<string, string>> _MultiplePendingAnalsis;
        /// <summary>
        /// 以动态时间为参照的CD、CM、CW的条件值
        /// 存储解析后的结果
        /// </summary>
        private Dictionary<SysParam, Dictionary<string, CustomerDate>> _MultipleResult;

        /// <summary>
        /// 分析传入的参数
        /// </summary>
        public AnalyzeDateOrder()
        {
            // All four collections start empty. The two pending dictionaries are never reassigned,
            // so references handed out by the getters stay valid across calls to Execute.
            _PendingAnalsis = new Dictionary<SysParam, string>();
            _Result = new Dictionary<SysParam, CustomerDate>();
            _MultiplePendingAnalsis = new Dictionary<SysParam, Dictionary<string, string>>();
            _MultipleResult = new Dictionary<SysParam, Dictionary<string, CustomerDate>>();
        }

        /// <summary>
        /// 待分析列表
        /// </summary>
        public Dictionary<SysParam, string> PendingAnalsis
        {
            // Returns the live dictionary, not a copy. Each entry maps a parameter to its raw
            // formula text, and Execute reads exactly what callers have added here.
            get
            {
                return _PendingAnalsis;
            }
        }

        /// <summary>
        /// 多动态获取待分析列表
        /// </summary>
        public Dictionary<SysParam, Dictionary<string, string>> MultiplePendingAnalsis
        {
            // Also live. The outer key is the parameter, the inner key is a caller-chosen name
            // (usually a field name), and the inner value is the formula. This lets one parameter
            // carry several independent formulas.
            get { return _MultiplePendingAnalsis; }
        }

        /// <summary>
        /// 财年期间偏移量
        /// </summary>
        public static int PeriodOffset
        {
            get
            {
                int iPeriodOffset;
                // Any exception while reading the configured offset yields 0, so the fiscal-period
                // formula in Execute then reduces to the plain current month.
                try
                {
                    iPeriodOffset = FRSParam.FrsPeriodOffset;
                }
                catch
                {
                    iPeriodOffset = 0;
                }

                return iPeriodOffset;
            }
        }

        /// <summary> 
        /// 执行分析并将分析结果保存到当前实例的列表属性中
        /// </summary>
        public void Execute(string timezone)
        {
            // Top-level results are rebuilt on every call, so a value from an earlier Execute is
            // gone once its parameter is no longer pending.
            _Result = new Dictionary<SysParam, CustomerDate>();

            if (PendingAnalsis.ContainsKey(SysParam.CY))
            {
                // CY must be evaluated before the other branches because the CM and CD branches
                // read its year from _Result.
                _Result.Add(SysParam.CY, AnalyzeDateFactory.Create(SysParam.CY).DO(PendingAnalsis[SysParam.CY], timezone));
            }

            if (PendingAnalsis.ContainsKey(SysParam.CM))
            {
                if (PendingAnalsis.ContainsKey(SysParam.CY))
                {
                    // With CY pending, the month formula is evaluated relative to the year just
                    // computed. CY's entry is then replaced by the month result, so GetValue(CY)
                    // gives the year after any month shift has rolled it over.
                    var am = new AnalyzeMonth(int.Parse(_Result[SysParam.CY].GetYear()));
                    _Result.Add(SysParam.CM, am.DO(PendingAnalsis[SysParam.CM], timezone));
                    _Result[SysParam.CY] = _Result[SysParam.CM];
                }
                else
                {
                    // Without a pending CY, the month analyzer falls back to its own default base
                    // year.
                    var am = new AnalyzeMonth();
                    _Result.Add(SysParam.CM, am.DO(PendingAnalsis[SysParam.CM], timezone));
                }
            }

            if (PendingAnalsis.ContainsKey(SysParam.CD))
            {
                bool bCY = false;
                bool bCM = false;

                if (PendingAnalsis.ContainsKey(SysParam.CY))
                {
                    bCY = true;
                }
                if (PendingAnalsis.ContainsKey(SysParam.CM))
                {
                    bCM = true;
                }

                // The day is anchored only when both CY and CM are pending. If only one of them is
                // pending, the day analyzer uses its defaults.
                if (bCY & bCM)
                {
                    // The year is read from _Result[CY], which the CM branch has already replaced
                    // with the month result. After the day is evaluated, both CY and CM point at
                    // the day result.
                    var ad = new AnalyzeDay(int.Parse(_Result[SysParam.CY].GetYear()), int.Parse(_Result[SysParam.CM].GetMonth()));
                    _Result.Add(SysParam.CD, ad.DO(PendingAnalsis[SysParam.CD], timezone));
                    _Result[SysParam.CY] = _Result[SysParam.CD];
                    _Result[SysParam.CM] = _Result[SysParam.CD];
                }
                else
                {
                    var ad = new AnalyzeDay();
                    _Result.Add(SysParam.CD, ad.DO(PendingAnalsis[SysParam.CD], timezone));
                }

            }

            // CP and CQ go through factory analyzers on their own and are not anchored to the CY
            // or CM results.
            if (PendingAnalsis.ContainsKey(SysParam.CP))
            {
                _Result.Add(SysParam.CP, AnalyzeDateFactory.Create(SysParam.CP).DO(PendingAnalsis[SysParam.CP], timezone));
            }

            if (PendingAnalsis.ContainsKey(SysParam.CQ))
            {
                _Result.Add(SysParam.CQ, AnalyzeDateFactory.Create(SysParam.CQ).DO(PendingAnalsis[SysParam.CQ], timezone));
            }
            // Either fiscal key triggers this block. The CFP entry is always added here, even when
            // only CFY is pending; in that case the base formula is just "@CM".
            if (PendingAnalsis.ContainsKey(SysParam.CFP) || PendingAnalsis.ContainsKey(SysParam.CFY))
            {
                AnalyzeMonth ad = new AnalyzeMonth();

                // The fiscal token is rewritten to a month token and the offset is appended. For
                // example, "@cfp-1" with PeriodOffset 3 becomes "@CM-1+(3)".
                string expediteYear_Chia = string.Format("{0}+({1})", PendingAnalsis.ContainsKey(SysParam.CFP) ? PendingAnalsis[SysParam.CFP].ToUpper().Replace("@CFP", "@CM") : "@CM", PeriodOffset);
                var result = ad.DO(expediteYear_Chia, timezone);
                _Result.Add(SysParam.CFP, result);

                if (PendingAnalsis.ContainsKey(SysParam.CFY))
                {
                    //公司财务开始年的偏移量+系统年的偏移量
                    string expediteYear_Chia1 = string.Format("{0}+({1})", PendingAnalsis[SysParam.CFY].ToUpper().Replace("@CFY", "@CY"), int.Parse(result.GetYear()) - DateTime.Now.Year);
                    // The year shift is the fiscal month's year minus the machine's current local
                    // year. For example, if the shifted month lands in next year, "@CFY" becomes
                    // "@CY+(1)".
                    _Result.Add(SysParam.CFY, new AnalyzeYear().DO(expediteYear_Chia1, timezone));
                }
            }
            //如果之前有等待处理的计算则开始计算值并保存到结果集合中。
            if (_MultiplePendingAnalsis != null && _MultiplePendingAnalsis.Count > 0)
            {
                // The multiple results are rebuilt only when something is pending. With an empty
                // pending set, results from a previous Execute stay readable.
                _MultipleResult = new Dictionary<SysParam, Dictionary<string, CustomerDate>>();
                foreach (var item in _MultiplePendingAnalsis)
                {
                    _MultipleResult.Add(item.Key, new Dictionary<string, CustomerDate>());

                    foreach (var keyValue in item.Value)
                    {
                        // Each inner formula is analyzed on its own by the factory analyzer for
                        // its parameter, with no anchoring to the top-level CY, CM or CD results.
                        _MultipleResult[item.Key].Add(keyValue.Key, AnalyzeDateFactory.Create(item.Key).DO(keyValue.Value, timezone));
                    }
                }
            }
        }

        /// <summary>
        /// 根据消息参数获取符合格式的时间
        /// </summary>
        /// <param name="sysParam">传入的系统参数</param>
        /// <returns>符合要求的值</returns>
        public string GetValue(SysParam sysParam)
        {
            // If the parameter was not pending at the last Execute, or Execute was never called,
            // this throws OperationCanceledException with the message "Execute".
            if (_Result != null && _Result.ContainsKey(sysParam))
            {
                return _Result[sysParam].GetValue(sysParam);
            }
            throw new System.OperationCanceledException("Execute");
        }


        /// <summary>
        /// 获取用户参数值
        /// </summary>
        /// <param name="sysParam"></param>
        /// <returns></returns>
        public string GetValue(SysParam sysParam, Guid userIID)
        {
            // An empty id or an unknown user yields an empty string. This overload does not depend
            // on Execute.
            if (userIID.Equals(Guid.Empty))
            {
                return "";
            }
            var userItem = FI.FIC.Models.UserManager.GetUser(userIID.ToString());

            if (userItem == null)
            {
                return "";
            }

            // Only the three user parameters are mapped; any other parameter returns an empty
            // string.
            switch (sysParam)
            {
                case SysParam.CUserIID:
                    return userItem.IID.ToString();
                case SysParam.CUserID:
                    return userItem.UserID;
                case SysParam.CUserName:
                    return userItem.UserName;
                default:
                    return "";
            }
        }

        /// <summary>
        /// 多动态获取以动态时间为参照的CY、CD、CM的数
        /// </summary>
        /// <param name="sysParam">传入的系统参数</param>
        /// <param name="key">关键字，多动态获取时使用，通常是字段名称</param>
        /// <returns>符合要求的值</returns>
        public string GetValue(SysParam sysParam, string key)
        {
            if (_MultipleResult != null && _MultipleResult.ContainsKey(sysParam))
            {
                // The parameter must have been in MultiplePendingAnalsis at the last Execute, and
                // the key must exist in its inner dictionary; otherwise the dictionary indexer
                // throws KeyNotFoundException.
                return _MultipleResult[sysParam][key].GetValue(sysParam);
            }
            else
            {
                throw new System.OperationCanceledException("Execute");
            }
        }
    }
}
