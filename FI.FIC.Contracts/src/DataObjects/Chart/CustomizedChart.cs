using System;
using System.Collections.Generic;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Runtime.Serialization;

namespace FI.FIC.Contracts.DataObjects.Chart
{
    /// <summary>
    /// Result data of a chart whose data the chart class gives itself (video URL, favourite items ...).
    /// </summary>
    [Serializable]
    [DataContract]
    public class CustomizedChart : ChartResultBase
    {
        [DataMember]
        public object ChartData { get; set; }
    }
}
