namespace WeltaVex.Contractor.MapView
{
    /// <summary>
    /// One alert layer of a map alert view, with its parameters (pivots). A pivot whose
    /// IsCriteriaSQL is set feeds the layer's criteria, the others its alert description.
    /// </summary>
    public class MapAlertLayerDefinitionItem
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public AlertLayerPivotViewItem[] Pivots { get; set; }
    }
}
