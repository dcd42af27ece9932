using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.MapView
{
    /// <summary>
    /// A parameter of an alert layer: one with IsCriteriaSQL set feeds the layer's criteria, the
    /// others its alert description (see MachineAlertLayerQueryParameter).
    /// </summary>
    public class MapAlertLayerPivot : FleetDataItem
    {
        public string ID { get; set; }
        public string Caption { get; set; }
        public string Name { get; set; }
        public DataTypes DataType { get; set; }
        public string DefaultValue { get; set; }
        public string ParameterValue { get; set; }
        public QueryParameterDisplayStyles DisplayStyle { get; set; }
        public string LookupDatasourceID { get; set; }
        public bool DisplayCaptionField { get; set; }
        public bool IsField { get; set; }
        public bool IsAllAllowed { get; set; }
        public bool MutipleSelect { get; set; }
        public bool IsCriteriaSQL { get; set; }
    }
}
