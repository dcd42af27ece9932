/*
 * Holds one entry of a data source structure with ID, Name and PID; IsEnd and HasData are kept as
 * strings, not bools.
 */
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BaseObject
{
    public class DataSourceStructure : FICDataTransferObject
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string PID { get; set; }
        public string IsEnd { get; set; }
        public string HasData { get; set; }
    }
}
