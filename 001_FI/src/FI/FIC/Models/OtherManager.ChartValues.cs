/*
 * Turns rows of a DataTable into arrays of chart display items and picks colours for them.
 * InitColorsValues reads one column per row, converts it to the host's system units when a Y axis
 * is given, formats it for the language, and colours it by its percentage of a target value. The
 * name builders pair an id column with a parsed name column, and one of them also adds a target
 * colour. GetThousand turns unit codes into powers of 1000 so that values and targets in different
 * units can be compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using Zenlanix.Standard.Units;
using FI.FIC.Models;
using FI.FIC.Contracts.DataObjects.BaseObject;
using Zenlanix.Standard;
using System.Drawing;
using Newtonsoft.Json;
using System.Collections.Concurrent;

namespace FI.FIC.Models
{
    public partial class OtherManager : ManagerBase
    {
        /// <summary>
        /// Builds the system unit for each of the five measure categories from the host
        /// environment, as ints, for the unit conversion in InitColorsValues.
        /// </summary>
        static Dictionary<MeasureCategory, int> GetSystemUnits()
        {
            return new Dictionary<MeasureCategory, int>
                         {
                             {MeasureCategory.Distance, (int) FICHostEnvironment.FICHost.GetDistanceUnit()},
                             {MeasureCategory.Volume, (int) FICHostEnvironment.FICHost.GetVolumnUnit()},
                             {MeasureCategory.Speed, (int) FICHostEnvironment.FICHost.GetSpeedUnit()},
                             {MeasureCategory.Area, (int) FICHostEnvironment.FICHost.GetAreaUnit()},
                             {MeasureCategory.Weight, (int) FICHostEnvironment.FICHost.GetWeightUnit()}
                         };
        }

        /// <summary>
        /// Returns one DisplayData per table row, in row order; an empty table gives an empty
        /// array.
        /// </summary>
        static DisplayData[] InitColorsValues(DataTable table, int ColumnIndex, string Format,
            string TValue,
            List<ChartDynamicYColor> TargetColors,
            int YUnit,
            int TUnit,
            DBDataType dataType,
            ChartY y,
            Dictionary<MeasureCategory, int> sysUnits,
            string languageCode)
        {
            List<DisplayData> list = new List<DisplayData>();
            foreach (DataRow dr in table.Rows)
            {
                DisplayData dip = new DisplayData { Value = dr.ItemArray[ColumnIndex] };
                // Without a Y axis, the raw cell value is formatted and coloured as it is, with no
                // unit conversion.
                if (y != null)
                {
                    dip.Value = ConvertUnit(dip.Value, dataType, sysUnits, y.MeasureCategory, y.OriginalUnit,
                        y.DestinationUnit);
                }
                dip.DisplayValue = DataFormat.FormatSingleValue(Format, dip.Value, false,
                    languageCode, "", dataType, false);
                // Colours from the converted value, so the thresholds see the value in system
                // units, scaled by YUnit.
                dip.Color = GetTargetColor(dip.Value.ToString(), TValue, TargetColors, YUnit, TUnit);
                list.Add(dip);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Value holds the id cell and DisplayValue the parsed name cell, so a chart can show names
        /// while keeping ids.
        /// </summary>
        static DisplayData[] InitNameValues(DataTable table, int NameColumnIndex, int IdColumnIndex)
        {
            List<DisplayData> list = new List<DisplayData>();
            foreach (DataRow dr in table.Rows)
            {
                DisplayData dip = new DisplayData
                {
                    Value = dr.ItemArray[IdColumnIndex],
                    DisplayValue = ParseSpecialResult(dr.ItemArray[NameColumnIndex])
                };
                list.Add(dip);
            }
            return list.ToArray();
        }

        private static DisplayData[] InitNameColorValues(DataTable table, int NameColumnIndex, int IdColumnIndex,
                                 string TValue,
                                 List<ChartDynamicYColor> TargetColors,
                                 int YUnit,
                                 int TUnit)
        {
            List<DisplayData> list = new List<DisplayData>();
            foreach (DataRow dr in table.Rows)
            {
                DisplayData dip = new DisplayData
                                      {
                                          Value = dr.ItemArray[IdColumnIndex],
                                          DisplayValue = ParseSpecialResult(dr.ItemArray[NameColumnIndex])
                                      };
                // The id cell, not the name, is passed as the Y value, so a non-numeric id fails
                // to parse and falls back to the last target colour.
                dip.Color = GetTargetColor(dip.Value.ToString(), TValue, TargetColors, YUnit, TUnit);
                list.Add(dip);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Picks the first setting, in ascending Value order, whose Value is at least the scaled Y
        /// value. For thresholds 10, 20 and 30 with YUnit 1, a Y of 15 is above 10 and at most 20,
        /// so it gets the colour of 20. A Y above the largest threshold, or a parse error, gives an
        /// empty string.
        /// </summary>
        private static string GetColumnColor(string YValue, List<ColumnColorSetting> ColumnColors, int YUnit)
        {
            ColumnColorSetting colorFind = null;
            if (string.IsNullOrEmpty(YValue))
                return string.Empty;
            if (ColumnColors == null || ColumnColors.Count == 0)
                return string.Empty;
            try
            {
                decimal yValue = decimal.Parse(YValue);
                // Scales by the unit factor, so with YUnit 2 a Y of "0.015" becomes 15 before the
                // comparison.
                yValue = (decimal)GetThousand(YUnit) * yValue;
                decimal _last = 0;
                int _rowcount = ColumnColors.Count;
                int i = 0;
                foreach (ColumnColorSetting t in
                    ColumnColors.OrderBy(t => t.Value)
                    )
                {
                    if (i == 0 && yValue <= t.Value)
                    {
                        colorFind = t;
                        break;
                    }
                    if (i > 0 && i < _rowcount - 1 && yValue > _last && yValue <= t.Value)
                    {
                        colorFind = t;
                        break;
                    }
                    if (i == _rowcount - 1 && yValue <= t.Value)
                    {
                        colorFind = t;
                        break;
                    }
                    _last = t.Value;
                    i++;
                }
            }
            catch
            {
            }
            if (colorFind != null)
                return ColorTranslator.ToHtml(ColorTranslator.FromHtml(colorFind.Color));
            return string.Empty;

        }

        /// <summary>
        /// Colours Y by its percentage of the target T after both are scaled by their units. With Y
        /// 45 and T 50 the percentage is 90, and the first entry in list order whose MinValue is at
        /// least 90 is chosen. The list is not sorted here, so its order decides the result.
        /// </summary>
        private static string GetTargetColor(string YValue, string TValue,
            List<ChartDynamicYColor> TargetColors,
            int YUnit,
            int TUnit)
        {
            ChartDynamicYColor colorFind = null;
            // An empty value, an empty target or a target of exactly "0" gets no colour, so the
            // division below does not run for them.
            if (string.IsNullOrEmpty(YValue) || string.IsNullOrEmpty(TValue) || TValue.Trim() == "0")
                return string.Empty;
            try
            {
                decimal yValue = decimal.Parse(YValue);
                decimal tValue = decimal.Parse(TValue);
                yValue = (decimal)GetThousand(YUnit) * yValue;
                tValue = (decimal)GetThousand(TUnit) * tValue;
                if (decimal.Parse(TValue) == decimal.Zero)
                    return null;
                foreach (ChartDynamicYColor t in TargetColors)
                {
                    if (t.MinValue >= yValue * 100 / tValue)
                    {
                        colorFind = t;
                        break;
                    }
                }
            }
            catch
            {
            }
            // When no MinValue reaches the percentage, or parsing threw, the last entry is used.
            if (colorFind == null && TargetColors.Count > 0)
                colorFind = TargetColors[TargetColors.Count - 1];
            if (colorFind != null)
            {
                string c = colorFind.ForeColor;
                // A nine-character colour loses its first three characters and gets a new "#",
                // which leaves its last six characters for FromHtml.
                if (c != null && c.Length == 9)
                {
                    c = "#" + c.Substring(3);
                }
                return ColorTranslator.ToHtml(ColorTranslator.FromHtml(c));
            }
            return string.Empty;
            
        }

        /// <summary>
        /// Gives 1000 raised to (Unit − 1): Unit 3 gives 1,000,000, and Unit 1 or lower gives 1.
        /// </summary>
        private static long GetThousand(int Unit)
        {
            long thous = 1;
            for (int i = 1; i < Unit; i++)
            {
                thous = thous * 1000;
            }
            return thous;
        }

        /// <summary>
        /// Copies the axis's id, localized caption, field name and visibility into a result,
        /// together with the prepared values.
        /// </summary>
        static ChartResultX ChartXYZ2Chart_ChartX(ChartXYZ chartxyz, DisplayData[] Values)
        {
            return new ChartResultX
            {
                IID = chartxyz.IID.ToString(),
                Caption = chartxyz.CaptionbyLanguage,
                FieldName = chartxyz.FieldName,
                Visible = chartxyz.Visible,
                Values = Values
            };
        }

        /// <summary>
        /// A format chosen by the caller wins, and the common format for the axis and data type is
        /// used only when none is given.
        /// </summary>
        static string GetYFormat(string selectYFormat, ChartY y, DBDataType dataType)
        {
            if (!string.IsNullOrEmpty(selectYFormat))
                return selectYFormat;
            return DataFormat.GetCommonFormatString(y, dataType);
        }
    }
}
