/*
 * Finishes chart aggregation in place by rewriting values that earlier code has collected,
 * according to each y setting's CalcYType. An average divides a collected sum by a row count, a
 * count replaces the value with that row count, and a distinct count replaces it with the number
 * of keys in a separate distinct-value dictionary. One variant handles keyed object arrays whose
 * last element is the row count (2D, 3D, pie), one keyed property dictionaries with separate
 * per-field counts (scatter), and one a single array (gauge). The pie variant builds a y list and
 * hands it to the 3D variant; none of them returns anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FI.FIC.DataProviders.ChartItems;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Contracts.DataObjects.BaseObject;


namespace FI.FIC.DataProviders.HelpClass
{
    public static class CalcYHelper
    {
        /// <summary>
        /// 计算系列中Y值为非列表达式的情况,dic为数据来源,dicCount为维度统计计算的缓存;yOffset为Y系列偏移位置，因为Y列可能存在公式
        /// </summary>
        /// <param name="yLen">y轴内容长度</param>
        /// <param name="yOffset">Y系列偏移位置，因为Y列可能存在公式0为无公式，大于0则为偏移位置</param>
        /// <param name="dic"></param>
        /// <param name="ys"></param>
        /// <param name="dicCount"></param>
        public static void CalcAllYValueWtihCalcYTypeOptionFor2D(int yLen, int yOffset, Dictionary<string, object[]> dic, List<calcuY> ys, Dictionary<string, Dictionary<object, int>> dicCount)
        {
            // Each entry is one grouped row: y slots start at yOffset and the last element is read
            // as the count, so the array must be longer than yOffset + yLen, and ys must hold at
            // least yLen entries.
            foreach (var item in dic)
            {
                var values = item.Value;
                for (int j = 0; j < yLen; j++)
                {
                    var v = ys[j];
                    if (v.YType == ChartYType.None)
                    {
                        var count = Convert.ToInt32(values[values.Length - 1]);
                        // With yOffset 2, the third y (j = 2) is written to slot 4.
                        var targetIndex = yOffset + j;
                        switch (v.Y.CalcYType)
                        {
                            case CalcYTypeOption.NoOperation:
                                continue;
                            // A null slot means nothing was collected and stays null. A non-null
                            // slot with a zero count becomes 0 instead of being divided. Otherwise
                            // the sum is divided as a decimal, so 30 over 4 rows becomes 7.5.
                            case CalcYTypeOption.CalcAvgWtihoutRepeat:
                                if (count == 0)
                                {
                                    if (values[targetIndex] == null)
                                    {
                                        continue;
                                    }
                                    else
                                        values[targetIndex] = 0;
                                }
                                else
                                {
                                    if (values[targetIndex] == null)
                                        continue;
                                    else
                                        values[targetIndex] = System.Convert.ToDecimal(System.Convert.ToDecimal(values[targetIndex]) / count);
                                }
                                break;
                            case CalcYTypeOption.Count:
                                if (values[targetIndex] == null)
                                {
                                    continue;
                                }
                                else
                                    values[targetIndex] = count;
                                break;
                            // The distinct-value dictionary is keyed by the row key followed by
                            // the slot index, so row key "East" and slot 3 read dicCount["East3"].
                            // A missing entry throws KeyNotFoundException.
                            case CalcYTypeOption.CountWithoutRepeat:
                                if (values[targetIndex] != null)
                                {
                                    values[targetIndex] = dicCount[item.Key + targetIndex.ToString()].Keys.Count;
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 散点图专用
        /// </summary>
        /// <param name="counts">计数dict</param>
        /// <param name="dic">计数后的src</param>
        /// <param name="ys">系列y的集合</param>
        /// <param name="dicDistinctCount">维度统计结果 散点图都有xy</param>
        public static void CalcAllYValueWtihCalcYTypeOptionForScatter(Dictionary<string, Dictionary<string, int>> counts, Dictionary<string, Dictionary<string, object>> dic, List<ChartY> ys, Dictionary<string, Dictionary<string, Dictionary<object, int>>> dicDistinctCount)
        {
            // Each entry maps a point key to its field values, and counts holds row counts under
            // the same point key per field. Every y whose FieldName matches a property name,
            // ignoring case, is applied to that property.
            foreach (var item in dic)
            {
                var values = item.Value;
                // The keys are copied to a list first, so assigning values to the dictionary
                // inside the loop does not disturb the enumeration.
                foreach (string propertyName in values.Keys.ToList())
                {
                    foreach (var v in ys)
                    {
                        if (v.FieldName.Equals(propertyName, StringComparison.OrdinalIgnoreCase) && v.YType == ChartYType.None)
                        {
                            switch (v.CalcYType)//聚合方式
                            {
                                case CalcYTypeOption.NoOperation://无操作
                                    continue;
                                case CalcYTypeOption.CalcAvgWtihoutRepeat://平均值                            
                                    // The divisor is looked up by the y's FieldName, so counts
                                    // must contain that key. A zero count gives 0, and since
                                    // Convert.ToDecimal turns null into 0, a null sum averages to
                                    // 0. Count and distinct count below overwrite the value with
                                    // no null check.
                                    if (counts[item.Key][v.FieldName] == 0)
                                    {
                                        values[propertyName] = 0;
                                    }
                                    else
                                        values[propertyName] = System.Convert.ToDecimal(System.Convert.ToDecimal(values[propertyName]) / counts[item.Key][v.FieldName]);
                                    break;
                                case CalcYTypeOption.Count://计数
                                    values[propertyName] = counts[item.Key][v.FieldName];
                                    break;
                                case CalcYTypeOption.CountWithoutRepeat:
                                    values[propertyName] = dicDistinctCount[item.Key][v.FieldName].Keys.Count;
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 统计计算3D、饼图用的实现
        /// </summary>
        /// <param name="yOffset">偏移量(位置偏移) 3d:横向0 纵向1 横向饼图1 柱形和条形 offset改XYZ 3d饼图Yoffset改Z</param>
        /// <param name="ylen">y长度</param>
        /// <param name="dic">数据容器</param>
        /// <param name="ys">有序列集合</param>
        /// <param name="dicCount">计数临时</param>
        /// <param name="isPie"></param>
        public static void CalcAllYValueWtihCalcYTypeOptionFor3D(int yOffset, int ylen, Dictionary<string, object[]> dic, List<calcuY> ys, Dictionary<string, Dictionary<object, int>> dicCount, bool isPie = false)
        {
            foreach (var item in dic)
            {
                var values = item.Value;
                // j advances for every y, including those skipped because their YType is not None,
                // so each y keeps the slot matching its position in ys.
                var j = 0;
                foreach (var v in ys)
                {
                    if (v.YType == ChartYType.None)
                    {
                        var count = Convert.ToInt32(values[values.Length - 1]);

                        // With yOffset 1, ylen 2 and j = 1 the slot is 4. The pie variant passes
                        // ylen 0, so its slots start at yOffset.
                        var targetIndex = yOffset + ylen + j;

                        switch (v.Y.CalcYType)
                        {
                            case CalcYTypeOption.NoOperation:
                                break;
                            // Unlike the 2D variant, average and count have no null checks here: a
                            // null sum averages to 0, and a count is written even where nothing
                            // was collected.
                            case CalcYTypeOption.CalcAvgWtihoutRepeat:
                                if (count == 0)
                                {
                                    values[targetIndex] = 0;
                                }
                                else
                                    values[targetIndex] = System.Convert.ToDecimal(System.Convert.ToDecimal(values[targetIndex]) / count);
                                break;
                            case CalcYTypeOption.Count:
                                values[targetIndex] = count;
                                break;
                            case CalcYTypeOption.CountWithoutRepeat:
                                // For pie charts the key is the slot index alone, so every row
                                // reads the same distinct set. Otherwise the key is the row key
                                // followed by the slot index, as in 2D. Null slots are left alone
                                // either way.
                                if (isPie)
                                {
                                    if (values[targetIndex] != null)
                                    {
                                        values[targetIndex] = dicCount[targetIndex.ToString()].Keys.Count;
                                    }
                                }
                                else if (values[targetIndex] != null)
                                {
                                    values[targetIndex] = dicCount[item.Key + targetIndex.ToString()].Keys.Count;
                                }
                                break;
                        }
                    }
                    j++;
                }
            }
        }

        /// <summary>
        /// 仪表盘结果集统计
        /// </summary>
        /// <param name="values"></param>
        /// <param name="length"></param>
        /// <param name="count"></param>
        /// <param name="y">y设置</param>
        /// <param name="dicCount">去重计数用的去重dict</param>
        public static void CalcAllYValueWtihCalcYTypeOptionForGauge(object[] values, int length, int count, calcuY y, Dictionary<object, int> dicCount)
        {
            // The aggregate sits in values[length - 1], so length must be at least 1. The count
            // and the distinct-value dictionary come from the caller rather than from the array.
            if (y.YType == ChartYType.None)
            {
                switch (y.Y.CalcYType)
                {
                    case CalcYTypeOption.NoOperation:
                        break;
                    case CalcYTypeOption.CalcAvgWtihoutRepeat:
                        if (count == 0)
                        {
                            values[length - 1] = 0;
                        }
                        else
                            values[length - 1] = System.Convert.ToDecimal(System.Convert.ToDecimal(values[length - 1]) / count);
                        break;
                    case CalcYTypeOption.Count://计数
                        values[length - 1] = count;
                        break;
                    case CalcYTypeOption.CountWithoutRepeat:
                        values[length - 1] = dicCount.Keys.Count;
                        break;
                }
            }
        }

        /// <summary>
        /// Places the main y first and any column-expression ys after it, then runs the 3D routine
        /// with ylen 0 and isPie set. The main y therefore uses slot yOffset, the n-th expression y
        /// uses yOffset + n, and distinct counts are keyed by slot index only.
        /// </summary>
        internal static void CalcAllYValueWtihCalcYTypeOptionForPie(int yOffset, Dictionary<string, object[]> destDict, calcuY y, List<calcuY> columnExpressUseYs, Dictionary<string, Dictionary<object, int>> dicCount)
        {
            var ys = new List<calcuY> { y };
            if (columnExpressUseYs.Count > 0)
            {
                ys.AddRange(columnExpressUseYs);
            }
            // pie
            CalcAllYValueWtihCalcYTypeOptionFor3D(yOffset, 0, destDict, ys, dicCount, true);
        }
    }
}
