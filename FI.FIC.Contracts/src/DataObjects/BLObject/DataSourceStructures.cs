/*
 * Pairs an ID with an array of DataSourceStructure entries; the array starts null, not empty.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System.Collections.Generic;
using System;

namespace FI.FIC.Contracts.DataObjects.BLObject
{
    public class DataSourceStructures : FICDataTransferObject
    {
        public string ID { get; set; }
        public DataSourceStructure[] DataSources { get; set; }
    }
}
