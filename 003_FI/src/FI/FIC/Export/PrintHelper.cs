/*
 * Converts chart results to and from JSON for export and exposes the print and export script texts
 * stored as project resources. Serialization uses Json.NET and picks the type from the chart's
 * ClassName, while deserialization uses DataContractJsonSerializer and picks it from a separate
 * type string. Both switches map the same groups of keys to the same result types, so a key added
 * to one needs a matching case in the other to round-trip. Pivots travel as their own JSON array
 * and are attached after the result is read.
 */
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Contracts.DataObjects.FRS;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace FI.FIC.Export
{
    public class PrintHelper
    {
        /// <summary>
        /// Returns the embedded script text on each read; the three script properties differ only
        /// in which resource they return.
        /// </summary>
        public static string _printScript
        {
            get
            {
                return Properties.Resources.printScript;
            }
        }

        public static string _exportXpsScript
        {
            get
            {
                return Properties.Resources.exportXpsScript;
            }
        }

        public static string _exportPdfScript
        {
            get
            {
                return Properties.Resources.exportPdfScript;
            }
        }

        public static string SerializeJson(ChartResultBase chart)
        {
            // Properties that hold null are left out of the output rather than written as null.
            JsonSerializerSettings jsonSettings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            };
            // Grid, Stock, Alert, List and Grid3D all share GridResult; keys with no case here,
            // such as Bar, Line or Pie, fall through to the ChartResult call below.
            switch (chart.ClassName)
            {
                case ChartClassDefines.GAUGE:
                    return JsonConvert.SerializeObject(chart as GaugeResult, Newtonsoft.Json.Formatting.None, jsonSettings);
                case ChartClassDefines.GRID:
                case ChartClassDefines.STOCK:
                case ChartClassDefines.ALERT:
                case ChartClassDefines.LIST:
                case ChartClassDefines.GRID3D:
                    return JsonConvert.SerializeObject(chart as GridResult, Newtonsoft.Json.Formatting.None, jsonSettings);
                case ChartClassDefines.FREECHART:
                    return JsonConvert.SerializeObject(chart as ScorecardResult, Newtonsoft.Json.Formatting.None, jsonSettings);
                case ChartClassDefines.RSS:
                    return JsonConvert.SerializeObject(chart as CustomizedChart, Newtonsoft.Json.Formatting.None, jsonSettings);
                case ChartClassDefines.SCATTERPLOT:
                    return JsonConvert.SerializeObject(chart as ScatterplotResult, Newtonsoft.Json.Formatting.None, jsonSettings);
                case ChartClassDefines.FRPT:
                    return JsonConvert.SerializeObject(chart as FrptChartDataResult, Newtonsoft.Json.Formatting.None, jsonSettings);
            }
            return JsonConvert.SerializeObject(chart as ChartResult, Newtonsoft.Json.Formatting.None, jsonSettings);
        }

        /// <summary>
        /// Reads one object of type T from a UTF-8 JSON buffer through a non-writable MemoryStream,
        /// passing T itself as the only known type; malformed JSON makes ReadObject throw.
        /// </summary>
        public static T DeserializeJsonObject<T>(byte[] buffer)
        {
            using (var ms = new MemoryStream(buffer, false))
            {
                return (T)new DataContractJsonSerializer(typeof(T), new List<System.Type>() { typeof(T) }).ReadObject(ms);
            }
        }

        /// <summary>
        /// The pivots string is parsed first for every type, so invalid pivot JSON throws before
        /// formjson is read.
        /// </summary>
        public static ChartResultBase DeserializeJson(string formjson, string type, string pivots, string chartObjAttr)
        {
            Pivot[] pivotArray = DeserializeJsonObject<Pivot[]>(Encoding.UTF8.GetBytes(pivots));

            switch (type)
            {
                case ChartClassDefines.GAUGE:
                    ChartResultBase gaugeResult = (ChartResultBase)DeserializeJsonObject<GaugeResult>(Encoding.UTF8.GetBytes(formjson));
                    gaugeResult.Pivots = pivotArray;
                    return gaugeResult;
                case ChartClassDefines.GRID:
                case ChartClassDefines.STOCK:
                case ChartClassDefines.ALERT:
                case ChartClassDefines.LIST:
                case ChartClassDefines.GRID3D:
                    ChartResultBase gridResult = (ChartResultBase)DeserializeJsonObject<GridResult>(Encoding.UTF8.GetBytes(formjson));
                    gridResult.Pivots = pivotArray;
                    return gridResult;
                case ChartClassDefines.FREECHART:
                    ChartResultBase scorecardResult = (ChartResultBase)DeserializeJsonObject<ScorecardResult>(Encoding.UTF8.GetBytes(formjson));
                    scorecardResult.Pivots = pivotArray;
                    return scorecardResult;
                case ChartClassDefines.RSS:
                    ChartResultBase customizedChart = (ChartResultBase)DeserializeJsonObject<CustomizedChart>(Encoding.UTF8.GetBytes(formjson));
                    customizedChart.Pivots = pivotArray;
                    return customizedChart;
                case ChartClassDefines.SCATTERPLOT:
                    ChartResultBase scatterplotResult = (ChartResultBase)DeserializeJsonObject<ScatterplotResult>(Encoding.UTF8.GetBytes(formjson));
                    scatterplotResult.Pivots = pivotArray;
                    return scatterplotResult;
                case ChartClassDefines.FRPT:
                    // FRPT is the only case that also reads chartObjAttr, as the report display
                    // data stored on FrptData.
                    FrptChartDataResult frptChartDataResult = DeserializeJsonObject<FrptChartDataResult>(Encoding.UTF8.GetBytes(formjson));
                    frptChartDataResult.Pivots = pivotArray;
                    // Reading chartObjAttr is best-effort: any exception from parsing it or from
                    // reaching FrptData is discarded, and the result still comes back with its
                    // pivots set.
                    try
                    {
                        frptChartDataResult.FrptData.FIFRSData = DeserializeJsonObject<EReportDisplayData>(Encoding.UTF8.GetBytes(chartObjAttr));
                    }catch
                    {

                    }
                    return frptChartDataResult;
                // Any other type string, including Bar, Column, Line, Pie or an unrecognised
                // value, is read as a plain ChartResult.
                default:
                    ChartResultBase chartResult = DeserializeJsonObject<ChartResult>(Encoding.UTF8.GetBytes(formjson));
                    chartResult.Pivots = pivotArray;
                    return chartResult;
            }

        }
    }
}
