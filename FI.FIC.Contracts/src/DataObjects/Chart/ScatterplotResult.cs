using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Result data of a scatter plot chart.
    /// </summary>
    [Serializable]
    public class ScatterplotResult : ChartResultBase
    {
        public string SeriesName { get; set; }
        public bool HideLabels { get; set; }
        public string XIID { get; set; }
        public string YIID { get; set; }
        public string XCaption { get; set; }
        public string YCaption { get; set; }
        public string XAxisFormat { get; set; }
        public string YAxisFormat { get; set; }
        public decimal? XMax { get; set; }
        public decimal? XMin { get; set; }
        public decimal? YMax { get; set; }
        public decimal? YMin { get; set; }
        public ScatterplotData[] Data { get; set; }
        public ScatterplotTarget[] Target { get; set; }
    }
}
