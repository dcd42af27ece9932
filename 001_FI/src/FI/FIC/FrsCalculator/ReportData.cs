/*
 * Stores the calculation result DataTable for each report row and column pair, and sums its FVALUE
 * column while gathering DepartmentID and LocationID values into separated lists through
 * CalculatorHelper.AddToDeptsOrLocs. AddData sums an incoming table and stores it under the key
 * from ReportCalculationResult.GetKey. GetData later reads that table back, optionally narrowed by
 * a DataTable.Select filter. Only the dictionary access is held under the lock, so several threads
 * can add and read results while the summing runs outside it. Every table must contain the three
 * named columns, or the DataRow indexer throws.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace FI.FIC.FrsCalculator
{
    /// <summary>
    /// 报表的计算结果数据,主要指资金数据的计算结果依据行,列分别组
    /// </summary>
    public class ReportData
    {
        /// <summary>
        /// 计算结果数据同步锁对象
        /// </summary>
        private readonly Object _SycObj = new Object();
        /// <summary>
        /// 计算结果数据
        /// </summary>
        private readonly Dictionary<long, DataTable> _Data = new Dictionary<long, DataTable>();

        private const string FVALUE = "FVALUE";
        private const string DEPTID = "DepartmentID";
        private const string LOCID = "LocationID";

        /// <summary>
        /// 添加计算结果
        /// </summary>
        /// <param name="rowindex">行索引</param>
        /// <param name="colindex">列索引</param>
        /// <param name="data">计算结果数据</param>
        /// <param name="depts">计算结果数据涉及的部门，格式为部门ID，多个部门以分号分隔</param>
        /// <param name="locs">计算结果数据涉及的网点，格式为网点ID，多个网点以分号分隔</param>
        /// <returns>计算结果数据求和</returns>
        public decimal AddData(int rowindex, int colindex, DataTable data, out string depts, out string locs)
        {
            // The sum is taken from the incoming rows before storing. A later call for the same
            // row and column replaces the stored table instead of adding to it.
            depts = String.Empty;
            locs = String.Empty;
            var key = ReportCalculationResult.GetKey(rowindex, colindex);
            decimal result = 0;
            foreach (DataRow row in data.Rows)
            {
                result += RPTPubFun.GetFieldDecimalValue(row[FVALUE]);
                depts = CalculatorHelper.AddToDeptsOrLocs(depts, RPTPubFun.GetFieldStringValue(row[DEPTID]));
                locs = CalculatorHelper.AddToDeptsOrLocs(locs, RPTPubFun.GetFieldStringValue(row[LOCID]));
            }
            lock (_SycObj)
            {
                _Data[key] = data;
            }
            return result;
        }
        /// <summary>
        /// Static form of the same summing, for a table that is not stored. A null or empty table
        /// returns 0 with empty department and location strings.
        /// </summary>
        public static decimal GetValueAndDeptsAndLocs(DataTable dt, out string depts, out string locs)
        {
            depts = String.Empty;
            locs = String.Empty;
            decimal result = 0;
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    result += RPTPubFun.GetFieldDecimalValue(row[FVALUE]);
                    depts = CalculatorHelper.AddToDeptsOrLocs(depts, RPTPubFun.GetFieldStringValue(row[DEPTID]));
                    locs = CalculatorHelper.AddToDeptsOrLocs(locs, RPTPubFun.GetFieldStringValue(row[LOCID]));
                }
            }
            return result;
        }
        /// <summary>
        /// The ref strings are reset, so values passed in are discarded. A pair that was never
        /// added returns 0 with empty strings. A non-empty filter is a DataTable.Select expression,
        /// and only the rows it selects are summed and gathered.
        /// </summary>
        public decimal GetData(int rowindex, int colindex, string filter, ref string depts, ref string locs)
        {
            depts = String.Empty;
            locs = String.Empty;
            var key = ReportCalculationResult.GetKey(rowindex, colindex);
            DataTable dt = null;
            lock (_SycObj)
            {
                _Data.TryGetValue(key, out dt);
            }
            
            if (dt == null) return 0;
            decimal result = 0;

            if (String.IsNullOrEmpty(filter))
            {
                foreach (DataRow row in dt.Rows)
                {
                    result += RPTPubFun.GetFieldDecimalValue(row[FVALUE]);
                    depts = CalculatorHelper.AddToDeptsOrLocs(depts, RPTPubFun.GetFieldStringValue(row[DEPTID]));
                    locs = CalculatorHelper.AddToDeptsOrLocs(locs, RPTPubFun.GetFieldStringValue(row[LOCID]));
                }
            }
            else
            {
                foreach (var row in dt.Select(filter))
                {
                    result += RPTPubFun.GetFieldDecimalValue(row[FVALUE]);
                    depts = CalculatorHelper.AddToDeptsOrLocs(depts, RPTPubFun.GetFieldStringValue(row[DEPTID]));
                    locs = CalculatorHelper.AddToDeptsOrLocs(locs, RPTPubFun.GetFieldStringValue(row[LOCID]));
                }
            }

            return result;
        }
    }
}
