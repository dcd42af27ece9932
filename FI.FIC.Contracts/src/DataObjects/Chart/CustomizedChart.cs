using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Result data of a chart whose data the chart class gives itself (video URL, favourite items ...).
    /// </summary>
    [Serializable]
    public class CustomizedChart : ChartResultBase
    {
        public object ChartData { get; set; }
    }
}
