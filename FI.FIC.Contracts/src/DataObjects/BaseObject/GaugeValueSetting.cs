/*
 * Holds a gauge's value type, compute type and list of color strings. Colors is null until
 * assigned, and no property declares a column mapping.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class GaugeValueSetting : FICDataTransferObject
    {
        public GuageScaleValueType GuageValueType { get; set; }
        public GaugeScaleComputeType ComputeType { get; set; }
        public List<string> Colors { get; set; }
    }
}
