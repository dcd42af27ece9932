/*
 * One attribute of an asset. Its Value is held as a string whatever DataType says, alongside
 * Format, Length, Precision, Multiline and Dropdown settings and a DataSource string.
 */
using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Asset
{
    public class MachineAttributeItem : FleetDataItem
    {
        public int ID { get; set; }
        public string DisplayText { get; set; }
        public string Format { get; set; }
        public string Description { get; set; }
        public MachineAttributeDataTypes DataType { get; set; }
        public bool Multiline { get; set; }
        public int Length { get; set; }
        public int Precision { get; set; }
        public string Value { get; set; }
        public bool Dropdown { get; set; }
        public string DataSource { get; set; }
    }
}
